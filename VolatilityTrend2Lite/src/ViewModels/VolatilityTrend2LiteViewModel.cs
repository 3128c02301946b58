/*
 * Drives one volatility-trend chart widget: it keeps the bindable display state in a model object,
 * builds a single chart of the requested kind, and feeds it quote and greeks data. SetSetting
 * restores what can be applied before a chart exists, then Initial maps month symbols, computes
 * trading sessions and blank slot grids, creates the chart and subscribes to quote events and the
 * month-selection channel. Each month selection reaches OnMonthUpdated, which rebuilds one line
 * per month and then applies the remaining saved settings and the interval. History callbacks turn
 * fetched items into point lists and hand them to the chart under a lock on it. Live ticks are
 * copied into three queues that long-running consumer tasks drain into the same chart, sliding the
 * visible window and refreshing a next-bar countdown. Dispose sets the flag that ends those loops
 * and detaches every handler.
 */
using Newtonsoft.Json.Linq;
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Utilities;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using ChartSetting;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;
using VolatilityTrend2.Charts;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Interfaces;
using VolatilityTrend2.Models;
using VolatilityTrend2.ViewModels;
using VolatilityTrend2.Views;
using VolatilityTrend2Lite.Models;
using VolatilityTrend2Lite.Utilities;
using Puzzle.Predefine.Interfaces.Services;
using VolatilityTrend2.Utilities;
using VolatilityTrend2.Providers;
using Puzzle.Predefine.Interfaces.Culture;
using System.Windows.Interop;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Enums = VolatilityTrend2.Enums;

namespace VolatilityTrend2Lite.ViewModels
{
    /// <summary>
    /// Exposes one chart and its controls to the view. Nearly every bindable property forwards to
    /// m_objModel and raises a change notification only when the new value differs. The instance
    /// passes itself to every chart constructor, so each chart holds a reference back to this view
    /// model.
    /// </summary>
    internal class VolatilityTrend2LiteViewModel : BindableBase, IMainViewModelProperty
    {
        #region Property
        #region Model
        /// <summary>
        /// Re-read from the global setting on every get, and only a stored value of 1 counts as
        /// true. There is no setter and no change notification, so a changed setting shows up only
        /// when a binding reads the property again.
        /// </summary>
        public bool UseDirectX
        {
            get => VolatilityTrend2LiteModule.m_objIGobalSetting.UseDirectX == 1;
        }

        /// <summary>
        /// Subscribers return a Size. When several handlers are attached, invoking a Func-typed
        /// event yields only the last handler's result.
        /// </summary>
        public event Func<Size> OnGetControllerSize;
        /// <summary>
        /// Filled by InitalThemeColorMenu with a dark and a light entry. Initial and
        /// ClearThemeColorMenuItemChecked index into it without a null check, so the menu has to be
        /// built before SetSetting runs Initial.
        /// </summary>
        public ObservableCollection<ThemeColorMenuViewModel> ThemeColorMenu
        {
            get => m_objModel.ThemeColorMenu;
            set
            {
                if (m_objModel.ThemeColorMenu == value)
                    return;

                m_objModel.ThemeColorMenu = value;
                this.RaisePropertyChanged(nameof(ThemeColorMenu));
            }
        }

        /// <summary>
        /// The one chart this widget shows, created by CreateChart inside Initial. Most handlers
        /// dereference it without a null check, and every handler that changes chart data locks on
        /// this instance while it does so.
        /// </summary>
        public TechnicalChartViewModel TechnicalChart
        {
            get => m_objModel.TechnicalChart;
            set
            {
                if (m_objModel.TechnicalChart == value)
                    return;

                m_objModel.TechnicalChart = value;
                this.RaisePropertyChanged(nameof(TechnicalChart));
            }
        }

        /// <summary>
        /// Assigned once in the constructor; the getter returns whatever the model holds.
        /// </summary>
        public XAxisLabelProvider XAxisLabelProvider
        {
            get => m_objModel.XAxisLabelProvider;
            set
            {
                if (m_objModel.XAxisLabelProvider == value)
                    return;

                m_objModel.XAxisLabelProvider = value;
                this.RaisePropertyChanged(nameof(XAxisLabelProvider));
            }
        }

        public IndexRange VisibleRange
        {
            get => m_objModel.VisibleRange;
            set
            {
                // All range changes go through OnVisibleRange, which may replace the requested
                // range, so the getter can return something other than what was set.
                OnVisibleRange(value.Min, value.Max);
                // Raised on every assignment, even when the adjusted range equals the one already
                // stored.
                this.RaisePropertyChanged(nameof(VisibleRange));
            }
        }

        /// <summary>
        /// Toggled by OnGraphPropertyChanged, saved by GetSetting, and restored by RestoreSetting,
        /// where a missing key gives true.
        /// </summary>
        public Boolean ChartVerticalLineVisible
        {
            get => m_objModel.ChartVerticalLineVisible;
            set
            {
                if (m_objModel.ChartVerticalLineVisible == value)
                    return;

                m_objModel.ChartVerticalLineVisible = value;
                this.RaisePropertyChanged(nameof(ChartVerticalLineVisible));
            }
        }

        /// <summary>
        /// Same lifecycle as the vertical-line flag: toggled by command, saved, and restored with
        /// true as the default.
        /// </summary>
        public Boolean ChartHorizontalLineVisible
        {
            get => m_objModel.ChartHorizontalLineVisible;
            set
            {
                if (m_objModel.ChartHorizontalLineVisible == value)
                    return;

                m_objModel.ChartHorizontalLineVisible = value;
                this.RaisePropertyChanged(nameof(ChartHorizontalLineVisible));
            }
        }

        /// <summary>
        /// Same lifecycle as the other two line flags.
        /// </summary>
        public Boolean ChartCrossLineVisible
        {
            get => m_objModel.ChartCrossLineVisible;
            set
            {
                if (m_objModel.ChartCrossLineVisible == value)
                    return;

                m_objModel.ChartCrossLineVisible = value;
                this.RaisePropertyChanged(nameof(ChartCrossLineVisible));
            }
        }

        /// <summary>
        /// Switched on in the constructor only for Quote feeds; nothing in this class turns it off
        /// again.
        /// </summary>
        public Boolean IsShowFiveDay
        {
            get => m_objModel.IsShowFiveDay;
            set
            {
                if (m_objModel.IsShowFiveDay == value)
                    return;

                m_objModel.IsShowFiveDay = value;
                this.RaisePropertyChanged(nameof(IsShowFiveDay));
            }
        }

        /// <summary>
        /// Starts true for Quote feeds. After that, UpdateChartInterval keeps it equal to whether
        /// the interval type is Minute. For other feeds it stays false.
        /// </summary>
        public Boolean IsShowThirtyDay
        {
            get => m_objModel.IsShowThirtyDay;
            set
            {
                if (m_objModel.IsShowThirtyDay == value)
                    return;

                m_objModel.IsShowThirtyDay = value;
                this.RaisePropertyChanged(nameof(IsShowThirtyDay));
            }
        }

        /// <summary>
        /// Set from the AllowSec permission in the constructor. SetSetting applies a saved interval
        /// type only while this is true.
        /// </summary>
        public Boolean IsShowSecInterval
        {
            get => m_objModel.IsShowSecInterval;
            set
            {
                if (m_objModel.IsShowSecInterval == value)
                    return;

                m_objModel.IsShowSecInterval = value;
                this.RaisePropertyChanged(nameof(IsShowSecInterval));
            }
        }

        /// <summary>
        /// Driven by AdjustSciChartVisibleRange. It is true while the right edge of the window lies
        /// before the last bar.
        /// </summary>
        public Boolean IsShowGoToLastPoint
        {
            get => m_objModel.IsShowGoToLastPoint;
            set
            {
                if (m_objModel.IsShowGoToLastPoint == value)
                    return;

                m_objModel.IsShowGoToLastPoint = value;
                this.RaisePropertyChanged(nameof(IsShowGoToLastPoint));
            }
        }

        /// <summary>
        /// Enabled only from the AllowOutputData permission in the constructor.
        /// </summary>
        public Boolean IsShowOutputMenu
        {
            get => m_objModel.IsShowOutputMenu;
            set
            {
                if (m_objModel.IsShowOutputMenu == value)
                    return;

                // The setter can only turn the menu on. Setting it to false leaves it on but still
                // raises the change notification.
                if (value == true)
                {
                    m_objModel.IsShowOutputMenu = value;
                }

                this.RaisePropertyChanged(nameof(IsShowOutputMenu));
            }
        }

        /// <summary>
        /// Set true by every path that starts or waits for a load. Only UpdateLoadingBar clears it,
        /// and only once the chart has stopped loading. OnIntervalChanged ignores interval requests
        /// while it is set.
        /// </summary>
        public Boolean IsLockScreen
        {
            get => m_objModel.IsLockScreen;
            set
            {
                if (m_objModel.IsLockScreen == value)
                    return;

                m_objModel.IsLockScreen = value;
                this.RaisePropertyChanged(nameof(IsLockScreen));
            }
        }

        /// <summary>
        /// True while OnExportData waits for history and writes the workbook. It is cleared both on
        /// success and in the export task's catch.
        /// </summary>
        public Boolean IsExporting
        {
            get => m_objModel.IsExporting;
            set
            {
                if (m_objModel.IsExporting == value)
                    return;

                m_objModel.IsExporting = value;
                this.RaisePropertyChanged(nameof(IsExporting));
            }
        }

        /// <summary>
        /// Number of IntervalType units per bar. RestoreSetting turns a saved 0 into 1, and
        /// UpdateNextBarTime treats 0 as 1 when rounding.
        /// </summary>
        public Int32 Interval
        {
            get => m_objModel.Interval;
            set
            {
                if (m_objModel.Interval == value)
                    return;

                m_objModel.Interval = value;
                this.RaisePropertyChanged(nameof(Interval));

                // Changing the interval recalculates the countdown from the last tick time.
                UpdateNextBarTime(m_latestBarTime, true);
            }
        }

        /// <summary>
        /// The code here distinguishes Second and Minute. The blank grids, history handlers, export
        /// span and last-point window all branch on this value.
        /// </summary>
        public IntervalType IntervalType
        {
            get => m_objModel.IntervalType;
            set
            {
                if (m_objModel.IntervalType == value)
                    return;

                m_objModel.IntervalType = value;
                this.RaisePropertyChanged(nameof(IntervalType));
                // Before the first tick m_latestBarTime is still default, so this returns without
                // touching the countdown.
                UpdateNextBarTime(m_latestBarTime, true);
            }
        }

        /// <summary>
        /// None lets the window follow the user's scrolling. Any other value pins the window to
        /// that many days of bars in AdjustSciChartVisibleRange. A user drag or scroll while it is
        /// set resets it to None.
        /// </summary>
        public TimeAmount TimeAmount
        {
            get => m_objModel.TimeAmount;
            set
            {
                if (m_objModel.TimeAmount == value)
                    return;

                m_objModel.TimeAmount = value;

                // Re-applying the current range forces the new time amount's window.
                // Insufficient-data marking then uses the new left edge.
                OnTimeAmount();
                ProcessInsufficientData();
                this.RaisePropertyChanged(nameof(TimeAmount));
            }
        }

        /// <summary>
        /// Stores the value as set, even when OnModeChanged sends None to a skew chart in place of
        /// Percentage.
        /// </summary>
        public ChartMode Mode
        {
            get => m_objModel.Mode;
            set
            {
                if (m_objModel.Mode == value)
                    return;

                m_objModel.Mode = value;
                // The mode is pushed to the chart before listeners are notified.
                OnModeChanged();
                this.RaisePropertyChanged(nameof(Mode));
            }
        }

        /// <summary>
        /// Start of the next-bar countdown. The default value means no countdown, and the
        /// one-second timer does nothing until UpdateNextBarTime sets it.
        /// </summary>
        public DateTime NextBarTimeFrom { get; set; }
        /// <summary>
        /// End of the countdown. For minute bars it is the time the current bar closes; for second
        /// bars it is the rounded bar time.
        /// </summary>
        public DateTime NextBarTimeTo { get; set; }
        public bool IsFixedDays => false;
        public int LowerBoundVisibleMin { get; set; }
        #endregion

        #region Command
        /// <summary>
        /// Its parameter is a string parsed with Boolean.Parse. A true value also drops the chart's
        /// history cache before the refresh request is published.
        /// </summary>
        public ICommand RefreshChartDataCommand => m_objRefreshChartDataCommand;
        public ICommand ExportDataCommand => m_objExportDataCommand;
        /// <summary>
        /// Takes the name of one of the three line-visibility properties and flips that flag.
        /// </summary>
        public ICommand GraphPropertyChangedCommand => m_objGraphPropertyChangedCommand;
        public ICommand GoToLastPointCommand => m_objGoToLastPointCommand;
        public ICommand ChartMouseMoveCommand => m_objChartMouseMoveCommand;
        public ICommand ChartMouseLeaveCommand => m_objChartMouseLeaveCommand;
        public ICommand ChartMouseDownCommand => m_objChartMouseDownCommand;
        public ICommand ChartMouseUpCommand => m_objChartMouseUpCommand;
        /// <summary>
        /// Opens the modal chart-setting dialog on a deep copy of the current settings.
        /// </summary>
        public ICommand OpenChartSettingCommand => m_objOpenChartSettingCommand;
        #endregion
        #endregion

        #region Field
        #region Model
        /// <summary>
        /// Holds all bindable state. The VisibleRange instance it currently holds is also the lock
        /// object in OnMonthUpdated and AutoMoveVisibleRange.
        /// </summary>
        private VolatilityTrend2LiteModel m_objModel = new VolatilityTrend2LiteModel();
        /// <summary>
        /// These services are read from the module's static fields when this object is constructed,
        /// so the module has to assign them before creating the view model.
        /// </summary>
        private IQuoteService m_objQuoteService = VolatilityTrend2LiteModule.m_objQuoteService;
        private IGobalSetting m_objIGobalSetting = VolatilityTrend2LiteModule.m_objIGobalSetting;
        private ILanguageSupport m_objLanguageSupport = VolatilityTrend2LiteModule.m_objLanguageSupport;
        #endregion
        /// <summary>
        /// Saved widget JSON waiting to be applied. SetSetting stores it, and OnMonthUpdated fills
        /// it with the current state when it is empty. RestoreSetting applies it, after which
        /// OnMonthUpdated clears it.
        /// </summary>
        private JObject m_objWidgetSetting;
        /// <summary>
        /// Holds trading times, session text and the IV-out filter. OnOpenChartSetting replaces the
        /// whole object with the dialog's edited copy.
        /// </summary>
        private ChartSettingViewModel m_objChartSetting;

        /// <summary>
        /// Public field with no change notification. SetSetting and the theme menu write it, and
        /// Initial and GetSetting read it.
        /// </summary>
        public ThemeColor ThemeColor;

        /// <summary>
        /// Colour-group names handed to SeriesColorManager.SetGroup for the dark and light themes.
        /// </summary>
        private const String DARK_THEME_GROUP = "Group_1";
        private const String LIGHT_THEME_GROUP = "Group_2";

        /// <summary>
        /// Narrowest window, in bars, that AdjustSciChartVisibleRange allows. It is also the pinned
        /// width while fewer bars than this exist.
        /// </summary>
        private readonly int m_iMinVisibleRange = 30;
        private readonly DispatcherTimer m_nextBarCountDownTimer;
        /// <summary>
        /// Variety code from the class info. It prefixes every log line and forms part of the
        /// selection channel name.
        /// </summary>
        private String m_strVarietyNameCode = "";
        /// <summary>
        /// First settlement symbol of the class info. Its instrument info supplies the default
        /// session and the exchange time-template lookup.
        /// </summary>
        private String m_strUnderlyingSymbol = "";
        /// <summary>
        /// Active trading sessions, replaced by UpdateSession. The chart constructors, the blank
        /// grids, CanDraw filtering of every point, and the countdown all read this list.
        /// </summary>
        private List<TradingTimeInfo> m_arrTradingTimeInfo = new List<TradingTimeInfo>();

        /// <summary>
        /// Live greeks updates waiting for ProcessGreeksData. OnGreeksData enqueues and the
        /// consumer dequeues, each under a lock on this queue.
        /// </summary>
        private Queue<GreeksData> m_quGreeksData = new Queue<GreeksData>();
        /// <summary>
        /// Spread ticks queued by OnSpreadQuote for ProcessSpreadQuote, under a lock on the queue.
        /// </summary>
        private Queue<QuoteData> m_quSpreadQuoteData = new Queue<QuoteData>();
        /// <summary>
        /// Stock and futures ticks queued by OnSpreadQuote for ProcessQuote, under a lock on the
        /// queue.
        /// </summary>
        private Queue<QuoteData> m_quQuoteData = new Queue<QuoteData>();
        /// <summary>
        /// Placeholder grids built by CreateBlankSpace with NaN at every session slot, keyed
        /// "Minute", "1-Second", "5-Second", "15-Second" and "30-Second". Every chart receives the
        /// same dictionary.
        /// </summary>
        private Dictionary<String, SortedDictionary<DateTime, double>> m_blankData;
        /// <summary>
        /// These four maps are keyed by display month text and filled by InitialMonthSymbolHelper.
        /// This one holds the G symbol, which the CalculateUnderlying and CC charts use.
        /// OnMonthUpdated and the CC rebuilds index the maps directly, so a month that was never
        /// mapped throws KeyNotFoundException.
        /// </summary>
        private Dictionary<String, String> m_mapUnderlyingG = new Dictionary<String, String>();
        /// <summary>
        /// F underlying per month, used by the Spread, CC and percentile charts.
        /// </summary>
        private Dictionary<String, String> m_mapUnderlyingF = new Dictionary<String, String>();
        /// <summary>
        /// Mix symbol per month, used by every greeks-based chart and by the percentile charts.
        /// </summary>
        private Dictionary<String, String> m_mapUnderlyingF_Mix = new Dictionary<String, String>();
        /// <summary>
        /// Plain underlying per month, used by the Underlying, Spread and percentile charts.
        /// </summary>
        private Dictionary<String, String> m_mapUnderlying = new Dictionary<String, String>();
        /// <summary>
        /// Time of the last tick that drove the countdown. Interval changes recompute the countdown
        /// from it, and repeated ticks with the same time are skipped.
        /// </summary>
        private DateTime m_latestBarTime;

        /// <summary>
        /// Class info from the last Initial call. FIV line labels look up month positions in its
        /// MonthList.
        /// </summary>
        private ClassTypeInfo m_objInfoBak;
        /// <summary>
        /// Built from the month list in Initial. Its group follows the chosen theme.
        /// </summary>
        private SeriesColorManager m_objColorManager;

        /// <summary>
        /// One field per chart kind. CreateChart sets only the one that matches the requested kind,
        /// and OnMonthUpdated calls CreateLine through that typed field.
        /// </summary>
        private CalculateUnderlyingChart m_objCalculateUnderlyingChart;
        private UnderlyingChart m_objUnderlyingChart;
        private IVChart m_objIVChart;
        private CPSkewChart m_objCPSkewChart;
        private SpreadChart m_objSpreadChart;
        private ATMSTDChart m_objATMSTDChart;
        private ATMSTDTVChart m_objATMSTDTVChart;
        private FIVChart m_objFIVChart;
        private TailChart m_objTailChart;
        private D25STDChart m_objD25STDChart;
        private D25STDTVChart m_objD25STDTVChart;
        private CPSkewDifferenceChart m_objCPSkewDifferenceChart;
        private CPSkewDifferenceChart2 m_objCPSkewDifferenceChart2;
        private CC_Chart m_objCC_Chart;
        private CPIV25Chart m_objCPIV25Chart;
        private CPSkewPercentileChart m_objCPSkewPercentileChart;
        private IVPercentileChart m_objIVPercentileChart;
        private SpreadPercentileChart m_objSpreadPercentileChart;

        /// <summary>
        /// Mouse-down and scrolling flags. OnVisibleRange reads them to tell a user-driven range
        /// change from a programmatic one.
        /// </summary>
        private bool m_bIsMouseDown;
        private bool m_bIsMouseScrolling;
        /// <summary>
        /// Set by Dispose and read by the three consumer loops running on other threads, hence
        /// volatile.
        /// </summary>
        private volatile bool m_bIsDisposed;
        /// <summary>
        /// Instance key given by the host. It appears in log lines and in both event-channel names.
        /// </summary>
        private int m_iUniKey;
        /// <summary>
        /// Month display names from the last selection event, null until the first one arrives.
        /// Interval changes reuse it to rebuild or republish lines.
        /// </summary>
        private List<String> m_arrMonthBak;
        /// <summary>
        /// Maps month text to an alias, built by CreateMonthAlias. Percentile charts receive the
        /// alias as a line prefix.
        /// </summary>
        private Dictionary<String, String> _aliasByMonth = new Dictionary<String, String>();
        #endregion

        #region Event Platform
        /// <summary>
        /// Selection channel for this variety and instance. Initial subscribes OnMonthUpdated to
        /// it, and OnIntervalChanged republishes the month list on it.
        /// </summary>
        private IEventPlatform m_objSelectionChangedEventPlatform;
        /// <summary>
        /// Refresh channel for this instance. This class only publishes on it.
        /// </summary>
        private IEventPlatform m_objRefreshChartDataEventPlatform;
        #endregion

        #region Command
        private DelegateCommand<String> m_objGraphPropertyChangedCommand;
        private DelegateCommand<String> m_objRefreshChartDataCommand;
        /// <summary>
        /// Shared by both theme menu entries. It passes the clicked entry to
        /// OnThemeColorMenuClicked.
        /// </summary>
        private DelegateCommand<ThemeColorMenuViewModel> m_objThemeColorMenuClickCommand;
        private RelayCommand m_objExportDataCommand;
        private RelayCommand m_objGoToLastPointCommand;
        private RelayCommand m_objChartMouseMoveCommand;
        private RelayCommand m_objChartMouseLeaveCommand;
        private RelayCommand m_objChartMouseDownCommand;
        private RelayCommand m_objChartMouseUpCommand;
        private RelayCommand m_objOpenChartSettingCommand;
        #endregion

        #region Public Method
        /// <summary>
        /// Sets display defaults, creates the commands, applies permissions, then starts the three
        /// queue consumers and the countdown timer. A DispatcherTimer ticks on the dispatcher of
        /// the thread that creates it, so NextBarCountDownTimer_Tick runs on the constructing
        /// thread's dispatcher.
        /// </summary>
        public VolatilityTrend2LiteViewModel()
        {
            #region 初始化畫面顯示
            // These setters write the model only when the value differs, so on a fresh model some
            // of these assignments raise no notification.
            ChartVerticalLineVisible = true;
            ChartHorizontalLineVisible = true;
            ChartCrossLineVisible = true;
            IsShowFiveDay = false;
            IsShowThirtyDay = false;
            IsShowSecInterval = false;

            // The mouse flags are plain fields and are set directly.
            m_bIsMouseDown = false;
            m_bIsMouseScrolling = false;
            IsShowGoToLastPoint = false;
            IsShowOutputMenu = false;
            IsLockScreen = false;
            IsExporting = false;
            #endregion

            #region 初始資料物件
            // The IV-out filter starts from the global chart-setting value. SetSetting does not
            // change it; only the setting dialog can.
            m_objChartSetting = new ChartSettingViewModel()
            { FilterIVOut = ChartSetting.MainControl.GetFilterIvOut() };
            #endregion

            #region 初始Command
            // Commands that take a parameter use DelegateCommand, and parameterless actions use
            // RelayCommand.
            m_objGraphPropertyChangedCommand = new DelegateCommand<string>(OnGraphPropertyChanged);
            m_objRefreshChartDataCommand = new DelegateCommand<string>(OnRefreshChartData);
            m_objThemeColorMenuClickCommand = new DelegateCommand<ThemeColorMenuViewModel>(OnThemeColorMenuClicked);
            m_objExportDataCommand = new RelayCommand(OnExportData);
            m_objGoToLastPointCommand = new RelayCommand(OnGoToLastPoint);
            m_objChartMouseMoveCommand = new RelayCommand(OnChartMouseMove);
            m_objChartMouseLeaveCommand = new RelayCommand(OnChartMouseLeave);
            m_objChartMouseDownCommand = new RelayCommand(OnChartMouseDown);
            m_objChartMouseUpCommand = new RelayCommand(OnChartMouseUp);
            m_objOpenChartSettingCommand = new RelayCommand(OnOpenChartSetting);
            #endregion

            #region 其他
            // Set on the model directly so the range setter's chart-dependent logic is not run
            // before a chart exists.
            m_objModel.VisibleRange = new IndexRange(0, m_iMinVisibleRange);
            // One label provider serves the whole lifetime of the view model.
            XAxisLabelProvider = new XAxisLabelProvider();
            // Set through the setter. With no tick recorded yet, the countdown refresh inside it
            // returns at once.
            Interval = 1;
            IntervalType = IntervalType.Minute;
            // Starts on None, so the window follows scrolling until a time amount is chosen.
            TimeAmount = TimeAmount.None;
            // Second intervals and data export are enabled only when the permission value is
            // exactly "1".
            String strSec = m_objIGobalSetting.GetWidgetPermission("VolatilityTrend2-AllowSec");
            String strOutputData = m_objIGobalSetting.GetWidgetPermission("VolatilityTrend2-AllowOutputData");
            WriteLog($"[permission] AllowSec:{strSec}, AllowOutputData:{strOutputData}, QuoteType:{m_objIGobalSetting.QuoteType}");
            // The 5- and 30-day options are offered only for Quote feeds.
            if (m_objIGobalSetting.QuoteType == QuoteTypeEnum.Quote)
            {
                IsShowFiveDay = true;
                IsShowThirtyDay = true;
            }
            if (strSec == "1")
            {
                IsShowSecInterval = true;
            }
            if (strOutputData == "1")
            {
                IsShowOutputMenu = true;
            }
            // The three queue consumers start here, before any chart exists. They only read from
            // the queues after quote events, which are subscribed in Initial.
            Task.Factory.StartNew(ProcessGreeksData, TaskCreationOptions.LongRunning);
            Task.Factory.StartNew(ProcessSpreadQuote, TaskCreationOptions.LongRunning);
            Task.Factory.StartNew(ProcessQuote, TaskCreationOptions.LongRunning);

            // A one-second tick drives the next-bar countdown between quotes.
            m_nextBarCountDownTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
            m_nextBarCountDownTimer.Tick += NextBarCountDownTimer_Tick;
            m_nextBarCountDownTimer.Start();
            #endregion
        }

        /// <summary>
        /// Rebuilds the theme menu from scratch with a Dark and a Light entry, both with localized
        /// headers. Both entries share one click command. An error is logged and leaves whatever
        /// was added before it.
        /// </summary>
        public void InitalThemeColorMenu()
        {
            try
            {
                ThemeColorMenu = new ObservableCollection<ThemeColorMenuViewModel>();

                ThemeColorMenuViewModel objThemeColorMenuViewModel = new ThemeColorMenuViewModel();
                objThemeColorMenuViewModel.Header = VolatilityTrend2LiteModule.m_objLanguageSupport.GetString("VolatilityTrend2Lite.DarkColor");
                objThemeColorMenuViewModel.ThemeColorType = ThemeColor.Dark;
                objThemeColorMenuViewModel.ClickCommand = m_objThemeColorMenuClickCommand;
                ThemeColorMenu.Add(objThemeColorMenuViewModel);

                objThemeColorMenuViewModel = new ThemeColorMenuViewModel();
                objThemeColorMenuViewModel.Header = VolatilityTrend2LiteModule.m_objLanguageSupport.GetString("VolatilityTrend2Lite.LightColor");
                objThemeColorMenuViewModel.ThemeColorType = ThemeColor.Light;
                objThemeColorMenuViewModel.ClickCommand = m_objThemeColorMenuClickCommand;
                ThemeColorMenu.Add(objThemeColorMenuViewModel);
            }
            catch (Exception objException)
            {
                WriteLog($"{objException}", true);
            }
        }

        /// <summary>
        /// Sets the disposed flag first, so the consumer loops exit at their next wake-up. It then
        /// detaches every quote and chart handler, disposes the chart, leaves the selection channel
        /// and stops the timer. If TechnicalChart is null, the first chart access throws and the
        /// remaining steps are skipped, but the quote handlers are already detached by then.
        /// </summary>
        public void Dispose()
        {
            m_bIsDisposed = true;
            try
            {
                // Unsubscribes every quote event that Initial subscribed, so a closed widget no
                // longer receives data.
                m_objQuoteService.On1SecGreeksData -= OnHistoryGreeksBySec;
                m_objQuoteService.OnMinGreeksData -= OnHistoryGreeksByMin;

                m_objQuoteService.On1SecData -= OnHistoryQuoteBySec;
                m_objQuoteService.OnMinKData -= OnHistoryQuoteByMin;

                m_objQuoteService.OnGreeksData -= OnGreeksData;
                m_objQuoteService.OnQuoteData -= OnSpreadQuote;

                TechnicalChart.SettingChanged -= OnChartSettingChanged;

                // Parameter-change handlers were attached only for CC and IV charts, so only those
                // are detached.
                if (TechnicalChart is CC_Chart)
                {
                    (TechnicalChart as CC_Chart).OnParamChanged -= OnParamChanged;
                }
                else if (TechnicalChart is IVChart)
                {
                    (TechnicalChart as IVChart).OnParamChanged -= ProcessInsufficientData;
                    (TechnicalChart as IVChart).OnParamChanged -= IVChart_OnParamChanged;
                }
                // Disposed only after its handlers have been removed.
                TechnicalChart?.Dispose();

                // Null-conditional, because the channel is fetched only when Initial gets that
                // far.
                m_objSelectionChangedEventPlatform?.Unsubscribe(OnMonthUpdated);
                m_nextBarCountDownTimer?.Stop();
            }
            catch (Exception objException)
            {
                WriteLog($"{objException}", true);
            }
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Runs when the CC chart reports a parameter change for one line. The chart is marked
        /// loading and the screen locked first, so UpdateLoadingBar keeps the lock until the
        /// rebuilt line's history arrives. The rebuild runs synchronously on the UI thread.
        /// </summary>
        private void OnParamChanged(String strName, IntervalType intervalType, int interval)
        {
            TechnicalChart.IsLoading = true;
            IsLockScreen = true;
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Only the changed line is rebuilt. Its previous visibility and style are copied
                // onto the new line, and the lines are re-sorted afterwards.
                var ori = (m_objCC_Chart as TechnicalChartViewModel).LineStatusItem.Where(i => i.Name == strName).FirstOrDefault();
                m_objCC_Chart.DeleteLine(strName, false);

                // strName is a display month, so the G and F maps must both hold it.
                m_objCC_Chart.CreateLine(m_mapUnderlyingG[strName], m_mapUnderlyingF[strName], strName, intervalType, interval);
                var cur = (m_objCC_Chart as TechnicalChartViewModel).LineStatusItem.Where(i => i.Name == strName).FirstOrDefault();
                if (ori != null && cur != null)
                {
                    cur.SetLineVisible(ori.IsLineVisible, ori.YAxisDisplayType);
                    cur.SetLineStyle(ori.LineColor.Color, ori.LineThickness, ori.LineType);
                }

                (m_objCC_Chart as TechnicalChartViewModel).SortLine();
            });
            // Runs on the calling thread after the dispatcher call has returned.
            ProcessInsufficientData();
        }

        /// <summary>
        /// Returns the number of decimals for spread prices, taken from the finer of two tick
        /// sizes: the F symbol's and the plain underlying's.
        /// </summary>
        private int GetSpreadTickSize(ClassTypeInfo objInfo)
        {
            try
            {
                // Only the first symbol is examined, since every path inside the loop returns.
                foreach (SettlementSymbolInfo objSymbolInfo in objInfo.SymbolInfoHashSet)
                {
                    // The F symbol is built from the settlement symbol's F underlying and plain
                    // underlying.
                    String strFSymbol = GlobalFunction.GetUSymbol(Util.GetUnderlying_F(objSymbolInfo.Symbol),
                                                                  Util.GetUnderlying(objSymbolInfo.Symbol));
                    String strUnderlyingSymbol = Util.GetUnderlying(objSymbolInfo.Symbol);
                    String strTickSize;
                    decimal decFTickSize;
                    decimal decTickSize;

                    // A failed parse leaves 0, which then counts as the smaller tick. decimal
                    // keeps trailing zeros, so a tick written "0.050" prints with three decimals
                    // and gives 3.
                    decimal.TryParse(Util.GetInstrumentInfo(strFSymbol).TickSize, out decFTickSize);
                    decimal.TryParse(Util.GetInstrumentInfo(strUnderlyingSymbol).TickSize, out decTickSize);
                    // When the tick sizes are equal, the F value is taken; both print the same.
                    if (decFTickSize > decTickSize)
                    {
                        strTickSize = decTickSize.ToString();
                    }
                    else
                    {
                        strTickSize = decFTickSize.ToString();
                    }

                    WriteLog($"Symbol:{objSymbolInfo.Symbol}, TickSize:{decTickSize}, F_TickSize:{decFTickSize}");

                    // The decimal count of the smaller of the two tick sizes becomes the spread
                    // precision. For example, 0.05 against 1 gives "0.05" and so 2. A value with
                    // no point gives 0, and a parse failure leaves 0.
                    if (strTickSize.Split('.').Length == 2)
                    {
                        return strTickSize.Split('.')[1].Length;
                    }
                    else if (strTickSize.Split('.').Length == 1)
                    {
                        return 0;
                    }
                }
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }

            // Reached for an empty symbol set or after an exception.
            return 0;
        }

        private void CreateMonthAlias(List<string> monthList)
        {
            try
            {
                // The map is never cleared, so entries from an earlier call survive a call that
                // returns here.
                if (monthList.Count != 4) {

                    return;
                }
                for (int i = 0; i < monthList.Count; i++)
                {
                    string alias;
                    switch (i)
                    {
                        case 0: alias = "HOT"; break;
                        case 1: alias = "HOT2"; break;
                        case 2: alias = "QUT"; break;
                        case 3: alias = "QUT2"; break;
                        // Cannot be reached while the count is required to be four.
                        default: alias = ""; break;
                    }

                    // Keyed first by the month exactly as it appears in the list.
                    _aliasByMonth[monthList[i]] = alias;
                    // Each alias is also stored under the month text without its first two
                    // characters, so lookups work with either form. Months shorter than two
                    // characters throw, and the catch ends alias creation.
                    _aliasByMonth[monthList[i].Substring(2)] = alias;
                }
            }
            catch (Exception ex) { WriteLog($"{ex}"); }
        }

        /// <summary>
        /// Builds the widget for one chart kind. It stores the identifiers, maps the month symbols,
        /// computes sessions and blank grids, and creates the chart. It then subscribes to quote
        /// events and the selection channel. No lines exist until the first month selection reaches
        /// OnMonthUpdated. An exception is logged and leaves every later step undone.
        /// </summary>
        private void Initial(Enums.Chart enumChart,
                             ClassTypeInfo objInfo,
                             Int32 iUniKey)
        {
            try
            {
                // Aliases are assigned by position: HOT, HOT2, QUT, QUT2. Any list other than four
                // months gets none.
                CreateMonthAlias(objInfo.MonthList);

                // The colour manager is created from the month list and given the theme group
                // before the chart exists. The chart receives it below.
                m_objColorManager = new SeriesColorManager(objInfo.MonthList);
                m_objColorManager.SetGroup(ThemeColor == ThemeColor.Dark
                                        ? DARK_THEME_GROUP
                                        : LIGHT_THEME_GROUP);

                // The saved mode, if there is one, is applied later by RestoreSetting once lines
                // exist.
                Mode = ChartMode.None;

                m_objInfoBak = objInfo;
                m_strVarietyNameCode = objInfo.Code;
                // These identifiers feed the log prefix and the channel names fetched below.
                m_iUniKey = iUniKey;

                // An empty message logs only the caller prefix.
                WriteLog();

                // With no symbols there is no chart and no quote subscription. Later calls that
                // touch TechnicalChart then fail inside their own catches.
                if (objInfo.SymbolInfoHashSet.Count == 0)
                {
                    WriteLog("SymbolInfoHashSet is empty");
                    return;
                }
                // Whichever symbol the hash set enumerates first becomes the reference for
                // sessions and the template lookup.
                SettlementSymbolInfo objSymbolInfo = objInfo.SymbolInfoHashSet.ToList()[0] as SettlementSymbolInfo;
                m_strUnderlyingSymbol = objSymbolInfo.Symbol;
                #region 月份先處理
                // Month symbols must be mapped before the chart exists, because OnMonthUpdated
                // resolves every month through these maps.
                InitialMonthSymbol(objInfo);
                #endregion
                // Sessions and the blank grid are built before CreateChart, because every chart
                // receives both in its constructor.
                UpdateSession();
                m_blankData = CreateBlankSpace();
                TechnicalChart = CreateChart(objInfo, enumChart);
                // CreateChart returns null for a chart kind it does not handle, or when
                // construction throws.
                if (TechnicalChart == null)
                {
                    WriteLog($"TechnicalChart is null, ChartType:{enumChart}", true);
                    return;
                }
                TechnicalChart.LiteChart = true; // 精簡版不需要trendlinegroup
                // Locked until the first history batch finishes loading, when UpdateLoadingBar
                // releases it.
                IsLockScreen = true;
                TechnicalChart.SetColorManager(m_objColorManager);
                // Chart-side setting changes uncheck the theme menu through OnChartSettingChanged.
                TechnicalChart.SettingChanged += OnChartSettingChanged;
                // The close time of the last session is passed on, and Last() throws if there are
                // no sessions.
                TechnicalChart.SetCloseTime(m_arrTradingTimeInfo.Last().CloseTime);

                // Quote events are subscribed only after the chart exists, because every handler
                // dereferences it.
                m_objQuoteService.On1SecGreeksData += OnHistoryGreeksBySec;
                m_objQuoteService.OnMinGreeksData += OnHistoryGreeksByMin;

                m_objQuoteService.On1SecData += OnHistoryQuoteBySec;
                m_objQuoteService.OnMinKData += OnHistoryQuoteByMin;

                m_objQuoteService.OnGreeksData += OnGreeksData;
                m_objQuoteService.OnQuoteData += OnSpreadQuote;

                // Checks the menu entry that matches the current theme and recolours the chart.
                // Only the first match is used.
                for (Int32 i = 0; i < ThemeColorMenu.Count; ++i)
                {
                    if (ThemeColorMenu[i].ThemeColorType == ThemeColor)
                    {
                        ThemeColorMenu[i].IsChecked = true;
                        TechnicalChart?.ResetColor();
                        break;
                    }
                }

                // The channel name includes the variety code and the instance key, so only this
                // widget's month selection reaches it.
                m_objSelectionChangedEventPlatform = VolatilityTrend2LiteModule.m_objEventPlatformFactory.FetchEventPlatform($"VolatilityTrend2Lite.SelectionChanged-{m_strVarietyNameCode}-{m_iUniKey}");
                // Selections published on this channel arrive at OnMonthUpdated, including the
                // republish from OnIntervalChanged.
                m_objSelectionChangedEventPlatform.Subscribe(OnMonthUpdated);

                // Unlike the selection channel, the refresh channel name carries only the instance
                // key.
                m_objRefreshChartDataEventPlatform = VolatilityTrend2LiteModule.m_objEventPlatformFactory.FetchEventPlatform($"VolatilityTrend2Lite.RefreshChartData-{m_iUniKey}");
            }
            catch (Exception objException)
            {
                WriteLog($"{objException}", true);
            }
        }

        /// <summary>
        /// Recomputes m_arrTradingTimeInfo from the underlying's default session and any custom
        /// session held in m_objChartSetting. It also hands the default list to the setting object
        /// as both its default and its current time range.
        /// </summary>
        private void UpdateSession()
        {
            String customSession = m_objChartSetting.GetSession();
            // The default list is anchored to today and converted to local time.
            List<TradingTimeInfo> listTradingTimeInfo = GetDefaultTradingTime();

            m_objChartSetting.SetDefaultTimeRange(listTradingTimeInfo);
            m_objChartSetting.SetTimeRange(listTradingTimeInfo);

            // A custom session that differs from the default is clipped to the default sessions.
            // Without a custom session, the default list is used as is.
            List <TradingTimeInfo> customTradingTimeInfo = GetCustomTradingTime(customSession);
            if (customTradingTimeInfo != null)
            {
                // FilterTradingTimeByDefault advances the OpenTime of each custom item it walks,
                // so customTradingTimeInfo cannot be reused after this call.
                m_arrTradingTimeInfo = FilterTradingTimeByDefault(customTradingTimeInfo, listTradingTimeInfo);
            }
            else
            {
                m_arrTradingTimeInfo = listTradingTimeInfo.ToList();
            }
        }

        /// <summary>
        /// Reads the instrument's tradable-time string, in the session format that GetTradingTime
        /// parses.
        /// </summary>
        private String GetSession(String symbol)
        {
            Util.InstrumentInfo objInfo = Util.GetInstrumentInfo(symbol);
            WriteLog($"{symbol} -> TradableTime:{objInfo.TradableTime}");

            return objInfo.TradableTime;
        }

        /// <summary>
        /// Default sessions come from the underlying symbol and are the only ones converted to
        /// local time.
        /// </summary>
        private List<TradingTimeInfo> GetDefaultTradingTime()
        {
            String defaultSession = GetSession(m_strUnderlyingSymbol);
            return GetTradingTime(defaultSession, true);
        }

        /// <summary>
        /// Returns the custom session list, or null when no session text applies.
        /// </summary>
        private List<TradingTimeInfo> GetCustomTradingTime(String customSession)
        {
            String defaultSession = m_objChartSetting.GetDefaultSession();
            List<TradingTimeInfo> listTradingTimeInfo;

            // With no custom session, or one equal to the default, the exchange template for this
            // symbol is applied first if one exists. Without a template, an empty session makes
            // GetTradingTime return null.
            if ((String.IsNullOrEmpty(customSession)) || (customSession == defaultSession))
            {
                String timeTemplateProduce = ChartSetting.MainControl.GetTimeTemplateProductBySymbol(m_strUnderlyingSymbol);
                if (String.IsNullOrEmpty(timeTemplateProduce))
                {
                    listTradingTimeInfo = GetTradingTime(customSession, false);
                }
                else
                {
                    // Applying the template changes the setting object's session, so the session
                    // is read again before parsing.
                    m_objChartSetting.ApplyTemplate(timeTemplateProduce, TemplateItemType.Global);
                    customSession = m_objChartSetting.GetSession();
                    listTradingTimeInfo = GetTradingTime(customSession, false);
                }
            }
            else
            {
                listTradingTimeInfo = GetTradingTime(customSession, false);
            }

            return listTradingTimeInfo;
        }

        /// <summary>
        /// Parses a session string into dated TradingTimeInfo ranges in the order they appear, with
        /// days rolled so that each range follows the one before. It returns null for an empty
        /// string or a parse error, and an empty list when every part is malformed.
        /// </summary>
        private List<TradingTimeInfo> GetTradingTime(string session, bool toLocal)
        {
            try
            {
                // Null signals that no session applies, and callers then fall back to the default
                // list.
                if (String.IsNullOrEmpty(session))
                {
                    return null;
                }

                // Only the date of the current time is used.
                DateTime latest = GlobalFunction.GetTimeNow();
                DateTime previousCloseTime = new DateTime();
                List<TradingTimeInfo> tradingTimeInfos = new List<TradingTimeInfo>();
                // Sessions are "HH:mm~HH:mm" parts separated by ';'. A part without exactly one
                // '~' is logged and skipped.
                foreach (string dayparts in session.Split(';'))
                {
                    string[] dt = dayparts.Split('~');
                    if (dt.Length != 2)
                    {
                        WriteLog($"Daypart time error! value:{dayparts}");
                        continue;
                    }
                    else
                    {
                        // Every daypart is anchored to today's date before the day-roll rules run,
                        // so only the time of day in the session string matters.
                        string strOpenTime = $"{latest:yyyy/MM/dd} {dt[0]}:00";
                        string strCloseTime = $"{latest:yyyy/MM/dd} {dt[1]}:00";
                        TradingTimeInfo tradingTimeInfo = new TradingTimeInfo()
                        {
                            OpenTime = DateTime.Parse(strOpenTime),
                            CloseTime = DateTime.Parse(strCloseTime),
                        };
                        // Only the default session read from instrument info is converted with
                        // ToLocalTime. Custom sessions are taken to be local already.
                        if (toLocal)
                        {
                            // DateTime.Parse yields an unspecified kind, and ToLocalTime treats
                            // that as UTC. On a machine at UTC+8, for example, a default daypart
                            // of "00:45" becomes 08:45.
                            tradingTimeInfo.OpenTime = tradingTimeInfo.OpenTime.ToLocalTime();
                            tradingTimeInfo.CloseTime = tradingTimeInfo.CloseTime.ToLocalTime();
                        }

                        // Each later daypart must open after the previous one closed. Its open is
                        // pushed forward by whole days until it does, so a list such as
                        // "15:00~05:00;08:45~13:45" places the 08:45 part on the next day.
                        if (previousCloseTime != new DateTime())
                        {
                            while (tradingTimeInfo.OpenTime < previousCloseTime)
                            {
                                tradingTimeInfo.OpenTime = tradingTimeInfo.OpenTime.AddDays(1);
                            }
                        }

                        // A close at or before the open means the session runs past midnight. For
                        // "15:00~05:00", the close moves to 05:00 of the following day.
                        while (tradingTimeInfo.CloseTime <= tradingTimeInfo.OpenTime)
                        {
                            tradingTimeInfo.CloseTime = tradingTimeInfo.CloseTime.AddDays(1);
                        }

                        // The adjusted close becomes the floor for the next daypart.
                        previousCloseTime = tradingTimeInfo.CloseTime;
                        tradingTimeInfos.Add(tradingTimeInfo);
                    }
                }

                for (int i = 0; i < tradingTimeInfos.Count; i++)
                {
                    WriteLog($"OpenTime:{tradingTimeInfos[i].OpenTime} -> CloseTime:{tradingTimeInfos[i].CloseTime}");
                }

                return tradingTimeInfos;
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }

            return null;
        }

        /// <summary>
        /// Makes one CanDraw call per second of custom session, so a five-hour session costs 18,000
        /// calls.
        /// </summary>
        private List<TradingTimeInfo> FilterTradingTimeByDefault(List<TradingTimeInfo> tradingTimeInfos, List<TradingTimeInfo> filterTimeInfos)
        {
            List<TradingTimeInfo> tradingTimeInfo = new List<TradingTimeInfo>();
            TradingTimeInfo start;
            foreach (TradingTimeInfo time in tradingTimeInfos)
            {
                start = new TradingTimeInfo();
                // Walks each custom session one second at a time and keeps only the seconds that
                // also fall inside the default sessions. Each unbroken run of accepted seconds
                // becomes one new range, so a custom session that crosses a gap in the default
                // sessions is split in two. For example, custom 08:45–13:45 against a default of
                // 08:45–12:00 and 12:30–13:45 gives two ranges. The loop moves time.OpenTime
                // forward itself, so the passed-in items end up with OpenTime past CloseTime and
                // must not be read again.
                for (; time.OpenTime <= time.CloseTime; time.OpenTime = time.OpenTime.AddSeconds(1))
                {
                    if (GlobalFunction.CanDraw(filterTimeInfos, time.OpenTime, true))
                    {
                        if (start.OpenTime == DateTime.MinValue)
                        {
                            start.OpenTime = time.OpenTime;
                        }
                        // CloseTime follows the last accepted second, so a piece ends on its final
                        // covered second rather than on the first rejected one.
                        start.CloseTime = time.OpenTime;
                    }
                    else
                    {
                        if (start.OpenTime != DateTime.MinValue)
                        {
                            // A piece is closed as soon as a rejected second follows accepted
                            // ones.
                            tradingTimeInfo.Add(start);
                        }
                        start = new TradingTimeInfo();
                    }
                }
                // A piece still open when the custom range ends is kept.
                if (start.OpenTime != DateTime.MinValue)
                {
                    tradingTimeInfo.Add(start);
                }
            }

            return tradingTimeInfo;
        }

        /// <summary>
        /// Creates the chart for the requested kind and stores it in that kind's field. Every chart
        /// gets the same variety code, instance key, view model, session list, starting interval
        /// type and blank grid; they differ in decimal precision and data type. Kinds built with
        /// ChartDataType.Normal are the ones the quote history handlers feed, and kinds built with
        /// Greeks are the ones the greeks history handlers feed.
        /// </summary>
        private TechnicalChartViewModel CreateChart(ClassTypeInfo objInfo, Enums.Chart enumChart)
        {
            try
            {
                // Computed from the symbols for every kind, though only the CalculateUnderlying,
                // Underlying and Spread charts keep it.
                Int32 iSpreadTickSize = GetSpreadTickSize(objInfo);

                switch (enumChart)
                {
                    case Enums.Chart.CalculateUnderlying:
                        m_objCalculateUnderlyingChart = new CalculateUnderlyingChart(m_strVarietyNameCode,
                                                                                     m_iUniKey,
                                                                                     iSpreadTickSize,
                                                                                     this,
                                                                                     m_arrTradingTimeInfo,
                                                                                     ChartDataType.Normal,
                                                                                     IntervalType,
                                                                                     m_blankData);
                        return m_objCalculateUnderlyingChart;
                    case Enums.Chart.Underlying:
                        m_objUnderlyingChart = new UnderlyingChart(m_strVarietyNameCode,
                                                                   m_iUniKey,
                                                                   iSpreadTickSize,
                                                                   this,
                                                                   m_arrTradingTimeInfo,
                                                                   ChartDataType.Normal,
                                                                   IntervalType,
                                                                   m_blankData);
                        return m_objUnderlyingChart;
                    case Enums.Chart.ATMSTD:
                        // Display type 1 shows 4 decimals, otherwise 2. The tick size computed
                        // above is ignored for these charts.
                        iSpreadTickSize = m_objIGobalSetting.ATMStraddleDisplayType == 1 ? 4 : 2;
                        m_objATMSTDChart = new ATMSTDChart(m_strVarietyNameCode,
                                                           m_iUniKey,
                                                           iSpreadTickSize,
                                                           this,
                                                           m_arrTradingTimeInfo,
                                                           ChartDataType.Greeks,
                                                           IntervalType,
                                                           m_blankData);
                        return m_objATMSTDChart;
                    case Enums.Chart.ATMSTDTV:
                        iSpreadTickSize = m_objIGobalSetting.ATMStraddleDisplayType == 1 ? 4 : 2;
                        m_objATMSTDTVChart = new ATMSTDTVChart(m_strVarietyNameCode,
                                                               m_iUniKey,
                                                               iSpreadTickSize,
                                                               this,
                                                               m_arrTradingTimeInfo,
                                                               ChartDataType.Greeks,
                                                               IntervalType,
                                                               m_blankData);
                        return m_objATMSTDTVChart;
                    case Enums.Chart.IV:
                        // IVDisplayType chooses IV precision the same way the straddle setting
                        // does for the ATM charts.
                        iSpreadTickSize = m_objIGobalSetting.IVDisplayType == 1 ? 4 : 2;
                        m_objIVChart = new IVChart(m_strVarietyNameCode,
                                                   m_iUniKey,
                                                   iSpreadTickSize,
                                                   this,
                                                   m_arrTradingTimeInfo,
                                                   ChartDataType.Greeks,
                                                   IntervalType,
                                                   m_blankData);
                        // Dispose removes both handlers.
                        m_objIVChart.OnParamChanged += ProcessInsufficientData;
                        m_objIVChart.OnParamChanged += IVChart_OnParamChanged;
                        // The IV chart starts with the filter from the current chart setting. The
                        // setting dialog can change it later.
                        m_objIVChart.FilterIVOut = m_objChartSetting.FilterIVOut;
                        return m_objIVChart;
                    case Enums.Chart.CPSkew:
                        // Skew charts use a fixed two decimals.
                        iSpreadTickSize = 2;
                        m_objCPSkewChart = new CPSkewChart(m_strVarietyNameCode,
                                                           m_iUniKey,
                                                           iSpreadTickSize,
                                                           this,
                                                           m_arrTradingTimeInfo,
                                                           ChartDataType.Greeks,
                                                           IntervalType,
                                                           m_blankData);
                        return m_objCPSkewChart;
                    case Enums.Chart.Spread:
                        m_objSpreadChart = new SpreadChart(m_strVarietyNameCode,
                                                           m_iUniKey,
                                                           iSpreadTickSize,
                                                           this,
                                                           m_arrTradingTimeInfo,
                                                           ChartDataType.Normal,
                                                           IntervalType,
                                                           m_blankData);
                        return m_objSpreadChart;
                    case Enums.Chart.FIV:
                        iSpreadTickSize = m_objIGobalSetting.IVDisplayType == 1 ? 4 : 2;
                        m_objFIVChart = new FIVChart(m_strVarietyNameCode,
                                                     m_iUniKey,
                                                     iSpreadTickSize,
                                                     this,
                                                     m_arrTradingTimeInfo,
                                                     ChartDataType.Greeks,
                                                     IntervalType,
                                                     m_blankData);
                        return m_objFIVChart;
                    case Enums.Chart.Tail:
                        iSpreadTickSize = 2;
                        m_objTailChart = new TailChart(m_strVarietyNameCode,
                                                       m_iUniKey,
                                                       iSpreadTickSize,
                                                       this,
                                                       m_arrTradingTimeInfo,
                                                       ChartDataType.Greeks,
                                                       IntervalType,
                                                       m_blankData);
                        return m_objTailChart;
                    case Enums.Chart.D25STD:
                        iSpreadTickSize = m_objIGobalSetting.ATMStraddleDisplayType == 1 ? 4 : 2;
                        m_objD25STDChart = new D25STDChart(m_strVarietyNameCode,
                                                           m_iUniKey,
                                                           iSpreadTickSize,
                                                           this,
                                                           m_arrTradingTimeInfo,
                                                           ChartDataType.Greeks,
                                                           IntervalType,
                                                           m_blankData);
                        return m_objD25STDChart;
                    case Enums.Chart.D25STDTV:
                        iSpreadTickSize = m_objIGobalSetting.ATMStraddleDisplayType == 1 ? 4 : 2;
                        m_objD25STDTVChart = new D25STDTVChart(m_strVarietyNameCode,
                                                               m_iUniKey,
                                                               iSpreadTickSize,
                                                               this,
                                                               m_arrTradingTimeInfo,
                                                               ChartDataType.Greeks,
                                                               IntervalType,
                                                               m_blankData);
                        return m_objD25STDTVChart;
                    case Enums.Chart.CPSkewDifference:
                        iSpreadTickSize = 2;
                        m_objCPSkewDifferenceChart = new CPSkewDifferenceChart(m_strVarietyNameCode,
                                                                               m_iUniKey,
                                                                               iSpreadTickSize,
                                                                               this,
                                                                               m_arrTradingTimeInfo,
                                                                               ChartDataType.Greeks,
                                                                               IntervalType,
                                                                               m_blankData);
                        return m_objCPSkewDifferenceChart;
                    case Enums.Chart.CPSkewDifference2:
                        iSpreadTickSize = 2;
                        m_objCPSkewDifferenceChart2 = new CPSkewDifferenceChart2(m_strVarietyNameCode,
                                                                               m_iUniKey,
                                                                               iSpreadTickSize,
                                                                               this,
                                                                               m_arrTradingTimeInfo,
                                                                               ChartDataType.Greeks,
                                                                               IntervalType,
                                                                               m_blankData);
                        return m_objCPSkewDifferenceChart2;
                    case Enums.Chart.CC:
                        iSpreadTickSize = 2;
                        m_objCC_Chart = new CC_Chart(m_strVarietyNameCode,
                                                     m_iUniKey,
                                                     iSpreadTickSize,
                                                     this,
                                                     m_arrTradingTimeInfo,
                                                     ChartDataType.Normal,
                                                     IntervalType,
                                                     m_blankData);
                        // A CC parameter change rebuilds one line through OnParamChanged.
                        m_objCC_Chart.OnParamChanged += OnParamChanged;
                        return m_objCC_Chart;
                    case Enums.Chart.CPIV25:
                        iSpreadTickSize = 2;
                        m_objCPIV25Chart = new CPIV25Chart(m_strVarietyNameCode,
                                                           m_iUniKey,
                                                           iSpreadTickSize,
                                                           this,
                                                           m_arrTradingTimeInfo,
                                                           ChartDataType.Greeks,
                                                           IntervalType,
                                                           m_blankData);
                        return m_objCPIV25Chart;
                    case Enums.Chart.CPSkewPercentile:
                        // Percentile charts use a fixed four decimals.
                        iSpreadTickSize = 4;
                        m_objCPSkewPercentileChart = new CPSkewPercentileChart(m_strVarietyNameCode,
                                                            m_iUniKey,
                                                            iSpreadTickSize,
                                                            this,
                                                            m_arrTradingTimeInfo,
                                                            ChartDataType.Normal,
                                                            IntervalType,
                                                            m_blankData);
                        return m_objCPSkewPercentileChart;
                    case Enums.Chart.IVPercentile:
                        iSpreadTickSize = 4;
                        m_objIVPercentileChart = new IVPercentileChart(m_strVarietyNameCode,
                                                                   m_iUniKey,
                                                                   iSpreadTickSize,
                                                                   this,
                                                                   m_arrTradingTimeInfo,
                                                                   ChartDataType.Normal,
                                                                   IntervalType,
                                                                   m_blankData);
                        return m_objIVPercentileChart;
                    case Enums.Chart.SpreadPercentile:
                        iSpreadTickSize = 4;
                        m_objSpreadPercentileChart = new SpreadPercentileChart(m_strVarietyNameCode,
                                                                           m_iUniKey,
                                                                           iSpreadTickSize,
                                                                           this,
                                                                           m_arrTradingTimeInfo,
                                                                           ChartDataType.Normal,
                                                                           IntervalType,
                                                                           m_blankData);
                        return m_objSpreadPercentileChart;
                }
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }

            return null;
        }

        /// <summary>
        /// Merges the minute grid and the four second grids into one dictionary. If the merge
        /// throws it returns null, and the charts then receive that null.
        /// </summary>
        private Dictionary<String, SortedDictionary<DateTime, double>> CreateBlankSpace()
        {
            try
            {
                var result = new Dictionary<String, SortedDictionary<DateTime, double>>();
                var minute_result = CreateBlankSpaceForMinute();
                var second_result = CreateBlankSpaceForSecond();
                foreach (var i in minute_result)
                {
                    result[i.Key] = i.Value;
                }
                foreach (var i in second_result)
                {
                    result[i.Key] = i.Value;
                }
                return result;
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }

            return null;
        }

        /// <summary>
        /// Produces one NaN-valued key for each one-minute slot across 30 days of sessions.
        /// </summary>
        private Dictionary<String, SortedDictionary<DateTime, double>> CreateBlankSpaceForMinute()
        {
            // Parallel.For writes from several threads, so a concurrent dictionary collects the
            // keys. Slots that round to the same time collapse onto one key.
            ConcurrentDictionary<DateTime, double> conMapData = new ConcurrentDictionary<DateTime, double>();
            try
            {
                // The blank grid starts from DateTime's default date (1 January of year 1), not
                // from today. Its keys therefore sit in the first days of year 1 and only their
                // time-of-day layout is meaningful.
                DateTime start = new DateTime();
                DateTime end = new DateTime();
                // 產生30天的資料
                for (int i = 0; i < 30; i++)
                {
                    // The calendar day being laid out. Sessions on it may still be pushed to later
                    // days by the floor below.
                    int year = start.Year;
                    int month = start.Month;
                    int day = start.Day;
                    foreach (TradingTimeInfo time in m_arrTradingTimeInfo)
                    {
                        // Only the time of day is taken from each session, and its date is
                        // replaced.
                        DateTime dtOpen = new DateTime(year, month, day, time.OpenTime.Hour, time.OpenTime.Minute, time.OpenTime.Second);
                        DateTime dtClose = new DateTime(year, month, day, time.CloseTime.Hour, time.CloseTime.Minute, time.CloseTime.Second);
                        // As in GetTradingTime, a session must open after the last slot already
                        // generated. Otherwise the second daypart of a session that crosses
                        // midnight would overlap the first.
                        if (end != new DateTime())
                        {
                            while (dtOpen < end)
                            {
                                dtOpen = dtOpen.AddDays(1);
                            }
                        }
                        // An overnight close is moved to the next day, as in GetTradingTime.
                        while (dtClose <= dtOpen)
                            dtClose = dtClose.AddDays(1);
                        // The open second itself is skipped, so the first slot is the bar that
                        // ends one minute after the open once AdjustPeriodTime rounds it.
                        dtOpen = dtOpen.AddSeconds(1);

                        // This counts the one-minute slots from just after the open through the
                        // close. For 08:45–13:45 the span after the one-second shift is 299 min 59
                        // s, which truncates to 299, and the +1 gives 300 slots.
                        Int32 range = (int)(dtClose - dtOpen).TotalMinutes + 1;
                        // With sessions 15:00~05:00 and 08:45~13:45, the first day covers 15:00 to
                        // 05:00 of the next day, then 08:45 to 13:45 of that next day. The next
                        // loop's 15:00 falls after 13:45, so no slots overlap.
                        Parallel.For(0, range, index =>
                        {
                            DateTime dtTemp = GlobalFunction.AdjustPeriodTime(dtOpen.AddMinutes(index), IntervalType.Minute, 1);
                            conMapData[dtTemp] = Double.NaN;
                        });
                        // The highest key so far becomes the floor for the next session's open.
                        // The next session, or the next day, is then laid out after everything
                        // generated already.
                        end = conMapData.Keys.Max();
                    }
                    start = start.AddDays(1);
                }
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }

            // The minute grid is keyed by the IntervalType name alone. The second grids are keyed
            // "n-Second". Charts look these keys up by the same text.
            return new Dictionary<String, SortedDictionary<DateTime, double>>()
                {
                    { $"{IntervalType.Minute}", new SortedDictionary<DateTime, double>(conMapData) },
                };
        }

        /// <summary>
        /// Same layout as the minute grid, but over five days in one-second steps, filling the 1-,
        /// 5-, 15- and 30-second grids together. A 08:45~13:45 session alone means 18,000
        /// iterations per day, each writing four keys.
        /// </summary>
        private Dictionary<String, SortedDictionary<DateTime, double>> CreateBlankSpaceForSecond()
        {
            ConcurrentDictionary<DateTime, double> conMapData_1Sec = new ConcurrentDictionary<DateTime, double>();
            ConcurrentDictionary<DateTime, double> conMapData_5Sec = new ConcurrentDictionary<DateTime, double>();
            ConcurrentDictionary<DateTime, double> conMapData_15Sec = new ConcurrentDictionary<DateTime, double>();
            ConcurrentDictionary<DateTime, double> conMapData_30Sec = new ConcurrentDictionary<DateTime, double>();
            try
            {
                DateTime start = new DateTime();
                DateTime end = new DateTime();
                // 產生5天的資料
                for (int i = 0; i < 5; i++)
                {
                    int year = start.Year;
                    int month = start.Month;
                    int day = start.Day;
                    foreach (TradingTimeInfo time in m_arrTradingTimeInfo)
                    {
                        DateTime dtOpen = new DateTime(year, month, day, time.OpenTime.Hour, time.OpenTime.Minute, time.OpenTime.Second);
                        DateTime dtClose = new DateTime(year, month, day, time.CloseTime.Hour, time.CloseTime.Minute, time.CloseTime.Second);
                        if (end != new DateTime())
                        {
                            while (dtOpen < end)
                            {
                                dtOpen = dtOpen.AddDays(1);
                            }
                        }
                        while (dtClose <= dtOpen)
                            dtClose = dtClose.AddDays(1);
                        dtOpen = dtOpen.AddSeconds(1);

                        // Same slot count as the minute grid, but in seconds. Each second is
                        // rounded into 1-, 5-, 15- and 30-second buckets, so each coarser map ends
                        // up with proportionally fewer keys.
                        Int32 range = (int)(dtClose - dtOpen).TotalSeconds + 1;
                        Parallel.For(0, range, index =>
                        {
                            var dtOp = dtOpen.AddSeconds(index);
                            DateTime dtTemp;
                            dtTemp = GlobalFunction.AdjustPeriodTime(dtOp, IntervalType.Second, 1);
                            conMapData_1Sec[dtTemp] = Double.NaN;

                            dtTemp = GlobalFunction.AdjustPeriodTime(dtOp, IntervalType.Second, 5);
                            conMapData_5Sec[dtTemp] = Double.NaN;

                            dtTemp = GlobalFunction.AdjustPeriodTime(dtOp, IntervalType.Second, 15);
                            conMapData_15Sec[dtTemp] = Double.NaN;

                            dtTemp = GlobalFunction.AdjustPeriodTime(dtOp, IntervalType.Second, 30);
                            conMapData_30Sec[dtTemp] = Double.NaN;
                        });
                        // Only the 1-second map sets the floor for the next session. Every coarser
                        // bucket lies within the span of the 1-second keys.
                        end = conMapData_1Sec.Keys.Max();
                    }
                    start = start.AddDays(1);
                }
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }

            // If an exception stops generation part-way, the maps returned here still hold
            // whatever was produced before the failure.
            return new Dictionary<String, SortedDictionary<DateTime, double>>()
                {
                    { $"1-{IntervalType.Second}", new SortedDictionary<DateTime, double>(conMapData_1Sec) },
                    { $"5-{IntervalType.Second}", new SortedDictionary<DateTime, double>(conMapData_5Sec) },
                    { $"15-{IntervalType.Second}", new SortedDictionary<DateTime, double>(conMapData_15Sec) },
                    { $"30-{IntervalType.Second}", new SortedDictionary<DateTime, double>(conMapData_30Sec) },
                };
        }

        /// <summary>
        /// Attached to IVChart.OnParamChanged in CreateChart. The optional flag lets it match that
        /// event's signature.
        /// </summary>
        private void IVChart_OnParamChanged(Boolean e = false)
        {
            // The flag is ignored; any IV parameter change redraws the lines.
            UpdateLine();
        }

        /// <summary>
        /// Deletes and recreates every CC line for a new interval from the last month list, then
        /// copies the old visibility and style back. Before any month list exists it does nothing.
        /// </summary>
        private void UpdateCC_ChartLine(IntervalType intervalType, Int32 interval)
        {
            // Nothing is rebuilt before any month list has arrived.
            if (m_arrMonthBak == null)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                // Styles are copied back by position, so this relies on the rebuilt lines being in
                // the same order as before.
                var oriStyle = new List<ChartLineControlViewModel>((m_objCC_Chart as TechnicalChartViewModel).LineStatusItem);

                // All deletions finish before any creation, so no month ever has two lines at
                // once.
                foreach (String strMonth in m_arrMonthBak)
                {
                    m_objCC_Chart.DeleteLine(strMonth, false);
                }

                foreach (String strMonth in m_arrMonthBak)
                {
                    // Lines are recreated in month-list order with the interval passed in.
                    m_objCC_Chart.CreateLine(m_mapUnderlyingG[strMonth], m_mapUnderlyingF[strMonth], strMonth, intervalType, interval);
                }

                for (int i = 0; i < oriStyle.Count; i++)
                {
                    var ori = oriStyle[i];
                    (m_objCC_Chart as TechnicalChartViewModel).LineStatusItem[i].SetLineVisible(ori.IsLineVisible, ori.YAxisDisplayType);
                    (m_objCC_Chart as TechnicalChartViewModel).LineStatusItem[i].SetLineStyle(ori.LineColor.Color, ori.LineThickness, ori.LineType);
                }

            });
        }

        /// <summary>
        /// Any setting change reported by the chart unchecks both theme entries.
        /// </summary>
        private void OnChartSettingChanged()
        {
            ClearThemeColorMenuItemChecked();
        }

        /// <summary>
        /// Maps every mix symbol of the class info into the month maps. An exception stops the loop
        /// and leaves later months unmapped.
        /// </summary>
        private void InitialMonthSymbol(ClassTypeInfo objInfo)
        {
            try
            {
                List<MixSymbolInfo> mixList = Utility.GetMixSymbolList(objInfo);

                foreach (MixSymbolInfo mixSymbol in mixList)
                {
                    InitialMonthSymbolHelper(mixSymbol);
                }
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        private void InitialMonthSymbolHelper(MixSymbolInfo mixSymbol)
        {
            // The display form is the key everywhere, so selection events must carry months in
            // this same form.
            String strMonth = GlobalFunction.ConvertMonthToDisplay(mixSymbol.Month);
            m_mapUnderlyingF[strMonth] = mixSymbol.UnderlyingF;
            m_mapUnderlyingF_Mix[strMonth] = mixSymbol.Symbol;
            // The G symbol comes from instrument info by the mix prefix, not from the mix entry
            // itself.
            m_mapUnderlyingG[strMonth] = Util.GetSingleInstrumentInfo("Underlying.G", mixSymbol.MixSymbolPrefix);
            m_mapUnderlying[strMonth] = mixSymbol.Underlying;

            WriteLog($"{mixSymbol}");
        }

        /// <summary>
        /// Decides the displayed window in one place. It applies the 30-bar minimum, any fixed time
        /// amount and the right-side limit, stores the result and redraws. Every assignment through
        /// the VisibleRange setter arrives here, except a user drag or scroll while a time amount
        /// is set.
        /// </summary>
        private void AdjustSciChartVisibleRange(Int32 iNewMin, Int32 iNewMax)
        {
            try
            {
                // Read once; every limit below uses this bar count.
                Int32 iMaxSeriesCount = TechnicalChart.GetMaxSeriesCount();
                // Windows narrower than m_iMinVisibleRange (30 bars) are widened. At the start of
                // the data the right edge grows, for example 0..10 becomes 0..30. Otherwise the
                // left edge moves back, for example 50..60 becomes 30..60, never below 0.
                if ((iNewMax - iNewMin) < m_iMinVisibleRange)
                {
                    if (iNewMin == 0)
                    {
                        iNewMax = iNewMin + m_iMinVisibleRange;
                    }
                    else
                    {
                        iNewMin = ((iNewMax - m_iMinVisibleRange) < 0) ? 0 : (iNewMax - m_iMinVisibleRange);
                    }
                }

                // A fixed time amount overrides whatever the user asked for. The left edge is set
                // to the first bar of that many days back, and the right edge is the last bar plus
                // 20% of that span.
                if (TimeAmount != TimeAmount.None)
                {
                    if (TechnicalChart != null)
                    {
                        iNewMin = TechnicalChart.GetStartIndexByDays(TimeAmount);
                        // For example, 500 bars with a five-day start at 300 gives a 200-bar span
                        // and a right edge of 540.
                        Int32 iRange = iMaxSeriesCount - iNewMin;
                        iNewMax = iMaxSeriesCount + Convert.ToInt32(iRange * 0.20);
                    }
                }

                Int32 iNewRange = iNewMax - iNewMin;
                // The right edge may sit at most 20% of the window's width past the last bar. For
                // example, with 500 bars and a 200-bar window, the limit is 540.
                Int32 iNewMaxLimit = iMaxSeriesCount + Convert.ToInt32(iNewRange * 0.20);
               
                // Only the right edge is clamped; the left edge is kept as computed.
                if (iNewMax > iNewMaxLimit)
                {
                    iNewMax = iNewMaxLimit;
                }
                

                // Written to the model directly, so this does not re-enter the setter.
                m_objModel.VisibleRange = new IndexRange(iNewMin, iNewMax);
                // The go-to-last-point button appears only when the last bar is outside the view.
                IsShowGoToLastPoint = m_objModel.VisibleRange.Max < (iMaxSeriesCount - 1);

                // Annotations alone are refreshed in None mode. Other modes recompute the lines
                // for the new window.
                if (Mode != ChartMode.None)
                {
                    UpdateLine();
                }
                else
                {
                    UpdateAnnotations();
                }
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Serializes display state, the chart's own settings, custom trading times and
        /// chart-specific extras into one JObject. It returns null if anything throws, for example
        /// when no chart exists.
        /// </summary>
        public JObject GetSetting()
        {
            try
            {
                JObject objTemp = new JObject();
                JObject objTemp2 = new JObject();
                JArray arrCustomTradingTime = new JArray();
                JArray arrNoiseClearing = new JArray();

                objTemp["ChartVerticalLineVisible"] = ChartVerticalLineVisible;
                objTemp["ChartHorizontalLineVisible"] = ChartHorizontalLineVisible;
                objTemp["ChartCrossLineVisible"] = ChartCrossLineVisible;
                // The chart's own per-line settings. RestoreSetting hands them back to
                // TechnicalChart.SetSetting as a JArray.
                objTemp["TechnicalChartSetting"] = TechnicalChart.GetSetting();
                objTemp["TimeAmount"] = TimeAmount.ToString();
                objTemp["Interval"] = Interval;
                objTemp["IntervalType"] = IntervalType.ToString();
                objTemp["ChartMode"] = Mode.ToString();
                // Saved as the enum name. SetSetting reads it back with Dark as the default.
                objTemp["ThemeColor"] = ThemeColor.ToString();
                // CCParam is saved only for CC charts. SetSetting falls back to 20 when it is
                // absent.
                if (TechnicalChart is CC_Chart)
                {
                    objTemp["CCParam"] = (TechnicalChart as CC_Chart).CCParam;
                }
                // Every row of the setting object's trading-time list is saved, whether it is
                // enabled or not.
                foreach (CustomTradingTimeSettingViewModel item in m_objChartSetting.TradingTimes)
                {
                    var objSetting = new JObject();
                    objSetting["IsEnable"] = item.IsEnable;
                    objSetting["Title"] = item.Title;
                    objSetting["StartHour"] = item.StartHour;
                    objSetting["StartMinute"] = item.StartMinute;
                    objSetting["StartSecond"] = item.StartSecond;
                    objSetting["EndHour"] = item.EndHour;
                    objSetting["EndMinute"] = item.EndMinute;
                    objSetting["EndSecond"] = item.EndSecond;
                    arrCustomTradingTime.Add(objSetting);
                }
                objTemp2["CustomTradingTime"] = arrCustomTradingTime;
                // Noise settings are saved only for IV charts, keyed by line name.
                if (TechnicalChart is IVChart)
                {
                    foreach (KeyValuePair<String, NoiseClearingModel> item in (TechnicalChart as IVChart).NameToNoiseClearingMap)
                    {
                        var objSetting = new JObject();
                        objSetting["Name"] = item.Key;
                        objSetting["EMAPeriod"] = item.Value.EMAPeriod;
                        objSetting["DataPointsForSmoothing"] = item.Value.DataPointsForSmoothing;
                        objSetting["IsEnable"] = item.Value.IsEnable;
                        arrNoiseClearing.Add(objSetting);
                    }
                    objTemp["IVNoiseClearing"] = arrNoiseClearing;
                }
                objTemp["ChartSetting"] = objTemp2;
                // The chart kind is saved by name, so SetSetting can build the same kind again.
                objTemp["Chart"] = TechnicalChart.ChartType.ToString();

                return objTemp;
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }

            return null;
        }

        /// <summary>
        /// Restores a saved widget and builds its chart. The values needed before a chart exists
        /// (interval type, theme, trading times) are applied first, then Initial runs, then the
        /// chart-specific extras. The rest of the JSON waits in m_objWidgetSetting until the first
        /// month update applies it through RestoreSetting.
        /// </summary>
        public void SetSetting(JObject objData, ClassTypeInfo objClassTypeInfo, int iUniKey)
        {
            JArray arrNoiseClearing;
            try
            {
                // Null when the key is absent or not an array, which skips the noise restore.
                arrNoiseClearing = objData["IVNoiseClearing"] as JArray;
                JObject objTemp2 = objData["ChartSetting"] as JObject;
                // A missing or unreadable kind gives default(Chart), the enum's zero value.
                Chart enumChart = JsonHelper.GetSafeJsonEnumData<Chart>(objData, "Chart", default(Chart));
                m_objWidgetSetting = objData;

                // The saved interval type is applied only when second intervals are allowed.
                // Otherwise the view stays on minutes.
                if (IsShowSecInterval)
                {
                    IntervalType = JsonHelper.GetSafeJsonEnumData<IntervalType>(m_objWidgetSetting, "IntervalType", IntervalType.Minute);
                }
                // The theme has to be known before Initial, which picks the colour group from it.
                ThemeColor = JsonHelper.GetSafeJsonEnumData<ThemeColor>(m_objWidgetSetting, "ThemeColor", ThemeColor.Dark);

                if (objTemp2 != null)
                {
                    var arrTemp = objTemp2["CustomTradingTime"] as JArray;
                    if (arrTemp != null)
                    {
                        // Trading times are rebuilt on the UI thread before Initial, because
                        // Initial reads the custom session from them.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                // The existing rows are cleared first, so the saved list replaces
                                // them instead of adding to them.
                                m_objChartSetting.TradingTimes.Clear();
                                foreach (JObject item in arrTemp)
                                {
                                    CustomTradingTimeSettingViewModel customTradingTime = new CustomTradingTimeSettingViewModel
                                    {
                                        IsEnable = JsonHelper.GetSafeJsonBooleanData(item, "IsEnable", false),
                                        Title = JsonHelper.GetSafeJsonStringData(item, "Title", ""),
                                        StartHour = JsonHelper.GetSafeJsonIntegerData(item, "StartHour", 0),
                                        StartMinute = JsonHelper.GetSafeJsonIntegerData(item, "StartMinute", 0),
                                        StartSecond = JsonHelper.GetSafeJsonIntegerData(item, "StartSecond", 0),
                                        EndHour = JsonHelper.GetSafeJsonIntegerData(item, "EndHour", 0),
                                        EndMinute = JsonHelper.GetSafeJsonIntegerData(item, "EndMinute", 0),
                                        EndSecond = JsonHelper.GetSafeJsonIntegerData(item, "EndSecond", 0),
                                    };
                                    m_objChartSetting.AddTradingTime(customTradingTime);
                                }
                            }
                            catch (Exception ex) { WriteLog($"{ex}", true); }
                        });
                    }
                }

                // Initial creates the chart. The noise settings and CC parameter below need that
                // chart, so they must come after it.
                Initial(enumChart, objClassTypeInfo, iUniKey);

                IVChart objIVChart = TechnicalChart as IVChart;
                if (arrNoiseClearing != null && objIVChart != null)
                {
                    foreach (JObject item in arrNoiseClearing)
                    {
                        int iEMAPeriod = JsonHelper.GetSafeJsonIntegerData(item, "EMAPeriod", 0);
                        int iDataPointsForSmoothing = JsonHelper.GetSafeJsonIntegerData(item, "DataPointsForSmoothing", 0);
                        Boolean bIsEnable = JsonHelper.GetSafeJsonBooleanData(item, "IsEnable", false);
                        String strName = JsonHelper.GetSafeJsonStringData(item, "Name", "");

                        // The constructor takes the smoothing point count, then the EMA period,
                        // then the enable flag.
                        NoiseClearingModel model = new NoiseClearingModel(iDataPointsForSmoothing, iEMAPeriod, bIsEnable);
                        // Dictionary.Add throws on a name that already exists. The outer catch
                        // then ends SetSetting, and UpdateLine is never reached.
                        objIVChart.NameToNoiseClearingMap.Add(strName, model);
                    }

                    // Redraws once after every noise setting is in place.
                    objIVChart.UpdateLine();
                }
                else
                {
                    CC_Chart objCC_Chart = TechnicalChart as CC_Chart;
                    if (objCC_Chart != null)
                    {
                        // The CC parameter defaults to 20 when absent. Because of the else, it is
                        // read only when the chart is not an IV chart.
                        objCC_Chart.CCParam = JsonHelper.GetSafeJsonIntegerData(m_objWidgetSetting, "CCParam", 20);
                    }
                }
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Clears all lines and marks the chart loading, synchronously on the UI thread. Errors
        /// inside the dispatcher call are logged there and do not stop the caller.
        /// </summary>
        private void ResetData()
        {
            try
            {
                WriteLog();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        TechnicalChart.ClearLine();
                        TechnicalChart.IsLoading = true;
                    }
                    catch (Exception ex) { WriteLog($"{ex}", true); }
                });
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Handles a month selection. It waits out any load, captures or keeps the settings to
        /// restore, and rebuilds one line per month for the current chart kind. It then restores
        /// settings, re-applies the interval and shows the latest bars.
        /// </summary>
        private void OnMonthUpdated(Object obj)
        {
            try
            {
                // Anything other than a List<String> becomes null, and the String.Join below then
                // throws into the catch.
                m_arrMonthBak = obj as List<String>;
                WriteLog(String.Join(",",m_arrMonthBak) ?? "");

                // Blocks the publishing thread until any load in progress finishes, so a new month
                // set never clears a chart that is still filling.
                SpinWait.SpinUntil(() => !TechnicalChart.IsLoading);
                
                // With no saved setting pending, the current state is captured so that
                // RestoreSetting re-applies it after the lines are rebuilt.
                if (m_objWidgetSetting == null)
                {
                    m_objWidgetSetting = GetSetting();
                }
                // AutoMoveVisibleRange also locks the model's VisibleRange instance, so live
                // window sliding waits while lines are torn down and rebuilt.
                lock (m_objModel.VisibleRange)
                {
                    // Lines are cleared and the chart is marked loading before new lines are
                    // created. The history callbacks then clear the loading flag.
                    ResetData();
                    // Lines are created on the UI thread, and Dispatcher.Invoke blocks this thread
                    // until all of them exist.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        String strMonth = "";
                        for (Int32 i = 0; i < m_arrMonthBak.Count; ++i)
                        {
                            strMonth = m_arrMonthBak[i];
                            // Each of these lookups throws for a month that InitialMonthSymbol
                            // never mapped, which ends the whole update in the outer catch.
                            String underlyingG = m_mapUnderlyingG[strMonth];
                            String underlying = m_mapUnderlying[strMonth];
                            String underlyingF_mix = m_mapUnderlyingF_Mix[strMonth];
                            String underlyingF = m_mapUnderlyingF[strMonth];
                            String prefix;
                            // Months with no alias leave the prefix null. Aliases exist only when
                            // exactly four months were given.
                            _aliasByMonth.TryGetValue(strMonth, out prefix);
                            // Each kind takes the symbols it plots. Greeks-based charts take the
                            // mix symbol, CC takes the G and F pair, and the percentile charts
                            // take the F, underlying and mix symbols plus the month's alias.
                            switch (TechnicalChart.ChartType)
                            {
                                case Enums.Chart.CalculateUnderlying:
                                    m_objCalculateUnderlyingChart.CreateLine(underlyingG, strMonth);
                                    break;
                                case Enums.Chart.Underlying:
                                    m_objUnderlyingChart.CreateLine(underlying, strMonth);
                                    break;
                                case Enums.Chart.ATMSTD:
                                    m_objATMSTDChart.CreateLine(underlyingF_mix, strMonth);
                                    break;
                                case Enums.Chart.ATMSTDTV:
                                    m_objATMSTDTVChart.CreateLine(underlyingF_mix, strMonth);
                                    break;
                                case Enums.Chart.IV:
                                    m_objIVChart.CreateLine(underlyingF_mix, strMonth);
                                    break;
                                case Enums.Chart.CPSkew:
                                    m_objCPSkewChart.CreateLine(underlyingF_mix, strMonth);
                                    break;
                                case Enums.Chart.CPIV25:
                                    m_objCPIV25Chart.CreateLine(underlyingF_mix, strMonth);
                                    break;
                                case Enums.Chart.Spread:
                                    m_objSpreadChart.CreateLine(m_mapUnderlyingF[strMonth],underlying, strMonth);
                                    break;
                                case Enums.Chart.FIV:
                                    // Looks up the month's position in the original month list.
                                    // The first month draws a single-month line, and every other
                                    // month is labelled "previous/current". First() throws if no
                                    // month converts to this display text.
                                    Int32 iFivIndex = m_objInfoBak.MonthList.IndexOf(m_objInfoBak.MonthList.Where(i => GlobalFunction.ConvertMonthToDisplay(i) == strMonth).Select(i => i).First()) - 1;
                                    // With months M1, M2, M3 and strMonth showing M2, IndexOf
                                    // gives 1 and iFivIndex 0, so the line is labelled with M1's
                                    // display text, a slash, then M2. For M1 the index is -1 and
                                    // the plain month is used.
                                    if (iFivIndex == -1)
                                    {
                                        m_objFIVChart.CreateLine(m_mapUnderlyingF_Mix[strMonth], strMonth);
                                    }
                                    else if (iFivIndex >= 0)
                                    {
                                        String strDisplayMonth = $"{GlobalFunction.ConvertMonthToDisplay(m_objInfoBak.MonthList[iFivIndex])}/{strMonth}";
                                        m_objFIVChart.CreateLine(m_mapUnderlyingF_Mix[strMonth], strDisplayMonth);
                                    }
                                    break;
                                case Enums.Chart.Tail:
                                    m_objTailChart.CreateLine(underlyingF_mix, strMonth);
                                    break;
                                case Enums.Chart.D25STD:
                                    m_objD25STDChart.CreateLine(underlyingF_mix, strMonth);
                                    break;
                                case Enums.Chart.D25STDTV:
                                    m_objD25STDTVChart.CreateLine(underlyingF_mix, strMonth);
                                    break;
                                case Enums.Chart.CPSkewDifference:
                                    m_objCPSkewDifferenceChart.CreateLine(underlyingF_mix, strMonth);
                                    break;
                                case Enums.Chart.CPSkewDifference2:
                                    m_objCPSkewDifferenceChart2.CreateLine(underlyingF_mix, strMonth);
                                    break;
                                case Enums.Chart.CC:
                                    m_objCC_Chart.CreateLine(underlyingG, underlyingF, strMonth, IntervalType, Interval);
                                    break;
                                case Enums.Chart.CPSkewPercentile:
                                    m_objCPSkewPercentileChart.CreateLine(underlyingF, underlying, underlyingF_mix, strMonth, prefix, IntervalType);
                                    break;
                                case Enums.Chart.IVPercentile:
                                    m_objIVPercentileChart.CreateLine(underlyingF, underlying, underlyingF_mix, strMonth, prefix, IntervalType);
                                    break;
                                case Enums.Chart.SpreadPercentile:
                                    m_objSpreadPercentileChart.CreateLine(underlyingF, underlying, underlyingF_mix, strMonth, prefix, IntervalType);
                                    break;
                            }
                        }
                    });
                }

                // Settings have to be restored after the lines exist, because the chart's per-line
                // settings refer to them. The interval is applied after that, so the restored
                // interval is the one used.
                RestoreSetting();
                UpdateChartInterval();
                // Jumps to the newest bars once settings and interval are in place.
                ShowLastPoint();
                ProcessInsufficientData();
                // Unlocks and fits only if loading has already finished; otherwise the history
                // callbacks do it later.
                UpdateLoadingBar();
                // Cleared so the saved widget setting is applied only once, on the first month
                // update after loading.
                m_objWidgetSetting = null;
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Applies the pending saved JSON, if any: per-line chart settings, line flags, mode, time
        /// amount and interval. Each value goes through its setter, so the mode redraws lines, the
        /// time amount re-applies the window and the interval refreshes the countdown.
        /// </summary>
        private void RestoreSetting()
        {
            try
            {
                if (m_objWidgetSetting != null)
                {
                    // Passes null when the key is absent or is not an array.
                    TechnicalChart.SetSetting(m_objWidgetSetting["TechnicalChartSetting"] as JArray);
                    ChartVerticalLineVisible = JsonHelper.GetSafeJsonBooleanData(m_objWidgetSetting, "ChartVerticalLineVisible", true);
                    ChartHorizontalLineVisible = JsonHelper.GetSafeJsonBooleanData(m_objWidgetSetting, "ChartHorizontalLineVisible", true);
                    ChartCrossLineVisible = JsonHelper.GetSafeJsonBooleanData(m_objWidgetSetting, "ChartCrossLineVisible", true);

                    ChartMode enumMode;
                    // A missing or unknown name leaves the enum at its default (first) value.
                    Enum.TryParse(JsonHelper.GetSafeJsonStringData(m_objWidgetSetting, "ChartMode", ""), out enumMode);
                    Mode = enumMode;

                    TimeAmount enumTimeAmount;
                    Enum.TryParse(JsonHelper.GetSafeJsonStringData(m_objWidgetSetting, "TimeAmount", ""), out enumTimeAmount);
                    TimeAmount = enumTimeAmount;
                    // A missing key gives 1.
                    Interval = JsonHelper.GetSafeJsonIntegerData(m_objWidgetSetting, "Interval", 1);
                    // An interval of 0 read from settings is stored as 1.
                    Interval = Interval == 0 ? 1 : Interval;
                }
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        private void UpdateLoadingBar()
        {
            // The screen stays locked until the chart reports loading finished. Only then is it
            // unlocked and fitted.
            IsLockScreen = true;

            if (!TechnicalChart.IsLoading)
            {
                IsLockScreen = false;
                // Runs on every call that finds loading finished, so each later history batch fits
                // the chart again.
                FitChartTime();
            }
        }

        /// <summary>
        /// Receives a range of one-second price bars and fetches each item by index. Accepted items
        /// that fall inside trading time become points, and the batch goes to the price-plotting
        /// chart kinds. The insufficient-data marks and loading bar are updated after every batch.
        /// </summary>
        private void OnHistoryQuoteBySec(String strSymbol, Int32 iStartTime, Int32 iEndTime, Int32 iItemCount, String strTCorePiecewiseKey)
        {
            DateTime dtTemp = default;
            try
            {
                WriteLog($"Symbol:{strSymbol}, StartTime:{iStartTime}, EndTime:{iEndTime}, ItemCount:{iItemCount}, PiecewiseKey:{strTCorePiecewiseKey}");

                // The chart decides, by symbol, end time, piecewise key and interval type, whether
                // this batch answers one of its requests.
                if (TechnicalChart.CheckAcceptHistory(strSymbol, iEndTime, strTCorePiecewiseKey, IntervalType.Second) == false)
                {
                    WriteLog("illegal data");
                    return;
                }
                // A count of -1 is dropped after the acceptance check, so nothing is drawn and the
                // loading state is not updated.
                if (iItemCount == -1)
                {
                    return;
                }
                // dValue is declared once outside the loop. A bar with a missing price therefore
                // repeats the previous bar's value, and it stays NaN only when no earlier price in
                // this batch exists.
                Double dValue = Double.NaN;
                List<LineData> objList = new List<LineData>();
                for (Int32 i = 0; i < iItemCount; ++i)
                {
                    // Items are fetched one by one with the same range arguments the event
                    // supplied.
                    SecData objData = m_objQuoteService.Get1SecData(strSymbol, iStartTime, iEndTime, i, strTCorePiecewiseKey);
                    if (objData != null)
                    {
                        // A time that cannot be converted skips the item and leaves dValue
                        // untouched.
                        if (GlobalFunction.GetLocalTime(objData.Date, objData.FilledTime, out dtTemp) == false)
                        {
                            WriteLog($"time error!! Symbol:{strSymbol}, TradingDay:{objData.Date}, FilledTime:{objData.FilledTime}");
                            continue;
                        }
                        if (VolatilityTrend2LiteModule.m_bIsDebugMode)
                        {
                            WriteLog($"Symbol:{strSymbol}, Date:{objData.Date}, Time:{objData.FilledTime}, TradingPrice:{objData.TradingPrice}");
                        }
                        if (objData.TradingPrice != Int64.MinValue)
                        {
                            // Raw prices are integers scaled by 10^10. The division is done in
                            // decimal before converting, so 12345000000000 becomes exactly 1234.5.
                            // Int64.MinValue marks a missing price.
                            dValue = (Double)((decimal)objData.TradingPrice / GlobalDefine.TCORE_PRICE);
                        }
                        // dValue is updated before this check, so the price of a point outside the
                        // sessions still carries into the next drawn point.
                        if (GlobalFunction.CanDraw(m_arrTradingTimeInfo, dtTemp) == true)
                        {
                            objList.Add(new LineData() { TradeingTime = dtTemp, Value = dValue });
                        }
                    }
                    else
                    {
                        WriteLog($"is null. symbol:{strSymbol}, {i}");
                    }
                }

                // Chart data is only changed under a lock on the chart object. The live consumers
                // take the same lock, so history and live points never interleave mid-update.
                lock (TechnicalChart)
                {
                    // Pattern matching picks the concrete chart. Greeks-based charts ignore this
                    // batch.
                    switch (TechnicalChart)
                    {
                        case SpreadChart objSpreadChart:
                            // A call with zero items still reaches the chart with the last flag
                            // set. That lets the chart finish a request that returned no data.
                            objSpreadChart.AddHistoryData(strSymbol, IntervalType.Second, objList, iItemCount == 0);
                            break;
                        case UnderlyingChart objUnderlyingChart:
                            objUnderlyingChart.AddHistoryData(strSymbol, IntervalType.Second, objList, iItemCount == 0);
                            break;
                        case CalculateUnderlyingChart objCalculateUnderlyingChart:
                            objCalculateUnderlyingChart.AddHistoryData(strSymbol, IntervalType.Second, objList, iItemCount == 0);
                            break;
                        case CC_Chart objCC_Chart:
                            objCC_Chart.AddHistoryData(strSymbol, IntervalType.Second, objList, iItemCount == 0);
                            break;
                        case CPSkewPercentileChart objCPSkewPercentileChart:
                            objCPSkewPercentileChart.AddHistoryData(strSymbol, IntervalType.Second, objList, iItemCount == 0);
                            break;
                        case IVPercentileChart objIVPercentileChart:
                            objIVPercentileChart.AddHistoryData(strSymbol, IntervalType.Second, objList, iItemCount == 0);
                            break;
                        case SpreadPercentileChart objSpreadPercentileChart:
                            objSpreadPercentileChart.AddHistoryData(strSymbol, IntervalType.Second, objList, iItemCount == 0);
                            break;
                    }
                }
                ProcessInsufficientData();
                UpdateLoadingBar();

                // End time 0 appears to mark the newest segment, and the view then jumps to the
                // latest bars.
                if (iEndTime == 0)
                {
                    ShowLastPoint();
                }
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Minute counterpart of OnHistoryQuoteBySec, with the same acceptance, carry-over and
        /// dispatch rules, using each minute bar's close.
        /// </summary>
        private void OnHistoryQuoteByMin(String strSymbol, Int32 iStartTime, Int32 iEndTime, Int32 iItemCount, String strTCorePiecewiseKey)
        {
            DateTime dtTemp = default;
            try
            {
                WriteLog($"Symbol:{strSymbol}, StartTime:{iStartTime}, EndTime:{iEndTime}, ItemCount:{iItemCount}, PiecewiseKey:{strTCorePiecewiseKey}");
                if (TechnicalChart.CheckAcceptHistory(strSymbol, iEndTime, strTCorePiecewiseKey, IntervalType.Minute) == false)
                {
                    WriteLog("illegal data");
                    return;
                }
                if (iItemCount == -1)
                {
                    return;
                }
                Double dValue = Double.NaN;
                List<LineData> objList = new List<LineData>();
                for (Int32 i = 0; i < iItemCount; ++i)
                {
                    MinKData objData = m_objQuoteService.GetMinKData(strSymbol, iStartTime, iEndTime, i, strTCorePiecewiseKey);
                    if (objData != null)
                    {
                        if (GlobalFunction.GetLocalTime(objData.Date, objData.Time, out dtTemp) == false)
                        {
                            WriteLog($"time error!! Symbol:{strSymbol}, TradingDay:{objData.Date}, Time:{objData.Time}");
                            continue;
                        }
                        if (VolatilityTrend2LiteModule.m_bIsDebugMode)
                        {
                            WriteLog($"Symbol:{strSymbol}, Date:{objData.Date}, Time:{objData.Time}, Close:{objData.Close}");
                        }
                        if (objData.Close != Int64.MinValue)
                        {
                            // The close is scaled by the same factor as tick prices.
                            dValue = (Double)((decimal)objData.Close / GlobalDefine.TCORE_PRICE);
                        }

                        if (GlobalFunction.CanDraw(m_arrTradingTimeInfo, dtTemp) == true)
                        {
                            objList.Add(new LineData() { TradeingTime = dtTemp, Value = dValue });
                        }
                    }
                    else
                    {
                        WriteLog($"is null. symbol:{strSymbol}, {i}");
                    }
                }
                lock (TechnicalChart)
                {
                    switch (TechnicalChart)
                    {
                        case SpreadChart objSpreadChart:
                            objSpreadChart.AddHistoryData(strSymbol, IntervalType.Minute, objList, iItemCount == 0);
                            break;
                        case UnderlyingChart objUnderlyingChart:
                            objUnderlyingChart.AddHistoryData(strSymbol, IntervalType.Minute, objList, iItemCount == 0);
                            break;
                        case CalculateUnderlyingChart objCalculateUnderlyingChart:
                            objCalculateUnderlyingChart.AddHistoryData(strSymbol, IntervalType.Minute, objList, iItemCount == 0);
                            break;
                        case CC_Chart objCC_Chart:
                            objCC_Chart.AddHistoryData(strSymbol, IntervalType.Minute, objList, iItemCount == 0);
                            break;
                        case CPSkewPercentileChart objCPSkewPercentileChart:
                            objCPSkewPercentileChart.AddHistoryData(strSymbol, IntervalType.Minute, objList, iItemCount == 0);
                            break;
                        case IVPercentileChart objIVPercentileChart:
                            objIVPercentileChart.AddHistoryData(strSymbol, IntervalType.Minute, objList, iItemCount == 0);
                            break;
                        case SpreadPercentileChart objSpreadPercentileChart:
                            objSpreadPercentileChart.AddHistoryData(strSymbol, IntervalType.Minute, objList, iItemCount == 0);
                            break;
                    }
                }
                ProcessInsufficientData();
                UpdateLoadingBar();

                if (iEndTime == 0)
                {
                    ShowLastPoint();
                }
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Runs on the quote service's callback thread and does no chart work. It only copies the
        /// tick and queues it according to the symbol type.
        /// </summary>
        private void OnSpreadQuote(String strSymbol, QuoteData objData)
        {
            try
            {
                // Only symbol, date, time and price are copied into the queued item. Those are the
                // only fields the consumers read.
                QuoteData objTemp = new QuoteData(objData.Symbol, SymbolType.Option);
                // The type code parsed from the symbol decides which queue gets the tick below.
                TCoreSymbolInfo objSymbolInfo = GlobalFunction.ParseTCoreSymbol(objData.Symbol);
                objTemp.Symbol = objData.Symbol;
                objTemp.TradeDate = objData.TradeDate;
                objTemp.FilledTime = objData.FilledTime;
                objTemp.TradingPrice = objData.TradingPrice;

                // Stock and futures ticks go to the underlying queue and spread ticks go to the
                // spread queue. All other types are dropped.
                switch (objSymbolInfo.Type)
                {
                    case "S":
                    case "F":
                        lock (m_quQuoteData)
                        {
                            m_quQuoteData.Enqueue(objTemp);
                        }
                        break;
                    case "SP":
                        lock (m_quSpreadQuoteData)
                        {
                            m_quSpreadQuoteData.Enqueue(objTemp);
                        }
                        break;
                }
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Drains stock and futures ticks into the Underlying, CalculateUnderlying and CC charts,
        /// one tick per pass.
        /// </summary>
        private void ProcessQuote()
        {
            DateTime dtTemp = default;
            while (true)
            {
                try
                {
                    // Each consumer polls its queue with SpinWait and no timeout, on a dedicated
                    // long-running task that ends when the view model is disposed. A bad item is
                    // logged and skipped, and the consumer goes on with the next one.
                    SpinWait.SpinUntil(() => m_quQuoteData.Count != 0 || m_bIsDisposed);
                    if (m_bIsDisposed)
                    {
                        break;
                    }

                    var objTempData = (QuoteData)null;
                    var strTempSymbol = "";
                    var f = double.NaN;
                    Int32 iMaxSeriesCount;
                    Int32 iMaxSeriesCountBak;
                    lock (m_quQuoteData)
                    {
                        objTempData = m_quQuoteData.Dequeue();
                    }
                    f = double.NaN;
                    strTempSymbol = objTempData.Symbol;
                    TCoreSymbolInfo symbolInfo = GlobalFunction.ParseTCoreSymbol(strTempSymbol);
                    
                    // Ticks for symbols with no line in the chart are dropped here.
                    if (TechnicalChart.CheckAcceptSymbol(strTempSymbol))
                    {
                        if (GlobalFunction.GetLocalTime(objTempData.TradeDate, objTempData.FilledTime, out dtTemp) == false)
                        {
                            WriteLog($"time error!! Symbol:{strTempSymbol}, TradeDate:{objTempData.TradeDate}, FilledTime:{objTempData.FilledTime}");
                            // continue goes straight back to waiting for the next tick.
                            continue;
                        }
                        if (VolatilityTrend2LiteModule.m_bIsDebugMode)
                        {
                            WriteLog($"Symbol:{strTempSymbol}, Date:{objTempData.TradeDate}, Time:{objTempData.FilledTime}, TradingPrice:{objTempData.TradingPrice}");
                        }

                        // f was reset to NaN for this tick, so a missing price adds a NaN point
                        // instead of repeating the last price.
                        if (objTempData.TradingPrice != Int64.MinValue)
                        {
                            f = (Double)((decimal)objTempData.TradingPrice / GlobalDefine.TCORE_PRICE);
                        }
                        // Only ticks of a chart's first sub-symbol drive the next-bar countdown,
                        // so several months do not fight over it.
                        if (TechnicalChart.IsFirstSubSymbol(strTempSymbol))
                        {
                            UpdateNextBarTime(dtTemp, false);
                        }
                        if (GlobalFunction.CanDraw(m_arrTradingTimeInfo, dtTemp) == true)
                        {
                            // The bar count is taken before and after the add. Their difference
                            // tells AutoMoveVisibleRange how far to slide.
                            iMaxSeriesCountBak = TechnicalChart.GetMaxSeriesCount();
                            lock (TechnicalChart)
                            {
                                // Other chart kinds accept nothing here, so the bar count does not
                                // change and the window stays put.
                                switch (TechnicalChart)
                                {
                                    case UnderlyingChart objUnderlyingChart:
                                        objUnderlyingChart.AddRealtimeData(strTempSymbol, dtTemp, f);
                                        break;
                                    case CalculateUnderlyingChart objCalculateUnderlyingChart:
                                        objCalculateUnderlyingChart.AddRealtimeData(strTempSymbol, dtTemp, f);
                                        break;
                                    case CC_Chart objCC_Chart:
                                        objCC_Chart.AddRealtimeData(strTempSymbol, dtTemp, f);
                                        break;
                                }
                            }
                            iMaxSeriesCount = TechnicalChart.GetMaxSeriesCount();
                            AutoMoveVisibleRange(iMaxSeriesCount, iMaxSeriesCountBak);
                        }
                    }
                }
                catch (Exception ex) { WriteLog($"{ex}", true); }
            }
        }

        /// <summary>
        /// Same loop as ProcessQuote, but for the spread queue, feeding the ATM straddle, ATM
        /// time-value and Spread charts.
        /// </summary>
        private void ProcessSpreadQuote()
        {
            DateTime dtTemp = default;
            while (true)
            {
                try
                {
                    SpinWait.SpinUntil(() => m_quSpreadQuoteData.Count != 0 || m_bIsDisposed);
                    if (m_bIsDisposed)
                    {
                        break;
                    }

                    var objTempData = (QuoteData)null;
                    var strTempSymbol = "";
                    var f = Double.NaN;
                    Int32 iMaxSeriesCount;
                    Int32 iMaxSeriesCountBak;
                    lock (m_quSpreadQuoteData)
                    {
                        objTempData = m_quSpreadQuoteData.Dequeue();
                    }
                    f = Double.NaN;
                    strTempSymbol = objTempData.Symbol;

                    if (TechnicalChart.CheckAcceptSymbol(strTempSymbol))
                    {
                        if (GlobalFunction.GetLocalTime(objTempData.TradeDate, objTempData.FilledTime, out dtTemp) == false)
                        {
                            WriteLog($"time error!! Symbol:{strTempSymbol}, TradeDate:{objTempData.TradeDate}, FilledTime:{objTempData.FilledTime}");
                            continue;
                        }
                        if (VolatilityTrend2LiteModule.m_bIsDebugMode)
                        {
                            WriteLog($"Symbol:{strTempSymbol}, Date:{objTempData.TradeDate}, Time:{objTempData.FilledTime}, TradingPrice:{objTempData.TradingPrice}");
                        }
                        if (objTempData.TradingPrice != Int64.MinValue)
                        {
                            f = (Double)((decimal)objTempData.TradingPrice / GlobalDefine.TCORE_PRICE);
                        }
                        if (TechnicalChart.IsFirstSubSymbol(strTempSymbol))
                        {
                            UpdateNextBarTime(dtTemp, false);
                        }
                        if (GlobalFunction.CanDraw(m_arrTradingTimeInfo, dtTemp) == true)
                        {
                            iMaxSeriesCountBak = TechnicalChart.GetMaxSeriesCount();
                            lock (TechnicalChart)
                            {
                                switch (TechnicalChart)
                                {
                                    case ATMSTDChart objATMSTDChart:
                                        objATMSTDChart.AddRealtimeData(strTempSymbol, dtTemp, f);
                                        break;
                                    case ATMSTDTVChart objATMSTDTVChart:
                                        objATMSTDTVChart.AddRealtimeData(strTempSymbol, dtTemp, f);
                                        break;
                                    case SpreadChart objSpreadChart:
                                        objSpreadChart.AddRealtimeData(strTempSymbol, dtTemp, f);
                                        break;
                                }
                            }
                            iMaxSeriesCount = TechnicalChart.GetMaxSeriesCount();
                            AutoMoveVisibleRange(iMaxSeriesCount, iMaxSeriesCountBak);
                        }
                    }
                }
                catch (Exception ex) { WriteLog($"{ex}", true); }
            }
        }

        /// <summary>
        /// Keeps the window on the newest bars as live data adds them. The consumer threads call it
        /// after each add.
        /// </summary>
        private void AutoMoveVisibleRange(Int32 iMaxSeriesCount, Int32 iMaxSeriesCountBak)
        {
            lock (m_objModel.VisibleRange)
            {
                // With the window at 100..130, a count of 131 lies inside (100 < 131 < 135), so
                // the window follows. A count of 140 does not, and the view stays where it is.
                Int32 iDiffCount = iMaxSeriesCount - iMaxSeriesCountBak;

                // The view follows new bars only when a fixed time amount is selected, or when the
                // newest bar is already in view (within 5 bars past the right edge). A user who
                // has scrolled back into history is left where they are.
                if (TimeAmount != TimeAmount.None || (m_objModel.VisibleRange.Min < iMaxSeriesCount && iMaxSeriesCount < (m_objModel.VisibleRange.Max + 5)))
                {
                    // While fewer than 30 bars exist, the window stays pinned at 0..30 rather than
                    // sliding.
                    if (iMaxSeriesCount < m_iMinVisibleRange)
                    {
                        // The dispatcher call runs while this lock is held, so the consumer waits
                        // here for the UI thread.
                        UpdateVisibleRange(0, m_iMinVisibleRange);
                    }
                    else if (0 < iDiffCount)
                    {
                        // The whole window shifts right by the number of bars just added, so the
                        // visible width stays the same. For example, 100..130 with 2 new bars
                        // becomes 102..132.
                        UpdateVisibleRange(m_objModel.VisibleRange.Min + iDiffCount, m_objModel.VisibleRange.Max + iDiffCount);
                    }
                }
            }
        }

        /// <summary>
        /// Receives a range of one-second greeks items, parses every value field and builds one
        /// list per derived series. Only the lists the current chart kind plots are handed over,
        /// under the chart lock.
        /// </summary>
        private void OnHistoryGreeksBySec(String strSymbol, Int32 iStartTime, Int32 iEndTime, Int32 iItemCount, String strTCorePiecewiseKey)
        {
            DateTime dtTemp = default;
            try
            {
                WriteLog($"Symbol:{strSymbol}, StartTime:{iStartTime}, EndTime:{iEndTime}, ItemCount:{iItemCount}, PiecewiseKey:{strTCorePiecewiseKey}");

                if (TechnicalChart.CheckAcceptHistory(strSymbol, iEndTime, strTCorePiecewiseKey, IntervalType.Second) == false)
                {
                    WriteLog("illegal data");
                    return;
                }
                if (iItemCount == -1)
                {
                    return;
                }
                // All values are declared once before the loop. A field reported as "-" keeps the
                // value parsed from the previous item in this batch, and it stays NaN only until
                // the first real value arrives.
                Double dCSkew, dPSkew, dVolatility, dRCSkew, dRPSkew, dFIV,
                       dD25CStraddle, dD25PStraddle, dD25CTV, dD25PTV, dStraddle, dATV,
                       dCIV25D, dPIV25D;
                dCIV25D = dPIV25D = dStraddle = dATV = dD25PTV = dD25CTV = dD25PStraddle = dD25CStraddle = dFIV = dRPSkew = dRCSkew = dVolatility = dPSkew = dCSkew = Double.NaN;
                // Every list is filled for each drawable item, whatever the chart kind.
                List<IvLineData> objListIV = new List<IvLineData>();
                List<LineData> objListCSkew = new List<LineData>();
                List<LineData> objListPSkew = new List<LineData>();
                List<LineData> objListRCSkew = new List<LineData>();
                List<LineData> objListRPSkew = new List<LineData>();
                List<LineData> objListFIV = new List<LineData>();
                List<LineData> objListD25CStraddle = new List<LineData>();
                List<LineData> objListD25PStraddle = new List<LineData>();
                List<LineData> objListD25CTV = new List<LineData>();
                List<LineData> objListD25PTV = new List<LineData>();
                List<LineData> objListCPSkewDifference = new List<LineData>();
                List<LineData> objListCPSkewDifference2 = new List<LineData>();
                List<LineData> objListStraddle = new List<LineData>();
                List<LineData> objListATV = new List<LineData>();
                List<LineData> objListCIV25D = new List<LineData>();
                List<LineData> objListPIV25D = new List<LineData>();

                for (Int32 i = 0; i < iItemCount; ++i)
                {
                    SecGreeksData objData = m_objQuoteService.Get1SecGreeksData(strSymbol, iStartTime, iEndTime, i, strTCorePiecewiseKey);
                    if (objData != null)
                    {
                        if (GlobalFunction.GetLocalTime(objData.Date, objData.Time, out dtTemp) == false)
                        {
                            WriteLog($"time error!! Symbol:{strSymbol}, TradingDay:{objData.Date}, TradingHours:{objData.Time}");
                            continue;
                        }

                        if (VolatilityTrend2LiteModule.m_bIsDebugMode)
                        {
                            WriteLog($"Symbol:{strSymbol}, Date:{objData.Date}, Time:{objData.Time}, IV:{objData.Volatility}, CallD:{objData.CallD}, PutD:{objData.PutD}, CSkewString:{objData.CSkewString}, PSkewString:{objData.PSkewString}, VolatilityString:{objData.VolatilityString}" +
                                     $", RCTR:{objData.RCTR}, RCTRString:{objData.RCTRString}, RPTR:{objData.RPTR}, RPTRString:{objData.RPTRString}, FIV:{objData.FIV}, FIVString:{objData.FIVString}, D25CStraddle:{objData.D25CStraddle}, D25CStraddleString:{objData.D25CStraddleString}" +
                                     $", D25PStraddle:{objData.D25PStraddle}, D25PStraddleString:{objData.D25PStraddleString}, D25CTV:{objData.D25CTV}, D25CTVString:{objData.D25CTVString}, D25PTV:{objData.D25PTV}, D25PTVString:{objData.D25PTVString}" +
                                     $", Straddle:{objData.Straddle}, ATV:{objData.ATV}");
                        }

                        if (objData.CSkewString != "-")
                        {
                            // Double.Parse uses the current culture. A malformed field throws, the
                            // outer catch ends the method, and nothing from the batch reaches the
                            // chart.
                            dCSkew = Double.Parse(objData.CSkewString);
                        }
                        if (objData.PSkewString != "-")
                        {
                            dPSkew = Double.Parse(objData.PSkewString);
                        }
                        if (objData.VolatilityString != "-")
                        {
                            dVolatility = Double.Parse(objData.VolatilityString);
                        }
                        if (objData.RCTRString != "-")
                        {
                            // The RCTR and RPTR fields feed the Tail chart's pair of lines.
                            dRCSkew = Double.Parse(objData.RCTRString);
                        }
                        if (objData.RPTRString != "-")
                        {
                            dRPSkew = Double.Parse(objData.RPTRString);
                        }
                        if (objData.FIVString != "-")
                        {
                            dFIV = Double.Parse(objData.FIVString);
                        }
                        if (objData.D25CStraddleString != "-")
                        {
                            dD25CStraddle = Double.Parse(objData.D25CStraddleString);
                        }
                        if (objData.D25PStraddleString != "-")
                        {
                            dD25PStraddle = Double.Parse(objData.D25PStraddleString);
                        }
                        if (objData.D25CTVString != "-")
                        {
                            dD25CTV = Double.Parse(objData.D25CTVString);
                        }
                        if (objData.D25PTVString != "-")
                        {
                            dD25PTV = Double.Parse(objData.D25PTVString);
                        }
                        if (objData.CIV25DString != "-")
                        {
                            dCIV25D = Double.Parse(objData.CIV25DString);
                        }
                        if (objData.PIV25DString != "-")
                        {
                            dPIV25D = Double.Parse(objData.PIV25DString);
                        }
                        // ATMStraddleDisplayType 0 reads the dollar fields and 1 reads the plain
                        // fields. Any other value leaves straddle and ATV as NaN. The same setting
                        // chooses 4 or 2 decimals in CreateChart.
                        if (m_objIGobalSetting.ATMStraddleDisplayType == 0)
                        {
                            if (objData.StraddleDollarString != "-")
                            {
                                dStraddle = Double.Parse(objData.StraddleDollarString);
                            }
                            if (objData.ATVDollarString != "-")
                            {
                                dATV = Double.Parse(objData.ATVDollarString);
                            }
                        }
                        else if (m_objIGobalSetting.ATMStraddleDisplayType == 1)
                        {
                            if (objData.StraddleString != "-")
                            {
                                dStraddle = Double.Parse(objData.StraddleString);
                            }
                            if (objData.ATVString != "-")
                            {
                                dATV = Double.Parse(objData.ATVString);
                            }
                        }

                        // Defaults to the IV value, so a missing IVOut field plots the same as the
                        // raw IV instead of a gap.
                        Double dIVOut = dVolatility;
                        if (objData.IVOutString != "-")
                        {
                            dIVOut = Double.Parse(objData.IVOutString);
                        }
                        else
                        {
                            WriteLog($"IVOutString is null. symbol:{strSymbol}, {i}");
                        }

                        // Items outside the trading sessions still update the carried values but
                        // add no points.
                        if (GlobalFunction.CanDraw(m_arrTradingTimeInfo, dtTemp) == true)
                        {
                            objListIV.Add(new IvLineData() { TradeingTime = dtTemp, Value = dVolatility, IvOutValue = dIVOut });
                            objListPSkew.Add(new LineData() { TradeingTime = dtTemp, Value = dPSkew });
                            objListCSkew.Add(new LineData() { TradeingTime = dtTemp, Value = dCSkew });
                            objListRCSkew.Add(new LineData() { TradeingTime = dtTemp, Value = dRCSkew });
                            objListRPSkew.Add(new LineData() { TradeingTime = dtTemp, Value = dRPSkew });
                            objListFIV.Add(new LineData() { TradeingTime = dtTemp, Value = dFIV });
                            objListD25CStraddle.Add(new LineData() { TradeingTime = dtTemp, Value = dD25CStraddle });
                            objListD25PStraddle.Add(new LineData() { TradeingTime = dtTemp, Value = dD25PStraddle });
                            objListD25CTV.Add(new LineData() { TradeingTime = dtTemp, Value = dD25CTV });
                            objListD25PTV.Add(new LineData() { TradeingTime = dtTemp, Value = dD25PTV });
                            // Both skew differences come from the same pair: put minus call for
                            // one chart, and call minus put for the other.
                            objListCPSkewDifference.Add(new LineData() { TradeingTime = dtTemp, Value = dPSkew - dCSkew });
                            objListCPSkewDifference2.Add(new LineData() { TradeingTime = dtTemp, Value = dCSkew - dPSkew });
                            objListStraddle.Add(new LineData() { TradeingTime = dtTemp, Value = dStraddle });
                            objListATV.Add(new LineData() { TradeingTime = dtTemp, Value = dATV });
                            objListCIV25D.Add(new LineData() { TradeingTime = dtTemp, Value = dCIV25D });
                            objListPIV25D.Add(new LineData() { TradeingTime = dtTemp, Value = dPIV25D });
                        }
                    }
                    else
                    {
                        WriteLog($"is null. symbol:{strSymbol}, {i}");
                    }
                }

                lock (TechnicalChart)
                {
                    switch (TechnicalChart)
                    {
                        // Each greeks-based kind takes its single list or its pair of lists.
                        // Price-based charts ignore the batch.
                        case IVChart objIVChart:
                            objIVChart.AddHistoryData(strSymbol, IntervalType.Second, objListIV, iItemCount == 0);
                            break;
                        case CPSkewChart objCPSkewChart:
                            objCPSkewChart.AddHistoryData(strSymbol, IntervalType.Second, objListCSkew, objListPSkew, iItemCount == 0);
                            break;
                        case FIVChart objFIVChart:
                            objFIVChart.AddHistoryData(strSymbol, IntervalType.Second, objListFIV, iItemCount == 0);
                            break;
                        case TailChart objVolatilitySkewChart:
                            objVolatilitySkewChart.AddHistoryData(strSymbol, IntervalType.Second, objListRCSkew, objListRPSkew, iItemCount == 0);
                            break;
                        case D25STDChart objD25STDChart:
                            objD25STDChart.AddHistoryData(strSymbol, IntervalType.Second, objListD25CStraddle, objListD25PStraddle, iItemCount == 0);
                            break;
                        case D25STDTVChart objD25STDTVChart:
                            objD25STDTVChart.AddHistoryData(strSymbol, IntervalType.Second, objListD25CTV, objListD25PTV, iItemCount == 0);
                            break;
                        case CPSkewDifferenceChart objCPSkewDifferenceChart:
                            objCPSkewDifferenceChart.AddHistoryData(strSymbol, IntervalType.Second, objListCPSkewDifference, iItemCount == 0);
                            break;
                        case CPSkewDifferenceChart2 objCPSkewDifferenceChart2:
                            objCPSkewDifferenceChart2.AddHistoryData(strSymbol, IntervalType.Second, objListCPSkewDifference2, iItemCount == 0);
                            break;
                        case ATMSTDChart objATMSTDChart:
                            objATMSTDChart.AddHistoryData(strSymbol, IntervalType.Second, objListStraddle, iItemCount == 0);
                            break;
                        case ATMSTDTVChart objATMSTDTVChart:
                            objATMSTDTVChart.AddHistoryData(strSymbol, IntervalType.Second, objListATV, iItemCount == 0);
                            break;
                        case CPIV25Chart objCPIV25Chart:
                            objCPIV25Chart.AddHistoryData(strSymbol, IntervalType.Second, objListCIV25D, objListPIV25D, iItemCount == 0);
                            break;
                    }
                }
                ProcessInsufficientData();
                UpdateLoadingBar();

                if (iEndTime == 0)
                {
                    ShowLastPoint();
                }
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Minute counterpart of OnHistoryGreeksBySec, with the same parsing and carry-over rules.
        /// Here IV comes from IVString instead of VolatilityString.
        /// </summary>
        private void OnHistoryGreeksByMin(String strSymbol, Int32 iStartTime, Int32 iEndTime, Int32 iItemCount, String strTCorePiecewiseKey)
        {
            DateTime dtTemp = default;
            try
            {
                WriteLog($"Symbol:{strSymbol}, StartTime:{iStartTime}, EndTime:{iEndTime}, ItemCount:{iItemCount}, PiecewiseKey:{strTCorePiecewiseKey}");

                if (TechnicalChart.CheckAcceptHistory(strSymbol, iEndTime, strTCorePiecewiseKey, IntervalType.Minute) == false)
                {
                    WriteLog("illegal data");
                    return;
                }
                if (iItemCount == -1)
                {
                    return;
                }
                Double dCSkew, dPSkew, dVolatility, dRCSkew, dRPSkew, dFIV,
                       dD25CStraddle, dD25PStraddle, dD25CTV, dD25PTV, dStraddle, dATV,
                       dCIV25D, dPIV25D;
                dCIV25D = dPIV25D = dStraddle = dATV = dD25PTV = dD25CTV = dD25PStraddle = dD25CStraddle = dFIV = dRPSkew = dRCSkew = dVolatility = dPSkew = dCSkew = Double.NaN;
                List<IvLineData> objListIV = new List<IvLineData>();
                List<LineData> objListCSkew = new List<LineData>();
                List<LineData> objListPSkew = new List<LineData>();
                List<LineData> objListRCSkew = new List<LineData>();
                List<LineData> objListRPSkew = new List<LineData>();
                List<LineData> objListFIV = new List<LineData>();
                List<LineData> objListD25CStraddle = new List<LineData>();
                List<LineData> objListD25PStraddle = new List<LineData>();
                List<LineData> objListD25CTV = new List<LineData>();
                List<LineData> objListD25PTV = new List<LineData>();
                List<LineData> objListCPSkewDifference = new List<LineData>();
                List<LineData> objListCPSkewDifference2 = new List<LineData>();
                List<LineData> objListStraddle = new List<LineData>();
                List<LineData> objListATV = new List<LineData>();
                List<LineData> objListCIV25D = new List<LineData>();
                List<LineData> objListPIV25D = new List<LineData>();

                for (Int32 i = 0; i < iItemCount; ++i)
                {
                    VolData objData = m_objQuoteService.GetMinGreeksData(strSymbol, iStartTime, iEndTime, i, strTCorePiecewiseKey);
                    if (objData != null)
                    {
                        if (GlobalFunction.GetLocalTime(objData.Date, objData.Time, out dtTemp) == false)
                        {
                            WriteLog($"time error!! Symbol:{strSymbol}, TradingDay:{objData.Date}, TradingHours:{objData.Time}");
                            continue;
                        }

                        if (VolatilityTrend2LiteModule.m_bIsDebugMode)
                        {
                            WriteLog($"Symbol:{strSymbol}, Date:{objData.Date}, Time:{objData.Time}, IV:{objData.IV}, CallD:{objData.CallD}, PutD:{objData.PutD}, CSkewString:{objData.CSkewString}, PSkewString:{objData.PSkewString}, IVString:{objData.IVString}" +
                                     $", RCTR:{objData.RCTR}, RCTRString:{objData.RCTRString}, RPTR:{objData.PTR}, RPTRString:{objData.RPTRString}, FIV:{objData.FIV}, FIVString:{objData.FIVString}, D25CStraddle:{objData.D25CStraddle}, D25CStraddleString:{objData.D25CStraddleString}" +
                                     $", D25PStraddle:{objData.D25PStraddle}, D25PStraddleString:{objData.D25PStraddleString}, D25CTV:{objData.D25CTV}, D25CTVString:{objData.D25CTVString}, D25PTV:{objData.D25PTV}, D25PTVString:{objData.D25PTVString}" +
                                     $", Straddle:{objData.Straddle}, ATV:{objData.ATV}");
                        }

                        if (objData.CSkewString != "-")
                        {
                            dCSkew = Double.Parse(objData.CSkewString);
                        }
                        if (objData.PSkewString != "-")
                        {
                            dPSkew = Double.Parse(objData.PSkewString);
                        }
                        if (objData.IVString != "-")
                        {
                            dVolatility = Double.Parse(objData.IVString);
                        }
                        if (objData.RCTRString != "-")
                        {
                            dRCSkew = Double.Parse(objData.RCTRString);
                        }
                        if (objData.RPTRString != "-")
                        {
                            dRPSkew = Double.Parse(objData.RPTRString);
                        }
                        if (objData.FIVString != "-")
                        {
                            dFIV = Double.Parse(objData.FIVString);
                        }
                        if (objData.D25CStraddleString != "-")
                        {
                            dD25CStraddle = Double.Parse(objData.D25CStraddleString);
                        }
                        if (objData.D25PStraddleString != "-")
                        {
                            dD25PStraddle = Double.Parse(objData.D25PStraddleString);
                        }
                        if (objData.D25CTVString != "-")
                        {
                            dD25CTV = Double.Parse(objData.D25CTVString);
                        }
                        if (objData.D25PTVString != "-")
                        {
                            dD25PTV = Double.Parse(objData.D25PTVString);
                        }
                        if (objData.CIV25DString != "-")
                        {
                            dCIV25D = Double.Parse(objData.CIV25DString);
                        }
                        if (objData.PIV25DString != "-")
                        {
                            dPIV25D = Double.Parse(objData.PIV25DString);
                        }
                        if (m_objIGobalSetting.ATMStraddleDisplayType == 0)
                        {
                            if (objData.StraddleDollarString != "-")
                            {
                                dStraddle = Double.Parse(objData.StraddleDollarString);
                            }
                            if (objData.ATVDollarString != "-")
                            {
                                dATV = Double.Parse(objData.ATVDollarString);
                            }
                        }
                        else if (m_objIGobalSetting.ATMStraddleDisplayType == 1)
                        {
                            if (objData.StraddleString != "-")
                            {
                                dStraddle = Double.Parse(objData.StraddleString);
                            }
                            if (objData.ATVString != "-")
                            {
                                dATV = Double.Parse(objData.ATVString);
                            }
                        }

                        Double dIVOut = dVolatility;
                        if (objData.IVOutString != "-")
                        {
                            dIVOut = Double.Parse(objData.IVOutString);
                        }
                        else
                        {
                            WriteLog($"IVOutString is null. symbol:{strSymbol}, {i}");
                        }

                        if (GlobalFunction.CanDraw(m_arrTradingTimeInfo, dtTemp) == true)
                        {
                            objListIV.Add(new IvLineData() { TradeingTime = dtTemp, Value = dVolatility, IvOutValue = dIVOut });
                            objListPSkew.Add(new LineData() { TradeingTime = dtTemp, Value = dPSkew });
                            objListCSkew.Add(new LineData() { TradeingTime = dtTemp, Value = dCSkew });
                            objListRCSkew.Add(new LineData() { TradeingTime = dtTemp, Value = dRCSkew });
                            objListRPSkew.Add(new LineData() { TradeingTime = dtTemp, Value = dRPSkew });
                            objListFIV.Add(new LineData() { TradeingTime = dtTemp, Value = dFIV });
                            objListD25CStraddle.Add(new LineData() { TradeingTime = dtTemp, Value = dD25CStraddle });
                            objListD25PStraddle.Add(new LineData() { TradeingTime = dtTemp, Value = dD25PStraddle });
                            objListD25CTV.Add(new LineData() { TradeingTime = dtTemp, Value = dD25CTV });
                            objListD25PTV.Add(new LineData() { TradeingTime = dtTemp, Value = dD25PTV });
                            objListCPSkewDifference.Add(new LineData() { TradeingTime = dtTemp, Value = dPSkew - dCSkew });
                            objListCPSkewDifference2.Add(new LineData() { TradeingTime = dtTemp, Value = dCSkew - dPSkew });
                            objListStraddle.Add(new LineData() { TradeingTime = dtTemp, Value = dStraddle });
                            objListATV.Add(new LineData() { TradeingTime = dtTemp, Value = dATV });
                            objListCIV25D.Add(new LineData() { TradeingTime = dtTemp, Value = dCIV25D });
                            objListPIV25D.Add(new LineData() { TradeingTime = dtTemp, Value = dPIV25D });
                        }
                    }
                    else
                    {
                        WriteLog($"is null. symbol:{strSymbol}, {i}");
                    }
                }

                lock (TechnicalChart)
                {
                    switch (TechnicalChart)
                    {
                        case IVChart objIVChart:
                            objIVChart.AddHistoryData(strSymbol, IntervalType.Minute, objListIV, iItemCount == 0);
                            break;
                        case CPSkewChart objCPSkewChart:
                            objCPSkewChart.AddHistoryData(strSymbol, IntervalType.Minute, objListCSkew, objListPSkew, iItemCount == 0);
                            break;
                        case FIVChart objFIVChart:
                            objFIVChart.AddHistoryData(strSymbol, IntervalType.Minute, objListFIV, iItemCount == 0);
                            break;
                        case TailChart objVolatilitySkewChart:
                            objVolatilitySkewChart.AddHistoryData(strSymbol, IntervalType.Minute, objListRCSkew, objListRPSkew, iItemCount == 0);
                            break;
                        case D25STDChart objD25STDChart:
                            objD25STDChart.AddHistoryData(strSymbol, IntervalType.Minute, objListD25CStraddle, objListD25PStraddle, iItemCount == 0);
                            break;
                        case D25STDTVChart objD25STDTVChart:
                            objD25STDTVChart.AddHistoryData(strSymbol, IntervalType.Minute, objListD25CTV, objListD25PTV, iItemCount == 0);
                            break;
                        case CPSkewDifferenceChart objCPSkewDifferenceChart:
                            objCPSkewDifferenceChart.AddHistoryData(strSymbol, IntervalType.Minute, objListCPSkewDifference, iItemCount == 0);
                            break;
                        case CPSkewDifferenceChart2 objCPSkewDifferenceChart2:
                            objCPSkewDifferenceChart2.AddHistoryData(strSymbol, IntervalType.Minute, objListCPSkewDifference2, iItemCount == 0);
                            break;
                        case ATMSTDChart objATMSTDChart:
                            objATMSTDChart.AddHistoryData(strSymbol, IntervalType.Minute, objListStraddle, iItemCount == 0);
                            break;
                        case ATMSTDTVChart objATMSTDTVChart:
                            objATMSTDTVChart.AddHistoryData(strSymbol, IntervalType.Minute, objListATV, iItemCount == 0);
                            break;
                        case CPIV25Chart objCPIV25Chart:
                            objCPIV25Chart.AddHistoryData(strSymbol, IntervalType.Minute, objListCIV25D, objListPIV25D, iItemCount == 0);
                            break;
                    }
                }
                ProcessInsufficientData();
                UpdateLoadingBar();

                if (iEndTime == 0)
                {
                    ShowLastPoint();
                }
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Runs on the quote service's callback thread. It only filters, copies and queues.
        /// </summary>
        private void OnGreeksData(String strSymbol, GreeksData objData)
        {
            try
            {
                // Only updates of type "Volatility" are queued. Each one is copied field by field
                // so the consumer works on its own object.
                if (objData.GreeksType == "Volatility")
                {
                    GreeksData objTemp = new GreeksData(objData.Symbol);
                    objTemp.Symbol = objData.Symbol;
                    objTemp.TradingDay = objData.TradingDay;
                    objTemp.TradingHours = objData.TradingHours;
                    objTemp.Volatility = objData.Volatility;
                    objTemp.CallD = objData.CallD;
                    objTemp.PutD = objData.PutD;
                    objTemp.VolatilityString = objData.VolatilityString;
                    objTemp.CSkewString = objData.CSkewString;
                    objTemp.PSkewString = objData.PSkewString;
                    objTemp.RCTRString = objData.RCTRString;
                    objTemp.RPTRString = objData.RPTRString;
                    objTemp.FIVString = objData.FIVString;
                    objTemp.D25CStraddleString = objData.D25CStraddleString;
                    objTemp.D25PStraddleString = objData.D25PStraddleString;
                    objTemp.D25CTVString = objData.D25CTVString;
                    objTemp.D25PTVString = objData.D25PTVString;
                    objTemp.StraddleDollarString = objData.StraddleDollarString;
                    objTemp.StraddleString = objData.StraddleString;
                    objTemp.ATVDollarString = objData.ATVDollarString;
                    objTemp.ATVString = objData.ATVString;
                    objTemp.CSkew_Percentile = objData.CSkew_Percentile;
                    objTemp.PSkew_Percentile = objData.PSkew_Percentile;
                    objTemp.IV_Percentile = objData.IV_Percentile;
                    objTemp.Spread_Percentile = objData.Spread_Percentile;
                    lock (m_quGreeksData)
                    {
                        m_quGreeksData.Enqueue(objTemp);
                    }
                }
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Drains live greeks updates into the greeks-based charts, one update per pass, until
        /// Dispose.
        /// </summary>
        private void ProcessGreeksData()
        {
            DateTime dtTemp = default;
            while (true)
            {
                try
                {
                    SpinWait.SpinUntil(() => m_quGreeksData.Count != 0 || m_bIsDisposed);
                    if (m_bIsDisposed)
                    {
                        break;
                    }

                    GreeksData objTempData = null;
                    String strTempSymbol = "";
                    Double dCSkew, dPSkew, dVolatility, dRCSkew, dRPSkew, dFIV,
                        dD25CStraddle, dD25PStraddle, dD25CTV, dD25PTV, dStraddle, dATV,
                        dCIV25D, dPIV25D;
                    // Unlike the history handlers, live values are reset to NaN for every dequeued
                    // item, so "-" always yields a gap.
                    dCIV25D = dPIV25D = dStraddle = dATV = dD25PTV = dD25CTV = dD25PStraddle = dD25CStraddle = dFIV = dRPSkew = dRCSkew = dVolatility = dPSkew = dCSkew = Double.NaN;
                    Int32 iMaxSeriesCount;
                    Int32 iMaxSeriesCountBak;
                    lock (m_quGreeksData)
                    {
                        objTempData = m_quGreeksData.Dequeue();
                    }
                    strTempSymbol = objTempData.Symbol;

                    // Updates for symbols with no line in the chart are dropped.
                    if (TechnicalChart.CheckAcceptSymbol(strTempSymbol))
                    {
                        if (GlobalFunction.GetLocalTime(objTempData.TradingDay, objTempData.TradingHours, out dtTemp) == false)
                        {
                            WriteLog($"time error!! Symbol:{strTempSymbol}, TradingDay:{objTempData.TradingDay}, TradingHours:{objTempData.TradingHours}");
                            continue;
                        }

                        if (VolatilityTrend2LiteModule.m_bIsDebugMode)
                        {
                            WriteLog($"Symbol:{strTempSymbol}, Date:{objTempData.TradingDay}, Time:{objTempData.TradingHours}, Volatility:{objTempData.Volatility}, CallD:{objTempData.CallD}, PutD:{objTempData.PutD}, VolatilityString:{objTempData.VolatilityString}, CSkewString:{objTempData.CSkewString}, PSkewString:{objTempData.PSkewString}" +
                                     $", RCTRString:{objTempData.RCTRString}, RPTRString:{objTempData.RPTRString}, FIVString:{objTempData.FIVString}" +
                                     $", D25CStraddleString:{objTempData.D25CStraddleString}, D25PStraddleString:{objTempData.D25PStraddleString}, D25CTVString:{objTempData.D25CTVString}, D25PTVString:{objTempData.D25PTVString}" +
                                     $", Straddle:{objTempData.StraddleDollarString}, ATV:{objTempData.ATVDollarString}");
                        }

                        if (objTempData.VolatilityString != "-")
                        {
                            dVolatility = Double.Parse(objTempData.VolatilityString);
                        }
                        if (objTempData.CSkewString != "-")
                        {
                            dCSkew = Double.Parse(objTempData.CSkewString);
                        }
                        if (objTempData.PSkewString != "-")
                        {
                            dPSkew = Double.Parse(objTempData.PSkewString);
                        }
                        if (objTempData.RCTRString != "-")
                        {
                            dRCSkew = Double.Parse(objTempData.RCTRString);
                        }
                        if (objTempData.RPTRString != "-")
                        {
                            dRPSkew = Double.Parse(objTempData.RPTRString);
                        }
                        if (objTempData.FIVString != "-")
                        {
                            dFIV = Double.Parse(objTempData.FIVString);
                        }
                        if (objTempData.D25CStraddleString != "-")
                        {
                            dD25CStraddle = Double.Parse(objTempData.D25CStraddleString);
                        }
                        if (objTempData.D25PStraddleString != "-")
                        {
                            dD25PStraddle = Double.Parse(objTempData.D25PStraddleString);
                        }
                        if (objTempData.D25CTVString != "-")
                        {
                            dD25CTV = Double.Parse(objTempData.D25CTVString);
                        }
                        if (objTempData.D25PTVString != "-")
                        {
                            dD25PTV = Double.Parse(objTempData.D25PTVString);
                        }
                        if (objTempData.CIV25DString != "-")
                        {
                            dCIV25D = Double.Parse(objTempData.CIV25DString);
                        }
                        if (objTempData.PIV25DString != "-")
                        {
                            dPIV25D = Double.Parse(objTempData.PIV25DString);
                        }
                        if (m_objIGobalSetting.ATMStraddleDisplayType == 0)
                        {
                            if (objTempData.StraddleDollarString != "-")
                            {
                                dStraddle = Double.Parse(objTempData.StraddleDollarString);
                            }
                            if (objTempData.ATVDollarString != "-")
                            {
                                dATV = Double.Parse(objTempData.ATVDollarString);
                            }
                        }
                        else if (m_objIGobalSetting.ATMStraddleDisplayType == 1)
                        {
                            if (objTempData.StraddleString != "-")
                            {
                                dStraddle = Double.Parse(objTempData.StraddleString);
                            }
                            if (objTempData.ATVString != "-")
                            {
                                dATV = Double.Parse(objTempData.ATVString);
                            }
                        }
                        if (TechnicalChart.IsFirstSubSymbol(strTempSymbol))
                        {
                            UpdateNextBarTime(dtTemp, false);
                        }

                        if (GlobalFunction.CanDraw(m_arrTradingTimeInfo, dtTemp) == true)
                        {
                            iMaxSeriesCountBak = TechnicalChart.GetMaxSeriesCount();
                            lock (TechnicalChart)
                            {
                                // Each kind gets its own value or pair. The skew differences are
                                // computed here in the same two directions as in the history
                                // handlers.
                                switch (TechnicalChart)
                                {
                                    case IVChart objIVChart:
                                        objIVChart.AddRealtimeData(strTempSymbol, dtTemp, dVolatility);
                                        break;
                                    case CPSkewChart objCPSkewChart:
                                        objCPSkewChart.AddRealtimeData(strTempSymbol, dtTemp, dCSkew, dPSkew);
                                        break;
                                    case FIVChart objFIVChart:
                                        objFIVChart.AddRealtimeData(strTempSymbol, dtTemp, dFIV);
                                        break;
                                    case TailChart objTailChart:
                                        objTailChart.AddRealtimeData(strTempSymbol, dtTemp, dRCSkew, dRPSkew);
                                        break;
                                    case D25STDChart objD25STDChart:
                                        objD25STDChart.AddRealtimeData(strTempSymbol, dtTemp, dD25CStraddle, dD25PStraddle);
                                        break;
                                    case D25STDTVChart objD25STDTVChart:
                                        objD25STDTVChart.AddRealtimeData(strTempSymbol, dtTemp, dD25CTV, dD25PTV);
                                        break;
                                    case CPSkewDifferenceChart objCPSkewDifferenceChart:
                                        objCPSkewDifferenceChart.AddRealtimeData(strTempSymbol, dtTemp, dPSkew - dCSkew);
                                        break;
                                    case CPSkewDifferenceChart2 objCPSkewDifferenceChart2:
                                        objCPSkewDifferenceChart2.AddRealtimeData(strTempSymbol, dtTemp, dCSkew - dPSkew);
                                        break;
                                    case ATMSTDChart objATMSTDChart:
                                        objATMSTDChart.AddRealtimeData(strTempSymbol, dtTemp, dStraddle);
                                        break;
                                    case ATMSTDTVChart objATMSTDTVChart:
                                        objATMSTDTVChart.AddRealtimeData(strTempSymbol, dtTemp, dATV);
                                        break;
                                    case CPIV25Chart objCPIV25Chart:
                                        objCPIV25Chart.AddRealtimeData(strTempSymbol, dtTemp, dCIV25D, dPIV25D);
                                        break;
                                }
                            }
                            iMaxSeriesCount = TechnicalChart.GetMaxSeriesCount();
                            AutoMoveVisibleRange(iMaxSeriesCount, iMaxSeriesCountBak);
                        }
                    }
                }
                catch (Exception ex) { WriteLog($"{ex}", true); }
            }
        }

        /// <summary>
        /// Applies Interval and IntervalType to the chart while keeping the user's window on the
        /// same times. It captures the bar times, rebuilds the bars with SetDisplayInterval, and
        /// maps the old edges to new indices by binary search. When mapping fails, it falls back to
        /// the latest bars.
        /// </summary>
        private void UpdateChartInterval()
        {
            try
            {
                WriteLog($"Interval:{Interval}, IntervalType:{IntervalType}");

                if (m_objIGobalSetting.QuoteType == QuoteTypeEnum.Quote)
                {
                    // The 30-day option is available only for minute intervals.
                    IsShowThirtyDay = IntervalType == IntervalType.Minute;
                }

                // With no sessions nothing is regrouped.
                if (m_arrTradingTimeInfo.Count != 0)
                {
                    Int32 iStart, iEnd;
                    // The current window, read before the bars change.
                    var range = VisibleRange;
                    iStart = iEnd = 0;
                    // The time list has to be captured before SetDisplayInterval rebuilds the
                    // bars. Otherwise the old window could no longer be mapped to times.
                    var arrMaxTimeBak = TechnicalChart.GetMaxLineTimes();
                    TechnicalChart.SetDisplayInterval(Interval, IntervalType);
                    var arrMaxTimeNew = TechnicalChart.GetMaxLineTimes();
                    // With no old time list there is nothing to map, although the new interval has
                    // already been applied.
                    if (arrMaxTimeBak == null)
                    {
                        WriteLog($"Invaild MaxTimeBakCount:{arrMaxTimeBak?.Count}, MaxTimeNew:{arrMaxTimeNew?.Count}");
                        return;
                    }

                    // The bar that was at the left edge before the interval change is looked up by
                    // its time in the rebuilt time list. The search keeps the first new index
                    // whose time is at or after that time. For example, with old left-edge time
                    // 10:05 and new 5-minute bars at 10:00, 10:05, 10:10, it lands on index 1.
                    if (range.Min < arrMaxTimeBak.Count)
                    {
                        var min = 0;
                        var max = arrMaxTimeNew.Count - 1;
                        var mid = -1;

                        // The search reads by ElementAt on each probe and relies on the new time
                        // list being in ascending order.
                        DateTime target = arrMaxTimeBak.ElementAt(range.Min);
                        while (min <= max)
                        {
                            mid = (min + max) / 2;
                            if (arrMaxTimeNew.ElementAt(mid) >= target)
                            {
                                iStart = mid;
                                max = mid - 1;
                                if (arrMaxTimeNew.ElementAt(mid) == target) break;
                            }
                            else if (arrMaxTimeNew.ElementAt(mid) < target)
                            {
                                min = mid + 1;
                            }
                        }
                    }

                    // The right edge uses the mirror search: the last new index whose time is at
                    // or before the old right-edge time. When the old right edge lay past the
                    // data, it is set to the new count plus 20% of the span instead.
                    if (range.Max < arrMaxTimeBak.Count)
                    {
                        var min = 0;
                        var max = arrMaxTimeNew.Count - 1;
                        var mid = -1;
                        DateTime target = arrMaxTimeBak.ElementAt(range.Max);
                        while (min <= max)
                        {
                            mid = (min + max) / 2;
                            if (arrMaxTimeNew.ElementAt(mid) <= target)
                            {
                                iEnd = mid;
                                min = mid + 1;
                                if (arrMaxTimeNew.ElementAt(mid) == target) break;
                            }
                            else if (arrMaxTimeNew.ElementAt(mid) > target)
                            {
                                max = mid - 1;
                            }
                        }
                    }
                    else
                    {
                        // For example, a new count of 200 with iStart 150 gives a 50-bar span and
                        // iEnd 210.
                        iEnd = arrMaxTimeNew.Count;
                        Int32 iRange = (iEnd - iStart);
                        iEnd = iEnd + Convert.ToInt32(iRange * 0.20);
                    }

                    // A zero start or end means no position could be matched, and this also
                    // includes a match at index 0. In either case the view jumps to the latest
                    // bars instead of keeping the old window.
                    if (iStart == 0 || iEnd == 0)
                    {
                        WriteLog($"show to last point");
                        ShowLastPoint();
                        return;
                    }

                    WriteLog($"MaxTimeBakCount:{arrMaxTimeBak.Count}, MaxTimeNew:{arrMaxTimeNew.Count}, iStart:{iStart}, iEnd:{iEnd}");
                    // Goes through the VisibleRange setter, so the minimum width and right-side
                    // limit still apply.
                    UpdateVisibleRange(iStart, iEnd);
                }
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Clears the mouse-down flag so OnVisibleRange does not treat this as a drag and reset the
        /// time amount. It then re-applies the current range, which AdjustSciChartVisibleRange
        /// replaces with the time amount's window.
        /// </summary>
        private void OnTimeAmount()
        {
            m_bIsMouseDown = false;
            UpdateVisibleRange(m_objModel.VisibleRange.Min, m_objModel.VisibleRange.Max);
        }

        /// <summary>
        /// Pointer leaves and moves are forwarded to the chart unchanged.
        /// </summary>
        public void OnChartMouseLeave()
        {
            TechnicalChart.OnChartMouseLeave();
        }

        private void OnChartMouseMove()
        {
            TechnicalChart.OnChartMouseMove();
        }

        /// <summary>
        /// Marks a drag in progress, so OnVisibleRange treats range changes as user-driven.
        /// </summary>
        public void OnChartMouseDown()
        {
            m_bIsMouseDown = true;
        }

        /// <summary>
        /// At the end of a drag the insufficient-data marks follow the new window, and a finished
        /// load unlocks the screen.
        /// </summary>
        public void OnChartMouseUp()
        {
            m_bIsMouseDown = false;
            ProcessInsufficientData();
            UpdateLoadingBar();
        }

        /// <summary>
        /// Same role as the mouse-down flag, for the time the chart is scrolling.
        /// </summary>
        public void OnChartScrolling()
        {
            m_bIsMouseScrolling = true;
        }

        /// <summary>
        /// Mirrors OnChartMouseUp for the end of a scroll.
        /// </summary>
        public void OnChartScrolled()
        {
            m_bIsMouseScrolling = false;
            ProcessInsufficientData();
            UpdateLoadingBar();
        }

        /// <summary>
        /// Any parameter text other than true or false, in any letter case, makes Boolean.Parse
        /// throw. The error is logged before the screen is locked.
        /// </summary>
        private void OnRefreshChartData(String strParam)
        {
            try
            {
                Boolean bIsReload = Boolean.Parse(strParam);
                WriteLog($"IsReload:{bIsReload}");

                IsLockScreen = true;
                if (bIsReload)
                {
                    // A reload also drops the chart's cached history before the refresh request is
                    // published.
                    TechnicalChart.RemoveHistoryCache();
                }

                m_objRefreshChartDataEventPlatform.Publish();
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Asks for an .xlsx path and widens the span so the chart loads the most history. A worker
        /// thread waits until loading ends, restores the user's span and window, then writes the
        /// chart's source data for the current interval type.
        /// </summary>
        private void OnExportData()
        {
            try
            {
                Microsoft.Win32.SaveFileDialog objDialog = new Microsoft.Win32.SaveFileDialog();
                objDialog.FileName = m_objLanguageSupport.GetString("VolatilityTrend2Lite.AppName");
                objDialog.Filter = "Excel(*.xlsx)|*.xlsx";
                if (objDialog.ShowDialog() == true)
                {
                    ExcelHelper objExcel = new ExcelHelper();
                    // Backed up before the span is widened, so the user's view can be put back.
                    TimeAmount TimeAmountBak = TimeAmount;
                    IndexRange VisibleRangeBak = VisibleRange;

                    WriteLog();
                    switch (IntervalType)
                    {
                        case IntervalType.Second:
                            // Before exporting, the widest span is chosen (5 days for seconds, 30
                            // for minutes) so that the chart loads that much history. The user's
                            // span and window are restored once loading ends.
                            TimeAmount = TimeAmount.FiveDays;
                            break;
                        case IntervalType.Minute:
                            TimeAmount = TimeAmount.ThirtyDays;
                            break;
                    }
                    IsExporting = true;
                    // Waiting happens off the UI thread. IsExporting is cleared even if the export
                    // throws.
                    Task.Run(() =>
                    {
                        try
                        {
                            WriteLog("waiting for restore complete");
                            // If the chart is not loading at this point, the wait ends at once.
                            SpinWait.SpinUntil(() => !TechnicalChart.IsLoading);
                            WriteLog("restore complete");

                            TimeAmount = TimeAmountBak;
                            // Restored through UpdateVisibleRange, which marshals to the UI
                            // thread.
                            UpdateVisibleRange(VisibleRangeBak.Min, VisibleRangeBak.Max);
                            String strName = "";
                            // These four charts have two series per month, and they get an empty
                            // sheet name.
                            if (TechnicalChart.ChartType == Chart.CPSkew ||
                                TechnicalChart.ChartType == Chart.Tail ||
                                TechnicalChart.ChartType == Chart.D25STD ||
                                TechnicalChart.ChartType == Chart.D25STDTV)
                            {
                                strName = $"";
                            }
                            else
                            {
                                strName = $"{TechnicalChart.ChartType}";
                            }
                            // The workbook receives the source data for the current interval type.
                            objExcel.Export(objDialog.FileName, strName, TechnicalChart.GetSourceData(IntervalType));
                            IsExporting = false;
                        }
                        catch (Exception ex) { WriteLog($"{ex}", true); IsExporting = false; }
                    });
                }
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Routes every range request. Under a fixed time amount, a user drag or scroll cancels the
        /// amount instead; every other request goes to AdjustSciChartVisibleRange.
        /// </summary>
        private void OnVisibleRange(Int32 iMin, Int32 iMax)
        {
            if (TimeAmount != TimeAmount.None)
            {
                // Dragging or scrolling while a fixed time amount is active switches back to All
                // and discards this range change. The change to TimeAmount then re-applies the
                // current range.
                if (m_bIsMouseDown || m_bIsMouseScrolling)
                {
                    TimeAmount = TimeAmount.None;
                    return;
                }
            }

            AdjustSciChartVisibleRange(iMin, iMax);
        }

        /// <summary>
        /// Flips the flag named by the command parameter. Unknown names are ignored.
        /// </summary>
        private void OnGraphPropertyChanged(String strName)
        {
            switch (strName)
            {
                case nameof(ChartVerticalLineVisible):
                    ChartVerticalLineVisible = !ChartVerticalLineVisible;
                    break;
                case nameof(ChartHorizontalLineVisible):
                    ChartHorizontalLineVisible = !ChartHorizontalLineVisible;
                    break;
                case nameof(ChartCrossLineVisible):
                    ChartCrossLineVisible = !ChartCrossLineVisible;
                    break;
            }
        }

        /// <summary>
        /// Clearing the time amount first keeps AdjustSciChartVisibleRange from replacing the jump
        /// window with the fixed span.
        /// </summary>
        private void OnGoToLastPoint()
        {
            try
            {
                WriteLog();
                TimeAmount = TimeAmount.None;
                ShowLastPoint();
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        private void ShowLastPoint()
        {
            try
            {
                Int32 iMaxSeriesCount = TechnicalChart.GetMaxSeriesCount();
                // A jump to the latest data shows the last 600 bars for second intervals or 240
                // otherwise, plus 20% blank space on the right. For example, with 1000 minute bars
                // the range becomes 760..1048.
                Int32 iStepCount = IntervalType == IntervalType.Second ? 600 : 240;
                Int32 iMin = iMaxSeriesCount - iStepCount;
                if (iMin < 0)
                {
                    iMin = 0;
                }
                // IsFixedDays is always false here, so LowerBoundVisibleMin never takes part.
                if (IsFixedDays)
                {
                    iMin = LowerBoundVisibleMin;
                }
                Int32 iRange = iMaxSeriesCount - iMin;
                Int32 iMax = iMaxSeriesCount + Convert.ToInt32(iRange * 0.20);

                WriteLog($"min:{iMin}, max:{iMax}, c:{iMaxSeriesCount}");
                UpdateVisibleRange(iMin, iMax);
                // Recomputes the insufficient-data marks for the new left edge.
                ProcessInsufficientData();
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Every programmatic range change goes through the VisibleRange setter on the UI thread
        /// and blocks the caller until the range has been adjusted.
        /// </summary>
        private void UpdateVisibleRange(Int32 iStart, Int32 iEnd)
        {
            Application.Current.Dispatcher.Invoke(() => { VisibleRange = new IndexRange(iStart, iEnd); });
        }

        private void OnModeChanged()
        {
            try
            {
                var setMode = Mode;
                if (TechnicalChart is CPSkewChart ||
                    TechnicalChart is CPSkewDifferenceChart ||
                    TechnicalChart is CPSkewDifferenceChart2 ||
                    TechnicalChart is CPSkewPercentileChart)
                {
                    // Skew charts have no percentage view, so Percentage falls back to None for them.
                    // Mode itself still holds Percentage.
                    if (setMode == ChartMode.Percentage)
                    {
                        setMode = ChartMode.None;
                    }
                }
                // The chart gets the mode after any substitution, and then the lines are redrawn
                // for the current window.
                TechnicalChart.SetMode(setMode);

                UpdateLine();
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// 根據current visible rangeVisibility, 更新Sci Chart
        /// </summary>
        private void UpdateLine()
        {
            // None mode draws only annotations. Other modes recompute lines for the current window
            // on the UI thread, under the chart lock that the data handlers also take.
            if (Mode == ChartMode.None)
            {
                UpdateAnnotations();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() => 
                {
                    try
                    {
                        lock (TechnicalChart)
                        {
                            TechnicalChart.UpdateLine(m_objModel.VisibleRange.Min, m_objModel.VisibleRange.Max, false);
                        }
                    }
                    catch (Exception ex) { WriteLog($"{ex}", true); }
                });
                
            }
        }

        /// <summary>
        /// Applies an interval picked at run time. It is ignored while the screen is locked or when
        /// neither value changed.
        /// </summary>
        public void OnIntervalChanged(Int32 iInterval, IntervalType enumIntervalType)
        {
            // it's for runtime data update on interval changed
            if (IsLockScreen)
                return;

            if (m_objModel.Interval == iInterval && m_objModel.IntervalType == enumIntervalType)
                return;

            // Stays locked until UpdateLoadingBar sees loading finished.
            IsLockScreen = true;
            // The model is written directly so the property setters' countdown refresh is not
            // triggered here.
            m_objModel.Interval = iInterval;
            // A change of interval type needs fresh history, so the month list is republished and
            // every line is rebuilt. A change of length only regroups the existing bars.
            if (m_objModel.IntervalType != enumIntervalType && m_arrMonthBak != null)
            {
                m_objModel.IntervalType = enumIntervalType;

                if (m_objCC_Chart != null)
                {
                    UpdateCC_ChartLine(enumIntervalType, Interval);
                }
                WriteLog();
                // CC and percentile lines read the new type from the model when OnMonthUpdated
                // recreates them.
                m_objSelectionChangedEventPlatform.Publish(m_arrMonthBak);
            }
            else
            {
                if (m_objCC_Chart != null)
                {
                    UpdateCC_ChartLine(enumIntervalType, Interval);
                }
                UpdateChartInterval();
            }

            UpdateAnnotations();
            ProcessInsufficientData();
            UpdateLoadingBar();
        }

        /// <summary>
        /// Attached to IVChart.OnParamChanged in CreateChart, so it takes that event's flag and
        /// ignores it.
        /// </summary>
        private void ProcessInsufficientData(Boolean e = false)
        {
            try
            {
                Int32 iStart;
                // A negative left edge is treated as 0. CC charts are flagged to the chart
                // separately.
                iStart = Convert.ToInt32(m_objModel.VisibleRange.Min);
                iStart = iStart < 0 ? 0 : iStart;
                TechnicalChart.ProcessInsufficientData(iStart, TechnicalChart is CC_Chart);
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Switches the colour group, recolours the chart, checks only the clicked entry, stores
        /// the theme and writes it to the user setting file.
        /// </summary>
        private void OnThemeColorMenuClicked(ThemeColorMenuViewModel objViewModel)
        {
            try
            {
                // Every theme other than Dark uses the light group.
                if (objViewModel.ThemeColorType == ThemeColor.Dark)
                {
                    m_objColorManager.SetGroup(DARK_THEME_GROUP);
                }
                else
                {
                    m_objColorManager.SetGroup(LIGHT_THEME_GROUP);
                }

                TechnicalChart?.ResetColor();

                ClearThemeColorMenuItemChecked();
                objViewModel.IsChecked = true;
                ThemeColor = objViewModel.ThemeColorType;
                // The chosen theme is also written to the user settings file under
                // "VolatilityTrend2", separate from the widget's JSON.
                TCoreAPI.Util.WriteString("VolatilityTrend2",
                                          "ThemeColorType",
                                          objViewModel.ThemeColorType.ToString(),
                                          GlobalDefine.USER_SETTING_PATH);
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Each entry is null-checked, but the collection itself must already exist.
        /// </summary>
        private void ClearThemeColorMenuItemChecked()
        {
            for (Int32 i = 0; i < ThemeColorMenu.Count; ++i)
            {
                ThemeColorMenuViewModel objViewModel = ThemeColorMenu[i];
                if (objViewModel != null)
                {
                    objViewModel.IsChecked = false;
                }
            }
        }

        private void OnOpenChartSetting()
        {
            try
            {
                ChartSettingView settingView = new ChartSettingView();
                // The dialog edits a deep copy, so cancelling leaves the current settings
                // untouched.
                ChartSettingViewModel vmBak = m_objChartSetting.DeepClone();
                settingView.DataContext = vmBak;
                if (settingView.ShowDialog() == true)
                {
                    // The refresh is published only when trading times or the IV-out filter
                    // changed. Other edits in the dialog take effect without reloading data.
                    Boolean isSettingChanged = !m_objChartSetting.TradingTimes.SequenceEqual(vmBak.TradingTimes) ||
                                               m_objChartSetting.FilterIVOut != vmBak.FilterIVOut;
                    // The IV chart gets the new filter right away, whether or not a refresh
                    // follows.
                    if (TechnicalChart is IVChart)
                    {
                        (TechnicalChart as IVChart).FilterIVOut = vmBak.FilterIVOut;
                    }
                    // The edited copy becomes the live setting object, so later session reads and
                    // saves use it.
                    m_objChartSetting = vmBak;
                    if (isSettingChanged)
                    {
                        WriteLog("chart setting changed");
                        m_objRefreshChartDataEventPlatform.Publish();
                    }
                }
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Fits the chart to its times when it has a time list, then redraws lines and annotations.
        /// </summary>
        private void FitChartTime()
        {
            try
            {
                var arrTimes = TechnicalChart.GetMaxLineTimes();
                // The chart is fitted only when it has a time list.
                if (arrTimes != null)
                {
                    TechnicalChart.FitChartTime(arrTimes);
                }

                UpdateLine();
                UpdateAnnotations();
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Prefixes each line with the variety code, instance key, class name and calling method,
        /// which CallerMemberName fills in. For example, a call from Initial with code ABC and key
        /// 5 logs "[ABC-5][VolatilityTrend2LiteViewModel]Initial() " followed by the message.
        /// </summary>
        private void WriteLog(String strMsg = "", Boolean bIsException = false, [CallerMemberName] String strCallerName = "")
        {
            VolatilityTrend2LiteModule.WriteLog($"[{m_strVarietyNameCode}-{m_iUniKey}][VolatilityTrend2LiteViewModel]{strCallerName}() {strMsg}", bIsException);
        }

        private void UpdateAnnotations()
        {
            try
            {
                // CC charts skip chart annotations and only get the countdown.
                if (!ReferenceEquals(TechnicalChart, m_objCC_Chart))
                {
                    TechnicalChart?.UpdateAnnotations();
                }
                // The countdown is refreshed for every chart kind.
                UpdateCountDownAnnotations();
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Sends the current countdown window to the chart, or empty times to clear it.
        /// </summary>
        private void UpdateCountDownAnnotations()
        {
            try
            {
                // Nothing is drawn before the first tick has set a start time.
                if (NextBarTimeFrom == default)
                {
                    return;
                }
                if (TechnicalChart == null)
                {
                    return;
                }
                // No countdown is drawn when the start has passed the end, when bars are one
                // second long, or when the current time is outside the trading sessions. Empty
                // DateTimes tell the chart to clear it.
                if (NextBarTimeFrom > NextBarTimeTo || (IntervalType == IntervalType.Second && Interval == 1) || !GlobalFunction.CanDraw(m_arrTradingTimeInfo, DateTime.Now))
                {
                    TechnicalChart.UpdateCountDownAnnotations(new DateTime(), new DateTime());
                }
                else
                {
                    TechnicalChart.UpdateCountDownAnnotations(NextBarTimeFrom, NextBarTimeTo);
                }
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Runs on the dispatcher once a second.
        /// </summary>
        private void NextBarCountDownTimer_Tick(object sender, EventArgs e)
        {
            if (NextBarTimeFrom != default)
            {
                // Between ticks the countdown start advances by the timer period (one second), so
                // the displayed remainder shrinks without new data.
                NextBarTimeFrom = NextBarTimeFrom.AddSeconds(m_nextBarCountDownTimer.Interval.TotalSeconds);
                // Outside the sessions both times are reset, and later ticks do nothing until
                // UpdateNextBarTime sets a start again.
                if (!GlobalFunction.CanDraw(m_arrTradingTimeInfo, DateTime.Now))
                {
                    NextBarTimeFrom = new DateTime();
                    NextBarTimeTo = new DateTime();
                }
                UpdateCountDownAnnotations();
            }
        }

        /// <summary>
        /// Recomputes the countdown window from a tick time. The consumer threads call it for ticks
        /// of a chart's first sub-symbol, and the interval setters call it forced with the last
        /// tick time.
        /// </summary>
        private void UpdateNextBarTime(DateTime daTime, Boolean forceUpdate)
        {
            if (daTime == default)
            {
                return;
            }

            // Ticks with the same time as the last one do nothing unless forced. A change of
            // interval or interval type forces a recalculation from the last tick time.
            if (m_latestBarTime == daTime && !forceUpdate)
            {
                return;
            }
            m_latestBarTime = daTime;

            // A zero interval is treated as 1 so the rounding and AddMinutes below stay
            // meaningful.
            var i = Interval == 0 ? 1 : Interval;
            // Rounds the tick time to its bar at the current interval.
            var dt = GlobalFunction.AdjustPeriodTime(daTime, IntervalType, i);

            if (IntervalType == IntervalType.Minute)
            {
                NextBarTimeFrom = dt;
                // For minute bars the countdown start is the bar's rounded time plus the minutes
                // and seconds already elapsed inside the bar. The end is one full interval after
                // the rounded time. This assumes AdjustPeriodTime rounds down. For example, with
                // 10:07:20 on 5-minute bars, rounding to 10:05 gives From 10:07:20 and To 10:10.
                var remainder = daTime.Minute % i;
                NextBarTimeFrom = NextBarTimeFrom.AddMinutes(remainder).AddSeconds(daTime.Second);
                NextBarTimeTo = dt.AddMinutes(i);
            }
            else
            {
                // For second bars, the tick time is the start and the rounded bar time is the end.
                NextBarTimeFrom = daTime;
                NextBarTimeTo = dt;
            }

            // not count down at final bar
            if (!GlobalFunction.CanDraw(m_arrTradingTimeInfo, DateTime.Now))
            {
                NextBarTimeFrom = new DateTime();
                NextBarTimeTo = new DateTime();
            }
            UpdateCountDownAnnotations();
        }

        #endregion
    }
}
