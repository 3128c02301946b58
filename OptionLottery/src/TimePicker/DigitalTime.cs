namespace OptionLottery.TimePicker
{
    /// <summary>
    /// A time in 24-hour form (hour 0-23, minute), as the time text shows it.
    /// </summary>
    public class DigitalTime
    {
        public DigitalTime(int hour, int minute)
        {
            Hour = hour;
            Minute = minute;
        }

        public int Hour { get; }

        public int Minute { get; }

        /// <summary>
        /// The same time on the clock face: hours from 12 on are PM, less 12.
        /// </summary>
        public AnalogueTime ToAnalogueTime()
        {
            return Hour >= 12 ? new AnalogueTime(Hour - 12, Minute, Meridiem.PM) : new AnalogueTime(Hour, Minute, Meridiem.AM);
        }

        public override string ToString()
        {
            return string.Format("{0:00}:{1:00}", Hour, Minute);
        }
    }
}
