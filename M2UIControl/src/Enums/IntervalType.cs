namespace M2UIControl.Enums
{
    /// <summary>
    /// 區間類型
    /// </summary>
    public enum IntervalType
    {
        /// <summary>
        /// 秒
        /// </summary>
        Second,

        /// <summary>
        /// 每分
        /// </summary>
        Minute,

        /// <summary>
        /// 每日
        /// </summary>
        Day,
    }
}
