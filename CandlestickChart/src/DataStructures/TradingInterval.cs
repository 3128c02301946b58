/*
 * Describes one trading session from an open and a close moment. It keeps the times as HHmm text,
 * plus a cross-day flag and the length in seconds.
 */
using System;
namespace CandlestickChart.DataStructures
{
    public class TradingInterval
    {
        private bool _IsCrossDay;

        public string OpenTime { get;}

        public string CloseTime { get; }

        public bool IsCrossDay
        {
            get { return _IsCrossDay; }
        }
        public int _DiffInSec;

        public int DiffInSec
        {
            get { return _DiffInSec; }
        }
        public TradingInterval(DateTime openTime, DateTime closeTime)
        {
            OpenTime = openTime.ToString("HHmm");
            CloseTime = closeTime.ToString("HHmm");
            _IsCrossDay = openTime.Date < closeTime.Date;
            // Seconds are truncated to int. For example, 21:00 to 02:30 the next day gives 19800,
            // and IsCrossDay is true.
            _DiffInSec = (int)closeTime.Subtract(openTime).TotalSeconds;
        }
    }
}
