/*
 * Shows a member's ID, expiry date and remaining days in a dialog, with a separate pair of values
 * for the advanced membership. The constructor receives all values, fills the text boxes and
 * expands one set of rows. It expands the advanced set when isAsp is true and expire_asp is
 * non-empty, otherwise the regular set when expire is non-empty. A pay button appears when either
 * of two permanent settings holds a value and opens the first one found, and once loaded the
 * window queues its own activation.
 */
using I4Framework;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace APPManager
{
    /// <summary>
    /// MemberExpireWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MemberExpireWindow : Window
    {
        public MemberExpireWindow(string id, string expire, int leftDay, string expire_asp, int leftDay_asp, bool isAsp = false)
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);
            this.OnApplyTemplate();

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }
            this.Loaded += MemberExpireWindow_Loaded;

            this.textBox_id.Text = id;
            this.textBox_expire.Text = expire;
            this.textBox_lefDay.Text = leftDay.ToString();
            this.textBox_expire_asp.Text = expire_asp;
            this.textBox_lefDay_asp.Text = leftDay_asp.ToString();

            // Rows are revealed by giving them Auto height with 10-unit spacers; when the chosen
            // expiry string is null or empty, those rows are left as they are.
            if (isAsp == true) //一般會員與advance會員 有不同的屬性要顯示
            {
                if (!string.IsNullOrEmpty(expire_asp))
                {
                    this.row_asp1.Height = new GridLength(1, GridUnitType.Auto);
                    this.row_asp2.Height = new GridLength(10);
                    this.row_asp3.Height = new GridLength(1, GridUnitType.Auto);
                    this.row_asp4.Height = new GridLength(10);
                }
            }
            else 
            {
                if (!string.IsNullOrEmpty(expire))
                {
                    this.row1.Height = new GridLength(1, GridUnitType.Auto);
                    this.row2.Height = new GridLength(10);
                    this.row3.Height = new GridLength(1, GridUnitType.Auto);
                    this.row4.Height = new GridLength(10);
                }
            }

            // The button is shown when MCMemberPayUrl or MemberPayUrl is non-empty, the same two
            // settings btn_open_Click checks in the same order; with neither, the button keeps its
            // default visibility.
            if (Func.GetAppGlobalPermanentData("MCMemberPayUrl", "", false) != "")
            {
                this.btn_open.Visibility = Visibility.Visible;
            }
            else if (Func.GetAppGlobalPermanentData("MemberPayUrl", "", false) != "")
            {
                this.btn_open.Visibility = Visibility.Visible;
            }

            // Labels for the advanced rows are looked up by resource key, with Chinese default
            // text passed as the second argument.
            this.txt_asp1.Text = Func.GetResource("MemberExpireWindow.k031", "剩餘天數(高级)").ToString();
            this.txt_asp2.Text = Func.GetResource("MemberExpireWindow.k041", "到期日(高级)").ToString();
        }

        private void MemberExpireWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Activation is queued at Normal priority so it runs after the Loaded handling
                // returns; failures in both the queued call and the queuing are logged instead of
                // thrown.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()
                {
                    try
                    {
                        this.Activate();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                });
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
        /// MCMemberPayUrl takes precedence, and MemberPayUrl is tried only when the first is empty.
        /// Process.Start launches the string as given, and any failure is logged.
        /// </summary>
        private void btn_open_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string setting = Func.GetAppGlobalPermanentData("MCMemberPayUrl", "", false);
                if (setting != "")
                {
                    Process.Start(new ProcessStartInfo(setting));
                    return;
                }   

                setting = Func.GetAppGlobalPermanentData("MemberPayUrl", "", false);
                if (setting != "")
                {
                    Process.Start(new ProcessStartInfo(setting));
                }   
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
