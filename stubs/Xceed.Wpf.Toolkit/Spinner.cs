// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit): ButtonSpinner, a content with up/down buttons that
// raises Spin.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public enum SpinDirection
    {
        Increase,
        Decrease
    }

    public class SpinEventArgs : RoutedEventArgs
    {
        public SpinEventArgs(SpinDirection direction)
        {
            Direction = direction;
        }

        public SpinDirection Direction { get; }
    }

    /// <summary>A control that raises Spin when asked to step its content up or down.</summary>
    public abstract class Spinner : ContentControl
    {
        public event EventHandler<SpinEventArgs> Spin;

        /// <summary>
        /// Spin is raised for either direction every time. The toolkit's Spinner first checks it
        /// against its ValidSpinDirection, which this stub does not have.
        /// </summary>
        protected virtual void OnSpin(SpinEventArgs e) => Spin?.Invoke(this, e);
    }

    /// <summary>Shows its content beside an up and a down button; the buttons, the arrow keys and the wheel spin.</summary>
    [TemplatePart(Name = "PART_IncreaseButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_DecreaseButton", Type = typeof(ButtonBase))]
    public class ButtonSpinner : Spinner
    {
        public static readonly DependencyProperty ShowButtonSpinnerProperty = DependencyProperty.Register(
            "ShowButtonSpinner", typeof(bool), typeof(ButtonSpinner), new PropertyMetadata(true));

        private ButtonBase _increase;
        private ButtonBase _decrease;

        static ButtonSpinner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonSpinner), new FrameworkPropertyMetadata(typeof(ButtonSpinner)));
        }

        public bool ShowButtonSpinner
        {
            get => (bool)GetValue(ShowButtonSpinnerProperty);
            set => SetValue(ShowButtonSpinnerProperty, value);
        }

        public override void OnApplyTemplate()
        {
            if (_increase != null) _increase.Click -= OnIncreaseClick;
            if (_decrease != null) _decrease.Click -= OnDecreaseClick;
            base.OnApplyTemplate();
            _increase = GetTemplateChild("PART_IncreaseButton") as ButtonBase;
            _decrease = GetTemplateChild("PART_DecreaseButton") as ButtonBase;
            if (_increase != null) _increase.Click += OnIncreaseClick;
            if (_decrease != null) _decrease.Click += OnDecreaseClick;
        }

        private void OnIncreaseClick(object sender, RoutedEventArgs e) => OnSpin(new SpinEventArgs(SpinDirection.Increase));

        private void OnDecreaseClick(object sender, RoutedEventArgs e) => OnSpin(new SpinEventArgs(SpinDirection.Decrease));

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Handled) return;
            if (e.Key == Key.Up) { OnSpin(new SpinEventArgs(SpinDirection.Increase)); e.Handled = true; }
            else if (e.Key == Key.Down) { OnSpin(new SpinEventArgs(SpinDirection.Decrease)); e.Handled = true; }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e.Handled || !IsKeyboardFocusWithin || e.Delta == 0) return;
            OnSpin(new SpinEventArgs(e.Delta > 0 ? SpinDirection.Increase : SpinDirection.Decrease));
            e.Handled = true;
        }
    }
}
