/*
 * A WPF dialog that collects a broker, account and password, plus a PIN or certificate fields when
 * the selected broker needs them, and submits them as a trade-account binding through
 * MainContent.memberAPI.AddTradeAccount. The outcome does not come back from that call; it arrives
 * later as a "BindingTradeAccountResult" framework message handled in OnFrameworkMessageEx. The
 * caller fills list_brokerID and list_brokerName before the window loads, and Loaded turns them
 * into combo items. comboBox_connectType_SelectionChanged sets the heights of the PIN and
 * certificate rows, and btn_login_Click reads those same heights to decide what to append to the
 * password. While a request is pending, border_login stays visible, and showCancelTimer reveals
 * btn_cancel after a configurable delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using I4Framework;
using PopupKeyboard;
using TCoreAPI;

namespace APPManager.SystemManager
{
    /// <summary>
    /// TradeAccountLoginWindow.xaml 的互動邏輯
    /// </summary>
    public partial class TradeAccountLoginWindow : Window
    {
        /// <summary>
        /// One-shot timer created on each submit. Its Tick shows btn_cancel, then stops and nulls
        /// this field, so a non-null value means a delay is still running.
        /// </summary>
        private DispatcherTimer showCancelTimer;
        /// <summary>
        /// Created on the first click of the keyboard image, bound to textBox_pwd, and reused for
        /// every later click.
        /// </summary>
        private PopupKeyboard.Keyboard keyboard0;

        /// <summary>
        /// Binding source for the XAML (set as DataContext below). PINSamePwd,
        /// ConnectTypeVisibility, CertPath and Id are read or written through it in this class.
        /// </summary>
        public TradeAccountLoginData loginData = new TradeAccountLoginData();
        public List<string> list_permission = new List<string>();
        /// <summary>
        /// Parallel to list_brokerName: index i gives the broker ID stored in a combo item's Tag
        /// and the name it displays. Loaded reads list_brokerName[i] for every index of
        /// list_brokerID, so the name list must be at least as long.
        /// </summary>
        public List<string> list_brokerID = new List<string>();
        public List<string> list_brokerName = new List<string>();

        public TradeAccountLoginWindow()
        {
            this.InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);
            // Stores this instance in the shared MainContent.accountBindingWindow reference.
            MainContent.accountBindingWindow = this;
            this.DataContext = this.loginData;
            this.Loaded += this.TradeAccountLoginWindow_Loaded;
            // The Closed handler undoes the three RegisterMessage calls below, so each
            // subscription lives exactly as long as the window.
            Closed += TradeAccountLoginWindow_Closed;

            textBox_account.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(this.textBox_account_GotKeyboardFocus);
            textBox_pwd.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(this.textBox_pwd_GotKeyboardFocus);
            // The Return key in the account, password and certificate-password boxes all go to
            // btn_login_Click with null arguments; that handler never reads its sender or args.
            this.textBox_account.KeyDown += new KeyEventHandler(this.textBox_account_KeyDown);
            this.textBox_pwd.KeyDown += new KeyEventHandler(this.textBox_pwd_KeyDown);
            this.passwordCertPwd.KeyDown += new KeyEventHandler(this.PasswordCertPwd_KeyDown);

            this.btn_login.Click += new RoutedEventHandler(this.btn_login_Click);
            this.btn_cancel.Click += new RoutedEventHandler(this.btn_cancel_Click);

            // The main window's icon is copied only once it has loaded; otherwise the window keeps
            // its own icon.
            if (Prop.MainWindow.IsLoaded)
            {
                this.Icon = Prop.MainWindow.Icon;
            }

            // These group names are the ones OnFrameworkMessageEx branches on; the group string
            // arrives as its Group argument.
            Func.RegisterMessage(this, "BindingTradeAccountResult");

            Func.RegisterMessage(this, "UpdateNeedCert");
            Func.RegisterMessage(this, "UpdateNeedLicenseKey");

            // In the dark theme the window style is swapped, and the watermarks and divider line
            // get fixed brush colors so they stay readable.
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;

                this.watermark_id.Foreground = new BrushConverter().ConvertFromString("#999999") as Brush;
                this.watermark_pwd.Foreground = new BrushConverter().ConvertFromString("#999999") as Brush;
                this.watermark_PIN.Foreground = new BrushConverter().ConvertFromString("#999999") as Brush;
                this.watermark_certpath.Foreground = new BrushConverter().ConvertFromString("#999999") as Brush;
                this.watermark_certpwd.Foreground = new BrushConverter().ConvertFromString("#999999") as Brush;

                this.line.Stroke = new BrushConverter().ConvertFromString("#3F3F46") as Brush;
            }

            // Called directly after the Style may have changed, so the template's close button is
            // hooked and its icon hidden; any part missing from the template is skipped.
            OnApplyTemplate();

            try
            {
                // The keyboard image shows only when the stored setting is exactly "1"; when the
                // setting is absent it defaults to "0" and the image is collapsed.
                if ((Func.GetAppGlobalPermanentData("EnablePopupKeyboard", "0")) == "1")
                {
                    this.img_keyboard0.Visibility = Visibility.Visible;
                }
                else
                {
                    this.img_keyboard0.Visibility = Visibility.Collapsed;
                }

                if (MainContent.AppExtendedResources == "Dark")
                {
                    // The image file is chosen to match the theme. Any exception in this block is
                    // swallowed, leaving the image's earlier source and visibility unchanged.
                    this.img_keyboard0.Source = (ImageSource)Func.GetImageFromFile(this, Prop.CommonComPath + @"Images\keyboard_white.png", System.Drawing.Imaging.ImageFormat.Png, true);
                }
                else
                {
                    this.img_keyboard0.Source = (ImageSource)Func.GetImageFromFile(this, Prop.CommonComPath + @"Images\keyboard.png", System.Drawing.Imaging.ImageFormat.Png, true);
                }
            }
            catch(System.Exception ex)
            {

            }

            //Pin碼
            checkBox_PINSamePwd.Content = Func.GetResource("TCoreLogin.PINSamePwd", "同密码").ToString();
            // Each label uses a resource lookup with built-in fallback text, so a missing resource
            // key still yields a string.
            watermark_PIN.Text = Func.GetResource("TCoreLogin.PIN", "PIN 码").ToString();

            watermark_certpath.Text = Func.GetResource("TCoreLogin.EnterCertPath", "請選擇憑證 *.pxf").ToString();
            watermark_certpwd.Text = Func.GetResource("TCoreLogin.EnterCertPwd", "請輸入憑證密碼").ToString();
            this.textBox_TradeCert.Text = Func.GetResource("TCoreLogin.TradeCert", "交易憑證").ToString();
        }

        /// <summary>
        /// When the main-window postfix is "4", the broker window is brought back to the front once
        /// this dialog closes.
        /// </summary>
        private void TradeAccountLoginWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                Func.UnRegisterMessage(this, "BindingTradeAccountResult");

                Func.UnRegisterMessage(this, "UpdateNeedCert");
                Func.UnRegisterMessage(this, "UpdateNeedLicenseKey");

                if (MainContent.MainWindowPostfix == "4")
                {
                    if (MainContent.win_broker != null)
                    {
                        MainContent.win_broker.Activate();
                    }
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Only hides the progress overlay and the cancel button. No pending request is withdrawn
        /// here, and a later BindingTradeAccountResult message is still handled.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.border_login.Visibility = Visibility.Collapsed;
                this.btn_cancel.Visibility = Visibility.Hidden;
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same Return-key behavior as the password box: it submits the form.
        /// </summary>
        private void textBox_account_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    this.btn_login_Click(null, null);
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void textBox_pwd_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    this.btn_login_Click(null, null);
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The certificate password box submits on Return, so the whole form can be sent from its
        /// last field.
        /// </summary>
        private void PasswordCertPwd_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    btn_login_Click(null, null);
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs the JALRELOR gate, validates the inputs, rejects duplicates, builds the password
        /// string with any PIN or certificate suffix, submits it, and starts the cancel-button
        /// timer. Every early return leaves the window open.
        /// </summary>
        private void btn_login_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // In the JALRELOR variant, non-simulator connections are counted first; when
                // tradecc is between 0 and that count, this window closes and a notice is shown
                // instead of sending a login.
                if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                {
                    int num = 0;
                    foreach (var connData_login in ConnectionWindow.connDatas_login)
                    {
                        // A login counts unless its broker maps to an adapter whose name starts
                        // with "AlgoTradeSIM". Brokers with no adapter entry also count. Example:
                        // three logins, one on an AlgoTradeSIM adapter, give num = 2.
                        if (TradeAccount.dict_broker_adapter.ContainsKey(connData_login.SelectBrokerID) == false || !TradeAccount.dict_broker_adapter[connData_login.SelectBrokerID].StartsWith("AlgoTradeSIM"))
                        {
                            num++;
                        }
                    }

                    // With num = 2, tradecc values 0, 1 and 2 stop the login here, while -1 or 3
                    // fall through to the normal path.
                    if (MainContent.tradecc >= 0 && MainContent.tradecc <= num)
                    {
                        // The window closes before the notice is built. If making it the notice's
                        // Owner throws, the catch shows the notice centered, in the taskbar and
                        // with the login title instead.
                        Close();
                        DialogWindow win = new DialogWindow(70,  true, "", "", true);
                        try
                        {
                            win.Owner = this;
                            if (MainContent.MainWindowPostfix == "4")
                            {
                                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                        }
                        catch (Exception ex)
                        {
                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            win.ShowInTaskbar = true;

                            win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture);
                        }

                        win.ShowDialog();
                        return;
                    }
                }

                // If no broker is selected, SelectedItem is null and this line throws. The outer
                // catch logs it and nothing is submitted.
                string brokerID = (comboBox_connectType.SelectedItem as ComboBoxItem).Tag.ToString();
                // The account is trimmed but the password is taken exactly as typed.
                string account = this.textBox_account.Text.Trim();
                string passwd = this.textBox_pwd.Password;

                string pin = this.textBox_PIN.Password;
                string certPath = this.textBox_CertPath.Text.Trim();
                string certPasswd = this.passwordCertPwd.Password;

                // Validation order is empty account, then the format check in mode 1, then empty
                // password. Each failure opens a modal notice whose win_Closed2 handler keeps this
                // window open for another try.
                if (account == "")
                {
                    DialogWindow win = new DialogWindow(34,  true, "", "", true);
                    win.Owner = this;
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    win.Closed += win_Closed2;
                    win.text3.Text = Func.GetResource("APPM.k969", "Please enter account").ToString();
                    win.Topmost = true;
                    win.ShowDialog();
                    return;
                }

                if (Common.CheckAccountFormat(1, account.Trim()) == false)
                {
                    DialogWindow win = new DialogWindow(34,  true, "", "", true);
                    win.Owner = this;
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    win.Closed += win_Closed2;
                    win.text3.Text = Func.GetResource("TCoreLogin.k052", "Account format error").ToString();
                    win.Topmost = true;
                    win.ShowDialog();
                    return;
                }

                if (passwd == "")
                {
                    DialogWindow win = new DialogWindow(34,  true, "", "", true);
                    win.Owner = this;
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    win.Closed += win_Closed2;
                    win.text3.Text = Func.GetResource("APPM.k970", "Please enter password").ToString();
                    win.Topmost = true;
                    win.ShowDialog();
                    return;
                }

                // An account counts as a duplicate only if the same account ID is already logged
                // in under a broker of the same group. The comparison is case-sensitive and runs
                // before the IsTW upper-casing below. ToList iterates over a snapshot of the
                // logins.
                string brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(brokerID);

                foreach (var connData in ConnectionWindow.connDatas_login.ToList())
                {
                    if (account == connData.InventorID)
                    {
                        string connGroup = MainContent.TradeAccountAPI.GetBrokerGroup(connData.SelectBrokerID);
                        if (brokerGroup == connGroup)
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "trade account exist!! " + brokerID + " " + account);

                            DialogWindow win1 = new DialogWindow(34,  true, "", "", true);
                            win1.text3.Text = Func.GetResource("APPM.k99066", "Trade account exists").ToString();
                            win1.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            win1.Owner = this;
                            win1.Topmost = true;

                            // Unlike the validation notices, this one is modeless and has no
                            // Closed handler, so the form stays as it is.
                            win1.Show();
                            return;
                        }
                    }
                }

                // The overlay covers the form while the request is pending; the cancel button
                // stays hidden until showCancelTimer fires.
                border_login.Visibility = Visibility.Visible;
                btn_cancel.Visibility = Visibility.Hidden;

                if (Common.IsTW)
                {
                    // The upper-cased account is used both in the status key below and in the
                    // AddTradeAccount call.
                    account = account.ToUpper();
                }

                //submit to add trade account
                TradeAccount.dict_binding_account_status[brokerID + "-" + account] = -1;

                // A non-zero row height means the selected broker's NeedCert value is "1" (see
                // comboBox_connectType_SelectionChanged). The PIN is used unless it equals the
                // fixed ten-character literal, but a checked PINSamePwd overrides that comparison.
                if (this.row_PIN.Height.Value != 0)
                {
                    if (pin != "xxxxxxxxxx" || this.loginData.PINSamePwd == true)
                    {
                        if (this.loginData.PINSamePwd == true)
                        {
                            // Example: password "p" becomes "p" + separator_PIN + strPINSamePwd,
                            // so a fixed marker is sent instead of a PIN.
                            passwd = passwd + Common.separator_PIN + Common.strPINSamePwd;
                        }
                        else
                        {
                            // The PIN must pass the mode-2 format check. On failure the notice is
                            // owned by this window only while MainContent.loginWin is loaded;
                            // otherwise it is shown in the taskbar.
                            if (Common.CheckAccountFormat(2, pin) == false)
                            {
                                TCoreAPI.Logger.Debug(this, "[btn_login_Click] CheckAccountFormat return=false --> PIN 碼不符合規則");
                                DialogWindow win = new DialogWindow(103, true, "", "", true);
                                try
                                {
                                    if (MainContent.loginWin != null && MainContent.loginWin.IsLoaded)
                                    {
                                        win.Owner = this;
                                    }
                                    else
                                    {
                                        win.ShowInTaskbar = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    win.ShowInTaskbar = true;
                                }
                                win.ShowDialog();

                                // The overlay is hidden again because no request was sent.
                                border_login.Visibility = Visibility.Collapsed;
                                return;
                            }

                            // An empty PIN that passes the format check adds no suffix. Example:
                            // "p" with PIN "1234" becomes "p" + separator_PIN + "1234".
                            if (string.IsNullOrEmpty(pin) == false)
                            {
                                passwd = passwd + Common.separator_PIN + pin;
                            }
                        }
                    }
                }

                // This row is non-zero when NeedCert is "3". The PIN and certificate rows are
                // never both open, so at most one kind of suffix is added.
                if (this.row_CertPwd.Height.Value != 0)
                {
                    if (certPasswd != "xxxxxxxxxx" && string.IsNullOrEmpty(certPath) == false)
                    {
                        // The original path is saved under brokerID plus loginData.Id, while the
                        // copy sent in the password has each backslash doubled. Example: "p",
                        // certificate password "c" and path C:\a.pfx become p, c and C:\\a.pfx
                        // joined by separator_PIN.
                        ConnectionWindow.dict_acc_certPath[brokerID + "-" + loginData.Id] = this.textBox_CertPath.Text;
                        certPath = certPath.Replace("\\", "\\\\");
                        passwd = passwd + Common.separator_PIN + certPasswd + Common.separator_PIN + certPath;
                    }
                }

                // The call only submits the request; success or failure comes back through the
                // BindingTradeAccountResult message.
                MainContent.memberAPI.AddTradeAccount(brokerID, account, passwd, 0);
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "AddTradeAccount " + brokerID + " " + account);

                // The delay comes from the TimeToShowCancelLogin property in milliseconds. A
                // non-numeric value or 0 leaves 0 after TryParse and is replaced with 10000.
                string timeToShowCancelLogin = Func.GetAppCommonProperty("TimeToShowCancelLogin", "10000").ToString();
                int nTimeToShowCancelLogin = 0;
                int.TryParse(timeToShowCancelLogin, out nTimeToShowCancelLogin);
                if(nTimeToShowCancelLogin == 0)
                {
                    nTimeToShowCancelLogin = 10000;
                }

                // An earlier timer from a previous submit is stopped first, so only the newest
                // delay can reveal the cancel button. Setting IsEnabled = true starts the new
                // timer immediately.
                if (showCancelTimer != null)
                {
                    showCancelTimer.Stop();
                }
                showCancelTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(nTimeToShowCancelLogin),
                    IsEnabled = true
                };

                // The first tick reveals the cancel button and then disposes of the timer, so it
                // never fires twice.
                showCancelTimer.Tick += (timerSender, timerArgs) =>
                {
                    try
                    {
                        btn_cancel.Visibility = Visibility.Visible;
                        showCancelTimer.Stop();
                        showCancelTimer = null;
                    }
                    catch (System.Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                };
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Focuses the account box and builds one combo item per broker. The broker selector is
        /// shown only when there are two or more brokers, and the first one is selected. With no
        /// brokers nothing is selected, and login fails at the broker lookup.
        /// </summary>
        private void TradeAccountLoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.textBox_account.Focus();

                for (int i = 0; i < list_brokerID.Count; i++)
                {
                    string brokerID = list_brokerID[i];
                    string brokerName = list_brokerName[i];

                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = brokerName;
                    item.Tag = brokerID;
                    comboBox_connectType.Items.Add(item);
                }

                if (comboBox_connectType.Items.Count > 0)
                {
                    if (comboBox_connectType.Items.Count > 1)
                    {
                        this.loginData.ConnectTypeVisibility = System.Windows.Visibility.Visible;
                    }
                    comboBox_connectType.SelectedIndex = 0;
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Selecting all on focus means typing replaces the old value instead of adding to it.
        /// </summary>
        private void textBox_pwd_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.textBox_pwd.SelectAll();
        }

        private void textBox_account_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.textBox_account.SelectAll();
        }

        /// <summary>
        /// Hooks the template's close button to btn_close_Click and hides the template icon. A part
        /// that is missing returns null and is skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button PART_Close = this.GetTemplateChild("PART_Close") as Button;
                if (PART_Close != null)
                {
                    PART_Close.Click += new RoutedEventHandler(btn_close_Click);
                }

                Image image_icon = this.GetTemplateChild("image_icon") as Image;
                if (image_icon != null)
                {
                    image_icon.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            
        }

        /// <summary>
        /// Close raises Closed, whose handler already unregisters all three groups; this call
        /// repeats the unregister for the result group only.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
                Func.UnRegisterMessage(this, "BindingTradeAccountResult");
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Dispatches on the group name. UpdateNeedLicenseKey does nothing. UpdateNeedCert re-runs
        /// the row layout for the current broker, because its NeedCert value may have changed.
        /// BindingTradeAccountResult expects MsgData to be a boxed int; any other type throws in
        /// the cast and is logged.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, Group.ToString() + " MsgData=" + MsgData);
            try
            {
                if (Group.ToString() == "UpdateNeedLicenseKey")
                {

                }
                else if (Group.ToString() == "UpdateNeedCert")
                {
                    comboBox_connectType_SelectionChanged(null, null);
                }
                else if (Group.ToString() == "BindingTradeAccountResult")
                {
                    int retInt = (int)MsgData;

                    // On success, JALRELOR builds its message from three parts, with the window
                    // title in 【】 brackets, and widens the notice to fit. Closing the notice runs
                    // win_Closed, which also closes this window.
                    if (retInt == 2)//2.成功
                    {
                        DialogWindow win = new DialogWindow(34,  true, "", "", true);
                        win.Owner = this;
                        if (MainContent.MainWindowPostfix == "4")
                        {
                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                        win.Closed += win_Closed;
                        if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                        {
                            win.text3.Visibility = System.Windows.Visibility.Collapsed;
                            win.stackPanel_text.Visibility = System.Windows.Visibility.Visible;

                            win.text_1.Text = Func.GetResource("APPM.k971.1", "您已成功登入").ToString();
                            win.text_1.Text += "【" + this.Title + "】";
                            win.text_1.Text += Func.GetResource("APPM.k971.2", "平台環境").ToString();
                            win.SizeToContent = SizeToContent.Width;
                        }
                        else
                        {
                            win.text3.Text = Func.GetResource("APPM.k971", "Adding trade account success").ToString();
                        }
                        win.Topmost = true;
                        win.Show();
                    }
                    else if (retInt == 1)//1.綁定中
                    {
                        // While the binding is still in progress the overlay stays up and no
                        // notice is shown.
                        this.border_login.Visibility = Visibility.Visible;
                    }
                    else if (retInt == 0 || retInt == -1)
                    {
                        // The key is rebuilt from the current broker selection and trimmed account
                        // text, without the IsTW upper-casing applied at submit.
                        string brokerID = (comboBox_connectType.SelectedItem as ComboBoxItem).Tag.ToString();
                        string account = this.textBox_account.Text.Trim();

                        if (retInt == 0 && MainContent.list_changePwd_brokerAcc.Contains(brokerID + "-" + account))
                        {
                            // Removing the entry makes the skip one-shot: a later failure for the
                            // same pair shows the failure notice.
                            MainContent.list_changePwd_brokerAcc.Remove(brokerID + "-" + account);
                            this.border_login.Visibility = Visibility.Visible;
                            //不跳訊息 會繼續跳出changepwd window 
                            return;
                        }

                        // Values other than 2, 1, 0 and -1 fall through every branch and show
                        // nothing. Closing this failure notice closes the whole window through
                        // win_Closed.
                        DialogWindow win = new DialogWindow(34,  true, "", "", true);
                        win.Owner = this;
                        if (MainContent.MainWindowPostfix == "4")
                        {
                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                        win.Closed += win_Closed;
                        win.text3.Text = Func.GetResource("APPM.k972", "Adding trade account fail").ToString();
                        win.Topmost = true;
                        win.Show();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handler for the result notices. It hides the overlay, closes this window, and ungrays
        /// the main window. The UnRegisterMessage after Close repeats work the Closed handler
        /// already does.
        /// </summary>
        private void win_Closed(object sender, EventArgs e)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[win_Closed] close binding account window");
                this.border_login.Visibility = Visibility.Collapsed;
                this.btn_cancel.Visibility = Visibility.Hidden;

                this.Close();
                Func.UnRegisterMessage(this, "BindingTradeAccountResult");

                MainContent.GrayWindow(false);
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handler for the validation notices. It resets the overlay and the cancel button and
        /// ungrays the main window, but leaves this window open so the user can correct the input.
        /// </summary>
        private void win_Closed2(object sender, EventArgs e)
        {
            try
            {
                this.border_login.Visibility = Visibility.Collapsed;
                this.btn_cancel.Visibility = Visibility.Hidden;

                MainContent.GrayWindow(false);
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Toggles the popup keyboard. Each open calls Reload before OpenKeyboard.
        /// </summary>
        private void Img_keyboard0_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (keyboard0 == null)
                {
                    var isNight = false;
                    if (MainContent.AppExtendedResources == "Dark")
                    {
                        isNight = true;
                    }
                    keyboard0 = new PopupKeyboard.Keyboard(this.textBox_pwd, isNight);
                    keyboard0.OnKeyClick += Keyboard0_OnKeyClick;
                }

                if (keyboard0.isOpen)
                {
                    keyboard0.CloseKeyboard();
                }
                else
                {
                    keyboard0.Reload();
                    keyboard0.OpenKeyboard();
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The special keys "return", "clear" and "back" act on the password; any other string is
        /// appended as typed. Example: "ab" followed by "back" leaves "a", and "back" on an empty
        /// password does nothing.
        /// </summary>
        private void Keyboard0_OnKeyClick(object sender, string s)
        {
            if (s == "return")
            {
                btn_login_Click(null, null);
                return;
            }
            else if (s == "clear")
            {
                this.textBox_pwd.Password = "";
                return;
            }
            else if (s == "back")
            {
                if (this.textBox_pwd.Password.Length > 0)
                {
                    this.textBox_pwd.Password = this.textBox_pwd.Password.Remove(this.textBox_pwd.Password.Length - 1);
                }
                return;
            }

            this.textBox_pwd.Password += s;
        }

        /// <summary>
        /// All four optional rows are collapsed first, so only the selected broker's needs stay
        /// visible. NeedCert "1" opens the PIN row and "3" opens the three certificate rows; any
        /// other value, or a broker with no entry, leaves them all collapsed. btn_login_Click
        /// relies on these heights.
        /// </summary>
        private void comboBox_connectType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.row_PIN.Height = new GridLength(0);
                this.row_TradeCert.Height = new GridLength(0);
                this.row_CertPath.Height = new GridLength(0);
                this.row_CertPwd.Height = new GridLength(0);

                var item = comboBox_connectType.SelectedItem as ComboBoxItem;
                if(item == null || item.Tag == null)
                {
                    return;
                }

                string brokerID = item.Tag.ToString();
                if (TradeAccount.dict_broker_NeedCert.ContainsKey(brokerID))
                {
                    if (TradeAccount.dict_broker_NeedCert[brokerID] == "1")
                    {
                        this.row_PIN.Height = new GridLength(1, GridUnitType.Auto);
                    }
                    else if (TradeAccount.dict_broker_NeedCert[brokerID] == "3")
                    {
                        this.row_TradeCert.Height = new GridLength(1, GridUnitType.Auto);
                        this.row_CertPath.Height = new GridLength(1, GridUnitType.Auto);
                        this.row_CertPwd.Height = new GridLength(1, GridUnitType.Auto);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// The PIN box is disabled while "same as password" is checked, since that PIN is ignored
        /// at submit.
        /// </summary>
        private void checkBox_PINSamePwd_Click(object sender, RoutedEventArgs e)
        {
            if (this.checkBox_PINSamePwd.IsChecked == true)
            {
                this.textBox_PIN.IsEnabled = false;
            }
            else
            {
                this.textBox_PIN.IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns the chosen path on OK, null when the dialog is cancelled, and "" if an exception
        /// occurs. The dialog opens on the desktop with a *.pfx filter first.
        /// </summary>
        private string SelectFile()
        {
            try
            {
                System.Windows.Forms.OpenFileDialog ofd = new  System.Windows.Forms.OpenFileDialog();
                ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                ofd.Filter = "pfx files (*.pfx)|*.pfx|All files (*.*)|*.*";
                ofd.Title = Func.GetResource("APPM.k708", "Choose file...").ToString();

                if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    return ofd.FileName;
                }
                return null;
            }
            catch (Exception e)
            {
            }

            return "";
        }

        /// <summary>
        /// Runs before the text box handles the click, so clicking the box opens the file picker
        /// instead of placing a caret. A cancelled or failed pick leaves the previous CertPath
        /// unchanged.
        /// </summary>
        private void textBox_CertPath_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            string path = SelectFile();
            if(string.IsNullOrEmpty(path) == false)
            {
                this.loginData.CertPath = path;
            }
        }
    }
}
