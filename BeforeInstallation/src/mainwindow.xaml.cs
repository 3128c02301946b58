/*
 * Reports through the process exit code whether any running process has a name starting with
 * "TCore": 1 if so, 0 if not. The constructor calls CheckProcess, which first matches running
 * processes against a WMI Win32_Process query. If that query fails, it falls back to the plain
 * process list.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Windows;

namespace BeforeInstallation
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            this.InitializeComponent();
            // Environment.Exit ends the program inside the constructor, so the exit code is the
            // only result.
            if (CheckProcess("TCore"))
                Environment.Exit(1);
            else
                Environment.Exit(0);
        }

        private bool CheckProcess(string name)
        {
            try
            {
                try
                {
                    const string queryString = "SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process";
                    using (var searcher = new ManagementObjectSearcher(queryString))
                    using (ManagementObjectCollection results = searcher.Get())
                    {
                        // The join keeps only process ids found in both snapshots, so a process
                        // that starts or exits between the two calls is skipped.
                        foreach (var result in Process.GetProcesses().Join(
                            results.Cast<ManagementObject>(),
                            p => p.Id,
                            mo => (int) (uint) mo["ProcessId"],
                            (p, mo) => new
                            {
                                Process = p,
                                Path = (string) mo["ExecutablePath"],
                                CommandLine = (string) mo["CommandLine"]
                            }))
                        {
                            try
                            {
                                // The match is case-sensitive, so "TCoreHost" matches and "tcore"
                                // does not. ProcessName can throw for a process that has already
                                // exited, and that entry is then ignored.
                                if (result.Process.ProcessName.StartsWith(name))
                                    return true;
                            }
                            catch (Exception)
                            {
                                // ignored
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Reached when the WMI query or its casts throw.
                    var processes = Process.GetProcesses();
                    foreach (var process in processes)
                    {
                        try
                        {
                            if (process.ProcessName.StartsWith(name))
                                return true;
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }
                }

                return false;
            }
            catch (Exception)
            {
                // Any other failure counts as no match, giving exit code 0.
                return false;
            }
        }
    }
}
