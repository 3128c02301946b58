/*
 * Shows the registration details of the running system in a dialog. On load it asks
 * MainContent.GetMCDRM for data, and results are handled by OnFrameworkMessageEx, which acts only
 * on messages of the ShowMCDRM group registered in the constructor. The handler reads
 * pipe-separated rows from MainContent.list_mcdrm and picks the rows whose tag suits the
 * TCSystemName setting. It fills the name, code, expiry and count boxes, and for some systems the
 * advanced rows too. The query button repeats the request and shows a reload notice that the
 * handler hides again, and the close button or the finalizer unregisters the message group.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager
{
    /// <summary>
    /// MCRegisterInfo.xaml 的互動邏輯
    /// </summary>
    public partial class MCRegisterInfo : Window
    {
        public MCRegisterInfo()
        {
            InitializeComponent();
            // Called here and again by WPF whenever a template is applied; until a template exists
            // GetTemplateChild yields null, so the null checks in the override skip the hookup.
            OnApplyTemplate();


            // In the Dark theme the window takes the BlackWindow resource as its style; the
            // as-cast leaves Style null if the resource is not a Style.
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }
            this.Loaded += MCRegisterInfo_Loaded;

            // Registration happens in the constructor, before Loaded triggers the first request,
            // so the reply to that request has a registered receiver; the close button and the
            // finalizer undo it.
            Func.RegisterMessage(this, "ShowMCDRM");

            text_asp1.Text = Func.GetResource("MCRegisterInfo.k031", "到期日(高级)").ToString();
            text_asp2.Text = Func.GetResource("MCRegisterInfo.k041", "可同时登入数(高级)").ToString();
        }

        /// <summary>
        /// Unregisters the ShowMCDRM group when the window is collected without going through the
        /// close button; finalizers run on the garbage collector's thread, not the UI thread.
        /// </summary>
        ~MCRegisterInfo()
        {
            Func.UnRegisterMessage(this, "ShowMCDRM");
        }

        /// <summary>
        /// Requests the registration data once the window has loaded; any failure is logged rather
        /// than thrown.
        /// </summary>
        private void MCRegisterInfo_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                MainContent.GetMCDRM();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public override void OnApplyTemplate()
        {
            Button close = this.GetTemplateChild("PART_Close") as Button;
            if (close != null)
            {
                close.Click += new RoutedEventHandler(btn_close_Click);
            }

            Border title = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (title != null)
            {
                title.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Func.UnRegisterMessage(this, "ShowMCDRM");
            this.Close();
        }

        /// <summary>
        /// DragMove throws when the left mouse button is no longer pressed, so the exception is
        /// logged instead of escaping the handler.
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles framework messages, ignoring every group other than ShowMCDRM; any exception
        /// while parsing or displaying is logged.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() != "ShowMCDRM")
                {
                    return;
                }

                // A reply has arrived, so the reload notice set by btn_query_Click is hidden and
                // the query button is enabled again.
                this.border_reload_msg.Visibility = Visibility.Hidden;
                this.btn_query.IsEnabled = true;

                // TCSystemName chooses which row tag applies below; a name that matches no case
                // lets rows be parsed without any box being filled from them.
                string sysName = Func.GetAppGlobalPermanentData("TCSystemName", "", false);
                string tag = "";
                string name = "";
                string code = "";
                string expire = "";
                string expire_asp = "";
                string number = "";

                bool bRet;

                // Clears the boxes first so values from an earlier reply do not linger when the
                // new list has no matching row.
                this.textBox_name.Text = name;
                this.textBox_code.Text = code;
                this.textBox_expire.Text = expire;
                this.textBox_number.Text = number;
                this.textBox_expire_asp.Text = expire_asp;
                this.textBox_number_asp.Text = number;

                foreach (string str in MainContent.list_mcdrm)
                {
                    // Each row is tag|name|code|expiry|count; rows with fewer than five fields are
                    // skipped and extra fields are ignored.
                    string[] strarry = str.ToString().Split('|');
                    if (strarry.Length < 5)
                        continue;

                    tag = strarry[0];
                    name = strarry[1];
                    code = strarry[2];
                    expire = strarry[3];
                    // expire_asp keeps the raw expiry text, while expire is reformatted below.
                    expire_asp = strarry[3];
                    number = strarry[4];

                    try
                    {
                        bRet = false;

                        // Slashes become dashes so a year/month/day date parses with the
                        // yyyy-MM-dd pattern, and the day counts as valid until 23:59:59. Before
                        // that moment the text becomes the localized available label; after it the
                        // dashed date stays. A date that fails to parse also stays as dashed text,
                        // because the catch is empty.
                        expire = expire.Replace("/", "-");
                        DateTime t = DateTime.ParseExact(expire + " " + "23:59:59", "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                        if (DateTime.Now > t)
                        {
                            bRet = true; //逾期
                        }

                        if (bRet == false)
                        {
                            expire = Func.GetResource("MCRegisterInfo.NotExipre", "可用").ToString();
                        }
                    }
                    catch (Exception)
                    {
                    }

                    if (tag == "mccn")
                    {
                        int n = 0;
                        int.TryParse(number, out n);
                    }

                    // Most cases skip rows with other tags and return at the first match, so the
                    // first matching row wins and the empty-info check below is never reached for
                    // them.
                    switch (sysName)
                    {
                        // MCTraderUAT has no tag filter and does not return, so each row
                        // overwrites the boxes and the last row with five or more fields is what
                        // stays shown.
                        case "MCTraderUAT":
                            {
                                this.textBox_name.Text = name;
                                this.textBox_code.Text = code;
                                this.textBox_expire.Text = expire;
                                this.textBox_number.Text = number;                                
                            }
                            break;
                        case "MCTrader8s":
                            {
                                if (tag != "mc8")
                                    continue;

                                this.textBox_name.Text = name;
                                this.textBox_code.Text = code;
                                this.textBox_expire.Text = expire;
                                this.textBox_number.Text = number;
                                return; //跳出
                            }
                        case "MCTrader12":
                        case "MCTrader":
                            {
                                if (tag != "mccn")
                                    continue;

                                this.textBox_name.Text = name;
                                this.textBox_code.Text = code;
                                this.textBox_expire.Text = expire;
                                this.textBox_number.Text = number;
                                return; //跳出
                            }
                        case "MCTraderJY":
                            {
                                if (tag != "mcjy")
                                    continue;

                                this.textBox_name.Text = name;
                                this.textBox_code.Text = code;
                                this.textBox_expire.Text = expire;
                                this.textBox_number.Text = number;
                                return; //跳出
                            }
                        case "MCTraderDYCY8s":
                            {
                                if (tag != "mc8")
                                    continue;

                                this.textBox_name.Text = name;
                                this.textBox_code.Text = code;
                                this.textBox_expire.Text = expire;
                                this.textBox_number.Text = number;
                                return; //跳出
                            }
                        case "MCTraderDYCY":
                            {
                                if (tag != "mc9")
                                    continue;

                                this.textBox_name.Text = name;
                                this.textBox_code.Text = code;
                                this.textBox_expire.Text = expire;
                                this.textBox_number.Text = number;
                                return; //跳出
                            }
                        // These systems scan the whole list. An mcps row fills the main boxes,
                        // while an mcps_asp row fills the advanced boxes and sets its two rows to
                        // Auto height so they appear. A later row with the same tag overwrites an
                        // earlier one.
                        case "MCTrader14":
                        case "MCTrader14UAT":
                            {
                                if (tag == "mcps")
                                {
                                    this.textBox_name.Text = name;
                                    this.textBox_code.Text = code;
                                    this.textBox_expire.Text = expire;
                                    this.textBox_number.Text = number;
                                }
                                else if (tag == "mcps_asp")
                                {
                                    this.textBox_expire_asp.Text = expire_asp;
                                    this.textBox_number_asp.Text = number;
                                    this.row_asp1.Height = new GridLength(1, GridUnitType.Auto);
                                    this.row_asp2.Height = new GridLength(1, GridUnitType.Auto);
                                }
                                continue;
                            }
                    }
                }

                // Reached only when no case returned. It tests the locals, which hold the last
                // parsed row, so an empty list or one with only short rows hides the info grid and
                // shows the message panel.
                if (name == "" || code == "" || expire == "" || number == "")
                {
                    this.grid_info.Visibility = Visibility.Hidden; //如果系統無提供資訊

                    this.border_msg.Visibility = Visibility.Visible; //如果系統無提供資訊
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows the reload notice and disables the button until OnFrameworkMessageEx enables it
        /// again, then requests the data with the flag set to true.
        /// </summary>
        private void btn_query_Click(object sender, RoutedEventArgs e)
        {
            this.border_reload_msg.Visibility = Visibility.Visible;
            this.btn_query.IsEnabled = false;
            MainContent.GetMCDRM(true);
        }
    }
}
