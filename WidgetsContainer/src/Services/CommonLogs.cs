using I4Framework;
using Puzzle.Interfaces.Infrastructure;
using System;
using static I4Framework.Define;

namespace WidgetsContainer.Services
{
    /// <summary>The widgets' log: every entry goes to the framework's system log file with its level.</summary>
    public class CommonLogs : ICommonLogs
    {
        public void Debug(object sender, string message) { Func.SystemLogger(LogStatus.DEBUG, sender, message); }
        public void Debug(string message, int line = 0, string member = "", string file = "") { Func.SystemLogger(LogStatus.DEBUG, Where(message, line, member, file)); }
        public void Info(object sender, string message) { Func.SystemLogger(LogStatus.INFO, sender, message); }
        public void Info(string message, int line = 0, string member = "", string file = "") { Func.SystemLogger(LogStatus.INFO, Where(message, line, member, file)); }
        public void Warn(object sender, string message) { Func.SystemLogger(LogStatus.WARN, sender, message); }
        public void Warn(string message, int line = 0, string member = "", string file = "") { Func.SystemLogger(LogStatus.WARN, Where(message, line, member, file)); }
        public void Error(object sender, Exception exception) { Func.SystemLogger(LogStatus.ERROR, sender, exception.Message + Environment.NewLine + exception.StackTrace); }
        public void Error(object sender, string message) { Func.SystemLogger(LogStatus.ERROR, sender, message); }
        public void Error(string message, int line = 0, string member = "", string file = "") { Func.SystemLogger(LogStatus.ERROR, Where(message, line, member, file)); }
        public void Exception(object sender, Exception exception) { Func.SystemLogger(LogStatus.EXCEPTION, sender, exception.Message + Environment.NewLine + exception.StackTrace); }
        public void Fatal(object sender, string message) { Func.SystemLogger(LogStatus.FATAL, sender, message); }
        public void Fatal(string message, int line = 0, string member = "", string file = "") { Func.SystemLogger(LogStatus.FATAL, Where(message, line, member, file)); }
        public void RunAt(string message, int level) { Func.SystemLogger(LogStatus.TRACE, "[" + level + "] " + message); }

        private static string Where(string message, int line, string member, string file)
        {
            return string.IsNullOrEmpty(member) ? message : "[" + System.IO.Path.GetFileName(file) + ":" + line + " " + member + "] " + message;
        }
    }

    /// <summary>Hands every module the one log.</summary>
    public class CommonLogsFactory : ICommonLogsFactory
    {
        private readonly CommonLogs logs = new CommonLogs();

        public ICommonLogs GetInstance()
        {
            return logs;
        }
    }
}
