// Small windows and items of the app manager, in the plainest layout, with only the members their callers use.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using TCoreAPI;
using APPManager.SystemManager;

namespace APPManager
{
    /// <summary>Asks what closing the main window does (close the system or hide to the tray), optionally not again.</summary>
    public class CloseOptionWindow : Window
    {
        public RadioButton radioBtn_close = new RadioButton { IsChecked = true, Content = "Close" };
        public RadioButton radioBtn_hide = new RadioButton { Content = "Hide" };
        public CheckBox checkBox_doNotShowAgain = new CheckBox();

        public CloseOptionWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            var ok = new Button { Content = "OK" };
            ok.Click += (s, e) => DialogResult = true;
            Content = new StackPanel { Margin = new Thickness(16), Children = { radioBtn_close, radioBtn_hide, checkBox_doNotShowAgain, ok } };
        }
    }

    /// <summary>The risk disclosure the user accepts (DialogResult true) or declines (type 0: at login; 1: the trade risk notice, checkBox: do not show again).</summary>
    public class RiskDisclosureWindow : Window
    {
        public int type;
        public CheckBox checkBox = new CheckBox();

        public RiskDisclosureWindow(int type)
        {
            this.type = type;
            SizeToContent = SizeToContent.WidthAndHeight;
            var accept = new Button { Content = "OK" };
            accept.Click += (s, e) => DialogResult = true;
            var decline = new Button { Content = "Cancel" };
            decline.Click += (s, e) => DialogResult = false;
            Content = new StackPanel { Margin = new Thickness(16), Children = { checkBox, accept, decline } };
        }
    }

    /// <summary>Tells of an app's crash (type 1, appid, message) or of an error to report (type 0).</summary>
    public class DialogWindow_ErrorReport : Window
    {
        public int type;
        public string appid;

        public DialogWindow_ErrorReport(int type, string appid, string errorMsg)
        {
            this.type = type;
            this.appid = appid;
            SizeToContent = SizeToContent.WidthAndHeight;
            var ok = new Button { Content = "OK" };
            ok.Click += (s, e) => Close();
            Content = new StackPanel { Margin = new Thickness(16), Children = { new TextBlock { Text = errorMsg, TextWrapping = TextWrapping.Wrap, MaxWidth = 400 }, ok } };
        }
    }

    /// <summary>Shows a trading-core connection error of a broker account.</summary>
    public class LocalConnectHostWindow : Window
    {
        public TextBlock text_message = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 400 };

        public LocalConnectHostWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            Content = new StackPanel { Margin = new Thickness(16), Children = { text_message } };
        }

        public void ShowAPIConnect(string broker_acc, string errmsg)
        {
            Title = broker_acc;
            text_message.Text = errmsg;
            Show();
        }
    }

    public class CertPathPwdData
    {
        public string CertPath = "";
        public string CertPwd = "";
    }

    /// <summary>Asks the certificate path and password the message names (data, DialogResult true).</summary>
    public class CertPathPwdWindow : Window
    {
        public CertPathPwdData data = new CertPathPwdData();
        public TextBox textBox_path = new TextBox();
        public PasswordBox passwordBox_pwd = new PasswordBox();

        public CertPathPwdWindow(string message)
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            var ok = new Button { Content = "OK" };
            ok.Click += (s, e) => { data.CertPath = textBox_path.Text; data.CertPwd = passwordBox_pwd.Password; DialogResult = true; };
            Content = new StackPanel { Margin = new Thickness(16), MinWidth = 260, Children = { new TextBlock { Text = message }, textBox_path, passwordBox_pwd, ok } };
        }
    }

    /// <summary>Picks the users' data folders to clear (the folders beside Users of this app, one check box each, Tag: the folder name); DialogResult true.</summary>
    public class ClearUsersDataWindow : Window
    {
        public System.Collections.Generic.List<CheckBox> list_checkBox = new System.Collections.Generic.List<CheckBox>();

        public ClearUsersDataWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            var panel = new StackPanel { Margin = new Thickness(16) };
            var root = new System.IO.DirectoryInfo(Prop.AppUsersRootPath);
            if (root.Parent != null && root.Parent.Exists)
            {
                foreach (var dir in root.Parent.GetDirectories())
                {
                    if (dir.Name == Prop.AppID)
                        continue;
                    var c = new CheckBox { Content = dir.Name, Tag = dir.Name };
                    list_checkBox.Add(c);
                    panel.Children.Add(c);
                }
            }
            var ok = new Button { Content = "OK" };
            ok.Click += (s, e) => DialogResult = true;
            panel.Children.Add(ok);
            Content = panel;
        }
    }

    /// <summary>Asks a new password (DialogResult true with password).</summary>
    public class SetPasswordWindow : Window
    {
        public PasswordBox text_password1 = new PasswordBox();

        public SetPasswordWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            var ok = new Button { Content = "OK" };
            ok.Click += (s, e) => DialogResult = true;
            Content = new StackPanel { Margin = new Thickness(16), MinWidth = 240, Children = { text_password1, ok } };
        }
    }

    /// <summary>Picks one of the trade accounts (select_broker_acc) for the trade alerts.</summary>
    public class SelectTradeAlertAccountWindow : Window
    {
        public string select_broker_acc = "";
        public string select_account_name => TradeAccount.dict_showName.TryGetValue(select_broker_acc, out string name) ? name : select_broker_acc;
        public ListBox listBox_account = new ListBox();

        public SelectTradeAlertAccountWindow()
        {
            Width = 300;
            Height = 360;
            listBox_account.ItemsSource = TradeAccount.dict_showName.Keys.ToList();
            var ok = new Button { Content = "OK" };
            ok.Click += (s, e) => { select_broker_acc = listBox_account.SelectedItem as string ?? ""; DialogResult = true; };
            var panel = new DockPanel();
            DockPanel.SetDock(ok, Dock.Bottom);
            panel.Children.Add(ok);
            panel.Children.Add(listBox_account);
            Content = panel;
        }
    }

    /// <summary>The product picker of the risk (type 1) and chasing (type 3) settings; reused through self / self3.</summary>
    public class RiskSettingProductSelectWindow : Window
    {
        public static RiskSettingProductSelectWindow self;
        public static RiskSettingProductSelectWindow self3;
        public int m_type;
        public Window parent_win;

        public RiskSettingProductSelectWindow(int type)
        {
            m_type = type;
            if (type == 3)
                self3 = this;
            else
                self = this;
            Width = 400;
            Height = 500;
            Closed += (s, e) => { if (self == this) self = null; if (self3 == this) self3 = null; };
            // The product (a symbol such as TC.F.TWF.TXF) goes to the setting that opened the picker as "symbol,name":
            // the chasing setting (type 3) or the risk setting (m_type 0); the trade preference's type 2 has no listener.
            var text_symbol = new TextBox();
            var ok = new Button { Content = "OK", IsDefault = true };
            ok.Click += (s, e) =>
            {
                string symbol = text_symbol.Text.Trim();
                if (symbol != "" && m_type != 2)
                    Func.SendMessage(this, Define.MessageType.Signal, symbol + "," + symbol, m_type == 3 ? "APPM_AddChasingProduct" : "APPM_AddRiskProduct");
                Hide();
            };
            Closing += (s, e) => { e.Cancel = true; Hide(); };
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(text_symbol);
            panel.Children.Add(ok);
            Content = panel;
        }
    }

    /// <summary>One entry of the system message log.</summary>
    public class SystemMessageLogItem : UserControl
    {
        public int type;
        public string msgCode = "";
        public Image image = new Image { Width = 32, Height = 32 };
        public TextBlock txt_appname = new TextBlock();
        public TextBlock txt_date = new TextBlock();
        public TextBlock txt_time = new TextBlock();
        public TextBlock txt_info = new TextBlock { TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };
        public TextBlock txt_url = new TextBlock { Visibility = Visibility.Collapsed };
        public TextBlock text_temp = new TextBlock { Visibility = Visibility.Collapsed };
        public RichTextBox richTextBox_html = new RichTextBox { Visibility = Visibility.Collapsed };
        public WebBrowser webBrowser = new WebBrowser { Visibility = Visibility.Collapsed };

        public SystemMessageLogItem()
        {
            Content = new StackPanel { Children = { image, txt_appname, txt_date, txt_time, txt_info, txt_url, text_temp, richTextBox_html, webBrowser } };
        }
    }

    /// <summary>The member service's pushed query notice (cover shortage, option exercise ...): title and type, shown on the UI thread.</summary>
    public class struct_popViewUI
    {
        public string title = "";
        public int type;

        public void ShowPopView(object state)
        {
            CommonControl.MyMessageBox.Show(title, title, MessageBoxButton.OK, type == 0 ? MessageBoxImage.Information : MessageBoxImage.Warning);
        }
    }

    /// <summary>The broker's trade verification notice (title key, message to log, message to show).</summary>
    public static class DialogWindow_BrokerTradeVer
    {
        public static void Show(string key, string logMessage, string message)
        {
            if (logMessage != "")
                Func.SystemLogger(Define.LogStatus.INFO, null, "[" + key + "] " + logMessage);
            if (message != "")
                CommonControl.MyMessageBox.Show(message, Func.GetResource(key, key).ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}

namespace APPManager.SystemManager
{
    /// <summary>A greeks template of the template combo box (Tag: the template's value).</summary>
    public class TemplateItem : ComboBoxItem
    {
        public string appId = "";
        public TextBlock textBlock_name = new TextBlock();
        public TemplateItem(ComboBox owner, string value)
        {
            Content = textBlock_name;
        }

        public override string ToString()
        {
            return textBlock_name.Text;
        }
    }
}
