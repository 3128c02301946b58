// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit): ColorPicker, a drop-down of colour swatches.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>A named colour offered by a ColorPicker.</summary>
    public class ColorItem
    {
        public ColorItem(Color? color, string name)
        {
            Color = color;
            Name = name;
        }

        public Color? Color { get; set; }

        public string Name { get; set; }
    }

    /// <summary>Shows SelectedColor; its drop-down lists AvailableColors and StandardColors, and a click on one selects it.</summary>
    public class ColorPicker : Control
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly DependencyProperty AvailableColorsProperty = DependencyProperty.Register(
            "AvailableColors", typeof(ObservableCollection<ColorItem>), typeof(ColorPicker), new PropertyMetadata(null));

        public static readonly DependencyProperty StandardColorsProperty = DependencyProperty.Register(
            "StandardColors", typeof(ObservableCollection<ColorItem>), typeof(ColorPicker), new PropertyMetadata(null));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            "IsOpen", typeof(bool), typeof(ColorPicker), new PropertyMetadata(false));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorPicker));

        static ColorPicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));
        }

        public ColorPicker()
        {
            // Both lists start empty and stay so until the caller fills them, unlike the toolkit's
            // ColorPicker, which fills AvailableColors and StandardColors with its own sets of
            // colours.
            AvailableColors = new ObservableCollection<ColorItem>();
            StandardColors = new ObservableCollection<ColorItem>();
            AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnSwatchClicked), true);
        }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add => AddHandler(SelectedColorChangedEvent, value);
            remove => RemoveHandler(SelectedColorChangedEvent, value);
        }

        public Color? SelectedColor
        {
            get => (Color?)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public ObservableCollection<ColorItem> AvailableColors
        {
            get => (ObservableCollection<ColorItem>)GetValue(AvailableColorsProperty);
            set => SetValue(AvailableColorsProperty, value);
        }

        public ObservableCollection<ColorItem> StandardColors
        {
            get => (ObservableCollection<ColorItem>)GetValue(StandardColorsProperty);
            set => SetValue(StandardColorsProperty, value);
        }

        /// <summary>Whether the drop-down of swatches is open.</summary>
        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        private void OnSwatchClicked(object sender, MouseButtonEventArgs e)
        {
            if ((e.OriginalSource as FrameworkElement)?.DataContext is ColorItem item && item.Color.HasValue)
            {
                SelectedColor = item.Color;
                IsOpen = false;
            }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)d).RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, (Color?)e.NewValue, SelectedColorChangedEvent));
        }
    }
}
