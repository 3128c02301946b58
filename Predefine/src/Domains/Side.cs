namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// Side of a hedge or order line.
    /// </summary>
    public enum Side
    {
        Buy = 1,
        Sell = 2,
    }
}

namespace Puzzle.Predefine.Domains.Services.Settings
{
    /// <summary>
    /// Level of a widget's log line.
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Updater = 4,
    }
}
