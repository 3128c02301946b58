/*
 * Row of toggle buttons that choose a time-span preset and keep KType and Interval in step with
 * it. Setting TimeSpanType, in code or by checking a button, checks the matching button and writes
 * that preset's KType and Interval. Any other real change to KType or Interval checks the None
 * button instead. _applyingPreset separates the two paths, and LabelToggleButton_PropertyChanged
 * turns each button's Tag into TimeSpanType.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TechnologyChart.DataStruct;

namespace TechnologyChart.Controls
{
    /// <summary>
    /// TimeSpanControl.xaml 的交互逻辑
    /// </summary>
    public partial class TimeSpanControl : StackPanel
    {
        /// <summary>
        /// True only while a preset is being applied. Example: choosing D5 sets Interval to 5.
        /// Without the flag, that change would run DependencyPropertyValueChanged and check None
        /// right after D5.
        /// </summary>
        private bool _applyingPreset;
        /// <summary>
        /// Setting TimeSpanType checks its button and applies that preset's KType and Interval. Any
        /// other real change to KType or Interval checks the None button instead.
        /// </summary>
        public static DependencyProperty TimeSpanTypeProperty = DependencyProperty.Register("TimeSpanType", typeof(TimeSpanTypeEnum), typeof(TimeSpanControl), new PropertyMetadata(TimeSpanTypeEnum.None, TimeSpanTypeValueChanged));
        /// <summary>
        /// The defaults, Minutes and 1, are the same values the D1 preset writes.
        /// </summary>
        public static DependencyProperty KTypeProperty = DependencyProperty.Register("KType", typeof(KTypeEnum), typeof(TimeSpanControl), new PropertyMetadata(KTypeEnum.Minutes, DependencyPropertyValueChanged));
        public static DependencyProperty IntervalProperty = DependencyProperty.Register("Interval", typeof(int), typeof(TimeSpanControl), new PropertyMetadata(1, DependencyPropertyValueChanged));

        private static void TimeSpanTypeValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeSpanControl control = d as TimeSpanControl;
            TimeSpanTypeEnum timeSpanTypeEnum = (TimeSpanTypeEnum)e.NewValue;
            // The new value is applied with its button checked.
            control.SetTimeSpanTypeEnumChanged(timeSpanTypeEnum, true);
        }

        /// <summary>
        /// <see cref="TimeSpanTypeEnum"/> 时间跨度类型
        /// </summary>
        public TimeSpanTypeEnum TimeSpanType
        {
            get => (TimeSpanTypeEnum)GetValue(TimeSpanTypeProperty);
            set
            {
                // The wrapper skips equal values. WPF raises no change callback for an unchanged
                // value anyway, and bindings call SetValue directly, bypassing this check.
                if (TimeSpanType == value)
                {
                    return;
                }
                SetValue(TimeSpanTypeProperty, value);
            }
        }

        private static void DependencyPropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Boxed values are compared with Equals, so a write of the same value is ignored, and
            // writes made while a preset is applied are skipped.
            if (!e.OldValue.Equals(e.NewValue) && !((TimeSpanControl)d)._applyingPreset)
            {
                var control = d as TimeSpanControl;
                // Only the None button is checked here; the TimeSpanType property is not written.
                control.SetTimeSpanTypeEnumChanged(TimeSpanTypeEnum.None, true);
            }
        }
        /// <summary>
        /// <see cref="KTypeEnum"/> K线类型
        /// </summary>
        public KTypeEnum KType
        {
            get => (KTypeEnum)GetValue(KTypeProperty);
            set
            {
                if (KType == value)
                {
                    return;
                }
                SetValue(KTypeProperty, value);
            }
        }
        /// <summary>
        /// K线时间间隔
        /// </summary>
        public int Interval
        {
            get => (int)GetValue(IntervalProperty);
            set
            {
                if (Interval == value)
                {
                    return;
                }
                SetValue(IntervalProperty, value);
            }
        }

        /// <summary>
        /// Each preset checks its button and writes its pair. M1 gives Minutes and 30, M3 and M6
        /// both give Minutes and 60, and YTD, Y1 and Y5 all give Days and 1. None only checks its
        /// button. The flag is cleared after the switch.
        /// </summary>
        private void SetTimeSpanTypeEnumChanged(TimeSpanTypeEnum timeSpanType, bool isChecked)
        {
            _applyingPreset = true;
            switch (timeSpanType)
            {
                case TimeSpanTypeEnum.None:
                    PART_None.IsChecked = isChecked;
                    break;
                case TimeSpanTypeEnum.D1:
                    PART_1D.IsChecked = isChecked;
                    KType = KTypeEnum.Minutes;
                    Interval = 1;
                    break;
                case TimeSpanTypeEnum.D5:
                    PART_5D.IsChecked = isChecked;
                    KType = KTypeEnum.Minutes;
                    Interval = 5;
                    break;
                case TimeSpanTypeEnum.M1:
                    PART_1M.IsChecked = isChecked;
                    KType = KTypeEnum.Minutes;
                    Interval = 30;
                    break;
                case TimeSpanTypeEnum.M3:
                    PART_3M.IsChecked = isChecked;
                    KType = KTypeEnum.Minutes;
                    Interval = 60;
                    break;
                case TimeSpanTypeEnum.M6:
                    PART_6M.IsChecked = isChecked;
                    KType = KTypeEnum.Minutes;
                    Interval = 60;
                    break;
                case TimeSpanTypeEnum.YTD:
                    PART_YTD.IsChecked = isChecked;
                    KType = KTypeEnum.Days;
                    Interval = 1;
                    break;
                case TimeSpanTypeEnum.Y1:
                    PART_1Y.IsChecked = isChecked;
                    KType = KTypeEnum.Days;
                    Interval = 1;
                    break;
                case TimeSpanTypeEnum.Y5:
                    PART_5Y.IsChecked = isChecked;
                    KType = KTypeEnum.Days;
                    Interval = 1;
                    break;
                default:
                    break;
            }
            _applyingPreset = false;
        }

        public TimeSpanControl()
        {
            InitializeComponent();
        }

        private void LabelToggleButton_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to IsChecked are handled; other property notifications from the buttons
            // are ignored.
            if (e.PropertyName == LabelToggleButton.IsCheckedProperty.Name)
            {
                if (sender is LabelToggleButton labelToggleButton)
                {
                    if (labelToggleButton.IsChecked)
                    {
                        // The button's Tag must hold a TimeSpanTypeEnum, or the unboxing cast
                        // throws.
                        TimeSpanType = (TimeSpanTypeEnum)labelToggleButton.Tag;
                    }
                    else if ((TimeSpanTypeEnum)labelToggleButton.Tag == TimeSpanType)
                    {
                        // Unchecking the button of the current preset returns to None. Unchecking
                        // any other button leaves TimeSpanType as it is.
                        TimeSpanType = TimeSpanTypeEnum.None;
                    }
                }
            }
        }
    }
}
