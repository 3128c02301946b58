/*
 * Backs a settings page covering alerts, login, appearance and workstation lock. Setting_Loaded
 * reads stored properties and global data into the static alert fields and the page's controls,
 * and hides rows based on version type, feature flags and which alert sound files exist.
 * SetOrderStatusAlert is static: it turns those static alert fields into an order-status item and
 * passes it to MainContent.TradeAdvAPI, so its result depends on whatever values were last stored
 * in them. The click and value-changed handlers write one property back and, for the lock, start,
 * restart or dispose the idle timer on MainContent.self. Every method catches and logs exceptions
 * through Func.SystemLogger rather than rethrowing.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Define = I4Framework.Define;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Interaction logic for Setting.xaml
    /// </summary>
    public partial class Setting : UserControl
    {
        public static void SetOrderStatusAlert()
        {
            // The try covers everything, including the API call. A failure is logged and
            // swallowed, so callers get no signal that the alert settings were not applied.
            try
            {
                // The item comes from GetOrderStatusAlert, and every flag and timeout below is
                // overwritten. Any other members it carries are passed through unchanged.
                TCTradeAdvAPILib.OrderStatusItems os = GetOrderStatusAlert();
                // Either the popup flag or the sound flag turns on the all-filled alert, so a
                // sound-only setting still gets notified. The flags are strings, and only an exact
                // "1" counts as on.
                if (AlertAllCum == "1" || AlertAllCumSound == "1")
                {
                    os.AllFilled = 1;
                }
                else
                {
                    os.AllFilled = 0;
                }
                // Partial fills have no sound flag in this mapping. Only the single AlertPartCum
                // flag decides this value.
                if (AlertPartCum == "1")
                {
                    os.SomeFilled = 1;
                }
                else
                {
                    os.SomeFilled = 0;
                }
                // Failure alerts follow the same either-flag rule as all-filled: "1" in
                // AlertOrderFail or AlertOrderFailSound gives 1.
                if (AlertOrderFail == "1" || AlertOrderFailSound == "1")
                {
                    os.Fail = 1;
                }
                else
                {
                    os.Fail = 0;
                }
                if (AlertOrderSuccess == "1" || AlertOrderSuccessSound == "1")
                {
                    os.OrderSuccess = 1;
                }
                else
                {
                    os.OrderSuccess = 0;
                }
                // The order timeout and the fill timeout each depend on one flag only. Their
                // second counts are copied below, whether or not the flag is on.
                if (AlertOrderNoResponse == "1")
                {
                    os.TimeOut = 1;
                }
                else
                {
                    os.TimeOut = 0;
                }
                if (AlertMarketNoResponse == "1")
                {
                    os.TimeOutFilled = 1;
                }
                else
                {
                    os.TimeOutFilled = 0;
                }
                // These are the ints parsed in Setting_Loaded. If a stored value was not numeric,
                // TryParse left 0 there, and 0 is what gets sent here.
                os.TimeOutSecond = AlertOrderNoResponseTime;
                os.TimeOutFilledSecond = AlertMarketNoResponseTime;
                // Logs every value about to be sent, so the exact state given to the API can be
                // checked afterwards.
                Func.SystemLogger(Define.LogStatus.SYSTEM, Application.Current, "[SetOrderStatusAlert] AllFilled=" + os.AllFilled + " SomeFilled=" + os.SomeFilled + " Fail=" + os.Fail + " OrderSuccess=" + os.OrderSuccess + " TimeOut=" + os.TimeOut + " TimeOutSecond=" + os.TimeOutSecond + " TimeOutFilled=" + os.TimeOutFilled + " TimeOutFilledSecond=" + os.TimeOutFilledSecond);
                MainContent.TradeAdvAPI.SetOrderStatusAlert(os);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Setting_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // For the OEM build with auto-login disabled, outside the M2 mode, the auto-login
                // row is hidden. The remember-password row is shown only when EnableRememberPwd is
                // not "0". If that row is hidden, the whole login-settings heading and border go
                // too, because nothing in the section remains.
                if (Common.version_type == Common.VersionType.AlgoStarsOEM && Common.oem_enable_auto_login == "0" && !Common.IsM2)
                {
                    border_autoLogin.Visibility = Visibility.Collapsed;
                    grid_autoLogin.Visibility = Visibility.Collapsed;
                    line_autoLogin.Visibility = Visibility.Collapsed;
                    if (Func.GetAppGlobalPermanentData("EnableRememberPwd", "0", false).ToString() == "0")
                    {
                        grid_rememberPwd.Visibility = Visibility.Collapsed;
                        text_loginSetting.Visibility = Visibility.Collapsed;
                        border_loginSetting.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        grid_rememberPwd.Visibility = Visibility.Visible;
                    }
                }
                // For the TW build, auto-login is hidden and remember-ID is forced visible. This
                // lookup passes "1" as the default for EnableRememberPwd, while the later
                // EnableAutoLogin block passes "0". That block runs afterwards and can collapse
                // the same rows again.
                if (Common.version_type == Common.VersionType.TW)
                {
                    border_autoLogin.Visibility = Visibility.Collapsed;
                    grid_autoLogin.Visibility = Visibility.Collapsed;
                    line_autoLogin.Visibility = Visibility.Collapsed;
                    border_rememberID.Visibility = Visibility.Visible;
                    line_rememberID.Visibility = Visibility.Visible;
                    if (Func.GetAppGlobalPermanentData("EnableRememberPwd", "1", false).ToString() == "0")
                    {
                        grid_rememberPwd.Visibility = Visibility.Collapsed;
                        text_loginSetting.Visibility = Visibility.Collapsed;
                        border_loginSetting.Visibility = Visibility.Collapsed;
                    }
                }
                // This check runs after the version-specific blocks and applies to every version.
                // When EnableAutoLogin is "0", it overrides whatever they set for the auto-login
                // and remember-password rows.
                if (Func.GetAppGlobalPermanentData("EnableAutoLogin", "0", false) == "0")
                {
                    border_autoLogin.Visibility = Visibility.Collapsed;
                    grid_autoLogin.Visibility = Visibility.Collapsed;
                    line_autoLogin.Visibility = Visibility.Collapsed;
                    if (Func.GetAppGlobalPermanentData("EnableRememberPwd", "0", false).ToString() == "0")
                    {
                        grid_rememberPwd.Visibility = Visibility.Collapsed;
                        text_loginSetting.Visibility = Visibility.Collapsed;
                        border_loginSetting.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        grid_rememberPwd.Visibility = Visibility.Visible;
                    }
                }
                // When the all-filled sound file is missing under the culture path, the sound
                // checkbox is hidden. The popup checkbox is then relabelled with the generic
                // SM.k209 text, whose fallback is "Enable". The two no-response checkboxes get the
                // same label whenever any of the three sound files is missing.
                if (!System.IO.File.Exists(Prop.AppCulturePath + "alert_ordercum.wav"))
                {
                    checkBox_allCum_sound.Visibility = Visibility.Collapsed;
                    checkBox_allCum.Content = Func.GetResource("SM.k209", "Enable").ToString();
                    checkBox_orderNoResponse.Content = Func.GetResource("SM.k209", "Enable").ToString();
                    checkBox_marketNoResponse.Content = Func.GetResource("SM.k209", "Enable").ToString();
                }
                if (!System.IO.File.Exists(Prop.AppCulturePath + "alert_orderfail.wav"))
                {
                    checkBox_orderFail_sound.Visibility = Visibility.Collapsed;
                    checkBox_orderFail.Content = Func.GetResource("SM.k209", "Enable").ToString();
                    checkBox_orderNoResponse.Content = Func.GetResource("SM.k209", "Enable").ToString();
                    checkBox_marketNoResponse.Content = Func.GetResource("SM.k209", "Enable").ToString();
                }
                if (!System.IO.File.Exists(Prop.AppCulturePath + "alert_orderok.wav"))
                {
                    checkBox_orderSuccess_sound.Visibility = Visibility.Collapsed;
                    checkBox_orderSuccess.Content = Func.GetResource("SM.k209", "Enable").ToString();
                    checkBox_orderNoResponse.Content = Func.GetResource("SM.k209", "Enable").ToString();
                    checkBox_marketNoResponse.Content = Func.GetResource("SM.k209", "Enable").ToString();
                }

                // Loads the static alert fields that SetOrderStatusAlert later reads. The flags
                // default to "0", except AlertMessage, which defaults to "1".
                AlertAllCum = Func.GetAppCommonProperty("AlertAllCum", "0").ToString();
                AlertPartCum = Func.GetAppCommonProperty("AlertPartCum", "0").ToString();
                AlertAllCumSound = Func.GetAppCommonProperty("AlertAllCumSound", "0").ToString();
                AlertOrderFail = Func.GetAppCommonProperty("AlertOrderFail", "0").ToString();
                AlertOrderFailSound = Func.GetAppCommonProperty("AlertOrderFailSound", "0").ToString();
                AlertOrderSuccess = Func.GetAppCommonProperty("AlertOrderSuccess", "0").ToString();
                AlertOrderSuccessSound = Func.GetAppCommonProperty("AlertOrderSuccessSound", "0").ToString();
                AlertOrderNoResponse = Func.GetAppCommonProperty("AlertOrderNoResponse", "0").ToString();
                // TryParse always writes its out argument and stores 0 on a parse failure. A
                // non-numeric stored value therefore ends up as 0, not 3.
                AlertOrderNoResponseTime = 3;
                int.TryParse(Func.GetAppCommonProperty("AlertOrderNoResponseTime", "3").ToString(), out AlertOrderNoResponseTime);
                AlertMarketNoResponse = Func.GetAppCommonProperty("AlertMarketNoResponse", "0").ToString();
                AlertMarketNoResponseTime = 3;
                int.TryParse(Func.GetAppCommonProperty("AlertMarketNoResponseTime", "3").ToString(), out AlertMarketNoResponseTime);
                AlertMessage = Func.GetAppCommonProperty("AlertMessage", "1").ToString();
                AlertMessageTime = 3;
                int.TryParse(Func.GetAppCommonProperty("AlertMessageTime", "3").ToString(), out AlertMessageTime);
                AlertMessageSound = Func.GetAppCommonProperty("AlertMessageSound", "0").ToString();
                if (AlertMessageSound == "1")
                {
                    checkBox_alertMessage_sound.IsChecked = true;
                }
                else
                {
                    checkBox_alertMessage_sound.IsChecked = false;
                }
                AlertMessageSoundFile = Func.GetAppCommonProperty("AlertMessageSoundFile", "").ToString();
                // An empty setting or a path that no longer exists falls back to tada.wav in the
                // culture folder. The file-name box is left blank in that case, and the log
                // records whether the fallback file itself is present.
                if (AlertMessageSoundFile == "" || !System.IO.File.Exists(AlertMessageSoundFile))
                {
                    AlertMessageSoundFile = Prop.AppCulturePath + "tada.wav";
                    text_alertMessage_select_file.Text = "";
                    if (System.IO.File.Exists(AlertMessageSoundFile))
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, Application.Current, "set AlertMessageSoundFile=" + AlertMessageSoundFile);
                    }
                    else
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, Application.Current, "AlertMessageSoundFile (tada.wav) not exist " + AlertMessageSoundFile);
                    }
                }
                else
                {
                    // Only the file name is displayed, not the full path. For example, a stored
                    // path ending in ding.wav shows just ding.wav.
                    System.IO.FileInfo file = new System.IO.FileInfo(AlertMessageSoundFile);
                    text_alertMessage_select_file.Text = file.Name;
                    Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, "set AlertMessageSoundFile=" + AlertMessageSoundFile);
                }
                checkBox_allCum.IsChecked = (AlertAllCum == "1") ? true : false;
                checkBox_allCum_sound.IsChecked = (AlertAllCumSound == "1") ? true : false;
                checkBox_partCum.IsChecked = (AlertPartCum == "1") ? true : false;
                checkBox_orderFail.IsChecked = (AlertOrderFail == "1") ? true : false;
                checkBox_orderFail_sound.IsChecked = (AlertOrderFailSound == "1") ? true : false;
                checkBox_orderSuccess.IsChecked = (AlertOrderSuccess == "1") ? true : false;
                checkBox_orderSuccess_sound.IsChecked = (AlertOrderSuccessSound == "1") ? true : false;
                checkBox_orderNoResponse.IsChecked = (AlertOrderNoResponse == "1") ? true : false;
                checkBox_marketNoResponse.IsChecked = (AlertMarketNoResponse == "1") ? true : false;
                // The value is copied only when it is strictly above the control's Minimum. A
                // stored value equal to or below it, such as the 0 from a failed parse, leaves the
                // control's current value in place.
                if (AlertOrderNoResponseTime > int_orderNoRespose.Minimum)
                {
                    int_orderNoRespose.Value = AlertOrderNoResponseTime;
                }
                if (AlertMarketNoResponseTime > int_marketNoRespose.Minimum)
                {
                    int_marketNoRespose.Value = AlertMarketNoResponseTime;
                }
                checkBox_alertMessage.IsChecked = (AlertMessage == "1") ? true : false;
                if (AlertMessageTime > int_alertMessage_time.Minimum)
                {
                    int_alertMessage_time.Value = AlertMessageTime;
                }
                // These three boxes mirror the remember-ID, remember-password and auto-login
                // values held on MainContent, not the common properties read above.
                checkBox4.IsChecked = (MainContent.RememberID == "1") ? true : false;
                checkBox5.IsChecked = (MainContent.RememberPassword == "1") ? true : false;
                checkBox6.IsChecked = (MainContent.AutoLogin == "1") ? true : false;
                if (Func.GetAppCommonProperty("NoSuspend", "0").ToString() == "1")
                {
                    checkBox_noSuspend.IsChecked = true;
                }
                else
                {
                    checkBox_noSuspend.IsChecked = false;
                }
                if (Func.GetAppCommonProperty("NoScreenSaver", "0").ToString() == "1")
                {
                    checkBox_noScreenSaver.IsChecked = true;
                }
                else
                {
                    checkBox_noScreenSaver.IsChecked = false;
                }
                // For the new app manager modes "1" and "2", for CTP, and for window postfix "4",
                // the lock and hotkey sections are hidden. The notify heading gets a top margin of
                // 15 for postfix "4" and 12 otherwise.
                if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || Common.isCTP || MainContent.MainWindowPostfix == "4")
                {
                    title_lock.Visibility = Visibility.Collapsed;
                    border_lock.Visibility = Visibility.Collapsed;
                    text_hotkey.Visibility = Visibility.Collapsed;
                    border_hotkey.Visibility = Visibility.Collapsed;
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        text_notify.Margin = new Thickness(20, 15, 20, 0);
                    }
                    else
                    {
                        text_notify.Margin = new Thickness(20, 12, 20, 0);
                    }
                }
                // Beta update rows appear only for UpdateBeta "1" or "2". Mode "2" also locks them
                // below: checkBox2 and the grid are disabled, and the border shows the No cursor.
                if (MainContent.UpdateBeta == "1" || MainContent.UpdateBeta == "2")
                {
                    beta_check.Visibility = Visibility.Visible;
                    border_beta_check.Visibility = Visibility.Visible;
                    beta_line.Visibility = Visibility.Visible;
                    grid_updateBeta.Visibility = Visibility.Visible;
                }
                else
                {
                    beta_check.Visibility = Visibility.Collapsed;
                    border_beta_check.Visibility = Visibility.Collapsed;
                    beta_line.Visibility = Visibility.Collapsed;
                    grid_updateBeta.Visibility = Visibility.Collapsed;
                }
                if (MainContent.UpdateBeta == "2")
                {
                    checkBox2.IsEnabled = false;
                    grid_updateBeta.IsEnabled = false;
                    border_beta_check.Cursor = Cursors.No;
                }
                // Runs only after the remember-ID, remember-password and auto-login boxes above
                // hold their loaded values.
                UpdateRememberPwdAndAutoLoginCheckStatus();

                // Any theme value other than exactly "Dark" selects the white option.
                if (MainContent.AppExtendedResources == "Dark")
                {
                    checkBox_white.IsChecked = false;
                    checkBox_black.IsChecked = true;
                }
                else
                {
                    checkBox_white.IsChecked = true;
                    checkBox_black.IsChecked = false;
                }
                // Only "1", "2" and "3" change the font-size boxes. Any other stored value leaves
                // all three exactly as they were.
                string sFontSize = Func.GetAppGlobalPermanentData("FontSize", "1", false);
                if (sFontSize == "1")
                {
                    checkBox_fontSmall.IsChecked = true;
                    checkBox_fontMedium.IsChecked = false;
                    checkBox_fontBig.IsChecked = false;
                }
                else if (sFontSize == "2")
                {
                    checkBox_fontSmall.IsChecked = false;
                    checkBox_fontMedium.IsChecked = true;
                    checkBox_fontBig.IsChecked = false;
                }
                else if (sFontSize == "3")
                {
                    checkBox_fontSmall.IsChecked = false;
                    checkBox_fontMedium.IsChecked = false;
                    checkBox_fontBig.IsChecked = true;
                }
                if (Func.GetAppGlobalPermanentData("AutoTimeRevise", "0", false) == "1")
                {
                    checkBox_autoTimeRevise.IsChecked = true;
                }
                else
                {
                    checkBox_autoTimeRevise.IsChecked = false;
                }
                if (Func.GetAppGlobalPermanentData("StartAutoRunMC", "0", false) == "1")
                {
                    checkBox_autoRunMC.IsChecked = true;
                }
                else
                {
                    checkBox_autoRunMC.IsChecked = false;
                }
                // This inner try keeps a failure in the system-name checks from skipping the
                // offset, force-login and quote-message steps after it.
                try
                {
                    string tcSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false);
                    if (tcSystemName.StartsWith("TORTEZO"))
                    {
                        // For TORTEZO systems, the trade-password row is shown only when a trade
                        // password is required and a broker account is set. Otherwise it is
                        // collapsed.
                        if (MainContent.NeedTradePassword == "1" && MainContent.NeedTradePassword_BrokerAcc != "")
                        {
                            line_tradePwd.Visibility = Visibility.Visible;
                            border_tradePwd.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            line_tradePwd.Visibility = Visibility.Collapsed;
                            border_tradePwd.Visibility = Visibility.Collapsed;
                        }
                    }
                    if (tcSystemName.StartsWith("MCTraderSYTAVO"))
                    {
                        text_report.Visibility = Visibility.Collapsed;
                        border_report.Visibility = Visibility.Collapsed;
                    }
                    // The auto-run row is collapsed on every path that reaches this line, even
                    // though its checkbox was loaded above.
                    border_autoRunMC.Visibility = Visibility.Collapsed;
                    line_autoRunMC.Visibility = Visibility.Collapsed;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
                // Section offsets are measured only while the dictionary is empty, so the first
                // load fixes them. Each visible heading's Y position relative to this control,
                // minus 10, is stored under its section name. For example, a heading at Y 250
                // stores 240. Hidden headings get no entry, and later visibility changes do not
                // re-measure.
                if (systemSetting_offset.Count == 0)
                {
                    UIElement ancestor = this;
                    Point position;
                    if (text_notify.Visibility == Visibility.Visible)
                    {
                        position = text_notify.TranslatePoint(new Point(0, 0), ancestor);
                        systemSetting_offset["notify"] = position.Y - 10;
                    }
                    if (text_loginSetting.Visibility == Visibility.Visible)
                    {
                        position = text_loginSetting.TranslatePoint(new Point(0, 0), ancestor);
                        systemSetting_offset["loginSetting"] = position.Y - 10;
                    }
                    if (title_password.Visibility == Visibility.Visible)
                    {
                        position = title_password.TranslatePoint(new Point(0, 0), ancestor);
                        systemSetting_offset["password"] = position.Y - 10;
                    }
                    if (text_report.Visibility == Visibility.Visible)
                    {
                        position = text_report.TranslatePoint(new Point(0, 0), ancestor);
                        systemSetting_offset["report"] = position.Y - 10;
                    }
                    if (text_alert.Visibility == Visibility.Visible)
                    {
                        position = text_alert.TranslatePoint(new Point(0, 0), ancestor);
                        systemSetting_offset["alert"] = position.Y - 10;
                    }
                    if (text_closeOption.Visibility == Visibility.Visible)
                    {
                        position = text_closeOption.TranslatePoint(new Point(0, 0), ancestor);
                        systemSetting_offset["closeOption"] = position.Y - 10;
                    }
                    if (text_colorTheme.Visibility == Visibility.Visible)
                    {
                        position = text_colorTheme.TranslatePoint(new Point(0, 0), ancestor);
                        systemSetting_offset["colorTheme"] = position.Y - 10;
                    }
                    if (text_language.Visibility == Visibility.Visible)
                    {
                        position = text_language.TranslatePoint(new Point(0, 0), ancestor);
                        systemSetting_offset["language"] = position.Y - 10;
                    }
                    if (text_other.Visibility == Visibility.Visible)
                    {
                        position = text_other.TranslatePoint(new Point(0, 0), ancestor);
                        systemSetting_offset["other"] = position.Y - 10;
                    }
                }
                // Sends a System_Call_UserFunction message naming ChangeSettingButtonVisibility.
                // This happens after the offsets above have been recorded.
                Func.SendMessage(this, Define.MessageType.System_Call_UserFunction, null, "ChangeSettingButtonVisibility");
                checkBox_forceLogin.DataContext = Common.loginData;
                // This only ever shows the force-login row. Nothing here collapses it when the
                // flag is not "1".
                if (Func.GetAppGlobalPermanentData("EnableForceLogin", "0", false) == "1")
                {
                    line_forceLogin.Visibility = Visibility.Visible;
                    border_forceLogin.Visibility = Visibility.Visible;
                }

                // The global value gates the row: "1" or "0" shows it, and anything else,
                // including the empty default, hides it. With "1", the per-user value is read from
                // the AppManager section of user_setting_file, defaulting to "1". The box is
                // ticked only if the result is "1". With "0", the box is never set here.
                string showQuoteDirectConnectMessage = Func.GetAppGlobalPermanentData("ShowQuoteDirectConnectMessage", "", false).ToString();
                if (showQuoteDirectConnectMessage == "1" || showQuoteDirectConnectMessage == "0")
                {
                    line_quoteDirectConnectMessage.Visibility = Visibility.Visible;
                    grid_quoteDirectConnectMessage.Visibility = Visibility.Visible;
                    if (showQuoteDirectConnectMessage == "1")
                        showQuoteDirectConnectMessage = TCoreAPI.Util.ReadString("AppManager", "ShowQuoteDirectConnectMessage", "1", user_setting_file, "utf-8", 1024);
                    if (showQuoteDirectConnectMessage == "1")
                        checkBox_quoteDirectConnectMessage.IsChecked = true;
                }
                else
                {
                    line_quoteDirectConnectMessage.Visibility = Visibility.Collapsed;
                    grid_quoteDirectConnectMessage.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Stores the lock option as "1" only when IsChecked is true. A null or false state is
        /// stored as "0".
        /// </summary>
        private void checkBox_lockWorkStation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string ssa = "";
                if (checkBox_lockWorkStation.IsChecked == true)
                {
                    ssa = "1";
                }
                else
                {
                    ssa = "0";
                }
                Func.SetAppCommonProperty("LockWorkStation", ssa, false, null);
                // Enabling starts the idle timer through SetIdleTimer. Disabling disposes the
                // existing timer and clears the reference, so a later enable can create a fresh
                // one.
                if (ssa == "1")
                {
                    MainContent.self.SetIdleTimer();
                }
                else
                {
                    if (MainContent.self.idleTimer != null)
                    {
                        MainContent.self.idleTimer.Dispose();
                        MainContent.self.idleTimer = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Saves the idle minutes and updates the running lock timer to match.
        /// </summary>
        private void intUpDown_idleMin_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // Value is nullable. A null value throws here, and the catch below logs it, so
                // nothing is saved.
                int val = intUpDown_idleMin.Value.Value;
                Func.SetAppCommonProperty("LockIdleTime", val.ToString(), false, null);
                // The stored minutes are scaled by 60 for LockIdleTime. For example, 5 becomes
                // 300.
                MainContent.self.LockIdleTime = val * 60;
                // This checks the stored LockWorkStation property, not the checkbox. The old timer
                // is disposed before SetIdleTimer runs, so only one timer stays alive with the new
                // interval.
                if (Func.GetAppCommonProperty("LockWorkStation", "0").ToString() == "1")
                {
                    if (MainContent.self.idleTimer != null)
                    {
                        MainContent.self.idleTimer.Dispose();
                        MainContent.self.idleTimer = null;
                    }
                    MainContent.self.SetIdleTimer();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Lets the user choose a WAV file for message alerts, starting in the Personal folder.
        /// </summary>
        private void Text_alertMessage_sound_file_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string file = "";
                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
                dialog.Filter = "WAV file|*.wav";
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dialog.Title = Func.GetResource("SM.k271", "Select File").ToString();
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    file = dialog.FileName;
                }
                // The stored sound file and its label are cleared before the choice is checked.
                // Cancelling the dialog therefore leaves the setting empty, which the next
                // Setting_Loaded treats as the tada.wav fallback.
                text_alertMessage_select_file.Text = "";
                Func.SetAppCommonProperty("AlertMessageSoundFile", "", false, null);
                if (file == "")
                {
                    return;
                }
                // A chosen path is saved and shown by file name only if it still exists. Otherwise
                // the setting stays empty and only a log line records the missing file.
                if (System.IO.File.Exists(file))
                {
                    AlertMessageSoundFile = file;
                    Func.SetAppCommonProperty("AlertMessageSoundFile", AlertMessageSoundFile, false, null);
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(AlertMessageSoundFile);
                    text_alertMessage_select_file.Text = fileInfo.Name;
                    Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, "set AlertMessageSoundFile=" + file);
                }
                else
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, "AlertMessageSoundFile not exist " + file);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
