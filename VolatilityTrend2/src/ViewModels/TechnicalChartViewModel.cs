/*
 * A view model for one chart pane that draws one line per display name, using real-time ticks and
 * second or minute history from the quote service. History batches go through DrawLineRange, which
 * stores raw values in m_mapSourceData and merges them into the bound XyDataSeries. Ticks go
 * through DrawLine, which queues them until the first history batch has arrived. DrawLineHelper
 * then fills second-by-second gaps, stores the raw value and either draws at once or buffers it
 * for the one-second timer. The series are rebuilt from the raw store whenever the interval, the
 * mode (raw, percentage or change against a datum) or the visible range changes. Two locks guard
 * the series maps and the raw store, and code that holds both takes the series lock first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using VolatilityTrend2.Models;
using VolatilityTrend2.Interfaces;
using SciChart.Charting.Model.DataSeries;
using Prism.Mvvm;
using SciChart.Charting.Model.ChartSeries;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Enum.Services.Quote;
using System.Timers;
using System.CodeDom;
using System.Threading;
using VolatilityTrend2.Enums;
using System.Windows;
using Newtonsoft.Json.Linq;
using VolatilityTrend2.Utilities;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Visuals.Axes;
using VolatilityTrend2.Providers;
using SciChart.Charting.Common.Extensions;
using SciChart.Data.Model;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System.Diagnostics.Eventing.Reader;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Visuals.TradeChart;
using System.Windows.Media;
using System.Security.Policy;
using System.Windows.Input;


namespace VolatilityTrend2.ViewModels
{
    /// <summary>
    /// Serves as both a pane that the main view model arranges and a disposable owner of quote
    /// subscriptions and a timer. Dispose unsubscribes from everything this pane still holds.
    /// </summary>
    public class TechnicalChartViewModel : BindableBase, IChildPane, IDisposable
    {
        #region CONST , Declaration

        /// <summary>
        /// Holds every bindable value. Each property setter below writes here and raises
        /// PropertyChanged only when the stored value actually differs.
        /// </summary>
        private readonly TechnicalChart m_objModel = new TechnicalChart();

        /// <summary>
        /// 行情服務
        /// </summary>
        private readonly IQuoteService m_objQuoteService = VolatilityTrend2Module.m_objQuoteService;

        /// <summary>
        /// 色彩管理
        /// </summary>
        private SeriesColorManager m_objColorManager;

        /// <summary>
        /// 圖表類型 (Second,Minute)
        /// </summary>
        public Chart ChartType { get; protected set; }

        /// <summary>
        /// 收盤時間
        /// </summary>
        private DateTime m_daCloseTime;

        /// <summary>
        /// 延遲寫入定時器
        /// </summary>
        private System.Threading.Timer m_delayDrawTimer;

        /// <summary>
        /// 週期類型
        /// </summary>
        protected IntervalType m_enumIntervalType;

        /// <summary>
        /// 週期變動時間
        /// </summary>
        protected int m_iInterval = 1;

        /// <summary>
        /// 是否為Lite chart
        /// </summary>
        public bool LiteChart { get; set; }

        /// <summary>
        /// 圖表資料類型
        /// </summary>
        private readonly ChartDataType m_enumChartDataType;

        /// <summary>
        /// 動態圖模式
        /// </summary>
        private ChartMode m_enumMode;

        /// <summary>
        /// Y軸小數位數
        /// </summary>
        private readonly int m_iYAxisDecimalPoint;

        /// <summary>
        /// 圖表唯一key值
        /// </summary>
        protected int m_iUniKey;

        /// <summary>
        /// 品種代碼
        /// </summary>
        protected string m_strVarietyNameCode;

        /// <summary>
        /// 滑鼠是否hover在線圖
        /// </summary>
        private bool m_bIsMouseHover;

        /// <summary>
        /// 在已訂閱的商品中
        /// </summary>
        private readonly List<string> m_arrSubQuote = new List<string>();

        /// <summary>
        /// 已訂閱的每秒歷史
        /// </summary>
        private readonly List<string> m_arrSubSecHistoryQuote = new List<string>();

        /// <summary>
        /// 已訂閱的每分鐘歷史
        /// </summary>
        private readonly List<string> m_arrSubMinHistoryQuote = new List<string>();

        /// <summary>
        /// 紀錄補點資訊(使用DateTime.Now)
        /// (彙總第一筆資料的最後歷史時間,最後收到的資料時間,最後收到的資料的Value)
        /// </summary>
        private readonly ConcurrentDictionary<string, LineData> m_mapReplenishInfo = new ConcurrentDictionary<string, LineData>();

        /// <summary>
        /// 紀錄延遲寫入的資料
        /// </summary>
        private readonly ConcurrentDictionary<string, List<LineData>> m_mapDelayDrawData = new ConcurrentDictionary<string, List<LineData>>();

        /// <summary>
        /// 是否已取得第一筆歷史資料
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> m_mapIsReceivedData = new ConcurrentDictionary<string, bool>();

        /// <summary>
        /// 暫存即時資料
        /// </summary>
        private readonly ConcurrentDictionary<string, ConcurrentQueue<HoldRealData>> m_mapRealDataQueue = new ConcurrentDictionary<string, ConcurrentQueue<HoldRealData>>();

        #region BINDING("DataSeries<DateTime,double>")

        /// <summary>
        /// [線圖名稱,資料容器]
        /// </summary>
        private readonly Dictionary<string, XyDataSeries<DateTime, double>> m_mapDataSeries = new Dictionary<string, XyDataSeries<DateTime, double>>();

        /// <summary>
        /// [線圖名稱,基準價格]
        /// </summary>
        private readonly Dictionary<string, double> m_mapDatumValue = new Dictionary<string, double>();

        /// <summary>
        /// [Series名稱, 上次補點完成的時間]
        /// </summary>
        private readonly Dictionary<string, DateTime> m_mapDelayCheckPoint = new Dictionary<string, DateTime>();

        #endregion BINDING("DataSeries")

        #region BINDING("Annotations")

        /// <summary>
        /// 紀錄線圖的標籤 - [線圖名稱,標籤]
        /// </summary>
        private readonly Dictionary<string, AxisMarkerAnnotationViewModel> m_mapAnnotations = new Dictionary<string, AxisMarkerAnnotationViewModel>();

        #endregion BINDING("Annotations")

        #region TCORE Subscribe

        /// <summary>
        /// 歷史資料訂閱狀態
        /// </summary>
        private readonly Dictionary<string, SubHistoryInfo> m_mapSubHistoryInfo = new Dictionary<string, SubHistoryInfo>();

        #endregion TCORE Subscribe

        /// <summary>
        /// <para>1.目的:有些商品會用新品種代碼來訂閱行情。使顯示時使用原本商品名稱</para>
        /// <para>2.[商品顯示名稱]=[商品訂閱代碼]</para>
        /// </summary>
        private readonly Dictionary<string, string> m_mapDisplayNameToSymbol = new Dictionary<string, string>();

        /// <summary>
        /// [Name, LineStatus]
        /// </summary>
        private readonly Dictionary<string, ChartLineControlViewModel> m_mapLineStatus = new Dictionary<string, ChartLineControlViewModel>();

        /// <summary>
        /// 商品原始數據
        /// </summary>
        private readonly Dictionary<string, SortedDictionary<DateTime, double>> m_mapSourceData = new Dictionary<string, SortedDictionary<DateTime, double>>();

        /// <summary>
        /// 空白資料 - 用於"清資料"
        /// </summary>
        private readonly Dictionary<string, SortedDictionary<DateTime, double>> m_mapBlankData = new Dictionary<string, SortedDictionary<DateTime, double>>();
        #endregion

        #region OBJECT

        #region 餘額進度條

        /// <summary>
        /// 是否為loading transect chart
        /// </summary>
        public bool IsLoading
        {
            get => m_objModel.IsLoading;
            set
            {
                // This early return, repeated in the setters below, stops a redundant
                // PropertyChanged from reaching bindings when the same value is assigned again.
                if (m_objModel.IsLoading == value)
                {
                    return;
                }
                m_objModel.IsLoading = value;
                this.RaisePropertyChanged();
            }
        }

        #endregion 餘額進度條

        #region IChildPane 的實作屬性

        /// <summary>
        /// 圖表高度
        /// </summary>
        public double Height
        {
            get => m_objModel.Height;
            set
            {
                // Heights are doubles, so a tolerance comparison replaces == to avoid
                // notifications caused by rounding noise.
                if (GlobalFunction.AlmostEqual(m_objModel.Height, value))
                {
                    return;
                }

                m_objModel.Height = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Pane 是否顯示X軸
        /// </summary>
        public bool IsShowXAxis
        {
            get => m_objModel.IsShowXAxis;
            set
            {
                if (m_objModel.IsShowXAxis == value)
                {
                    return;
                }

                m_objModel.IsShowXAxis = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Pane 是否要顯示
        /// </summary>
        public bool Visible
        {
            get => m_objModel.Visible;
            set
            {
                if (m_objModel.Visible == value)
                {
                    return;
                }

                m_objModel.Visible = value;
                this.RaisePropertyChanged();
            }
        }

        #endregion IChildPane 的實作屬性

        #region 商品顯示字串

        /// <summary>
        /// Pane 的顯示名稱 (預設為Fund Name)
        /// </summary>
        public string Title
        {
            get => m_objModel.ChartName;
            set
            {
                if (m_objModel.ChartName == value)
                {
                    return;
                }
                m_objModel.ChartName = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Pane 的顯示名稱 下半部
        /// </summary>
        public string SubTitle
        {
            get => m_objModel.SubTitle;
            set
            {
                if (m_objModel.SubTitle == value)
                {
                    return;
                }
                m_objModel.SubTitle = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 圖表是否可以同步 
        /// </summary>
        public string SyncedSciChartKey
        {
            get => m_objModel.SyncedSciChartKey;
            set
            {
                if (m_objModel.SyncedSciChartKey == value)
                {
                    return;
                }
                m_objModel.SyncedSciChartKey = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// [實作IChildPane介面用] 給Chart之間的溝通橋樑
        /// </summary>
        public IMainViewModelProperty MainViewModel
        {
            // Set only through the model in the constructor. It supplies the x-axis label
            // provider, the next-bar time window and the visible range used by this pane.
            get => m_objModel.MainViewModel;
        }

        /// <summary>
        /// 每次選的y軸時間區段，所繪製的區段資訊
        /// </summary>
        protected readonly List<TradingTimeInfo> m_arrTradingTimeInfo;

        #endregion

        /// <summary>
        /// 所有線圖
        /// </summary>
        public ObservableCollection<LineRenderableSeriesViewModel> ChartSeries
        {
            get => m_objModel.ChartSeries;
            set
            {
                if (m_objModel.ChartSeries == value)
                {
                    return;
                }

                m_objModel.ChartSeries = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 所有線圖的狀態
        /// </summary>
        public ObservableCollection<ChartLineControlViewModel> LineStatusItem
        {
            get => m_objModel.LineStatusItem;
            set
            {
                if (m_objModel.LineStatusItem == value)
                {
                    return;
                }

                m_objModel.LineStatusItem = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 標註
        /// </summary>
        public ObservableCollection<IAnnotationViewModel> Annotations
        {
            get => m_objModel.Annotations;
            set
            {
                if (m_objModel.Annotations == value)
                {
                    return;
                }
                m_objModel.Annotations = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Y軸LabelProvider
        /// </summary>
        public LabelProviderBase YAxisLabelProvider
        {
            get => m_objModel.YAxisLabelProvider;
            set
            {
                if (m_objModel.YAxisLabelProvider == value)
                {
                    return;
                }

                m_objModel.YAxisLabelProvider = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 使用TradeChart畫線時目標TradeChartPane內的MouseHoverEvent為共用(not thread safety)，
        /// 需將線與線分別放入ChartData內，Hover時再判斷取值
        /// </summary>
        public ChartDataObject SeriesData
        {
            get
            {
                return m_objModel.SeriesData;
            }
            set
            {
                if (m_objModel.SeriesData == value)
                {
                    return;
                }

                m_objModel.SeriesData = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Pane 關閉命令
        /// </summary>
        public ICommand ClosePaneCommand { get; set; }

        #endregion OBJECT

        #region Event

        /// <summary>
        /// Raised by OnSettingChanged after all annotations have been refreshed, whenever any
        /// line's control reports a setting change.
        /// </summary>
        public event Action SettingChanged;

        #endregion

        #region 與MainViewModel溝通橋樑

        /// <summary>
        /// 週期類型
        /// </summary>
        public IntervalType IntervalType
        {
            get
            {
                return m_enumIntervalType;
            }
        }

        /// <summary>
        /// 週期時間
        /// </summary>
        public int Interval
        {
            get
            {
                return m_iInterval;
            }
        }

        #endregion 與MainViewModel溝通橋樑

        #region Constructor

        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="strVarietyNameCode">品種代碼</param>
        /// <param name="iUniKey">圖表唯一key值</param>
        /// <param name="iYAxisDecimalPoint">Y軸小數位數</param>
        /// <param name="objMainViewModel">Chart之間的溝通橋樑</param>
        /// <param name="arrTradingTimeInfo">交易時段資訊</param>
        /// <param name="enumChartDataType">圖表資料類型</param>
        /// <param name="enumIntervalType">週期類型</param>
        /// <param name="blankData">空白資料</param>
        public TechnicalChartViewModel(string strVarietyNameCode, int iUniKey, int iYAxisDecimalPoint, IMainViewModelProperty objMainViewModel, List<TradingTimeInfo> arrTradingTimeInfo, ChartDataType enumChartDataType, IntervalType enumIntervalType, Dictionary<string, SortedDictionary<DateTime, double>> blankData)
        {
            // The unique key doubles as the synced-chart key, so panes that get the same key share
            // chart synchronisation.
            this.m_iUniKey = iUniKey;
            this.SyncedSciChartKey = iUniKey.ToString();
            this.m_strVarietyNameCode = strVarietyNameCode;
            this.Annotations = new ObservableCollection<IAnnotationViewModel>();
            this.ChartSeries = new ObservableCollection<LineRenderableSeriesViewModel>();
            this.LineStatusItem = new ObservableCollection<ChartLineControlViewModel>();
            this.m_arrSubQuote = new List<string>();
            this.m_arrSubSecHistoryQuote = new List<string>();
            this.m_arrSubMinHistoryQuote = new List<string>();
            // SetMode later casts this back to YAxisLabelProvider to switch percent labels on or
            // off, so it must keep that concrete type.
            this.YAxisLabelProvider = new YAxisLabelProvider(iYAxisDecimalPoint);
            this.m_iYAxisDecimalPoint = iYAxisDecimalPoint;
            this.m_enumIntervalType = enumIntervalType;
            this.IsLoading = false;
            this.m_enumChartDataType = enumChartDataType;
            this.m_objModel.MainViewModel = objMainViewModel;
            this.m_arrTradingTimeInfo = arrTradingTimeInfo;
            this.SeriesData = new ChartDataObject();
            // The caller's dictionary replaces the empty initializer. The placeholder rebuilds in
            // RefreshLine, RestoreSourceData and ClearData index it by key and expect the needed
            // key to be present.
            this.m_mapBlankData = blankData;
            // Started last, after every map exists, because a due time of 0 lets the callback run
            // on a pool thread at once.
            this.m_delayDrawTimer = new System.Threading.Timer(DelayDrawCallBack, null, 0, 1000);
        }

        /// <summary>
        /// 設定色彩管理
        /// </summary>
        /// <param name="objColorManager">色彩管理</param>
        public void SetColorManager(SeriesColorManager objColorManager)
        {
            // Not called by this class itself; lines created before this runs fail inside
            // CreateLine's catch when they ask for a color.
            this.m_objColorManager = objColorManager;
        }

        /// <summary>
        /// 從每條線圖的開頭移除指定筆數的資料
        /// </summary>
        /// <param name="iCount">移除筆數</param>
        public void RemoveDataByCount(int iCount)
        {
            // Trims the oldest points of every series under the series lock. A series shorter than
            // iCount is left as it is; for example, with a count of 10, a 5-point series keeps all
            // 5. The raw store is not touched.
            lock (this.m_objLockDataSeries)
            {
                foreach (XyDataSeries<DateTime, double> mapDataSeries in this.m_mapDataSeries.Values)
                {
                    if (mapDataSeries.Count >= iCount)
                    {
                        mapDataSeries.RemoveRange(0, iCount);
                    }
                }
            }
        }

        /// <summary>
        /// 取得線條狀態
        /// </summary>
        /// <param name="strName">顯示名稱</param>
        /// <returns>線條狀態，找不到回傳null</returns>
        protected ChartLineControlViewModel GetLineStatus(string strName)
        {
            // Returns null for a name that was never created or has been deleted.
            if (this.m_mapLineStatus.ContainsKey(strName))
            {
                return this.m_mapLineStatus[strName];
            }

            return null;
        }

        #endregion Constructor

        #region 新增/刪除 事件
        /// <summary>
        /// 新增一條折線
        /// </summary>
        /// <param name="strSymbol">代碼</param>
        /// <param name="strName">畫面名稱</param>
        /// <param name="subQuoteSymbol">訂閱代碼</param>
        public virtual void CreateLine(string strSymbol, string strName, bool bNeedToSubQuote = true, string subQuoteSymbol = "")
        {
            try
            {
                // A display name that already has a series makes the call a no-op. That prevents a
                // line from being created twice and prevents a second live subscription.
                if (m_mapDataSeries.ContainsKey(strName))
                {
                    return;
                }

                LineRenderableSeriesViewModel objChartData = new LineRenderableSeriesViewModel();
                ChartLineControlViewModel objLineStatus = new ChartLineControlViewModel(this);
                AxisMarkerAnnotationViewModel objAnnotation = new AxisMarkerAnnotationViewModel();

                // Remembers which symbol a display name subscribes with. DeleteLine and
                // ProcessInsufficientData look the symbol up by name.
                this.m_mapDisplayNameToSymbol[strName] = strSymbol;

                //初始化已收到第一筆資料的Key
                this.m_mapIsReceivedData[$"{strName}-{IntervalType.Second}"] = false; //此資訊由 資料類型+週期時間 組成
                this.m_mapIsReceivedData[$"{strName}-{IntervalType.Minute}"] = false;

                //初始化暫存即時資料
                this.m_mapRealDataQueue[strName] = new ConcurrentQueue<HoldRealData>();

                //初始化商品原始資料Dictionary
                string strKey = $"{strName}-{IntervalType.Second}";
                // Raw stores are kept for both bar types, whatever the current interval. Because
                // ticks are written to both, a later interval switch can rebuild without new
                // history.
                if (!this.m_mapSourceData.ContainsKey(strKey))
                {
                    this.m_mapSourceData[strKey] = new SortedDictionary<DateTime, double>();
                }

                strKey = $"{strName}-{IntervalType.Minute}";
                if (!this.m_mapSourceData.ContainsKey(strKey))
                {
                    this.m_mapSourceData[strKey] = new SortedDictionary<DateTime, double>();
                }

                //初始化歷史訂閱資訊Dictionary
                strKey = $"{strSymbol}-{IntervalType.Second}";
                // History info is per symbol, so lines sharing a symbol share one PiecewiseKey.
                // The GUID is created only the first time a symbol appears.
                if (!this.m_mapSubHistoryInfo.ContainsKey(strKey))
                {
                    this.m_mapSubHistoryInfo[strKey] = new SubHistoryInfo() { PiecewiseKey = Guid.NewGuid().ToString() };
                }

                strKey = $"{strSymbol}-{IntervalType.Minute}";
                if (!this.m_mapSubHistoryInfo.ContainsKey(strKey))
                {
                    this.m_mapSubHistoryInfo[strKey] = new SubHistoryInfo() { PiecewiseKey = Guid.NewGuid().ToString() };
                }

                //初始化資料容器Dictionary
                this.m_mapDataSeries[strName] = new XyDataSeries<DateTime, double>();
                objChartData.DataSeries = (IDataSeries)this.m_mapDataSeries[strName];
                // DeleteLine finds the chart series by this SeriesName, so it must stay equal to
                // the display name.
                objChartData.DataSeries.SeriesName = strName; //使用SeriesName存放顯示名稱
                this.ChartSeries.Add(objChartData);

                //初始化Annotation
                this.m_mapAnnotations[strName] = objAnnotation;
                this.Annotations.Add(objAnnotation); //AxisMarkerAnnotationViewModel 沒有 Name 屬性

                //加入線條狀態選單
                objLineStatus.Initial(m_strVarietyNameCode, strSymbol, strName, this.m_objColorManager.GetColor(strSymbol, strName), true, YAxisDisplayType.Price, objChartData, objAnnotation);
                // Annotations are refreshed and SettingChanged is raised whenever this line's
                // settings change. DeleteLine removes this handler again.
                objLineStatus.SettingChanged += OnSettingChanged;
                this.m_mapLineStatus[strName] = objLineStatus;
                this.LineStatusItem.Add(objLineStatus);

                //確保即時圖畫出來時，歷史資料已畫出
                lock (this.m_objLockDataSeries)
                {
                    // Fills the new series with the blank placeholder slots for the current
                    // interval, plus any raw data already stored, before any subscription can
                    // deliver ticks.
                    RestoreSourceData(strName);
                }

                if (bNeedToSubQuote)
                {
                    //訂閱行情
                    if (!string.IsNullOrEmpty(subQuoteSymbol))
                    {
                        SubQuote(subQuoteSymbol);
                    }
                    else
                    {
                        SubQuote(strSymbol);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so callers get no signal that the line was
                // not fully created.
                WriteLog($"{ex}", true, "CreateLine");
            }
        }

        /// <summary>
        /// 線條狀態改變時，更新Annotation
        /// </summary>
        private void OnSettingChanged()
        {
            // Refreshes every annotation, not just the changed line's, because the display type or
            // mode text of any line may depend on the new setting.
            UpdateAnnotations();

            SettingChanged?.Invoke();
        }

        /// <summary>
        /// 刪除所有數據
        /// </summary>
        public void ClearLine()
        {
            try
            {
                // Iterates a copy of the keys because DeleteLine removes entries from
                // m_mapDataSeries during the loop.
                foreach (var name in this.m_mapDataSeries.Keys.ToList())
                {
                    DeleteLine(name);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "ClearLine");
            }
        }

        /// <summary>
        /// 重新排列LineStatusItem 目前依商品名稱
        /// </summary>
        public void SortLine()
        {
            // Builds a new collection ordered by Name with the default string comparer. Assigning
            // it through the property raises PropertyChanged, so bindings pick up the new order.
            this.LineStatusItem = new ObservableCollection<ChartLineControlViewModel>(this.LineStatusItem.OrderBy(i => i.Name));
        }

        /// <summary>
        /// 刪除折線及相關資料
        /// </summary>
        /// <param name="strName">折線顯示名稱</param>
        public virtual void DeleteLine(string strName)
        {
            try
            {
                lock (m_objLockDataSeries)
                {
                    // Unknown names return without effect, so deleting the same name twice is
                    // harmless.
                    if (!this.m_mapDataSeries.ContainsKey(strName))
                    {
                        return;
                    }

                    //取消訂閱
                    string strSymbol = this.m_mapDisplayNameToSymbol[strName];
                    // The symbol counts as shared when another name still maps to it and still has
                    // a series. In that case the live subscription, history info and history lists
                    // are left for that other line.
                    bool bIsShared = this.m_mapDisplayNameToSymbol.Any(i => i.Key != strName && i.Value == strSymbol && this.m_mapDataSeries.ContainsKey(i.Key));
                    if (!bIsShared)
                    {
                        this.UnSubQuote(strSymbol);

                        //移除歷史訂閱資訊
                        string strKey = $"{strSymbol}-{IntervalType.Second}";
                        this.m_mapSubHistoryInfo.Remove(strKey);

                        strKey = $"{strSymbol}-{IntervalType.Minute}";
                        this.m_mapSubHistoryInfo.Remove(strKey);
                    }

                    this.ChartSeries.Remove(this.ChartSeries.First(i => i.DataSeries.SeriesName == strName));
                    this.m_mapDataSeries.Remove(strName);

                    // Removes the line's own axis marker before the extra annotations its line
                    // control owns are removed below.
                    this.Annotations.Remove(this.m_mapAnnotations[strName]);
                    this.m_mapAnnotations.Remove(strName);

                    // Removing the control by instance and detaching OnSettingChanged stops a
                    // deleted line from triggering annotation refreshes.
                    if (this.m_mapLineStatus.TryGetValue(strName, out ChartLineControlViewModel objLineStatus))
                    {
                        this.LineStatusItem.Remove(objLineStatus); //使用實例移除
                        objLineStatus.SettingChanged -= OnSettingChanged;
                        //需解掉線條狀態選單內的Annotations
                        foreach (IAnnotationViewModel annotation in objLineStatus.Annotations)
                        {
                            this.Annotations.Remove(annotation);
                        }
                        this.m_mapLineStatus.Remove(strName);
                    }

                    if (!bIsShared)
                    {
                        m_arrSubSecHistoryQuote.Remove(strSymbol);
                        m_arrSubMinHistoryQuote.Remove(strSymbol);
                    }
                }

                // The raw stores are removed under their own lock after the series lock is
                // released, keeping the order the rest of the class uses.
                lock (m_objLockSourceData)
                {
                    //移除商品原始資料
                    string strKey = $"{strName}-{IntervalType.Second}";
                    this.m_mapSourceData.Remove(strKey);

                    strKey = $"{strName}-{IntervalType.Minute}";
                    this.m_mapSourceData.Remove(strKey);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "DeleteLine");
            }
        }
        #endregion

        #region 折線-修改數據
        /// <summary>
        /// 將商品的數據存入資料容器內
        /// </summary>
        /// <param name="strName">顯示名稱</param>
        /// <param name="daTime">時間</param>
        /// <param name="dValue">數據</param>
        /// <param name="enumType">週期類型(暫時使用類型秒，分鐘)</param>
        /// <param name="bIsRealTime">是否為即時K</param>
        private void AddValue(string strName, DateTime daTime, double dValue, IntervalType enumType, bool bIsRealTime = false)
        {
            try
            {
                // The raw store key uses the bar type passed in, not the current display type, so
                // ticks can be stored in both stores.
                string strKey = $"{strName}-{enumType}";
                if (enumType == IntervalType.Minute)
                {
                    // For live minute data, a tick inside trading time whose minute bucket falls
                    // outside it is moved back one minute. The last tick before the close then
                    // still lands in the final tradable minute.
                    if (bIsRealTime)
                    {
                        //為了可以準確畫出收盤前最後一筆分線圖
                        bool bCanDraw = GlobalFunction.CanDraw(m_arrTradingTimeInfo, daTime, false);
                        daTime = GlobalFunction.ConvertToMinTime(daTime);
                        if (bCanDraw && !GlobalFunction.CanDraw(m_arrTradingTimeInfo, daTime, false))
                        {
                            daTime = daTime.AddMinutes(-1);
                        }
                    }
                    else
                    {
                        // History minute bars only have their seconds dropped; no trading-time
                        // check is applied.
                        daTime = GlobalFunction.ConvertToZeroSecond(daTime);
                    }
                }

                //此處一定會進去
                lock (this.m_objLockSourceData)
                {
                    // A missing key means the line was never created or has been deleted, and the
                    // value is dropped. For an existing key, a second value at the same time
                    // overwrites the first.
                    if (this.m_mapSourceData.ContainsKey(strKey))
                    {
                        this.m_mapSourceData[strKey][daTime] = dValue;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "AddValue");
            }
        }

        /// <summary>
        /// 繪製線形
        /// </summary>
        /// <param name="strName">顯示名稱</param> 
        /// <param name="daTime">時間</param>
        /// <param name="dValue">數據</param>
        protected void DrawLine(string strName, DateTime daTime, double dValue)
        {
            //not to draw NaN value
            if (double.IsNaN(dValue)) return;

            // Pushes the x-axis display limit to the next whole minute after the tick. For
            // example, a tick at 10:15:42 sets it to 10:16:00.
            if (daTime > MainViewModel.XAxisLabelProvider.DisplayLimitTime)
                MainViewModel.XAxisLabelProvider.DisplayLimitTime = (daTime.AddSeconds(-daTime.Second)).AddMinutes(1);

            // Until the first history batch for the current bar type arrives, ticks are queued.
            // Otherwise they would be drawn onto a series that is about to be rebuilt from
            // history.
            if (this.IsReceiveFirstData(strName))
            {
                DrawLineHelper(strName, daTime, dValue);
            }
            else//holding for the first data
            {
                if (this.m_mapRealDataQueue.TryGetValue(strName, out ConcurrentQueue<HoldRealData> conQueue))
                    conQueue.Enqueue(new HoldRealData(strName, daTime, dValue));
            }
        }

        /// <summary>
        /// 繪製線形(呼叫繪製線形前的前置處理 - 1.記錄補點資訊 2.補圖 3.轉換顯示模式)
        /// </summary>
        /// <param name="strName">顯示名稱</param> 
        /// <param name="daTime">時間</param>
        /// <param name="dValue">數據</param>
        private void DrawLineHelper(string strName, DateTime daTime, double dValue)
        {
            //not to draw NaN value
            if (double.IsNaN(dValue)) return;
            try
            {
                #region 補時間

                // Ticks are compared with the previous accepted tick for this name before that
                // record is overwritten.
                if (this.m_mapReplenishInfo.ContainsKey(strName))
                {
                    //跨日的時間，丟掉
                    if (daTime < this.m_mapReplenishInfo[strName].TradeingTime)
                    {
                        return;
                    }

                    //如果收盤時間為"00:00:00"，需排除
                    if (!this.CheckIsCloseTime(this.m_mapReplenishInfo[strName].TradeingTime))
                    {
                        //若兩書時間間隔小於48小時，對時間補點
                        if ((daTime - this.m_mapReplenishInfo[strName].TradeingTime).TotalHours < 48)
                        {
                            this.ReplenishTime(strName, this.m_mapReplenishInfo[strName].TradeingTime, daTime, this.m_mapReplenishInfo[strName].Value);
                        }
                    }
                }
                else
                {
                    // The first tick for a name only creates the record; there is nothing to fill
                    // from yet.
                    this.m_mapReplenishInfo[strName] = new LineData();
                }

                // The record is updated before storing and drawing, so the next tick measures its
                // gap from this one.
                this.m_mapReplenishInfo[strName].TradeingTime = daTime;
                this.m_mapReplenishInfo[strName].Value = dValue;

                #endregion 補時間

                // Each tick is written into both the second and the minute raw store, so switching
                // between the two can rebuild from local data.
                this.AddValue(strName, daTime, dValue, IntervalType.Second, true);
                this.AddValue(strName, daTime, dValue, IntervalType.Minute, true);
                this.DrawLineToDataSeries(strName, daTime, dValue);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "DrawLineHelper");
            }
        }

        /// <summary>
        /// 依線條更新模式, 決定是否繪製
        /// </summary>
        /// <param name="strName">顯示名稱</param>
        /// <param name="daTime">時間</param>
        /// <param name="dValue">數據</param>
        private void DrawLineToDataSeries(string strName, DateTime daTime, double dValue)
        {
            try
            {
                // The buffer is created for every name, even for OnTick lines, so a switch to
                // OnBarClose finds a list to append to.
                if (!this.m_mapDelayDrawData.ContainsKey(strName))
                {
                    this.m_mapDelayDrawData[strName] = new List<LineData>();
                }

                // Names without a line status, such as deleted lines, are stored in the raw data
                // but not drawn.
                if (this.m_mapLineStatus.ContainsKey(strName))
                {
                    switch (this.m_mapLineStatus[strName].LineUpdateType)
                    {
                        // OnTick lines first flush anything buffered while they were OnBarClose.
                        // Older ticks are therefore drawn before the current one.
                        case LineUpdateType.OnTick:

                            //不補資料，檢查是否有暫存資料再一起寫
                            this.FlushDelayData(strName, this.m_mapDelayDrawData[strName]);

                            //開始繪製線條-歷史/即時
                            this.Draw(strName, daTime, dValue, true);

                            break;

                        case LineUpdateType.OnBarClose:

                            // OnBarClose ticks only accumulate here, under the list's own lock.
                            // DelayDrawCallBack draws them later in bar-sized batches.
                            lock (this.m_mapDelayDrawData[strName])
                            {
                                this.m_mapDelayDrawData[strName].Add(new LineData() { TradeingTime = daTime, Value = dValue });
                            }

                            break;
                        default:

                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "DrawLineToDataSeries");
            }
        }

        /// <summary>
        /// 定時寫資料
        /// </summary>
        /// <param name="state"></param>
        private void DelayDrawCallBack(object state)
        {
            try
            {
                // The outer map is concurrent, and each List<LineData> is locked while the tick
                // path appends to it or a flush reads and clears it.
                foreach (var pair in this.m_mapDelayDrawData)
                {
                    // Names stay in the delay map after DeleteLine. Their flushes reach Draw,
                    // which returns because the series is gone.
                    string strKey = pair.Key;

                    //最後更新資料是否超過指定週期
                    bool bCheck = false;
                    lock (this.m_mapDelayCheckPoint)
                    {
                        if (this.m_mapDelayCheckPoint.ContainsKey(strKey))
                        {
                            //計算檢查週期最後更新時間
                            int period = (this.m_enumIntervalType == IntervalType.Second) ? this.m_iInterval : this.m_iInterval * 60; //週期秒數計算

                            DateTime daDelayCheckPoint = this.m_mapDelayCheckPoint[strKey].AddSeconds(period);
                            bCheck = DateTime.Now >= daDelayCheckPoint;
                        }
                        else
                        {
                            // A name with no checkpoint yet is flushed on the first tick of the
                            // timer.
                            bCheck = true;
                        }
                    }

                    #region flush延遲資料

                    if (bCheck)
                    {
                        lock (this.m_mapDelayCheckPoint)
                        {
                            // The checkpoint is moved before the flush. A name with an empty
                            // buffer therefore still waits a full period before it is checked
                            // again.
                            this.m_mapDelayCheckPoint[pair.Key] = DateTime.Now;
                        }

                        this.FlushDelayData(strKey, pair.Value);
                    }

                    #endregion
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "DelayDrawCallBack");
            }
        }

        /// <summary>
        /// 寫入延遲資料
        /// </summary>
        /// <param name="strName">顯示名稱</param>
        /// <param name="arrData">延遲資料</param>
        private void FlushDelayData(string strName, List<LineData> arrData)
        {
            try
            {
                // An empty buffer returns without updating the checkpoint. The frequent calls from
                // the OnTick path therefore do not delay the timer.
                if (arrData.Count == 0)
                {
                    return;
                }

                SortedDictionary<DateTime, double> mapData = new SortedDictionary<DateTime, double>();
                // Each buffered tick is mapped to its bar time. Ticks that land on the same bar
                // collapse to the one latest in the list, so only the last value of each bar is
                // drawn.
                lock (arrData)
                {
                    foreach (var lineData in arrData)
                    {
                        DateTime daTime = GlobalFunction.AdjustPeriodTime(lineData.TradeingTime, this.m_enumIntervalType, this.m_iInterval);
                        //為了取前面的資料，由小排序
                        mapData[daTime] = lineData.Value;
                    }

                    // The list is cleared inside the same lock that guarded the copy, so a tick
                    // appended at the same moment waits and is kept for the next flush.
                    arrData.Clear();
                }

                // Bars are drawn in ascending time order because the sorted dictionary enumerates
                // its keys in order.
                foreach (var pair in mapData)
                {
                    this.Draw(strName, pair.Key, pair.Value, true);
                }

                //更新最後寫入時間
                lock (this.m_mapDelayCheckPoint)
                {
                    this.m_mapDelayCheckPoint[strName] = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "FlushDelayData");
            }
        }

        /// <summary>
        /// 收盤前後補時間
        /// </summary>
        /// <param name="strName">顯示名稱</param>
        /// <param name="daLastTime">Kbar的上個時間</param>
        /// <param name="daTime">Kbar此次時間</param>
        /// <param name="dValue">Kbar此次value</param>
        private void ReplenishTime(string strName, DateTime daLastTime, DateTime daTime, double dValue)
        {
            try
            {
                // The fill starts one second after the last tick and stops before the new tick's
                // time. For example, 09:59:58 to 10:00:01 fills 09:59:59 and 10:00:00.
                daLastTime = daLastTime.AddSeconds(1);

                for (; daLastTime < daTime; daLastTime = daLastTime.AddSeconds(1))
                {
                    // Seconds outside the trading sessions are skipped, so breaks and closed
                    // periods get no points.
                    if (!GlobalFunction.CanDraw(m_arrTradingTimeInfo, daLastTime, false))
                    {
                        continue;
                    }
                    // Filled seconds take the same route as real ticks, including raw storage in
                    // both stores and OnBarClose buffering.
                    this.AddValue(strName, daLastTime, dValue, IntervalType.Second, true);
                    this.AddValue(strName, daLastTime, dValue, IntervalType.Minute, true);
                    this.DrawLineToDataSeries(strName, daLastTime, dValue);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "ReplenishTime");
            }
        }

        /// <summary>
        /// 拿到商品的20萬筆歷史，完整收到的事件
        /// </summary>
        /// <param name="strSymbol"></param>
        protected void RestoreComplete(string strSymbol, IntervalType enumType)
        {
            try
            {
                string strKey = $"{strSymbol}-{enumType}";
                // Only symbols that still have history info are marked. The next SubHistoryQuote
                // for this symbol and type then clears its pending entry and sends nothing.
                if (this.m_mapSubHistoryInfo.ContainsKey(strKey))
                {
                    this.m_mapSubHistoryInfo[strKey].IsComplete = true;
                    WriteLog($"restore the history completely. Symbol:{strSymbol}, Type:{enumType}");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "RestoreComplete");
            }
        }

        /// <summary>
        /// 將商品的數據存入資料容器內，並且立即繪圖
        /// </summary>
        /// <param name="strName">顯示名稱</param>
        /// <param name="enumType">週期類型(暫時使用類型秒，分鐘)</param>
        /// <param name="arrData">線段數據陣列</param>
        protected void DrawLineRange<T>(string strName, IntervalType enumType, List<T> arrData) where T : LineData
        {
            try
            {
                // A null or empty batch changes nothing, and in particular does not mark the first
                // history as received.
                if (arrData == null || arrData.Count == 0)
                {
                    return;
                }

                // The batch's last element is taken as its newest time and extends the x-axis
                // limit to the next whole minute.
                DateTime daCloseTime = arrData.Last().TradeingTime;
                if (daCloseTime > MainViewModel.XAxisLabelProvider.DisplayLimitTime)
                    MainViewModel.XAxisLabelProvider.DisplayLimitTime = (daCloseTime.AddSeconds(-daCloseTime.Second)).AddMinutes(1);

                // Raw values go into the store for the batch's own bar type. For minute history,
                // AddValue zeroes the seconds first.
                foreach (T data in arrData)
                {
                    this.AddValue(strName, data.TradeingTime, data.Value, enumType);
                }

                lock (m_objLockDataSeries)
                {
                    if (this.m_mapDataSeries.TryGetValue(strName, out XyDataSeries<DateTime, double> mapDataSeries))
                    {
                        SortedDictionary<DateTime, double> mapNewData = new SortedDictionary<DateTime, double>();
                        for (int i = 0; i < arrData.Count; i++)
                        {
                            // Batch times are bucketed into bars of the current display interval.
                            // Several points in one bar keep the later value.
                            DateTime daTime = GlobalFunction.AdjustPeriodTime(arrData[i].TradeingTime, this.m_enumIntervalType, this.m_iInterval);
                            mapNewData[daTime] = arrData[i].Value;
                        }
                        List<DateTime> arrNewData = mapNewData.Keys.ToList();

                        // The index of the first real (year 2000 or later) point. If the series
                        // holds only placeholders, this is its last index.
                        int iStartIndex = GetStartIndex(mapDataSeries);

                        //目前容器內只有無效時間(2000年以前)：依最後一筆新資料的時間對齊後重新寫入
                        if (mapDataSeries.XValues[iStartIndex].Year < 2000)
                        {
                            // Drops the placeholders after the last slot whose time of day equals
                            // the newest bar's, so the history ends at the matching clock
                            // position.
                            for (int i = mapDataSeries.XValues.Count - 1; i >= 0; i--)
                            {
                                if (mapDataSeries.XValues[i].TimeOfDay == arrNewData.Last().TimeOfDay)
                                {
                                    mapDataSeries.RemoveRange(i + 1, mapDataSeries.XValues.Count - i - 1);
                                    break;
                                }
                            }

                            // If the history is at least as long as what remains, only the newest
                            // points that fit are kept. For example, 100 remaining slots and 150
                            // bars keep the last 100 bars.
                            int iCount = mapDataSeries.Count - mapNewData.Keys.Count;
                            if (iCount <= 0)
                            {
                                mapDataSeries.Clear();
                                mapDataSeries.AppendSafety(mapNewData.Keys.Skip(-iCount), mapNewData.Values.Skip(-iCount));
                            }
                            else
                            {
                                // Otherwise, the last N placeholders make way for N bars. For
                                // example, 100 slots and 30 bars keep 70 placeholders, then append
                                // 30 bars, so the length stays 100.
                                mapDataSeries.RemoveRange(iCount, mapDataSeries.Count - iCount);
                                mapDataSeries.AppendSafety(mapNewData.Keys, mapNewData.Values);
                            }
                        }
                        else
                        {
                            // The series already has real points, so existing real points and the
                            // new bars are merged by time, with new values winning on equal times.
                            SortedDictionary<DateTime, double> mapTemData = new SortedDictionary<DateTime, double>();
                            //1.取得歷史的等量數據和即時數據
                            int count = 0;
                            for (int i = iStartIndex; i < mapDataSeries.XValues.Count; i++)
                            {
                                mapTemData[mapDataSeries.XValues[i]] = mapDataSeries.YValues[i];
                            }
                            for (int i = 0; i < arrNewData.Count; i++)
                            {
                                if (!mapTemData.ContainsKey(arrNewData[i]))
                                {
                                    // Only new times that were not already present are counted.
                                    // They are the number of placeholder slots the merge has to
                                    // consume.
                                    count++;
                                }
                                mapTemData[arrNewData[i]] = mapNewData[arrNewData[i]];
                            }

                            //調整起始結束點
                            iStartIndex = iStartIndex - count;
                            if (iStartIndex <= 0)
                            {
                                // When new times outnumber the placeholders, the oldest merged
                                // points are dropped. For example, a start of 5 with 10 new times
                                // skips the 5 oldest.
                                mapDataSeries.Clear();
                                mapDataSeries.AppendSafety(mapTemData.Keys.Skip(-iStartIndex), mapTemData.Values.Skip(-iStartIndex));
                            }
                            else
                            {
                                mapDataSeries.RemoveRange(iStartIndex, mapDataSeries.XValues.Count - iStartIndex);
                                mapDataSeries.AppendSafety(mapTemData.Keys, mapTemData.Values);
                            }
                        }

                        // The flag key uses the batch's type, while DrawLine checks the current
                        // display type. A batch of the other type therefore does not release ticks
                        // for the current display.
                        if (this.m_mapIsReceivedData.TryGetValue($"{strName}-{enumType}", out bool bIsReceiveFirst))
                        {
                            if (!bIsReceiveFirst)
                            {
                                this.m_mapIsReceivedData[$"{strName}-{enumType}"] = true;
                                WriteLog(strName + " received first history data.");

                                //holding realtime data
                                if (this.m_mapRealDataQueue.TryGetValue(strName, out ConcurrentQueue<HoldRealData> conQueue))
                                {
                                    // Queued ticks are replayed through DrawLineHelper in arrival
                                    // order while the series lock is held. That lock is
                                    // re-entrant, so the Draw calls inside can take it again.
                                    while (conQueue.Count > 0)
                                    {
                                        conQueue.TryDequeue(out HoldRealData hold);
                                        this.DrawLineHelper(hold.Name, hold.Time, hold.Value);
                                    }
                                }
                            }
                        }

                        //更新Annotation
                        if (mapDataSeries.Count > 0)
                        {
                            this.UpdateAnnotation(strName, mapDataSeries.YValues.Last());
                            this.UpdateLineStatusValue(strName, mapDataSeries.YValues.Last());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "DrawLineRange");
            }
        }

        #endregion
        #region 資料狀態

        /// <summary>
        /// 更新週期時間
        /// </summary>
        /// <param name="iInterval">目前週期時間</param>
        /// <param name="enumType">目前週期類型</param>
        public virtual void SetDisplayInterval(int iInterval, IntervalType enumType)
        {
            try
            {
                if (iInterval == 0)
                {
                    // A zero interval would make the minute filter's modulo and the period
                    // arithmetic meaningless, so it is treated as 1.
                    iInterval = 1;
                }

                if (this.m_iInterval != iInterval || this.m_enumIntervalType != enumType)
                {
                    this.m_iInterval = iInterval;
                    this.m_enumIntervalType = enumType;

                    // The series are rebuilt only when the interval or its type actually changes.
                    this.RefreshLine();
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "SetDisplayInterval");
            }
        }

        /// <summary>
        /// 更新線圖上所有名稱的數據
        /// </summary>
        public void RefreshLine()
        {
            try
            {
                lock (this.m_objLockDataSeries)
                {
                    foreach (string name in this.m_mapDataSeries.Keys.ToList())
                    {
                        // Lines that have history for the current type are rebuilt from the raw
                        // store. The rest are reset to empty placeholder slots until history
                        // arrives.
                        if (IsReceiveFirstData(name))
                        {
                            RestoreSourceData(name);
                        }
                        else
                        {
                            if (this.m_mapDataSeries.TryGetValue(name, out XyDataSeries<DateTime, double> mapDataSeries))
                            {
                                mapDataSeries.Clear();
                                if (this.m_enumIntervalType == IntervalType.Second)
                                {
                                    // Second charts use the template prepared for this exact
                                    // interval. A missing "{interval}-Second" key throws, which
                                    // the catch logs, and the remaining lines are left as they
                                    // were.
                                    mapDataSeries.AppendSafety(this.m_mapBlankData[$"{this.m_iInterval}-{this.m_enumIntervalType}"].Keys, this.m_mapBlankData[$"{this.m_iInterval}-{this.m_enumIntervalType}"].Values);
                                }
                                else
                                {
                                    // Minute charts filter the shared minute template to minutes
                                    // divisible by the interval. For example, an interval of 5
                                    // keeps :00, :05, :10 and so on.
                                    var arr = this.m_mapBlankData[$"{this.m_enumIntervalType}"].Where(i => i.Key.Minute % this.m_iInterval == 0).ToList();
                                    mapDataSeries.AppendSafety(arr.Select(i => i.Key), arr.Select(i => i.Value));
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "RefreshLine");
            }
        }

        protected void SetLineCanDrawData(string strName)
        {
            if (this.m_mapIsReceivedData != null)
            {
                // Marks the current bar type as received, so this line's ticks are drawn at once
                // instead of waiting for history.
                this.m_mapIsReceivedData[$"{strName}-{this.m_enumIntervalType}"] = true;
            }
        }

        #endregion

        #region 折線-態樣

        /// <summary>
        /// 70 - 相對昨收*
        /// (實際可依顯示模式而有所變化)
        /// </summary>
        /// <param name="strName">顯示名稱</param>
        /// <param name="dValue">價格</param>
        private void Draw(string strName, DateTime daTime, double dValue, bool bIsRealTime)
        {
            try
            {
                lock (this.m_objLockDataSeries)
                {
                    // An empty or unknown name returns without effect. This covers late ticks and
                    // flushes for deleted lines.
                    if (string.IsNullOrEmpty(strName) || !this.m_mapDataSeries.ContainsKey(strName))
                    {
                        return;
                    }
                    // The mode transform is applied to the raw value before storage. Series values
                    // are therefore in display units (raw, percent or change).
                    double dMode = CalculateMode(strName, dValue);

                    //因Chart其實是根據分線時間繪製(此時是開盤時間)，所以需要調整真實時間
                    daTime = GlobalFunction.AdjustPeriodTime(daTime, this.m_enumIntervalType, this.m_iInterval, bIsRealTime, m_arrTradingTimeInfo);

                    XyDataSeries<DateTime, double> mapDataSeries = this.m_mapDataSeries[strName];

                    //如果資料容器裡的時間是2000年開始，需清掉才能加入2000年以後的資料
                    if (mapDataSeries.XValues.Count > 0)
                    {
                        DateTime lastTime = mapDataSeries.XValues.Last();
                        if (lastTime.Year < 2000)
                        {
                            for (int i = mapDataSeries.XValues.Count - 1; i >= 0; i--)
                            {
                                DateTime time = mapDataSeries.XValues[i];
                                if (time.TimeOfDay == daTime.TimeOfDay)
                                {
                                    mapDataSeries.RemoveRange(i, mapDataSeries.XValues.Count - i);
                                    break;
                                }
                            }
                        }
                    }

                    mapDataSeries.AppendOrUpdate(daTime, dMode);
                    // The annotation and status always reflect the value just drawn, in display
                    // units.
                    UpdateAnnotation(strName, dMode);
                    UpdateLineStatusValue(strName, dMode);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "Draw");
            }
        }

        /// <summary>
        /// 更新markerLine的值
        /// </summary>
        /// <param name="strName">Series名稱</param>
        /// <param name="dValue">標註的值</param>
        /// <param name="from">下個Bar時間開始(未指定時取MainViewModel的時間)</param>
        /// <param name="to">下個Bar時間結束(未指定時取MainViewModel的時間)</param>
        private void UpdateAnnotation(string strName, double dValue, DateTime from = default, DateTime to = default)
        {
            try
            {
                if (this.m_mapAnnotations.TryGetValue(strName, out AxisMarkerAnnotationViewModel annotation))
                {
                    // Y1 always follows the latest value; only the label text depends on the
                    // line's display type.
                    annotation.Y1 = dValue;
                    // When no time window is passed, the main view model's next-bar window is
                    // used, so the countdown text stays current.
                    if (from == default(DateTime))
                    {
                        from = MainViewModel.NextBarTimeFrom;
                        to = MainViewModel.NextBarTimeTo;
                    }
                    annotation.FormattedValue = GetYAxisAnnotationFormattedValue(strName, dValue, from, to);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "UpdateAnnotation");
            }
        }

        /// <summary>
        /// 依標註目前的值重新更新所有標註
        /// </summary>
        public void UpdateAnnotations()
        {
            try
            {
                foreach (string strName in this.m_mapAnnotations.Keys.ToList())
                {
                    // Only markers whose Y1 already holds a double are refreshed; a marker that
                    // has never received a value is skipped.
                    if (this.m_mapAnnotations[strName].Y1 is double dValue)
                    {
                        UpdateAnnotation(strName, dValue);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "UpdateAnnotations");
            }
        }

        /// <summary>
        /// 更新顯示倒數計時的標註
        /// </summary>
        /// <param name="from">下個Bar時間開始</param>
        /// <param name="to">下個Bar時間結束</param>
        public void UpdateCountDownAnnotations(DateTime from, DateTime to)
        {
            try
            {
                foreach (string strName in this.m_mapAnnotations.Keys.ToList())
                {
                    if (this.m_mapAnnotations[strName].Y1 is double dValue)
                    {
                        // Only lines showing price plus countdown need the new window; for all
                        // other lines this call changes nothing.
                        if (this.m_mapLineStatus.TryGetValue(strName, out ChartLineControlViewModel objLineStatus)
                            && objLineStatus.YAxisDisplayType == YAxisDisplayType.PriceAndCountDown)
                        {
                            UpdateAnnotation(strName, dValue, from, to);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "UpdateCountDownAnnotations");
            }
        }

        /// <summary>
        /// 顯示Line的值
        /// </summary>
        /// <param name="strName">序列顯示名稱</param>
        /// <param name="dValue">新的value</param>
        private void UpdateLineStatusValue(string strName, double dValue)
        {
            try
            {
                // While the user hovers over the chart, the status shows the hovered value, so
                // live updates are suppressed.
                if (!m_bIsMouseHover)
                {
                    for (int i = 0; i < this.LineStatusItem.Count; i++)
                    {
                        if (this.LineStatusItem[i].Name == strName)
                        {
                            this.LineStatusItem[i].Value = ConvertValueToString(dValue);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "UpdateLineStatusValue");
            }
        }

        /// <summary>
        /// 取得YAxisAnnotation當時的Value
        /// </summary>
        /// <param name="strName">折線名稱</param>
        /// <param name="dValue">折線數值</param>
        /// <param name="from">折線的下個Bar時間開始</param>
        /// <param name="to">折線的下個Bar時間結束</param>
        /// <returns>回傳當時的Value</returns>
        private string GetYAxisAnnotationFormattedValue(string strName, double dValue, DateTime from = default, DateTime to = default)
        {
            // The default text is the value with the axis precision. It is returned for unknown
            // lines and when formatting throws.
            string strFormattedValue = dValue.ToString($"F{this.m_iYAxisDecimalPoint}");

            try
            {
                if (!this.m_mapLineStatus.ContainsKey(strName))
                {
                    return strFormattedValue;
                }

                switch (this.m_enumMode)
                {
                    // Percentage mode always uses two decimals and a percent sign. For example,
                    // 1.234 becomes "1.23%".
                    case ChartMode.Percentage:
                        strFormattedValue = dValue.ToString("F2") + '%';
                        break;

                    case ChartMode.Changed:
                        strFormattedValue = dValue.ToString($"F{this.m_iYAxisDecimalPoint}");
                        break;
                }

                switch (this.m_mapLineStatus[strName].YAxisDisplayType)
                {
                    case YAxisDisplayType.Price:

                        return strFormattedValue;

                    case YAxisDisplayType.PriceAndPercentage:

                        // This case builds its own text from the series and ignores the mode
                        // formatting above.
                        return GetPriceAndPercentageString(strName, dValue);

                    case YAxisDisplayType.PriceAndCountDown:

                        return GetPriceAndCountDownString(strFormattedValue, from, to);

                    default:

                        return strFormattedValue;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "GetYAxisAnnotationFormattedValue");
            }

            return strFormattedValue;
        }

        private string GetPriceAndCountDownString(string valString, DateTime from, DateTime to)
        {
            // A window of zero or less gives just the value. Otherwise the remaining time is
            // appended on a new line as mm:ss, taken from the Minutes and Seconds parts; for
            // example, 90 seconds gives "01:30".
            var countDown = to - from;
            if (countDown.TotalSeconds <= 0)
            {
                return valString;
            }

            var str = $"{countDown.Minutes:00}:{countDown.Seconds:00}";
            return valString + '\n' + str;
        }

        /// <summary>
        /// 價格和相對昨收百分比
        /// </summary>
        /// <param name="strName">折線名稱</param>
        /// <param name="dValue">折線數值</param>
        /// <returns></returns>
        private string GetPriceAndPercentageString(string strName, double dValue)
        {
            //let Y synchronize with X
            int iIndex = this.MainViewModel.IsFixedDays ? MainViewModel.LowerBoundVisibleMin - 1 : MainViewModel.VisibleRange.Min;

            if (iIndex < 0)
            {
                iIndex = 0;
            }

            lock (this.m_objLockDataSeries)
            {
                if (this.m_mapDataSeries.TryGetValue(strName, out XyDataSeries<DateTime, double> mapDataSeries) && mapDataSeries.YValues.Count > iIndex)
                {
                    double dRatio = mapDataSeries.YValues[iIndex];
                    // A NaN at the left edge is replaced by the first non-NaN value to its right.
                    // If there is none, the value stays NaN and the plain value is returned.
                    if (double.IsNaN(dRatio))
                    {
                        for (int i = iIndex; i < mapDataSeries.Count; i++)
                        {
                            if (!double.IsNaN(mapDataSeries.YValues[i]))
                            {
                                dRatio = mapDataSeries.YValues[i];
                                break;
                            }
                        }
                    }
                    // A base near 0 or 1 gives no percentage, only the plain value.
                    if (!double.IsNaN(dRatio) && !GlobalFunction.AlmostEqual(dRatio, 0) && !GlobalFunction.AlmostEqual(dRatio, 1))
                    {
                        double dValueRatio;
                        // A positive base gives (v/b − 1) × 100, so base 50 and value 55 give
                        // 10.00%. A negative base gives (1 − v/b) × 100, so base −2 and value −3
                        // give −50.00%.
                        if (dRatio > 0)
                        {
                            dValueRatio = (dValue / dRatio - 1) * 100;
                        }
                        else
                        {
                            dValueRatio = (1 - dValue / dRatio) * 100;
                        }

                        dValueRatio = Math.Round(dValueRatio, 2, MidpointRounding.AwayFromZero);

                        return $"{dValue.ToString($"F{this.m_iYAxisDecimalPoint}")}\n{dValueRatio:F2}%";
                    }
                }
            }

            return dValue.ToString($"F{this.m_iYAxisDecimalPoint}");
        }

        #endregion

        #region 圖表-繪製

        /// <summary>
        /// 取得最長的線圖長度
        /// </summary>
        /// <returns>最長的線圖長度</returns>
        public int GetMaxSeriesCount()
        {
            int iCount = 0;

            lock (this.m_objLockDataSeries)
            {
                try
                {
                    // Returns the largest point count among series with at least one real time. A
                    // series holding only placeholders is ignored, and no series gives 0.
                    foreach (var pair in this.m_mapDataSeries)
                    {
                        if (iCount < pair.Value.Count)
                        {
                            if (pair.Value.XMax.Year >= 2000)
                                iCount = pair.Value.Count;
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true, "GetMaxSeriesCount");
                }
            }
            return iCount;
        }

        /// <summary>
        /// 取得線圖長度
        /// </summary>
        /// <param name="strName">顯示名稱</param>
        /// <returns>線圖長度</returns>
        protected int GetSeriesCount(string strName)
        {
            lock (this.m_objLockDataSeries)
            {
                if (this.m_mapDataSeries.TryGetValue(strName, out XyDataSeries<DateTime, double> mapDataSeries))
                {
                    // The count includes placeholder slots; an unknown name gives 0.
                    return mapDataSeries.Count;
                }
            }

            return 0;
        }

        /// <summary>
        /// 時間對齊資料
        /// </summary>
        /// <param name="arrTime">張數最多的線圖時間</param>
        public void FitChartTime(List<DateTime> arrTime)
        {
            try
            {
                lock (this.m_objLockDataSeries)
                {
                    foreach (var pair in this.m_mapDataSeries)
                    {
                        string strName = pair.Key;
                        XyDataSeries<DateTime, double> mapDataSeries = pair.Value;

                        //有合成的商品與最多時間的商品做合併
                        var arrItem = arrTime.Where(i => i.Year >= 2000).ToList();
                        int combCount = arrItem.Count();

                        int iStartIndex = GetStartIndex(mapDataSeries);

                        //Get the number of contract less than the number of contract of maximum of Tenor.
                        //At the same time,You have to check if the count of mapDataSeries differ from arrTime.Count (have to fit time)
                        if (combCount > mapDataSeries.Count - iStartIndex || mapDataSeries.Count != arrTime.Count)
                        {
                            //處理邏輯：
                            //1.取得所有有效DateTime的資料 用於清空原本所有商品資料
                            //2.依原有時間取已知的數據value
                            //3.將數據填入所有商品中
                            DataSeries<DateTime, double> mapDataBak = mapDataSeries.Clone();
                            // Every reference time starts as NaN, and then this series' values are
                            // copied in at matching real times. Times the reference lacks are
                            // dropped from the series.
                            var conDict = new ConcurrentDictionary<DateTime, double>();
                            Parallel.ForEach(arrTime, (daTime) =>
                            {
                                conDict[daTime] = double.NaN;
                            });
                            Parallel.For(0, mapDataBak.XValues.Count, i =>
                            {
                                if (mapDataBak.XValues[i].Year >= 2000 && conDict.ContainsKey(mapDataBak.XValues[i]))
                                {
                                    conDict[mapDataBak.XValues[i]] = mapDataBak.YValues[i];
                                }
                            });
                            SortedDictionary<DateTime, double> mapCombineData = new SortedDictionary<DateTime, double>(conDict);


                            //拿到batchData開始與結尾index後,
                            this.m_mapDatumValue.TryGetValue(strName, out double dDatum);
                            // Walks the real reference times in order. A NaN that follows a value
                            // takes that value, and since each filled slot feeds the next one, a
                            // run of gaps is filled with one value.
                            for (int i = 1; i < arrItem.Count; i++)
                            {
                                var daCurTime = arrItem[i];
                                var daLastTime = arrItem[i - 1];

                                //補圖，不補資料
                                if (double.IsNaN(mapCombineData[daCurTime]))
                                {
                                    if (!double.IsNaN(mapCombineData[daLastTime]))
                                    {
                                        mapCombineData[daCurTime] = mapCombineData[daLastTime];

                                        var daTime = daLastTime.AddSeconds(1);

                                        // The raw store of the current bar type also gets every
                                        // tradable second between the two bars. This keeps later
                                        // rebuilds from the raw store consistent with the filled
                                        // chart.
                                        string strTmp = $"{strName}-{m_enumIntervalType}";
                                        double dReplenishValue = mapCombineData[daLastTime];

                                        if (this.m_mapSourceData.TryGetValue(strTmp, out var mapSourceData)
                                            && mapSourceData.TryGetValue(daLastTime, out var dValue))
                                        {
                                            //comb有的補點一定要拿原始數據
                                            dReplenishValue = dValue;
                                        }
                                        else
                                        {
                                            // Without a stored raw value, the displayed value is
                                            // converted back to raw. For example, with a datum of
                                            // 100, a displayed 5% becomes 105.
                                            dReplenishValue = this.RevertCalculateMode(strName, dReplenishValue);
                                        }

                                        while (daTime < daCurTime)
                                        {
                                            if (GlobalFunction.CanDraw(m_arrTradingTimeInfo, daTime, false))
                                            {
                                                this.AddValue(strName, daTime, dReplenishValue, this.m_enumIntervalType, true);
                                            }

                                            daTime = daTime.AddSeconds(1);
                                        }
                                    }
                                }
                            }

                            // The series is replaced by the combined times and values in ascending
                            // time order.
                            mapDataSeries.Clear();
                            mapDataSeries.AppendSafety(mapCombineData.Keys, mapCombineData.Values);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "FitChartTime");
            }
        }

        /// <summary>
        /// 張數最多的線圖時間
        /// </summary>
        /// <returns>張數最多的線圖時間</returns>
        public List<DateTime> GetMaxLineTimes()
        {
            lock (this.m_objLockDataSeries)
            {
                // With no lines, the result is an empty list, and callers such as
                // GetStartIndexByDays return 0.
                if (this.m_mapDataSeries == null || this.m_mapDataSeries.Count == 0 || this.m_mapDataSeries.Values.Count == 0)
                {
                    return new List<DateTime>();
                }
                int iCount = 0;
                XyDataSeries<DateTime, double> mapMaxSeries = this.m_mapDataSeries.Values.First();
                foreach (var mapDataSeries in this.m_mapDataSeries.Values)
                {
                    int iStartIndex = GetStartIndex(mapDataSeries);

                    // The series with the most real points is chosen, and earlier series win ties.
                    // A series holding only placeholders counts as 1 because GetStartIndex then
                    // returns its last index.
                    int iVaildCount = mapDataSeries.Count - iStartIndex; //排除無效時間
                    if (iCount < iVaildCount)
                    {
                        iCount = iVaildCount;
                        mapMaxSeries = mapDataSeries;
                    }
                }

                // All X values of the chosen series, placeholders included, are returned sorted
                // and without duplicates.
                return new SortedSet<DateTime>(mapMaxSeries.XValues).ToList();
            }
        }

        #endregion

        #region 歷史

        /// <summary>
        /// 查看該線段最新傳入的時間是否比上一筆時間晚，是的話Append。
        /// 在Appending之前，要先看在畫布的DataSeries最後面是否有無效時間，有的話先移除，在做Append動作。
        /// </summary>
        /// <param name="strName">顯示名稱</param>
        /// <param name="daTime">傳入的時間</param>
        /// <returns>最新時間是否比原本畫布上的時間晚?</returns>
        protected bool IsAppendedData(string strName, DateTime daTime)
        {
            if (string.IsNullOrEmpty(strName))
            {
                return false;
            }

            try
            {
                lock (this.m_objLockDataSeries)
                {
                    if (this.m_mapDataSeries.TryGetValue(strName, out XyDataSeries<DateTime, double> mapDataSeries))
                    {
                        // The time is bucketed to the current bar before it is compared with the
                        // series' largest X.
                        daTime = GlobalFunction.AdjustPeriodTime(daTime, this.m_enumIntervalType, this.m_iInterval, true, m_arrTradingTimeInfo);
                        if (mapDataSeries.XValues.Count > 0)
                        {
                            DateTime daCurMaxTime = mapDataSeries.XMax;
                            // The result is true only for a time past the newest real point. An
                            // empty series or one holding only placeholders always gives false.
                            if (daCurMaxTime.Year >= 2000 && daTime > daCurMaxTime)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "IsAppendedData");
            }

            return false;
        }

        #region Source Data

        /// <summary>
        /// Guards m_mapSourceData. Code that needs both locks takes m_objLockDataSeries first, and
        /// this lock second.
        /// </summary>
        private readonly object m_objLockSourceData = new object();

        /// <summary>
        /// Guards m_mapDataSeries and the series inside it. The Draw paths re-enter it while it is
        /// already held, which works because C# locks are re-entrant.
        /// </summary>
        private readonly object m_objLockDataSeries = new object();
        #endregion

        /// <summary>
        /// 從原始數據 還原圖表資料
        /// </summary>
        /// <param name="strName">顯示名稱</param>
        private void RestoreSourceData(string strName)
        {
            try
            {
                lock (this.m_objLockSourceData)
                {
                    // Both shown callers hold the series lock when they call this method, so the
                    // series lock is taken before this one.
                    string strKey = $"{strName}-{this.m_enumIntervalType}";
                    if (this.m_mapDataSeries.ContainsKey(strName) && this.m_mapSourceData.ContainsKey(strKey))
                    {
                        List<KeyValuePair<DateTime, double>> arrData = this.m_mapSourceData[strKey].ToList(); //copy一份可以減少locked的時間

                        XyDataSeries<DateTime, double> mapDataSeries = this.m_mapDataSeries[strName];
                        // The series is reset to the blank placeholder template for the current
                        // interval, exactly as in RefreshLine, and the raw points are then laid
                        // over it.
                        mapDataSeries.Clear();
                        if (this.m_enumIntervalType == IntervalType.Second)
                        {
                            mapDataSeries.AppendSafety(this.m_mapBlankData[$"{this.m_iInterval}-{this.m_enumIntervalType}"].Keys, this.m_mapBlankData[$"{this.m_iInterval}-{this.m_enumIntervalType}"].Values);
                        }
                        else
                        {
                            var arr = this.m_mapBlankData[$"{this.m_enumIntervalType}"].Where(i => i.Key.Minute % this.m_iInterval == 0).ToList();
                            mapDataSeries.AppendSafety(arr.Select(i => i.Key), arr.Select(i => i.Value));
                        }

                        if (arrData.Count != 0)
                        {
                            SortedDictionary<DateTime, double> mapData = new SortedDictionary<DateTime, double>();//為了取前面的資料，由小排序
                            // Holds the newest raw point so it can be drawn last, after the bulk
                            // load.
                            var lastData = arrData[arrData.Count - 1];

                            #region 清掉資料 為了做DrawLine

                            // Trims the placeholder tail at the last slot whose clock time
                            // (HH:mm:ss) matches the newest raw point's bar. The loaded history
                            // then ends at the matching position of the day.
                            for (int i = mapDataSeries.Count - 1; i >= 0; i--)
                            {
                                if (mapDataSeries.XValues[i].ToString("HH:mm:ss")
                                    == GlobalFunction.AdjustPeriodTime(arrData.Last().Key, this.m_enumIntervalType, this.m_iInterval).ToString("HH:mm:ss"))
                                {
                                    mapDataSeries.RemoveRange(i, mapDataSeries.Count - i - 1);

                                    break;
                                }
                            }
                            #endregion

                            // Raw points are bucketed into bars and mode-transformed. Because the
                            // snapshot is in ascending order, the latest raw value in each bar
                            // wins.
                            foreach (var pair in arrData)
                            {
                                DateTime daTime = GlobalFunction.AdjustPeriodTime(pair.Key, this.m_enumIntervalType, this.m_iInterval);
                                //為了取前面的資料，由小排序
                                mapData[daTime] = CalculateMode(strName, pair.Value);
                            }

                            //若資料數量少於原始資料 則至少需加總兩圖表
                            int count = mapDataSeries.Count - mapData.Count;
                            // If there are more bars than series slots, only the newest bars are
                            // kept. For example, 300 slots and 400 bars keep the last 300.
                            if (count < 0)
                            {
                                mapDataSeries.Clear();
                                mapDataSeries.AppendSafety(mapData.Keys.Skip(-count), mapData.Values.Skip(-count));
                            }
                            else
                            {
                                // Otherwise, the last N slots are replaced by N bars. For example,
                                // 500 slots and 120 bars remove 120 tail entries and append 120,
                                // so the length stays 500.
                                mapDataSeries.RemoveRange(count, mapData.Count);
                                mapDataSeries.AppendSafety(mapData.Keys, mapData.Values);
                            }

                            // Draws the newest raw point once more to refresh the annotation and
                            // status with the current mode applied.
                            this.Draw(strName, lastData.Key, lastData.Value, false);//lastData是原始資料
                        }


                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "RestoreSourceData");
            }
        }

        /// <summary>
        /// 清除資料
        /// </summary>
        protected virtual void ClearData(string strName)
        {
            try
            {
                #region Source Data

                // Both raw stores are emptied but their keys are kept, so later ticks and history
                // are still stored for this line.
                lock (this.m_objLockSourceData)
                {
                    string strKey = $"{strName}-{IntervalType.Second}";
                    if (this.m_mapSourceData.ContainsKey(strKey))
                    {
                        this.m_mapSourceData[strKey].Clear();
                    }

                    strKey = $"{strName}-{IntervalType.Minute}";
                    if (this.m_mapSourceData.ContainsKey(strKey))
                    {
                        this.m_mapSourceData[strKey].Clear();
                    }
                }

                #endregion

                #region DataSeries.Clear()

                lock (this.m_objLockDataSeries)
                {
                    // The series goes back to placeholders for the current interval. Subscriptions
                    // and first-data flags are left as they are.
                    if (this.m_mapDataSeries.TryGetValue(strName, out XyDataSeries<DateTime, double> mapDataSeries))
                    {
                        mapDataSeries.Clear();
                        if (this.m_enumIntervalType == IntervalType.Second)
                        {
                            var mpa = this.m_mapBlankData[$"{this.m_iInterval}-{this.m_enumIntervalType}"];
                            mapDataSeries.AppendSafety(mpa.Keys, mpa.Values);
                        }
                        else
                        {
                            var arr = this.m_mapBlankData[$"{this.m_enumIntervalType}"].Where(i => i.Key.Minute % this.m_iInterval == 0).ToList();
                            mapDataSeries.AppendSafety(arr.Select(i => i.Key), arr.Select(i => i.Value));
                        }

                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "ClearData");
            }
        }

        /// <summary>
        /// 取得商品原始數據(用來存歷史)
        /// </summary>
        /// <param name="enumType">週期類型(秒,分)</param>
        /// <returns>原始數據</returns>
        public Dictionary<string, SortedDictionary<DateTime, double>> GetSourceData(IntervalType enumType)
        {
            var mapData = new Dictionary<string, SortedDictionary<DateTime, double>>();
            lock (this.m_objLockDataSeries)
            {
                // Both locks are taken in the class's usual order, so the raw store and the series
                // length are read consistently.
                lock (this.m_objLockSourceData)
                {
                    foreach (var pair in this.m_mapDataSeries)
                    {
                        string strKey = $"{pair.Key}-{enumType}";
                        if (this.m_mapSourceData.ContainsKey(strKey))
                        {
                            List<KeyValuePair<DateTime, double>> arrData = this.m_mapSourceData[strKey].ToList(); //copy一份可以減少locked的時間

                            //如果資料容器裡的時間是2000年開始的
                            int count = pair.Value.Count - arrData.Count;
                            if (count < 0)
                            {
                                mapData[pair.Key] = new SortedDictionary<DateTime, double>(
                                    arrData.Skip(-count).ToDictionary(r => r.Key, r => r.Value));
                            }
                            else
                            {
                                // Each result is a new sorted dictionary, so callers cannot change
                                // the internal raw store through it.
                                mapData[pair.Key] = new SortedDictionary<DateTime, double>(this.m_mapSourceData[strKey]);
                            }
                        }
                    }
                }

            }

            return mapData;
        }

        #endregion

        #region 檔案 [非同步執行 Save()]

        /// <summary>
        /// 取得實心折線設定(設定畫面用)
        /// </summary>
        /// <returns>折線設定</returns>
        public JArray GetSetting()
        {
            JArray arrData = new JArray();
            // Line status objects are bound to the UI, so they are read synchronously on the
            // dispatcher thread. Each line becomes one JSON object with the keys SetSetting reads
            // back.
            Application.Current.Dispatcher.Invoke(
                    () =>
                    {
                        for (int i = 0; i < this.LineStatusItem.Count; i++)
                        {
                            JObject obj = new JObject();
                            obj["Name"] = this.LineStatusItem[i].Name;
                            obj["LineColor"] = this.LineStatusItem[i].LineColor.Color.ToString();
                            obj["LineThickness"] = this.LineStatusItem[i].LineThickness;
                            obj["IsLineVisible"] = this.LineStatusItem[i].IsLineVisible;
                            obj["YAxisDisplayType"] = this.LineStatusItem[i].YAxisDisplayType.ToString();
                            obj["LineType"] = this.LineStatusItem[i].LineType.ToString();
                            obj["LineUpdateType"] = this.LineStatusItem[i].LineUpdateType.ToString();
                            obj["StyleType"] = this.LineStatusItem[i].StyleType.ToString();

                            arrData.Add(obj);
                        }
                    }
            );
            return arrData;
        }

        /// <summary>
        /// 設定折線(讀檔及KC用)
        /// </summary>
        /// <param name="arrData">折線設定</param>
        public void SetSetting(JArray arrData)
        {
            // Runs synchronously on the UI thread because it changes line styles that are bound to
            // the view.
            Application.Current.Dispatcher.Invoke(
                () =>
                {
                    try
                    {
                        if (arrData == null)
                        {
                            WriteLog("data is null");
                            return;
                        }
                        for (int i = 0; i < arrData.Count; i++)
                        {
                            JObject obj = arrData[i] as JObject;
                            for (int j = 0; j < this.LineStatusItem.Count; j++)
                            {
                                // Entries are matched to lines by Name. Entries whose name has no
                                // line are ignored.
                                if (this.LineStatusItem[j].Name == (string)obj["Name"])
                                {

                                    // Missing or unparsable enum values fall back to Solid, Price,
                                    // Default and OnTick.
                                    var enumLineType = JsonHelper.GetSafeJsonEnumData<LineType>(obj, "LineType", LineType.Solid);
                                    var enumYAxisDisplayType = JsonHelper.GetSafeJsonEnumData<YAxisDisplayType>(obj, "YAxisDisplayType", YAxisDisplayType.Price);
                                    var enumStyleType = JsonHelper.GetSafeJsonEnumData<SeriesStyleType>(obj, "StyleType", SeriesStyleType.Default);

                                    Color color;
                                    // Only the Custom style restores the saved color. Any other
                                    // style takes the color manager's color for the line's symbol
                                    // and name.
                                    if (enumStyleType == SeriesStyleType.Custom) //本來就當預設，不設定新顏色
                                    {
                                        color = (Color)ColorConverter.ConvertFromString((string)obj["LineColor"]);
                                    }
                                    else
                                    {
                                        color = this.m_objColorManager.GetColor(this.LineStatusItem[j].Symbol, this.LineStatusItem[j].Name);
                                    }

                                    // LineThickness and IsLineVisible are cast directly. If either
                                    // is missing or of the wrong type, the cast throws, the catch
                                    // logs it, and the remaining entries are skipped.
                                    LineStatusItem[j].SetLineStyle(color, (int)obj["LineThickness"], enumLineType);
                                    LineStatusItem[j].SetLineVisible((bool)obj["IsLineVisible"], enumYAxisDisplayType);
                                    LineStatusItem[j].LineUpdateType = JsonHelper.GetSafeJsonEnumData<LineUpdateType>(obj, "LineUpdateType", LineUpdateType.OnTick);
                                    LineStatusItem[j].StyleType = enumStyleType;
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"{ex}", true, "SetSetting");
                    }
                }
            );
        }

        #endregion 檔案

        #region modeType

        #region 圖表起始點

        /// <summary>
        /// 當開始時間定義為0時 取得圖表的起始點
        /// </summary>
        /// <param name="iDay">天數</param>
        /// <returns>圖表的起始點</returns>
        public int GetStartIndexByDays(TimeAmount iDay)
        {
            try
            {
                // Without an opening time for the current interval, the chart starts at index 0.
                if (!GlobalFunction.GetOpenTime(this.m_arrTradingTimeInfo, this.m_enumIntervalType, m_iInterval, out DateTime daOpenTime))
                {
                    return 0;
                }

                List<DateTime> arrDateTime = this.GetMaxLineTimes();
                if (arrDateTime.Count == 0)
                {
                    return 0;
                }

                //open~close

                int iRowPerDay = 0;
                // Counts bars per trading day over all sessions. For example, a 08:45–13:45
                // session gives 18000 s / 5 = 3600 bars at 5 seconds, or 300 min / 5 = 60 bars at
                // 5 minutes.
                for (int i = 0; i < m_arrTradingTimeInfo.Count; i++)
                {
                    if (this.m_enumIntervalType == IntervalType.Second)
                    {
                        int iSec = (int)(m_arrTradingTimeInfo[i].CloseTime - m_arrTradingTimeInfo[i].OpenTime).TotalSeconds;
                        iSec /= m_iInterval;
                        iRowPerDay += iSec;
                    }
                    else
                    {
                        var daStart = m_arrTradingTimeInfo[i].OpenTime;
                        var daEnd = m_arrTradingTimeInfo[i].CloseTime;
                        // Minute counting drops the seconds of both ends first, so a session
                        // ending at 13:45:30 counts to 13:45.
                        daStart = daStart.AddSeconds(daStart.Second * -1);
                        daEnd = daEnd.AddSeconds(daEnd.Second * -1);
                        var diff = (int)(daEnd - daStart).TotalMinutes;
                        diff /= m_iInterval;
                        iRowPerDay += diff;
                    }
                }


                #region Find the index, when chart last time

                int iChartStartIndex = 0;
                // Searches from the newest time backwards for the last slot at the opening time of
                // day, which marks the start of the latest day on the chart.
                for (int i = arrDateTime.Count - 1; i >= 0; i--)
                {
                    DateTime item = arrDateTime[i];
                    //索引點的資料時間 如果符合開盤時間 則為起始點
                    if (item.Hour == daOpenTime.Hour
                        && item.Minute == daOpenTime.Minute
                        && item.Second == daOpenTime.Second)
                    {
                        iChartStartIndex = i;
                        break;
                    }
                }

                // Steps back (days − 1) whole days from that start. For example, a start of 2000
                // with 3 days of 300 bars gives 1400; a negative result becomes 0.
                int iFixNum = iChartStartIndex - ((int)iDay - 1) * iRowPerDay;//最大值減去天數 取得X Position

                return iFixNum > 0 ? iFixNum : 0;

                #endregion

            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "GetStartIndexByDays");
            }
            return 0;
        }

        #endregion 圖表起始點

        #region 動態圖

        /// <summary>
        /// 設定圖表模式
        /// </summary>
        /// <param name="enumMode">圖表模式</param>
        public virtual void SetMode(ChartMode enumMode)
        {
            try
            {
                this.m_enumMode = enumMode;
                (this.YAxisLabelProvider as YAxisLabelProvider).IsPercentMode = this.m_enumMode == ChartMode.Percentage;
                // Returning to None drops all datums, so CalculateMode passes raw values through,
                // and rebuilds every line. Percentage and Changed wait for UpdateLine to set
                // datums.
                if (this.m_enumMode == ChartMode.None)
                {
                    this.m_mapDatumValue.Clear();
                    this.RefreshLine();
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "SetMode");
            }
        }

        /// <summary>
        /// 更新線形數據(設定基準)
        /// </summary>
        /// <param name="iRangeStart">起始座標Index</param>
        /// <param name="iRangeEnd">結束座標Index</param>
        public void UpdateLine(int iRangeStart, int iRangeEnd, bool bIsFixedDaysMode)
        {
            // A negative range means there is no valid view yet, so nothing is changed.
            if (iRangeStart < 0 || iRangeEnd < 0)
                return;

            // Fixed-days mode takes the datum one slot left of the view, matching
            // GetPriceAndPercentageString, and the result is clamped at 0 below.
            if (bIsFixedDaysMode)
                iRangeStart -= 1;

            if (iRangeStart < 0)
                iRangeStart = 0;

            lock (this.m_objLockDataSeries)
            {
                lock (this.m_objLockSourceData)
                {
                    foreach (var mapDataSeries in this.m_mapDataSeries)
                    {
                        string strKey = $"{mapDataSeries.Key}-{this.m_enumIntervalType}";
                        if (this.m_mapSourceData.ContainsKey(strKey))
                        {
                            // Works on a snapshot of the raw store, taken while both locks are
                            // held.
                            List<KeyValuePair<DateTime, double>> arrSourceData = this.m_mapSourceData[strKey].ToList(); //copy一份可以減少locked的時間
                            if (arrSourceData.Count == 0)
                            {
                                continue;
                            }

                            // A range starting beyond this series' length is skipped, so the other
                            // lines are still processed.
                            if (iRangeStart >= mapDataSeries.Value.Count)
                            {
                                //***採集歷史時間沒有包含起始Index就會出現此狀況***
                                continue;
                            }
                            if (iRangeEnd >= mapDataSeries.Value.Count)
                            {
                                iRangeEnd = mapDataSeries.Value.Count - 1;
                            }

                            DateTime daStartTime = mapDataSeries.Value.XValues[iRangeStart];
                            DateTime daEndTime = mapDataSeries.Value.XValues[iRangeEnd];
                            // A view that shows only placeholders has no datum to take, so the
                            // line is skipped.
                            if (daStartTime.Year < 2000 && daEndTime.Year < 2000)
                            {
                                continue;
                            }

                            //用起始時間&結束時間分別找出欄位Index
                            int iStartIndex = arrSourceData.FindLastIndex(i => GlobalFunction.AdjustPeriodTime(i.Key, this.m_enumIntervalType, this.m_iInterval) == daStartTime);
                            int iEndIndex = arrSourceData.FindLastIndex(i => GlobalFunction.AdjustPeriodTime(i.Key, this.m_enumIntervalType, this.m_iInterval) == daEndTime);

                            //排除Startindex從不是2020年開始的 (可能不是停在跨日時間上) ex:開始時間在隔天，index跳到換日之前
                            int iRealStartIndex = -1;
                            if (iStartIndex == -1 && iEndIndex == -1)
                            {
                                continue;
                            }

                            // When the left edge has no raw match, the datum comes from the oldest
                            // raw point. A binary search over the sorted series finds that point's
                            // slot, or the last slot if it is not present, and the rebuild starts
                            // there.
                            if (iStartIndex == -1)//通常第一次進來...時間被推至一天的x軸時間(畫布上DataSeries的開始時間寫死2020年1月1日，所有開始的時間都要設為2020年1月1日)
                            {
                                iStartIndex = 0;
                                DateTime daTime = GlobalFunction.AdjustPeriodTime(arrSourceData[0].Key, this.m_enumIntervalType, this.m_iInterval);
                                int left = 0;
                                int right = mapDataSeries.Value.Count - 1;
                                while (left <= right)
                                {
                                    int mid = (left + right) / 2;

                                    if (mapDataSeries.Value.XValues[mid] < daTime)
                                    {
                                        left = mid + 1;
                                    }
                                    else if (mapDataSeries.Value.XValues[mid] > daTime)
                                    {
                                        right = mid - 1;
                                    }
                                    else
                                    {
                                        iRealStartIndex = mid;
                                        break;
                                    }
                                }

                                if (iRealStartIndex == -1)
                                {
                                    iRealStartIndex = mapDataSeries.Value.Count - 1;
                                }
                            }
                            else
                            {
                                // With a matched left edge, the rebuild starts at the first
                                // visible slot.
                                iRealStartIndex = iRangeStart;
                            }

                            if (iEndIndex == -1)
                            {
                                // Without a matched right edge, the rebuild runs to the newest raw
                                // point.
                                iEndIndex = arrSourceData.Count - 1;
                            }

                            //(起始基準價格)該資料容器的起始值，當作百分比或變動量的基準，此值為最左邊的螢幕的那筆資料(選日期的時候要重新設定)
                            double dStartValue = arrSourceData[iStartIndex].Value;//先取值第一筆
                            // If the datum is NaN, the code takes the first later non-NaN raw
                            // entry whose Minute (minute bars) or Second (second bars) field
                            // equals m_iInterval. If none exists, the default entry is found, a
                            // log line is written and the datum becomes 0.
                            if (double.IsNaN(dStartValue))
                            {
                                //非預期的狀況要處理，持續往後找新值
                                //ex.原商品殘餘歷史I，現選歷史I-1 (歷史不一樣)，選歷史I-1的I changed，首筆數據可能是NaN
                                //spentTime:30ms
                                KeyValuePair<DateTime, double> data;
                                if (this.m_enumIntervalType == IntervalType.Minute)
                                    data = arrSourceData.Skip(iStartIndex).FirstOrDefault(i => i.Key.Minute == m_iInterval && !double.IsNaN(i.Value));
                                else
                                    data = arrSourceData.Skip(iStartIndex).FirstOrDefault(i => i.Key.Second == m_iInterval && !double.IsNaN(i.Value));

                                if (data.Key.Year < 2000)
                                    WriteLog("Datum not found in source data");

                                dStartValue = data.Value;
                            }

                            // A datum of 0 makes Percentage mode pass values through unchanged,
                            // and Changed mode subtracts nothing.
                            this.m_mapDatumValue[mapDataSeries.Key] = dStartValue;//設定基準(用於百分比或變化量)

                            #region 原始數據和目前資料容器比對重新組裝數據
                            //目的：拿到"基準"之後，原始數據asdp存入目前資料容器(mapDataSeries.Value)中

                            var mapData = new ConcurrentDictionary<DateTime, double>(//用於計算下方時間和其對應的數值(asdp)
                                mapDataSeries.Value.XValues.Skip(iRealStartIndex).Zip(mapDataSeries.Value.YValues.Skip(iRealStartIndex),
                                    (time, value) => new KeyValuePair<DateTime, double>(time, value)));
                            // The existing slots from the start index onwards form the base. Every
                            // raw point from the datum onwards is then written over it at its bar
                            // time, transformed against the new datum.
                            Parallel.For(iStartIndex, arrSourceData.Count, i =>
                            {
                                DateTime daTime = GlobalFunction.AdjustPeriodTime(arrSourceData[i].Key, this.m_enumIntervalType, this.m_iInterval);
                                double dValue = this.CalculateMode(mapDataSeries.Key, arrSourceData[i].Value);

                                //d,dd,ddd,dddd,d把dd畫成ddd, 這條線讓d的圖變dd正確
                                mapData[daTime] = dValue;

                            });

                            //固定天數模式下 不需要多拿一筆資料
                            if (!bIsFixedDaysMode)
                            {
                                //d,dd,ddd,dddd,d(<將原dd畫成ddd的圖，override回dd
                                //看數據實物分析，一段線圖內是由大量mapDataSeries變動，可能會有1:3的狀況 (3個線短)
                                if (iStartIndex > 0)
                                {
                                    var time = GlobalFunction.AdjustPeriodTime(arrSourceData[--iStartIndex].Key, this.m_enumIntervalType, this.m_iInterval);

                                    //若有塞過附近圖段的線，必須繼續往前塞原始資料，不能塞NaN，不然塞過去的線圖就不見
                                    //看數據實物分析，一段線圖內是由大量mapDataSeries變動，可能會有1:3的狀況 (3個線短)
                                    while (iStartIndex > 0 && mapData.ContainsKey(time))
                                    {
                                        time = GlobalFunction.AdjustPeriodTime(arrSourceData[--iStartIndex].Key, this.m_enumIntervalType, this.m_iInterval);
                                    }

                                    mapData[time] = double.NaN;//避免原本原資料容器比現在拿到的範圍還早才做此設定
                                    iRealStartIndex = iRealStartIndex - 1;
                                }
                            }

                            //拿容器中多一筆資料做比較，讓LineBreak處理斷線 (在固定天數的模式下，不會讓左邊的時間回溯)
                            if (iRangeEnd < mapDataSeries.Value.Count - 1)
                            {
                                DateTime time = mapDataSeries.Value.XValues[iRangeEnd + 1];
                                mapData[time] = double.NaN;
                            }

                            var mapNewData = new SortedDictionary<DateTime, double>(mapData);
                            #endregion


                            try
                            {
                                // Suspending updates lets the chart redraw once after the removal
                                // and append instead of once per change.
                                using (mapDataSeries.Value.SuspendUpdates())
                                {
                                    if (iRealStartIndex >= 0)
                                    {
                                        // Everything from the rebuild start onwards is replaced by
                                        // the merged, sorted points.
                                        mapDataSeries.Value.RemoveRange(iRealStartIndex);
                                        mapDataSeries.Value.AppendSafety(mapNewData.Keys, mapNewData.Values);
                                    }
                                    else
                                    {
                                        // A rebuild start of −1, reached when the start was slot 0
                                        // and moved back by one, clears the series and skips the
                                        // first merged point instead.
                                        mapDataSeries.Value.Clear();
                                        mapDataSeries.Value.AppendSafety(mapNewData.Keys.Skip(-iRealStartIndex), mapNewData.Values.Skip(-iRealStartIndex));
                                    }

                                    //更新Annotation
                                    Draw(mapDataSeries.Key, arrSourceData.Last().Key, arrSourceData.Last().Value, false);
                                }
                            }
                            catch (Exception ex)
                            {
                                // The log records the series range and the first and last merged
                                // keys to help trace the failing merge.
                                WriteLog($"XMin:{mapDataSeries.Value.XMin}, XMax:{mapDataSeries.Value.XMax}, MK0:{mapNewData.Keys.First()}, MK1:{mapNewData.Keys.Last()}\n{ex}", true, "UpdateLine");
                            }

                            mapData.Clear();
                            mapData = null;
                            mapNewData.Clear();
                            mapNewData = null;
                        }
                        else
                        {
                            // A line without a raw store for the current type gets no datum, and
                            // only a log line is written.
                            WriteLog($"cannot find Datum. key:{strKey}, Datum:{iRangeStart}");
                        }
                    }
                }
            }
        }

        #endregion 動態圖

        #region 滑鼠移動

        /// <summary>
        /// 依照索引值 取得時間和數值
        /// </summary>
        /// <param name="iIndex">索引</param>
        /// <param name="strName">顯示名稱</param>
        /// <param name="dValue">數值</param>
        /// <returns>依照索引值 取得時間和數值</returns>
        public bool GetValueByIndex(int iIndex, string strName, out KeyValuePair<DateTime, double> dValue)
        {
            // The out value starts as the default time with NaN, so a failed lookup never leaves
            // stale data.
            dValue = new KeyValuePair<DateTime, double>(default, double.NaN);

            try
            {
                lock (this.m_objLockDataSeries)
                {
                    // The index is checked against both ends of the range, so negative and
                    // too-large indexes return false.
                    if (this.m_mapDataSeries.TryGetValue(strName, out XyDataSeries<DateTime, double> mapDataSeries) && mapDataSeries.Count > iIndex && iIndex >= 0)
                    {
                        dValue = new KeyValuePair<DateTime, double>(mapDataSeries.XValues[iIndex], mapDataSeries.YValues[iIndex]);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "GetValueByIndex");
            }

            return false;
        }

        /// <summary>
        /// 以時間搜尋，取得所有商品的索引
        /// </summary>
        /// <param name="daTime">要比對的時間</param>
        /// <returns>找不到回傳-1</returns>
        public int GetIndexByTime(DateTime daTime)
        {
            int iGoodIndex = int.MaxValue;
            try
            {
                lock (this.m_objLockDataSeries)
                {
                    foreach (var mapDataSeries in this.m_mapDataSeries.Values)
                    {
                        // Each series gives the index of the point at or after the time. The
                        // smallest non-negative index across all series is returned, or −1 if none
                        // is found.
                        int index = mapDataSeries.FindIndex(daTime, SearchMode.RoundUp);
                        if (index >= 0 && index < iGoodIndex)
                        {
                            iGoodIndex = index;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "GetIndexByTime");
            }

            if (iGoodIndex != int.MaxValue)
            {
                return iGoodIndex;
            }
            return -1;
        }

        /// <summary>
        /// 拿到所有線資料中最小的時間
        /// </summary>
        public DateTime GetStartTime()
        {
            DateTime daStartTime = default(DateTime);
            try
            {
                lock (this.m_objLockDataSeries)
                {
                    foreach (var mapDataSeries in this.m_mapDataSeries.Values)
                    {
                        int left = 0;
                        int right = mapDataSeries.Count - 1;
                        int mid;
                        DateTime daTime;
                        // Binary search for the first real slot; this relies on placeholders
                        // (before year 2000) sorting ahead of real times.
                        while (left <= right)
                        {
                            mid = (left + right) / 2;
                            daTime = mapDataSeries.XValues[mid];
                            if (daTime.Year < 2000)
                            {
                                left = mid + 1;
                            }
                            else
                            {
                                right = mid - 1;
                            }
                        }

                        for (int i = left; i < mapDataSeries.Count; i++)
                        {
                            daTime = mapDataSeries.XValues[i];
                            if (daTime.Year >= 2000)
                            {
                                // Keeps the earliest first real time across all series. The
                                // default value is returned when no series has a real time.
                                if (daStartTime != default(DateTime) && mapDataSeries.XValues[i] >= daStartTime)
                                    break;

                                daStartTime = mapDataSeries.XValues[i];
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "GetStartTime");
            }

            return daStartTime;
        }

        /// <summary>
        /// 依線圖將無效日期排除，傳回有效資料的起始index
        /// </summary>
        /// <param name="mapDataSeries">線圖</param>
        /// <returns>起始index</returns>
        private int GetStartIndex(XyDataSeries<DateTime, double> mapDataSeries)
        {
            //(1)
            int left = 0;
            // Binary search for the first slot in year 2000 or later; this assumes all
            // placeholders come before real times.
            int right = mapDataSeries.Count - 1;
            while (left <= right)
            {
                int mid = (left + right) / 2;
                if (mapDataSeries.XValues[mid].Year < 2000)
                {
                    left = mid + 1;
                }
                else
                {
                    right = mid - 1;
                }
            }

            //(2)
            for (int i = left; i < mapDataSeries.Count; i++)
            {
                if (mapDataSeries.XValues[i].Year >= 2000)
                {
                    return i;
                }
            }

            // If no real time is found, the last index is returned, and an empty series gives 0.
            // Callers therefore see a series holding only placeholders as having one valid point.
            if (mapDataSeries.Count - 1 >= 0)
                return mapDataSeries.Count - 1;
            return 0;
        }

        /// <summary>
        /// 依顯示模式調整取得值
        /// </summary>
        /// <param name="strName">商品名稱</param>
        /// <param name="dValue">原值</param>
        /// <returns>顯示模式調整後的值</returns>
        private double CalculateMode(string strName, double dValue)
        {
            double dNewValue = dValue;
            double dDatum = double.NaN; //基準值

            //先抓左邊的值
            if (this.m_mapDatumValue.ContainsKey(strName))
            {
                dDatum = this.m_mapDatumValue[strName];
            }

            //找不到基準值
            if (double.IsNaN(dDatum))
            {
                return dNewValue;
            }

            switch (this.m_enumMode)
            {
                case ChartMode.Percentage:

                    // A datum near 0 or 1 leaves the value raw. Otherwise a positive datum gives
                    // (v/d − 1) × 100, so datum 200 and value 210 give 5. A negative datum gives
                    // (1 − v/d) × 100, so datum −4 and value −5 give −25.
                    if (!GlobalFunction.AlmostEqual(dDatum, 0) && !GlobalFunction.AlmostEqual(dDatum, 1))
                    {
                        //期貨與選擇權要取不同的值計算
                        if (dDatum > 0)
                        {
                            dNewValue = (dValue / dDatum - 1) * 100;
                        }
                        else
                        {
                            dNewValue = (1 - dValue / dDatum) * 100;
                        }
                        // Rounds to two decimals, with halves away from zero. RevertCalculateMode
                        // can therefore only recover a raw value to that precision.
                        dNewValue = Math.Round(dNewValue, 2, MidpointRounding.AwayFromZero);
                    }
                    break;

                case ChartMode.Changed:

                    // Changed mode is the plain difference from the datum. For example, datum 200
                    // and value 210 give 10.
                    dNewValue = dValue - dDatum;
                    break;
            }

            return dNewValue;//只在Init時做基本判斷; CreateLine時不做設定，由此方法做判斷
        }

        /// <summary>
        /// 把原始數據還原回圖表數據
        /// </summary>
        /// <param name="strName">折線商品</param>
        /// <param name="dNewValue">百分比或變化量</param>
        /// <returns>原始數據</returns>
        private double RevertCalculateMode(string strName, double dNewValue)
        {
            double dValue = dNewValue;
            double dDatum = double.NaN; //基準值

            //先抓左邊的值
            if (this.m_mapDatumValue.ContainsKey(strName))
            {
                dDatum = this.m_mapDatumValue[strName];
            }

            //找不到基準值
            if (double.IsNaN(dDatum))
            {
                return dValue;
            }

            switch (this.m_enumMode)
            {
                case ChartMode.Percentage:

                    // Inverts CalculateMode with the same guards. Datum 200 and 5 give 210, and
                    // datum −4 and −25 give −5.
                    if (!GlobalFunction.AlmostEqual(dDatum, 0) && !GlobalFunction.AlmostEqual(dDatum, 1))
                    {
                        //期貨與選擇權要取不同的值計算
                        if (dDatum > 0)
                        {
                            dValue = dDatum * ((dNewValue / 100) + 1); //(modValue/dDatum - 1) * 100
                        }
                        else
                        {
                            dValue = dDatum * (1 - (dNewValue / 100)); //(1 - modValue/dDatum) * 100
                        }
                    }
                    break;

                case ChartMode.Changed:

                    // Changed mode adds the datum back.
                    dValue = dNewValue + dDatum; //modValue - dDatum
                    break;
            }

            return dValue;//只在Init時做基本判斷; CreateLine時不做設定，由此方法做判斷
        }

        #endregion 轉換彈性

        #endregion modeType

        public void ZoomExtents()
        {
        }

        #region MouseEvent
        /// <summary>
        /// 更新線圖上Hover對應的索引的數據
        /// </summary>
        public void OnChartMouseMove()
        {
            try
            {
                // Marks hovering first, so ticks arriving meanwhile do not overwrite the hovered
                // values.
                m_bIsMouseHover = true;

                for (int i = 0; i < this.LineStatusItem.Count; i++)
                {
                    // Hidden lines keep whatever value they had.
                    if (!this.LineStatusItem[i].IsLineVisible)
                    {
                        continue;
                    }

                    bool bIsSame = false;
                    // Takes the value the chart's hover logic put into SeriesData for this line,
                    // matched by series name.
                    for (int j = 0; j < this.SeriesData.SeriesInfo.Count; j++)
                    {
                        if (this.SeriesData.SeriesInfo[j].SeriesName == this.LineStatusItem[i].Name)
                        {
                            this.LineStatusItem[i].Value = ConvertValueToString(this.SeriesData.SeriesInfo[j].Value);
                            bIsSame = true;
                            break;
                        }
                    }

                    if (!bIsSame)
                    {
                        if (m_mapDataSeries[this.LineStatusItem[i].Name].XValues.Count > 0)
                        {
                            // If the cursor is past the line's last time, the line shows its
                            // newest value and hovering is cleared, so live ticks update it again.
                            // Before that point, a line without hover data shows NaN.
                            if (MainViewModel.XAxisLabelProvider.CursorTime > this.m_mapDataSeries[this.LineStatusItem[i].Name].XValues.Last())
                            {
                                if (m_mapDataSeries[this.LineStatusItem[i].Name].YValues.Count > 0)
                                {
                                    double val = m_mapDataSeries[this.LineStatusItem[i].Name].YValues.Last();
                                    this.LineStatusItem[i].Value = ConvertValueToString(val);
                                }

                                m_bIsMouseHover = false;
                            }
                            else
                            {
                                this.LineStatusItem[i].Value = ConvertValueToString(double.NaN);
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "OnChartMouseMove");
            }
        }

        /// <summary>
        /// 更新線圖上Hover最後一個索引的數據
        /// </summary>
        public void OnChartMouseLeave()
        {
            try
            {
                // Every line that still has a series shows its newest value, or NaN when the
                // series is empty, and live updates resume.
                for (int i = 0; i < this.LineStatusItem.Count; i++)
                {
                    if (this.m_mapDataSeries.ContainsKey(this.LineStatusItem[i].Name))
                    {
                        var yValues = this.m_mapDataSeries[this.LineStatusItem[i].Name].YValues;
                        if (yValues.Count == 0)
                        {
                            this.LineStatusItem[i].Value = ConvertValueToString(double.NaN);
                        }
                        else
                        {
                            this.LineStatusItem[i].Value = ConvertValueToString(yValues[yValues.Count - 1]);
                        }
                    }
                }

                m_bIsMouseHover = false;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "OnChartMouseLeave");
            }
        }

        /// <summary>
        /// 將double轉成定點書字串
        /// </summary>
        /// <param name="dValue"></param>
        /// <returns></returns>
        private string ConvertValueToString(double dValue)
        {
            // NaN becomes the current culture's text for NaN, through string interpolation.
            if (double.IsNaN(dValue))
            {
                return $"{double.NaN}";
            }

            // Percentage values get a percent sign with default number formatting; CalculateMode
            // has already rounded them to two decimals.
            if (this.m_enumMode == ChartMode.Percentage)
            {
                return dValue + "%";
            }

            // Other values use fixed decimals at the axis precision. For example, 12.5 with 3
            // decimals becomes "12.500".
            return dValue.ToString($"f{this.m_iYAxisDecimalPoint}");
        }
        #endregion

        #region 歷史

        /// <summary>
        /// 訂閱歷史資料
        /// </summary>
        /// <param name="strSymbol">代碼</param>
        /// <returns>是否訂閱完成</returns>
        protected virtual bool SubHistoryQuote(string strSymbol, IntervalType enumIntervalType)
        {
            bool isSub = false;
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("Symbol is empty");
                    return false;
                }

                string strKey = $"{strSymbol}-{enumIntervalType}";
                SubHistoryInfo objInfo;
                // History info exists only for symbols with a live line. Others are logged and
                // refused.
                if (this.m_mapSubHistoryInfo.ContainsKey(strKey))
                {
                    objInfo = this.m_mapSubHistoryInfo[strKey];
                }
                else
                {
                    WriteLog("cannot find the key:" + strKey);
                    return false;
                }

                // 已經訂閱的 就不會再訂閱
                if (objInfo.IsComplete)
                {
                    switch (enumIntervalType)
                    {
                        case IntervalType.Second:
                            lock (this.m_arrSubSecHistoryQuote)
                            {
                                this.m_arrSubSecHistoryQuote.Remove(strSymbol);
                            }
                            break;
                        case IntervalType.Minute:
                            lock (this.m_arrSubMinHistoryQuote)
                            {
                                this.m_arrSubMinHistoryQuote.Remove(strSymbol);
                            }
                            break;
                    }
                    return false;
                }

                //endTime為0的時候，會從目前時間往前撈到20萬筆為止。
                switch (enumIntervalType)
                {
                    case IntervalType.Second:

                        lock (this.m_arrSubSecHistoryQuote)
                        {
                            // The pending list stops duplicate requests. The request sends
                            // QryIndex and PiecewiseKey, which CheckAcceptHistory later matches
                            // against the reply.
                            if (!this.m_arrSubSecHistoryQuote.Contains(strSymbol))
                            {
                                this.m_arrSubSecHistoryQuote.Add(strSymbol);

                                if (this.m_enumChartDataType == ChartDataType.Normal)
                                {
                                    m_objQuoteService.Sub1Sec(strSymbol, 0, objInfo.QryIndex, objInfo.PiecewiseKey);
                                }
                                else
                                {
                                    m_objQuoteService.Sub1SecGreeks(strSymbol, 0, objInfo.QryIndex, objInfo.PiecewiseKey);
                                }

                                isSub = true;
                            }
                        }
                        break;
                    case IntervalType.Minute:

                        lock (this.m_arrSubMinHistoryQuote)
                        {
                            if (!this.m_arrSubMinHistoryQuote.Contains(strSymbol))
                            {
                                this.m_arrSubMinHistoryQuote.Add(strSymbol);
                                if (this.m_enumChartDataType == ChartDataType.Normal)
                                {
                                    m_objQuoteService.SubMinK(strSymbol, 0, objInfo.QryIndex, objInfo.PiecewiseKey); //昨夜條件滙欄位分鐘K 新增索引重新取得分K
                                }
                                else
                                {
                                    m_objQuoteService.SubMinGreeks(strSymbol, 0, objInfo.QryIndex, objInfo.PiecewiseKey);
                                }

                                isSub = true;
                            }
                        }
                        break;
                }

                // The result is true only when a new request was actually sent; callers use that
                // to show the loading bar.
                if (isSub)
                {
                    WriteLog($"Symbol:{strSymbol}, Type:{enumIntervalType}, EndTime:{objInfo.QryIndex}, PiecewiseKey:{objInfo.PiecewiseKey}");
                }

                return isSub;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "SubHistoryQuote");
            }
            return false;
        }

        /// <summary>
        /// 取消訂閱歷史資料
        /// </summary>
        /// <param name="strSymbol">代碼</param>
        protected void UnsubHistoryQuote(string strSymbol, IntervalType enumIntervalType)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("Symbol is empty");
                    return;
                }

                string strKey = $"{strSymbol}-{enumIntervalType}";
                SubHistoryInfo objInfo;
                if (this.m_mapSubHistoryInfo.ContainsKey(strKey))
                {
                    objInfo = this.m_mapSubHistoryInfo[strKey];
                }
                else
                {
                    WriteLog("cannot find the HistoryInfo. Key:" + strKey);
                    return;
                }

                switch (enumIntervalType)
                {
                    case IntervalType.Second:
                        lock (this.m_arrSubSecHistoryQuote)
                        {
                            // The service is asked to unsubscribe only when the symbol was still
                            // pending.
                            if (this.m_arrSubSecHistoryQuote.Remove(strSymbol))
                            {
                                if (this.m_enumChartDataType == ChartDataType.Normal)
                                {
                                    m_objQuoteService.UnSub1Sec(strSymbol, 0, objInfo.QryIndex, objInfo.PiecewiseKey);
                                }
                                else
                                {
                                    m_objQuoteService.UnSub1SecGreeks(strSymbol, 0, objInfo.QryIndex, objInfo.PiecewiseKey);
                                }
                            }
                        }
                        break;
                    case IntervalType.Minute:
                        lock (this.m_arrSubMinHistoryQuote)
                        {
                            if (this.m_arrSubMinHistoryQuote.Remove(strSymbol))
                            {
                                if (this.m_enumChartDataType == ChartDataType.Normal)
                                {
                                    m_objQuoteService.UnSubMinK(strSymbol, 0, objInfo.QryIndex, objInfo.PiecewiseKey);
                                }
                                else
                                {
                                    m_objQuoteService.UnSubMinGreeks(strSymbol, 0, objInfo.QryIndex, objInfo.PiecewiseKey);
                                }
                            }
                        }
                        break;
                }

                // The post-increment inside this log text advances QryIndex even when nothing was
                // pending. Replies carrying the old query id then fail CheckAcceptHistory, and the
                // next request uses the new id.
                WriteLog($"Symbol:{strSymbol}, Type:{enumIntervalType}, EndTime:{objInfo.QryIndex++}, PiecewiseKey:{objInfo.PiecewiseKey}");
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "UnsubHistoryQuote");
            }
        }

        /// <summary>
        /// 取消訂閱所有歷史報價
        /// </summary>
        private void UnsubAllHistoryQuote()
        {
            try
            {
                lock (this.m_arrSubSecHistoryQuote)
                {
                    for (int i = 0; i < this.m_arrSubSecHistoryQuote.Count; i++)
                    {
                        // Each pending symbol is unsubscribed with its stored query index and key,
                        // then removed.
                        string strKey = $"{this.m_arrSubSecHistoryQuote[i]}-{IntervalType.Second}";
                        SubHistoryInfo objInfo;
                        if (this.m_mapSubHistoryInfo.ContainsKey(strKey))
                        {
                            objInfo = this.m_mapSubHistoryInfo[strKey];
                        }
                        else
                        {
                            WriteLog("cannot find the key:" + strKey);
                            // Symbols without history info are skipped here and stay in the list.
                            continue;
                        }
                        if (this.m_enumChartDataType == ChartDataType.Normal)
                        {
                            m_objQuoteService.UnSub1Sec(this.m_arrSubSecHistoryQuote[i], 0, objInfo.QryIndex, objInfo.PiecewiseKey);
                        }
                        else
                        {
                            m_objQuoteService.UnSub1SecGreeks(this.m_arrSubSecHistoryQuote[i], 0, objInfo.QryIndex, objInfo.PiecewiseKey);
                        }

                        WriteLog($"Symbol:{this.m_arrSubSecHistoryQuote[i]}, Type:{IntervalType.Second}, EndTime:{objInfo.QryIndex}, PiecewiseKey:{objInfo.PiecewiseKey}");
                        this.m_arrSubSecHistoryQuote.RemoveAt(i);
                        // Stepping back after RemoveAt keeps the loop on the element that moved
                        // into the freed index.
                        i--;
                    }
                }

                lock (this.m_arrSubMinHistoryQuote)
                {
                    for (int i = 0; i < this.m_arrSubMinHistoryQuote.Count; i++)
                    {
                        string strKey = $"{this.m_arrSubMinHistoryQuote[i]}-{IntervalType.Minute}";
                        SubHistoryInfo objInfo;
                        if (this.m_mapSubHistoryInfo.ContainsKey(strKey))
                        {
                            objInfo = this.m_mapSubHistoryInfo[strKey];
                        }
                        else
                        {
                            WriteLog("cannot find the key:" + strKey);
                            continue;
                        }
                        if (this.m_enumChartDataType == ChartDataType.Normal)
                        {
                            m_objQuoteService.UnSubMinK(this.m_arrSubMinHistoryQuote[i], 0, objInfo.QryIndex, objInfo.PiecewiseKey);
                        }
                        else
                        {
                            m_objQuoteService.UnSubMinGreeks(this.m_arrSubMinHistoryQuote[i], 0, objInfo.QryIndex, objInfo.PiecewiseKey);
                        }

                        WriteLog($"Symbol:{this.m_arrSubMinHistoryQuote[i]}, Type:{IntervalType.Minute}, EndTime:{objInfo.QryIndex}, PiecewiseKey:{objInfo.PiecewiseKey}");
                        this.m_arrSubMinHistoryQuote.RemoveAt(i);
                        i--;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "UnsubAllHistoryQuote");
            }
        }
        #endregion


        #region 訂閱

        /// <summary>
        /// 訂閱行情
        /// </summary>
        /// <param name="strSymbol">代碼</param>
        private bool SubQuote(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("Symbol is empty");
                    return false;
                }
                lock (this.m_arrSubQuote)
                {
                    // One live subscription per symbol. Lines sharing a symbol rely on it, which
                    // is why DeleteLine checks for sharing before unsubscribing.
                    if (!this.m_arrSubQuote.Contains(strSymbol))
                    {
                        this.m_arrSubQuote.Add(strSymbol);

                        if (this.m_enumChartDataType == ChartDataType.Normal)
                        {
                            m_objQuoteService.SubSymbol(strSymbol);
                        }
                        else
                        {
                            // Non-normal charts subscribe to the Greeks stream, passing
                            // "Volatility" as the second argument.
                            m_objQuoteService.SubGreeks(strSymbol, "Volatility");
                        }

                        WriteLog($"{strSymbol}");
                        return true;
                    }
                    else
                    {
                        WriteLog("is subscribed symbol:" + strSymbol);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "SubQuote");
            }
            return false;
        }

        /// <summary>
        /// 取消訂閱行情
        /// </summary>
        /// <param name="strSymbol">代碼</param>
        private bool UnSubQuote(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("Symbol is empty");
                    return false;
                }

                lock (this.m_arrSubQuote)
                {
                    // Unsubscribing a symbol that is not subscribed only writes a log line and
                    // returns false.
                    if (this.m_arrSubQuote.Contains(strSymbol))
                    {
                        this.m_arrSubQuote.Remove(strSymbol);

                        if (this.m_enumChartDataType == ChartDataType.Normal)
                        {
                            m_objQuoteService.UnSubSymbol(strSymbol);
                        }
                        else
                        {
                            m_objQuoteService.UnSubGreeks(strSymbol, "Volatility");
                        }

                        WriteLog($"{strSymbol}");
                        return true;
                    }
                    else
                    {
                        WriteLog("is subscribed symbol:" + strSymbol);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "UnSubQuote");
            }
            return false;
        }

        /// <summary>
        /// 取消訂閱所有行情
        /// </summary>
        private void UnsubAllQuote()
        {
            try
            {
                lock (this.m_arrSubQuote)
                {
                    for (int i = 0; i < this.m_arrSubQuote.Count; i++)
                    {
                        if (this.m_enumChartDataType == ChartDataType.Normal)
                        {
                            m_objQuoteService.UnSubSymbol(this.m_arrSubQuote[i]);
                        }
                        else
                        {
                            m_objQuoteService.UnSubGreeks(this.m_arrSubQuote[i], "Volatility");
                        }

                        WriteLog($"{this.m_arrSubQuote[i]}");
                        // The post-decrement combined with the loop's increment keeps the index at
                        // 0, so the list is emptied from the front.
                        this.m_arrSubQuote.RemoveAt(i--);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "UnsubAllQuote");
            }
        }

        #endregion 訂閱

        #region 補資料

        /// <summary>
        /// 資料量不足處理
        /// </summary>
        /// <param name="iMinIndex">指定視窗最右邊的Range下限</param>
        /// <param name="forceGetDataWhenNaN">強制取得資料檢查當幣是否資料不足</param>
        public void ProcessInsufficientData(int iMinIndex, bool forceGetDataWhenNaN)
        {
            try
            {
                List<string> arrDisplayName;

                lock (this.m_objLockDataSeries)
                {
                    // The names are copied so the loop can work on a stable list.
                    arrDisplayName = this.m_mapDataSeries.Keys.ToList(); //get clone
                }

                // The series lock is taken before the source-data lock, in the same order as
                // elsewhere, because GetValueByIndex takes it inside.
                lock (this.m_objLockDataSeries)
                lock (this.m_objLockSourceData)
                {
                    foreach (string displayName in arrDisplayName)
                    {
                        //不用取得XMin, 因為資料未補滿時會從2020年1月1號開始，而非最右邊開始(設定時間是一天10小時，資料不足10小時就會從2020年開始)
                        if (GetValueByIndex(iMinIndex, displayName, out KeyValuePair<DateTime, double> dValue))
                        {
                            //找不到Y值 代表要再訂閱歷史
                            string strKey = $"{displayName}-{this.m_enumIntervalType}";
                            // A NaN at the given index means data is missing. A new history
                            // request is made when forced, or when the raw store has no point at
                            // that time; the && binds before the ||.
                            if (double.IsNaN(dValue.Value))
                            {
                                if (forceGetDataWhenNaN || this.m_mapSourceData.ContainsKey(strKey) && !this.m_mapSourceData[strKey].ContainsKey(dValue.Key))
                                {
                                    // The request uses the symbol recorded for the display name,
                                    // for the current bar type.
                                    if (this.SubHistoryQuote(this.m_mapDisplayNameToSymbol[displayName], this.m_enumIntervalType))
                                    {
                                        this.IsLoading = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // The loading bar then stays on exactly while any second or minute history request
                // is pending.
                UpdateLoadingBar();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "ProcessInsufficientData");
            }
        }

        #endregion 資料量不足處理

        #region IDisposable

        /// <summary>
        /// 釋放資源
        /// </summary>
        public void Dispose()
        {
            // 清除線圖
            this.ClearLine();

            //清除暫存補點資料
            this.m_mapReplenishInfo.Clear();

            //取消訂閱
            this.UnsubAllQuote();

            //取消訂閱歷史
            this.UnsubAllHistoryQuote();

            //關閉定時器
            m_delayDrawTimer?.Dispose();
            // Setting the field to null makes a second Dispose skip the timer through the
            // null-conditional.
            m_delayDrawTimer = null;
        }

        #endregion

        /// <summary>
        /// 如果所有圖表都接收完，就關閉loading bar
        /// </summary>
        private void UpdateLoadingBar()
        {
            // Shows loading while either pending list is not empty; SubHistoryQuote and
            // RestoreComplete change those lists.
            IsLoading = m_arrSubSecHistoryQuote.Count > 0 || m_arrSubMinHistoryQuote.Count > 0;
        }


        #region Delegate Function

        /// <summary>
        /// 檢查線圖的物件名稱是否為要接受的名稱
        /// </summary>
        /// <param name="strSymbol">接受到的商品名稱</param>
        /// <param name="iQryID">QryID</param>
        /// <param name="strTCorePiecewiseKey">TCorePiecewiseKey</param>
        /// <param name="enumType">要是秒線？ or 是分線?</param>
        /// <returns>YES: 是資料派送的要接受的商品名稱; NO: 不是，所以不處理，表示接受到的不是目前的線圖應該要處理的資料</returns>
        public bool CheckAcceptHistory(string strSymbol, int iQryID, string strTCorePiecewiseKey, IntervalType enumType)
        {
            //同一個商品
            if (!this.m_arrSubSecHistoryQuote.Contains(strSymbol) && !this.m_arrSubMinHistoryQuote.Contains(strSymbol))
            {
                // A reply for a symbol with no pending history request of either type is rejected.
                return false;
            }

            //沒找到Key
            string strKey = $"{strSymbol}-{enumType}";
            // With history info for symbol and type, the reply must carry both the current
            // PiecewiseKey and the current query index. A pending symbol without info is accepted.
            if (this.m_mapSubHistoryInfo.ContainsKey(strKey))
            {
                var objInfo = this.m_mapSubHistoryInfo[strKey];
                if (strTCorePiecewiseKey != objInfo.PiecewiseKey || objInfo.QryIndex != iQryID)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 檢查線圖的物件名稱是否為要接受的名稱
        /// </summary>
        /// <param name="strSymbol">商品名稱</param>
        /// <returns></returns>
        public bool CheckAcceptSymbol(string strSymbol)
        {
            // A live quote is handled only for symbols this pane has subscribed.
            return this.m_arrSubQuote.Contains(strSymbol);
        }

        /// <summary>
        /// 檢查該線圖是否為訂閱中的第一個物件
        /// </summary>
        /// <param name="strSymbol">商品名稱</param>
        /// <returns></returns>
        public bool IsFirstSubSymbol(string strSymbol)
        {
            // True only for the symbol subscribed first. With no subscriptions, FirstOrDefault
            // yields null, so any non-null symbol gives false.
            return this.m_arrSubQuote.FirstOrDefault() == strSymbol;
        }


        /// <summary>
        /// 清除暫存歷史資料
        /// </summary>
        public void RemoveHistoryCache()
        {
            // For every live-subscribed symbol, asks the service to drop its cached second and
            // minute history, using the normal or Greeks history types.
            foreach (string strSymbol in this.m_arrSubQuote)
            {
                if (this.m_enumChartDataType == ChartDataType.Normal)
                {
                    m_objQuoteService.RemoveHistoryCache(HistoryType.R1Sec, strSymbol);
                    m_objQuoteService.RemoveHistoryCache(HistoryType.MinK, strSymbol);
                }
                else
                {
                    m_objQuoteService.RemoveHistoryCache(HistoryType.R1Greek, strSymbol);
                    m_objQuoteService.RemoveHistoryCache(HistoryType.MinGreek, strSymbol);
                }
                WriteLog("symbol:" + strSymbol);
            }
        }


        #endregion
        /// <summary>
        /// 還原顏色為 預設值
        /// </summary>
        public void ResetColor()
        {
            foreach (var item in this.LineStatusItem)
            {
                // Restores the color manager's color and keeps the thickness and line type; the
                // style is marked Default, so SetSetting will not reapply a saved color.
                item.SetLineStyle(
                    this.m_objColorManager.GetColor(item.Symbol, item.Name),
                    item.LineThickness,
                    item.LineType);
                item.StyleType = SeriesStyleType.Default;
            }

        }

        /// <summary>
        /// 取得線條色彩設定
        /// </summary>
        /// <returns></returns>
        public string GetColorSetting()
        {
            JObject objInfo = new JObject();
            // Colors are read on the UI thread into a compact JSON object mapping each line name
            // to its color text, the format SetColorSetting reads.
            Application.Current.Dispatcher.Invoke(
               () =>
               {
                   for (int i = 0; i < this.LineStatusItem.Count; i++)
                   {
                       objInfo[this.LineStatusItem[i].Name] = this.LineStatusItem[i].LineColor.Color.ToString();
                   }
               }
           );

            return objInfo.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// 設定線條色彩設定
        /// </summary>
        /// <returns></returns>
        public void SetColorSetting(string strSetting)
        {
            try
            {
                //Utility 錯誤資料檢查
                JObject objInfo = JsonHelper.TryParseJObject(strSetting);
                // Text that does not parse as a JSON object changes nothing.
                if (objInfo != null)
                {
                    foreach (var item in this.LineStatusItem)
                    {
                        // A line whose name is missing gets an empty color string. ColorConverter
                        // cannot parse it, so the catch logs the failure and the remaining lines
                        // keep their colors.
                        Color color = (Color)ColorConverter.ConvertFromString(JsonHelper.GetSafeJsonStringData(objInfo, item.Name, ""));
                        item.SetLineStyle(
                            color,
                            item.LineThickness,
                            item.LineType);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "SetColorSetting");
            }
        }

        public void SetCloseTime(DateTime daCloseTime)
        {
            // Sets the time of day that CheckIsCloseTime compares against; the date part is
            // ignored.
            this.m_daCloseTime = daCloseTime;
        }

        /// <summary>
        /// 檢查是否為收盤時間
        /// </summary>
        /// <param name="daTime">檢查的日期</param>
        /// <returns>TURE: 收盤日期 ; FALSE: 非收盤日期</returns>
        protected bool CheckIsCloseTime(DateTime daTime)
        {
            // Compares hour, minute and second only. If SetCloseTime was never called, ticks at
            // exactly midnight count as the close.
            return daTime.Hour == this.m_daCloseTime.Hour
                && daTime.Minute == this.m_daCloseTime.Minute
                && daTime.Second == this.m_daCloseTime.Second;
        }

        /// <summary>
        /// 確認是否收到第一筆資料
        /// </summary>
        /// <param name="strName">顯示名稱</param>
        /// <returns></returns>
        protected bool IsReceiveFirstData(string strName)
        {
            // Checks the flag for the current bar type only. A name without an entry counts as not
            // yet received.
            if (this.m_mapIsReceivedData.TryGetValue($"{strName}-{this.m_enumIntervalType}", out bool bIsReceiveFirst))
            {
                return bIsReceiveFirst;
            }

            return false;
        }

        /// <summary>
        /// 寫Log
        /// </summary>
        /// <param name="strMsg">訊息</param>
        /// <param name="bIsException">是否為Exception</param>
        /// <param name="strCallerName">呼叫方法名稱</param>
        protected void WriteLog(string strMsg = "", bool bIsException = false, [System.Runtime.CompilerServices.CallerMemberName] string strCallerName = "")
        {
            // Every log line is prefixed with the variety code, unique key, class name, chart type
            // and, through CallerMemberName, the calling method.
            VolatilityTrend2Module.WriteLog($"[{m_strVarietyNameCode}-{m_iUniKey}][TechnicalChartViewModel][{this.ChartType}]{strCallerName}() " + strMsg, bIsException);
        }
    }
}
