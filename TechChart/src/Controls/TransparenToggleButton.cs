/*
 * A ToggleButton subclass that adds a CheckedColor brush property, defaulting to a solid brush
 * built from a colour string. Its static constructor points the default style key at its own type,
 * so a style defined for this class is used instead of the base ToggleButton style.
 */
using TechChart.Utilities;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace TechChart.Controls
{
    public class TransparenToggleButton : ToggleButton
    {
        public static readonly DependencyProperty CheckedColorProperty = DependencyProperty.Register(
            name: "CheckedColor",
            propertyType: typeof(Brush),
            ownerType: typeof(TransparenToggleButton),
            typeMetadata: new PropertyMetadata(new SolidColorBrush(GlobalFunction.GetStringColor("#1976D2"))));

        public Brush CheckedColor
        {
            get { return (Brush)GetValue(CheckedColorProperty); }
            set { SetValue(CheckedColorProperty, value); }
        }

        static TransparenToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TransparenToggleButton), new FrameworkPropertyMetadata(typeof(TransparenToggleButton)));
        }
    }
}
