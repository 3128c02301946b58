/*
 * Scans running processes at startup, pairing each Process with its WMI Win32_Process row to read
 * the executable path and command line, and adopts one app manager process and one TCore process
 * whose executables lie under this program's own folder. If either is missing, the current process
 * kills itself. Afterwards, each app manager exit triggers a restart with the argument "Respawn"
 * three seconds later, provided TCore is still tracked, while a TCore exit makes this process kill
 * itself. The appm, tcore and appm_path fields carry this state between the scan and the exit
 * handlers.
 */
namespace AppManagerDetector
{
    using System;
    using System.Linq;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Diagnostics;
    using System.Threading;
    using System.Management;
    using System.Reflection;


    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Process names, without ".exe", that can be adopted as the app manager.
        /// </summary>
        string[] watchlist = { "I4Framework", "AlgoStars", "AppManager", "MCTrader", "TOUCHANCE", "AlgoMaster", "MCVolTrader", "TCVolTrader" };

        /// <summary>
        /// Null means no app manager is tracked; Appm_Exited clears it and RespawnAppm refills it.
        /// </summary>
        Process appm = null;
        Process tcore = null;
        /// <summary>
        /// Path of the adopted app manager, reused by RespawnAppm; stays empty if none was adopted.
        /// </summary>
        string appm_path = "";

        public MainWindow()
        {
            InitializeComponent();
            Log("InitializeComponent");
            AddWatch();
        }

        /// <summary>
        /// The body is empty, so the Log calls produce no output.
        /// </summary>
        private void Log(string msg)
        {
        }

        private void AddWatch()
        {
            // The entry assembly's folder is the root; only processes whose executable path starts
            // with it are considered.
            string s = System.Reflection.Assembly.GetEntryAssembly().Location;
            FileInfo info = new FileInfo(s);
            string current_dir = info.Directory.FullName;

            Log("AddWatch dir=" + current_dir);

            var query = "SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process";
            using (var searcher = new ManagementObjectSearcher(query))
            using (var results = searcher.Get())
            {
                // The join is on process ID; WMI returns ProcessId as a boxed uint, so it is
                // unboxed as uint before the int conversion.
                var query2 = from p in Process.GetProcesses()
                             join mo in results.Cast<ManagementObject>()
                             on p.Id equals (int)(uint)mo["ProcessId"]
                             select new
                             {
                                 Process = p,
                                 Path = (string)mo["ExecutablePath"],
                                 CommandLine = (string)mo["CommandLine"],
                             };
                foreach (var item in query2)
                {
                    // A failure on one process, such as Substring on a null CommandLine, is
                    // swallowed and the scan continues.
                    try
                    {
                        if (item.Path != null)
                        {
                            if (item.Path.StartsWith(current_dir))
                            {
                                // Of the I4Framework shells only the app manager's is watched: a hosted app's shell
                                // is started as "I4Framework.exe <name> <AppId>,..." (two arguments or more).
                                if (watchlist.Contains(item.Process.ProcessName) && (item.Process.ProcessName != "I4Framework"
                                    || item.CommandLine.Substring(item.CommandLine.IndexOf(".exe", StringComparison.OrdinalIgnoreCase) + 4).Trim('"').Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length < 2))
                                {
                                    Log("AddWatch " + item.Path + " " + item.Process.Id.ToString());
                                    // Only the first match is adopted; later matches are logged
                                    // and ignored.
                                    if (appm == null)
                                    {
                                        appm = item.Process;
                                        // Exited is raised only when EnableRaisingEvents is true,
                                        // and the handler runs on a thread-pool thread rather than
                                        // the UI thread.
                                        appm.EnableRaisingEvents = true;
                                        appm.Exited += Appm_Exited;
                                        appm_path = item.Path;
                                    }
                                }
                                else if (item.Process.ProcessName == "TCore" || item.Process.ProcessName == "TCore64")
                                {
                                    Log("AddWatch " + item.Path + " " + item.Process.Id.ToString());
                                    if (tcore == null)
                                    {
                                        tcore = item.Process;
                                        tcore.EnableRaisingEvents = true;
                                        tcore.Exited += Tcore_Exited;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // Both processes must have been found, or the program ends here, inside the
            // constructor.
            if (appm == null || tcore == null)
            {
                Process.GetCurrentProcess().Kill();
            }
        }

        private void Process_Exited(object sender, EventArgs e)
        {
            Log("Process_Exited");
        }

        /// <summary>
        /// Clearing appm before calling RespawnAppm lets its "appm != null" guard pass; the
        /// 3-second Sleep blocks this callback thread.
        /// </summary>
        private void Appm_Exited(object sender, EventArgs e)
        {
            Log("Appm_Exited ExitCode=" + appm.ExitCode.ToString());
            appm.Exited -= Appm_Exited;
            appm = null;
            Thread.Sleep(3000);
            RespawnAppm();
        }

        /// <summary>
        /// Losing TCore ends the program, so the app manager is not restarted afterwards.
        /// </summary>
        private void Tcore_Exited(object sender, EventArgs e)
        {
            Log("Tcore_Exited ExitCode=" + tcore.ExitCode.ToString());
            tcore.Exited -= Tcore_Exited;
            tcore = null;
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Starts the saved executable hidden in its own folder and watches it again, so each later
        /// exit loops back through Appm_Exited.
        /// </summary>
        private void RespawnAppm()
        {
            if (tcore == null) return;
            if (appm != null) return;
            if (String.IsNullOrEmpty(appm_path)) return;
            if (File.Exists(appm_path) == false) return;

            Log("RespawnAppm appm_path=" + appm_path);
            ProcessStartInfo info_appm = new ProcessStartInfo(appm_path);
            FileInfo info = new FileInfo(appm_path);
            info_appm.WorkingDirectory = info.DirectoryName;
            info_appm.WindowStyle = ProcessWindowStyle.Hidden;
            info_appm.UseShellExecute = false;
            info_appm.CreateNoWindow = true;
            info_appm.Arguments = "Respawn";
            Process p = Process.Start(info_appm);
            // If Start returns null, appm stays null and no app manager is watched.
            if (p != null)
            {
                appm = p;
                appm.EnableRaisingEvents = true;
                appm.Exited += Appm_Exited;
            }
        }
    }
}
