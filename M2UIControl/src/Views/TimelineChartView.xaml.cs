/*
 * Stacks several technical chart panes over one shared time axis and drives them from a single
 * index-based visible range. Callers use the internal methods, which look a
 * TechnicalChartViewModel up by title in m_mapTechnicalCharts and forward the call. The interval,
 * time-amount, fixed-days, mode and range state all live in m_objModel. Incoming points and
 * history go through ProcessInsufficientData, which asks every chart to fill gaps, switches a
 * loading state, and redraws the current window through UpdateLine once no chart is loading.
 * FitAllChart rebuilds the bound TechnicalCharts collection from the map's visible entries, so the
 * map holds every chart and TechnicalCharts holds the displayed subset. Range changes from the UI
 * pass through OnVisibleRange and AdjustSciChartVisibleRange, which clamp the range before
 * anything is redrawn.
 */
#region Using Directives

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using CommonServiceLocator;

using M2UIControl.Converters;
using M2UIControl.Controller;
using M2UIControl.Enums;
using M2UIControl.Models;
using M2UIControl.ViewModels;
using M2UIControl.Providers;
using M2UIControl.Utilities;

using Puzzle.Predefine.Command;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;

using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Events;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Data.Model;

using Color = System.Windows.Media.Color;
using TextAlignment = System.Windows.TextAlignment;
using Button = System.Windows.Controls.Button;
using Grid = System.Windows.Controls.Grid;
using ScrollViewer = System.Windows.Controls.ScrollViewer;
using ScrollChangedEventArgs = System.Windows.Controls.ScrollChangedEventArgs;
using Visibility = System.Windows.Visibility;
using VisibleRangeChangedEventArgs = SciChart.Charting.Visuals.Events.VisibleRangeChangedEventArgs;

#endregion Using Directives

namespace M2UIControl.Views
{
    /// <summary>
    /// TimelineChartView.xaml 的互動邏輯
    /// </summary>
    public partial class TimelineChartView : UserControl, INotifyPropertyChanged, IDisposable
    {
        #region Private Members

        /// <summary>
        /// Backing store for almost every public property. The getters read straight from it, so
        /// code that writes to it directly, such as the VisibleRange assignments in ShowLastPoint,
        /// skips the clamping in the property setters.
        /// </summary>
        private readonly TimelineChart m_objModel = new TimelineChart();
        private readonly LogManager m_objLog = new LogManager("TimelineChartView");
        /// <summary>
        /// Resolved through the service locator when the view is constructed. In this class only
        /// UseDirectX reads it.
        /// </summary>
        private readonly IGobalSetting m_objIGobalSetting = ServiceLocator.Current.GetInstance<IGobalSetting>();

        /// <summary>
        /// Guards loops over TechnicalCharts, the displayed list that FitAllChart clears and
        /// refills. The map has its own thread-safe collection and is not covered by this lock.
        /// </summary>
        private readonly object m_objLock_TechnicalCharts = new object();
        /// <summary>
        /// Holds the active day lists and trading-time info. Initial copies fields into this
        /// instance rather than replacing it, so the field itself can stay readonly.
        /// </summary>
        private readonly TechnicalCharSetting m_objSetting;
        /// <summary>
        /// The narrowest visible range allowed, measured in indexes. It gives the initial range [0,
        /// 1] and the lower bound that AdjustSciChartVisibleRange enforces.
        /// </summary>
        private readonly int m_iMinVisibleRange = 1;

        /// <summary>
        /// map key為chart title
        /// </summary>
        private ConcurrentDictionary<string, TechnicalChartViewModel> m_mapTechnicalCharts = new ConcurrentDictionary<string, TechnicalChartViewModel>();
        /// <summary>
        /// Returns the first displayed chart, or null when no chart is displayed. The time picker
        /// takes its day limits, start time and index lookups from this chart.
        /// </summary>
        private TechnicalChartViewModel m_objFirstChart => m_objModel.TechnicalCharts.Count > 0 ? m_objModel.TechnicalCharts[0] : null;
        /// <summary>
        /// Filled by CacheVisibleRange and consumed once by ResotreVisibleRange, which clears it
        /// again after use.
        /// </summary>
        private IRange visibleRangeBak;
        /// <summary>
        /// Holds the mode that ProcessInsufficientData sets aside while charts load. None here
        /// means the per-chart Y-axis cache path was used instead, so the charts restore their
        /// Y-axis mode rather than the view restoring a mode.
        /// </summary>
        private ChartMode m_chartModeBak;

        /// <summary>
        /// AddChart assigns a lambda that forwards a chart's annotation collection changes, tagged
        /// with that chart's title. DeleteChart detaches whatever handler this field holds at that
        /// moment.
        /// </summary>
        private NotifyCollectionChangedEventHandler _annotationChangedHandler;

        /// <summary>
        /// Set by SetSymbol. The time picker needs it to walk back over trading days and to mark
        /// holidays, and it refuses to open while this is empty.
        /// </summary>
        internal string m_strSymbol;
        #region 圖表觀測相關變數

        /// <summary>
        /// True between Chart_OnScrolling and Chart_OnScrolled. OnVisibleRange reads it together
        /// with m_bIsMouseDown to treat a range change as user-driven.
        /// </summary>
        private bool m_bIsMouseScrolling;
        /// <summary>
        /// Raised by the chart mouse-down command and cleared on mouse up and by OnTimeAmountClick.
        /// While it is set, a range change drops the active time amount.
        /// </summary>
        private bool m_bIsMouseDown;
        /// <summary>
        /// Reset by Initial. In AddPoint, the first point that adds an index in fixed-days or
        /// time-amount mode takes the new-day branch unconditionally. After that, only points whose
        /// adjusted time equals the session open time take it.
        /// </summary>
        private bool m_bNewDayPointData = false;

        /// <summary>
        /// 用來紀錄圖表高度
        /// </summary>
        private double m_dLastChartHeight = 0;

        #endregion 圖表觀測相關變數

        #region 按鈕按下事件的代理

        /// <summary>
        /// Both commands take a day count as their parameter. The time-amount buttons built in
        /// UpdateTimeAmountButtonCore share the second command.
        /// </summary>
        private readonly DelegateCommand<int> m_objFixedDaysClickCommand;
        private readonly DelegateCommand<int> m_objTimeAmountClickCommand;

        #endregion 按鈕按下事件的代理

        #region Comman相關

        /// <summary>
        /// These commands take a chart title and only re-raise the matching public events.
        /// </summary>
        private readonly DelegateCommand<string> m_objRequestAddNewLineCommand;
        private readonly DelegateCommand<string> m_objRequestDeleteChartCommand;
        private readonly DelegateCommand<string> m_objRequestSwitchCommand;
        /// <summary>
        /// Parameterless commands bound from the XAML. The PART_ChartPaneView mouse handlers also
        /// execute the four mouse commands directly.
        /// </summary>
        private readonly RelayCommand m_objRefreshChartDataCommand;
        private readonly RelayCommand m_objChartMouseMoveCommand;
        private readonly RelayCommand m_objChartMouseLeaveCommand;
        private readonly RelayCommand m_objChartMouseDownCommand;
        private readonly RelayCommand m_objChartMouseUpCommand;
        private readonly RelayCommand m_objGoToLastPointCommand;
        private readonly RelayCommand m_objOpenChartSettingCommand;
        private readonly RelayCommand m_objOpenTimePickerWindowCommand;

        #endregion Comman相關

        #endregion Private Members

        #region Dependency Properties

        /// <summary>
        /// When a new controller is assigned, OnChartControllerChanged links it back to this view
        /// through its ParentView.
        /// </summary>
        public static readonly DependencyProperty ChartControllerProperty =
            DependencyProperty.Register("ChartController",
                                        typeof(TimelineChartController),
                                        typeof(TimelineChartView),
                                        new FrameworkPropertyMetadata(null,
                                                                      new PropertyChangedCallback(OnChartControllerChanged)));

        /// <summary>
        /// Each callback in this group copies the new DP value into the CLR setter. The setter sets
        /// the same value again, which raises no second callback because the value is unchanged,
        /// and then raises PropertyChanged for bindings that go through this view's DataContext.
        /// </summary>
        public static readonly DependencyProperty IsShowSecIntervalProperty =
            DependencyProperty.Register("IsShowSecInterval",
                                        typeof(bool),
                                        typeof(TimelineChartView),
                                        new FrameworkPropertyMetadata(true,
                                                                      (DependencyObject obj, DependencyPropertyChangedEventArgs objArgs) =>
                                                                      {
                            (obj as TimelineChartView).IsShowSecInterval = (bool)objArgs.NewValue;
                        }));

        /// <summary>
        /// This flag, the two below it and the three tooltip properties are only read in AddChart,
        /// so charts already added keep the values they were created with.
        /// </summary>
        public static readonly DependencyProperty IsShowAddNewLineButtonProperty =
            DependencyProperty.Register("IsShowAddNewLineButton",
                                        typeof(bool),
                                        typeof(TimelineChartView),
                                        new FrameworkPropertyMetadata(true,
                                                                      (DependencyObject obj, DependencyPropertyChangedEventArgs objArgs) =>
                                                                      {
                            (obj as TimelineChartView).IsShowAddNewLineButton = (bool)objArgs.NewValue;
                        }));

        public static readonly DependencyProperty IsShowDeleteChartButtonProperty =
            DependencyProperty.Register("IsShowDeleteChartButton",
                                        typeof(bool),
                                        typeof(TimelineChartView),
                                        new FrameworkPropertyMetadata(true,
                                                                      (DependencyObject obj, DependencyPropertyChangedEventArgs objArgs) =>
                                                                      {
                            (obj as TimelineChartView).IsShowDeleteChartButton = (bool)objArgs.NewValue;
                        }));

        public static readonly DependencyProperty IsShowSwitchButtonProperty =
            DependencyProperty.Register("IsShowSwitchButton",
                                        typeof(bool),
                                        typeof(TimelineChartView),
                                        new FrameworkPropertyMetadata(true,
                                                                      (DependencyObject obj, DependencyPropertyChangedEventArgs objArgs) =>
                                                                      {
                            (obj as TimelineChartView).IsShowSwitchButton = (bool)objArgs.NewValue;
                        }));

        /// <summary>
        /// Setting this or either of the next two properties recomputes IsShowLineFunctionPanel
        /// from all three.
        /// </summary>
        public static readonly DependencyProperty IsShowDeleteLineButtonProperty =
            DependencyProperty.Register("IsShowDeleteLineButton",
                                        typeof(bool),
                                        typeof(TimelineChartView),
                                        new FrameworkPropertyMetadata(true,
                                                                      (DependencyObject obj, DependencyPropertyChangedEventArgs objArgs) =>
                                                                      {
                            (obj as TimelineChartView).IsShowDeleteLineButton = (bool)objArgs.NewValue;
                        }));

        public static readonly DependencyProperty IsShowEditLineButtonProperty =
            DependencyProperty.Register("IsShowEditLineButton",
                                        typeof(bool),
                                        typeof(TimelineChartView),
                                        new FrameworkPropertyMetadata(false,
                                                                      (DependencyObject obj, DependencyPropertyChangedEventArgs objArgs) =>
                                                                      {
                            (obj as TimelineChartView).IsShowEditLineButton = (bool)objArgs.NewValue;
                        }));

        public static readonly DependencyProperty IsShowLineSettingButtonProperty =
            DependencyProperty.Register("IsShowLineSettingButton",
                                        typeof(bool),
                                        typeof(TimelineChartView),
                                        new FrameworkPropertyMetadata(false,
                                                                      (DependencyObject obj, DependencyPropertyChangedEventArgs objArgs) =>
                                                                      {
                            (obj as TimelineChartView).IsShowLineSettingButton = (bool)objArgs.NewValue;
                        }));

        /// <summary>
        /// Exposed for binding only; nothing else in this class reads it.
        /// </summary>
        public static readonly DependencyProperty IsShowTitleProperty =
            DependencyProperty.Register("IsShowTitle",
                                        typeof(bool),
                                        typeof(TimelineChartView),
                                        new FrameworkPropertyMetadata(true,
                                                                      (DependencyObject obj, DependencyPropertyChangedEventArgs objArgs) =>
                                                                      {
                            (obj as TimelineChartView).IsShowTitle = (bool)objArgs.NewValue;
                        }));

        /// <summary>
        /// Exposed for binding only, like IsShowTitle.
        /// </summary>
        public static readonly DependencyProperty IsShowOverviewProperty =
            DependencyProperty.Register("IsShowOverview",
                                        typeof(bool),
                                        typeof(TimelineChartView),
                                        new FrameworkPropertyMetadata(false,
                                                                      (DependencyObject obj, DependencyPropertyChangedEventArgs objArgs) =>
                                                                      {
                            (obj as TimelineChartView).IsShowOverview = (bool)objArgs.NewValue;
                        }));

        /// <summary>
        /// The CLR property is backed by m_objModel, not by this DP, so this callback is what
        /// carries a bound value into the model. primaryAxis_VisibleRangeChanged then reads that
        /// model value.
        /// </summary>
        public static readonly DependencyProperty IsYAxisZeroCenterProperty =
        DependencyProperty.Register("IsYAxisZeroCenter",
                                    typeof(bool),
                                    typeof(TimelineChartView),
                                    new FrameworkPropertyMetadata(false,
                                                                  (DependencyObject obj, DependencyPropertyChangedEventArgs objArgs) =>
                                                                  {
                                                                      (obj as TimelineChartView).IsYAxisZeroCenter = (bool)objArgs.NewValue;
                                                                  }));

        /// <summary>
        /// 垂直線IsVisible
        /// </summary>
        public static readonly DependencyProperty ChartVerticalLineVisibleProperty =
            DependencyProperty.Register("ChartVerticalLineVisible",
                                        typeof(bool),
                                        typeof(TimelineChartView),
                                        new FrameworkPropertyMetadata(true,
                                                                      (DependencyObject obj, DependencyPropertyChangedEventArgs objArgs) =>
                                                                      {
                                                                          (obj as TimelineChartView).ChartVerticalLineVisible = (bool)objArgs.NewValue;
                                                                      }));

        /// <summary>
        /// 水平線IsVisible
        /// </summary>
        public static readonly DependencyProperty ChartHorizontalLineVisibleProperty =
            DependencyProperty.Register("ChartHorizontalLineVisible",
                                        typeof(bool),
                                        typeof(TimelineChartView),
                                        new FrameworkPropertyMetadata(true,
                                                                      (DependencyObject obj, DependencyPropertyChangedEventArgs objArgs) =>
                                                                      {
                                                                          (obj as TimelineChartView).ChartHorizontalLineVisible = (bool)objArgs.NewValue;
                                                                      }));

        /// <summary>
        /// 十字線IsVisible
        /// </summary>
        public static readonly DependencyProperty ChartCrossLineVisibleProperty =
            DependencyProperty.Register("ChartCrossLineVisible",
                                        typeof(bool),
                                        typeof(TimelineChartView),
                                        new FrameworkPropertyMetadata(true,
                                                                      (DependencyObject obj, DependencyPropertyChangedEventArgs objArgs) =>
                                                                      {
                                                                          (obj as TimelineChartView).ChartCrossLineVisible = (bool)objArgs.NewValue;
                                                                      }));

        /// <summary>
        /// Copied into each new chart by AddChart, like the two tooltips below.
        /// </summary>
        public static readonly DependencyProperty AddNewLineButtonTooltipProperty =
            DependencyProperty.Register("AddNewLineButtonTooltip",
                                        typeof(string),
                                        typeof(TimelineChartView),
                                        new FrameworkPropertyMetadata(null,
                                                                      (DependencyObject obj, DependencyPropertyChangedEventArgs objArgs) =>
                                                                      {
                                                                          (obj as TimelineChartView).AddNewLineButtonTooltip = (string)objArgs.NewValue;
                                                                      }));

        public static readonly DependencyProperty DeleteChartButtonTooltipProperty =
            DependencyProperty.Register("DeleteChartButtonTooltip",
                                        typeof(string),
                                        typeof(TimelineChartView),
                                        new FrameworkPropertyMetadata(null,
                                                                      (DependencyObject obj, DependencyPropertyChangedEventArgs objArgs) =>
                                                                      {
                                                                          (obj as TimelineChartView).DeleteChartButtonTooltip = (string)objArgs.NewValue;
                                                                      }));

        public static readonly DependencyProperty SwitchButtonTooltipProperty =
            DependencyProperty.Register("SwitchButtonTooltip",
                                        typeof(string),
                                        typeof(TimelineChartView),
                                        new FrameworkPropertyMetadata(null,
                                                                      (DependencyObject obj, DependencyPropertyChangedEventArgs objArgs) =>
                                                                      {
                                                                          (obj as TimelineChartView).SwitchButtonTooltip = (string)objArgs.NewValue;
                                                                      }));

        /// <summary>
        /// Bound from the XAML; the interval-type logic in this class does not read it.
        /// </summary>
        public static readonly DependencyProperty IsShowIntervalTypeDayButtonProperty =
            DependencyProperty.Register("IsShowIntervalTypeDayButton",
                                        typeof(bool),
                                        typeof(TimelineChartView),
                                        new FrameworkPropertyMetadata(false,
                                                                      (DependencyObject obj, DependencyPropertyChangedEventArgs objArgs) =>
                                                                      {
                            (obj as TimelineChartView).IsShowIntervalTypeDayButton = (bool)objArgs.NewValue;
                        }));

        #endregion Dependency Properties

        #region Constructors

        /// <summary>
        /// The order of steps matters here. InitializeComponent must run first so m_objGrid,
        /// m_objChartList and the converter resource exist.
        /// </summary>
        public TimelineChartView()
        {
            InitializeComponent();

            // The label provider must exist before IntervalType is assigned below, because that
            // setter writes into it. m_objSetting and TimeAmountList must also exist by then,
            // since the same setter rebuilds the time-amount buttons from them.
            XAxisLabelProvider = new XAxisLabelProvider();
            CurrentTimeAmount = 0;
            TechnicalCharts = new ObservableCollection<TechnicalChartViewModel>();
            TimeAmountList = new ObservableCollection<TimeAmountViewModel>();
            ChartVerticalLineVisible = true;
            ChartHorizontalLineVisible = true;
            ChartCrossLineVisible = true;
            m_bIsMouseDown = false;
            m_objSetting = new TechnicalCharSetting();
            IsShowSecInterval = true;
            IsShowIntervalTypeDayButton = false;
            m_objModel.IsLoading = false;
            m_objModel.IsChartInitialized = false;
            m_objModel.IsShowTimeAmountButtons = true;
            Mode = ChartMode.None;
            IntervalType = IntervalType.Minute;
            YAxisDisplayType = YAxisDisplayType.Price;
            // Written straight into the model, so the clamping in OnVisibleRange does not run
            // while no chart exists yet.
            m_objModel.VisibleRange = new IndexRange(0, this.m_iMinVisibleRange);
            // The tick provider is handed this view.
            XAxisTickProvider = new XAxisTickProvider(this);
            Interval = 1;

            m_objRefreshChartDataCommand = new RelayCommand(OnRefreshChartData);
            m_objChartMouseMoveCommand = new RelayCommand(OnChartMouseMove);
            m_objChartMouseLeaveCommand = new RelayCommand(OnChartMouseLeave);
            m_objChartMouseDownCommand = new RelayCommand(OnChartMouseDown);
            m_objChartMouseUpCommand = new RelayCommand(OnChartMouseUp);
            m_objTimeAmountClickCommand = new DelegateCommand<int>(OnTimeAmountClick);
            m_objGoToLastPointCommand = new RelayCommand(GoToLastPoint);
            m_objOpenChartSettingCommand = new RelayCommand(OnOpenChartSetting);
            m_objRequestAddNewLineCommand = new DelegateCommand<string>(OnRequestAddNewLine);
            m_objRequestDeleteChartCommand = new DelegateCommand<string>(OnRequestDeleteChart);
            m_objRequestSwitchCommand = new DelegateCommand<string>(OnRequestSwitch);
            m_objFixedDaysClickCommand = new DelegateCommand<int>(OnFixedDaysClick);
            m_objOpenTimePickerWindowCommand = new RelayCommand(OnOpenTimePickerWindow);
            // Bindings inside the grid resolve against this view, so TechnicalCharts,
            // TimeAmountList and the commands come from here; the command properties raise no
            // change, so the commands exist before this.
            m_objGrid.DataContext = this;

            // The converter raises OnIntervalChanged when the interval chosen in the UI changes.
            // Subscribing here sends those changes into the same path that SetDisplayInterval
            // uses.
            IntervalConverter objIntervalConverter = FindResource("IntervalConverter") as IntervalConverter;
            objIntervalConverter.OnIntervalChanged += OnIntervalChanged;

            // Runs Initial with an empty setting, which fills in the default day lists.
            // TechnicalCharts is still empty at this point, so its clear and update loops do
            // nothing.
            Initial(new TechnicalCharSetting());
        }

        #endregion Constructors

        #region Public Propertys

        /// <summary>
        /// Compares the global setting with 1; any other value turns DirectX off.
        /// </summary>
        public bool UseDirectX
        {
            // 如果1就是使用DX
            get { return m_objIGobalSetting.UseDirectX == 1; }
        }
        /// <summary>
        /// The setter only stores the value and notifies. Charts are converted to a new interval by
        /// SetInterval, OnIntervalChanged and UpdateChartInterval, not here.
        /// </summary>
        public int Interval
        {
            get { return m_objModel.Interval; }
            set
            {
                if (m_objModel.Interval == value)
                    return;

                m_objModel.Interval = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// A value of 0 means no time-amount window is active. A nonzero value is the day count of
        /// the selected button, which sets the range start through GetStartIndexByDays.
        /// </summary>
        public int CurrentTimeAmount
        {
            get { return m_objModel.CurrentTimeAmount; }
            set
            {
                if (m_objModel.CurrentTimeAmount == value)
                    return;

                m_objModel.CurrentTimeAmount = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// The number of days shown in fixed-days mode. It is set by OnFixedDaysClick and reset to
        /// 0 when that mode is left.
        /// </summary>
        public int FixedDays
        {
            get { return m_objModel.FixedDays; }
            set
            {
                if (m_objModel.FixedDays == value)
                    return;

                m_objModel.FixedDays = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Setting this, or either of the next two line flags, stores the DP value and notifies;
        /// nothing else in this class reacts to it.
        /// </summary>
        public bool ChartVerticalLineVisible
        {
            get { return (bool)GetValue(ChartVerticalLineVisibleProperty); }
            set
            {
                SetValue(ChartVerticalLineVisibleProperty, value);
                RaisePropertyChanged();
            }
        }

        public bool ChartHorizontalLineVisible
        {
            get { return (bool)GetValue(ChartHorizontalLineVisibleProperty); }
            set
            {
                SetValue(ChartHorizontalLineVisibleProperty, value);
                RaisePropertyChanged();
            }
        }

        public bool ChartCrossLineVisible
        {
            get { return (bool)GetValue(ChartCrossLineVisibleProperty); }
            set
            {
                SetValue(ChartCrossLineVisibleProperty, value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Exposed for binding; the constructor sets it to true.
        /// </summary>
        public bool IsShowSecInterval
        {
            get { return (bool)GetValue(IsShowSecIntervalProperty); }
            set
            {
                SetValue(IsShowSecIntervalProperty, value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Recomputed by AdjustSciChartVisibleRange as "the range ends before the last index".
        /// While it is true, AddPoint does not slide the range forward.
        /// </summary>
        public bool IsShowGoToLastPoint
        {
            get { return m_objModel.IsShowGoToLastPoint; }
            set
            {
                if (m_objModel.IsShowGoToLastPoint == value)
                    return;

                m_objModel.IsShowGoToLastPoint = value;
                RaisePropertyChanged();
            }
        }

        public bool IsShowAddNewLineButton
        {
            get { return (bool)GetValue(IsShowAddNewLineButtonProperty); }
            set
            {
                SetValue(IsShowAddNewLineButtonProperty, value);
                RaisePropertyChanged();
            }
        }

        public bool IsShowDeleteChartButton
        {
            get { return (bool)GetValue(IsShowDeleteChartButtonProperty); }
            set
            {
                SetValue(IsShowDeleteChartButtonProperty, value);
                RaisePropertyChanged();
            }
        }

        public bool IsShowSwitchButton
        {
            get { return (bool)GetValue(IsShowSwitchButtonProperty); }
            set
            {
                SetValue(IsShowSwitchButtonProperty, value);
                RaisePropertyChanged();
            }
        }

        public bool IsShowIntervalTypeDayButton
        {
            get { return (bool)GetValue(IsShowIntervalTypeDayButtonProperty); }
            set
            {
                SetValue(IsShowIntervalTypeDayButtonProperty, value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The setter calls ChangeLineFunctionPanelVisible so the panel follows the three
        /// line-button flags.
        /// </summary>
        public bool IsShowDeleteLineButton
        {
            get { return (bool)GetValue(IsShowDeleteLineButtonProperty); }
            set
            {
                SetValue(IsShowDeleteLineButtonProperty, value);
                ChangeLineFunctionPanelVisible();
                RaisePropertyChanged();
            }
        }

        public bool IsShowEditLineButton
        {
            get { return (bool)GetValue(IsShowEditLineButtonProperty); }
            set
            {
                SetValue(IsShowEditLineButtonProperty, value);
                ChangeLineFunctionPanelVisible();
                RaisePropertyChanged();
            }
        }

        public bool IsShowLineSettingButton
        {
            get { return (bool)GetValue(IsShowLineSettingButtonProperty); }
            set
            {
                SetValue(IsShowLineSettingButtonProperty, value);
                ChangeLineFunctionPanelVisible();
                RaisePropertyChanged();
            }
        }

        public bool IsShowTitle
        {
            get { return (bool)GetValue(IsShowTitleProperty); }
            set
            {
                SetValue(IsShowTitleProperty, value);
                RaisePropertyChanged();
            }
        }

        public bool IsShowOverview
        {
            get { return (bool)GetValue(IsShowOverviewProperty); }
            set
            {
                SetValue(IsShowOverviewProperty, value);
                RaisePropertyChanged();
            }
        }

        public string AddNewLineButtonTooltip
        {
            get { return (string)GetValue(AddNewLineButtonTooltipProperty); }
            set
            {
                SetValue(AddNewLineButtonTooltipProperty, value);
                RaisePropertyChanged();
            }
        }

        public string DeleteChartButtonTooltip
        {
            get { return (string)GetValue(DeleteChartButtonTooltipProperty); }
            set
            {
                SetValue(DeleteChartButtonTooltipProperty, value);
                RaisePropertyChanged();
            }
        }

        public string SwitchButtonTooltip
        {
            get { return (string)GetValue(SwitchButtonTooltipProperty); }
            set
            {
                SetValue(SwitchButtonTooltipProperty, value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Also serves as the fixed-days switch, because IsFixedDays is its negation. Hiding these
        /// buttons therefore puts the whole view into fixed-days handling.
        /// </summary>
        public bool IsShowTimeAmountButtons
        {
            get { return m_objModel.IsShowTimeAmountButtons; }
            set
            {
                if (m_objModel.IsShowTimeAmountButtons == value)
                    return;

                m_objModel.IsShowTimeAmountButtons = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Derived state maintained by ChangeLineFunctionPanelVisible.
        /// </summary>
        public bool IsShowLineFunctionPanel
        {
            get { return m_objModel.IsShowLineFunctionPanel; }
            set
            {
                if (m_objModel.IsShowLineFunctionPanel == value)
                    return;

                m_objModel.IsShowLineFunctionPanel = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Checked when the primary Y axis changes range, to keep that range symmetric around zero.
        /// </summary>
        public bool IsYAxisZeroCenter
        {
            get { return m_objModel.IsYAxisZeroCenter; }
            set
            {
                if (m_objModel.IsYAxisZeroCenter == value)
                    return;

                m_objModel.IsYAxisZeroCenter = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Derived from IsShowTimeAmountButtons and raises no change notification of its own.
        /// OnFixedDaysClick turns it on; OnIntervalChanged and the time picker turn it off again.
        /// </summary>
        public bool IsFixedDays
        {
            get
            {
                return !m_objModel.IsShowTimeAmountButtons;
            }
        }

        /// <summary>
        /// Set once by OnLayoutUpdated when the chart list first has a size.
        /// </summary>
        public bool IsChartInitialized
        {
            get { return m_objModel.IsChartInitialized; }
        }

        /// <summary>
        /// Set by ProcessInsufficientData, and by the time picker when it jumps before the loaded
        /// data.
        /// </summary>
        public bool IsLoading
        {
            get { return m_objModel.IsLoading; }
        }

        /// <summary>
        /// Read by AddPoint and the history methods through DisplayLimitTime. The IntervalType
        /// setter keeps its IntervalType in step.
        /// </summary>
        public XAxisLabelProvider XAxisLabelProvider
        {
            get { return m_objModel.XAxisLabelProvider; }
            set
            {
                if (m_objModel.XAxisLabelProvider == value)
                    return;

                m_objModel.XAxisLabelProvider = value;
                RaisePropertyChanged();
            }
        }

        public XAxisTickProvider XAxisTickProvider
        {
            get { return m_objModel.XAxisTickProvider; }
            set
            {
                if (m_objModel.XAxisTickProvider == value)
                    return;

                m_objModel.XAxisTickProvider = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// FitAllChart clears and refills this collection from the map, so any item added here by
        /// other code is dropped on the next rebuild.
        /// </summary>
        public ObservableCollection<TechnicalChartViewModel> TechnicalCharts
        {
            get { return m_objModel.TechnicalCharts; }
            set
            {
                m_objModel.TechnicalCharts = value;
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<TimeAmountViewModel> TimeAmountList
        {
            get { return m_objModel.TimeAmountList; }
            set
            {
                m_objModel.TimeAmountList = value;
                RaisePropertyChanged();
            }
        }

        public TimelineChartController ChartController
        {
            get { return GetValue(ChartControllerProperty) as TimelineChartController; }
            set { SetValue(ChartControllerProperty, value); }
        }

        /// <summary>
        /// The new type is stored first, then the buttons are rebuilt from that type's day list,
        /// then the label provider follows. Charts themselves are converted elsewhere.
        /// </summary>
        public IntervalType IntervalType
        {
            get { return m_objModel.IntervalType; }
            set
            {
                if (m_objModel.IntervalType == value)
                    return;

                m_objModel.IntervalType = value;

                UpdateTimeAmountButton();
                XAxisLabelProvider.IntervalType = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Assigning an equal value does nothing. Any other value goes through ChangeMode, which
        /// stores it, notifies, and pushes it to every displayed chart.
        /// </summary>
        public ChartMode Mode
        {
            get { return m_objModel.Mode; }
            set
            {
                if (m_objModel.Mode == value)
                    return;

                ChangeMode(value);
            }
        }

        /// <summary>
        /// Raises no PropertyChanged. A changed value refreshes the display values of every
        /// displayed chart through UpdateAnnotations.
        /// </summary>
        public YAxisDisplayType YAxisDisplayType
        {
            get { return m_objModel.YAxisDisplayType; }
            set
            {
                if (m_objModel.YAxisDisplayType == value)
                    return;

                m_objModel.YAxisDisplayType = value;
                UpdateAnnotations();
            }
        }

        /// <summary>
        /// The setter does not store the value as given; OnVisibleRange clamps it first, so the
        /// getter can return a different range. For example, assigning (5, 3) first becomes (5, 6),
        /// because max = (int)(5 × 1.2), and is then capped against the data by
        /// AdjustSciChartVisibleRange.
        /// </summary>
        public IndexRange VisibleRange
        {
            get { return m_objModel.VisibleRange; }
            set
            {
                OnVisibleRange(value.Min, value.Max);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Null outside fixed-days mode. When it is set, its Min replaces the range start in
        /// UpdateLine and, minus one, in CheckIsLoading.
        /// </summary>
        public IndexRange VisibleRangeLimit
        {
            get { return m_objModel.VisibleRangeLimit; }
            set
            {
                m_objModel.VisibleRangeLimit = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Read-only wrappers over the command fields, so the XAML binds to ICommand.
        /// </summary>
        public ICommand RefreshChartDataCommand { get { return m_objRefreshChartDataCommand; } }
        public ICommand ChartMouseMoveCommand { get { return m_objChartMouseMoveCommand; } }
        public ICommand ChartMouseLeaveCommand { get { return m_objChartMouseLeaveCommand; } }
        public ICommand ChartMouseDownCommand { get { return m_objChartMouseDownCommand; } }
        public ICommand ChartMouseUpCommand { get { return m_objChartMouseUpCommand; } }
        public ICommand GoToLastPointCommand { get { return m_objGoToLastPointCommand; } }
        public ICommand OpenChartSettingCommand { get { return m_objOpenChartSettingCommand; } }
        public ICommand OpenTimePickerWindowCommand { get { return m_objOpenTimePickerWindowCommand; } }
        public ICommand RequestAddNewLineCommand { get { return m_objRequestAddNewLineCommand; } }
        public ICommand RequestDeleteChartCommand { get { return m_objRequestDeleteChartCommand; } }
        public ICommand RequestSwitchCommand { get { return m_objRequestSwitchCommand; } }
        public ICommand FixedDaysClickCommand { get { return m_objFixedDaysClickCommand; } }

        #endregion Public Propertys

        #region Public Methods

        #region Event

        /// <summary>
        /// Raised with this view as sender by RaisePropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public event Action SettingClick;
        public event Action RefreshClick;
        public event Action ChartInitialized;
        public event Action LoadingBarChanged;
        /// <summary>
        /// The three string events carry a chart title and are raised by the Request commands.
        /// </summary>
        public event Action<string> RequestAddNewLine;
        public event Action<string> RequestDeleteChart;
        public event Action<string> RequestSwitch;
        /// <summary>
        /// The three line events carry a chart title and a line name, forwarded from each chart by
        /// AddChart's subscriptions.
        /// </summary>
        public event Action<string, string> RequestDeleteLine;
        public event Action<string, string> RequestEditLine;
        public event Action<string, string> RequestLineSetting;
        public event Action<ChartMode> OnModeChanged;
        /// <summary>
        /// Forwarded from each chart with its title, line name and interval type when that chart
        /// asks for more data.
        /// </summary>
        public event Action<string, string, IntervalType> NeedMoreData;
        public event Action<ChartMouseEvent> OnChartMouseEvent;
        public event Action<string, NotifyCollectionChangedEventArgs> OnChartAnnotationsCollectionChanged;
        /// <summary>
        /// Raised at the end of SetInterval, after the new type and interval have been stored.
        /// </summary>
        public event Action<int, IntervalType> OnIntervalChanging;

        #endregion Event

        #region 屬性設定

        /// <summary>
        /// Resets the new-day flag even when objSetting is null. Only a non-null setting replaces
        /// the lists, clears chart data, rebuilds the buttons, pushes trading-time info to the
        /// displayed charts, and resets the range.
        /// </summary>
        public void Initial(TechnicalCharSetting objSetting)
        {
            m_bNewDayPointData = false;

            if (objSetting != null)
            {
                // A null list falls back to these defaults. AddChart takes Last() of DaysForMin
                // and DaysForSec, so those two lists must not be empty.
                m_objSetting.DaysForSec = objSetting.DaysForSec == null ? new List<int> { 1, 2, 5 } : objSetting.DaysForSec; //CurrentOpenTime
                m_objSetting.DaysForMin = objSetting.DaysForMin == null ? new List<int> { 1, 2, 5, 30 } : objSetting.DaysForMin;//CurrentOpenTime
                m_objSetting.DaysForDay = objSetting.DaysForDay == null ? new List<int> { 30, 90, 180, 365 } : objSetting.DaysForDay;//CurrentOpenTime
                m_objSetting.TradingTimeInfo = objSetting.TradingTimeInfo ?? new List<TradingTimeInfo>(); //CurrentOpenTime
                ClearAllChartData();
                UpdateTimeAmountButton(); //跟open time 無關
                UpdateTradingTimeInfo();//CurrentOpenTime
                // The range is reset directly in the model, without clamping or notification.
                m_objModel.VisibleRange = new IndexRange(0, this.m_iMinVisibleRange);
            }
        }

        private void ChangeLineFunctionPanelVisible()
        {
            // The panel is shown when any of the three line buttons is enabled.
            this.IsShowLineFunctionPanel = IsShowDeleteLineButton | IsShowEditLineButton | IsShowLineSettingButton;
        }

        private void UpdateTradingTimeInfo()
        {
            // Only charts in TechnicalCharts, the displayed ones, get the new trading-time info.
            lock (m_objLock_TechnicalCharts)
            {
                for (int i = 0; i < TechnicalCharts.Count; i++)
                {
                    TechnicalCharts[i].UpdateTradingTimeInfo(m_objSetting.TradingTimeInfo);//CurrentOpenTime
                }
            }
        }

        /// <summary>
        /// 清除全部的資料
        /// </summary>
        private void ClearAllChartData()
        {
            // Clears line data only on the displayed charts.
            lock (m_objLock_TechnicalCharts)
            {
                for (int i = 0; i < TechnicalCharts.Count; i++)
                {
                    TechnicalCharts[i].ClearAllLineData();
                }
            }
        }

        /// <summary>
        /// 清除DataSeries和SourceData,目前用於清除Tick線(上半段)
        /// </summary>
        /// <param name="strChartName"></param>
        /// <param name="intervalTypes"></param>
        internal void ClearAllLineAndSourceData(string strChartName, IntervalType[] intervalTypes)
        {
            // When intervalTypes is null, the log shows the view's current IntervalType; the chart
            // receives the null as given.
            m_objLog.WriteLog($"Name:{strChartName}, IntervalTypes:{string.Join(", ", intervalTypes ?? new[] { IntervalType })}",
                              methodName: "ClearAllLineAndSourceData");
            // An unknown title is ignored, with only the call itself logged.
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                m_mapTechnicalCharts[strChartName].ClearAllLineAndSourceData(intervalTypes);
            }
        }

        /// <summary>
        /// 清除DataSeries和SourceData,目前用於清除Tick線(下半段)
        /// </summary>
        /// <param name="strChartName"></param>
        internal void ClearAllLineData(string strChartName)
        {
            m_objLog.WriteLog($"Name:{strChartName}", methodName: "ClearAllLineData");
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                m_mapTechnicalCharts[strChartName].ClearAllLineData();
            }
        }

        /// <summary>
        /// 清除DataSeries
        /// 從緩存中取回資料呼叫WriteRawData，用於在資料合併及寫入DataSeries前清除舊資料
        /// </summary>
        /// <param name="strChartName"></param>
        /// <param name="strLineName"></param>
        internal void ClearLineData(string strChartName, string strLineName)
        {
            m_objLog.WriteLog($"Name:{strChartName}, Line:{strLineName}", methodName: "ClearLineData");
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                m_mapTechnicalCharts[strChartName].ClearLineData(strLineName);
            }
        }

        /// <summary>
        /// 清除DataSeries和SourceData
        /// </summary>
        /// <param name="strChartName"></param>
        /// <param name="strLineName"></param>
        /// <param name="intervalTypes"></param>
        internal void ClearLineAndSourceData(string strChartName, string strLineName, IntervalType[] intervalTypes)
        {
            m_objLog.WriteLog($"Name:{strChartName}, Line:{strLineName}, IntervalTypes:{string.Join(", ", intervalTypes ?? new[] { IntervalType })}",
                              methodName: "ClearLineAndSourceData");
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                m_mapTechnicalCharts[strChartName].ClearLineAndSourceData(strLineName, intervalTypes);
            }
        }

        /// <summary>
        /// 清除SourceData
        /// </summary>
        /// <param name="strChartName"></param>
        /// <param name="strLineName"></param>
        /// <param name="intervalTypes"></param>
        internal void ClearSourceData(string strChartName, string strLineName, IntervalType[] intervalTypes)
        {
            m_objLog.WriteLog($"Name:{strChartName}, Line:{strLineName}, IntervalTypes:{string.Join(", ", intervalTypes ?? new[] { IntervalType })}",
                              methodName: "ClearSourceData");
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                m_mapTechnicalCharts[strChartName].ClearSourceData(strLineName, intervalTypes);
            }
        }

        /// <summary>
        /// Gives callers the same entry point as the interval converter: nothing happens when the
        /// interval and type are unchanged, and a Day type leads to SetDailyInterval.
        /// </summary>
        internal void SetDisplayInterval(int iInterval, IntervalType enumType)
        {
            OnIntervalChanged(iInterval, enumType);
        }

        /// <summary>
        /// Returns a copy of the titles in the map's enumeration order.
        /// </summary>
        internal List<string> GetAllChartNames()
        {
            return m_mapTechnicalCharts.Keys.ToList();
        }

        #endregion 屬性設定

        #region 管理走勢圖

        /// <summary>
        /// A duplicate title returns false and changes nothing. Otherwise the chart is built from
        /// the current interval, flags, tooltips and mode, so it matches the charts already shown.
        /// </summary>
        internal bool AddChart(string strName, int iYAxisDecimalPoint)
        {
            m_objLog.WriteLog($"Name:{strName}", methodName: "AddChart");
            if (!m_mapTechnicalCharts.ContainsKey(strName))
            {
                bool bIsFirstChart;
                lock (m_objLock_TechnicalCharts)
                {
                    // Counted under the lock because FitAllChart may be rebuilding the list at the
                    // same time.
                    bIsFirstChart = TechnicalCharts.Count == 0;
                }
                TechnicalChartViewModel objChart = new TechnicalChartViewModel(strName, this.GetHashCode().ToString(), iYAxisDecimalPoint, this,
                                                                               m_objSetting.DaysForMin.Last(),
                                                                               m_objSetting.DaysForSec.Last(),
                                                                               m_objSetting.TradingTimeInfo, bIsFirstChart);//CurrentOpenTime
                objChart.SetDisplayInterval(Interval, IntervalType);
                objChart.IsShowAddNewLineButton = IsShowAddNewLineButton;
                objChart.IsShowDeleteChartButton = IsShowDeleteChartButton;
                objChart.IsShowSwitchButton = IsShowSwitchButton;

                objChart.AddNewLineButtonTooltip = AddNewLineButtonTooltip;
                objChart.DeleteChartButtonTooltip = DeleteChartButtonTooltip;
                objChart.SwitchButtonTooltip = SwitchButtonTooltip;

                objChart.SetMode(Mode);

                // The lambda captures this chart, so annotation changes are reported with its
                // title.
                _annotationChangedHandler = (s, e) => OnChartAnnotationsCollectionChanged?.Invoke(objChart.Title, e);
                objChart.Annotations.CollectionChanged += _annotationChangedHandler;
                objChart.NeedMoreData += OnNeedMoreData;
                objChart.LineVisibleChanged += OnLineVisibleChanged;
                objChart.RequestDeleteLine += OnRequestDeleteLine;
                objChart.RequestEditLine += OnRequestEditLine;
                objChart.RequestLineSetting += OnRequestLineSetting;

                // TryAdd is guarded by the ContainsKey check above.
                m_mapTechnicalCharts.TryAdd(strName, objChart);
                TechnicalCharts.Add(objChart);

                // Rebuilds TechnicalCharts from the map's visible entries and splits the list
                // height evenly, so the Add just above is superseded by this rebuild.
                FitAllChart();

                return true;
            }
            else
            {
                m_objLog.WriteLog("the name has existed", methodName: "AddChart");
                return false;
            }
        }

        /// <summary>
        /// These three handlers only re-raise the chart's request with its title and line name.
        /// </summary>
        private void OnRequestDeleteLine(string strChartName, string strLineName)
        {
            RequestDeleteLine?.Invoke(strChartName, strLineName);
        }

        private void OnRequestEditLine(string strChartName, string strLineName)
        {
            RequestEditLine?.Invoke(strChartName, strLineName);
        }

        private void OnRequestLineSetting(string strChartName, string strLineName)
        {
            RequestLineSetting?.Invoke(strChartName, strLineName);
        }

        /// <summary>
        /// Detaches the chart's handlers and removes it from the map. The chart leaves the
        /// displayed list only when FitAllChart rebuilds it. An unknown title returns false.
        /// </summary>
        internal bool DeleteChart(string strName)
        {
            m_objLog.WriteLog($"Name:{strName}", methodName: "DeleteChart");
            if (m_mapTechnicalCharts.ContainsKey(strName))
            {
                var chart = m_mapTechnicalCharts[strName];
                chart.Annotations.CollectionChanged -= _annotationChangedHandler;
                chart.NeedMoreData -= OnNeedMoreData;
                chart.LineVisibleChanged -= OnLineVisibleChanged;
                chart.RequestDeleteLine -= OnRequestDeleteLine;
                chart.RequestEditLine -= OnRequestEditLine;
                chart.RequestLineSetting -= OnRequestLineSetting;
                m_mapTechnicalCharts.TryRemove(strName, out _);

                FitAllChart();

                return true;
            }
            else
            {
                m_objLog.WriteLog("the chart doesn't exist", methodName: "DeleteChart");
                return false;
            }
        }

        /// <summary>
        /// Returns null for an unknown title.
        /// </summary>
        internal TechnicalChartViewModel GetChart(string strName)
        {
            if (m_mapTechnicalCharts.ContainsKey(strName))
            {
                return m_mapTechnicalCharts[strName];
            }
            else
            {
                return null;
            }
        }

        #endregion 管理走勢圖

        #region 線圖操作

        /// <summary>
        /// A line that becomes visible may lack data for the current range, so gap filling runs.
        /// Hiding a line triggers nothing.
        /// </summary>
        private void OnLineVisibleChanged(string strTitle, string strName, bool bIsLineVisible)
        {
            if (bIsLineVisible)
            {
                ProcessInsufficientData();
            }
        }

        private void OnNeedMoreData(string strTitle, string strName, IntervalType enumIntervalType)
        {
            NeedMoreData?.Invoke(strTitle, strName, enumIntervalType);
        }

        /// <summary>
        /// CreateLine on the named chart; an unknown chart returns false and adds nothing.
        /// </summary>
        internal bool AddLine(string strChartName, string strLineName, Color daColor, bool bIsSecondaryYAxis)
        {
            m_objLog.WriteLog($"ChartName:{strChartName}, LineName:{strLineName}", methodName: "AddLine");
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                m_mapTechnicalCharts[strChartName].CreateLine(strLineName, daColor, bIsSecondaryYAxis);
                return true;
            }
            else
            {
                m_objLog.WriteLog("the chart doesn't exist", methodName: "AddLine");
                return false;
            }
        }

        /// <summary>
        /// An unknown chart returns an empty list rather than null.
        /// </summary>
        internal List<KeyValuePair<string, Type>> GetChartAllSeriesInfos(string strChartName)
        {
            m_objLog.WriteLog($"ChartName:{strChartName}", methodName: "GetChartAllSeriesInfos");
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                return m_mapTechnicalCharts[strChartName].GetAllSeriesInfos();
            }
            else
            {
                m_objLog.WriteLog("the chart doesn't exist", methodName: "GetChartAllSeriesInfos");
                return new List<KeyValuePair<string, Type>>();
            }
        }

        /// <summary>
        /// An unknown chart returns an empty sorted dictionary rather than null.
        /// </summary>
        internal SortedDictionary<DateTime, double> GetSourceData(string strChartName, string strLineName, IntervalType enumType)
        {
            m_objLog.WriteLog($"ChartName:{strChartName}, LineName:{strLineName}", methodName: "GetSourceData");
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                return m_mapTechnicalCharts[strChartName].GetSourceData(strLineName, enumType);
            }
            else
            {
                m_objLog.WriteLog("the chart doesn't exist", methodName: "GetSourceData");
                return new SortedDictionary<DateTime, double>();
            }
        }

        internal bool AddColumn(string strChartName, string strColumnName, IPaletteProvider paletteProvider, bool bIsSecondaryYAxis)
        {
            m_objLog.WriteLog($"ChartName:{strChartName}, LineName:{strColumnName}", methodName: "AddColumn");
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                m_mapTechnicalCharts[strChartName].CreateColumn(strColumnName, paletteProvider, bIsSecondaryYAxis);
                return true;
            }
            else
            {
                m_objLog.WriteLog("the chart doesn't exist", methodName: "AddColumn");
                return false;
            }
        }

        /// <summary>
        /// Draws one point and then keeps the range in step. In fixed-days or time-amount mode a
        /// new trading day recomputes the range. Otherwise the range slides forward by the number
        /// of new indexes, but only while the user has not scrolled away from the last point.
        /// </summary>
        internal bool AddPoint(string strChartName, string strLineName, PointData data)
        {
            if (!m_mapTechnicalCharts.TryGetValue(strChartName, out var chart))
            {
                m_objLog.WriteLog("the chart doesn't exist", methodName: "AddPoint");
                return false;
            }

            // Outside fixed-days mode, a newer point moves the label limit to the next whole
            // minute. For example, 09:15:42 becomes 09:15:00 and then 09:16:00.
            if (!IsFixedDays && data.TradeingTime > XAxisLabelProvider.DisplayLimitTime)
            {
                this.XAxisLabelProvider.DisplayLimitTime = data.TradeingTime.AddSeconds(-data.TradeingTime.Second).AddMinutes(1);
            }

            // The largest series count is measured before and after drawing. The difference is the
            // number of indexes this point added, which is 0 when the point only updated an
            // existing index.
            int iOldCount = GetMaxSeriesCount();
            chart.DrawPoint(strLineName, data);
            int iOffset = GetMaxSeriesCount() - iOldCount;

            #region 如果是固定n天模式，跨日時因為範圍變小會造成新增資料失敗的問題，需特別處理

            //以固定天數顯示或是以日期時間顯示
            if (IsFixedDays || CurrentTimeAmount != 0)
            {
                // This branch needs a new index and a known open time. It runs for the first such
                // point since Initial, or when the point's period-adjusted time has the same hour,
                // minute and second as the open time.
                if (iOffset > 0 && GlobalFunction.GetOpenTime(m_objSetting.TradingTimeInfo, this.IntervalType, Interval, out var daNextOpenTime))//CurrentOpenTime
                {
                    DateTime daImpactTime = GlobalFunction.AdjustPeriodTime(data.TradeingTime, this.IntervalType, Interval, true, m_objSetting.TradingTimeInfo);//CurrentOpenTime
                    if (!m_bNewDayPointData ||
                        (daImpactTime.Hour == daNextOpenTime.Hour && daImpactTime.Minute == daNextOpenTime.Minute && daImpactTime.Second == daNextOpenTime.Second))
                    {
                        m_bNewDayPointData = true;
                        // Both branches start the range at the index GetStartIndexByDays gives for
                        // the active day count.
                        int iNewMin, iNewMax;
                        if (IsFixedDays)
                        {
                            //點位更新新的一天
                            lock (m_objLock_TechnicalCharts)
                            {
                                foreach (var objChart in TechnicalCharts)
                                {
                                    objChart.FillAllSeriesTodayTradingTimes();
                                }
                            }

                            //需要重新計算可視範圍
                            iNewMin = chart.GetStartIndexByDays(FixedDays);
                            // In fixed-days mode the range ends exactly at the last index and the
                            // limit is set to the same span, so no right-hand margin is added.
                            int iMaxValue = GetMaxSeriesCount();
                            iNewMax = iMaxValue - 1;

                            VisibleRangeLimit = new IndexRange(iNewMin, iNewMax);
                        }
                        else
                        {
                            // In time-amount mode, 20 % of the span is added after the data. For
                            // example, a count of 1000 and a start of 700 give a span of 300 and a
                            // max of 1000 + 60 = 1060.
                            iNewMin = chart.GetStartIndexByDays(CurrentTimeAmount);
                            int iMaxValue = GetMaxSeriesCount();
                            int iRangeSpan = iMaxValue - iNewMin;
                            iNewMax = iMaxValue + Convert.ToInt32(iRangeSpan * 0.2);
                        }

                        m_objLog.WriteLog($"New day. FixedDays:{FixedDays}, CurrentTimeAmount:{CurrentTimeAmount}, " +
                                          $"time:{daImpactTime}, openTime:{daNextOpenTime}, min:{iNewMin}, max:{iNewMax}", methodName: "AddPoint");

                        // UpdateVisibleRange ignores a range whose min is not below its max.
                        UpdateVisibleRange(iNewMin, iNewMax);

                        FitChartTime();

                        //新增一天的點位後必須刷新畫面
                        UpdateLine(IsFixedDays);
                        // Returns early so the slide below does not run on top of the range just
                        // computed.
                        return true;
                    }
                }
            }

            #endregion 如果是固定n天模式，跨日時因為範圍變小會造成新增資料失敗的問題，需特別處理

            //將可視範圍平移
            if (!IsShowGoToLastPoint && iOffset > 0)
            {
                // IsShowGoToLastPoint is false only while the range reaches the last index, so a
                // user who has scrolled back is not moved.
                AutoMoveVisibleRange(iOffset);
            }
            return true;
        }

        /// <summary>
        /// An unknown chart returns false.
        /// </summary>
        internal bool IsReceiveFirstData(string strChartName, string strLineName)
        {
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                return m_mapTechnicalCharts[strChartName].IsReceiveFirstData(strLineName);
            }
            else
            {
                m_objLog.WriteLog("the chart doesn't exist", methodName: "IsReceiveFirstData");
                return false;
            }
        }

        /// <summary>
        /// An unknown chart is logged and ignored.
        /// </summary>
        internal void SetLineCanDrawData(string strChartName, string strLineName)
        {
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                m_mapTechnicalCharts[strChartName].SetLineCanDrawData(strLineName);
            }
            else
            {
                m_objLog.WriteLog("the chart doesn't exist", methodName: "SetLineCanDrawData");
            }
        }

        /// <summary>
        /// 由於跨日後X軸需要重新設定，並且updateVisibleRange會把行為判為人為控制，所以自動滾動要和updateVisible分開獨立出來。
        /// </summary>
        private void AutoMoveVisibleRange(int offset)
        {
            // No offset means no move. The change is written straight to the model, skipping the
            // clamping and redraw done by the VisibleRange setter.
            if (offset <= 0)
            {
                return;
            }
            else
            {
                int iMin, iMax;

                // With no data, the range resets to [0, 1]. In fixed-days or time-amount mode only
                // the max grows, so the window widens. Otherwise both ends slide; for example,
                // [760, 1048] with an offset of 1 becomes [761, 1049].
                if (GetMaxSeriesCount() < m_iMinVisibleRange)
                {
                    iMin = 0;
                    iMax = this.m_iMinVisibleRange;
                }
                else if (IsFixedDays || CurrentTimeAmount != 0)
                {
                    iMin = m_objModel.VisibleRange.Min;
                    iMax = m_objModel.VisibleRange.Max + offset;
                }
                else
                {
                    iMin = m_objModel.VisibleRange.Min + offset;
                    iMax = m_objModel.VisibleRange.Max + offset;
                }

                m_objModel.VisibleRange = new IndexRange(iMin, iMax);
                // Notifies bindings without going back through the clamping setter.
                RaisePropertyChanged(nameof(VisibleRange));
            }
        }

        /// <summary>
        /// An empty list returns false before the chart is looked up.
        /// </summary>
        internal bool AddHistoryData<T>(string strChartName, string strLineName, List<T> arrData, IntervalType enumType)
            where T : PointData
        {
            if (arrData.Count == 0)
            {
                m_objLog.WriteLog("the data is empty", methodName: "AddHistoryData");
                return false;
            }

            if (m_mapTechnicalCharts.TryGetValue(strChartName, out var chart))
            {
                // The last element's time is treated as the newest, and the label limit is raised
                // to the next whole minute after it, as in AddPoint.
                var lastDataTime = arrData.Last().TradeingTime;

                if (!IsFixedDays && lastDataTime > XAxisLabelProvider.DisplayLimitTime)
                {
                    this.XAxisLabelProvider.DisplayLimitTime = lastDataTime.AddSeconds(-lastDataTime.Second).AddMinutes(1);
                }

                // Gap filling runs after the history is added, which also redraws once no chart is
                // still loading.
                chart.AddHistoryData(strLineName, arrData, enumType);
                ProcessInsufficientData();
                return true;
            }
            else
            {
                m_objLog.WriteLog("the chart doesn't exist", methodName: "AddHistoryData");
                return false;
            }
        }

        /// <summary>
        /// Unlike AddHistoryData, this moves the label limit even in fixed-days mode. openTime is
        /// passed on to the chart unchanged.
        /// </summary>
        internal bool AddHistoryRawData<T>(string strChartName, string strLineName, List<T> arrData, DateTime? openTime)
            where T : PointData//CurrentOpenTime
        {
            if (arrData.Count == 0)
            {
                m_objLog.WriteLog("the data is empty", methodName: "AddHistoryRawData");
                return false;
            }

            if (m_mapTechnicalCharts.TryGetValue(strChartName, out var chart))
            {
                var daDataTime = arrData.Last().TradeingTime;

                if (daDataTime > XAxisLabelProvider.DisplayLimitTime)
                {
                    this.XAxisLabelProvider.DisplayLimitTime = daDataTime.AddSeconds(-daDataTime.Second).AddMinutes(1);
                }

                chart.AddHistoryRawData(strLineName, arrData, openTime);
                ProcessInsufficientData();
                return true;
            }
            else
            {
                m_objLog.WriteLog("the chart doesn't exist", methodName: "AddHistoryRawData");
                return false;
            }
        }

        /// <summary>
        /// An unknown chart is logged; the annotation is not stored anywhere.
        /// </summary>
        internal void AddSeriesAnnotation(string strChartName, string strName, IAnnotationViewModel anno)
        {
            if (m_mapTechnicalCharts.TryGetValue(strChartName, out var chart))
            {
                chart.AddSeriesAnnotation(strName, anno);
            }
            else
            {
                m_objLog.WriteLog($"the chart [{strChartName}] doesn't exist", methodName: "AddSeriesAnnotation");
            }
        }

        internal void RemoveSeriesAnnotation(string strChartName, string strName, IAnnotationViewModel anno)
        {
            if (m_mapTechnicalCharts.TryGetValue(strChartName, out var chart))
            {
                chart.RemoveSeriesAnnotation(strName, anno);
            }
            else
            {
                m_objLog.WriteLog($"the chart [{strChartName}] doesn't exist", methodName: "RemoveSeriesAnnotation");
            }
        }

        /// <summary>
        /// An unknown chart returns an empty list.
        /// </summary>
        internal List<IAnnotationViewModel> GetSeriesAnnotations(string strChartName, string strName)
        {
            if (m_mapTechnicalCharts.TryGetValue(strChartName, out var chart))
            {
                return chart.GetSeriesAnnotations(strName);
            }
            else
            {
                m_objLog.WriteLog($"the chart [{strChartName}] doesn't exist", methodName: "GetSeriesAnnotations");
                return new List<IAnnotationViewModel>();
            }
        }


        #endregion 線圖操作

        #region 其他

        /// <summary>
        /// Builds a new map holding the listed titles first, in the given order, followed by the
        /// remaining charts; listed titles that are not in the map are skipped. It then swaps the
        /// new map in and rebuilds the displayed list. An empty list changes nothing.
        /// </summary>
        internal void ChangePosition(List<string> arrChartName)
        {
            m_objLog.WriteLog(string.Join(",", arrChartName), methodName: "ChangePosition");
            if (arrChartName.Count == 0)
            {
                return;
            }
            ConcurrentDictionary<string, TechnicalChartViewModel> temp = new ConcurrentDictionary<string, TechnicalChartViewModel>();

            foreach (string strChartName in arrChartName)
            {
                if (m_mapTechnicalCharts.ContainsKey(strChartName)) temp[strChartName] = m_mapTechnicalCharts[strChartName];
                m_mapTechnicalCharts.TryRemove(strChartName, out _);
            }
            foreach (var item in m_mapTechnicalCharts)
            {
                temp[item.Key] = item.Value;
            }
            m_mapTechnicalCharts = temp;

            FitAllChart();
        }

        /// <summary>
        /// Showing or hiding a chart changes the displayed list and each remaining chart's height
        /// share, so FitAllChart runs afterwards.
        /// </summary>
        internal bool SetChartVisible(string strChartName, bool bIsVisible)
        {
            m_objLog.WriteLog($"Name:{strChartName}, IsVisible:{bIsVisible}", methodName: "SetChartVisible");
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                m_mapTechnicalCharts[strChartName].IsVisible = bIsVisible;
                FitAllChart();
                return true;
            }
            else
            {
                m_objLog.WriteLog("the chart doesn't exist", methodName: "SetChartVisible");
                return false;
            }
        }

        /// <summary>
        /// An unknown chart reads as hidden.
        /// </summary>
        internal bool GetChartVisible(string strChartName)
        {
            m_objLog.WriteLog($"Name:{strChartName}", methodName: "GetChartVisible");
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                return m_mapTechnicalCharts[strChartName].IsVisible;
            }
            else
            {
                m_objLog.WriteLog("the chart doesn't exist", methodName: "GetChartVisible");
                return false;
            }
        }

        /// <summary>
        /// 設定線圖是否顯示
        /// </summary>
        /// <param name="strLineName">線圖名稱</param>
        /// <param name="bIsVisible">是否顯示</param>
        internal bool SetLineVisible(string strChartName, string strLineName, bool bIsVisible, bool checkMoreData)
        {
            m_objLog.WriteLog($"Name:{strChartName}, LineName:{strLineName}, IsVisible:{bIsVisible}", methodName: "SetLineVisible");
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                m_mapTechnicalCharts[strChartName].SetLineVisible(strLineName, bIsVisible);

                // Gap filling runs only when the line becomes visible and the caller asked for it.
                if (bIsVisible && checkMoreData)
                {
                    ProcessInsufficientData();
                }

                return true;
            }
            else
            {
                m_objLog.WriteLog("the chart doesn't exist", methodName: "SetLineVisible");
                return false;
            }
        }

        internal bool GetLineVisible(string strChartName, string strLineName)
        {
            m_objLog.WriteLog($"Name:{strChartName}, LineName:{strLineName}", methodName: "GetLineVisible");
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                return m_mapTechnicalCharts[strChartName].GetLineVisible(strLineName);
            }
            else
            {
                m_objLog.WriteLog("the chart doesn't exist", methodName: "GetLineVisible");
                return false;
            }
        }

        /// <summary>
        /// An unknown chart reports "PrimaryAxis".
        /// </summary>
        internal string GetLineAxisId(string strChartName, string strLineName, string axis)
        {
            m_objLog.WriteLog($"Name:{strChartName}, LineName:{strLineName}", methodName: "GetLineAxisId");
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                return m_mapTechnicalCharts[strChartName].GetLineAxisId(strLineName, axis);
            }
            else
            {
                m_objLog.WriteLog("the chart doesn't exist", methodName: "GetLineAxisId");
                return "PrimaryAxis";
            }
        }

        /// <summary>
        /// An unknown chart is logged and ignored.
        /// </summary>
        internal void SetLineAxisId(string strChartName, string strLineName, string axis, string axisId)
        {
            m_objLog.WriteLog($"Name:{strChartName}, LineName:{strLineName}", methodName: "SetLineAxisId");
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                m_mapTechnicalCharts[strChartName].SetLineAxisId(strLineName, axis, axisId);
            }
            else
            {
                m_objLog.WriteLog("the chart doesn't exist", methodName: "SetLineAxisId");
            }
        }

        /// <summary>
        /// 設定線圖顏色及粗細度
        /// </summary>
        internal bool SetLineStyle(string strChartName, string strLineName, Color objColor, int iThickness)
        {
            // Forwards colour and thickness to the chart; an unknown chart returns false.
            m_objLog.WriteLog($"Name:{strChartName}, LineName:{strLineName}, IsVisible:{objColor}, Thickness:{iThickness}", methodName: "SetLineStyle");
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                m_mapTechnicalCharts[strChartName].SetLineStyle(strLineName, objColor, iThickness);
                return true;
            }
            else
            {
                m_objLog.WriteLog("the chart doesn't exist", methodName: "SetLineStyle");
                return false;
            }
        }

        /// <summary>
        /// 取得目前線條的顏色及粗細度
        /// </summary>
        internal bool GetLineStyle(string strChartName, string strLineName, out Color objColor, out int iThickness)
        {
            // An unknown chart returns false and fills the out values with red and a thickness of
            // 1.
            m_objLog.WriteLog($"Name:{strChartName}, LineName:{strLineName}", methodName: "GetLineStyle");
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                m_mapTechnicalCharts[strChartName].GetLineStyle(strLineName, out objColor, out iThickness);
                return true;
            }
            else
            {
                m_objLog.WriteLog("the chart doesn't exist", methodName: "GetLineStyle");
                objColor = Colors.Red;
                iThickness = 1;
                return false;
            }
        }

        /// <summary>
        /// 取得目前線條的style type
        /// </summary>
        internal bool GetLineStyleType(string strChartName, string strLineName, out SeriesStyleType styleType)
        {
            // An unknown chart returns false with SeriesStyleType.Default.
            m_objLog.WriteLog($"Name:{strChartName}, LineName:{strLineName}", methodName: "GetLineStyleType");
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                m_mapTechnicalCharts[strChartName].GetLineStyleType(strLineName, out styleType);
                return true;
            }
            else
            {
                m_objLog.WriteLog("the chart doesn't exist", methodName: "GetLineStyleType");
                styleType = SeriesStyleType.Default;
                return false;
            }
        }

        /// <summary>
        /// 設定線圖style
        /// </summary>
        internal void SetLineStyleType(string strChartName, string strLineName, SeriesStyleType styleType)
        {
            // An unknown chart is ignored without a log entry.
            m_objLog.WriteLog($"Name:{strChartName}, LineName:{strLineName}", methodName: "SetLineStyleType");
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                m_mapTechnicalCharts[strChartName].SetLineStyleType(strLineName, styleType);
            }
        }

        #endregion 其他

        #endregion Public Methods

        #region Private Methods

        #region 走勢圖的呈現

        /// <summary>
        /// 要在Chart的Size大於0之後才執行，不然會導致圖表擠在一起
        /// </summary>
        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires repeatedly. This handler detaches itself on the first pass where
            // the chart list has a non-zero height or width, so sizing, the initialized flag and
            // the ChartInitialized event happen only once.
            if (m_objChartList.ActualHeight > 0 || m_objChartList.ActualWidth > 0)
            {
                m_objChartList.LayoutUpdated -= OnLayoutUpdated;
                FitAllChart();//設定走勢圖的高度
                m_objModel.IsChartInitialized = true;
                ChartInitialized?.Invoke();
            }
        }

        /// <summary>
        /// 偵測Grid的大小改變事件，才能正確改變走勢圖的高度
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Scales every chart after the first by the ratio of the new list height to the
                // last one; the first chart's height is left unchanged here. For example, going
                // from 400 to 600 gives a ratio of 1.5, so a 120-high pane becomes 180.
                if (m_objChartList.ActualHeight > m_dLastChartHeight)
                {
                    double dStep = m_objChartList.ActualHeight / m_dLastChartHeight;
                    lock (m_objLock_TechnicalCharts)
                    {
                        for (int i = 1; i < TechnicalCharts.Count; i++)
                        {
                            TechnicalCharts[i].Height *= dStep;
                        }
                    }
                }
                else
                {
                    // On shrinking, the ratio is inverted and divides. For example, 600 to 300
                    // gives a ratio of 2, so 180 becomes 90. An unchanged height also lands here
                    // with a ratio of 1.
                    double dStep = m_dLastChartHeight / m_objChartList.ActualHeight;
                    lock (m_objLock_TechnicalCharts)
                    {
                        for (int i = 1; i < TechnicalCharts.Count; i++)
                        {
                            TechnicalCharts[i].Height /= dStep;
                        }
                    }
                }
                // Stored so the next size change scales relative to this height.
                m_dLastChartHeight = m_objChartList.ActualHeight;
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true, methodName: "OnSizeChanged");
            }
        }

        /// <summary>
        /// 會調整列表中所有圖表顯示的高度
        /// </summary>
        private void FitAllChart()
        {
            try
            {
                // The height is read before the lock is taken. Each displayed chart then gets an
                // equal share; for example, 600 split over 3 charts gives 200 each.
                double height = m_objChartList.ActualHeight;
                lock (m_objLock_TechnicalCharts)
                {
                    TechnicalCharts.Clear();
                    foreach (TechnicalChartViewModel viewModel in m_mapTechnicalCharts.Values)
                    {
                        if (viewModel.IsVisible)
                        {
                            TechnicalCharts.Add(viewModel);
                            // Every chart's X axis is hidden first, and only the last displayed
                            // chart gets it back below.
                            viewModel.IsShowXAxis = false;
                        }
                    }
                    for (int i = 0; i < TechnicalCharts.Count; i++)
                    {
                        TechnicalCharts[i].Height = height / TechnicalCharts.Count;
                        // Every displayed chart shares the first chart's blank-data map.
                        TechnicalCharts[i].MapBlankData = TechnicalCharts[0].MapBlankData;
                    }
                    if (TechnicalCharts.Count != 0)
                    {
                        TechnicalCharts[TechnicalCharts.Count - 1].IsShowXAxis = true;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true, methodName: "FitAllChart");
            }
        }

        #endregion 走勢圖的呈現

        #region 事件

        private void Chart_OnScrolling()
        {
            // The scrolling flag makes OnVisibleRange treat range changes as user-driven.
            m_bIsMouseScrolling = true;
        }

        private void Chart_OnScrolled() //bug:50360
        {
            m_bIsMouseScrolling = false;
            // Once scrolling ends, gap filling runs for the range the scroll produced.
            ProcessInsufficientData();
        }

        /// <summary>
        /// 按下刷新按鈕的事件
        /// </summary>
        private void OnRefreshChartData()
        {
            try
            {
                m_objLog.WriteLog("", methodName: "OnRefreshChartData");
                // The refresh button stays disabled for one second after RefreshClick. The timer
                // stops itself on its first tick so the button is re-enabled only once.
                refreshButton.IsEnabled = false;
                RefreshClick?.Invoke();

                var timer = new DispatcherTimer();
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    refreshButton.IsEnabled = true;
                };
                timer.Interval = TimeSpan.FromSeconds(1);
                timer.Start();
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true, methodName: "OnRefreshChartData");
            }
        }

        private void OnChartMouseMove()
        {
            // Every chart in the map is told, including hidden ones.
            foreach (var chart in m_mapTechnicalCharts.Values)
            {
                chart.OnChartMouseMove();
            }
            OnChartMouseEvent?.Invoke(ChartMouseEvent.Move);
        }

        private void OnChartMouseLeave()
        {
            foreach (var chart in m_mapTechnicalCharts.Values)
            {
                chart.OnChartMouseLeave();
            }
            OnChartMouseEvent?.Invoke(ChartMouseEvent.Leave);
        }

        private void OnChartMouseDown()
        {
            // Marks the start of a user drag; OnVisibleRange reads this flag.
            m_bIsMouseDown = true;
            OnChartMouseEvent?.Invoke(ChartMouseEvent.Down);
        }

        private void OnChartMouseUp()
        {
            // Clears the drag flag, then fills gaps for whatever range the drag produced.
            m_bIsMouseDown = false;
            ProcessInsufficientData();
            OnChartMouseEvent?.Invoke(ChartMouseEvent.Up);
        }

        #endregion 事件

        #region 自動補值

        /// <summary>
        /// 將目前的設定值反應到各個走勢圖上，並呼叫子項目的ProcessInsufficientData
        /// 若有子項目正在處理補值則顯示 Loading Bar
        /// 否則將補值完畢，呼叫UpdateLine處理畫線
        /// </summary>
        internal void ProcessInsufficientData()
        {
            try
            {
                // CheckIsLoading both starts gap filling on every chart and reports whether any
                // chart is still loading. The block below runs only when that answer differs from
                // the stored flag.
                bool bIsLoading = this.CheckIsLoading();

                if (bIsLoading != m_objModel.IsLoading)
                {
                    if (bIsLoading)
                    {
                        // On entering the loading state, in None mode each displayed chart caches
                        // its Y-axis mode. In any other mode the mode is saved and switched to
                        // None, which runs ChangeMode's redraw.
                        if (Mode == ChartMode.None)
                        {
                            lock (m_objLock_TechnicalCharts)
                            {
                                foreach (var chart in TechnicalCharts)
                                {
                                    chart.CacheYAxisMode();
                                }
                            }
                        }
                        else
                        {
                            m_chartModeBak = Mode;
                            Mode = ChartMode.None;
                        }
                    }
                    else
                    {
                        // On leaving the loading state, times are aligned first. Then either the
                        // charts restore their Y-axis mode or the saved mode comes back and the
                        // saved value is reset to None.
                        FitChartTime();
                        if (m_chartModeBak == ChartMode.None)
                        {
                            lock (m_objLock_TechnicalCharts)
                            {
                                foreach (var chart in TechnicalCharts)
                                {
                                    chart.RestoreYAxisMode();
                                }
                            }
                        }
                        else
                        {
                            Mode = m_chartModeBak;
                            m_chartModeBak = ChartMode.None;
                        }
                    }

                    m_objModel.IsLoading = bIsLoading;
                    LoadingBarChanged?.Invoke();
                }

                // Lines are redrawn only when no chart is loading, so a partly filled range is not
                // drawn.
                if (!IsLoading)
                {
                    UpdateLine(IsFixedDays);
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true, methodName: "ProcessInsufficientData");
            }
        }

        /// <summary>
        /// 有任何子項目處理補值時回傳True，所有子項目皆不需補值時回傳False
        /// </summary>
        /// <returns></returns>
        private bool CheckIsLoading()
        {
            // Chooses the index from which charts check for missing data. In fixed-days mode it is
            // one before the limit start, floored at 0; for example, a limit of 300 gives 299 and
            // no limit gives 0. Otherwise it is the current range start.
            int iMin = 0;
            if (IsFixedDays)
            {
                if (VisibleRangeLimit != null)
                {
                    iMin = VisibleRangeLimit.Min - 1;
                }
                iMin = iMin < 0 ? 0 : iMin;
            }
            else
            {
                iMin = m_objModel.VisibleRange.Min;
            }

            bool bIsLoading = false;
            // Every chart in the map is processed, including hidden ones. The loop does not stop
            // at the first loading chart, so every chart gets its call.
            foreach (var chart in m_mapTechnicalCharts.Values)
            {
                // Day intervals use the daily variant, which takes no start index.
                if (this.IntervalType == IntervalType.Day)
                {
                    chart.ProcessDailyInsufficientData();
                }
                else
                {
                    chart.ProcessInsufficientData(iMin);
                }

                if (chart.IsLoading)
                {
                    bIsLoading = true;
                }
            }

            return bIsLoading;
        }

        /// <summary>
        /// Finds the time list of the chart reporting the largest count, with ties keeping the
        /// earlier chart, and applies it to every chart so all panes share one set of times. If no
        /// list is chosen, no chart is changed. Display values are refreshed in both cases.
        /// </summary>
        internal void FitChartTime()
        {
            try
            {
                List<DateTime> arrTime = null;
                int iMaxTimeCount = 0;
                foreach (var chart in m_mapTechnicalCharts.Values)
                {
                    var dat = chart.GetMaxLineTimes(out int iTimeCount);

                    if (arrTime == null || dat != null)
                    {
                        if (iMaxTimeCount < iTimeCount)
                        {
                            arrTime = dat;
                            iMaxTimeCount = iTimeCount;
                        }
                    }
                }

                if (arrTime != null)
                {
                    foreach (var chart in m_mapTechnicalCharts.Values)
                    {
                        chart.FitChartTime(arrTime);
                    }
                }

                UpdateAnnotations();
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true, methodName: "FitChartTime");
            }
        }

        #endregion 自動補值

        #region 時間設定

        private static void OnChartControllerChanged(DependencyObject obj, DependencyPropertyChangedEventArgs objArgs)
        {
            // Setting ChartController again inside its own callback stores the same value, so the
            // callback is not raised a second time. A null new value leaves the old controller's
            // ParentView as it was.
            TimelineChartView daChart = obj as TimelineChartView;
            if (objArgs.NewValue != null)
            {
                daChart.ChartController = objArgs.NewValue as TimelineChartController;
                daChart.ChartController.ParentView = daChart;
            }
        }


        #region IntervalType & Interval

        /// <summary>
        /// 設定日線
        /// </summary>
        private void SetDailyInterval()
        {
            // Switches to a 1-day interval and drops any time amount. Each displayed chart is then
            // cleared, switched and refreshed before gaps are filled and the view jumps to the
            // last point. Those two calls take the same lock again, which a C# lock allows on the
            // same thread.
            SetInterval(1, IntervalType.Day);
            CurrentTimeAmount = 0;
            lock (m_objLock_TechnicalCharts)
            {
                foreach (var chart in TechnicalCharts)
                {
                    chart.ClearAllLineData();
                    chart.SetDayInterval();
                    chart.RefreshLine();
                }
                ProcessInsufficientData();
                ShowLastPoint();
            }
        }

        private void SetInterval(int iInterval, IntervalType enumIntervalType)
        {
            // Nothing happens when both values are unchanged. The type is stored before the
            // interval because the type setter rebuilds the time-amount buttons.
            if (iInterval == Interval && enumIntervalType == IntervalType)
            {
                return;
            }
            IntervalType = enumIntervalType;//PreferenceConverter有監聽IntervalType的資料變化事件，會在背景觸發OnItervalChanged，造成Interval和IntervalType重複被設定(兩次)
                                            // OnItervalChanged是為了修復更改日線圖後，分線圖無法正常顯示問題
            Interval = iInterval;
            OnIntervalChanging?.Invoke(iInterval, enumIntervalType);
        }

        /// <summary>
        /// 切換走勢圖類型時會被動，或是紅框上面的分鐘數發生變化時主動觸發
        /// </summary>
        private void OnIntervalChanged(int iInterval, IntervalType enumIntervalType)
        {
            // Nothing happens when neither the interval nor the type changes.
            bool bTypeChanged = !(IntervalType == enumIntervalType);
            if (Interval == iInterval && !bTypeChanged)
            {
                return;
            }

            // A switch to Day goes through SetDailyInterval and ends here.
            if (enumIntervalType == IntervalType.Day)
            {
                SetDailyInterval();
                return;
            }
            else if (IntervalType == IntervalType.Day)//如果從日轉分秒,把時間範圍取消
            {
                // Leaving Day for seconds or minutes cancels the time amount before the new
                // interval is stored.
                CurrentTimeAmount = 0;
            }

            SetInterval(iInterval, enumIntervalType);

            // A new interval ends fixed-days mode: filled trading times are cleared, the limit is
            // dropped, the buttons come back and FixedDays returns to 0.
            if (IsFixedDays)
            {
                ClearAllChartFilledTimes();
                VisibleRangeLimit = null;
                UpdateTimeAmountButton();
                IsShowTimeAmountButtons = true;
                FixedDays = 0;
                UpdateLine(false);
                UpdateAnnotations();
                // When the new interval is 1 minute, the view stays where it is unless the range
                // start lies beyond the data, in which case it jumps to the last point.
                if (enumIntervalType == IntervalType.Minute && iInterval == 1)
                {
                    int iMaxSeriesCount = GetMaxSeriesCount();
                    if (VisibleRange.Min > iMaxSeriesCount)
                    {
                        ShowLastPoint();
                    }
                    return;
                }
            }

            // After a type change the charts are converted, and the view jumps to the last point
            // 200 ms later on the UI thread. With the same type, the range is mapped to the new
            // interval by time.
            if (bTypeChanged)
            {
                UpdateChartInterval();

                //Fix. 在GobalDefine.DisplayGoupCount==4的情況下，切換IntervalType會導致圖表畫面跟著跳動
                Task.Delay(200)
                    .ContinueWith(_ =>
                                  {
                                      Dispatcher.BeginInvoke(new Action(() => ShowLastPoint()));
                                  });
            }
            else
            {
                UpdateChartIntervalAndVisibleRange();
            }

            // An active time amount is applied again so its window follows the new interval.
            // Otherwise gaps are filled directly.
            if (CurrentTimeAmount != 0)
            {
                OnTimeAmountClick(CurrentTimeAmount);
            }
            else
            {
                this.ProcessInsufficientData();
            }

            this.FitChartTime();
        }

        /// <summary>
        /// Keeps the same stretch of time visible across an interval change. The old range ends are
        /// looked up by time in the first displayed chart's times before conversion, adjusted to
        /// the new period, and binary-searched in its times after conversion.
        /// </summary>
        private void UpdateChartIntervalAndVisibleRange()
        {
            try
            {
                m_objLog.WriteLog($"Interval:{Interval}, IntervalType:{IntervalType}", methodName: "UpdateChartIntervalAndVisibleRange");
                TechnicalChartViewModel objViewModel;
                lock (m_objLock_TechnicalCharts)
                {
                    objViewModel = TechnicalCharts.FirstOrDefault();
                }
                if (objViewModel == null)
                {
                    m_objLog.WriteLog("cannot find the chart", methodName: "UpdateChartIntervalAndVisibleRange");
                    return;
                }

                int iVisibleRangeMin = VisibleRange.Min;
                int iVisibleRangeMax = VisibleRange.Max;

                // Captured before UpdateChartInterval runs, because that call changes what the
                // chart returns.
                List<DateTime> daMaxTimeBak = objViewModel.GetMaxLineTimes(out _);
                UpdateChartInterval();
                List<DateTime> daMaxTimeNew = objViewModel.GetMaxLineTimes(out _);

                int iStart = 0, iEnd = 0;
                // An old range end beyond the old time list stays 0, which counts as not found.
                if (iVisibleRangeMin < daMaxTimeBak.Count)
                {
                    DateTime daTarget = GlobalFunction.AdjustPeriodTime(daMaxTimeBak[iVisibleRangeMin], this.IntervalType, this.Interval);
                    iStart = GlobalFunction.BinarySearch(daMaxTimeNew, daTarget);

                    m_objLog.WriteLog($"visibleRangeMin:{iVisibleRangeMin}, daTarget:{daTarget}, iStart:{iStart}",
                                      methodName: "UpdateChartIntervalAndVisibleRange");
                }

                if (iVisibleRangeMax < daMaxTimeBak.Count)
                {
                    DateTime daTarget = GlobalFunction.AdjustPeriodTime(daMaxTimeBak[iVisibleRangeMax], this.IntervalType, this.Interval);
                    iEnd = GlobalFunction.BinarySearch(daMaxTimeNew, daTarget);

                    m_objLog.WriteLog($"visibleRangeMax:{iVisibleRangeMax}, daTarget:{daTarget}, iEnd:{iEnd}",
                                      methodName: "UpdateChartIntervalAndVisibleRange");
                }

                // If only the start was found, the end is scaled in proportion. For example, an
                // old range of [100, 200] with a new start of 20 gives an end of ceil(200 / 100 ×
                // 20) = 40.
                if (iStart > 0 && iEnd <= 0)
                {
                    iEnd = (int)Math.Ceiling((double)iVisibleRangeMax / (double)iVisibleRangeMin * (double)iStart);
                }

                m_objLog.WriteLog($"MaxTimeBakCount:{daMaxTimeBak.Count}, MaxTimeNew:{daMaxTimeNew.Count}, iStart:{iStart}, iEnd:{iEnd}",
                                  methodName: "UpdateChartIntervalAndVisibleRange");

                // If either end was not found, the ends are out of order, or the start lies beyond
                // the new data, the view jumps to the last point after 200 ms instead.
                if (iStart <= 0 || iEnd <= 0 || iStart >= iEnd || iStart >= daMaxTimeNew.Count)
                {
                    m_objLog.WriteLog("show to last point", methodName: "UpdateChartIntervalAndVisibleRange");
                    Task.Delay(200)
                        .ContinueWith(_ =>
                                      {
                                          Dispatcher.BeginInvoke(new Action(() => ShowLastPoint()));
                                      });
                    return;
                }

                // Goes through the VisibleRange setter, so the mapped range is still clamped.
                UpdateVisibleRange(iStart, iEnd);
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true, methodName: "UpdateChartIntervalAndVisibleRange");
            }
        }

        private void UpdateChartInterval()
        {
            try
            {
                m_objLog.WriteLog($"Interval:{Interval}, IntervalType:{IntervalType}", methodName: "UpdateChartInterval");
                //在背景轉換無法顯示的元件
                foreach (var objTChart in m_mapTechnicalCharts.Values)
                {
                    // Visible charts are converted on the calling thread. Hidden ones are
                    // converted on a thread-pool task, so their conversion can finish after this
                    // method returns.
                    if (objTChart.IsVisible)
                    {
                        //如果走勢圖一開始是顯示就等他轉
                        objTChart.SetDisplayInterval(Interval, IntervalType);
                    }
                    else
                    {
                        //如果走勢圖一開始是隱藏就背景轉
                        Task.Run(() => objTChart.SetDisplayInterval(Interval, IntervalType));
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true, methodName: "UpdateChartInterval");
            }
        }

        internal void ShowLastPoint()
        {
            try
            {
                // Needs at least one displayed chart. It clears the go-to-last button flag and
                // aligns times before picking the window for the active mode.
                m_objLog.WriteLog("", methodName: "ShowLastPoint");
                TechnicalChartViewModel objViewModel;
                lock (m_objLock_TechnicalCharts)
                {
                    objViewModel = TechnicalCharts.FirstOrDefault();
                }
                if (objViewModel == null)
                {
                    return;
                }

                IsShowGoToLastPoint = false;
                FitChartTime();

                if (IsFixedDays)
                {
                    ShowLastPointForFixedDay(objViewModel);
                }
                else if (CurrentTimeAmount != 0)
                {
                    ShowLastPointForTimeAmount(objViewModel, CurrentTimeAmount);
                }
                else
                {
                    // Without a time amount or fixed days, the window covers the last iSpan
                    // indexes plus a 20 % margin after the data. For example, a Minute interval
                    // with 1000 points gives [760, 1048]; with 100 points the start floors at 0
                    // and the result is [0, 120].
                    int iMaxValue = GetMaxSeriesCount();
                    int iSpan;    //預設顯示 10 小時 = 600分鐘 = 600           //預設顯示 4 小時 = 240分鐘 = 240   //預設顯示 30 天
                    if (IntervalType == IntervalType.Second) iSpan = 600;//CurrentOpenTime
                    else if (IntervalType == IntervalType.Minute) iSpan = 240;
                    else iSpan = 30;
                    int iMin = iMaxValue - iSpan;
                    if (iMin < 0) iMin = 0;
                    int iRangeSpan = iMaxValue - iMin;
                    int iMax = iMaxValue + Convert.ToInt32(iRangeSpan * 0.2);
                    m_objLog.WriteLog($"min:{iMin}, max:{iMax}", methodName: "ShowLastPoint");
                    if (iMin < iMax)
                    {
                        // Written directly to the model, so AdjustSciChartVisibleRange does not
                        // cap the margin. Gap filling then redraws the new window.
                        m_objModel.VisibleRange = new IndexRange(iMin, iMax);
                        RaisePropertyChanged(nameof(VisibleRange));
                        ProcessInsufficientData();
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true, methodName: "ShowLastPoint");
            }
        }

        /// <summary>
        /// 調整右邊滑桿的最大最小值
        /// </summary>
        private void ShowLastPointForFixedDay(TechnicalChartViewModel objChart)
        {
            // Sets both the limit and the range to run from the start of the fixed days to the
            // last index, with no margin after the data.
            int iMin = objChart.GetStartIndexByDays(FixedDays);
            int iMaxValue = GetMaxSeriesCount();
            int iMax = iMaxValue - 1;
            int iVisibleMinLimit = iMin;
            m_objLog.WriteLog($"min:{iMin}, max:{iMax}, visibleMinLimit:{iVisibleMinLimit}", methodName: "ShowLastPointForFixedDay");
            //跨日會讓固定日期的起始-最後資訊錯亂，造成max<=min的現象，暫時採取把start從原本的訊息帶入
            if (iMin >= iMax)
            {
                iVisibleMinLimit = VisibleRange.Min;
            }
            VisibleRangeLimit = new IndexRange(iVisibleMinLimit, iMax);
            UpdateVisibleRange(iMin, iMax);

            FitChartTime();
        }

        /// <summary>
        /// Same 20 % margin as the time-amount path in AddPoint. The range is written directly to
        /// the model and gaps are then filled, but only when the start is below the end.
        /// </summary>
        private void ShowLastPointForTimeAmount(TechnicalChartViewModel objChart, int timeAmount)
        {
            int iMaxValue = GetMaxSeriesCount();
            int iMin = objChart.GetStartIndexByDays(timeAmount);
            int iRangeSpan = iMaxValue - iMin;

            int iMax = iMaxValue + Convert.ToInt32(iRangeSpan * 0.2);
            m_objLog.WriteLog($"min:{iMin}, max:{iMax}, timeAmount:{timeAmount}", methodName: "ShowLastPointForTimeAmount");
            if (iMin < iMax)
            {
                m_objModel.VisibleRange = new IndexRange(iMin, iMax);
                RaisePropertyChanged(nameof(VisibleRange));
                ProcessInsufficientData();
            }
        }

        private void UpdateVisibleRange(int iMin, int iMax)
        {
            // Empty or inverted ranges are dropped.
            if (iMin >= iMax)
            {
                return;
            }

            // The VisibleRange setter redraws the charts, so off the UI thread it is run
            // synchronously through Dispatcher.Invoke.
            if (Dispatcher.CheckAccess())
            {
                VisibleRange = new IndexRange(iMin, iMax);
            }
            else
            {
                Dispatcher.Invoke(() => VisibleRange = new IndexRange(iMin, iMax));
            }
        }

        private void OnVisibleRange(int iMin, int iMax)
        {
            // While the user is dragging or scrolling, a range change cancels the time amount.
            // OnTimeAmountClick(0) unchecks every button and fills gaps.
            if ((m_bIsMouseDown || m_bIsMouseScrolling) && CurrentTimeAmount != 0)
            {
                OnTimeAmountClick(0);
            }

            if (iMin < 0)
                iMin = 0;
            if (iMax < 0)
                iMax = 0;

            // An inverted range gets a max of 1.2 × min, truncated; for example, min 5 gives max
            // 6.
            if (iMax < iMin)
            {
                iMax = (int)(iMin * 1.2);
            }

            AdjustSciChartVisibleRange(iMin, iMax);
        }

        private void AdjustSciChartVisibleRange(int iNewMin, int iNewMax)
        {
            try
            {
                //邊界值處理
                if (iNewMax - iNewMin < m_iMinVisibleRange)
                {
                    // A range narrower than m_iMinVisibleRange becomes [0, 1] when it starts at 0
                    // or ends at or below 1. Otherwise it is widened to min + 1.
                    if (iNewMin == 0 || iNewMax <= m_iMinVisibleRange)
                    {
                        iNewMin = 0;
                        iNewMax = m_iMinVisibleRange;
                    }
                    else
                    {
                        iNewMax = iNewMin + m_iMinVisibleRange;
                    }
                }
                // Caps the max at the series count plus 20 % of the width. For example, a count of
                // 1000 and a range of [900, 1200] give a width of 300 and a cap of 1060.
                int iSeriesCount = GetMaxSeriesCount();
                int iRangeSpan = iNewMax - iNewMin;
                int iRealMax = iSeriesCount + Convert.ToInt32(iRangeSpan * 0.2);
                if (iNewMax > iRealMax) iNewMax = iRealMax;
                // If the range lies wholly past the data, it falls back to the last index.
                // Convert.ToInt32(0.2) is 0, so a count of 1000 gives [999, 1000].
                if (iNewMin >= iNewMax)
                {
                    iNewMax = iSeriesCount + Convert.ToInt32(m_iMinVisibleRange * 0.2);
                    iNewMin = iSeriesCount - m_iMinVisibleRange;
                    if (iNewMin < 0) iNewMin = 0;
                }

                m_objModel.VisibleRange = new IndexRange(iNewMin, iNewMax);

                // The go-to-last button shows once the range ends before the last index.
                IsShowGoToLastPoint = m_objModel.VisibleRange.Max < iSeriesCount - 1;

                UpdateLine(IsFixedDays);

                // Percentage labels are recalculated for the new range, but only in None mode with
                // PriceAndPercentage or PercentageValue display.
                if (Mode == ChartMode.None && (YAxisDisplayType == YAxisDisplayType.PriceAndPercentage || YAxisDisplayType == YAxisDisplayType.PercentageValue))
                {
                    UpdateAnnotations();
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true, methodName: "AdjustSciChartVisibleRange");
            }
        }

        /// <summary>
        /// 紀錄目前的最大index
        /// </summary>
        private int GetMaxSeriesCount()
        {
            // Takes the largest count over the displayed charts, and 0 when none are displayed.
            int iResult = 0;
            lock (m_objLock_TechnicalCharts)
            {
                foreach (TechnicalChartViewModel viewModel in TechnicalCharts)
                {
                    int iMax = viewModel.GetMaxSeriesCount();
                    if (iMax > iResult)
                    {
                        iResult = iMax;
                    }
                }
            }
            return iResult;
        }

        #endregion IntervalType & Interval

        #region ChartMode

        /// <summary>
        /// Unlike the Mode setter, this runs even when the mode is unchanged.
        /// </summary>
        internal void SetMode(ChartMode enumMode)
        {
            ChangeMode(enumMode);
        }

        private void ChangeMode(ChartMode enumMode)
        {
            m_objLog.WriteLog($"Mode:{enumMode}", methodName: "ChangeMode");
            // The model is updated and notified before the displayed charts get the mode.
            // OnModeChanged is raised last, so an exception in the steps before it skips the
            // event.
            m_objModel.Mode = enumMode;

            RaisePropertyChanged("Mode");
            try
            {
                lock (m_objLock_TechnicalCharts)
                {
                    foreach (TechnicalChartViewModel viewModel in TechnicalCharts)
                    {
                        viewModel.SetMode(enumMode);
                    }
                }
                UpdateLine(IsFixedDays);
                UpdateAnnotations();

                OnModeChanged?.Invoke(enumMode);
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true, methodName: "ChangeMode");
            }
        }

        #endregion ChartMode

        #region ChartLine

        internal void UpdateLine(bool bIsFixedDaysMode)
        {
            try
            {
                // Lines are drawn for the current range. In fixed-days mode the start moves back
                // to the limit start, so the whole fixed span is drawn even when only part of it
                // is visible.
                int iMin = m_objModel.VisibleRange.Min;
                int iMax = m_objModel.VisibleRange.Max;

                if (bIsFixedDaysMode && VisibleRangeLimit != null)
                {
                    iMin = VisibleRangeLimit.Min;
                }

                lock (m_objLock_TechnicalCharts)
                {
                    foreach (TechnicalChartViewModel viewModel in TechnicalCharts)
                    {
                        // Charts hidden through SetChartVisible are skipped.
                        if(viewModel.IsVisible)
                        {
                            viewModel.UpdateLine(iMin, iMax, bIsFixedDaysMode);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true, methodName: "UpdateLine");
            }
        }

        internal void UpdateLineByTargetChart(TechnicalChartViewModel target)
        {
            try
            {
                // Same window as UpdateLine, but only the target chart is redrawn, and only if it
                // is in the displayed list.
                int iMin = m_objModel.VisibleRange.Min;
                int iMax = m_objModel.VisibleRange.Max;

                if (IsFixedDays && VisibleRangeLimit != null)
                {
                    iMin = VisibleRangeLimit.Min;
                }

                lock (m_objLock_TechnicalCharts)
                {
                    foreach (var viewModel in TechnicalCharts)
                    {
                        if (target == viewModel)
                        {
                            viewModel.UpdateLine(iMin, iMax, IsFixedDays);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true, methodName: "UpdateLineByTargetChart");
            }
        }

        #endregion ChartLine

        /// <summary>
        /// Resets the stored mode and notifies without telling the charts or raising OnModeChanged.
        /// </summary>
        internal void ResetChartMode()
        {
            m_objModel.Mode = ChartMode.None;
            RaisePropertyChanged(nameof(Mode));
        }

        private void UpdateAnnotations()
        {
            try
            {
                // Only visible charts in the displayed list refresh their display values.
                lock (m_objLock_TechnicalCharts)
                {
                    foreach (TechnicalChartViewModel viewModel in TechnicalCharts)
                    {
                        if (viewModel.IsVisible)
                        {
                            viewModel.UpdateAllSeriesDisplayValue();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true, methodName: "UpdateAnnotations");
            }
        }
        #region TimeAmount

        private void UpdateTimeAmountButton()
        {
            // On the UI thread the buttons are rebuilt at once. Off it, the rebuild is queued with
            // BeginInvoke, so the caller returns before TimeAmountList changes.
            if (Dispatcher.CheckAccess())
            {
                UpdateTimeAmountButtonCore();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() => UpdateTimeAmountButtonCore()));
            }
        }

        private void UpdateTimeAmountButtonCore()
        {
            try
            {
                List<int> arrTag = null;
                // Each interval type has its own day list; any other type leaves arrTag null.
                switch (IntervalType)
                {
                    case IntervalType.Second:
                        arrTag = m_objSetting.DaysForSec?.ToList();
                        break;
                    case IntervalType.Minute:
                        arrTag = m_objSetting.DaysForMin?.ToList();
                        break;
                    case IntervalType.Day:
                        arrTag = m_objSetting.DaysForDay?.ToList();
                        break;
                }

                // With no list for the type, the existing buttons stay.
                if (arrTag == null || arrTag?.Count == 0)
                {
                    return;
                }

                // The buttons are rebuilt unchecked, while CurrentTimeAmount keeps its value.
                TimeAmountList.Clear();

                for (int i = 0; i < arrTag.Count; i++)
                {
                    TimeAmountViewModel viewModel = new TimeAmountViewModel()
                    {
                        Amount = arrTag[i],
                        IsChecked = false,
                        ClickCommand = m_objTimeAmountClickCommand
                    };
                    TimeAmountList.Add(viewModel);
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true, methodName: "UpdateTimeAmountButtonCore");
            }
        }

        internal void SetTimeAmount(int iAmount)
        {
            OnTimeAmountClick(iAmount);
        }

        /// <summary>
        /// Needs a displayed chart. Only the button whose amount matches is checked, so an amount
        /// no button has unchecks them all.
        /// </summary>
        private void OnTimeAmountClick(int iAmount)
        {
            try
            {
                m_objLog.WriteLog($"Amount:{iAmount}", methodName: "OnTimeAmountClick");
                TechnicalChartViewModel objViewModel;
                lock (m_objLock_TechnicalCharts)
                {
                    objViewModel = TechnicalCharts.FirstOrDefault();
                }
                if (objViewModel == null)
                {
                    m_objLog.WriteLog("cannot find the chart", methodName: "OnTimeAmountClick");
                    return;
                }

                for (int i = 0; i < TimeAmountList.Count; i++)
                {
                    TimeAmountList[i].IsChecked = TimeAmountList[i].Amount == iAmount;
                }

                CurrentTimeAmount = iAmount;
                // The drag flag is cleared because the range change below goes through
                // OnVisibleRange. With the flag still set and a nonzero amount, that path would
                // call this method again with 0.
                m_bIsMouseDown = false;
                // A nonzero amount sets the range from its start-of-days index to the last index
                // plus a 20 % margin. An amount of 0 leaves the range as it is.
                if (iAmount != 0)
                {
                    int iMaxValue = GetMaxSeriesCount();
                    int iMin = objViewModel.GetStartIndexByDays(iAmount);
                    int iRangeSpan = iMaxValue - iMin;
                    int iMax = iMaxValue + Convert.ToInt32(iRangeSpan * 0.2);
                    UpdateVisibleRange(iMin, iMax);
                }
                ProcessInsufficientData();
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true, methodName: "OnTimeAmountClick");
            }
        }

        private void GoToLastPoint()
        {
            try
            {
                m_objLog.WriteLog("", methodName: "GoToLastPoint");
                // The time amount is cleared first so ShowLastPoint uses the default span.
                OnTimeAmountClick(0);
                ShowLastPoint();
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true, methodName: "GoToLastPoint");
            }
        }

        /// <summary>
        /// 還原指定圖表及時線, 並將散落在SourceData中的資料按照IntervalType及Interval整合後, 寫入各個DataSeries
        /// </summary>
        /// <param name="strChartName"></param>
        /// <param name="strLineName"></param>
        /// <returns></returns>
        internal bool RestoreComplete(string strChartName, string strLineName, IntervalType enumIntervalType)
        {
            m_objLog.WriteLog($"Name:{strChartName}, LineName:{strLineName}, IntervalType:{enumIntervalType}", methodName: "RestoreComplete");
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                m_mapTechnicalCharts[strChartName].RestoreComplete(strLineName, enumIntervalType);
                // Fills gaps after the restore and redraws once nothing is loading.
                ProcessInsufficientData();
                return true;
            }
            else
            {
                m_objLog.WriteLog("the chart doesn't exist", methodName: "RestoreComplete");
                return false;
            }
        }

        /// <summary>
        /// Removes the line only; no gap filling or redraw follows here.
        /// </summary>
        internal bool DeleteLine(string strChartName, string strLineName)
        {
            m_objLog.WriteLog($"ChartName:{strChartName}, LineName:{strLineName}", methodName: "DeleteLine");
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                m_mapTechnicalCharts[strChartName].DeleteLine(strLineName);
                return true;
            }
            else
            {
                m_objLog.WriteLog("the chart doesn't exist", methodName: "DeleteLine");
                return false;
            }
        }

        /// <summary>
        /// An unknown chart returns false.
        /// </summary>
        internal bool ChangeLineIndex(string strChartName, string strLineName, int iIndex)
        {
            m_objLog.WriteLog($"ChartName:{strChartName}, LineName:{strLineName}", methodName: "ChangeLineIndex");
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                m_mapTechnicalCharts[strChartName].ChangeLineIndex(strLineName, iIndex);
                return true;
            }
            else
            {
                m_objLog.WriteLog("the chart doesn't exist", methodName: "ChangeLineIndex");
                return false;
            }
        }

        /// <summary>
        /// An unknown chart is ignored without a log entry.
        /// </summary>
        internal void SortLine(string strChartName, Comparison<ChartLineControlViewModel> comparer)
        {
            m_objLog.WriteLog($"ChartName:{strChartName}", methodName: "SortLine");
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                m_mapTechnicalCharts[strChartName].SortLine(comparer);
            }
        }

        /// <summary>
        /// An unknown chart returns an empty list.
        /// </summary>
        internal List<string> GetAllLineName(string strChartName)
        {
            m_objLog.WriteLog($"ChartName:{strChartName}", methodName: "GetAllLineName");
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                return m_mapTechnicalCharts[strChartName].GetAllLineName();
            }
            else
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// An unknown chart returns null.
        /// </summary>
        internal object GetLastValue(string strChartName, string strLineName)
        {
            m_objLog.WriteLog($"ChartName:{strChartName}, LineName:{strLineName}", methodName: "GetLastValue");
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                return m_mapTechnicalCharts[strChartName].GetLastValue(strLineName);
            }
            else
            {
                m_objLog.WriteLog("the chart doesn't exist", methodName: "GetLastValue");
                return null;
            }
        }

        internal void InjectQuoteService(IQuoteService service)
        {
            // The service is shared through GlobalDefine. The first non-null service is kept, and
            // later calls are ignored while one is set.
            if(GlobalDefine.QuoteService == null)
            GlobalDefine.QuoteService = service;
        }

        /// <summary>
        /// 設定股票代碼，為了抓QuoteService的假日判斷
        /// </summary>
        /// <param name="strSymbol"></param>
        internal void SetSymbol(string strSymbol)
        {
            // The time picker and GetFakeTimeByRealTime pass this to the trading-day and holiday
            // lookups.
            m_strSymbol = strSymbol;
        }

        #region Command

        /// <summary>
        /// The four command handlers here only re-raise the matching public event.
        /// </summary>
        private void OnOpenChartSetting()
        {
            SettingClick?.Invoke();
        }

        private void OnRequestAddNewLine(string strChartName)
        {
            RequestAddNewLine?.Invoke(strChartName);
        }

        private void OnRequestDeleteChart(string strChartName)
        {
            RequestDeleteChart?.Invoke(strChartName);
        }

        private void OnRequestSwitch(string strChartName)
        {
            RequestSwitch?.Invoke(strChartName);
        }

        private void OnFixedDaysClick(int iDays)
        {
            // Enters fixed-days mode. It needs a displayed chart, and an iDays of 0 is ignored.
            m_objLog.WriteLog($"FixedDays:{iDays}", methodName: "OnFixedDaysClick");

            TechnicalChartViewModel objViewModel;
            lock (m_objLock_TechnicalCharts)
            {
                objViewModel = TechnicalCharts.FirstOrDefault();
            }
            if (objViewModel == null)
            {
                m_objLog.WriteLog("cannot find the chart", methodName: "OnFixedDaysClick");
                return;
            }

            if (iDays == 0)
            {
                return;
            }

            // Hiding the buttons is what makes IsFixedDays true.
            IsShowTimeAmountButtons = false;
            FixedDays = iDays;
            CurrentTimeAmount = 0;

            // Forces 1-minute data. SetInterval returns early when the view is already at 1
            // minute, but UpdateChartInterval still converts every chart.
            SetInterval(1, IntervalType.Minute);

            UpdateChartInterval();
            lock (m_objLock_TechnicalCharts)
            {
                foreach (var chart in TechnicalCharts)
                {
                    // Today's trading times are filled in on each displayed chart before the start
                    // index is computed.
                    chart.FillAllSeriesTodayTradingTimes();
                }
            }
            // The range runs from the start of the fixed days to the last index. When the start is
            // not below the end, the limit keeps the current range start and UpdateVisibleRange
            // ignores the range.
            int iMin = objViewModel.GetStartIndexByDays(iDays);

            //只抓固定天數的區間，除了固定天數外，超過的點位範圍不需要刷新
            int iMaxValue = GetMaxSeriesCount();
            int iMax = iMaxValue - 1;
            int iVisibleMinLimit = iMin;
            m_objLog.WriteLog($"min:{iMin}, max:{iMax}", methodName: "OnFixedDaysClick");
            //跨日會讓固定日期的起始-最後資訊錯亂，造成max<=min的現象，暫時採取把start從原本的訊息帶入
            if (iMin >= iMax)
            {
                iVisibleMinLimit = VisibleRange.Min;
            }
            VisibleRangeLimit = new IndexRange(iVisibleMinLimit, iMax);

            UpdateVisibleRange(iMin, iMax);

            ProcessInsufficientData();

            FitChartTime();

            // Set without going through SetInterval, so no OnIntervalChanging is raised. Because
            // Interval now differs from 1, a later request for 1 minute passes the early returns
            // in OnIntervalChanged and SetInterval and takes the fixed-days exit path.
            Interval = 0;
        }

        internal void SetFixedDays(int iDays)
        {
            OnFixedDaysClick(iDays);
        }

        private void OnOpenTimePickerWindow()
        {
            try
            {
                // The picker needs the shared quote service and a symbol; without either it shows
                // a message and returns.
                if (GlobalDefine.QuoteService == null)
                {
                    MessageBox.Show("QuoteService is null");
                    return;
                }
                if (String.IsNullOrEmpty(m_strSymbol))
                {
                    MessageBox.Show("Symbol is null");
                    return;
                }
                TimePickerWindow window = new TimePickerWindow();
                window.Topmost = true;
                window.Owner = Window.GetWindow(this);
                int iMaxDays;
                // The first displayed chart supplies how many days back the picker may go,
                // depending on whether seconds or minutes are shown.
                if (IntervalType == IntervalType.Second)
                {
                    iMaxDays = this.m_objFirstChart.MaxDaysForSecond;//CurrentOpenTime
                }
                else
                {
                    iMaxDays = this.m_objFirstChart.MaxDaysForMinute;//CurrentOpenTime
                }

                // Starts from now and steps back iMaxDays - 1 trading days. For example, 5 days
                // means four steps back.
                DateTime daMinDate = DateTime.Now;
                DateTime daMaxDate = DateTime.Now.Date;
                for (int i = 0; i < iMaxDays - 1; i++)
                {
                    daMinDate = GlobalFunction.GetPreviousTradeTime(daMinDate, m_strSymbol, false);
                }
                // The enabled range runs from that day to today at midnight.
                window.timePicker.SetEnabledTimeRange(daMinDate.Date, daMaxDate);
                // Walks day by day up to and including today. Each holiday is disabled from
                // midnight to the last tick of that day.
                while (daMinDate.Date <= daMaxDate)
                {
                    if (GlobalFunction.IsHoliday(daMinDate, m_strSymbol))
                    {
                        window.timePicker.SetDisableTimeRange(daMinDate.Date, daMinDate.Date.AddDays(1).AddTicks(-1));
                    }
                    daMinDate = daMinDate.AddDays(1);
                }
                if (window.ShowDialog() == true)
                {
                    //表格的最小日期
                    if (this.m_objFirstChart != null)
                    {
                        DateTime daStartTime = this.m_objFirstChart.GetStartTime();
                        DateTime daEndTime = window.DateTime;
                        int index = 0;
                        bool isFakeTime = false;
                        //使用者選到交易時間，還是0點
                        if (window.timePicker.TimeInputType == M2TimePicker.TimeInputType.Day)
                        {
                            if (GlobalFunction.GetOpenTime(m_objSetting.TradingTimeInfo, this.IntervalType, this.Interval, out var daOpenTime)) //CurrentOpenTime
                            {
                                daEndTime = new DateTime(daEndTime.Year, daEndTime.Month, daEndTime.Day, daOpenTime.Hour, daOpenTime.Minute, daOpenTime.Second);
                            }
                        }
                        // Times inside the loaded data are looked up directly. Earlier times are
                        // first mapped onto the blank-data timeline by GetFakeTimeByRealTime, and
                        // the result is flagged.
                        if (daEndTime >= daStartTime)//使用者選的年月日還在資料範圍內
                        {
                            index = this.m_objFirstChart.GetIndexByTime(daEndTime);
                        }
                        else
                        {
                            DateTime fakeEndTime = GetFakeTimeByRealTime(daEndTime);
                            index = this.m_objFirstChart.GetIndexByTime(fakeEndTime);
                            isFakeTime = true;
                        }
                        m_objLog.WriteLog($"Jump to:{daEndTime}, timepicker time:{window.DateTime}, startTime:{daStartTime}, index:{index}", methodName: "OnOpenTimePickerWindow");
                        // An index of -1 aborts without changing anything.
                        if (index == -1)
                        {
                            return;
                        }
                        //把TimeAmount調成0，避免一點擊時間選擇就跳回最新時間的奇怪事件
                        OnTimeAmountClick(0);

                        // The window runs from the picked index to the first chart's last index
                        // plus a 20 % margin, and is at least m_iMinVisibleRange wide.
                        int iMaxValue = this.m_objFirstChart.GetMaxSeriesCount();
                        int iMin = index;
                        int iRangeSpan = iMaxValue - iMin;
                        int iMax = iMaxValue + Convert.ToInt32(iRangeSpan * 0.2);
                        if (iMax - iMin < m_iMinVisibleRange)
                        {
                            iMax = iMin + m_iMinVisibleRange;
                        }

                        if (isFakeTime)
                        {
                            // The loading flag is set directly. When ProcessInsufficientData later
                            // finds no chart loading, it takes the loading-finished branch.
                            m_objModel.IsLoading = true;
                            LoadingBarChanged?.Invoke();

                            //判斷有無開啟固定批量功能
                            if (IsFixedDays)
                            {
                                //需要清除固定批量的殘留資料
                                ClearAllChartFilledTimes();

                                VisibleRangeLimit = null;
                                this.FixedDays = 0;
                                this.SetInterval(1, IntervalType.Minute);
                                IsShowTimeAmountButtons = true;
                                UpdateLine(false);
                            }
                            // Written directly to the model, so the range is not clamped. Gap
                            // filling then loads data for the earlier time.
                            m_objModel.VisibleRange = new IndexRange(iMin, iMax);
                            RaisePropertyChanged(nameof(VisibleRange));
                            ProcessInsufficientData();
                        }
                        else
                        {
                            if (IsFixedDays)
                            {
                                //需要清除固定批量的殘留資料
                                ClearAllChartFilledTimes();

                                VisibleRangeLimit = null;
                                this.FixedDays = 0;
                                this.SetInterval(1, IntervalType.Minute);
                                IsShowTimeAmountButtons = true;
                                UpdateLine(false);
                            }
                            // For a time inside the loaded data, the range is set and announced
                            // without gap filling.
                            m_objModel.VisibleRange = new IndexRange(iMin, iMax);
                            RaisePropertyChanged(nameof(VisibleRange));

                        }
                        this.UpdateAnnotations();

                    }
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", methodName: "OnOpenTimePickerWindow");
            }
        }
        /// <summary>
        /// Counts how many trading days back the real date lies by stepping back from today. It
        /// then goes the same number of calendar days back from the last date in the blank-data
        /// table for the current interval, keeping the real time of day.
        /// </summary>
        private DateTime GetFakeTimeByRealTime(DateTime realTime)
        {
            // Without a displayed chart, the real time is returned unchanged.
            if (this.m_objFirstChart == null)
            {
                return realTime;
            }
            int iDayFromMarket = 0;
            DateTime todayTime = DateTime.Now.Date;
            while (realTime.Date < todayTime)
            {
                todayTime = GlobalFunction.GetPreviousTradeTime(todayTime, this.m_strSymbol, false);
                iDayFromMarket++;
            }
            SortedDictionary<DateTime, PointData> fakeList;
            // Second charts use the table keyed by interval and Second; every other type uses the
            // Minute table.
            if (this.IntervalType == IntervalType.Second)
            {
                fakeList = this.m_objFirstChart.MapBlankData[$"{this.Interval}-{IntervalType.Second}"];
            }
            else
            {
                fakeList = this.m_objFirstChart.MapBlankData[$"{IntervalType.Minute}"];
            }
            todayTime = fakeList.Last().Key.Date;
            // For example, a real time two trading days back at 10:30 maps to the table's last
            // date minus 2 days, at 10:30.
            DateTime fakeEndTime = todayTime.AddDays(-iDayFromMarket);
            fakeEndTime = new DateTime(fakeEndTime.Year, fakeEndTime.Month, fakeEndTime.Day, realTime.Hour, realTime.Minute, realTime.Second);
            return fakeEndTime;
        }
        #endregion Command

        #region INotifyPropertyChanged Members

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this without
        /// an argument.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string strPropertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strPropertyName));
        }

        #endregion
        internal void CacheVisibleRange()
        {
            // Stores the current range for one later ResotreVisibleRange.
            visibleRangeBak = VisibleRange;
        }

        internal void ResotreVisibleRange()
        {
            // Restoring goes through the VisibleRange setter, so the saved range is clamped
            // against the current data. The backup is then cleared, so a second restore does
            // nothing.
            if (visibleRangeBak != null)
            {
                VisibleRange = visibleRangeBak as IndexRange;
                visibleRangeBak = null;
            }
        }
        private void ScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Turns the wheel into horizontal scrolling: wheeling down moves right. Marking the
            // event handled stops the viewer from also scrolling vertically.
            ScrollViewer sv = (ScrollViewer)sender;
            if (e.Delta < 0)
                sv.LineRight();
            else
                sv.LineLeft();
            e.Handled = true;
        }
        private void ClearAllChartFilledTimes()
        {
            // Clears filled trading times on the displayed charts only.
            lock (m_objLock_TechnicalCharts)
            {
                foreach (var chart in TechnicalCharts)
                {
                    chart.ClearAllSeriesFilledTradingTimes();
                }
            }
        }

        #endregion TimeAmount

        #endregion 時間設定

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Toggles between Price and PriceAndPercentage; any other display type goes back to
            // Price.
            if (this.YAxisDisplayType == YAxisDisplayType.Price)
            {
                this.YAxisDisplayType = YAxisDisplayType.PriceAndPercentage;
            }
            else
            {
                this.YAxisDisplayType = YAxisDisplayType.Price;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose the whole TimelineChartView
        /// </summary>
        public void Dispose()
        {
            // The titles are copied first because DeleteChart removes entries from the map during
            // the loop. The last deletion leaves TechnicalCharts empty through FitAllChart.
            foreach (var strName in m_mapTechnicalCharts.Keys.ToList())
            {
                this.DeleteChart(strName);
            }

            // Resets the view state to the constructor's values, except that the Y-axis display
            // ends as None. The IntervalType setter rebuilds the buttons if the type changes.
            this.VisibleRangeLimit = null;
            this.FixedDays = 0;
            this.CurrentTimeAmount = 0;
            this.Interval = 1;
            this.IntervalType = IntervalType.Minute;
            this.IsShowTimeAmountButtons = true;
            m_objModel.IsLoading = false;
            this.Mode = ChartMode.None;
            this.YAxisDisplayType = YAxisDisplayType.None;
        }

        #region Chart chevron

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The left arrow shows once the bar has scrolled away from its start.
            if (e.HorizontalOffset > 0)
            {
                BottomBarScrollViewLeftArrow.Visibility = Visibility.Visible;
            }
            else
            {
                BottomBarScrollViewLeftArrow.Visibility = Visibility.Hidden;
            }

            // The right arrow hides when the viewport reaches the end of the content.
            if (e.HorizontalOffset + e.ViewportWidth >= e.ExtentWidth)
            {
                BottomBarScrollViewRightArrow.Visibility = Visibility.Hidden;
            }
            else
            {
                BottomBarScrollViewRightArrow.Visibility = Visibility.Visible;
            }
        }

        #endregion Chart chevron

        /// <summary>
        /// The pane's mouse events run the same commands the XAML binds, with no parameter.
        /// </summary>
        private void PART_ChartPaneView_MouseMove(object sender, MouseEventArgs e) => ChartMouseMoveCommand.Execute(null);

        private void PART_ChartPaneView_MouseLeave(object sender, MouseEventArgs e) => ChartMouseLeaveCommand.Execute(null);

        private void PART_ChartPaneView_MouseDown(object sender, MouseButtonEventArgs e) => ChartMouseDownCommand.Execute(null);

        private void PART_ChartPaneView_MouseUp(object sender, MouseButtonEventArgs e) => ChartMouseUpCommand.Execute(null);

        private void PART_ChartPaneView_Loaded(object sender, RoutedEventArgs e)
        {
            // Hands the loaded surface to its view model when its DataContext is a chart view
            // model.
            if (sender is SciChartSurface scichart)
            {
                if (scichart.DataContext is TechnicalChartViewModel vm)
                {
                    vm.SciChartSurface = scichart;
                }
            }
        }

        /// <summary>
        /// With IsYAxisZeroCenter the primary Y axis is kept symmetric around zero, e.g. [-3, 10]
        /// becomes [-10, 10].
        /// </summary>
        private void primaryAxis_VisibleRangeChanged(object sender, VisibleRangeChangedEventArgs e)
        {
            // Nothing happens when zero-centering is off, the sender is not a numeric axis, or
            // there is no new range.
            if (!IsYAxisZeroCenter || !(sender is NumericAxis axis) || e.NewVisibleRange == null)
            {
                return;
            }

            var range = e.NewVisibleRange.AsDoubleRange();
            var dMax = Math.Max(Math.Abs(range.Min), Math.Abs(range.Max));
            // Setting the symmetric range raises this event again. That second call finds the
            // range already symmetric and stops.
            if (range.Min != -dMax || range.Max != dMax)
            {
                axis.VisibleRange = new DoubleRange(-dMax, dMax);
            }
        }

        #endregion IDisposable Members

        #endregion Private Methods
    }
}
