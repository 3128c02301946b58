/*
 * Provides a status bar whose status light, time display, quote lights, login and expiry texts and
 * RTD toggle are driven by other code through public methods. The status light and its tip bind to
 * one static StatusLightData, and SetLightColor changes that data instead of the visuals. The time
 * texts bind to MainContent.serverTimeData, and clicking one hides it and shows the other.
 * AddQuoteStatus adds or updates one light per quote server and widens the quote columns when a
 * server is first added. The RTD toggle flips rtd_status, publishes it over memberAPI, saves it,
 * writes a throttle interval into the Excel and WPS registry settings, and then restyles the
 * button.
 */
using I4Framework;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace APPManager
{
    /// <summary>
    /// StatusBar.xaml 的互動邏輯
    /// </summary>
    public partial class StatusBar : UserControl
    {
        /// <summary>
        /// Overwritten by every constructor call, so it refers to the most recently created status
        /// bar.
        /// </summary>
        public static StatusBar self = null;
        public static SolidColorBrush brush_red = new BrushConverter().ConvertFromString("#D0492D") as SolidColorBrush;
        public static SolidColorBrush brush_orange = new BrushConverter().ConvertFromString("#EA8223") as SolidColorBrush;
        public static SolidColorBrush brush_green = new BrushConverter().ConvertFromString("#68AC4E") as SolidColorBrush;
        /// <summary>
        /// Static and shared by all instances; both the light and its floating tip bind to this
        /// object, so updating its properties updates every binding.
        /// </summary>
        public static StatusLightData statusLightData = new StatusLightData();
        /// <summary>
        /// SetRTDToTCore and SetRTDStatus both decide from this field, so it must already hold the
        /// new state when they are called.
        /// </summary>
        public bool rtd_status = false;
        public StatusBar()
        {
            InitializeComponent();
            self = this;
            this.border_light.DataContext = statusLightData;
            this.floatingTip1.DataContext = statusLightData;
            this.floatingTip1.PlacementTarget = this.border_light;
            this.floatingTip1.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            this.floatingTip1.VerticalOffset = 10;
            this.text_serverTime.DataContext = MainContent.serverTimeData;
            this.text_localTime.DataContext = MainContent.serverTimeData;
            string EnableRTD = Func.GetAppGlobalPermanentData("EnableRTD");
            if (EnableRTD == "1")
            {
                this.menu_rtd.Visibility = Visibility.Visible;
            }
            else
            {
                this.menu_rtd.Visibility = Visibility.Collapsed;
            }
            // Columns 2 and 3 start at zero width, and AddQuoteStatus widens them when a quote
            // server is first added.
            ColumnDefinition columnDefinition1 = this.grid_status.ColumnDefinitions[2];
            ColumnDefinition columnDefinition2 = this.grid_status.ColumnDefinitions[3];
            columnDefinition1.Width = new GridLength(0);
            columnDefinition2.Width = new GridLength(0);
            string MemberCenterUrl = Func.GetAppGlobalPermanentData("MemberCenterUrl");
            // The click handlers are attached only when a member-centre URL is configured; the
            // login text and the expiry panel share one handler.
            if (!string.IsNullOrEmpty(MemberCenterUrl))
            {
                this.text_loginid.IsHitTestVisible = true;
                this.text_loginid.ToolTip = (Func.GetResource("StatusBar.MemberCenter", "点击进入会员中心，查看会员信息") as object).ToString();
                this.stackPanel_expire.IsHitTestVisible = true;
                this.stackPanel_expire.ToolTip = (Func.GetResource("StatusBar.MemberCenter", "点击进入会员中心，查看会员信息") as object).ToString();
                this.text_loginid.Cursor = Cursors.Hand;
                this.stackPanel_expire.Cursor = Cursors.Hand;
                this.text_loginid.MouseLeftButtonDown += Text_loginid_MouseLeftButtonDown;
                this.stackPanel_expire.MouseLeftButtonDown += Text_loginid_MouseLeftButtonDown;
            }
            // The integrated layout moves the elements into columns of grid. With Auto, the value
            // 10 is ignored, and the star column 4 takes the space that is left. The three time
            // texts share column 1, so their bound visibility decides which one shows.
            if (Common.IsTC4)
            {
                //主程式共用整合的狀態列
                this.Height = 25;
                this.menu_message.Visibility = Visibility.Collapsed;
                this.menu_rtd.Visibility = Visibility.Collapsed;
                this.grid.ColumnDefinitions[0].Width = new GridLength(10, GridUnitType.Auto);
                this.grid.ColumnDefinitions[4].Width = new GridLength(10, GridUnitType.Star) ;
                Grid.SetColumn(this.text_replayTime, 1);
                Grid.SetColumn(this.text_serverTime, 1);
                Grid.SetColumn(this.text_localTime, 1);
                Grid.SetColumn(this.border_light, 3);
                Grid.SetColumn(this.text_loginid, 5);
                Grid.SetColumn(this.text_expire, 6);
                this.text_replayTime.Margin = new Thickness(10, 0, 10, 0);
                this.text_serverTime.Margin = new Thickness(10, 0, 10, 0);
                this.text_localTime.Margin = new Thickness(10, 0, 10, 0);
                this.text_loginid.Margin = new Thickness(10, 0, 10, 0);
                this.text_expire.Margin = new Thickness(0, 0, 10, 0);
            }
            try
            {
                // The lighter colours apply only to main-window postfix "4" outside the dark
                // theme; a missing style resource or any other error is swallowed.
                if (MainContent.MainWindowPostfix == "4" && MainContent.AppExtendedResources != "Dark")
                {
                    this.line1.Stroke = (new BrushConverter().ConvertFromString("#B6B4B6") as SolidColorBrush); //Gray
                    this.text_serverTime.Foreground = Brushes.Black;
                    this.menu_message.Style = this.Resources["ImageMessageStyle2"] as Style;
                    this.text_loginid.Foreground = (new BrushConverter().ConvertFromString("#2D7DCF") as SolidColorBrush);
                }
            }
            catch (Exception ex)
            {
            }
        }


        private void Text_loginid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The URL is read again at click time, so an empty value at that moment does nothing.
            string MemberCenterUrl = Func.GetAppGlobalPermanentData("MemberCenterUrl");
            if (!string.IsNullOrEmpty(MemberCenterUrl))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(MemberCenterUrl));
            }
        }

        /// <summary>
        /// Matches servers by an exact, case-sensitive ServerName and updates a matching light in
        /// place. Otherwise it adds a new light, hides the single generic quote light, title and
        /// status, and opens columns 2 and 3 to 65 and 103 (65 + 38) pixels. It also shifts the tip
        /// 70 pixels left. The same widths are applied again for each new server. Any exception,
        /// such as a panel child that is not a QuoteStatusLight, is swallowed.
        /// </summary>
        public void AddQuoteStatus(string ServerName, string ServerAddress, int PingPongTime, int DnLimit, int UpLimit)
        {
            try
            {
                bool bExist = false;
                //先檢查ServerName是否已存在
                foreach (QuoteStatusLight ui in this.stackPanel_quote.Children)
                {
                    if (ui.data.ServerName == ServerName)
                    {
                        bExist = true;
                        ui.data.ServerAddress = ServerAddress;
                        ui.data.PingPongTime = PingPongTime;
                        ui.data.DnLimit = DnLimit;
                        ui.data.UpLimit = UpLimit;
                        break;
                    }
                }
                if (bExist == false)
                {
                    QuoteStatusLight ui = new QuoteStatusLight(ServerName, ServerAddress);
                    ui.data.PingPongTime = PingPongTime;
                    ui.data.DnLimit = DnLimit;
                    ui.data.UpLimit = UpLimit;
                    this.stackPanel_quote.Children.Add(ui);
                    this.border_light_quote.Visibility = Visibility.Collapsed;
                    this.text_quote_title.Visibility = Visibility.Collapsed;
                    this.text_quote_status.Visibility = Visibility.Collapsed;
                    ColumnDefinition columnDefinition1 = this.grid_status.ColumnDefinitions[2];
                    ColumnDefinition columnDefinition2 = this.grid_status.ColumnDefinitions[3];
                    columnDefinition1.Width = new GridLength(65d);
                    columnDefinition2.Width = new GridLength(65d + 38);
                    this.floatingTip1.HorizontalOffset = -70;
                }
                return;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Only "Trade", "Quote" and "Message" are recognised, and any other type is silently
        /// ignored. The status value is stored unchanged, and StatusLightData decides how it shows.
        /// </summary>
        public void SetLightColor(string type, int status)
        {
            try
            {
                if (type == "Trade")
                {
                    statusLightData.StatusTrade = status;
                }
                else if (type == "Quote")
                {
                    statusLightData.StatusQuote = status;
                }
                else if (type == "Message")
                {
                    statusLightData.StatusMessage = status;
                }
                return;
            }
            catch (Exception ex)
            {
            }
        }

        public void ChangeLoginID(string loginid)
        {
            this.text_loginid.Text = loginid;
        }
        public void ShowExpire(string date)
        {
            TCoreAPI.Logger.Debug(this, "[ShowExpire] date=" + date);
            // A null or empty date leaves the previous text and visibility unchanged, so the
            // expiry cannot be hidden through this method.
            if (!string.IsNullOrEmpty(date))
            {
                this.text_expire.Text = "(STD)" + date;
                this.text_expire.Visibility = Visibility.Visible;
            }
        }

        public void ShowExpireAsp(string date)
        {
            TCoreAPI.Logger.Debug(this, "[ShowExpireAsp] date=" + date);
            if (!string.IsNullOrEmpty(date))
            {
                this.text_expire_asp.Text = "(ASP)" + date;
                this.text_expire_asp.Visibility = Visibility.Visible;
            }
        }

        private void menu_message_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MainContent.self.ShowSystemMessageLog();
        }

        private void text_serverTime_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clicking the server time swaps to local time; the two visibilities are always
                // set to opposite values.
                MainContent.serverTimeData.ServerTimeVisibility = Visibility.Collapsed;
                MainContent.serverTimeData.LocalTimeVisibility = Visibility.Visible;
                return;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, System.Windows.Application.Current, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        private void text_localTime_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The reverse of the server-time handler: it shows the server time and hides the
                // local time.
                MainContent.serverTimeData.ServerTimeVisibility = Visibility.Visible;
                MainContent.serverTimeData.LocalTimeVisibility = Visibility.Collapsed;
                return;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, System.Windows.Application.Current, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        private void Menu_rtd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The field is flipped first because both calls that follow read it rather than
                // take the new state from their arguments.
                rtd_status = !rtd_status;
                SetRTDToTCore(rtd_status);
                SetRTDStatus();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, System.Windows.Application.Current, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The status argument is not read; rtd_status decides what happens. The topic is published
        /// and RTDStatus is saved before any registry work. The result is true only if at least one
        /// numerically named version key exists under the Excel or WPS Office key, whether RTD is
        /// on or off. It is false when no such key exists or an exception occurs.
        /// </summary>
        public bool SetRTDToTCore(bool status)
        {
            bool result = false;
            try
            {
                object topicResult;
                if (rtd_status == true)
                {
                    //開啟RTD
                    topicResult = null;
                    MainContent.memberAPI.TopicPublish("RTDEnable", 1, "1", ref topicResult);
                    Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "[SetRTDToTCore] send topic RTDEnable strParam=" + "1" });
                    Func.SetAppGlobalPermanentData("RTDStatus", "1");
                }
                else
                {
                    //關閉RTD
                    topicResult = null;
                    MainContent.memberAPI.TopicPublish("RTDEnable", 1, "0", ref topicResult);
                    Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "[SetRTDToTCore] send topic RTDEnable strParam=" + "0" });
                    Func.SetAppGlobalPermanentData("RTDStatus", "0");
                }
                //修改excel的RTD間隔
                RegistryKey root = Registry.CurrentUser;
                // The key is opened writable; it is null when that Office product has no key for
                // the user, and the block is then skipped.
                root = root.OpenSubKey("Software\\Microsoft\\Office", true);
                if (root != null)
                {
                    string path;
                    foreach (string version in root.GetSubKeyNames())
                    {
                        double dVer = 0;
                        // Only version keys that parse as numbers are used, so under subkeys
                        // "16.0" and "Common" only "16.0" is handled.
                        if (double.TryParse(version, out dVer))
                        {
                            //修改 excel
                            path = root.OpenSubKey(version).Name + "\\Excel\\Options";
                            if (rtd_status == true)
                            {
                                string intervalValue = Func.GetAppGlobalPermanentData("RTDThrottleInterval", "500");
                                int RTDThrottleInterval = 500;
                                // A failed TryParse sets the out value to 0, so it is reset: a
                                // stored "abc" yields 500, not 0.
                                if (!int.TryParse(intervalValue, out RTDThrottleInterval))
                                {
                                    RTDThrottleInterval = 500;
                                }
                                // Passing an int stores the value as a DWORD, whereas the WPS
                                // value below is passed as a string and stored as REG_SZ.
                                Registry.SetValue(path, "RTDThrottleInterval", RTDThrottleInterval); //限制小距離
                                Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "[SetRTDToTCore] " + path + " RTDThrottleInterval=" + RTDThrottleInterval.ToString() + " (ms)" });
                                result = true;
                            }
                            else
                            {
                                // Turning RTD off leaves the stored interval in the registry
                                // untouched.
                                result = true;
                            }
                        }
                    }
                }
                //修改WPS的RTD間隔
                RegistryKey root2 = Registry.CurrentUser;
                // Same walk for WPS, whose spreadsheet settings sit under each version's
                // "et\Application Settings" key.
                root2 = root2.OpenSubKey("Software\\kingsoft\\Office", true);
                if (root2 != null)
                {
                    string path;
                    foreach (string version in root2.GetSubKeyNames())
                    {
                        double dVer = 0;
                        if (double.TryParse(version, out dVer))
                        {
                            //修改 WPS表格
                            path = root2.OpenSubKey(version).Name + "\\et\\Application Settings";
                            if (rtd_status == true)
                            {
                                string intervalValue = Func.GetAppGlobalPermanentData("RTDThrottleInterval", "500");
                                int rtdInterval = 500;
                                if (!int.TryParse(intervalValue, out rtdInterval))
                                {
                                    rtdInterval = 500;
                                }
                                Registry.SetValue(path, "ThrottleInterval", rtdInterval.ToString()); //限制小距離
                                Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "[SetRTDToTCore] " + path + " ThrottleInterval=" + rtdInterval.ToString() + " (ms)" });
                                result = true;
                            }
                            else
                            {
                                result = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, System.Windows.Application.Current, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
            return result;
        }

        /// <summary>
        /// Picks the on or off style from this control's resources; a missing resource gives a null
        /// style rather than an error.
        /// </summary>
        public void SetRTDStatus()
        {
            try
            {
                if (rtd_status == true)
                {
                    this.menu_rtd.Style = this.Resources["ImageRTDStyle_on"] as Style;
                }
                else
                {
                    this.menu_rtd.Style = this.Resources["ImageRTDStyle_off"] as Style;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, System.Windows.Application.Current, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        private void border_light_MouseEnter(object sender, MouseEventArgs e)
        {
            // The tip stays open only while the mouse is over the status light, and the leave
            // handler closes it.
            this.floatingTip1.IsOpen = true;
        }

        private void border_light_MouseLeave(object sender, MouseEventArgs e)
        {
            this.floatingTip1.IsOpen = false;
        }
    }
}
