/*
 * Modal date-time picker that keeps the last entered time and input mode in static properties
 * shared by every instance, so the next window reopens with them. Confirm exposes a valid time
 * through DateTime with a true result. Cancel and a mouse-up on the grid store any valid time but
 * close with false.
 */
using System;
using System.Windows;
using System.Windows.Input;
using M2TimePicker;

namespace VolatilityTrend2.Views
{
    /// <summary>
    /// TimePickerWindow.xaml 的互動邏輯
    /// </summary>
    public partial class TimePickerWindow : Window
    {
        public DateTime DateTime { get; private set; }
        /// <summary>
        /// A default value means no time has been stored yet, and the Loaded handler then leaves
        /// the picker as it is.
        /// </summary>
        public static DateTime HoldTime { get; private set; }
        public static TimeInputType HoldTimeInputType { get; private set; } = TimeInputType.NumPad;

        public TimePickerWindow()
        {
            this.InitializeComponent();
            this.Loaded += this.TimePickerWindow_Loaded;
            this.timePicker.WeekendEnabled = false;
        }

        private void TimePickerWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Restoring happens in Loaded, after the picker has been built.
            if (TimePickerWindow.HoldTime != default) this.timePicker.SetDateTime(TimePickerWindow.HoldTime);
            this.timePicker.TimeInputType = TimePickerWindow.HoldTimeInputType;
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // A valid entry is remembered even on cancel, so reopening the window shows it again.
            if (this.timePicker.TryGetTime(out var time))
                TimePickerWindow.HoldTime = time;
            TimePickerWindow.HoldTimeInputType = this.timePicker.TimeInputType;
            this.DialogResult = false;
            this.Close();
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            if (this.timePicker.TryGetTime(out var time))
            {
                TimePickerWindow.HoldTime = time;
                this.DateTime = time;
                TimePickerWindow.HoldTimeInputType = this.timePicker.TimeInputType;
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                // An invalid time shows a localized message and keeps the window open with no
                // result set.
                MessageBox.Show(VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.TimeError"));
            }
        }

        private void Grid_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Same as cancel: any valid time and the input mode are kept, and the window closes
            // with false.
            if (this.timePicker.TryGetTime(out var time))
                TimePickerWindow.HoldTime = time;
            TimePickerWindow.HoldTimeInputType = this.timePicker.TimeInputType;
            this.DialogResult = false;
            this.Close();
        }
    }
}
