// Common's start-up housekeeping, the MultiCharts helpers, account rules and product names.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using I4Framework;
using TCoreAPI;

namespace APPManager
{
    public static partial class Common
    {
        private static void Log(string text)
        {
            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, null, text);
        }

        #region start-up housekeeping

        /// <summary>The folder the update.xml crypto runs in (the entry assembly's folder), set before
        /// AesDecryptFile/AesEncryptFile; the AES key and IV are Common's own (placeholder) seeds.</summary>
        public static string init_path = "";

        public static void SetInit(string path)
        {
            init_path = path;
        }

        /// <summary>Lets the MD5/AES helpers of Common run on a machine whose FIPS policy is on
        /// (process-wide switch of .NET, no machine setting is changed).</summary>
        public static void SetFIPS()
        {
            AppContext.SetSwitch("Switch.System.Security.Cryptography.UseLegacyFipsThrow", false);
        }

        /// <summary>Fills dict_COM (dll name -> highest file version) from the dlls of the program's folder.</summary>
        public static void ScanDlls()
        {
            try
            {
                if (!Directory.Exists(Prop.AppRootPath))
                    return;
                foreach (string file in Directory.GetFiles(Prop.AppRootPath, "*.dll", SearchOption.AllDirectories))
                {
                    string name = Path.GetFileNameWithoutExtension(file);
                    string ver = FileVersionInfo.GetVersionInfo(file).FileVersion ?? "";
                    dict_COM.AddOrUpdate(name, ver, (k, old) => CompareVersionText(ver, old) > 0 ? ver : old);
                }
            }
            catch (Exception ex)
            {
                Log("[ScanDlls] " + ex.Message);
            }
        }

        private static int CompareVersionText(string a, string b)
        {
            Version va, vb;
            if (Version.TryParse(a, out va) && Version.TryParse(b, out vb))
                return va.CompareTo(vb);
            return string.CompareOrdinal(a, b);
        }

        /// <summary>The trading core's guest permission file (TCoreRelease\PermissionGuest.ini): backed up
        /// when present, restored from the backup when missing.</summary>
        public static void BackupTCorePermissionGuestIniAndRestoreFromBackup()
        {
            try
            {
                string ini = Prop.AppRootPath + "TCoreRelease\\PermissionGuest.ini";
                string backup = ini + ".bak";
                if (File.Exists(ini))
                    File.Copy(ini, backup, true);
                else if (File.Exists(backup))
                    File.Copy(backup, ini, true);
            }
            catch (Exception ex)
            {
                Log("[BackupTCorePermissionGuestIniAndRestoreFromBackup] " + ex.Message);
            }
        }

        /// <summary>The browser patch check. The server's patch version (CefPatchServerVer) is set
        /// nowhere, so there is nothing to compare and nothing is installed.</summary>
        public static void CheckCefPatch()
        {
            Log("[CheckCefPatch] " + cef_patch_file_name + " install=" + CefPatchInstallVer + " server=" + CefPatchServerVer);
        }

        /// <summary>Settings read as on/off flags from config.ini beside the program (section/key as the caller names them).</summary>
        public static IniConfig config = new IniConfig(Prop.AppRootPath + "config.ini");

        public class IniConfig
        {
            private readonly string path;

            public IniConfig(string path)
            {
                this.path = path;
            }

            public bool Read(string section, string key)
            {
                string value = Util.ReadString(section, key, "0", path, "utf-8", 1024).Trim();
                return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }

        #endregion

        #region account, password

        /// <summary>The per-character mask of the login and connection windows' password boxes. Its key
        /// is not in the source (like the other secrets of Common): the character is kept as is,
        /// so EncryptChar/DecryptChar leave the password unchanged.</summary>
        public static char EncryptChar(char ch)
        {
            return ch;
        }

        public static char DecryptChar(char ch)
        {
            return ch;
        }

        /// <summary>type 1: a trading account (letters, digits, '-' and '_'); type 2: a PIN (digits).
        /// Empty text fails both.</summary>
        public static bool CheckAccountFormat(int type, string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;
            if (type == 2)
                return text.All(char.IsDigit);
            return text.All(c => char.IsLetterOrDigit(c) || c == '-' || c == '_');
        }

        /// <summary>Changing the member password is done on the ChangePwdUrl page, as the other
        /// change-password paths of Common do.</summary>
        public static void ChangePwd()
        {
            string url = Func.GetAppGlobalPermanentData("ChangePwdUrl", "");
            if (!string.IsNullOrEmpty(url) && MainContent.self != null)
            {
                MainContent.self.ShowWebPage(MainContent.loginWin, url, false, false);
            }
        }

        /// <summary>Asks for the proxy (ProxyEnabled/ProxyServer/ProxyPort/ProxyUserName/ProxyPassword
        /// of the common properties) and applies it with MainContent.SetProxy.</summary>
        public static void ShowProxySettingWindow()
        {
            var win = new ProxySettingWindow();
            win.Owner = MainContent.loginWin;
            if (win.ShowDialog() == true)
            {
                MainContent.SetProxy();
            }
        }

        #endregion

        #region product names

        /// <summary>Product names (symbol -> name) kept in ProductName.ini beside the user settings.</summary>
        public static string product_name_file = Prop.AppRootPath + "ProductName.ini";

        public static void ReadProductKeyName()
        {
            try
            {
                foreach (string pair in ReadKeyValuePairs("ProductName", product_name_file) ?? new string[0])
                {
                    int i = pair.IndexOf('=');
                    if (i > 0)
                        dict_product_name[pair.Substring(0, i)] = pair.Substring(i + 1);
                }
            }
            catch (Exception ex)
            {
                Log("[ReadProductKeyName] " + ex.Message);
            }
        }

        /// <summary>Sets one name when a symbol is given, then writes every cached name.</summary>
        public static void SaveProductName(string symbol = "", string name = "")
        {
            try
            {
                if (!string.IsNullOrEmpty(symbol))
                    dict_product_name[symbol] = name;
                foreach (var kv in dict_product_name.ToList())
                    WriteString("ProductName", kv.Key, kv.Value, product_name_file);
            }
            catch (Exception ex)
            {
                Log("[SaveProductName] " + ex.Message);
            }
        }

        #endregion

        #region MultiCharts (an outside program)

        // The dlls the app manager hands to MultiCharts (copied into and registered in its folders).
        public static string MCDllsPath => Prop.AppRootPath + "MCDlls\\";

        /// <summary>Finds MultiCharts' installed executables (64- and 32-bit) through Windows' App Paths
        /// registry: mc_root* is the folder (ending in '\'), mc_exe* the file name; "" when not found.</summary>
        public static void GetMCRoot()
        {
            FindApp("MultiCharts64.exe", out mc_root64, out mc_exe64);
            FindApp("MultiCharts.exe", out mc_root32, out mc_exe32);
        }

        private static void FindApp(string exe, out string root, out string file)
        {
            root = "";
            file = "";
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + exe))
                {
                    string path = key?.GetValue("") as string;
                    if (!string.IsNullOrEmpty(path) && File.Exists(path.Trim('"')))
                    {
                        path = path.Trim('"');
                        root = Path.GetDirectoryName(path) + "\\";
                        file = Path.GetFileName(path);
                    }
                }
            }
            catch (Exception ex)
            {
                Log("[GetMCRoot] " + ex.Message);
            }
        }

        /// <summary>Lists the MultiCharts executables found into MainContent.list_mc_exe_path
        /// ("exe path|menu text|app name", what the menu and App_GetInstalledMCAppList read).</summary>
        public static void CheckMCFile()
        {
            GetMCRoot();
            MainContent.list_mc_exe_path.Clear();
            foreach (var pair in new[] { new[] { mc_root64, mc_exe64 }, new[] { mc_root32, mc_exe32 } })
            {
                if (pair[0] != "" && pair[1] != "")
                {
                    string name = Path.GetFileNameWithoutExtension(pair[1]);
                    MainContent.list_mc_exe_path.Add(pair[0] + pair[1] + "|" + name + "|" + name);
                }
            }
        }

        /// <summary>Copies the dlls of MCDlls\ into each MultiCharts folder found, where missing or older.</summary>
        public static void CopyMCDlls()
        {
            try
            {
                GetMCRoot();
                if (!Directory.Exists(MCDllsPath))
                    return;
                foreach (string root in new[] { mc_root64, mc_root32 }.Where(r => r != ""))
                {
                    foreach (string dll in Directory.GetFiles(MCDllsPath, "*.dll"))
                    {
                        string dest = root + Path.GetFileName(dll);
                        if (!File.Exists(dest) || File.GetLastWriteTimeUtc(dest) < File.GetLastWriteTimeUtc(dll))
                            File.Copy(dll, dest, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Log("[CopyMCDlls] " + ex.Message);
            }
        }

        /// <summary>Registers the COM dlls of MCDlls\ (regsvr32 /s, one after another).</summary>
        public static void RegisterMCComponents()
        {
            try
            {
                if (!Directory.Exists(MCDllsPath))
                    return;
                foreach (string dll in Directory.GetFiles(MCDllsPath, "*.dll"))
                {
                    using (Process p = Process.Start(new ProcessStartInfo("regsvr32.exe", "/s \"" + dll + "\"") { UseShellExecute = false, CreateNoWindow = true }))
                    {
                        p.WaitForExit();
                    }
                }
            }
            catch (Exception ex)
            {
                Log("[RegisterMCComponents] " + ex.Message);
            }
        }

        /// <summary>Starts the MultiCharts executable listed under appName (the menu's "MC:" tag);
        /// name is the menu text, only logged. Returns whether it was started.</summary>
        public static bool ExecMCApp(string name, string appName, int mode)
        {
            Log("[ExecMCApp] name=" + name + " app=" + appName + " mode=" + mode);
            foreach (string entry in MainContent.list_mc_exe_path)
            {
                string[] sp = entry.Split('|');
                if (sp.Length >= 3 && sp[2] == appName && File.Exists(sp[0]))
                {
                    Process.Start(new ProcessStartInfo(sp[0]) { WorkingDirectory = Path.GetDirectoryName(sp[0]) });
                    return true;
                }
            }
            return false;
        }

        /// <summary>StartAutoRunMC: starts MultiCharts (64-bit first) unless it already runs.</summary>
        public static void AutoRunMC()
        {
            if (mc_root64 == "" && mc_root32 == "")
                GetMCRoot();
            string exe = mc_exe64 != "" ? mc_root64 + mc_exe64 : (mc_exe32 != "" ? mc_root32 + mc_exe32 : "");
            if (exe == "" || !File.Exists(exe))
                return;
            if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exe)).Length > 0)
                return;
            Process.Start(new ProcessStartInfo(exe) { WorkingDirectory = Path.GetDirectoryName(exe) });
        }

        #endregion
    }
}
