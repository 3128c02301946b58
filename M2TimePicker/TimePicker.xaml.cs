// M2TimePicker: the program's date and time picker that M2UIControl (TimelineChartView) and VolatilityTrend2 (assembly=M2TimePicker) open.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;

namespace M2TimePicker
{
    /// <summary>
    /// How the time was given: typed (NumPad) or a whole day with no time (Day).
    /// </summary>
    public enum TimeInputType
    {
        NumPad,
        Day,
    }

    /// <summary>
    /// A calendar for the date and a text box for the time ("0930", "09:30" or "09:30:15").
    /// </summary>
    public partial class TimePicker : UserControl
    {
        private static readonly string[] s_arrTimeFormats = { @"hh\:mm", @"hh\:mm\:ss", "hhmm", "hhmmss", "%h" };

        private readonly List<Tuple<DateTime, DateTime>> m_listDisabledRanges = new List<Tuple<DateTime, DateTime>>();

        public TimePicker()
        {
            InitializeComponent();
            calendar.SelectedDate = DateTime.Today;
        }

        public bool WeekendEnabled { get; set; } = true;

        public TimeInputType TimeInputType
        {
            get => timeCheck.IsChecked == true ? TimeInputType.NumPad : TimeInputType.Day;
            set => timeCheck.IsChecked = value == TimeInputType.NumPad;
        }

        public void SetEnabledTimeRange(DateTime daMin, DateTime daMax)
        {
            calendar.DisplayDateStart = daMin.Date;
            calendar.DisplayDateEnd = daMax.Date;
        }

        public void SetDisableTimeRange(DateTime daFrom, DateTime daTo)
        {
            m_listDisabledRanges.Add(Tuple.Create(daFrom, daTo));
            // The calendar refuses a blackout range that holds its selected date (today on a
            // holiday): that date is unselected first.
            if (calendar.SelectedDate >= daFrom.Date && calendar.SelectedDate <= daTo.Date)
                calendar.SelectedDate = null;
            calendar.BlackoutDates.Add(new CalendarDateRange(daFrom.Date, daTo.Date));
        }

        public void SetDateTime(DateTime daTime)
        {
            calendar.SelectedDate = daTime.Date;
            calendar.DisplayDate = daTime.Date;
            timeText.Text = daTime.ToString("HH:mm:ss");
        }

        /// <summary>
        /// False when no date is chosen, the typed time is not a time of day, or the result falls
        /// outside the enabled range, inside a disabled range or on a weekend that is not enabled.
        /// </summary>
        public bool TryGetTime(out DateTime daTime)
        {
            daTime = default;
            if (calendar.SelectedDate == null)
                return false;

            var daDate = calendar.SelectedDate.Value.Date;
            var tsTime = TimeSpan.Zero;
            if (TimeInputType == TimeInputType.NumPad &&
                (!TimeSpan.TryParseExact((timeText.Text ?? "").Trim(), s_arrTimeFormats, CultureInfo.InvariantCulture, out tsTime) ||
                 tsTime >= TimeSpan.FromDays(1)))
                return false;

            var daResult = daDate + tsTime;
            if ((calendar.DisplayDateStart != null && daDate < calendar.DisplayDateStart.Value) ||
                (calendar.DisplayDateEnd != null && daDate > calendar.DisplayDateEnd.Value) ||
                m_listDisabledRanges.Any(i => daResult >= i.Item1 && daResult <= i.Item2) ||
                (!WeekendEnabled && (daDate.DayOfWeek == DayOfWeek.Saturday || daDate.DayOfWeek == DayOfWeek.Sunday)))
                return false;

            daTime = daResult;
            return true;
        }
    }
}
