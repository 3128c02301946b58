using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Utilities;
using Prism.Commands;
using Prism.Mvvm;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.DrawingTools;
using SciChart.Charting.DrawingTools.TradingAnnotations.ViewModels;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Extensions;
using SciChart.Data.Model;
using TechChart.Enums;
using TechChart.Models;
using TechChart.Providers;
using TechChart.ViewModels.ChartPanes;
using TechChart.ViewModels.Indicators;
using TechChart.ViewModels.Indicators.GreeksIndicators;
using TechChart.ViewModels.Indicators.Interfaces;
using TechChart.Utilities;
using TechChart.Views;
using TCoreAPI;

namespace TechChart.ViewModels
{
    /// <summary>
    /// Implements IDisposable so the owner can cancel the queue-draining tasks and detach every
    /// handler this instance added to the shared TechChartModule.QuoteService events. Until Dispose
    /// or DeregisterAll runs, those handlers keep being invoked for this instance.
    /// </summary>
    internal class TechChartGraphViewModel : BindableBase, IDisposable
    {
        private static readonly string _uid = Guid.NewGuid().ToString();
        /// <summary>
        /// Minimum span, counted in one-minute bars, that GetGoodRange enforces. It is divided by
        /// the PeriodType value, so a period whose value is 5 keeps at least 30 / 5 = 6 bars
        /// visible.
        /// </summary>
        private const int _minVisibleRange = 30;
        /// <summary>
        /// Read once when the instance is built. Only a setting of exactly 1 turns it on, and later
        /// changes to the global setting are not seen by this instance.
        /// </summary>
        public bool UseDirectX { get; } = TechChartModule.GobalSetting.UseDirectX == 1;

        /// <summary>
        /// Created once per instance and never reassigned, so each chart view model carries its own
        /// group id for its whole life.
        /// </summary>
        public string ChartGroupId { get; } = Guid.NewGuid().ToString();
        /// <summary>
        /// Decimal places handed to the price pane and the price indicator. It starts at 3 and is
        /// replaced by UpdateDigits from the instrument tick size; for example, a tick size of
        /// "0.05" gives 2.
        /// </summary>
        private int _digits = 3;

        private bool _isScrolling;
        /// <summary>
        /// True while the pointer is over the chart. The three queue tasks then skip
        /// UpdateLastSeriesInfo, so incoming ticks do not overwrite the values shown for the
        /// hovered bar. OnChartMouseMove sets it and OnChartMouseLeave clears it.
        /// </summary>
        private bool _isMouseHover;
        /// <summary>
        /// Set by GetTradingTime when a session's converted opening hour is 19 or later. It is
        /// passed to GlobalFunction.TryGetDrawableTime for every real-time item.
        /// </summary>
        private bool _isNightTrade;

        /// <summary>
        /// Symbols for which the DBHFQ.REQUEST topic has already been published. Choosing a
        /// back-adjusted or forward-adjusted history type therefore publishes it at most once per
        /// symbol for this instance.
        /// </summary>
        private readonly HashSet<string> _adjustSymbolHashSet = new HashSet<string>();
        /// <summary>
        /// Every indicator created so far, including ones later removed from their pane.
        /// UpdateIndicatorsPeriodType and DeregisterAll walk this set, so hidden indicators also
        /// get their period converted and their history windows released.
        /// </summary>
        private readonly HashSet<IndicatorViewModelBase> _indicatorsSet = new HashSet<IndicatorViewModelBase>();

        /// <summary>
        /// Subscriptions for which real-time data is accepted. The service event handlers read it
        /// on the thread that raises them, while UI-side code adds and clears entries, so every
        /// access goes through _realTimeSubInfosLock.
        /// </summary>
        private readonly List<SubInfoModel> _realTimeSubInfos = new List<SubInfoModel>();
        /// <summary>
        /// Rebuilt from the panes on every read, so callers get a snapshot they can iterate while
        /// panes change. It is empty when there are no panes, and each access allocates a new list.
        /// </summary>
        private List<IndicatorViewModelBase> _indicatorsOnPane
        {
            get
            {
                var retVal = new List<IndicatorViewModelBase>();
                if (ChartPaneViewModels != null)
                {
                    foreach (var pane in ChartPaneViewModels)
                    {
                        retVal.AddRange(pane.Indicators);
                    }
                }

                return retVal;
            }
        }
        /// <summary>
        /// Today's trading sessions from GetTradingTime, used to drop or snap history and real-time
        /// points that fall outside them. It becomes null when the instrument has no tradable time
        /// or parsing fails.
        /// </summary>
        private List<TradingTimeModel> _tradingTimes = new List<TradingTimeModel>();
        /// <summary>
        /// Hand-off queues between the service callbacks, which only enqueue, and the long-running
        /// tasks, which dequeue and draw. ConcurrentQueue lets the two sides run on different
        /// threads without an extra lock.
        /// </summary>
        private readonly ConcurrentQueue<QuoteData> _quoteDataQueue = new ConcurrentQueue<QuoteData>();
        private readonly ConcurrentQueue<GreeksData> _greeksDataQueue = new ConcurrentQueue<GreeksData>();
        private readonly ConcurrentQueue<UserDefineData> _userDefineDataQueue = new ConcurrentQueue<UserDefineData>();

        /// <summary>
        /// Null until Initialize or SetSettingString starts them; the null checks there keep each
        /// loop from being started twice. Dispose sets them back to null after cancelling.
        /// </summary>
        private Task _greeksDataTask;
        private Task _quoteDataTask;
        private Task _userDefineDataTask;
        /// <summary>
        /// Created lazily by the matching TaskOn* method. Cancelling one makes that loop leave its
        /// SpinUntil and break.
        /// </summary>
        private CancellationTokenSource _greeksDataTokenSource;
        private CancellationTokenSource _quoteDataTokenSource;
        private CancellationTokenSource _userDefineDataTokenSource;
        private readonly object _realTimeSubInfosLock = new object();

        #region indicatorViewModel

        /// <summary>
        /// The main price series; GoToLastPoint, HandleKRealQuote and the VisibleRange setter
        /// measure against its data. The other indicator fields below stay null until their type is
        /// first added, and are then reused on later adds instead of being rebuilt.
        /// </summary>
        private PriceIndicatorViewModel _priceIndicator;
        private ATMIVIndicatorViewModel _atmIVIndicator;
        private SpreadIndicatorViewModel _spreadIndicator;
        private RVIndicatorViewModel _rvIndicator;
        private HVIndicatorViewModel _hvIndicator;
        private OIPCRatioIndicatorViewModel _oipcRatioIndicator;
        private VolumnPCRatioIndicatorViewModel _volpcRatioIndicator;
        private ATMSTDTVIndicatorViewModel _atmSTDTVIndicator;
        private FIVIndicatorViewModel _fivIndicator;
        private CSkewIndicatorViewModel _cSkewIndicator;
        private PSkewIndicatorViewModel _pSkewIndicator;
        private CTailIndicatorViewModel _cTailIndicator;
        private PTailIndicatorViewModel _pTailIndicator;
        #endregion

        private string _symbol;
        /// <summary>
        /// Second half of LogId. Initialize and SetSettingString fill it with this instance's hash
        /// code, so log lines from two charts on the same symbol can be told apart.
        /// </summary>
        private string _hashString = "";
        private Thickness _seriesInfoMargin;
        private int _currentHoverIndex;
        private int _seriesTypeIndex;
        private int _historyDataTypeIndex;
        private bool _showChartMask;
        private bool _showGoToLastPointButton;
        private bool _isShowOverview;
        private bool _isPanModeEnable;
        private bool _isZoomModeEnable;
        private bool _isCreateAnnotationEnable;
        private bool _isCursorModifierEnable;
        private bool _isLoading;
        private bool _canAddGreeks;
        private bool _canAddATMIv;
        private bool _canAddOIPCRatio;
        private bool _canAddVolPCRatio;
        private bool _isShowDividendItem;
        private bool _isShowAdjustItem;

        private bool _isEditPanelVisible;

        /// <summary>
        /// Backing store for the shared X index range. The VisibleRange setter always clamps
        /// through GetGoodRange. HandleKRealQuote and HandleKReplyQuote instead write this field
        /// directly through SetProperty, which shifts the window without clamping it.
        /// </summary>
        private IRange _visibleRange;

        private HistoryDataType _historyDataType;
        private PeriodType _periodType;
        private ModifierType _modifierType;
        private CursorSnappingMode _snappingMode;
        private Cursor _cursorType;

        private Type _annotationType;
        private ObservableCollection<ChartPaneViewModelBase> _chartPaneViewModels;
        /// <summary>
        /// Prefixes every message with LogId, the class name and the calling member, which
        /// CallerMemberName fills in. For example, a call from OnReload with symbol ABC and hash 42
        /// logs "[ABC-42][TechChartGraphViewModel]OnReload() ".
        /// </summary>
        private void WriteLog(string msg = "", bool isException = false, [CallerMemberName] string callerName = "")
        {
            TechChartModule.WriteLog($"[{LogId}][TechChartGraphViewModel]{callerName}() {msg}", isException);
        }
        
        public ContentControl View { get; set; }
        public ICommand ExportDataCommand { get; set; }
        public ICommand ReloadCommand { get; set; }
        public ICommand DeleteAnnotationCommand { get; set; }
        public ICommand AddIndicatorCommand { get; set; }
        public ICommand GoToLastPointCommand { get; set; }
        public ICommand FitVisibleRangeCommand { get; set; }
        public ICommand ModifierModeChangedCommand { get; set; }
        public ICommand ChartMouseMoveCommand { get; set; }
        public ICommand ChartMouseDownCommand { get; set; }
        public ICommand ChartMouseUpCommand { get; set; }
        public ICommand ChartMouseLeaveCommand { get; set; }
        public ICommand MoveIndicatorUpCommand { get; set; }
        public ICommand MoveIndicatorDownCommand { get; set; }

        /// <summary>
        /// 是否加載完成
        /// </summary>
        public bool IsChartInitialized { get; set; }
        /// <summary>
        /// 內碼
        /// </summary>
        public string Symbol
        {
            get => _symbol;
            set
            {
                // CanAddHV and CanAddRV are computed from Symbol and have no backing field, so
                // their change must be raised here for bindings to read them again.
                if (SetProperty(ref _symbol, value))
                {
                    RaisePropertyChanged(nameof(CanAddHV));
                    RaisePropertyChanged(nameof(CanAddRV));
                }
            }
        }
        /// <summary>
        /// 商品名稱
        /// </summary>
        public String SymbolName { get; set; }
        /// <summary>
        /// Reflects over the static properties of System.Windows.Media.Brushes and returns a new
        /// list of the predefined brushes on every access.
        /// </summary>
        public static List<Brush> AllBrushes => typeof(Brushes).GetProperties().Select(x => (Brush)x.GetValue(null, null)).ToList();

        /// <summary>
        /// IAnnotationViewModel reparesents Put\Get of SelectedAnnotation from annotationSurface of Charts which is suporting INotifyPropertyChange interface
        /// </summary>
        public IAnnotationViewModel SelectedAnnotation
        {
            get
            {
                // Only the first pane's annotation collection is searched. With no panes the
                // result is null.
                var firstChart = ChartPaneViewModels.FirstOrDefault();
                if (firstChart == null) return null;

                return firstChart.Annotations.FirstOrDefault(x => x.IsSelected);
            }
            set
            {
                // The assigned value is ignored. Raising the change only tells bindings to read
                // the getter again, and the getter looks up the selected annotation afresh.
                RaisePropertyChanged(nameof(SelectedAnnotation));
            }
        }
        /// <summary>
        /// Used as the tag at the start of every log line that WriteLog writes.
        /// </summary>
        public string LogId => $"{Symbol}-{_hashString}";
        /// <summary>
        /// 匯號資訊顯示在Y軸上的位置
        /// </summary>
        public Thickness SeriesInfoMargin
        {
            get => _seriesInfoMargin;
            set => SetProperty(ref _seriesInfoMargin, value);
        }
        /// <summary>
        /// 滑鼠目前所指的index，非常重要變數，若指向交易區間外則為索引值，若沒指向則為-1
        /// </summary>
        public int CurrentHoverIndex
        {
            get => _currentHoverIndex;
            set
            {
                // Returning on an unchanged index means mouse moves within one bar do not re-run
                // UpdateSeriesInfo, which waits on the UI dispatcher.
                if (_currentHoverIndex == value) return;
                _currentHoverIndex = value;
                UpdateSeriesInfo(value);
            }
        }
        /// <summary>
        /// 主圖顯示類型<br />
        ///  0 為OHLC<br />
        ///  1 為Candle<br />
        ///  2 為Mountain<br />
        ///  3 為Line
        /// </summary>
        public int SeriesTypeIndex
        {
            get => _seriesTypeIndex;
            set
            {
                // Values outside 0..3 are silently ignored. Accepted values are cast straight to
                // PriceSeriesType, so that enum's order must match the list above.
                if (value > 3 || value < 0) return;
                if (SetProperty(ref _seriesTypeIndex, value) && _priceIndicator != null)
                {
                    _priceIndicator.ChangeSeriesType((PriceSeriesType)value);
                    UpdateLastSeriesInfo();
                }
            }
        }
        /// <summary>
        /// 歷史資料類型
        /// </summary>
        public int HistoryDataTypeIndex
        {
            get => _historyDataTypeIndex;
            set
            {
                // Negative indices are ignored. An accepted index is cast straight to
                // HistoryDataType, so the combo box order must follow that enum.
                if (value < 0 || value > Enum.GetValues(typeof(HistoryDataType)).Length) return;
                if (SetProperty(ref _historyDataTypeIndex, value))
                {
                    _historyDataType = (HistoryDataType)value;

                    // Switching to either adjusted type publishes the DBHFQ.REQUEST topic for the
                    // symbol once, tracked by _adjustSymbolHashSet.
                    if (_historyDataType == HistoryDataType.Back_Adjust || _historyDataType == HistoryDataType.Forward_Adjust)
                    {
                        if (!_adjustSymbolHashSet.Contains(Symbol))
                        {
                            _adjustSymbolHashSet.Add(Symbol);
                            TechChartModule.QuoteService.TopicPublish("DBHFQ.REQUEST", 0, Symbol);
                        }
                    }

                    // 檢測是由誰叫下來的，如果是由UpdateHistoryDataTypeCB，則只有第一次會觸發OnReload
                    var stackTrace = new StackTrace();
                    // frames[1] is the method that called this setter. A change made directly by
                    // UpdateHistoryDataTypeCB skips OnReload, because its callers build or reload
                    // the chart themselves afterwards. The check compares a method-name string, so
                    // renaming UpdateHistoryDataTypeCB changes this behaviour.
                    var frames = stackTrace.GetFrames();
                    if (frames != null && frames.Length >= 2 && frames[1].GetMethod().Name != "UpdateHistoryDataTypeCB")
                    {
                        OnReload();
                        CheckNeedMoreData();
                    }
                }
            }
        }
        /// <summary>
        /// 是否顯示圖表遮罩
        /// </summary>
        public bool ShowChartMask
        {
            get => _showChartMask;
            set => SetProperty(ref _showChartMask, value);
        }
        /// <summary>
        /// 是否需要回到最後一筆按鈕
        /// </summary>
        public bool ShowGoToLastPointButton
        {
            get => _showGoToLastPointButton;
            set => SetProperty(ref _showGoToLastPointButton, value);
        }
        /// <summary>
        /// 顯示總觀圖
        /// </summary>
        public bool IsShowOverview
        {
            get => _isShowOverview;
            set => SetProperty(ref _isShowOverview, value);
        }
        /// <summary>
        /// 拖拉
        /// </summary>
        public bool IsPanModeEnable
        {
            get => _isPanModeEnable;
            set => SetProperty(ref _isPanModeEnable, value);
        }
        /// <summary>
        /// 鼠標箱選放大
        /// </summary>
        public bool IsZoomModeEnable
        {
            get => _isZoomModeEnable;
            set => SetProperty(ref _isZoomModeEnable, value);
        }
        /// <summary>
        /// 建立繪圖物件是否可用
        /// </summary>
        public bool IsCreateAnnotationEnable
        {
            get => _isCreateAnnotationEnable;
            set
            {
                // Acts only on a real change, so setting the same value twice cannot overwrite the
                // saved cursor state with the already-forced false.
                if (SetProperty(ref _isCreateAnnotationEnable, value))
                {
                    if (value)
                    {
                        // 暫存CursorModifier
                        IsCursorModifierEnableBak = IsCursorModifierEnable;
                        // 關閉curso
                        IsCursorModifierEnable = false;
                    }
                    else
                    {
                        // 還原Cursor
                        IsCursorModifierEnable = IsCursorModifierEnableBak;
                    }
                }
            }
        }
        /// <summary>
        /// Cursor state saved on entering annotation mode; only IsCreateAnnotationEnable writes it.
        /// </summary>
        public bool IsCursorModifierEnableBak { get; private set; }
        /// <summary>
        /// 游標是否可用，用來抑制Cursor開啟
        /// </summary>
        public bool IsCursorModifierEnable
        {
            get => _isCursorModifierEnable;
            set
            {
                // While loading, the cursor is forced off whatever value is asked for, so a
                // restore attempted during loading is lost. IsLoading turns the cursor back on
                // when loading ends.
                if (IsLoading)
                {
                    SetProperty(ref _isCursorModifierEnable, false);
                    return;
                }

                if (SetProperty(ref _isCursorModifierEnable, value))
                {
                    if (value)
                    {
                        CursorType = Cursors.Cross;
                    }
                    else
                    {
                        CursorType = Cursors.Arrow;
                    }
                }
            }
        }
        /// <summary>
        /// 是否要顯示Loading
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                // Turning loading on switches the cursor modifier off. Turning loading off always
                // switches the modifier on, even if the user had it off before loading began.
                if (SetProperty(ref _isLoading, value))
                {
                    // 顯示loading時玩家就沒辦法用Cursor看資料了，很奇怪
                    IsCursorModifierEnable = !value;
                }
            }
        }
        /// <summary>
        /// 是否使用Greeks相關商品
        /// </summary>
        public bool CanAddGreeks
        {
            get => _canAddGreeks;
            set => SetProperty(ref _canAddGreeks, value);
        }
        /// <summary>
        /// 是否使用RV
        /// </summary>
        public bool CanAddRV
        {
            // RV is offered only for non-daily periods and HV (below) only for OneDay, so for a
            // given symbol at most one of them is available. Both are false while Symbol is empty,
            // and the Symbol and PeriodType setters raise their change notifications.
            get
            {
                if (string.IsNullOrEmpty(Symbol) || (PeriodType == PeriodType.OneDay))
                {
                    return false;
                }
                return CheckRVHVEnable(Symbol);

            }
        }
        /// <summary>
        /// 是否使用HV
        /// </summary>
        public bool CanAddHV
        {
            get
            {
                if (string.IsNullOrEmpty(Symbol) || (PeriodType != PeriodType.OneDay))
                {
                    return false;
                }
                return CheckRVHVEnable(Symbol);

            }
        }
        /// <summary>
        /// 是否使用ATM_IV
        /// </summary>
        public bool CanAddATMIv
        {
            get => _canAddATMIv;
            set => SetProperty(ref _canAddATMIv, value);
        }
        /// <summary>
        /// 是否使用OIPCRatio
        /// </summary>
        public bool CanAddOIPCRatio
        {
            get => _canAddOIPCRatio;
            set => SetProperty(ref _canAddOIPCRatio, value);
        }
        /// <summary>
        /// 是否使用VolumnPCRatio
        /// </summary>
        public bool CanAddVolPCRatio
        {
            get => _canAddVolPCRatio;
            set => SetProperty(ref _canAddVolPCRatio, value);
        }
        /// <summary>
        /// 歷史資料類型
        /// </summary>
        public bool IsShowDividendItem
        {
            get => _isShowDividendItem;
            set => SetProperty(ref _isShowDividendItem, value);
        }
        /// <summary>
        /// 歷史資料類型
        /// </summary>
        public bool IsShowAdjustItem
        {
            get => _isShowAdjustItem;
            set => SetProperty(ref _isShowAdjustItem, value);
        }
        /// <summary>
        /// 是否顯示修改物件面板
        /// </summary>
        public bool IsEditPanelVisible
        {
            get => _isEditPanelVisible;
            set => SetProperty(ref _isEditPanelVisible, value);
        }
        public IRange VisibleRange
        {
            get => _visibleRange;
            set
            {
                // The cast requires callers to pass an IndexRange. GetGoodRange then clamps it
                // and, as a side effect, updates ShowGoToLastPointButton.
                var goodRange = GetGoodRange((IndexRange)value);

                // overview的最後一點不能小於主圖的最後一點，否則總觀看起來會像有收盤一樣，會讓客戶覺得是資料太久遠了
                if ((_priceIndicator?.IsRestoreCompleted ?? false) && goodRange.Max < _priceIndicator.CurrentFakeDataCache.Count)
                {
                    // Applies only after the price history has been fully restored. For example,
                    // with 600 cached points a clamped Max of 580 is raised to 600.
                    goodRange.Max = _priceIndicator.CurrentFakeDataCache.Count;
                }

                SetProperty(ref _visibleRange, goodRange);

                // 大於指定秒數時沒有新資料注解就會顯示出來
                if (_priceIndicator != null)
                {
                    // Places the no-more-data annotation 3% of the visible width, rounded up,
                    // before the last cached point. With 500 cached points and a width of 100 that
                    // is 500 - 3 = 497.
                    _priceIndicator.UpdateNoMoreDataAnnotationX(_priceIndicator.CurrentFakeDataCache.Count - Math.Ceiling(goodRange.Diff * 0.03));
                }
            }
        }
        /// <summary>
        /// 設定KD、RV、HV的週期
        /// </summary>
        public PeriodType PeriodType
        {
            get => _periodType;
            set
            {
                // The previous period is kept because both branches below need it: the minute
                // branch uses it to scale the blank space on the right, and
                // UpdateIndicatorsPeriodType uses it to convert stored data.
                var periodTypeBak = _periodType;

                if (SetProperty(ref _periodType, value))
                {
                    // A zero period is stored but nothing else runs, not even the
                    // CanAddHV/CanAddRV notifications. GetGoodRange returns an empty range for it.
                    if (value == 0)
                    {
                        return;
                    }

                    try
                    {
                        // Minute-to-minute switch. The times at both ends of the visible range are
                        // read before UpdateIndicatorsPeriodType rebuilds the bars, then mapped
                        // back to indices in the new bars, so the same stretch of time stays on
                        // screen.
                        if (periodTypeBak != PeriodType.OneDay && value != PeriodType.OneDay)
                        {
                            // 切分鐘
                            if (_priceIndicator != null)
                            {
                                var startDateTime = _priceIndicator.GetDateTimeByIndex((int)VisibleRange.Min);
                                var endDateTime = _priceIndicator.GetDateTimeByIndex((int)VisibleRange.Max);
                                var lastDateTime = _priceIndicator.GetClosetDateTimeIndex(endDateTime);
                                // Keeps the blank space right of the last bar proportional in
                                // time. With Max at index 300, the bar index nearest the end time
                                // at 280, an old period value of 1 and a new one of 5, offset =
                                // ceil(20 * 1 / 5) = 4 bars.
                                var offset = (int)Math.Ceiling(((int)VisibleRange.Max - lastDateTime) * (double)(int)periodTypeBak / (int)value);

                                UpdateIndicatorsPeriodType(periodTypeBak, value);

                                // 在剛進入畫面時還沒有訂閱歷史資料時，這個區域收到的資料會是{0001/01/01 08:45:00| 0001/01/01 13:45:00}，根本沒意義
                                // 這時初始化要去設定時間會是錯的，所以這邊做一個防呆
                                if (startDateTime.Year >= 100 && endDateTime.Year >= 100)
                                {
                                    var startOldIndex = _priceIndicator.GetClosetDateTimeIndex(startDateTime);
                                    var endOldIndex = _priceIndicator.GetClosetDateTimeIndex(endDateTime);
                                    VisibleRange = new IndexRange(startOldIndex, endOldIndex + offset);
                                }
                            }
                        }
                        else
                        {
                            // 如果切成日線和日線之間會互動，則自動拉成Overview。
                            VisibleRange = new IndexRange();
                            // Reached whenever either the old or the new period is OneDay. Unlike
                            // the minute branch, no time mapping is attempted, and the range reset
                            // comes before the conversion.
                            UpdateIndicatorsPeriodType(periodTypeBak, value);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged, and the CanAddHV/CanAddRV notifications below still
                        // run, since the period itself has already changed.
                        WriteLog($"{ex}", true);
                    }

                    RaisePropertyChanged(nameof(CanAddHV));
                    RaisePropertyChanged(nameof(CanAddRV));
                }
            }
        }
        /// <summary>
        /// 設定選取游標磁吸
        /// </summary>
        public CursorSnappingMode SnappingMode
        {
            get => _snappingMode;
            set => SetProperty(ref _snappingMode, value);
        }
        public Cursor CursorType
        {
            get => _cursorType;
            set => SetProperty(ref _cursorType, value);
        }
        /// <summary>
        /// 繪圖物件類型
        /// </summary>
        public Type AnnotationType
        {
            get => _annotationType;
            set
            {
                var oldAnnotationType = _annotationType;

                // oldAnnotationType is null only for the first assignment, made in the
                // constructor; that sets the default tool without entering annotation mode. Every
                // later change of tool switches the chart into creating that annotation.
                if (SetProperty(ref _annotationType, value))
                {
                    if (oldAnnotationType != null)
                    {
                        // annotation物件在Reset的時候不會變動
                        IsCreateAnnotationEnable = true;
                        OnModifierModeChanged(ModifierType.CreateAnnotation);
                    }
                }
            }
        }
        /// <summary>
        /// Chart的每個Pane
        /// </summary>
        public ObservableCollection<ChartPaneViewModelBase> ChartPaneViewModels
        {
            get => _chartPaneViewModels;
            set => SetProperty(ref _chartPaneViewModels, value);
        }



        /// <summary>
        /// Wires every command and sets defaults. VisibleRange is assigned while _periodType is
        /// still zero, so GetGoodRange returns an empty range. _periodType and _snappingMode are
        /// written to their fields directly, so no setter logic runs during construction.
        /// </summary>
        public TechChartGraphViewModel()
        {
            ExportDataCommand = new RelayCommand(OnExportData);
            ReloadCommand = new RelayCommand(OnReload);
            DeleteAnnotationCommand = new RelayCommand(OnDeleteAnnotation);
            AddIndicatorCommand = new RelayCommand<IndicatorType>(OnAddIndicator);
            GoToLastPointCommand = new RelayCommand(OnGoToLastPoint);
            ModifierModeChangedCommand = new RelayCommand<ModifierType>(OnModifierModeChanged);
            FitVisibleRangeCommand = new RelayCommand(OnFitVisibleRange);
            ChartMouseDownCommand = new RelayCommand(OnChartMouseDown);
            ChartMouseUpCommand = new RelayCommand(OnChartMouseUp);
            ChartMouseMoveCommand = new RelayCommand(OnChartMouseMove);
            ChartMouseLeaveCommand = new RelayCommand(OnChartMouseLeave);
            MoveIndicatorUpCommand = new RelayCommand<IndicatorViewModelBase>(OnMoveIndicatorUp);
            MoveIndicatorDownCommand = new RelayCommand<IndicatorViewModelBase>(OnMoveIndicatorDown);

            ChartPaneViewModels = new ObservableCollection<ChartPaneViewModelBase>();

            // Pan is the starting modifier. _modifierType records it so that leaving annotation
            // mode can return to it.
            IsPanModeEnable = true;
            _modifierType = ModifierType.Pan;
            ShowChartMask = true;
            VisibleRange = new IndexRange();
            _periodType = PeriodType.OneMinute;
            _snappingMode = CursorSnappingMode.SnapToData;
            AnnotationType = typeof(BrushAnnotationViewModel);
            SeriesInfoMargin = new Thickness(15, 15, 0, 0);
        }

        /// <summary>
        /// 初始化圖表的方法
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="symbolName"></param>
        public void Initialize(string symbol, string symbolName)
        {
            // Order matters here. Old subscriptions are released before Symbol changes, then
            // events are hooked and trading times and capability flags are set. Only then are
            // indicators built or reloaded, because Reload prunes indicators using the CanAdd
            // flags.
            try
            {
                //加强哈希code的唯一性，以防多个TechChart GraphViewModel的symbol相同时，LogId重复
                _hashString = this.GetHashCode().ToString();
                // The queue tasks are started once per instance and survive symbol changes. They
                // read fields such as _tradingTimes and PeriodType at the moment each item is
                // handled.
                if (_greeksDataTask == null)
                {
                    _greeksDataTask = TaskOnGreeksData();
                }
                if (_quoteDataTask == null)
                {
                    _quoteDataTask = TaskOnQuoteData();
                }
                if (_userDefineDataTask == null)
                {
                    _userDefineDataTask = TaskOnUserDefineData();
                }

                // Digits are computed from the new symbol before any indicator is built or
                // reloaded, so the SetDigits calls below use them.
                UpdateDigits(symbol);

                // Deregistering while Symbol still holds the old value lets DeregisterAll release
                // the old symbol's real-time and history subscriptions. The first call, made with
                // an empty Symbol, skips this step.
                if (!string.IsNullOrEmpty(Symbol))
                {
                    WriteLog($"Change symbol from [{Symbol}] to [{symbol}]");
                    DeregisterAll();
                }

                Symbol = symbol;
                SymbolName = symbolName;

                // Each RegisterAll adds the handlers again, which is why it is paired with the
                // DeregisterAll above on a symbol change.
                RegisterAll();

                // May set HistoryDataTypeIndex. The setter sees UpdateHistoryDataTypeCB as its
                // caller and skips its own reload, leaving that to the steps below.
                UpdateHistoryDataTypeCB(symbol);
                _tradingTimes = GetTradingTime(symbol);
                // The capability flags drive both the indicator menu and Reload's pruning. Symbols
                // containing ".U_" allow the greeks family; symbols containing "TWF" lose the OI
                // put/call ratio but keep the volume ratio.
                CanAddOIPCRatio = CanAddVolPCRatio = CheckRatioEnable(symbol);
                CanAddATMIv = true;
                CanAddGreeks = symbol.Contains(".U_");
                if (symbol.Contains("TWF"))
                {
                    CanAddOIPCRatio = false;
                }

                // 每次切換商品symbol一定會執行Initialize，所以這邊判斷目前沒有任何Indicator的話，就在這裡產生PriceIndicator和VolumnIndicator
                if (_indicatorsOnPane.Count == 0)
                {
                    // 打底PriceIndicator
                    OnAddIndicator(IndicatorType.Price);

                    OnAddIndicator(IndicatorType.Vol);
                }
                else
                {
                    // An existing layout is kept across symbol changes. The price title is
                    // renamed, and Reload removes the indicators the new symbol cannot use,
                    // reloads the rest and resubscribes real-time data.
                    _priceIndicator.Title = symbolName;
                    Reload(symbol);
                    _priceIndicator?.SetDigits(_digits);
                }

                // Starts the first history requests for whatever is now on the panes.
                CheckNeedMoreData();

                ResetChartPaneLastProperty();

                // 先加上下移動的判斷
                ResetUpAndDownProperty();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        #region Callback function

        /// <summary>
        /// Raised on the service's thread. Greeks items pass only when a subscription with the same
        /// symbol and GreeksType exists, so ticks arriving after DeregisterAll cleared the list are
        /// dropped.
        /// </summary>
        private void OnGreeksData(string symbol, GreeksData greeksData)
        {
            lock (_realTimeSubInfosLock)
            {
                if (_realTimeSubInfos.FirstOrDefault(i => i.Symbol == symbol && i.GreeksType == greeksData.GreeksType) != null)
                {
                    _greeksDataQueue.Enqueue(greeksData);
                }
            }
        }
        /// <summary>
        /// Quote ticks are matched by symbol only, so a K subscription for the price or spread
        /// symbol lets them through. The task loop later decides which series each tick belongs to.
        /// </summary>
        private void OnQuoteData(string symbol, QuoteData quoteData)
        {
            lock (_realTimeSubInfosLock)
            {
                if (_realTimeSubInfos.FirstOrDefault(i => i.Symbol == symbol) != null)
                {
                    _quoteDataQueue.Enqueue(quoteData);
                }
            }
        }
        /// <summary>
        /// User-defined RV/HV items are matched by symbol only. TaskOnUserDefineData picks RV or HV
        /// from the symbol text.
        /// </summary>
        private void OnUserDefineData(string symbol, UserDefineData userDefineData)
        {
            lock (_realTimeSubInfosLock)
            {
                if (_realTimeSubInfos.FirstOrDefault(i => i.Symbol == symbol) != null)
                {
                    _userDefineDataQueue.Enqueue(userDefineData);
                }
            }
        }
        /// <summary>
        /// History callback for minute K data, also used by the RV request. An itemCount of -1 is
        /// ignored entirely, with no unsubscribe and no further request. An itemCount of 0 marks
        /// the series as fully restored but still runs the unsubscribe and next-window step.
        /// </summary>
        private void OnMinKData(string symbol, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            if (itemCount == -1) return;

            // ParseHistorySymbol may have appended an adjustment suffix when the request was made,
            // so the suffix is stripped to match the plain symbol stored in SubInfo.
            var periodSymbol = symbol.Replace("/A", "").Replace("/Q", "").Replace("/H", "");

            // Both the price K subscription and the RV subscription answer through this event, so
            // K is tried first and RV second. A reply for a window, period or symbol that no
            // on-pane indicator is waiting for is dropped.
            if (!TryGetIndicator(periodSymbol, startTime, endTime, SubDataType.K, out var indicator) &&
                !TryGetIndicator(periodSymbol, startTime, endTime, SubDataType.RV, out indicator))
            {
                return;
            }

            WriteLog($"{indicator.SubInfo}, itemCount:{itemCount}");

            if (itemCount == 0)
            {
                indicator.IsRestoreCompleted = true;
            }

            try
            {
                var kDatas = new List<KDataModel>();
                var dataModels = new List<DataModel>();

                // Items are pulled one at a time by index. A null item, a time that cannot be
                // converted, or a time outside today's sessions is logged and skipped, so fewer
                // points than itemCount may be added.
                for (var i = 0; i < itemCount; i++)
                {
                    var data = TechChartModule.QuoteService.GetMinKData(symbol, startTime, endTime, i, piecewiseKey);
                    if (data == null)
                    {
                        WriteLog($"is null. symbol:{symbol}, {i}");
                        continue;
                    };

                    if (!GlobalFunction.GetLocalTime(data.Date, data.Time, false, out var tradingTime))
                    {
                        WriteLog($"time error! Symbol:{symbol}, TradingDay:{data.Date}, Time:{data.Time}");
                        continue;
                    }

                    if (!GlobalFunction.CanDraw(_tradingTimes, tradingTime))
                    {
                        WriteLog($"{tradingTime} is out of tradable times, Symbol:{symbol}, TradingDay:{data.Date}, Time:{data.Time}");
                        continue;
                    }

                    //適配特殊值处理
                    if (data.Open != long.MinValue &&
                        data.High != long.MinValue &&
                        data.Low != long.MinValue &&
                        data.Close != long.MinValue)
                    {
                        // long.MinValue marks a missing field. A bar is built only when all four
                        // prices exist, volume and total volume are copied only when present, and
                        // every price is scaled by GlobalDefine.TCORE_PRICE.
                        var kData = new KDataModel
                        {
                            TradingTime = tradingTime,
                            Open = (data.Open / GlobalDefine.TCORE_PRICE),
                            High = (data.High / GlobalDefine.TCORE_PRICE),
                            Low = (data.Low / GlobalDefine.TCORE_PRICE),
                            Close = (data.Close / GlobalDefine.TCORE_PRICE),
                        };
                        if (data.Volume != long.MinValue)
                        {
                            kData.Value = data.Volume;
                        }

                        if (data.TotalVolume != long.MinValue)
                        {
                            kData.TotalVolume = data.TotalVolume;
                        }

                        kDatas.Add(kData);
                    }

                    // The close-only list is filled independently of the bar list, so an item that
                    // lacks open, high or low still gives the RV series a point.
                    if (data.Close != long.MinValue)
                    {
                        dataModels.Add(new DataModel
                        {
                            TradingTime = tradingTime,
                            Value = (data.Close / GlobalDefine.TCORE_PRICE)
                        });
                    }
                }


                // !!restore data in K线
                if (indicator == _priceIndicator)
                {
                    // Updates on the price pane are suspended while the batch is added. When
                    // Suspendable is null, the using statement receives null and does nothing, as
                    // C# allows.
                    using (_priceIndicator.ParentChartPane.Suspendable?.SuspendUpdates())
                    {
                        // The callback runs off the UI thread, so chart data and VisibleRange are
                        // changed synchronously on the dispatcher.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // 如果是初次複製資料，則重置畫面(參考TV)，否則不重置，讓畫面不會一直跳動。
                            if (startTime == indicator.SubInfo.FirstStartTime)
                            {
                                _priceIndicator.AddRagneData(kDatas);
                                FitIndicatorTime();
                                GoToLastPoint();
                            }
                            else
                            {
                                // Each later window lies before the bars already loaded, because
                                // UnSubIndicatorsHistoryData steps StartTime back. The range is
                                // shifted by the number of bars gained, so the same bars stay on
                                // screen: a range of 400..520 with 240 new bars becomes 640..760.
                                var bakDataCount = _priceIndicator.GetMaxDataCount();
                                _priceIndicator.AddRagneData(kDatas);
                                FitIndicatorTime();
                                var offsetDataCount = _priceIndicator.GetMaxDataCount() - bakDataCount;
                                // 還原畫面
                                VisibleRange = new IndexRange((int)VisibleRange.Min + offsetDataCount, (int)VisibleRange.Max + offsetDataCount);
                            }
                        });
                    }
                }
                // !!restore data in other indicators
                else
                {
                    ((IAddData)indicator)?.AddRagneData(dataModels);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            // Runs even when parsing threw. The window is marked received and stepped one window
            // earlier; CheckNeedMoreData then decides whether that earlier window is still needed,
            // and UpdateLastSeriesInfo refreshes the header values.
            UnSubIndicatorsHistoryData(indicator.SubInfo);

            CheckNeedMoreData();

            UpdateLastSeriesInfo();
        }
        /// <summary>
        /// Minute ATM IV history. The matched indicator is used only for logging; the points, the
        /// restore flag and the unsubscribe all go through the _atmIVIndicator field.
        /// </summary>
        private void OnMinIvData(string symbol, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            if (itemCount == -1) return;
            if (!TryGetIndicator(symbol, startTime, endTime, SubDataType.ATM_IV, out var parent))
            {
                return;
            }

            WriteLog($"{parent.SubInfo}, itemCount:{itemCount}");
            if (itemCount == 0)
            {
                _atmIVIndicator.IsRestoreCompleted = true;
            }

            var dataModels = new List<DataModel>();
            try
            {
                for (var i = 0; i < itemCount; i++)
                {
                    var data = TechChartModule.QuoteService.GetMinIvData(symbol, startTime, endTime, i, piecewiseKey);
                    if (data == null)
                    {
                        WriteLog($"is null. symbol:{symbol}, {i}");
                        continue;
                    }

                    if (!GlobalFunction.GetLocalTime(data.Date, data.Time, false, out var tradingTime))
                    {
                        WriteLog($"time error!! Symbol:{symbol}, TradingDay:{data.Date}, Time:{data.Time}");
                        continue;
                    }

                    if (!GlobalFunction.CanDraw(_tradingTimes, tradingTime))
                    {
                        WriteLog($"{tradingTime} is out of tradable times, Symbol:{symbol}, TradingDay:{data.Date}, Time:{data.Time}");
                        continue;
                    }

                    // Unlike the K path there is no missing-value check; the IV is converted to
                    // double as delivered.
                    dataModels.Add(new DataModel
                    {
                        TradingTime = tradingTime,
                        Value = Convert.ToDouble(data.IV)
                    });
                }

                _atmIVIndicator.AddRagneData(dataModels);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            UnSubIndicatorsHistoryData(_atmIVIndicator.SubInfo);

            CheckNeedMoreData();

            UpdateLastSeriesInfo();
        }
        /// <summary>
        /// One PC-ratio record feeds both the OI and the volume ratio indicators, which share one
        /// SubInfo, so a single request and a single unsubscribe serve both.
        /// </summary>
        private void OnMinPCRatioData(string symbol, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            if (itemCount == -1) return;
            if (!TryGetIndicator(symbol, startTime, endTime, SubDataType.PC_Ratio, out var parent))
            {
                return;
            }

            WriteLog($"{parent.SubInfo}, itemCount:{itemCount}");
            if (itemCount == 0)
            {
                _oipcRatioIndicator.IsRestoreCompleted = true;
                _volpcRatioIndicator.IsRestoreCompleted = true;
            }

            var dataModelsOIPC = new List<DataModel>();
            var dataModelsVOLPC = new List<DataModel>();
            try
            {
                for (var i = 0; i < itemCount; i++)
                {
                    var data = TechChartModule.QuoteService.GetMinPCRatioData(symbol, startTime, endTime, i, piecewiseKey);
                    if (data == null)
                    {
                        WriteLog($"is null. symbol:{symbol}, {i}");
                        continue;
                    }

                    if (!GlobalFunction.GetLocalTime(data.Date, data.Time, false, out var tradingTime))
                    {
                        WriteLog($"time error!! Symbol:{symbol}, TradingDay:{data.Date}, Time:{data.Time}");
                        continue;
                    }

                    if (!GlobalFunction.CanDraw(_tradingTimes, tradingTime))
                    {
                        WriteLog($"{tradingTime} is out of tradable times, Symbol:{symbol}, TradingDay:{data.Date}, Time:{data.Time}");
                        continue;
                    }

                    // Ratios arrive scaled by 100 and are divided back, so 85 becomes 0.85.
                    dataModelsOIPC.Add(new DataModel
                    {
                        TradingTime = tradingTime,
                        Value = Convert.ToDouble(data.PCOIRatio) / 100
                    });

                    dataModelsVOLPC.Add(new DataModel
                    {
                        TradingTime = tradingTime,
                        Value = Convert.ToDouble(data.PCVolRatio) / 100
                    });
                }

                _oipcRatioIndicator.AddRagneData(dataModelsOIPC);
                _volpcRatioIndicator.AddRagneData(dataModelsVOLPC);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            UnSubIndicatorsHistoryData(_oipcRatioIndicator.SubInfo);

            CheckNeedMoreData();

            UpdateLastSeriesInfo();
        }
        /// <summary>
        /// One minute greeks record fans out to six indicators that share the ATM straddle
        /// indicator's SubInfo. Every list gets a point for every accepted record, so the six
        /// series stay aligned by index.
        /// </summary>
        private void OnMinGreeksData(string symbol, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            if (itemCount == -1) return;
            if (!TryGetIndicator(symbol, startTime, endTime, SubDataType.Greeks, out var parent))
            {
                return;
            }

            WriteLog($"{parent.SubInfo}, itemCount:{itemCount}");
            if (itemCount == 0)
            {
                _atmSTDTVIndicator.IsRestoreCompleted = true;
                _fivIndicator.IsRestoreCompleted = true;
                _cSkewIndicator.IsRestoreCompleted = true;
                _pSkewIndicator.IsRestoreCompleted = true;
                _cTailIndicator.IsRestoreCompleted = true;
                _pTailIndicator.IsRestoreCompleted = true;
            }

            var atmSTMTVDataModels = new List<DataModel>();
            var fivDataModels = new List<DataModel>();
            var cSkewDataModels = new List<DataModel>();
            var pSkewDataModels = new List<DataModel>();
            var rctrDataModels = new List<DataModel>();
            var rptrDataModels = new List<DataModel>();
            try
            {
                for (var i = 0; i < itemCount; i++)
                {
                    // Each value starts as NaN and stays NaN when its field is "-". A field that
                    // is neither "-" nor a number makes double.Parse throw; that ends the loop and
                    // adds nothing from this batch, though the window is still released and
                    // stepped below.
                    double atm = double.NaN, fiv = double.NaN, cskew = double.NaN, pskew = double.NaN, rctr = double.NaN, rptr = double.NaN;

                    var data = TechChartModule.QuoteService.GetMinGreeksData(symbol, startTime, endTime, i, piecewiseKey);
                    if (data == null)
                    {
                        WriteLog($"is null. symbol:{symbol}, {i}");
                        continue;
                    }

                    if (!GlobalFunction.GetLocalTime(data.Date, data.Time, false, out var tradingTime))
                    {
                        WriteLog($"time error!! Symbol:{symbol}, TradingDay:{data.Date}, Time:{data.Time}");
                        continue;
                    }

                    if (!GlobalFunction.CanDraw(_tradingTimes, tradingTime))
                    {
                        WriteLog($"{tradingTime} is out of tradable times, Symbol:{symbol}, TradingDay:{data.Date}, Time:{data.Time}");
                        continue;
                    }

                    // ATMStraddleDisplayType picks the straddle field: 0 reads ATVDollarString, 1
                    // reads ATVString, and any other value leaves NaN.
                    if (TechChartModule.GobalSetting.ATMStraddleDisplayType == 0 && data.ATVDollarString != "-")
                    {
                        atm = double.Parse(data.ATVDollarString);
                    }
                    else if (TechChartModule.GobalSetting.ATMStraddleDisplayType == 1 && data.ATVString != "-")
                    {
                        atm = double.Parse(data.ATVString);
                    }

                    if (data.FIVString != "-")
                    {
                        fiv = double.Parse(data.FIVString);
                    }

                    if (data.CSkewString != "-")
                    {
                        cskew = double.Parse(data.CSkewString);
                    }

                    if (data.PSkewString != "-")
                    {
                        pskew = double.Parse(data.PSkewString);
                    }

                    if (data.RCTRString != "-")
                    {
                        rctr = double.Parse(data.RCTRString);
                    }

                    if (data.RPTRString != "-")
                    {
                        rptr = double.Parse(data.RPTRString);
                    }

                    atmSTMTVDataModels.Add(new DataModel
                    {
                        TradingTime = tradingTime,
                        Value = atm
                    });
                    fivDataModels.Add(new DataModel
                    {
                        TradingTime = tradingTime,
                        Value = fiv
                    });
                    cSkewDataModels.Add(new DataModel
                    {
                        TradingTime = tradingTime,
                        Value = cskew
                    });
                    pSkewDataModels.Add(new DataModel
                    {
                        TradingTime = tradingTime,
                        Value = pskew
                    });
                    rctrDataModels.Add(new DataModel
                    {
                        TradingTime = tradingTime,
                        Value = rctr
                    });
                    rptrDataModels.Add(new DataModel
                    {
                        TradingTime = tradingTime,
                        Value = rptr
                    });
                }

                _atmSTDTVIndicator.AddRagneData(atmSTMTVDataModels);
                _fivIndicator.AddRagneData(fivDataModels);
                _cSkewIndicator.AddRagneData(cSkewDataModels);
                _pSkewIndicator.AddRagneData(pSkewDataModels);
                _cTailIndicator.AddRagneData(rctrDataModels);
                _pTailIndicator.AddRagneData(rptrDataModels);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            UnSubIndicatorsHistoryData(_atmSTDTVIndicator.SubInfo);

            CheckNeedMoreData();

            UpdateLastSeriesInfo();
        }

        /// <summary>
        /// Daily counterpart of OnMinKData, also used by the HV request. Times are converted with
        /// the daily flag, and no session filter is applied.
        /// </summary>
        private void OnDayKData(string symbol, int startTime, int endTime, int itemCount)
        {
            if (itemCount == -1) return;
            var periodSymbol = symbol.Replace("/A", "").Replace("/Q", "").Replace("/H", "");

            if (!TryGetIndicator(periodSymbol, startTime, endTime, SubDataType.K, out var indicator) &&
                !TryGetIndicator(periodSymbol, startTime, endTime, SubDataType.HV, out indicator))
            {
                return;
            }
            WriteLog($"{indicator.SubInfo}, itemCount:{itemCount}");

            if (itemCount == 0)
            {
                indicator.IsRestoreCompleted = true;
            }

            var kDatas = new List<KDataModel>();
            var dataModels = new List<DataModel>();
            try
            {
                for (var i = 0; i < itemCount; i++)
                {
                    var data = TechChartModule.QuoteService.GetDayKData(symbol, startTime, endTime, i);
                    if (data == null)
                    {
                        WriteLog($"is null. symbol:{symbol}, {i}");
                        continue;
                    };

                    if (!GlobalFunction.GetLocalTime(data.Date, data.Time, true, out var tradingTime))
                    {
                        WriteLog($"time error!! Symbol:{symbol}, TradingDay:{data.Date}, Time:{data.Time}");
                        continue;
                    }

                    if (data.Open != long.MinValue &&
                        data.High != long.MinValue &&
                        data.Low != long.MinValue &&
                        data.Close != long.MinValue)
                    {
                        var kData = new KDataModel();
                        // Daily bars keep only the date part, while the close-only points for HV
                        // below keep the full converted time.
                        kData.TradingTime = tradingTime.Date;
                        kData.Open = (data.Open / GlobalDefine.TCORE_PRICE);
                        kData.High = (data.High / GlobalDefine.TCORE_PRICE);
                        kData.Low = (data.Low / GlobalDefine.TCORE_PRICE);
                        kData.Close = (data.Close / GlobalDefine.TCORE_PRICE);

                        if (data.Volume != long.MinValue)
                        {
                            kData.Value = data.Volume;
                        }

                        if (data.TotalVolume != long.MinValue)
                        {
                            kData.TotalVolume = data.TotalVolume;
                        }

                        kDatas.Add(kData);
                    }

                    if (data.Close != long.MinValue)
                    {
                        dataModels.Add(new DataModel
                        {
                            TradingTime = tradingTime,
                            Value = (data.Close / GlobalDefine.TCORE_PRICE)
                        });
                    }
                }

                // !!restore data in K线
                if (indicator == _priceIndicator)
                {
                    using (_priceIndicator.ParentChartPane.Suspendable?.SuspendUpdates())
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // 如果是初次複製資料，則重置畫面(參考TV)，否則不重置，讓畫面不會一直跳動。
                            if (startTime == indicator.SubInfo.FirstStartTime)
                            {
                                _priceIndicator.AddRagneData(kDatas);
                                FitIndicatorTime();
                                GoToLastPoint();
                            }
                            else
                            {
                                var bakDataCount = _priceIndicator.GetMaxDataCount();
                                _priceIndicator.AddRagneData(kDatas);
                                FitIndicatorTime();
                                var offsetDataCount = _priceIndicator.GetMaxDataCount() - bakDataCount;
                                // 還原畫面
                                VisibleRange = new IndexRange((int)VisibleRange.Min + offsetDataCount, (int)VisibleRange.Max + offsetDataCount);
                            }
                        });
                    }
                }
                // !!restore data in other indicators
                else
                {
                    ((IAddData)indicator)?.AddRagneData(dataModels);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            UnSubIndicatorsHistoryData(indicator.SubInfo);

            CheckNeedMoreData();

            UpdateLastSeriesInfo();
        }
        /// <summary>
        /// Daily ATM IV history. Points are added only if the matched indicator really is an
        /// ATMIVIndicatorViewModel, and their times keep only the date.
        /// </summary>
        private void OnDayIvData(string symbol, int startTime, int endTime, int itemCount)
        {
            if (itemCount == -1) return;
            if (!TryGetIndicator(symbol, startTime, endTime, SubDataType.ATM_IV, out var indicator))
            {
                return;
            }

            WriteLog($"{indicator.SubInfo}, itemCount:{itemCount}");
            if (itemCount == 0)
            {
                indicator.IsRestoreCompleted = true;
            }

            var dataModels = new List<DataModel>();
            try
            {
                if (indicator is ATMIVIndicatorViewModel atmIVIndicatorViewModel)
                {
                    for (var i = 0; i < itemCount; i++)
                    {
                        var data = TechChartModule.QuoteService.GetDayIvData(symbol, startTime, endTime, i);
                        if (data == null)
                        {
                            WriteLog($"is null. symbol:{symbol}, {i}");
                            continue;
                        }

                        if (!GlobalFunction.GetLocalTime(data.Date, data.Time, true, out var tradingTime))
                        {
                            WriteLog($"time error!! Symbol:{symbol}, TradingDay:{data.Date}, Time:{data.Time}");
                            continue;
                        }

                        dataModels.Add(new DataModel
                        {
                            TradingTime = tradingTime.Date,
                            Value = Convert.ToDouble(data.IV)
                        });
                    }

                    atmIVIndicatorViewModel.AddRagneData(dataModels);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            UnSubIndicatorsHistoryData(indicator.SubInfo);

            CheckNeedMoreData();

            UpdateLastSeriesInfo();
        }
        /// <summary>
        /// Daily PC ratios use the same split into OI and volume ratios as the minute handler, but
        /// with no session filter.
        /// </summary>
        private void OnDayPCRatioData(string symbol, int startTime, int endTime, int itemCount)
        {
            if (itemCount == -1) return;
            if (!TryGetIndicator(symbol, startTime, endTime, SubDataType.PC_Ratio, out var parent))
            {
                return;
            }

            WriteLog($"{parent.SubInfo}, itemCount:{itemCount}");
            if (itemCount == 0)
            {
                _oipcRatioIndicator.IsRestoreCompleted = true;
                _volpcRatioIndicator.IsRestoreCompleted = true;
            }

            var dataModelsOIPC = new List<DataModel>();
            var dataModelsVOLPC = new List<DataModel>();
            try
            {
                for (var i = 0; i < itemCount; i++)
                {
                    var data = TechChartModule.QuoteService.GetDayPCRatioData(symbol, startTime, endTime, i);
                    if (data == null)
                    {
                        WriteLog($"is null. symbol:{symbol}, {i}");
                        continue;
                    }

                    if (!GlobalFunction.GetLocalTime(data.Date, data.Time, true, out var tradingTime))
                    {
                        WriteLog($"time error!! Symbol:{symbol}, TradingDay:{data.Date}, Time:{data.Time}");
                        continue;
                    }

                    dataModelsOIPC.Add(new DataModel
                    {
                        TradingTime = tradingTime,
                        Value = Convert.ToDouble(data.PCOIRatio) / 100
                    });
                    dataModelsVOLPC.Add(new DataModel
                    {
                        TradingTime = tradingTime,
                        Value = Convert.ToDouble(data.PCVolRatio) / 100
                    });
                }

                _oipcRatioIndicator.AddRagneData(dataModelsOIPC);
                _volpcRatioIndicator.AddRagneData(dataModelsVOLPC);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            UnSubIndicatorsHistoryData(_oipcRatioIndicator.SubInfo);

            CheckNeedMoreData();

            UpdateLastSeriesInfo();
        }
        /// <summary>
        /// Daily greeks mirror the minute handler, except that the straddle value always comes from
        /// ATVDollarString, whatever ATMStraddleDisplayType says.
        /// </summary>
        private void OnDayGreeksData(string symbol, int startTime, int endTime, int itemCount)
        {
            if (itemCount == -1) return;
            if (!TryGetIndicator(symbol, startTime, endTime, SubDataType.Greeks, out var parent))
            {
                return;
            }

            WriteLog($"{parent.SubInfo}, itemCount:{itemCount}");
            if (itemCount == 0)
            {
                _atmSTDTVIndicator.IsRestoreCompleted = true;
                _fivIndicator.IsRestoreCompleted = true;
                _cSkewIndicator.IsRestoreCompleted = true;
                _pSkewIndicator.IsRestoreCompleted = true;
                _cTailIndicator.IsRestoreCompleted = true;
                _pTailIndicator.IsRestoreCompleted = true;
            }

            var atmSTMTVDataModels = new List<DataModel>();
            var fivDataModels = new List<DataModel>();
            var cSkewDataModels = new List<DataModel>();
            var pSkewDataModels = new List<DataModel>();
            var rctrDataModels = new List<DataModel>();
            var rptrDataModels = new List<DataModel>();
            try
            {
                for (var i = 0; i < itemCount; i++)
                {
                    double atm = double.NaN, fiv = double.NaN, cskew = double.NaN, pskew = double.NaN, rctr = double.NaN, rptr = double.NaN;

                    var data = TechChartModule.QuoteService.GetDayGreeksData(symbol, startTime, endTime, i);
                    if (data == null)
                    {
                        WriteLog($"is null. symbol:{symbol}, {i}");
                        continue;
                    }

                    if (!GlobalFunction.GetLocalTime(data.Date, data.Time, true, out var tradingTime))
                    {
                        WriteLog($"time error!! Symbol:{symbol}, TradingDay:{data.Date}, Time:{data.Time}");
                        continue;
                    }

                    if (data.ATVDollarString != "-")
                    {
                        atm = double.Parse(data.ATVDollarString);
                    }

                    if (data.FIVString != "-")
                    {
                        fiv = double.Parse(data.FIVString);
                    }

                    if (data.CSkewString != "-")
                    {
                        cskew = double.Parse(data.CSkewString);
                    }

                    if (data.PSkewString != "-")
                    {
                        pskew = double.Parse(data.PSkewString);
                    }

                    if (data.RCTRString != "-")
                    {
                        rctr = double.Parse(data.RCTRString);
                    }

                    if (data.RPTRString != "-")
                    {
                        rptr = double.Parse(data.RPTRString);
                    }

                    atmSTMTVDataModels.Add(new DataModel
                    {
                        TradingTime = tradingTime,
                        Value = atm
                    });
                    fivDataModels.Add(new DataModel
                    {
                        TradingTime = tradingTime,
                        Value = fiv
                    });
                    cSkewDataModels.Add(new DataModel
                    {
                        TradingTime = tradingTime,
                        Value = cskew
                    });
                    pSkewDataModels.Add(new DataModel
                    {
                        TradingTime = tradingTime,
                        Value = pskew
                    });
                    rctrDataModels.Add(new DataModel
                    {
                        TradingTime = tradingTime,
                        Value = rctr
                    });
                    rptrDataModels.Add(new DataModel
                    {
                        TradingTime = tradingTime,
                        Value = rptr
                    });
                }

                _atmSTDTVIndicator.AddRagneData(atmSTMTVDataModels);
                _fivIndicator.AddRagneData(fivDataModels);
                _cSkewIndicator.AddRagneData(cSkewDataModels);
                _pSkewIndicator.AddRagneData(pSkewDataModels);
                _cTailIndicator.AddRagneData(rctrDataModels);
                _pTailIndicator.AddRagneData(rptrDataModels);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            UnSubIndicatorsHistoryData(_atmSTDTVIndicator.SubInfo);

            CheckNeedMoreData();

            UpdateLastSeriesInfo();
        }

        #endregion
        #region Method

        /// <summary>
        /// 更新y軸間距
        /// </summary>
        public void UpdateSeriesInfoMargin()
        {
            // Queued at ContextIdle so it runs after layout, when ActualWidth is valid. The header
            // is pushed right of the widest visible left-aligned Y axis plus 15, so axes 48 and 62
            // wide give a left margin of 77.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    double maxWidth = 0;
                    foreach (var numericAxis in FindVisualChildren<NumericAxisForMvvm>(View))
                    {
                        if (numericAxis != null && numericAxis.AxisAlignment == AxisAlignment.Left && numericAxis.Visibility == Visibility.Visible)
                        {
                            maxWidth = Math.Max(maxWidth, numericAxis.ActualWidth);
                        }
                    }
                    SeriesInfoMargin = new Thickness(maxWidth + 15, 15, 0, 0);
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }

            }, DispatcherPriority.ContextIdle);
        }
        /// <summary>
        /// 回到最後一根K棒
        /// </summary>
        public void GoToLastPoint()
        {
            // Shows about four hours of bars ending at the last one. Traced: a PeriodType value of
            // 5 gives 240 / 5 = 48 bars and a right gap of (int)(48 / 8.571428) = 5. With 1000
            // bars the request is 952..1005, which the VisibleRange setter then clamps. OneDay and
            // a zero period keep 240 bars.
            try
            {
                // 計算要顯示到第幾根，60是一小時的分鐘數
                int totalVisibleCount = 60 * 4;
                if (PeriodType != 0 && PeriodType != PeriodType.OneDay)
                {
                    totalVisibleCount /= (int)PeriodType;
                }

                int rightOffset = (int)(totalVisibleCount / 8.571428);
                int dataCount = _priceIndicator.GetMaxDataCount();
                // With fewer bars than the window holds, the start is clamped to 0 instead of
                // going negative.
                int firstVisible = dataCount - totalVisibleCount < 0 ? 0 : dataCount - totalVisibleCount;

                VisibleRange = new IndexRange(firstVisible, dataCount + rightOffset);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        /// <summary>
        /// 更新游標上的資訊
        /// </summary>
        /// <param name="index"></param>
        private void UpdateSeriesInfo(int index)
        {
            // Runs synchronously on the dispatcher, so the background queue tasks that call it
            // wait until every indicator on every pane has updated its header for that index.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    foreach (var chartPane in ChartPaneViewModels)
                    {
                        foreach (var indicator in chartPane.Indicators)
                        {
                            indicator.UpdateSeriesInfo(index);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            });
        }
        /// <summary>
        /// 滑鼠不指到圖表時，主圖要顯示的最後一筆資訊
        /// </summary>
        private void UpdateLastSeriesInfo()
        {
            // Shows the latest price bar; with no price indicator, index 0 is used.
            UpdateSeriesInfo(_priceIndicator?.GetLastDataIndex() ?? 0);
        }
        /// <summary>
        /// 此symbol重新讀取K線和Indicator的方法<br />
        /// 注意!! 會刪掉此symbol不可使用的indicators，然後再重繪。
        /// </summary>
        /// <param name="symbol"></param>
        private void Reload(string symbol)
        {
            // Every indicator field is reloaded for the new symbol, not only those on panes.
            // Real-time subscriptions are then requested for the seven SubInfo owners; the
            // PC-ratio pair share one SubInfo, as do the six greeks, and TrySubRealTimeData skips
            // any entry already listed.
            try
            {
                // 移除此symbol不可使用的指標
                var indicatorsBak = _indicatorsOnPane.ToArray();
                // A snapshot is taken first because RemoveSelf changes the pane collections the
                // loop would otherwise be reading. Removal happens on the UI thread with the price
                // pane's updates suspended.
                using (_priceIndicator?.ParentChartPane?.Suspendable?.SuspendUpdates())
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        foreach (var indicatorViewModel in indicatorsBak)
                        {
                            if ((!CanAddOIPCRatio && indicatorViewModel is OIPCRatioIndicatorViewModel) ||
                                (!CanAddVolPCRatio && indicatorViewModel is VolumnPCRatioIndicatorViewModel) ||
                                (!CanAddATMIv && indicatorViewModel is ATMIVIndicatorViewModel) ||
                                (!CanAddRV && indicatorViewModel is RVIndicatorViewModel) ||
                                (!CanAddHV && indicatorViewModel is HVIndicatorViewModel) ||
                                (!CanAddGreeks && indicatorViewModel.SubInfo?.SubDataType == SubDataType.Greeks) ||
                                (!CanAddGreeks && indicatorViewModel is SpreadIndicatorViewModel))
                            {
                                indicatorViewModel.RemoveSelf();
                            }
                        }
                    });
                }

                // Digits are applied before the price indicator reloads, so its labels use the new
                // symbol's precision.
                _priceIndicator?.SetDigits(_digits);

                _priceIndicator?.Reload(symbol);
                _atmIVIndicator?.Reload(symbol);
                _spreadIndicator?.Reload(symbol);
                _rvIndicator?.Reload(symbol);
                _hvIndicator?.Reload(symbol);
                _oipcRatioIndicator?.Reload(symbol);
                _volpcRatioIndicator?.Reload(symbol);
                _atmSTDTVIndicator?.Reload(symbol);
                _fivIndicator?.Reload(symbol);
                _cSkewIndicator?.Reload(symbol);
                _pSkewIndicator?.Reload(symbol);
                _cTailIndicator?.Reload(symbol);
                _pTailIndicator?.Reload(symbol);

                TrySubRealTimeData(_priceIndicator?.SubInfo);
                TrySubRealTimeData(_oipcRatioIndicator?.SubInfo);
                TrySubRealTimeData(_atmIVIndicator?.SubInfo);
                TrySubRealTimeData(_spreadIndicator?.SubInfo);
                TrySubRealTimeData(_atmSTDTVIndicator?.SubInfo);
                TrySubRealTimeData(_rvIndicator?.SubInfo);
                TrySubRealTimeData(_hvIndicator?.SubInfo);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        #endregion
        #region Command function

        /// <summary>
        /// 匯出資料
        /// </summary>
        public void OnExportData()
        {
            // Export is refused while loading. The selection dialog runs modally and is offered
            // only the types now on panes. Only the first on-pane indicator of each chosen type is
            // exported, and the OneDay flag is passed to ExcelHelper.Export.
            if (IsLoading) return;

            var indicators = _indicatorsOnPane.ToArray();
            var exportWindow = new ExportDataSelectorView(indicators.Select(i => i.IndicatorType).ToList());
            if (exportWindow.ShowDialog() == true)
            {
                var exportIndicatorTypes = exportWindow.GetExportIndicatorType();
                if (exportIndicatorTypes.Count == 0) return;
                // The data are gathered and written on a thread-pool task from the snapshot taken
                // before the dialog opened, so pane changes made meanwhile do not affect the
                // export.
                Task.Run(() =>
                {
                    try
                    {
                        var exportInfos = new List<ExportInfo>();
                        foreach (var indicatorType in exportIndicatorTypes)
                        {
                            var indicator = indicators.FirstOrDefault(i => i.IndicatorType == indicatorType);
                            if (indicator != null)
                            {
                                exportInfos.AddRange(indicator.GetExportData());
                            }
                        }

                        ExcelHelper.Export(exportWindow.OutputPath, exportInfos, PeriodType == PeriodType.OneDay);
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"{ex}", true);
                    }
                });
            }
        }
        /// <summary>
        /// 重讀當前symbol的K線和指標
        /// </summary>
        public void OnReload()
        {
            // The mask covers the chart until CheckNeedMoreData finds no indicator still loading
            // and clears ShowChartMask.
            WriteLog();
            ShowChartMask = true;
            Reload(Symbol);
            CheckNeedMoreData();
        }
        /// <summary>
        /// 刪除繪圖物件
        /// </summary>
        private void OnDeleteAnnotation()
        {
            // The selection is read again after removal, so the edit panel closes unless another
            // annotation in the first pane is still selected.
            if (SelectedAnnotation != null)
            {
                ChartPaneViewModels.FirstOrDefault()?.Annotations.Remove(SelectedAnnotation);
                IsEditPanelVisible = SelectedAnnotation != null;
            }
        }
        /// <summary>
        /// 增加Indicator
        /// </summary>
        /// <param name="indicatorType"></param>
        private void OnAddIndicator(IndicatorType indicatorType)
        {
            // Adding Cskew or Ctail also adds its partner, but only the first indicator's result
            // drives the follow-up below. AddIndicator returns null for a type already on a pane,
            // and then nothing more happens.
            var addedIndicator = AddIndicator(indicatorType);
            // Cskew與Pskew、Ctail與Ptail成對加入
            if (indicatorType == IndicatorType.Cskew)
            {
                AddIndicator(IndicatorType.Pskew);
            }
            else if (indicatorType == IndicatorType.Ctail)
            {
                AddIndicator(IndicatorType.Ptail);
            }

            if (addedIndicator != null)
            {
                ResetChartPaneLastProperty();

                ResetUpAndDownProperty();

                // 即時訂閱符合requestIndex的商品
                if (addedIndicator.SubInfo != null)
                {
                    // Indicators without a SubInfo get no subscription or history request here.
                    TrySubRealTimeData(addedIndicator.SubInfo);

                    CheckNeedMoreData();
                }
                
                if (_priceIndicator != null)
                {
                    UpdateLastSeriesInfo();
                }
            }
        }
        /// <summary>
        /// 核心功能，增加Indicator
        /// </summary>
        /// <param name="indicatorType">要新增的Indicator</param>
        /// <param name="targetChartPane">會加入該Pane中，若為null則自行判定</param>
        /// <returns>回傳新增好的Indicator</returns>
        public IndicatorViewModelBase AddIndicator(IndicatorType indicatorType, ChartPaneViewModelBase targetChartPane = null)
        {
            // A type already present on any pane is rejected with null, so each type appears at
            // most once per chart.
            if (CheckIndicatorTypeExist(indicatorType))
            {
                return null;
            }

            IndicatorViewModelBase indicator = null;
            var chartPane = targetChartPane;

            // Everything runs inside a synchronous dispatcher call, so AddIndicator may be called
            // from any thread. An exception is logged, and the method returns whatever indicator
            // was assigned before it, possibly null. The overlay and volume types read
            // _priceIndicator, so Price must be added first.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    WriteLog($"{indicatorType}");

                    switch (indicatorType)
                    {
                        // 根據所按的選項，將各Pane、ViewModels設定並指配到畫面上
                        case IndicatorType.Price: // Price執行打底動作
                            if (chartPane == null)
                            {
                                // A new Price pane is flagged as both first and last. When the
                                // caller supplies a target pane, that pane is used instead and the
                                // caller is responsible for adding it to ChartPaneViewModels.
                                chartPane = new ChartPaneViewModel(this, true) { IsFirstPane = true, IsLastChartPane = true };
                            }

                            chartPane.SetDigits(_digits);
                            // A new price indicator is built each time Price is added, unlike the
                            // reused fields of the other families. It subscribes to K data for the
                            // chart symbol at the current period.
                            _priceIndicator = new PriceIndicatorViewModel(SymbolName, PeriodType, _digits);
                            indicator = _priceIndicator;
                            _priceIndicator.SetSubInfo(Symbol, SubDataType.K, _periodType);
                            _priceIndicator.DeleteAction += OnDeleteIndicator;
                            chartPane.AddIndicator(_priceIndicator);

                            _indicatorsSet.Add(_priceIndicator);
                            break;
                        case IndicatorType.Vol:
                            // The volume colouring reads the price indicator's OHLC data series
                            // together with the volume indicator's own up and down colours.
                            indicator = new VolumnIndicatorViewModel(_priceIndicator, PeriodType);
                            ((VolumnIndicatorViewModel)indicator).SetPaletteProvider(new VolumePaletteProvider(_priceIndicator.RenderableSeriesViewModel.DataSeries as OhlcDataSeries<DateTime, double>,
                                ((VolumnIndicatorViewModel)indicator).DefaultUpWickColor,
                                ((VolumnIndicatorViewModel)indicator).DefaultDownWickColor,
                                new SolidColorBrush(((VolumnIndicatorViewModel)indicator).DefaultUpFillColor),
                                new SolidColorBrush(((VolumnIndicatorViewModel)indicator).DefaultDownFillColor)));

                            indicator.DeleteAction += OnDeleteIndicator;

                            // Overlay types join the price pane unless a target pane is given.
                            if (chartPane == null)
                            {
                                chartPane = _priceIndicator.ParentChartPane;
                            }
                            break;
                        case IndicatorType.Sma:
                            indicator = new SMAIndicatorViewModel(_priceIndicator, PeriodType);
                            indicator.DeleteAction += OnDeleteIndicator;

                            if (chartPane == null)
                            {
                                chartPane = _priceIndicator.ParentChartPane;
                            }
                            break;
                        case IndicatorType.Ema:
                            indicator = new EMAIndicatorViewModel(_priceIndicator, PeriodType);
                            indicator.DeleteAction += OnDeleteIndicator;

                            if (chartPane == null)
                            {
                                chartPane = _priceIndicator.ParentChartPane;
                            }
                            break;
                        case IndicatorType.Boll:
                            indicator = new BOLLIndicatorViewModel(_priceIndicator, PeriodType);
                            indicator.DeleteAction += OnDeleteIndicator;

                            if (chartPane == null)
                            {
                                chartPane = _priceIndicator.ParentChartPane;
                            }
                            break;
                        /**
                         * 以下指標有各自的副圖，故建立獨立的ChartPane
                         */
                        case IndicatorType.Macd:
                            // Each of these types gets a new pane of its own unless a target pane
                            // is given.
                            if (chartPane == null)
                            {
                                chartPane = new ChartPaneViewModel(this, true);
                            }

                            indicator = new MACDIndicatorViewModel(_priceIndicator, PeriodType);
                            indicator.DeleteAction += OnDeleteIndicator;
                            break;
                        case IndicatorType.Dmi:
                            if (chartPane == null)
                            {
                                chartPane = new ChartPaneViewModel(this, true);
                            }

                            indicator = new DMIIndicatorViewModel(_priceIndicator, PeriodType);
                            indicator.DeleteAction += OnDeleteIndicator;
                            break;
                        case IndicatorType.Rsi:
                            if (chartPane == null)
                            {
                                chartPane = new ChartPaneViewModel(this, true);
                            }

                            indicator = new RSIIndicatorViewModel(_priceIndicator, PeriodType);
                            indicator.DeleteAction += OnDeleteIndicator;
                            break;
                        case IndicatorType.Skd:
                            if (chartPane == null)
                            {
                                chartPane = new ChartPaneViewModel(this, true);
                            }

                            indicator = new SKDIndicatorViewModel(_priceIndicator, PeriodType);
                            indicator.DeleteAction += OnDeleteIndicator;
                            break;
                        case IndicatorType.Atm_iv:
                            if (chartPane == null)
                            {
                                chartPane = new ChartPaneViewModel(this, true);
                            }
                            // IVDisplayType 0 means two decimals and any other value four,
                            // matching the format string given to the indicator.
                            chartPane.SetDigits(TechChartModule.GobalSetting.IVDisplayType == 0 ? 2 : 4);
                            if (_atmIVIndicator == null)
                            {
                                _atmIVIndicator = new ATMIVIndicatorViewModel(PeriodType, TechChartModule.GobalSetting.IVDisplayType == 0 ? "0.00" : "0.0000");
                                _atmIVIndicator.DeleteAction += OnDeleteIndicator;
                                _atmIVIndicator.SetSubInfo(Symbol, SubDataType.ATM_IV, _periodType);
                            }
                            indicator = _atmIVIndicator;
                            break;
                        case IndicatorType.Oi_pc_ratio:
                        case IndicatorType.Volume_pc_ratio:
                            if (chartPane == null)
                            {
                                chartPane = new ChartPaneViewModel(this, true);
                            }

                            // Both PC ratio indicators are built together. The volume ratio owns
                            // the SubInfo and the OI ratio shares it, so one request and one
                            // real-time subscription serve both. Both go into _indicatorsSet even
                            // when only one is on a pane.
                            if (_oipcRatioIndicator == null)
                            {
                                _volpcRatioIndicator = new VolumnPCRatioIndicatorViewModel(PeriodType);
                                _volpcRatioIndicator.SetSubInfo(Symbol, SubDataType.PC_Ratio, _periodType);
                                _volpcRatioIndicator.DeleteAction += OnDeleteIndicator;

                                _oipcRatioIndicator = new OIPCRatioIndicatorViewModel(PeriodType);
                                _oipcRatioIndicator.ShareSubInfo(_volpcRatioIndicator.SubInfo);
                                _oipcRatioIndicator.DeleteAction += OnDeleteIndicator;
                            }
                            // The requested member of the pair is returned and placed on the pane
                            // below.
                            indicator = (indicatorType == IndicatorType.Oi_pc_ratio) ? _oipcRatioIndicator : _volpcRatioIndicator;
                            _indicatorsSet.Add(_oipcRatioIndicator);
                            _indicatorsSet.Add(_volpcRatioIndicator);
                            break;
                        // 以下會建立同一個ChartPane
                        case IndicatorType.Atm_std_tv:
                        case IndicatorType.Cskew:
                        case IndicatorType.Pskew:
                        case IndicatorType.Ctail:
                        case IndicatorType.Ptail:
                        case IndicatorType.Fiv:
                            if (chartPane == null)
                            {
                                chartPane = new ChartPaneViewModel(this, true);
                            }

                            // All six greeks-family indicators are built together the first time
                            // any of them is added, and they share the straddle indicator's
                            // SubInfo. CSkew is given the PSkew instance and CTail the PTail
                            // instance at construction.
                            if (_atmSTDTVIndicator == null)
                            {
                                _atmSTDTVIndicator = new ATMSTDTVIndicatorViewModel(PeriodType, TechChartModule.GobalSetting.ATMStraddleDisplayType == 0 ? "0.00" : "0.0000");
                                _atmSTDTVIndicator.SetSubInfo(Symbol, SubDataType.Greeks, _periodType);
                                _atmSTDTVIndicator.DeleteAction += OnDeleteIndicator;

                                _fivIndicator = new FIVIndicatorViewModel(PeriodType, TechChartModule.GobalSetting.IVDisplayType == 0 ? "0.00" : "0.0000");
                                _fivIndicator.ShareSubInfo(_atmSTDTVIndicator.SubInfo);
                                _fivIndicator.DeleteAction += OnDeleteIndicator;

                                _pSkewIndicator = new PSkewIndicatorViewModel(PeriodType);
                                _pSkewIndicator.ShareSubInfo(_atmSTDTVIndicator.SubInfo);
                                _pSkewIndicator.DeleteAction += OnDeleteIndicator;

                                _pTailIndicator = new PTailIndicatorViewModel(PeriodType);
                                _pTailIndicator.ShareSubInfo(_atmSTDTVIndicator.SubInfo);
                                _pTailIndicator.DeleteAction += OnDeleteIndicator;

                                _cSkewIndicator = new CSkewIndicatorViewModel(PeriodType, _pSkewIndicator);
                                _cSkewIndicator.ShareSubInfo(_atmSTDTVIndicator.SubInfo);
                                _cSkewIndicator.DeleteAction += OnDeleteIndicator;

                                _cTailIndicator = new CTailIndicatorViewModel(PeriodType, _pTailIndicator);
                                _cTailIndicator.ShareSubInfo(_atmSTDTVIndicator.SubInfo);
                                _cTailIndicator.DeleteAction += OnDeleteIndicator;

                                _indicatorsSet.Add(_atmSTDTVIndicator);

                                _indicatorsSet.Add(_fivIndicator);
                                _indicatorsSet.Add(_pSkewIndicator);
                                _indicatorsSet.Add(_pTailIndicator);
                                _indicatorsSet.Add(_cSkewIndicator);
                                _indicatorsSet.Add(_cTailIndicator);
                            }

                            // Only the requested family member is returned and placed; all six
                            // stay in _indicatorsSet.
                            if (indicatorType == IndicatorType.Atm_std_tv)
                            {
                                indicator = _atmSTDTVIndicator;
                            }
                            else if (indicatorType == IndicatorType.Fiv)
                            {
                                indicator = _fivIndicator;
                            }
                            else if (indicatorType == IndicatorType.Cskew)
                            {
                                indicator = _cSkewIndicator;
                            }
                            else if (indicatorType == IndicatorType.Pskew)
                            {
                                indicator = _pSkewIndicator;
                                if (chartPane == null)
                                {
                                    chartPane = _cSkewIndicator.ParentChartPane;
                                }
                            }
                            else if (indicatorType == IndicatorType.Ctail)
                            {
                                indicator = _cTailIndicator;
                            }
                            else if (indicatorType == IndicatorType.Ptail)
                            {
                                indicator = _pTailIndicator;
                                if (chartPane == null)
                                {
                                    chartPane = _cTailIndicator.ParentChartPane;
                                }
                            }
                            break;
                        case IndicatorType.Spread:
                            if (chartPane == null)
                            {
                                chartPane = new ChartPaneViewModel(this, true);
                            }

                            if (_spreadIndicator == null)
                            {
                                // The spread symbol comes from EditSpread and is subscribed as K
                                // data. _priceIndicator must exist, because its ValueFormat is
                                // borrowed.
                                _spreadIndicator = new SpreadIndicatorViewModel(PeriodType, _priceIndicator.ValueFormat);
                                _spreadIndicator.DeleteAction += OnDeleteIndicator;
                                var spreadSymbol = _spreadIndicator.EditSpread(Symbol);
                                _spreadIndicator.SetSubInfo(spreadSymbol, SubDataType.K, _periodType);
                            }
                            indicator = _spreadIndicator;
                            break;
                        case IndicatorType.RV:
                            if (chartPane == null)
                            {
                                chartPane = new ChartPaneViewModel(this, true);
                            }

                            if (_rvIndicator == null)
                            {
                                _rvIndicator = new RVIndicatorViewModel(PeriodType);
                                _rvIndicator.SetSourceSymbol(Symbol);
                                // RV's parameter and user-defined symbol depend on the current
                                // period. Changing the parameter later reloads the RV series and
                                // asks for more history; the handler is attached only once because
                                // the instance is reused.
                                var param = _rvIndicator.GetRvParam((int)PeriodType);
                                var userDefineSymbol = _rvIndicator.GetRvSymbol((int)PeriodType, _rvIndicator.Param);
                                _rvIndicator.DeleteAction += OnDeleteIndicator;
                                _rvIndicator.SetSubInfo(userDefineSymbol, SubDataType.RV, _periodType, param, _rvIndicator.FirstSubDays, _rvIndicator.NextSubDays);
                                _rvIndicator.ParamChanged += (int period) =>
                                {
                                    _rvIndicator.Reload(Symbol);
                                    CheckNeedMoreData();
                                };
                            }
                            indicator = _rvIndicator;
                            break;
                        case IndicatorType.HV:
                            if (chartPane == null)
                            {
                                chartPane = new ChartPaneViewModel(this, true);
                            }

                            if (_hvIndicator == null)
                            {
                                _hvIndicator = new HVIndicatorViewModel(PeriodType);
                                // HV's parameter and user-defined symbol depend on the chart
                                // symbol, not the period. A parameter change reloads HV and
                                // requests more history, just as for RV.
                                var param = _hvIndicator.GetHvParam(Symbol);
                                var userDefine = _hvIndicator.GetHvSymbol(Symbol, _hvIndicator.Param);
                                _hvIndicator.DeleteAction += OnDeleteIndicator;
                                _hvIndicator.SetSubInfo(userDefine, SubDataType.HV, _periodType, param);
                                _hvIndicator.ParamChanged += (int period) =>
                                {
                                    _hvIndicator.Reload(Symbol); 
                                    CheckNeedMoreData();
                                };
                            }
                            indicator = _hvIndicator;
                            break;
                        default:
                            indicator = null;
                            break;
                    }

                    // The pane is appended to ChartPaneViewModels only when this method chose it
                    // and it is not already listed; a supplied target pane is left to the caller.
                    // Every placed indicator is also recorded in _indicatorsSet.
                    if (chartPane != null && indicator != null)
                    {
                        // AddIndicator避免重複加入
                        if (!chartPane.Indicators.Contains(indicator))
                        {
                            chartPane.AddIndicator(indicator);
                        }
                        if (targetChartPane == null && !ChartPaneViewModels.Contains(chartPane))
                        {
                            ChartPaneViewModels.Add(chartPane);
                        }

                        _indicatorsSet.Add(indicator);
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            });
            return indicator;
        }
        /// <summary>
        /// 右下角回到最後一筆的按鈕觸發
        /// </summary>
        private void OnGoToLastPoint()
        {
            try
            {
                // Scrolls to the end while keeping the current width, animating the axis over 500
                // ms. Traced with 1050 bars, MinFakeDataCount 50, width 100 and PeriodType value
                // 1: end = 50 + (int)(1000 * 1.12) = 1170; GetGoodRange caps it at 1050 +
                // (int)(100 * 0.107) = 1060; Min is then reset to 1060 - 100 = 960.
                if (ChartPaneViewModels?[0]?.XAxisLabelProvider != null)
                {
                    if (ChartPaneViewModels[0].Indicators?[0] != null)
                    {
                        var triggeringDataCount = 0;

                        // Daily charts count no fake bars, so triggeringDataCount stays 0.
                        if (PeriodType != PeriodType.OneDay)
                        {
                            triggeringDataCount = ChartPaneViewModels[0].Indicators[0].MinFakeDataCount;
                        }

                        var endIndex = ChartPaneViewModels[0].Indicators[0].GetMaxDataCount() - triggeringDataCount;

                        const double rightSpaceRatio = 1.12;
                        endIndex = triggeringDataCount + (int)(endIndex * rightSpaceRatio);

                        // 保持目前Visible數量不變，所以將起始位置設定成endIndex - (目前Visible數量)
                        var startIndex = endIndex - (int)VisibleRange.Diff;
                        startIndex = startIndex < 0 ? 0 : startIndex;

                        var newVisibleRange = new IndexRange(startIndex, endIndex);
                        newVisibleRange = GetGoodRange(newVisibleRange);
                        // 先計算最後一筆置底後的位置，再與目前可視數量計算，取得起始位置
                        newVisibleRange.Min = newVisibleRange.Max - (int)VisibleRange.Diff;

                        ChartPaneViewModels[0].XAxisLabelProvider.ParentAxis.AnimateVisibleRangeTo(newVisibleRange,
                            TimeSpan.FromMilliseconds(500));
                        WriteLog();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        /// <summary>
        /// 切換釘圖Mode支援Zoom、Pan、CreateAnnotation
        /// </summary>
        /// <param name="modifierType"></param>
        private void OnModifierModeChanged(ModifierType modifierType)
        {
            // Pan and Zoom switch each other off and end annotation mode. _modifierType remembers
            // the last active one, or None, so that leaving annotation mode can restore it.
            try
            {
                switch (modifierType)
                {
                    case ModifierType.Pan:
                        IsPanModeEnable = !IsPanModeEnable;

                        if (IsPanModeEnable)
                        {
                            _modifierType = ModifierType.Pan;
                        }
                        else
                        {
                            _modifierType = ModifierType.None;
                        }

                        IsZoomModeEnable = false;
                        IsCreateAnnotationEnable = false;
                        break;
                    case ModifierType.Zoom:
                        IsZoomModeEnable = !IsZoomModeEnable;

                        if (IsZoomModeEnable)
                        {
                            _modifierType = ModifierType.Zoom;
                        }
                        else
                        {
                            _modifierType = ModifierType.None;
                        }

                        IsPanModeEnable = false;
                        IsCreateAnnotationEnable = false;
                        break;
                    case ModifierType.CreateAnnotation:
                        // The caller has already set IsCreateAnnotationEnable. Entering annotation
                        // mode turns Pan and Zoom off without changing _modifierType; leaving it
                        // turns back on whichever of the two was active.
                        if (IsCreateAnnotationEnable)
                        {
                            IsZoomModeEnable = false;
                            IsPanModeEnable = false;
                        }
                        else
                        {
                            if (_modifierType == ModifierType.Pan)
                            {
                                IsPanModeEnable = true;
                            }
                            else if (_modifierType == ModifierType.Zoom)
                            {
                                IsZoomModeEnable = true;
                            }
                        }
                        break;
                }

                WriteLog($"{modifierType}");
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        /// <summary>
        /// 適當的顯示位置
        /// </summary>
        private void OnFitVisibleRange()
        {
            // Fits the view to the real data; here lastVisible holds the start and firstVisible
            // the end. Traced with 240 real bars, PeriodType value 5 and 1000 bars in all: start =
            // 1000 - 48 = 952, end = 952 + (int)(48 * 1.12) = 1005. The range is then clamped and
            // animated over 800 ms.
            try
            {
                if (ChartPaneViewModels?[0]?.XAxisLabelProvider != null)
                {
                    if (ChartPaneViewModels[0].Indicators?[0] != null)
                    {
                        var firstIndex = (int)VisibleRange.Min;
                        var endlIndex = (int)VisibleRange.Max;
                        var totalVisibleCount = ChartPaneViewModels[0].Indicators[0].GetMaxRealDataCount();
                        if (PeriodType != 0 && PeriodType != PeriodType.OneDay)
                        {
                            totalVisibleCount /= (int)PeriodType;
                        }

                        var lastVisible = ChartPaneViewModels[0].Indicators[0].GetMaxDataCount() - totalVisibleCount;
                        // 考虑可视区间，令最后显示的k线右侧有x根空白
                        const double rightSpaceRatio = 1.12;
                        var firstVisible = lastVisible + (int)(totalVisibleCount * rightSpaceRatio);
                        var newVisibleRange = new IndexRange(lastVisible, firstVisible);
                        newVisibleRange = GetGoodRange(newVisibleRange);
                        ChartPaneViewModels[0].XAxisLabelProvider.ParentAxis.AnimateVisibleRangeTo(newVisibleRange,
                            TimeSpan.FromMilliseconds(800));
                        WriteLog();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        #endregion
        #region Chart mouse event

        private void OnChartMouseDown()
        {

        }
        private void OnChartMouseUp()
        {
            // A drag ends when the mouse is released, so more history may be needed for the range
            // just panned to.
            CheckNeedMoreData();
        }
        private void OnChartMouseLeave()
        {
            // Leaving the chart returns the header to the latest bar and lets real-time updates
            // refresh it again.
            _isMouseHover = false;
            if (_priceIndicator != null)
            {
                UpdateLastSeriesInfo();
            }
        }
        private void OnMoveIndicatorUp(IndicatorViewModelBase obj)
        {
            WriteLog($"{obj?.IndicatorType}");
            if (obj != null && obj.ParentChartPane != null)
            {
                // Moving up from the top pane needs at least two indicators there; the indicator
                // then gets a new pane inserted above. From any lower pane it joins the pane
                // above. A lone indicator in the top pane does not move.
                var index = ChartPaneViewModels.IndexOf(obj.ParentChartPane);
                if (index == -1)
                {
                    WriteLog($"can not find pane!");
                    return;
                }
                // 要新增子圖
                if (index == 0 && obj.ParentChartPane.Indicators.Count >= 2)
                {
                    obj.ParentChartPane.RemoveIndicator(obj);
                    var newChartPane = new ChartPaneViewModel(this, true);
                    newChartPane.AddIndicator(obj);

                    // The collection is rebuilt with Clear and AddRange on the UI thread, so the
                    // new pane's position reaches the bound view.
                    var chartPanesBak = ChartPaneViewModels.ToList();
                    chartPanesBak.Insert(index, newChartPane);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ChartPaneViewModels.Clear();
                        ChartPaneViewModels.AddRange(chartPanesBak);
                    });

                    ResetChartPaneLastProperty();

                    // 先加上下移動的判斷
                    ResetUpAndDownProperty();
                }
                // indicator移動
                else if (index > 0)
                {
                    obj.ParentChartPane.RemoveIndicator(obj);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ChartPaneViewModels[index - 1].AddIndicator(obj);
                    });

                    ResetChartPaneLastProperty();

                    // 先加上下移動的判斷
                    ResetUpAndDownProperty();
                }
            }
        }
        private void OnMoveIndicatorDown(IndicatorViewModelBase obj)
        {
            WriteLog($"{obj?.IndicatorType}");
            if (obj != null && obj.ParentChartPane != null)
            {
                // Mirror of moving up. From the bottom pane with two or more indicators, a new
                // pane is appended below; from a higher pane the indicator goes down to a
                // following pane. A lone indicator in the bottom pane does not move.
                var index = ChartPaneViewModels.IndexOf(obj.ParentChartPane);
                var total = ChartPaneViewModels.Count;
                if (index == -1)
                {
                    WriteLog($"can not find pane!");
                    return;
                }

                if (index == total - 1 && obj.ParentChartPane.Indicators.Count >= 2)
                {
                    obj.ParentChartPane.RemoveIndicator(obj);
                    var newChartPane = new ChartPaneViewModel(this, true);
                    newChartPane.AddIndicator(obj);

                    var chartPanesBak = ChartPaneViewModels.ToList();
                    chartPanesBak.Insert(index + 1, newChartPane);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ChartPaneViewModels.Clear();
                        ChartPaneViewModels.AddRange(chartPanesBak);
                    });

                    ResetChartPaneLastProperty();

                    // 先加上下移動的判斷
                    ResetUpAndDownProperty();
                }
                else if (index < total - 1)
                {
                    if (obj.ParentChartPane.Indicators.Count >= 2)
                    {
                        obj.ParentChartPane.RemoveIndicator(obj);

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ChartPaneViewModels[index + 1].AddIndicator(obj);
                        });
                    }
                    else
                    {
                        obj.ParentChartPane.RemoveIndicator(obj);

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ChartPaneViewModels[index].AddIndicator(obj);

                            var chartPanesBak = ChartPaneViewModels.ToList();
                            ChartPaneViewModels.Clear();
                            ChartPaneViewModels.AddRange(chartPanesBak);
                        });
                    }

                    ResetChartPaneLastProperty();

                    // 先加上下移動的判斷
                    ResetUpAndDownProperty();
                }
            }
        }
        private void OnChartMouseMove()
        {
            _isMouseHover = true;
        }

        #endregion

        #region XAxisLabelProvider
        /// <summary>
        /// 開始滑動時
        /// </summary>
        public void OnScrolling()
        {
            _isScrolling = true;
        }
        /// <summary>
        /// 滑動結束時
        /// </summary>
        public void OnScrolled()
        {
            // Called when a scroll ends, so history is requested once per scroll rather than on
            // every step.
            _isScrolling = false;
            CheckNeedMoreData();
        }
        #endregion
        #region Indicator operation
        /// <summary>
        /// Central history pump. Each indicator with a SubInfo checks the visible Min and sets its
        /// own IsLoading, and the results combine into IsLoading. While price is loading only price
        /// is requested, because the other series are aligned to price bar times; otherwise
        /// SubIndicatorsHistoryData requests the rest.
        /// </summary>
        private void CheckNeedMoreData()
        {
            try
            {
                // With no indicators on the panes nothing is checked, so IsLoading and the mask
                // keep their values.
                if (_indicatorsOnPane.Count == 0) return;

                // 修正每個圖表的時間
                FitIndicatorTime();

                bool isLoading;
                bool anyLoading = false;
                foreach (var indicator in _indicatorsOnPane)
                {
                    if (indicator.SubInfo != null)
                    {
                        indicator.CheckNeedMoreData((int)VisibleRange.Min);
                        isLoading = indicator.IsLoading;
                        anyLoading |= isLoading;
                    }
                }

                IsLoading = anyLoading;
                if (anyLoading)
                {
                    if (_priceIndicator?.IsLoading ?? false)
                    {
                        // IsReceived is false while a price request is still unanswered, so
                        // nothing is sent again until UnSubIndicatorsHistoryData handles the
                        // reply.
                        if (_priceIndicator.SubInfo != null && _priceIndicator.SubInfo.IsReceived)
                        {
                            _priceIndicator.SubInfo.IsReceived = false;
                            // Price requests use ParseHistorySymbol, so the suffix for the chosen
                            // history type is included. OnMinKData and OnDayKData strip it again
                            // when matching the reply.
                            var symbol = ParseHistorySymbol(_priceIndicator.SubInfo.Symbol);
                            if (_priceIndicator.SubInfo.PeriodType == PeriodType.OneDay)
                            {
                                TechChartModule.QuoteService.SubDayK(symbol, _priceIndicator.SubInfo.StartTimeNum, _priceIndicator.SubInfo.EndTimeNum);
                            }
                            else
                            {
                                TechChartModule.QuoteService.SubMinK(symbol, _priceIndicator.SubInfo.StartTimeNum, _priceIndicator.SubInfo.EndTimeNum);
                            }
                        }
                    }
                    else
                    {
                        SubIndicatorsHistoryData();
                    }
                }
                else
                {
                    // The mask is hidden only once no indicator reports loading.
                    ShowChartMask = false;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        private void FitIndicatorTime()
        {
            // Gives every fittable indicator the price bar times, so its points line up with price
            // bars by index. Nothing happens without a price indicator.
            if (_priceIndicator != null)
            {
                var times = _priceIndicator.GetDataTimes();
                foreach (var indicator in _indicatorsOnPane)
                {
                    if (indicator is FittableIndicatorViewModel fittableIndicator)
                    {
                        fittableIndicator.FitDataTime(times);
                    }
                }
            }
        }
        /// <summary>
        /// Matches on symbol and SubDataType only; GreeksType and the time window play no part.
        /// </summary>
        private bool IsAlreadySubRealTime(SubInfoModel subInfo)
        {
            var isFind = false;
            lock (_realTimeSubInfosLock)
            {
                isFind = _realTimeSubInfos.FirstOrDefault(i => i.Symbol == subInfo.Symbol && i.SubDataType == subInfo.SubDataType) != null;
            }
            return isFind;
        }

        /// <summary>
        /// 依訂閱資訊找出圖表上對應的Indicator
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="subDataType"></param>
        /// <param name="outIndicator"></param>
        /// <returns></returns>
        private bool TryGetIndicator(string symbol, int startTime, int endTime, SubDataType subDataType, out IndicatorViewModelBase outIndicator)
        {
            // Only indicators now on a pane are searched, and the match includes the current chart
            // PeriodType. Replies for a removed indicator or an earlier period are therefore
            // dropped. Indicators that share one SubInfo return whichever is found first.
            foreach (var indicator in _indicatorsOnPane)
            {
                if (indicator.SubInfo != null)
                {
                    var subInfo = indicator.SubInfo;
                    if (subInfo.Symbol == symbol &&
                        subInfo.StartTimeNum == startTime &&
                        subInfo.EndTimeNum == endTime &&
                        subInfo.PeriodType == PeriodType &&
                        subInfo.SubDataType == subDataType)
                    {
                        outIndicator = indicator;
                        return true;
                    }
                }
            }

            outIndicator = null;
            return false;
        }

        /// <summary>
        /// 檢查是否已經存在指定的Indicator種類
        /// </summary>
        /// <param name="indicatorType"></param>
        /// <returns></returns>
        private bool CheckIndicatorTypeExist(IndicatorType indicatorType)
        {
            foreach (var pane in ChartPaneViewModels)
            {
                if (pane.IndicatorTypeSet.Contains(indicatorType))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 更新Indicator週期的方法
        /// </summary>
        /// <param name="oldPeriodType"></param>
        /// <param name="newPeriodType"></param>
        private void UpdateIndicatorsPeriodType(PeriodType oldPeriodType, PeriodType newPeriodType)
        {
            // Converts every created indicator to the new period. The loop runs over a copy of
            // _indicatorsSet because AddIndicator, called inside it, may add HV or RV to the set.
            var period = $"from [{oldPeriodType}] to [{newPeriodType}]";
            WriteLog(period);
            
            // 使用indicatorBak避免Count繞圈
            foreach (var e in _indicatorsSet.ToArray())
            {
                // 更換週期可能會有日線和其他週期切換的情況
                // 當此Indicator為RV時，且此時為日線時，會自動轉為HV，這時就算在圖表上删除RV的Indicator還是會有事件觸發重新訂閱資料
                // 所以使用_indicatorsOnPane來追蹤圖表上的Indicator
                if (e == _rvIndicator)
                {
                    // 記錄是否要換HV，有在圖表上才要
                    var addHV = _indicatorsOnPane.Contains(e);
                    // The RV real-time subscription is dropped before conversion and removed from
                    // _realTimeSubInfos under the lock, so stale RV ticks stop passing the filter.
                    TechChartModule.QuoteService.UnSubUserDefine(e.SubInfo.Symbol, e.SubInfo.Param);
                    lock (_realTimeSubInfosLock)
                    {
                        _realTimeSubInfos.Remove(e.SubInfo);
                    }

                    var pane = e.ParentChartPane;

                    // 從RV轉成HV
                    if (addHV && oldPeriodType != PeriodType.OneDay && newPeriodType == PeriodType.OneDay)
                    {
                        // When RV is on a pane and the chart switches into OneDay, HV is added to
                        // RV's pane. If RV used its own Y axis, HV gets a copy of that axis keyed
                        // by HV's hash code.
                        var addedIndicator = AddIndicator(IndicatorType.HV, pane);
                        // 副圖使用RV的y軸設定
                        if (e.RenderableSeriesViewModels[0].YAxisId != GlobalDefine.DEFAULT_AXISID)
                        {
                            var oldYAxis = e.ParentChartPane.GetYAxis(e.RenderableSeriesViewModels[0].YAxisId);

                            pane.AddYAxis(addedIndicator.GetHashCode().ToString(), addedIndicator.Title,
                                oldYAxis.Visibility == Visibility.Visible, oldYAxis.AxisAlignment, oldYAxis.LabelProvider);
                            addedIndicator.RenderableSeriesViewModels[0].YAxisId = addedIndicator.GetHashCode().ToString();
                        }
                        // 保存舊資料
                        e.UpdatePeriodType(oldPeriodType, newPeriodType);
                        // HV's real-time subscription is made here; RV's was removed above and is
                        // not renewed on this path.
                        TrySubRealTimeData(addedIndicator.SubInfo);
                    }
                    else
                    {
                        // Outside that case RV stays: it is converted and resubscribed for the new
                        // period.
                        e.UpdatePeriodType(oldPeriodType, newPeriodType);
                        TrySubRealTimeData(e.SubInfo);
                    }
                }
                // 從HV轉成RV
                else if (e == _hvIndicator)
                {
                    // 記錄是否要換RV，有在圖表上才要
                    var addRV = _indicatorsOnPane.Contains(e);

                    var pane = e.ParentChartPane;

                    // 從HV轉成RV
                    if (addRV && oldPeriodType == PeriodType.OneDay && newPeriodType != PeriodType.OneDay)
                    {
                        // The reverse switch, out of OneDay, adds RV to HV's pane in the same way,
                        // copying HV's own Y axis if it had one.
                        var addedIndicator = AddIndicator(IndicatorType.RV, pane);
                        // 副圖使用HV的y軸設定
                        if (e.RenderableSeriesViewModels[0].YAxisId != GlobalDefine.DEFAULT_AXISID)
                        {
                            var oldYAxis = e.ParentChartPane.GetYAxis(e.RenderableSeriesViewModels[0].YAxisId);

                            pane.AddYAxis(addedIndicator.GetHashCode().ToString(), addedIndicator.Title,
                                oldYAxis.Visibility == Visibility.Visible, oldYAxis.AxisAlignment, oldYAxis.LabelProvider);
                            addedIndicator.RenderableSeriesViewModels[0].YAxisId = addedIndicator.GetHashCode().ToString();
                        }
                        TrySubRealTimeData(addedIndicator.SubInfo);
                    }

                    // HV is converted in every case, whether or not RV was added.
                    e.UpdatePeriodType(oldPeriodType, newPeriodType);
                }
                else
                {
                    e.UpdatePeriodType(oldPeriodType, newPeriodType);
                }
            }

            // After conversion the times are realigned, the X labels switch to date only for
            // OneDay and to date with minutes otherwise, the header is refreshed, and history for
            // the new period is requested.
            FitIndicatorTime();

            // 防呆格式
            var format = "";
            if (newPeriodType == PeriodType.OneDay)
            {
                format = "yyyy/MM/dd";
            }
            else
            {
                format = "yyyy/MM/dd HH:mm";
            }

            // 設定日線顯示
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    foreach (var item in ChartPaneViewModels)
                    {
                        item.XAxisLabelProvider?.SetTheLabelFormat(format);
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}");
                }
            });

            UpdateLastSeriesInfo();

            CheckNeedMoreData();
        }

        /// <summary>
        /// 歷史數據訂閱
        /// </summary>
        private void SubIndicatorsHistoryData()
        {
            // For each loading indicator whose previous reply has arrived, clears IsReceived and
            // sends one request chosen by data type and period. Families that share a SubInfo send
            // from the owner's SubInfo, and clearing the shared flag makes the other members skip,
            // so one request serves the family. A zero period is skipped.
            try
            {
                foreach (var indicator in _indicatorsOnPane)
                {
                    if (indicator.SubInfo != null && indicator.SubInfo.PeriodType != 0 && indicator.IsLoading && indicator.SubInfo.IsReceived)
                    {
                        indicator.SubInfo.IsReceived = false;
                        if (indicator.SubInfo.PeriodType != PeriodType.OneDay)
                        {
                            switch (indicator.SubInfo.SubDataType)
                            {
                                // 訂閱分鐘線
                                case SubDataType.K:
                                    // K requests here go out with the plain SubInfo symbol. Price
                                    // is not reached here while it loads, because
                                    // CheckNeedMoreData calls this method only once price is done.
                                    TechChartModule.QuoteService.SubMinK(indicator.SubInfo.Symbol, indicator.SubInfo.StartTimeNum, indicator.SubInfo.EndTimeNum);
                                    break;
                                case SubDataType.PC_Ratio:
                                    if (_oipcRatioIndicator?.SubInfo != null)
                                    {
                                        TechChartModule.QuoteService.SubMinPCRatio(_oipcRatioIndicator.SubInfo.Symbol,
                                            _oipcRatioIndicator.SubInfo.StartTimeNum, _oipcRatioIndicator.SubInfo.EndTimeNum);
                                    }
                                    break;
                                case SubDataType.ATM_IV:
                                    TechChartModule.QuoteService.SubMinIv(indicator.SubInfo.Symbol, indicator.SubInfo.StartTimeNum, indicator.SubInfo.EndTimeNum);
                                    break;
                                case SubDataType.Greeks:
                                    if (_atmSTDTVIndicator?.SubInfo != null)
                                    {
                                        TechChartModule.QuoteService.SubMinGreeks(_atmSTDTVIndicator.SubInfo.Symbol,
                                            _atmSTDTVIndicator.SubInfo.StartTimeNum, _atmSTDTVIndicator.SubInfo.EndTimeNum);
                                    }
                                    break;
                                case SubDataType.RV:
                                    // RV and HV requests carry the indicator's Param along with
                                    // the window.
                                    TechChartModule.QuoteService.SubMinKExtend(_rvIndicator.SubInfo.Symbol, _rvIndicator.SubInfo.StartTimeNum, _rvIndicator.SubInfo.EndTimeNum,
                                        _rvIndicator.Param);
                                    break;
                            }
                        }
                        else
                        {
                            switch (indicator.SubInfo.SubDataType)
                            {
                                case SubDataType.K:
                                    TechChartModule.QuoteService.SubDayK(indicator.SubInfo.Symbol, indicator.SubInfo.StartTimeNum, indicator.SubInfo.EndTimeNum);
                                    break;
                                case SubDataType.PC_Ratio:
                                    if (_oipcRatioIndicator?.SubInfo != null)
                                    {
                                        TechChartModule.QuoteService.SubDayPCRatio(_oipcRatioIndicator.SubInfo.Symbol,
                                            _oipcRatioIndicator.SubInfo.StartTimeNum, _oipcRatioIndicator.SubInfo.EndTimeNum);
                                    }
                                    break;
                                case SubDataType.ATM_IV:
                                    TechChartModule.QuoteService.SubDayIv(indicator.SubInfo.Symbol, indicator.SubInfo.StartTimeNum, indicator.SubInfo.EndTimeNum);
                                    break;
                                case SubDataType.Greeks:
                                    if (_atmSTDTVIndicator?.SubInfo != null)
                                    {
                                        TechChartModule.QuoteService.SubDayGreeks(_atmSTDTVIndicator.SubInfo.Symbol,
                                            _atmSTDTVIndicator.SubInfo.StartTimeNum, _atmSTDTVIndicator.SubInfo.EndTimeNum);
                                    }
                                    break;
                                case SubDataType.HV:
                                    TechChartModule.QuoteService.SubDayKExtend(_hvIndicator.SubInfo.Symbol, _hvIndicator.SubInfo.StartTimeNum, _hvIndicator.SubInfo.EndTimeNum,
                                        _hvIndicator.Param);
                                    break;
                            }
                        }
                        WriteLog($"{indicator.SubInfo}");
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        /// <summary>
        /// Marks the window received, releases it with the service, then moves SubInfo to the next
        /// older window. K is released with the suffixed symbol, matching how price was requested;
        /// other types use the plain symbol. Minute windows cover NextSubDays days and daily ones
        /// 70.
        /// </summary>
        private void UnSubIndicatorsHistoryData(SubInfoModel subInfo)
        {
            try
            {
                WriteLog($"{subInfo}");
                subInfo.IsReceived = true;
                var symbol = ParseHistorySymbol(subInfo.Symbol);

                if (subInfo.PeriodType != PeriodType.OneDay)
                {
                    switch (subInfo.SubDataType)
                    {
                        // 取消訂閱分鐘線
                        case SubDataType.K:
                            TechChartModule.QuoteService.UnSubMinK(symbol, subInfo.StartTimeNum, subInfo.EndTimeNum);
                            break;
                        case SubDataType.PC_Ratio:
                            TechChartModule.QuoteService.UnSubMinPCRatio(subInfo.Symbol, subInfo.StartTimeNum, subInfo.EndTimeNum);
                            break;
                        case SubDataType.ATM_IV:
                            TechChartModule.QuoteService.UnSubMinIv(subInfo.Symbol, subInfo.StartTimeNum, subInfo.EndTimeNum);
                            break;
                        case SubDataType.Greeks:
                            TechChartModule.QuoteService.UnSubMinGreeks(subInfo.Symbol, subInfo.StartTimeNum, subInfo.EndTimeNum);
                            break;
                        case SubDataType.RV:
                            TechChartModule.QuoteService.UnSubMinKExtend(subInfo.Symbol, subInfo.StartTimeNum, subInfo.EndTimeNum,
                                _rvIndicator.Param);
                            break;
                    }
                }
                else
                {
                    switch (subInfo.SubDataType)
                    {
                        case SubDataType.K:
                            TechChartModule.QuoteService.UnSubDayK(symbol, subInfo.StartTimeNum, subInfo.EndTimeNum);
                            break;
                        case SubDataType.PC_Ratio:
                            TechChartModule.QuoteService.UnSubDayPCRatio(subInfo.Symbol, subInfo.StartTimeNum, subInfo.EndTimeNum);
                            break;
                        case SubDataType.ATM_IV:
                            TechChartModule.QuoteService.UnSubDayIv(subInfo.Symbol, subInfo.StartTimeNum, subInfo.EndTimeNum);
                            break;
                        case SubDataType.Greeks:
                            TechChartModule.QuoteService.UnSubDayGreeks(subInfo.Symbol, subInfo.StartTimeNum, subInfo.EndTimeNum);
                            break;
                        case SubDataType.HV:
                            TechChartModule.QuoteService.UnSubDayKExtend(subInfo.Symbol, subInfo.StartTimeNum, subInfo.EndTimeNum,
                                _hvIndicator.Param);
                            break;
                    }
                }

                Tuple<DateTime, DateTime> dateTimeTuple;
                if (subInfo.SubDataType == SubDataType.RV)
                {
                    // RV steps by twice NextSubDays, anchored on the day before StartTime.
                    dateTimeTuple = GlobalFunction.GetSymbolSubTimes(subInfo.Symbol, subInfo.StartTime.AddDays(-1), subInfo.NextSubDays * 2);
                }
                else
                {
                    // 分多少天資料
                    dateTimeTuple = subInfo.PeriodType != PeriodType.OneDay
                        ? GlobalFunction.GetSymbolSubTimes(subInfo.Symbol, subInfo.StartTime.AddDays(-1), subInfo.NextSubDays)
                        : GlobalFunction.GetSymbolSubTimes(subInfo.Symbol, subInfo.StartTime.AddDays(-1), 70);
                }

                // StartTime and EndTime are overwritten in place. Because some SubInfo objects are
                // shared, every indicator of a family sees the new window.
                subInfo.StartTime = dateTimeTuple.Item1;
                subInfo.EndTime = dateTimeTuple.Item2;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        /// <summary>
        /// A null SubInfo, or one already listed by symbol and type, does nothing. The entry is
        /// added to _realTimeSubInfos before subscribing, so the very first tick can already pass
        /// the callback filter.
        /// </summary>
        private void TrySubRealTimeData(SubInfoModel subInfo)
        {
            if (subInfo == null)
            {
                return;
            }

            try
            {
                if (!IsAlreadySubRealTime(subInfo))
                {
                    lock (_realTimeSubInfosLock)
                    {
                        _realTimeSubInfos.Add(subInfo);
                    }

                    switch (subInfo.SubDataType)
                    {
                        case SubDataType.K:
                            TechChartModule.QuoteService.SubSymbol(subInfo.Symbol);
                            break;
                        case SubDataType.PC_Ratio:
                        case SubDataType.ATM_IV:
                        case SubDataType.Greeks:
                            // PC ratio, ATM IV and greeks all come through the greeks feed, told
                            // apart by GreeksType.
                            TechChartModule.QuoteService.SubGreeks(subInfo.Symbol, subInfo.GreeksType);
                            break;
                        case SubDataType.RV:
                            // RV and HV both use the user-defined feed, keyed by symbol and Param.
                            TechChartModule.QuoteService.SubUserDefine(subInfo.Symbol, subInfo.Param);
                            break;
                        case SubDataType.HV:
                            TechChartModule.QuoteService.SubUserDefine(subInfo.Symbol, subInfo.Param);
                            break;
                    }

                    WriteLog($"{subInfo}");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        private void HandleKRealQuote(QuoteData quoteData, DateTime tradingTime)
        {
            // A tick lacking volume, quantity or price is logged and dropped. Otherwise it becomes
            // a bar whose open, high, low and close all equal the trade price, and the bar is
            // handed to the price indicator's AddData.
            if (quoteData.TradeVolume == long.MinValue || quoteData.TradeQuantity == int.MinValue || quoteData.TradingPrice == long.MinValue)
            {
                WriteLog($"Got min data symbol:[{quoteData.Symbol}], time:[{tradingTime:yyyy/MM/dd HH:mm:ss}], " +
                         $"price:{quoteData.TradingPrice}, vol:{quoteData.TradeVolume}, quan:{quoteData.TradeQuantity}");
                return;
            }

            var price = quoteData.TradingPrice / GlobalDefine.TCORE_PRICE;
            // Back adjustment applies only when the adjust items are shown, the history type is
            // Back_Adjust and the factor is present. The price is multiplied by the scaled factor,
            // so a scaled factor of 1.05 turns 100 into 105.
            if (IsShowAdjustItem && _historyDataType == HistoryDataType.Back_Adjust && quoteData.BackAdjustFactor != long.MinValue)
            {
                price = price * (quoteData.BackAdjustFactor / GlobalDefine.TCORE_PRICE);
            }

            var kData = new KDataModel
            {
                TradingTime = tradingTime,
                Open = price,
                High = price,
                Low = price,
                Close = price
            };
            kData.TotalVolume = quoteData.TradeVolume;
            kData.Value = quoteData.TradeQuantity;

            // 新增資料後，可視範圍平移新增的數量，讓使用者持續看到最後一點
            var prevLastDataCount = _priceIndicator.GetLastDataIndex();
            _priceIndicator.AddData(kData);
            // offset is how far the last index moved, for example 1 when AddData starts a new bar.
            // The window is shifted only while the go-to-last-point button is hidden, i.e. the
            // user is at the right edge. It is written to the field directly, so GetGoodRange does
            // not clamp it.
            var offset = _priceIndicator.GetLastDataIndex() - prevLastDataCount;
            if (offset > 0 && !ShowGoToLastPointButton)
            {
                SetProperty<IRange>(ref _visibleRange, new IndexRange((int)VisibleRange.Min + offset, (int)VisibleRange.Max + offset), nameof(VisibleRange));
            }
        }
        private void HandleKReplyQuote(QuoteData quoteData, DateTime tradingTime)
        {
            // Replay data of type "2" carry their own open, high, low and close, each falling back
            // to the trade price when missing. Any other replay type is handled like a real-time
            // tick.
            if (TechChartModule.GobalSetting.ReplayDataType == "2")
            {
                if (quoteData.TradeVolume == long.MinValue || quoteData.TradeQuantity == int.MinValue ||
                    (quoteData.TradingPrice == long.MinValue && (quoteData.OpeningPrice == long.MinValue ||
                                                                 quoteData.HighPrice == long.MinValue ||
                                                                 quoteData.LowPrice == long.MinValue ||
                                                                 quoteData.ClosingPrice == long.MinValue)))
                {
                    WriteLog($"Got min data symbol:[{quoteData.Symbol}], time:[{tradingTime:yyyy/MM/dd HH:mm:ss}], " +
                             $"price:{quoteData.TradingPrice}, vol:{quoteData.TradeVolume}, quan:{quoteData.TradeQuantity}");
                    return;
                }

                // A tick is rejected when volume or quantity is missing, or when the trade price
                // is missing together with any OHLC field. When all four OHLC values are present,
                // a missing trade price is never used as a fallback.
                var price = quoteData.TradingPrice / GlobalDefine.TCORE_PRICE;

                var open = quoteData.OpeningPrice == long.MinValue ? price : quoteData.OpeningPrice / GlobalDefine.TCORE_PRICE;
                var high = quoteData.HighPrice == long.MinValue ? price : quoteData.HighPrice / GlobalDefine.TCORE_PRICE;
                var low = quoteData.LowPrice == long.MinValue ? price : quoteData.LowPrice / GlobalDefine.TCORE_PRICE;
                var close = quoteData.ClosingPrice == long.MinValue ? price : quoteData.ClosingPrice / GlobalDefine.TCORE_PRICE;

                // All four prices are adjusted with the same factor as in the real-time path.
                if (IsShowAdjustItem && _historyDataType == HistoryDataType.Back_Adjust && quoteData.BackAdjustFactor != long.MinValue)
                {
                    open = open * (quoteData.BackAdjustFactor / GlobalDefine.TCORE_PRICE);
                    high = high * (quoteData.BackAdjustFactor / GlobalDefine.TCORE_PRICE);
                    low = low * (quoteData.BackAdjustFactor / GlobalDefine.TCORE_PRICE);
                    close = close * (quoteData.BackAdjustFactor / GlobalDefine.TCORE_PRICE);
                }

                var kData = new KDataModel
                {
                    TradingTime = tradingTime,
                    Open = open,
                    High = high,
                    Low = low,
                    Close = close
                };
                kData.TotalVolume = quoteData.TradeVolume;
                kData.Value = quoteData.TradeQuantity;

                // 新增資料後，可視範圍平移新增的數量，讓使用者持續看到最後一點
                var prevLastDataCount = _priceIndicator.GetLastDataIndex();
                _priceIndicator.AddData(kData);
                var offset = _priceIndicator.GetLastDataIndex() - prevLastDataCount;
                if (offset > 0 && !ShowGoToLastPointButton)
                {
                    SetProperty<IRange>(ref _visibleRange, new IndexRange((int)VisibleRange.Min + offset, (int)VisibleRange.Max + offset), nameof(VisibleRange));
                }
            }
            else
            {
                HandleKRealQuote(quoteData, tradingTime);
            }
        }

        #endregion
        #region Task function

        /// <summary>
        /// Consumer loop for quote ticks. SpinWait.SpinUntil polls until the queue has an item or
        /// cancellation is requested. Each item is converted to local time and snapped by
        /// TryGetDrawableTime, which overwrites tradingTime, then routed by symbol to the price
        /// series or the spread. The try sits inside the loop, so one failing item does not end the
        /// task.
        /// </summary>
        private Task TaskOnQuoteData()
        {
            if (_quoteDataTokenSource == null)
            {
                _quoteDataTokenSource = new CancellationTokenSource();
            }
            // The token is read once, when the task is started; Dispose cancels this source.
            var ct = _quoteDataTokenSource.Token;
            return Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    try
                    {
                        SpinWait.SpinUntil(() => _quoteDataQueue.Count != 0 || ct.IsCancellationRequested);

                        // 若有取消命令，終止task
                        if (ct.IsCancellationRequested) break;

                        if (_quoteDataQueue.TryDequeue(out var quoteData))
                        {
                            if (!GlobalFunction.GetLocalTime(quoteData.TradeDate, quoteData.FilledTime, false, out var tradingTime))
                            {
                                WriteLog($"time error!! Symbol: [{quoteData.Symbol}] TradingDay:{quoteData.TradeDate}, TradingHours:{quoteData.FilledTime}");
                                continue;
                            }

                            if (!GlobalFunction.TryGetDrawableTime(_tradingTimes, tradingTime, _isNightTrade, PeriodType, quoteData.Symbol, out tradingTime))
                            {
                                WriteLog($"{tradingTime} is out of tradable times, Symbol:{quoteData.Symbol}, TradingDay:{quoteData.TradeDate}, Time:{quoteData.FilledTime}");
                                continue;
                            }

                            // Price ticks go through HandleKRealQuote or HandleKReplyQuote
                            // depending on QuoteType. Spread ticks become plain close points and
                            // need a present price.
                            if (_priceIndicator?.SubInfo?.Symbol == quoteData.Symbol)
                            {
                                if (TechChartModule.GobalSetting.QuoteType == QuoteTypeEnum.Real)
                                {
                                    HandleKRealQuote(quoteData, tradingTime);
                                }
                                else
                                {
                                    HandleKReplyQuote(quoteData, tradingTime);
                                }
                            }
                            else if (_spreadIndicator?.SubInfo?.Symbol == quoteData.Symbol)
                            {
                                if (quoteData.TradingPrice != long.MinValue)
                                {
                                    _spreadIndicator.AddData(new DataModel
                                    {
                                        TradingTime = tradingTime,
                                        Value = quoteData.TradingPrice / GlobalDefine.TCORE_PRICE
                                    });
                                }
                            }

                            // While the mouse hovers, the header keeps showing the hovered bar
                            // rather than the latest one.
                            if (!_isMouseHover)
                            {
                                UpdateLastSeriesInfo();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"{ex}", true);
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }
        /// <summary>
        /// Consumer loop for greeks ticks, built like TaskOnQuoteData. Each field is parsed on its
        /// own, so a missing field skips only that series, and values that parse go to whichever
        /// indicators exist.
        /// </summary>
        private Task TaskOnGreeksData()
        {
            if (_greeksDataTokenSource == null)
            {
                _greeksDataTokenSource = new CancellationTokenSource();
            }
            var ct = _greeksDataTokenSource.Token;
            return Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    try
                    {
                        SpinWait.SpinUntil(() => _greeksDataQueue.Count != 0 || ct.IsCancellationRequested);

                        // 若有取消命令，終止task
                        if (ct.IsCancellationRequested) break;

                        if (_greeksDataQueue.TryDequeue(out var greeksData))
                        {
                            if (!GlobalFunction.GetLocalTime(greeksData.TradingDay, greeksData.TradingHours, false, out var tradingTime))
                            {
                                WriteLog($"time error!! Symbol: [{greeksData.Symbol}] TradingDay:{greeksData.TradingDay}, TradingHours:{greeksData.TradingHours}");
                                continue;
                            }

                            if (!GlobalFunction.TryGetDrawableTime(_tradingTimes, tradingTime, _isNightTrade, PeriodType, greeksData.Symbol, out tradingTime))
                            {
                                WriteLog($"{tradingTime} is out of tradable times, Symbol:{greeksData.Symbol}, TradingDay:{greeksData.TradingDay}, Time:{greeksData.TradingHours}");
                                continue;
                            }

                            if (double.TryParse(greeksData.ImpVolString, out var iv))
                            {
                                _atmIVIndicator?.AddData(new DataModel
                                {
                                    TradingTime = tradingTime,
                                    Value = iv
                                });
                            }

                            // The straddle value follows ATMStraddleDisplayType: 0 uses
                            // ATVDollarString and 1 uses ATVString.
                            if (TechChartModule.GobalSetting.ATMStraddleDisplayType == 0 && double.TryParse(greeksData.ATVDollarString, out var atvdollar))
                            {
                                _atmSTDTVIndicator?.AddData(new DataModel
                                {
                                    TradingTime = tradingTime,
                                    Value = atvdollar
                                });
                            }
                            else
                            {
                                if (TechChartModule.GobalSetting.ATMStraddleDisplayType == 1 && double.TryParse(greeksData.ATVString, out var atv))
                                {
                                    _atmSTDTVIndicator?.AddData(new DataModel
                                    {
                                        TradingTime = tradingTime,
                                        Value = atv
                                    });
                                }
                            }

                            if (double.TryParse(greeksData.FIVString, out var fiv))
                            {
                                _fivIndicator?.AddData(new DataModel
                                {
                                    TradingTime = tradingTime,
                                    Value = fiv
                                });
                            }

                            if (double.TryParse(greeksData.CSkewString, out var cskew))
                            {
                                _cSkewIndicator?.AddData(new DataModel
                                {
                                    TradingTime = tradingTime,
                                    Value = cskew
                                });
                            }

                            if (double.TryParse(greeksData.PSkewString, out var pskew))
                            {
                                _pSkewIndicator?.AddData(new DataModel
                                {
                                    TradingTime = tradingTime,
                                    Value = pskew
                                });
                            }

                            if (double.TryParse(greeksData.RCTRString, out var rctr))
                            {
                                _cTailIndicator?.AddData(new DataModel
                                {
                                    TradingTime = tradingTime,
                                    Value = rctr
                                });
                            }

                            if (double.TryParse(greeksData.RPTRString, out var rptr))
                            {
                                _pTailIndicator?.AddData(new DataModel
                                {
                                    TradingTime = tradingTime,
                                    Value = rptr
                                });
                            }

                            // The real-time ratios are computed from raw put and call counts. The
                            // double cast makes a zero call count give infinity or NaN instead of
                            // throwing.
                            _oipcRatioIndicator?.AddData(new DataModel
                            {
                                TradingTime = tradingTime,
                                Value = (double)greeksData.PutOI / greeksData.CallOI
                            });

                            _volpcRatioIndicator?.AddData(new DataModel
                            {
                                TradingTime = tradingTime,
                                Value = (double)greeksData.PutVol / greeksData.CallVol
                            });

                            if (!_isMouseHover)
                            {
                                UpdateLastSeriesInfo();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"{ex}", true);
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }
        /// <summary>
        /// Consumer loop for RV/HV user-defined items. Unlike the other two loops, the try
        /// surrounds the whole loop, so any exception ends this task after logging.
        /// </summary>
        private Task TaskOnUserDefineData()
        {
            if (_userDefineDataTokenSource == null)
            {
                _userDefineDataTokenSource = new CancellationTokenSource();
            }

            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // The token is read inside the task once it starts; Dispose cancels this
                    // source.
                    var ct = _userDefineDataTokenSource.Token;

                    while (true)
                    {
                        SpinWait.SpinUntil(() => _userDefineDataQueue.Count != 0 || ct.IsCancellationRequested);

                        // 若有取消命令，終止task
                        if (ct.IsCancellationRequested) break;

                        if (_userDefineDataQueue.TryDequeue(out var userDefineData))
                        {
                            if (!GlobalFunction.GetLocalTime((int)userDefineData.Date, (int)userDefineData.Time, false, out var tradingTime))
                            {
                                WriteLog($"time error!! Symbol: [{userDefineData.Symbol}] TradingDay:{userDefineData.Date}, TradingHours:{userDefineData.Time}");
                                continue;
                            }

                            if (!GlobalFunction.TryGetDrawableTime(_tradingTimes, tradingTime, _isNightTrade, PeriodType, userDefineData.Symbol, out tradingTime))
                            {
                                WriteLog($"{tradingTime} is out of tradable times, Symbol:{userDefineData.Symbol}, TradingDay:{userDefineData.Date}, Time:{userDefineData.Time}");
                                continue;
                            }

                            double value = double.NaN;
                            // The series type is the third-from-last dot-separated part of the
                            // symbol; for example, "A.B.RV.C.D" gives "RV". A symbol with fewer
                            // than three parts throws, which ends the loop.
                            var symbols = userDefineData.Symbol.Split('.');
                            var type = symbols[symbols.Length - 3];
                            var ableToParse = false;
                            if (type == "RV")
                            {
                                if (_rvIndicator != null)
                                {
                                    // The RV parameter selects the field: 5 reads RTRV1String, 10
                                    // reads RTRV2String, and so on up to 80 for RTRV7String. Any
                                    // other parameter, or a field that does not parse, adds
                                    // nothing.
                                    switch (_rvIndicator.Param)
                                    {
                                        case 5:
                                            ableToParse = double.TryParse(userDefineData.RTRV1String, out value);
                                            break;
                                        case 10:
                                            ableToParse = double.TryParse(userDefineData.RTRV2String, out value);
                                            break;
                                        case 20:
                                            ableToParse = double.TryParse(userDefineData.RTRV3String, out value);
                                            break;
                                        case 30:
                                            ableToParse = double.TryParse(userDefineData.RTRV4String, out value);
                                            break;
                                        case 40:
                                            ableToParse = double.TryParse(userDefineData.RTRV5String, out value);
                                            break;
                                        case 60:
                                            ableToParse = double.TryParse(userDefineData.RTRV6String, out value);
                                            break;
                                        case 80:
                                            ableToParse = double.TryParse(userDefineData.RTRV7String, out value);
                                            break;
                                    }

                                    if (ableToParse)
                                    {
                                        _rvIndicator.AddData(new DataModel
                                        {
                                            TradingTime = tradingTime,
                                            Value = value
                                        });
                                    }
                                }
                            }
                            else if (type == "HV")
                            {
                                if (_hvIndicator != null)
                                {
                                    // HV uses the same parameter-to-field mapping with the RTHV
                                    // fields.
                                    switch (_hvIndicator.Param)
                                    {
                                        case 5:
                                            ableToParse = double.TryParse(userDefineData.RTHV1String, out value);
                                            break;
                                        case 10:
                                            ableToParse = double.TryParse(userDefineData.RTHV2String, out value);
                                            break;
                                        case 20:
                                            ableToParse = double.TryParse(userDefineData.RTHV3String, out value);
                                            break;
                                        case 30:
                                            ableToParse = double.TryParse(userDefineData.RTHV4String, out value);
                                            break;
                                        case 40:
                                            ableToParse = double.TryParse(userDefineData.RTHV5String, out value);
                                            break;
                                        case 60:
                                            ableToParse = double.TryParse(userDefineData.RTHV6String, out value);
                                            break;
                                        case 80:
                                            ableToParse = double.TryParse(userDefineData.RTHV7String, out value);
                                            break;
                                    }

                                    if (ableToParse)
                                    {
                                        _hvIndicator.AddData(new DataModel
                                        {
                                            TradingTime = tradingTime,
                                            Value = value
                                        });
                                    }
                                }
                            }

                            if (!_isMouseHover)
                            {
                                UpdateLastSeriesInfo();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            }, TaskCreationOptions.LongRunning);
        }

        #endregion
        #region Register function

        /// <summary>
        /// 取消訂閱
        /// </summary>
        private void DeregisterAll()
        {
            // 解除Hook事件
            TechChartModule.QuoteService.OnQuoteData -= OnQuoteData;
            // Removing a handler that was never attached does nothing for .NET events, so this may
            // run before RegisterAll has been called.
            TechChartModule.QuoteService.OnGreeksData -= OnGreeksData;
            TechChartModule.QuoteService.OnUserDefineData -= OnUserDefineData;
            TechChartModule.QuoteService.OnMinKData -= OnMinKData;
            TechChartModule.QuoteService.OnMinPCRatioData -= OnMinPCRatioData;
            TechChartModule.QuoteService.OnMinIvData -= OnMinIvData;
            TechChartModule.QuoteService.OnMinGreeksData -= OnMinGreeksData;
            TechChartModule.QuoteService.OnDayKData -= OnDayKData;
            TechChartModule.QuoteService.OnDayPCRatioData -= OnDayPCRatioData;
            TechChartModule.QuoteService.OnDayIvData -= OnDayIvData;
            TechChartModule.QuoteService.OnDayGreeksData -= OnDayGreeksData;

            // 清空所有即時訂閱
            lock (_realTimeSubInfosLock)
            {
                // Each real-time entry is released with the call matching its type while the lock
                // is held. The list is then cleared, so the callbacks stop accepting items.
                foreach (var subInfo in _realTimeSubInfos)
                {
                    switch (subInfo.SubDataType)
                    {
                        case SubDataType.K:
                            TechChartModule.QuoteService.UnSubSymbol(subInfo.Symbol);
                            break;
                        case SubDataType.PC_Ratio:
                        case SubDataType.ATM_IV:
                        case SubDataType.Greeks:
                            TechChartModule.QuoteService.UnSubGreeks(subInfo.Symbol, subInfo.GreeksType);
                            break;
                        case SubDataType.RV:
                            TechChartModule.QuoteService.UnSubUserDefine(subInfo.Symbol, subInfo.Param);
                            break;
                        case SubDataType.HV:
                            TechChartModule.QuoteService.UnSubUserDefine(subInfo.Symbol, subInfo.Param);
                            break;
                    }
                }

                _realTimeSubInfos.Clear();
            }

            //清一次避免Reload刪除部分Indicator但Chart保留曲線，造成存在大量訂閱
            foreach (var indicator in _indicatorsSet)
            {
                // Every created indicator, even one no longer on a pane, has its history window
                // released. UnSubIndicatorsHistoryData also marks each window received and steps
                // it one window earlier.
                if (indicator?.SubInfo != null)
                {
                    UnSubIndicatorsHistoryData(indicator.SubInfo);
                }
            }

            WriteLog();
        }
        /// <summary>
        /// 註冊訂閱
        /// </summary>
        private void RegisterAll()
        {
            // 綁定歷史事件
            TechChartModule.QuoteService.OnMinKData += OnMinKData;
            // Each call adds the handlers again, so every RegisterAll must be balanced by a
            // DeregisterAll to keep each event from reaching this instance twice.
            TechChartModule.QuoteService.OnMinPCRatioData += OnMinPCRatioData;
            TechChartModule.QuoteService.OnMinIvData += OnMinIvData;
            TechChartModule.QuoteService.OnMinGreeksData += OnMinGreeksData;
            TechChartModule.QuoteService.OnDayKData += OnDayKData;
            TechChartModule.QuoteService.OnDayPCRatioData += OnDayPCRatioData;
            TechChartModule.QuoteService.OnDayIvData += OnDayIvData;
            TechChartModule.QuoteService.OnDayGreeksData += OnDayGreeksData;

            // 綁定即時報價事件
            TechChartModule.QuoteService.OnQuoteData += OnQuoteData;
            TechChartModule.QuoteService.OnGreeksData += OnGreeksData;

            // 綁定即時UserDefine事件
            TechChartModule.QuoteService.OnUserDefineData += OnUserDefineData;
        }

        #endregion
        #region CheckComboBox 

        /// <summary>
        /// 檢查與設定HistoryDataTypeCombobox的可用性
        /// </summary>
        /// <param name="symbol"></param>
        private void UpdateHistoryDataTypeCB(string symbol)
        {
            // Recomputes which history-type choices the symbol offers. Symbols starting "TC.O.SSE"
            // or "TC.O.SZSE" show the dividend item. "TC.S" or "TC.F" symbols ending in "HOT" or
            // equal to the instrument's HotMonth, and "TC.S.SSE" symbols, show the adjust items.
            // Index changes made here skip the setter's reload through its caller check.
            IsShowAdjustItem = false;
            IsShowDividendItem = false;
            var instrumentInfo = Util.GetInstrumentInfo(symbol);
            if (symbol.StartsWith("TC.O.SSE") || symbol.StartsWith("TC.O.SZSE"))
            {
                IsShowDividendItem = true;
                if (_historyDataType == HistoryDataType.Non_Adjust ||
                    _historyDataType == HistoryDataType.Back_Adjust ||
                    _historyDataType == HistoryDataType.Forward_Adjust)
                {
                    // If the current type is Non_Adjust, Back_Adjust or Forward_Adjust, index 0 is
                    // chosen.
                    HistoryDataTypeIndex = 0;
                }
            }
            else if (
                    (((symbol.StartsWith("TC.S") || symbol.StartsWith("TC.F")) && (symbol.EndsWith("HOT") || symbol == instrumentInfo.HotMonth)) ||
                    symbol.StartsWith("TC.S.SSE"))
                    )
            {
                IsShowAdjustItem = true;
                var historyBakType = _historyDataType;

                // 預設使用"調整後"
                HistoryDataTypeIndex = 2;
                // Index 2 is the default, but an earlier back or forward choice is kept, so
                // switching between adjustable symbols preserves it.
                if (historyBakType == HistoryDataType.Back_Adjust || historyBakType == HistoryDataType.Forward_Adjust)
                {
                    HistoryDataTypeIndex = (int)historyBakType;
                }
            }
        }
        /// <summary>
        /// 刪除Indicator的Callback，記錄指標數量
        /// </summary>
        /// <param name="indicator"></param>
        private void OnDeleteIndicator(IndicatorViewModelBase indicator)
        {
            // Called through each indicator's DeleteAction. After the panes are re-flagged,
            // CheckNeedMoreData recomputes IsLoading without the removed indicator.
            try
            {
                ResetChartPaneLastProperty();

                // 先加上下移動的判斷
                ResetUpAndDownProperty();

                CheckNeedMoreData();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        /// <summary>
        /// 設定ChartPane的最後一個的屬性
        /// </summary>
        private void ResetChartPaneLastProperty()
        {
            // 清空最後一個屬性
            if (ChartPaneViewModels != null && ChartPaneViewModels.Count > 0)
            {
                // Exactly one pane, the last, ends up flagged as last; with no panes nothing
                // changes.
                foreach (var chartPane in ChartPaneViewModels)
                {
                    chartPane.IsLastChartPane = false;
                }

                // 設定最後一個屬性
                ChartPaneViewModels.Last().IsLastChartPane = true;
            }
        }
        /// <summary>
        /// 設定MoveUp與MoveDown的屬性
        /// </summary>
        private void ResetUpAndDownProperty()
        {
            // Sets move permissions and menu texts per pane. A lone indicator in the first pane
            // cannot move up, and a lone one in the last pane cannot move down. The first pane
            // uses MOVE_UP_TO_NEW and the last MOVE_DOWN_TO_NEW, matching the moves that create
            // new panes. With panes [Price, Vol], [MACD], [RSI], all may move up, but RSI may not
            // move down.
            if (ChartPaneViewModels != null && ChartPaneViewModels.Count > 0)
            {
                for (var i = 0; i < ChartPaneViewModels.Count; i++)
                {
                    var chartPane = ChartPaneViewModels[i];

                    // 如果是第一個Pane，並且只有一個Indicator，就不能調整
                    if (i == 0 && chartPane.Indicators.Count == 1)
                    {
                        chartPane.Indicators[0].AllowMoveUp = false;
                    }
                    else
                    {
                        foreach (var indicator in chartPane.Indicators)
                        {
                            indicator.AllowMoveUp = true;
                        }
                    }

                    // 如果是最後一個Pane，並且只有一個Indicator，就不能調整
                    if (i == ChartPaneViewModels.Count - 1 && chartPane.Indicators.Count == 1)
                    {
                        chartPane.Indicators[0].AllowMoveDown = false;
                    }
                    else
                    {
                        foreach (var indicator in chartPane.Indicators)
                        {
                            indicator.AllowMoveDown = true;
                        }
                    }

                    if (i == 0)
                    {
                        foreach (var indicator in chartPane.Indicators)
                        {
                            indicator.MoveUpString = GlobalDefine.MOVE_UP_TO_NEW;
                        }
                    }
                    else
                    {
                        foreach (var indicator in chartPane.Indicators)
                        {
                            indicator.MoveUpString = GlobalDefine.MOVE_UP;
                        }
                    }

                    if (i == ChartPaneViewModels.Count - 1)
                    {
                        foreach (var indicator in chartPane.Indicators)
                        {
                            indicator.MoveDownString = GlobalDefine.MOVE_DOWN_TO_NEW;
                        }
                    }
                    else
                    {
                        foreach (var indicator in chartPane.Indicators)
                        {
                            indicator.MoveDownString = GlobalDefine.MOVE_DOWN;
                        }
                    }
                }

                // 設定最後一個屬性
                ChartPaneViewModels.Last().IsLastChartPane = true;
            }
        }

        #endregion
        /// <summary>
        /// ATM IV、PC Ratio需要請求後台資料，才知道可不可用，並非是期貨就一定沒有
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        private bool CheckRatioEnable(string symbol)
        {
            // Symbols containing ".O." are refused, and symbols containing ".F.U_" are accepted
            // outright. Any other symbol is accepted only if the "Underlying.O" lookup returns a
            // non-empty result.
            if (symbol.Contains(".O."))
            {
                return false;
            }
            else
            {
                if (symbol.Contains(".F.U_"))
                {
                    // 「期貨主力」一律可用
                    return true;
                }

                var selectResult = Util.GetSingleInstrumentInfo("Underlying.O", symbol);
                return !string.IsNullOrEmpty(selectResult);
            }
        }

        /// <summary>
        /// 判斷Symbol是否可以使用RV、HV
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        private bool CheckRVHVEnable(string symbol)
        {
            // Uses the same rule as CheckRatioEnable.
            if (symbol.Contains(".O."))
            {
                return false;
            }
            else
            {
                if (symbol.Contains(".F.U_"))
                {
                    // 「期貨主力」一律可用
                    return true;
                }
                var selectResult = Util.GetSingleInstrumentInfo("Underlying.O", symbol);
                return !string.IsNullOrEmpty(selectResult);
            }
        }
        /// <summary>
        /// 組Symbol，根據目前的HistoryDataType
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        private string ParseHistorySymbol(string symbol)
        {
            // 股票除權息有最高的優先權
            var parsedSymbol = symbol;
            // The dividend suffix takes precedence: with the dividend item shown and Ex_Dividend
            // chosen, "X" becomes "X/A". Otherwise, with the adjust items shown, Forward_Adjust
            // gives "X/Q" and Back_Adjust gives "X/H". Any other case returns the symbol
            // unchanged.
            if (IsShowDividendItem && _historyDataType == HistoryDataType.Ex_Dividend)
            {
                parsedSymbol += "/A";
            }
            else if (IsShowAdjustItem)
            {
                if (_historyDataType == HistoryDataType.Forward_Adjust)
                {
                    parsedSymbol += "/Q";
                }
                else if (_historyDataType == HistoryDataType.Back_Adjust)
                {
                    parsedSymbol += "/H";
                }
            }

            return parsedSymbol;
        }

        /// <summary>
        /// 根據目前的history data修正IndexRange，避免SciChart X軸超出資料範圍
        /// </summary>
        /// <param name="indexRange"></param>
        /// <returns></returns>
        private IndexRange GetGoodRange(IndexRange indexRange)
        {
            // 防呆
            if (PeriodType == 0)
            {
                // A zero period yields an empty range, so nothing later in the method divides by
                // zero.
                return new IndexRange();
            }

            // Clamps a requested range. Max may not pass the first pane's first indicator count
            // plus 10.7% of the width, Min may not be negative, and the width may not fall below
            // the minimum bar count. Example: PeriodType value 1, 1000 bars, request 900..1100;
            // the cap is 1000 + 21 = 1021, so the result is 900..1021 and the go-to-last button
            // hides.
            var min = indexRange.Min;
            var max = indexRange.Max;
            var diff = indexRange.Diff;

            // 目前的History data index上限
            var historyDataMaxIndex = max;
            var totalVisibleCount = _minVisibleRange / (int)PeriodType;

            if (ChartPaneViewModels.Count > 0 && ChartPaneViewModels[0].Indicators.Count > 0)
            {
                historyDataMaxIndex = ChartPaneViewModels[0].Indicators[0].GetMaxDataCount() + (int)(diff * 0.107);
            }

            // With little or no data the cap is raised to the minimum width, so the range never
            // collapses.
            if (historyDataMaxIndex < totalVisibleCount)
            {
                historyDataMaxIndex = totalVisibleCount;
            }

            if (max > historyDataMaxIndex)
            {
                max = historyDataMaxIndex;
            }

            if (min < 0)
            {
                min = 0;
            }

            // A too-narrow range is widened to the left, and the start never goes below 0:
            // 100..110 with a minimum of 30 becomes 80..110.
            if (max - min < totalVisibleCount)
            {
                min = max - totalVisibleCount;
                min = Math.Max(min, 0);
            }

            // The button appears whenever the right edge sits left of the cap, so every
            // VisibleRange assignment also updates it.
            ShowGoToLastPointButton = max < historyDataMaxIndex;

            return new IndexRange(min, max);
        }

        #region Setting

        /// <summary>
        /// Serialises the view state to JSON. Each pane's settings become their own JSON string,
        /// and the list of those strings is serialised again, so SetSettingString can read the
        /// outer object as a string dictionary. Panes are cast to ChartPaneViewModel; any failure
        /// is logged and an empty string is returned.
        /// </summary>
        public string GetSettingString()
        {
            try
            {
                var dictionary = new Dictionary<string, object>
                {
                    ["Symbol"] = Symbol,
                    ["SymbolName"] = SymbolName,
                    ["SeriesTypeIndex"] = SeriesTypeIndex.ToString(),
                    ["HistoryDataTypeIndex"] = HistoryDataTypeIndex.ToString(),
                    ["IsShowOverview"] = IsShowOverview.ToString(),
                    ["IsZoomModeEnable"] = IsZoomModeEnable.ToString(),
                    ["IsPanModeEnable"] = IsPanModeEnable.ToString(),
                    ["PeriodType"] = PeriodType.ToString()
                };

                var chartPaneSettings = new List<string>();
                foreach (ChartPaneViewModel chartPane in ChartPaneViewModels)
                {
                    chartPaneSettings.Add(chartPane.GetSettingString());
                }

                dictionary["ChartPanes"] = chartPaneSettings.SerializableToJson();

                return dictionary.SerializableToJson();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            return "";
        }

        /// <summary>
        /// Restores a layout saved by GetSettingString. A thread-pool task waits for
        /// IsChartInitialized, then does the work on the UI thread. It repeats Initialize's setup
        /// without DeregisterAll or Reload and handles both the older flat IndicatorTypes format
        /// and the per-pane format. A missing key or a bad value throws, is logged, and leaves the
        /// chart partly restored.
        /// </summary>
        public void SetSettingString(string setting)
        {
            // 在背景發送請求，不影響畫面顯示。
            Task.Run(() =>
            {
                // 等待UI隱藏和加載
                SpinWait.SpinUntil(() => IsChartInitialized);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        var dictionary = setting.DeserializableFromJson<Dictionary<string, string>>();
                        if (dictionary != null)
                        {
                            _hashString = GetHashCode().ToString();
                            if (_greeksDataTask == null)
                            {
                                _greeksDataTask = TaskOnGreeksData();
                            }
                            if (_quoteDataTask == null)
                            {
                                _quoteDataTask = TaskOnQuoteData();
                            }
                            if (_userDefineDataTask == null)
                            {
                                _userDefineDataTask = TaskOnUserDefineData();
                            }

                            Symbol = dictionary["Symbol"];
                            SymbolName = dictionary["SymbolName"];

                            UpdateDigits(Symbol);

                            RegisterAll();
                            UpdateHistoryDataTypeCB(Symbol);
                            _tradingTimes = GetTradingTime(Symbol);
                            CanAddOIPCRatio = CanAddVolPCRatio = this.CheckRatioEnable(Symbol);
                            CanAddATMIv = true;
                            CanAddGreeks = Symbol.Contains(".U_");
                            if (Symbol.Contains("TWF"))
                            {
                                CanAddOIPCRatio = false;
                            }

                            // Written to the fields directly, which bypasses the setter's reload,
                            // caller check and DBHFQ.REQUEST publish.
                            _historyDataTypeIndex = int.Parse(dictionary["HistoryDataTypeIndex"]);
                            _historyDataType = (HistoryDataType)_historyDataTypeIndex;
                            IsShowOverview = bool.Parse(dictionary["IsShowOverview"]);
                            IsZoomModeEnable = bool.Parse(dictionary["IsZoomModeEnable"]);
                            IsPanModeEnable = bool.Parse(dictionary["IsPanModeEnable"]);

                            // If neither mode was saved as on, Pan is switched on, so at least one
                            // navigation mode is active after restoring.
                            if (!IsZoomModeEnable && !IsPanModeEnable)
                            {
                                IsPanModeEnable = true;
                            }

                            // 舊設定檔處理
                            if (dictionary.ContainsKey("IndicatorTypes"))
                            {
                                // Older settings list indicator types separated by commas and
                                // store each indicator's style under its type name.
                                var indicatorTypes = dictionary["IndicatorTypes"].Split(',');
                                foreach (var indicatorTypeString in indicatorTypes)
                                {
                                    var indicatorType = (IndicatorType)Enum.Parse(typeof(IndicatorType), indicatorTypeString);
                                    var addedIndicator = AddIndicator(indicatorType);
                                    TrySubRealTimeData(addedIndicator?.SubInfo);
                                }

                                // PeriodType is applied after the indicators exist so that the
                                // setter converts them. SeriesTypeIndex takes effect only once the
                                // price indicator exists.
                                PeriodType = (PeriodType)Enum.Parse(typeof(PeriodType), dictionary["PeriodType"]);
                                SeriesTypeIndex = int.Parse(dictionary["SeriesTypeIndex"]);

                                foreach (var indicator in _indicatorsOnPane)
                                {
                                    indicator.SetSettingString(dictionary[$"{indicator.IndicatorType}"]);
                                }
                            }
                            else
                            {
                                if (dictionary.ContainsKey("ChartPanes"))
                                {
                                    var chartPanes = dictionary["ChartPanes"].DeserializableFromJson<List<string>>();
                                    if (chartPanes != null)
                                    {
                                        foreach (var chartPane in chartPanes)
                                        {
                                            // Panes are rebuilt in saved order, with the first and
                                            // last flags taken from position. Y axes are added
                                            // before the indicators that refer to them by YAxisId.
                                            // Each pane is added to ChartPaneViewModels only after
                                            // it is filled, which is why AddIndicator receives it
                                            // as the target pane.
                                            var addedChartPane = new ChartPaneViewModel(this, false)
                                            {
                                                IsFirstPane = chartPane == chartPanes.First(),
                                                IsLastChartPane = chartPane == chartPanes.Last()
                                            };
                                            var chartPaneDictionary = chartPane.DeserializableFromJson<Dictionary<string, string>>();
                                            if (chartPaneDictionary != null)
                                            {
                                                var yAxisSettings = chartPaneDictionary["YAxes"].DeserializableFromJson<List<ChartPaneViewModelBase.YAxisSetting>>();
                                                var indicatorSettings = chartPaneDictionary["Indicators"].DeserializableFromJson<List<ChartPaneViewModelBase.IndicatorSetting>>();

                                                if (yAxisSettings != null && indicatorSettings != null)
                                                {
                                                    foreach (var yAxisSetting in yAxisSettings)
                                                    {
                                                        if (yAxisSetting.Format != null)
                                                        {
                                                            // A saved format recreates the label provider;
                                                            // without one the axis gets none.
                                                            addedChartPane.AddYAxis(yAxisSetting.Id, yAxisSetting.Title, yAxisSetting.Visible, yAxisSetting.AxisAlignment, new YAxisLabelProviderRaw(yAxisSetting.Format, yAxisSetting.IsKMB));
                                                        }
                                                        else
                                                        {
                                                            addedChartPane.AddYAxis(yAxisSetting.Id, yAxisSetting.Title, yAxisSetting.Visible, yAxisSetting.AxisAlignment, null);
                                                        }
                                                    }

                                                    foreach (var indicatorSetting in indicatorSettings)
                                                    {
                                                        var addedIndicator = AddIndicator(indicatorSetting.IndicatorType, addedChartPane);

                                                        // Style and YAxisId come from the saved entry, and
                                                        // every renderable series of the indicator is bound
                                                        // to that one saved axis.
                                                        addedIndicator.SetSettingString(indicatorSetting.Style);

                                                        foreach (var viewModel in addedIndicator.RenderableSeriesViewModels)
                                                        {
                                                            viewModel.YAxisId = indicatorSetting.YAxisId;
                                                        }

                                                        TrySubRealTimeData(addedIndicator?.SubInfo);
                                                    }

                                                    ChartPaneViewModels.Add(addedChartPane);
                                                }
                                            }
                                        }
                                    }
                                    PeriodType = (PeriodType)Enum.Parse(typeof(PeriodType), dictionary["PeriodType"]);
                                    SeriesTypeIndex = int.Parse(dictionary["SeriesTypeIndex"]);


                                    // Digits, pane flags and move permissions are reapplied once
                                    // all panes exist, and then history is requested.
                                    _priceIndicator?.SetDigits(_digits);

                                    ResetChartPaneLastProperty();

                                    // 先加上下移動的判斷
                                    ResetUpAndDownProperty();

                                    CheckNeedMoreData();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"{ex}", true);
                    }
                });
            });
        }

        /// <summary>
        /// 修訂期權數字顯示位數
        /// </summary>
        /// <param name="symbol"></param>
        private void UpdateDigits(string symbol)
        {
            // Counts the characters after the decimal point of the tick size: "0.005" gives 3 and
            // "1" gives 0. An empty or "-" tick size keeps the previous value.
            var tickSize = Util.GetInstrumentInfo(symbol).TickSize;
            if (!string.IsNullOrEmpty(tickSize) && tickSize != "-")
            {
                if (tickSize.Contains("."))
                {
                    _digits = tickSize.Length - tickSize.IndexOf('.') - 1;
                    if (_digits < 0)
                    {
                        _digits = 0;
                    }
                }
                else
                {
                    _digits = 0;
                }
            }
        }

        /// <summary>
        /// 從TCore組交易時間，組成List\<TradingTimeModel>格式
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        private List<TradingTimeModel> GetTradingTime(string symbol)
        {
            // Parses TradableTime as ";"-separated "open~close" pairs of HH:mm placed on today's
            // date from GetTimeNow. Pairs are walked from last to first and inserted at the front,
            // so the list keeps the text's order. ToLocalTime treats each parsed, unspecified-kind
            // time as UTC. A session whose converted opening hour is above 18 moves one day back
            // and sets _isNightTrade.
            try
            {
                // Returns null for an empty symbol, a missing tradable time or a parse failure,
                // and callers store that null in _tradingTimes.
                if (string.IsNullOrEmpty(symbol))
                {
                    return null;
                }
                var tradingTimes = new List<TradingTimeModel>();
                var instrumentInfo = Util.GetInstrumentInfo(symbol);
                var now = GlobalFunction.GetTimeNow();
                WriteLog($"{symbol} -> TradableTime:{instrumentInfo.TradableTime}, Now:{now}");
                if (string.IsNullOrEmpty(instrumentInfo.TradableTime))
                {
                    return null;
                }

                var tradingHour = instrumentInfo.TradableTime.Split(';');
                for (var i = tradingHour.Length - 1; i >= 0; i--)
                {
                    var openTimes = tradingHour[i].Split('~')[0];
                    var closeTimes = tradingHour[i].Split('~')[1];
                    var tradingTimeModel = new TradingTimeModel();
                    tradingTimeModel.OpenTime = DateTime.Parse($"{now:yyyy/MM/dd} {openTimes}:00").ToLocalTime();
                    tradingTimeModel.CloseTime = DateTime.Parse($"{now:yyyy/MM/dd} {closeTimes}:00").ToLocalTime();
                    tradingTimes.Insert(0, tradingTimeModel);
                    // 是夜盤，代表第一個時段是屬於前一天的時間
                    if (tradingTimes[0].OpenTime.Hour > 18)
                    {
                        _isNightTrade = true;
                        tradingTimes[0].CloseTime = tradingTimes[0].CloseTime.AddDays(-1);
                        tradingTimes[0].OpenTime = tradingTimes[0].OpenTime.AddDays(-1);
                    }
                }

                for (var i = 0; i < tradingTimes.Count; i++)
                {
                    WriteLog($"OpenTime:{tradingTimes[i].OpenTime} -> CloseTime:{tradingTimes[i].CloseTime}");
                }

                return tradingTimes;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            return null;
        }

        #endregion
        /// <summary>
        /// Depth-first walk of the visual tree that yields every descendant of type T, including
        /// matches nested inside other matches. A null root yields nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj)
            where T : DependencyObject
        {
            if (depObj == null)
            {
                yield break;
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var ithChild = VisualTreeHelper.GetChild(depObj, i);
                if (ithChild != null)
                {
                    if (ithChild is T t)
                    {
                        yield return t;
                    }

                    foreach (var childOfChild in FindVisualChildren<T>(ithChild))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
        /// <summary>
        /// 關閉Task
        /// </summary>
        public void Dispose()
        {
            // Cancels the three token sources so each loop leaves its SpinUntil and exits, without
            // waiting for the tasks to finish. DeregisterAll then unhooks the events and releases
            // the subscriptions.
            WriteLog();

            _quoteDataTokenSource?.Cancel();
            _greeksDataTokenSource?.Cancel();
            _userDefineDataTokenSource?.Cancel();
            _quoteDataTask = null;
            _greeksDataTask = null;
            _userDefineDataTask = null;

            DeregisterAll();
        }
    }
}
