/*
 * Keeps everything the analyzer view shows or configures in one mutable object: observable
 * collections the chart and list controls can watch, and the last price and volatility figures as
 * ready-made text. It also holds the refresh and axis flags, and the tables drawn into the chart
 * and the risk matrix. Setting any of these properties raises no change notification by itself.
 */
using PositionAnalyzer.Providers;
using PositionAnalyzer.Utilities;
using PositionAnalyzer.ViewModels;
using SciChart.Charting.Model.ChartSeries;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;

namespace PositionAnalyzer.Model
{
    /// <summary>
    /// The state behind PositionAnalyzerViewModel: chart series and annotations, month lists, the quote and volatility figures shown, and the settings of the view.
    /// </summary>
    internal class PositionAnalyzerModel
    {
        /// <summary>
        /// Every collection is created at construction, so it starts empty rather than null. The
        /// setters still allow replacing it, and nothing here announces the new instance, so a
        /// control watching the old one keeps watching that one.
        /// </summary>
        public ObservableCollection<IAnnotationViewModel> Annotations { get; set; } = new ObservableCollection<IAnnotationViewModel>();
        public ObservableCollection<ChartSelectorViewModel> ChartSelector { get; set; } = new ObservableCollection<ChartSelectorViewModel>();
        public ObservableCollection<SymbolMonthInfo> SymbolMonthList { get; set; } = new ObservableCollection<SymbolMonthInfo>();
        public ObservableCollection<SymbolMonthInfo> TopBarSymbolList { get; set; } = new ObservableCollection<SymbolMonthInfo>();
        public SymbolMonthInfo TopBarSelectedSymbol { get; set; }
        public ObservableCollection<PositionsFilterViewModel> PositionsFilterItemsSource { get; set; } = new ObservableCollection<PositionsFilterViewModel>();
        public string AxisTitleName { get; set; }
        /// <summary>
        /// The price and volatility values are kept only as text, so any rounding or placeholder is
        /// decided before they are stored here.
        /// </summary>
        public string LastPrice { get; set; }
        public string HV5 { get; set; }
        public string HV20 { get; set; }
        public string HV45 { get; set; }
        public string HV60 { get; set; }
        public string HV90 { get; set; }
        public string IV { get; set; }
        public string AddUnderlyingText { get; set; }
        public bool IsLoading { get; set; }
        public bool IsAutoRefresh { get; set; }
        public bool IsAxisAutoTicks { get; set; }
        public bool IsShowXAxisGridLine { get; set; }
        /// <summary>
        /// Starts at 0, like SimPageSelectedIndex, and nothing here ties it to IsAutoRefresh.
        /// </summary>
        public int AutoRefreshSecond { get; set; }
        public int SimPageSelectedIndex { get; set; }
        public PriceAxisLabelProvider PriceAxisLabelProvider { get; set; }
        public PositionsFilterViewModel SelectedPositionsFilterViewModel { get; set; }
        /// <summary>
        /// Only this list starts non-null among the object-typed members below. RiskMatrixTable,
        /// ChartParameters, LineStyleManager, PriceAxisLabelProvider and the two selected items
        /// stay null until assigned.
        /// </summary>
        public List<DataTable> RenderDataTables { get; set; } = new List<DataTable>();
        public LineStyleManager LineStyleManager { get; set; }
        public DataTable RiskMatrixTable { get; set; }
        public ChartParameters ChartParameters { get; set; }
    }
}
