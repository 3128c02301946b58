/*
 * Holds one chart line's display state: brush, name, value text, thickness, visibility, and two
 * Y-axis move flags that start false.
 */
namespace M2UIControl.Models
{
    public class ChartLineControl
    {
        public System.Windows.Media.SolidColorBrush LineColor { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public int LineThickness { get; set; }

        public bool IsLineVisible { get; set; }

        public bool CanMoveRightYAxis { get; set; } = false;

        public bool CanMoveLeftYAxis { get; set; } = false;
    }
}
