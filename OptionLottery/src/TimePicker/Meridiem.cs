namespace OptionLottery.TimePicker
{
    /// <summary>
    /// Meridiem is a time that indicates whether it is morning or afternoon as "AM" or "PM"
    /// </summary>
    public enum Meridiem
    {
        /// <summary>
        /// Before noon
        /// </summary>
        AM,
        /// <summary>
        /// After noon
        /// </summary>
        PM
    }
}
