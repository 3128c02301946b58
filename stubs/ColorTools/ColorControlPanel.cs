// Stand-in for ColorTools' ColorControlPanel, an outside colour-picker panel whose source was built into the
// ColorDialog assembly (018_ColorDialog's XAML names clr-namespace:ColorTools with no assembly): this file is
// compiled into that project. Red, green, blue and alpha sliders edit SelectedColorBrush beside the initial colour,
// and a slider sets the line thickness.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ColorTools
{
    public class ColorControlPanel : UserControl
    {
        private readonly Slider _red = ChannelSlider();
        private readonly Slider _green = ChannelSlider();
        private readonly Slider _blue = ChannelSlider();
        private readonly Slider _alpha = ChannelSlider();
        private readonly Slider _thickness = new Slider { Minimum = 1, Maximum = 10, IsSnapToTickEnabled = true, TickFrequency = 1, Width = 160 };
        private bool _updating;

        public ColorControlPanel()
        {
            InitialColorBrush = new SolidColorBrush(Colors.Black);
            SelectedColorBrush = new SolidColorBrush(Colors.Black);
            SelectedColorBrush.Changed += (s, e) => ShowColor(SelectedColorBrush.Color);
            _thickness.Value = 1;

            var preview = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 5) };
            preview.Children.Add(new Rectangle { Width = 40, Height = 24, Fill = InitialColorBrush, Stroke = Brushes.Gray });
            preview.Children.Add(new Rectangle { Width = 40, Height = 24, Fill = SelectedColorBrush, Stroke = Brushes.Gray });

            var panel = new StackPanel { Margin = new Thickness(5) };
            panel.Children.Add(preview);
            panel.Children.Add(Row(new TextBlock { Text = "R" }, _red));
            panel.Children.Add(Row(new TextBlock { Text = "G" }, _green));
            panel.Children.Add(Row(new TextBlock { Text = "B" }, _blue));
            panel.Children.Add(Row(new TextBlock { Text = "A" }, _alpha));
            var thicknessLabel = new TextBlock();
            thicknessLabel.SetBinding(TextBlock.TextProperty, new Binding("Thickness"));
            var thicknessValue = new TextBlock { Margin = new Thickness(5, 0, 0, 0) };
            thicknessValue.SetBinding(TextBlock.TextProperty, new Binding("Value") { Source = _thickness });
            var thicknessRow = Row(thicknessLabel, _thickness);
            thicknessRow.Children.Add(thicknessValue);
            panel.Children.Add(thicknessRow);
            Content = panel;

            foreach (var slider in new[] { _red, _green, _blue, _alpha }) slider.ValueChanged += OnChannelChanged;
            ShowColor(SelectedColorBrush.Color);
        }

        /// <summary>The colour the dialog opened with.</summary>
        public SolidColorBrush InitialColorBrush { get; }

        /// <summary>The colour being picked.</summary>
        public SolidColorBrush SelectedColorBrush { get; }

        public Color SelectedColor => SelectedColorBrush.Color;

        public int SelectedThickness => (int)Math.Round(_thickness.Value);

        public void SetThickness(int thickness)
        {
            _thickness.Value = Math.Max(_thickness.Minimum, Math.Min(_thickness.Maximum, thickness));
        }

        private void OnChannelChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_updating) return;
            SelectedColorBrush.Color = Color.FromArgb((byte)_alpha.Value, (byte)_red.Value, (byte)_green.Value, (byte)_blue.Value);
        }

        private void ShowColor(Color color)
        {
            _updating = true;
            try
            {
                _red.Value = color.R;
                _green.Value = color.G;
                _blue.Value = color.B;
                _alpha.Value = color.A;
            }
            finally { _updating = false; }
        }

        private static Slider ChannelSlider()
            => new Slider { Minimum = 0, Maximum = 255, IsSnapToTickEnabled = true, TickFrequency = 1, Width = 160 };

        private static StackPanel Row(FrameworkElement label, FrameworkElement editor)
        {
            label.Width = 60;
            label.VerticalAlignment = VerticalAlignment.Center;
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
            row.Children.Add(label);
            row.Children.Add(editor);
            return row;
        }
    }
}
