/*
 * Turns a product's option symbols into per-month skew charts and follows the prices and
 * volatility of its underlyings. Initial first clears the previous product, then groups symbols by
 * expiry month and builds a call line, a put line and a selector for each month. Each month then
 * goes to a ChartManager that fills those lines, and finally the underlyings are subscribed under
 * a widget id. The quote handlers write MapQuoteInfo, MapGreeksInfo and the summary row, and the
 * first underlying's first price makes every manager redraw. ClearCharts, which Dispose also runs,
 * undoes all of this, so Initial can be called again for another product.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using OptionSkew.Enums;
using OptionSkew.Models;
using OptionSkew.Utilities;
using OptionSkew.Views;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.PointMarkers;

namespace OptionSkew.ViewModels
{
    /// <summary>
    /// The skew widget's view model (the view's DataContext): holds the chart settings the chart managers
    /// read, one ChartManager per expiry month of the product, and the settings
    /// dictionary the view saves and restores. The view, ChartManager and the volume view models use it.
    /// </summary>
    public class OptionSkewViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Holds one manager per month, in the same order as ChartSelector; ClearCharts disposes
        /// and empties it.
        /// </summary>
        private readonly List<ChartManager> m_arrChartManager = new List<ChartManager>();
        /// <summary>The product's underlyings (one per month with options); the first one's price centres the strike window.</summary>
        private readonly List<string> m_arrUnderlying = new List<string>();
        /// <summary>
        /// Holds the hash code passed to Initial, as a string. It keys both the subscriptions and
        /// the unsubscriptions, so it must not change between Initial and ClearCharts.
        /// </summary>
        private string m_strWidgetId;
        private int m_iStandardStrikeMode;
        private bool m_bIsShowAlertCard;

        /// <summary>Raised with the new mode when StandardStrikeMode changes.</summary>
        public event Action<int> StandardStrikeModeChange;

        public string VarietyName { get; set; } = "";
        public string VarietyNameCode { get; set; }
        public string Exchange { get; set; }
        /// <summary>
        /// This and SelectedSymbolLastPrice are both set from the first underlying's trading price
        /// string.
        /// </summary>
        public string ATMLastPrice { get; set; }
        public string SelectedSymbolLastPrice { get; set; }
        public OptionType OptionType { get; set; } = OptionType.OTM;
        public DisplayDataType DisplayDataType { get; set; } = DisplayDataType.MIV;
        public SkewType SkewType { get; set; } = SkewType.Strike;
        public DeltaRange DeltaRange { get; set; } = DeltaRange.Five_To_NinetyFive;
        public ShowYIVType ShowYIVType { get; set; } = ShowYIVType.PreImpVol;
        public int SkewCount { get; set; } = 20;
        public bool IsDisplayStockSplit { get; set; }
        public bool IsShowYIV { get; set; }
        public bool ShowYIVCheckBox { get; set; }
        public bool YAxisAutoRange { get; set; } = true;
        public double MouseCurrentYValue { get; set; }
        public SciChartSurface SciChartSurface { get; set; }
        public OptionSkewView View { get; set; }
        public TopProductInfo TopProductInfo { get; set; } = new TopProductInfo();
        /// <summary>The summary table's one row (topDataGrid).</summary>
        public ObservableCollection<TopProductInfo> TopProductInfoList { get; } = new ObservableCollection<TopProductInfo>();
        /// <summary>
        /// Keyed by underlying symbol; each new quote replaces the previous entry for that symbol.
        /// </summary>
        public ConcurrentDictionary<string, QuoteInfo> MapQuoteInfo { get; } = new ConcurrentDictionary<string, QuoteInfo>();
        public ConcurrentDictionary<string, GreeksInfo> MapGreeksInfo { get; } = new ConcurrentDictionary<string, GreeksInfo>();
        public ObservableCollection<IRenderableSeriesViewModel> ChartSeries { get; } = new ObservableCollection<IRenderableSeriesViewModel>();
        public ObservableCollection<ChartSelectorViewModel> ChartSelector { get; } = new ObservableCollection<ChartSelectorViewModel>();
        public ObservableCollection<OptionVolumeChartViewModel> OptionVolumeChartItemsSource { get; } = new ObservableCollection<OptionVolumeChartViewModel>();

        /// <summary>0 = listed strikes; any other value is a standard-strike mode (ChartManager reads 4 as "by IV").</summary>
        public int StandardStrikeMode
        {
            get { return m_iStandardStrikeMode; }
            set
            {
                // SetProperty returns true only when the value actually changes, so assigning the
                // current mode raises neither PropertyChanged nor StandardStrikeModeChange.
                if (SetProperty(ref m_iStandardStrikeMode, value))
                    StandardStrikeModeChange?.Invoke(value);
            }
        }

        /// <summary>CB_SkewTypeIndex's index (the SkewType order); a change redraws each month's chart on the new X axis.</summary>
        public int SkewTypeIndex
        {
            get { return (int)SkewType; }
            set
            {
                // Choosing the same index returns early, so there is no redraw; for example, index
                // 1 becomes (SkewType)1.
                if ((int)SkewType == value)
                    return;
                SkewType = (SkewType)value;
                // With no argument, Prism uses the caller's name, so this notifies SkewTypeIndex.
                RaisePropertyChanged();
                foreach (ChartManager objManager in m_arrChartManager)
                    objManager.UpdateChart();
            }
        }

        public OptionSkewViewModel()
        {
            // The grid row and TopProductInfo are the same object, so setting LastPrice or IV on
            // TopProductInfo updates the row. Replacing TopProductInfo would leave the row on the
            // old object.
            TopProductInfoList.Add(TopProductInfo);
        }

        public bool IsShowAlertCard
        {
            get { return m_bIsShowAlertCard; }
            set { SetProperty(ref m_bIsShowAlertCard, value); }
        }

        /// <summary>
        /// Shows a product: takes its name, code and exchange, groups its option symbols by month into
        /// call and put lists, and builds one chart manager (call line, put line, selector) per month.
        /// </summary>
        public void Initial(ClassTypeInfo objVariety, int iHashCode)
        {
            // This runs first so the previous product's managers, handlers and subscriptions are
            // released; otherwise a second Initial would attach the handlers twice.
            ClearCharts();
            VarietyName = objVariety.Name;
            VarietyNameCode = objVariety.Code;
            Exchange = objVariety.ExchangeInfo?.Code;
            RaisePropertyChanged(nameof(VarietyName));
            var mapExpireDateSymbol = new Dictionary<string, SymbolData>();
            // Symbols are sorted by the strike parsed from them, so each month's Call and Put
            // lists come out in ascending strike order.
            foreach (string strSymbol in objVariety.SymbolInfoHashSet.Select(i => i.Symbol).OrderBy(i => GlobalFunction.GetStrikePriceFromSymbol(i)))
            {
                TCoreSymbolInfo objInfo = GlobalFunction.ParseTCoreSymbol(strSymbol);
                // Symbols that fail to parse, or that have no month, are skipped.
                if (objInfo?.Month == null)
                    continue;
                if (!mapExpireDateSymbol.TryGetValue(objInfo.Month, out SymbolData objData))
                    mapExpireDateSymbol[objInfo.Month] = objData = new SymbolData();
                // A symbol whose CallPut is neither "C" nor "P" still creates its month, but with
                // empty lists.
                if (objInfo.CallPut == "C")
                    objData.Call.Add(strSymbol);
                else if (objInfo.CallPut == "P")
                    objData.Put.Add(strSymbol);
            }
            // The months keep the dictionary's key order; index i also picks each month's colour.
            List<string> arrMonth = mapExpireDateSymbol.Keys.ToList();
            var objColorManager = new SeriesColorManager(arrMonth);
            for (int i = 0; i < arrMonth.Count; i++)
            {
                string strMonth = arrMonth[i];
                var objCallSeries = new XyDataSeries<double, double>();
                var objPutSeries = new XyDataSeries<double, double>();
                var objCallLine = new LineRenderableSeriesViewModel { DataSeries = objCallSeries, PointMarker = new EllipsePointMarker() };
                var objPutLine = new LineRenderableSeriesViewModel { DataSeries = objPutSeries, PointMarker = new EllipsePointMarker() };
                var objCallAnnotation = new HorizontalLineAnnotationViewModel();
                var objPutAnnotation = new HorizontalLineAnnotationViewModel();
                ChartSeries.Add(objCallLine);
                ChartSeries.Add(objPutLine);
                var objSelector = new ChartSelectorViewModel(objCallLine, objPutLine, objCallAnnotation, objPutAnnotation) { Name = strMonth };
                objSelector.SetLineStyle(objColorManager.GetColor(strMonth, i), 1);
                ChartSelector.Add(objSelector);
                // Each manager receives the whole month list and symbol map, plus this view model
                // for the shared settings. UpdateChart draws it immediately, even before any
                // underlying price has arrived.
                var objManager = new ChartManager(iHashCode, objCallSeries, objPutSeries, this, strMonth, arrMonth, mapExpireDateSymbol);
                m_arrChartManager.Add(objManager);
                objManager.UpdateChart();
            }
            // The underlyings' price and volatility: the strike window, the standard-strike axis (MapQuoteInfo,
            // MapGreeksInfo) and the summary row read them.
            m_strWidgetId = iHashCode.ToString();
            // Takes the first symbol of each month (calls before puts) and maps it to its
            // underlying, removing duplicates. For example, three months that share one underlying
            // yield a single entry. A month with empty lists contributes nothing, so the list can
            // be empty.
            m_arrUnderlying.AddRange(mapExpireDateSymbol.Values.SelectMany(i => i.Call.Concat(i.Put).Take(1)).Select(TCoreAPI.Util.GetUnderlying_F).Distinct());
            // Handlers are attached once per Initial, because ClearCharts detached them first.
            OptionSkewModule.m_objQuoteService.OnQuoteData += OnUnderlyingQuoteData;
            OptionSkewModule.m_objQuoteService.OnGreeksData += OnUnderlyingGreeksData;
            foreach (string strUnderlying in m_arrUnderlying)
            {
                // Subscribes to both the quote and the "Volatility" greeks; ClearCharts removes
                // them with the same underlying list and widget id.
                OptionSkewModule.m_objQuoteService.SubSymbolEx(strUnderlying, m_strWidgetId);
                OptionSkewModule.m_objQuoteService.SubGreeksEx(strUnderlying, m_strWidgetId, "Volatility");
            }
        }

        /// <summary>An underlying's price; the first underlying's first price redraws the charts around it.</summary>
        private void OnUnderlyingQuoteData(string strSymbol, QuoteData objQuote)
        {
            // Quotes for symbols other than this product's underlyings are ignored.
            if (!m_arrUnderlying.Contains(strSymbol))
                return;
            MapQuoteInfo[strSymbol] = new QuoteInfo { Symbol = strSymbol, TradingPrice = objQuote.TradingPriceString };
            // Every underlying's price is stored above, but only the first one drives the price
            // fields and the redraw.
            if (strSymbol != m_arrUnderlying[0])
                return;
            // A first price is recognised by an empty SelectedSymbolLastPrice, which ClearCharts
            // resets to null so the next product redraws on its first quote. Later quotes only
            // update the fields. The loop runs over a copy, so the manager list may change without
            // breaking the enumeration.
            bool bIsFirstPrice = string.IsNullOrEmpty(SelectedSymbolLastPrice);
            SelectedSymbolLastPrice = ATMLastPrice = TopProductInfo.LastPrice = objQuote.TradingPriceString;
            if (bIsFirstPrice)
                foreach (ChartManager objManager in m_arrChartManager.ToList())
                    objManager.UpdateChart();
        }

        private void OnUnderlyingGreeksData(string strSymbol, GreeksData objGreeks)
        {
            if (!m_arrUnderlying.Contains(strSymbol) || objGreeks.GreeksType != "Volatility")
                return;
            // A string that fails to parse stores an IV of 0.
            double.TryParse(objGreeks.VolatilityString, out double dIV);
            MapGreeksInfo[strSymbol] = new GreeksInfo { Symbol = strSymbol, IV = dIV };
            if (strSymbol == m_arrUnderlying[0])
                TopProductInfo.IV = objGreeks.VolatilityString;
        }

        /// <summary>Shows the first month's lines (the selector keeps the others hidden until ticked).</summary>
        public void UpdateSelector()
        {
            if (ChartSelector.Count > 0)
                ChartSelector[0].IsLineVisible = true;
        }

        /// <summary>The saved settings: product keys (read back by the view) and the chart settings.</summary>
        public Dictionary<string, string> GetSetting()
        {
            // Enums are saved as their integer values and the bool as "True" or "False", which
            // bool.TryParse reads back. A null Exchange or VarietyNameCode is saved as "".
            return new Dictionary<string, string>
            {
                { nameof(Exchange), Exchange ?? "" },
                { nameof(VarietyNameCode), VarietyNameCode ?? "" },
                { nameof(OptionType), ((int)OptionType).ToString() },
                { nameof(DisplayDataType), ((int)DisplayDataType).ToString() },
                { nameof(SkewType), ((int)SkewType).ToString() },
                { nameof(DeltaRange), ((int)DeltaRange).ToString() },
                { nameof(SkewCount), SkewCount.ToString() },
                { nameof(IsDisplayStockSplit), IsDisplayStockSplit.ToString() },
                { nameof(StandardStrikeMode), StandardStrikeMode.ToString() },
            };
        }

        /// <summary>Restores the chart settings saved by GetSetting (missing keys keep the current value), then shows the product.</summary>
        public void SetSettingString(Dictionary<string, string> dicSetting, ClassTypeInfo objInfo, int iHashCode)
        {
            // The cast does not check the range, so a saved value outside the enum is kept as that
            // number. Setting StandardStrikeMode here raises StandardStrikeModeChange only if the
            // mode changes.
            if (int.TryParse(GlobalFunction.GetSafeMapData(dicSetting, nameof(OptionType), ""), out int iValue)) OptionType = (OptionType)iValue;
            if (int.TryParse(GlobalFunction.GetSafeMapData(dicSetting, nameof(DisplayDataType), ""), out iValue)) DisplayDataType = (DisplayDataType)iValue;
            if (int.TryParse(GlobalFunction.GetSafeMapData(dicSetting, nameof(SkewType), ""), out iValue)) SkewType = (SkewType)iValue;
            if (int.TryParse(GlobalFunction.GetSafeMapData(dicSetting, nameof(DeltaRange), ""), out iValue)) DeltaRange = (DeltaRange)iValue;
            if (int.TryParse(GlobalFunction.GetSafeMapData(dicSetting, nameof(SkewCount), ""), out iValue)) SkewCount = iValue;
            if (int.TryParse(GlobalFunction.GetSafeMapData(dicSetting, nameof(StandardStrikeMode), ""), out iValue)) StandardStrikeMode = iValue;
            if (bool.TryParse(GlobalFunction.GetSafeMapData(dicSetting, nameof(IsDisplayStockSplit), ""), out bool bValue)) IsDisplayStockSplit = bValue;
            // The settings are restored before Initial so the new managers draw with them on their
            // first UpdateChart.
            Initial(objInfo, iHashCode);
            UpdateSelector();
            // SkewType was assigned directly rather than through SkewTypeIndex, so nothing else
            // has notified the view that the index changed.
            RaisePropertyChanged(nameof(SkewTypeIndex));
        }

        /// <summary>The volume panes' list the volume series and panes edit; no chart manager here draws volume, so no pane is made.</summary>
        public void AddChartPane(OptionVolumeChartViewModel objPane)
        {
            // Adding or inserting a pane resets every pane to the default height, whatever the
            // number of panes.
            OptionVolumeChartItemsSource.Add(objPane);
            ResizeChartPaneHeight();
        }

        public void InsertChartPane(int iIndex, OptionVolumeChartViewModel objPane)
        {
            OptionVolumeChartItemsSource.Insert(iIndex, objPane);
            ResizeChartPaneHeight();
        }

        public void RemoveChartPane(OptionVolumeChartViewModel objPane)
        {
            // Removal leaves the remaining panes' heights as they are.
            OptionVolumeChartItemsSource.Remove(objPane);
        }

        public void ResizeChartPaneHeight()
        {
            foreach (OptionVolumeChartViewModel objPane in OptionVolumeChartItemsSource)
                objPane.Height = OptionVolumeChartViewModel.DefaultHeight;
        }

        private void ClearCharts()
        {
            // Managers are disposed before the handlers are detached and the underlyings
            // unsubscribed.
            foreach (ChartManager objManager in m_arrChartManager)
                objManager.Dispose();
            m_arrChartManager.Clear();
            OptionSkewModule.m_objQuoteService.OnQuoteData -= OnUnderlyingQuoteData;
            OptionSkewModule.m_objQuoteService.OnGreeksData -= OnUnderlyingGreeksData;
            // This loop must run before m_arrUnderlying is cleared, because it needs the symbols.
            // Before any Initial the list is empty, so nothing is unsubscribed.
            foreach (string strUnderlying in m_arrUnderlying)
            {
                OptionSkewModule.m_objQuoteService.UnSubSymbolEx(strUnderlying, m_strWidgetId);
                OptionSkewModule.m_objQuoteService.UnSubGreeksEx(strUnderlying, m_strWidgetId, "Volatility");
            }
            m_arrUnderlying.Clear();
            // Resetting this makes the next product's first underlying quote trigger a redraw.
            SelectedSymbolLastPrice = null;
            MapQuoteInfo.Clear();
            MapGreeksInfo.Clear();
            ChartSeries.Clear();
            ChartSelector.Clear();
        }

        public void Dispose()
        {
            ClearCharts();
        }
    }
}
