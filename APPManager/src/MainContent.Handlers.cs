// Member-topic and web handlers of MainContent that its dispatch code calls.
using System;
using System.IO;
using System.Net;
using System.Windows.Controls;
using I4Framework;
using Newtonsoft.Json;

namespace APPManager
{
    public partial class MainContent : UserControl
    {
        /// <summary>The app store's AppIdList reply (LoadAppsIdFromServer): the app list JSON, packed or plain, as the AppListURL path reads it.</summary>
        private void FinishWebRequest(IAsyncResult result)
        {
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)((WebRequestState)result.AsyncState).request.EndGetResponse(result))
                using (Stream dataStream = response.GetResponseStream())
                using (MemoryStream ms = new MemoryStream())
                {
                    dataStream.CopyTo(ms);
                    byte[] arrBuff = ms.ToArray();
                    string data = Common.UnpackData(arrBuff);
                    try
                    {
                        JsonConvert.DeserializeObject(data);
                    }
                    catch (Exception)
                    {
                        data = System.Text.Encoding.UTF8.GetString(arrBuff);
                    }
                    UpdateAppListFromJsonString(data, false, ServerURL);
                    Dispatcher.BeginInvoke(new Action(CheckFavoriteApps));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "[FinishWebRequest] " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>The shell's border_status holds the app manager's StatusBar (StatusBar.self), which the TW layout then moves.</summary>
        private void PlaceStatusBar()
        {
            if (Prop.MainWindow?.FindName("border_status") is Border border && border.Child == null && StatusBar.self == null)
                border.Child = new StatusBar();
        }

        /// <summary>App_ShowAppStore: opens the app store window, as the "app_store" menu does.</summary>
        private void ShowAppStore(string param)
        {
            menu_Click(new MenuItem { Tag = "app_store" }, null);
        }
    }

    public partial class TCoreLoginWindow5
    {
        // Whether pages (the CTP settlement) may be shown over the login (set nowhere: off).
        public bool can_show_URL_window = false;
    }

    /// <summary>A page of the trading service shown in a window (title, the user's public ip and connection mode are sent with it).</summary>
    public class URL_window : System.Windows.Window
    {
        public bool do_closing = false;
        public string external_ip, connectionMode;

        public URL_window(string title, bool isModal, string external_ip, string url, string connectionMode, double width, double height)
        {
            Title = title;
            Width = width;
            Height = height;
            this.external_ip = external_ip;
            this.connectionMode = connectionMode;
            var browser = new WebBrowser();
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                browser.Source = uri;
            Content = browser;
        }
    }

    public static partial class Common
    {
        // 1 once the member is logged in (M2 shows Common.id then).
        public static int login_status = 0;

        /// <summary>The app list's packed form: gzip. Null when the bytes are not gzip (the callers then read them as UTF-8).</summary>
        public static string UnpackData(byte[] data)
        {
            try
            {
                using (var gz = new System.IO.Compression.GZipStream(new MemoryStream(data), System.IO.Compression.CompressionMode.Decompress))
                using (var reader = new StreamReader(gz, System.Text.Encoding.UTF8))
                    return reader.ReadToEnd();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

namespace APPManager
{
    public partial class MainContent
    {
        // The last report count published to the apps (App_ReportCount).
        public static string ReportCount_data = "";
        // Read by the shortcut run (apps wait in hash_ranas_app until the login succeeds, memberAPI_OnMemberStatus),
        // the layout export (NewAppExtraSoftGold "6" skips it) and the relaunch after a data-path change.
        public static bool SYSTEM_STATUS_LOGINOK = false;
        public static string NewAppExtraSoftGold = "";
        public static bool RebootFlag = false;

        /// <summary>Starts the app manager again and closes this one.</summary>
        public static void AppRelaunch()
        {
            System.Diagnostics.Process.Start(System.Reflection.Assembly.GetEntryAssembly().Location);
            self.CloseSystem(false, false);
        }

        // TRADE.VERTIFICATE_ERROR: a local host connection window instead of the message (off unless set),
        // and the time the login window first loaded (none: the message is shown).
        private bool supportLocalConnectHost = false;
        private DateTime? m_login_window_first_load_time = null;

        // CTP_SETTLEMENT: the settlement page shown over the connection window while the login window allows it;
        // the main window's minimise button stays disabled meanwhile.
        private TCoreLoginWindow5 logInWindow => loginWin as TCoreLoginWindow5;
        private static URL_window m_url_window = null;
        private System.Windows.Window main_win => Prop.MainWindow;
        private string external_ip => Common.MyIP;
        private double login_window_width = 800;
        private double login_window_height = 600;

        private void DisableMinWindow()
        {
            if (Prop.MainWindow?.FindName("I4F_MainWindowMinimize") is System.Windows.UIElement min)
                min.IsEnabled = m_url_window == null || !m_url_window.IsLoaded;
        }

        private void url_win_mouseMove_disable_min_window(object sender, System.Windows.Input.MouseEventArgs e)
        {
            DisableMinWindow();
        }

        private void url_win_mouseDown_disable_min_window(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DisableMinWindow();
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>Asks a yes/no question (title, text); yes runs onYes.</summary>
        public static void SystemTrayMessageYesOrNo(object title, object info, string yes, Action onYes)
        {
            self.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (CommonControl.MyMessageBox.Show(info?.ToString(), title?.ToString(), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                    onYes();
            }));
        }
    }

    public static partial class Common
    {
        /// <summary>Reads the installed .NET Framework 4.x release number into netVersion ("" when none).</summary>
        public static void GetNETVersionFromRegistry()
        {
            using (var key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32)
                .OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                netVersion = key?.GetValue("Release")?.ToString() ?? "";
            }
        }

        /// <summary>Logs the installed .NET Framework release (administrator start).</summary>
        public static void CheckNetVerion()
        {
            GetNETVersionFromRegistry();
            Func.SystemLogger(Define.LogStatus.INFO, "[CheckNetVerion] .NET release " + netVersion);
        }

        /// <summary>Zips the logs (Prop.AppGlobalRootPath\Logs) into folder (default: Logs\Upload of the app root), returns the zip's path.</summary>
        public static string PackLog(string folder = null, bool silent = false)
        {
            folder = folder ?? Prop.AppRootPath + @"Logs\Upload";
            Directory.CreateDirectory(folder);
            string zip = Path.Combine(folder, "Logs_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip");
            string logs = Prop.AppGlobalRootPath + "Logs";
            using (var archive = System.IO.Compression.ZipFile.Open(zip, System.IO.Compression.ZipArchiveMode.Create))
            {
                if (Directory.Exists(logs))
                    foreach (string file in Directory.GetFiles(logs, "*", SearchOption.AllDirectories))
                    {
                        try
                        {
                            System.IO.Compression.ZipFileExtensions.CreateEntryFromFile(archive, file, file.Substring(logs.Length).TrimStart('\\', '/'));
                        }
                        catch (IOException)
                        {
                        }
                    }
            }
            if (!silent)
                System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + zip + "\"");
            return zip;
        }

        /// <summary>The two legs of a "legA^legB" spread symbol, by the rule of the order service's GetSymbolAB
        /// (TCoreOrderService): only when both legs are empty; the second leg takes the first's product parts.</summary>
        public static void GetSymbolAB(string symbol, ref string symbolA, ref string symbolB)
        {
            try
            {
                if (symbol.IndexOf("^") > 0 && symbolA == "" && symbolB == "")
                {
                    string[] toks = symbol.Split('^');
                    if (toks[0].StartsWith("TC.FO."))
                    {
                        bool firstIsOption = toks[0].Contains(".C.") || toks[0].Contains(".P.");
                        symbolA = toks[0].Replace("TC.FO", firstIsOption ? "TC.O" : "TC.F");
                        symbolB = (firstIsOption ? "TC.F." : "TC.O.") + symbolA.Split('.')[2] + "." + toks[1];
                    }
                    else
                    {
                        symbolA = toks[0].Replace("TC.F2", "TC.F").Replace("TC.O2", "TC.O");
                        string[] toks2 = symbolA.Split('.');
                        symbolB = toks2[0] + "." + toks2[1] + "." + toks2[2] + "." + toks[1];
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, "[GetSymbolAB] " + ex.Message);
            }
        }
    }
}

namespace APPManager
{
    public static partial class Common
    {
        /// <summary>Zips the files of folder into saveDir\zipName.zip (includeBaseDirectory: the folder itself as the zip's root).</summary>
        public static void PackFiles(string folder, string saveDir, string zipName, bool includeBaseDirectory)
        {
            System.IO.Compression.ZipFile.CreateFromDirectory(folder, Path.Combine(saveDir, zipName + ".zip"), System.IO.Compression.CompressionLevel.Optimal, includeBaseDirectory);
        }
    }

    /// <summary>The developer (RD) mode: on while DebugMode.txt is in the app root, as MainContent's other debug switches read it.</summary>
    public class Debugs
    {
        public static readonly Debugs Instance = new Debugs();

        public bool IsRD()
        {
            return File.Exists(Prop.AppRootPath + "DebugMode.txt");
        }
    }
}
