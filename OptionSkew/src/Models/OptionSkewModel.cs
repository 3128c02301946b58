/*
 * Gathers the skew view's settings and chart state in one mutable object with no logic of its own.
 * Newtonsoft.Json serializes every property not marked JsonIgnore: the strings, enums, Visibility
 * values, counts, flags, ThemeColor and the smile and volume collections. The JsonIgnore members
 * hold SciChart ranges, label providers, series, annotations, symbol lists and selections. Those
 * members are left out of saved JSON and come back null after a round trip. No property has an
 * initializer, so collections are null and numbers are zero until they are assigned.
 */
using System.Collections.ObjectModel;
using System.Windows;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using OptionSkew.Enums;
using OptionSkew.ViewModels;
using OptionSkew.Providers;
using Newtonsoft.Json;

namespace OptionSkew.Models
{
    public class OptionSkewModel
    {
        public string VarietyNameCode { get; set; }
        public string VarietyName { get; set; }
        public string Exchange { get; set; }
        public string LastPrice { get; set; }
        public string ATMLastPrice { get; set; }
        public string YAxisTextFormatting { get; set; }
        
        /// <summary>
        /// These three label strings are plain text with no tie to the OptionType property.
        /// </summary>
        public string OptionTypeIndexItemCall { get; set; }
        public string OptionTypeIndexItemPut { get; set; }
        public string OptionTypeIndexItemBoth { get; set; }

        public OptionType OptionType { get; set; }
        public DeltaRange DeltaRange { get; set; }
        public DisplayDataType DisplayDataType { get; set; }
        public SkewType SkewType { get; set; }

        public Visibility XAxisVisibility { get; set; }
        public Visibility ChartSelectorSettingVisibility { get; set; }
        /// <summary>
        /// Both counts are plain ints, and this class checks no range between them.
        /// </summary>
        public int SkewCount { get; set; }
        public int MaxSkewCount { get; set; }
        public int StandardStrikeMode { get; set; }
        public double VolumeChartGroupHeight { get; set; }
        public bool IsDisplayStockSplit { get; set; }
        public bool IsDrawerVisible { get; set; }
        public bool IsVisibleStockSplitControl { get; set; }
        public bool FlipXAxis { get; set; }
        public bool Ctx_ShowReferenceSymbol { get; set; }
        public bool Ctx_ShowVolumeChart { get; set; }
        public bool IsShowInfoLengend { get; set; }
        public bool IsShowDatePickerPopup { get; set; }
        public bool IsShowHorizontalCrossLine { get; set; }
        public bool IsShowAlertCard { get; set; }
        public bool IsShowYIV { get; set; }
        public bool YAxisAutoRange { get; set; }

        public ShowYIVType ShowYIVType { get; set; }
        public bool ShowYIVCheckBox { get; set; }

        /// <summary>
        /// The range is skipped when writing JSON, so a deserialized model has VisibleRangeLimit
        /// set to null.
        /// </summary>
        [JsonIgnore]
        public IRange VisibleRangeLimit { get; set; }
        /// <summary>
        /// ThemeColor is serialized, unlike the chart objects around it.
        /// </summary>
        public ThemeColor ThemeColor { get; set; }

        /// <summary>
        /// The label providers are runtime objects, and JSON leaves them out.
        /// </summary>
        [JsonIgnore]
        public StrikeAxisLabelProvider StrikeAxisLabelProvider { get; set; }

        [JsonIgnore]
        public VolumeYAxisLabelProvider VolumeYAxisLabelProvider { get; set; }

        /// <summary>
        /// The selector rows are excluded from JSON, while the smile and volume collections below
        /// are kept.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<ChartSelectorViewModel> ChartSelector { get; set; }

        [JsonIgnore]
        public ObservableCollection<IRenderableSeriesViewModel> ChartSeries { get; set; }

        [JsonIgnore]
        public ObservableCollection<LineAnnotationWithLabelsBaseViewModel> Annotations { get; set; }

        [JsonIgnore]
        public ObservableCollection<SymbolMonthInfo> SymbolMonthList { get; set; }

        [JsonIgnore]
        public ObservableCollection<SymbolMonthInfo> SymbolMonthListForIV { get; set; }

        [JsonIgnore]
        public ObservableCollection<TopProductInfo> TopProductInfoList{ get; set; }

        [JsonIgnore]
        public ObservableCollection<SymbolMonthInfo> TopBarSymbolList { get; set; }

        /// <summary>
        /// This property has no JsonIgnore, so Newtonsoft writes its items out and refills the
        /// collection on reading; its element type must therefore be serializable.
        /// </summary>
        public ObservableCollection<SmileLineInfo> SmileLineItemsSource { get; set; }

        /// <summary>
        /// This collection is serialized in the same way as the smile lines.
        /// </summary>
        public ObservableCollection<OptionVolumeChartViewModel> OptionVolumnChartItemsSource { get; set; }

        public ObservableCollection<OptionVolumeSeriesViewModel> ContextMenuOptionVolumeItemsSource{ get; set; }

        /// <summary>
        /// The selected symbol is not saved, so after loading it is null until it is set again.
        /// </summary>
        [JsonIgnore]
        public SymbolMonthInfo TopBarSelectedSymbol { get; set; }

        /// <summary>
        /// Chart data stays in memory only.
        /// </summary>
        [JsonIgnore]
        public ChartDataObject SeriesData { get; set; }

        [JsonIgnore]
        public DoubleRange YAxisGrowBy { get; set; }

        [JsonIgnore]
        public IRange VisibleRange { get; set; }

        [JsonIgnore]
        public LegendInfo LegendInfo { get; set; }

        /// <summary>
        /// This TopProductInfo and the list above are both excluded, so none of their text or flags
        /// go into this model's JSON.
        /// </summary>
        [JsonIgnore]
        public TopProductInfo TopProductInfo { get; set; }

    }
}
