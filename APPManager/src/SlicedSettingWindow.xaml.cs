/*
 * Keeps one window instance that is hidden instead of destroyed: the system close, the template's
 * close button and the Escape key all call Hide, so the window can be shown again. The constructor
 * turns on software rendering, takes the main window's icon if that window is loaded, and switches
 * to the BlackWindow style under the dark theme. It then connects the close button and the
 * title-bar drag.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager
{
    /// <summary>
    /// SlicedSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SlicedSettingWindow : Window
    {
        public SlicedSettingWindow()
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this); //設定 RenderMode 為 SoftwareOnly
            if (Prop.MainWindow.IsLoaded)
                this.Icon = Prop.MainWindow.Icon;   //icon設定跟Main相同

            if (MainContent.AppExtendedResources == "Dark")
                this.Style = Func.GetResource("BlackWindow") as Style;

            // Wires the template parts now; if a part is not found, the null checks in
            // OnApplyTemplate skip that handler.
            OnApplyTemplate();
            this.Closing += SlicedSettingWindow_Closing;
        }

        private void SlicedSettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            // Cancelling the close keeps the window alive; a closed WPF window cannot be shown
            // again.
            e.Cancel = true;
        }
        public override void OnApplyTemplate()
        {
            // The parts are looked up by name in the window's template, and the as-casts give null
            // when a part is missing or of another type.
            Button btn = this.GetTemplateChild("PART_Close") as Button;
            if (btn != null)
            {
                btn.Click += new RoutedEventHandler(btn_close_Click);
            }
            Border bdr = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr != null)
            {
                bdr.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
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
                // DragMove throws when the left button is not down; the exception is logged rather
                // than rethrown.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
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
