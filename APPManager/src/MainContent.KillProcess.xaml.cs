/*
 * Shuts down app and helper processes that belong to this manager, and opens a message log window.
 * KillProcess and KillProcessAndWait match running processes to their executable paths by joining
 * Process.GetProcesses with a WMI Win32_Process query on the process id, and fall back to
 * Process.MainModule when the query throws. For "Apps", KillProcess asks apps to close through a
 * published topic, uses KillProcessAndWait to block until the chosen app processes exit, and then
 * kills what is still running. For "TCore" with useCoreQuit, it instead disconnects the APIs and
 * calls CoreQuit, with a 12-second timer that hands over to ForceKillTCore. The methods share
 * static state: the keep-alive app ids, the wait list list_wait_app_close and the Done2 signal.
 */
using CefSharp;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Xml.Linq;

namespace APPManager
{
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Blocks the caller until selected background app processes have exited or about 10
        /// seconds have passed; it never kills anything itself. Only the name "Apps" does any work,
        /// and any other name returns at once. A process is waited for when its executable lies
        /// under AppFiles, is not under a keep-alive app folder, and either its app id folder is in
        /// wait_for_kill_appids or the system name starts with AlgoM2 or AlgoMaster2. In the second
        /// case every such app is waited for.
        /// </summary>
        public static void KillProcessAndWait(string name)
        {
            try
            {
                if (name == "Apps")
                {
                    // One prefix per keep-alive id, e.g. id "abc" gives Prop.AppRootPath +
                    // "AppFiles\abc". Any process whose path starts with one of these prefixes is
                    // left out of the wait.
                    List<string> list_KeepAliveAppPath = new List<string>();

                    foreach (string display_id in list_keepAliveAppID)
                    {
                        list_KeepAliveAppPath.Add(Prop.AppRootPath + "AppFiles\\" + display_id);
                    }

                    try
                    {
                        // Asks WMI for each process's executable path, which is the first choice.
                        // If the query or the join throws, the catch below repeats the same
                        // selection using Process.MainModule.FileName instead.
                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                        using (ManagementObjectCollection results = searcher.Get())
                        {
                            // The join pairs each live Process with its WMI row by id. WMI boxes
                            // ProcessId as uint32, so it has to be unboxed as uint before it is
                            // converted to int; a direct (int) unbox would throw. Processes that
                            // appear in only one of the two lists are dropped by the inner join.
                            var query =
                                    from p in Process.GetProcesses()
                                    join mo in results.Cast<ManagementObject>()
                                    on p.Id equals (int)(uint)mo["ProcessId"]
                                    select new
                                    {
                                        Process = p,
                                        Path = (string)mo["ExecutablePath"],
                                        CommandLine = (string)mo["CommandLine"],
                                    };
                            foreach (var x in query)
                            {
                                try
                                {
                                    if (name == "Apps")
                                    {
                                        bool skip = false;
                                        foreach (string aliveAppPath in list_KeepAliveAppPath)
                                        {
                                            // ExecutablePath can be null for processes whose image
                                            // WMI can't report, so each path test checks for null
                                            // first. StartsWith is a plain prefix test on the path
                                            // string.
                                            if (x.Path != null && x.Path.StartsWith(aliveAppPath))
                                            {
                                                skip = true;
                                                break;
                                            }
                                        }
                                        // Only executables somewhere below Prop.AppRootPath +
                                        // "AppFiles" count as app processes. Anything else,
                                        // including the manager's own helpers, is ignored here.
                                        if (!skip && x.Path != null && x.Path.StartsWith(Prop.AppRootPath + "AppFiles"))
                                        {
                                            //背景應用程式關閉要改成等待關閉, 避免閃退
                                            DirectoryInfo search_dir = new DirectoryInfo(Prop.AppRootPath + "AppFiles");
                                            FileInfo file = new FileInfo(x.Path);
                                            DirectoryInfo search_subdir = file.Directory;
                                            // Climbs from the executable's folder until its parent
                                            // is the AppFiles folder, so search_subdir ends on the
                                            // top-level app folder. Example: for
                                            // ...\AppFiles\abc\bin\x.exe it starts at ...\abc\bin,
                                            // sees that the parent ...\abc is not AppFiles, moves
                                            // up to ...\abc, whose parent is AppFiles, and stops.
                                            // app_id_dir is then "abc".
                                            while (true)
                                            {
                                                if (search_subdir.Parent.FullName == search_dir.FullName)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    search_subdir = search_subdir.Parent;
                                                }
                                            }
                                            string app_id_dir = search_subdir.Name;

                                            // The wait happens per app id, unless the system name
                                            // starts with AlgoM2 or AlgoMaster2. In that case the
                                            // id list is not consulted and every non-keep-alive
                                            // app process is queued.
                                            if (wait_for_kill_appids.Contains(app_id_dir) || TCSystemName.StartsWith("AlgoM2") || TCSystemName.StartsWith("AlgoMaster2"))
                                            {
                                                // Adds the process to the shared static list.
                                                // Nothing here clears the list first, so entries
                                                // from earlier calls that are still present stay in
                                                // it and are polled again below.
                                                list_wait_app_close.Add(x.Process);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one process, such as a thrown error during the
                                    // directory climb, is logged, and the loop goes on with the
                                    // next process.
                                    Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Fallback when WMI is unavailable. The same rules are applied, with the
                        // path taken from MainModule.FileName.
                        Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);

                        Process[] allprocess = Process.GetProcesses();
                        foreach (Process p in allprocess)
                        {
                            try
                            {
                                if (name == "Apps")
                                {
                                    bool skip = false;
                                    foreach (string kill_app in list_KeepAliveAppPath)
                                    {
                                        // Reading MainModule can throw for processes this one may
                                        // not inspect. The empty catch below then silently skips
                                        // that process instead of logging it.
                                        if (p.MainModule.FileName != null && p.MainModule.FileName.StartsWith(kill_app))
                                        {
                                            skip = true;
                                            break;
                                        }
                                    }
                                    // This test has no null check on FileName, unlike the
                                    // keep-alive test above. Any exception it raises lands in the
                                    // silent catch.
                                    if (!skip && p.MainModule.FileName.StartsWith(Prop.AppRootPath + "AppFiles"))
                                    {
                                        //背景應用程式關閉要改成等待關閉, 避免閃退
                                        DirectoryInfo search_dir = new DirectoryInfo(Prop.AppRootPath + "AppFiles");
                                        FileInfo file = new FileInfo(p.MainModule.FileName);
                                        DirectoryInfo search_subdir = file.Directory;
                                        while (true)
                                        {
                                            if (search_subdir.Parent.FullName == search_dir.FullName)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                search_subdir = search_subdir.Parent;
                                            }
                                        }
                                        string app_id_dir = search_subdir.Name;

                                        if (wait_for_kill_appids.Contains(app_id_dir) || TCSystemName.StartsWith("AlgoM2") || TCSystemName.StartsWith("AlgoMaster2"))
                                        {
                                            list_wait_app_close.Add(p);
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    //等待要殺掉的程式終止
                    Thread get_thread = new Thread(() =>
                    {
                        // Polls on a separate thread that is joined at once, so the calling thread
                        // still blocks for the whole wait.
                        try
                        {
                            int timeout_count = 0;
                            // At most 20 rounds of 500 ms, so the wait is about 10 s at the
                            // longest. It ends early once every queued process has exited. With an
                            // empty list the loop doesn't run, and the wait ends at once.
                            while (list_wait_app_close.Count > 0 && timeout_count < 20)
                            {
                                Thread.Sleep(500);
                                timeout_count++;

                                // Iterates over a ToList snapshot because removing from the list
                                // being enumerated would throw. Processes still running after the
                                // last round stay in the shared list.
                                foreach (Process proc in list_wait_app_close.ToList())
                                {
                                    if (proc.HasExited)
                                    {
                                        list_wait_app_close.Remove(proc);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    });
                    // The thread is started and then joined right away. Any exception inside the
                    // lambda is logged there and does not reach the caller.
                    get_thread.SetApartmentState(ApartmentState.MTA);
                    get_thread.Start();
                    get_thread.Join();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Kills processes that match name. It returns true when the pass completes and false only
        /// when an exception reaches the outer catch; failures on single processes are logged or
        /// swallowed and do not change the result. useCoreQuit together with "TCore" selects the
        /// disconnect-and-CoreQuit path instead of killing. killMCApp allows killing processes
        /// under the MC install roots. bForceKillTCore overrides both the KillTCore setting and the
        /// JALRELOR rule below.
        /// </summary>
        public static bool KillProcess(string name, bool useCoreQuit = false, bool killMCApp = true, bool bForceKillTCore = false)
        {
            Func.SystemLogger(Define.LogStatus.INFO, null, "[KillProcess] name=" + name + 
                                                            " useCoreQuit=" + useCoreQuit.ToString() + 
                                                            " killMCApp=" + killMCApp.ToString() + 
                                                            " bForceKillTCore=" + bForceKillTCore.ToString());

            try
            {
                // This early return skips the Done2 signal that the other exits set.
                if (name == "TCore" && ServerClientMode == true)
                {
                    //ServerClientMode do not kill TCore
                    Trace.WriteLine("[KillProcess] ServerClientMode do NOT kill TCore");
                    return true;
                }
                // JALRELOR systems keep chart-app processes alive unless the caller forces the
                // TCore kill.
                if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                {
                    // Only a forced TCore kill keeps killMCApp as the caller passed it on these
                    // systems.
                    if (bForceKillTCore==false)
                    {
                        killMCApp = false;
                        Func.SystemLogger(Define.LogStatus.INFO, null, "[KillProcess] JALRELOR set killMCApp=" + killMCApp.ToString());
                    }
                }

                // Counts running TCore instances. More than one instance turns off MC process
                // killing further down.
                int tcore_exe_count = 0;
                try
                {
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                    using (ManagementObjectCollection results = searcher.Get())
                    {
                        var query =
                                from p in Process.GetProcesses()
                                join mo in results.Cast<ManagementObject>()
                                on p.Id equals (int)(uint)mo["ProcessId"]
                                select new
                                {
                                    Process = p,
                                    Path = (string)mo["ExecutablePath"],
                                    CommandLine = (string)mo["CommandLine"],
                                };
                        foreach (var x in query)
                        {
                            try
                            {
                                // Exact name match here, unlike the StartsWith(name) test used
                                // later, which would also match other names that begin with TCore.
                                if (x.Process.ProcessName == "TCore" || x.Process.ProcessName == "TCore64")
                                {
                                    Trace.WriteLine("[KillProcess] found TCore.exe Path=" + x.Path);
                                    tcore_exe_count++;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        Trace.WriteLine("[KillProcess] tcore_exe_count=" + tcore_exe_count.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);

                    Process[] allProcess = Process.GetProcesses();
                    foreach (Process p in allProcess)
                    {
                        try
                        {
                            if (p.ProcessName == "TCore" || p.ProcessName == "TCore64")
                            {
                                Trace.WriteLine("[KillProcess] found TCore.exe Path=" + p.MainModule.FileName);
                                tcore_exe_count++;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    Trace.WriteLine("[KillProcess] tcore_exe_count=" + tcore_exe_count.ToString());
                }
                // Example: with TCore and TCore64 both running, the count is 2, so killMCApp
                // becomes false and the kill pass below leaves processes under mc_root32 and
                // mc_root64 alone.
                if (tcore_exe_count > 1)
                {
                    killMCApp = false;
                    Func.SystemLogger(Define.LogStatus.INFO, null, "[KillProcess] tcore_exe_count=" + tcore_exe_count.ToString() + " set killMCApp=" + killMCApp.ToString());
                }

                // For "Apps", the graceful close is tried first, and only while the member API is
                // connected; otherwise the code goes straight to the kill pass below.
                if (name == "Apps")
                {
                    Func.SystemLogger(Define.LogStatus.INFO, null, "send topic App_CloseApp");
                    //發送App_CloseApp,優先關閉所有APP

                    //如果member API還連線則繼續往下做
                    if (memberAPI != null && memberAPI_connected == true)
                    {
                        // The App_CloseApp topic asks running apps to close themselves.
                        // KillProcessAndWait then blocks for up to about 10 s on the selected
                        // apps, and a further 2 s pause follows before the kill pass in the else
                        // branch below forcibly kills whatever is still running.
                        object return_value = "";
                        memberAPI.TopicPublish("App_CloseApp", 0, "", ref return_value);


                        //上面會關掉所有的APP
                        KillProcessAndWait("Apps");
                        Thread.Sleep(2000);

                    }
                }

                // Graceful TCore shutdown. Because this is an if/else, choosing it means no
                // process is killed by this method, other than by the timer below.
                if (useCoreQuit && name == "TCore")
                {
                    try
                    {
                        Timer timer = null;

                        // The KillTCore global setting defaults to "1" when it is absent. When it
                        // is "0", no fallback timer is armed and a hanging disconnect is not cut
                        // short by a forced kill.
                        if (Func.GetAppGlobalPermanentData("KillTCore", "1", false) == "1")
                        {
                            // One-shot timer: due in 12,000 ms with a period of 0, so
                            // ForceKillTCore runs once on a thread pool thread if the disconnect
                            // sequence below has not finished by then.
                            timer = new Timer(ForceKillTCore, null, (int)(12 * 1000), 0);
                        }

                        Trace.WriteLine("TCore CoreQuit & Disconnect......start");

                        // The quote and trade account APIs and the advanced APIs disconnect first;
                        // member login is handled last, after a short pause.
                        if (QuoteAccountAPI != null)
                        {
                            Trace.WriteLine("QuoteAccountAPI Disconnect");
                            QuoteAccountAPI.Disconnect();
                            Trace.WriteLine("QuoteAccountAPI Disconnect over");
                        }

                        if (TradeAccountAPI != null)
                        {
                            Trace.WriteLine("TradeAccountAPI Disconnect");
                            TradeAccountAPI.Disconnect();
                            Trace.WriteLine("TradeAccountAPI Disconnect over");
                        }

                        // The connected flag is cleared before Disconnect, so it already reads
                        // false if Disconnect throws or is still running.
                        if (QuoteAdvAPI != null && quoteAdvAPI_connected == true)
                        {
                            Trace.WriteLine("QuoteAdvAPI Disconnect");
                            quoteAdvAPI_connected = false;
                            QuoteAdvAPI.Disconnect();
                            Trace.WriteLine("QuoteAdvAPI Disconnect over");
                        }

                        if (TradeAdvAPI != null)
                        {
                            Trace.WriteLine("TradeAdvAPI Disconnect");
                            TradeAdvAPI.Disconnect();
                            Trace.WriteLine("TradeAdvAPI Disconnect over");
                        }

                        if (QuoteAPI != null && quoteAPI_connected == true)
                        {
                            Trace.WriteLine("QuoteAPI Disconnect");
                            quoteAPI_connected = false;
                            QuoteAPI.Disconnect();
                            Trace.WriteLine("QuoteAPI Disconnect over");
                        }

                        // Gives the earlier disconnects 500 ms before CoreQuit is sent through the
                        // member API.
                        Thread.Sleep(500);

                        if (memberAPI != null)
                        {
                            Trace.WriteLine("MemberLoginAPI CoreQuit");
                            // CoreQuit is sent whenever memberAPI exists. Disconnect follows only
                            // if the member API is still marked connected.
                            memberAPI.CoreQuit();
                            Trace.WriteLine("MemberLoginAPI CoreQuit over");

                            if (memberAPI_connected == true)
                            {
                                Trace.WriteLine("MemberLoginAPI Disconnect");
                                memberAPI.Disconnect();
                                Trace.WriteLine("MemberLoginAPI Disconnect over");
                            }
                        }

                        Trace.WriteLine("TCore CoreQuit & Disconnect......OK");

                        // Disposing the timer here cancels the forced kill when everything
                        // finished within 12 s. This point is not reached if an exception jumps to
                        // the empty catch, so an armed timer is then left in place.
                        if (timer != null)
                        {
                            timer.Dispose();
                            timer = null;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // kill TCore's child process
                    DirectoryInfo di = new DirectoryInfo(Common.GetTCoreExeFilepath());

                    // The TCore executable's folder, e.g. "D:\T\TCore.exe" gives "D:\T". Processes
                    // matched by name are killed only when their executable lies under this folder
                    // or under Prop.AppRootPath.
                    string tcore_folder = di.Parent.FullName;
                    List<string> list_KeepAliveAppPath = new List<string>();

                    foreach (string display_id in list_keepAliveAppID)
                    {
                        list_KeepAliveAppPath.Add(Prop.AppRootPath + "AppFiles\\" + display_id);
                    }
                    // The service key list is read here because the IsM2 branch below checks it
                    // for the MC service key.
                    Common.GetAppServiceKeyList();
                    Func.SystemLogger(Define.LogStatus.INFO, "MainContent", "7 AppServiceKeyList = " + AppServiceKeyList);

                    try
                    {
                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                        using (ManagementObjectCollection results = searcher.Get())
                        {
                            var query =
                                    from p in Process.GetProcesses()
                                    join mo in results.Cast<ManagementObject>()
                                    on p.Id equals (int)(uint)mo["ProcessId"]
                                    select new
                                    {
                                        Process = p,
                                        Path = (string)mo["ExecutablePath"],
                                        CommandLine = (string)mo["CommandLine"],
                                    };
                            foreach (var x in query)
                            {
                                try
                                {
                                    // App kill pass. It covers every non-keep-alive process under
                                    // AppFiles, plus MC processes when MC is licensed or enabled
                                    // through the M2 service key.
                                    if (name == "Apps")
                                    {
                                        bool skip = false;
                                        foreach (string aliveAppPath in list_KeepAliveAppPath)
                                        {
                                            if (x.Path != null && x.Path.StartsWith(aliveAppPath))
                                            {
                                                skip = true;
                                                break;
                                            }
                                        }
                                        if (!skip)
                                        {
                                            // Kill followed by WaitForExit blocks until the
                                            // process is gone, so each kill finishes before the
                                            // next process is looked at.
                                            if (x.Path != null && x.Path.StartsWith(Prop.AppRootPath + "AppFiles"))
                                            {
                                                Func.SystemLogger(Define.LogStatus.INFO, null, "[KillProcess] kill app process path=" + x.Path);
                                                x.Process.Kill();
                                                x.Process.WaitForExit();
                                            }
                                            else if (Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission == true)
                                            {
                                                // killMCApp may already have been cleared above by
                                                // the JALRELOR rule or by finding more than one
                                                // TCore instance.
                                                if (killMCApp == true)
                                                {
                                                    // The empty-root guard matters because every string
                                                    // starts with "", so an unset root would otherwise
                                                    // match every process. The 32-bit and 64-bit roots
                                                    // are tested separately.
                                                    if (Common.mc_root32 != "" && x.Path != null && x.Path.StartsWith(Common.mc_root32))
                                                    {
                                                        Func.SystemLogger(Define.LogStatus.INFO, null, "[KillProcess] kill MC process path=" + x.Path);
                                                        x.Process.Kill();
                                                        x.Process.WaitForExit();
                                                    }
                                                    if (Common.mc_root64 != "" && x.Path != null && x.Path.StartsWith(Common.mc_root64))
                                                    {
                                                        Func.SystemLogger(Define.LogStatus.INFO, null, "[KillProcess] kill MC process path=" + x.Path);
                                                        x.Process.Kill();
                                                        x.Process.WaitForExit();
                                                    }
                                                }
                                            }
                                            else if (Common.IsM2 == true && AppServiceKeyList.Contains(Common.mc_service_key))
                                            {
                                                // Same MC kill rules as the branch above, reached on
                                                // M2 systems whose service key list contains the MC
                                                // service key.
                                                if (killMCApp == true)
                                                {
                                                    if (Common.mc_root32 != "" && x.Path != null && x.Path.StartsWith(Common.mc_root32))
                                                    {
                                                        Func.SystemLogger(Define.LogStatus.INFO, null, "[KillProcess] kill MC process path=" + x.Path);
                                                        x.Process.Kill();
                                                        x.Process.WaitForExit();
                                                    }
                                                    if (Common.mc_root64 != "" && x.Path != null && x.Path.StartsWith(Common.mc_root64))
                                                    {
                                                        Func.SystemLogger(Define.LogStatus.INFO, null, "[KillProcess] kill MC process path=" + x.Path);
                                                        x.Process.Kill();
                                                        x.Process.WaitForExit();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (x.Process.ProcessName.StartsWith(name) && x.Path != null && x.Path.StartsWith(tcore_folder))
                                    {
                                        // For any name other than "Apps", the name is a prefix of
                                        // the process name, so "TCore" matches both TCore and
                                        // TCore64. Only executables under the TCore folder are
                                        // taken in this branch. TCore itself is killed only if the
                                        // KillTCore setting is "1" or the caller forces it.
                                        if (name == "TCore")
                                        {
                                            if ((Func.GetAppGlobalPermanentData("KillTCore", "1", false) == "1") || (bForceKillTCore == true))
                                            {
                                                Func.SystemLogger(Define.LogStatus.INFO, null, "[KillProcess] kill TCore process path=" + x.Path);
                                                x.Process.Kill();
                                                x.Process.WaitForExit();
                                            }
                                            else
                                            {
                                                Func.SystemLogger(Define.LogStatus.INFO, Application.Current, "[KillProcess] KillTCore = 0 ...... Do NOT kill TCore!!");
                                            }
                                        }
                                        else
                                        {
                                            // Other helpers from the TCore folder whose process
                                            // name starts with name are killed without any setting
                                            // check.
                                            x.Process.Kill();
                                            x.Process.WaitForExit();
                                        }
                                    }
                                    else if (x.Process.ProcessName.StartsWith(name) && x.Path != null && x.Path.StartsWith(Prop.AppRootPath))
                                    {
                                        // Second match for names outside the TCore folder: any
                                        // process whose name starts with name and whose executable
                                        // lies under the manager's root path.
                                        Func.SystemLogger(Define.LogStatus.INFO, null, "[KillProcess] kill process path=" + x.Path);
                                        x.Process.Kill();
                                        x.Process.WaitForExit();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failed kill, e.g. access denied or the process already
                                    // gone, is logged, and the pass moves on to the next process.
                                    Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Fallback pass with the same rules, reading paths from
                        // MainModule.FileName. Here the per-process catch is empty, so failures
                        // are not logged.
                        Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);

                        Process[] allprocess = Process.GetProcesses();
                        foreach (Process p in allprocess)
                        {
                            try
                            {
                                if (name == "Apps")
                                {
                                    bool skip = false;
                                    foreach (string kill_app in list_KeepAliveAppPath)
                                    {
                                        // No null check here: a null FileName or a MainModule that
                                        // can't be read throws and skips the process silently.
                                        if (p.MainModule.FileName.StartsWith(kill_app))
                                        {
                                            skip = true;
                                            break;
                                        }
                                    }
                                    if (!skip)
                                    {
                                        if (p.MainModule.FileName.StartsWith(Prop.AppRootPath + "AppFiles"))
                                        {
                                            Func.SystemLogger(Define.LogStatus.INFO, null, "[KillProcess] kill app process path=" + p.MainModule.FileName);
                                            p.Kill();
                                            p.WaitForExit();
                                        }
                                        else if (Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission == true)
                                        {
                                            if (killMCApp == true)
                                            {
                                                if (Common.mc_root32 != "" && p.MainModule.FileName.StartsWith(Common.mc_root32))
                                                {
                                                    Func.SystemLogger(Define.LogStatus.INFO, null, "[KillProcess] kill MC process path=" + p.MainModule.FileName);
                                                    p.Kill();
                                                    p.WaitForExit();
                                                }
                                                if (Common.mc_root64 != "" && p.MainModule.FileName.StartsWith(Common.mc_root64))
                                                {
                                                    Func.SystemLogger(Define.LogStatus.INFO, null, "[KillProcess] kill MC process path=" + p.MainModule.FileName);
                                                    p.Kill();
                                                    p.WaitForExit();
                                                }
                                            }
                                        }
                                        else if (Common.IsM2 == true && AppServiceKeyList.Contains(Common.mc_service_key))
                                        {
                                            if (killMCApp == true)
                                            {
                                                if (Common.mc_root32 != "" && p.MainModule.FileName.StartsWith(Common.mc_root32))
                                                {
                                                    Func.SystemLogger(Define.LogStatus.INFO, null, "[KillProcess] kill MC process path=" + p.MainModule.FileName);
                                                    p.Kill();
                                                    p.WaitForExit();
                                                }
                                                if (Common.mc_root64 != "" && p.MainModule.FileName.StartsWith(Common.mc_root64))
                                                {
                                                    Func.SystemLogger(Define.LogStatus.INFO, null, "[KillProcess] kill MC process path=" + p.MainModule.FileName);
                                                    p.Kill();
                                                    p.WaitForExit();
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (p.ProcessName.StartsWith(name) && p.MainModule.FileName.StartsWith(tcore_folder))
                                {
                                    if (name == "TCore")
                                    {
                                        if ((Func.GetAppGlobalPermanentData("KillTCore", "1", false) == "1") || (bForceKillTCore == true))
                                        {
                                            Func.SystemLogger(Define.LogStatus.INFO, null, "[KillProcess] kill TCore process path=" + p.MainModule.FileName);
                                            p.Kill();
                                            p.WaitForExit();
                                        }
                                        else
                                        {
                                            Func.SystemLogger(Define.LogStatus.INFO, Application.Current, "[KillProcess] KillTCore = 0 ...... Do NOT kill TCore!!");
                                        }
                                    }
                                    else
                                    {
                                        p.Kill();
                                        p.WaitForExit();
                                    }
                                }
                                else if (p.ProcessName.StartsWith(name) && p.MainModule.FileName.StartsWith(Prop.AppRootPath))
                                {
                                    Func.SystemLogger(Define.LogStatus.INFO, null, "[KillProcess] kill process path=" + p.MainModule.FileName);
                                    p.Kill();
                                    p.WaitForExit();
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

                // Done2 is set on both the normal and the exception path, so a thread waiting on
                // it is released whichever way the method ends.
                Func.SystemLogger(Define.LogStatus.INFO, null, "[KillProcess] return true bForceKillTCore=" + bForceKillTCore.ToString());
                if (Done2 != null)
                {
                    TCoreAPI.Logger.Debug("MainContent.KillProcess", "Done2.Set...1");
                    Done2.Set();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Only exceptions outside the per-process catches get here, for example from the
                // TCore path lookup. They turn the result into false.
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                Func.SystemLogger(Define.LogStatus.INFO, null, "[KillProcess] exception --> return false");
                if (Done2 != null)
                {
                    TCoreAPI.Logger.Debug("MainContent.KillProcess", "Done2.Set...2");
                    Done2.Set();
                }
                return false;
            }
        }

        /// <summary>
        /// Timer callback armed by the CoreQuit path. It runs on a thread pool thread, ignores
        /// state, and kills every process whose name starts with TCore and whose executable lies in
        /// the TCore folder, whatever the KillTCore setting says. It then calls
        /// StartUpdateI4Framework.
        /// </summary>
        static public void ForceKillTCore(object state)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(Common.GetTCoreExeFilepath());

                string tcore_folder = di.Parent.FullName;

                try
                {
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                    using (ManagementObjectCollection results = searcher.Get())
                    {
                        var query =
                                from p in Process.GetProcesses()
                                join mo in results.Cast<ManagementObject>()
                                on p.Id equals (int)(uint)mo["ProcessId"]
                                select new
                                {
                                    Process = p,
                                    Path = (string)mo["ExecutablePath"],
                                    CommandLine = (string)mo["CommandLine"],
                                };
                        foreach (var x in query)
                        {
                            try
                            {
                                // The null check is needed because WMI may give no path for some
                                // processes, and such processes are skipped.
                                if (x.Process.ProcessName.StartsWith("TCore") && x.Path != null && x.Path.StartsWith(tcore_folder))
                                {
                                    Func.SystemLogger(Define.LogStatus.INFO, null, "[ForceKillTCore] kill TCore process path=" + x.Path);
                                    x.Process.Kill();
                                    x.Process.WaitForExit();
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);

                    Process[] allprocess = Process.GetProcesses();
                    foreach (Process p in allprocess)
                    {
                        try
                        {
                            // Fallback when WMI fails. Processes whose MainModule can't be read
                            // throw and are skipped by the empty catch.
                            if (p.ProcessName.StartsWith("TCore") && p.MainModule.FileName.StartsWith(tcore_folder))
                            {
                                Func.SystemLogger(Define.LogStatus.INFO, null, "[ForceKillTCore] kill TCore process path=" + p.MainModule.FileName);
                                p.Kill();
                                p.WaitForExit();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // Runs after the kill pass even when both process enumerations failed, but not
                // when the TCore path lookup above throws.
                StartUpdateI4Framework();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Brings the existing log window to the front, or builds a new one. The window and viewer
        /// are kept in fields, so at most one log window exists while they are set; the Closed
        /// handler clears them.
        /// </summary>
        public void ShowSystemMessageLog()
        {
            try
            {
                // IsLoaded is checked as well as null, so a window that exists but was never
                // loaded or already unloaded is rebuilt rather than reused.
                if (systemMessageLogWindow != null && systemMessageLogWindow.IsLoaded)
                {
                    // Turning Topmost on and then off lifts the window above others once without
                    // keeping it pinned on top.
                    systemMessageLogWindow.Topmost = true;
                    systemMessageLogWindow.Show();
                    systemMessageLogWindow.Activate();
                    systemMessageLogWindow.Topmost = false;
                }
                else
                {
                    systemMessageLogViewer = new APPManager.SystemMessageLogViewer();
                    systemMessageLogWindow = new Window();
                    // Both handlers are attached to every new window. Closed clears the fields so
                    // the next call builds a fresh window.
                    systemMessageLogWindow.KeyDown += systemMessageLogWindow_KeyDown;
                    systemMessageLogWindow.Style = Func.GetResource("AppWindowStyle", null) as Style;
                    systemMessageLogWindow.Closed += systemMessageLogWindow_Closed;
                    systemMessageLogWindow.ResizeMode = ResizeMode.NoResize;
                    systemMessageLogWindow.Icon = Application.Current.MainWindow.Icon;
                    systemMessageLogWindow.Title = Func.GetResource("APPM.k811", "Message Log").ToString();
                    systemMessageLogWindow.Height = 550;
                    systemMessageLogWindow.Width = 410;
                    systemMessageLogWindow.Content = systemMessageLogViewer;

                    // Places the window at the bottom right of the work area, leaving
                    // notify_message_width free at the right edge. Example: work area right 1920
                    // and bottom 1040 gives Left = 1920 - 410 - notify_message_width and Top =
                    // 1040 - 550 = 490.
                    Rect workArea = SystemParameters.WorkArea;
                    systemMessageLogWindow.Left = workArea.Right - systemMessageLogWindow.Width - notify_message_width;
                    systemMessageLogWindow.Top = workArea.Bottom - systemMessageLogWindow.Height;

                    systemMessageLogWindow.Topmost = true;
                    systemMessageLogWindow.Show();
                    systemMessageLogWindow.Activate();
                    systemMessageLogWindow.Topmost = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Lets Esc close the log window; any other key is ignored.
        /// </summary>
        private void systemMessageLogWindow_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                {
                    systemMessageLogWindow.Close();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clears both fields so ShowSystemMessageLog builds a new window and viewer next time
        /// instead of reusing a closed one.
        /// </summary>
        private void systemMessageLogWindow_Closed(object sender, EventArgs e)
        {
            systemMessageLogWindow = null;
            systemMessageLogViewer = null;
        }
    }
}
