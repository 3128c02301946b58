/*
 * Each value equals the number of days it shows, and None is -1.
 */
namespace CandlestickChart.Enums
{
    public enum ShowDayModeEnum
    {
        None = -1,
        ShowOneDay = 1,
        ShowTwoDays = 2,
        ShowFiveDays = 5
    }
}
