// MainContent's helpers of the member-topic handlers and of the start-up steps, and the proxy setting window.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace APPManager
{
    public partial class MainContent
    {
        /// <summary>The member service's TAC permission level of the current region (ShowExpire_by_member_permission
        /// reads it with the TACConfig w2022 option); nothing sets it.</summary>
        public static string TAC_Permission_Level = "";

        /// <summary>Unread message count of each running app (App_MessageCount topic), by app id.</summary>
        public Dictionary<string, int> dict_app_message_count = new Dictionary<string, int>();

        /// <summary>The privacy terms shown before the login window. No text or page of them
        /// exists, so nothing is shown and the login window follows.</summary>
        public static void ShowPrivacyTermsWindow()
        {
        }

        /// <summary>Keeps the count an app reports for its process; no element shows it.</summary>
        private void ShowAppMessageCount(string appid, int processID, int count)
        {
            dict_app_message_count[appid] = count;
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ShowAppMessageCount] appid=" + appid + " pid=" + processID + " count=" + count);
        }

        /// <summary>App_ShowSystemMessage: title and text as a system message (logged and shown like a tray message).</summary>
        private void ShowSystemMessage(string title, string info)
        {
            ShowSystemTrayMessage(title, info);
        }

        /// <summary>TRADE.*NEEDCHANGE: the trading password must be changed; it is changed on the ChangePwdUrl page.</summary>
        private void ShowTradePasswordNeedChange(string strTopic, string strParam, string pvparam)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ShowTradePasswordNeedChange] " + strTopic + " " + strParam);
            Common.ChangePwd();
        }

        /// <summary>App_UpdateApp: the update hint and tray icon follow the pending updates.</summary>
        private void UpdateAppNewVer2()
        {
            ChangeSystemTrayIcon(hash_update_app.Count + hash_update_system.Count > 0);
        }

        /// <summary>Before an imported layout is saved with login (App_ImportLayout, lParam 1): the login
        /// goes through the login window, no page is opened.</summary>
        private void NavigateToQrcodeUrlWin(string name)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[NavigateToQrcodeUrlWin] " + name);
            if (login_id == "" && loginWin != null)
            {
                loginWin.Show();
                loginWin.Activate();
            }
        }

        /// <summary>JALRELOR: the trading core's SystemSettings.ini is taken from JalrelorSystemSettings.ini
        /// beside it (TCoreRelease), so the system name is right from the start.</summary>
        private void UpdateTCoreSystemSettingsINI()
        {
            try
            {
                string dir = Prop.AppRootPath + "TCoreRelease\\";
                if (File.Exists(dir + "JalrelorSystemSettings.ini"))
                    File.Copy(dir + "JalrelorSystemSettings.ini", dir + "SystemSettings.ini", true);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message);
            }
        }
    }

    /// <summary>The coded message kinds of DialogWindow the login window names: Message is the plain form (0),
    /// whose text the caller sets.</summary>
    public static class MsgWin
    {
        public const int Message = 0;
    }

    /// <summary>Export of the layout settings for the App_ExportLayout topic.</summary>
    public class ConvertData
    {
        /// <summary>Writes the default layout (AppLayout_Default.txt) to fileName; false when there is none.</summary>
        public bool ExportLayoutSetting(string fileName)
        {
            try
            {
                string source = Prop.AppRootPath + "AppLayout_Default.txt";
                if (!File.Exists(source))
                    return false;
                File.Copy(source, fileName, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The web page settings' export: they have no store, so nothing is exported.</summary>
        public bool ExportLayoutSettingUrl(string fileName)
        {
            return false;
        }
    }

    /// <summary>The proxy dialog of the login window: the common properties SetProxy reads.</summary>
    public class ProxySettingWindow : Window
    {
        private readonly CheckBox checkBox_enabled = new CheckBox { Content = "Proxy" };
        private readonly TextBox text_server = new TextBox();
        private readonly TextBox text_port = new TextBox();
        private readonly TextBox text_user = new TextBox();
        private readonly PasswordBox text_password = new PasswordBox();

        public ProxySettingWindow()
        {
            Title = "Proxy";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            checkBox_enabled.IsChecked = Func.GetAppCommonProperty("ProxyEnabled", "0").ToString() == "1";
            text_server.Text = Func.GetAppCommonProperty("ProxyServer", "").ToString();
            text_port.Text = Func.GetAppCommonProperty("ProxyPort", "").ToString();
            text_user.Text = Func.GetAppCommonProperty("ProxyUserName", "").ToString();
            text_password.Password = Func.GetAppCommonProperty("ProxyPassword", "").ToString();
            var ok = new Button { Content = "OK", IsDefault = true };
            ok.Click += (s, e) =>
            {
                Func.SetAppCommonProperty("ProxyEnabled", checkBox_enabled.IsChecked == true ? "1" : "0");
                Func.SetAppCommonProperty("ProxyServer", text_server.Text);
                Func.SetAppCommonProperty("ProxyPort", text_port.Text);
                Func.SetAppCommonProperty("ProxyUserName", text_user.Text);
                Func.SetAppCommonProperty("ProxyPassword", text_password.Password);
                DialogResult = true;
            };
            var panel = new StackPanel { Margin = new Thickness(10), MinWidth = 240 };
            panel.Children.Add(checkBox_enabled);
            panel.Children.Add(text_server);
            panel.Children.Add(text_port);
            panel.Children.Add(text_user);
            panel.Children.Add(text_password);
            panel.Children.Add(ok);
            Content = panel;
        }
    }
}

namespace TCore
{
    /// <summary>The trading core's constants the app manager compares with (Common.QuoteType: 1 real-time, 2 delayed).</summary>
    public static class Define
    {
        public static class ServerQuoteType
        {
            /// <summary>A web quote source (no clock correction); its number only differs from 1 and 2.</summary>
            public const int WebQuote = 3;
        }
    }
}
