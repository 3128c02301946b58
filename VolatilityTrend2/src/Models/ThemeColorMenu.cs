/*
 * Holds one theme color menu entry: its header, checked state, ThemeColor value and line color
 * setting text.
 */
using VolatilityTrend2.Enums;

namespace VolatilityTrend2.Models
{
    class ThemeColorMenu
    {
        public bool IsChecked { get; set; }
        public string LineColorSetting { get; set; }
        public string Header { get; set; }
        public ThemeColor ThemeColorType { get; set; }
    }
}
