namespace OptionLottery.TimePicker
{
    /// <summary>
    /// A time as the clock face shows it: hour 0-11, minute, and AM or PM.
    /// </summary>
    public class AnalogueTime
    {
        public AnalogueTime(int hour, int minute, Meridiem meridiem)
        {
            Hour = hour;
            Minute = minute;
            Meridiem = meridiem;
        }

        public int Hour { get; }

        public int Minute { get; }

        public Meridiem Meridiem { get; }

        /// <summary>
        /// The same time in 24-hour form: PM adds 12 hours.
        /// </summary>
        public DigitalTime ToDigitalTime()
        {
            return new DigitalTime(Meridiem == Meridiem.PM ? Hour + 12 : Hour, Minute);
        }
    }
}
