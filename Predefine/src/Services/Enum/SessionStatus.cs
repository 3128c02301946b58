/*
 * Session phases; Unknown is -1, so default(SessionStatus) is Close.
 */
namespace Puzzle.Predefine.Services.Enum
{
    public enum SessionStatus
    {
        Unknown = -1,
        Close = 0,
        PreOpen = 1, // Pre-Open
        Open = 2,
        Break = 3 // Break/Halt
    }
}
