/*
 * Maps times to the start times of minute bars. It also fills the provider's interval set with
 * every bucket start, from the bucket of startTime up to endTime, writing under the provider's
 * write lock on a pool thread.
 */
using System;
using System.Threading.Tasks;
using Predefine.Utilities;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;

namespace TechnologyChart.Model
{
    /// <summary>
    /// Minute buckets: a time belongs to the bucket that starts at the last whole multiple of the
    /// interval counted from midnight (interval 5: 10:03 and 10:04:59 are in the 10:00 bucket).
    /// </summary>
    internal class MinutesKDataIntervalProvider : IntervalProvider
    {
        public MinutesKDataIntervalProvider(SymbolInfoBase symbolInfoBase, ITradingSessionService tradingSessionService, int interval) : base(symbolInfoBase, tradingSessionService, interval)
        {
        }

        public override Task ExpandDateTime(DateTime startTime, DateTime endTime)
        {
            // With no session service or a non-positive interval, nothing is added and an
            // already-completed task is returned.
            if (tradingSessionService == null || Interval <= 0)
            {
                return Task.CompletedTask;
            }

            return Task.Run(() =>
            {
                intervalReaderWriterLockSlim.WriteThreadSafe(() =>
                {
                    // For example, interval 5 from 09:02 to 09:15 adds 09:00, 09:05, 09:10 and
                    // 09:15.
                    for (DateTime temp = Bucket(startTime, Interval); temp <= endTime; temp = temp.AddMinutes(Interval))
                    {
                        this.intervalSet.Add(temp);
                    }
                });
            });
        }

        public override Task<DateTime> GetIntervalKDataTime(DateTime dateTime)
        {
            return Task.FromResult(Bucket(dateTime, Interval));
        }

        private static DateTime Bucket(DateTime dateTime, int interval)
        {
            // The int cast drops seconds before the remainder is taken.
            var minutes = (int)dateTime.TimeOfDay.TotalMinutes;
            return dateTime.Date.AddMinutes(minutes - minutes % interval);
        }
    }
}
