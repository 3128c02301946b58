/*
 * Builds the startup window's title and logo in the constructor, and sets the dark-theme colours
 * once it has loaded. The title is the login-window title resource, or the app name when that is
 * empty, followed by the culture postfix. A "(SIM)" suffix is added when SessionType.ini says SIM,
 * and a DebugMode.txt file replaces the whole title. The logo is the configured
 * SplashScreen.AppLogo file if one is set, or else AppLogo.ico. In debug mode AppLogo2.ico, if
 * present, overrides both the logo and the window icon.
 */
using I4Framework;
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace APPManager
{
    /// <summary>
    /// StartupWindow.xaml 的互動邏輯
    /// </summary>
    public partial class StartupWindow : Window
    {
        public StartupWindow()
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this); //設定 RenderMode 為 SoftwareOnly
            this.Loaded += StartupWindow_Loaded;
            string sysname = (Func.GetResource("App.LoginWindowTitle", "") as object).ToString();
            if (sysname == "")
                sysname = (Func.GetResource("App.Name", "") as object).ToString();
            // The postfix is looked up under "Postfix." followed by the current culture, so each
            // culture can have its own suffix.
            sysname += Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture);
            // Any error while reading the session file is swallowed, which leaves the title
            // without the SIM suffix.
            try
            {
                string SessionType = "";
                string file = Prop.AppRootPath + "SessionType.ini";
                if (File.Exists(file))
                {
                    // Each nonblank line overwrites SessionType, so the last nonblank trimmed line
                    // wins; lines "LIVE", "", "SIM" give "SIM". A missing or blank file leaves it
                    // empty.
                    foreach (string rowString in File.ReadAllLines(file))
                    {
                        if (rowString.Trim() == "")
                        {
                            continue;
                        }
                        SessionType = rowString.Trim();
                    }
                }
                if (SessionType == "SIM")
                {
                    sysname += (Func.GetResource("TCoreLogin.k042", "(SIM)") as object).ToString();
                }
            }
            catch (Exception ex)
            {
            }
            if (File.Exists(Prop.AppRootPath + "DebugMode.txt") == true)
            {
                // Replaces the whole title built so far, including the postfix and the SIM suffix.
                sysname = Func.GetAppGlobalPermanentData("TCSystemName") + " (DebugMode)";
            }
            this.text_name.Text = sysname;
            string AppLogo = (Func.GetAppCommonProperty("SplashScreen.AppLogo", "") as object).ToString();
            // A configured logo takes precedence, and the AppLogo.ico branch then does not run, so
            // the window icon is left unchanged.
            if (AppLogo != "")
            {
                this.image_logo.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/" + AppLogo, System.Drawing.Imaging.ImageFormat.Png, true) as ImageSource;
            }
            //icon設定
            else if (File.Exists(Prop.AppDictionariesAPath + "Images/AppLogo.ico") == true)
            {
                string rpath = Prop.AppDictionariesRPath;
                // The existence check uses the absolute path, but the pack URI needs the path
                // relative to the site of origin.
                this.Icon = BitmapFrame.Create(new Uri("pack://siteoforigin:,,,/" + rpath + "Images/AppLogo.ico"));
                this.image_logo.Source = this.Icon;
            }
            // This is checked after the logo choice, so in debug mode AppLogo2.ico replaces even a
            // configured logo.
            if (File.Exists(Prop.AppRootPath + "DebugMode.txt") == true && File.Exists(Prop.AppDictionariesAPath + "Images/AppLogo2.ico") == true)
            {
                string rpath = Prop.AppDictionariesRPath;
                this.Icon = BitmapFrame.Create(new Uri("pack://siteoforigin:,,,/" + rpath + "Images/AppLogo2.ico"));
                this.image_logo.Source = this.Icon;
            }
        }

        private void StartupWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Dark-theme colours are applied in Loaded; a failure only logs and keeps the
                // default look.
                if (MainContent.AppExtendedResources == "Dark")
                {
                    this.border.BorderBrush = new BrushConverter().ConvertFromString("#575757") as System.Windows.Media.Brush;
                    this.border.Background = new BrushConverter().ConvertFromString("#2D2D30") as System.Windows.Media.Brush;
                    this.text_msg.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as System.Windows.Media.Brush;
                }
                return;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        public static ImageSource ToImageSource(System.Drawing.Icon icon)
        {
            // Int32Rect.Empty converts the whole icon, at its own size, through its native handle.
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
