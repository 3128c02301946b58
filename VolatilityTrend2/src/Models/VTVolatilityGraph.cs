/*
 * Plain property bag for the volatility graph view's state: interval and time settings, per-chart
 * visibility flags, crosshair and toolbar options, export status, the visible range, and the chart
 * and theme menu collections. None of the properties validates its value or raises change
 * notifications, so the code that fills them must keep them consistent.
 */
using System.Collections.ObjectModel;
using SciChart.Data.Model;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Providers;
using VolatilityTrend2.ViewModels;

namespace VolatilityTrend2.Models
{
    class VTVolatilityGraph
    {
        public int Interval { get; set; }
        public int FixedDays { get; set; }
        public string ExportingMessage { get; set; }
        public bool UnderlyingVisible { get; set; }
        public bool CalculateUnderlyingVisible { get; set; }
        /// <summary>
        /// Each visibility flag is independent, and nothing stops every chart from being hidden at
        /// once.
        /// </summary>
        public bool ATMSTDVisible { get; set; }
        public bool ATMSTDTVVisible { get; set; }
        public bool IVVisible { get; set; }
        public bool FIVVisible { get; set; }
        public bool TailVisible { get; set; }
        public bool D25STDVisible { get; set; }
        public bool D25STDTVVisible { get; set; }
        public bool CPSkewVisible { get; set; }
        public bool CPSkewDifferenceVisible { get; set; }
        public bool CCVisible { get; set; }
        public bool SpreadVisible { get; set; }
        public bool ChartVerticalLineVisible { get; set; }
        public bool ChartHorizontalLineVisible { get; set; }
        public bool ChartCrossLineVisible { get; set; }
        public bool IsShowFiveDay { get; set; }
        public bool IsShowThirtyDay { get; set; }
        public bool IsShowSecInterval { get; set; }
        public bool IsShowGoToLastPoint { get; set; }
        public bool IsShowOutputMenu { get; set; }
        public bool IsLockScreen { get; set; }
        public bool IsShowTimeAmountButtons { get; set; }
        /// <summary>
        /// IsExporting and IsBackgroundExporting are separate flags and can both be true.
        /// </summary>
        public bool IsExporting { get; set; }
        public bool IsBackgroundExporting { get; set; }
        public bool IsSupportPercentileCharts { get; set; }
        /// <summary>
        /// VisibleRange is a SciChart IndexRange, so it counts data point indexes rather than
        /// times.
        /// </summary>
        public IndexRange VisibleRange { get; set; }
        public ObservableCollection<ThemeColorMenuViewModel> ThemeColorMenu { get; set; }
        public ObservableCollection<TechnicalChartViewModel> TechnicalCharts { get; set; }
        public XAxisLabelProvider XAxisLabelProvider { get; set; }
        public IntervalType IntervalType { get; set; }
        public ChartMode Mode { get; set; }
        public TimeAmount TimeAmount { get; set; }
    }
}
