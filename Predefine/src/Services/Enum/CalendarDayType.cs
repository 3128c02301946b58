/*
 * Classifies calendar days; TradingDay is zero, so it is the default value.
 */
namespace Puzzle.Predefine.Services.Enum
{
    public enum CalendarDayType
    {
        TradingDay = 0,
        Weekend = 1,
        SpecialHoliday = 2
    }
}
