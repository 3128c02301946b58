/*
 * ToggleButton subclass whose static constructor points its default style key at its own type, so
 * a style keyed by this type styles it. It adds a CheckedColor brush property.
 */
using SpreadTechChart.Utilities;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SpreadTechChart.Controls
{
    public class TransparenToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        static TransparenToggleButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TransparenToggleButton)
                            , new FrameworkPropertyMetadata(typeof(TransparenToggleButton)));
        }

        /// <summary>
        /// The default brush sits in shared metadata, so instances without their own value share
        /// one brush.
        /// </summary>
        public static readonly DependencyProperty CheckedColorProperty = DependencyProperty.Register(
            "CheckedColor", typeof(Brush), typeof(TransparenToggleButton), new PropertyMetadata(new SolidColorBrush(GlobalFunction.GetStringColor("#1976D2"))));

        public Brush CheckedColor { get => (Brush)GetValue(CheckedColorProperty); set => SetValue(CheckedColorProperty, value); }
    }
}
