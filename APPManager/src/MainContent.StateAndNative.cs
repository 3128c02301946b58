// MainContent's state of the app catalogue, processes, timers and windows, the member-login API's set-up and the Windows calls it makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;

namespace APPManager
{
    public partial class MainContent
    {
        // The control itself, as the sender of log lines written from static members.
        private static MainContent instance => self;

        // State of the app catalogue, downloads and started processes.
        public Hashtable hash_update_app = new Hashtable();        // appid -> version waiting to be installed
        public static Hashtable hash_update_system = new Hashtable();     // appid -> version of a system component to update
        public Hashtable hash_waitToExec_app = new Hashtable();           // apps to start once their download completes
        public static Hashtable hash_ranas_app = new Hashtable();         // apps started as another app (run_as)
        public static Hashtable hash_controllerVersion = new Hashtable(); // controller appid -> installed version
        public static List<string> list_controller = new List<string>();
        public List<string> list_applist_error_server = new List<string>();
        public static Dictionary<int, string> dict_pid_appid = new Dictionary<int, string>();
        public static Dictionary<int, List<int>> dict_parent_child_process_id = new Dictionary<int, List<int>>();
        public static Dictionary<int, TCoreAPI.DialogWindow> dict_pid_loadingWin = new Dictionary<int, TCoreAPI.DialogWindow>();
        public static Dictionary<string, int> dict_appid_instance_limit = new Dictionary<string, int>();
        public static Dictionary<string, int> dict_appid_restart_count = new Dictionary<string, int>();
        public static Dictionary<string, string> dict_symbol_tickSize = new Dictionary<string, string>();
        public static Dictionary<string, JArray> rootdict = new Dictionary<string, JArray>();
        public static string appid_shortcut = "";
        public static bool runAppFromShortcut = false;
        public static bool isCategoryLoaded = false;
        public static bool isFirstTimeLoadDefaultAppLayout = true;
        public static bool needLoadDefaultLayout = false;
        public static int AppsPerPage = 12;
        public static string tick_download_file_path = "";
        // File lists of the clean-up of old app manager, app and folder files (MainContent.QuoteEventsAndWebPage).
        public List<string> appm_files = new List<string>();
        public List<string> app_files = new List<string>();
        public List<string> app_dirs = new List<string>();

        // Tray icon animation, timers and waits.
        public static List<System.Drawing.Icon> list_icon = new List<System.Drawing.Icon>();
        public static int sysTrayIconIndex = 0;
        public static Timer sysTrayTimer = null;
        public static Timer appIdListTimer = null;
        public static int appIdListTimerStartTime = 0;
        public Timer idleTimer = null;
        public static Timer timeDiffTimer = null;
        public static Timer PopReportCountTimer = null;
        public static Timer GC_Timer = null;
        public static ManualResetEvent Done = new ManualResetEvent(false);
        public static EventWaitHandle waitHandle = null;
        public static ReaderWriterLock _PDataLock = new ReaderWriterLock();
        public static SynchronizationContext sync = null;

        // Server time, replay and report counts.
        public static int timeDiff = 0;
        public static bool isAskingTimeRevise = false;
        public static string log_ReplayDate = "";
        public static string log_ReplayTime = "";
        public static string log_ReplaySpeed = "";
        public static Stack<string> reportCount_stack = new Stack<string>();
        public static bool bNeedReconnectTCore = false;
        // Reconnects of the trade-account API after a server error (TradeAccount.CommandMessages.xaml.cs).
        public static int tradeAccountAPI_connect_count_max = 3;
        public int UpdateConfirmDialogCount = 0;
        // Set once the app list has been loaded (MainContent.cs:1682).
        public bool isFirstLoad = true;
        public bool m_hasLoadedAppId = false;

        // Windows and sounds.
        public static Window systemMessageLogWindow = null;
        public static Window WebWin = null;
        public static double notify_message_width = 300;
        public static System.Media.SoundPlayer soundPlayer_orderok = null;
        public static System.Media.SoundPlayer soundPlayer_orderfail = null;
        public static System.Media.SoundPlayer soundPlayer_ordercum = null;
        public static System.Windows.Forms.ToolStripMenuItem loginMenuItem = null;
        // Empty colours keep the message box's own colours (ShowSystemTrayMessage sets a colour only when one is given).
        public const string m_titleColor = "";
        public const string m_contentColor = "";
        public const string m_bgColor = "";

        /// <summary>
        /// Creates a fresh member-login API (the trading core's COM object) and hooks the handlers of this class to its
        /// events; ConnectTCore then connects it. An earlier instance is unhooked first, so a reconnect does not
        /// deliver events twice.
        /// </summary>
        public void PrepareMemberAPI()
        {
            if (memberAPI != null)
            {
                memberAPI.OnSetTopic -= memberAPI_OnSetTopic;
                memberAPI.OnCommandMsg -= memberAPI_OnCommandMsg;
                memberAPI.OnMemberStatus -= memberAPI_OnMemberStatus;
                memberAPI.OnServerTimeDiff -= memberAPI_OnServerTimeDiff;
            }
            memberAPI = new TCMemberLoginAPILib.MemberLoginAPI();
            memberAPI.OnSetTopic += memberAPI_OnSetTopic;
            memberAPI.OnCommandMsg += memberAPI_OnCommandMsg;
            memberAPI.OnMemberStatus += memberAPI_OnMemberStatus;
            memberAPI.OnServerTimeDiff += memberAPI_OnServerTimeDiff;
            memberAPI_connected = false;
        }
    
        /// <summary>Closes the app-loading dialogs that ExecuteApp opened, when starting the app failed.</summary>
        public void CloseProcessLoadingWindow()
        {
            foreach (TCoreAPI.DialogWindow w in TCoreAPI.DialogWindow.list_all_dialogWindow.OfType<TCoreAPI.DialogWindow>().ToArray())
            {
                if (w.m_type == TCoreAPI.DialogWindow_TYPE.TYPE_LOADING)
                    w.Close();
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateProcess(string lpApplicationName, string lpCommandLine, IntPtr lpProcessAttributes, IntPtr lpThreadAttributes,
            bool bInheritHandles, uint dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>Starts an app in silent mode: its window is shown without taking the focus. Returns its process id, 0 when it did not start.</summary>
        public static int StartProcessNoActivate(string exeFileName, string arguments, string workingDirectory)
        {
            const int STARTF_USESHOWWINDOW = 1;
            const short SW_SHOWNOACTIVATE = 4;
            var si = new STARTUPINFO { cb = Marshal.SizeOf(typeof(STARTUPINFO)), dwFlags = STARTF_USESHOWWINDOW, wShowWindow = SW_SHOWNOACTIVATE };
            PROCESS_INFORMATION pi;
            if (!CreateProcess(null, "\"" + exeFileName + "\" " + arguments, IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero,
                string.IsNullOrEmpty(workingDirectory) ? null : workingDirectory, ref si, out pi))
                return 0;
            CloseHandle(pi.hThread);
            CloseHandle(pi.hProcess);
            return pi.dwProcessId;
        }
    
        // Idle lock: seconds without input after which the screen is locked (Setting writes it).
        public int LockIdleTime = 600;

        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public int cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>Milliseconds since the user's last keyboard or mouse input.</summary>
        public static uint GetIdleTime()
        {
            var info = new LASTINPUTINFO { cbSize = Marshal.SizeOf(typeof(LASTINPUTINFO)) };
            if (!GetLastInputInfo(ref info))
                return 0;
            return (uint)Environment.TickCount - info.dwTime;
        }

        [DllImport("user32.dll")]
        public static extern bool LockWorkStation();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, int dwExtraInfo);

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public System.Drawing.Point ptMinPosition;
            public System.Drawing.Point ptMaxPosition;
            public System.Drawing.Rectangle rcNormalPosition;
        }

        [DllImport("user32.dll")]
        public static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEMTIME
        {
            public short wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetSystemTime(ref SYSTEMTIME st);
    }
}
