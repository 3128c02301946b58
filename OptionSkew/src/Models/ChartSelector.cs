/*
 * Holds one chart line's display settings: name, brush, thickness and two separate visibility
 * flags.
 */
using System.Windows.Media;

namespace OptionSkew.Models
{
    class ChartSelector
    {
        public string Name { get; set; }
        public SolidColorBrush LineColor { get; set; }
        public bool IsLineVisible { get; set; }
        public bool IsVisible { get; set; }
        public int LineThickness { get; set; }
    }
}
