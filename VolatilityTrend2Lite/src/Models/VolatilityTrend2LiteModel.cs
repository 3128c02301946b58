using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;
using System.Collections.ObjectModel;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Providers;
using VolatilityTrend2.ViewModels;

namespace VolatilityTrend2Lite.Models
{
    /// <summary>
    /// Plain state holder with no change notification, so setting a property raises no event.
    /// </summary>
    class VolatilityTrend2LiteModel
    {
        public int Interval { get; set; }                   // 차트 간격

        public bool ChartHorizontalLineVisible { get; set; }// 차트 수평선 Visible 여부
        public bool ChartVerticalLineVisible { get; set; }  // 차트 수직선 Visible 여부
        public bool ChartCrossLineVisible { get; set; }     // 차트 십자선 Visible 여부

        public bool IsShowOutputMenu { get; set; }          // 출력 메뉴 Visible여부 
        public bool IsShowSecInterval { get; set; }         // 초 간격 메뉴 Visible여부 
        public bool IsShowFiveDay { get; set; }             // 5일 메뉴 Visible여부 
        public bool IsShowThirtyDay { get; set; }           // 30일 메뉴 Visible여부 
        public bool IsShowGoToLastPoint { get; set; }       // 최근 데이터 보기 메뉴 Visible여부 
        public bool IsLockScreen { get; set; }              // 화면 잠금 여부
        public bool IsExporting { get; set; }               // 파일 출력 여부

        /// <summary>
        /// Holds point indexes, not times.
        /// </summary>
        public IndexRange VisibleRange { get; set; }        // XAxis Visible Range

        public XAxisLabelProvider XAxisLabelProvider { get; set; }      // XAxis Label Provider
        public LabelProviderBase YAxisLabelProvider { get; set; }      // YAxis Label Provider

        public ObservableCollection<ThemeColorMenuViewModel> ThemeColorMenu { get; set; }// 차트 테마 색상 Menu

        public TechnicalChartViewModel TechnicalChart { get; set; }     // 차트 ViewModel

        /// <summary>
        /// Together with TimeAmount, this gives the interval shown on the right of the chart.
        /// </summary>
        public IntervalType IntervalType { get; set; }       // 우측 차트 간격 수치 타입
        public TimeAmount TimeAmount { get; set; }         // 우측 차트 간격 수치

        public ChartMode Mode { get; set; }                 // 차트 Mode
    }
}
