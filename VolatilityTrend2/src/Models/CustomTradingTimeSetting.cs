/*
 * Stores one custom trading-time range as separate hour, minute and second ints for start and end,
 * plus enable flag, title and UI state. Nothing checks ranges or that the end follows the start.
 */
using System.Windows;

namespace VolatilityTrend2.Models
{
    class CustomTradingTimeSetting
    {
        public bool IsEnable { get; set; }
        public string Title { get; set; }
        public int StartHour { get; set; }
        public int StartMinute { get; set; }
        public int StartSecond { get; set; }
        public int EndHour { get; set; }
        public int EndMinute { get; set; }
        public int EndSecond { get; set; }
        public double BorderHightLightOpacity { get; set; }
        public Visibility DeleteButtonVisibility { get; set; }
        public Visibility AddButtonVisibility { get; set; }
    }
}
