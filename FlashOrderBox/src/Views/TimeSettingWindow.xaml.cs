/*
 * Shows a modal dialog for setting the scheduled order start and end times, with its title,
 * checkbox and button text taken from resource lookups. OK returns true through DialogResult.
 * Cancel, the template close button and the Escape key all return false. The window is owned by
 * the application's main window and can be dragged by its template title bar.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;
using I4Framework;
using static I4Framework.Define;
using Xceed.Wpf.Toolkit;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// TimeSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class TimeSettingWindow : Window
    {
        public TimeSettingWindow()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            // Hooks the template's close button and title bar. Unlike the spread confirmation
            // dialog, errors here are not caught.
            this.OnApplyTemplate();
            this.Title = Func.GetResource("FlashOrderBox.OrderTime", "预约下单时间").ToString();
            checkBox_startTime.Content = Func.GetResource("FlashOrderBox.StartTime", "开始时间").ToString();
            checkBox_endTime.Content = Func.GetResource("FlashOrderBox.EndTime", "结束时间").ToString();
            btn_ok.Content = Func.GetResource("FlashOrderBox.OK", "确定").ToString();
            btn_cancel.Content = Func.GetResource("FlashOrderBox.Cancel", "取消").ToString();
            // The dark window style is used only when the order box view's shared resource setting
            // is "Dark".
            if (FlashOrderBoxView.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        public override void OnApplyTemplate()
        {
            if (this.GetTemplateChild("PART_Close") is Button btnCancel)
            {
                btnCancel.Click += new RoutedEventHandler(btn_close_Click);
            }
            if (this.GetTemplateChild("PART_TITLEBAR") is Border controlBar)
            {
                controlBar.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws when the left mouse button is not down; the error is logged instead
            // of stopping the dialog.
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the dialog as a cancel, the same result as the Cancel button.
            if (e.Key == Key.Escape)
            {
                this.DialogResult = false;
            }
        }
    }
}
