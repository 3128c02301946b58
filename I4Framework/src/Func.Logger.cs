/*
 * Writes the framework's system log, one file a day under the install root's Logs folder. Every
 * overload feeds the (status, sender, string) one, which stamps the line with time, level and
 * source, then appends it under a lock and ignores any write failure.
 */
using System;
using System.IO;
using System.Text;

namespace I4Framework
{
    public static partial class Func
    {
        private static readonly object logLock = new object();

        /// <summary>The system log: one file a day, &lt;AppRootPath&gt;Logs\&lt;AppID&gt;_yyyyMMdd.log.</summary>
        private static string LogFilePath
        {
            get
            {
                // Falls back to the process's friendly name when AppID is empty, as it is outside
                // the AppFiles layout.
                string name = Prop.AppID != "" ? Prop.AppID : AppDomain.CurrentDomain.FriendlyName;
                // DateTime.Now is read on each call, so a line logged after midnight goes to the
                // next day's file.
                return Prop.AppRootPath + "Logs" + Path.DirectorySeparatorChar + name + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log";
            }
        }

        public static void SystemLogger(Define.LogStatus status, object sender, string message)
        {
            // A string sender is the source text itself; any other object gives its type's full
            // name; null gives none.
            string source = sender == null ? "" : sender as string ?? sender.GetType().FullName;
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + status + "] " + source + " " + message;
            // Keeps lines from concurrent threads of this process whole.
            lock (logLock)
            {
                try
                {
                    string path = LogFilePath;
                    // Creates Logs on first use and does nothing when it exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.AppendAllText(path, line + Environment.NewLine, Encoding.UTF8);
                }
                catch (Exception)
                {
                    // A log that cannot be written must not stop the caller.
                }
            }
        }

        public static void SystemLogger(Define.LogStatus status, object sender, string[] messages)
        {
            // A null array logs an empty message; joined lines form one entry, so only the first
            // carries the timestamp.
            SystemLogger(status, sender, string.Join(Environment.NewLine, messages ?? new string[0]));
        }

        public static void SystemLogger(Define.LogStatus status, string message)
        {
            SystemLogger(status, null, message);
        }

        /// <summary>A line without a level, logged as INFO.</summary>
        public static void SystemLogger(object sender, string message)
        {
            SystemLogger(Define.LogStatus.INFO, sender, message);
        }
    }
}
