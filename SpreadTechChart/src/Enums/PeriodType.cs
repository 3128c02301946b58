namespace SpreadTechChart.Enums
{
    /// <summary>
    /// Values are the period length in minutes, so OneDay is 1440.
    /// </summary>
    public enum PeriodType
    {
        None = 0,
        /// <summary>Tick by tick: no bar period, so nothing is regrouped or rescaled.</summary>
        Tick = -1,
        OneMinute = 1,
        ThreeMinutes = 3,
        FiveMinutes = 5,
        FifteenMinutes = 15,
        OneDay = 1440,
    }
}
