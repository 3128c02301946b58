/*
 * Builds a settings panel. The constructor decides which sections are visible from startup flags
 * and stored switches, loads stored values into the check boxes, spinners and combo box, and
 * attaches the event handlers. Where a value is loaded here, its ValueChanged or SelectionChanged
 * handler is attached only afterwards, so filling in the initial value does not run it. Values
 * come from the AppManager section of UserSetting.ini under the application root, from the app
 * common properties and from the global permanent data read through Func. The handlers shown write
 * changes back as the strings "1" and "0", or as a number. The row handler shown flips its check
 * box and then calls that box's Click handler with null arguments.
 */
using CertificateManager;
using I4Framework;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Mail;
using System.Timers;
using System.Management;
using System.Security.Authentication;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using System.Windows.Threading;
using TCoreAPI;
using Newtonsoft.Json.Converters;
using ReadINI;
using WebModules;


namespace APPManager.SystemManager
{
    /// <summary>
    /// Setting.xaml 的互動邏輯
    /// </summary>
    public partial class Setting : UserControl
    {
        /// <summary>
        /// Work is done in a fixed order: layout flags first, then the stored switches, then
        /// handler wiring. Within each visibility group the later rule wins over the earlier one.
        /// </summary>
        public Setting()
        {
            tick_downloader_exe_path = ""; 
            // Handlers later in the class write to this INI path, so it must be set before any of
            // them can run.
            user_setting_file = Prop.AppRootPath + "UserSetting.ini";
            InitializeComponent();
            self = this;
            // For these app modes the group box is collapsed, and the scroll viewer's margin is
            // set to zero so the content fills the freed space.
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                groupBox.Visibility = System.Windows.Visibility.Collapsed;
                scrollViewer.Margin = new Thickness(0); 
            }

            // Registers this control under three message names, passed as plain strings.
            Func.RegisterMessage(this, "AppManager_UpdateRememberPwdAndAutoLoginCheckStatus");
            Func.RegisterMessage(this, "AppManager_ChangeCloseOption");
            Func.RegisterMessage(this, "AppManager_SetHistoryDataPath");

            // The hotkey section is collapsed for every mode, whatever the flags below decide.
            text_hotkey.Visibility = System.Windows.Visibility.Collapsed;
            border_hotkey.Visibility = System.Windows.Visibility.Collapsed;

            text_report.Visibility = System.Windows.Visibility.Visible;
            border_report.Visibility = System.Windows.Visibility.Visible;

            // Any one of these modes collapses the screen-lock and hotkey sections. Only the
            // notify title's top margin differs: 15 for main-window postfix "4" and 12 for the
            // other modes.
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || Common.isCTP || MainContent.MainWindowPostfix == "4") //踢除3.0功能
            {
                title_lock.Visibility = System.Windows.Visibility.Collapsed;
                border_lock.Visibility = System.Windows.Visibility.Collapsed;

                text_hotkey.Visibility = System.Windows.Visibility.Collapsed;
                border_hotkey.Visibility = System.Windows.Visibility.Collapsed;

                if (MainContent.MainWindowPostfix == "4")
                {
                    text_notify.Margin = new Thickness(20, 15, 20, 0);
                }
                else
                {
                    text_notify.Margin = new Thickness(20, 12, 20, 0);
                }
            }
            // The close-option section is decided in three steps, and each later step overrides
            // the earlier ones. DoNotShowMainWindow "1" hides it, M2 or an MCTrader2 or MCTrader14
            // system name shows it again, and TC4 always hides it last. Contains is a substring
            // test, so any system name holding "MCTrader2" also matches.
            if (MainContent.DoNotShowMainWindow == "1")
            {
                text_closeOption.Visibility = System.Windows.Visibility.Collapsed;
                border_closeOption.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (Common.IsM2 || MainContent.TCSystemName.Contains("MCTrader2") || MainContent.TCSystemName.Contains("MCTrader14"))
            {
                text_closeOption.Visibility = System.Windows.Visibility.Visible;
                border_closeOption.Visibility = System.Windows.Visibility.Visible;
            }
            if (Common.IsTC4)
            {
                text_closeOption.Visibility = System.Windows.Visibility.Collapsed;
                border_closeOption.Visibility = System.Windows.Visibility.Collapsed;
            }
            // An exception here is logged and skips the rest of this block only. Everything after
            // the catch, from the update-alert boxes onward, still runs.
            try
            {
                Loaded += new RoutedEventHandler(Setting_Loaded);

                if (Func.GetAppCommonProperty("AutoRun", "").ToString() == "1")
                    checkBox1.IsChecked = true;

                // The box is checked when OnlyRelease is "0", whose default is "1", or when
                // UpdateBeta is "2". In any other case it keeps its XAML state.
                if (Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0" || MainContent.UpdateBeta == "2")
                    checkBox2.IsChecked = true;

                checkBox1.Click += new RoutedEventHandler(checkBox1_Click);
                checkBox2.Click += new RoutedEventHandler(checkBox2_Click);
                checkBox4.Click += new RoutedEventHandler(checkBox_Click);
                checkBox5.Click += new RoutedEventHandler(checkBox_Click);
                checkBox6.Click += new RoutedEventHandler(checkBox_Click);

                checkBox_autologin.Click += new RoutedEventHandler(checkBox_autologin_Click);
                checkBox_saveid.Click += new RoutedEventHandler(CheckBox_saveid_Click);
                checkBox_savepwd.Click += new RoutedEventHandler(checkBox_savepwd_Click);

                checkBox_autoRunMC.Click += new RoutedEventHandler(CheckBox_autoRunMC_Click);
                checkBox_allCum.Click += new RoutedEventHandler(checkBox_allCum_Click);
                checkBox_allCum_sound.Click += new RoutedEventHandler(CheckBox_allCum_sound_Click);
                checkBox_partCum.Click += new RoutedEventHandler(checkBox_partCum_Click);
                checkBox_orderFail.Click += new RoutedEventHandler(checkBox_orderFail_Click);
                checkBox_orderFail_sound.Click += new RoutedEventHandler(CheckBox_orderFail_sound_Click);
                checkBox_orderSuccess.Click += new RoutedEventHandler(checkBox_orderSuccess_Click);
                checkBox_orderSuccess_sound.Click += new RoutedEventHandler(CheckBox_orderSuccess_sound_Click);
                checkBox_orderNoResponse.Click += new RoutedEventHandler(checkBox_orderNoResponse_Click);
                checkBox_marketNoResponse.Click += new RoutedEventHandler(checkBox_marketNoResponse_Click);

                // All three close options are cleared first, so that at most one is checked. "1"
                // checks hide, "2" checks close and an empty value checks ask. Any other value,
                // for example "3", leaves all three unchecked.
                checkBox_closeOption_hide.IsChecked = false;
                checkBox_closeOption_close.IsChecked = false;
                checkBox_closeOption_ask.IsChecked = false;

                // This local holds the same path as the field set at the top of the constructor.
                string user_setting_file = Prop.AppRootPath + "UserSetting.ini";
                string closeOption = Util.ReadString("AppManager", "CloseOption", "", user_setting_file);
                if (closeOption == "1")
                    checkBox_closeOption_hide.IsChecked = true;
                else if (closeOption == "2")
                    checkBox_closeOption_close.IsChecked = true;
                else if (closeOption == "")
                    checkBox_closeOption_ask.IsChecked = true;

                checkBox_closeOption_hide.Click += new RoutedEventHandler(checkBox_closeOption_hide_Click);
                checkBox_closeOption_close.Click += new RoutedEventHandler(checkBox_closeOption_close_Click);
                checkBox_closeOption_ask.Click += new RoutedEventHandler(checkBox_closeOption_ask_Click);

                checkBox_white.Click += new RoutedEventHandler(CheckBox_white_Click);
                checkBox_black.Click += new RoutedEventHandler(CheckBox_black_Click);

                checkBox_fontSmall.Click += new RoutedEventHandler(CheckBox_fontSmall_Click);
                checkBox_fontMedium.Click += new RoutedEventHandler(CheckBox_fontMedium_Click);
                checkBox_fontBig.Click += new RoutedEventHandler(CheckBox_fontBig_Click);

                checkBox_autoTimeRevise.Click += new RoutedEventHandler(CheckBox_autoTimeRevise_Click);

                int_orderNoRespose.ValueChanged += new RoutedPropertyChangedEventHandler<object>(int_orderNoRespose_ValueChanged);
                int_marketNoRespose.ValueChanged += new RoutedPropertyChangedEventHandler<object>(int_marketNoRespose_ValueChanged);

                // The alert-message handlers are attached and the alert section is shown only in
                // the TW version type. In other version types that section keeps its XAML
                // visibility.
                if (Common.version_type == Common.VersionType.TW)
                {
                    int_alertMessage_time.ValueChanged += new RoutedPropertyChangedEventHandler<object>(Int_alertTime_ValueChanged);
                    checkBox_alertMessage.Click += new RoutedEventHandler(CheckBox_alert_Click);
                    checkBox_alertMessage_sound.Click += new RoutedEventHandler(CheckBox_alertMessage_sound_Click);

                    grid_alertTime.Visibility = Visibility.Visible;
                    text_alert.Visibility = Visibility.Visible;
                    border_alert.Visibility = Visibility.Visible;
                }

                // When NewAppManager is "2" the lock and clear buttons get no Click handler here.
                // The row grids for clearing data are still wired further down.
                if (MainContent.NewAppManager != "2")
                {
                    checkBox_lock.Click += new RoutedEventHandler(checkBox_lock_Click);
                    btn_setPassword.Click += new RoutedEventHandler(btn_setPassword_Click);
                    btn_clearData.Click += new RoutedEventHandler(btn_clearData_Click);
                    btn_clearUserData.Click += new RoutedEventHandler(btn_clearUserData_Click);
                    btn_clearMC.Click += new RoutedEventHandler(btn_clearMC_Click);

                    // The minute and password rows, and their borders and lines, are revealed only
                    // when LockEnable is exactly "1".
                    if (Func.GetAppPermanentData("LockEnable", "") == "1")
                    {
                        checkBox_lock.IsChecked = true;
                        grid_min.Visibility = System.Windows.Visibility.Visible;
                        border_min.Visibility = System.Windows.Visibility.Visible;
                        grid_pwd.Visibility = System.Windows.Visibility.Visible;
                        border_pwd.Visibility = System.Windows.Visibility.Visible;
                        line_min.Visibility = System.Windows.Visibility.Visible;
                        line_pwd.Visibility = System.Windows.Visibility.Visible;
                    }
                    // A stored password is shown as ten fixed bullets, whatever its length. An
                    // empty one shows the red "Not set" resource text.
                    string pwd = Func.GetAppPermanentData("LockPassword", "").ToString();

                    if (pwd != "")
                    {
                        text_password.Foreground = Brushes.Black;
                        text_password.Text = "●●●●●●●●●●";
                    }
                    else
                    {
                        text_password.Foreground = Brushes.Red;
                        text_password.Text = Func.GetResource("SM.k219", "Not set").ToString();
                    }

                    int min = 0;
                    // If LockMinute is missing or not an integer, the spinner keeps its current
                    // value. The handler is attached after this, so the assignment does not call
                    // it.
                    if (int.TryParse(Func.GetAppPermanentData("LockMinute", ""), out min))
                        intUpDown_min.Value = min;

                    intUpDown_min.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_min_ValueChanged);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // Both update-alert switches default to "1", so they are checked unless the stored
            // value is something else.
            if (Func.GetAppCommonProperty("AppUpdateAlertMessage", "1").ToString() == "1")
                checkBox11.IsChecked = true;
            if (Func.GetAppCommonProperty("SystemUpdateAlertMessage", "1").ToString() == "1")
                checkBox21.IsChecked = true;

            // Maps SystemAlertMessage to a combo index. "1", the default, gives 0 and "2" gives 1.
            // Anything else, for example "0" or "5", gives 2. The property is read again for the
            // second test.
            if (Func.GetAppCommonProperty("SystemAlertMessage", "1").ToString() == "1")
                comboBox_systemMsgNotify.SelectedIndex = 0;
            else if (Func.GetAppCommonProperty("SystemAlertMessage", "1").ToString() == "2")
                comboBox_systemMsgNotify.SelectedIndex = 1;
            else
                comboBox_systemMsgNotify.SelectedIndex = 2;

            checkBox11.Click += new RoutedEventHandler(checkBox11_Click);
            checkBox21.Click += new RoutedEventHandler(checkBox21_Click);
            // Attached after SelectedIndex is set, so the initial selection does not fire this
            // handler.
            comboBox_systemMsgNotify.SelectionChanged += new SelectionChangedEventHandler(comboBox_systemMsgNotify_SelectionChanged);
            checkBox_noSuspend.Click += new RoutedEventHandler(checkBox_noSuspend_Click);
            checkBox_noScreenSaver.Click += new RoutedEventHandler(checkBox_noScreenSaver_Click);
            checkBox_tradeReconnect.Click += new RoutedEventHandler(CheckBox_tradeReconnect_Click);
            checkBox_quoteDirectConnectMessage.Click += new RoutedEventHandler(CheckBox_quoteDirectConnectMessage_Click);


            // Each grid is a clickable row for one setting, so a click anywhere on the row can act
            // on that setting.
            grid_clearData.MouseLeftButtonUp += new MouseButtonEventHandler(grid_clearData_MouseLeftButtonUp);
            grid_clearUserData.MouseLeftButtonUp += new MouseButtonEventHandler(grid_clearUserData_MouseLeftButtonUp);
            grid_clearMC.MouseLeftButtonUp += new MouseButtonEventHandler(grid_clearMC_MouseLeftButtonUp);
            grid_changePassword.MouseLeftButtonUp += new MouseButtonEventHandler(grid_changePassword_MouseLeftButtonUp);
            grid_changePassword2.MouseLeftButtonUp += new MouseButtonEventHandler(grid_changePassword2_MouseLeftButtonUp);
            grid_autoLogin.MouseLeftButtonUp += new MouseButtonEventHandler(grid_autoLogin_MouseLeftButtonUp);
            grid_rememberID.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_rememberID_MouseLeftButtonUp);
            grid_rememberPwd.MouseLeftButtonUp += new MouseButtonEventHandler(grid_rememberPwd_MouseLeftButtonUp);
            grid_forceLogin.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_forceLogin_MouseLeftButtonUp);
            grid_autoRunMC.MouseLeftButtonUp += new MouseButtonEventHandler(grid_autoRunMC_MouseLeftButtonUp);
            grid_appUpdateNotify.MouseLeftButtonUp += new MouseButtonEventHandler(grid_appUpdateNotify_MouseLeftButtonUp);
            grid_systemUpdateNotify.MouseLeftButtonUp += new MouseButtonEventHandler(grid_systemUpdateNotify_MouseLeftButtonUp);
            grid_updateBeta.MouseLeftButtonUp += new MouseButtonEventHandler(grid_updateBeta_MouseLeftButtonUp);
            grid_noSuspend.MouseLeftButtonUp += new MouseButtonEventHandler(grid_noSuspend_MouseLeftButtonUp);
            grid_noScreenSaver.MouseLeftButtonUp += new MouseButtonEventHandler(grid_noScreenSaver_MouseLeftButtonUp);
            grid_allCum.MouseLeftButtonUp += new MouseButtonEventHandler(grid_allCum_MouseLeftButtonUp);
            grid_partCum.MouseLeftButtonUp += new MouseButtonEventHandler(grid_partCum_MouseLeftButtonUp);
            grid_orderFail.MouseLeftButtonUp += new MouseButtonEventHandler(grid_orderFail_MouseLeftButtonUp);
            grid_orderSuccess.MouseLeftButtonUp += new MouseButtonEventHandler(grid_orderSuccess_MouseLeftButtonUp);
            grid_orderNoRespose.MouseLeftButtonUp += new MouseButtonEventHandler(grid_orderNoRespose_MouseLeftButtonUp);
            grid_marketNoRespose.MouseLeftButtonUp += new MouseButtonEventHandler(grid_marketNoRespose_MouseLeftButtonUp);
            grid_closeOption_hide.MouseLeftButtonUp += new MouseButtonEventHandler(grid_closeOption_hide_MouseLeftButtonUp);
            grid_closeOption_close.MouseLeftButtonUp += new MouseButtonEventHandler(grid_closeOption_close_MouseLeftButtonUp);
            grid_closeOption_ask.MouseLeftButtonUp += new MouseButtonEventHandler(grid_closeOption_ask_MouseLeftButtonUp);
            grid_white.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_white_MouseLeftButtonUp);
            grid_black.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_black_MouseLeftButtonUp);
            grid_chs.MouseLeftButtonUp += new MouseButtonEventHandler(grid_chs_MouseLeftButtonUp);
            grid_cht.MouseLeftButtonUp += new MouseButtonEventHandler(grid_cht_MouseLeftButtonUp);
            grid_us.MouseLeftButtonUp += new MouseButtonEventHandler(grid_us_MouseLeftButtonUp);
            grid_tradePwd.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_tradePwd_MouseLeftButtonUp);
            grid_fontSmall.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_fontSmall_MouseLeftButtonUp);
            grid_fontMedium.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_fontMedium_MouseLeftButtonUp);
            grid_fontBig.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_fontBig_MouseLeftButtonUp);
            grid_lockWorkStation.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_lockWorkStation_MouseLeftButtonUp);
            grid_tradeReconnect.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_tradeReconnect_MouseLeftButtonUp);
            grid_cachePath.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_cachePath_MouseLeftButtonUp);
            grid_autoTimeRevise.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_autoTimeRevise_MouseLeftButtonUp);
            grid_quoteDirectConnectMessage.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_quoteDirectConnectMessage_MouseLeftButtonUp);

            checkBox_chs.Click += new RoutedEventHandler(checkBox_chs_Click);
            checkBox_cht.Click += new RoutedEventHandler(checkBox_cht_Click);
            checkBox_us.Click += new RoutedEventHandler(checkBox_us_Click);

            // The stored timeout is in milliseconds and the spinner shows whole seconds. Integer
            // division truncates, so 4500 becomes 4.
            int sec = MainContent.SystemTrayMessageTimeout / 1000;
            intUpDown_messageDuration.Value = sec;
            intUpDown_messageDuration.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_messageDuration_ValueChanged);

            // The password section is decided in steps, and each later step overrides the earlier
            // ones. A non-empty LoginWindowKey hides it, LoginMCPRO 2 shows it, and
            // EnableChangePassword "1" or "0" has the last word.
            if (Func.GetAppGlobalPermanentData("LoginWindowKey", "", false) != "")
            {
                title_password.Visibility = Visibility.Collapsed;
                border_password.Visibility = Visibility.Collapsed;
            }
            else
            {
                title_password.Visibility = Visibility.Visible;
                border_password.Visibility = Visibility.Visible;
            }
            if (Common.LoginMCPRO == 2)
            {
                title_password.Visibility = Visibility.Visible;
                border_password.Visibility = Visibility.Visible;
            }
            if (Common.LoginMCPRO == 2)
            {
                if (MainContent.EnableEdu == "1")
                {
                    // Replaces the [BROKER] placeholder in the resource text with the App.Name
                    // resource.
                    textBlock_changePassword.Text = Func.GetResource("SM.k2381", "").ToString().Replace("[BROKER]", Func.GetResource("App.Name", "").ToString());
                }
            }

            // An empty EnableChangePassword, or any value other than "1" or "0", leaves the
            // visibility decided above unchanged.
            string b = Func.GetAppGlobalPermanentData("EnableChangePassword", "");
            if (b != "")
            {
                if (b == "1")
                {
                    //顯示
                    title_password.Visibility = Visibility.Visible;
                    border_password.Visibility = Visibility.Visible;

                    if (Common.IsTW)
                    {
                        // If the resource is empty, the TW label falls back to a literal text.
                        string str_password = Func.GetResource("SM.k238.1", "").ToString();
                        if (string.IsNullOrEmpty(str_password))
                            textBlock_changePassword.Text = "修改密碼";
                        else
                            textBlock_changePassword.Text = str_password;
                    }
                }
                else if (b == "0")
                {
                    //隱藏
                    title_password.Visibility = Visibility.Collapsed;
                    border_password.Visibility = Visibility.Collapsed;
                }
            }

            // These three switches apply only when the main-window postfix is "4", and their
            // defaults differ. The color theme is shown unless disabled, because its default is
            // "1". Font size and cache path are hidden unless enabled, because their default is
            // "0".
            if (MainContent.MainWindowPostfix == "4")
            {
                if (Func.GetAppGlobalPermanentData("EnableStyleSetting", "1", false) == "1")
                {
                    text_colorTheme.Visibility = Visibility.Visible;
                    border_colorTheme.Visibility = Visibility.Visible;
                }
                else
                {
                    text_colorTheme.Visibility = Visibility.Collapsed;
                    border_colorTheme.Visibility = Visibility.Collapsed;
                }
                if (Func.GetAppGlobalPermanentData("EnableFontSize", "0", false) == "1")
                {
                    text_fontSize.Visibility = Visibility.Visible;
                    border_fontSize.Visibility = Visibility.Visible;
                }
                else
                {
                    text_fontSize.Visibility = Visibility.Collapsed;
                    border_fontSize.Visibility = Visibility.Collapsed;
                }
                if (Func.GetAppGlobalPermanentData("EnableTCoreCachePath", "0", false) == "1")
                {
                    grid_cachePath.Visibility = Visibility.Visible;
                    line_cachePath.Visibility = Visibility.Visible;
                }
                else
                {
                    grid_cachePath.Visibility = Visibility.Collapsed;
                    line_cachePath.Visibility = Visibility.Collapsed;
                }
            }
            // Only the exact value "1" keeps the time-revise row. The default "0", or any other
            // value, collapses it.
            if (Func.GetAppGlobalPermanentData("EnableTimeRevise", "0", false) != "1")
            {
                line_autoTimeRevise.Visibility = Visibility.Collapsed;
                grid_autoTimeRevise.Visibility = Visibility.Collapsed;
            }
            // The clear-MC row is only ever made visible here. Otherwise it keeps its XAML
            // visibility.
            if (Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission)
            {
                grid_clearMC.Visibility = System.Windows.Visibility.Visible;
                line_clearMC.Visibility = System.Windows.Visibility.Visible;
            }


            // The idle lock time is stored in minutes, with a default of 10. A value that does not
            // parse also falls back to 10. MainContent receives it in seconds, so 10 becomes 600.
            string str_min = Func.GetAppCommonProperty("LockIdleTime", "10").ToString();
            int min_value = 0;
            if (!int.TryParse(str_min, out min_value))
                min_value = 10;
            intUpDown_idleMin.Value = min_value;
            MainContent.self.LockIdleTime = min_value * 60; // convert to sec

            if (Func.GetAppCommonProperty("LockWorkStation", "0").ToString() == "1")
            {
                checkBox_lockWorkStation.IsChecked = true;
                // Runs only when LockWorkStation is "1", and only after LockIdleTime has been
                // assigned.
                MainContent.self.SetIdleTimer();
            }
            else
            {
                checkBox_lockWorkStation.IsChecked = false;
            }


            intUpDown_idleMin.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_idleMin_ValueChanged);

            // CultureList is a comma-separated list of "label:code" pairs. The default holds three
            // entries.
            string list = Func.GetAppGlobalPermanentData("CultureList", "简体中文:zh-CHS,繁體中文:zh-CHT,English:en-US", false).ToString(); // 簡體中文,繁體中文
            string[] cultureList = list.Split(',');
            string app_culture = Func.GetAppGlobalPermanentData("AppCulture", "", false).ToString();

            // These tests look for a substring in the whole list string, not for an exact entry.
            if (list.Contains("zh-CHS"))
                grid_chs.Visibility = Visibility.Visible;
            else
                grid_chs.Visibility = Visibility.Collapsed;
            if (list.Contains("zh-CHT"))
            {
                grid_cht.Visibility = Visibility.Visible;
                line_cht.Visibility = Visibility.Visible;
            }
            else
            {
                grid_cht.Visibility = Visibility.Collapsed;
                line_cht.Visibility = Visibility.Collapsed;
            }
            if (list.Contains("en-US"))
            {
                grid_us.Visibility = Visibility.Visible;
                line_us.Visibility = Visibility.Visible;
            }
            else
            {
                grid_us.Visibility = Visibility.Collapsed;
                line_us.Visibility = Visibility.Collapsed;
            }

            // The language section is shown only for two or more entries. With a single entry it
            // keeps its XAML visibility.
            if (cultureList.Length > 1)
            {
                text_language.Visibility = Visibility.Visible;
                border_language.Visibility = Visibility.Visible;
            }
            // An empty stored AppCulture falls back to Prop.AppCulture. At most one of the three
            // boxes ends up checked, and a code other than the three checks none.
            if (app_culture == "")
                app_culture = Prop.AppCulture;

            if (app_culture == "zh-CHS")
                checkBox_chs.IsChecked = true;
            else
                checkBox_chs.IsChecked = false;

            if (app_culture == "zh-CHT")
                checkBox_cht.IsChecked = true;
            else
                checkBox_cht.IsChecked = false;

            if (app_culture == "en-US")
                checkBox_us.IsChecked = true;
            else
                checkBox_us.IsChecked = false;

            // Each entry must contain a ':' separator. An entry without one makes cultureitem[1]
            // throw, and this loop is outside the try block. For example, "English:en-US" sets
            // textBlock_us to "English". Entries with any other code are ignored.
            for (int i = 0; i < cultureList.Count(); i++)
            {
                string[] cultureitem = cultureList[i].Split(':');
                if (cultureitem[1] == "zh-CHS") // 简体中文
                    textBlock_chs.Text = cultureitem[0];
                else if (cultureitem[1] == "zh-CHT") // 正體中文
                    textBlock_cht.Text = cultureitem[0];
                else if (cultureitem[1] == "en-US")
                    textBlock_us.Text = cultureitem[0];
            }
            // "-1" hides the reconnect row and "1" checks its box. The default "0", or any other
            // value, leaves the row in place with its box as set in XAML. The handler below only
            // writes "1" or "0".
            string errorAutoReconnect = Func.GetAppGlobalPermanentData("TradeErrorAutoReconnect", "0", false).ToString();
            if (errorAutoReconnect == "-1")
            {
                line_tradeReconnect.Visibility = Visibility.Collapsed;
                grid_tradeReconnect.Visibility = Visibility.Collapsed;
            }
            else if (errorAutoReconnect == "1")
            {
                checkBox_tradeReconnect.IsChecked = true;
            }

            // The second change-password row appears only when a URL is configured. It is never
            // hidden here.
            string changeLoginPasswordUrl = Func.GetAppGlobalPermanentData("ChangeLoginPasswordUrl", "", false);
            if (!string.IsNullOrEmpty(changeLoginPasswordUrl))
            {
                grid_changePassword2.Visibility = Visibility.Visible;
            }
            // Labels come from resources, with the given literal texts as fallback.
            text_quoteDirectConnectMessage.Text = Func.GetResource("APPM.k312", "登入提示设定直连报价信息").ToString(); // 登入提示设定直连报价信息
            text_forceLogin.Text = Func.GetResource("TCoreLogin.ForceLogin", "強制登入 (踢除已登入的連線)").ToString(); // 強制登入 (踢除已登入的連線)
            
            textBlock_changePassword2.Text = Func.GetResource("SM.k273", "修改登入密碼").ToString();
        }
        /// <summary>
        /// Flips the box, so a click anywhere on the row behaves like a click on the box. It then
        /// calls the box's Click handler with null sender and args, which works because that
        /// handler reads the field instead of its arguments.
        /// </summary>
        private void Grid_quoteDirectConnectMessage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (checkBox_quoteDirectConnectMessage.IsChecked == true)
            {
                checkBox_quoteDirectConnectMessage.IsChecked = false;
            }
            else
            {
                checkBox_quoteDirectConnectMessage.IsChecked = true;
            }

            CheckBox_quoteDirectConnectMessage_Click(null, null);
        }
        /// <summary>
        /// Stores the box state in the AppManager section of the user INI file, through the field
        /// path set in the constructor.
        /// </summary>
        void CheckBox_quoteDirectConnectMessage_Click(object sender, RoutedEventArgs e)
        {
            if (checkBox_quoteDirectConnectMessage.IsChecked == true)
            {
                Util.WriteString("AppManager", "ShowQuoteDirectConnectMessage", "1", user_setting_file);
            }
            else
            {
                Util.WriteString("AppManager", "ShowQuoteDirectConnectMessage", "0", user_setting_file);
            }
        }
        /// <summary>
        /// Reads the checked state from the sender rather than the field, so the caller must pass
        /// the check box itself. A null sender throws and is only logged.
        /// </summary>
        private void CheckBox_alertMessage_sound_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((sender as CheckBox).IsChecked == true)
                    AlertMessageSound = "1";
                else
                    AlertMessageSound = "0";

                // The AlertMessageSound field is updated before the property is stored. The change
                // is logged at debug level with Application.Current as the source.
                Func.SetAppCommonProperty("AlertMessageSound", AlertMessageSound, false);
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "set AlertMessageSound=" + AlertMessageSound);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Keeps the AlertMessage field and the common property in step, as "1" or "0". A failure
        /// is only logged.
        /// </summary>
        private void CheckBox_alert_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_alertMessage.IsChecked == true)
                    AlertMessage = "1";
                else
                    AlertMessage = "0";

                Func.SetAppCommonProperty("AlertMessage", AlertMessage, false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Value is nullable. An empty spinner makes .Value throw, which is caught and logged, and
        /// then neither the field nor the property is changed.
        /// </summary>
        private void Int_alertTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                AlertMessageTime = int_alertMessage_time.Value.Value;
                Func.SetAppCommonProperty("AlertMessageTime", AlertMessageTime.ToString(), false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Writes the time-revise switch to the global permanent data as "1" or "0".
        /// </summary>
        void CheckBox_autoTimeRevise_Click(object sender, RoutedEventArgs e)
        {
            if (checkBox_autoTimeRevise.IsChecked == true)
                Func.SetAppGlobalPermanentData("AutoTimeRevise", "1");
            else
                Func.SetAppGlobalPermanentData("AutoTimeRevise", "0");
        }
        /// <summary>
        /// Writes "1" or "0" under the same key the constructor reads. "-1", which hides the row,
        /// is never written from here.
        /// </summary>
        void CheckBox_tradeReconnect_Click(object sender, RoutedEventArgs e)
        {
            if (checkBox_tradeReconnect.IsChecked == true)
                Func.SetAppGlobalPermanentData("TradeErrorAutoReconnect", "1");
            else
                Func.SetAppGlobalPermanentData("TradeErrorAutoReconnect", "0");
        }
    }
}
