/*
 * A small dialog that reads a time from its timePicker control and exposes it through DateTime.
 * DateTime is set only on the confirm path, which also sets DialogResult to true.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace M2UIControl.Views
{
    /// <summary>
    /// 跳到指定時間用的視窗 (TimelineChartView.OnOpenTimePickerWindow)
    /// </summary>
    internal partial class TimePickerWindow : Window
    {
        public DateTime DateTime { get; private set; }

        public TimePickerWindow()
        {
            InitializeComponent();
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove throws unless the left button is pressed, so this check makes moves without
            // the button do nothing.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // An unreadable time keeps the window open.
            if (timePicker.TryGetTime(out var time))
            {
                DateTime = time;
                DialogResult = true;
            }
            else
            {
                MessageBox.Show("Time error");
            }
        }
    }
}
