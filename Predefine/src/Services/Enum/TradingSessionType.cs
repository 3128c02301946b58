/*
 * Session kinds; the members after Undefined implicitly take 1, 2 and 3.
 */
namespace Puzzle.Predefine.Services.Enum
{
    public enum TradingSessionType
    {
        Undefined = 0,
        Normal,
        AfterHour,
        AfterHour_NoTradeSH
    }
}
