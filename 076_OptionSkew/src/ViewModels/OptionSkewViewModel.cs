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
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.PointMarkers;

namespace OptionSkew.ViewModels
{
    /// <summary>
    /// The skew widget's view model (the view's DataContext): holds the chart settings the chart managers
    /// read, one ChartManager per expiry month of the product, the volume-chart panes, and the settings
    /// dictionary the view saves and restores. Written from its callers (view, ChartManager, volume view models).
    /// </summary>
    public class OptionSkewViewModel : BindableBase, IDisposable
    {
        private readonly List<ChartManager> m_arrChartManager = new List<ChartManager>();
        private int m_iStandardStrikeMode;
        private bool m_bIsShowAlertCard;

        /// <summary>Raised with the new mode when StandardStrikeMode changes.</summary>
        public event Action<int> StandardStrikeModeChange;

        public string VarietyName { get; set; }
        public string VarietyNameCode { get; set; }
        public string Exchange { get; set; }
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
                if (SetProperty(ref m_iStandardStrikeMode, value))
                    StandardStrikeModeChange?.Invoke(value);
            }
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
            ClearCharts();
            VarietyName = objVariety.Name;
            VarietyNameCode = objVariety.Code;
            Exchange = objVariety.ExchangeInfo?.Code;
            var mapExpireDateSymbol = new Dictionary<string, SymbolData>();
            foreach (string strSymbol in objVariety.SymbolInfoHashSet.Select(i => i.Symbol).OrderBy(i => GlobalFunction.GetStrikePriceFromSymbol(i)))
            {
                TCoreSymbolInfo objInfo = GlobalFunction.ParseTCoreSymbol(strSymbol);
                if (objInfo?.Month == null)
                    continue;
                if (!mapExpireDateSymbol.TryGetValue(objInfo.Month, out SymbolData objData))
                    mapExpireDateSymbol[objInfo.Month] = objData = new SymbolData();
                if (objInfo.CallPut == "C")
                    objData.Call.Add(strSymbol);
                else if (objInfo.CallPut == "P")
                    objData.Put.Add(strSymbol);
            }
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
                var objManager = new ChartManager(iHashCode, objCallSeries, objPutSeries, this, strMonth, arrMonth, mapExpireDateSymbol);
                m_arrChartManager.Add(objManager);
                objManager.UpdateChart();
            }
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
            if (int.TryParse(GlobalFunction.GetSafeMapData(dicSetting, nameof(OptionType), ""), out int iValue)) OptionType = (OptionType)iValue;
            if (int.TryParse(GlobalFunction.GetSafeMapData(dicSetting, nameof(DisplayDataType), ""), out iValue)) DisplayDataType = (DisplayDataType)iValue;
            if (int.TryParse(GlobalFunction.GetSafeMapData(dicSetting, nameof(SkewType), ""), out iValue)) SkewType = (SkewType)iValue;
            if (int.TryParse(GlobalFunction.GetSafeMapData(dicSetting, nameof(DeltaRange), ""), out iValue)) DeltaRange = (DeltaRange)iValue;
            if (int.TryParse(GlobalFunction.GetSafeMapData(dicSetting, nameof(SkewCount), ""), out iValue)) SkewCount = iValue;
            if (int.TryParse(GlobalFunction.GetSafeMapData(dicSetting, nameof(StandardStrikeMode), ""), out iValue)) StandardStrikeMode = iValue;
            if (bool.TryParse(GlobalFunction.GetSafeMapData(dicSetting, nameof(IsDisplayStockSplit), ""), out bool bValue)) IsDisplayStockSplit = bValue;
            Initial(objInfo, iHashCode);
            UpdateSelector();
        }

        public void AddChartPane(OptionVolumeChartViewModel objPane)
        {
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
            OptionVolumeChartItemsSource.Remove(objPane);
        }

        /// <summary>Gives each volume pane the same height (100 per pane, the pane's default).</summary>
        public void ResizeChartPaneHeight()
        {
            foreach (OptionVolumeChartViewModel objPane in OptionVolumeChartItemsSource)
                objPane.Height = 100;
        }

        private void ClearCharts()
        {
            foreach (ChartManager objManager in m_arrChartManager)
                objManager.Dispose();
            m_arrChartManager.Clear();
            ChartSeries.Clear();
            ChartSelector.Clear();
        }

        public void Dispose()
        {
            ClearCharts();
        }
    }
}
