/*
 * Absolute or Relative; Absolute is zero and so is the default.
 */
namespace Puzzle.Predefine.Services.Enum
{
    public enum SessionDayRelate
    {
        Absolute = 0,
        Relative = 1
    }
}
