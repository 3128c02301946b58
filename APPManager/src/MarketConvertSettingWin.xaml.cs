/*
 * Hosts the settings control MainContent.marketConvertSetting in a window that is hidden rather
 * than closed, so the same window and its control can be shown again. The close button, the Escape
 * key and a normal close request all end in Hide.
 */
using I4Framework;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager
{
    /// <summary>
    /// MarketConvertSettingWin.xaml 的互動邏輯
    /// </summary>
    public partial class MarketConvertSettingWin : Window
    {
        public MarketConvertSettingWin()
        {
            InitializeComponent();

            APPManager.Common.SetRenderModeSoftwareOnly(this);

            // The main window's icon is copied only if that window has already loaded.
            if (Prop.MainWindow.IsLoaded)
            {
                this.Icon = Prop.MainWindow.Icon;
            }

            // The control belongs to MainContent and is placed here, not created by this window.
            this.border.Child = MainContent.marketConvertSetting;

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }

            OnApplyTemplate();
            this.Closing += MarketConvertSettingWin_Closing;
            // When Common.IsTW holds, the window sizes its height to the content but never below
            // 300.
            if (Common.IsTW)
            {
                this.MinHeight = 300;
                this.SizeToContent = SizeToContent.Height;
            }
        }

        /// <summary>
        /// Cancelling the close keeps the window object usable for a later Show; the window is only
        /// hidden.
        /// </summary>
        private void MarketConvertSettingWin_Closing(object sender, CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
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
            this.Hide();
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

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Hide();
            }
        }
    }
}
