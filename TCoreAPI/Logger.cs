using System;
using I4Framework;

namespace TCoreAPI
{
    /// <summary>The developer log: lines go to the program's log file through the framework's system logger.</summary>
    public static class Logger
    {
        public static void Debug(object sender, string message)
        {
            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, sender, message);
        }

        public static void Exception(object sender, Exception ex)
        {
            Func.SystemLogger(I4Framework.Define.LogStatus.EXCEPTION, sender, ex == null ? "" : ex.Message + Environment.NewLine + ex.StackTrace);
        }

        public static void Trace(string message)
        {
            Func.SystemLogger(I4Framework.Define.LogStatus.LOGTRACE, null, message);
        }
    }
}
