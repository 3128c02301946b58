/*
 * Groups a chart's custom trading-time view models with its template controls as two replaceable
 * observable collections.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using VolatilityTrend2.ViewModels;

namespace VolatilityTrend2.Models
{
    public class ChartSetting
    {
        public ObservableCollection<CustomTradingTimeSettingViewModel> TradingTimes { get; set; }
        public ObservableCollection<Control> TemplateItems { get; set; }
    }
}
