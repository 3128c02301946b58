using System;

namespace Puzzle.Interfaces.Infrastructure
{
    /// <summary>
    /// The platform log every widget writes to; the host hands it out through ICommonLogsFactory.
    /// The int/string tail of the message overloads is the caller's line, member and file.
    /// </summary>
    public interface ICommonLogs
    {
        void Debug(object sender, string message);
        void Debug(string message, int line = 0, string member = "", string file = "");
        void Info(object sender, string message);
        void Info(string message, int line = 0, string member = "", string file = "");
        void Warn(object sender, string message);
        void Warn(string message, int line = 0, string member = "", string file = "");
        void Error(object sender, Exception exception);
        void Exception(object sender, Exception exception);
        /// <summary>
        /// Logs a message at the given level number.
        /// </summary>
        void RunAt(string message, int level);
        void Error(object sender, string message);
        void Error(string message, int line = 0, string member = "", string file = "");
        void Fatal(object sender, string message);
        void Fatal(string message, int line = 0, string member = "", string file = "");
    }

    /// <summary>
    /// Hands out the shared log.
    /// </summary>
    public interface ICommonLogsFactory
    {
        ICommonLogs GetInstance();
    }
}
