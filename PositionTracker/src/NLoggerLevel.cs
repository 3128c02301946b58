namespace PositionTracker
{
    /// <summary>
    /// Level handed to PositionTrackerModule.WriteLog as an int; the values are the cases of its
    /// switch (0 info, 1 debug, 2 warning, 3 error). Trace is below debug and is not written.
    /// </summary>
    public enum NLoggerLevel
    {
        Info = 0,
        Debug = 1,
        Warn = 2,
        Error = 3,
        Trace = 4,
    }
}
