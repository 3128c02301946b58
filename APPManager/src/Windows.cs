// Windows of the app manager that MainContent and the setting pages open, in the plainest layout, with only the
// members their callers use.
using System;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using TCoreAPI;
using APPManager.SystemManager;

namespace APPManager
{
    /// <summary>Shown while the program runs in a remote desktop (type 1) or a virtual machine (type 0, vmName):
    /// the authorisation that would let it go on is the member service's and is not in the source,
    /// so the window only offers to close the system.</summary>
    public class RemoteVirtualAuthWindow : Window
    {
        public int type;
        public string vmName;

        public RemoteVirtualAuthWindow(int type, string vmName)
        {
            this.type = type;
            this.vmName = vmName;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new TextBlock { Text = type == 0 ? vmName : Func.GetResource("App.Name", "").ToString() });
            var close = new Button { Content = "OK", Margin = new Thickness(0, 12, 0, 0) };
            close.Click += (s, e) => { Close(); MainContent.self.CloseSystem(); };
            panel.Children.Add(close);
            Content = panel;
        }
    }

    /// <summary>The error reports list; Query(filter) lists the reports the service returned.</summary>
    public class ErrorReportListWindow : Window
    {
        public ListBox listBox_report = new ListBox();

        public ErrorReportListWindow()
        {
            Width = 600;
            Height = 400;
            Content = listBox_report;
        }

        public void SetService()
        {
        }

        public void Query(string filter)
        {
        }
    }

    public class SettlementData : NotifyData
    {
        private string dateString = "";
        public string DateString { get => dateString; set => Set(ref dateString, value); }
    }

    /// <summary>The settlement statement of one broker account ("broker-account@:").</summary>
    public class ShowSettlementWindow : Window
    {
        public SettlementData settlementData = new SettlementData();
        public string select_date = "";
        public TextBlock text_message = new TextBlock { TextWrapping = TextWrapping.Wrap };

        public ShowSettlementWindow(string message)
        {
            Width = 700;
            Height = 600;
            Content = new ScrollViewer { Content = text_message };
            ShowMessage(message);
        }

        public void ShowMessage(string message)
        {
            text_message.Text = message;
        }

        public void StartTimer()
        {
        }
    }

    /// <summary>Asks the trade password of one broker account.</summary>
    public class TradePasswordWindow : Window
    {
        public string m_broker_account = "";
        public PasswordBox passwordBox_pwd = new PasswordBox();

        public TradePasswordWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var panel = new StackPanel { Margin = new Thickness(16), MinWidth = 240 };
            panel.Children.Add(passwordBox_pwd);
            Content = panel;
            Closed += (s, e) => MainContent.list_TradePasswordWindow.Remove(this);
        }
    }

    /// <summary>Changes a password (Properties: 0 trade password, 1 certificate password, 2 PIN).</summary>
    public class DialogWindow_ChangePassword : DialogWindow
    {
        public enum Properties { ChangePwd = 0, CertPwd = 1, PIN = 2 }

        public string m_broker_account = "";
        public ConnectionData connData;

        public DialogWindow_ChangePassword(int type, bool isShowCloseBtn) : base(type, isShowCloseBtn)
        {
        }
    }

    /// <summary>The login captcha (EnableCaptcha).</summary>
    public class Captcha
    {
    }

    /// <summary>A broker's authentication prompt for one account ("broker-investor" in dict_win); closed when the account goes away.</summary>
    public class AuthenticationWindow : Window
    {
        public static System.Collections.Generic.Dictionary<string, AuthenticationWindow> dict_win = new System.Collections.Generic.Dictionary<string, AuthenticationWindow>();
    }

    /// <summary>The two-step variant of AuthenticationWindow.</summary>
    public class AuthenticationTwoStepWindow : Window
    {
        public static System.Collections.Generic.Dictionary<string, AuthenticationTwoStepWindow> dict_win = new System.Collections.Generic.Dictionary<string, AuthenticationTwoStepWindow>();
        public TextBlock textBlock_msg = new TextBlock();
    }

    /// <summary>The black-list notice of the member service (process "2": the system closes after it;
    /// otherwise it closes when the user confirms, DialogResult true).</summary>
    public class BlackListWindow : Window
    {
        public static BlackListWindow self;
        public static bool isShowingWindow;
        public TextBlock text_message = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 400 };
        public string process = "";

        public BlackListWindow(string process, string msg)
        {
            self = this;
            SizeToContent = SizeToContent.WidthAndHeight;
            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(text_message);
            var ok = new Button { Content = "OK", Margin = new Thickness(0, 12, 0, 0) };
            ok.Click += (s, e) => { if (System.Windows.Interop.ComponentDispatcher.IsThreadModal) DialogResult = true; else Close(); };
            panel.Children.Add(ok);
            Content = panel;
            SetData(process, msg);
            Loaded += (s, e) => isShowingWindow = true;
            Closed += (s, e) => isShowingWindow = false;
        }

        public void SetData(string process, string msg)
        {
            this.process = process;
            text_message.Text = msg;
        }
    }

    /// <summary>A query result the member service pushes (contract info, cover shortage, derivatives message,
    /// option exercise, risk query): SetData shows it and answers whether there is anything to show.</summary>
    public class QueryResultWindow : Window
    {
        public TextBlock text_result = new TextBlock { TextWrapping = TextWrapping.Wrap };

        public QueryResultWindow()
        {
            Width = 420;
            Height = 300;
            Content = new ScrollViewer { Content = text_result };
        }

        public bool SetData(string resultString)
        {
            if (string.IsNullOrWhiteSpace(resultString))
                return false;
            text_result.Text = resultString;
            return true;
        }
    }

    public class ContractInfoWindow : QueryResultWindow { public static ContractInfoWindow self; }
    public class CoverShortageWindow : QueryResultWindow { public static CoverShortageWindow self; }
    public class DerivativesMsgWindow : QueryResultWindow { public static DerivativesMsgWindow self; }
    public class OptionExerciseWindow : QueryResultWindow { public static OptionExerciseWindow self; }
    public class RiskQueryWindow : QueryResultWindow { public static RiskQueryWindow self; }
}

namespace APPManager
{
    /// <summary>The low-level mouse hook (EnableMouseHook=1): installed at start, removed at close.</summary>
    public static class MouseHook
    {
        private delegate IntPtr LowLevelMouseProc(int nCode, IntPtr wParam, IntPtr lParam);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelMouseProc lpfn, IntPtr hMod, uint dwThreadId);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        private const int WH_MOUSE_LL = 14;
        private static readonly LowLevelMouseProc proc = (nCode, wParam, lParam) => CallNextHookEx(hook, nCode, wParam, lParam);
        private static IntPtr hook = IntPtr.Zero;

        public static void SetMouseHook()
        {
            if (hook == IntPtr.Zero)
                hook = SetWindowsHookEx(WH_MOUSE_LL, proc, IntPtr.Zero, 0);
        }

        public static void UnSetMouseHook()
        {
            if (hook != IntPtr.Zero)
                UnhookWindowsHookEx(hook);
            hook = IntPtr.Zero;
        }
    }
}
