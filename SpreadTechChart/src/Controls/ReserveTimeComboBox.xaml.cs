/*
 * Edits a time of day shown in 12-hour form: Hour, Minute, Second and AMPM are all derived from
 * the Time dependency property. Arrow buttons pass their Tag ("Hour", "Minute" or "AMPM") to
 * UpdateTime, which steps that field by one. It then rolls the value back onto its own date and
 * shifts it by whole days so that it ends up later than now, by at most one day.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Runtime.CompilerServices;

namespace SpreadTechChart.Controls
{
    /// <summary>
    /// ReserveTimeComboBox.xaml 的互動邏輯
    /// </summary>
    public partial class ReserveTimeComboBox : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Converts the 0–23 hour to 12-hour form: 0 gives 12, 12 gives 12, and 13 gives 1.
        /// </summary>
        public int Hour
        {
            get
            {
                if (Time.Hour == 0) return 12;
                if (Time.Hour <= 12) return Time.Hour;
                return Time.Hour - 12;
            }
        }

        public int Minute => Time.Minute;

        public int Second => Time.Second;

        public string AMPM
        {
            get
            {
                if (Time.Hour < 12) return "AM";
                return "PM";
            }
        }

        public DateTime Time
        {
            get { return (DateTime) GetValue(TimeProperty); }
            set
            {
                // Change notifications for the derived properties are raised only through this
                // wrapper. Writes made straight to TimeProperty, for example by a binding, skip
                // them.
                SetValue(TimeProperty, value);
                OnPropertyChanged(nameof(Hour));
                OnPropertyChanged(nameof(Minute));
                OnPropertyChanged(nameof(Second));
                OnPropertyChanged(nameof(AMPM));
            }
        }

        public static readonly DependencyProperty TimeProperty =
            DependencyProperty.Register(nameof(Time), typeof(DateTime), typeof(ReserveTimeComboBox), new PropertyMetadata(DateTime.Now));

        public event PropertyChangedEventHandler PropertyChanged;

        public ReserveTimeComboBox()
        {
            InitializeComponent();
        }

        private void UpArrow_Button_Click(object sender, RoutedEventArgs e)
        {
            var type = (sender as Control).Tag.ToString();
            UpdateTime(type, true);
        }

        private void DownArrow_Button_Click(object sender, RoutedEventArgs e)
        {
            var type = (sender as Control).Tag.ToString();
            UpdateTime(type, false);
        }

        private void UpdateTime(string type, bool isAdd = true)
        {
            var symbol = isAdd ? 1 : -1;
            var oldAMPM = AMPM;
            var oldTime = Time;
            switch (type)
            {
                // Keeps the hour inside the same half of the day. For example, 11:30 AM plus 1
                // gives 12:30 PM; AMPM changed, so 12 hours are added, giving 00:30 the next day,
                // which the date step below pulls back. The result shows as 12 AM. Going down from
                // 12 AM works the same way and gives 11 AM.
                case nameof(Hour):
                    Time = Time.AddHours(symbol);
                    if (AMPM != oldAMPM)
                        Time = Time.AddHours(12);
                    break;
                case nameof(Minute):
                    Time = Time.AddMinutes(symbol);
                    // Keeps the minute inside the same hour. For example, 10:59 plus 1 minute
                    // gives 11:00; the hour differs, so adding (10 − 11) hours gives 10:00.
                    if (Time.Hour != oldTime.Hour)
                        Time = Time.AddHours(oldTime.Hour - Time.Hour);
                    break;
                case nameof(AMPM):
                    Time = Time.AddHours(12 * symbol);
                    break;
            }

            // Undoes any day crossing from the steps above, so the date stays the date Time had
            // before this call.
            if (Time.Date != oldTime.Date)
                Time = Time.AddDays((oldTime.Date - Time.Date).Days);

            // These two checks run in this order so the result lands after now, within one day.
            // For example, with now at Mon 14:00, Mon 09:00 becomes Tue 09:00, and Tue 16:00
            // becomes Mon 16:00.
            if (Time > DateTime.Now)
                Time = Time.AddDays(-1);

            if (Time < DateTime.Now)
                Time = Time.AddDays(1);
        }

        void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private void ClosePopupButton_Click(object sender, RoutedEventArgs e)
        {
            toggleButton.IsChecked = false;
        }
    }
}
