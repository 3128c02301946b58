/*
 * Drives an implied-volatility smile chart for one option variety and one widget instance. It
 * groups option symbols by display month and subscribes quotes, greeks and history ticks through
 * the shared quote service. Each greeks tick becomes points on a per-month series and on seven
 * per-legend series. Event-platform channels, named by variety code and unique key, deliver month
 * or time selections and snapshot, save, delete and line-style messages. Initial must run before
 * any of this, and Dispose removes the subscriptions and handlers. Snapshots move between the
 * latest, record and save maps, and GetSetting and SetSetting carry the saved curves and hidden
 * lines as JSON.
 */
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PointMarkers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Prism.Mvvm;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VolCurveManager.Enums;
using SelectionMode = VolCurveManager.Enums.SelectionMode;
using VolCurveManager.Models;
using VolCurveManager.Views;
using VolCurveManager.Utilities;

namespace VolCurveManager.ViewModels
{
    public class VolatilityCurveGraphViewModel : BindableBase
    {
        #region Parameter
        /// <summary>
        /// Backing store for every bound property below; the view model only forwards to it and
        /// raises change notifications.
        /// </summary>
        private VolatilityCurveGraph m_objModel = new VolatilityCurveGraph();
        /// <summary>
        /// Last month-selection message from the product-info channel. ReloadChart replays it, and
        /// several handlers use its SelectedMonth to decide whether the per-legend series should be
        /// touched.
        /// </summary>
        private ChartHistoryUpdateArgs m_objCurrentArgs;
        /// <summary>
        /// Last message from the ATM chart click channel, replayed after the current selection on
        /// reload.
        /// </summary>
        private ChartHistoryUpdateArgs m_objATMArgs;
        /// <summary>
        /// Shared module-level quote service. Its OnGreeksData, OnQuoteData and OnHistoryTickData
        /// events are attached in Initial and detached in Dispose.
        /// </summary>
        private IQuoteService m_objQuoteService = VolCurveManagerModule.m_objQuoteService;
        /// <summary>
        /// Symbol reached through the "Underlying.G" instrument field of the first out-of-the-money
        /// option of each month. Because it is reassigned for every month in ProcessSelection, the
        /// last month processed wins. Quotes for it feed the G price maps instead of
        /// m_mapTradingPrice.
        /// </summary>
        public string m_strUnderlyingG = "";
        private string m_strVarietyNameCode = "";
        private DateTime? m_dtQryTime;
        /// <summary>
        /// Series names that should stay hidden. GetSetting refreshes the list from current
        /// visibility, SetSetting loads it from JSON, and RestoreHideLine reapplies it after the
        /// series are rebuilt.
        /// </summary>
        private List<string> m_arrRestoreSettingHideLine = new List<string>();
        /// <summary>
        /// Symbols passed to SubSymbol. SubQuote checks this list so each symbol is subscribed
        /// once, and OnQuoteData drops quotes for symbols not in it, apart from m_strUnderlyingG.
        /// </summary>
        private List<string> m_arrSubQuote = new List<string>();
        /// <summary>
        /// Symbols passed to SubGreeks. Duplicates are possible because SubGreeks does not check
        /// the list. OnGreeksData ignores any symbol not listed here.
        /// </summary>
        private List<string> m_arrSubGreeks = new List<string>();
        /// <summary>
        /// Symbols with a pending history-tick request. OnHistoryTickData only accepts listed
        /// symbols and removes them once the ticks are read.
        /// </summary>
        private List<string> m_arrSubHistoryQuote = new List<string>();
        /// <summary>
        /// Underlying trading price, keyed by variety for spot and continuous-future underlyings
        /// and by display month for dated futures. GetOTMSymbols waits on it, and standard-strike x
        /// values divide by it.
        /// </summary>
        private ConcurrentDictionary<string, decimal> m_mapTradingPrice = new ConcurrentDictionary<string, decimal>();
        /// <summary>
        /// Display month to dated-future underlying symbol. OnQuoteData uses it to fan a future's
        /// price out to every month that uses that future. OnGreeksData uses its values to spot ATM
        /// volatility ticks.
        /// </summary>
        private Dictionary<string, string> m_mapUnderlyingF = new Dictionary<string, string>();
        private Dictionary<string, string> m_mapMix = new Dictionary<string, string>();
        private Dictionary<string, string> m_mapUnderlying = new Dictionary<string, string>();
        /// <summary>
        /// Display month to the latest TD time string from greeks ticks. Both DrawLine overloads
        /// skip a point until the month has a usable entry here.
        /// </summary>
        private Dictionary<string, string> m_mapTDTime = new Dictionary<string, string>();
        /// <summary>
        /// Option symbols per display month, split into calls and puts in input order.
        /// ProcessStrikeCountSymbol pairs the two lists by index.
        /// </summary>
        private Dictionary<string, List<string>> m_mapCallSymbols = new Dictionary<string, List<string>>();
        private Dictionary<string, List<string>> m_mapPutSymbols = new Dictionary<string, List<string>>();
        /// <summary>
        /// One series per displayed month, keyed by display month and drawn from each option's
        /// CPIV.
        /// </summary>
        private ConcurrentDictionary<string, XyDataSeries<double, double>> m_mapDataSeriesAllMonth = new ConcurrentDictionary<string, XyDataSeries<double, double>>();
        /// <summary>
        /// One series per Legend value, created by CreateLine and shown only for the selected
        /// month.
        /// </summary>
        private ConcurrentDictionary<Legend, XyDataSeries<double, double>> m_mapDataSeriesMonth = new ConcurrentDictionary<Legend, XyDataSeries<double, double>>();
        /// <summary>
        /// Per-legend points keyed by strike string, so a newer tick for the same strike replaces
        /// the old point before the series is rebuilt.
        /// </summary>
        private ConcurrentDictionary<Legend, Dictionary<string, Point>> m_mapPointInfo = new ConcurrentDictionary<Legend, Dictionary<string, Point>>();
        /// <summary>
        /// Per-month points keyed by strike string, used to rebuild the series in
        /// m_mapDataSeriesAllMonth.
        /// </summary>
        private ConcurrentDictionary<string, Dictionary<string, Point>> m_mapPointInfoForMonth = new ConcurrentDictionary<string, Dictionary<string, Point>>();
        /// <summary>
        /// Hover annotations for month series, keyed by month name. SciChartMouseMove looks up
        /// series names in both this map and the strike-keyed map.
        /// </summary>
        private Dictionary<string, AxisMarkerAnnotationViewModel> m_mapAnnotationsByDate = new Dictionary<string, AxisMarkerAnnotationViewModel>();
        private Dictionary<string, AxisMarkerAnnotationViewModel> m_mapAnnotationsByStrike = new Dictionary<string, AxisMarkerAnnotationViewModel>();
        /// <summary>
        /// Display month to strike to the newest greeks seen for that strike. Snap handlers copy
        /// from it.
        /// </summary>
        private Dictionary<string, Dictionary<double, GreeksInfo>> m_mapLastIVData = new Dictionary<string, Dictionary<double, GreeksInfo>>();
        /// <summary>
        /// Display month to strike to the CPIV taken from the history tick matching the queried
        /// time. SnapHistoryIV copies from it.
        /// </summary>
        private Dictionary<string, Dictionary<double, GreeksInfo>> m_mapHistoryIVData = new Dictionary<string, Dictionary<double, GreeksInfo>>();
        /// <summary>
        /// Display month to strike to the curve drawn on the User line. DeleteIV sets a month's
        /// entry to null, and the snap handlers replace it with a fresh copy.
        /// </summary>
        private Dictionary<string, Dictionary<double, GreeksInfo>> m_mapRecordIVData = new Dictionary<string, Dictionary<double, GreeksInfo>>();
        /// <summary>
        /// Display month to the curve that GetSetting writes out. SaveIV and SetRecordIV store a
        /// reference to the record dictionary, so later writes into that same dictionary also show
        /// here.
        /// </summary>
        private Dictionary<string, Dictionary<double, GreeksInfo>> m_mapSaveIVData = new Dictionary<string, Dictionary<double, GreeksInfo>>();
        /// <summary>
        /// Strike to the "SetPRIADJ" instrument value. InitialMonthSymbol fills empty entries, and
        /// OnQuoteData adds underlying prices with an empty value when they are missing.
        /// </summary>
        private Dictionary<decimal, string> m_mapStrikeSuffix = new Dictionary<decimal, string>();
        private Dictionary<string, List<HistoryTickData>> m_mapHistoryTickData = new Dictionary<string, List<HistoryTickData>>();
        /// <summary>
        /// Latest price of m_strUnderlyingG. SnapIV adds it as an extra strike on the snapped
        /// curve.
        /// </summary>
        private Dictionary<string, double> m_mapUnderlyingGPrice = new Dictionary<string, double>();
        private Dictionary<string, double> m_mapUnderlyingGYPrice = new Dictionary<string, double>();
        /// <summary>
        /// IV values for m_strUnderlyingG, written when its greeks arrive. SnapIV reads the first
        /// map and SnapSettleIV reads the second.
        /// </summary>
        private Dictionary<string, double> m_mapUnderlyingGYIV = new Dictionary<string, double>();
        private Dictionary<string, double> m_mapUnderlyingGYPIV = new Dictionary<string, double>();
        /// <summary>
        /// Display month to ATM volatility, taken from the dated-future underlying's greeks.
        /// Standard-strike mode 3 divides by it, and all standard-strike modes need it.
        /// </summary>
        private Dictionary<string, double> m_mapATMIV = new Dictionary<string, double>();
        /// <summary>
        /// Strike parsed from each subscribed symbol's tail mapped to that symbol. The snap
        /// handlers keep only strikes present here, and DeleteIV picks its request symbol from the
        /// values.
        /// </summary>
        public Dictionary<decimal, string> m_mapPriceSymbol = new Dictionary<decimal, string>();
        private readonly RelayCommand m_objReloadDataCommand;
        private VolatilityCurveGraphView m_objView;
        private int m_iUniKey;
        private bool m_bIsDisplayStockSplit = false;
        /// <summary>
        /// When true, OnGreeksData returns on REAL greeks before any line is drawn, so live ticks
        /// do not move points while one is being edited.
        /// </summary>
        public bool m_bIsEditingPoint;
        /// <summary>
        /// Underlying price used by the last snap, taken from the live price by SnapIV or from the
        /// reference price by SnapSettleIV.
        /// </summary>
        public double m_dUnderlyingGPrice;

        /// <summary>
        /// Channels fetched in Initial. All but the last are subscribed there and unsubscribed in
        /// Dispose. The line-style channel is only published to.
        /// </summary>
        private IEventPlatform m_objProductInfoSelectionChangedEventPlatform;
        private IEventPlatform m_objATMVolatilityGraphChartClickEventPlatform;
        private IEventPlatform m_objToolbarIsDisplayStockSplitChangedEventPlatform;
        private IEventPlatform m_objProductInfoSnapIVEventPlatform;
        private IEventPlatform m_objProductInfoSnapSettleIVEventPlatform;
        private IEventPlatform m_objProductInfoSnapHistoryIVEventPlatform;
        private IEventPlatform m_objProductInfoDeleteIVEventPlatform;
        private IEventPlatform m_objProductInfoSaveIVEventPlatform;
        private IEventPlatform m_objATMLineStyleChangedEventPlatform;
        private IEventPlatform m_objVolatilityCurveGraphLineStyleChangedEventPlatform;

        /// <summary>
        /// Both flags read the module-wide setting each time, so a change to it takes effect on the
        /// next access.
        /// </summary>
        public bool UseDirectX => (VolCurveManagerModule.m_objIGobalSetting.UseDirectX == 1);
        public bool UseWingModel => (VolCurveManagerModule.m_objIGobalSetting.WingModel == 1);
        #endregion

        #region Constructor
        /// <summary>
        /// The collections are created here, so the view can bind before Initial. Nothing is
        /// subscribed until Initial runs.
        /// </summary>
        public VolatilityCurveGraphViewModel()
        {
            ChartSeries = new ObservableCollection<LineRenderableSeriesViewModel>();
            SelectorItem = new ObservableCollection<ChartLineControlViewModel>();
            Annotations = new ObservableCollection<AxisMarkerAnnotationViewModel>();
            // -1 means no standard-strike mode is active. Strike is the starting x axis.
            StandardStrikeMode = -1;
            SkewType = SkewType.Strike;
            AutoRange = true;
            m_objReloadDataCommand = new RelayCommand(OnReloadCommand);
        }

        /// <summary>
        /// Bound to ReloadDataCommand. The chart work runs asynchronously, so the log line is
        /// usually written before the reload finishes.
        /// </summary>
        private void OnReloadCommand()
        {
            ReloadChart();
            WriteLog();
        }

        /// <summary>
        /// Runs on a thread-pool task because GetOTMSymbols can block up to ten seconds per month.
        /// It replays the current month selection first and then the ATM click selection. A null
        /// message on either path does nothing.
        /// </summary>
        private void ReloadChart()
        {
            _ = Task.Run(() =>
            {
                OnMonthUpdated(m_objCurrentArgs);
                DoMonthUpdated(m_objATMArgs);
            });
        }
        #endregion

        #region Initial
        /// <summary>
        /// Must be called before the view model does anything else. The info object is cast to
        /// ClassificationsGroupInfo for its code, so another subtype throws here. With no symbols
        /// it returns after logging, leaving handlers and channels unattached. Every channel name
        /// carries the variety code and unique key, so messages published for another widget
        /// instance are not received.
        /// </summary>
        public void Initial(ClassTypeInfo objInfo, VolatilityCurveGraphView objView, int iUniKey)
        {
            m_objView = objView;
            m_strVarietyNameCode = ((ClassificationsGroupInfo)objInfo).Code;
            m_iUniKey = iUniKey;

            WriteLog();
            if (objInfo.SymbolInfoHashSet.Count == 0)
            {
                WriteLog("SymbolInfoHashSet is empty");
                return;
            }

            // Handlers are attached before InitialMonthSymbol subscribes the underlyings, so the
            // first quotes can already fill m_mapTradingPrice.
            m_objQuoteService.OnGreeksData += OnGreeksData;
            m_objQuoteService.OnQuoteData += OnQuoteData;
            m_objQuoteService.OnHistoryTickData += OnHistoryTickData;

            InitialMonthSymbol(objInfo);

            m_objProductInfoSelectionChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ProductInfoSelectionChanged-{0}-{1}", m_strVarietyNameCode, m_iUniKey));
            m_objProductInfoSelectionChangedEventPlatform.Subscribe(OnMonthUpdated);
            m_objATMVolatilityGraphChartClickEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ATMVolatilityGraphChartClick-{0}-{1}", m_strVarietyNameCode, m_iUniKey));
            m_objATMVolatilityGraphChartClickEventPlatform.Subscribe(OnATMVolatilityGraphChartClick);
            m_objToolbarIsDisplayStockSplitChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ToolbarIsDisplayStockSplitChanged-{0}-{1}", m_strVarietyNameCode, m_iUniKey));
            m_objToolbarIsDisplayStockSplitChangedEventPlatform.Subscribe(IsDisplayStockSplitChanged);

            m_objProductInfoSnapIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ProductInfoSnapIV-{0}-{1}", m_strVarietyNameCode, m_iUniKey));
            m_objProductInfoSnapIVEventPlatform.Subscribe(SnapIV);
            m_objProductInfoSnapSettleIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ProductInfoSnapSettleIV-{0}-{1}", m_strVarietyNameCode, m_iUniKey));
            m_objProductInfoSnapSettleIVEventPlatform.Subscribe(SnapSettleIV);
            m_objProductInfoSnapHistoryIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ProductInfoSnapHistoryIV-{0}-{1}", m_strVarietyNameCode, m_iUniKey));
            m_objProductInfoSnapHistoryIVEventPlatform.Subscribe(SnapHistoryIV);
            m_objProductInfoDeleteIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ProductInfoDeleteIV-{0}-{1}", m_strVarietyNameCode, m_iUniKey));
            m_objProductInfoDeleteIVEventPlatform.Subscribe(DeleteIV);
            m_objProductInfoSaveIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ProductInfoSaveIV-{0}-{1}", m_strVarietyNameCode, m_iUniKey));
            m_objProductInfoSaveIVEventPlatform.Subscribe(SaveIV);
            m_objATMLineStyleChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ATMLineStyleChanged-{0}-{1}", m_strVarietyNameCode, m_iUniKey));
            m_objATMLineStyleChangedEventPlatform.Subscribe(OnATMLineStyleChanged);
            // This channel is fetched but not subscribed; VolatilityCurveGraphColorChanged
            // publishes on it.
            m_objVolatilityCurveGraphLineStyleChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.VolatilityCurveGraphLineStyleChanged-{0}-{1}", m_strVarietyNameCode, m_iUniKey));
        }

        #region Symbol
        /// <summary>
        /// Walks the symbols in set order and starts a new month group whenever the display month
        /// differs from the previous symbol's. Each new group records its underlyings, resets its
        /// call and put lists, and subscribes the underlyings once. If a month shows up again after
        /// another month, its option lists restart, so the input must keep a month's symbols
        /// together. Any exception stops the walk and is logged.
        /// </summary>
        private void InitialMonthSymbol(ClassTypeInfo objInfo)
        {
            try
            {
                string strOldMonth = "";

                m_mapStrikeSuffix.Clear();
                foreach (SettlementSymbolInfo objSettlementSymbolInfo in objInfo.SymbolInfoHashSet)
                {
                    string strMonth = GlobalFunction.ConvertMonthToDisplay(objSettlementSymbolInfo.Month);
                    // A strike that fails decimal.Parse throws here and ends the walk for all
                    // later symbols.
                    decimal dStrike = decimal.Parse(GlobalFunction.ParseTCoreSymbol(objSettlementSymbolInfo.Symbol).Strike);

                    if (strOldMonth != strMonth)
                    {
                        string strUnderlying = TCoreAPI.Util.GetUnderlying(objSettlementSymbolInfo.Symbol);
                        string strUnderlying_F = TCoreAPI.Util.GetUnderlying_F(objSettlementSymbolInfo.Symbol);
                        // A symbol with a non-empty "SetPRIADJ" value, on a market other than SSE
                        // or SZSE, gets a mix symbol built from its first five dot parts plus
                        // ".mix". OnGreeksData checks the mix values when taking ATM volatility.
                        if (!string.IsNullOrEmpty(TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", objSettlementSymbolInfo.Symbol)))
                        {
                            string[] arrSymbol = objSettlementSymbolInfo.Symbol.Split(new char[] { '.' });
                            string strMarket = "";
                            if (arrSymbol.Length > 2)
                                strMarket = arrSymbol[2];

                            if (strMarket != "SSE" && strMarket != "SZSE")
                            {
                                string strTemp = arrSymbol[0] + "." + arrSymbol[1] + "." + arrSymbol[2] + "." + arrSymbol[3] + "." + arrSymbol[4] + ".mix";
                                m_mapMix[strOldMonth] = strTemp;
                            }
                        }

                        strOldMonth = strMonth;
                        m_mapUnderlyingF[strOldMonth] = strUnderlying_F;
                        m_mapUnderlying[strOldMonth] = strUnderlying;
                        WriteLog("set " + strOldMonth + " -> " + m_mapUnderlyingF[strOldMonth] + " -> " + m_mapUnderlying[strOldMonth]);

                        m_mapCallSymbols[strOldMonth] = new List<string>();
                        m_mapPutSymbols[strOldMonth] = new List<string>();

                        // SubQuote checks m_arrSubQuote again, so these checks only avoid an extra
                        // log line.
                        if (!m_arrSubQuote.Contains(strUnderlying))
                            SubQuote(strUnderlying);

                        if (!m_arrSubQuote.Contains(strUnderlying_F))
                            SubQuote(strUnderlying_F);
                    }

                    // A symbol is a call if it contains ".C."; every other symbol is treated as a
                    // put.
                    if (objSettlementSymbolInfo.Symbol.Contains(".C."))
                        m_mapCallSymbols[strOldMonth].Add(objSettlementSymbolInfo.Symbol);
                    else
                        m_mapPutSymbols[strOldMonth].Add(objSettlementSymbolInfo.Symbol);

                    // The IV maps get an empty dictionary for each month, but existing entries are
                    // kept, so a second call does not drop earlier data.
                    if (!m_mapLastIVData.ContainsKey(strOldMonth))
                        m_mapLastIVData[strOldMonth] = new Dictionary<double, GreeksInfo>();

                    if (!m_mapSaveIVData.ContainsKey(strOldMonth))
                        m_mapSaveIVData[strOldMonth] = new Dictionary<double, GreeksInfo>();

                    if (!m_mapHistoryIVData.ContainsKey(strOldMonth))
                        m_mapHistoryIVData[strOldMonth] = new Dictionary<double, GreeksInfo>();

                    // A strike keeps the first non-empty suffix found. An entry left empty is
                    // filled by a later symbol with the same strike.
                    if (!m_mapStrikeSuffix.ContainsKey(dStrike) || m_mapStrikeSuffix[dStrike] == "")
                        m_mapStrikeSuffix[dStrike] = TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", objSettlementSymbolInfo.Symbol);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion
        #region Parameter Setting
        /// <summary>
        /// Before serialising, it brings m_arrRestoreSettingHideLine in line with series
        /// visibility: visible series are removed and hidden ones added. Names of series no longer
        /// in the chart are kept. The result has "HideLine", an array of names, and "RecordIV", one
        /// object per month with "Month" and "Data", holding Strike, CPIV and Delta for each point.
        /// Returns null only if an exception was logged.
        /// </summary>
        public JObject GetSetting()
        {
            try
            {
                JObject objResult = new JObject();
                JArray arrRecordIV = new JArray();
                JArray arrHideLine = new JArray();

                foreach (LineRenderableSeriesViewModel objLineRenderableSeriesViewModel in ChartSeries)
                {
                    if (objLineRenderableSeriesViewModel.IsVisible)
                    {
                        int iIndex = m_arrRestoreSettingHideLine.IndexOf(objLineRenderableSeriesViewModel.DataSeries.SeriesName);
                        if (iIndex != -1)
                        {
                            m_arrRestoreSettingHideLine.RemoveAt(iIndex);
                        }
                    }
                    else
                    {
                        if (!m_arrRestoreSettingHideLine.Contains(objLineRenderableSeriesViewModel.DataSeries.SeriesName))
                        {
                            m_arrRestoreSettingHideLine.Add(objLineRenderableSeriesViewModel.DataSeries.SeriesName);
                        }
                    }
                }
                arrHideLine = new JArray(m_arrRestoreSettingHideLine);

                // Months whose saved entry is null are skipped, so they disappear from the output.
                foreach (KeyValuePair<string, Dictionary<double, GreeksInfo>> entry in m_mapSaveIVData)
                {
                    if (entry.Value != null)
                    {
                        JArray arrData = new JArray();
                        JObject objRecord = new JObject();
                        objRecord["Month"] = entry.Key;
                        foreach (KeyValuePair<double, GreeksInfo> entryDetail in entry.Value)
                        {
                            JObject objData = new JObject();
                            objData.Add("Strike", entryDetail.Key);
                            objData.Add("CPIV", entryDetail.Value.CPIV);
                            objData.Add("Delta", entryDetail.Value.Delta);
                            arrData.Add(objData);
                        }
                        objRecord.Add("Data", arrData);
                        arrRecordIV.Add(objRecord);
                    }
                }

                objResult.Add("RecordIV", arrRecordIV);
                objResult.Add("HideLine", arrHideLine);

                return objResult;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }

            return null;
        }

        /// <summary>
        /// Replaces the hidden-line list with the "HideLine" array and loads "RecordIV" through
        /// SetRecordIV. DoMonthUpdated feeds it the output of GetSetting, so the saved curves
        /// return to the record map before the chart is rebuilt.
        /// </summary>
        public void SetSetting(JObject objSetting)
        {
            try
            {
                JArray hideLine = JsonHelper.GetSafeJsonArrayData(objSetting, "HideLine");
                m_arrRestoreSettingHideLine.Clear();
                for (int i = 0; i < hideLine.Count; i++)
                {
                    m_arrRestoreSettingHideLine.Add(hideLine[i].ToString());
                }

                SetRecordIV(JsonHelper.GetSafeJsonArrayData(objSetting, "RecordIV"));
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Hides every selector whose name is in the stored list. It has to run after
        /// ProcessSelection has recreated the selectors, or there is nothing to hide.
        /// </summary>
        private void RestoreHideLine()
        {
            try
            {
                if (m_arrRestoreSettingHideLine != null)
                {
                    foreach (var item in SelectorItem)
                    {
                        if (m_arrRestoreSettingHideLine.Contains(item.Name))
                        {
                            item.SetLineVisible(false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// For each month object, reuses or creates the month's record dictionary and points the
        /// save map at that same dictionary. It then writes each point's CPIV and Delta under its
        /// strike, so a stored strike overwrites a live one. Missing fields read as 0.
        /// </summary>
        private void SetRecordIV(JArray arrRecordIV)
        {
            try
            {
                if (arrRecordIV != null)
                {
                    for (int i = 0; i < arrRecordIV.Count; i++)
                    {
                        string strMonth = JsonHelper.GetSafeJsonStringData(arrRecordIV[i] as JObject, "Month", "");
                        JArray arrData = arrRecordIV[i]["Data"] as JArray;

                        if (!m_mapRecordIVData.ContainsKey(strMonth))
                        {
                            m_mapRecordIVData[strMonth] = new Dictionary<double, GreeksInfo>();
                        }

                        // From here on, the save map and the record map share one dictionary for
                        // this month.
                        m_mapSaveIVData[strMonth] = m_mapRecordIVData[strMonth];
                        for (int j = 0; j < arrData.Count; j++)
                        {
                            JObject objData = arrData[j] as JObject;

                            double dStrike = JsonHelper.GetSafeJsonDoubleData(objData, "Strike", 0);
                            double dData1 = JsonHelper.GetSafeJsonDoubleData(objData, "CPIV", 0);
                            double dData2 = JsonHelper.GetSafeJsonDoubleData(objData, "Delta", 0);
                            if (!m_mapRecordIVData[strMonth].ContainsKey(dStrike))
                            {
                                m_mapRecordIVData[strMonth][dStrike] = new GreeksInfo();
                            }

                            m_mapRecordIVData[strMonth][dStrike].CPIV = dData1;
                            m_mapRecordIVData[strMonth][dStrike].Delta = dData2;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion
        #endregion

        #region Dispose
        /// <summary>
        /// Order matters. ResetData unsubscribes greeks and clears the chart, the quote
        /// subscriptions go next, then the channel handlers, then the quote-service handlers. The
        /// history cache is cleared last. An exception at any step is logged and skips the
        /// remaining steps.
        /// </summary>
        public void Dispose(bool bIsWidgetClose)
        {
            try
            {
                // ResetData uses Dispatcher.Invoke, so calling Dispose while the UI thread is
                // blocked would wait.
                ResetData();
                UnsubAllQuote();

                m_objProductInfoSelectionChangedEventPlatform?.Unsubscribe(OnMonthUpdated);
                m_objATMVolatilityGraphChartClickEventPlatform?.Unsubscribe(OnATMVolatilityGraphChartClick);
                m_objToolbarIsDisplayStockSplitChangedEventPlatform?.Unsubscribe(IsDisplayStockSplitChanged);
                m_objProductInfoSnapIVEventPlatform?.Unsubscribe(SnapIV);
                m_objProductInfoSnapSettleIVEventPlatform?.Unsubscribe(SnapSettleIV);
                m_objProductInfoSnapHistoryIVEventPlatform?.Unsubscribe(SnapHistoryIV);
                m_objProductInfoDeleteIVEventPlatform?.Unsubscribe(DeleteIV);
                m_objProductInfoSaveIVEventPlatform?.Unsubscribe(SaveIV);
                m_objATMLineStyleChangedEventPlatform?.Unsubscribe(OnATMLineStyleChanged);

                m_objQuoteService.OnGreeksData -= OnGreeksData;
                m_objQuoteService.OnQuoteData -= OnQuoteData;
                m_objQuoteService.OnHistoryTickData -= OnHistoryTickData;
                m_mapHistoryTickData.Clear();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region property
        /// <summary>
        /// ChartSeries, SelectorItem and Annotations only raise a change notification when a
        /// different collection instance is assigned; changes inside the collections rely on
        /// ObservableCollection.
        /// </summary>
        public ObservableCollection<LineRenderableSeriesViewModel> ChartSeries
        {
            get
            {
                return m_objModel.ChartSeries;
            }

            set
            {
                if (m_objModel.ChartSeries == value)
                {
                    return;
                }
                m_objModel.ChartSeries = value;
                RaisePropertyChanged(nameof(ChartSeries));
            }
        }

        public ObservableCollection<ChartLineControlViewModel> SelectorItem
        {
            get
            {
                return m_objModel.SelectorItem;
            }

            set
            {
                if (m_objModel.SelectorItem == value)
                {
                    return;
                }
                m_objModel.SelectorItem = value;
                RaisePropertyChanged(nameof(SelectorItem));
            }
        }

        public ObservableCollection<AxisMarkerAnnotationViewModel> Annotations
        {
            get
            {
                return m_objModel.Annotations;
            }

            set
            {
                if (m_objModel.Annotations == value)
                {
                    return;
                }
                m_objModel.Annotations = value;
                RaisePropertyChanged(nameof(Annotations));
            }
        }

        public ICommand ReloadDataCommand
        {
            get
            {
                return m_objReloadDataCommand;
            }
        }

        /// <summary>
        /// StandardStrike cannot be chosen here; it is only reached through StandardStrikeMode.
        /// Picking Delta or Strike clears the standard-strike mode and flips the x axis for Delta
        /// only. It then reloads, so every point is recomputed on the new axis.
        /// </summary>
        public SkewType SkewType
        {
            get
            {
                return m_objModel.SkewType;
            }
            set
            {
                if (value == SkewType.StandardStrike)
                    return;

                if (m_objModel.SkewType == value)
                    return;

                m_objModel.SkewType = value;
                // Setting -1 raises its change event but does not reload, because
                // StandardStrikeMode only reloads for values of 0 or more.
                StandardStrikeMode = -1;
                FlipXAxis = value == SkewType.Delta;
                ReloadChart();
                RaisePropertyChanged("SkewType");
                WriteLog($"SkewType:{value}");
            }
        }

        public bool IsShowStandardStrikePopup
        {
            get
            {
                return m_objModel.IsShowStandardStrikePopup;
            }
            set
            {
                if (m_objModel.IsShowStandardStrikePopup == value)
                    return;

                m_objModel.IsShowStandardStrikePopup = value;
                RaisePropertyChanged("IsShowStandardStrikePopup");
            }
        }

        public bool FlipXAxis
        {
            get
            {
                return m_objModel.FlipXAxis;
            }
            set
            {
                if (m_objModel.FlipXAxis == value)
                    return;

                m_objModel.FlipXAxis = value;
                RaisePropertyChanged("FlipXAxis");
            }
        }

        public bool AutoRange
        {
            get
            {
                return m_objModel.AutoRange;
            }
            set
            {
                if (m_objModel.AutoRange == value)
                    return;

                m_objModel.AutoRange = value;
                RaisePropertyChanged("AutoRange");
            }
        }

        /// <summary>
        /// A value from 0 to 3 picks one of the x formulas in DrawLine and writes
        /// SkewType.StandardStrike straight into the model, bypassing the SkewType setter. -1 only
        /// records the value. A value above 3 switches to StandardStrike, but no DrawLine case
        /// matches it, so every x stays NaN.
        /// </summary>
        public int StandardStrikeMode
        {
            get 
            {
                return m_objModel.StandardStrikeMode;
            }
            set
            {
                if (m_objModel.StandardStrikeMode == value)
                    return;

                m_objModel.StandardStrikeMode = value;
                RaisePropertyChanged("StandardStrikeMode");

                if (value >= 0)
                {
                    m_objModel.SkewType = SkewType.StandardStrike;
                    FlipXAxis = false;
                    ReloadChart();
                    RaisePropertyChanged("SkewType");
                    WriteLog($"StandardStrikeMode:{value}");
                }
            }
        }
        #endregion
        #region DisplayStockSplit event
        /// <summary>
        /// Expects a boxed bool; any other payload throws an invalid-cast exception, which is not
        /// caught here. The new flag changes which strikes ProcessStrikeCountSymbol keeps, so the
        /// current selection is rebuilt.
        /// </summary>
        private void IsDisplayStockSplitChanged(object obj)
        {
            bool bIsDisplayStockSplit = (bool)obj;
            WriteLog($"IsDisplayStockSplit:{bIsDisplayStockSplit}");
            m_bIsDisplayStockSplit = bIsDisplayStockSplit;

            if (m_objCurrentArgs != null)
                OnMonthUpdated(m_objCurrentArgs);
        }
        #endregion
        #region IV event
        /// <summary>
        /// Snapshots the latest live curve for the month given by the message text into the record
        /// map. When a live G price exists, strikes missing from m_mapPriceSymbol are pruned first,
        /// and the G price is added as one more strike with the G IV. The copy is taken before
        /// DeleteIV, which clears the User series and sends the unsubscribe request, and the copy
        /// is then drawn.
        /// </summary>
        private void SnapIV(object obj)
        {
            try
            {
                string strMonth = obj.ToString();

                if (m_mapLastIVData.ContainsKey(strMonth))
                {
                    Dictionary<double, GreeksInfo> dicInfo = m_mapLastIVData[strMonth];

                    if (m_mapUnderlyingGPrice.ContainsKey(m_strUnderlyingG))
                    {
                        double dPrice = m_mapUnderlyingGPrice[m_strUnderlyingG];
                        double dIV = m_mapUnderlyingGYIV[m_strUnderlyingG];
                        m_dUnderlyingGPrice = dPrice;

                        // Each double key is converted to decimal to compare against
                        // m_mapPriceSymbol, so a strike must match exactly after conversion to be
                        // kept.
                        var removeKeys = dicInfo.Keys.Cast<double>().ToList().FindAll(item => !m_mapPriceSymbol.Keys.Contains(Convert.ToDecimal(item)));
                        if (removeKeys.Count > 0)
                        {
                            for (int i = 0; i < removeKeys.Count; i++)
                            {
                                dicInfo.Remove(removeKeys[i]);
                            }
                        }

                        // If the G price equals an existing strike, that strike's CPIV is
                        // overwritten instead of a new point being added.
                        if (!dicInfo.ContainsKey(dPrice))
                        {
                            dicInfo[dPrice] = new GreeksInfo();
                        }

                        dicInfo[dPrice].CPIV = dIV;
                    }

                    // ToDictionary builds a new dictionary, so later pruning of m_mapLastIVData
                    // does not change the snapshot's keys.
                    var info = m_mapLastIVData[strMonth].ToDictionary(entry => entry.Key, entry => entry.Value);

                    WriteLog("Month:" + strMonth);
                    DeleteIV(strMonth);

                    m_mapRecordIVData[strMonth] = info;
                    DrawStoreIV(strMonth);
                }
                else
                {
                    WriteLog("cannot find Month:" + strMonth);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Same steps as SnapIV but with the G reference-price map and the G PreImpVol map. The
        /// snapshot therefore pins the underlying point to the settle-based values.
        /// </summary>
        private void SnapSettleIV(object obj)
        {
            try
            {
                string strMonth = obj.ToString();

                if (m_mapLastIVData.ContainsKey(strMonth))
                {
                    Dictionary<double, GreeksInfo> dicInfo = m_mapLastIVData[strMonth];

                    if (m_mapUnderlyingGYPrice.ContainsKey(m_strUnderlyingG))
                    {
                        double dPrice = m_mapUnderlyingGYPrice[m_strUnderlyingG];
                        double dIV = m_mapUnderlyingGYPIV[m_strUnderlyingG];
                        m_dUnderlyingGPrice = dPrice;

                        var removeKeys = dicInfo.Keys.Cast<double>().ToList().FindAll(item => !m_mapPriceSymbol.Keys.Contains(Convert.ToDecimal(item)));
                        if (removeKeys.Count > 0)
                        {
                            for (int i = 0; i < removeKeys.Count; i++)
                            {
                                dicInfo.Remove(removeKeys[i]);
                            }
                        }

                        if (!dicInfo.ContainsKey(dPrice))
                        {
                            dicInfo[dPrice] = new GreeksInfo();
                        }

                        dicInfo[dPrice].CPIV = dIV;
                    }

                    var info = m_mapLastIVData[strMonth].ToDictionary(entry => entry.Key, entry => entry.Value);

                    WriteLog("Month:" + strMonth);
                    DeleteIV(strMonth);

                    m_mapRecordIVData[strMonth] = info;
                    DrawStoreIV(strMonth);
                }
                else
                {
                    WriteLog("cannot find Month:" + strMonth);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Copies the month's history-time curve, built by ProcessHistoryTickData, into the record
        /// map and redraws it on the User line. No underlying point is added.
        /// </summary>
        private void SnapHistoryIV(object obj)
        {
            try
            {
                string strMonth = obj.ToString();

                if (m_mapHistoryIVData.ContainsKey(strMonth))
                {
                    var info = m_mapHistoryIVData[strMonth].ToDictionary(entry => entry.Key, entry => entry.Value);

                    WriteLog("Month:" + strMonth);
                    DeleteIV(strMonth);

                    m_mapRecordIVData[strMonth] = info;
                    DrawStoreIV(strMonth);
                }
                else
                {
                    WriteLog("cannot find Month:" + strMonth);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Draws every recorded point on the User line, but only when the month is the one
        /// currently selected and the record holds data. A null record, which DeleteIV leaves
        /// behind, draws nothing. Strikes are passed as the double's string form.
        /// </summary>
        private void DrawStoreIV(string strMonth)
        {
            try
            {
                if (m_mapRecordIVData.ContainsKey(strMonth))
                {
                    Dictionary<double, GreeksInfo> dicInfo = m_mapRecordIVData[strMonth];

                    WriteLog("Month:" + strMonth);
                    if (dicInfo != null && dicInfo.Count > 0 && m_objCurrentArgs != null && m_objCurrentArgs.SelectedMonth == strMonth)
                    {
                        WriteLog($"Month:{strMonth}, Count:{dicInfo.Count}");
                        foreach (KeyValuePair<double, GreeksInfo> entry in dicInfo)
                        {
                            DrawLine(Legend.User, strMonth, entry.Key.ToString(), entry.Value.CPIV, entry.Value.Delta);
                        }
                    }
                }
                else
                {
                    WriteLog("cannot find Month:" + strMonth);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Stores a reference to the month's record dictionary as its saved curve, so GetSetting
        /// writes it out. A month with a null record stores null, which GetSetting skips.
        /// </summary>
        private void SaveIV(object obj)
        {
            try
            {
                string strMonth = obj.ToString();

                if (m_mapRecordIVData.ContainsKey(strMonth))
                {
                    WriteLog("Month:" + strMonth);
                    m_mapSaveIVData[strMonth] = m_mapRecordIVData[strMonth];
                }
                else
                {
                    WriteLog("cannot find Month:" + strMonth);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Empties the User series only when the month is currently selected, then sets the record
        /// to null so the live User update in OnGreeksData stops. A month with no record entry
        /// throws on the first lookup, which is logged, and the request is not sent.
        /// </summary>
        private void DeleteIV(object obj)
        {
            try
            {
                string strMonth = obj.ToString();

                if (m_mapRecordIVData[strMonth] != null && m_objCurrentArgs != null && m_objCurrentArgs.SelectedMonth == strMonth && m_mapDataSeriesMonth.ContainsKey(Legend.User))
                {
                    m_mapDataSeriesMonth[Legend.User].Clear();
                }
                // Null rather than removal, so ContainsKey checks elsewhere still find the month.
                m_mapRecordIVData[strMonth] = null;

                JObject objRequest = new JObject();
                objRequest["RequestFunc"] = "Curve";

                string strSymbol = "";
                // Takes the first symbol starting with "TC.O" and rebuilds its first five dot
                // parts. The fourth part has the instrument's "SetPRIADJ" text removed, so a
                // fourth part "ABx" with value "x" becomes "AB". With no such symbol the request
                // goes out with an empty "Unsub".
                foreach (string item in m_mapPriceSymbol.Values)
                {
                    if (item.StartsWith("TC.O"))
                    {
                        string strCustom = TCoreAPI.Util.GetInstrumentInfo(item).SetPRIADJ;
                        string[] arrSymbol = item.Split(new char[] { '.' });

                        for (int i = 0; i <= 4; i++)
                        {
                            if (strSymbol.Length > 0)
                                strSymbol += ".";

                            if (i == 3 && !string.IsNullOrEmpty(strCustom))
                                strSymbol += arrSymbol[i].Replace(strCustom, "");
                            else
                                strSymbol += arrSymbol[i];
                        }
                        break;
                    }
                }

                objRequest["Unsub"] = strSymbol;
                // The request is a compact JSON object with "RequestFunc" set to "Curve" and the
                // symbol in "Unsub", passed to the greek service's custom setting call.
                string strSetting = objRequest.ToString(Formatting.None);

                VolCurveManagerModule.m_objGreekServices.SetCustomGreekSetting(strSetting);
                VolCurveManagerModule.m_objCommonLogs.Debug(this, $"[DeleteIV] SetCustomGreeksSetting {strSetting}");
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region Data
        /// <summary>
        /// Greeks are unsubscribed before the series are dropped, so new ticks stop arriving for
        /// symbols that are about to lose their chart. The clearing runs on the UI thread through
        /// Dispatcher.Invoke because the collections are bound to the view.
        /// </summary>
        private void ResetData()
        {
            UnsubAllGreeks();

            Application.Current.Dispatcher.Invoke(() =>
            {
                ChartSeries.Clear();
                m_mapDataSeriesAllMonth.Clear();
                m_mapDataSeriesMonth.Clear();
                m_mapPointInfo.Clear();
                m_mapPointInfoForMonth.Clear();

                SelectorItem.Clear();
                m_mapAnnotationsByDate.Clear();
                m_mapAnnotationsByStrike.Clear();
                Annotations.Clear();
            });
        }

        /// <summary>
        /// The month-selection channel handler and the reload path. The message is stored before
        /// processing, so later handlers check SelectedMonth against this one. A payload of another
        /// type stores null and nothing is drawn.
        /// </summary>
        private void OnMonthUpdated(object obj)
        {
            m_objCurrentArgs = obj as ChartHistoryUpdateArgs;
            DoMonthUpdated(m_objCurrentArgs);
        }

        /// <summary>
        /// Before anything is rebuilt, a GetSetting/SetSetting round trip captures current line
        /// visibility and copies saved curves back into the record map. Mode None rebuilds the
        /// whole chart and reapplies hidden lines. Mode Time only loads the history curve for the
        /// chosen time and leaves existing series in place.
        /// </summary>
        private void DoMonthUpdated(ChartHistoryUpdateArgs objArg)
        {
            try
            {
                if (objArg != null)
                {
                    WriteLog($"Mode:{objArg.Mode}, SelectedMonth:{objArg.SelectedMonth}");
                    SetSetting(GetSetting());

                    switch (objArg.Mode)
                    {
                        case SelectionMode.None:
                            {
                                ResetData();
                                ProcessSelection(objArg.SelectedMonth, objArg.DisplayMonth);
                                RestoreHideLine();
                                break;
                            }
                        case SelectionMode.Time:
                            {
                                ProcessHistoryTime(objArg.SelectedMonth, objArg.Time);
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Stores the query time that ProcessHistoryTickData matches against, then handles each
        /// out-of-the-money symbol. A symbol whose cached ticks already contain that exact time is
        /// drawn at once. Any other symbol gets a history request, and OnHistoryTickData draws it
        /// once the data arrives. GetOTMSymbols may block here waiting for a price.
        /// </summary>
        private void ProcessHistoryTime(string strMonth, DateTime objTime)
        {
            try
            {
                WriteLog($"Month:{strMonth}, Time:{objTime}");
                m_dtQryTime = objTime;

                List<string> arrSymbol = GetOTMSymbols(strMonth);
                if (arrSymbol == null)
                {
                    WriteLog("GetOTMSymbols is null");
                    return;
                }

                foreach (string item in arrSymbol)
                {
                    if (!ProcessHistoryTickData(item))
                    {
                        SubHistoryTick(item);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Requests the full history for the symbol with start and end both 0, the only combination
        /// OnHistoryTickData accepts. The list entry must be added before the request so the reply
        /// is not filtered out.
        /// </summary>
        private void SubHistoryTick(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("Symbol is empty");
                    return;
                }

                m_arrSubHistoryQuote.Add(strSymbol);
                m_objQuoteService.SubHistoryTick(strSymbol, 0, 0, "");

                WriteLog(strSymbol);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Removes every copy of the symbol and sends one unsubscribe per copy. The i-- step stays
        /// on the same index after RemoveAt, so adjacent duplicates are not skipped.
        /// </summary>
        private void UnsubHistoryTick(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("Symbol is empty");
                    return;
                }

                for (int i = 0; i < m_arrSubHistoryQuote.Count; i++)
                {
                    if (m_arrSubHistoryQuote[i] == strSymbol)
                    {
                        m_arrSubHistoryQuote.RemoveAt(i);
                        m_objQuoteService.UnSubHistoryTick(strSymbol, 0, 0, "");

                        WriteLog(strSymbol);
                        i--;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Returns the month's out-of-the-money option symbols, ordered as ProcessStrikeCountSymbol
        /// builds them, or null when the month is empty, unknown, lacks a price in time or hits any
        /// exception. The underlying is parsed again to choose whether its price is keyed by
        /// variety or by month.
        /// </summary>
        private List<string> GetOTMSymbols(string strMonth)
        {
            try
            {
                int iIndex = -1;
                bool bIsMatchPrice = false;
                List<string> arrSymbol = new List<string>();

                if (string.IsNullOrEmpty(strMonth))
                {
                    WriteLog("Month is empty");
                    return null;
                }

                if (!m_mapUnderlying.ContainsKey(strMonth))
                {
                    WriteLog("cannot find " + strMonth + " in m_mapUnderlying");
                    return null;
                }

                TCoreSymbolInfo objSymbolInfo = GlobalFunction.ParseTCoreSymbol(m_mapUnderlying[strMonth]);
                // The key rule here must match the one in OnQuoteData, or the wait below always
                // runs out.
                if (objSymbolInfo.Type == "S" || (objSymbolInfo.Type == "F" && string.IsNullOrEmpty(objSymbolInfo.Month)))
                {
                    // Blocks this thread until OnQuoteData has stored a price, or for at most 10
                    // seconds: with no price the lookup below throws and null is returned.
                    // Spot and continuous-future underlyings are keyed by variety, and dated
                    // futures by display month. This method must therefore run off the UI thread,
                    // and the underlying must already be subscribed.
                    SpinWait.SpinUntil(() => m_mapTradingPrice.ContainsKey(objSymbolInfo.Variety), 10000);
                    GetParIndex(m_mapCallSymbols[strMonth], m_mapTradingPrice[objSymbolInfo.Variety], ref iIndex, ref bIsMatchPrice);
                    WriteLog(string.Format("[{0}] -> {1}", objSymbolInfo.Variety, m_mapTradingPrice[objSymbolInfo.Variety]));
                }
                else
                {
                    SpinWait.SpinUntil(() => m_mapTradingPrice.ContainsKey(strMonth), 10000);
                    GetParIndex(m_mapCallSymbols[strMonth], m_mapTradingPrice[strMonth], ref iIndex, ref bIsMatchPrice);
                    WriteLog(string.Format("[{0}] -> {1}", strMonth, m_mapTradingPrice[strMonth]));
                }

                // The flag is read at call time, so IsDisplayStockSplitChanged has to rebuild the
                // selection for a change to show.
                ProcessStrikeCountSymbol(ref arrSymbol, m_mapCallSymbols[strMonth], m_mapPutSymbols[strMonth], iIndex, bIsMatchPrice, m_bIsDisplayStockSplit);

                return arrSymbol;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the whole chart for a selection. The seven legend series are created first,
        /// then each listed month gets its own series, annotation and selector, and its
        /// out-of-the-money options are subscribed to greeks. The stored user curve for the
        /// selected month is drawn last. Chart objects are built on the UI thread, but the symbol
        /// lookup, which may block, runs on the calling thread.
        /// </summary>
        private void ProcessSelection(string strSelectedMonth, List<string> arrMonth)
        {
            try
            {
                // The second argument is a color index handed to the selector; the month series
                // use their list position instead.
                CreateLine(Legend.FitIV, 8);
                CreateLine(Legend.BIV, 12);
                CreateLine(Legend.SIV, 13);
                CreateLine(Legend.Settle, 9);
                CreateLine(Legend.YCloseImpVol, 7);
                CreateLine(Legend.User, 10);
                CreateLine(Legend.Historical, 11);

                for (int i = 0; i < arrMonth.Count; i++)
                {
                    ChartLineControlViewModel objSelector = new ChartLineControlViewModel();
                    LineRenderableSeriesViewModel objLineRenderable = new LineRenderableSeriesViewModel();
                    XyDataSeries<double, double> objDataSeries = new XyDataSeries<double, double>();
                    AxisMarkerAnnotationViewModel objAnnotation = new AxisMarkerAnnotationViewModel();
                    string strMonth = arrMonth[i];

                    // Dispatcher.Invoke blocks until the UI thread has added the month series, so
                    // its data series is registered before any greeks for the month can be drawn.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            objLineRenderable.DataSeries = objDataSeries;
                            objLineRenderable.PointMarker = new EllipsePointMarker();
                            objDataSeries.SeriesName = strMonth;
                            ChartSeries.Add(objLineRenderable);

                            m_mapDataSeriesAllMonth[strMonth] = objDataSeries;
                            m_mapAnnotationsByDate[strMonth] = objAnnotation;
                            Annotations.Add(objAnnotation);

                            objSelector.Initial(m_strVarietyNameCode, m_iUniKey, strMonth, i, true, objLineRenderable, true, objAnnotation);
                            objSelector.ColorChanged += VolatilityCurveGraphColorChanged;

                            SelectorItem.Add(objSelector);
                        }
                        catch (Exception ex)
                        {
                            WriteLog(string.Format("{0}", ex), true);
                        }
                    });

                    // An empty list makes the index below throw. The outer catch logs it, and
                    // later months and the stored-curve redraw are skipped.
                    List<string> arrOTMSymbols = GetOTMSymbols(strMonth);
                    if (arrOTMSymbols != null)
                    {
                        m_strUnderlyingG = TCoreAPI.Util.GetSingleInstrumentInfo("Underlying.G", arrOTMSymbols[0]);

                        // The month's dated-future underlying is added to the greeks list, so its
                        // volatility ticks can fill m_mapATMIV.
                        arrOTMSymbols.Add(TCoreAPI.Util.GetUnderlying_F(arrOTMSymbols[0]));

                        SubQuote(m_strUnderlyingG);
                        for (int j = 0; j < arrOTMSymbols.Count; j++)
                        {
                            SubGreeks(arrOTMSymbols[j]);

                            // Dot parts from the seventh onward are joined back with dots and read
                            // as the strike. For a tail "2" and "5" the key is 2.5. Entries whose
                            // tail is not a decimal, such as a symbol with no seventh part, are
                            // not mapped.
                            var sourceStr = arrOTMSymbols[j].Split(new char[] { '.' });
                            string resultStr = "";
                            for (int k = 6; k < sourceStr.Length; k++)
                            {
                                if (resultStr.Length > 0)
                                    resultStr += ".";

                                resultStr += sourceStr[k];
                            }
                            decimal decimalStr;
                            if (decimal.TryParse(resultStr, out decimalStr))
                            {
                                m_mapPriceSymbol[decimalStr] = arrOTMSymbols[j];
                            }
                        }
                    }
                }

                DrawStoreIV(strSelectedMonth);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #region Line Style
        /// <summary>
        /// On any one line's style change, publishes the name, color and thickness of every
        /// selector with the variety code. The paired ATM view can then copy them all.
        /// </summary>
        private void VolatilityCurveGraphColorChanged(string strName, Color daColor, int iThickness)
        {
            try
            {
                List<LineInfo> arrLineInfo = new List<LineInfo>();
                DataObject objData = new DataObject();
                objData.SetData("LineInfo", arrLineInfo);
                objData.SetData("VarietyNameCode", m_strVarietyNameCode);

                for (int i = 0; i < SelectorItem.Count; i++)
                {
                    LineInfo objLineInfo = new LineInfo();
                    objLineInfo.Name = SelectorItem[i].Name;
                    objLineInfo.LineColor = SelectorItem[i].LineColor.Color;
                    objLineInfo.LineThickness = SelectorItem[i].LineThickness;

                    arrLineInfo.Add(objLineInfo);
                }

                m_objVolatilityCurveGraphLineStyleChangedEventPlatform.Publish(objData);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Applies line styles published by the paired ATM view, matching selectors by name and
        /// ignoring messages for another variety code. It runs on the UI thread because it changes
        /// bound selector properties.
        /// </summary>
        private void OnATMLineStyleChanged(object obj)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    DataObject objData = (obj as DataObject);
                    List<LineInfo> arrLineInfo = (objData.GetData("LineInfo") as List<LineInfo>);
                    if ((objData.GetData("VarietyNameCode") as string) != m_strVarietyNameCode)
                        return;

                    foreach (LineInfo item in arrLineInfo)
                    {
                        for (int i = 0; i < SelectorItem.Count; i++)
                        {
                            if (SelectorItem[i].Name == item.Name)
                            {
                                SelectorItem[i].SetLineStyle(item.LineColor, item.LineThickness);
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("{0}", ex), true);
                }
            });
        }
        #endregion
        #endregion

        #region Symbol
        /// <summary>
        /// Builds the out-of-the-money list outward from iMiddleIndex, treating call and put lists
        /// as sharing strike order. With strikes 90 to 110 in steps of 5 and a price of 100, the
        /// index is 2 and matches. The result is put 100, calls 105 and 110, then puts 95 and 90.
        /// At a price of 102 the index is still 2 but does not match, giving calls 105 and 110,
        /// then puts 100, 95, 90. Stock-split symbols are kept only when the flag is set.
        /// </summary>
        public void ProcessStrikeCountSymbol(ref List<string> arrSymbol, List<string> arrSourceCall, List<string> arrSourcePut, int iMiddleIndex, bool bIsMatchPrice, bool bIsDisplayStockSplit)
        {
            int index = 1;
            WriteLog($"Call Count:{arrSourceCall.Count}, Put Count:{arrSourcePut.Count}, MiddleIndex:{iMiddleIndex}, IsMatchPrice:{bIsMatchPrice}, IsDisplayStockSplit:{bIsDisplayStockSplit}");
            // On an exact match the at-the-money strike appears once, as its put, and the put loop
            // below starts one step lower to avoid repeating it.
            if (bIsMatchPrice)
                arrSymbol.Add(arrSourcePut[iMiddleIndex]);

            while (true)
            {
                if (iMiddleIndex + index >= arrSourceCall.Count)
                    break;

                if (bIsDisplayStockSplit || !GlobalFunction.IsStockSplit(arrSourceCall[iMiddleIndex + index]))
                    arrSymbol.Add(arrSourceCall[iMiddleIndex + index]);

                index++;
            }

            if (bIsMatchPrice)
                index = 1;
            else
                index = 0;

            while (true)
            {
                if (iMiddleIndex - index < 0)
                    break;

                if (bIsDisplayStockSplit || !GlobalFunction.IsStockSplit(arrSourcePut[iMiddleIndex - index]))
                    arrSymbol.Add(arrSourcePut[iMiddleIndex - index]);

                index++;
            }
        }

        /// <summary>
        /// Scans for the first strike at or above the price; the result is the strike just below
        /// the price only if the list is in ascending order. An equal strike gives its own index
        /// with the match flag set; otherwise the previous index is used, or 0 when the first
        /// strike is already higher. With no strike at or above the price, an empty list or a parse
        /// failure, the index falls back to Count / 2, and the flag stays unchanged.
        /// </summary>
        public void GetParIndex(List<string> arrData, decimal dTradingPrice, ref int iIndex, ref bool bIsMatchPrice)
        {
            try
            {
                if (arrData.Count != 0)
                {
                    for (int i = 0; i < arrData.Count; i++)
                    {
                        decimal dStrike = decimal.Parse(GlobalFunction.ParseTCoreSymbol(arrData[i]).Strike);
                        if (dTradingPrice <= dStrike)
                        {
                            if (dTradingPrice == dStrike)
                            {
                                iIndex = i;
                                bIsMatchPrice = true;
                            }
                            else
                            {
                                iIndex = i - 1 >= 0 ? i - 1 : i;
                            }
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }

            // Reached only when the loop did not return. For 5 strikes all below the price the
            // index becomes 2, and for an empty list it becomes 0.
            iIndex = arrData.Count / 2;
        }
        #endregion

        #region Chart
        /// <summary>
        /// Creates one legend series on the UI thread and registers it in the legend series map,
        /// the legend point map, the strike-keyed annotation map and the selector list. It must run
        /// before DrawLine is called for that legend, or the draw is skipped.
        /// </summary>
        private void CreateLine(Legend enumType, int iColorIndex)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    ChartLineControlViewModel objSelector = new ChartLineControlViewModel();
                    LineRenderableSeriesViewModel objLineRenderable = new LineRenderableSeriesViewModel();
                    XyDataSeries<double, double> objDataSeries = new XyDataSeries<double, double>();
                    AxisMarkerAnnotationViewModel objAnnotation = new AxisMarkerAnnotationViewModel();

                    // Bid and ask IV series show only markers, from templates in the view's
                    // resources, with zero stroke thickness. Every other legend gets ellipse
                    // markers on a drawn line.
                    if (enumType == Legend.BIV)
                    {
                        ControlTemplate template = m_objView.FindResource("BidPointMarkerStyle") as ControlTemplate;
                        SpritePointMarker marker = new SpritePointMarker();
                        marker.DataContext = marker;
                        marker.PointMarkerTemplate = template;
                        objLineRenderable.PointMarker = marker;
                        objLineRenderable.StrokeThickness = 0;
                    }
                    else if (enumType == Legend.SIV)
                    {
                        ControlTemplate template = m_objView.FindResource("AskPointMarkerStyle") as ControlTemplate;
                        SpritePointMarker marker = new SpritePointMarker();
                        marker.DataContext = marker;
                        marker.PointMarkerTemplate = template;
                        objLineRenderable.PointMarker = marker;
                        objLineRenderable.StrokeThickness = 0;
                    }
                    else
                    {
                        objLineRenderable.PointMarker = new EllipsePointMarker();
                    }
                    objLineRenderable.DataSeries = objDataSeries;
                    objDataSeries.SeriesName = GlobalFunction.LegendTypeToString(enumType);
                    ChartSeries.Add(objLineRenderable);

                    m_mapDataSeriesMonth[enumType] = objDataSeries;
                    m_mapPointInfo[enumType] = new Dictionary<string, Point>();
                    m_mapAnnotationsByStrike[GlobalFunction.LegendTypeToString(enumType)] = objAnnotation;
                    Annotations.Add(objAnnotation);

                    objSelector.Initial(m_strVarietyNameCode, m_iUniKey, GlobalFunction.LegendTypeToString(enumType), iColorIndex, true, objLineRenderable, true, objAnnotation);
                    objSelector.ColorChanged += VolatilityCurveGraphColorChanged;
                    SelectorItem.Add(objSelector);
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("{0}", ex), true);
                }
            });
        }
        #endregion
        #region Quote
        /// <summary>
        /// Subscribes once per symbol and ignores empty strings. Nothing else removes entries
        /// except UnsubAllQuote.
        /// </summary>
        private void SubQuote(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("Symbol is empty");
                    return;
                }

                if (!m_arrSubQuote.Contains(strSymbol))
                {
                    m_arrSubQuote.Add(strSymbol);
                    m_objQuoteService.SubSymbol(strSymbol);
                    WriteLog(strSymbol);
                }
                else
                {
                    WriteLog("is subscribed. " + strSymbol);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void UnsubAllQuote()
        {
            try
            {
                for (int i = 0; i < m_arrSubQuote.Count; i++)
                {
                    m_objQuoteService.UnSubSymbol(m_arrSubQuote[i]);
                    WriteLog(m_arrSubQuote[i]);
                    // RemoveAt(i--) followed by the loop's i++ keeps i at 0, so the list is
                    // emptied front to back, with one unsubscribe per entry.
                    m_arrSubQuote.RemoveAt(i--);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region Greeks
        /// <summary>
        /// No duplicate check, unlike SubQuote. A symbol requested twice appears twice, and
        /// UnsubAllGreeks sends two unsubscribes for it.
        /// </summary>
        private void SubGreeks(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("Symbol is empty");
                    return;
                }

                m_arrSubGreeks.Add(strSymbol);
                m_objQuoteService.SubGreeks(strSymbol, "");
                WriteLog(strSymbol);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        private void UnsubAllGreeks()
        {
            try
            {
                for (int i = 0; i < m_arrSubGreeks.Count; i++)
                {
                    m_objQuoteService.UnSubGreeks(m_arrSubGreeks[i], "");
                    WriteLog(m_arrSubGreeks[i]);
                    m_arrSubGreeks.RemoveAt(i--);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region Draw Line
        /// <summary>
        /// Adds or replaces the strike's point on the month's series, then rebuilds the whole
        /// series sorted by x. NaN values are skipped, and so is any point before the month has a
        /// TD time.
        /// </summary>
        private void DrawLine(string strMonth, string strStrike, double dValue, double dDelta)
        {
            try
            {
                if (double.IsNaN(dValue))
                    return;

                string strTDTime;
                if (!m_mapTDTime.TryGetValue(strMonth, out strTDTime))
                    return;

                double dCountdownDays;
                if (!GetCountdownDays(strTDTime, out dCountdownDays))
                    return;

                if (m_mapDataSeriesAllMonth.ContainsKey(strMonth))
                {
                    XyDataSeries<double, double> dataSeries = m_mapDataSeriesAllMonth[strMonth];
                    double dXAxis = double.NaN;

                    if (!m_mapPointInfoForMonth.ContainsKey(strMonth))
                        m_mapPointInfoForMonth[strMonth] = new Dictionary<string, Point>();

                    // The x value depends on the current axis choice: the delta percentage, the
                    // strike itself, or a moneyness form. Points already drawn keep their old x
                    // until the next rebuild.
                    switch (SkewType)
                    {
                        case SkewType.Delta:
                            dXAxis = dDelta;
                            break;
                        case SkewType.Strike:
                            double.TryParse(strStrike, out dXAxis);
                            break;
                        case SkewType.StandardStrike:
                            decimal dTradingPrice;
                            double dATMIV;
                            double dStrike;
                            if (m_mapTradingPrice.TryGetValue(strMonth, out dTradingPrice) &&
                                m_mapATMIV.TryGetValue(strMonth, out dATMIV) &&
                                double.TryParse(strStrike, out dStrike))
                            {
                                // All four standard-strike modes start from moneyness K/F against
                                // the month's trading price. For example, strike 110 against a
                                // price of 100 gives 1.1. Mode 1 takes ln(1.1) ≈ 0.0953. Mode 2
                                // divides that by the countdown value. Mode 3 also
                                // divides by the month's ATM IV. Without a price or an ATM IV for
                                // the month, dXAxis stays NaN.
                                double dK_ATM = (double)((decimal)dStrike / dTradingPrice);
                                switch(StandardStrikeMode)
                                {
                                    case 0:
                                        dXAxis = dK_ATM;
                                        break;
                                    case 1:
                                        dXAxis = Math.Log(dK_ATM);
                                        break;
                                    case 2:
                                        dXAxis = Math.Log(dK_ATM) / dCountdownDays;
                                        break;
                                    case 3:
                                        dXAxis = Math.Log(dK_ATM) / (dATMIV * dCountdownDays);
                                        break;
                                }
                            }
                            break;
                    }

                    Dictionary<string, Point> arrPointInfoForMonth = m_mapPointInfoForMonth[strMonth];
                    arrPointInfoForMonth[strStrike] = new Point(dXAxis, dValue);

                    // SuspendUpdates holds rendering until the clear and append finish, so the
                    // chart never draws a half-built series. The SortedDictionary orders points by
                    // x as the line series needs; two strikes with the same x leave only the later
                    // one.
                    using (dataSeries.SuspendUpdates())
                    {
                        SortedDictionary<double, double> dict = new SortedDictionary<double, double>();
                        dataSeries.Clear();
                        foreach (KeyValuePair<string, Point> item in arrPointInfoForMonth)
                        {
                            dict[item.Value.X] = item.Value.Y;
                        }
                        dataSeries.Append(dict.Keys, dict.Values);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Same rules as the month overload, but writes into one legend's series and point map. It
        /// only draws when CreateLine has run for the legend, which ResetData undoes.
        /// </summary>
        private void DrawLine(Legend enumType, string strMonth, string strStrike, double dValue, double dDelta)
        {
            try
            {
                if (double.IsNaN(dValue))
                    return;

                string strTDTime;
                if (!m_mapTDTime.TryGetValue(strMonth, out strTDTime))
                    return;

                double dCountdownDays;
                if (!GetCountdownDays(strTDTime, out dCountdownDays))
                    return;

                if (m_mapDataSeriesMonth.ContainsKey(enumType))
                {
                    XyDataSeries<double, double> dataSeries = m_mapDataSeriesMonth[enumType];
                    Dictionary<string, Point> arrPointInfo = m_mapPointInfo[enumType];
                    double dXAxis = double.NaN;

                    switch (SkewType)
                    {
                        case SkewType.Delta:
                            dXAxis = dDelta;
                            break;
                        case SkewType.Strike:
                            double.TryParse(strStrike, out dXAxis);
                            break;
                        case SkewType.StandardStrike:
                            decimal dTradingPrice;
                            double dATMIV;
                            double dStrike;
                            if (m_mapTradingPrice.TryGetValue(strMonth, out dTradingPrice) &&
                                m_mapATMIV.TryGetValue(strMonth, out dATMIV) &&
                                double.TryParse(strStrike, out dStrike))
                            {
                                double dK_ATM = (double)((decimal)dStrike / dTradingPrice);
                                switch (StandardStrikeMode)
                                {
                                    case 0:
                                        dXAxis = dK_ATM;
                                        break;
                                    case 1:
                                        dXAxis = Math.Log(dK_ATM);
                                        break;
                                    case 2:
                                        dXAxis = Math.Log(dK_ATM) / dCountdownDays;
                                        break;
                                    case 3:
                                        dXAxis = Math.Log(dK_ATM) / (dATMIV * dCountdownDays);
                                        break;
                                }
                            }
                            break;
                    }

                    // A null strike still triggers a rebuild, but no point is added.
                    if (strStrike != null)
                    {
                        arrPointInfo[strStrike] = new Point(dXAxis, dValue);
                    }

                    using (dataSeries.SuspendUpdates())
                    {
                        SortedDictionary<double, double> dict = new SortedDictionary<double, double>();
                        dataSeries.Clear();
                        foreach (KeyValuePair<string, Point> item in arrPointInfo)
                        {
                            dict[item.Value.X] = item.Value.Y;
                        }
                        dataSeries.Append(dict.Keys, dict.Values);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion
        #region Callback
        /// <summary>
        /// Turns each quote into a decimal price for the underlying lookups. The m_strUnderlyingG
        /// quote is diverted to its own price maps and never reaches m_mapTradingPrice. A spot or
        /// continuous future is stored by variety. A dated future is stored under each display
        /// month whose underlying is that future. Non-"-" strings that fail decimal.Parse throw and
        /// are logged.
        /// </summary>
        private void OnQuoteData(string strSymbol, QuoteData objData)
        {
            try
            {
                if (!m_arrSubQuote.Contains(strSymbol) && strSymbol != m_strUnderlyingG)
                    return;

                decimal dTradingPrice;
                // With no trade yet ("-"), the previous close stands in. If both are missing the
                // tick is dropped, so no price is stored and GetOTMSymbols waits until it gives up.
                if (objData.TradingPriceString == "-")
                {
                    if (objData.YClosedPriceString == "-")
                    {
                        WriteLog(strSymbol + " TradingPrice error!!");
                        return;
                    }
                    dTradingPrice = decimal.Parse(objData.YClosedPriceString);
                }
                else
                {
                    dTradingPrice = decimal.Parse(objData.TradingPriceString);
                }
                // Missing previous-close and reference prices become 0, and the positive checks
                // below then leave the G maps unchanged.
                decimal dTradingPrice_Y = default(decimal);
                if (objData.YClosedPriceString == "-")
                    dTradingPrice_Y = default(decimal);
                else
                    dTradingPrice_Y = decimal.Parse(objData.YClosedPriceString);

                decimal dTradingPrice_RP = default(decimal);
                if (objData.ReferencePriceString == "-")
                    dTradingPrice_RP = default(decimal);
                else
                    dTradingPrice_RP = decimal.Parse(objData.ReferencePriceString);

                if (objData.Symbol == m_strUnderlyingG)
                {
                    if (dTradingPrice > 0)
                    {
                        // Only positive prices are kept, so a zero or negative quote leaves the
                        // previous G price in place.
                        m_mapUnderlyingGPrice[m_strUnderlyingG] = (double)dTradingPrice;
                        if (!m_mapStrikeSuffix.ContainsKey(dTradingPrice))
                                m_mapStrikeSuffix[dTradingPrice] = "";
                    }

                    if (dTradingPrice_Y > 0)
                    {
                        m_mapUnderlyingGYPrice[m_strUnderlyingG] = (double)dTradingPrice_RP;
                        if (!m_mapStrikeSuffix.ContainsKey(dTradingPrice_RP))
                                m_mapStrikeSuffix[dTradingPrice_RP] = "";
                    }

                    return;
                }

                TCoreSymbolInfo objSymbolInfo = GlobalFunction.ParseTCoreSymbol(strSymbol);
                if (objSymbolInfo.Type == "S" || (objSymbolInfo.Type == "F" && string.IsNullOrEmpty(objSymbolInfo.Month)))
                {
                    m_mapTradingPrice[objSymbolInfo.Variety] = dTradingPrice;
                }
                else if (objSymbolInfo.Type == "F")
                {
                    // One future can serve several months, so every matching month gets the same
                    // price.
                    foreach (string strMonth in m_mapUnderlyingF.Keys)
                    {
                        if (m_mapUnderlyingF[strMonth] == objSymbolInfo.Symbol)
                        {
                            m_mapTradingPrice[strMonth] = dTradingPrice;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        /// <summary>
        /// Handles each greeks tick for a subscribed symbol, and only after a selection exists. The
        /// month's TD time is recorded first. IV fields read "-" as NaN, and the delta becomes a 0
        /// to 100 percentage. Ticks from the month's dated-future underlying set the ATM IV. Option
        /// ticks update the month series, the cache for snapshots, and the legend series when the
        /// month is selected. REAL ticks also move the User line while a recorded curve exists.
        /// </summary>
        private void OnGreeksData(string strSymbol, GreeksData objData)
        {
            try
            {
                if (!m_arrSubGreeks.Contains(strSymbol))
                    return;

                TCoreSymbolInfo objSymbolInfo = GlobalFunction.ParseTCoreSymbol(strSymbol);
                if (objSymbolInfo == null || objSymbolInfo.Month == null)
                    return;

                if (m_objCurrentArgs != null)
                {
                    double dTrueVolatility, dSIV, dBIV, dPreImpVol, dYCloseImpVol, dImpVol, dMIV;
                    string strMonth = GlobalFunction.ConvertMonthToDisplay(objSymbolInfo.Month);
                    // Stored before any draw, because both DrawLine overloads return early until
                    // this entry exists.
                    m_mapTDTime[strMonth] = objData.TDTimeString;

                    dTrueVolatility = dSIV = dBIV = dPreImpVol = dYCloseImpVol = dImpVol = dMIV = double.NaN;
                    double dDelta = double.NaN;
                    // Negative deltas are shifted by 1 before scaling. A put delta of -0.25
                    // becomes 75, and a call delta of 0.3 becomes 30.
                    if (objData.DeltaString != "-")
                    {
                        dDelta = double.Parse(objData.DeltaString);
                        if (dDelta < 0)
                            dDelta += 1;
                        dDelta = dDelta * 100;
                    }

                    if (objData.CPIVString != "-")
                        dTrueVolatility = double.Parse(objData.CPIVString);

                    if (objData.SIVString != "-")
                        dSIV = double.Parse(objData.SIVString);

                    if (objData.BIVString != "-")
                        dBIV = double.Parse(objData.BIVString);

                    if (objData.PreImpVolString != "-")
                        dPreImpVol = double.Parse(objData.PreImpVolString);

                    if (objData.YCloseImpVolString != "-")
                        dYCloseImpVol = double.Parse(objData.YCloseImpVolString);

                    if (objData.ImpVolString != "-")
                        dImpVol = double.Parse(objData.ImpVolString);

                    // With the wing model on, the fit line shows ImpVol instead of MIV.
                    if (UseWingModel)
                        dMIV = dImpVol;
                    else
                    {
                        if (objData.MIVString != "-")
                            dMIV = double.Parse(objData.MIVString);
                    }

                    // A symbol among the mix values never sets the ATM IV. A dated-future
                    // underlying sets it whenever its volatility is present.
                    if (!(m_mapMix.Values.Contains(strSymbol) && objData.VolatilityString != "-"))
                    {
                        if (m_mapUnderlyingF.Values.Contains(strSymbol) && objData.VolatilityString != "-")
                        {
                            m_mapATMIV[strMonth] = double.Parse(objData.VolatilityString);
                        }
                    }
                    if (objData.GreeksType == "REAL")
                    {
                        double dIV = double.NaN;

                        // This return exits the whole handler, so during point editing REAL ticks
                        // do not reach the G maps or any line below.
                        if (m_bIsEditingPoint)
                            return;

                        if (objData.C0_ImpVolString != "-")
                            dIV = double.Parse(objData.C0_ImpVolString);

                        if (!double.IsNaN(dIV))
                        {
                            if (objData.Symbol == m_strUnderlyingG)
                            {
                                // The live C0 IV replaces the recorded point only while the
                                // month's record holds data; after DeleteIV sets it to null, the
                                // User line stops following live ticks.
                                if (m_mapLastIVData.ContainsKey(strMonth))
                                {
                                    Dictionary<double, GreeksInfo> dicInfo = m_mapRecordIVData[strMonth];
                                    if (dicInfo != null && dicInfo.Count > 0)
                                    {
                                        DrawLine(Legend.User, strMonth, objSymbolInfo.Variety, dIV, dDelta);
                                    }
                                }
                            }
                            else
                            {
                                if (m_mapLastIVData.ContainsKey(strMonth))
                                {
                                    Dictionary<double, GreeksInfo> dicInfo = m_mapRecordIVData[strMonth];
                                    if (dicInfo != null && dicInfo.Count > 0)
                                    {
                                        double dStrike = double.Parse(objSymbolInfo.Strike);
                                        DrawLine(Legend.User, strMonth, objSymbolInfo.Strike, dIV, dDelta);
                                    }
                                }
                            }
                        }
                    }

                    if (objData.Symbol == m_strUnderlyingG)
                    {
                        // The raw PreImpVol is divided by 1e10, turned into a percentage and
                        // rounded to 2 places. For example, 2.5e9 gives 25.
                        dPreImpVol = Math.Round(objData.PreImpVol / 1e10 * 100d, 2);

                        m_mapUnderlyingGYIV[objData.Symbol] = dImpVol;
                        m_mapUnderlyingGYPIV[objData.Symbol] = dPreImpVol;

                        Dictionary<double, GreeksInfo> _dicInfo = m_mapRecordIVData[strMonth];
                    }
                    else
                    {
                        // The month series is drawn for every subscribed month; the legend series
                        // only for the month in the current selection.
                        DrawLine(strMonth, objSymbolInfo.Strike, dTrueVolatility, dDelta);
                        if (m_objCurrentArgs.SelectedMonth == strMonth)
                        {
                            DrawLine(Legend.SIV, strMonth, objSymbolInfo.Strike, dSIV, dDelta);
                            DrawLine(Legend.BIV, strMonth, objSymbolInfo.Strike, dBIV, dDelta);
                            DrawLine(Legend.Settle, strMonth, objSymbolInfo.Strike, dPreImpVol, dDelta);
                            DrawLine(Legend.FitIV, strMonth, objSymbolInfo.Strike, dMIV, dDelta);
                            DrawLine(Legend.YCloseImpVol, strMonth, objSymbolInfo.Strike, dYCloseImpVol, dDelta);
                        }

                        // Every tick replaces the strike's cached entry with a new GreeksInfo, so
                        // a snapshot copies the latest CPIV, delta and PreImpVol for each strike.
                        if (m_mapLastIVData.ContainsKey(strMonth))
                        {
                            var dicInfo = m_mapLastIVData[strMonth];
                            var info = new GreeksInfo();
                            info.CPIV = dTrueVolatility;
                            info.Delta = dDelta;
                            info.PreImpVol = dPreImpVol;

                            double dStrike;
                            if (double.TryParse(objSymbolInfo.Strike, out dStrike))
                                dicInfo[dStrike] = info;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Loads history ticks once the service reports how many there are, then draws and drops
        /// the request. Only listed symbols and full-range replies with start and end 0 are
        /// accepted. A count of -1 is ignored, as is a reply with no query time set. Earlier cached
        /// ticks for the symbol are discarded first.
        /// </summary>
        private void OnHistoryTickData(string strSymbol, int iStartTime, int iEndTime, int iItemCount)
        {
            if (!m_arrSubHistoryQuote.Contains(strSymbol) || iStartTime != 0 || iEndTime != 0)
                return;

            WriteLog($"Symbol:{strSymbol}, StartTime:{iStartTime}, EndTime:{iEndTime}, ItemCount:{iItemCount}");

            if (iItemCount == -1)
                return;

            if (!m_dtQryTime.HasValue)
                return;

            // The lock keeps ProcessHistoryTickData from reading the list while it is being
            // refilled.
            lock (m_mapHistoryTickData)
            {
                if (!m_mapHistoryTickData.ContainsKey(strSymbol))
                {
                    m_mapHistoryTickData[strSymbol] = new List<HistoryTickData>();
                }
                else
                {
                    m_mapHistoryTickData[strSymbol].Clear();
                }

                for (int i = 0; i < iItemCount; i++)
                {
                    HistoryTickData objData = m_objQuoteService.GetHistoryTickData(strSymbol, 0, 0, i);
                    if (objData != null && m_mapHistoryTickData.ContainsKey(strSymbol))
                    {
                        m_mapHistoryTickData[strSymbol].Add(objData);
                    }
                    else
                    {
                        WriteLog($"is null. symbol:{strSymbol}, {i}");
                    }
                }
            }

            // Drawing happens before the unsubscribe. The cached ticks are kept, so a later query
            // for another time on this symbol can be answered from the cache.
            ProcessHistoryTickData(strSymbol);
            UnsubHistoryTick(strSymbol);
        }

        /// <summary>
        /// Finds the first cached tick whose local time equals the query time exactly. It stores
        /// that tick's CPIV in the month's history curve and draws it on the Historical line, then
        /// returns true. Returns false when the symbol has no cache, no tick matches, or parsing
        /// fails. ProcessHistoryTime then sends a fresh request.
        /// </summary>
        private bool ProcessHistoryTickData(string strSymbol)
        {
            try
            {
                lock (m_mapHistoryTickData)
                {
                    if (m_mapHistoryTickData.ContainsKey(strSymbol))
                    {
                        TCoreSymbolInfo objSymbolInfo = GlobalFunction.ParseTCoreSymbol(strSymbol);
                        string strMonth = GlobalFunction.ConvertMonthToDisplay(objSymbolInfo.Month);
                        List<HistoryTickData> arrHistoryTickData = m_mapHistoryTickData[strSymbol];

                        for (int i = 0; i < arrHistoryTickData.Count; i++)
                        {
                            DateTime dtHandle;
                            if (!GlobalFunction.GetLocalTime(arrHistoryTickData[i].Date, arrHistoryTickData[i].Time, out dtHandle))
                            {
                                WriteLog($"time error!! TradingDay:{arrHistoryTickData[i].Date}, TradingHours:{arrHistoryTickData[i].Time}");
                                continue;
                            }

                            // An exact equality test, so a query time with seconds that no tick
                            // carries never matches.
                            if (m_dtQryTime != dtHandle)
                                continue;

                            double dCPIV, dDelta;
                            if (arrHistoryTickData[i].CPIVString != "-")
                                dCPIV = double.Parse(arrHistoryTickData[i].CPIVString);
                            else
                                dCPIV = double.NaN;

                            if (arrHistoryTickData[i].DeltaString != "-")
                            {
                                dDelta = double.Parse(arrHistoryTickData[i].DeltaString);
                                if (dDelta < 0)
                                    dDelta += 1;
                                dDelta = dDelta * 100;
                            }
                            else
                                dDelta = double.NaN;

                            // The history curve keeps one CPIV per strike; a later query
                            // overwrites it, and SnapHistoryIV copies it.
                            if (m_mapHistoryIVData.ContainsKey(strMonth))
                            {
                                var dicInfo = m_mapHistoryIVData[strMonth];

                                double dStrike = double.Parse(objSymbolInfo.Strike);
                                if (!dicInfo.ContainsKey(dStrike))
                                {
                                    dicInfo[dStrike] = new GreeksInfo();
                                }

                                dicInfo[dStrike].CPIV = dCPIV;
                            }

                            DrawLine(Legend.Historical, strMonth, objSymbolInfo.Strike, dCPIV, dDelta);
                            WriteLog($"Strike:{objSymbolInfo.Strike}, CPIV:{dCPIV}, [raw]CPIV:{arrHistoryTickData[i].CPIV}, Delta:{dDelta}, [raw]Delta:{arrHistoryTickData[i].Delta}, Time:{dtHandle}");
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
            return false;
        }
        #endregion
        #region SciChart event
        /// <summary>
        /// Moves and shows the hover annotation for the series under the cursor. A name found in
        /// both the month map and the strike map moves both annotations. Nothing happens before the
        /// first selection.
        /// </summary>
        public void SciChartMouseMove(string strSeriesName, double dValue)
        {
            try
            {
                if (m_objCurrentArgs != null)
                {
                    if (m_mapAnnotationsByDate.ContainsKey(strSeriesName))
                    {
                        var item = m_mapAnnotationsByDate[strSeriesName];
                        item.Y1 = dValue;
                        item.IsHidden = false;
                    }
                    if (m_mapAnnotationsByStrike.ContainsKey(strSeriesName))
                    {
                        var item = m_mapAnnotationsByStrike[strSeriesName];
                        item.Y1 = dValue;
                        item.IsHidden = false;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Hides every annotation, month and legend alike, when the cursor leaves the chart.
        /// </summary>
        public void SciChartMouseLeave()
        {
            try
            {
                foreach (var item in Annotations)
                {
                    item.IsHidden = true;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion
        #region Private method
        /// <summary>
        /// Returns the square root of the TD time, used as the divisor in standard-strike modes 2
        /// and 3. A value of 0.25 gives 0.5. An empty string or "-" returns false, so DrawLine
        /// skips the point.
        /// </summary>
        private bool GetCountdownDays(string strTDTime, out double dCountdownDays)
        {
            if (!string.IsNullOrEmpty(strTDTime) && strTDTime != "-")
            {
                double dTDTime;
                double.TryParse(strTDTime, out dTDTime);

                dCountdownDays = Math.Pow(dTDTime, 0.5);
                return true;
            }

            dCountdownDays = 0;
            return false;
        }

        /// <summary>
        /// The ATM chart click channel handler. It stores its own message, separate from the month
        /// selection, and runs the same update path. Reload replays it after the month selection.
        /// </summary>
        private void OnATMVolatilityGraphChartClick(object obj)
        {
            m_objATMArgs = obj as ChartHistoryUpdateArgs;
            DoMonthUpdated(m_objATMArgs);
        }

        /// <summary>
        /// Every log line is prefixed with the variety code, unique key, class name and calling
        /// method, so lines from several widget instances can be told apart.
        /// </summary>
        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName]string strCallerName = "")
        {
            VolCurveManagerModule.WriteLog(string.Format("[{0}-{1}][VolatilityCurveGraphViewModel]{2}() {3}", m_strVarietyNameCode, m_iUniKey, strCallerName, strMsg), bIsException);
        }
        #endregion
    }
}
