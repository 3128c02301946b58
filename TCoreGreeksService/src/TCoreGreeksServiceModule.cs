namespace TCoreGreeksService
{
    /// <summary>The part's log: what the greeks providers write goes to the program's log.</summary>
    internal static class TCoreGreeksServiceModule
    {
        internal static class Logger
        {
            internal static void Info(string message) { TCoreAPI.Logger.Trace(message); }
            internal static void Fatal(string message) { TCoreAPI.Logger.Trace(message); }
        }
    }
}
