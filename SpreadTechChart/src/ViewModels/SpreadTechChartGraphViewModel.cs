/*
 * Drives one spread chart. It holds the chart panes and indicators, turns user commands into mode
 * and range changes, and feeds price, implied volatility and put/call ratio data from the quote
 * service into the indicators. History arrives in chunks: CheckNeedMoreData requests the window
 * each indicator's SubInfo describes, a service callback parses the items and adds them, and
 * UnSubIndicatorsHistoryData steps that SubInfo back in time before CheckNeedMoreData runs again,
 * until the visible range is covered. Live quotes and greeks are only queued by the callbacks and
 * drained by two long-running worker loops, which share _indicators, _priceIndicator and
 * _tradingTimes with the UI thread. The price indicator must exist before overlays and oscillators
 * are added, because they are built from it. Dispose removes the handlers, unsubscribes and stops
 * the workers.
 */
#region using

using Microsoft.Win32;
using Prism.Mvvm;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Utilities;
using SpreadTechChart.Enums;
using SpreadTechChart.Models;
using SpreadTechChart.Providers;
using SpreadTechChart.Utilities;
using SpreadTechChart.ViewModels.ChartPanes;
using SpreadTechChart.ViewModels.Indicators;
using SpreadTechChart.ViewModels.Indicators.Interfaces;
using SpreadTechChart.Views;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;


#endregion

namespace SpreadTechChart.ViewModels
{
    /// <summary>
    /// Implements IDisposable because it attaches handlers to the shared quote service and starts
    /// two worker loops at construction. Dispose is where both are stopped.
    /// </summary>
    internal class SpreadTechChartGraphViewModel : BindableBase, IDisposable
    {
        #region Members

        /// <summary>
        /// Smallest visible window in bars at the base scale. GetGoodRange divides it by the
        /// integer value of PeriodType before using it.
        /// </summary>
        private const int _minVisibleRange = 30;
        private readonly HashSet<string> _adjustSymbolHashSet = new HashSet<string>();
        /// <summary>
        /// Flat list of every indicator across all panes. The history callbacks search it to match
        /// a reply to its request, the worker loops iterate it for live data, and OnDeleteIndicator
        /// removes entries when an indicator removes itself.
        /// </summary>
        private readonly List<IndicatorViewModelBase> _indicators = new List<IndicatorViewModelBase>();
        /// <summary>
        /// SubInfo objects that have an active live subscription. The quote and greeks callbacks
        /// drop data for any symbol not listed here. TrySubRealTimeData adds to it and UnSubAll
        /// empties it.
        /// </summary>
        private readonly List<SubInfoModel> _realTimeSubInfos = new List<SubInfoModel>();
        /// <summary>
        /// Session windows of the selected spread's first leg, placed on today's date. History bars
        /// outside them are dropped, and the workers use them to map live times. GetTradingTime can
        /// return null, so this field can hold null.
        /// </summary>
        private List<TradingTimeModel> _tradingTimes = new List<TradingTimeModel>();
        private bool _isScrolling;
        /// <summary>
        /// True while the mouse is over the chart. Both worker loops then stop moving the series
        /// info to the last bar, so the values of the hovered bar stay on screen.
        /// </summary>
        private bool _isMouseHover;
        /// <summary>
        /// Enum copy of HistoryDataTypeIndex. ParseHistorySymbol reads it to decide whether history
        /// requests get a suffix.
        /// </summary>
        private HistoryDataType _historyDataType;
        /// <summary>
        /// Last drag mode chosen, kept apart from the pan and zoom flags. This lets
        /// OnModifierModeChanged restore pan or zoom after annotation drawing ends.
        /// </summary>
        private ModifierType _modifierType;
        /// <summary>
        /// Main candle indicator. Every overlay and oscillator is built from it, the live quote
        /// worker writes into it, and many methods read its bar count. It stays null until
        /// AddIndicator creates it for the first spread, and the list form of Initialize clears it
        /// when there is no usable spread.
        /// </summary>
        private PriceIndicatorViewModel _priceIndicator;
        /// <summary>
        /// Values last confirmed in the reserve window. Stays null until the dialog is accepted for
        /// the first time.
        /// </summary>
        private ReserveOrderInfoModel _reserveOrderInfo;
        /// <summary>
        /// Written by QuoteService_OnQuoteData and drained only by the TaskOnQuoteData loop.
        /// </summary>
        private readonly ConcurrentQueue<QuoteData> _quoteDataQueue = new ConcurrentQueue<QuoteData>();
        /// <summary>
        /// Written by QuoteService_OnGreeksData and drained only by the TaskOnGreeksData loop.
        /// </summary>
        private readonly ConcurrentQueue<GreeksData> _greeksDataQueue = new ConcurrentQueue<GreeksData>();
        /// <summary>
        /// Both worker loops poll this token and exit once it is cancelled. Only Dispose cancels
        /// it.
        /// </summary>
        private readonly CancellationTokenSource _workerCts = new CancellationTokenSource();

        #endregion

        #region Properties
                
        public System.Windows.Input.ICommand ExportDataCommand { get; set; }

        /// <summary>
        /// Read once when the instance is built. Only a global setting value of 1 turns it on.
        /// </summary>
        public bool UseDirectX { get; } = SpreadTechChartModule.GobalSetting.UseDirectX == 1;

        /// <summary>
        /// A new GUID for each instance, so no two charts share a group id.
        /// </summary>
        public string ChartGroupId { get; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Replaced with a copy of the caller's list by Initialize and SetSettingString.
        /// QuoteService_OnQuoteData also writes the first parsed tick size into the matching model
        /// here.
        /// </summary>
        public List<OrderSpreadModel> OrderSpreadModels { get; set; } = new List<OrderSpreadModel>();

        public ICommand ReloadCommand { get; set; }

        public ICommand DeleteAnnotationCommand { get; set; }

        public ICommand AddIndicatorCommand { get; set; }

        public ICommand GoToLastPointCommand { get; set; }

        public ICommand FitVisibleRangeCommand { get; set; }

        public ICommand ModifierModeChangedCommand { get; set; }

        public ICommand OpenReserveWindowCommand { get; set; }

        public ICommand ChartMouseMoveCommand { get; set; }

        public ICommand ChartMouseDownCommand { get; set; }

        public ICommand ChartMouseUpCommand { get; set; }

        public ICommand ChartMouseLeaveCommand { get; set; }

        public bool IsCursorModifierEnable
        {
            get
            {
                // The cursor modifier is off while loading or while drawing an annotation.
                return !IsLoading && !IsCreateAnnotationEnable;
            }
        }

        /// <summary>
        /// A new list is built by reflection on every read, so a binding that reads it often pays
        /// that cost each time.
        /// </summary>
        public List<Brush> AllBrushes
        {
            get
            {
                // Lists every named WPF brush by reflecting over the static Brushes properties.
                return typeof(Brushes).GetProperties().Select(x => (Brush)x.GetValue(null, null)).ToList();
            }
        }

        /// <summary>
        /// Computed on each read from the first pane's annotations. Nothing is stored.
        /// </summary>
        public SciChart.Charting.Model.ChartSeries.IAnnotationViewModel SelectedAnnotation
        {
            get
            {
                // The selection is read from the first pane's annotations only.
                return ChartPaneViewModels.FirstOrDefault()?.Annotations.FirstOrDefault(x => x.IsSelected);
            }
            // The assigned value is ignored. The setter only raises change notification, so
            // bindings read the selection from the first pane again.
            set
            {
                RaisePropertyChanged(nameof(SelectedAnnotation));
            }
        }

        /// <summary>
        /// Spread symbol of the current spread. Initialize treats a non-empty value as a sign that
        /// handlers and subscriptions already exist and must be removed first.
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// Display title: the spread name, its formula in brackets and one lettered entry per leg.
        /// The price indicator uses it as its title.
        /// </summary>
        public string SymbolName { get; set; }

        /// <summary>
        /// Index into OrderSpreadModels of the spread being shown. The list form of Initialize
        /// resets it to 0.
        /// </summary>
        public int SpreadInfoSelectedIndex { get; set; }

        /// <summary>
        /// Bar index under the cursor. Each real change sends that index to every indicator's
        /// series info through UpdateSeriesInfo.
        /// </summary>
        public int CurrentHoverIndex
        {
            get
            {
                return _currentHoverIndex;
            }
            set
            {
                // Equal values return early, so moving the mouse within one bar does not dispatch
                // to the UI thread again.
                if (_currentHoverIndex == value)
                {
                    return;
                }
                _currentHoverIndex = value;
                UpdateSeriesInfo(value);
            }
        }
        private int _currentHoverIndex;

        public int SeriesTypeIndex
        {
            get
            {
                return _seriesTypeIndex;
            }
            set
            {
                // Only series types 0 through 3 are accepted. Other values are ignored without
                // raising a change.
                if (value > 3 || value < 0)
                {
                    return;
                }
                // SetProperty returns false for an unchanged value, so the series is switched only
                // on a real change.
                if (SetProperty(ref _seriesTypeIndex, value))
                {
                    if (_priceIndicator != null)
                    {
                        _priceIndicator.ChangeSeriesType((PriceSeriesType)value);
                        // After switching, the series info shows the last bar, so the panel
                        // matches the new series style.
                        UpdateSeriesInfo(_priceIndicator.GetLastDataIndex());
                    }
                }
            }
        }
        private int _seriesTypeIndex;

        public int HistoryDataTypeIndex
        {
            get
            {
                return _historyDataTypeIndex;
            }
            set
            {
                // Negative indexes are rejected before the value is cast to HistoryDataType.
                if (value < 0 || value > Enum.GetValues(typeof(HistoryDataType)).Length)
                {
                    return;
                }
                if (SetProperty(ref _historyDataTypeIndex, value))
                {
                    // Stored as the enum so ParseHistorySymbol can add or omit the history suffix
                    // without recasting.
                    _historyDataType = (HistoryDataType)value;
                    // Captures the current call stack. frames[1] is the method that called this
                    // setter.
                    var frames = new StackTrace().GetFrames();
                    // Reload only when the user changes this value. When the setter is called from
                    // UpdateHistoryDataTypeCB, the caller's method name is checked on the stack
                    // frame and the reload is skipped. Renaming that method breaks this check
                    // silently.
                    if (frames != null && frames.Length >= 2 && frames[1].GetMethod().Name != nameof(UpdateHistoryDataTypeCB))
                    {                     
                        // The history suffix depends on this type, so the indicators reload and
                        // history is requested again under the new symbol form.
                        OnReload();
                        CheckNeedMoreData();
                    }
                }
            }
        }
        private int _historyDataTypeIndex;

        /// <summary>
        /// Loading overlay. It is shown at construction and on every reload, and CheckNeedMoreData
        /// hides it once no indicator is loading.
        /// </summary>
        public bool ShowChartMask
        {
            get
            {
                return _showChartMask;
            }
            set
            {
                SetProperty(ref _showChartMask, value);
            }
        }
        private bool _showChartMask;

        /// <summary>
        /// Set by GetGoodRange on every range change. It is true only when the right edge stops
        /// short of the allowed limit.
        /// </summary>
        public bool ShowGoToLastPointButton
        {
            get
            {
                return _showGoToLastPointButton;
            }
            set
            {
                SetProperty(ref _showGoToLastPointButton, value);
            }
        }
        private bool _showGoToLastPointButton;

        public bool HideSpreadInfo
        {
            get
            {
                return _hideSpreadInfo;
            }
            set
            {
                SetProperty(ref _hideSpreadInfo, value);
            }
        }
        private bool _hideSpreadInfo;

        /// <summary>
        /// Recomputed by OnOpenReserveWindow from the saved reserve info, before and after the
        /// dialog.
        /// </summary>
        public bool IsReserved
        {
            get
            {
                return _isReserved;
            }
            set
            {
                SetProperty(ref _isReserved, value);
            }
        }
        private bool _isReserved;

        public bool IsShowOverview
        {
            get
            {
                return _isShowOverview;
            }
            set
            {
                SetProperty(ref _isShowOverview, value);
            }
        }
        private bool _isShowOverview;

        /// <summary>
        /// Pan and zoom drag toggles. OnModifierModeChanged turns the other one off whenever either
        /// is toggled.
        /// </summary>
        public bool IsPanModeEnable
        {
            get
            {
                return _isPanModeEnable;
            }
            set
            {
                SetProperty(ref _isPanModeEnable, value);
            }
        }
        private bool _isPanModeEnable;

        public bool IsZoomModeEnable
        {
            get
            {
                return _isZoomModeEnable;
            }
            set
            {
                SetProperty(ref _isZoomModeEnable, value);
            }
        }
        private bool _isZoomModeEnable;

        public bool IsCreateAnnotationEnable
        {
            get
            {
                return _isCreateAnnotationEnable;
            }
            set
            {
                if (SetProperty(ref _isCreateAnnotationEnable, value))
                {
                    // IsCursorModifierEnable has no setter and is computed from this flag, so its
                    // change has to be raised here.
                    RaisePropertyChanged(nameof(IsCursorModifierEnable));
                }
            }
        }
        private bool _isCreateAnnotationEnable;

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                if (SetProperty(ref _isLoading, value))
                {
                    // Raised for the same reason as in annotation mode, since the cursor modifier
                    // also depends on loading.
                    RaisePropertyChanged(nameof(IsCursorModifierEnable));
                }
            }
        }
        private bool _isLoading;

        /// <summary>
        /// When false, Reload removes any existing ATM IV indicator. The two put/call flags below
        /// work the same way for their indicators.
        /// </summary>
        public bool CanAddATMIv
        {
            get
            {
                return _canAddATMIv;
            }
            set
            {
                SetProperty(ref _canAddATMIv, value);
            }
        }
        private bool _canAddATMIv;

        public bool CanAddOIPCRatio
        {
            get
            {
                return _canAddOIPCRatio;
            }
            set
            {
                SetProperty(ref _canAddOIPCRatio, value);
            }
        }
        private bool _canAddOIPCRatio;

        public bool CanAddVolPCRatio
        {
            get
            {
                return _canAddVolPCRatio;
            }
            set
            {
                SetProperty(ref _canAddVolPCRatio, value);
            }
        }
        private bool _canAddVolPCRatio;

        /// <summary>
        /// Set by UpdateHistoryDataTypeCB from the symbol prefix. ParseHistorySymbol reads it
        /// together with the history type.
        /// </summary>
        public bool IsShowDividendItem
        {
            get
            {
                return _isShowDividendItem;
            }
            set
            {
                SetProperty(ref _isShowDividendItem, value);
            }
        }
        private bool _isShowDividendItem;

        /// <summary>
        /// Refreshed by OnDeleteAnnotation after a removal. It stays true only if another
        /// annotation is still selected.
        /// </summary>
        public bool IsEditPanelVisible
        {
            get
            {
                return _isEditPanelVisible;
            }
            set
            {
                SetProperty(ref _isEditPanelVisible, value);
            }
        }
        private bool _isEditPanelVisible;

        /// <summary>
        /// Shared index range of the X axis. CheckNeedMoreData pages history by its Min, and
        /// GoToLastPoint, OnGoToLastPoint and OnFitVisibleRange all derive new ranges from it.
        /// </summary>
        public SciChart.Data.Model.IRange VisibleRange
        {
            get
            {
                return _visibleRange;
            }
            set
            {
                // Every range set, from the axis or from code, passes through GetGoodRange. Both
                // values must be IndexRange or the cast throws.
                var goodRange = GetGoodRange((SciChart.Data.Model.IndexRange)_visibleRange, (SciChart.Data.Model.IndexRange)value);
                // The clamped range is the one stored and raised, not the value that was assigned.
                // A binding that writes a wider range reads back the clamped one.
                SetProperty(ref _visibleRange, goodRange);
            }
        }
        private SciChart.Data.Model.IRange _visibleRange;

        /// <summary>
        /// Bar period. Its integer value is used as a divisor and multiplier in the range
        /// arithmetic here and in GetGoodRange. GoToLastPoint and OnFitVisibleRange skip that
        /// division for Tick and OneDay.
        /// </summary>
        public PeriodType PeriodType
        {
            get
            {
                return _periodType;
            }
            set
            {
                // Captured before SetProperty overwrites the field, so both the old and the new
                // period are known for rescaling.
                var oldPeriod = _periodType;
                if (SetProperty(ref _periodType, value))
                {
                    // Tick period stores the new value but does not rescale indicators or ranges.
                    if (value == PeriodType.Tick)
                    {
                        return;
                    }

                    try
                    {
                        // Minute-to-minute changes keep the same time window on screen. Only this
                        // path tries to preserve what the user was looking at.
                        if (oldPeriod != PeriodType.OneDay && value != PeriodType.OneDay)
                        {
                            if (_priceIndicator != null)
                            {
                                // Times at both visible edges are read before the indicators
                                // change period, while the indexes still point at the old bars.
                                var startTime = _priceIndicator.GetDateTimeByIndex((int)VisibleRange.Min);
                                var endTime = _priceIndicator.GetDateTimeByIndex((int)VisibleRange.Max);
                                // Index of the real bar nearest the right edge time. The distance
                                // from it to Max is the empty margin the user had on the right.
                                var closetIndex = _priceIndicator.GetClosetDateTimeIndex(endTime);
                                // The number of bars between the last visible index and the last
                                // real bar is rescaled to the new period by the ratio of the two
                                // period values. Example: Max 100, closest real index 98, old
                                // period 1, new period 5 gives ceil(2 * 1 / 5) = ceil(0.4) = 1 bar
                                // of right margin.
                                var gapCount = Math.Ceiling(((double)(int)VisibleRange.Max - closetIndex) * (int)oldPeriod / (int)value);
                                // The indicators switch only after the old times and margin have
                                // been read. From here on, indexes refer to bars in the new
                                // period.
                                UpdateIndicatorsPeriodType(oldPeriod, value);
                                // Times read from indexes outside the data can come back with a
                                // year below 100. Only when both ends give real dates is the old
                                // time window mapped onto the new bar indexes. Otherwise the range
                                // is left as it is.
                                if (startTime.Year >= 100 && endTime.Year >= 100)
                                {
                                    // The same edge times are looked up again and now give indexes
                                    // in the new period's bars.
                                    var min = _priceIndicator.GetClosetDateTimeIndex(startTime);
                                    var max = _priceIndicator.GetClosetDateTimeIndex(endTime);
                                    // The rescaled margin is added on the right, so the empty
                                    // space after the last bar keeps about the same time width.
                                    VisibleRange = new SciChart.Data.Model.IndexRange(min, max + (int)gapCount);
                                }
                            }
                        }
                        else
                        {
                            // Moving into or out of OneDay changes the time axis completely. So
                            // the range is reset before the indicators switch period, and history
                            // is requested again afterwards.
                            VisibleRange = new SciChart.Data.Model.IndexRange();
                            UpdateIndicatorsPeriodType(oldPeriod, value);
                            CheckNeedMoreData();
                        }
                    }
                    catch (Exception e)
                    {
                        // The new period stays stored even when rescaling throws, because
                        // SetProperty already ran.
                        WriteLog($"{e}", true);
                    }
                }
            }
        }
        private PeriodType _periodType;
        
        public Type AnnotationType
        {
            get
            {
                return _annotationType;
            }
            set
            {
                var oldType = _annotationType;
                if (SetProperty(ref _annotationType, value))
                {
                    // The first assignment, made in the constructor, only records the type. Later
                    // changes switch straight into drawing mode.
                    if (oldType != null)
                    {
                        IsCreateAnnotationEnable = true;
                        // Calling this while the flag is already on takes the drawing branch,
                        // which switches pan and zoom off.
                        OnModifierModeChanged(ModifierType.CreateAnnotation);
                    }
                }
            }
        }
        private Type _annotationType;

        /// <summary>
        /// Panes from top to bottom. GetGoodRange and the range commands read the first indicator
        /// of the first pane for bar counts.
        /// </summary>
        public ObservableCollection<ChartPaneViewModelBase> ChartPaneViewModels
        {
            get
            {
                return _chartPaneViewModels;
            }
            set
            {
                SetProperty(ref _chartPaneViewModels, value);
            }
        }
        private ObservableCollection<ChartPaneViewModelBase> _chartPaneViewModels;
        #endregion

        #region Constructors

        /// <summary>
        /// Wires the commands, starts in pan mode with the mask shown, creates one empty pane and
        /// starts both worker loops. The workers idle on their queues until Initialize subscribes
        /// to data.
        /// </summary>
        public SpreadTechChartGraphViewModel()
        {
            ReloadCommand = new RelayCommand(OnReload);
            DeleteAnnotationCommand = new RelayCommand(OnDeleteAnnotation);
            AddIndicatorCommand = new RelayCommand<IndicatorType>(OnAddIndicator);
            GoToLastPointCommand = new RelayCommand(OnGoToLastPoint);
            ModifierModeChangedCommand = new RelayCommand<ModifierType>(OnModifierModeChanged);
            FitVisibleRangeCommand = new RelayCommand(OnFitVisibleRange);
            OpenReserveWindowCommand = new RelayCommand(OnOpenReserveWindow);
            ChartMouseDownCommand = new RelayCommand(OnChartMouseDown);
            ChartMouseUpCommand = new RelayCommand(OnChartMouseUp);
            ChartMouseMoveCommand = new RelayCommand(OnChartMouseMove);
            ChartMouseLeaveCommand = new RelayCommand(OnChartMouseLeave);
            ExportDataCommand = new RelayCommand(OnExportData);

            ChartPaneViewModels = new ObservableCollection<ChartPaneViewModelBase>();
            IsPanModeEnable = true;
            ShowChartMask = true;
            HideSpreadInfo = false;
            // Matches IsPanModeEnable being on, so leaving annotation drawing restores pan.
            _modifierType = ModifierType.Pan;
            VisibleRange = new SciChart.Data.Model.IndexRange();
            // Written to the field directly rather than through the setter, so no indicator
            // rescaling or range reset runs during construction.
            _periodType = PeriodType.OneMinute;
            AnnotationType = typeof(SciChart.Charting.DrawingTools.TradingAnnotations.ViewModels.BrushAnnotationViewModel);
            // The single pane is both first and last until indicators add panes below it.
            ChartPaneViewModels.Add(new ChartPaneViewModelBase(this) { IsFirstPane = true, IsLastChartPane = true });
            // Both drainer loops run from here until Dispose cancels _workerCts.
            TaskOnQuoteData();
            TaskOnGreeksData();
        }

        #endregion

        #region QuoteService event

        /// <summary>
        /// Public entry point for a new spread list. It always selects the first spread.
        /// </summary>
        public void Initialize(List<OrderSpreadModel> orderSpreadModels)
        {
            SpreadInfoSelectedIndex = 0;
            // A copy is stored, so later changes to the caller's list do not change this chart's
            // spreads.
            OrderSpreadModels = orderSpreadModels.ToList();
            // An empty list, or a first spread without legs, clears every indicator and leaves
            // only the mask.
            if (OrderSpreadModels.Count > 0 && SpreadInfoSelectedIndex < OrderSpreadModels.Count && OrderSpreadModels[SpreadInfoSelectedIndex].Symbols.Count > 0)
            {
                Initialize(OrderSpreadModels[SpreadInfoSelectedIndex]);
            }
            else
            {
                // ToList guards the loop, because RemoveSelf makes OnDeleteIndicator shrink
                // _indicators while it runs.
                foreach (var indicator in _indicators.ToList())
                {
                    indicator.RemoveSelf();
                }
                // Clearing the reference makes the next Initialize build a new price indicator
                // instead of reloading the old one.
                _priceIndicator = null;
                ShowChartMask = true;
            }
        }

        /// <summary>
        /// Switches the chart to one spread. It re-registers handlers, loads trading sessions from
        /// the first leg and builds the title. It then either creates the price indicator or
        /// reloads the existing indicators, and finally starts history paging and the live
        /// subscription.
        /// </summary>
        private void Initialize(OrderSpreadModel orderSpread)
        {
            // A previous symbol means handlers and subscriptions already exist. They are removed
            // first so switching spreads does not deliver each event twice.
            if (!string.IsNullOrEmpty(Symbol))
            {
                DeregisterAll();
                UnSubAll();
            }

            // Handlers are attached before CheckNeedMoreData below sends any request.
            RegisterAll();
            // The spread's history bars and live times are checked against the first leg's
            // sessions only.
            _tradingTimes = GetTradingTime(orderSpread.Symbols[0]);
            // Set before AddIndicator, which copies Symbol into the price indicator's SubInfo.
            Symbol = orderSpread.SpreadSymbol;
            SymbolName = orderSpread.Name + " (" + orderSpread.DisplayFormula + ")";
            for (int i = 0; i < orderSpread.Symbols.Count; i++)
            {
                // Legs are labelled by letter in order, for example " A=<name> B=<name>" for a
                // two-leg spread.
                SymbolName += $" {(char)(65 + i)}={TCoreAPI.Util.GetSymbolName(orderSpread.Symbols[i])}";
            }
            if (_priceIndicator == null)
            {
                // First load: AddIndicator builds the price indicator with the current Symbol,
                // SymbolName and period.
                AddIndicator(IndicatorType.Price);
            }
            else
            {
                // Existing price indicator: only its title changes. Reload then points each
                // reloadable indicator's SubInfo at the new symbol.
                _priceIndicator.Title = SymbolName;
                Reload(Symbol);
            }
            // Starts the history paging loop for the new symbol.
            CheckNeedMoreData();
            // Relies on the price indicator existing here, either kept from before or created just
            // above.
            TrySubRealTimeData(_priceIndicator.SubInfo);
            ResetChartPaneLastProperty();
        }

        /// <summary>
        /// Called when another spread is picked. Initialize runs again only for an index that
        /// exists and whose spread has legs.
        /// </summary>
        public void UpdateSpreadInfoSelectedIndex(int index)
        {
            // Selecting the same index does nothing. So does any call once the current index is
            // negative.
            if (SpreadInfoSelectedIndex == index || SpreadInfoSelectedIndex < 0)
            {
                return;
            }

            // The index is stored even when it is out of range or its spread has no legs. In that
            // case the chart keeps showing the previous spread.
            SpreadInfoSelectedIndex = index;
            if (SpreadInfoSelectedIndex < OrderSpreadModels.Count && OrderSpreadModels[SpreadInfoSelectedIndex].Symbols.Count > 0)
            {
                Initialize(OrderSpreadModels[SpreadInfoSelectedIndex]);
            }
        }

        /// <summary>
        /// Only filters and queues. TaskOnGreeksData does the parsing and drawing.
        /// </summary>
        private void QuoteService_OnGreeksData(string symbol, GreeksData greeksData)
        {
            // Only the volatility stream is used, matching the SubGreeks call in
            // TrySubRealTimeData.
            if (greeksData.GreeksType != "Volatility")
            {
                return;
            }
            // Greeks for a symbol without a live subscription on this chart are dropped.
            var subInfo = _realTimeSubInfos.FirstOrDefault(i => i.Symbol == symbol);
            if (subInfo == null)
            {
                return;
            }
            _greeksDataQueue.Enqueue(greeksData);
        }

        /// <summary>
        /// Only filters, records the tick size and queues. Drawing happens on the TaskOnQuoteData
        /// loop.
        /// </summary>
        private void QuoteService_OnQuoteData(string symbol, QuoteData quoteData)
        {
            try
            {
                // Quotes for symbols this chart has not subscribed to in real time are dropped
                // before any work.
                var subInfo = _realTimeSubInfos.FirstOrDefault(i => i.Symbol == symbol);
                if (subInfo == null)
                {
                    return;
                }
                // An unparsable tick size skips the model update, but the string still reaches
                // UpdateValueFormat below.
                if (double.TryParse(quoteData.TickSizeString, out var tickSize))
                {
                    var orderSpread = OrderSpreadModels.FirstOrDefault(i => i.SpreadSymbol == symbol);
                    // Only the first parsed tick size is stored on the spread model. Later values
                    // do not overwrite it.
                    if (orderSpread != null && !orderSpread.TickSize.HasValue)
                    {
                        orderSpread.TickSize = tickSize;
                    }
                }

                // The price label format follows the tick size, so decimals match the instrument.
                UpdateValueFormat(quoteData.TickSizeString);
                // Queued last, after the synchronous format update, so the label format is set
                // before the worker draws this quote.
                _quoteDataQueue.Enqueue(quoteData);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handles one minute-bar history reply. The reply is matched to an indicator by symbol,
        /// time window, period and data type. A reply for a window that has already moved on, or
        /// for another period, finds no match and is ignored.
        /// </summary>
        private void QuoteService_OnMinKData(string symbol, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            // A count of -1 returns before any state changes, so the request is neither
            // unsubscribed nor stepped back.
            if (itemCount == -1)
            {
                return;
            }
            // Returned symbols can carry "/A", "/Q" or "/H" suffixes added for history requests.
            // These are stripped so the symbol matches the unsuffixed SubInfo.Symbol.
            string actualSymbol = symbol.Replace("/A", "").Replace("/Q", "").Replace("/H", "");
            // Matched against the current PeriodType, so a reply that arrives after a period
            // change is dropped.
            if (!TryGetIndicator(actualSymbol, startTime, endTime, PeriodType, SubDataType.K, out var indicator))
            {
                return;
            }

            WriteLog(indicator.SubInfo.ToString());
            // A reply with zero items means no older minute data exists. The indicator is marked
            // complete so paging stops. An item count of -1 is ignored above.
            if (itemCount == 0)
            {
                indicator.IsRestoreCompleted = true;
            }
            List<KDataModel> kDatas = new List<KDataModel>();
            if (indicator is PriceIndicatorViewModel priceIndicator)
            {
                try
                {
                    for (int i = 0; i < itemCount; i++)
                    {
                        // Items are fetched one at a time by index, using the same piecewise key
                        // the reply carried. The raw symbol, suffix included, is passed back to
                        // the service.
                        var kData = SpreadTechChartModule.QuoteService.GetMinKData(symbol, startTime, endTime, i , piecewiseKey);
                        if (kData != null)
                        {
                            // A date and time that cannot be converted skips only that bar. The
                            // rest of the chunk is still used.
                            if (!GlobalFunction.GetLocalTime(kData.Date, kData.Time, out var tradingTime))
                            {
                                WriteLog($"time error! Symbol:{symbol}, TradingDay:{kData.Date}, Time:{kData.Time}");
                                continue;
                            }
                            // Bars outside the instrument's trading sessions are dropped so the
                            // index axis has no gaps from non-trading times.
                            if (!GlobalFunction.CanDraw(_tradingTimes, tradingTime))
                            {
                               WriteLog($"{tradingTime} is out of tradable times, Symbol:{symbol}, TradingDay:{kData.Date}, Time:{kData.Time}");
                               continue;
                            }

                            // long.MinValue marks a missing price field. Such a bar is dropped
                            // rather than drawn at an extreme value.
                            if (kData.Open == long.MinValue || kData.High == long.MinValue || kData.Low == long.MinValue || kData.Close == long.MinValue)
                            {
                                WriteLog($"Get invalid Data Symbol:[{symbol}], Time:[{tradingTime:yyyy/MM/dd HH:mm:ss}], Open:[{kData.Open}], High:[{kData.High}], Low:[{kData.Low}], Close:[{kData.Close}]");
                                continue;
                            }

                            // Prices arrive as scaled integers and are divided by TCORE_PRICE to
                            // get display prices.
                            KDataModel kDataModel = new KDataModel
                            {
                                TradingTime = tradingTime,
                                Open = kData.Open / GlobalDefine.TCORE_PRICE,
                                High = kData.High / GlobalDefine.TCORE_PRICE,
                                Low = kData.Low / GlobalDefine.TCORE_PRICE,
                                Close = kData.Close / GlobalDefine.TCORE_PRICE
                            };
                            // A missing volume leaves Value at its default instead of plotting the
                            // sentinel.
                            if (kData.Volume != long.MinValue)
                            {
                                kDataModel.Value = kData.Volume;
                            }
                            kDatas.Add(kDataModel);
                        }
                        else
                        {
                            WriteLog($"is null. symbol:{symbol}, {i}");
                        }
                    }
                    // Chart redraws are held until all bars are added on the UI thread. This
                    // avoids one repaint per candle. SuspendUpdates is skipped when there is no
                    // Suspendable.
                    using (priceIndicator.ParentChartPane.Suspendable?.SuspendUpdates())
                    {
                        // Invoke blocks this callback until the bars are on the chart, so the
                        // unsubscribe and the next request below run only after the data is added.
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            // The first chunk for a subscription is the newest data, so the view
                            // jumps to the end. Later chunks are older data added before the
                            // current bars.
                            if (startTime == indicator.SubInfo.FirstStartTime)
                            {
                                //First
                                priceIndicator.AddRagneData(kDatas);
                                // FitIndicatorTime realigns the other indicators to the new price
                                // bar times before the view jumps.
                                FitIndicatorTime();
                                GoToLastPoint();
                            }
                            else
                            {
                                //Not First
                                int oldMaxCount = priceIndicator.GetMaxDataCount();
                                priceIndicator.AddRagneData(kDatas);
                                FitIndicatorTime();
                                // Older bars push every existing index right, so the range moves
                                // by the number of bars added to keep the same candles on screen.
                                // Example: range 500..600 with 240 bars added becomes 740..840.
                                int diffCount = priceIndicator.GetMaxDataCount() - oldMaxCount;
                                VisibleRange = new SciChart.Data.Model.IndexRange((int)VisibleRange.Min + diffCount, (int)VisibleRange.Max + diffCount);
                            }
                        });
                    }
                }
                catch (Exception e)
                {
                    WriteLog($"{e}", true);
                }
                // Finishing a chunk unsubscribes it and moves SubInfo one step back in time.
                // CheckNeedMoreData then asks for the next older chunk if the view still reaches
                // past the loaded data.
                UnSubIndicatorsHistoryData(indicator.SubInfo);
                CheckNeedMoreData();
            }
        }
                
        /// <summary>
        /// Same flow as the minute-bar handler but for ATM implied volatility. The bars are added
        /// on this callback's thread without the UI dispatch, and the visible range is not shifted.
        /// </summary>
        private void QuoteService_OnMinIvData(string symbol, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            if (itemCount == -1)
            {
                return;
            }
            // The symbol is matched as received, with no suffix stripping, since IV requests go
            // out with the plain SubInfo symbol.
            if (!TryGetIndicator(symbol, startTime, endTime, PeriodType, SubDataType.ATM_IV, out var indicator))
            {
                return;
            }
            WriteLog(indicator.SubInfo.ToString());
            if (itemCount == 0)
            {
                indicator.IsRestoreCompleted = true;
            }
            List<DataModel> dataList = new List<DataModel>();
            try
            {
                // Items are read only when the matched indicator is the ATM IV type. In every case
                // the chunk is still unsubscribed and paging continues.
                if (indicator is ATMIVIndicatorViewModel iv)
                {
                    for (int i = 0; i < itemCount; i++)
                    {
                        var data = SpreadTechChartModule.QuoteService.GetMinIvData(symbol, startTime, endTime, i, piecewiseKey);
                        if (data != null)
                        {
                            if (!GlobalFunction.GetLocalTime(data.Date, data.Time, out var tradingTime))
                            {
                                WriteLog($"time error!! Symbol:{symbol}, TradingDay:{data.Date}, Time:{data.Time}");
                                continue;
                            }
                            if (!GlobalFunction.CanDraw(_tradingTimes, tradingTime))
                            {
                                WriteLog($"{tradingTime} is out of tradable times, Symbol:{symbol}, TradingDay:{data.Date}, Time:{data.Time}");
                                continue;
                            }
                            // IV is converted to double as delivered, without the TCORE_PRICE
                            // scaling used for prices.
                            dataList.Add(new DataModel { TradingTime = tradingTime, Value = Convert.ToDouble(data.IV) });
                        }
                        else
                        {
                            WriteLog($"is null. symbol:{symbol}, {i}");
                        }
                    }
                    iv.AddRagneData(dataList);
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }

            UnSubIndicatorsHistoryData(indicator.SubInfo);
            CheckNeedMoreData();
        }

        /// <summary>
        /// Shared by both put/call indicators. They request with the same symbol and data type, and
        /// TryGetIndicator returns the first one whose window matches.
        /// </summary>
        private void QuoteService_OnMinPCRatioData(string symbol, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            if (itemCount == -1)
            {
                return;
            }
            if (!TryGetIndicator(symbol, startTime, endTime, PeriodType, SubDataType.PC_Ratio, out var indicator))
            {
                return;
            }
            WriteLog(indicator.SubInfo.ToString());
            if (itemCount == 0)
            {
                indicator.IsRestoreCompleted = true;
            }
            List<DataModel> dataList = new List<DataModel>();
            try
            {
                for (int i = 0; i < itemCount; i++)
                {
                    var data = SpreadTechChartModule.QuoteService.GetMinPCRatioData(symbol, startTime, endTime, i, piecewiseKey);
                    if (data != null)
                    {
                        if (!GlobalFunction.GetLocalTime(data.Date, data.Time, out var tradingTime))
                        {
                            WriteLog($"time error!! Symbol:{symbol}, TradingDay:{data.Date}, Time:{data.Time}");
                            continue;
                        }
                        if (!GlobalFunction.CanDraw(_tradingTimes, tradingTime))
                        {
                            WriteLog($"{tradingTime} is out of tradable times, Symbol:{symbol}, TradingDay:{data.Date}, Time:{data.Time}");
                            continue;
                        }

                        var pcRatio = (indicator is OIPCRatioIndicatorViewModel) ? data.PCOIRatio : data.PCVolRatio;
                        // Put/call ratios arrive in percent. Dividing by 100 gives a plain ratio,
                        // for example 85 becomes 0.85. OI or volume ratio is picked by the
                        // indicator's type.
                        dataList.Add(new DataModel { TradingTime = tradingTime, Value = Convert.ToDouble(pcRatio) / 100 });
                    }
                    else
                    {
                        WriteLog($"is null. symbol:{symbol}, {i}");
                    }
                }
                (indicator as IAddData)?.AddRagneData(dataList);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }

            UnSubIndicatorsHistoryData(indicator.SubInfo);
            CheckNeedMoreData();
        }
                        
        /// <summary>
        /// Handles a daily-bar reply. Unlike the minute handler, bars are not checked against
        /// trading sessions, and the reply symbol is matched without stripping suffixes.
        /// </summary>
        private void QuoteService_OnDayKData(string symbol, int startTime, int endTime, int itemCount)
        {
            if (itemCount == -1)
            {
                return;
            }
            if (!TryGetIndicator(symbol, startTime, endTime, PeriodType, SubDataType.K, out var indicator))
            {
                return;
            }
            WriteLog(indicator.SubInfo.ToString());
            // Day replies always mark the restore complete, since one daily request covers all the
            // history that will be loaded.
            indicator.IsRestoreCompleted = true;
            List<KDataModel> kDatas = new List<KDataModel>();
            if (indicator is PriceIndicatorViewModel priceIndicator)
            {
                try
                {
                    for (int i = 0; i < itemCount; i++)
                    {
                        var kData = SpreadTechChartModule.QuoteService.GetDayKData(symbol, startTime, endTime, i);
                        if (kData != null)
                        {
                            if (!GlobalFunction.GetLocalTime(kData.Date, kData.Time, out var tradingTime))
                            {
                                WriteLog($"time error!! Symbol:{symbol}, TradingDay:{kData.Date}, Time:{kData.Time}");
                                continue;
                            }
                            if (kData.Open == long.MinValue || kData.High == long.MinValue || kData.Low == long.MinValue || kData.Close == long.MinValue)
                            {
                                WriteLog($"Get invalid Data Symbol:[{symbol}], Time:[{tradingTime:yyyy/MM/dd HH:mm:ss}], Open:[{kData.Open}], High:[{kData.High}], Low:[{kData.Low}], Close:[{kData.Close}]");
                                continue;
                            }

                            KDataModel kDataModel = new KDataModel();
                            // Daily bars are keyed by date only, so every bar for a day lands on
                            // midnight of that day.
                            kDataModel.TradingTime = tradingTime.Date;
                            kDataModel.Open = kData.Open / GlobalDefine.TCORE_PRICE;
                            kDataModel.High = kData.High / GlobalDefine.TCORE_PRICE;
                            kDataModel.Low = kData.Low / GlobalDefine.TCORE_PRICE;
                            kDataModel.Close = kData.Close / GlobalDefine.TCORE_PRICE;
                            if (kData.Volume != long.MinValue)
                            {
                                kDataModel.Value = kData.Volume;
                            }
                            kDatas.Add(kDataModel);
                        }
                        else
                        {
                            WriteLog($"is null. symbol:{symbol}, {i}");
                        }
                    }
                    using (priceIndicator.ParentChartPane.Suspendable?.SuspendUpdates())
                    {
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            // Bars are added first. Only the first chunk jumps to the end, and
                            // later daily chunks get no range shift.
                            priceIndicator.AddRagneData(kDatas);
                            if (startTime == indicator.SubInfo.FirstStartTime)
                            {
                                GoToLastPoint();
                            }
                        });
                    }
                }
                catch (Exception e)
                {
                    WriteLog($"{e}", true);
                }
                UnSubIndicatorsHistoryData(indicator.SubInfo);
                CheckNeedMoreData();
            }
        }

        /// <summary>
        /// Daily IV marks the restore complete on any reply that is not -1, like daily bars.
        /// </summary>
        private void QuoteService_OnDayIvData(string symbol, int startTime, int endTime, int itemCount)
        {
            if (itemCount == -1)
            {
                return;
            }
            if (!TryGetIndicator(symbol, startTime, endTime, PeriodType, SubDataType.ATM_IV, out var indicator))
            {
                return;
            }
            WriteLog(indicator.SubInfo.ToString());
            indicator.IsRestoreCompleted = true;
            List<DataModel> dataList = new List<DataModel>();
            try
            {
                if (indicator is ATMIVIndicatorViewModel iv)
                {
                    for (int i = 0; i < itemCount; i++)
                    {
                        var data = SpreadTechChartModule.QuoteService.GetDayIvData(symbol, startTime, endTime, i);
                        if (data != null)
                        {
                            if (!GlobalFunction.GetLocalTime(data.Date, data.Time, out var tradingTime))
                            {
                                WriteLog($"time error!! Symbol:{symbol}, TradingDay:{data.Date}, Time:{data.Time}");
                                continue;
                            }
                            // Stamped at midnight, matching the TradingTime of the daily price
                            // bars.
                            dataList.Add(new DataModel { TradingTime = tradingTime.Date, Value = Convert.ToDouble(data.IV) });
                        }
                        else
                        {
                            WriteLog($"is null. symbol:{symbol}, {i}");
                        }
                    }
                    iv.AddRagneData(dataList);
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
            UnSubIndicatorsHistoryData(indicator.SubInfo);
            CheckNeedMoreData();
        }

        /// <summary>
        /// Unlike the other daily handlers, only an empty reply marks the restore complete, and the
        /// times keep their time of day.
        /// </summary>
        private void QuoteService_OnDayPCRatioData(string symbol, int startTime, int endTime, int itemCount)
        {
            if (itemCount == -1)
            {
                return;
            }
            if (!TryGetIndicator(symbol, startTime, endTime, PeriodType, SubDataType.PC_Ratio, out var indicator))
            {
                return;
            }
            WriteLog(indicator.SubInfo.ToString());
            if (itemCount == 0)
            {
                indicator.IsRestoreCompleted = true;
            }
            List<DataModel> dataList = new List<DataModel>();
            try
            {
                for (int i = 0; i < itemCount; i++)
                {
                    var data = SpreadTechChartModule.QuoteService.GetDayPCRatioData(symbol, startTime, endTime, i);
                    if (data != null)
                    {
                        if (!GlobalFunction.GetLocalTime(data.Date, data.Time, out var tradingTime))
                        {
                            WriteLog($"time error!! Symbol:{symbol}, TradingDay:{data.Date}, Time:{data.Time}");
                            continue;
                        }

                        var pcRatio = (indicator is OIPCRatioIndicatorViewModel) ? data.PCOIRatio : data.PCVolRatio;
                        dataList.Add(new DataModel { TradingTime = tradingTime, Value = Convert.ToDouble(pcRatio) / 100 });
                    }
                    else
                    {
                        WriteLog($"is null. symbol:{symbol}, {i}");
                    }
                }
                (indicator as IAddData)?.AddRagneData(dataList);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
            UnSubIndicatorsHistoryData(indicator.SubInfo);
            CheckNeedMoreData();
        }
        #endregion

        /// <summary>
        /// Sets the range directly, without animation, to a fixed-size window at the end of the
        /// data. It runs after the first price chunk arrives.
        /// </summary>
        public void GoToLastPoint()
        {
            try
            {
                // The default window is 240 one-minute bars divided by the period value. Example:
                // period value 5 gives 48 bars.
                int maxRealDataCount = 240;
                if (PeriodType != PeriodType.Tick && PeriodType != PeriodType.OneDay)
                {
                    maxRealDataCount = maxRealDataCount / (int)PeriodType;
                }
                // Dividing by 8.571428 leaves about 11.7% of the window empty to the right of the
                // last bar. Example: 48 / 8.571428 = 5.6, truncated to 5, so with 1000 bars the
                // range becomes 952..1005.
                double tempOffsetForToday = maxRealDataCount / 8.571428;
                int offsetForToday = (int)tempOffsetForToday;
                // Uses the price indicator's total bar count as the end index. OnGoToLastPoint
                // shows that this total includes fake bars.
                int lastIndex = _priceIndicator.GetMaxDataCount();
                // Clamped so that short histories start at index 0 instead of a negative index.
                int min = lastIndex - maxRealDataCount < 0 ? 0 : lastIndex - maxRealDataCount;
                // Goes through the VisibleRange setter, so GetGoodRange clamps the range again.
                // Continuing the example, width 53 allows 1000 + 5 = 1005, so 952..1005 passes
                // unchanged and the go-to-last button hides.
                VisibleRange = new SciChart.Data.Model.IndexRange(min, lastIndex + offsetForToday);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread, since both UI handlers and the worker loops call
        /// it.
        /// </summary>
        private void UpdateSeriesInfo(int index)
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                try
                {
                    // Walks the panes rather than _indicators, so every indicator placed in a pane
                    // receives the index.
                    foreach (var chartPane in ChartPaneViewModels)
                    {
                        foreach (var indicator in chartPane.Indicators)
                        {
                            indicator.UpdateSeriesInfo(index);
                        }
                    }
                }
                catch (Exception e)
                {
                    WriteLog($"{e}", true);
                }
            });
        }

        /// <summary>
        /// Called for every incoming quote. The UI-thread work does nothing unless the format
        /// string has changed.
        /// </summary>
        private void UpdateValueFormat(string tickSizeString)
        {
            string valueFormat = GlobalFunction.GetValueFormatByTickSize(tickSizeString);
            Application.Current.Dispatcher.Invoke(delegate
            {
                if (_priceIndicator != null)
                {
                    if (_priceIndicator.ValueFormat != valueFormat)
                    {
                        _priceIndicator.ValueFormat = valueFormat;
                        foreach (var annotation in _priceIndicator.ParentChartPane.Annotations.OfType<MyHorizontalLineAnnotation>())
                        {
                            annotation.LabelTextFormatting = valueFormat;
                        }
                        foreach (var yAxis in _priceIndicator.ParentChartPane.YAxes)
                        {
                            // The volume axis keeps its own format. Every other Y axis and every
                            // horizontal line label takes the price format.
                            if (yAxis.Id != "VolumeYAxis")
                            {
                                ((YAxisLabelProviderRaw)yAxis.LabelProvider).SetValueFormat(valueFormat);
                            }                       
                        }
                    }
                }
            });
        }

        /// <summary>
        /// First removes indicators whose data kind is no longer allowed, then asks each remaining
        /// reloadable indicator to reload against the given symbol.
        /// </summary>
        private void Reload(string symbol)
        {
            try
            {
                // Iterates over a copy because RemoveSelf raises OnDelete, which removes the
                // indicator from _indicators.
                foreach (var indicator in _indicators.ToArray())
                {
                    if (!CanAddOIPCRatio && indicator is OIPCRatioIndicatorViewModel oiPCRatio)
                    {
                        oiPCRatio.RemoveSelf();
                        continue;
                    }
                    if (!CanAddVolPCRatio && indicator is VolumnPCRatioIndicatorViewModel volPCRatio)
                    {
                        volPCRatio.RemoveSelf();
                        continue;
                    }
                    if (!CanAddATMIv && indicator is ATMIVIndicatorViewModel atmIV)
                    {
                        atmIV.RemoveSelf();
                        continue;
                    }
                }
                // The second pass runs over the list left after removals. Indicators without a
                // SubInfo are skipped.
                foreach (var indicator in _indicators)
                {
                    if (indicator.SubInfo != null)
                    {
                        if (indicator is IReload reload)
                        {
                            // Reloadable indicators are pointed at the current symbol before they
                            // reload.
                            indicator.SubInfo.Symbol = symbol;
                            reload.Reload();
                        }
                    }
                }

            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Bound to the reload command. The HistoryDataTypeIndex setter also calls it.
        /// </summary>
        public void OnReload()
        {
            SpreadTechChartModule.OrderService.QueryStrategyPosition("", null, "");
            WriteLog();
            // The mask stays up until CheckNeedMoreData finds no indicator loading.
            ShowChartMask = true;
            Reload(Symbol);
            // Restarts paging after the reload, because reloaded indicators report that they need
            // data again.
            CheckNeedMoreData();
        }

        private void OnDeleteAnnotation()
        {
            if (SelectedAnnotation != null)
            {
                // Removal targets the first pane, the same pane SelectedAnnotation reads from.
                ChartPaneViewModels.FirstOrDefault()?.Annotations.Remove(SelectedAnnotation);
                // Reads the selection again after removal. The edit panel stays open only if
                // another annotation is still selected.
                IsEditPanelVisible = (SelectedAnnotation != null);
            }
        }

        /// <summary>
        /// Command path for adding an indicator. For indicators that fetch their own data, it also
        /// starts history paging and the live subscription.
        /// </summary>
        private void OnAddIndicator(IndicatorType indicatorType)
        {
            IndicatorViewModelBase indicator = AddIndicator(indicatorType);
            if (indicator != null)
            {
                ResetChartPaneLastProperty();
                // AddIndicator calls SetSubInfo only for price, ATM IV and the two put/call
                // ratios. Other types are handled here according to what their own SubInfo holds.
                if (indicator.SubInfo != null)
                {
                    CheckNeedMoreData();
                    TrySubRealTimeData(indicator.SubInfo);                    
                }
                if (_priceIndicator != null)
                {
                    // The new indicator's series info starts at the last price bar.
                    UpdateSeriesInfo(_priceIndicator.GetLastDataIndex());
                }
            }
        }

        /// <summary>
        /// Builds the requested indicator on the UI thread, hooks OnDeleteIndicator to its
        /// OnDelete, places it in a pane and records it in _indicators. A duplicate type returns
        /// null, and any exception during creation is logged.
        /// </summary>
        public IndicatorViewModelBase AddIndicator(IndicatorType indicatorType)
        {
            // At most one indicator of each type exists across all panes. A duplicate request
            // returns null.
            if (CheckIndicatorTypeExist(indicatorType))
            {
                return null;
            }
            IndicatorViewModelBase indicator = null;
            // Invoke is synchronous, so indicator is assigned before it is returned even when
            // called off the UI thread.
            Application.Current.Dispatcher.Invoke(delegate
            {
                try
                {
                    WriteLog($"{indicatorType}");
                    switch (indicatorType)
                    {
                        case IndicatorType.Price:
                            // Built with SymbolName, so the title must be set before this call.
                            _priceIndicator = new PriceIndicatorViewModel(SymbolName, PeriodType);
                            indicator = _priceIndicator;
                            _priceIndicator.SetSubInfo(Symbol, SubDataType.K, _periodType);
                            _priceIndicator.OnDelete += OnDeleteIndicator;
                            // Recreates a first pane if none are left, so the price indicator
                            // always has a pane.
                            if (ChartPaneViewModels != null)
                            {
                                if (ChartPaneViewModels.Count == 0)
                                {
                                    ChartPaneViewModels.Add(new ChartPaneViewModelBase(this) { IsFirstPane = true, IsLastChartPane = true });
                                }
                                ChartPaneViewModels.First().AddIndicator(_priceIndicator);
                                _indicators.Add(_priceIndicator);
                            }
                            break;
                        case IndicatorType.VOL:
                            // Overlay and oscillator indicators read from the price indicator,
                            // which must already exist.
                            VolumnIndicatorViewModel volumeIndicator = new VolumnIndicatorViewModel(_priceIndicator, PeriodType);
                            indicator = volumeIndicator;
                            // Volume colours come from the price OHLC series, so the palette reads
                            // the price indicator's data series.
                            volumeIndicator.SetPaletteProvider(new VolumePaletteProvider(_priceIndicator.RenderableSeriesViewModel.DataSeries as SciChart.Charting.Model.DataSeries.OhlcDataSeries<DateTime, double>, volumeIndicator.DefaultUpWickColor, volumeIndicator.DefaultDownWickColor, new SolidColorBrush(volumeIndicator.DefaultUpFillColor), new SolidColorBrush(volumeIndicator.DefaultDownFillColor)));
                            volumeIndicator.OnDelete += OnDeleteIndicator;
                            // Overlays join whichever pane holds the price indicator.
                            _priceIndicator.ParentChartPane.AddIndicator(volumeIndicator);
                            _indicators.Add(volumeIndicator);
                            break;
                        case IndicatorType.SMA:
                            SMAIndicatorViewModel smaIndicator = new SMAIndicatorViewModel(_priceIndicator, PeriodType);
                            indicator = smaIndicator;
                            smaIndicator.OnDelete += OnDeleteIndicator;
                            _priceIndicator.ParentChartPane.AddIndicator(smaIndicator);
                            _indicators.Add(smaIndicator);
                            break;
                        case IndicatorType.EMA:
                            EMAIndicatorViewModel emaIndicator = new EMAIndicatorViewModel(_priceIndicator, PeriodType);
                            indicator = emaIndicator;
                            emaIndicator.OnDelete += OnDeleteIndicator;
                            _priceIndicator.ParentChartPane.AddIndicator(emaIndicator);
                            _indicators.Add(emaIndicator);
                            break;
                        case IndicatorType.BOLL:
                            BOLLIndicatorViewModel bollIndicator = new BOLLIndicatorViewModel(_priceIndicator, PeriodType);
                            indicator = bollIndicator;
                            bollIndicator.OnDelete += OnDeleteIndicator;
                            _priceIndicator.ParentChartPane.AddIndicator(bollIndicator);
                            _indicators.Add(bollIndicator);
                            break;
                        case IndicatorType.MACD:
                            // Oscillators and option series each get a new pane below the existing
                            // ones. Overlays share the price pane.
                            ChartPaneViewModel macdPane = new ChartPaneViewModel(this);
                            MACDIndicatorViewModel macdIndicator = new MACDIndicatorViewModel(_priceIndicator, PeriodType);
                            indicator = macdIndicator;
                            macdIndicator.OnDelete += OnDeleteIndicator;
                            macdPane.AddIndicator(macdIndicator);
                            ChartPaneViewModels.Add(macdPane);
                            _indicators.Add(macdIndicator);
                            break;
                        case IndicatorType.DMI:
                            ChartPaneViewModel dmiPane = new ChartPaneViewModel(this);
                            DMIIndicatorViewModel dmiIndicator = new DMIIndicatorViewModel(_priceIndicator, PeriodType);
                            indicator = dmiIndicator;
                            dmiIndicator.OnDelete += OnDeleteIndicator;
                            dmiPane.AddIndicator(dmiIndicator);
                            ChartPaneViewModels.Add(dmiPane);
                            _indicators.Add(dmiIndicator);
                            break;
                        case IndicatorType.RSI:
                            ChartPaneViewModel rsiPane = new ChartPaneViewModel(this);
                            RSIIndicatorViewModel rsiIndicator = new RSIIndicatorViewModel(_priceIndicator, PeriodType);
                            indicator = rsiIndicator;
                            rsiIndicator.OnDelete += OnDeleteIndicator;
                            rsiPane.AddIndicator(rsiIndicator);
                            ChartPaneViewModels.Add(rsiPane);
                            _indicators.Add(rsiIndicator);
                            break;
                        case IndicatorType.SKD:
                            ChartPaneViewModel kdjPane = new ChartPaneViewModel(this);
                            SKDIndicatorViewModel kdjIndicator = new SKDIndicatorViewModel(_priceIndicator, PeriodType);
                            indicator = kdjIndicator;
                            kdjIndicator.OnDelete += OnDeleteIndicator;
                            kdjPane.AddIndicator(kdjIndicator);
                            ChartPaneViewModels.Add(kdjPane);
                            _indicators.Add(kdjIndicator);
                            break;
                        case IndicatorType.ATM_IV:
                            ChartPaneViewModel atmIvPane = new ChartPaneViewModel(this);
                            // Option-data indicators take no price indicator. They fetch their own
                            // history through the SubInfo set below.
                            ATMIVIndicatorViewModel atmIvIndicator = new ATMIVIndicatorViewModel(PeriodType);
                            indicator = atmIvIndicator;
                            atmIvIndicator.OnDelete += OnDeleteIndicator;
                            atmIvIndicator.SetSubInfo(Symbol, SubDataType.ATM_IV, _periodType);
                            atmIvPane.AddIndicator(atmIvIndicator);
                            ChartPaneViewModels.Add(atmIvPane);
                            _indicators.Add(atmIvIndicator);
                            break;
                        case IndicatorType.OI_PC_Ratio:
                            ChartPaneViewModel oiRatioPane = new ChartPaneViewModel(this);
                            OIPCRatioIndicatorViewModel oiRatioIndicator = new OIPCRatioIndicatorViewModel(PeriodType);
                            indicator = oiRatioIndicator;
                            oiRatioIndicator.OnDelete += OnDeleteIndicator;
                            // Both put/call indicators subscribe with the PC_Ratio data type. This
                            // is why SubIndicatorsHistoryData sends only one of their requests at
                            // a time.
                            oiRatioIndicator.SetSubInfo(Symbol, SubDataType.PC_Ratio, _periodType);
                            oiRatioPane.AddIndicator(oiRatioIndicator);
                            ChartPaneViewModels.Add(oiRatioPane);
                            _indicators.Add(oiRatioIndicator);
                            break;
                        case IndicatorType.Volume_PC_Ratio:
                            ChartPaneViewModel volRatioPane = new ChartPaneViewModel(this);
                            VolumnPCRatioIndicatorViewModel volRatioIndicator = new VolumnPCRatioIndicatorViewModel(PeriodType);
                            indicator = volRatioIndicator;
                            volRatioIndicator.OnDelete += OnDeleteIndicator;
                            volRatioIndicator.SetSubInfo(Symbol, SubDataType.PC_Ratio, _periodType);
                            volRatioPane.AddIndicator(volRatioIndicator);
                            ChartPaneViewModels.Add(volRatioPane);
                            _indicators.Add(volRatioIndicator);
                            break;
                    }
                }
                catch (Exception e)
                {
                    WriteLog($"{e}", true);
                }
            });
            // Set inside the synchronous Invoke above, so its value is final here.
            return indicator;
        }

        /// <summary>
        /// Command form of the jump to the end. It animates over 500 ms and keeps the current zoom
        /// width. GoToLastPoint instead resets the width to a fixed number of bars.
        /// </summary>
        private void OnGoToLastPoint()
        {
            try
            {
                // Bar counts are read from the first indicator of the first pane.
                if (ChartPaneViewModels?[0]?.XAxisLabelProvider != null)
                {
                    if (ChartPaneViewModels?[0]?.Indicators?[0] != null)
                    {
                        int dataMaxCount = ChartPaneViewModels[0].Indicators[0].GetMaxDataCount();
                        int realDataMaxCount = dataMaxCount - ChartPaneViewModels[0].Indicators[0].FakeDataCount;
                        // Leading fake bars are kept. The real bars are stretched by 1.12 to leave
                        // right-hand space. Example: 1100 bars with 100 fake gives 100 + 1120 =
                        // 1220.
                        int lastIndex = ChartPaneViewModels[0].Indicators[0].FakeDataCount + (int)(realDataMaxCount * 1.120);
                        // The window width is kept: Min is Max minus the current width, clamped at
                        // 0.
                        int newVisibleMin = lastIndex - (int)VisibleRange.Diff;
                        newVisibleMin = newVisibleMin < 0 ? 0 : newVisibleMin;
                        SciChart.Data.Model.IndexRange newVisibleRange = new SciChart.Data.Model.IndexRange(newVisibleMin, lastIndex);
                        // Passing the same range twice means only the limits inside GetGoodRange
                        // apply.
                        newVisibleRange = GetGoodRange(newVisibleRange, newVisibleRange);
                        // After clamping, min is re-derived from max so the animated range keeps
                        // the user's current zoom width.
                        newVisibleRange.Min = newVisibleRange.Max - (int)VisibleRange.Diff;
                        // Animated through the first pane's X axis instead of being assigned to
                        // VisibleRange.
                        ChartPaneViewModels[0].XAxisLabelProvider.ParentAxis.AnimateVisibleRangeTo(newVisibleRange, TimeSpan.FromMilliseconds(500));
                        WriteLog();
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// The flags are flipped on each call, so sending Pan twice turns pan off and leaves no
        /// drag mode at all.
        /// </summary>
        private void OnModifierModeChanged(ModifierType modifierType)
        {
            try
            {
                switch (modifierType)
                {
                    case ModifierType.Pan:
                        // Pan and zoom are toggles and exclude each other. Turning either on ends
                        // annotation drawing.
                        IsPanModeEnable = !IsPanModeEnable;
                        if (IsPanModeEnable)
                        {
                            _modifierType = ModifierType.Pan;
                        }
                        else
                        {
                            // None records that neither pan nor zoom should come back after
                            // annotation drawing.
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
                        // On leaving annotation drawing, the mode that was active before is
                        // restored.
                        if (IsCreateAnnotationEnable)
                        {
                            // Entering drawing turns both drag modes off, while _modifierType
                            // keeps the mode to return to.
                            IsZoomModeEnable = false;
                            IsPanModeEnable = false;
                        }
                        else if (_modifierType == ModifierType.Pan)
                        {
                            IsPanModeEnable = true;
                        }
                        else if (_modifierType == ModifierType.Zoom)
                        {
                            IsZoomModeEnable = true;
                        }
                        break;
                }
                WriteLog($"{modifierType}");
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Animates over 800 ms to a window sized from the real data count, not from the current
        /// width.
        /// </summary>
        private void OnFitVisibleRange()
        {
            try
            {
                if (ChartPaneViewModels?[0]?.XAxisLabelProvider != null)
                {
                    if (ChartPaneViewModels?[0]?.Indicators?[0] != null)
                    {
                        var visibleRangeMin = (int)VisibleRange.Min;
                        var visibleRangeMax = (int)VisibleRange.Max;
                        int realDataCount = ChartPaneViewModels[0].Indicators[0].GetMaxRealDataCount();
                        if (PeriodType != PeriodType.Tick && PeriodType != PeriodType.OneDay)
                        {
                            realDataCount = realDataCount / (int)PeriodType;
                        }
                        // Daily view fits from the first bar. Minute views fit to the last
                        // realDataCount bars after dividing by the period value.
                        int min = PeriodType == PeriodType.OneDay ? 0 : ChartPaneViewModels[0].Indicators[0].GetMaxDataCount() - realDataCount;
                        // Adds the same 12% right-hand margin used when jumping to the last point.
                        int max = min + (int)(realDataCount * 1.120);
                        SciChart.Data.Model.IndexRange newVisibleRange = new SciChart.Data.Model.IndexRange(min, max);
                        // Clamping can trim the margin. In the example, width 224 allows 2000 + 23
                        // = 2023, so max 2024 becomes 2023.
                        newVisibleRange = GetGoodRange(newVisibleRange, newVisibleRange);
                        ChartPaneViewModels[0].XAxisLabelProvider.ParentAxis.AnimateVisibleRangeTo(newVisibleRange, TimeSpan.FromMilliseconds(800));
                        WriteLog();
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        private void OnOpenReserveWindow()
        {
            // A null reserve info converts to false. The chart counts as reserved only when both
            // the start and end times are checked.
            IsReserved = Convert.ToBoolean(_reserveOrderInfo?.StartTimeChecked) && Convert.ToBoolean(_reserveOrderInfo?.EndTimeChecked);
            ReserveWindowView reserveWindow;
            // An existing reserve is passed in, so the dialog opens with the saved times and
            // checks.
            if (_reserveOrderInfo == null)
            {
                reserveWindow = new ReserveWindowView();
            }
            else
            {
                reserveWindow = new ReserveWindowView(_reserveOrderInfo);
            }
            // Cancelling keeps the previous reserve info unchanged.
            if (reserveWindow.ShowDialog() == true)
            {
                _reserveOrderInfo = new ReserveOrderInfoModel
                {
                    StartTime = reserveWindow.cmb_Start.Time,
                    EndTime = reserveWindow.cmb_End.Time,
                    StartTimeChecked = reserveWindow.chb_Start.IsChecked,
                    EndTimeChecked = reserveWindow.chb_End.IsChecked
                };
            }
            // Recomputed after the dialog from whichever info is now stored.
            IsReserved = Convert.ToBoolean(_reserveOrderInfo?.StartTimeChecked) && Convert.ToBoolean(_reserveOrderInfo?.EndTimeChecked);
        }

        private void OnChartMouseDown()
        {
        }

        /// <summary>
        /// Releasing the mouse may have panned the view, so history coverage is checked again.
        /// </summary>
        private void OnChartMouseUp()
        {
            CheckNeedMoreData();
        }

        /// <summary>
        /// Leaving the chart lets the workers follow the last bar again and shows its values at
        /// once.
        /// </summary>
        private void OnChartMouseLeave()
        {
            _isMouseHover = false;
            if (_priceIndicator != null)
            {
                UpdateSeriesInfo(_priceIndicator.GetLastDataIndex());
            }
        }

        private void OnChartMouseMove()
        {
            _isMouseHover = true;
        }

        public void OnScrolling()
        {
            _isScrolling = true;
        }

        /// <summary>
        /// Public hook for the view. Paging is checked once scrolling ends, not on every scroll
        /// step.
        /// </summary>
        public void OnScrolled()
        {
            _isScrolling = false;
            CheckNeedMoreData();
        }
                        
        /// <summary>
        /// Ignored while history is loading. The dialog is offered the types present now. Only
        /// checked types that still have an indicator when the worker runs are written.
        /// </summary>
        public void OnExportData()
        {
            if (IsLoading)
            {
                return;
            }

            ExportDataSelectorView exportWindow = new ExportDataSelectorView(_indicators.Select(i => i.IndicatorType).ToList());
            List<IndicatorType> exportIndicatorTypes = new List<IndicatorType>();
            if (exportWindow.ShowDialog() == true)
            {
                if (exportWindow.CB_K.IsChecked == true)
                {
                    exportIndicatorTypes.Add(IndicatorType.Price);
                }
                if (exportWindow.CB_Volume.IsChecked == true)
                {
                    exportIndicatorTypes.Add(IndicatorType.VOL);
                }
                if (exportWindow.CB_ATM_IV.IsChecked == true)
                {
                    exportIndicatorTypes.Add(IndicatorType.ATM_IV);
                }
                if (exportWindow.CB_OI_PC_Ratio.IsChecked == true)
                {
                    exportIndicatorTypes.Add(IndicatorType.OI_PC_Ratio);
                }
                if (exportWindow.CB_Volume_PC_Ratio.IsChecked == true)
                {
                    exportIndicatorTypes.Add(IndicatorType.Volume_PC_Ratio);
                }
                if (exportWindow.CB_BOLL.IsChecked == true)
                {
                    exportIndicatorTypes.Add(IndicatorType.BOLL);
                }
                if (exportWindow.CB_DMI.IsChecked == true)
                {
                    exportIndicatorTypes.Add(IndicatorType.DMI);
                }
                if (exportWindow.CB_EMA.IsChecked == true)
                {
                    exportIndicatorTypes.Add(IndicatorType.EMA);
                }
                if (exportWindow.CB_MACD.IsChecked == true)
                {
                    exportIndicatorTypes.Add(IndicatorType.MACD);
                }
                if (exportWindow.CB_RSI.IsChecked == true)
                {
                    exportIndicatorTypes.Add(IndicatorType.RSI);
                }
                if (exportWindow.CB_SKD.IsChecked == true)
                {
                    exportIndicatorTypes.Add(IndicatorType.SKD);
                }
                if (exportWindow.CB_SMA.IsChecked == true)
                {
                    exportIndicatorTypes.Add(IndicatorType.SMA);
                }

                // The workbook is written on a worker thread so the UI stays responsive. Only
                // indicators that exist are exported.
                Task.Run(() =>
                {
                    try
                    {
                        List<ExportInfo> exportInfos = new List<ExportInfo>();
                        foreach (var indicatorType in exportIndicatorTypes)
                        {
                            // The first indicator of each checked type is used. AddIndicator
                            // allows at most one per type.
                            var indicator = _indicators.FirstOrDefault(i => i.IndicatorType == indicatorType);
                            if (indicator != null)
                            {
                                exportInfos.AddRange(indicator.GetExportData());
                            }
                        }
                        ExcelHelper.Export(exportWindow.OutputPath, exportInfos, PeriodType == PeriodType.OneDay);
                    }
                    catch (Exception e)
                    {
                        WriteLog($"{e}", true);
                    }
                });
            }
        }

        /// <summary>
        /// Check kData can out of range
        /// </summary>
        private void CheckNeedMoreData()
        {
            // Called after every history reply, period change, reload, mouse release and scroll
            // end. Each indicator compares its loaded range with the view's left edge and sets its
            // own IsLoading. This method then sends either the price request, or, once price is
            // done, the other indicators' requests.
            try
            {
                // Indicator times are aligned to the price bars before each checks its own range
                // against VisibleRange.Min.
                FitIndicatorTime();
                bool isLoading = false;
                foreach (var indicator in _indicators)
                {
                    if (indicator.SubInfo != null)
                    {
                        // Only the left edge is passed, since history pages backward in time.
                        indicator.CheckNeedMoreData((int)VisibleRange.Min);
                        isLoading |= indicator.IsLoading;
                    }
                }
                // The combined flag drives IsCursorModifierEnable and makes OnExportData return
                // early.
                IsLoading = isLoading;
                // Price history is fetched first. Other indicators are requested only after the
                // price indicator stops loading, because they align to its bar times.
                if (_priceIndicator != null && isLoading)
                {
                    if (_priceIndicator.IsLoading)
                    {
                        if(_priceIndicator.SubInfo != null)
                        {
                            // The price request is sent here directly, without the IsReceived
                            // check that SubIndicatorsHistoryData applies.
                            var symbol = ParseHistorySymbol(_priceIndicator.SubInfo.Symbol);
                            if (_priceIndicator.SubInfo.PeriodType == PeriodType.OneDay)
                            {
                                SpreadTechChartModule.QuoteService.SubDayK(symbol, _priceIndicator.SubInfo.StartTimeNum, _priceIndicator.SubInfo.EndTimeNum);
                            }
                            else
                            {
                                SpreadTechChartModule.QuoteService.SubMinK(symbol, _priceIndicator.SubInfo.StartTimeNum, _priceIndicator.SubInfo.EndTimeNum);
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
                    // The loading mask is removed only when no indicator is still loading.
                    ShowChartMask = false;
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Gives each indicator that implements IFitDataTime the price bar times, so secondary
        /// series sit on the price axis. Does nothing before the price indicator exists.
        /// </summary>
        private void FitIndicatorTime()
        {
            if (_priceIndicator != null)
            {
                var dataTimes = _priceIndicator.GetDataTimes();
                foreach (var item in _indicators)
                {
                    var fit = item as IFitDataTime;
                    fit?.FitDataTime(dataTimes);
                }
            }
        }

        /// <summary>
        /// Matched by symbol and data type. ATM IV and put/call entries for one symbol count as
        /// separate entries even though both use the volatility greeks stream.
        /// </summary>
        private bool IsAlreadySubRealTime(SubInfoModel subInfo)
        {
            return _realTimeSubInfos.FirstOrDefault(i => i.Symbol == subInfo.Symbol && i.SubDataType == subInfo.SubDataType) != null;
        }

        /// <summary>
        /// Returns the first indicator whose pending SubInfo equals the reply's window exactly.
        /// UnSubIndicatorsHistoryData moves the window back after a reply is handled, so a repeated
        /// reply for the same window finds no match.
        /// </summary>
        private bool TryGetIndicator(string symbol, int startTime, int endTime, PeriodType periodType, SubDataType subDataType, out IndicatorViewModelBase outIndicator)
        {
            foreach (var i in _indicators)
            {
                if (i.SubInfo != null)
                {
                    var subInfo = i.SubInfo;
                    if (subInfo.Symbol == symbol &&
                        subInfo.StartTimeNum == startTime &&
                        subInfo.EndTimeNum == endTime &&
                        subInfo.PeriodType == periodType &&
                        subInfo.SubDataType == subDataType)
                    {
                        outIndicator = i;
                        return true;
                    }
                }
            }
            outIndicator = null;
            return false;
        }

        /// <summary>
        /// Checks the panes' type sets rather than _indicators.
        /// </summary>
        private bool CheckIndicatorTypeExist(IndicatorType indicatorType)
        {
            foreach (var chartPane in ChartPaneViewModels)
            {
                if (chartPane.IndicatorTypeSet.Contains(indicatorType))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Indicators that implement IUpdatePeriodType convert themselves. FitIndicatorTime then
        /// realigns them to the price bars of the new period.
        /// </summary>
        private void UpdateIndicatorsPeriodType(PeriodType oldPeriodType, PeriodType newPeriodType)
        {
            foreach (var i in _indicators)
            {
                var update = i as IUpdatePeriodType;
                update?.UpdatePeriodType(oldPeriodType, newPeriodType);
            }
            FitIndicatorTime();
            WriteLog($"from [{oldPeriodType}] to [{newPeriodType}]");
        }

        /// <summary>
        /// Sends one history request for each indicator that is loading and has no request
        /// outstanding. Tick period is never requested.
        /// </summary>
        private void SubIndicatorsHistoryData()
        {
            try
            {
                // The put/call indicator whose request went out most recently in this pass.
                IndicatorViewModelBase subediPCRatioIndi = null;
                foreach (var i in _indicators)
                {
                    if (i.SubInfo != null)
                    {
                        // IsReceived is cleared when a request goes out and set again when its
                        // reply is handled. This keeps a pending chunk from being requested twice.
                        if (i.SubInfo.PeriodType != PeriodType.Tick && i.IsLoading && i.SubInfo.IsReceived)
                        {
                            i.SubInfo.IsReceived = false;
                            // The suffixed symbol is used only for price bars. Ratio and IV
                            // requests send SubInfo.Symbol as it is.
                            string symbol = ParseHistorySymbol(i.SubInfo.Symbol);
                            if (i.SubInfo.PeriodType != PeriodType.OneDay)
                            {
                                switch (i.SubInfo.SubDataType)
                                {
                                    case SubDataType.K:
                                        SpreadTechChartModule.QuoteService.SubMinK(symbol, i.SubInfo.StartTimeNum, i.SubInfo.EndTimeNum);
                                        break;
                                    case SubDataType.PC_Ratio:
                                        // OI and volume put/call ratios share the same request.
                                        // Only one goes out at a time. The other is flagged as
                                        // received so a later pass asks again once the first is no
                                        // longer loading.
                                        if (subediPCRatioIndi != null)
                                        {
                                            if (!subediPCRatioIndi.IsLoading)
                                            {
                                                SpreadTechChartModule.QuoteService.SubMinPCRatio(i.SubInfo.Symbol, i.SubInfo.StartTimeNum, i.SubInfo.EndTimeNum);
                                                subediPCRatioIndi = i;
                                            }
                                            else
                                            {
                                                i.SubInfo.IsReceived = true;
                                            }
                                        }
                                        else
                                        {
                                            SpreadTechChartModule.QuoteService.SubMinPCRatio(i.SubInfo.Symbol, i.SubInfo.StartTimeNum, i.SubInfo.EndTimeNum);
                                            subediPCRatioIndi = i;
                                        }
                                        break;
                                    case SubDataType.ATM_IV:
                                        SpreadTechChartModule.QuoteService.SubMinIv(i.SubInfo.Symbol, i.SubInfo.StartTimeNum, i.SubInfo.EndTimeNum);
                                        break;
                                }
                            }
                            else
                            {
                                switch (i.SubInfo.SubDataType)
                                {
                                    case SubDataType.K:
                                        SpreadTechChartModule.QuoteService.SubDayK(symbol, i.SubInfo.StartTimeNum, i.SubInfo.EndTimeNum);
                                        break;
                                    case SubDataType.PC_Ratio:
                                        if (subediPCRatioIndi != null)
                                        {
                                            if (!subediPCRatioIndi.IsLoading)
                                            {
                                                SpreadTechChartModule.QuoteService.SubDayPCRatio(i.SubInfo.Symbol, i.SubInfo.StartTimeNum, i.SubInfo.EndTimeNum);
                                                subediPCRatioIndi = i;
                                            }
                                            else
                                            {
                                                i.SubInfo.IsReceived = true;
                                            }
                                        }
                                        else
                                        {
                                            SpreadTechChartModule.QuoteService.SubDayPCRatio(i.SubInfo.Symbol, i.SubInfo.StartTimeNum, i.SubInfo.EndTimeNum);
                                            subediPCRatioIndi = i;
                                        }
                                        break;
                                    case SubDataType.ATM_IV:
                                        SpreadTechChartModule.QuoteService.SubDayIv(i.SubInfo.Symbol, i.SubInfo.StartTimeNum, i.SubInfo.EndTimeNum);
                                        break;
                                }
                            }

                            WriteLog(i.SubInfo.ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Closes a handled history request, marks it received and moves the SubInfo window one
        /// step into the past, so the next request fetches older data.
        /// </summary>
        private void UnSubIndicatorsHistoryData(SubInfoModel subInfo)
        {
            try
            {
                WriteLog(subInfo.ToString());
                // Set first, so SubIndicatorsHistoryData may send the next request for this
                // indicator even if the code below throws.
                subInfo.IsReceived = true;
                // The same suffix rule as for the request is applied, so the unsubscribe names the
                // same symbol.
                string symbol = ParseHistorySymbol(subInfo.Symbol);
                if (subInfo.PeriodType != PeriodType.OneDay)
                {
                    // The unsubscribe uses the numbers of the handled window, so it must run
                    // before EndTime and StartTime are moved below.
                    switch (subInfo.SubDataType)
                    {
                        case SubDataType.K:
                            SpreadTechChartModule.QuoteService.UnSubMinK(symbol, subInfo.StartTimeNum, subInfo.EndTimeNum);
                            break;
                        case SubDataType.PC_Ratio:
                            SpreadTechChartModule.QuoteService.UnSubMinPCRatio(subInfo.Symbol, subInfo.StartTimeNum, subInfo.EndTimeNum);
                            break;
                        case SubDataType.ATM_IV:
                            SpreadTechChartModule.QuoteService.UnSubMinIv(subInfo.Symbol, subInfo.StartTimeNum, subInfo.EndTimeNum);
                            break;
                    }
                    // Minute paging ends the next chunk one hour before the old start, then moves
                    // the start back one day. Holidays are skipped. Example: start Monday 08:45
                    // gives end Monday 07:45 and start the previous Friday 08:45 when the weekend
                    // days count as holidays.
                    subInfo.EndTime = subInfo.StartTime.AddHours(-1);
                    do
                    {
                        // IsHoliday is asked with the date formatted as yyyyMMdd and the SubInfo
                        // symbol. The loop steps back one day at a time until it reaches a
                        // non-holiday date.
                        subInfo.StartTime = subInfo.StartTime.AddDays(-1);
                    } while (SpreadTechChartModule.QuoteService.IsHoliday(subInfo.StartTime.ToString("yyyyMMdd"), subInfo.Symbol));
                }
                else
                {
                    switch (subInfo.SubDataType)
                    {
                        case SubDataType.K:
                            SpreadTechChartModule.QuoteService.UnSubDayK(symbol, subInfo.StartTimeNum, subInfo.EndTimeNum);
                            break;
                        case SubDataType.PC_Ratio:
                            SpreadTechChartModule.QuoteService.UnSubDayPCRatio(subInfo.Symbol, subInfo.StartTimeNum, subInfo.EndTimeNum);
                            break;
                        case SubDataType.ATM_IV:
                            SpreadTechChartModule.QuoteService.UnSubDayIv(subInfo.Symbol, subInfo.StartTimeNum, subInfo.EndTimeNum);
                            break;
                    }
                    // Daily paging makes the old start the new end and moves the start back one
                    // hour.
                    subInfo.EndTime = subInfo.StartTime;
                    subInfo.StartTime = subInfo.StartTime.AddHours(-1.0);
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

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
                    // The SubInfo is recorded before subscribing, so later calls for the same
                    // symbol and data type are no-ops.
                    _realTimeSubInfos.Add(subInfo);
                    switch (subInfo.SubDataType)
                    {
                        case SubDataType.K:
                            SpreadTechChartModule.QuoteService.SubSymbol(subInfo.Symbol);
                            break;
                        case SubDataType.ATM_IV:
                        case SubDataType.PC_Ratio:
                            // ATM IV and both put/call ratios come from the same "Volatility"
                            // greeks stream.
                            SpreadTechChartModule.QuoteService.SubGreeks(subInfo.Symbol, "Volatility");
                            break;
                    }
                    WriteLog(subInfo.ToString());
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Stops the live feeds and closes every pending history request. As a side effect,
        /// UnSubIndicatorsHistoryData also steps each window back.
        /// </summary>
        private void UnSubAll()
        {
            try
            {
                // 取消所有實時資訊訂閱
                foreach (var subInfo in _realTimeSubInfos)
                {
                    if (subInfo.SubDataType == SubDataType.K)
                    {
                        SpreadTechChartModule.QuoteService.UnSubSymbol(subInfo.Symbol);
                    }
                    else
                    {
                        // Every non-K entry is unsubscribed from the volatility greeks stream.
                        SpreadTechChartModule.QuoteService.UnSubGreeks(subInfo.Symbol, "Volatility");
                    }
                }
                // 取消指標歷史數據訂閱
                foreach (var indi in _indicators)
                {
                    if (indi.SubInfo != null)
                    {
                        UnSubIndicatorsHistoryData(indi.SubInfo);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}");
            }
            // The list is cleared even when an unsubscribe throws, so a re-initialise never
            // resends stale entries.
            _realTimeSubInfos.Clear();
        }

        //Set task to run func OnQuoteData continuously
        private void TaskOnQuoteData()
        {
            // A dedicated long-running thread drains live quotes so the quote service callback
            // only enqueues. SpinUntil busy-waits between items.
            Task.Factory.StartNew(() =>
            {
                // The loop ends only after Dispose cancels. An exception on one item is logged and
                // the loop continues.
                while (!_workerCts.IsCancellationRequested)
                {
                    try
                    {
                        // Returns once an item is queued or the token is cancelled.
                        SpinWait.SpinUntil(() => _quoteDataQueue.Count != 0 || _workerCts.IsCancellationRequested);
                        // A failed dequeue leaves data null, which the next check skips.
                        bool isSucess = _quoteDataQueue.TryDequeue(out var data);
                        // Quotes that arrive before the price indicator exists are dequeued and
                        // discarded.
                        if (_priceIndicator == null || data == null)
                        {
                            continue;
                        }
                        if (!GlobalFunction.GetLocalTime(data.TradeDate, data.FilledTime, out var tradingTime))
                        {
                            WriteLog($"time error!! Symbol: [{data.Symbol}] TradingDay:{data.TradeDate}, TradingHours:{data.FilledTime}");
                            continue;
                        }
                        // Unlike history, a live time is passed through TryGetDrawableTime, and
                        // the adjusted time it returns replaces tradingTime.
                        if (!GlobalFunction.TryGetDrawableTime(_tradingTimes, tradingTime, out tradingTime))
                        {
                            WriteLog($"{tradingTime} is out of tradable times, Symbol:{data.Symbol}, TradingDay:{data.TradeDate}, Time:{data.FilledTime}");
                            continue;
                        }
                        if (data.TradingPrice == long.MinValue)
                        {
                            WriteLog($"Got long.MinValue Data Symbol: [{data.Symbol}] Time: [{tradingTime:yyyy/MM/dd HH:mm:ss}]");
                            continue;
                        }
                        var close = data.TradingPrice / GlobalDefine.TCORE_PRICE;
                        if (PeriodType == PeriodType.OneDay)
                        {
                            // In daily view, live ticks are folded onto the date so they update
                            // today's bar instead of adding intraday points.
                            tradingTime = tradingTime.Date;
                        }
                        // Only the close price and trade quantity are set. Open, high and low are
                        // left at their defaults in this model.
                        _priceIndicator.AddData(new KDataModel { TradingTime = tradingTime, Close = close, Value = data.TradeQuantity });                       
                        // While hovering, the info panel keeps the hovered bar instead of
                        // following each tick.
                        if (!_isMouseHover)
                        {
                            UpdateSeriesInfo(_priceIndicator.GetLastDataIndex());
                        }
                    }
                    catch (Exception e)
                    {
                        WriteLog($"{e}");
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }

        //Set task to run func OnGreeksData continuously
        private void TaskOnGreeksData()
        {
            // A second drainer handles greeks. One greeks message updates every IV and put/call
            // indicator present.
            Task.Factory.StartNew(() =>
            {
                while (!_workerCts.IsCancellationRequested)
                {
                    try
                    {
                        SpinWait.SpinUntil(() => _greeksDataQueue.Count != 0 || _workerCts.IsCancellationRequested);
                        bool isSucess = _greeksDataQueue.TryDequeue(out var data);
                        if (data == null)
                        {
                            continue;
                        }
                        if (!GlobalFunction.GetLocalTime(data.TradingDay, data.TradingHours, out var tradingTime))
                        {
                            WriteLog($"time error!! Symbol: [{data.Symbol}] TradingDay:{data.TradingDay}, TradingHours:{data.TradingHours}");
                            continue;
                        }
                        if (!GlobalFunction.TryGetDrawableTime(_tradingTimes, tradingTime, out tradingTime))
                        {
                            WriteLog($"{tradingTime} is out of tradable times, Symbol:{data.Symbol}, TradingDay:{data.TradingDay}, Time:{data.TradingHours}");
                            continue;
                        }
                        if (PeriodType == PeriodType.OneDay)
                        {
                            tradingTime = tradingTime.Date;
                        }
                        foreach (var iviewmodel in _indicators)
                        {
                            // Only indicators that implement IAddData take live values.
                            if (iviewmodel is IAddData)
                            {
                                if (iviewmodel is ATMIVIndicatorViewModel atmIv)
                                {
                                    if (data.VolatilityString != "-")
                                    {
                                        // An unparsable volatility string plots as 0. Only "-" is
                                        // skipped outright.
                                        double.TryParse(data.VolatilityString, out var atmiv);
                                        // Non-numeric strings parse to 0, so they are plotted as
                                        // zero volatility.
                                        atmIv.AddData(new DataModel { TradingTime = tradingTime, Value = atmiv });
                                    }
                                }
                                else if (iviewmodel is OIPCRatioIndicatorViewModel oiPCRatio)
                                {
                                    // The live OI put/call ratio is put OI over call OI after
                                    // scaling both. Unlike history, it is not divided by 100.
                                    double value = (data.PutOI / GlobalDefine.TCORE_PRICE) / (data.CallOI / GlobalDefine.TCORE_PRICE);
                                    oiPCRatio.AddData(new DataModel { TradingTime = tradingTime, Value = value });
                                }
                                else if (iviewmodel is VolumnPCRatioIndicatorViewModel volPCRatio)
                                {
                                    double value = (data.PutVol / GlobalDefine.TCORE_PRICE) / (data.CallVol / GlobalDefine.TCORE_PRICE);
                                    volPCRatio.AddData(new DataModel { TradingTime = tradingTime, Value = value });
                                }
                            }
                        }
                        if (!_isMouseHover)
                        {
                            // The series info follows the price indicator's last bar even for
                            // greeks updates.
                            UpdateSeriesInfo(_priceIndicator.GetLastDataIndex());
                        }
                    }
                    catch (Exception e)
                    {
                        WriteLog($"{e}");
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }

        private void DeregisterAll()
        {
            // Removing a new delegate works because delegates compare by target and method.
            SpreadTechChartModule.QuoteService.OnQuoteData -= new Action<string, QuoteData>(QuoteService_OnQuoteData);
            SpreadTechChartModule.QuoteService.OnGreeksData -= new Action<string, GreeksData>(QuoteService_OnGreeksData);
            SpreadTechChartModule.QuoteService.OnMinKData -= new Action<string, int, int, int, string>(QuoteService_OnMinKData);
            SpreadTechChartModule.QuoteService.OnMinPCRatioData -= new Action<string, int, int, int, string>(QuoteService_OnMinPCRatioData);
            SpreadTechChartModule.QuoteService.OnMinIvData -= new Action<string, int, int, int, string>(QuoteService_OnMinIvData);
            SpreadTechChartModule.QuoteService.OnDayKData -= new Action<string, int, int, int>(QuoteService_OnDayKData);
            SpreadTechChartModule.QuoteService.OnDayPCRatioData -= new Action<string, int, int, int>(QuoteService_OnDayPCRatioData);
            SpreadTechChartModule.QuoteService.OnDayIvData -= new Action<string, int, int, int>(QuoteService_OnDayIvData);
            WriteLog();
        }

        /// <summary>
        /// Each call adds another handler. Initialize calls DeregisterAll first whenever handlers
        /// may already exist, so events are not delivered twice.
        /// </summary>
        private void RegisterAll()
        {
            SpreadTechChartModule.QuoteService.OnMinKData += new Action<string, int, int, int, string>(QuoteService_OnMinKData);
            SpreadTechChartModule.QuoteService.OnMinPCRatioData += new Action<string, int, int, int, string>(QuoteService_OnMinPCRatioData);
            SpreadTechChartModule.QuoteService.OnMinIvData += new Action<string, int, int, int, string>(QuoteService_OnMinIvData);
            SpreadTechChartModule.QuoteService.OnDayKData += new Action<string, int, int, int>(QuoteService_OnDayKData);
            SpreadTechChartModule.QuoteService.OnDayPCRatioData += new Action<string, int, int, int>(QuoteService_OnDayPCRatioData);
            SpreadTechChartModule.QuoteService.OnDayIvData += new Action<string, int, int, int>(QuoteService_OnDayIvData);
            SpreadTechChartModule.QuoteService.OnQuoteData += new Action<string, QuoteData>(QuoteService_OnQuoteData);
            SpreadTechChartModule.QuoteService.OnGreeksData += new Action<string, GreeksData>(QuoteService_OnGreeksData);
        }

        /// <summary>
        /// Recomputes the dividend option for a symbol. The HistoryDataTypeIndex setter compares
        /// its caller's name with this method's name, so renaming it changes that setter's
        /// behaviour.
        /// </summary>
        private void UpdateHistoryDataTypeCB(string symbol)
        {
            IsShowDividendItem = false;
            // The dividend option is shown only for symbols with these two prefixes.
            if (symbol.StartsWith("TC.O.SSE") || symbol.StartsWith("TC.O.SZSE"))
            {
                IsShowDividendItem = true;
            }
        }

        /// <summary>
        /// OnDelete handler for every indicator. It drops the indicator from _indicators and marks
        /// the bottom pane again. No pane is removed here.
        /// </summary>
        private void OnDeleteIndicator(IndicatorViewModelBase indicator)
        {
            _indicators.Remove(indicator);
            ResetChartPaneLastProperty();
        }

        private void ResetChartPaneLastProperty()
        {
            if (ChartPaneViewModels != null)
            {
                if (ChartPaneViewModels.Count > 0)
                {
                    foreach (var chartPane in ChartPaneViewModels)
                    {
                        chartPane.IsLastChartPane = false;
                    }
                    // Only the bottom pane is marked last, after any add or remove.
                    ChartPaneViewModels.Last().IsLastChartPane = true;
                }
            }
        }

        private bool CheckATMIvEnable(string symbol)
        {
            // Option symbols never allow ATM IV. ".F.U_" symbols always do. Others allow it only
            // when an underlying option is listed.
            if (symbol.Contains(".O."))
            {
                return false;
            }
            if (symbol.Contains(".F.U_"))
            {
                return true;
            }
            // Looks up the symbol's underlying option entry. An empty result disables ATM IV.
            return !string.IsNullOrEmpty(TCoreAPI.Util.GetSingleInstrumentInfo("Underlying.O", symbol));
        }

        /// <summary>
        /// Applied to every price-bar history request and to its unsubscribe, so both use the same
        /// symbol form.
        /// </summary>
        private string ParseHistorySymbol(string symbol)
        {
            string newSymbol = symbol;
            // Adds the "/A" suffix to history requests only when the dividend option is shown and
            // the ex-dividend type is active. The minute-K handler strips it again.
            if (IsShowDividendItem && _historyDataType == HistoryDataType.Ex_Dividend)
            {
                newSymbol += "/A";
            }
            return newSymbol;
        }

        /// <summary>
        /// Clamps a requested range. It caps the right edge a little past the last bar, enforces a
        /// minimum width and sets the go-to-last button.
        /// </summary>
        private SciChart.Data.Model.IndexRange GetGoodRange(SciChart.Data.Model.IndexRange oldRange, SciChart.Data.Model.IndexRange newRange)
        {
            if (PeriodType == PeriodType.Tick)
            {
                // Tick period always gets an empty range, whatever was asked for.
                return new SciChart.Data.Model.IndexRange();
            }
            int min = newRange.Min;
            int max = newRange.Max;
            // The width of the request sets how far past the last bar the right edge may go.
            int diff = newRange.Diff;

            int goodMax = max;
            // The minimum window is 30 divided by the period value. Example: period value 5 keeps
            // at least 6 bars visible.
            int goodMinVisibleRange = _minVisibleRange / (int)PeriodType;
            if (ChartPaneViewModels?[0]?.Indicators?[0] != null)
            {
                // The right edge may pass the last bar by about 10.7% of the window width.
                // Example: 1000 bars with a 100-bar window allows max up to 1010.
                goodMax = ChartPaneViewModels[0].Indicators[0].GetMaxDataCount() + (int)(diff * 0.107);
            }
            // With little or no data, the limit is raised to the minimum width so a minimum window
            // still fits.
            if (goodMax < goodMinVisibleRange)
            {
                goodMax = goodMinVisibleRange;
            }
            // Only the right edge is capped here. Min is never raised, so a view far to the left
            // stays where it is.
            if (max > goodMax) { max = goodMax; }
            // A window narrower than the minimum is widened to the left and never starts below 0.
            if (max - min < goodMinVisibleRange)
            {
                // Example: period value 1 and a request of 990..1010 with 1000 bars give goodMax
                // 1000 + 2 = 1002. Max becomes 1002, the width of 12 is below 30, so min becomes
                // 972.
                min = max - goodMinVisibleRange;
                min = Math.Max(min, 0);
            }

            // The jump-to-end button shows only when the view stops short of the allowed right
            // edge.
            ShowGoToLastPointButton = max < goodMax;
            return new SciChart.Data.Model.IndexRange(min, max);
        }

        /// <summary>
        /// Saves the view state and the indicator list as a JSON dictionary of strings. The keys
        /// are the ones SetSettingString reads.
        /// </summary>
        public string GetSettingString()
        {
            try
            {
                Dictionary<string, string> settingMap = new Dictionary<string, string>();
                settingMap["SeriesTypeIndex"] = SeriesTypeIndex.ToString();
                settingMap["HistoryDataTypeIndex"] = HistoryDataTypeIndex.ToString();
                settingMap["IsShowOverview"] = IsShowOverview.ToString();
                settingMap["IsZoomModeEnable"] = IsZoomModeEnable.ToString();
                settingMap["IsPanModeEnable"] = IsPanModeEnable.ToString();
                settingMap["PeriodType"] = PeriodType.ToString();
                // Types are listed in _indicators order, which is the order they were added.
                settingMap["IndicatorTypes"] = string.Join(",", _indicators.Select(i => i.IndicatorType));
                //Indicator
                foreach (var indicator in _indicators)
                {
                    // Each indicator's own settings are stored under its type name, matching the
                    // lookup in SetSettingString.
                    settingMap[$"{indicator.IndicatorType}"] = indicator.GetSettingString();
                }
                return Utility.SerializableToJson(settingMap);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
            // An empty string is returned when building or serialising the map throws.
            return "";
        }

        /// <summary>
        /// Restores saved state and rebuilds the chart for the first spread. A missing key or a
        /// parse failure throws, is logged, and stops the restore at that step.
        /// </summary>
        public void SetSettingString(string setting, List<OrderSpreadModel> orderSpreadModels)
        {
            try
            {
                Dictionary<string, string> settingMap = Utility.DeserializableFromJson<Dictionary<string, string>>(setting);
                if (settingMap != null)
                {
                    // If the value changes, this assignment reloads, because the calling method
                    // here is not UpdateHistoryDataTypeCB.
                    HistoryDataTypeIndex = int.Parse(settingMap["HistoryDataTypeIndex"]);
                    IsShowOverview = bool.Parse(settingMap["IsShowOverview"]);
                    IsZoomModeEnable = bool.Parse(settingMap["IsZoomModeEnable"]);
                    IsPanModeEnable = bool.Parse(settingMap["IsPanModeEnable"]);
                    // At least one of pan or zoom is turned on after restoring settings.
                    if (!IsZoomModeEnable && !IsPanModeEnable)
                    {
                        // Pan is the fallback when neither drag mode was saved as on.
                        IsPanModeEnable = true;
                    }
                    // The period is set before the series type and before any indicator exists. So
                    // only the stored value changes at this point.
                    PeriodType = (PeriodType)Enum.Parse(typeof(PeriodType), settingMap["PeriodType"]);
                    SeriesTypeIndex = int.Parse(settingMap["SeriesTypeIndex"]);
                    OrderSpreadModels = orderSpreadModels.ToList();
                    if (OrderSpreadModels.Count > 0 && OrderSpreadModels[SpreadInfoSelectedIndex].Symbols.Count > 0)
                    {
                        var orderSpread = OrderSpreadModels[0];
                        // Repeats the session and title setup of Initialize, but no handlers are
                        // registered and no earlier subscriptions are removed here.
                        _tradingTimes = GetTradingTime(orderSpread.Symbols[0]);
                        Symbol = orderSpread.SpreadSymbol;
                        SymbolName = orderSpread.Name + " (" + orderSpread.DisplayFormula + ")";
                        for (int i = 0; i < orderSpread.Symbols.Count; i++)
                        {
                            SymbolName += $" {(char)(65 + i)}={TCoreAPI.Util.GetSymbolName(orderSpread.Symbols[i])}";
                        }
                        //indicators
                        var indicatorTypes = settingMap["IndicatorTypes"].Split(',');
                        foreach (var s in indicatorTypes)
                        {
                            IndicatorType type = (IndicatorType)Enum.Parse(typeof(IndicatorType), s);
                            // Indicators are rebuilt in saved order. Price was added first at
                            // initialise, so it is recreated before the indicators that depend on
                            // it.
                            AddIndicator(type);
                        }
                        // Settings are applied only after every indicator exists. A missing key
                        // for any type throws and skips the requests below.
                        foreach (var indicator in _indicators)
                        {
                            indicator.SetSettingString(settingMap[$"{indicator.IndicatorType}"]);
                        }
                        // Starts history paging and then the live price subscription for the
                        // restored chart.
                        CheckNeedMoreData();
                        TrySubRealTimeData(_priceIndicator.SubInfo);
                        ResetChartPaneLastProperty();
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Builds today's session windows from the instrument's tradable-time text. The text is
        /// split on ';' into sessions and on '~' into open and close.
        /// </summary>
        private List<TradingTimeModel> GetTradingTime(string symbol)
        {
            try
            {
                if (string.IsNullOrEmpty(symbol))
                {
                    // No symbol, no tradable-time text, or a parse error gives null instead of an
                    // empty list.
                    return default;
                }

                List<TradingTimeModel> result = new List<TradingTimeModel>();
                TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(symbol);
                var now = GlobalFunction.GetTimeNow();
                WriteLog($"{symbol} -> TradableTime:{info.TradableTime}, Now:{now}");
                if (string.IsNullOrEmpty(info.TradableTime))
                {
                    return default;
                }
                string[] tradingTimeArr = info.TradableTime.Split(';');
                // Sessions are walked from last to first and inserted at the front, so the result
                // keeps the configured order.
                for (int i = tradingTimeArr.Length - 1; i >= 0; i--)
                {
                    string openNumberTime = tradingTimeArr[i].Split('~')[0];
                    string closeNumberTime = tradingTimeArr[i].Split('~')[1];
                    TradingTimeModel model = new TradingTimeModel();
                    // Parse gives a time of unspecified kind, which ToLocalTime treats as UTC, so
                    // the configured times are shifted into the machine's zone. Example: with a
                    // local offset of +8 hours, 01:00 becomes 09:00.
                    model.OpenTime = DateTime.Parse($"{now:yyyy/MM/dd} {openNumberTime}:00").ToLocalTime();
                    model.CloseTime = DateTime.Parse($"{now:yyyy/MM/dd} {closeNumberTime}:00").ToLocalTime();
                    result.Insert(0, model);
                    // Sessions opening after 18:00 are moved to the previous day, so a night
                    // session comes before the day session of the same trading day.
                    if (result[0].OpenTime.Hour > 18)
                    {
                        result[0].CloseTime = result[0].CloseTime.AddDays(-1);
                        result[0].OpenTime = result[0].OpenTime.AddDays(-1);
                    }
                }
                for (int i = 0; i < result.Count; i++)
                {
                    WriteLog($"OpenTime:{result[i].OpenTime} -> CloseTime:{result[i].CloseTime}");
                }
                return result;
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
            return default;
        }

        /// <summary>
        /// CallerMemberName fills in the calling method, so each log line carries the class and
        /// method name.
        /// </summary>
        private void WriteLog(string msg = "", bool isException = false, [CallerMemberName] string callerName = "")
        {
            SpreadTechChartModule.WriteLog($"[{nameof(SpreadTechChartGraphViewModel)}]" + callerName + $"() {msg}", isException);
        }

        public void Dispose()
        {
            WriteLog("");
            // Handlers are removed before unsubscribing, so replies arriving during teardown are
            // not processed.
            DeregisterAll();
            UnSubAll();
            // Cancelling ends both worker loops. Their SpinUntil conditions also watch the token,
            // so a waiting loop wakes and exits.
            _workerCts.Cancel();
        }
    }
}
