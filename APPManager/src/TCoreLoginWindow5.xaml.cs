/*
 * Runs a login window. The constructor reads stored settings to restore the remembered ID and
 * password choices, applies the dark theme, lays out optional right and bottom banners and
 * attaches every control handler. When the window loads, it fills the broker group list from
 * BrokerList. Choosing a group rebuilds the connection list, and choosing a connection sets
 * Common.SessionKey and decides whether the certificate button shows. Each time the window becomes
 * visible it reloads the remembered ID and password, and it turns an older stored password form
 * into the "ice:" form. Login, remembered-setting changes and shutdown are handed to Common and
 * MainContent, and Enter in either input box acts like the login button.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TCoreAPI;
using I4Framework;
using System.Windows.Input;
using ReadINI;
using System.Diagnostics;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Controls;
using System.Reflection;

namespace APPManager
{
    /// <summary>
    /// Interaction logic for TCoreLoginWindow5.xaml
    /// </summary>
    public partial class TCoreLoginWindow5 : Window
    {
        BrokerList brokerList = new BrokerList();
        /// <summary>
        /// These hold the group key and session name to preselect, read from the ConnectType1 and
        /// ConnectType2 settings in the Loaded handler. ConnectType1 is matched against group keys,
        /// while ConnectType2 is matched against session display names rather than keys.
        /// </summary>
        string ConnectType1 = "";
        string ConnectType2 = "";
        /// <summary>
        /// These are static, so every instance of this window in the process shares them. For each
        /// banner browser, the first Navigating event is let through and every later one is sent to
        /// OpenInExternalBrowser. Nothing sets them back to false.
        /// </summary>
        static private bool willNavigate1 = false;
        static private bool willNavigate2 = false;
        /// <summary>
        /// This static flag makes the notify-icon balloon appear only the first time a window of
        /// this class is hidden in the process.
        /// </summary>
        static private bool isFirstTimeHideWindow = true;

        public TCoreLoginWindow5()
        {
            try
            {
                InitializeComponent();
                Common.SetRenderModeSoftwareOnly(this);
                // When the ID is not remembered, the stored member ID is cleared before anything
                // binds to it.
                if (Func.GetAppCommonProperty("RememberID", "0").ToString() == "0")
                {
                    Common.SetMemberID("");
                }
                Common.isCTP = true;
                Common.loginData.ShowErrMsg = false;
                Common.loginType = 0;
                Func.SetAppCommonProperty("LoginType", "0");
                // When the LoginWindowTitle resource is empty, the window takes the main window's
                // title instead.
                if (Func.GetResource("App.LoginWindowTitle", "").ToString() == "")
                {
                    this.Title = Application.Current.MainWindow.Title;
                }

                //****Icon檔案路徑****
                string path = Prop.AppDictionariesRPath + "Images/AppLogo.ico";
                // A siteoforigin pack URI resolves the relative path against the application's
                // site of origin, not against the assembly's resources.
                Uri iconUri = new Uri("pack://siteoforigin:,,,/" + path);
                this.Icon = BitmapFrame.Create(iconUri);

                if (MainContent.TCSystemName == "")
                {
                    MainContent.TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "");
                }
                // Setting EnableRememberPwd to "0" hides the remember-password box and wipes the
                // saved RememberPwd and MemberPwd2 settings. IsVisibleChanged then finds
                // RememberPwd "0" and leaves the password box empty.
                if (Func.GetAppGlobalPermanentData("EnableRememberPwd", "1") == "0")
                {
                    checkbox_rememberPwd.IsEnabled = false;
                    checkbox_rememberPwd.Visibility = Visibility.Hidden;
                    Func.SetAppCommonProperty("RememberPwd", "0");
                    Func.SetAppCommonProperty("MemberPwd2", "");
                }
                else
                {
                    checkbox_rememberPwd.IsEnabled = true;
                    checkbox_rememberPwd.Visibility = Visibility.Visible;
                }

                // Bindings read Common.loginData, an object Common shares. Values written to it
                // elsewhere, such as Id or PwdWatermarkVisibility, show up in this window.
                this.DataContext = Common.loginData;
                this.Closing += TCoreLoginWindow5_Closing;
                this.Loaded += TCoreLoginWindow5_Loaded;
                this.IsVisibleChanged += TCoreLoginWindow5_IsVisibleChanged;
                combobox_group.SelectionChanged += Combobox_group_SelectionChanged;
                combobox_connect.SelectionChanged += Combobox_connect_SelectionChanged;
                text_pwd.PasswordChanged += Text_pwd_PasswordChanged;
                btn_login.Click += btn_login_Click;
                checkbox_rememberID.Click += Checkbox_rememberID_Click;
                checkbox_rememberPwd.Click += Checkbox_rememberPwd_Click;
                text_id.KeyDown += text_id_KeyDown;
                text_id.GotKeyboardFocus += text_id_GotKeyboardFocus;
                text_id.LostKeyboardFocus += text_id_LostKeyboardFocus;
                text_pwd.KeyUp += text_pwd_KeyUp;
                text_pwd.GotKeyboardFocus += text_pwd_GotKeyboardFocus;
                text_pwd.LostKeyboardFocus += text_pwd_LostKeyboardFocus;
                btn_proxy.Click += btn_proxy_Click;

                // In the dark theme, colors and combo box styles are swapped in code, and the
                // border brush follows window activation through the two handlers added at the end
                // of this block. In other themes those handlers are never attached.
                if (MainContent.AppExtendedResources == "Dark")
                {
                    border.Background = new BrushConverter().ConvertFromString("#2D2D30") as Brush;
                    line1.Stroke = new BrushConverter().ConvertFromString("#3F3F46") as Brush;
                    line2.Stroke = new BrushConverter().ConvertFromString("#3F3F46") as Brush;
                    checkbox_rememberID.Foreground = Brushes.LightGray;
                    checkbox_rememberPwd.Foreground = Brushes.LightGray;
                    text_id_show.Foreground = Brushes.White;
                    watermark_id.Foreground = new BrushConverter().ConvertFromString("#999999") as Brush;
                    watermark_pwd.Foreground = new BrushConverter().ConvertFromString("#999999") as Brush;
                    combobox_group.Style = Func.GetResource("ComboBoxStyle_TCoreLoginWindow_Dark") as Style;
                    combobox_connect.Style = Func.GetResource("ComboBoxStyle_TCoreLoginWindow_Dark") as Style;

                    if (File.Exists(Prop.AppDictionariesAPath + "Images/login_window_logo_white.png"))
                    {
                        image_title.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/login_window_logo_white.png", ImageFormat.Png, true);
                    }

                    this.Activated += TCoreLoginWindow4_Activated;
                    this.Deactivated += TCoreLoginWindow4_Deactivated;
                }

                // The right banner's source is picked by its form. A value starting with "http"
                // loads into the web browser. A ".png" name is looked up in the dictionaries
                // Images folder and shown in the image control. Anything else is treated as a path
                // under the app root and loaded into the web browser if the file exists. An empty
                // value collapses the browser.
                var LoginWindowBannerUrl1 = Func.GetAppGlobalPermanentData("LoginWindowBannerUrl1", "");
                if (LoginWindowBannerUrl1 != "")
                {
                    if (LoginWindowBannerUrl1.StartsWith("http"))
                    {
                        webBrowser_right.Source = new Uri(LoginWindowBannerUrl1);
                    }
                    else if (LoginWindowBannerUrl1.EndsWith(".png"))
                    {
                        if (File.Exists(Prop.AppDictionariesAPath + "Images/" + LoginWindowBannerUrl1))
                        {
                            var png_url = Prop.AppDictionariesAPath + "Images/" + LoginWindowBannerUrl1;
                            // The dark theme prefers a _white variant when one exists. For
                            // example, "banner.png" becomes "banner_white.png" if that file is
                            // present; otherwise the plain file is shown.
                            if (MainContent.AppExtendedResources == "Dark" && File.Exists(Prop.AppDictionariesAPath + "Images/" + LoginWindowBannerUrl1.Replace(".png", "_white.png")))
                            {
                                png_url = Prop.AppDictionariesAPath + "Images/" + LoginWindowBannerUrl1.Replace(".png", "_white.png");
                            }
                            webBrowser_right.Visibility = Visibility.Collapsed;
                            img_right.Visibility = Visibility.Visible;
                            img_right.Source = Func.GetImageFromFile(this, png_url, ImageFormat.Png, true);
                            // Only the png form can be clicked. Its hand cursor and click handler
                            // are added only when a hyperlink setting is present, and the link
                            // opens through MainContent.ShowWebPage with this window passed in.
                            var LoginWindowBannerUrl1_HyperLink = Func.GetAppGlobalPermanentData("LoginWindowBannerUrl1_HyperLink", "");
                            if (!string.IsNullOrEmpty(LoginWindowBannerUrl1_HyperLink))
                            {
                                img_right.Cursor = System.Windows.Input.Cursors.Hand;
                                img_right.MouseLeftButtonDown += (sender, e) =>
                                {
                                    MainContent.self.ShowWebPage(this, LoginWindowBannerUrl1_HyperLink, false, true);
                                };
                            }
                        }
                        else
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "File not exist!! " + Prop.AppDictionariesAPath + "Images/" + LoginWindowBannerUrl1);
                        }
                    }
                    else
                    {
                        LoginWindowBannerUrl1 = Prop.AppRootPath + LoginWindowBannerUrl1;
                        if (File.Exists(LoginWindowBannerUrl1))
                        {
                            webBrowser_right.Source = new Uri(LoginWindowBannerUrl1);
                        }
                    }
                }
                else
                {
                    webBrowser_right.Visibility = Visibility.Collapsed;
                }

                // The top margin of the right grid is removed only when both right banner controls
                // have ended up collapsed.
                if (webBrowser_right.Visibility == Visibility.Collapsed && img_right.Visibility == Visibility.Collapsed)
                {
                    grid_right_top.Margin = new Thickness(0);
                }

                // The bottom banner accepts the same three forms as the right one. A png, however,
                // is looked for first under the app root and then in the dictionaries Images
                // folder, with no dark variant and no hyperlink.
                var LoginWindowBannerUrl2 = Func.GetAppGlobalPermanentData("LoginWindowBannerUrl2", "");
                Logger.Debug(this, "LoginWindowBannerUrl2=" + LoginWindowBannerUrl2);
                if (LoginWindowBannerUrl2 != "")
                {
                    if (LoginWindowBannerUrl2.StartsWith("http"))
                    {
                        webBrowser_bottom.Source = new Uri(LoginWindowBannerUrl2);
                    }
                    else if (LoginWindowBannerUrl2.EndsWith(".png"))
                    {
                        if (File.Exists(Prop.AppRootPath + LoginWindowBannerUrl2))
                        {
                            webBrowser_bottom.Visibility = Visibility.Collapsed;
                            img_bottom.Visibility = Visibility.Visible;
                            img_bottom.Source = Func.GetImageFromFile(this, Prop.AppRootPath + LoginWindowBannerUrl2, ImageFormat.Png, true);
                        }
                        else if (File.Exists(Prop.AppDictionariesAPath + "Images/" + LoginWindowBannerUrl2))
                        {
                            webBrowser_bottom.Visibility = Visibility.Collapsed;
                            img_bottom.Visibility = Visibility.Visible;
                            img_bottom.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/" + LoginWindowBannerUrl2, ImageFormat.Png, true);
                        }
                        else
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "File not exist!! " + Prop.AppDictionariesAPath + "Images/" + LoginWindowBannerUrl2);
                        }
                    }
                    else
                    {
                        LoginWindowBannerUrl2 = Prop.AppRootPath + LoginWindowBannerUrl2;
                        if (File.Exists(LoginWindowBannerUrl2))
                        {
                            Logger.Debug(this, "LoginWindowBannerUrl2=" + LoginWindowBannerUrl2);
                            webBrowser_bottom.Source = new Uri(LoginWindowBannerUrl2);
                        }
                    }
                }
                else
                {
                    webBrowser_bottom.Visibility = Visibility.Collapsed;
                }

                // When none of the four banner controls is showing, the middle and right columns
                // shrink to zero width, so only the login panel takes up space.
                if (webBrowser_right.Visibility == Visibility.Collapsed && img_right.Visibility == Visibility.Collapsed && webBrowser_bottom.Visibility == Visibility.Collapsed && img_bottom.Visibility == Visibility.Collapsed)
                {
                    col_middle.Width = new GridLength(0);
                    col_right.Width = new GridLength(0);
                }

                // Masking makes the real ID text transparent while text_id_show is displayed over
                // it. The dark theme also colors text_id_show.
                if (Func.GetAppGlobalPermanentData("MaskLoginID", "0") == "1")
                {
                    text_id.Foreground = Brushes.Transparent;
                    text_id_show.Visibility = Visibility.Visible;
                }

                // Showing the quote-type row adds 30 device-independent units to the window height
                // to make room for it.
                if (Func.GetAppGlobalPermanentData("EnableReplayQuote", "0") == "1")
                {
                    grid_quoteType.Visibility = Visibility.Visible;
                    this.Height += 30;
                }

                // The four footer lines and the certificate button caption are read from resource
                // keys, with a built-in default text passed for each.
                text_bottom1.Text = Func.GetResource("TCoreLogin.BottomText1", "系統開發: galralio Powered By Northwind Systems").ToString();
                text_bottom2.Text = Func.GetResource("TCoreLogin.BottomText2", "資料提供: galralio").ToString();
                text_bottom3.Text = Func.GetResource("TCoreLogin.BottomText3", "資訊來源: 台灣期貨交易所和國外交易所").ToString();
                text_bottom4.Text = Func.GetResource("TCoreLogin.BottomText4", "本系統提供行情僅供參考，不負任何法律責任").ToString();
                btn_certificate.Content = Func.GetResource("TCoreLogin.Certificate", "申請憑證").ToString();
            }
            catch (Exception ex)
            {
                // Any failure during construction is logged as FATAL and ends the whole process
                // with exit code 0.
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                Environment.Exit(0);
            }
        }

        private void TCoreLoginWindow5_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[TCoreLoginWindow5_IsVisibleChanged] isFirstTimeHideWindow=" + isFirstTimeHideWindow + " Visibility=" + this.Visibility);
            try
            {
                // This runs at most once per process: the first time a window of this class stops
                // being visible, the notify-icon balloon is shown.
                if (isFirstTimeHideWindow && this.Visibility != Visibility.Visible)
                {
                    isFirstTimeHideWindow = false;
                    MainContent.ShowNotifyIconBalloon();
                }
                // Each time the window appears, the ID and password fields are refreshed from
                // settings, so changes made while it was hidden take effect.
                if (this.Visibility == Visibility.Visible)
                {
					string RememberID = Func.GetAppCommonProperty("RememberID", "0").ToString();
					Func.SystemLogger(Define.LogStatus.DEBUG, this, "[TCoreLoginWindow5_IsVisibleChanged] RememberID=" + RememberID);
					if (RememberID == "0")
					{
						checkbox_rememberID.IsChecked = false;
						Common.loginData.Id = "";
						Func.SystemLogger(Define.LogStatus.DEBUG, this, "[TCoreLoginWindow5_IsVisibleChanged] Id_Show=" + Common.loginData.Id_Show);
					}
					else
					{
						checkbox_rememberID.IsChecked = true;
						Common.loginData.Id = Common.GetMemberID();
						Func.SystemLogger(Define.LogStatus.DEBUG, this, "[TCoreLoginWindow5_IsVisibleChanged] Id_Show=" + Common.loginData.Id_Show);
					}
					if (Func.GetAppCommonProperty("RememberPwd", "0").ToString() == "0")
					{
						checkbox_rememberPwd.IsChecked = false;
						text_pwd.Password = "";
						Common.pwd_md5 = "";
					}
					else
					{
						checkbox_rememberPwd.IsChecked = true;
						// MemberPwd2 holds the remembered password in one of two forms. A value
						// with the "ice:" prefix is already converted and is kept without the
						// prefix. A value longer than 100 characters is the older form: it is
						// RSA-decrypted, each character goes through IceEncode, the results are
						// joined with "|", and the result is written back with "ice:" so the next
						// visit takes the first branch. Any other non-empty value is discarded and
						// the setting emptied.
						Common.pwd_save_ice = Func.GetAppCommonProperty("MemberPwd2", "").ToString();
						if (Common.pwd_save_ice != "")
						{
							if(Common.pwd_save_ice.StartsWith("ice:"))
							{
								Common.pwd_save_ice = Common.pwd_save_ice.Replace("ice:", "");
							}
							else if (Common.pwd_save_ice.Length > 100)
							{
								var pwd_RSADecrypt = Common.RSADecrypt(Common.pwd_save_ice);
								Common.pwd_save_ice = "";
								foreach (var ch in pwd_RSADecrypt)
								{
									if(Common.pwd_save_ice.Length > 0)
									{
										Common.pwd_save_ice += "|";
									}
									// Convert.ToSByte on a char accepts only values 0 to 127. A
									// larger character throws OverflowException, which the outer
									// catch logs, leaving pwd_save_ice holding only the pieces
									// built so far.
									Common.pwd_save_ice += MainContent.memberAPI.IceEncode(Convert.ToSByte(ch));
								}
								Func.SetAppCommonProperty("MemberPwd2", "ice:" + Common.pwd_save_ice);
							}
							else
							{
								Common.pwd_save_ice = "";
								Func.SetAppCommonProperty("MemberPwd2", "");
							}
						}
						// The ten x's are only a placeholder so the box looks filled, while the
						// saved value stays in Common.pwd_save_ice. Assigning the placeholder
						// raises PasswordChanged, so it also passes through the per-character
						// rewrite.
						if (Common.pwd_save_ice.Length > 0)
						{
							text_pwd.Password = "xxxxxxxxxx";
						}
					}
				}
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Combobox_connect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The Tag holds the session key given to the item in Combobox_group_SelectionChanged.
            // Clearing the list raises this event with no selection, which leaves SessionKey
            // unchanged but still refreshes the certificate button.
            ComboBoxItem selectedItem = combobox_connect.SelectedItem as ComboBoxItem;
            if (selectedItem != null)
            {
                Common.SessionKey = selectedItem.Tag.ToString();
            }
            ShowCertificateButton();
        }

        private void ShowCertificateButton()
        {
            try
            {
                // The URL is looked up in order. First comes the per-session entry under
                // "group,session", for example "G1,S2". If that is missing or empty, the global
                // CertificateUrl setting is used. An empty result, or the value "_", hides the
                // button.
                String CertificateUrl = "";
                String CertificateUrl_Out;
                if (Common.dict_CertificateUrl.TryGetValue(Common.BrokerGroup + "," + Common.SessionKey, out CertificateUrl_Out))
                {
                    CertificateUrl = CertificateUrl_Out;
                }
                if (string.IsNullOrEmpty(CertificateUrl))
                {
                    CertificateUrl = Func.GetAppGlobalPermanentData("CertificateUrl", "");
                }

                if (string.IsNullOrEmpty(CertificateUrl) || CertificateUrl == "_")
                {
                    btn_certificate.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btn_certificate.Visibility = Visibility.Visible;
                }
                // A TCSystemName starting with TORTEZO always hides the button, whatever URL was
                // found.
                if (MainContent.TCSystemName.StartsWith("TORTEZO"))
                {
                    btn_certificate.Visibility = Visibility.Collapsed;
                }

                // The layout follows the button. When it is hidden, its column gets zero width and
                // the login button loses its margin. When it is shown, the column gets one star
                // share and the login button keeps a 10-unit right margin. Any exception in this
                // method is swallowed.
                if (btn_certificate.Visibility == Visibility.Collapsed)
                {
                    col_certificate.Width = new GridLength(0);
                    btn_login.Margin = new Thickness(0);
                }
                else
                {
                    col_certificate.Width = new GridLength(1, GridUnitType.Star);
                    btn_login.Margin = new Thickness(0, 0, 10, 0);
                }
            }
            catch
            {
            }
        }

        private void Combobox_group_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The connection list is rebuilt from scratch on every group change.
                combobox_connect.Items.Clear();
                ComboBoxItem selectedItem = combobox_group.SelectedItem as ComboBoxItem;
                if (selectedItem != null)
                {
                    // The BrokerList dictionaries are read with the indexer, so a group key
                    // missing from either one throws KeyNotFoundException and lands in the catch,
                    // leaving the connection list empty. Names are read at the same index as keys,
                    // so the two lists must have matching order and at least the same length.
                    String strSelectedGroup = selectedItem.Tag.ToString();
                    Common.BrokerGroup = strSelectedGroup;
                    int index = -1;

                    // 取得某群組下的Session清單 
                    List<String> lstSessionKeys = BrokerList.dict_BrokerSessionKey[strSelectedGroup];
                    List<String> lstSessionNames = BrokerList.dict_BrokerSessionName[strSelectedGroup];

                    // The certificate URL list may be missing or shorter than the session list.
                    // Sessions past its end get an empty entry, which ShowCertificateButton
                    // replaces with the global setting. For example, three sessions with two URLs
                    // give the third session "".
                    List<String> lstCertificateUrl = new List<String>();
                    List<String> lstCertificateUrl_Out2;
                    if (BrokerList.dict_CertificateUrl.TryGetValue(strSelectedGroup, out lstCertificateUrl_Out2))
                    {
                        lstCertificateUrl = BrokerList.dict_CertificateUrl[strSelectedGroup];
                    }

                    for (int i = 0; i < lstSessionKeys.Count; i++)
                    {
                        String strSessionKey = lstSessionKeys[i];
                        String strSessionName = lstSessionNames[i];
                        ComboBoxItem cbboxItem = new ComboBoxItem();
                        cbboxItem.Tag = strSessionKey;
                        cbboxItem.Content = strSessionName;
                        combobox_connect.Items.Add(cbboxItem);

                        // The remembered session is matched by display name. If several sessions
                        // share that name, the last one wins.
                        if (ConnectType2 == strSessionName)
                        {
                            index = combobox_connect.Items.Count - 1;
                        }

                        if ((lstCertificateUrl.Count - 1) >= i)
                        {
                            Common.dict_CertificateUrl[strSelectedGroup + "," + strSessionKey] = lstCertificateUrl[i];
                        }
                        else
                        {
                            Common.dict_CertificateUrl[strSelectedGroup + "," + strSessionKey] = "";
                        }
                    }
                    // Without a match, the first session is selected. Setting SelectedIndex raises
                    // Combobox_connect_SelectionChanged, which sets Common.SessionKey and updates
                    // the certificate button.
                    if (index < 0)
                    {
                        if (combobox_connect.Items.Count > 0)
                        {
                            combobox_connect.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        combobox_connect.SelectedIndex = index;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void TCoreLoginWindow5_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The version labels come from update.xml only when that file exists. Each key is
                // read with the indexer, so a missing key throws and the outer catch skips the
                // rest of this handler, group list included.
                if (File.Exists(Prop.AppRootPath + "update.xml"))
                {
                    var xmlValues = Common.ReadUpdateXml() as System.Collections.Generic.IDictionary<string, string>;
                    var AppManagerKey = xmlValues["AppManagerKey"];
                    var AppManagerCurrVer = xmlValues["AppManagerCurrVer"];
                    var TCoreKey = xmlValues["TCoreKey"];
                    var TCoreCurrVer = xmlValues["TCoreCurrVer"];
                    text_version_appmanager.Text = AppManagerCurrVer;
                    text_version_tcore.Text = TCoreCurrVer;
                }

                combobox_group.Items.Clear();
                // 清空ComboBox與重新指定AddHandler
                combobox_group.SelectionChanged -= Combobox_group_SelectionChanged;
                // Removing the handler before adding it leaves exactly one subscription, even
                // though the constructor already attached it.
                combobox_group.SelectionChanged += Combobox_group_SelectionChanged;

                // ConnectType1 is emptied once its group is found, so it cannot match again in
                // this loop.
                ConnectType1 = Func.GetAppCommonProperty("ConnectType1", "").ToString();
                ConnectType2 = Func.GetAppCommonProperty("ConnectType2", "").ToString();
                int index = -1;
                foreach (String key in BrokerList.dict_BrokerList.Keys)
                {
                    ComboBoxItem cbboxItem = new ComboBoxItem();
                    cbboxItem.Tag = key;
                    cbboxItem.Content = BrokerList.dict_BrokerList[key];
                    combobox_group.Items.Add(cbboxItem);

                    if (key == ConnectType1)
                    {
                        index = combobox_group.Items.Count - 1;
                        ConnectType1 = "";
                    }
                }

                // Setting SelectedIndex runs Combobox_group_SelectionChanged right away, so the
                // connection list is filled before Common.LoginWindowLoaded is called below.
                if (index == -1)
                {
                    if (combobox_group.Items.Count > 0)
                    {
                        combobox_group.SelectedIndex = 0;
                    }
                }
                else
                {
                    combobox_group.SelectedIndex = index;
                }

                // The window's controls are handed to Common.LoginWindowLoaded, with null in the
                // one slot this window has no control for.
                Common.LoginWindowLoaded(checkbox_rememberPwd, null, text_id, text_pwd, btn_proxy, combobox_server, combobox_group, combobox_connect);
                // This is queued at ContextIdle so it runs after pending layout and rendering
                // work. Setting Topmost true and then false brings the window to the front without
                // leaving it always on top. Focus then goes to the ID box when no ID is filled in,
                // and to the password box otherwise.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
                {
                    try
                    {
                        // 視窗從背景中執行回最上層
                        if (this.WindowState == System.Windows.WindowState.Minimized)
                            this.WindowState = System.Windows.WindowState.Normal;
                        Activate();
                        Topmost = true;
                        Topmost = false;
                        this.Focus();

                        if (Common.loginData.Id == "")
                        {
                            text_id.Focus();
                        }
                        else
                        {
                            text_pwd.Focus();
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Closing this window shuts down the whole system through MainContent.CloseSystem. If that
        /// call throws, the exception is logged and CloseSystem is called again with its third
        /// argument set to true.
        /// </summary>
        private void TCoreLoginWindow5_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "CloseSystem from image_close_MouseUp");
                bool disconnectAndClose = true;
                MainContent.self.CloseSystem(disconnectAndClose, true, false, true);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "CloseSystem from image_close_MouseUp");
                bool disconnectAndClose = true;
                MainContent.self.CloseSystem(disconnectAndClose, true, true, true);
            }
        }

        /// <summary>
        /// The first navigation seen only flips the static flag and proceeds. Every later one is
        /// cancelled in the control and handed to OpenInExternalBrowser.
        /// </summary>
        private void webBrowser_left_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            try
            {
                if (willNavigate1 == false)
                {
                    willNavigate1 = true;
                }
                else
                {
                    e.Cancel = true;
                    OpenInExternalBrowser(e.Uri);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// This uses the same rule as the left handler, but with its own static flag, so the two
        /// browsers are counted separately.
        /// </summary>
        private void webBrowser_bottom_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            try
            {
                if (willNavigate2 == false)
                {
                    willNavigate2 = true;
                }
                else
                {
                    e.Cancel = true;
                    OpenInExternalBrowser(e.Uri);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Only absolute http or https addresses are passed to Process.Start. Anything else, null
        /// included, is just logged and ignored.
        /// </summary>
        private void OpenInExternalBrowser(Uri uri)
        {
            if (uri != null && uri.IsAbsoluteUri && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = uri.AbsoluteUri
                });
            }
            else
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "Ignored navigation to " + (uri == null ? "" : uri.ToString()));
            }
        }

        /// <summary>
        /// Every character in the box is replaced by the result of Common.EncryptChar, and the box
        /// content is rewritten. The handler detaches first because setting Password raises
        /// PasswordChanged again and would re-enter it. SetSelection then puts the caret after the
        /// last character; for five characters that is position 5 with nothing selected. The
        /// watermark shows only while the box is empty.
        /// </summary>
        private void Text_pwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                text_pwd.PasswordChanged -= Text_pwd_PasswordChanged;
                var text = text_pwd.Password;
                var text2 = "";

                foreach (var ch in text)
                {
                    text2 += Common.EncryptChar(ch).ToString();
                }

                text_pwd.Password = text2;
                SetSelection(text_pwd, text2.Length, 0);
                text2 = "";
                text_pwd.PasswordChanged += Text_pwd_PasswordChanged;

                if (text_pwd.Password.Length > 0)
                {
                    Common.loginData.PwdWatermarkVisibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    Common.loginData.PwdWatermarkVisibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception)
            {
            }
        }
        public void btn_login_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // For a TCSystemName containing CYVEMEX, an empty password is refused before any
            // login attempt.
            if (MainContent.TCSystemName.Contains("CYVEMEX"))
            {
                if (string.IsNullOrEmpty(text_pwd.Password))
                {
                    var dialog = new DialogWindow(MsgWin.Message, true);
                    dialog.text2.Text = Func.GetResource("TCoreLogin.NoInputPassword", "您尚未輸入密碼").ToString();
                    dialog.Owner = this;
                    dialog.ShowDialog();
                    return;
                }
            }

            // Common.autoLogin is cleared before the window's controls are handed to
            // Common.DoLogin with login type 0.
            Common.autoLogin = false;
            Common.DoLogin(combobox_server, combobox_group, combobox_connect, text_id, text_pwd, null, null, null, 0);
        }
        /// <summary>
        /// This is a public entry for running a login with an explicit type and force options.
        /// Unlike the button path, it neither touches Common.autoLogin nor checks for an empty
        /// password.
        /// </summary>
        public void DoLogin(bool isCTP, int type = 0, bool isForceLogin = false, bool onlyLoginDCore = false, string forceLoginSid = "")
        {
            Common.DoLogin(combobox_server, combobox_group, combobox_connect, text_id, text_pwd, null, null, null, type, isForceLogin, onlyLoginDCore, forceLoginSid);
        }

        /// <summary>
        /// Common.SetRememberID receives the remember-password box along with the checked state,
        /// and null stands in for a box this window does not pass.
        /// </summary>
        private void Checkbox_rememberID_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[Checkbox_rememberID_Click] IsChecked=" + checkbox_rememberID.IsChecked.ToString());
                if (checkbox_rememberID.IsChecked.Equals(true))
                {
                    Common.SetRememberID(true, (CheckBox)null, checkbox_rememberPwd);
                }
                else
                {
                    Common.SetRememberID(false, (CheckBox)null, checkbox_rememberPwd);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// This mirrors the ID handler: Common.SetRememberPwd receives the checked state and the
        /// remember-ID box.
        /// </summary>
        private void Checkbox_rememberPwd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[checkBox_rememberPwd_Click] IsChecked=" + checkbox_rememberPwd.IsChecked.ToString());
                if (checkbox_rememberPwd.IsChecked.Equals(true))
                {
                    Common.SetRememberPwd(true, null, checkbox_rememberID);
                }
                else
                {
                    Common.SetRememberPwd(false, null, checkbox_rememberID);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Enter in the ID box logs in directly. btn_login_Click does not use its arguments, so
        /// nulls are passed.
        /// </summary>
        private void text_id_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    btn_login_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void text_pwd_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }
        private void text_id_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }
        /// <summary>
        /// Selecting all on focus lets typing replace the whole existing value.
        /// </summary>
        private void text_id_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            text_id.SelectAll();
        }
        private void text_pwd_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            text_pwd.SelectAll();
        }
        /// <summary>
        /// Enter logs in. Modifier keys, Tab, function keys and navigation keys leave the
        /// remembered password alone. Any other key counts as an edit and clears
        /// Common.pwd_save_ice, dropping the remembered value loaded in IsVisibleChanged.
        /// </summary>
        private void text_pwd_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    btn_login_Click(null, null);
                }
                else if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl || e.Key == Key.LeftShift || e.Key == Key.RightShift
                    || e.Key == Key.LeftAlt || e.Key == Key.RightAlt || e.Key == Key.LWin || e.Key == Key.RWin || e.Key == Key.Tab)
                {
                }
                else
                {
                    // Key.Next and Key.Prior are Page Down and Page Up, and Key.System is reported
                    // for keys pressed together with Alt.
                    if (e.Key >= Key.F1 && e.Key <= Key.F12)
                    {
                        return;
                    }
                    if (e.Key == Key.CapsLock || e.Key == Key.System || e.Key == Key.Home || e.Key == Key.Next || e.Key == Key.Prior
                    || e.Key == Key.Insert || e.Key == Key.NumLock || e.Key == Key.Up || e.Key == Key.Down
                    || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Escape)
                    {
                        return;
                    }

                    Common.pwd_save_ice = "";
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// PasswordBox has no public way to set the selection, so its non-public Select(start,
        /// length) is called through reflection. A start equal to the text length with length 0
        /// puts the caret at the end.
        /// </summary>
        private void SetSelection(System.Windows.Controls.PasswordBox passwordBox, int start, int length)
        {
            passwordBox.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(passwordBox, new object[] { start, length });
        }

        /// <summary>
        /// These two handlers are attached only in the dark theme. They switch the border brush
        /// between two resource brushes as the window loses and gains activation.
        /// </summary>
        private void TCoreLoginWindow4_Deactivated(object sender, EventArgs e)
        {
            this.border.BorderBrush = Func.GetResource("WindowDeactivatedBorderBrush") as System.Windows.Media.SolidColorBrush;
        }

        private void TCoreLoginWindow4_Activated(object sender, EventArgs e)
        {
            this.border.BorderBrush = Func.GetResource("WindowActivatedBorderBrush") as System.Windows.Media.SolidColorBrush;
        }

        private void btn_certificate_Click(object sender, RoutedEventArgs e)
        {
            Common.OpenCertificateUrl();
        }

        /// <summary>
        /// The radio button's Tag carries the quote type as a number. A missing or non-numeric Tag
        /// does nothing, and any exception is swallowed.
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton selected_radioButton = sender as RadioButton;
                int type;
                if (selected_radioButton.Tag != null && Int32.TryParse(selected_radioButton.Tag.ToString(), out type))
                {
                    ChangeQuoteType(type);
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Only 1 and 2 change Common.QuoteType. Any other value, say 3, leaves it unchanged but
        /// still writes the current value to the QuoteType setting. Exceptions are swallowed.
        /// </summary>
        private void ChangeQuoteType(int type)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ChangeQuoteType] type=" + type);
                if (type == 1)
                {
                    Common.QuoteType = 1;
                }
                else if (type == 2)
                {
                    Common.QuoteType = 2;
                }
                Func.SetAppGlobalPermanentData("QuoteType", Common.QuoteType.ToString());
            }
            catch (Exception ex)
            {

            }
        }

        private void text_id_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (MainContent.TCSystemName.Contains("CYVEMEX"))
                {
                    // This is handled in PreviewKeyDown and marked Handled, so the space never
                    // reaches the TextBox. It applies only when TCSystemName contains CYVEMEX.
                    if (e.Key == Key.Space)
                    {
                        // This dialog is owned by MainContent.loginWin, whereas the empty-password
                        // dialog in btn_login_Click is owned by this window.
                        var dialog = new DialogWindow(MsgWin.Message, true);
                        dialog.text2.Text = Func.GetResource("TCoreLogin.CanNotInputSpace", "禁止輸入空白字元").ToString();
                        dialog.Owner = MainContent.loginWin;
                        dialog.ShowDialog();
                        e.Handled = true;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void btn_proxy_Click(object sender, RoutedEventArgs e)
        {
            // The proxy settings window is opened entirely by Common, and this window takes no
            // further action.
            Common.ShowProxySettingWindow();
        }
    }
}
