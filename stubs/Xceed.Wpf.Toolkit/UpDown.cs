// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit): the up-down inputs. Value stays within
// Minimum/Maximum, a spin steps it by Increment, and Text shows it in FormatString.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>An input holding a Value of type T, typed as Text and stepped by a ButtonSpinner.</summary>
    [TemplatePart(Name = "PART_Spinner", Type = typeof(Spinner))]
    public abstract class UpDownBase<T> : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, OnCoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(T), typeof(UpDownBase<T>), new PropertyMetadata(default(T), OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(T), typeof(UpDownBase<T>), new PropertyMetadata(default(T), OnRangeChanged));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        public static readonly DependencyProperty ShowButtonSpinnerProperty = DependencyProperty.Register(
            "ShowButtonSpinner", typeof(bool), typeof(UpDownBase<T>), new PropertyMetadata(true));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        private Spinner _spinner;
        private bool _syncing;

        protected UpDownBase(T minimum, T maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        public T Value
        {
            get => (T)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public T Minimum
        {
            get => (T)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public T Maximum
        {
            get => (T)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool ShowButtonSpinner
        {
            get => (bool)GetValue(ShowButtonSpinnerProperty);
            set => SetValue(ShowButtonSpinnerProperty, value);
        }

        /// <summary>The value one step up or down from the current one (before clamping).</summary>
        protected abstract T Step(T current, SpinDirection direction);

        protected abstract bool TryParse(string text, out T value);

        protected abstract string FormatValue(T value);

        public override void OnApplyTemplate()
        {
            if (_spinner != null) _spinner.Spin -= OnSpinnerSpin;
            base.OnApplyTemplate();
            _spinner = GetTemplateChild("PART_Spinner") as Spinner;
            if (_spinner != null) _spinner.Spin += OnSpinnerSpin;
        }

        private void OnSpinnerSpin(object sender, SpinEventArgs e)
        {
            // Only IsEnabled gates a spin here. The toolkit's UpDownBase also skips the step when
            // AllowSpin is false or IsReadOnly is true, and this stub has neither property.
            if (IsEnabled) Value = Step(Value, e.Direction);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            if (!IsKeyboardFocusWithin) SyncText();
        }

        /// <summary>Refreshes Text from Value.</summary>
        protected void SyncText()
        {
            _syncing = true;
            try { Text = FormatValue(Value); }
            finally { _syncing = false; }
        }

        private static object OnCoerceValue(DependencyObject d, object baseValue)
        {
            var upDown = (UpDownBase<T>)d;
            if (baseValue == null) return null;
            var comparer = Comparer<T>.Default;
            T value = (T)baseValue;
            if (upDown.Minimum != null && comparer.Compare(value, upDown.Minimum) < 0) return upDown.Minimum;
            if (upDown.Maximum != null && comparer.Compare(value, upDown.Maximum) > 0) return upDown.Maximum;
            return value;
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var upDown = (UpDownBase<T>)d;
            if (!upDown._syncing) upDown.SyncText();
            upDown.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var upDown = (UpDownBase<T>)d;
            if (upDown._syncing) return;
            string text = (string)e.NewValue;
            T value;
            if (string.IsNullOrWhiteSpace(text)) value = default(T);
            else if (!upDown.TryParse(text.Trim(), out value)) return;
            upDown._syncing = true;
            try { upDown.Value = value; }
            finally { upDown._syncing = false; }
        }
    }

    /// <summary>An up-down over a number: steps by Increment and shows Value in FormatString.</summary>
    public abstract class NumericUpDown<T> : UpDownBase<T>
    {
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            "Increment", typeof(T), typeof(NumericUpDown<T>), new PropertyMetadata(default(T)));

        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register(
            "FormatString", typeof(string), typeof(NumericUpDown<T>), new PropertyMetadata(string.Empty, OnFormatStringChanged));

        protected NumericUpDown(T minimum, T maximum, T increment) : base(minimum, maximum)
        {
            Increment = increment;
        }

        public T Increment
        {
            get => (T)GetValue(IncrementProperty);
            set => SetValue(IncrementProperty, value);
        }

        public string FormatString
        {
            get => (string)GetValue(FormatStringProperty);
            set => SetValue(FormatStringProperty, value);
        }

        protected override string FormatValue(T value)
        {
            if (value == null) return string.Empty;
            return ((IFormattable)value).ToString(FormatString, CultureInfo.CurrentCulture);
        }

        private static void OnFormatStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumericUpDown<T>)d).SyncText();
        }
    }

    public class IntegerUpDown : NumericUpDown<int?>
    {
        static IntegerUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IntegerUpDown), new FrameworkPropertyMetadata(typeof(IntegerUpDown)));
        }

        public IntegerUpDown() : base(int.MinValue, int.MaxValue, 1) { }

        protected override int? Step(int? current, SpinDirection direction)
        {
            long next = (long)(current ?? 0) + (direction == SpinDirection.Increase ? 1L : -1L) * (Increment ?? 1);
            return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, next));
        }

        protected override bool TryParse(string text, out int? value)
        {
            bool ok = int.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out int parsed);
            value = parsed;
            return ok;
        }
    }

    public class DecimalUpDown : NumericUpDown<decimal?>
    {
        static DecimalUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DecimalUpDown), new FrameworkPropertyMetadata(typeof(DecimalUpDown)));
        }

        public DecimalUpDown() : base(decimal.MinValue, decimal.MaxValue, 1m) { }

        protected override decimal? Step(decimal? current, SpinDirection direction)
        {
            decimal step = (direction == SpinDirection.Increase ? 1m : -1m) * (Increment ?? 1m);
            decimal start = current ?? 0m;
            if (step > 0 && start > decimal.MaxValue - step) return decimal.MaxValue;
            if (step < 0 && start < decimal.MinValue - step) return decimal.MinValue;
            return start + step;
        }

        protected override bool TryParse(string text, out decimal? value)
        {
            bool ok = decimal.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out decimal parsed);
            value = parsed;
            return ok;
        }
    }

    public class DoubleUpDown : NumericUpDown<double?>
    {
        static DoubleUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DoubleUpDown), new FrameworkPropertyMetadata(typeof(DoubleUpDown)));
        }

        public DoubleUpDown() : base(double.MinValue, double.MaxValue, 1d) { }

        protected override double? Step(double? current, SpinDirection direction)
            => (current ?? 0d) + (direction == SpinDirection.Increase ? 1d : -1d) * (Increment ?? 1d);

        protected override bool TryParse(string text, out double? value)
        {
            bool ok = double.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out double parsed);
            value = parsed;
            return ok;
        }
    }

    public enum DateTimeFormat
    {
        FullDateTime,
        LongDate,
        LongTime,
        MonthDay,
        RFC1123,
        ShortDate,
        ShortTime,
        SortableDateTime,
        UniversalSortableDateTime,
        YearMonth,
        Custom
    }

    /// <summary>A time input: Value shown in Format (FormatString when Custom); a spin steps one minute.</summary>
    public class TimePicker : UpDownBase<DateTime?>
    {
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register(
            "Format", typeof(DateTimeFormat), typeof(TimePicker), new PropertyMetadata(DateTimeFormat.ShortTime, OnFormatChanged));

        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register(
            "FormatString", typeof(string), typeof(TimePicker), new PropertyMetadata(null, OnFormatChanged));

        static TimePicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimePicker), new FrameworkPropertyMetadata(typeof(TimePicker)));
        }

        /// <summary>
        /// Unlike the toolkit's TimePicker, there is no drop-down list of times here: no IsOpen,
        /// StartTime, EndTime or TimeInterval. The value can only be typed or spun.
        /// </summary>
        public TimePicker() : base(null, null) { }

        public DateTimeFormat Format
        {
            get => (DateTimeFormat)GetValue(FormatProperty);
            set => SetValue(FormatProperty, value);
        }

        public string FormatString
        {
            get => (string)GetValue(FormatStringProperty);
            set => SetValue(FormatStringProperty, value);
        }

        private string Pattern
        {
            get
            {
                switch (Format)
                {
                    case DateTimeFormat.FullDateTime: return "F";
                    case DateTimeFormat.LongDate: return "D";
                    case DateTimeFormat.LongTime: return "T";
                    case DateTimeFormat.MonthDay: return "M";
                    case DateTimeFormat.RFC1123: return "R";
                    case DateTimeFormat.ShortDate: return "d";
                    case DateTimeFormat.SortableDateTime: return "s";
                    case DateTimeFormat.UniversalSortableDateTime: return "u";
                    case DateTimeFormat.YearMonth: return "Y";
                    case DateTimeFormat.Custom: return string.IsNullOrEmpty(FormatString) ? "t" : FormatString;
                    default: return "t";
                }
            }
        }

        /// <summary>
        /// A spin always moves the value by one minute, starting from midnight today when it is
        /// empty. The toolkit's TimePicker instead steps whichever part of the time the caret is
        /// in, such as the hour or the minute.
        /// </summary>
        protected override DateTime? Step(DateTime? current, SpinDirection direction)
            => (current ?? DateTime.Today).AddMinutes(direction == SpinDirection.Increase ? 1 : -1);

        protected override string FormatValue(DateTime? value)
            => value?.ToString(Pattern, CultureInfo.CurrentCulture) ?? string.Empty;

        protected override bool TryParse(string text, out DateTime? value)
        {
            DateTime day = (Value ?? DateTime.Today).Date;
            bool ok = DateTime.TryParseExact(text, Pattern, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime parsed)
                || DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out parsed);
            value = ok ? (IsTimeOnly ? day + parsed.TimeOfDay : parsed) : (DateTime?)null;
            return ok;
        }

        private bool IsTimeOnly => Format == DateTimeFormat.ShortTime || Format == DateTimeFormat.LongTime || Format == DateTimeFormat.Custom;

        private static void OnFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimePicker)d).SyncText();
        }
    }
}
