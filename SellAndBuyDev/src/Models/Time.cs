using System;

namespace SellAndBuyDev.Models
{
    /// <summary>
    /// A time of day (hours, minutes, seconds), as SellAndBuyDevView builds trading sessions.
    /// M2UIControl's TradingTimeInfo holds its open and close times as DateTime, of which only the time
    /// of day is read, so a Time converts to today's date at that time and back.
    /// </summary>
    public struct Time
    {
        public int Hours { get; }
        public int Minutes { get; }
        public int Seconds { get; }

        public Time(int hours, int minutes, int seconds)
        {
            Hours = hours;
            Minutes = minutes;
            Seconds = seconds;
        }

        public static implicit operator DateTime(Time time) => DateTime.Today.Add(new TimeSpan(time.Hours, time.Minutes, time.Seconds));

        public static implicit operator Time(DateTime dateTime) => new Time(dateTime.Hour, dateTime.Minute, dateTime.Second);
    }
}
