/*
 * Binds a trading account to a broker session through a login form. When the window loads, the
 * broker combobox is filled from the static BrokerList2 dictionaries, filtered by
 * Common.SessionType. Picking a broker fills the connection combobox with its session keys, and
 * picking a connection shows the PIN or certificate rows according to
 * TradeAccount.dict_broker_NeedCert. btn_login_Click checks account quotas, input and duplicates,
 * then builds one password string from the password, PIN and certificate parts and passes it to
 * memberAPI.AddTradeAccount. The result comes back as a registered framework message to
 * OnFrameworkMessageEx, and closing its success or failure dialog closes this window through
 * win_Closed.
 */
using CertificateManager;
using I4Framework;
using TCoreAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PopupKeyboard;
using ReadINI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace APPManager.SystemManager
{
    /// <summary>
    /// TradeAccountLoginWindow2.xaml 的互動邏輯
    /// </summary>
    public partial class TradeAccountLoginWindow2 : Window
    {
        /// <summary>
        /// Created anew on each submit that reaches AddTradeAccount. Its first Tick shows
        /// btn_cancel, then the timer stops itself and this field is set back to null, so it fires
        /// only once per submit.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer showCancelTimer;
        /// <summary>
        /// Created on the first click of the keyboard image, bound to textBox_pwd, and reused for
        /// later clicks until the window goes away.
        /// </summary>
        private PopupKeyboard.Keyboard keyboard0;
        /// <summary>
        /// Used as the window's DataContext. This code writes Broker and CertPath to it and reads
        /// PINSamePwd and Id from it.
        /// </summary>
        public TradeAccountLoginData loginData = new TradeAccountLoginData();
        BrokerList2 brokerList = new BrokerList2();
        string ConnectType1 = "";
        string ConnectType2 = "";
        /// <summary>
        /// Wires every handler, registers the three message groups that OnFrameworkMessageEx
        /// handles, applies the theme and hides optional fields. The Closed handler undoes the
        /// registrations.
        /// </summary>
        public TradeAccountLoginWindow2()
        {
            this.InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);
            // Set before the handlers run, so later changes to loginData (Broker, CertPath) reach
            // whatever the XAML binds to it.
            this.DataContext = loginData;

            this.loginData.ConnectTypeVisibility = Visibility.Visible;

            // The Loaded handler fills the broker list. Doing it here rather than in the
            // constructor means the comboboxes already exist and a second Loaded can rebuild the
            // list.
            this.Loaded += new RoutedEventHandler(this.TradeAccountLoginWindow_Loaded);
            this.Closed += TradeAccountLoginWindow2_Closed;

            this.textBox_account.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(this.textBox_account_GotKeyboardFocus);
            this.textBox_pwd.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(this.textBox_pwd_GotKeyboardFocus);

            // Return in the account, password or certificate-password box submits the form exactly
            // as the login button does.
            textBox_account.KeyDown += TextBox_account_KeyDown;
            textBox_pwd.KeyDown += TextBox_pwd_KeyDown;
            passwordCertPwd.KeyDown += PasswordCertPwd_KeyDown;

            this.btn_login.Click += new RoutedEventHandler(this.btn_login_Click);
            this.btn_cancel.Click += new RoutedEventHandler(this.btn_cancel_Click);
            // Called by hand so the close button and icon parts are wired even if the template is
            // already applied. GetTemplateChild returns null when no template is applied, and the
            // null checks in the override then make this call a no-op.
            OnApplyTemplate();

            // Each group name decides which branch of OnFrameworkMessageEx runs. The same three
            // groups are unregistered in TradeAccountLoginWindow2_Closed.
            Func.RegisterMessage(this, "BindingTradeAccountResult");
            Func.RegisterMessage(this, "UpdateNeedCert");
            Func.RegisterMessage(this, "UpdateNeedLicenseKey");

            // In the dark theme the window takes the BlackWindow style and the watermark texts get
            // a lighter grey so they stay readable.
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;

                watermark_id.Foreground = new BrushConverter().ConvertFromString("#999999") as Brush;
                watermark_pwd.Foreground = new BrushConverter().ConvertFromString("#999999") as Brush;
                watermark_PIN.Foreground = new BrushConverter().ConvertFromString("#999999") as Brush;
            }

            // Any failure while setting up the keyboard image is swallowed, so a missing image
            // file or setting does not stop the window from being built.
            try
            {
                // The popup keyboard icon appears only when the global setting EnablePopupKeyboard
                // is exactly "1". Hidden, not Collapsed, keeps its layout space.
                if (Func.GetAppGlobalPermanentData("EnablePopupKeyboard", "0", false) == "1")
                {
                    img_keyboard0.Visibility = Visibility.Visible;
                }
                else
                {
                    img_keyboard0.Visibility = Visibility.Hidden;
                }

                if (MainContent.AppExtendedResources == "Dark")
                {   
                    // The white icon goes with the dark theme and the normal icon with every other
                    // theme. Both come from the Images folder under Prop.CommonComPath.
                    this.img_keyboard0.Source = Func.GetImageFromFile(this, Prop.CommonComPath + "Images\\keyboard_white.png", System.Drawing.Imaging.ImageFormat.Png, true);
                }
                else
                {
                    this.img_keyboard0.Source = Func.GetImageFromFile(this, Prop.CommonComPath + "Images\\keyboard.png", System.Drawing.Imaging.ImageFormat.Png, true);
                }
            }
            catch (Exception)
            {
            }

            // The communication password box is shown only when the feature flag is "1".
            // btn_login_Click reads textBox_pwd2 under the same check, so a hidden box is never
            // read.
            if (Common.EnableCommunicationPassword != "1")
            {
                watermark_pwd2.Visibility = Visibility.Hidden;
                textBox_pwd2.Visibility = Visibility.Hidden;
            }

            // Same rule for the dynamic password box, which btn_login_Click reads only when
            // EnableDynamicPassword is "1".
            if (Common.EnableDynamicPassword != "1")
            {
                watermark_pwd3.Visibility = Visibility.Hidden;
                textBox_pwd3.Visibility = Visibility.Hidden;
            }

            // Localized texts, each with a built-in fallback string used when the resource key is
            // missing.
            this.checkBox_PINSamePwd.Content = Func.GetResource("TCoreLogin.PINSamePwd", "同密码").ToString();
            this.watermark_PIN.Text = Func.GetResource("TCoreLogin.PIN", "PIN 码").ToString();
            this.watermark_certpath.Text = Func.GetResource("TCoreLogin.EnterCertPath", "請選擇憑證 *.pxf").ToString();
            this.watermark_certpwd.Text = Func.GetResource("TCoreLogin.EnterCertPwd", "請輸入憑證密碼").ToString();
            this.textBox_TradeCert.Text = Func.GetResource("TCoreLogin.TradeCert", "交易憑證").ToString();
        }

        /// <summary>
        /// All three Return handlers call btn_login_Click with null arguments. This works because
        /// btn_login_Click never reads sender or e.
        /// </summary>
        private void PasswordCertPwd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btn_login_Click(null, null);
            }
        }

        private void TextBox_pwd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btn_login_Click(null, null);
            }
        }

        private void TextBox_account_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btn_login_Click(null, null);
            }
        }

        /// <summary>
        /// Removes all three message registrations, so no later framework message reaches a closed
        /// window. When MainWindowPostfix is "4" it also brings the broker window back to the
        /// front.
        /// </summary>
        private void TradeAccountLoginWindow2_Closed(object sender, EventArgs e)
        {
            try
            {
                Func.UnRegisterMessage(this, "BindingTradeAccountResult");
                Func.UnRegisterMessage(this, "UpdateNeedCert");
                Func.UnRegisterMessage(this, "UpdateNeedLicenseKey");

                if (MainContent.MainWindowPostfix == "4" && MainContent.win_broker != null)
                {
                    MainContent.win_broker.Activate();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 取消綁定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only these two elements change. The entry that btn_login_Click put in
                // dict_binding_account_status stays as it was.
                this.border_login.Visibility = Visibility.Collapsed;
                this.btn_cancel.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 開通帳號
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_login_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs, in order: the quota check for one build flavour, input validation, the
                // per-product quota check, the duplicate check, optional passwords, PIN and
                // certificate suffixes, then AddTradeAccount and the cancel timer. Each check that
                // fails returns early.
                TCoreAPI.Logger.Debug(this, "[btn_login_Click] start");

                // The quota check before any input validation applies only to JALRELOR builds.
                if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                {
                    // Counts the existing logins that are not simulation accounts. A broker
                    // missing from dict_broker_adapter also counts as real. Example: three logins,
                    // one whose adapter starts with "AlgoTradeSIM", gives real_acc_count = 2.
                    int real_acc_count = 0;
                    foreach (ConnectionData data in ConnectionWindow.connDatas_login)
                    {
                        //模擬交易不算正式帳號
                        if (!TradeAccount.dict_broker_adapter.ContainsKey(data.SelectBrokerID) || !TradeAccount.dict_broker_adapter[data.SelectBrokerID].StartsWith("AlgoTradeSIM"))
                        {
                            real_acc_count++;
                        }
                    }
                    
                    //已達可開通交易帳號數量上限，則不再開通交易下單帳號
                    if (MainContent.tradecc >= 0 && MainContent.tradecc <= real_acc_count)
                    {
                        // A negative tradecc disables this limit. With tradecc 2 and two real
                        // accounts, 2 <= 2 blocks the bind. The window closes first, so the
                        // dialog's owner is picked from other windows that are still loaded.
                        this.Close();

                        // The owner is tried in order: the broker window, then the connection
                        // window, then the application main window. If none is loaded, the owner
                        // stays unset.
                        DialogWindow win = new DialogWindow(70, true, "", "", true);
                        {
                            try
                            {
                                if (MainContent.win_broker != null && MainContent.win_broker.IsLoaded)
                                {
                                    win.Owner = MainContent.win_broker;
                                }
                                else if (MainContent.connWin != null && MainContent.connWin.IsLoaded)
                                {
                                    win.Owner = MainContent.connWin;
                                }
                                else if (Application.Current.MainWindow.IsLoaded)
                                {
                                    win.Owner = Application.Current.MainWindow;
                                }

                                if (MainContent.MainWindowPostfix == "4")
                                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                            catch (Exception)
                            {
                                // If setting the owner throws, the dialog opens on its own:
                                // centred, with a taskbar entry, and titled with the login window
                                // title resource plus the culture-specific postfix.
                                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                win.ShowInTaskbar = true;
                                win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                            }
                        }
                        
                        // ShowDialog blocks until the message is dismissed. The method then
                        // returns without reading any input.
                        win.ShowDialog();
                        return;
                    }

                }

                // The account, certificate path and certificate password are trimmed. The login
                // password and the PIN are used exactly as typed.
                string id = this.textBox_account.Text.Trim();
                string pwd = this.textBox_pwd.Password;
                string pin = this.textBox_PIN.Password;
                string certPath = this.textBox_CertPath.Text.Trim();
                string certPwd = this.passwordCertPwd.Password.Trim();
                // Checks run in this order: empty account, account format (CheckAccountFormat mode
                // 1), then empty password. Only the first failure is reported, each in a modal
                // dialog owned by this window.
                if (id == "")
                {
                    //請輸入帳號
                    DialogWindow dialog = new DialogWindow(34, true, "", "", true)
                    {
                        text3 = { Text = Func.GetResource("APPM.k969", "Please enter account").ToString() },
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Owner = this
                    };
                    dialog.ShowDialog();
                    return;
                }
                else if (!Common.CheckAccountFormat(1, id.Trim()))
                {
                    //(34)帳號格式錯誤
                    DialogWindow dialog = new DialogWindow(34, true, "", "", true)
                    {
                        text3 = { Text = Func.GetResource("TCoreLogin.k052", "Account format error").ToString() },
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Owner = this
                    };
                    dialog.ShowDialog();
                    return;
                }
                else if (pwd == "")
                {
                    //請輸入密碼
                    DialogWindow dialog = new DialogWindow(34, true, "", "", true)
                    {
                        text3 = { Text = Func.GetResource("APPM.k970", "Please enter password").ToString() },
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Owner = this
                    };
                    dialog.ShowDialog();
                    return;
                }
                else
                {
                    // With no connection selected the click does nothing and shows no message.
                    if (combobox_connect.SelectedItem != null)
                    {
                        // The Tag holds the session key set in combobox_group_SelectionChanged.
                        // The display name is in Content.
                        ComboBoxItem betthb = this.combobox_connect.SelectedItem as ComboBoxItem;

                        string sessionKey = betthb.Tag.ToString();
                        // The BizType permission of the chosen session decides which product quota
                        // applies below.
                        string biz_type = MainContent.TradeAccountAPI.GetPermission(sessionKey, "BizType");

                        //檢查帳號綁定數量是否超過限制(期貨、現貨、選擇權分開限制)
                        if(MainContent.IsOverTradeccSFO(biz_type))
                        {
                            // error_tag and tradecc_n keep 84 and 0 when biz_type matches none of
                            // the branches. Any "F" in the string wins. For example "SF" selects
                            // 842 and tradecc_f, while "O" and "S" must match exactly.
                            int tradecc_n = 0;
                            int error_tag = 84;

                            if (biz_type.Contains("F"))
                            {
                                error_tag = 842;
                                tradecc_n = MainContent.tradecc_f;
                            }
                            else if (biz_type == "O")
                            {
                                error_tag = 843;
                                tradecc_n = MainContent.tradecc_o;
                            }
                            else if (biz_type == "S")
                            {
                                error_tag = 841;
                                tradecc_n = MainContent.tradecc_s;
                            }

                            // The limit count is passed to the dialog as a string in the fourth
                            // argument, presumably for use in its message.
                            DialogWindow win = new DialogWindow(error_tag, true, "", tradecc_n.ToString(), true);
                            try
                            {
                                win.Owner = this;
                                if (MainContent.MainWindowPostfix == "4")
                                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                            catch (Exception)
                            {
                                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                win.ShowInTaskbar = true;
                                win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                            }
                            win.ShowDialog();
                            // The window is closed only after the modal limit message has been
                            // dismissed.
                            this.Close();
                            return;
                        }
                        
                        //檢查broker_sessionKey可以重複被開通，主要檢查帳號+群組代碼，若有開通，則須跳出訊息
                        string broker_group2 = MainContent.TradeAccountAPI.GetBrokerGroup(sessionKey);
                        // The duplicate check compares broker groups, not session keys. Binding
                        // the same account through a different session of the same group counts as
                        // a duplicate.
                        Func.SystemLogger(Define.LogStatus.Debug, this, "sessionKey=" + sessionKey + " broker_group=" + broker_group2);

                        // Iterates a ToList snapshot of connDatas_login instead of the shared list
                        // itself.
                        foreach (ConnectionData data in ConnectionWindow.connDatas_login.ToList())
                        {
                            //相同帳號
                            if (id == data.InventorID)
                            {
                                // Each stored login's group is looked up from its SelectBrokerID,
                                // the same kind of key as sessionKey, so both sides go through
                                // GetBrokerGroup.
                                string broker_group1 = MainContent.TradeAccountAPI.GetBrokerGroup(data.SelectBrokerID);

                                //Log 出已被開通過的broker
                                if (Common.IsTW)
                                    Func.SystemLogger(Define.LogStatus.Debug, this, "check BrokerID=" + data.BrokerID + " InventorID=" + Util.MaskID(data.InventorID) + " broker_group2=" + broker_group1);
                                else
                                    Func.SystemLogger(Define.LogStatus.Debug, this, "check BrokerID=" + data.BrokerID + " InventorID=" + data.InventorID + " broker_group2=" + broker_group1);


                                if (broker_group2 == broker_group1)
                                {
                                    Func.SystemLogger(Define.LogStatus.Debug, this, "trade account exist!! " + sessionKey + " " + id);
                                    //已在該券商開通帳號
                                    DialogWindow dialog = new DialogWindow(34, true, "", "", true)
                                    {   
                                        text3 = { Text = Func.GetResource("APPM.k99066", "Trade account exists").ToString() },
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        Owner = this,
                                        Topmost = true
                                    };
                                    // Show is non-modal and topmost, so the form stays usable
                                    // while the message is shown. No account is added.
                                    dialog.Show();
                                    return;
                                }
                            }
                        }

                    
                        // When the communication password is enabled but empty, the click ends
                        // silently with no dialog. Otherwise the value is passed to memberAPI
                        // before AddTradeAccount runs.
                        if (Common.EnableCommunicationPassword == "1")
                        {
                            if (string.IsNullOrEmpty(this.textBox_pwd2.Password))   //開啟通訊密碼但沒輸入值時,return
                            {
                                return;
                            }
                            MainContent.memberAPI.SetGeneralService("CommunicationPassword", this.textBox_pwd2.Password);
                        }

                        if (Common.EnableDynamicPassword == "1")
                        {
                            // The dynamic password is passed even when it is empty. Only the
                            // feature flag is checked.
                            MainContent.memberAPI.SetGeneralService("DynamicPassword", this.textBox_pwd3.Password);
                        }

                        if (Common.IsTW)
                        {
                            // In the TW build the ID is upper-cased, and that form is used in both
                            // the status key and AddTradeAccount.
                            id = id.ToUpper();
                        }

                        // Key format is sessionKey-id. For example, session "S1" and account
                        // "A123" give "S1-A123". The value -1 marks this bind as started.
                        TradeAccount.dict_binding_account_status[sessionKey + '-' + id] = -1;   //開通登入-1

                        //PIN
                        if (this.row_PIN.Height.Value != 0)
                        {
                            // The block runs when the PIN differs from the literal compared here,
                            // or when the same-as-password option is set. Otherwise pwd is left
                            // unchanged.
                            if (pin != "xxxxxxxxxx" || this.loginData.PINSamePwd == true)
                            {
                                if (this.loginData.PINSamePwd == true)
                                {
                                    // The password string becomes pwd, then Common.separator_PIN,
                                    // then Common.strPINSamePwd. The PIN box is not read at all.
                                    pwd = pwd + Common.separator_PIN + Common.strPINSamePwd;
                                }
                                else
                                {
                                    //檢查PIN 碼是否符合規則
                                    if (Common.CheckAccountFormat(2, pin) == false)
                                    {
                                        TCoreAPI.Logger.Debug(this, "[btn_login_Click] CheckAccountFormat return=false --> PIN 碼不符合規則");
                                        DialogWindow dialog = new DialogWindow(103, true, "", "", true);
                                        try
                                        {
                                            // This window owns the dialog only while the main
                                            // login window is loaded. Otherwise the dialog gets
                                            // its own taskbar entry.
                                            if (MainContent.loginWin != null && MainContent.loginWin.IsLoaded)
                                            {
                                                dialog.Owner = this;
                                            }
                                            else
                                            {
                                                dialog.ShowInTaskbar = true;
                                            }
                                          
                                        }
                                        catch (Exception)
                                        {
                                            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            dialog.ShowInTaskbar = true;
                                        }

                                        dialog.ShowDialog();
                                        this.border_login.Visibility = Visibility.Collapsed;
                                        return;
                                    }
                                    else //pin 碼不為空 
                                    {
                                        // A PIN that passes the check but is empty adds no
                                        // separator, so pwd stays as typed.
                                        if (pin != "")
                                        {
                                            pwd = pwd + Common.separator_PIN + pin;
                                        }
                                    }
                                }
                            }
                        }

                        //選擇憑證認證交易
                        if (this.row_CertPwd.Height.Value != 0)
                        { 
                            // Both the certificate password (not equal to the literal compared
                            // here) and a non-empty path are needed. If either is missing, no
                            // certificate part is added.
                            if (certPwd != "xxxxxxxxxx" && !string.IsNullOrEmpty(certPath))
                            {
                                // The untrimmed path text is stored under sessionKey plus "-" plus
                                // loginData.Id, before the backslashes are changed.
                                ConnectionWindow.dict_acc_certPath[sessionKey + "-" + loginData.Id] = textBox_CertPath.Text;
                                // Doubles every backslash. For example, C:\certs\a.pfx becomes
                                // C:\\certs\\a.pfx inside the password string.
                                certPath = certPath.Replace("\\", "\\\\");
                                // With both a PIN and a certificate, the string becomes pwd, sep,
                                // pin, sep, certPwd, sep, path, where sep is Common.separator_PIN.
                                pwd = pwd + Common.separator_PIN + certPwd + Common.separator_PIN + certPath;
                            }
                        }

                        // The bind result is not returned here. It is handled when the
                        // BindingTradeAccountResult message reaches OnFrameworkMessageEx.
                        MainContent.memberAPI.AddTradeAccount(sessionKey, id, pwd, 0);
                        Func.SystemLogger(Define.LogStatus.Debug, this, "AddTradeAccount " + sessionKey + " " + id);
                        
                        // The cancel button appears after TimeToShowCancelLogin milliseconds. A
                        // value that does not parse, or zero, falls back to 10000 ms.
                        string TimeToShowCancelLogin_SETTING = Func.GetAppCommonProperty("TimeToShowCancelLogin", "10000").ToString();
                        int TimeToShowCancelLogin = 0;
                        int.TryParse(TimeToShowCancelLogin_SETTING, out TimeToShowCancelLogin);
                        if (TimeToShowCancelLogin == 0)
                        {
                            TimeToShowCancelLogin = 10000;
                        }
                        
                        // IsEnabled = true starts the timer at once. Each submit replaces the
                        // field with a new timer.
                        this.showCancelTimer = new System.Windows.Threading.DispatcherTimer()
                        {
                            Interval = TimeSpan.FromMilliseconds(TimeToShowCancelLogin),
                            IsEnabled = true
                        };
                        // The first tick shows the cancel button, then stops and drops the timer
                        // so it cannot fire again.
                        this.showCancelTimer.Tick += (object timerSender, EventArgs timerArgs) =>
                        {
                            try
                            {
                                this.btn_cancel.Visibility = Visibility.Visible;
                                this.showCancelTimer.Stop();
                                this.showCancelTimer = null;
                            }
                            catch (Exception timerex)
                            {
                                Func.SystemLogger(Define.LogStatus.Error, this, timerex.Message + Environment.NewLine + timerex.StackTrace);
                            }
                        };
                        
                    }
                }
            }
            catch (Exception ex) 
            {
                // Any exception from the steps above is only logged. The user sees no dialog.
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void textBox_pwd_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Selecting all on focus lets typing replace the old password instead of adding to it.
            // The account box below works the same way.
            this.textBox_pwd.SelectAll();
        }

        private void textBox_account_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.textBox_account.SelectAll();
        }

        private void TradeAccountLoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {   //只有一個券商時不顯示券商選項
                // Post queues the check to run after this handler finishes filling the list, so
                // Items.Count is already final. A single broker then hides the broker combobox.
                if (Common.IsTC4 && !MainContent.TCSystemName.StartsWith("TC4"))
                {
                    MainContent.sync.Post(new SendOrPostCallback(_ =>
                    {
                        if (combobox_group.Items.Count == 1)
                        {
                            combobox_group.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }), null);
                }

                //UI初始化
                this.combobox_group.Items.Clear();
                // Removing the handler before adding it keeps exactly one subscription if Loaded
                // fires more than once.
                this.combobox_group.SelectionChanged -= combobox_group_SelectionChanged;
                this.combobox_group.SelectionChanged += combobox_group_SelectionChanged;

                //ConnectType查詢
                ConnectType1 = Func.GetAppCommonProperty("ConnectType1", "").ToString();
                // Both connection-type settings are read again on every Loaded, with "" as the
                // default.
                ConnectType2 = Func.GetAppCommonProperty("ConnectType2", "").ToString();

                // A broker is added when no SessionType is set, or no session types are known, or
                // its type equals Common.SessionType.
                foreach (string id in BrokerList2.dict_BrokerList.Keys)
                {
                    bool add_broker = false;

                    //1.區分intro是否只顯示期貨或只顯示證券的帳號
                    if(Common.SessionType != "")
                    {
                        if (BrokerList2.dict_BrokerSessionType.Count > 0)
                        {
                            // When dict_BrokerSessionType has entries but not this broker, the
                            // indexer throws. The catch logs it, and only the brokers added so far
                            // stay in the list.
                            if (BrokerList2.dict_BrokerSessionType[id] == Common.SessionType)
                            {
                                add_broker = true;
                            }
                        }
                        else //global.ini SessionType9=S0C9 無設定type可查詢, default都加入該broker
                        {
                            add_broker = true;
                        }
                    }
                    else
                    {
                        add_broker = true; //SessionType未設定為"", default都加入該broker
                    }

                    //2.添加 comboBoxItem
                    if (add_broker == true)
                    {
                        ComboBoxItem comboBoxItem = new ComboBoxItem();
                        comboBoxItem.Tag = id;
                        comboBoxItem.Content = BrokerList2.dict_BrokerList[id];
                        combobox_group.Items.Add(comboBoxItem);
                    }
                }

                if (this.combobox_group.Items.Count > 0)
                {
                    // Selecting the first broker raises combobox_group_SelectionChanged, which
                    // fills the connection combobox in turn.
                    this.combobox_group.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); 
            } 
        }

        /// <summary>
        /// 選擇券商
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void combobox_group_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The connection list is rebuilt on every broker change, so it never keeps
                // sessions from the broker chosen before.
                combobox_connect.Items.Clear();
                ComboBoxItem comboBoxItem = this.combobox_group.SelectedItem as ComboBoxItem;

                if (comboBoxItem != null)
                {
                    string BrokerID = comboBoxItem.Tag.ToString();
                    // Keys and names are parallel lists read at the same index. ls_name must be at
                    // least as long as ls_key.
                    List<string> ls_key = BrokerList2.dict_BrokerSessionKey[BrokerID];
                    List<string> ls_name = BrokerList2.dict_BrokerSessionName[BrokerID];
                    for (int i = 0; i < ls_key.Count; i++)
                    {
                        string sessionkey = ls_key[i];
                        string name = ls_name[i];
                        ComboBoxItem comboBoxItem_ = new ComboBoxItem();
                        comboBoxItem_.Tag = sessionkey;
                        comboBoxItem_.Content = name;
                        combobox_connect.Items.Add(comboBoxItem_);
                    }

                    if (this.combobox_connect.Items.Count > 0)
                    {
                        // The first session is preselected, so btn_login_Click finds a
                        // SelectedItem without the user choosing one.
                        this.combobox_connect.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 綁定交易帳戶訊息的API
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="MsgType"></param>
        /// <param name="MsgData"></param>
        /// <param name="Group"></param>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            // The group name decides the action. UpdateNeedLicenseKey is received but does
            // nothing.
            Func.SystemLogger(Define.LogStatus.Debug, this, Group.ToString() + " MsgData=" + MsgData);
            try
            {
                if (Group.ToString() == "UpdateNeedLicenseKey")
                {

                }
                else if (Group.ToString() == "UpdateNeedCert")
                {
                    // Reruns the connection handler with null arguments, so the PIN and
                    // certificate rows follow the updated NeedCert values for the current
                    // selection.
                    Combobox_connect_SelectionChanged(null, null);
                }
                else if (Group.ToString() == "BindingTradeAccountResult")
                {
                    // The result code is cast to int. A payload of any other type throws, and the
                    // catch only logs it.
                    int bindAccountResult = (int)MsgData;
                    // 2 shows a success dialog, 1 shows border_login, and any other value shows a
                    // failure dialog.
                    if (bindAccountResult == 2)
                    {
                        DialogWindow dialog = new DialogWindow(34, true, "", "", true);

                        // Closing the result dialog runs win_Closed, which closes this window as
                        // well.
                        dialog.Closed += win_Closed;

                        // With an empty window Title the generic success text is used, because the
                        // JALRELOR text embeds the Title.
                        if (string.IsNullOrEmpty(this.Title))
                        {
                            dialog.text3.Text = Func.GetResource("APPM.k971", "Adding trade account success").ToString();
                        }
                        else if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                        {
                            // For this build flavour the message is built from three parts: a
                            // resource, the window Title in 【】 brackets, and a second resource.
                            // The dialog then widens to fit the text.
                            dialog.text3.Visibility = Visibility.Collapsed;
                            dialog.stackPanel_text.Visibility = Visibility.Visible;
                            dialog.text_1.Text = Func.GetResource("APPM.k971.1", "您已成功登入").ToString();
                            dialog.text_1.Text += "【" + this.Title + "】";
                            dialog.text_1.Text += Func.GetResource("APPM.k971.2", "平台環境").ToString();
                            dialog.SizeToContent = SizeToContent.Width;
                        }
                        else
                        {
                            dialog.text3.Text = Func.GetResource("APPM.k971", "Adding trade account success").ToString();
                        }

                        dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        dialog.Owner = this;
                        dialog.Topmost = true;
                        // Non-modal and topmost, owned by this window, so the dialog stays above
                        // the form until the user closes it.
                        dialog.Show();
                    }
                    else if (bindAccountResult == 1)
                    {
                        // Shows the panel that btn_cancel_Click and win_Closed collapse again.
                        this.border_login.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Every result code other than 1 and 2 ends here. Its dialog also closes
                        // the window through win_Closed.
                        DialogWindow dialog = new DialogWindow(34, true, "", "", true);
                        dialog.Closed += win_Closed;
                        dialog.text3.Text = Func.GetResource("APPM.k972", "Adding trade account fail").ToString();
                        dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        dialog.Owner = this;
                        dialog.Topmost = true;
                        dialog.Show();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            } 
        }

        private void win_Closed(object sender, EventArgs e)
        {
            try
            {
                // Hides the progress panel, closes the window, unregisters the result message and
                // lifts the grey overlay from the main window with GrayWindow(false).
                Func.SystemLogger(Define.LogStatus.Debug, this, "[win_Closed] close binding account window");
                this.border_login.Visibility = Visibility.Collapsed;
                this.btn_cancel.Visibility = Visibility.Hidden; //取消
                this.Close();
                Func.UnRegisterMessage(this, "BindingTradeAccountResult");
                MainContent.GrayWindow(false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 對application template的改寫
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The custom close button from the window template is wired to btn_close_Click if the
            // template has it.
            Button button = this.GetTemplateChild("PART_Close") as Button;
            if (button != null)
            {
                button.Click += new RoutedEventHandler(this.btn_close_Click);
            }
            //隱藏視窗左上角的icon
            Image image = this.GetTemplateChild("image_icon") as Image;
            // Hides the icon part of the template if it exists.
            if (image != null)
            {
                image.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// 自訂置中外的關閉視窗按鈕事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window and removes the result registration. The Closed handler then also
            // removes the other two groups.
            this.Close();
            Func.UnRegisterMessage(this, "BindingTradeAccountResult");
        }

        /// <summary>
        /// 選擇連線來源,載入對應的資訊
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Combobox_connect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // All four optional rows are reset to zero height first, so a row opened for the
                // previous session never stays visible. The early returns below leave all four
                // hidden.
                this.row_PIN.Height = new GridLength(0);
                this.row_TradeCert.Height = new GridLength(0);
                this.row_CertPath.Height = new GridLength(0);
                this.row_CertPwd.Height = new GridLength(0);

                if (this.combobox_connect.SelectedItem == null)
                {
                    return;
                }

                ComboBoxItem comboBoxItem = this.combobox_connect.SelectedItem as ComboBoxItem;            
                if (comboBoxItem == null || comboBoxItem.Tag == null)
                {
                    return;
                }
                
                // Stores the session's display name in loginData.Broker.
                loginData.Broker = comboBoxItem.Content.ToString();

                //看是否要輸入憑證密碼或pin碼
                string sessionKey = comboBoxItem.Tag.ToString();                
                // NeedCert "1" opens the PIN row and "3" opens the three certificate rows. Any
                // other value or a missing key opens none. btn_login_Click later reads these row
                // heights.
                if (TradeAccount.dict_broker_NeedCert.ContainsKey(sessionKey))
                {                    
                    if (TradeAccount.dict_broker_NeedCert[sessionKey] == "1")
                    {
                        this.row_PIN.Height = new GridLength(1, GridUnitType.Auto);
                    }                    
                    else if (TradeAccount.dict_broker_NeedCert[sessionKey] == "3")
                    {
                        this.row_TradeCert.Height = new GridLength(1, GridUnitType.Auto);                        
                        this.row_CertPath.Height = new GridLength(1, GridUnitType.Auto);
                        this.row_CertPwd.Height = new GridLength(1, GridUnitType.Auto);
                    }
                }                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Img_keyboard0_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The keyboard is built on first use, bound to textBox_pwd, in dark style when the
                // dark theme is active.
                if (keyboard0 == null)
                {
                    bool dark = false;
                    if (MainContent.AppExtendedResources == "Dark")
                    {
                        dark = true;
                    }
                    this.keyboard0 = new PopupKeyboard.Keyboard(textBox_pwd, dark);
                    this.keyboard0.OnKeyClick += Keyboard0_OnKeyClick;
                }

                // Each click toggles the keyboard. Reload is called before each opening.
                if (this.keyboard0.isOpen)
                {
                    this.keyboard0.CloseKeyboard();
                }
                else
                {
                    this.keyboard0.Reload();
                    this.keyboard0.OpenKeyboard();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Key strings: "return" submits, "clear" empties the password, and "back" removes the last
        /// character (no effect when empty). Any other string is appended. For example, "ab" then
        /// "back" gives "a".
        /// </summary>
        private void Keyboard0_OnKeyClick(object sender, string s)
        {
            if (s == "return")
            {
                btn_login_Click(null, null);
            }
            else if (s == "clear")
            {
                this.textBox_pwd.Password = "";
            }
            else if (s == "back")
            {
                if (this.textBox_pwd.Password.Length > 0)
                {
                    this.textBox_pwd.Password = this.textBox_pwd.Password.Remove(this.textBox_pwd.Password.Length - 1);
                }
            }
            else
            {
                this.textBox_pwd.Password = this.textBox_pwd.Password + s;
            }
        }

        private void checkBox_PINSamePwd_Click(object sender, RoutedEventArgs e)
        {
            // Ticking the same-as-password option disables the PIN box. Unticking it enables the
            // box again.
            if (checkBox_PINSamePwd.IsChecked == true)
            {
                this.textBox_PIN.IsEnabled = false;
            }
            else
            {
                this.textBox_PIN.IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns the chosen file on OK, null on cancel and "" if the dialog throws. The caller
        /// treats null and "" alike, so neither changes CertPath.
        /// </summary>
        private string SelectFile()
        {
            try
            {
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                {
                    openFileDialog.InitialDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
                    // The first filter entry lists only .pfx files. The second lists all files.
                    openFileDialog.Filter = "pfx files (*.pfx)|*.pfx|All files (*.*)|*.*";
                    openFileDialog.Title = Func.GetResource("APPM.k708", "Choose file...").ToString();
                    if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        return openFileDialog.FileName;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception)
            {

            }
            return "";
        }


        private void textBox_CertPath_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse press in the path box opens the file picker. Only a non-empty result is
            // written to loginData.CertPath.
            string path = SelectFile();
            if (!string.IsNullOrEmpty(path))
            {
                loginData.CertPath = path;
            }
        }
    }
}
