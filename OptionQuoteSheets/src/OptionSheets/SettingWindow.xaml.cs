/*
 * Settings window for one main control, with a navigation button for each settings page and a
 * content area that shows the chosen page. Page controls are created on first use and cached on
 * the main control, so reopening the window reuses the same GeneralSetting or AlertSetting
 * instance along with its state. Closing the window clears the main control's settingWin
 * reference. The title gets the selected class type's name appended when one exists. The dark
 * theme swaps the window style and both panel backgrounds.
 */
using I4Framework;
using Puzzle.Predefine.Domains;
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using OptionSheets.Views;

namespace OptionSheets
{
    /// <summary>
    /// SettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SettingWindow : Window
    {
        public MainControl MainControl { get; set; }
        public SettingWindow(MainControl mainControl)
        {
            this.MainControl = mainControl;
            InitializeComponent();

            Icon = Application.Current.MainWindow.Icon;
            this.OnApplyTemplate();

            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
                // The left panel gets a fixed grey, while the right panel takes the theme's
                // MainPageBG brush.
                grid_left.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#454545"));
                grid_right.Background = Func.GetResource("MainPageBG") as SolidColorBrush;
            }
            Closed += SettingWindow_Closed;

            Title = Func.GetResource("OptionSheets.SettingWindow.k00", "").ToString()
                + (MainControl.m_classTypeInfo == null ? "" : " - " + MainControl.m_classTypeInfo.Name);
        }

        private void SettingWindow_Closed(object sender, EventArgs e)
        {
            // Runs on every close, including closes from the templated close button.
            MainControl.settingWin = null;
        }

        public override void OnApplyTemplate()
        {
            Button CloseBtn = this.GetTemplateChild("PART_Close") as Button;
            if (CloseBtn != null)
            {
                CloseBtn.Click += btn_close_Click;
            }

            Border Titlebar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (Titlebar != null)
            {
                Titlebar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left mouse button is not down; that exception is
                // logged.
                DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.WARN, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_setting1_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(1);
        }
        private void btn_setting2_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(2);
        }
        private void btn_setting3_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(3);
        }


        /// <summary>
        /// All three navigation buttons are first reset to the normal style. The matching case then
        /// marks only its own button as selected, so after page 1 or 2 exactly one button is
        /// highlighted.
        /// </summary>
        public void ShowPage(int page)
        {
            try
            {
                btn_setting1.Style = Func.GetResource("APPM.SystemSettingItem") as Style;
                btn_setting2.Style = Func.GetResource("APPM.SystemSettingItem") as Style;
                btn_setting3.Style = Func.GetResource("APPM.SystemSettingItem") as Style;
                switch (page)
                {
                    case 1:
                        // Created once and stored on the main control, so later visits and later
                        // windows show the same instance.
                        if (MainControl.generalSetting == null)
                        {
                            MainControl.generalSetting = new GeneralSetting(MainControl);
                        }
                        Context.Content = MainControl.generalSetting;
                        btn_setting1.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                        break;
                    case 2:
                        // Cached the same way as the general page, with the main control passed
                        // in.
                        if (MainControl.alertSetting == null)
                        {
                            MainControl.alertSetting = new AlertSetting(MainControl);
                        }
                        Context.Content = MainControl.alertSetting;
                        btn_setting2.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                        break;
                    


                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.WARN, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


    }
}
