using I4Framework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using WPF.MDI;
using static I4Framework.Define;

namespace WidgetsContainer
{
    /// <summary>The workspace's helpers: window topmost and render mode, screen scale, and log and setting files.</summary>
    public static class Common
    {
        /// <summary>"1" when the member's API setting asks for software rendering.</summary>
        public static string DCoreVIP_RenderModeSoftwareOnly = "";

        private static readonly HashSet<Window> topmostWindows = new HashSet<Window>();

        /// <summary>Device pixels per WPF unit, as the MDI windows compute it.</summary>
        public static double GetScreenScale1()
        {
            return WPF.MDI.Common.GetScreenScale1();
        }

        /// <summary>WPF units per device pixel.</summary>
        public static double GetScreenScale2()
        {
            return WPF.MDI.Common.GetScreenScale2();
        }

        /// <summary>
        /// false takes Topmost off every detached window (so a modal dialog is not hidden behind them) and
        /// remembers which had it; true gives it back to those.
        /// </summary>
        public static void SetAllWindowTopmostStatus(bool enable)
        {
            if (!enable)
            {
                foreach (DetachWindow window in MdiChild.list_all_detachWindow)
                {
                    if (window.Topmost)
                    {
                        topmostWindows.Add(window);
                        window.Topmost = false;
                    }
                }
            }
            else
            {
                foreach (Window window in topmostWindows)
                {
                    window.Topmost = true;
                }
                topmostWindows.Clear();
            }
        }

        /// <summary>Draws the element's window in software when the setting or the member's API asks for it.</summary>
        public static void SetRenderModeSoftwareOnly(FrameworkElement fe)
        {
            try
            {
                if (Func.GetAppGlobalPermanentData("RenderModeSoftwareOnly", "0") != "1" && DCoreVIP_RenderModeSoftwareOnly != "1") return;
                if (PresentationSource.FromVisual(fe) is HwndSource source)
                {
                    source.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, "Common", ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Deletes a folder with its files (read-only ones too); a missing folder counts as done.</summary>
        public static bool DeleteDirectory(string targetDir, object sender = null)
        {
            if (sender != null)
            {
                Func.SystemLogger(LogStatus.SYS_DEBUG, sender, "[DeleteDirectory] " + targetDir);
            }
            if (!Directory.Exists(targetDir)) return true;
            try
            {
                foreach (string file in Directory.GetFiles(targetDir, "*", SearchOption.AllDirectories))
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                }
                Directory.Delete(targetDir, true);
                return true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, "Common", "[DeleteDirectory] " + ex.Message);
                return false;
            }
        }

        /// <summary>Packs a folder into destDir\name.7z with the 7z program beside the application; true when it succeeded.</summary>
        public static bool PackFiles(string sourceDir, string destDir, string name, bool waitForExit)
        {
            try
            {
                string sevenZip = Path.Combine(Prop.AppRootPath, "7z", "7z.exe");
                ProcessStartInfo info = new ProcessStartInfo(sevenZip, "a \"" + Path.Combine(destDir, name + ".7z") + "\" \"" + Path.Combine(sourceDir, "*") + "\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (Process process = Process.Start(info))
                {
                    if (!waitForExit) return true;
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, "Common", "[PackFiles] " + ex.Message);
                return false;
            }
        }

        /// <summary>Packs the application's setting files (the INI and text files of its global folder) onto the desktop as &lt;appId&gt;_Settings_&lt;time&gt;.7z.</summary>
        public static void ExportAllSetting(string appId)
        {
            string staging = Path.Combine(Path.GetTempPath(), appId + "_Settings");
            DeleteDirectory(staging);
            Directory.CreateDirectory(staging);
            foreach (string pattern in new[] { "*.ini", "*.txt" })
            {
                foreach (string file in Directory.GetFiles(Prop.AppGlobalRootPath, pattern))
                {
                    File.Copy(file, Path.Combine(staging, Path.GetFileName(file)), true);
                }
            }
            PackFiles(staging, Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), appId + "_Settings_" + DateTime.Now.ToString("yyyyMMddHHmmss"), true);
            DeleteDirectory(staging);
        }

        /// <summary>Copies the setting files placed in the global folder's ImportFiles back into the global folder.</summary>
        public static void ImportAllSetting()
        {
            string importDir = Path.Combine(Prop.AppGlobalRootPath, "ImportFiles");
            if (!Directory.Exists(importDir)) return;
            foreach (string file in Directory.GetFiles(importDir))
            {
                File.Copy(file, Path.Combine(Prop.AppGlobalRootPath, Path.GetFileName(file)), true);
            }
        }
    }
}
