/*
 * Drives a two-pane chart for one subscribed symbol, with price bars above and volume below, built
 * from minute history plus live quote ticks. A history reply is loaded into a one-minute master
 * list. Live ticks are queued by the quote service callback, merged into that list by a background
 * loop, and then merged into a second list of bars at the chosen period. Flags and a queue of
 * changed index ranges are shared by the background loops and the UI-thread chart pass. They
 * decide whether that pass rebuilds the period bars, rebuilds the drawn series or replays only the
 * changed bars. Trading intervals from the instrument info set bar times, the padding of missing
 * minutes and where each trading day starts. A symbol must be set through one of the two
 * initialize methods before any tick is processed, and Dispose stops the loops.
 */
using Prism.Mvvm;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Numerics;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Data.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using CandlestickChart.DataStructures;
using CandlestickChart.Tools;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Enum.Services.Quote;
using CandlestickChart.Models;
using CandlestickChart.LabelProviders;
using CandlestickChart.Enums;
using System.Windows;
using System.Globalization;
using SciChart.Charting.Visuals.TradeChart;

namespace CandlestickChart.ViewModels
{
    /// <summary>
    /// As a Prism BindableBase, every setter that calls RaisePropertyChanged notifies the bound WPF
    /// controls. The constructor builds both panes and starts the background loops at once, before
    /// any symbol is known.
    /// </summary>
    public class CandlestickChartViewModel : BindableBase
    {
        /// <summary>
        /// HASH is the last eight characters of the GUID string. It prefixes every log line, so the
        /// logs of several chart instances can be told apart.
        /// </summary>
        public readonly string HASH;
        public readonly Guid GUID;

        /// <summary>
        /// Exposes the short HASH rather than the full GUID.
        /// </summary>
        public string WidgetGUID
        {
            get
            {
                return HASH;
            }
        }

        public readonly string SPREAD_HEADER = "TC.SP.Algo.CandlestickChart.Spreads.";

        public string SubscribedSymbol => _SubscribedSymbol;

        public bool IsSyncSymbol { get; set; }
        #region TickSize樣式
        //顯示的小數點後digits位數
        private string _DataInfoFormat = "f0";
        #endregion

        #region 自訂顯示
        
        //步驟1 : 設定TickSize格式
        private int _TickSize;
        /// <summary>
        /// Setting TickSize also rebuilds the number format used in the hover panel. A tick size of
        /// 2 gives "f2", so a close of 12.5 is shown as "12.50". GetActualTickSize supplies the
        /// digit count.
        /// </summary>
        private int TickSize
        {
            get
            {
                return _TickSize;
            }
            set
            {
                _TickSize = value;
                _DataInfoFormat = $"f{_TickSize}";
            }
        }
        #endregion

        #region 其他設定(沒有特別改變)
        /// <summary>
        /// The module-wide quote service. The constructor hooks its history and tick events, and
        /// Dispose removes both handlers.
        /// </summary>
        private IQuoteService _QuoteService;
        /// <summary>
        /// Set when new data should reach the screen. KeepUpdatingTheChart checks it on the UI
        /// thread about once per pass and clears it.
        /// </summary>
        private bool _NeedToUpdateUISeries = false;
        /// <summary>
        /// Asks UpdateChartWithinTheRange to replay the queued index ranges onto the drawn series
        /// instead of rebuilding them.
        /// </summary>
        private bool _NeedToUpdateDataSeries = false;
        /// <summary>
        /// Asks the next UpdateChartWithinTheRange pass to regenerate _TempDatas from _AllDatas at
        /// the current period and to recompute the day starts. That always implies a full series
        /// rebuild as well.
        /// </summary>
        private bool _NeedToResetAllDatasForPeriodMode = false;
        /// <summary>
        /// Asks for new OHLC and volume data series built from the whole of _TempDatas. It is
        /// checked before _NeedToUpdateDataSeries and takes priority over it.
        /// </summary>
        private bool _NeedToResetDataSeries = false;
        /// <summary>
        /// Set when a history reply brings no bars, so that the first later rebuild of the period
        /// bars widens the view to all of them.
        /// </summary>
        private bool _NeedToFitTheChart = false;
        private string _SubscribedSymbol;
        /// <summary>
        /// The one-minute master list: history bars sorted by time, then live ticks merged in by
        /// UpdateThePeriodList. Every period view is derived from this list.
        /// </summary>
        private List<KData> _AllDatas;
        /// <summary>
        /// Starts as NaN. Each tick sets it from the quote's reference price scaled down by 1e10,
        /// or to double.MinValue when the quote has none. Filler bars at the start of a new day
        /// take this price.
        /// </summary>
        private double _ReferenceValue;
        private BrushConverter _BrushConverter;
        /// <summary>
        /// One palette instance colours the price bars, the volume columns, the hover text and the
        /// last-price line.
        /// </summary>
        private PaletteProviderEx _MainColorPalette;
        private bool _IsFillNaN;
        /// <summary>
        /// Inclusive start and end indices into _TempDatas that changed since the last draw. The
        /// tick loop fills it and UpdateChartWithinTheRange drains it. It is emptied whenever a
        /// full rebuild makes those indices stale.
        /// </summary>
        public ConcurrentQueue<Tuple<int, int>> _IndexRangeNeedToBeUpdated;
        /// <summary>
        /// Bars per pixel of chart width, used to size the first view after history arrives.
        /// </summary>
        private double _DataCountPerPixel;
        /// <summary>
        /// Loop flags for the three background tasks. Dispose clears them so each loop ends after
        /// its current pass.
        /// </summary>
        private bool _IsKeepGettingData;
        private bool _IsKeepUpdatingTheChart;
        private bool _IsKeepUpdatingPointDataInfo;
        /// <summary>
        /// The smallest visible span, counted in one-minute bars. SetGoodRange converts it to the
        /// current period before enforcing it.
        /// </summary>
        public int MinimalZoomConstrain { get; } = 150;

        /// <summary>
        /// Gates KeepGettingData: no tick is processed until a symbol has been set up. It is
        /// cleared again while InitializeFromTheOutside switches symbols.
        /// </summary>
        private bool _IsInitialized;
        /// <summary>
        /// Passed to the history request as both its start and its end value, and matched on when
        /// the reply comes back.
        /// </summary>
        private readonly int _FixedDayCount;
        private Color _BlueStorke;
        /// <summary>
        /// The chunk count of _AllDatas at the current period when the view last followed new data.
        /// The chart loop compares a fresh count against it to know how far to shift the view.
        /// </summary>
        private int _LastUpdatedDataIndex = 0;
        /// <summary>
        /// Starts true and is cleared once the first history load finishes, whether it succeeds or
        /// fails.
        /// </summary>
        private bool _IsMasked;
        /// <summary>
        /// True until the first history reply is shown, which is when the mask is removed.
        /// </summary>
        private bool _IsFisrtHistory;

        //K棒DataSeries
        private BaseRenderableSeriesViewModel _TopPaneSeries;
        //Volume DataSeries
        private BaseRenderableSeriesViewModel _BottomPaneSeries;

        /// <summary>
        /// Holds one horizontal line annotation at index 0, created in the constructor.
        /// UpdateAnnotationForTheNewestData relies on that slot.
        /// </summary>
        private ObservableCollection<IAnnotationViewModel> _AnnotaionSet = new ObservableCollection<IAnnotationViewModel>();

        public bool IsMasked
        {
            get { return _IsMasked; }
            set
            {
                _IsMasked = value;
                RaisePropertyChanged("IsMasked");
            }
        }

        public ObservableCollection<IAnnotationViewModel> AnnotaionSet
        {
            get { return _AnnotaionSet; }
            set
            {
                _AnnotaionSet = value;
                RaisePropertyChanged("AnnotaionSet");
            }
        }
        #endregion

        #region K棒相關設定
        //K棒設定交易時間
        private List<TradingInterval> _TradingInterval;
        //用來累積一分K成交量
        private long _LastTotalVolume = long.MinValue;
        //K棒PointData複數用Data
        private List<KData> _TempDatas;
        //每日早盤開始的Index
        private List<int> _DayIndexList { get; set; }
        //顯示的天數內第一筆資料Index
        private int _ShowDayModeStartIndex = 0;
        //K棒漲背景色
        private Brush _UpBrush;
        //K棒跌背景色
        private Brush _DropBrush;
        //加總線背景色
        private Brush _WhiteBrush;
        //非K棒線背景色
        private Brush _BlueBrush;
        #endregion
        #region 訂閱查詢資料
        //歷史資料請求列表 訂閱後開始移除(影像一致性重要設定)
        private List<SubscribedHistory> _HistoryList;
        //歷史資料請求列表 RealTimeData
        private List<SubscribedHistory> _RealtimeList;
        //歷史資料請求列表 訂閱後暫存
        private List<SubscribedHistory> _HistoryList_Backup;
        #endregion
        #region 畫面控制項設定
        /// <summary>
        /// True while a subscription is pending. KeepGettingData waits until it is false, so live
        /// ticks pile up in the queue until history has been handled.
        /// </summary>
        private bool _IsShowProgressBar;
        /// <summary>
        /// Hover indices waiting to be shown. KeepUpdatingPointDataInfo uses only the newest one on
        /// each pass.
        /// </summary>
        private ConcurrentQueue<int> _PointDataIndexQueue;
        #endregion

        #region 三大局部件
        //滑鼠目前所在的 DataPoint X Index
        private int _CurrentHoverXIndex;
        //時間軸切換方式
        private SeriesTypeEnum _SeriesType;
        //K棒週期
        private PeriodModeEnum _PeriodMode;
        //顯示日的方式
        private ShowDayModeEnum _ShowDayMode;
        #endregion

        #region 畫面顯示範圍
        /// <summary>
        /// The backing X range in bar indices. SetGoodRange changes its Min and Max in place, and
        /// the loops read it to decide whether the view sits at the right edge.
        /// </summary>
        public IRange _XAxisVisibleRange;
        #endregion

        #region 按鈕設定
        //是否顯示更新按紐
        private bool _IsShowTheMoveToRightMostButton;
        #endregion

        #region 處理歷史資料的橋接
        // 擺放輸入的數據
        private ConcurrentQueue<Tuple<string, QuoteData>> _QueueForOnQuoteData;
        #endregion
        #region 大面板與小面板相關設定
        /// <summary>
        /// Holds the two panes: index 0 is the price pane and index 1 is the volume pane. Much of
        /// the class indexes them directly.
        /// </summary>
        private MultiPaneViewModel _MultiPaneViewModel;
        /// <summary>
        /// Set by the view. OnMinKData reads its width to size the first view.
        /// </summary>
        public SciChartGroup MainSciChartGroup { get; set; }
        #endregion
        #region 是否為初次FetchData或重取
        private bool _IsAllDatasForPeriodModeMade;
        #endregion

        #region 儲存設定
        /// <summary>
        /// Restores the symbol and the sync flag from a saved DataObject, then loads trading
        /// intervals and tick size and starts both subscriptions. An empty saved symbol returns
        /// before any subscription, so _IsInitialized stays false and the tick loop keeps waiting.
        /// An exception, such as a null setting value whose ToString throws, is logged and leaves
        /// the chart uninitialized.
        /// </summary>
        internal void InitializeFromTheSetting(DataObject setting)
        {
            try
            {
                WriteLog("InitializeFromTheSetting(): Initializing", isException: false);
                _SubscribedSymbol = setting.GetData("SubscribedSymbol").ToString();
                IsSyncSymbol = Convert.ToBoolean(setting.GetData("SyncSymbol").ToString());
                // Check set subscribed symbols;
                if (string.IsNullOrEmpty(_SubscribedSymbol))
                { return; }
                // Trading intervals must exist before any tick or history item is handled, because
                // every time check in the class uses them.
                _TradingInterval = GetTradingInterval(_SubscribedSymbol);
                TickSize = GetActualTickSize(_SubscribedSymbol);

                //顯示位數為TickSize
                ((_MultiPaneViewModel.PaneViewModels[0].YAxes[0].LabelProvider) as YAxisLabelProviderRaw).SetFloatDigits(_TickSize);
                // The volume baseline is reset so that the first tick of the new subscription is
                // taken at its own trade quantity.
                _LastTotalVolume = long.MinValue;
                // Both subscription calls raise the progress bar. That holds back live ticks until
                // the history reply lowers it in OnMinKData.
                SubRealTimeMatchList(new List<string> { _SubscribedSymbol });
                SubHistoryMinKList(new List<string> { _SubscribedSymbol });
                //Setup Done
                _IsInitialized = true;

            }
            catch (Exception ex)
            {
                WriteLog($"InitializeFromTheSetting(): Exception: {ex}", isException: true);
            }
        }
        #endregion

        #region 等待訂閱的Progress Bar效果顯示
        public bool IsShowProgressBar
        {
            get
            {
                return _IsShowProgressBar;
            }
            set
            {
                _IsShowProgressBar = value;
                RaisePropertyChanged("IsShowProgressBar");
            }
        }
        #endregion

        #region 更新目前滑鼠指所在的Parametor以顯示在下方矩形中
        /// <summary>
        /// The view sets this to the bar under the mouse, and to -1 when the mouse leaves.
        /// int.MaxValue means the latest bar. The setter only queues the index, and the hover panel
        /// is filled later by the point-info loop on the UI thread.
        /// </summary>
        public int CurrentHoverXIndex
        {
            get
            {
                return _CurrentHoverXIndex;
            }
            set
            {
                //PointDataInfo會對目前移動的數字而進行資料計算
                if (value == _CurrentHoverXIndex)
                { return; }//沒有進行實際的移動
                _CurrentHoverXIndex = value;
                //表示離開不會進行計算
                if (_CurrentHoverXIndex == -1)
                { return; }
                _PointDataIndexQueue.Enqueue(value);
            }
        }
        /// <summary>
        /// Runs a background loop that takes the newest queued hover index every msDelay
        /// milliseconds, drops the rest, and refreshes the hover panel on the UI thread. Collapsing
        /// the queue means fast mouse moves cost one refresh per pass.
        /// </summary>
        private void KeepUpdatingPointDataInfo(int msDelay = 200)
        {
            Task.Factory.StartNew(() =>
            {
                // Each pass ends with SpinUntil on an always-false predicate, which simply waits
                // the full msDelay. An exception is logged and the loop carries on.
                while (_IsKeepUpdatingPointDataInfo)
                {
                    try
                    {
                        if (_PointDataIndexQueue.Count > 0)
                        {
                            //航正最後一筆
                            var index = _PointDataIndexQueue.Last();
                            //Clear所有累積節點
                            while (_PointDataIndexQueue.TryDequeue(out int result)) ;
                            //將目前鍵入的節點進行更新(看起來只需要小數點XXXX)
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // No refresh happens before a symbol is set or while there are no
                                // period bars.
                                if(_SubscribedSymbol != String.Empty && _TempDatas.Count > 0)
                                {
                                    UpdatePointDataInfos(index);
                                }
                            });
                        }

                        //Sleep msDelay 200
                        SpinWait.SpinUntil(() => false, msDelay);
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"KeepUpdatingPointDataInfo(): Exception {ex}", isException: true);
                    }
                }
            });
        }
        //需要顯示在畫面上的矩形內的PointDataInfos (顯示LEFT TOP中的顯示)
        private void UpdatePointDataInfos(int currentHoverXIndex)
        {
            // Fills the hover panels for one bar of _TempDatas. int.MaxValue maps to the last bar.
            // Any other index past the end clears the panels of every pane and returns.
            if (_TempDatas.Count > 0)
            {
                //該指標是否是最後一個
                if (currentHoverXIndex >= _TempDatas.Count)
                {
                    //看現在游標在那個K棒
                    if (currentHoverXIndex == int.MaxValue)
                    { currentHoverXIndex = _TempDatas.Count - 1; }
                    else
                    {
                        //不屬於Chart上的
                        //將Chart上原本個資料抹掉
                        for (int i = 0; i < _MultiPaneViewModel.PaneViewModels.Count; i++)
                        {
                            if (_MultiPaneViewModel.PaneViewModels[i].PointDataInfos != null)
                            { _MultiPaneViewModel.PaneViewModels[i].PointDataInfos = null; }
                        }
                        return;
                    }
                }
                //設定顯示Data
                var tempInfoList = new ObservableCollection<PointDataInfo>();
                // Prices use the tick-size format. The colour comes from the palette for this bar,
                // so the text matches the bar's rising or falling colour.
                var currentData = _TempDatas[currentHoverXIndex];
                var fontColor = _MainColorPalette.OverrideFillBrush(null, currentHoverXIndex, null);

                // Price-bar modes show open, high, low and close. Line, mountain and column modes
                // show only the close, in the fixed blue brush.
                if (_SeriesType == SeriesTypeEnum.Candlestick || _SeriesType == SeriesTypeEnum.OHLC)
                {
                    tempInfoList.Add(new PointDataInfo()
                    {
                        Name = "开: ",
                        Value = currentData.Open.ToString(_DataInfoFormat),
                        Foreground = fontColor,
                    });
                    tempInfoList.Add(new PointDataInfo()
                    {
                        Name = "高: ",
                        Value = currentData.High.ToString(_DataInfoFormat),
                        Foreground = fontColor,
                    });
                    tempInfoList.Add(new PointDataInfo()
                    {
                        Name = "低: ",
                        Value = currentData.Low.ToString(_DataInfoFormat),
                        Foreground = fontColor,
                    });
                    tempInfoList.Add(new PointDataInfo()
                    {
                        Name = "收: ",
                        Value = currentData.Close.ToString(_DataInfoFormat),
                        Foreground = fontColor,
                    });
                }
                else
                {
                    tempInfoList.Add(new PointDataInfo()
                    {
                        Name = "收: ",
                        Value = currentData.Close.ToString(_DataInfoFormat),
                        Foreground = _BlueBrush
                    });
                }
                // Pane 0 gets the price items, and pane 1 gets a fresh list holding only the
                // volume, which is printed without the tick-size format.
                _MultiPaneViewModel.PaneViewModels[0].PointDataInfos = tempInfoList;
                _MultiPaneViewModel.PaneViewModels[1].PointDataInfos = new ObservableCollection<PointDataInfo>();
                MultiPaneViewModel.PaneViewModels[1].PointDataInfos.Add(new PointDataInfo()
                {
                    Name = "成交量: ",
                    Value = currentData.Volume.ToString(),
                    Foreground = fontColor,
                });
            }
        }
        #endregion

        #region Change Chart Series
        /// <summary>
        /// A change swaps the price renderable, redraws the visible range and refreshes the hover
        /// panel. Assigning the current value does nothing.
        /// </summary>
        public SeriesTypeEnum SeriesType
        {
            get
            {
                return _SeriesType;
            }
            set
            {
                if (_SeriesType != value)
                {
                    _SeriesType = value;
                    // _SeriesType already holds the new value here, so the SeriesTypeIndex setter
                    // sees no change. It neither recurses nor raises its own notification.
                    SeriesTypeIndex = (int)_SeriesType;
                    // ChangeSeriesType sets _NeedToResetDataSeries, so the following
                    // UpdateChartWithinTheRange fills the new renderable from _TempDatas.
                    ChangeSeriesType(_SeriesType);
                    UpdateChartWithinTheRange();
                    ForceUpdateDataInfo();
                    RaisePropertyChanged("SeriesType");
                }
            }
        }
        /// <summary>
        /// Builds a fresh renderable for the chosen type. Only the candlestick and OHLC types get
        /// the shared palette, so only they follow rising and falling colours. Line and mountain
        /// use the fixed blue stroke.
        /// </summary>
        private void ChangeSeriesType(SeriesTypeEnum seriesType)
        {
            BaseRenderableSeriesViewModel newRenderableSeriesViewModel = null;

            switch (seriesType)
            {
                case SeriesTypeEnum.Line:
                    newRenderableSeriesViewModel = new LineRenderableSeriesViewModel();
                    (newRenderableSeriesViewModel).Stroke = _BlueStorke;
                    (newRenderableSeriesViewModel).StrokeThickness = 2;
                    break;
                case SeriesTypeEnum.Mountain:
                    newRenderableSeriesViewModel = new MountainRenderableSeriesViewModel();
                    (newRenderableSeriesViewModel).Stroke = _BlueStorke;
                    (newRenderableSeriesViewModel).StrokeThickness = 2;
                    // The mountain area gets a translucent fill and is closed down to zero on the
                    // Y axis.
                    Brush fillColor = (Brush)_BrushConverter.ConvertFromString("#55009FFF");
                    (newRenderableSeriesViewModel as MountainRenderableSeriesViewModel).Fill = fillColor;
                    (newRenderableSeriesViewModel as MountainRenderableSeriesViewModel).ZeroLineY = 0;
                    break;
                case SeriesTypeEnum.Column:
                    newRenderableSeriesViewModel = new ColumnRenderableSeriesViewModel();
                    break;
                case SeriesTypeEnum.Candlestick:
                    newRenderableSeriesViewModel = new CandlestickRenderableSeriesViewModel()
                    {
                        AntiAliasing = false,
                        StrokeThickness = 1
                    };
                    newRenderableSeriesViewModel.PaletteProvider = _MainColorPalette;
                    newRenderableSeriesViewModel.StrokeThickness = 1;
                    break;
                case SeriesTypeEnum.OHLC:
                    newRenderableSeriesViewModel = new OhlcRenderableSeriesViewModel();
                    newRenderableSeriesViewModel.PaletteProvider = _MainColorPalette;
                    newRenderableSeriesViewModel.StrokeThickness = 2;
                    break;
                default:
                    WriteLog($"ChangeSeriesType(): Invalid SeriesType", isException: false);
                    break;
            }

            // The new renderable replaces the old one in slot 0 without data. The flag makes the
            // next chart pass rebuild the data series.
            MultiPaneViewModel.PaneViewModels[0].SeriesForShowing[0] = newRenderableSeriesViewModel;
            _NeedToResetDataSeries = true;
        }
        #endregion

        #region Clear Data Cache
        /// <summary>
        /// Asks the quote service to drop its cached one-minute history for the current symbol. A
        /// failure is only logged, as a non-exception entry.
        /// </summary>
        public void ClearDataCache()
        {
            try
            {
                _QuoteService.RemoveHistoryCache(HistoryType.MIN_K, _SubscribedSymbol);
            }
            catch (Exception ex)
            {
                WriteLog($"ClearDataCache(): {ex}", isException: false);
            }
        }
        #endregion

        #region ResetYAxes
        /// <summary>
        /// Restores the default vertical padding on every pane whose DoesYRangeDragged flag is set.
        /// The change is made inside SuspendUpdates so the surface redraws once. The flag is then
        /// cleared, so the next call skips that pane. Panes without a surface or without Y axes are
        /// left alone.
        /// </summary>
        internal void ResetYAxes()
        {
            for (int i = 0; i < _MultiPaneViewModel.PaneViewModels.Count; i++)
            {
                PaneViewModelBase pviewmodel = _MultiPaneViewModel.PaneViewModels[i];
                //判斷是否需要Update
                if (pviewmodel.DoesYRangeDragged && pviewmodel.SciChartSurface != null && pviewmodel.SciChartSurface.YAxes != null && pviewmodel.YAxes.Count > 0)
                {
                    using (pviewmodel.SciChartSurface.SuspendUpdates())
                    {
                        //直接進行XY範圍調整並更改
                        pviewmodel.SciChartSurface.YAxes[0].GrowBy = new DoubleRange(0.08, 0.1);
                    }
                    pviewmodel.DoesYRangeDragged = false;
                }
            }

        }
        #endregion

        #region Change Time Period
        /// <summary>
        /// Switching the bar period clears the period bars, rescales the visible index range to the
        /// new bar size, cancels the day mode and requests a full rebuild from _AllDatas. The range
        /// assignment at the end runs UpdateChartWithinTheRange, which carries out that rebuild
        /// straight away.
        /// </summary>
        public PeriodModeEnum PeriodMode
        {
            get
            {
                return _PeriodMode;
            }
            set
            {

                if (_PeriodMode == value)
                { return; }
                else
                { _TempDatas.Clear(); }
                //先算出新的週期長度，比原長度多幾倍
                var currentPeriodModeValue = (int)value / (double)(int)_PeriodMode;

                var diff = (int)_XAxisVisibleRange.Diff;
                //new中的 Min and Max
                int newMin = (int)Math.Floor((int)_XAxisVisibleRange.Min / currentPeriodModeValue);
                // Example: going from a period value of 60 to 300 gives a factor of 5, so a view
                // of 100 to 203 becomes 20 to 41. The left edge is rounded down and the right edge
                // up, so the same span stays visible.
                int newMax = (int)Math.Ceiling((int)_XAxisVisibleRange.Max / currentPeriodModeValue);
                _PeriodMode = value;
                WriteLog($"Change PeriodMode to {_PeriodMode}");
                RaisePropertyChanged("PeriodMode");

                #region 更新顯示週期
                // A full rebuild of _TempDatas from _AllDatas is requested. Queued partial updates
                // refer to old-period indices and are discarded.
                _NeedToResetAllDatasForPeriodMode = true;
                while (_IndexRangeNeedToBeUpdated.TryDequeue(out Tuple<int, int> result)) ;

                // _PeriodMode already holds the new value, so this is the chunk count at the new
                // period. For example, 1000 one-minute bars at a value of 300 give ceil(1000 / 5)
                // = 200.
                if (_AllDatas.Count > 0)
                { _LastUpdatedDataIndex = (int)Math.Ceiling(_AllDatas.Count / (Convert.ToDouble(_PeriodMode) / 60)); }
                // The day mode is cancelled before the range is set, so the new range is not
                // pulled back to a day start.
                ShowDayMode = ShowDayModeEnum.None;
                // This assignment goes through SetGoodRange and then UpdateChartWithinTheRange,
                // which rebuilds _TempDatas at the new period.
                XAxisVisibleRange = new IndexRange(newMin, newMax);
                #endregion
            }
        }
        #endregion

        #region ShowDayMode
        /// <summary>
        /// Moves the view so it starts at a chosen trading day's first bar, found in _DayIndexList,
        /// and ends at the last bar plus 5% of the span. Setting None only records the mode.
        /// Nothing else happens while no day start is known.
        /// </summary>
        public ShowDayModeEnum ShowDayMode
        {
            get
            {
                return _ShowDayMode;
            }
            set
            {
                _ShowDayMode = value;
                RaisePropertyChanged("ShowDayMode");
                //預設週期長度
                WriteLog($"Change ShowDayMode to {_ShowDayMode}");
                if (_ShowDayMode == ShowDayModeEnum.None)
                { return; }
                //初始最大最小值
                int newMin = int.MaxValue;
                int newMax = int.MinValue;
                //天數時為幾日K線
                int dayCount = _DayIndexList.Count;
                if (dayCount == 0)
                { return; }
                //模式判斷 (none 要走的長度)
                //當天有收盤(模式1+天數4) 就會顯示最近5天
                //如果沒有收盤(始終為最近5天)
                int wantDayCount = (0 - Convert.ToInt32(_ShowDayMode) + dayCount) % dayCount;
                if (wantDayCount >= 0)
                {
                    //開始位置顯示為當日開始
                    newMin = _DayIndexList[wantDayCount];
                }
                else
                { newMin = 0; }
                //如果找不到當日開盤那就找第一筆
                if (newMin == int.MaxValue)
                { newMin = 0; }

                //設定最後一筆資料
                newMax = _TempDatas.Count;
                //前後多加個5%讓圖形好看
                newMax += Convert.ToInt32((newMax - newMin) * 0.05);
                // This is remembered so that a later range change whose Min moved away from this
                // start drops the day mode back to None. See the XAxisVisibleRange setter.
                _ShowDayModeStartIndex = newMin;

                // Example: a day start of 400 and 600 bars give 600 + 5% of 200 = 610, so the
                // requested range is 400 to 610 before SetGoodRange adjusts it.
                XAxisVisibleRange = new IndexRange(newMin, newMax);
            }
        }
        #endregion

        #region IndexBindChange
        //自定義側 index change
        public int SeriesTypeIndex
        {
            get
            {
                return (int)_SeriesType;
            }
            // The int form serves index-based bindings. It is mapped straight onto the enum, and
            // the SeriesType setter does the work.
            set
            {
                if (value != (int)_SeriesType)
                {
                    SeriesType = (SeriesTypeEnum)value;
                    RaisePropertyChanged("SeriesTypeIndex");
                }
            }
        }
        #endregion

        #region 建立整體Enum
        /// <summary>
        /// Lists every SeriesTypeEnum value for a selector binding.
        /// </summary>
        public IEnumerable<SeriesTypeEnum> EnumAlarmModes
        {
            get
            {
                return Enum.GetValues(typeof(SeriesTypeEnum)).Cast<SeriesTypeEnum>();
            }
        }
        #endregion

        #region 設定可視範圍(現階段我們固定一週)
        public IRange XAxisVisibleRange
        {
            get
            {
                // The getter hands out a new IndexRange with the same bounds, so callers cannot
                // change the backing range through it. A null backing range gives null.
                return _XAxisVisibleRange == null ? null : RangeFactory.NewRange(typeof(IndexRange), _XAxisVisibleRange.Min, _XAxisVisibleRange.Max);
            }
            set
            {
                // A manual range change that no longer starts at the chosen day's first bar
                // cancels the day mode. An assignment that keeps the start, as ShowDayMode itself
                // makes, leaves the mode set.
                if ((int)value.Min != _ShowDayModeStartIndex && _ShowDayMode != ShowDayModeEnum.None)
                { ShowDayMode = ShowDayModeEnum.None; }

                // SetGoodRange clamps the request against the one-minute count in _AllDatas,
                // converted to the current period, and writes the result into the backing range.
                SetGoodRange((int)value.Min, (int)value.Max, MinimalZoomConstrain, _AllDatas.Count, _PeriodMode);

                // Every assignment redraws, so anything that sets the range also applies any
                // pending rebuild flags.
                UpdateChartWithinTheRange();
                RaisePropertyChanged("XAxisVisibleRange");
            }
        }
        #endregion

        #region 是否顯示Update位置
        public bool IsShowTheMoveToRightMostButton
        {
            get
            {
                return _IsShowTheMoveToRightMostButton;
            }
            set
            {
                // Notification is raised only on a real change, because SetGoodRange assigns this
                // on most range changes.
                if (value == _IsShowTheMoveToRightMostButton)
                { return; }
                _IsShowTheMoveToRightMostButton = value;
                RaisePropertyChanged("IsShowTheMoveToRightMostButton");
            }
        }
        #endregion

        #region MultiPane
        /// <summary>
        /// The setter raises no change notification.
        /// </summary>
        public MultiPaneViewModel MultiPaneViewModel
        {
            get
            {
                return _MultiPaneViewModel;
            }
            set
            {
                _MultiPaneViewModel = value;
            }
        }
        #endregion

        #region 初始CandlestickChartViewModel
        /// <summary>
        /// Order matters here. The panes must exist before series are added to them, the palette
        /// must exist before the series use it, and the final SeriesType assignment needs slot 0 of
        /// pane 0, because ChangeSeriesType replaces it.
        /// </summary>
        public CandlestickChartViewModel()
        {//GUID生成以及HASH返回
            GUID = Guid.NewGuid();
            // Substring(28) of the 36-character GUID string keeps its last eight characters.
            HASH = GUID.ToString().Substring(28);

            // int.MaxValue makes the hover panel follow the latest bar until the mouse moves.
            _CurrentHoverXIndex = int.MaxValue;

            // The quote service comes from the module and must already be set when a chart is
            // created, since its events are hooked straight away.
            _QuoteService = CandlestickChartModule.QuoteService;
            _ReferenceValue = double.NaN;

            _IndexRangeNeedToBeUpdated = new ConcurrentQueue<Tuple<int, int>>();
            _QueueForOnQuoteData = new ConcurrentQueue<Tuple<string, QuoteData>>();
            //讓外部呼叫先判斷 (先判斷這個OnMinKData誰是來源 由誰進行判斷)
            _QuoteService.OnMinKData += OnMinKData;
            // Live ticks only enter a queue here. The KeepGettingData loop processes them.
            _QuoteService.OnQuoteData += OnQuoteData;
            // An initial range of 0 to 10. SetGoodRange later writes into this same object rather
            // than replacing it.
            _XAxisVisibleRange = new IndexRange(0, 10);
            _IsShowProgressBar = false;
            _LastTotalVolume = long.MinValue;
            _DataCountPerPixel = 0.2;
            _TempDatas = new List<KData>();
            _DayIndexList = new List<int>();
            // MultiPaneViewModel receives this view model and must be created before
            // PaneViewModels are added to it.
            MultiPaneViewModel = new MultiPaneViewModel(this);
            _HistoryList = new List<SubscribedHistory>();
            _HistoryList_Backup = new List<SubscribedHistory>();
            _RealtimeList = new List<SubscribedHistory>();
            _IsMasked = true;
            _IsFisrtHistory = true;
            _PointDataIndexQueue = new ConcurrentQueue<int>();
            // Slot 0 of AnnotaionSet is the last-price line that UpdateAnnotationForTheNewestData
            // moves.
            AnnotaionSet.Add(new HorizontalLineAnnotationInCandlestickChart());

            _BlueStorke = (Color)ColorConverter.ConvertFromString("#1AA9FF");
            _AllDatas = new List<KData>();

            _BrushConverter = new BrushConverter();
            //自訂設定(預設時間週期)
            _PeriodMode = PeriodModeEnum.None;
            // Both modes start as None. The first history reply sets the one-minute period
            // directly.
            _ShowDayMode = ShowDayModeEnum.None;

            #region 預設顯示顏色
            _UpBrush = (Brush)_BrushConverter.ConvertFromString("#FFF26562");
            _DropBrush = (Brush)_BrushConverter.ConvertFromString("#FF25AFA2");
            _WhiteBrush = (Brush)_BrushConverter.ConvertFromString("#FFEEEEEE");
            _BlueBrush = (Brush)_BrushConverter.ConvertFromString("#FF1AA9FF");
            #endregion
            // The palette reads _TempDatas directly, so bar colours follow the list as it changes.
            _MainColorPalette = new PaletteProviderEx(_TempDatas, _UpBrush, _DropBrush, (Color)ColorConverter.ConvertFromString(_UpBrush.ToString()), (Color)ColorConverter.ConvertFromString(_DropBrush.ToString()));

            //預設要求範圍
            _FixedDayCount = 4;

            //詳細初始化
            _SubscribedSymbol = string.Empty;
            // The symbol starts empty and _IsInitialized starts false, so the loops started below
            // can only wait.
            _IsInitialized = false;

            //伺服器拿資料
            _IsKeepGettingData = true;
            _IsKeepUpdatingTheChart = true;
            _IsKeepUpdatingPointDataInfo = true;
            // The three loops start before the panes are built. The tick loop waits on
            // _IsInitialized, and the chart and hover loops stay idle until a flag is set or an
            // index is queued.
            KeepGettingData();
            //進行回傳的QueueData 對圖進行更新
            KeepUpdatingTheChart(); //msDelay default 1000
            KeepUpdatingPointDataInfo(); //msDelay default 200

            //建立兩個面板
            MultiPaneViewModel.PaneViewModels.Add(new PaneViewModel(this.MultiPaneViewModel));
            // Pane 0 is the price pane and pane 1 is the volume pane. The rest of the class
            // addresses them by these indices.
            MultiPaneViewModel.PaneViewModels.Add(new PaneViewModel(this.MultiPaneViewModel));
            //上下兩種形顯示格式
            #region LabelProviders 時間變數格式 (XYYY)(YYYY)
            var XLabelPV = new CategoryDateTimeAxisLabelProvider();
            var YPriceLabelPV = new YAxisLabelProviderRaw();
            // Price labels start at four decimals. The initialize methods replace this with the
            // symbol's tick-size digits.
            YPriceLabelPV.SetFloatDigits(4);
            //下面是數量(小數點 0)
            var YNumberLabelPV = new YAxisLabelProviderRaw();
            YNumberLabelPV.SetFloatDigits(0);
            #endregion
            //設定組態格式
            #region 主面板
            MultiPaneViewModel.PaneViewModels[0].UpdateSeriesState += MultiPaneViewModel.UpdateTheSelectedSeries;
            #region 主面板 軸座標
            // AutoRange.Always refits the Y axis to the visible data, and GrowBy adds 8% below and
            // 10% above. ResetYAxes restores this same GrowBy.
            MultiPaneViewModel.PaneViewModels[0].YAxes = new ObservableCollection<IAxisViewModel>() {
                new NumericAxisViewModel{
                    FontSize = 12,
                    AxisAlignment = AxisAlignment.Right,
                    AutoTicks = true,
                    AutoRange = AutoRange.Always,
                    //Position的設定
                    DrawMajorBands = false,
                    DrawMinorGridLines = false,
                    GrowBy = new DoubleRange(0.08, 0.10),
                }
            };
            #endregion
            // The same X label provider object serves both panes.
            MultiPaneViewModel.PaneViewModels[0].SetXAxisLabelProvider(XLabelPV);
            MultiPaneViewModel.PaneViewModels[0].SetYAxisLabelProvider(YPriceLabelPV);

            // Only the price pane carries the annotations.
            MultiPaneViewModel.PaneViewModels[0].Annotations = AnnotaionSet;
            #endregion
            #region 副面板
            // The volume pane has a fixed height of 150.
            MultiPaneViewModel.PaneViewModels[1].PaneHeight = 150;
            MultiPaneViewModel.PaneViewModels[1].UpdateSeriesState += MultiPaneViewModel.UpdateTheSelectedSeries;
            #region 副面板 軸座標
            MultiPaneViewModel.PaneViewModels[1].YAxes = new ObservableCollection<IAxisViewModel>(){
                new NumericAxisViewModel{
                    FontSize = 12,
                    AxisAlignment = AxisAlignment.Right,
                    AutoTicks = true,
                    AutoRange = AutoRange.Always,
                    //Position 的設定
                    DrawMajorBands = false,
                    DrawMinorGridLines = false,
                    GrowBy = new DoubleRange(0.08, 0.10),
                }
            };
            #endregion
            MultiPaneViewModel.PaneViewModels[1].SetXAxisLabelProvider(XLabelPV);
            MultiPaneViewModel.PaneViewModels[1].SetYAxisLabelProvider(YNumberLabelPV);
            #endregion

            #region MakeRenderableSeries
            //清空兩個資料表
            var topOHLC = new OhlcDataSeries<DateTime, double>()
            {
                SeriesName = "OHLC",
            };
            var bottomPrice = new XyDataSeries<DateTime, double>()
            {
                SeriesName = "Volume",
            };
            // These first series are replaced later. The SeriesType assignment below swaps the
            // price renderable, and the first full rebuild assigns new data series to both panes.
            _TopPaneSeries = new CandlestickRenderableSeriesViewModel()
            {
                AntiAliasing = false,
                StrokeThickness = 1
            };
            //拿clear 好的原始chart
            _TopPaneSeries.AntiAliasing = false;
            _TopPaneSeries.DataSeries = topOHLC;
            MultiPaneViewModel.PaneViewModels[0].SeriesForShowing.Add(_TopPaneSeries);

            _BottomPaneSeries = new ColumnRenderableSeriesViewModel();
            _BottomPaneSeries.AntiAliasing = false;
            _BottomPaneSeries.DataSeries = bottomPrice;
            _BottomPaneSeries.Opacity = 0.8;
            // The volume columns share the price palette, so each column takes its bar's colour.
            _BottomPaneSeries.PaletteProvider = _MainColorPalette;
            MultiPaneViewModel.PaneViewModels[1].SeriesForShowing.Add(_BottomPaneSeries);
            #endregion

            #region Series Type 測試
            _SeriesType = SeriesTypeEnum.None;
            // _SeriesType is set to None first so this assignment counts as a change and runs the
            // full series setup.
            SeriesType = SeriesTypeEnum.OHLC;
            #endregion
        }
        #endregion

        #region 執行緒工作以等待更新節點動作的執行時間（DealyWork）
        /// <summary>
        /// Waits delay milliseconds on a background task, then feeds one hand-built quote for the
        /// current symbol through OnQuoteData, the same path a real tick takes.
        /// </summary>
        private void DelayWork(int delay = 8000)
        {
            Task.Factory.StartNew(() =>
            {
                SpinWait.SpinUntil(() => false, delay);
                OnQuoteData(_SubscribedSymbol, new QuoteData(_SubscribedSymbol, SymbolType.Normal)
                {
                    TradeDate = 20210224,
                    FilledTime = 22058,
                    ReferencePrice = Convert.ToInt64(12.34 * 1e9),
                    TradingPrice = Convert.ToInt64(23.45 * 1e9),
                    TradingPriceString = "2.345",
                });
            });
        }
        #endregion

        #region K棒群組(Minute -> period)
        /// <summary>
        /// Merges one bar into a one-minute list and pads skipped minutes with flat, zero-volume
        /// bars at the previous close. A time within 60 seconds before the last bar updates that
        /// bar. A time at or after it starts a new bar stamped to the end of its minute. Anything
        /// older than 60 seconds is ignored. An empty list takes the bar as is, with its time moved
        /// to the end of its minute.
        /// </summary>
        private void MakeMinKData(List<KData> dataList, KData newData, List<TradingInterval> tradingInterval)
        {

            if (dataList.Count > 0)
            {
                //取得前一根K棒
                KData lastK = dataList.Last();
                //取得前後兩個k棒的時間差異
                DateTime preTime = lastK.DataDateTime;
                DateTime curTime = newData.DataDateTime;
                //取得
                double curPrice = newData.Open;
                //取得前後兩者時間得差異 -60:K棒尚未收盤 只要把資訊補上去就好 >0:已經收盤 再來要進行一些邊角判斷
                int diffSec = (int)curTime.Subtract(lastK.DataDateTime).TotalSeconds;
                #region (diffSec < 0)資料修改的判斷式（依據不點需求進行判斷）
                // A time up to 60 seconds before the last bar belongs to that unfinished minute,
                // so it is merged into it.
                if (-60 <= diffSec && diffSec < 0)
                {
                    //將傳入參數增加判斷(只需要變動資料即可)
                    //更新最高
                    if (curPrice > lastK.High)
                        lastK.High = curPrice;
                    //更新最低
                    if (curPrice < lastK.Low)
                        lastK.Low = curPrice;
                    //更新結算
                    lastK.Close = curPrice;
                    //更新總量
                    lastK.Volume += newData.Volume;
                    return;
                }
                #endregion

                #region (diffSec >= 0)代表前一根已經收尾
                else if (diffSec >= 0)
                {
                    //參數一參數二同時進入找尋零界點角力最高點(這個可能需要在驗證)
                    int lastTimeIndex = CheckIntervalIndex(tradingInterval, lastK.DataDateTime);
                    // Both times are placed in their trading intervals. A different index means
                    // the session changed between the two bars.
                    int currentTimeIndex = CheckIntervalIndex(tradingInterval, curTime);

                    DateTime vTime;
                    // A tick exactly at the interval close keeps its time. Any other tick is
                    // stamped to the end of its minute.
                    if (curTime.ToString("HHmm").Equals(tradingInterval[currentTimeIndex].CloseTime))
                    { vTime = curTime; }
                    else
                    {
                        // Formatting to minutes and parsing back drops the seconds, and adding a
                        // minute gives the bar end, so 10:03:27 becomes 10:04.
                        var x = DateTime.Parse(curTime.ToString("yyyy/MM/dd HH:mm"));
                        vTime = x.AddMinutes(1);
                    }
                    // Within one interval, one flat bar is added per whole minute between the last
                    // bar and the new one. Example: a last bar at 10:04 and a new bar at 10:07
                    // give i = 3, which fills 10:05 and 10:06.
                    if (lastTimeIndex == currentTimeIndex)
                    {
                        //有數量但是不同天數的角力
                        for (int i = (int)vTime.Subtract(preTime).TotalMinutes, j = 1; j < i; j++)
                        {
                            //同city 進行直線補齊 當前位置 < preTimeSpan (跳躍區間一分鐘)
                            var newK = new KData();
                            newK.DataDateTime = preTime.AddMinutes(j);
                            newK.Open = lastK.Close;
                            newK.High = lastK.Close;
                            newK.Low = lastK.Close;
                            newK.Close = lastK.Close;
                            newK.Volume = 0;

                            dataList.Add(newK);
                        }
                    }
                    else
                    {
                        //將中間要補齊的分鐘補齊（殺日收盤的角力）
                        int diffToCloseTime = Convert.ToInt32(GetTheDiffSeconds(tradingInterval, lastTimeIndex, false, true, lastK.DataDateTime) / 60d);

                        // Across intervals, the old session is first filled minute by minute up to
                        // its close, using the seconds-to-close from GetTheDiffSeconds.
                        for (int j = 1; j <= diffToCloseTime; j++)
                        {
                            //同city 進行直線補齊 當前位置 (殺日距離為60秒減去開盤距離 的值)
                            var newK = new KData();
                            newK.DataDateTime = preTime.AddMinutes(j);
                            newK.Open = lastK.Close;
                            newK.High = lastK.Close;
                            newK.Low = lastK.Close;
                            newK.Close = lastK.Close;
                            newK.Volume = 0;

                            dataList.Add(newK);
                        }

                        // Unless the tick is right at the new session's open, flat bars are also
                        // placed from the open up to the minute before the new bar, counting back
                        // from vTime.
                        if (!curTime.ToString("HHmm").Equals(tradingInterval[currentTimeIndex].OpenTime))
                        {
                            //開盤距離為格式打掉
                            diffToCloseTime = Convert.ToInt32(GetTheDiffSeconds(tradingInterval, currentTimeIndex, true, false, vTime) / 60d);
                            for (int j = diffToCloseTime - 1; j > 0; j--)
                            {
                                //同city 進行直線補齊 當前位置
                                var newK = new KData();
                                newK.DataDateTime = vTime.AddMinutes(-j);
                                newK.Open = lastK.Close;
                                newK.High = lastK.Close;
                                newK.Low = lastK.Close;
                                newK.Close = lastK.Close;
                                newK.Volume = 0;

                                dataList.Add(newK);
                            }
                        }
                    }

                    #region 切換顯示K棒(新顯示)
                    // The new bar opens, peaks and closes at the tick price, and carries the
                    // tick's volume.
                    var newBarK = new KData()
                    {
                        DataDateTime = vTime,
                        Open = curPrice,
                        High = curPrice,
                        Low = curPrice,
                        Close = curPrice,
                        Volume = newData.Volume
                    };
                    dataList.Add(newBarK);
                    #endregion

                    return;
                }
                #endregion
            }
            else
            {
                //第一步直接顯示現正的小時與分鐘
                var tempDateTime = newData.DataDateTime.AddMinutes(1);
                var actualTime = DateTime.Parse(tempDateTime.ToString("yyyy/MM/dd HH:mm"));
                newData.DataDateTime = actualTime;
                dataList.Add(newData);
            }
        }
        #endregion

        #region OnQuoteData
        /// <summary>
        /// Only queues the pair, so the callback returns quickly. KeepGettingData does the
        /// processing.
        /// </summary>
        private void OnQuoteData(string symbolName, QuoteData quoteDate)
        {
            //丟入要更新的資料去做更新
            _QueueForOnQuoteData.Enqueue(new Tuple<string, QuoteData>(symbolName, quoteDate));
        }
        #endregion

        #region KeepGettingDataAndOutputKData
        /// <summary>
        /// Runs the tick loop. It waits for a symbol, for a queued quote and for the progress bar
        /// to clear, then drains the queue. Each tick for the subscribed symbol inside a trading
        /// interval becomes a one-minute bar merged into _AllDatas. It is then merged into
        /// _TempDatas on the UI thread, and its changed index range is queued for the chart pass.
        /// </summary>
        private void KeepGettingData()
        {
            Task.Factory.StartNew(() =>
            {
                while (_IsKeepGettingData)
                {
                    try
                    {
                        //必須Initialize之後才能執行
                        SpinWait.SpinUntil(() => _IsInitialized);
                        //超過指定的時間Data沒有辦法讀取出來
                        SpinWait.SpinUntil(() => !_QueueForOnQuoteData.IsEmpty);
                        //訂閱Symbol完成
                        SpinWait.SpinUntil(() => !_IsShowProgressBar);
                        if (!_IsShowProgressBar)
                        {
                            while (_QueueForOnQuoteData.TryDequeue(out Tuple<string, QuoteData> quoteDataTuple))
                            {
                                if (quoteDataTuple != null)
                                {
                                    // Quotes for other symbols, and null entries, are discarded.
                                    if (quoteDataTuple.Item1 == _SubscribedSymbol)
                                    {
                                        var quoteDate = quoteDataTuple.Item2;
                                        var symbolName = quoteDataTuple.Item1;

                                        #region 工具列上的時間跳轉
                                        DateTime localTime;
                                        // Quotes whose trade date and time cannot be turned into
                                        // local time are logged and skipped.
                                        if (!GlobalFunction.GetLocalTime(quoteDate.TradeDate, quoteDate.FilledTime, out localTime))
                                        {
                                            WriteLog($"KeepGettingData() time error!! Date:{quoteDate.TradeDate}, Time:{quoteDate.FilledTime}", isException: false);
                                            continue;
                                        }
                                        #endregion

                                        int intervalIndex = CheckIntervalIndex(_TradingInterval, localTime);
                                        // Ticks outside every trading interval give -1 and are
                                        // dropped here, which keeps -1 away from the interval
                                        // lookups below.
                                        if (intervalIndex != -1)
                                        {
                                            // A trading price of long.MinValue is treated as
                                            // missing, logged and skipped.
                                            if (quoteDate.TradingPrice == long.MinValue)
                                            { WriteLog("KeepGettingData() Got long.MinValue Data Symbol: [" + symbolName + "] Time: [" + localTime.ToString("yyyy/MM/dd HH:mm:ss") + "]", isException: false); continue; }
                                            //開收低（分鐘進度資料START）
                                            var tempValue = Convert.ToDouble(quoteDate.TradingPrice / 1e10);
                                            // Ticks not exactly at the interval close are stamped
                                            // to the end of their minute. For example, 10:03:27
                                            // becomes 10:04, which matches the bar-end time
                                            // convention. A tick at close keeps its time.
                                            if (localTime.ToString("HHmmss") != _TradingInterval[intervalIndex].CloseTime + "00")//如果不是收盤時間
                                            {
                                                var time = localTime.ToString("yyyyMMddHHmm");
                                                var x = DateTime.ParseExact(time, "yyyyMMddHHmm", CultureInfo.InvariantCulture);
                                                localTime = x.AddMinutes(1);
                                            }
                                            // All four prices start at the tick price.
                                            // UpdateThePeriodList merges the bar with the one it
                                            // joins.
                                            KData newKData = new KData
                                            {
                                                DataDateTime = localTime,
                                                Open = tempValue,
                                                High = tempValue,
                                                Low = tempValue,
                                                Close = tempValue
                                            };
                                            //localTime 格式為YYYY 年月日時分
                                            if (_AllDatas.Count > 0 &&
                                                (CheckIntervalIndex(_TradingInterval, _AllDatas.Last().DataDateTime) > intervalIndex ||
                                                 (CheckIntervalIndex(_TradingInterval, _AllDatas.Last().DataDateTime) == intervalIndex &&
                                                  (localTime - _AllDatas.Last().DataDateTime).TotalSeconds > GetTheDiffSeconds(_TradingInterval, intervalIndex, false, true, _AllDatas.Last().DataDateTime))))
                                            {
                                                //收盤時間前的最後一筆交易量
                                                _LastTotalVolume = long.MinValue;
                                            }
                                            //原始first time set up （紀錄最後一筆交易資料）
                                            if (_LastTotalVolume == long.MinValue)
                                            {
                                                // The baseline is long.MinValue after a session
                                                // change. The check above sets it when the tick's
                                                // interval index is lower than the last stored
                                                // bar's, or when the tick lies past that bar's
                                                // interval close within the same index. The tick's
                                                // own trade quantity is then used.
                                                newKData.Volume = quoteDate.TradeQuantity;
                                            }
                                            else
                                            {
                                                //用目前的Volume - 最後一筆交易量得到差額
                                                newKData.Volume = quoteDate.TradeVolume - _LastTotalVolume;
                                            }
                                            // TradeVolume is treated as a running total. With a
                                            // stored total of 5000 and 5012 now, the bar gets 12.
                                            // The total is stored after every tick so the next
                                            // tick measures from it.
                                            _LastTotalVolume = quoteDate.TradeVolume;

                                            WriteLog($"KeepGettingData(): Get Data Symbol: [{symbolName}] Time: [{newKData.DataDateTime.ToString("yyyy/MM/dd HH:mm:ss")}] Value: [{newKData.Open}] Volume: [{newKData.Volume}]", isException: false);
                                            #region 當日參考成交(RED YELLOW LINE)(時間軸中找尋最大的值然後Y軸中做回報)
                                            // double.MinValue marks a missing reference price.
                                            // UpdateThePeriodList switches it to NaN before using
                                            // it for filler bars.
                                            if (quoteDate.ReferencePrice == long.MinValue)
                                            { _ReferenceValue = double.MinValue; }
                                            else
                                            { _ReferenceValue = quoteDate.ReferencePrice / 1e10; }
                                            #endregion

                                            #region 時間軸不同週期需要調整最高最低值
                                            // Every tick is first merged into the 1-minute master
                                            // list. The period list is then updated on the UI
                                            // thread, so it is only touched there.
                                            UpdateThePeriodList(_AllDatas,
                                                                new List<KData> { newKData },
                                                                true,
                                                                PeriodModeEnum.OneMinute,
                                                                _TradingInterval,
                                                                out Tuple<int, int> indexRangeNeedToBeUpdated);
                                            #endregion
                                            #region 進行資料刷新取得畫面資料之合息
                                            // The period list and the shared flags are only
                                            // changed on the UI thread, where the chart pass reads
                                            // them. Invoke blocks this loop until that work is
                                            // done.
                                            Application.Current.Dispatcher.Invoke(() =>
                                            {
                                                // While _TempDatas is still empty there is nothing
                                                // to extend, so a full rebuild is requested instead.
                                                if (_TempDatas.Count > 0)
                                                {
                                                    //編輯時間軸內容
                                                    if (_NeedToResetAllDatasForPeriodMode)
                                                    {//初次配置節點
                                                        // A rebuild is already pending, so this tick is not
                                                        // applied incrementally. The rebuild picks it up
                                                        // from _AllDatas, and any queued ranges are dropped.
                                                        _NeedToUpdateUISeries = true;
                                                        _NeedToUpdateDataSeries = true;
                                                        while (_IndexRangeNeedToBeUpdated.TryDequeue(out Tuple<int, int> result)) ;
                                                    }
                                                    else
                                                    {
                                                        UpdateThePeriodList(_TempDatas,
                                                                            new List<KData> { newKData },
                                                                            true,
                                                                            _PeriodMode,
                                                                            _TradingInterval,
                                                                            out Tuple<int, int> addedIndexTuple);
                                                        // A null range means the tick was older than the
                                                        // last bar and changed nothing, so no redraw is
                                                        // requested.
                                                        if (addedIndexTuple != null)
                                                        {
                                                            //更新節點內容
                                                            _IndexRangeNeedToBeUpdated.Enqueue(addedIndexTuple);
                                                            _NeedToUpdateUISeries = true;
                                                            _NeedToUpdateDataSeries = true;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // No period bars exist yet, so the next chart pass
                                                    // builds them from _AllDatas.
                                                    _NeedToResetAllDatasForPeriodMode = true;
                                                    _NeedToUpdateUISeries = true;
                                                }
                                            });
                                            #endregion
                                        }
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        WriteLog($"KeepGettingData(): Exception {ex}", isException: true);
                    }
                }
            });
        }
        #endregion

        #region 時間切換的Data歷史記錄
        //需要執行緒等待的Keep讀取
        private void KeepUpdatingTheChart(int msDelay = 1000)
        {
            // Runs the chart loop. Every msDelay milliseconds it checks _NeedToUpdateUISeries on
            // the UI thread. It then shifts the view to follow new bars, redraws in place, or only
            // moves the last-price line when the view is away from the right edge.
            Task.Factory.StartNew(() =>
            {
                while (_IsKeepUpdatingTheChart)
                {
                    try
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // The view counts as following the data when its right edge is at or
                            // past the last bar index. For example, with 500 bars a Max of 499 or
                            // more follows.
                            if (_NeedToUpdateUISeries)
                            {
                                #region 自訂顯示
                                //計算目前是否滿足
                                if (Convert.ToInt32(_XAxisVisibleRange.Max) + 1 >= _TempDatas.Count)
                                {
                                    //增量顯示模式(時間軸進位的地方)
                                    int dataChunkCount = (int)Math.Ceiling(_AllDatas.Count / (Convert.ToDouble(_PeriodMode) / 60));
                                    // dataChunkCount is the number of period bars the one-minute
                                    // list fills, rounded up. For example, 1001 one-minute bars at
                                    // a period value of 300 give ceil(200.2) = 201, one more than
                                    // a stored 200, so the view moves by one bar.
                                    int newDataCount = _TempDatas.Count;

                                    // Move the range.
                                    if (dataChunkCount > _LastUpdatedDataIndex)
                                    {
                                        //增加是
                                        int increment = dataChunkCount - _LastUpdatedDataIndex;
                                        // Storing the new count makes each chunk move the view
                                        // only once.
                                        _LastUpdatedDataIndex = dataChunkCount;

                                        //取出畫面上的Index X
                                        int newMin = Convert.ToInt32(_XAxisVisibleRange.Min);
                                        switch (_ShowDayMode)
                                        {
                                            // With no day mode, both edges move right by the
                                            // increment, so the window keeps its width.
                                            case ShowDayModeEnum.None:
                                                //當有新的資訊進來Index會進行正向的位移
                                                XAxisVisibleRange = new IndexRange(newMin + increment, Convert.ToInt32(_XAxisVisibleRange.Max) + increment);
                                                break;
                                            case ShowDayModeEnum.ShowOneDay:
                                                // In one-day mode the left edge stays on the day
                                                // start. The right edge grows to the last bar until
                                                // the span reaches the minimum zoom, then advances
                                                // by the increment.
                                                if (newDataCount - 1 - newMin < MinimalZoomConstrain)
                                                { XAxisVisibleRange = new IndexRange(newMin, newDataCount - 1); }
                                                else
                                                {
                                                    //直接進行增量計算
                                                    XAxisVisibleRange = new IndexRange(newMin, Convert.ToInt32(_XAxisVisibleRange.Max) + increment);
                                                }
                                                break;
                                            default:
                                                // Other day modes keep the left edge on the day
                                                // start and extend only the right edge.
                                                XAxisVisibleRange = new IndexRange(newMin, Convert.ToInt32(_XAxisVisibleRange.Max) + increment);
                                                break;
                                        }
                                        //當前索引位置
                                        if (_CurrentHoverXIndex != int.MaxValue)
                                        {
                                            // int.MaxValue means "follow the latest bar" and must
                                            // not be shifted.
                                            _CurrentHoverXIndex += increment;
                                        }
                                    }
                                    else
                                    {
                                        // No new chunk means the latest bar changed in place, so
                                        // only the drawn series is updated.
                                        UpdateChartWithinTheRange();
                                    }
                                    _NeedToUpdateUISeries = false;
                                }
                                else
                                {
                                    // When scrolled away from the right edge, the view stays where
                                    // it is and only the last-price line moves. The data flags
                                    // stay set until the next range change redraws.
                                    UpdateAnnotationForTheNewestData();
                                }

                                // The hover panel is refreshed after every pass, so its values
                                // match the updated bars.
                                ForceUpdateDataInfo();
                                _NeedToUpdateUISeries = false;
                                #endregion
                            }
                        });

                        //Sleep msDelay 1000
                        SpinWait.SpinUntil(() => false, msDelay);
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"KeepUpdatingTheChart(): Exception {ex}", isException: true);
                    }
                }
            });
        }
        #endregion

        #region UpdateThePeriodList 資料更新推送(大週期判斷唯一方法)
        /// <summary>
        /// 資料更新推送
        /// </summary>
        /// <param name="isSingleData">當找尋配置情況為一分鐘資料時開啟判斷</param>
        /// <param name="periodMode">時間週期模式指數</param>
        /// <param name="tradingInterval">交易時間</param>
        /// <param name="addedIndex">更新的index</param>
        private void UpdateThePeriodList(List<KData> oldPeriodList, List<KData> inputDataList, bool isSingleData, PeriodModeEnum periodMode, List<TradingInterval> tradingInterval, out Tuple<int, int> addedIndex)
        {
            //設定Period週期
            var periodDictionary = GetDataListByPeriod(periodMode, tradingInterval, inputDataList);

            // Merges new bars into a list at one period and reports, through addedIndex, the
            // inclusive index range that changed. With isSingleData true, the first new bar is
            // compared with the list's last bar. The same period time updates that bar, and a
            // later time in the same session appends flat padding plus the bar. A new session pads
            // the old session to its close and the new one from its open, and an older time is
            // dropped. With isSingleData false, the batch is placed in front.
            var periodDataList = new List<KData>();
            //開始對需要進行處理的週期長度
            addedIndex = null;
            foreach (var kvp in periodDictionary)
            {
                //參數=period週期
                if (kvp.Value.Count > 0)
                {
                    // Only the last item in each period is taken and re-stamped with the period
                    // key. With single-tick input this is the tick itself.
                    var lastData = kvp.Value.Last().Clone();
                    lastData.DataDateTime = kvp.Key;
                    periodDataList.Add(lastData);
                }
            }
            // The period enum's integer value is used as the period length in seconds throughout
            // this method.
            var pm = Convert.ToInt32(periodMode);
            // periodDataList must not be empty. GetDataListByPeriod yields one key per input item,
            // so an empty inputDataList would make First() throw.
            var headData = periodDataList.First().Clone();
            var headTradingIntervalIndex = CheckIntervalIndex(tradingInterval, headData.DataDateTime);
            if (oldPeriodList.Count > 0)
            {
                var oldLastData = oldPeriodList.Last();
                var oldLastTradingIntervalIndex = CheckIntervalIndex(tradingInterval, oldLastData.DataDateTime);
                if (isSingleData)
                {
                    // The same interval, and no further from the last bar than that interval's
                    // close, counts as the same session. Anything else takes the cross-session
                    // branch below.
                    if (oldLastTradingIntervalIndex == headTradingIntervalIndex &&
                        (headData.DataDateTime - oldLastData.DataDateTime).TotalSeconds <= GetTheDiffSeconds(tradingInterval, oldLastTradingIntervalIndex, false, true, oldLastData.DataDateTime))
                    {
                        // Equal period times mean the tick belongs to the last bar: high and low
                        // widen, the close moves and the volumes add up. Example: a bar with a
                        // high of 12 and a tick at 12.5 end with a high and close of 12.5.
                        if (headData.DataDateTime == oldLastData.DataDateTime)
                        {
                            if (headData.High > oldLastData.High)
                            {
                                oldLastData.High = headData.High;
                            }
                            if (headData.Low < oldLastData.Low)
                            {
                                oldLastData.Low = headData.Low;
                            }
                            oldLastData.Close = headData.Close;
                            oldLastData.Volume += headData.Volume;

                            addedIndex = new Tuple<int, int>(oldPeriodList.Count - 1, oldPeriodList.Count - 1);
                        }
                        else
                        {
                            var diffSec = (headData.DataDateTime - oldLastData.DataDateTime).TotalSeconds;
                            var sec = (int)Math.Ceiling(diffSec); //差異秒數
                            if (sec > 0)
                            {
                                //正常時間進法
                                int diffCount = sec / pm - 1;
                                // Example: with a period value of 60, a last bar at 10:04 and a
                                // new bar at 10:07 give 180 / 60 - 1 = 2 copies of the last bar,
                                // at 10:05 and 10:06 with zero volume, followed by the new bar.
                                // addedIndex spans all three.
                                var totalDataList = new List<KData>();
                                for (int i = 1; i <= diffCount; i++)
                                {
                                    var newData = oldLastData.Clone();
                                    newData.DataDateTime = oldLastData.DataDateTime.AddSeconds(i * pm);
                                    newData.Volume = 0;
                                    totalDataList.Add(newData);
                                }
                                totalDataList.Add(headData);
                                oldPeriodList.AddRange(totalDataList);
                                addedIndex = new Tuple<int, int>(oldPeriodList.Count - totalDataList.Count, oldPeriodList.Count - 1);
                            }
                            else
                            {
                                // A tick whose period key is at or before the last bar is dropped
                                // and addedIndex stays null. Callers must treat null as "nothing
                                // to redraw".
                                WriteLog($"UpdateThePeriodList(): Got invalid data that is older than the last one. Symbol: [{_SubscribedSymbol}] Period: [{periodMode}] Time: [{inputDataList.First().DataDateTime.ToString("yyyy/MM/dd HH:mm:ss")}]", isException: false);
                                return;
                            }
                        }
                    }
                    else
                    {
                        // The new tick falls in a different trading interval or session from the last bar.
                        // The old interval is first padded with flat bars up to its close time.
                        var specialDiffSec = GetTheDiffSeconds(tradingInterval, oldLastTradingIntervalIndex, false, true, oldLastData.DataDateTime);
                        // Example with a period value of 300: a last bar at 11:20 and a close at
                        // 11:30 give 600 seconds and a diffCount of 1, so the loop adds 11:25 and
                        // 11:30. 600 is a multiple of 300, so no extra close bar follows.
                        int diffCount = specialDiffSec / pm - 1;

                        var totalDataList = new List<KData>();
                        // This loop runs diffCount+1 times, so padding reaches the last whole
                        // period before close. When the close is not on a period boundary, the
                        // next block adds one extra bar exactly at close.
                        for (int i = 1; i <= diffCount + 1; i++)
                        {
                            var newData = oldLastData.Clone();
                            newData.DataDateTime = oldLastData.DataDateTime.AddSeconds(i * pm);
                            newData.Volume = 0;
                            totalDataList.Add(newData);
                        }
                        if (specialDiffSec % pm != 0)
                        {
                            var newData = oldLastData.Clone();
                            newData.DataDateTime = oldLastData.DataDateTime.AddSeconds(specialDiffSec);
                            newData.Volume = 0;
                            totalDataList.Add(newData);
                        }


                        // Intervals are treated as a ring, so the interval after the last one
                        // wraps to index 0. That wrap is how the code recognises a new trading
                        // day.
                        var newIntervalIndex = (oldLastTradingIntervalIndex + 1) % tradingInterval.Count;
                        // This counts seconds from the new interval's open up to the tick. Flat
                        // bars are then placed before the tick so the new session starts filled
                        // from its open.
                        specialDiffSec = GetTheDiffSeconds(tradingInterval, newIntervalIndex, true, false, headData.DataDateTime);
                        // Continuing the example: a new session opening at 13:30 and a tick keyed
                        // 13:45 give 900 seconds and a diffCount of 2.
                        diffCount = specialDiffSec / pm - 1;

                        if (specialDiffSec % pm != 0)
                        {
                            diffCount++;
                        }

                        // periodsElapsed*pm is the elapsed time rounded up to whole periods. startTime is
                        // the open shifted forward by that rounding, so the back-filled bars land
                        // on the same period grid as the tick.
                        var periodsElapsed = (int)Math.Ceiling(specialDiffSec / (double)pm);

                        // With 900 seconds and a period value of 300, periodsElapsed is 3 and
                        // startTime is 13:45 itself, so the fillers land at 13:35 and 13:40 before
                        // the 13:45 bar.
                        var startTime = headData.DataDateTime.AddSeconds(-1 * specialDiffSec + periodsElapsed * pm);
                        // At the start of a new day (interval 0), the filler bars use the
                        // reference price instead of the previous session's bar, because the
                        // previous close belongs to another day.
                        if (newIntervalIndex == 0)
                        {
                            WriteLog($"UpdateThePeriodList(): Current Interval Index is 0. Using the reference value: [{_ReferenceValue}]", isException: false);
                            for (int i = -1 * diffCount; i < 0; i++)
                            {
                                var newData = new KData()
                                {
                                    DataDateTime = startTime.AddSeconds(i * pm),
                                    Open = _ReferenceValue,
                                    High = _ReferenceValue,
                                    Low = _ReferenceValue,
                                    Close = _ReferenceValue,
                                    Volume = 0
                                };
                                totalDataList.Add(newData);
                            }
                        }
                        else
                        {
                            WriteLog($"UpdateThePeriodList(): Current Interval Index is [{newIntervalIndex}]. Using last data Open: [{oldLastData.Open}] High: [{oldLastData.High }] Low: [{oldLastData.Low}] Close: [{oldLastData.Close}]", isException: false);
                            for (int i = -1 * diffCount; i < 0; i++)
                            {
                                var newData = new KData()
                                {
                                    DataDateTime = startTime.AddSeconds(i * pm),
                                    Open = oldLastData.Open,
                                    High = oldLastData.High,
                                    Low = oldLastData.Low,
                                    Close = oldLastData.Close,
                                    Volume = 0
                                };
                                totalDataList.Add(newData);
                            }
                        }

                        totalDataList.Add(headData);
                        oldPeriodList.AddRange(totalDataList);
                        addedIndex = new Tuple<int, int>(oldPeriodList.Count - totalDataList.Count, oldPeriodList.Count - 1);
                    }
                }
                else
                {
                    // When isSingleData is false, the whole batch is prepended in front of the
                    // existing list. The batch is assumed to be older than everything already
                    // stored.
                    oldPeriodList.InsertRange(0, periodDataList);
                    // addedIndex then covers the whole block inserted at the front.
                    addedIndex = new Tuple<int, int>(0, periodDataList.Count - 1);
                }
            }
            else
            {
                // An empty list with isSingleData false adds nothing and leaves addedIndex null.
                if (isSingleData)
                {
                    // First bar ever, with no history: the session is back-filled from its open up
                    // to this tick, using the reference price.
                    var specialDiffSec = GetTheDiffSeconds(tradingInterval, headTradingIntervalIndex, true, false, headData.DataDateTime);
                    // Example with a period value of 60: an interval opening at 08:45 and a first
                    // bar keyed 08:48 give 180 seconds, a diffCount of 2, a periodsElapsed of 3
                    // and a startTime of 08:48. Fillers therefore occupy 08:46 and 08:47 before
                    // it.
                    var diffCount = specialDiffSec / pm - 1;
                    if (specialDiffSec % pm != 0)
                    {
                        diffCount++;
                    }
                    int periodsElapsed = (int)Math.Ceiling(specialDiffSec / (double)pm);
                    var startTime = headData.DataDateTime.AddSeconds(-1 * specialDiffSec + periodsElapsed * pm);
                    var totalDataList = new List<KData>();

                    // double.MinValue is the marker for "no reference price received". It is
                    // switched to NaN here so that filler bars carry no drawable price instead of
                    // an extreme value.
                    if (_ReferenceValue == double.MinValue)
                    {
                        WriteLog($"UpdateThePeriodList():  ReferenceValue is not set using NaN");
                        _ReferenceValue = double.NaN;
                    }
                    else
                    {
                        WriteLog($"UpdateThePeriodList():  oldPeriodList.Count = 0, Using ReferenceValue: {_ReferenceValue}");
                    }

                    //使用第一筆資料
                    for (int i = -1 * diffCount; i < 0; i++)
                    {
                        var newData = new KData()
                        {
                            DataDateTime = startTime.AddSeconds(i * pm),
                            Open = _ReferenceValue,
                            High = _ReferenceValue,
                            Low = _ReferenceValue,
                            Close = _ReferenceValue,
                            Volume = 0
                        };
                        totalDataList.Add(newData);
                    }
                    totalDataList.Add(headData);
                    oldPeriodList.AddRange(totalDataList);
                    addedIndex = new Tuple<int, int>(oldPeriodList.Count - totalDataList.Count, oldPeriodList.Count - 1);
                }
            }
        }
        #endregion

        #region MakeKDataByKeyValuePair 做一個K棒
        /// <summary>
        /// Collapses the one-minute bars grouped under one period key into a single bar stamped
        /// with that key, summing their volumes.
        /// </summary>
        private KData MakeKDataByKeyValuePair(KeyValuePair<DateTime, List<KData>> inputkvp)
        {
            KData vk = null;
            if (inputkvp.Value.Count > 0)
            {
                vk = new KData();
                for (int i = 0; i < inputkvp.Value.Count; i++)
                {
                    var tempKData = inputkvp.Value[i];
                    vk.Volume += tempKData.Volume;
                    // The period bar takes its open from the first item and its close from the
                    // last item, and spans the extreme high and low. An empty group gives null.
                    if (i == 0)
                    {
                        vk.DataDateTime = inputkvp.Key;
                        vk.Open = tempKData.Open;
                        vk.High = tempKData.High;
                        vk.Low = tempKData.Low;
                    }
                    if (i == inputkvp.Value.Count - 1)
                    {
                        vk.Close = tempKData.Close;
                    }

                    //角力最低點
                    if (tempKData.Low < vk.Low)
                        vk.Low = tempKData.Low;
                    //角力最高點
                    if (tempKData.High > vk.High)
                        vk.High = tempKData.High;
                }
            }
            return vk;
        }
        #endregion

        #region GetTheDiffSeconds 日期差異秒數
        /// <summary>
        /// Returns the seconds from dateTime to the interval's close when isCloseTime is true, and
        /// that flag wins. When only isOpenTime is true, it returns the seconds from the interval's
        /// open to dateTime, and with neither flag it throws. Open and close are HHmm strings
        /// placed on dateTime's calendar date. Example: a close of 1345 and a time of 13:40:30 give
        /// 270 seconds.
        /// </summary>
        private int GetTheDiffSeconds(List<TradingInterval> tradingIntervals, int indexOfInterval, bool isOpenTime, bool isCloseTime, DateTime dateTime)
        {
            int returnValue;
            if (isCloseTime)
            {
                var endTime = tradingIntervals[indexOfInterval].CloseTime;
                int currentTime = Convert.ToInt32(dateTime.ToString("HHmm"));
                DateTime checkDateTime;
                // In a cross-day interval, a time after the close hour (HHmm) is on the evening
                // side, so the close falls on the next calendar day.
                if (tradingIntervals[indexOfInterval].IsCrossDay && currentTime > Convert.ToInt32(endTime))
                {
                    // Example: for an interval from 1500 to 0500, a time of 23:10 is after 0500,
                    // so the close is taken as 05:00 on the next day, 5 hours 50 minutes ahead.
                    checkDateTime = DateTime.Parse($"{dateTime.ToString("yyyy/MM/dd")} {endTime.Substring(0, 2)}:{endTime.Substring(2, 2)}").AddDays(1);
                }
                else
                {
                    checkDateTime = DateTime.Parse($"{dateTime.ToString("yyyy/MM/dd")} {endTime.Substring(0, 2)}:{endTime.Substring(2, 2)}");
                }
                returnValue = (int)checkDateTime.Subtract(dateTime).TotalSeconds;
            }
            else if (isOpenTime)
            {
                var startTime = tradingIntervals[indexOfInterval].OpenTime;
                int currentTime = Convert.ToInt32(dateTime.ToString("HHmm"));
                DateTime checkDateTime;
                // Mirror of the close case: in a cross-day interval, a time before the open hour
                // is past midnight, so the open was on the previous calendar day.
                if (tradingIntervals[indexOfInterval].IsCrossDay && Convert.ToInt32(startTime) > currentTime) // 07:45 17:20
                {
                    // Example: for an interval from 1500 to 0500, a time of 02:00 is before 1500,
                    // so the open is taken as 15:00 on the previous day, 11 hours earlier.
                    checkDateTime = DateTime.Parse($"{dateTime.ToString("yyyy/MM/dd")} {startTime.Substring(0, 2)}:{startTime.Substring(2, 2)}").AddDays(-1);
                }
                else
                {
                    checkDateTime = DateTime.Parse($"{dateTime.ToString("yyyy/MM/dd")} {startTime.Substring(0, 2)}:{startTime.Substring(2, 2)}");
                }
                returnValue = (int)dateTime.Subtract(checkDateTime).TotalSeconds;
            }
            else
            { throw new Exception("It is not implemented !"); }
            return returnValue;
        }
        #endregion
        #region 強制更新Data資料資訊
        /// <summary>
        /// 強制更新資訊
        /// </summary>
        private void ForceUpdateDataInfo()
        {
            var tempValue = CurrentHoverXIndex;
            // Setting -1 and then back again bypasses the "unchanged" check in the setter, so the
            // current index is queued for a hover refresh.
            CurrentHoverXIndex = -1;
            CurrentHoverXIndex = tempValue;
        }
        #endregion
        #region UpdateChartWithinTheRange
        /// <summary>
        /// Applies pending data work. It rebuilds _TempDatas and the day starts from _AllDatas when
        /// asked, then either rebuilds both drawn series from _TempDatas or replays the queued
        /// index ranges onto them. It does nothing while _AllDatas is empty, and it logs any
        /// exception. Range changes, series-type changes and the chart loop all reach it.
        /// </summary>
        private void UpdateChartWithinTheRange()
        {
            try
            {
                if (_AllDatas.Count > 0)
                {
                    if (_NeedToResetAllDatasForPeriodMode)
                    {
                        _NeedToResetAllDatasForPeriodMode = false;
                        // A new _TempDatas always needs fresh series, because the drawn points no
                        // longer match its indices.
                        _NeedToResetDataSeries = true;

                        #region 週期K棒
                        // At a 1-minute period the bars are copied one to one. Clones keep edits
                        // to _TempDatas from touching _AllDatas.
                        if (_PeriodMode == PeriodModeEnum.OneMinute)
                        {
                            // _TempDatas is only appended to here. It relies on the list being
                            // empty at this point, as the PeriodMode setter and the symbol switch
                            // leave it.
                            for (int i = 0; i < _AllDatas.Count; i++)
                            {
                                _TempDatas.Add(_AllDatas[i].Clone());
                            }
                        }
                        else
                        {
                            // Other periods group the one-minute bars by period end time and
                            // collapse each group into one bar.
                            foreach (var kvp in GetDataListByPeriod(_PeriodMode, _TradingInterval, _AllDatas))
                            {
                                var newData = MakeKDataByKeyValuePair(kvp);
                                if (newData != null)
                                { _TempDatas.Add(newData); }
                            }
                        }
                        #endregion
                        #region 找出當日交易開始的Index
                        _DayIndexList = new List<int>(); ;
                        int lastTimeIntervalIndex = int.MaxValue;
                        // lastTimeIntervalIndex starts at int.MaxValue, so bar 0 is always
                        // recorded as a day start. That also keeps the _TempDatas[i - 1] lookup
                        // from running at i = 0.
                        for (int i = 0; i < _TempDatas.Count; i++)
                        {
                            //判斷是否為時間去判斷的交易開市初始
                            int x = CheckIntervalIndex(_TradingInterval, _TempDatas[i].DataDateTime);
                            // A drop in the interval index, or a jump past the previous bar's
                            // interval close within the same index, marks a new trading day. The
                            // bar at that point is recorded as the day's first index.
                            if (lastTimeIntervalIndex > x ||
                                (lastTimeIntervalIndex == x && (_TempDatas[i].DataDateTime - _TempDatas[i - 1].DataDateTime).TotalSeconds > GetTheDiffSeconds(_TradingInterval, x, false, true, _TempDatas[i - 1].DataDateTime)))
                            {
                                _DayIndexList.Add(i);
                            }
                            lastTimeIntervalIndex = x;
                        }
                        if (_NeedToFitTheChart)
                        {
                            _NeedToFitTheChart = false;
                            // Runs when an empty history reply left the flag set, and resets the
                            // view to cover every bar.
                            FitTheChart();
                        }
                        #endregion
                    }

                    // A full series rebuild is needed after a period change or a series-type swap,
                    // because the new renderable has no data.
                    if (_NeedToResetDataSeries)
                    {//建立新的DataSeries
                        _NeedToResetDataSeries = false;
                        // The price series is named after the symbol. Both series get one point
                        // per bar of _TempDatas, so series indices and list indices stay equal.
                        var ohlcSeries = new OhlcDataSeries<DateTime, double>()
                        {
                            SeriesName = _SubscribedSymbol
                        };
                        var volumePrices = new XyDataSeries<DateTime, double>()
                        {
                            SeriesName = "Volume"
                        };
                        for (int i = 0; i < _TempDatas.Count; i++)
                        {
                            var data = _TempDatas[i];
                            ohlcSeries.Append(data.DataDateTime, data.Open, data.High, data.Low, data.Close);
                            volumePrices.Append(data.DataDateTime, data.Volume);
                        }
                        // Assigning to slot 0 of each pane replaces whatever data was there,
                        // including the empty renderable that ChangeSeriesType installs.
                        _MultiPaneViewModel.PaneViewModels[0].SeriesForShowing[0].DataSeries = ohlcSeries;
                        _MultiPaneViewModel.PaneViewModels[1].SeriesForShowing[0].DataSeries = volumePrices;
                        UpdateAnnotationForTheNewestData();
                    }
                    else if (_NeedToUpdateDataSeries)
                    {
                        //最新資料
                        _NeedToUpdateDataSeries = false;

                        while (_IndexRangeNeedToBeUpdated.TryDequeue(out Tuple<int, int> indexRangeNeedToBeUpdated))
                        {
                            //原始K棒 + Volume
                            var seriesX = _MultiPaneViewModel.PaneViewModels[0].SeriesForShowing[0].DataSeries as OhlcDataSeries<DateTime, double>;
                            // The casts expect the series built by the rebuild branch above, and
                            // the replay needs at least one drawn point for Last() to work.
                            var seriesY = _MultiPaneViewModel.PaneViewModels[1].SeriesForShowing[0].DataSeries as XyDataSeries<DateTime, double>;
                            for (int i = indexRangeNeedToBeUpdated.Item1; i <= indexRangeNeedToBeUpdated.Item2; i++)
                            {
                                var tempData = _TempDatas[i];
                                // Ranges are replayed against the drawn series. A bar with the
                                // same time as the last point updates it in place, a newer bar is
                                // appended, and older times are ignored.
                                if (tempData.DataDateTime == seriesX.XValues.Last())
                                {//相同的Update 最後一根資訊
                                    #region update最後一根(Update Candle and Volume)
                                    seriesX.Update(tempData.DataDateTime, tempData.Open, tempData.High, tempData.Low, tempData.Close);
                                    seriesY.Update(tempData.DataDateTime, tempData.Volume);
                                    #endregion
                                }
                                else if (tempData.DataDateTime > seriesX.XValues.Last())
                                {//正常第一筆資料時間差一些
                                    // The interval of the series' previous last point is read
                                    // before the append changes what Last() returns.
                                    var oldIntervalIndex = CheckIntervalIndex(_TradingInterval, seriesX.XValues.Last());

                                    #region 更新新的Candle和Volume K棒資訊
                                    seriesX.Append(tempData.DataDateTime, tempData.Open, tempData.High, tempData.Low, tempData.Close);
                                    seriesY.Append(tempData.DataDateTime, tempData.Volume);
                                    #endregion

                                    #region 補充新開始的時間差
                                    var currentIntervalIndex = CheckIntervalIndex(_TradingInterval, tempData.DataDateTime);

                                    // Same day-boundary rule, applied incrementally: when a live
                                    // bar moves to a lower interval index than the series' last
                                    // bar, or past that bar's interval close within the same
                                    // index, its position becomes a new day start.
                                    var oldLastTime = seriesX.XValues[seriesX.XValues.Count - 2];
                                    // After the append, Count - 2 is the previous last point, and
                                    // Count - 1 is the new bar's index, which is recorded as a day
                                    // start.
                                    if (oldIntervalIndex > currentIntervalIndex ||
                                        (oldIntervalIndex == currentIntervalIndex && (tempData.DataDateTime - oldLastTime).TotalSeconds > GetTheDiffSeconds(_TradingInterval, oldIntervalIndex, false, true, oldLastTime)))
                                    {
                                        _DayIndexList.Add(seriesX.XValues.Count - 1);
                                    }
                                    #endregion
                                }
                            }
                        }
                        // The last-price line moves only after all ranges have been replayed.
                        UpdateAnnotationForTheNewestData();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"UpdateChartWithinTheRange(): Exception {ex}", isException: true);
            }
        }
        #endregion

        #region 調整視線
        /// <summary>
        /// Resets the view to every bar. SetGoodRange still applies the minimum zoom and the 10%
        /// right margin.
        /// </summary>
        private void FitTheChart()
        {
            XAxisVisibleRange = new IndexRange(0, _TempDatas.Count - 1);
        }
        #endregion

        #region UpdateAnnotationForTheNewestData
        private void UpdateAnnotationForTheNewestData()
        {
            if (_TempDatas.Count > 0)
            {
                // In price-bar modes, the palette's stroke colour for the last index is used, so
                // the line matches the latest bar's direction. Other modes use the fixed blue.
                if (SeriesType == SeriesTypeEnum.OHLC || SeriesType == SeriesTypeEnum.Candlestick)
                {
                    (AnnotaionSet[0] as HorizontalLineAnnotationInCandlestickChart).Stroke = _MainColorPalette.OverrideStrokeColor(null, _TempDatas.Count - 1, null);
                }
                else
                {
                    (AnnotaionSet[0] as HorizontalLineAnnotationInCandlestickChart).Stroke = _BlueStorke;
                }
                // The marker line sits at the latest close and takes that bar's colour in
                // price-bar modes.
                AnnotaionSet[0].Y1 = _TempDatas.Last().Close;
            }
        }
        #endregion

        #region OnMinKData
        /// <summary>
        /// Handles a history reply, accepting only replies that match a pending request. A
        /// background task reads itemCount one-minute bars from the service and keeps those inside
        /// trading intervals. It appends them to _AllDatas, sorts the list and cancels the history
        /// subscription. Then, on the UI thread, it switches to the one-minute period and sets the
        /// first view.
        /// </summary>
        private void OnMinKData(string symbolName, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            //檢查歷史資料是否整片段都有拿到
            if (!SubscriptionCheck(symbolName, startTime, endTime))
            {
                //SubscriptionCheck回來不符合的話會直接Retrun
                return;
            }
            //彙整得到的數據再一口氣放到圖上（百分比技能）
            WriteLog($"OnMinKData(): Symbol:[{symbolName}], StartTime:[{startTime}], EndTime:[{endTime}], ItemCount:[{itemCount}]", isException: false);
            Task.Factory.StartNew(() =>
            {
                try
                {
                    for (int i = 0; i < itemCount; i++)
                    {//數量開取
                        var newKData = new KData();
                        // Items are fetched one at a time by index within the reply's start and
                        // end values.
                        KDataBase kData = _QuoteService.GetMinKData(symbolName, startTime, endTime, i, "");
                        if (!(kData == null))
                        {
                            #region 日期時間轉換
                            DateTime localTime;
                            if (!GlobalFunction.GetLocalTime(kData.Date, kData.Time, out localTime))
                            {
                                WriteLog($"OnMinKData() time error!! Date:{kData.Date}, Time:{kData.Time}", isException: false);
                                continue;
                            }
                            #endregion
                            #region 時間檢查
                            // Bars outside every trading interval are skipped.
                            if (!CheckIsInTheTradingInterval(_TradingInterval, localTime)) { continue; }
                            #endregion
                            #region 取得成交價格
                            // A bar with any missing price is kept with all four prices at 0
                            // rather than dropped, so the minute still takes a slot.
                            if (kData.Open == long.MinValue || kData.High == long.MinValue || kData.Low == long.MinValue || kData.Close == long.MinValue)
                            {
                                newKData.Open = 0;
                                newKData.High = 0;
                                newKData.Low = 0;
                                newKData.Close = 0;
                                WriteLog($"OnMinKData(): Get invalid Data Symbol: [{symbolName}] Time: [{localTime.ToString("yyyy/MM/dd HH:mm:ss")}] Open: [{kData.Open}] High: [{kData.High}] Low: [{kData.Low}] Close: [{kData.Close}] Set all these four value to 0", isException: false);

                            }
                            else
                            {//有正常取得Kdata的資料開低收高成交量
                                // Prices are scaled down by 1e10, the same scaling used for live
                                // ticks.
                                newKData.Open = Convert.ToDouble(kData.Open / 1e10);
                                newKData.High = Convert.ToDouble(kData.High / 1e10);
                                newKData.Low = Convert.ToDouble(kData.Low / 1e10);
                                newKData.Close = Convert.ToDouble(kData.Close / 1e10);
                            }
                            #endregion
                            //下方定義時間年月日時分秒 開低最高最小 交易量
                            newKData.DataDateTime = localTime;
                            newKData.Volume = kData.Volume;
                            // Bars are appended in the service's order, and the sort after the
                            // loop restores time order.
                            _AllDatas.Add(newKData);
                            //從第一筆到最後一筆完成的Log檢查時間刷新
                            if (_AllDatas.Count == 1)
                            {
                                WriteLog($"OnMinKData(): Getting first data Symbol: [{symbolName}] Time: [{newKData.DataDateTime.ToString("yyyyMMdd HH:mm:ss")}] Open: [{newKData.Open}] High: [{newKData.High}] Low: [{newKData.Low}] Close: [{newKData.Close}] Volume: [{newKData.Volume}]", isException: false);
                            }
                            else if (i == itemCount - 1)
                            {
                                WriteLog($"OnMinKData(): Getting last data Symbol: [{symbolName}] Time: [{newKData.DataDateTime.ToString("yyyyMMdd HH:mm:ss")}] Open: [{newKData.Open}] High: [{newKData.High}] Low: [{newKData.Low}] Close: [{newKData.Close}] Volume: [{newKData.Volume}]", isException: false);
                            }
                            #region 最後一筆資料
                            // The service marks the final item. Reading stops there even if
                            // itemCount is larger.
                            if (kData.IsLast)
                            { break; }
                            #endregion
                        }
                        else
                        { WriteLog("OnMinKData() kDataBase is null", isException: false); }
                    }
                    // Items are sorted by time after loading. All later merging assumes _AllDatas
                    // is in ascending time order.
                    _AllDatas.Sort((x, y) => x.DataDateTime.CompareTo(y.DataDateTime));
                    // The history subscription is cancelled once the reply is read. This also
                    // removes it from the backup list, so UnsubAll skips it.
                    UnsubHistoryMinKList(symbolName, startTime, endTime);
                    if (_AllDatas.Count > 0)
                    {
                        // This block reads MainSciChartGroup's width, so the view must have
                        // assigned MainSciChartGroup by then. Otherwise the access throws, the
                        // catch logs it, and the finally block still lowers the mask.
                        Application.Current.Dispatcher.Invoke(() =>
                        {

                            #region WPF進行顯示
                            #region 該如何開啟畫面
                            if (_IsFisrtHistory)
                            {
                                _IsFisrtHistory = false;
                                IsMasked = false;
                            }
                            // History is always shown at the 1-minute period first. The backing
                            // field is set directly so the PeriodMode setter's rescaling is
                            // skipped.
                            _PeriodMode = PeriodModeEnum.OneMinute;
                            RaisePropertyChanged("PeriodMode");
                            // The flag makes the range assignment below rebuild _TempDatas and
                            // both series from the fresh _AllDatas.
                            _NeedToResetAllDatasForPeriodMode = true;
                            // The number of bars shown follows the chart width at 0.2 bars per
                            // pixel. For example, 1000 px gives 200 bars, placed 90% before the
                            // end and 10% after it.
                            int displaydays = Convert.ToInt32((int)MainSciChartGroup.ActualWidth * _DataCountPerPixel);
                            // When the history is no longer than the computed width, the view
                            // shows all of it plus a 10% margin. For example, 120 bars give 0 to
                            // 132.
                            if (displaydays < _AllDatas.Count)
                                XAxisVisibleRange = new IndexRange(_AllDatas.Count - Convert.ToInt32(displaydays * 0.9),
                                                                                        _AllDatas.Count + Convert.ToInt32(displaydays * 0.1));
                            else
                                XAxisVisibleRange = new IndexRange(0, Convert.ToInt32(_AllDatas.Count * 1.1));
                            #endregion
                            #endregion
                        });

                        #region 資料Update呼叫Kdata
                        // The follow-the-latest baseline starts at the current chunk count, so
                        // only ticks arriving later move the view.
                        _LastUpdatedDataIndex = (int)Math.Ceiling(_AllDatas.Count / (Convert.ToDouble(_PeriodMode) / 60));
                        #endregion
                    }
                    else
                    {
                        // An empty reply still sets the one-minute period and asks for a
                        // fit-to-data view at the next rebuild.
                        _NeedToFitTheChart = true;
                        _PeriodMode = PeriodModeEnum.OneMinute;
                        RaisePropertyChanged("PeriodMode");
                        WriteLog($"OnDayKData() _AllDatas.Count == 0 Got no valid data ", isException: false);
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"OnMinKData(): Exception {ex}", isException: true);
                }
                finally
                {//整理資料完成
                    // The mask and progress bar are always cleared, so a failed load still
                    // releases the live-tick loop waiting on the progress bar.
                    IsMasked = false;
                    IsShowProgressBar = false;
                }
            });
        }
        #endregion

        #region 確實資料有進來
        ///<summary>
        ///檢查歷史資料請求是否得到任何資料
        /// </summary>
        private bool SubscriptionCheck(string symbol, int startTime, int endTime)
        {//紀錄資料
            // Accepts a reply only if it matches a pending request exactly on symbol, start and
            // end, and removes that one entry, so each request is accepted once. Unmatched or
            // repeated replies return false, and OnMinKData ignores them.
            for (int i = 0; i < _HistoryList.Count; i++)
            {
                var currentSubscribedHistory = _HistoryList[i];
                if (symbol == currentSubscribedHistory.FullSymbol && startTime == currentSubscribedHistory.StartTime && endTime == currentSubscribedHistory.EndTime)
                {//資料進來後移除該項目
                    _HistoryList.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }
        #region MakeXYDataSeries
        private XyDataSeries<DateTime, double> MakeXYDataSeries(List<KData> dataList)
        {
            // Builds a close-only series with one point per bar, in list order.
            var tempDataSeries = new XyDataSeries<DateTime, double>();

            for (int i = 0; i < dataList.Count; i++)
            {
                tempDataSeries.Append(dataList[i].DataDateTime, dataList[i].Close);
            }
            return tempDataSeries;
        }
        #endregion

        #region MakeOhlcDataSeries
        private OhlcDataSeries<DateTime, double> MakeOhlcDataSeries(List<KData> dataList)
        {
            // Builds an OHLC series from the bars in list order.
            var tempDataSeries = new OhlcDataSeries<DateTime, double>();

            for (int i = 0; i < dataList.Count; i++)
            {
                tempDataSeries.Append(dataList[i].DataDateTime, dataList[i].Open, dataList[i].High, dataList[i].Low, dataList[i].Close);
            }
            return tempDataSeries;
        }
        #endregion
        #endregion
        /// <summary>
        /// Switches the chart to a symbol chosen from outside. Intervals and tick size are set
        /// first. If a symbol was already running, its subscriptions, queued work, modes and bar
        /// lists are cleared before the new subscriptions start. Unlike InitializeFromTheSetting,
        /// it does not check for an empty symbol. Exceptions are logged.
        /// </summary>
        internal void InitializeFromTheOutside(string symbol)
        {
            try
            {
                WriteLog("InitializeFromTheOutside(): Initializing", isException: false);
                _TradingInterval = GetTradingInterval(symbol);
                TickSize = GetActualTickSize(symbol);
                (_MultiPaneViewModel.PaneViewModels[0].YAxes[0].LabelProvider as YAxisLabelProviderRaw).SetFloatDigits(_TickSize);

                // When switching symbols, old subscriptions and all queued work are dropped first.
                // _IsInitialized is cleared during the switch so the data loop stays blocked.
                if (_IsInitialized)
                {
                    UnsubAll();
                    _IsInitialized = false;
                    while (_QueueForOnQuoteData.TryDequeue(out Tuple<string, QuoteData> result)) ;
                    while (_PointDataIndexQueue.TryDequeue(out int result2)) ;
                    while (_IndexRangeNeedToBeUpdated.TryDequeue(out Tuple<int, int> result3)) ;
                    // The progress bar field is set without notification. The subscription calls
                    // below raise it again with notification.
                    _IsShowProgressBar = false;
                    // Both modes return to None through their fields. Only ShowDayMode is
                    // announced here, and PeriodMode is announced when the next history reply sets
                    // it.
                    _PeriodMode = PeriodModeEnum.None;
                    _ShowDayMode = ShowDayModeEnum.None;
                    RaisePropertyChanged("ShowDayMode");

                    // The lists are cleared on the UI thread, where the chart code reads them.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        _AllDatas.Clear();
                        _TempDatas.Clear();
                        _DayIndexList.Clear();
                    });
                }
                // The new symbol's first tick is taken at its own trade quantity.
                _LastTotalVolume = long.MinValue;
                SubRealTimeMatchList(new List<string> { symbol });
                // SubHistoryMinKList also stores the symbol in _SubscribedSymbol, which the tick
                // loop uses to filter quotes.
                SubHistoryMinKList(new List<string> { symbol });

                //訂閱成功
                _IsInitialized = true;
            }
            catch (Exception ex)
            {
                WriteLog($"InitializeFromTheOutside(): Exception {ex}", isException: true);
            }
        }

        #region GetTickSize(判斷Windows下方金融商品資訊的小數位數依據最小TickSize)
        /// <summary>
        /// 當TCoreAPI.Util.InstrumentInfo是金融商品回傳的物件內容
        /// </summary>
        public virtual int GetActualTickSize(string symbol)
        {
            // Counts the digits after the decimal point in the instrument's tick size string:
            // "0.25" gives 2 and "1" gives 0. Any failure is logged and rethrown to the caller.
            try
            {
                //定義下方的顯示價格
                TCoreAPI.Util.InstrumentInfo instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(symbol);
                int returnValue;
                if (instrumentInfo.TickSize.Contains("."))
                {
                    //小數點後的位數
                    returnValue = instrumentInfo.TickSize.Split('.')[1].Length;
                }
                else
                {   //沒有小數點的時候預設=0
                    returnValue = 0;
                }

                WriteLog($"GetActualTickSize(): Symbol: [{symbol}] TickSize: [{returnValue}]", isException: false);
                return returnValue;
            }
            catch (Exception ex)
            {
                WriteLog($"GetActualTickSize(): Exception: {ex}", isException: true);
                throw ex;
            }
        }
        #endregion

        #region 有index的匹配表
        private List<TradingInterval> GetTradingInterval(string symbol)
        {
            List<TradingInterval> tradingIntervals = new List<TradingInterval>();
            // The instrument's tradable-time string is split on ';' into entries, and each entry
            // is split on '~' into open and close. An entry without '~' makes the [1] lookup
            // throw.
            string tradableTimeString = TCoreAPI.Util.GetInstrumentInfo(symbol).TradableTime;
            WriteLog($"GetTradingInterval(): Symbol: [{symbol}] TradableTime: [{tradableTimeString}]", isException: false);
            var inputeStrings = tradableTimeString.Split(';');
            for (int i = 0; i < inputeStrings.Length; i++)
            {
                var open = inputeStrings[i].Split('~')[0];
                var close = inputeStrings[i].Split('~')[1];
                // Each TradableTime entry is "open~close" separated by ';'. A fixed date is used
                // only to parse the clock times.
                var x = DateTime.Parse($"2020/06/01 {open}:00").ToLocalTime();
                // DateTime.Parse gives an unspecified kind, which ToLocalTime treats as UTC. The
                // listed times are therefore shifted into the machine's local zone before each
                // interval is built.
                var y = DateTime.Parse($"2020/06/01 {close}:00").ToLocalTime();
                var tempTradeInterval = new TradingInterval(x, y);
                tradingIntervals.Add(tempTradeInterval);
            }
            return tradingIntervals;
        }
        #endregion

        #region 訂閱RealTime資訊
        private void SubRealTimeMatchList(List<String> symbols)
        {
            // Raising the progress bar here holds back live ticks in KeepGettingData until
            // OnMinKData lowers it in its finally block.
            IsShowProgressBar = true;
            foreach (var symbol in symbols)
            {//SUB SYMBOL前會進行RealTime資訊紀錄
                WriteLog($"SubRealTimeMatchList(): {symbol}", isException: false);
                // Each subscribed symbol is remembered so UnsubAll can unsubscribe it later.
                _RealtimeList.Add(new SubscribedHistory()
                {
                    FullSymbol = symbol,
                });
                _QuoteService.SubSymbol(symbol);
            }
        }
        #endregion

        #region 取消訂閱RealTime資料
        private void UnsubRealTimeMatchList(string symbol)
        {
            WriteLog($"UnsubRealTimeMatchList(): {symbol}", isException: false);
            // Only the service subscription is dropped here. UnsubAll clears the _RealtimeList
            // entries.
            _QuoteService.UnSubSymbol(symbol);
        }
        #endregion

        #region 訂閱Historical Data Info
        private void SubHistoryMinKList(List<String> symbols)
        {
            IsShowProgressBar = true;
            foreach (var symbol in symbols)
            {//訂閱歷史資訊
                // Two copies are kept: _HistoryList is consumed when the reply arrives, and the
                // backup lasts until unsubscribe so UnsubAll can cancel it.
                _HistoryList.Add(new SubscribedHistory()
                {
                    FullSymbol = symbol,
                    //開始時間
                    StartTime = _FixedDayCount,
                    EndTime = _FixedDayCount,
                });
                _HistoryList_Backup.Add(new SubscribedHistory()
                {
                    FullSymbol = symbol,
                    StartTime = _FixedDayCount,
                    EndTime = _FixedDayCount,
                });
                // The chart follows the last symbol requested.
                _SubscribedSymbol = symbol;
                WriteLog($"SubHistoryMinKList(): Symbol:[{symbol}] Start:[{_FixedDayCount}] End:[{_FixedDayCount}]", isException: false);
                // The same day count is passed as both start and end. SubscriptionCheck matches
                // replies on these exact values.
                _QuoteService.SubMinK(symbol, _FixedDayCount, _FixedDayCount, "");
            }
        }
        #endregion

        #region 取消訂閱歷史資料
        private void UnsubHistoryMinKList(string symbol, int startTime, int endTime)
        {
            // The request is removed from the backup list first, then cancelled at the service.
            RemoveFromHistory(_HistoryList_Backup, symbol, startTime, endTime);
            _QuoteService.UnSubMinK(symbol, startTime, endTime, "");
        }
        #endregion

        #region History 有成功的話會移除(看看有沒有收到歷史資料來)
        private void RemoveFromHistory(List<SubscribedHistory> historyList, string symbol, int startTime, int endTime)
        {
            // Only the first matching entry is removed, so a duplicate request remains for a later
            // call.
            var tempResult = historyList.Where((p) => (p.FullSymbol == symbol && p.StartTime == startTime && p.EndTime == endTime)).FirstOrDefault();
            if (tempResult != null)
            {
                historyList.Remove(tempResult);
                WriteLog($"RemoveFromHistory(): Remove SubscribedHistory: [{symbol}] ListName: [{"historyList"}] StartTime: [{startTime}] EndTime: [{endTime}]", isException: false);
            }
            else
            {
                WriteLog($"RemoveFromHistory(): Cannot find {symbol}] ListName: [{"historyList"}] StartTime: [{startTime}] EndTime: [{endTime}]", isException: false);
            }
        }
        #endregion

        #region Dispose
        public void Dispose()
        {
            // Handlers are removed first, so no new replies or ticks arrive while the loops shut
            // down.
            _QuoteService.OnMinKData -= OnMinKData;
            _QuoteService.OnQuoteData -= OnQuoteData;

            UnsubAll();

            // The flags are set so that all three waits in KeepGettingData pass, and a null is
            // queued to wake it. The flags are then cleared so that the loops exit.
            this._IsKeepGettingData = true;
            this._IsInitialized = true;
            this._IsShowProgressBar = false;
            _QueueForOnQuoteData.Enqueue(null);

            this._IsKeepGettingData = false;
            this._IsKeepUpdatingTheChart = false;
            this._IsKeepUpdatingPointDataInfo = false;
        }

        /// <summary>
        /// Cancels every outstanding history request and every real-time subscription, then empties
        /// the pending, backup and real-time lists.
        /// </summary>
        private void UnsubAll()
        {
            WriteLog($"UnsubAll(): Start to UnsubAll", isException: false);
            // The lists are copied because UnsubHistoryMinKList removes entries from
            // _HistoryList_Backup while the copy is iterated.
            var tempList = new List<SubscribedHistory>(_HistoryList_Backup);
            for (int i = 0; i < tempList.Count; i++)
            {
                UnsubHistoryMinKList(tempList[i].FullSymbol, tempList[i].StartTime, tempList[i].EndTime);
            }

            _HistoryList.Clear();
            _HistoryList_Backup.Clear();

            tempList = new List<SubscribedHistory>(_RealtimeList);

            for (int i = 0; i < tempList.Count; i++)
            {
                UnsubRealTimeMatchList(tempList[i].FullSymbol);
            }

            _RealtimeList.Clear();
            WriteLog($"UnsubAll(): UnsubAll Completed", isException: false);
        }
        #endregion

        #region 時間跳訊服務的畫面更新
        /// <summary>
        ///獲得Data週期的資料
        /// </summary>
        private Dictionary<DateTime, List<KData>> GetDataListByPeriod(PeriodModeEnum periodMode, List<TradingInterval> tradingIntervals, List<KData> dataList)
        {
            // Groups bars by the end time of the period they fall in, counted from the open of
            // their trading interval. Example with a period value of 300 and an 08:45 open: a bar
            // at 08:47 lies 120 seconds in, which rounds up to 300, so its key is 08:50. A bar
            // exactly at 08:50 also gets 08:50.
            try
            {
                #region 判斷週期時間長度
                var periodModeValue = Convert.ToInt32(periodMode);
                // The input list must be non-empty and its first time must lie inside a trading
                // interval. Otherwise, an index of -1 makes the list access throw, and the
                // exception is logged and rethrown.
                var currentIntervalIndex = CheckIntervalIndex(tradingIntervals, dataList.First().DataDateTime);
                var lastTradingIntervalIndex = currentIntervalIndex;
                string tempStr = tradingIntervals[currentIntervalIndex].OpenTime;
                //找尋區間的開始時間
                DateTime openTime = DateTime.Parse($"{dataList.First().DataDateTime.ToString("yyyy/MM/dd")} {tempStr.Substring(0, 2)}:{tempStr.Substring(2, 2)}");
                var newDic = new Dictionary<DateTime, List<KData>>();

                for (int i = 0; i < dataList.Count; i++)
                {
                    currentIntervalIndex = CheckIntervalIndex(tradingIntervals, dataList[i].DataDateTime);
                    // openTime is recomputed when the interval index changes, or when a bar lies
                    // past the close of the session that openTime belongs to, as when a new day
                    // starts in the same interval.
                    if (currentIntervalIndex != lastTradingIntervalIndex ||
                        dataList[i].DataDateTime > openTime.AddSeconds(tradingIntervals[currentIntervalIndex].DiffInSec))
                    {
                        tempStr = tradingIntervals[currentIntervalIndex].OpenTime;
                        // The open is built from the bar's own date. For a cross-day interval this
                        // gives the open on the bar's calendar day, not necessarily the day the
                        // session began.
                        openTime = DateTime.Parse($"{dataList[i].DataDateTime.ToString("yyyy/MM/dd")} {tempStr.Substring(0, 2)}:{tempStr.Substring(2, 2)}");
                    }
                    #region 切換週期
                    //找出正確的差異秒數
                    var diffInSeconds = Convert.ToInt32(Math.Ceiling((int)(dataList[i].DataDateTime - openTime).TotalSeconds / (double)periodModeValue)) * periodModeValue;
                    // A bar near the close would otherwise round past the close time. Such bars
                    // are clamped into a final, shorter bar that ends exactly at close.
                    if (diffInSeconds > tradingIntervals[currentIntervalIndex].DiffInSec)
                    {
                        diffInSeconds = tradingIntervals[currentIntervalIndex].DiffInSec;
                    }

                    #endregion     

                    //儲存正確的週期Data至資料表中
                    var periodPoint = openTime.AddSeconds(diffInSeconds);
                    if (newDic.ContainsKey(periodPoint))
                    {
                        newDic[periodPoint].Add(dataList[i]);
                    }
                    else
                    {
                        newDic.Add(periodPoint, new List<KData>() { dataList[i] });
                    }

                    //切換週期
                    lastTradingIntervalIndex = currentIntervalIndex;
                }
                return newDic;
                #endregion
            }
            catch (Exception ex)
            {
                WriteLog($"GetDataListByPeriod(): Exception {ex}", isException: true);
                throw ex;
            }
        }
        #endregion

        #region CheckKData 檢查目前所提供時間點是否在允許時間刻度（儀表盤金融商品指標時間）
        /// <summary>
        /// Applies the same test as CheckIntervalIndex but returns only whether any interval
        /// matches.
        /// </summary>
        private bool CheckIsInTheTradingInterval(List<TradingInterval> tradingIntervals, DateTime dateTime)
        {
            for (int i = 0; i < tradingIntervals.Count; i++)
            {//HHmmss取出時分秒
                var tempTimeValue = Convert.ToInt32(dateTime.ToString("HHmmss"));
                var openTimeValue = Convert.ToInt32(tradingIntervals[i].OpenTime + "00");
                var closeTimeValue = Convert.ToInt32(tradingIntervals[i].CloseTime + "00");
                if (tradingIntervals[i].IsCrossDay)
                {
                    if (tempTimeValue >= openTimeValue || tempTimeValue <= closeTimeValue)
                    { return true; }
                }
                else
                {
                    if (tempTimeValue >= openTimeValue && tempTimeValue <= closeTimeValue)
                    { return true; }
                }
            }
            return false;
        }
        #endregion

        #region CheckIntervalIndex

        /// <summary>
        /// 檢查時間所在的交易區間index索引位
        /// </summary>
        private int CheckIntervalIndex(List<TradingInterval> tradingIntervals, DateTime dateTime)
        {//找到HHmmss的符合時間
            // Intervals are checked in list order and the first match wins, so overlapping
            // intervals report the earlier one.
            for (int i = 0; i < tradingIntervals.Count; i++)
            {
                // Times are compared as HHmmss integers, e.g. 09:30:15 becomes 93015. Open and
                // close are HHmm strings padded with "00", so both endpoints count as inside the
                // interval.
                var tempTimeValue = Convert.ToInt32(dateTime.ToString("HHmmss"));
                var openTimeValue = Convert.ToInt32(tradingIntervals[i].OpenTime + "00");
                var closeTimeValue = Convert.ToInt32(tradingIntervals[i].CloseTime + "00");
                if (tradingIntervals[i].IsCrossDay)
                {
                    // A cross-day interval wraps midnight, so a time matches when it is after the
                    // open OR before the close.
                    if (tempTimeValue >= openTimeValue || tempTimeValue <= closeTimeValue)
                    { return i; }
                }
                else
                {
                    if (tempTimeValue >= openTimeValue && tempTimeValue <= closeTimeValue)
                    { return i; }
                }
            }
            // -1 means the time lies outside every trading interval. Callers index tradingInterval
            // with the result, so -1 must be filtered first, as KeepGettingData does.
            return -1;
        }
        #endregion

        #region 時間軸刷新
        /// <summary>
        /// Scrolls to the newest bars while keeping the current width: with a width of 100 and 500
        /// bars, the range becomes 410 to 510. With isAnimate, the axis animates over 500 ms
        /// instead of going through the range setter. Nothing happens while there are no period
        /// bars.
        /// </summary>
        internal void MoveToTheRightMost(bool isAnimate = false)
        {
            var diff = (int)_XAxisVisibleRange.Diff;
            int totalCount = _TempDatas.Count;
            if (totalCount > 0)
            {//時間軸可視範圍取得
                // The view keeps its current width and ends 10% past the last bar.
                var newRange = new IndexRange(Convert.ToInt32(totalCount - diff * 0.9),
                                                        Convert.ToInt32(Math.Ceiling(totalCount + diff * 0.1)));
                if (isAnimate)
                {//滑順時間刷新
                    if (_MultiPaneViewModel?.PaneViewModels?[0]?.XAxisLabelProvider != null)
                    {
                        _MultiPaneViewModel.PaneViewModels[0].XAxisLabelProvider.ParentAxis.AnimateVisibleRangeTo(newRange, TimeSpan.FromMilliseconds(500));
                    }
                }
                else
                { XAxisVisibleRange = newRange; }
            }
        }
        #endregion

        #region SetGoodRange MAX MIN
        /// <summary>
        /// 變動新範圍mouse或是自定義範圍timeline
        /// </summary>
        private void SetGoodRange(int newMin, int newMax, int minKDataCount, int totalKDataCount, PeriodModeEnum periodMode)
        {
            // Clamps a requested index range and writes it into the backing range. A span shorter
            // than the minimum zoom is widened to that minimum and kept inside the right limit.
            // Otherwise, a window past the right limit is slid back, and the move-to-rightmost
            // button is updated. Finally, Min is kept at or above 0.
            int tempMin = newMin;
            int tempMax = newMax;

            int diff = newMax - newMin;
            // val is the number of 1-minute bars per period. Totals and the minimum zoom are
            // converted from minute counts into period-bar counts. For example, a minimum of 150
            // at a 300s period gives 30 bars.
            double val = (int)periodMode / 60.0;

            //週期模式轉換（往上增長）
            if (val != 1)
            {
                totalKDataCount = (int)Math.Floor(totalKDataCount / val);
                minKDataCount = (int)Math.Floor(minKDataCount / val);
            }
            // The right edge allows 10% of the requested width past the last bar.
            int totalCount = (int)Math.Ceiling(totalKDataCount + diff * 0.10);

            if (totalCount < 0) { totalCount = 60; }
            bool isNeedToSkip = false;
            //如果需要取得範圍值小於最小K棒數
            if (diff < minKDataCount)
            {
                if (totalKDataCount < minKDataCount)
                {
                    // With fewer bars than the minimum zoom, the whole data set plus margin is
                    // shown.
                    tempMin = 0; tempMax = totalCount;
                }
                else
                {
                    // Example with a period value of 60: a request of 100 to 150, a minimum of 150
                    // and 1000 bars give a limit of ceil(1000 + 5) = 1005. 100 + 150 fits, so the
                    // range becomes 100 to 250.
                    if (tempMin + minKDataCount > totalCount)
                    {
                        tempMax = totalCount;
                        // Near the right limit, the widened window is anchored to the limit
                        // instead. For example, a request from 900 gives 855 to 1005.
                        tempMin = totalCount - minKDataCount;
                    }
                    else
                    {
                        tempMax = tempMin + minKDataCount;
                    }
                    isNeedToSkip = true;
                }
            }
            if (!isNeedToSkip)
            {//判斷token
                // The window is pushed back so it does not pass the right limit, keeping its
                // width. Touching the right edge hides the "move to rightmost" button; otherwise
                // it is shown.
                if (tempMax >= totalCount)
                {
                    // Example: a request of 950 to 1100 with 1000 bars gives a limit of 1015, so
                    // the window slides back by 85 to 865 to 1015.
                    int forward = tempMax - totalCount;
                    tempMin -= forward;
                    tempMax -= forward;
                    IsShowTheMoveToRightMostButton = false;
                }
                else
                {
                    IsShowTheMoveToRightMostButton = true;
                }
            }
            if (tempMin < 0)
                tempMin = 0;

            // The backing range is mutated in place. The public getter always returns a fresh
            // copy.
            _XAxisVisibleRange.Min = tempMin;
            _XAxisVisibleRange.Max = tempMax;
        }
        #endregion

        #region Write to application log
        /// <summary>
        /// Every log line is tagged with this instance's HASH and the class name before it goes to
        /// the module log.
        /// </summary>
        private void WriteLog(string strMsg, bool isException = false)
        {
            CandlestickChartModule.WriteLog("[" + HASH + "][CandlestickChartViewModel]" + strMsg, isException);
        }
        #endregion
    }
}
