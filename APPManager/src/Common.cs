/*
 * Holds static helpers for the application manager. They stop and relaunch a hidden detector
 * executable under the global root path, stop TCore and run its component registration batch file,
 * and delete directories, announcement files and old logs. They also publish a setting and query
 * permissions through MainContent.memberAPI, parse update text, open a certificate page or
 * program, and make HTTP calls for the public IP and a login password check. Most methods catch
 * exceptions and only log them, so callers see at most a false or empty result. Statics such as
 * MyIP, PackLogDays, BackupDays and RenderModeSoftwareOnly are shared across methods; Check90
 * sends MyIP, so it carries the value from the last GetPublicIP call.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TCoreAPI; 

namespace APPManager
{
    public static partial class Common
    {
        /// <summary>
        /// Native user32 call used by the Window overload further down; passing true for bInvert
        /// toggles the window's flash state once.
        /// </summary>
        [DllImport("user32")]
        public static extern int FlashWindow(IntPtr hwnd, bool bInvert);

        /// <summary>
        /// Ends every running process whose executable path equals the detector path built from
        /// Prop.AppGlobalRootPath. The comparison is exact, case-sensitive string equality, so the
        /// same file reached through a differently cased path is not matched here.
        /// </summary>
        public static void KillAppManagerDetector()
        {
            Func.SystemLogger(I4Framework.Define.LogStatus.SYS_DEBUG, Application.Current, "[KillAppManagerDetector] start");
            string path = Prop.AppGlobalRootPath + "AppManagerDetector.exe";
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                {
                    using (ManagementObjectCollection moc = searcher.Get())
                    {
                        // WMI supplies the full ExecutablePath that Process alone may not expose.
                        // ProcessId comes back boxed as uint, so it is unboxed as uint and then
                        // cast to int to match Process.Id. A process that starts or exits between
                        // the two snapshots drops out of the join.
                        var processesWithPath = System.Diagnostics.Process.GetProcesses().Join(
                             moc.Cast<ManagementObject>(),
                             p => p.Id,
                             mo => (int)(uint)mo["ProcessId"],
                             (p, mo) => new
                             {
                                 Process = p,
                                 Path = (string)mo["ExecutablePath"],
                                 CommandLine = (string)mo["CommandLine"],
                             });
                        foreach (var p in processesWithPath)
                        {
                            // Each kill has its own catch, so a process that has already exited or
                            // cannot be opened is skipped and the loop continues.
                            try
                            {
                                if (p.Path != null && p.Path == path)
                                {
                                    p.Process.Kill();
                                    Func.SystemLogger(I4Framework.Define.LogStatus.SYS_DEBUG, Application.Current, "[KillAppManagerDetector] kill old " + path);
                                }
                            }
                            catch (Exception) { }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Runs only when the WMI query fails. It scans the processes again and reads
                // MainModule.FileName with a prefix match. Reading MainModule throws for processes
                // this one cannot open, and the inner catch skips them.
                Func.SystemLogger(I4Framework.Define.LogStatus.SYS_ERROR, "Common", ex.Message + Environment.NewLine + ex.StackTrace);

                foreach (System.Diagnostics.Process p in System.Diagnostics.Process.GetProcesses())
                {
                    try
                    {
                        if (p.MainModule.FileName.StartsWith(path))
                        {
                            p.Kill();
                            Func.SystemLogger(I4Framework.Define.LogStatus.SYS_DEBUG, Application.Current, "[ExecuteAppManagerDetector] kill old " + path);
                        }
                    }
                    catch (Exception) { }
                };
            }
        }

        /// <summary>
        /// Starts a fresh, hidden detector instance and does nothing if the executable is absent.
        /// Earlier instances are stopped first, and failures there are ignored, so a repeated call
        /// replaces the running copy instead of adding another.
        /// </summary>
        public static void ExecuteAppManagerDetector()
        {
            try
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYS_DEBUG, Application.Current, "[ExecuteAppManagerDetector] start");
                string filePath = Prop.AppGlobalRootPath + "AppManagerDetector.exe";
                if (System.IO.File.Exists(filePath))
                {
                    KillAppManagerDetector();
                    ProcessStartInfo startInfo = new ProcessStartInfo(filePath);
                    FileInfo f = new FileInfo(filePath);
                    // The working directory is the executable's own folder rather than this
                    // process's current directory.
                    startInfo.WorkingDirectory = f.DirectoryName;
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    // With UseShellExecute false, CreateNoWindow takes effect and no console
                    // window appears.
                    startInfo.UseShellExecute = false;
                    startInfo.CreateNoWindow = true;
                    System.Diagnostics.Process.Start(startInfo);
                    Func.SystemLogger(I4Framework.Define.LogStatus.SYS_DEBUG, Application.Current, "[ExecuteAppManagerDetector] Process.Start " + filePath);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYS_ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Stops TCore, then runs Components\RegMemAPI.bat beside the TCore executable and waits
        /// for it to finish. It returns early without setting flag_RegisterTCoreComponents in
        /// respawn mode or when the permanent setting KillTCore is "0" (default "1"). Otherwise the
        /// flag is set at the end even when KillProcess returned false or the batch file was
        /// missing. Only a thrown exception leaves it unset.
        /// </summary>
        public static void RegisterTCoreComponents()
        {
            try
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYS_DEBUG, null, "[RegisterTCoreComponents] start");
                
                if (MainContent.RespawnMode)
                {
                    return;
                }

                string killTCore = Func.GetAppGlobalPermanentData("KillTCore", "1");
                if (killTCore == "0")
                {
                    return;
                }

                Logger.Debug("Common", "call KillProcess 3");
                // Registration happens only when KillProcess reports that TCore was stopped;
                // otherwise control goes straight to the end log line.
                if (MainContent.KillProcess("TCore", false, true))
                {
                    // Adds the suffix at most once for SIM sessions. For example, "ABC" becomes
                    // "ABC_SIM", and a later call leaves "ABC_SIM" unchanged.
                    if (SessionType == "SIM" && !MainContent.TCSystemName.EndsWith("_SIM"))
                    {
                        MainContent.TCSystemName += "_SIM";
                    }

                    if (System.IO.File.Exists(GetTCoreExeFilepath()))
                    {
                        FileInfo f = new FileInfo(GetTCoreExeFilepath());
                        string bat = f.DirectoryName + "\\Components\\RegMemAPI.bat";
                        if (System.IO.File.Exists(bat))
                        {
                            Func.SystemLogger(I4Framework.Define.LogStatus.SYS_DEBUG, Application.Current, "[RegisterTCoreComponents] TCore開始註冊元件 " + bat);
                            ProcessStartInfo startInfo = new ProcessStartInfo();
                            startInfo.FileName = bat;
                            FileInfo f2 = new FileInfo(bat);
                            DirectoryInfo d = new DirectoryInfo(f2.DirectoryName);
                            startInfo.WorkingDirectory = d.Parent.FullName;
                            startInfo.UseShellExecute = false;
                            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            startInfo.CreateNoWindow = true;
                            // The runas verb is set only when the user is in the administrator
                            // role and the OS major version is 6 or later.
                            if (IsInRole_Administrator && Environment.OSVersion.Version.Major >= 6)
                            {
                                startInfo.Verb = "runas";
                            }
                            Process proc = System.Diagnostics.Process.Start(startInfo);
                            // Blocks the caller with no timeout until the batch file exits.
                            proc.WaitForExit();
                            proc.Close();
                            Func.SystemLogger(I4Framework.Define.LogStatus.SYS_DEBUG, Application.Current, "[RegisterTCoreComponents] TCore註冊元件成功");
                        }
                        else
                        {
                            Func.SystemLogger(I4Framework.Define.LogStatus.SYS_DEBUG, Application.Current, "[RegisterTCoreComponents] RegMemAPI.bat 不存在 " + bat);
                        }
                    }
                    else
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.SYS_DEBUG, Application.Current, "[RegisterTCoreComponents] TCore.exe/TCore64.exe 不存在");
                        // With TCore missing, the user is shown a message and the whole manager is
                        // shut down: Apps and TCore are stopped, the tray icon is disposed, the
                        // mouse hook is removed, the detector is stopped and this process is
                        // killed. Because && short-circuits, TCore is not stopped if stopping Apps
                        // fails. If either kill fails, the method carries on to the end line and
                        // sets the flag.
                        System.Windows.MessageBox.Show(((object)Func.GetResource("APPM.k956", "TCore is not existed")).ToString());
                        // kill app manager whole.
                        Logger.Debug("Common", "call KillProcess 4");
                        if (MainContent.KillProcess("Apps", false, true) && MainContent.KillProcess("TCore", false, true))
                        {
                            if(MainContent.m_notifyIcon != null)
                            {
                                MainContent.m_notifyIcon.Dispose();
                            }
                            MouseHook.UnSetMouseHook();
                            KillAppManagerDetector();

                            // kill self
                            System.Diagnostics.Process.GetCurrentProcess().Kill();
                        }
                    }
                }
                Func.SystemLogger(I4Framework.Define.LogStatus.SYS_DEBUG, null, "[RegisterTCoreComponents] end");
                flag_RegisterTCoreComponents = true;
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // Win32Exception is caught separately so the native error code is logged, for
                // example when Process.Start cannot launch the batch file.
                Func.SystemLogger(I4Framework.Define.LogStatus.SYS_ERROR, Application.Current, "(" + ex.NativeErrorCode + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
            catch (Exception err)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYS_ERROR, Application.Current, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        public static void Copy7zFile()
        {
            string targetPath = Prop.AppGlobalRootPath + @"\UpdateAppManager\Components\7z";

            if (Directory.Exists(targetPath))
            {
            }
        }

        /// <summary>
        /// Deletes target_dir recursively, resetting each file's attributes to Normal first so
        /// read-only files can be removed. A missing directory counts as success. sender only
        /// decides whether a debug line is logged, and recursive calls pass null so only the top
        /// call logs. If a nested call fails, it returns false without throwing. The parent keeps
        /// going, its own non-recursive Directory.Delete then throws on the non-empty folder, and
        /// false reaches the caller with part of the tree already gone.
        /// </summary>
        public static bool DeleteDirectory(string target_dir, object sender = null)
        {
            if (sender != null)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYS_DEBUG, null, "[DeleteDirectory] (" + sender?.ToString() + ") " + target_dir);
            }
            if (!Directory.Exists(target_dir))
            {
                return true;
            }

            try
            {
                string[] files = Directory.GetFiles(target_dir);
                string[] dirs = Directory.GetDirectories(target_dir);

                foreach (string file in files)
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }

                foreach (string dir in dirs)
                {
                    DeleteDirectory(dir, null);
                }

                // A non-recursive delete succeeds only once everything inside has been removed by
                // the loops above.
                Directory.Delete(target_dir, false);

                return true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYS_ERROR, Application.Current, "[DeleteDirectory] Directory = " + target_dir);
                Func.SystemLogger(I4Framework.Define.LogStatus.SYS_ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);

                return false;
            }
        }

        /// <summary>
        /// Works like DeleteDirectory but keeps target_dir itself and empties it. Files are removed
        /// directly and subfolders through DeleteDirectory. A failing subfolder does not make this
        /// method return false, because DeleteDirectory reports failure by return value, which is
        /// ignored here. Error lines carry the [DeleteDirectory] tag.
        /// </summary>
        public static bool DeleteAllContentInDirectory(string target_dir, object sender = null)
        {
            if (sender != null)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYS_DEBUG, null, "[DeleteAllContentInDirectory] " + (sender != null ? "(" + sender?.ToString() + ") " : "") + target_dir);
            }
            if (!Directory.Exists(target_dir))
            {
                return true;
            }

            try
            {
                string[] files = Directory.GetFiles(target_dir);
                string[] dirs = Directory.GetDirectories(target_dir);

                foreach (string file in files)
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }

                foreach (string dir in dirs)
                {
                    DeleteDirectory(dir, null);
                }

                return true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYS_ERROR, Application.Current, "[DeleteDirectory] Directory = " + target_dir);
                Func.SystemLogger(I4Framework.Define.LogStatus.SYS_ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);

                return false;
            }
        }

        /// <summary>
        /// A version is valid when every dot-separated part parses as an int. "1.2.3" is valid.
        /// "1..2" and "1.a" are not, and "" is not either, since Split yields one empty part.
        /// int.TryParse's default style accepts a sign and surrounding spaces, so "-1. 2" is valid.
        /// A null ver throws.
        /// </summary>
        public static bool IsVersionValid(string ver)
        {
            Logger.Debug("APPManager.Common", "[IsVersionValid] ver=" + ver);

            bool result = true;
            string[] ary = ver.Split('.');
            foreach (var s in ary)
            {
                int i;
                if (!int.TryParse(s, out i))
                {
                    result = false;
                    break;
                }
            }

            Logger.Debug("APPManager.Common", "[IsVersionValid] return " + result.ToString());

            return result;
        }

        /// <summary>
        /// The URL comes from dict_CertificateUrl keyed by "BrokerGroup,SessionKey" (for example
        /// "G1,S1"). An empty or missing entry falls back to the permanent setting CertificateUrl.
        /// An empty value or "_" opens nothing. A value starting with "http" is opened as a web
        /// page. Any other value is treated as a path relative to AppGlobalRootPath and launched
        /// hidden if the file exists; if it doesn't, nothing happens and nothing is logged.
        /// </summary>
        public static void OpenCertificateUrl()
        {
            try
            {
                Logger.Debug("Common", "[OpenCertificateUrl] start");
    
                string url = "";
                string s;
                if (Common.dict_CertificateUrl.TryGetValue(Common.BrokerGroup + "," + Common.SessionKey, out s))
                {
                    url = s;
                }
                
                if (string.IsNullOrEmpty(url))
                {
                    url = Func.GetAppGlobalPermanentData("CertificateUrl", "");
                }

                Logger.Debug("Common", "[OpenCertificateUrl] CertificateUrl=" + url);

                if (!string.IsNullOrEmpty(url) && url != "_")
                {                    
                    if (url.StartsWith("http"))
                    {
                        // Systems whose name starts with TORTEZO need the user id sent by POST. A
                        // self-submitting HTML form is written to disk and opened in the default
                        // browser.
                        if (MainContent.TCSystemName.StartsWith("TORTEZO"))
                        {
                            // The form is written to CertificateUrl.html in the root folder, and
                            // any earlier copy is removed first.
                            string tempHTMLFolder = Prop.AppGlobalRootPath + "CertificateUrl.html";

                            if (File.Exists(tempHTMLFolder))
                            {
                                File.Delete(tempHTMLFolder);
                            }

                            using (FileStream fs = new FileStream(tempHTMLFolder, FileMode.Create))
                            {
                                using (StreamWriter w = new StreamWriter(fs, Encoding.UTF8))
                                {
                                    // post method
                                    w.WriteLine("<body onload=\"goToLink()\">");
                                    // The form posts the login id as uid and a fixed apkind of WL
                                    // to the configured URL. The body's onload handler submits it
                                    // at once, so the browser moves straight to the target page.
                                    w.WriteLine("<form id=\"form\" method=\"POST\" action=\"" + url + "\">");
                                    w.WriteLine("<input type=\"hidden\" name=\"uid\" value=\"" + loginData.Id + "\">");
                                    w.WriteLine("<input type=\"hidden\" name=\"apkind\" value=\"WL\">");

                                    w.WriteLine("</form>");
                                    w.WriteLine("<script> function goToLink() { document.getElementById(\"form\").submit(); } </script>");
                                    w.WriteLine("</body>");
                                }
                            }

                            // UseShellExecute true makes Windows open the .html file with its
                            // associated program, normally the default browser.
                            ProcessStartInfo startInfo = new ProcessStartInfo()
                            {
                                FileName = tempHTMLFolder,
                                UseShellExecute = true
                            };
                            Process.Start(startInfo);
                            
                            // Waits 30 seconds so the browser has time to read the file before it
                            // is deleted. A delete failure is only logged. A thread created this
                            // way is a foreground thread, so it can keep the process alive until
                            // the wait ends.
                            new Thread(() =>
                            {
                                try
                                {
                                    Thread.Sleep(30000);//wait 30s
                                    File.Delete(tempHTMLFolder);
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(I4Framework.Define.LogStatus.SYS_ERROR, "Common", ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }).Start();
                        }
                        else
                        {
                            // Other http URLs are passed as an argument to iexplore rather than
                            // opened with the default browser.
                            Process.Start("iexplore", url);
                        }
                    }
                    else
                    {
                        // Example: a setting of "Tools\cert.exe" launches AppGlobalRootPath +
                        // "Tools\cert.exe" with its own folder as working directory.
                        string exePath = Prop.AppGlobalRootPath + url;
                        if (File.Exists(exePath))
                        {
                            ProcessStartInfo startInfo = new ProcessStartInfo(exePath);
                            FileInfo f = new FileInfo(exePath);
                            startInfo.WorkingDirectory = f.DirectoryName;
                            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            startInfo.UseShellExecute = false;
                            startInfo.CreateNoWindow = true;
                            System.Diagnostics.Process.Start(startInfo);
                            Func.SystemLogger(I4Framework.Define.LogStatus.SYS_DEBUG, "Common", "[OpenCertificateUrl] Process.Start " + exePath);
                        }
                    }
                }
            }
            catch (Exception ex) 
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYS_ERROR, "Common", ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns [version, updateInfo] parsed from the message, or an empty list if an exception
        /// occurs, for example with a null msg. Lines are split on CRLF only, and empty lines are
        /// skipped. The first line starting with "version:" (ASCII or full-width colon, any case,
        /// after trimming) supplies the version. A second such line ends parsing, so only the first
        /// block is read. Every other non-empty line is trimmed and joined into updateInfo with
        /// newlines.
        /// </summary>
        public static List<string> GetAppUpdateInfo(string msg)
        {
            List<string> result = new List<string>();
            try
            {
                string[] ary = msg.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                string version = "";
                string updateInfo = "";
                foreach (var str in ary)
                {
                    if (str.Length == 0)
                    {
                        continue;
                    }
                    if (str.Trim().ToLower().StartsWith("version:") || str.Trim().ToLower().StartsWith("version："))
                    {
                        if (version != "")
                        {
                            break;
                        }
                        // The line is lower-cased before the prefixes are removed, and "update:"
                        // is replaced with the localized APPM.k2213 text. Example: "Version: 1.2
                        // Update: Fixes" becomes " 1.2 Update: fixes" with the default resource.
                        // The leading space stays, and the rest of the line is lower-case.
                        version = str.ToLower().Trim().Replace("version:", "").Replace("version：", "").Replace("update:", ((object)Func.GetResource("APPM.k2213", "Update: ")).ToString().Trim()).Replace("update：", ((object)Func.GetResource("APPM.k2213", "Update: ")).ToString().Trim());
                        continue;
                    }
                    if (updateInfo != "") // 支援多行訊息
                    {
                        updateInfo += Environment.NewLine;
                    }
                    updateInfo += str.Trim();
                    // This compares by string value, so parsing also stops at the first earlier
                    // line whose text equals the final line.
                    if (ary.Last() == str)
                    {
                        break;
                    }
                }
                result.Add(version);
                result.Add(updateInfo);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYS_ERROR, "Common", "[GetAppUpdateInfo] " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Publishes compact JSON on topic CHECK.LOG: {"Active":"1"} when the permanent setting
        /// CheckLog is "1", and {"Active":"0"} for any other value, including the default. It does
        /// nothing when memberAPI has not been created.
        /// </summary>
        public static void SetCheckLog()
        {
            try
            {
                if (MainContent.memberAPI == null)
                {
                    return;
                }

                JObject obj = new JObject();
                if (Func.GetAppGlobalPermanentData("CheckLog", "0") == "1")
                {
                    obj["Active"] = "1";
                }
                else
                {
                    obj["Active"] = "0";
                }
                string msg = obj.ToString(Formatting.None);

                object result = "";
                MainContent.memberAPI.TopicPublish("CHECK.LOG", 0, msg, ref result);

                Func.SystemLogger(I4Framework.Define.LogStatus.SYS_DEBUG, "Common", "send topic CHECK.LOG " + 0.ToString() + " " + msg);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYS_ERROR, "Common", "[SetCheckLog] " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads the RenderModeSoftwareOnly setting once and caches it. The lookup repeats only
        /// while the cached value is empty. The change applies only to an element already hosted in
        /// a window, because PresentationSource.FromVisual returns null before the element has a
        /// source. Call it once the window exists.
        /// </summary>
        public static void SetRenderModeSoftwareOnly(FrameworkElement fe)
        {
            try
            {
                if (string.IsNullOrEmpty(RenderModeSoftwareOnly))
                {
                    RenderModeSoftwareOnly = Func.GetAppGlobalPermanentData("RenderModeSoftwareOnly", "0");
                }

                if (RenderModeSoftwareOnly == "1")
                {
                    Logger.Debug("Common", "[SetRenderModeSoftwareOnly] " + fe);
                    HwndSource source = PresentationSource.FromVisual(fe) as HwndSource;
                    if (source != null)
                    {
                        source.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("Common", ex);
            }
        }

        /// <summary>
        /// Flashes the given WPF window through its Win32 handle. WindowInteropHelper.Handle is
        /// zero until the window's handle has been created. All errors are ignored.
        /// </summary>
        public static void FlashWindow(Window win)
        {
            try
            {
                WindowInteropHelper wih = new WindowInteropHelper(win);
                FlashWindow(wih.Handle, true);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Sends code 2 with the section name to TCore through memberAPI. The returned object is
        /// not used, and a null memberAPI ends up in the catch.
        /// </summary>
        public static void QueryTCorePermission(string section)
        {
            try
            {
                object result = "";
                MainContent.memberAPI.DoSomething(2, 0, section, ref result);
                Logger.Debug("Common", "[QueryTCorePermission] " + section);
            }
            catch (Exception ex)
            {
                Logger.Exception("Common", ex);
            }
        }

        /// <summary>
        /// The key is passed in through the ref argument, and the value is read back from the same
        /// reference. If the call leaves the argument untouched, the result is the key itself. A
        /// null result or an exception gives "".
        /// </summary>
        public static string GetTCorePermission(string section, string key)
        {
            string result = "";
            try
            {
                object s = key;
                MainContent.memberAPI.DoSomething(3, 0, section, ref s);
                if (s != null)
                {
                    result = s.ToString();
                    Logger.Debug("Common", "[GetTCorePermission] " + section + " key=" + key + " value=" + result);
                }
                else
                {
                    Logger.Debug("Common", "[GetTCorePermission] " + section + " key=" + key + " value is null");
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("Common", ex);
            }
            return result;
        }

        /// <summary>
        /// Deletes only the files directly inside the announce folder, not subfolders. A single try
        /// covers the loop, so the first failing file silently stops the rest.
        /// </summary>
        public static void ClearAnnounce()
        {
            try
            {
                string folder = Prop.AppGlobalRootPath + @"announce";
                if (Directory.Exists(folder))
                {
                    DirectoryInfo root = new DirectoryInfo(folder);
                    FileInfo[] files = root.GetFiles("*.*");
                    foreach (FileInfo file in files)
                    {
                        File.Delete(file.FullName);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Runs on a new thread and returns at once. When IsTW, the defaults become 3 and 7 days.
        /// The [LOG] Days and BackupDays keys in CheckSetting.ini override them when they parse as
        /// integers. Only BackupDays decides deletion here, and PackLogDays is just traced. Files
        /// at the top level of Logs are deleted when more than BackupDays whole days have passed
        /// since their last write.
        /// </summary>
        public static void ClearLog()
        {
            new Thread(() =>
            {
                try
                {
                    if (IsTW)
                    {
                        PackLogDays = 3;
                        BackupDays = 7;
                        Trace.WriteLine("[ClearLog] set default PackLogDays=" + PackLogDays);
                        Trace.WriteLine("[ClearLog] set default BackupDays=" + BackupDays);
                    }
                    string iniPath = Prop.AppGlobalRootPath + @"TCoreRelease\Configs\CheckSetting.ini";
                    if (File.Exists(iniPath))
                    {
                        string strPackLogDays = Util.ReadString("LOG", "Days", "", iniPath);
                        string strBackupDays = Util.ReadString("LOG", "BackupDays", "", iniPath);

                        int tmp;
                        if (int.TryParse(strPackLogDays, out tmp))
                        {
                            PackLogDays = tmp;
                        }
                        if (int.TryParse(strBackupDays, out tmp))
                        {
                            BackupDays = tmp;
                        }
                    }
                    Trace.WriteLine("[ClearLog] PackLogDays=" + PackLogDays);
                    Trace.WriteLine("[ClearLog] BackupDays=" + BackupDays);

                    string folder = Prop.AppGlobalRootPath + @"Logs";
                    if (Directory.Exists(folder))
                    {
                        DirectoryInfo root = new DirectoryInfo(folder);
                        int total = 0;
                        int totalSize = 0;
                        FileInfo[] files = root.GetFiles("*.*");
                        foreach (FileInfo file in files)
                        {
                            try
                            {
                                DateTime dt1 = file.LastWriteTime;
                                DateTime dt2 = DateTime.Now;
                                // Size is truncated to whole KB, so a 1500-byte file counts as 1
                                // KB and anything under 1024 bytes counts as 0.
                                int sizeKB = (int)(file.Length / 1024);
                                // TimeSpan.Days counts whole days. With BackupDays 7, a file last
                                // written 7 days and 23 hours ago gives 7 and is kept, and one
                                // written 8 days ago is deleted.
                                if ((dt2 - dt1).Days > BackupDays)
                                {
                                    total++;
                                    totalSize += sizeKB;
                                    File.Delete(file.FullName);
                                }
                            }
                            catch { }
                        }
                        Trace.WriteLine("[ClearLog] total delete " + total + " files and " + totalSize + " KB");
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                }
            }).Start();
        }

        public static void GetPublicIP()
        {
            string url = "";

            if (IsTW)
            {
                url = "https://ip.vendor.example/tc2-bin/WhatIsMyIp.cgi";
            }
            else
            {
                string serverInfo = Func.GetAppGlobalPermanentData("TACServer", "");
                if (!string.IsNullOrEmpty(serverInfo))
                {
                    serverInfo = serverInfo.Split('|')[0];
                    if (!string.IsNullOrEmpty(serverInfo))
                    {
                        if (!serverInfo.StartsWith("http"))
                        {
                            serverInfo = "http://" + serverInfo;
                        }
                        url = serverInfo + "/tc2-bin/WhatIsMyIp.cgi";
                    }
                }
            }

            try
            {
                Logger.Debug("Common", "[GetPublicIP] url=" + url);
                if (!string.IsNullOrEmpty(url))
                {
                    using (StreamReader sr = new StreamReader(((HttpWebResponse)((HttpWebRequest)WebRequest.Create(url)).GetResponse()).GetResponseStream()))
                    {
                        // The whole response body is stored untrimmed, so any trailing newline
                        // from the server becomes part of MyIP.
                        MyIP = sr.ReadToEnd();
                    }
                }
                Logger.Debug("Common", "[GetPublicIP] MyIP=" + MyIP);
            }
            catch (Exception ex)
            {
                Logger.Exception("Common", ex);
            }
        }
        /// <summary>
        /// Returns the first IPv4 address in the host's DNS entry, following AddressList order. It
        /// returns "" when there is none or the lookup fails.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            try
            {
                foreach (IPAddress IP in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                {
                    if (IP.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return IP.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYS_ERROR, MainContent.loginWin, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return "";
        }

        /// <summary>
        /// Returns true, letting login continue, when CheckNinetyUrl is unset, on any exception,
        /// and for responses that match none of the handled prefixes. The request is a GET carrying
        /// idno, channel=d and ip=MyIP, and the reply is decoded as Big5.
        /// </summary>
        public static bool Check90(string id)
        {
            try
            {
                string urlCheck = Func.GetAppGlobalPermanentData("CheckNinetyUrl", "");
                if (string.IsNullOrEmpty(urlCheck))
                {
                    return true;
                }
                string realUrl = urlCheck + "?idno=" + id + "&channel=d&ip=" + MyIP;
                Func.SystemLogger(I4Framework.Define.LogStatus.SYS_DEBUG, MainContent.loginWin, "[Check90] checkUrl=" + realUrl);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(realUrl);
                req.Method = "GET";
                req.KeepAlive = false;
                // With KeepAlive and Expect100Continue off, each request uses a fresh connection
                // and skips the 100-continue handshake.
                req.ServicePoint.Expect100Continue = false;
                req.ContentType = "text/plain";
                using (Stream resStream = ((HttpWebResponse)req.GetResponse()).GetResponseStream())
                {
                    if (resStream == null)
                    {
                        resStream.Close();
                    }
                    else
                    {
                        Encoding encoding = System.Text.Encoding.GetEncoding("BIG5");
                        using (StreamReader sr = new StreamReader(resStream, encoding))
                        {
                            var strResult = sr.ReadToEnd();
                            sr.Close();
                            resStream.Close();
                            if (strResult != null)
                            {
                                Func.SystemLogger(I4Framework.Define.LogStatus.SYS_DEBUG, MainContent.loginWin, "[Check90] checkNinety response ok data=" + strResult);
                                // |1| means that this client should change password
                                if (strResult.StartsWith("|1|"))
                                {
                                    DialogWindow win = new DialogWindow(APPM.k110, true, "", "", true);
                                    win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                                    win.Owner = MainContent.loginWin;
                                    win.ShowDialog();
                                    // DialogResult is a bool?, so only an explicit true counts as
                                    // accepting. Closing the dialog takes the decline branch.
                                    if (win.DialogResult != null && (bool)win.DialogResult)
                                    {
                                        string url = Func.GetAppGlobalPermanentData("ChangePwdUrl", "");
                                        if (!string.IsNullOrEmpty(url))
                                        {
                                            MainContent.self.ShowWebPage(MainContent.loginWin, url, false, false);
                                        }
                                        // Returns false after acceptance even when ChangePwdUrl is
                                        // unset and no page was shown.
                                        return false;
                                    }
                                    else
                                    {
                                        // On decline, a missing CheckPwdContUrl returns false.
                                        // Otherwise the continuation URL is requested with the
                                        // same query and true is returned.
                                        string urlCont = Func.GetAppGlobalPermanentData("CheckPwdContUrl", "");
                                        if (string.IsNullOrEmpty(urlCont))
                                        {
                                            return false;
                                        }
                                        string realUrlCont = urlCont + "?idno=" + id + "&channel=d&ip=" + MyIP;
                                        Func.SystemLogger(I4Framework.Define.LogStatus.SYS_DEBUG, MainContent.loginWin, "[Check90] continueUrl=" + realUrlCont);
                                        HttpWebRequest req2 = (HttpWebRequest)WebRequest.Create(realUrlCont);
                                        req2.Method = "GET";
                                        req2.KeepAlive = false;
                                        req2.ServicePoint.Expect100Continue = false;
                                        req2.ContentType = "text/plain";
                                        using (Stream resStream2 = ((HttpWebResponse)req2.GetResponse()).GetResponseStream())
                                        {
                                            if (resStream2 == null)
                                            {
                                                resStream2.Close();
                                            }
                                            else
                                            {
                                                using (StreamReader sr2 = new StreamReader(resStream2, encoding))
                                                {
                                                    // The continuation reply is read and discarded; only
                                                    // a completed request matters. An exception here
                                                    // falls to the outer catch, which also returns true.
                                                    sr2.ReadToEnd();
                                                    sr2.Close();
                                                    resStream2.Close();
                                                }
                                            }
                                        }
                                        return true;
                                    }
                                }
                                else if (strResult.StartsWith("|0|"))
                                {
                                    return true;
                                }
                                else if (strResult.StartsWith("|-1|"))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYS_ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return true;
        }
    }
}
