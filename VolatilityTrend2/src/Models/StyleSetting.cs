/*
 * Plain property bag for one line's style and parameter settings. It covers color, thickness,
 * marker and visibility, the selected line and update types, the Y axis display choice, the noise
 * clearing and CC_Chart parameter models, and the chart view model the line belongs to. It does no
 * validation and raises no change notifications.
 */
using System.Windows;
using System.Windows.Media;
using VolatilityTrend2.Enums;
using VolatilityTrend2.ViewModels;

namespace VolatilityTrend2.Models
{
    class StyleSetting
    {
        public SolidColorBrush LineColor { get; set; }
        public NoiseClearingModel IVNoiseClearingModel { get; set; }
        public CC_ChartParamModel CC_ChartParamModel { get; set; }
        public TechnicalChartViewModel ParentChartViewModel { get; set; }
        public Visibility ParamTabVisibility { get; set; }
        public Visibility YAxisDisplayTypeVisibility { get; set; }
        public bool LineVisible { get; set; }
        public bool ShowLineMarker { get; set; }
        public int LineThickness { get; set; }
        public int YAxisDisplaySelectedIndex { get; set; }
        public string Title { get; set; }
        public LineType LineTypeSelected { get; set; }
        public LineUpdateType LineUpdateTypeSelected { get; set; }
    }
}
