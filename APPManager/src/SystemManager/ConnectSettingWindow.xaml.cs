/*
 * Drives a login dialog for one trading account held in a ConnectionData object. The constructor
 * shows or hides fields from Common flags, global permanent settings and data.Status, then fills
 * the broker combo box and selects an entry. The SelectionChanged handler is attached first, so
 * that selection already runs the broker switch: it sets SelectBrokerID and the quote fields, and
 * restores saved auto-login and password state through RestoreIsAutoConnect and RestorePassword.
 * Password edits are rewritten through Common.EncryptChar and mirrored into data. The login button
 * checks them before calling MainContent.connWin.DoLogInOut, and state is shared through
 * MainContent lists and TradeAccount dictionaries keyed as broker, dash, investor ID.
 */
#region Using Directives

using I4Framework;
using static I4Framework.Define;
using PopupKeyboard;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TCoreAPI;
using TCTradeAccountAPILib;

#endregion

namespace APPManager.SystemManager
{
    /// <summary>
    /// ConnectSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ConnectSettingWindow : Window
    {
        /// <summary>
        /// The record this window reads and edits. It is also set as the DataContext, so any data
        /// bindings in the window resolve against this same object. Almost every handler builds its
        /// broker-dash-investor keys from its SelectBrokerID (or BrokerID / BrokerGroup) and
        /// InventorID.
        /// </summary>
        public ConnectionData data;

        /// <summary>
        /// Popup keyboards for the trade password box and the quote password box. Each stays null
        /// until its keyboard image is first clicked, and each click handler closes the other
        /// keyboard, so at most one is open after a click.
        /// </summary>
        PopupKeyboard.Keyboard keyboard0 = null;  // 交易密碼
        PopupKeyboard.Keyboard keyboard1 = null;  // 報價密碼

        public ConnectSettingWindow(ConnectionData connData)
        {
            // Named controls only exist after InitializeComponent, so every visibility and style
            // change below must come after it.
            InitializeComponent();

            Common.SetRenderModeSoftwareOnly(this);

            this.data = connData;
            this.DataContext = data;

            // Exceptions while setting these visibilities are discarded, so the rest of the
            // constructor still runs.
            try
            {
                // The extra password fields follow global switches compared with the string "1":
                // the second box appears when the communication password switch is on, and the
                // third when the dynamic password switch is on. Any other value, including empty,
                // collapses them.
                if (Common.EnableCommunicationPassword == "1")
                {
                    text_password2.Visibility = Visibility.Visible;
                    passwordBox2.Visibility = Visibility.Visible;
                }
                else
                {
                    text_password2.Visibility = Visibility.Collapsed;
                    passwordBox2.Visibility = Visibility.Collapsed;
                }
                if (Common.EnableDynamicPassword == "1")
                {
                    text_password3.Visibility = Visibility.Visible;
                    passwordBox3.Visibility = Visibility.Visible;
                }
                else
                {
                    text_password3.Visibility = Visibility.Collapsed;
                    passwordBox3.Visibility = Visibility.Collapsed;
                }

                // Auto-login is hidden whenever either extra password is required. btn_login_Click
                // reads those boxes fresh each time, and RestorePassword clears the saved trade
                // password while either box is visible.
                if (Common.EnableCommunicationPassword == "1" || Common.EnableDynamicPassword == "1")
                {
                    checkBox_autoLogin.Visibility = Visibility.Collapsed;
                }

                // Status 2 overrides the switches above and hides both extra boxes. This also
                // stops the last step of RestorePassword, which empties passwords while either box
                // is visible, from wiping the masked values it shows for this status.
                if (data.Status == 2)  // 自動登入中
                {
                    text_password2.Visibility = Visibility.Collapsed;
                    passwordBox2.Visibility = Visibility.Collapsed;
                    text_password3.Visibility = Visibility.Collapsed;
                    passwordBox3.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception) { }

            // Handlers are attached before the combo box is filled below. The SelectedItem and
            // SelectedIndex assignments later in this constructor therefore already raise
            // comboBox_connection_SelectionChanged and run the whole broker-switch logic,
            // including RestorePassword, before Loaded fires.
            btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            btn_login.Click += new RoutedEventHandler(btn_login_Click);
            comboBox_connection.SelectionChanged += new SelectionChangedEventHandler(comboBox_connection_SelectionChanged);
            // Both password boxes and the quote ID box push every change straight into data, so
            // data holds the current values even if the window closes without btn_ok_Click.
            passwordBox.PasswordChanged += new RoutedEventHandler(passwordBox_PasswordChanged);
            passwordBox_quote.PasswordChanged += new RoutedEventHandler(PasswordBox_quote_PasswordChanged);
            textBox_id_quote.TextChanged += new TextChangedEventHandler(TextBox_id_quote_TextChanged);
            image_close.MouseLeftButtonUp += new MouseButtonEventHandler(image_close_MouseLeftButtonUp);
            stackPanel_settlement.MouseLeftButtonUp += new MouseButtonEventHandler(stackPanel_settlement_MouseLeftButtonUp);
            image_changePwd.MouseLeftButtonUp += new MouseButtonEventHandler(image_changePwd_MouseLeftButtonUp);
            this.Loaded += new RoutedEventHandler(ConnectSettingWindow_Loaded);
            this.KeyDown += ConnectSettingWindow_KeyDown;

            // 自動查詢交割應收付帳款狀態
            if (MainContent.list_autoCheckSettlement_account.Contains(data.BrokerID + "-" + data.InventorID))
            {
                // The settlement flag is keyed by the raw BrokerID, not SelectBrokerID. For a
                // comma-separated list, the key is the whole list plus dash plus investor ID.
                // ConnectSettingWindow_Loaded repeats this same check.
                checkBox_autoSettlement.IsChecked = true;
            }
            else
            {
                checkBox_autoSettlement.IsChecked = false;
            }

            Func.SystemLogger(LogStatus.DEVELOP, "data.BrokerID=" + data.BrokerID);
            // A comma past the first character marks a list of broker IDs, which are offered in a
            // visible combo box. Otherwise the single BrokerID becomes the only item and the box
            // stays hidden. A BrokerID that begins with a comma has IndexOf 0 and takes the
            // single-item path.
            if (data.BrokerID.IndexOf(",") > 0)
            {
                //來自XML
                text_connection.Visibility = Visibility.Visible;
                comboBox_connection.Visibility = Visibility.Visible;
                List<string> list_brokerID = data.BrokerID.Split(',').ToList();
                foreach (string brokerID in list_brokerID)
                {
                    Func.SystemLogger(LogStatus.DEVELOP, "BrokerID=" + brokerID);
                    ComboBoxItem cbi = new ComboBoxItem();
                    // The item's Tag carries the raw broker ID that the selection handler copies
                    // into SelectBrokerID. Content shows the mapped name when dict_broker_name has
                    // one, and the ID itself otherwise.
                    cbi.Tag = brokerID;
                    if (TradeAccount.dict_broker_name.ContainsKey(brokerID))
                    {
                        cbi.Content = TradeAccount.dict_broker_name[brokerID].ToString();
                        Func.SystemLogger(LogStatus.DEVELOP, "BrokerName=" + TradeAccount.dict_broker_name[brokerID]);
                    }
                    else
                    {
                        cbi.Content = brokerID;
                    }
                    comboBox_connection.Items.Add(cbi);
                    Func.SystemLogger(LogStatus.DEVELOP, "comboBox_connection add " + brokerID);

                    // Selection priority: a previous SelectBrokerID that is still in the list
                    // wins; otherwise the investor's last-used broker from dict_last_acc_broker is
                    // chosen. Example: BrokerID "A,B,C" with SelectBrokerID "B" selects B. With
                    // SelectBrokerID empty and a last broker of "C", C is selected. With neither
                    // matching, nothing is selected here and the fallback after the loop takes A.
                    if (!string.IsNullOrEmpty(data.SelectBrokerID) && list_brokerID.Contains(data.SelectBrokerID)) //之前有選過，就沿用選過
                    {
                        if(data.SelectBrokerID == brokerID) //該頁面歷史選擇
                        {
                            // Each matching assignment raises SelectionChanged at once, while the
                            // loop is still adding the remaining items.
                            comboBox_connection.SelectedItem = cbi;
                        }
                    }
                    else //未曾選過，則選上次使用的
                    {
                        string lastBrokerID = "";
                        if (TradeAccount.dict_last_acc_broker.TryGetValue(data.InventorID, out lastBrokerID))
                        {
                            if (!string.IsNullOrEmpty(lastBrokerID))
                            {
                                if (lastBrokerID == brokerID)
                                {
                                    comboBox_connection.SelectedItem = cbi;
                                }
                            }
                        }
                    }
                }
            }
            else 
            {
                //來自 QueryAccount
                text_connection.Visibility = Visibility.Collapsed;
                comboBox_connection.Visibility = Visibility.Collapsed;
                // Single-broker path: the item is built the same way, but the preference checks
                // compare against data.BrokerID directly instead of a list.
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Tag = data.BrokerID;
                if (TradeAccount.dict_broker_name.ContainsKey(data.BrokerID))
                {
                    cbi.Content = TradeAccount.dict_broker_name[data.BrokerID].ToString();
                }
                else
                {
                    cbi.Content = data.BrokerID;
                }
                comboBox_connection.Items.Add(cbi);

                if (!string.IsNullOrEmpty(data.SelectBrokerID) && data.SelectBrokerID == data.BrokerID) //之前有選過，就沿用選過
                {
                    comboBox_connection.SelectedItem = cbi;
                }
                else //未曾選過，則選上次使用的
                {
                    string lastBrokerID = "";
                    if (TradeAccount.dict_last_acc_broker.TryGetValue(data.InventorID, out lastBrokerID))
                    {
                        if (!string.IsNullOrEmpty(lastBrokerID))
                        {
                            if (lastBrokerID == data.BrokerID)
                            {
                                comboBox_connection.SelectedItem = cbi;
                            }
                        }
                    }
                }
            }
			
            // Fallback when neither stored preference matched: the first item is selected, which
            // raises SelectionChanged. If an item was already selected, the index is not negative
            // and the handler does not run again here.
            if (comboBox_connection.SelectedIndex < 0)
            {
                comboBox_connection.SelectedIndex = 0;
            }

            // The active and inactive border brushes are swapped only when the main window postfix
            // is "4".
            if (MainContent.MainWindowPostfix == "4")
            {
                this.Activated += ConnectSettingWindow_Activated;
                this.Deactivated += ConnectSettingWindow_Deactivated;
            }

            // For any nonzero status the login button is collapsed, so logging in from this window
            // is possible only at Status 0.
            if (data.Status != 0)
            {
                btn_login.Visibility = Visibility.Collapsed;
            }

            if (MainContent.MainWindowPostfix == "4")
            {
                // With postfix "4" and a non-Dark theme, the title area and close icon get the
                // alternate style and image.
                if (MainContent.AppExtendedResources != "Dark")
                {
                    PART_Title.Style = Func.GetResource("DialogWindowGrid_2") as Style;
                    image_close.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/cancel2.png", ImageFormat.Png, true);
                }
            }

            // Under the Dark theme, the text and password inputs switch to the login-window
            // styles.
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.textBox_id_quote.Style = Func.GetResource("LoginWindowTextBox") as Style;
                this.passwordBox.Style = Func.GetResource("LoginWindowPasswordBox") as Style;
                this.passwordBox_quote.Style = Func.GetResource("LoginWindowPasswordBox") as Style;
                this.passwordBox2.Style = Func.GetResource("LoginWindowPasswordBox") as Style;
                this.passwordBox3.Style = Func.GetResource("LoginWindowPasswordBox") as Style;
                this.passwordPIN.Style = Func.GetResource("LoginWindowPasswordBox") as Style;
                this.textBox_AppID.Style = Func.GetResource("LoginWindowTextBox") as Style;
                this.textBox_LicenseKey.Style = Func.GetResource("LoginWindowTextBox") as Style;

            }

            // Both display switches default to "1". These checks run after the broker selection
            // above, so they can hide checkboxes that the selection handler showed. Hiding
            // remember-password also hides auto-login, because auto-login turns remember-password
            // on.
            string TradeAccountShowAutoLogin = Func.GetAppGlobalPermanentData("TradeAccountShowAutoLogin", "1", false);
            string TradeAccountShowRememberPwd = Func.GetAppGlobalPermanentData("TradeAccountShowRememberPwd", "1", false);

            if (TradeAccountShowAutoLogin != "1") // 自動登入
            {
                checkBox_autoLogin.Visibility = Visibility.Collapsed;
            }
            if (TradeAccountShowRememberPwd != "1") // 記住密碼
            {
                checkBox_autoLogin.Visibility = Visibility.Collapsed;
                checkBox_rememberPwd.Visibility = Visibility.Collapsed;
            }

            // Auto-login is also hidden for the system name prefix or the version type tested
            // here.
            if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
            {
                checkBox_autoLogin.Visibility = Visibility.Collapsed;
            }

            try
            {
                // The keyboard icons use the white image under the Dark theme. A failure to load
                // either image is discarded.
                if (MainContent.AppExtendedResources == "Dark")
                {
                    img_keyboard0.Source = Func.GetImageFromFile(this, Prop.CommonComPath + "Images\\keyboard_white.png", ImageFormat.Png, true);
                    img_keyboard1.Source = Func.GetImageFromFile(this, Prop.CommonComPath + "Images\\keyboard_white.png", ImageFormat.Png, true);
                }
                else
                {
                    img_keyboard0.Source = Func.GetImageFromFile(this, Prop.CommonComPath + "Images\\keyboard.png", ImageFormat.Png, true);
                    img_keyboard1.Source = Func.GetImageFromFile(this, Prop.CommonComPath + "Images\\keyboard.png", ImageFormat.Png, true);
                }

            }
            catch (Exception) { }


            // 註冊訊息
            Func.RegisterMessage(this, "UpdateAccountName");

            // The custom account name row opens only when EnableChangeAccountName is "1" and the
            // account is at Status 0. When the switch is "1" but Status is nonzero, both row
            // heights keep their current values. Any other switch value collapses both rows to
            // zero height.
            string enableCA = Func.GetAppGlobalPermanentData("EnableChangeAccountName", "0", false);
            if (enableCA == "1")
            {
                if (data != null && data.Status == 0) // 登入前才能更改
                {
                    // 開啟自訂帳號
                    row_accountName.Height = new GridLength(1.0, GridUnitType.Auto);
                    row_accountName_separator.Height = new GridLength(10.0);
                }
            }
            else
            {
                // 關閉自訂帳號
                row_accountName.Height = new GridLength(0);
                row_accountName_separator.Height = new GridLength(0);
            }

            // Each label comes from resources, and the given text is used when a key is missing.
            text_PIN.Text = Func.GetResource("TCoreLogin.PIN", "PIN 码").ToString();
            checkBox_PINSamePwd.Content = Func.GetResource("TCoreLogin.PINSamePwd", "同密码").ToString();
            checkBox_autoExtend.Content = Func.GetResource("TCoreLogin.AutoExtend", "自动展延证书").ToString();
            text_AppID.Text = Func.GetResource("TCoreLogin.AppID", "APP ID").ToString();
            text_LicenseKey.Text = Func.GetResource("TCoreLogin.LicenseKey", "LICENSE KEY").ToString();
            text_CertPath.Text = Func.GetResource("TCoreLogin.CertPath", "憑證位置").ToString();
            text_CertPwd.Text = Func.GetResource("TCoreLogin.CertPwd", "憑證密碼").ToString();

            text_accountName.Text = Func.GetResource("APPM.k3413", "名称").ToString();
            btn_apply.Content = Func.GetResource("APPM.k3414", "套用").ToString();
            btn_sync.Content = Func.GetResource("APPM.k3415", "同步").ToString();
            btn_reset.Content = Func.GetResource("APPM.k3416", "重置").ToString();
        }
        /// <summary>
        /// After each key release, the caret moves to the end of the quote password, because the
        /// PasswordChanged handler rewrites the whole box. Passing the full length with zero width
        /// puts the caret after the last character.
        /// </summary>
        private void PasswordBox_quote_KeyUp(object sender, KeyEventArgs e)
        {
            string sEncryptedPassword = passwordBox_quote.Password;
            SetSelection(passwordBox_quote, sEncryptedPassword.Length, 0);
        }
        /// <summary>
        /// Same caret placement as PasswordBox_quote_KeyUp, for the trade password box.
        /// </summary>
        private void PasswordBox_KeyUp(object sender, KeyEventArgs e)
        {
            string sEncryptedPassword = passwordBox.Password;
            SetSelection(passwordBox, sEncryptedPassword.Length, 0);
        }
        /// <summary>
        /// Escape behaves like the close icon. It sets DialogResult to true, which closes the
        /// window when it was shown with ShowDialog, and may then clear the chosen broker.
        /// </summary>
        private void ConnectSettingWindow_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                {
                    this.DialogResult = true;

                    // UseLastBrokerID defaults to "1". When it is "0" and the account is not
                    // logged in, SelectBrokerID is blanked and the broker name refreshed. The next
                    // time the window opens, the constructor then falls back to the investor's
                    // last-used broker or to the first item.
                    if (Func.GetAppGlobalPermanentData("UseLastBrokerID", "1", false) == "0")
                    {
                        // 原本登入不清，尚未登入就cancel第二次進來就要清掉
                        if (data.Status == 0)
                        {
                            this.data.SelectBrokerID = "";
                            TradeAccount.self.UpdateBrokerName(data);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Opens the trade password change dialog modally over a grayed main window. It passes this
        /// record and a label built as broker name, colon, selected broker, dash, investor ID. The
        /// gray overlay is removed only when the dialog returns a result.
        /// </summary>
        private void image_changePwd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MainContent.GrayWindow(true);
                DialogWindow dw_ChangePassword = new DialogWindow_ChangePassword(0, false); // 第一個參數0：交易密碼，1：憑證密碼，2：PIN                                                                                             
                (dw_ChangePassword as DialogWindow_ChangePassword).connData = this.data;
                (dw_ChangePassword as DialogWindow_ChangePassword).m_broker_account = this.data.BrokerName + ":" + this.data.SelectBrokerID + "-" + this.data.InventorID;
                dw_ChangePassword.Title = Func.GetResource("SM.k147", "Change Trade Password").ToString();
                dw_ChangePassword.Owner = this;
                dw_ChangePassword.ShowInTaskbar = false;
                dw_ChangePassword.ShowDialog();
                if (dw_ChangePassword.DialogResult.HasValue)
                {
                    MainContent.GrayWindow(false);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Validates the entered credentials and hands them to the connection window. Any early
        /// return leaves the window open with nothing sent. On success, DialogResult is set before
        /// DoLogInOut runs, and the certificate arguments depend on data.NeedCert. Enter in any
        /// password box calls this method with null arguments, which it never reads.
        /// </summary>
        private void btn_login_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both general-service values are reset first, so values from an earlier attempt
                // do not carry over when a switch is off or validation returns early.
                MainContent.memberAPI.SetGeneralService("CommunicationPassword", "");
                MainContent.memberAPI.SetGeneralService("DynamicPassword", "");
                // Without a quote password requirement ("0" or empty), only the trade password
                // must be non-empty. Otherwise the trade password, quote password and quote ID are
                // all required. Example: NeedQuotePwd "1" with an empty quote ID returns here.
                if (data.NeedQuotePwd == "0" || data.NeedQuotePwd == "")
                {
                    if (data.Password == "")
                    {
                        return;
                    }
                }
                else
                {
                    if (data.Password == "" || data.Password_Quote == "" || data.InventorID_Quote == "")
                    {
                        return;
                    }
                }
                // The communication password must be non-empty when its switch is on. The dynamic
                // password is passed on even when empty.
                if (Common.EnableCommunicationPassword == "1")
                {
                    if (string.IsNullOrEmpty(passwordBox2.Password))
                    {
                        return;
                    }
                    MainContent.memberAPI.SetGeneralService("CommunicationPassword", passwordBox2.Password);
                }
                if (Common.EnableDynamicPassword == "1")
                {
                    MainContent.memberAPI.SetGeneralService("DynamicPassword", passwordBox3.Password);
                }

                this.DialogResult = true;

                if (Common.IsTW)
                {
                    Func.SystemLogger(LogStatus.DEVELOP, this, "[btn_login_Click] SelectBrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID);
                }
                else
                {
                    Func.SystemLogger(LogStatus.DEVELOP, this, "[btn_login_Click] SelectBrokerID=" + data.SelectBrokerID + " InventorID=" + Util.MaskID(data.InventorID));
                }

                // PIN accounts pass the PIN box. Path-and-password accounts first record the
                // certificate path in ConnectionWindow.dict_acc_certPath under
                // broker-dash-investor, then pass the path and certificate password. All other
                // accounts pass nulls for these three arguments.
                if (data.NeedCert == NeedCertType.NeedPIN)
                {
                    MainContent.connWin.DoLogInOut(data, passwordBox2.Password, passwordBox3.Password, passwordPIN.Password, null, null, false);
                }
                else if (data.NeedCert == NeedCertType.NeedPathPwd)
                {
                    ConnectionWindow.dict_acc_certPath[data.SelectBrokerID + "-" + data.InventorID] = textBox_CertPath.Text;

                    MainContent.connWin.DoLogInOut(data, passwordBox2.Password, passwordBox3.Password, null, textBox_CertPath.Text, passwordCertPwd.Password, false);
                }
                else
                {
                    MainContent.connWin.DoLogInOut(data, passwordBox2.Password, passwordBox3.Password, null, null, null, false);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Adds the account to list_do_not_show_margin_center_url, once per key, before opening the
        /// settlement window. Both use the same broker-dash-investor key built from SelectBrokerID.
        /// </summary>
        private void stackPanel_settlement_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string key = data.SelectBrokerID + "-" + data.InventorID;
                if (!MainContent.list_do_not_show_margin_center_url.Contains(key))
                {
                    MainContent.list_do_not_show_margin_center_url.Add(key);
                    Func.SystemLogger(LogStatus.DEVELOP, this, "list_do_not_show_margin_center_url add " + key);
                }

                MainContent.self.ShowSettlementWindow(data.SelectBrokerID + "-" + data.InventorID);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same steps as the Escape branch of ConnectSettingWindow_KeyDown, including the
        /// UseLastBrokerID reset, so the two must be changed together.
        /// </summary>
        private void image_close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DialogResult = true;

                if (Func.GetAppGlobalPermanentData("UseLastBrokerID", "1", false) == "0")
                {
                    // 原本登入不清，尚未登入就cancel第二次進來就要清掉
                    if (data.Status == 0)
                    {
                        this.data.SelectBrokerID = "";
                        TradeAccount.self.UpdateBrokerName(data);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Rebuilds the quote password box by passing each of its current characters through
        /// Common.EncryptChar, then copies the result into data.Password_Quote. Writes from code
        /// also raise this event, such as the values set in RestorePassword and keyboard1 presses,
        /// so they pass through here as well.
        /// </summary>
        private void PasswordBox_quote_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // The handler is detached while it writes the box, because setting Password raises
                // PasswordChanged again and would re-enter this method. It is reattached once the
                // write is done.
                passwordBox_quote.PasswordChanged -= new RoutedEventHandler(PasswordBox_quote_PasswordChanged);
                string sPassword = passwordBox_quote.Password;
                string sEncryptedPassword = "";
                foreach (Char offset in sPassword)
                {
                    sEncryptedPassword += Common.EncryptChar(offset);
                }
                passwordBox_quote.Password = sEncryptedPassword;

                // Writing Password resets the caret, so it is moved back to the end.
                SetSelection(passwordBox_quote, sEncryptedPassword.Length, 0);
                sEncryptedPassword = "";
                passwordBox_quote.PasswordChanged += new RoutedEventHandler(PasswordBox_quote_PasswordChanged);

                data.Password_Quote = passwordBox_quote.Password;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Same rewrite as the quote handler, for the trade password, ending in data.Password. An
        /// empty box produces an empty string, so clearing the box also clears data.Password.
        /// </summary>
        private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                passwordBox.PasswordChanged -= new RoutedEventHandler(passwordBox_PasswordChanged);
                string sPassword = passwordBox.Password;
                string sEncryptedPassword = "";
                foreach (Char offset in sPassword)
                {
                    sEncryptedPassword += Common.EncryptChar(offset);
                }
                passwordBox.Password = sEncryptedPassword;

                SetSelection(passwordBox, sEncryptedPassword.Length, 0);
                sEncryptedPassword = "";
                passwordBox.PasswordChanged += new RoutedEventHandler(passwordBox_PasswordChanged);

                data.Password = passwordBox.Password;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Reflection looks up the PasswordBox's non-public instance method named Select and
        /// invokes it with (start, length). Every caller passes the password length and 0, which
        /// leaves an empty selection at the end of the text.
        /// </summary>
        private void SetSelection(PasswordBox passwordBox, int start, int length)
        {
            passwordBox.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(passwordBox, new object[] { start, length });
        }
        /// <summary>
        /// Keeps data.InventorID_Quote equal to the quote ID box on every edit. btn_login_Click
        /// requires this field when a quote password is needed.
        /// </summary>
        private void TextBox_id_quote_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                data.InventorID_Quote = textBox_id_quote.Text;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// The constructor attaches this handler and the Activated one only when the main window
        /// postfix is "4".
        /// </summary>
        private void ConnectSettingWindow_Deactivated(object sender, EventArgs e)
        {
            border.BorderBrush = Func.GetResource("WindowDeactivatedBorderBrush") as SolidColorBrush;
        }

        private void ConnectSettingWindow_Activated(object sender, EventArgs e)
        {
            border.BorderBrush = Func.GetResource("WindowActivatedBorderBrush") as SolidColorBrush;
        }

        /// <summary>
        /// Runs the broker switch. It stores the chosen item's Tag as SelectBrokerID and refreshes
        /// the broker name, then lays out the quote fields and trade password row for that broker
        /// before restoring auto-login and saved passwords. The index test skips the case where the
        /// selection is cleared.
        /// </summary>
        private void comboBox_connection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (comboBox_connection.SelectedIndex >= 0)
                {
                    string sel_BrokerID = (comboBox_connection.SelectedItem as ComboBoxItem).Tag.ToString();
                    data.SelectBrokerID = sel_BrokerID;
                    TradeAccount.self.UpdateBrokerName(data);

                    // NeedQuotePwd 是否需要報價密碼
                    string needQuotePwd = MainContent.TradeAccountAPI.GetPermission(data.SelectBrokerID, "NeedQuotePwd");
                    Func.SystemLogger(LogStatus.DEVELOP, this, "[comboBox_connection_SelectionChanged] BrokerID=" + data.SelectBrokerID + " NeedQuotePwd=" + needQuotePwd);
                    // The broker's NeedQuotePwd permission decides the quote rows. "0" or empty
                    // hides the quote ID and password and zeroes their separator rows; anything
                    // else shows them with 10-unit separators. The quote keyboard icon also needs
                    // EnablePopupKeyboard to be "1".
                    data.NeedQuotePwd = needQuotePwd;
                    if (data.NeedQuotePwd == "0" || data.NeedQuotePwd == "")
                    {
                        text_id_quote.Visibility = Visibility.Collapsed;
                        textBox_id_quote.Visibility = Visibility.Collapsed;
                        text_password_quote.Visibility = Visibility.Collapsed;
                        passwordBox_quote.Visibility = Visibility.Collapsed;
                        img_keyboard1.Visibility = Visibility.Collapsed;
                        row_quoteAccountID_separator.Height = new GridLength(0.0);
                        row_quoteAccountPwd_separator.Height = new GridLength(0.0);
                    }
                    else
                    {
                        text_id_quote.Visibility = Visibility.Visible;
                        textBox_id_quote.Visibility = Visibility.Visible;
                        text_password_quote.Visibility = Visibility.Visible;
                        passwordBox_quote.Visibility = Visibility.Visible;
                        if (Func.GetAppGlobalPermanentData("EnablePopupKeyboard", "0", false) == "1")
                        {
                            img_keyboard1.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            img_keyboard1.Visibility = Visibility.Collapsed;
                        }
                        row_quoteAccountID_separator.Height = new GridLength(10.0);
                        row_quoteAccountPwd_separator.Height = new GridLength(10.0);
                    }
                    // A broker counts as simulated when dict_broker_adapter maps it to an adapter
                    // name with the prefix tested here.
                    bool isSimAdapter = false;
                    if (TradeAccount.dict_broker_adapter.ContainsKey(sel_BrokerID) && TradeAccount.dict_broker_adapter[sel_BrokerID].StartsWith("AlgoTradeSIM"))
                        isSimAdapter = true;


                    // Simulated accounts hide the trade password row and the remember-password
                    // box. An account counts as simulated by its broker ID prefix, a simulated
                    // adapter, or either investor ID prefix tested here. This matters below,
                    // because RestorePassword takes its first branch whenever the password box is
                    // not visible.
                    if (sel_BrokerID.ToUpper().StartsWith("ALGO") || isSimAdapter || data.InventorID.StartsWith ("y000") || data.InventorID.ToUpper().StartsWith("DCORESIM"))
                    {
                        checkBox_rememberPwd.Visibility = Visibility.Hidden;    // sim強制隱藏"記住密碼"
                        passwordBox.Visibility = Visibility.Collapsed;    // sim強制隱藏"交易密碼"
                        text_password.Visibility = Visibility.Collapsed;    // sim強制隱藏"交易密碼"
                        img_keyboard0.Visibility = Visibility.Collapsed;  // sim強制隱藏"交易密碼"
                        row_tradePwd_separator.Height = new GridLength(0.0);
                    }
                    else
                    {
                        // Real accounts show the remember-password box only when
                        // TradeAccountShowRememberPwd is "1". This branch never hides it, so an
                        // earlier visibility stays.
                        if (Func.GetAppGlobalPermanentData("TradeAccountShowRememberPwd", "1", false) == "1") // 記住密碼
                        {
                            checkBox_rememberPwd.Visibility = Visibility.Visible;
                        }
                        passwordBox.Visibility = Visibility.Visible;    // 顯示交易密碼
                        text_password.Visibility = Visibility.Visible;    // 顯示交易密碼
                        if (Func.GetAppGlobalPermanentData("EnablePopupKeyboard", "0", false) == "1")
                        {
                            img_keyboard0.Visibility = Visibility.Visible;    // 顯示小鍵盤
                        }
                        else
                        {
                            img_keyboard0.Visibility = Visibility.Collapsed;
                        }
                        row_tradePwd_separator.Height = new GridLength(10.0);
                    }

                    // 切換帳號時要還原密碼習慣設定，密碼沒設定就要設起來，但前提是txt檔有設定自動登入
                    RestoreIsAutoConnect();

                    // RestoreIsAutoConnect has already run, so the auto-login box and
                    // remember-password keys are set before RestorePassword reads them. An empty
                    // return means nothing was stored, so the trade password row is shown again
                    // even for a simulated account. Example: a simulated account with no saved
                    // password ends with the row visible.
                    string pwdTemp = RestorePassword();
                    if (pwdTemp == "") // 本次沒拿到密碼，所以沒有自動登入就是習慣錯的，要讓使用者輸入
                    {
                        passwordBox.Visibility = Visibility.Visible;    // 顯示交易密碼
                        text_password.Visibility = Visibility.Visible;    // 顯示交易密碼
                        if (Func.GetAppGlobalPermanentData("EnablePopupKeyboard", "0", false) == "1")
                        {
                            img_keyboard0.Visibility = Visibility.Visible;    // 顯示小鍵盤
                        }
                        else
                        {
                            img_keyboard0.Visibility = Visibility.Collapsed;
                        }
                        row_tradePwd_separator.Height = new GridLength(10.0);
                    }

                    // An empty box after restoring also forces the password box visible. Unlike
                    // the block above, this leaves the label and separator row as they are.
                    if (passwordBox.Password == "")
                    {
                        passwordBox.Visibility = Visibility.Visible;    // 顯示交易密碼
                        if (Func.GetAppGlobalPermanentData("EnablePopupKeyboard", "0", false) == "1")
                        {
                            img_keyboard0.Visibility = Visibility.Visible;    // 顯示小鍵盤
                        }
                        else
                        {
                            img_keyboard0.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Runs after the constructor, and so after the first broker selection. It re-reads the
        /// settlement flag, enables the checkboxes by status, and refreshes NeedCert, license-key
        /// and auto-extend settings through TradeAccount. It then works out PINSamePwd. Any
        /// RestorePassword run during construction saw NeedCert as it was before this refresh.
        /// </summary>
        private void ConnectSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //自動查詢交割應收付帳款狀態
                if (MainContent.list_autoCheckSettlement_account.Contains(data.BrokerID + "-" + data.InventorID))
                {
                    checkBox_autoSettlement.IsChecked = true;
                }
                else
                {
                    checkBox_autoSettlement.IsChecked = false;
                }

                // Status 0 leaves everything editable. Status 1 locks both checkboxes and, through
                // data.PasswordBoxEnable, the password boxes. Status 2 keeps auto-login editable
                // but locks remember-password and the password boxes. Both nonzero states hide the
                // trade keyboard icon, and any other status value changes nothing here.
                if (data.Status == 0)
                {
                    checkBox_autoLogin.IsEnabled = true;   // 自動登入(disable for 登入中, for 自動重登中)
                    checkBox_rememberPwd.IsEnabled = true; // 記住密碼(不可以選欄位)
                    data.PasswordBoxEnable = true;
                }
                else if (data.Status == 1)
                {
                    checkBox_autoLogin.IsEnabled = false;   // 自動登入(disable for 登入中, for 自動重登中) 因為會把AutoLogin清為0
                    checkBox_rememberPwd.IsEnabled = false; // 記住密碼(不可以選欄位)
                    data.PasswordBoxEnable = false;
                    img_keyboard0.Visibility = Visibility.Collapsed;
                }
                else if (data.Status == 2)
                {
                    checkBox_autoLogin.IsEnabled = true;     // 自動登入(disable for 登入中, for 自動重登中)
                    checkBox_rememberPwd.IsEnabled = false; // 記住密碼(不可以選欄位)
                    data.PasswordBoxEnable = false;
                    img_keyboard0.Visibility = Visibility.Collapsed;
                }

                // 每次變更時設定 NeedCert
                TradeAccount.self.UpdateNeedCert(data);

                // 每次變更時設定 NeedLicenseKey
                TradeAccount.self.UpdateNeedLicenKey(data);

                // 每次進來時設定 AutoExtend
                TradeAccount.self.UpdateAutoExtend(data);

                // PINSamePwd is true only when a non-empty PIN is stored for broker-dash-investor
                // and it equals the decoded trade password. Every other path sets it false.
                if (data.NeedCert == NeedCertType.NeedPIN)
                {
                    string PIN = "";
                    if (TradeAccount.dict_broker_PIN.TryGetValue(data.SelectBrokerID + "-" + data.InventorID, out PIN))
                    {
                        string passwords = MainContent.TradeAccountAPI.GetAccountPassword(data.SelectBrokerID, data.InventorID);
                        string pwd = "";

                        // Only the text before the first quote separator, trimmed, is the trade
                        // password.
                        passwords = passwords.Split(new string[] { Common.separator_Quote }, StringSplitOptions.None)[0].Trim(); //取出交易密碼

                        //有此資料並不能說明一定有 PIN設密碼。
                        //判斷勾選就用 passwords 去掉 PIN 做比較。

                        if (!string.IsNullOrEmpty(PIN) && !string.IsNullOrEmpty(passwords))
                        {
                            // The stored trade password is held as '|'-separated pieces. Each
                            // piece is decoded with IceDecode and the results are joined. Example:
                            // pieces decoding to "12" and "34" give "1234", which sets PINSamePwd
                            // when the stored PIN is also "1234".
                            string[] sPassword = passwords.Split(new[] { '|' });
                            foreach (var item in sPassword)
                            {
                                string decodePwd = MainContent.memberAPI.IceDecode(item);
                                pwd += decodePwd;
                            }

                            if (pwd == PIN)
                            {
                                data.PINSamePwd = true;
                            }
                            else
                            {
                                data.PINSamePwd = false;
                            }
                        }
                        else
                        {
                            data.PINSamePwd = false;
                        }                     
                    }
                    else
                    {
                        data.PINSamePwd = false;
                    }
                }
                if (data != null)
                {
                    // The name box starts from InventorName. OnFrameworkMessageEx may later
                    // replace it with the user-defined name.
                    this.textBox_accountName.Text = data.InventorName;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Copies the three credential fields from the controls into data and closes with
        /// DialogResult true. The change handlers already keep these fields in step, and this copy
        /// repeats it at closing. DialogResult is set after the try, so the window closes even if
        /// the copy throws.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                data.Password = passwordBox.Password;
                data.InventorID_Quote = textBox_id_quote.Text;
                data.Password_Quote = passwordBox_quote.Password;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            this.DialogResult = true;
        }
        /// <summary>
        /// Turning auto-login on also turns remember-password on. It stores both the SelectBrokerID
        /// key and the BrokerGroup key in list_broker_acc_remember_pwd, saving after each newly
        /// added key, then sets the stored auto-login flag to 1. Turning it off only sets the flag
        /// to 0 and leaves remember-password as it is.
        /// </summary>
        void checkBox_autoLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_autoLogin.IsChecked.GetValueOrDefault())
                {
                    checkBox_rememberPwd.IsChecked = true;
                    if (!MainContent.list_broker_acc_remember_pwd.Contains(data.SelectBrokerID + "-" + data.InventorID))
                    {
                        MainContent.list_broker_acc_remember_pwd.Add(data.SelectBrokerID + "-" + data.InventorID);
                        MainContent.SaveTradeAccountRememberPwd();
                    }
                    // 更新舊版資料
                    if (!MainContent.list_broker_acc_remember_pwd.Contains(data.BrokerGroup + "-" + data.InventorID))
                    {
                        MainContent.list_broker_acc_remember_pwd.Add(data.BrokerGroup + "-" + data.InventorID);
                        MainContent.SaveTradeAccountRememberPwd();
                    }
                    MainContent.TradeAccountAPI.SetAutoLogin(data.SelectBrokerID, data.InventorID, 1);

                    if (Common.IsTW)
                    {
                        Func.SystemLogger(LogStatus.DEVELOP, this, "SetAutoLogin BrokerID=" + data.SelectBrokerID + " InventorID=" + Util.MaskID(data.InventorID) + " AutoLogin=" + (1).ToString());
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.DEVELOP, this, "SetAutoLogin BrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID + " AutoLogin=" + (1).ToString());
                    }
                }
                else
                {
                    MainContent.TradeAccountAPI.SetAutoLogin(data.SelectBrokerID, data.InventorID, 0);

                    if (Common.IsTW)
                    {
                        Func.SystemLogger(LogStatus.DEVELOP, this, "SetAutoLogin BrokerID=" + data.SelectBrokerID + " InventorID=" + Util.MaskID(data.InventorID) + " AutoLogin=" + (0).ToString());
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.DEVELOP, this, "SetAutoLogin BrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID + " AutoLogin=" + (0).ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Checking adds the same two keys as auto-login does. Unchecking removes both keys,
        /// unchecks auto-login and sets its flag to 0, and resets the stored account password
        /// through TradeAccountAPI. It also empties every credential field in the window and in
        /// data, so the next opening finds nothing saved.
        /// </summary>
        void checkBox_rememberPwd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(LogStatus.DEVELOP, this, "[checkBox_rememberPwd_Click] IsChecked=" + checkBox_rememberPwd.IsChecked.ToString());
                if (checkBox_rememberPwd.IsChecked.GetValueOrDefault())
                {
                    if (!MainContent.list_broker_acc_remember_pwd.Contains(data.SelectBrokerID + "-" + data.InventorID))
                    {
                        MainContent.list_broker_acc_remember_pwd.Add(data.SelectBrokerID + "-" + data.InventorID);
                        MainContent.SaveTradeAccountRememberPwd();
                    }
                    // 更新舊版資料
                    if (!MainContent.list_broker_acc_remember_pwd.Contains(data.BrokerGroup + "-" + data.InventorID))
                    {
                        MainContent.list_broker_acc_remember_pwd.Add(data.BrokerGroup + "-" + data.InventorID);
                        MainContent.SaveTradeAccountRememberPwd();
                    }
                }
                else
                {
                    if (MainContent.list_broker_acc_remember_pwd.Contains(data.SelectBrokerID + "-" + data.InventorID))
                    {
                        MainContent.list_broker_acc_remember_pwd.Remove(data.SelectBrokerID + "-" + data.InventorID);
                        MainContent.SaveTradeAccountRememberPwd();
                    }
                    // 更新舊版資料
                    if (MainContent.list_broker_acc_remember_pwd.Contains(data.BrokerGroup + "-" + data.InventorID))
                    {
                        MainContent.list_broker_acc_remember_pwd.Remove(data.BrokerGroup + "-" + data.InventorID);
                        MainContent.SaveTradeAccountRememberPwd();
                    }
                    // Setting IsChecked from code does not raise Click, so
                    // checkBox_autoLogin_Click does not run. That is why SetAutoLogin is called
                    // directly on the next line.
                    checkBox_autoLogin.IsChecked = false; // 取消記住密碼一併取消自動登入
                    MainContent.TradeAccountAPI.SetAutoLogin(data.SelectBrokerID, data.InventorID, 0);

                    if (Common.IsTW)
                    {
                        Func.SystemLogger(LogStatus.DEVELOP, this, "SetAutoLogin BrokerID=" + data.SelectBrokerID + " InventorID=" + Util.MaskID(data.InventorID) + " AutoLogin=" + (0).ToString());
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.DEVELOP, this, "SetAutoLogin BrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID + " AutoLogin=" + (0).ToString());
                    }

                    MainContent.TradeAccountAPI.ResetAccountPassword(data.SelectBrokerID, data.InventorID);
                    if (Common.IsTW)
                    {
                        Func.SystemLogger(LogStatus.DEVELOP, this, "ResetAccountPassword BrokerID=" + data.SelectBrokerID + " InventorID=" + Util.MaskID(data.InventorID) + " AutoLogin=" + (1).ToString());
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.DEVELOP, this, "ResetAccountPassword BrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID + " AutoLogin=" + (1).ToString());
                    }

                    // 清空登入窗上的欄位
                    data.Password = "";
                    data.Password_Quote = "";
                    data.InventorID_Quote = "";
                    this.passwordBox.Password = "";
                    this.passwordBox_quote.Password = "";

                    this.passwordPIN.Password = "";

                    this.textBox_CertPath.Text = "";
                    this.passwordCertPwd.Password = "";

                    this.data.AppID = "";
                    this.data.LicenseKey = "";
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Keeps list_autoCheckSettlement_account and data.AutoCheckSettlement in step with the
        /// box, using the raw BrokerID key. It then rewrites DontShowSettlementMsg.txt with one key
        /// per line.
        /// </summary>
        private void checkBox_autoSettlement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.checkBox_autoSettlement.IsChecked.GetValueOrDefault())
                {
                    if (!MainContent.list_autoCheckSettlement_account.Contains(data.BrokerID + "-" + data.InventorID))
                    {
                        MainContent.list_autoCheckSettlement_account.Add(data.BrokerID + "-" + data.InventorID);
                        Func.SystemLogger(LogStatus.DEVELOP, this, "[checkBox_autoSettlement_Click] list_autoCheckSettlement_account Add " + data.BrokerID + "-" + data.InventorID);
                    }
                    data.AutoCheckSettlement = 1;
                }
                else
                {
                    if (MainContent.list_autoCheckSettlement_account.Contains(data.BrokerID + "-" + data.InventorID))
                    {
                        MainContent.list_autoCheckSettlement_account.Remove(data.BrokerID + "-" + data.InventorID);
                        Func.SystemLogger(LogStatus.DEVELOP, this, "[checkBox_autoSettlement_Click] list_autoCheckSettlement_account Remove " + data.BrokerID + "-" + data.InventorID);
                    }
                    data.AutoCheckSettlement = 0;
                }

                // Constructing a StreamWriter from a path overwrites any existing file, which is
                // why every key in the list is written again. An empty list leaves an empty file.
                StreamWriter myOutputStream = new StreamWriter(Prop.AppUsersRootPath + @"DontShowSettlementMsg.txt");
                foreach (string key in MainContent.list_autoCheckSettlement_account)
                {
                    myOutputStream.WriteLine(key);
                }
                myOutputStream.Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// 切換帳號時要還原密碼習慣設定，密碼沒設定就要設起來，但前提是txt檔有設定自動登入
        private void RestoreIsAutoConnect()
        {
            // Reads the stored auto-login flag for this broker and investor into data.AutoLogin
            // and the checkbox. A flag of 1 also makes sure both remember-password keys are
            // present, so RestorePassword then takes its remember-password branch. Any other value
            // just unchecks the box, and setting IsChecked here does not call SetAutoLogin back
            // through Click.
            try
            {
                int iAutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(data.SelectBrokerID, data.InventorID);
                if (Common.IsTW)
                {
                    Func.SystemLogger(LogStatus.DEVELOP, this, "GetAutoLogin BrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID + " AutoLogin=" + iAutoLogin);
                }
                else
                {
                    Func.SystemLogger(LogStatus.DEVELOP, this, "GetAutoLogin BrokerID=" + data.SelectBrokerID + " InventorID=" + Util.MaskID(data.InventorID) + " AutoLogin=" + iAutoLogin);
                }
                data.AutoLogin = iAutoLogin;
                if (iAutoLogin == 1) // 自動登入記住密碼
                {
                    checkBox_autoLogin.IsChecked = true;

                    if (!MainContent.list_broker_acc_remember_pwd.Contains(data.SelectBrokerID + "-" + data.InventorID))
                    {
                        MainContent.list_broker_acc_remember_pwd.Add(data.SelectBrokerID + "-" + data.InventorID);
                        MainContent.SaveTradeAccountRememberPwd();
                    }
                    // 更新舊版資料
                    if (!MainContent.list_broker_acc_remember_pwd.Contains(data.BrokerGroup + "-" + data.InventorID))
                    {
                        MainContent.list_broker_acc_remember_pwd.Add(data.BrokerGroup + "-" + data.InventorID);
                        MainContent.SaveTradeAccountRememberPwd();
                    }
                }
                else
                {
                    checkBox_autoLogin.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// 登入時要依照記住密碼設定，顯示密碼欄位與否
        private string RestorePassword()
        {
            // Returns the stored password text, cut to the part before the PIN separator for PIN
            // accounts. It returns empty when nothing is stored or when GetAccountPassword throws.
            // Along the way, it fills the password, quote, PIN and certificate controls with masks
            // or saved values. What it fills depends on field visibility, the remember-password
            // state and the auto-login flag.
            string password = "";
            try
            {
                string pwd = "";
                string pwd_quote = "";
                string InventorID_Quote = "";
                // hasPassord records whether anything was stored. The PIN and certificate masks in
                // the remember and auto-login branches require it.
                bool hasPassord = false;
                // 取得使用者記住密碼資訊
                password = MainContent.TradeAccountAPI.GetAccountPassword(data.SelectBrokerID, data.InventorID);
                if (password == "")
                {
                    Func.SystemLogger(LogStatus.DEVELOP, this, "[RestorePassword] GetAccountPassword(" + data.SelectBrokerID + "," + data.InventorID + ") password is empty");
                }
                else
                {
                    hasPassord = true;
                    Func.SystemLogger(LogStatus.DEVELOP, this, "[RestorePassword] GetAccountPassword(" + data.SelectBrokerID + "," + data.InventorID + ") OK");
                }
                if (password != "")
                {
                    //有記住密碼時，從配置儲存密碼內容中解析出PIN 和 報價密碼(有的話)
                    if (password.IndexOf(Common.separator_PIN) >= 0)
                    {
                        // For PIN accounts only the text before the first PIN separator is kept.
                        // For other accounts, the PIN separator and what follows stay in password
                        // and in the returned value.
                        var pwd_PIN = password.Split(new string[] { Common.separator_PIN }, StringSplitOptions.None);
                        if (data.NeedCert == NeedCertType.NeedPIN)
                        {
                            password = pwd_PIN[0];
                        }
                    }
                    if (password.IndexOf(Common.separator_Quote) >= 0)
                    {
                        // The text splits on the quote separator into trade password, quote ID and
                        // quote password. Example: "T", "Q1" and "QP" joined by separator_Quote
                        // give pwd "T", InventorID_Quote "Q1" and pwd_quote "QP". With only "T"
                        // and "Q1", pwd_quote stays empty, and text with no quote separator is all
                        // trade password.
                        var arrPwd = password.Split(new string[] { Common.separator_Quote }, StringSplitOptions.None);
                        string pwd_temp = "";
                        string pwd_quote_temp = "";
                        string InventorID_Quote_temp = "";
                        pwd_temp = arrPwd[0].Trim();
                        if (arrPwd.Length > 1)
                        {
                            InventorID_Quote_temp = arrPwd[1];
                        }
                        if (arrPwd.Length > 2)
                        {
                            pwd_quote_temp = arrPwd[2];
                        }

                        pwd = pwd_temp;
                        pwd_quote = pwd_quote_temp;
                        InventorID_Quote = InventorID_Quote_temp;
                    }
                    else
                    {
                        pwd = password;
                    }
                }
                else
                {
                    // Nothing stored: the trade box is emptied, which also empties data.Password
                    // through PasswordChanged.
                    passwordBox.Password = "";
                }

                // Four exclusive cases follow, tested in order. First, the password box is not
                // visible, as for a simulated account. Second, the remember-password box is not
                // visible. Third, the account is in the remember-password list. Otherwise, the
                // stored auto-login flag decides.
                if (passwordBox.Visibility != Visibility.Visible) //密碼欄位隱藏時
                {
                    if (pwd != "") //從配置儲存密碼中解析出密碼來使用
                    {
                        // When storage yielded a trade password, the box is set to a fixed string
                        // of ten x characters and the stored text is not put in it. Like typed
                        // input, that string passes through PasswordChanged into data.Password.
                        passwordBox.Password = "xxxxxxxxxx";
                    }
                    else if (data.Password != "") //舊方式，還原是為了相容為主
                    {
                        // When storage yielded nothing, a value already in data.Password is put
                        // back into the box.
                        passwordBox.Password = data.Password;
                    }

                    string PIN1;
                    // A non-empty stored PIN entry fills the certificate controls. PIN accounts
                    // get a fixed masked PIN. Path-and-password accounts split the entry on
                    // separator_PIN: a non-empty first part masks the certificate password, and
                    // the second part is a certificate path.
                    if (TradeAccount.dict_broker_PIN.TryGetValue(data.SelectBrokerID + "-" + data.InventorID, out PIN1) && !string.IsNullOrEmpty(PIN1))
                    {
                        if (data.NeedCert == NeedCertType.NeedPIN)
                        {
                            passwordPIN.Password = "xxxxxxxxxx";
                        }
                        else if (data.NeedCert == NeedCertType.NeedPathPwd)
                        {
                            var PIN_path = PIN1.Split(new string[] { Common.separator_PIN }, StringSplitOptions.None);
                            if (!string.IsNullOrEmpty(PIN_path[0]))
                            {
                                passwordCertPwd.Password = "xxxxxxxxxx";
                            }
                            if (!string.IsNullOrEmpty(PIN_path[1]))
                            {
                                // Doubled backslashes are collapsed in two passes, so a path
                                // stored with four backslashes per separator ends with one. The
                                // path is filled in only if that file exists.
                                var pwd_path = PIN_path[1].Replace("\\\\", "\\").Replace("\\\\", "\\");
                                if (File.Exists(pwd_path)) //存在才填入 
                                {
                                    this.textBox_CertPath.Text = pwd_path;
                                }

                            }
                        }
                    }
                }
                else if (checkBox_rememberPwd.Visibility != Visibility.Visible) //記住密碼欄位隱藏時
                {
                    // With no remember-password box shown, nothing saved may be displayed, so
                    // every credential field in the window and in data is emptied.
                    this.checkBox_rememberPwd.IsChecked = false;
                    this.checkBox_rememberPwd.IsChecked = false;
                    this.data.Password = "";
                    this.data.Password_Quote = "";
                    this.data.InventorID_Quote = "";
                    this.passwordBox.Password = "";
                    this.passwordBox_quote.Password = "";
                    this.passwordPIN.Password = "";
                    this.textBox_CertPath.Text = "";
                    this.passwordCertPwd.Password = "";
                    this.data.AppID = "";
                    this.data.LicenseKey = "";
                }
                else if (MainContent.list_broker_acc_remember_pwd.Contains(data.SelectBrokerID + "-" + data.InventorID) || MainContent.list_broker_acc_remember_pwd.Contains(data.BrokerGroup + "-" + data.InventorID)) // 記住密碼
                {
                    // Either key form, SelectBrokerID or BrokerGroup with the investor ID, counts
                    // as remembered. The trade and quote boxes get the fixed mask when storage had
                    // values, or fall back to values already in data. The PIN and certificate
                    // controls are filled only when hasPassord is set.
                    this.checkBox_rememberPwd.IsChecked = true;
                    if (pwd != "") //從配置儲存密碼中解析出密碼來使用
                    {
                        passwordBox.Password = "xxxxxxxxxx";
                    }
                    else if (data.Password != "") //舊方式，還原是為了相容為主
                    {
                        passwordBox.Password = data.Password;
                    }

                    string PIN2;
                    if (hasPassord && TradeAccount.dict_broker_PIN.TryGetValue(data.SelectBrokerID + "-" + data.InventorID, out PIN2) && !string.IsNullOrEmpty(PIN2))
                    {
                        if (data.NeedCert == NeedCertType.NeedPIN)
                        {
                            passwordPIN.Password = "xxxxxxxxxx";
                        }
                        else if (data.NeedCert == NeedCertType.NeedPathPwd)
                        {
                            var PIN_path = PIN2.Split(new string[] { Common.separator_PIN }, StringSplitOptions.None);
                            if (!string.IsNullOrEmpty(PIN_path[0]))
                            {
                                passwordCertPwd.Password = "xxxxxxxxxx";
                            }
                            if (!string.IsNullOrEmpty(PIN_path[1]))
                            {
                                var pwd_path = PIN_path[1].Replace("\\\\", "\\").Replace("\\\\", "\\");
                                if (File.Exists(pwd_path)) //存在才填入 
                                {
                                    this.textBox_CertPath.Text = pwd_path;
                                }

                            }
                        }
                    }

                    //取出報價密碼
                    if (pwd_quote != "") //從配置儲存密碼中解析出密碼來使用
                    {
                        passwordBox_quote.Password = "xxxxxxxxxx";
                    }
                    else if (data.Password_Quote != "")
                    {
                        passwordBox_quote.Password = data.Password_Quote;
                    }

                    // A stored quote ID goes into data.InventorID_Quote, not into
                    // textBox_id_quote.
                    if (InventorID_Quote != "") //從配置儲存密碼中解析出密碼來使用
                    {
                        data.InventorID_Quote = InventorID_Quote;
                    }
                }
                else
                {
                    // The account is not in the remember list, so the stored auto-login flag
                    // decides. A flag of 1 checks remember-password, fills the masks and adds both
                    // keys to the list. Any other value unchecks the box, resets the stored
                    // password and clears the window's credential fields.
                    int iAutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(data.SelectBrokerID, data.InventorID);
                    if (Common.IsTW)
                    {
                        Func.SystemLogger(LogStatus.DEVELOP, this, "GetAutoLogin BrokerID=" + data.SelectBrokerID + " InventorID=" + Util.MaskID(data.InventorID) + " AutoLogin=" + iAutoLogin);
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.DEVELOP, this, "GetAutoLogin BrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID + " AutoLogin=" + iAutoLogin);
                    }

                    if (iAutoLogin == 1) // 自動登入記住密碼
                    {
                        checkBox_rememberPwd.IsChecked = true;

                        if (pwd != "") //從配置儲存密碼中解析出密碼來使用
                        {
                            passwordBox.Password = "xxxxxxxxxx";
                        }
                        if (pwd_quote != "") //從配置儲存密碼中解析出密碼來使用
                        {
                            passwordBox_quote.Password = "xxxxxxxxxx";
                        }

                        string PIN3;
                        if (hasPassord && TradeAccount.dict_broker_PIN.TryGetValue(data.SelectBrokerID + "-" + data.InventorID, out PIN3) && !string.IsNullOrEmpty(PIN3))
                        {
                            if (data.NeedCert == NeedCertType.NeedPIN)
                            {
                                passwordPIN.Password = "xxxxxxxxxx";
                            }
                            else if (data.NeedCert == NeedCertType.NeedPathPwd)
                            {
                                var PIN_path = PIN3.Split(new string[] { Common.separator_PIN }, StringSplitOptions.None);
                                if (!string.IsNullOrEmpty(PIN_path[0]))
                                {
                                    passwordCertPwd.Password = "xxxxxxxxxx";
                                }
                                if (!string.IsNullOrEmpty(PIN_path[1]))
                                {
                                    var pwd_path = PIN_path[1].Replace("\\\\", "\\").Replace("\\\\", "\\");
                                    if (File.Exists(pwd_path)) //存在才填入 
                                    {
                                        this.textBox_CertPath.Text = pwd_path;
                                    }

                                }
                            }
                        }

                        MainContent.list_broker_acc_remember_pwd.Add(data.SelectBrokerID + "-" + data.InventorID);
                        MainContent.list_broker_acc_remember_pwd.Add(data.BrokerGroup + "-" + data.InventorID);
                        MainContent.SaveTradeAccountRememberPwd();
                    }
                    else
                    {
                        this.checkBox_rememberPwd.IsChecked = false;
                        MainContent.TradeAccountAPI.ResetAccountPassword(data.SelectBrokerID, data.InventorID);
                        if (Common.IsTW)
                        {
                            Func.SystemLogger(LogStatus.DEVELOP, this, "ResetAccountPassword BrokerID=" + data.SelectBrokerID + " InventorID=" + Util.MaskID(data.InventorID));
                        }
                        else
                        {
                            Func.SystemLogger(LogStatus.DEVELOP, this, "ResetAccountPassword BrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID);
                        }

                        // 清空登入窗上的欄位
                        data.Password = "";
                        data.Password_Quote = "";
                        data.InventorID_Quote = "";
                        this.passwordBox.Password = "";
                        this.passwordBox_quote.Password = "";
                        data.AppID = "";
                        data.LicenseKey = "";
                    }
                }

                if (data.Status == 2)// 自動登入中，以遮罩顯示密碼
                {
                    // Status 2 shows fixed masks in both password boxes and in the certificate
                    // controls, whichever branch ran above.
                    this.passwordBox.Password = "xxxxxxxxxx";
                    this.passwordBox_quote.Password = "xxxxxxxxxx";
                    string PIN;
                    if (TradeAccount.dict_broker_PIN.TryGetValue(data.SelectBrokerID + "-" + data.InventorID, out PIN) && !string.IsNullOrEmpty(PIN))
                    {
                        if (data.NeedCert == NeedCertType.NeedPIN)
                        {
                            passwordPIN.Password = "xxxxxxxxxx";
                        }
                        else if (data.NeedCert == NeedCertType.NeedPathPwd)
                        {
                            var PIN_path = PIN.Split(new string[] { Common.separator_PIN }, StringSplitOptions.None);
                            if (!string.IsNullOrEmpty(PIN_path[0]))
                            {
                                passwordCertPwd.Password = "xxxxxxxxxx";
                            }
                            if (!string.IsNullOrEmpty(PIN_path[1]))
                            {
                                var pwd_path = PIN_path[1].Replace("\\\\", "\\").Replace("\\\\", "\\");
                                if (File.Exists(pwd_path)) //存在才填入 
                                {
                                    this.textBox_CertPath.Text = pwd_path;
                                }

                            }
                        }
                    }

                }

                // The change-password icon appears only at Status 2 when dict_broker_canChangePwd
                // maps the broker to 1. Nothing here hides it again.
                if (data.Status == 2 && TradeAccount.dict_broker_canChangePwd.ContainsKey(data.SelectBrokerID) && TradeAccount.dict_broker_canChangePwd[data.SelectBrokerID] == 1)
                {
                    image_changePwd.Visibility = Visibility.Visible;
                }

                // 有通訊密碼或動態密碼欄位時，清除先前的密碼
                if (passwordBox2.Visibility == Visibility.Visible || passwordBox3.Visibility == Visibility.Visible)
                {
                    // When the communication or dynamic password box is visible, the trade
                    // password, PIN and certificate password are emptied, so they are typed again
                    // along with the extra password. The constructor collapses both boxes at
                    // Status 2, so the masks above survive in that case.
                    data.Password = "";
                    this.passwordBox.Password = "";
                    this.passwordPIN.Password = "";
                    this.passwordCertPwd.Password = "";
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // If an exception occurred, this is whatever password held at that point, possibly
            // still empty.
            return password;
        }
        /// <summary>
        ///  點選 img_keyboard0 叫出按鍵盤，並決定何時關閉
        /// </summary>
        private void Img_keyboard0_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The keyboard is created once, bound to passwordBox, with dark mode when the
                // theme is Dark, and its key events go to Keyboard0_OnKeyClick. Later clicks reuse
                // the same instance.
                if(keyboard0==null)
                {
                    bool darkmode = false;
                    if(MainContent.AppExtendedResources == "Dark")
                    {
                        darkmode = true;
                    }
                    keyboard0 = new PopupKeyboard.Keyboard(passwordBox, darkmode);
                    keyboard0.OnKeyClick += Keyboard0_OnKeyClick;
                }
                // Each click toggles the keyboard, reloading it before opening. Afterwards the
                // quote keyboard is closed, if one exists.
                if (keyboard0.isOpen)
                {
                    keyboard0.CloseKeyboard();
                }
                else
                {
                    keyboard0.Reload();
                    keyboard0.OpenKeyboard();
                }
                if(keyboard1 != null)
                {
                    keyboard1.CloseKeyboard();
                }
                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 屬於keyboard0的按鈕功能設定
        /// </summary>
        private void Keyboard0_OnKeyClick(object sender, string str)
        {
            // Key strings are handled as follows: "return" does nothing, "clear" empties the box,
            // and "back" drops the last character, with no effect when the box is empty. Anything
            // else is appended. Each change raises PasswordChanged, so data.Password follows.
            if (str != "return")
            {
                if (str == "clear")
                {
                    passwordBox.Password = "";
                    return;
                }
                if (str == "back")
                {
                    if (passwordBox.Password.Length > 0)
                    {
                        passwordBox.Password = passwordBox.Password.Remove(passwordBox.Password.Length - 1);
                    }
                    return;
                }
                passwordBox.Password += str;
            }
        }
        /// <summary>
        ///  點選 img_keyboard1 叫出按鍵盤，並決定何時關閉
        /// </summary>
        private void Img_keyboard1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Mirror of Img_keyboard0_MouseLeftButtonUp for the quote password box and
                // keyboard1. Afterwards it closes keyboard0, if it exists.
                if (keyboard1 == null)
                {
                    bool darkmode = false;
                    if(MainContent.AppExtendedResources == "Dark")
                    {
                        darkmode = true;
                    }
                    keyboard1 = new PopupKeyboard.Keyboard(passwordBox_quote, darkmode);
                    keyboard1.OnKeyClick += Keyboard1_OnKeyClick;

                
                }
                if (keyboard1.isOpen)
                {
                    keyboard1.CloseKeyboard();
                }
                else
                {
                    keyboard1.Reload();
                    keyboard1.OpenKeyboard();
                }
                if (keyboard0 != null)
                {
                        keyboard0.CloseKeyboard();
                    }
                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 屬於keyboard1的按鈕功能設定
        /// </summary>
        private void Keyboard1_OnKeyClick(object sender, string str)
        {
            // Same key handling as Keyboard0_OnKeyClick, applied to the quote box and so to
            // data.Password_Quote.
            if (str != "return")
            {
                if (str == "clear")
                {
                    passwordBox_quote.Password = "";
                    return;
                }
                if (str == "back")
                {
                    if (passwordBox_quote.Password.Length > 0)
                    {
                        passwordBox_quote.Password = passwordBox_quote.Password.Remove(passwordBox_quote.Password.Length - 1);
                    }
                    return;
                }
                passwordBox_quote.Password += str;
            }
        }

        #region 展延證書-勾選或取消記憶自動展延

        private void checkBox_autoExtend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Turns data.EnableAutoExtend into "1" or "0" and sends it as
                // "investor,broker,flag" through DoSomething with the arguments 50 and 11. It then
                // records the flag in dict_broker_AutoCertDelay under broker-dash-investor.
                // Example: investor "X1", broker "B" and auto-extend on give "X1,B,1".
                string useAutoCertDelay = this.data.EnableAutoExtend ? "1" : "0";
                string param2 = this.data.InventorID + "," + this.data.SelectBrokerID + "," + useAutoCertDelay;

                object result = null;
                MainContent.TradeAccountAPI.DoSomething(50, 11, param2, ref result);
                Func.SystemLogger(LogStatus.DEVELOP, this, "[checkBox_autoExtend_Click] DoSomething FuncType=50 Param1=11 Param2=" + param2);

                //useAutoCertDelay: 1: 自動展延 0: 不展延
                //以帳號與期貨商為一組來設定是否填入自動展延
                TradeAccount.dict_broker_AutoCertDelay[this.data.SelectBrokerID + "-" + this.data.InventorID] = useAutoCertDelay;
                Logger.Debug(this, "[checkBox_autoExtend_Click] " + this.data.SelectBrokerID + "-" + this.data.InventorID + " AutoCertDelay=" + useAutoCertDelay);
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        #endregion

        #region 上傳憑證檔案

        /// <summary>
        /// 系統選取檔案
        /// </summary>
        private string SelectFile()
        {
            // Shows a file picker that starts at the desktop, with the pfx filter listed first. It
            // returns the chosen path on OK and null on any other result. If showing the dialog
            // throws, it returns an empty string, and callers treat null and empty alike.
            try
            {
                System.Windows.Forms.OpenFileDialog openDlg = new System.Windows.Forms.OpenFileDialog
                {
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                    Filter = "pfx files (*.pfx)|*.pfx|All files (*.*)|*.*",
                    Title = Func.GetResource("APPM.k708", "Choose file...").ToString()
                };
                if (openDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    return openDlg.FileName;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception) { }
            return "";
        }

        private void textBox_CertPath_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Mouse down on the certificate path box opens the picker. The text changes only when
            // a path was chosen and that file exists, so cancelling keeps the old path.
            string file = SelectFile();
            if (!string.IsNullOrEmpty(file))
            {
                if (File.Exists(file))
                {
                    this.textBox_CertPath.Text = file;
                }
            }
        }

        #endregion

        private void passwordBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the trade password box submits like the login button. The quote,
            // communication, dynamic, PIN and certificate password boxes below do the same.
            if (e.Key == Key.Return)
            {
                this.btn_login_Click(null, null);
            }
        }

        private void passwordBox_quote_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.btn_login_Click(null, null);
            }
        }

        private void passwordBox2_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.btn_login_Click(null, null);
            }
        }

        private void passwordBox3_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.btn_login_Click(null, null);
            }
        }

        private void passwordPIN_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.btn_login_Click(null, null);
            }
        }

        private void passwordCertPwd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.btn_login_Click(null, null);
            }
        }

        /// 套用
        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A name is applied only when data exists and the text has at least one
                // non-whitespace character. Null, empty and whitespace-only names are all
                // rejected.
                if (data == null)
                    return;

                // 空白與null 都不能套用
                if (this.textBox_accountName.Text == null || this.textBox_accountName.Text == "")
                    return;

                // 輸入空白也不能套用
                if (string.IsNullOrWhiteSpace(this.textBox_accountName.Text))
                    return;


                // The name is stored in the user settings file under section UserDefineAccountName
                // with the key BrokerGroup-dash-investor. It is then published on
                // TRADE.ACCOUNTNAME with BrokerGroup-colon-investor, so the settings key uses a
                // dash and the topic uses a colon.
                Util.WriteString("UserDefineAccountName", data.BrokerGroup + "-" + data.InventorID, this.textBox_accountName.Text, MainContent.user_setting_file, "utf-8");
                this.data.UpdateInventorName();

                object pvParam = this.textBox_accountName.Text;
                MainContent.TradeAccountAPI.TopicPublish("TRADE.ACCOUNTNAME", 1, data.BrokerGroup + ":" + data.InventorID, ref pvParam);
                // After logging, a new thread waits 2000 ms and then asks TradeAccount to reload
                // group accounts with its current m_count. This reload runs off the UI thread.
                Logger.Debug(this, "[btn_apply_Click] TopicPublish TRADE.ACCOUNTNAME strParam=" + data.BrokerGroup + ":" + data.InventorID + " pvParam=" + this.textBox_accountName.Text);

                //呼叫account load 名稱
                new Thread(() => { System.Threading.Thread.Sleep(2000); TradeAccount.self.TradeAccountAPI_OnGroupAccountUpdate(TradeAccount.self.m_count); }).Start();
            }
            catch (Exception ex) { Logger.Exception(this, ex); }
        }

        /// 同步
        private void btn_sync_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Asks which account name to keep. A true result switches to the cloud value
                // through ConnectionWindow.QueryAccountName. A false result uploads the locally
                // stored name, unless the dialog's ignore flag is set. No result does nothing.
                DialogWindow dw_sync = new DialogWindow(109, true, "", "", true);
                try
                {
                    // If setting Owner throws, the dialog is centered on screen instead, shown in
                    // the taskbar, and titled from the login window title resource plus the
                    // culture postfix.
                    dw_sync.Owner = this;
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        dw_sync.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                }
                catch (Exception)
                {
                    dw_sync.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    dw_sync.ShowInTaskbar = true;
                    dw_sync.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() +
                    Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                }

                dw_sync.ShowDialog();

                if (dw_sync.DialogResult.HasValue)
                {
                    if (dw_sync.DialogResult == true)
                    {
                        // 切換為雲端值
                        ConnectionWindow.self.QueryAccountName(data.BrokerGroup, data.InventorID);
                    }
                    else
                    {
                        // 如果不是忽略則次次都會跳出此訊息
                        if (!dw_sync.is_ignore)
                        {
                            // 上傳本機值
                            string accountName = Util.ReadString("UserDefineAccountName", data.BrokerGroup + "-" + data.InventorID, "", MainContent.user_setting_file, "utf-8", 1024);
                            ConnectionWindow.self.UploadAccountName(data.BrokerGroup, data.InventorID, accountName);
                        }

                    }
                }

            }
            catch (Exception ex) { Logger.Exception(this, ex); }
        }

        /// 重置
        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Writes a null value for this account's key in the user settings file and
                // publishes an empty name on TRADE.ACCOUNTNAME. It then schedules the same delayed
                // account reload as btn_apply_Click.
                if (data == null)
                    return;

                // 設定為空
                Util.WriteString("UserDefineAccountName", data.BrokerGroup + "-" + data.InventorID, null, MainContent.user_setting_file, "utf-8");
                object pvParam = "";
                MainContent.TradeAccountAPI.TopicPublish("TRADE.ACCOUNTNAME", 1, data.BrokerGroup + ":" + data.InventorID, ref pvParam);
                Logger.Debug(this, "[btn_reset_Click] TopicPublish TRADE.ACCOUNTNAME strParam=" + data.BrokerGroup + ":" + data.InventorID + " pvParam=");

                //呼叫account load 名稱
                new Thread(() => { System.Threading.Thread.Sleep(2000); TradeAccount.self.TradeAccountAPI_OnGroupAccountUpdate(TradeAccount.self.m_count); }).Start();
            }
            catch (Exception ex) { Logger.Exception(this, ex); }
        }

        /// <summary>
        /// Undoes the UpdateAccountName registration made in the constructor, so this window stops
        /// receiving those messages once it is closed.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            // 解除註冊訊息
            Func.UnRegisterMessage(this, "UpdateAccountName");
        }

        // 訊息管理
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            // Handles framework messages for the group registered in the constructor. For
            // UpdateAccountName, MsgData must equal this account's BrokerGroup-dash-investor key;
            // a different key or null data returns. Example: data with BrokerGroup "G" and
            // investor "7" handles only MsgData "G-7".
            string _group = Group.ToString();

            // 自訂帳名稱
            if (_group == "UpdateAccountName")
            {
                // 非此帳號不用處理
                if (data != null)
                {
                    if (data.BrokerGroup + "-" + data.InventorID != MsgData.ToString())
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }

                // The user-defined name from the settings file wins. An empty or missing one falls
                // back to InventorName.
                string accountName = Util.ReadString("UserDefineAccountName", data.BrokerGroup + "-" + data.InventorID, "", MainContent.user_setting_file, "utf-8", 1024);
                if (!string.IsNullOrEmpty(accountName))
                {
                    this.textBox_accountName.Text = accountName;
                }
                else
                {
                    this.textBox_accountName.Text = data.InventorName;
                }

            }
        }
    }
}
