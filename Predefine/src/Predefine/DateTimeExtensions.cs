using System;

namespace Predefine.Utilities
{
    /// <summary>
    /// Date and time helpers (SpreadTrade's ChangeOrderWindow orders the working orders of a price by time).
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>The time of day as the number HHmmss, e.g. 09:05:30 gives 90530.</summary>
        public static int ToIntTime(this DateTime dateTime)
        {
            return dateTime.Hour * 10000 + dateTime.Minute * 100 + dateTime.Second;
        }
    }
}
