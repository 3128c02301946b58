/*
 * Backs a volatility-trend chart panel for WPF binding. Most bindable state lives in one
 * VTVolatilityGraph model object: each property setter writes to it and raises PropertyChanged,
 * and some setters also recompute the next-bar time, run a mode or time-span handler, or redraw
 * lines and annotations. The constructor sets the starting flags and builds every command. It
 * reads widget permissions and the quote type to decide which interval and export options appear,
 * subscribes to a chart-position event platform, and starts a one-second timer that drives the
 * next-bar countdown. Dispose removes the quote-service and chart handlers, disposes each listed
 * chart and stops the timer.
 */
using Newtonsoft.Json.Linq;
using Prism.Events;
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Data.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using VolatilityTrend2.Charts;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Interfaces;
using VolatilityTrend2.Models;
using VolatilityTrend2.Providers;
using VolatilityTrend2.Utilities;
using VolatilityTrend2.Views;

namespace VolatilityTrend2.ViewModels
{
    public partial class VTVolatilityGraphViewModel : BindableBase, IDisposable, IMainViewModelProperty
    {
        #region IMainViewModelProperty
        /// <summary>
        /// default(DateTime) means no countdown is running. The timer tick advances NextBarTimeFrom
        /// only while it differs from default, and resets both bounds to default once the current
        /// time falls outside trading time.
        /// </summary>
        public DateTime NextBarTimeFrom { get; set; } = default(DateTime);
        public DateTime NextBarTimeTo { get; set; } = default(DateTime);

        /// <summary>
        /// Built once in the constructor around OnProductInfoVisible and exposed read-only through
        /// ProductInfoVisibleCommand.
        /// </summary>
        private readonly RelayCommand m_objProductInfoVisibleCommand;
        public ICommand ProductInfoVisibleCommand
        {
            get
            {
                return m_objProductInfoVisibleCommand;
            }
        }

        public CalculateUnderlyingChart CalculateUnderlyingChart { get; set; }

        public UnderlyingChart UnderlyingChart { get; set; }

        public SpreadChart SpreadChart { get; set; }

        public CC_Chart CC_Chart { get; set; }

        public CPSkewPercentileChart CPSkewPercentileChart { get; set; }

        public IVPercentileChart IVPercentileChart { get; set; }

        public SpreadPercentileChart SpreadPercentileChart { get; set; }

        public IVChart IVChart { get; set; }

        public CPSkewChart CPSkewChart { get; set; }

        public CPIV25Chart CPIV25Chart { get; set; }

        public ATMSTDChart ATMSTDChart { get; set; }

        public ATMSTDTVChart ATMSTDTVChart { get; set; }

        public FIVChart FIVChart { get; set; }

        public TailChart TailChart { get; set; }

        public D25STDChart D25STDChart { get; set; }

        public D25STDTVChart D25STDTVChart { get; set; }

        public CPSkewDifferenceChart CPSkewDifferenceChart { get; set; }

        public CPSkewDifferenceChart2 CPSkewDifferenceChart2 { get; set; }
        /// <summary>
        /// Read from the module-level global setting on every access. Only the value 1 gives true;
        /// 0 or any other value gives false.
        /// </summary>
        public bool UseDirectX { get { return VolatilityTrend2Module.m_objIGobalSetting.UseDirectX == 1; } }
        public VolatilityTrend2ViewModel ParentViewModel { get; set; }
        public int UniKey { get; private set; }
        public int LowerBoundVisibleMin { get; set; }

        /// <summary>
        /// Because the delegate returns a value, invoking it with several subscribers returns only
        /// the last handler's Size.
        /// </summary>
        public event Func<Size> OnGetControllerSize;
        #endregion

        /// <summary>
        /// Backing store for nearly every bindable property below. It is field-initialized, so it
        /// already exists when the constructor body assigns properties.
        /// </summary>
        private readonly VTVolatilityGraph m_objModel = new VTVolatilityGraph();
        private Utilities.SeriesColorManager m_objColorManager;
        /// <summary>
        /// The quote service and global setting are copied from static module fields when the
        /// instance is created. If those fields are reassigned later, this instance keeps the
        /// earlier references.
        /// </summary>
        private readonly IQuoteService m_objQuoteService = VolatilityTrend2Module.m_objQuoteService;
        private readonly IGobalSetting m_objIGobalSetting = VolatilityTrend2Module.m_objIGobalSetting;
        private JObject m_objWidgetSetting;
        private readonly object m_objWidgetSettingLock = new object();
        private Size m_daLastChartSize;
        /// <summary>
        /// Replaced in the constructor with an instance whose FilterIVOut is taken from
        /// ChartSetting.MainControl.
        /// </summary>
        private ChartSettingViewModel m_objChartSetting = null;
        private ClassTypeInfo m_objInfoBak = null;
        private ChartMode m_chartModeBak;
        private readonly object m_objMonthBakLock = new object();
        /// <summary>
        /// The eleven chart types that form the greeks group. A new chart class joins neither this
        /// group nor the percentile group unless it is listed in one of the arrays.
        /// </summary>
        private readonly Type[] _greeksChartType = new Type[]
{
typeof(Charts.IVChart),
typeof(Charts.CPSkewChart),
typeof(Charts.CPIV25Chart),
typeof(Charts.ATMSTDChart),
typeof(Charts.ATMSTDTVChart),
typeof(Charts.FIVChart),
typeof(Charts.TailChart),
typeof(Charts.D25STDChart),
typeof(Charts.D25STDTVChart),
typeof(Charts.CPSkewDifferenceChart),
typeof(Charts.CPSkewDifferenceChart2),
};
        /// <summary>
        /// The three percentile chart types, kept separate from the greeks group above.
        /// </summary>
        private readonly Type[] _percentileChartType = new Type[]
        {
          typeof(IVPercentileChart),
          typeof(CPSkewPercentileChart),
          typeof(SpreadPercentileChart),
        };

        /// <summary>
        /// Starts as an empty array rather than null, so Dispose's foreach simply runs zero times
        /// when no charts were ever created.
        /// </summary>
        private TechnicalChartViewModel[] _chartList = new TechnicalChartViewModel[] { };

        /// <summary>
        /// Keys come from nameof, so each key equals its property's name, e.g. "IVChart". Renaming
        /// a chart property renames its key. Five of the eighteen entries start visible. A
        /// duplicate key would make the initializer throw at construction, and the indexer throws
        /// for any name that is missing.
        /// </summary>
        private readonly Dictionary<string, bool> _chartDefaultVisible
        = new Dictionary<string, bool>
        {
            { nameof(CalculateUnderlyingChart), false },
            { nameof(UnderlyingChart), false},
            { nameof(ATMSTDChart), false},
            { nameof(ATMSTDTVChart), true},
            { nameof(FIVChart), false },
            { nameof(TailChart), false },
            { nameof(D25STDChart), false },
            { nameof(D25STDTVChart), false },
            { nameof(IVChart), true },
            { nameof(CPSkewChart), true },
            { nameof(CPIV25Chart), true },
            { nameof(CPSkewDifferenceChart), false },
            { nameof(SpreadChart), true },
            { nameof(CC_Chart), false },
            { nameof(CPSkewPercentileChart), false },
            { nameof(IVPercentileChart), false },
            { nameof(SpreadPercentileChart), false },
            { nameof(CPSkewDifferenceChart2), false }
        };

        private Dictionary<string, SortedDictionary<DateTime, double>> m_blankData;

        private const string DARK_THEME_GROUP = "Group_1";
        private const string LIGHT_THEME_GROUP = "Group_2";

        /// <summary>
        /// Width of the starting visible window; the constructor sets VisibleRange to the index
        /// range 0 to 1.
        /// </summary>
        private readonly int m_iMinVisibleRange = 1;
        /// <summary>
        /// Filled by CreateMonthAlias under both the full month string and the string without its
        /// first two characters.
        /// </summary>
        private Dictionary<string, string> _aliasByMonth = new Dictionary<string, string>();
        public ThemeColor ThemeColor;
        private string m_strVarietyNameCode = "";
        private string m_strUnderlyingSymbol = "";
        /// <summary>
        /// Passed to GlobalFunction.CanDraw on every timer tick to decide whether the countdown
        /// should keep running.
        /// </summary>
        private List<TradingTimeInfo> m_arrTradingTimeInfo = new List<TradingTimeInfo>();
        private List<String> m_arrMonthBak = new List<string>();
        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher of the thread that created it, so the
        /// countdown handler runs on that thread.
        /// </summary>
        private readonly DispatcherTimer m_nextBarCountDownTimer;
        /// <summary>
        /// Passed to UpdateNextBarTime whenever Interval or IntervalType changes, so the next-bar
        /// time is rebuilt from the latest underlying time.
        /// </summary>
        private DateTime m_latestUnderlyingTime;
        private readonly Dictionary<string, string> m_mapUnderlyingG = new Dictionary<string, string>();
        private readonly Dictionary<string, string> m_mapUnderlyingF = new Dictionary<string, string>();
        private readonly Dictionary<string, string> m_mapUnderlyingF_Mix = new Dictionary<string, string>();
        private readonly Dictionary<string, string> m_mapUnderlying = new Dictionary<string, string>();

        #region Task

        private CancellationTokenSource quoteTokenSource;
        private CancellationTokenSource greeksTokenSource;
        private CancellationTokenSource spreadQuoteTokenSource;
        #endregion

        /// <summary>
        /// Property assignments here go through their setters, so setters that have side effects
        /// (Interval, IntervalType, TimeAmount) run them during construction.
        /// </summary>
        public VTVolatilityGraphViewModel()
        {
            m_objProductInfoVisibleCommand = new RelayCommand(OnProductInfoVisible);
            IsShowFiveDay = false;
            IsShowThirtyDay = false;
            m_bIsSciChartInitialized = false;
            IsShowSecInterval = false;
            m_bIsMouseDown = false;
            m_bIsMouseScrolling = false;
            IsShowGoToLastPoint = false;
            m_bIsLoading = false;
            IsShowOutputMenu = false;
            IsLockScreen = true;
            // FilterIVOut is fetched once here, so later changes in MainControl are not picked up
            // by this instance.
            m_objChartSetting = new ChartSettingViewModel
            {
                FilterIVOut = ChartSetting.MainControl.GetFilterIvOut()
            };

            m_objFixedDaysClickCommand = new DelegateCommand<int>(OnFixedDaysClick);
            m_objGraphVisibleChangedCommand = new DelegateCommand<Enums.Chart>(OnGraphVisibleChanged);
            m_objGraphPropertyChangedCommand = new DelegateCommand<String>(OnGraphPropertyChanged);
            m_objRefreshChartDataCommand = new DelegateCommand<String>(OnRefreshChartData);
            m_objPopupChartCommand = new DelegateCommand<Enums.Chart>(OnPopupChart);
            m_objThemeColorMenuClickCommand = new DelegateCommand<ThemeColorMenuViewModel>(OnThemeColorMenuClicked);
            m_objExportDataCommand = new RelayCommand(OnExportData);
            m_objGoToLastPointCommand = new RelayCommand(OnGoToLastPoint);
            m_objChartMouseMoveCommand = new RelayCommand(OnChartMouseMove);
            m_objChartMouseLeaveCommand = new RelayCommand(OnChartMouseLeave);
            m_objChartMouseDownCommand = new RelayCommand(OnChartMouseDown);
            m_objChartMouseUpCommand = new RelayCommand(OnChartMouseUp);
            m_objOpenChartSettingCommand = new RelayCommand(OnOpenChartSetting);
            m_objOpenTimePickerWindowCommand = new RelayCommand(OnOpenTimePickerWindow);
            // Written straight to the model because the VisibleRange setter returns early while
            // UnderlyingChart is null, which it still is here.
            m_objModel.VisibleRange = new IndexRange(0, m_iMinVisibleRange);
            XAxisLabelProvider = new XAxisLabelProvider();
            // When the value differs from the model's current one, these setters call
            // UpdateNextBarTime with m_latestUnderlyingTime, which has not been assigned yet and
            // so is default(DateTime).
            Interval = 1;
            IntervalType = IntervalType.Minute;
            TimeAmount = TimeAmount.None;
            IsShowTimeAmountButtons = true;
            // Each permission enables its option only when the string equals "1"; null, "0" or
            // anything else leaves the option hidden.
            var strAllowSec = m_objIGobalSetting.GetWidgetPermission("VolatilityTrend2-AllowSec");
            var strAllowOutputData = m_objIGobalSetting.GetWidgetPermission("VolatilityTrend2-AllowOutputData");
            WriteLog($"[permission] AllowSec:{strAllowSec}, AllowOutputData:{strAllowOutputData}, QuoteType:{m_objIGobalSetting.QuoteType}", false);
            // With the Nonreal quote type the five-day and thirty-day buttons are shown; otherwise
            // they keep the false value set above.
            if (m_objIGobalSetting.QuoteType == QuoteTypeEnum.Nonreal)
            {
                IsShowFiveDay = true;
                IsShowThirtyDay = true;
            }
            if (strAllowSec == "1")
            {
                IsShowSecInterval = true;
            }
            if (strAllowOutputData == "1")
            {
                IsShowOutputMenu = true;
            }
            // The platform is fetched by its string key and subscribed to UpdateChartStatus;
            // Dispose unsubscribes the same handler.
            m_objChartPositionChangedEventPlatform = VolatilityTrend2Module.m_objEventPlatformFactory.FetchEventPlatform("VolatilityTrend2.ChartPositionSettingChartPositionChanged");
            m_objChartPositionChangedEventPlatform.Subscribe(UpdateChartStatus);

            // The timer starts at once and keeps ticking whether or not a countdown exists; the
            // tick handler checks the default-date flag itself.
            m_nextBarCountDownTimer = new DispatcherTimer();
            m_nextBarCountDownTimer.Interval = TimeSpan.FromSeconds(1);
            m_nextBarCountDownTimer.Tick += NextBarCountDownTimer_Tick;
            m_nextBarCountDownTimer.Start();
        }

        #region Change Language
        /// <summary>
        /// Each call builds a new collection with two entries, Dark then Light, whose headers come
        /// from the language resources and which share one click command. Because the new
        /// collection is always a different reference, the setter raises PropertyChanged and the
        /// view picks up fresh headers after a language change. If an exception occurs, it is
        /// logged and the menu may keep only the items already added.
        /// </summary>
        public void InitalThemeColorMenu()
        {
            try
            {
                ThemeColorMenu = new ObservableCollection<ThemeColorMenuViewModel>();
                var objMenu = new ThemeColorMenuViewModel();
                objMenu.Header = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.DarkColor");
                objMenu.ThemeColorType = ThemeColor.Dark;
                objMenu.ClickCommand = m_objThemeColorMenuClickCommand;
                ThemeColorMenu.Add(objMenu);

                objMenu = new ThemeColorMenuViewModel();
                objMenu.Header = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.LightColor");
                objMenu.ThemeColorType = ThemeColor.Light;
                objMenu.ClickCommand = m_objThemeColorMenuClickCommand;
                ThemeColorMenu.Add(objMenu);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "InitalThemeColorMenu");
            }
        }
        #endregion

        /// <summary>
        /// Tasks are torn down before the quote-service handlers are removed. All steps share one
        /// try block, so an exception in an earlier step skips every later one, including stopping
        /// the timer and unsubscribing from the event platform.
        /// </summary>
        public void Dispose()
        {
            try
            {
                DisposeTasks();
                m_objQuoteService.On1SecGreeksData -= On1SecGreeksData;
                m_objQuoteService.OnMinGreeksData -= OnMinGreeksData;
                m_objQuoteService.On1SecData -= On1SecData;
                m_objQuoteService.OnMinKData -= OnMinKData;
                m_objQuoteService.OnGreeksData -= OnGreeksData;
                m_objQuoteService.OnQuoteData -= OnQuoteData;
                // The chart properties may never have been assigned, hence the null checks.
                // IVChart carries two OnParamChanged handlers, and both are removed.
                if (CC_Chart != null)
                {
                    CC_Chart.OnParamChanged -= CC_Chart_OnParamChanged;
                }
                if (IVChart != null)
                {
                    IVChart.OnParamChanged -= ProcessInsufficientData;
                    IVChart.OnParamChanged -= IVChart_OnParamChanged;
                }
                // Each chart is detached from OnChartSettingChanged before it is disposed.
                foreach (var objChart in _chartList)
                {
                    objChart.SettingChanged -= OnChartSettingChanged;
                    objChart.Dispose();
                }
                m_nextBarCountDownTimer.Stop();
                m_objChartPositionChangedEventPlatform?.Unsubscribe(UpdateChartStatus);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "Dispose");
            }
        }

        /// <summary>
        /// Runs once per second on the dispatcher thread. It does nothing while NextBarTimeFrom is
        /// default.
        /// </summary>
        private void NextBarCountDownTimer_Tick(object sender, EventArgs e)
        {
            if (NextBarTimeFrom != default(DateTime))
            {
                // Advances by the timer's own interval, for example 1 second per tick, so the
                // countdown stays in step with the tick rate.
                NextBarTimeFrom = NextBarTimeFrom.AddSeconds(m_nextBarCountDownTimer.Interval.TotalSeconds);
                // Outside drawable trading time both bounds return to default, and later ticks
                // skip the countdown until something sets NextBarTimeFrom again.
                if (!GlobalFunction.CanDraw(m_arrTradingTimeInfo, DateTime.Now, false))
                {
                    NextBarTimeFrom = default(DateTime);
                    NextBarTimeTo = default(DateTime);
                }
                // Still called after a reset, so the countdown annotation reflects the cleared
                // state on that tick.
                UpdateCountDownAnnotations();
            }
        }

        /// <summary>
        /// Sets the flag that the constructor initialized to false.
        /// </summary>
        public void OnSciChartInitialized()
        {
            m_bIsSciChartInitialized = true;
        }

        /// <summary>
        /// Returns the number of decimal places in the smaller of two tick sizes: one for the
        /// symbol built from the first symbol's F-underlying and underlying, and one for the plain
        /// underlying. For example, 0.01 and 0.005 give a minimum of 0.005, whose text "0.005"
        /// splits into "0" and "005", so the result is 3. A null objInfo or an empty symbol set
        /// returns 0, and so does any exception, which is logged.
        /// </summary>
        private int GetSpreadTickSize(ClassTypeInfo objInfo)
        {
            try
            {
                var objSymbolInfo = objInfo?.SymbolInfoHashSet?.FirstOrDefault();
                if (objSymbolInfo != null)
                {
                    string strUnderlyingF = TCoreAPI.Util.GetUnderlying_F(objSymbolInfo.Symbol);
                    string strUnderlying = TCoreAPI.Util.GetUnderlying(objSymbolInfo.Symbol);
                    decimal dFTickSize;
                    // A failed TryParse leaves the value at 0. If the other tick size is positive,
                    // Math.Min then picks 0, whose text has no '.', and the method returns 0.
                    decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(GlobalFunction.GetUSymbol(strUnderlyingF, strUnderlying)).TickSize, out dFTickSize);
                    decimal dTickSize;
                    decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(strUnderlying).TickSize, out dTickSize);
                    // decimal keeps the scale of the text it parsed, so a tick size written as
                    // "0.50" counts 2 places, not 1.
                    string strMinTickSize = Math.Min(dFTickSize, dTickSize).ToString();
                    WriteLog($"Symbol:{objSymbolInfo.Symbol}, TickSize:{dTickSize}, F_TickSize:{dFTickSize}", false, "GetSpreadTickSize");
                    // A whole-number minimum such as 1 has no '.', yields a single part and falls
                    // through to return 0.
                    var arrParts = strMinTickSize.Split('.');
                    if (arrParts.Length == 2)
                    {
                        return arrParts[1].Length;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "GetSpreadTickSize");
            }
            return 0;
        }

        /// <summary>
        /// Works only on exactly four months and assigns HOT, HOT2, QUT and QUT2 by position; with
        /// any other count it returns without changing anything. Entries from earlier calls are not
        /// cleared, only overwritten where keys repeat.
        /// </summary>
        private void CreateMonthAlias(List<string> monthList)
        {
            try
            {
                if (monthList.Count != 4)
                {
                    return;
                }
                for (int i = 0; i < monthList.Count; i++)
                {
                    string strAlias;
                    switch (i)
                    {
                        case 0:
                            strAlias = "HOT";
                            break;
                        case 1:
                            strAlias = "HOT2";
                            break;
                        case 2:
                            strAlias = "QUT";
                            break;
                        case 3:
                            strAlias = "QUT2";
                            break;
                        // Never reached, because the loop index stays between 0 and 3.
                        default:
                            strAlias = "";
                            break;
                    }
                    _aliasByMonth[monthList[i]] = strAlias;
                    // Adds a second key with the first two characters dropped; for example,
                    // "202406" is also stored as "2406". A month string shorter than two
                    // characters throws, the exception is logged, and the aliases already written
                    // stay in place.
                    _aliasByMonth[monthList[i].Substring(2)] = strAlias;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), false, "CreateMonthAlias");
            }
        }

        #region Clean up

        /// <summary>
        /// The properties below follow one pattern: they read from and write to m_objModel, and
        /// they raise PropertyChanged (named through BindableBase's caller-member default) only
        /// when the value actually changes. FixedDays and ExportingMessage skip the equality check
        /// and raise on every assignment.
        /// </summary>
        public ObservableCollection<ThemeColorMenuViewModel> ThemeColorMenu
        {
            get
            {
                return m_objModel.ThemeColorMenu;
            }
            set
            {
                if (m_objModel.ThemeColorMenu == value)
                {
                    return;
                }
                m_objModel.ThemeColorMenu = value;
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<TechnicalChartViewModel> TechnicalCharts
        {
            get
            {
                return m_objModel.TechnicalCharts;
            }
            set
            {
                if (m_objModel.TechnicalCharts == value)
                {
                    return;
                }
                m_objModel.TechnicalCharts = value;
                RaisePropertyChanged();
            }
        }

        public XAxisLabelProvider XAxisLabelProvider
        {
            get
            {
                return m_objModel.XAxisLabelProvider;
            }
            set
            {
                if (m_objModel.XAxisLabelProvider == value)
                {
                    return;
                }
                m_objModel.XAxisLabelProvider = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The getter returns the model's range, but the setter does not write it there; the
        /// clamped bounds go to AdjustSciChartVisibleRange instead.
        /// </summary>
        public IndexRange VisibleRange
        {
            get
            {
                return m_objModel.VisibleRange;
            }
            set
            {
                // Every incoming range is ignored until UnderlyingChart has been assigned.
                if (UnderlyingChart == null)
                {
                    return;
                }
                // A range change that arrives during a mouse drag or a scroll unpins the left
                // edge. It also resets any chosen time span to None, which through the TimeAmount
                // setter runs OnTimeAmount.
                if (m_bIsMouseDown || m_bIsMouseScrolling)
                {
                    m_bIsPinVisibleMin = false;
                    if (TimeAmount != TimeAmount.None)
                    {
                        TimeAmount = TimeAmount.None;
                    }
                }
                int Min = value.Min;
                int Max = value.Max;
                // Negative bounds are clamped to 0: (-5, 20) becomes (0, 20) and (-3, -1) becomes
                // (0, 0). The code does not check whether Min exceeds Max.
                if (Min < 0)
                {
                    Min = 0;
                }
                if (Max < 0)
                {
                    Max = 0;
                }
                AdjustSciChartVisibleRange(Min, Max);
                // Raised on every accepted set, even when the bounds have not changed.
                RaisePropertyChanged();
                // A non-default Mode redraws the line for fixed-days or time-span display, while
                // the default Mode refreshes only the annotations.
                if (Mode != default(ChartMode))
                {
                    UpdateLine(IsFixedDays);
                }
                else
                {
                    UpdateAnnotations();
                }
            }
        }

        public bool ChartVerticalLineVisible
        {
            get
            {
                return m_objModel.ChartVerticalLineVisible;
            }
            set
            {
                if (m_objModel.ChartVerticalLineVisible == value)
                {
                    return;
                }
                m_objModel.ChartVerticalLineVisible = value;
                RaisePropertyChanged();
            }
        }

        public bool ChartHorizontalLineVisible
        {
            get
            {
                return m_objModel.ChartHorizontalLineVisible;
            }
            set
            {
                if (m_objModel.ChartHorizontalLineVisible == value)
                {
                    return;
                }
                m_objModel.ChartHorizontalLineVisible = value;
                RaisePropertyChanged();
            }
        }

        public bool ChartCrossLineVisible
        {
            get
            {
                return m_objModel.ChartCrossLineVisible;
            }
            set
            {
                if (m_objModel.ChartCrossLineVisible == value)
                {
                    return;
                }
                m_objModel.ChartCrossLineVisible = value;
                RaisePropertyChanged();
            }
        }

        public bool IsShowFiveDay
        {
            get
            {
                return m_objModel.IsShowFiveDay;
            }
            set
            {
                if (m_objModel.IsShowFiveDay == value)
                {
                    return;
                }
                m_objModel.IsShowFiveDay = value;
                RaisePropertyChanged();
            }
        }

        public bool IsShowThirtyDay
        {
            get
            {
                return m_objModel.IsShowThirtyDay;
            }
            set
            {
                if (m_objModel.IsShowThirtyDay == value)
                {
                    return;
                }
                m_objModel.IsShowThirtyDay = value;
                RaisePropertyChanged();
            }
        }

        public bool IsShowSecInterval
        {
            get
            {
                return m_objModel.IsShowSecInterval;
            }
            set
            {
                if (m_objModel.IsShowSecInterval == value)
                {
                    return;
                }
                m_objModel.IsShowSecInterval = value;
                RaisePropertyChanged();
            }
        }

        public bool IsShowGoToLastPoint
        {
            get
            {
                return m_objModel.IsShowGoToLastPoint;
            }
            set
            {
                if (m_objModel.IsShowGoToLastPoint == value)
                {
                    return;
                }
                m_objModel.IsShowGoToLastPoint = value;
                RaisePropertyChanged();
            }
        }

        public bool IsShowOutputMenu
        {
            get
            {
                return m_objModel.IsShowOutputMenu;
            }
            set
            {
                if (m_objModel.IsShowOutputMenu == value)
                {
                    return;
                }
                m_objModel.IsShowOutputMenu = value;
                RaisePropertyChanged();
            }
        }

        public bool IsLockScreen
        {
            get
            {
                return m_objModel.IsLockScreen;
            }
            set
            {
                if (m_objModel.IsLockScreen == value)
                {
                    return;
                }
                m_objModel.IsLockScreen = value;
                RaisePropertyChanged();
            }
        }

        public bool IsShowTimeAmountButtons
        {
            get
            {
                return m_objModel.IsShowTimeAmountButtons;
            }
            set
            {
                if (m_objModel.IsShowTimeAmountButtons == value)
                {
                    return;
                }
                m_objModel.IsShowTimeAmountButtons = value;
                RaisePropertyChanged();
            }
        }

        public bool IsExporting
        {
            get
            {
                return m_objModel.IsExporting;
            }
            set
            {
                if (m_objModel.IsExporting == value)
                {
                    return;
                }
                m_objModel.IsExporting = value;
                RaisePropertyChanged();
            }
        }

        public bool IsBackgroundExporting
        {
            get
            {
                return m_objModel.IsBackgroundExporting;
            }
            set
            {
                if (m_objModel.IsBackgroundExporting == value)
                {
                    return;
                }
                m_objModel.IsBackgroundExporting = value;
                RaisePropertyChanged();
            }
        }

        public bool IsSupportPercentileCharts
        {
            get
            {
                return m_objModel.IsSupportPercentileCharts;
            }
            set
            {
                if (m_objModel.IsSupportPercentileCharts == value)
                {
                    return;
                }
                m_objModel.IsSupportPercentileCharts = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Derived rather than stored: it is true exactly when the time-amount buttons are hidden,
        /// so it starts false because the constructor shows them.
        /// </summary>
        public bool IsFixedDays
        {
            get
            {
                return !m_objModel.IsShowTimeAmountButtons;
            }
        }

        public int Interval
        {
            get
            {
                return m_objModel.Interval;
            }
            set
            {
                if (m_objModel.Interval == value)
                {
                    return;
                }
                m_objModel.Interval = value;
                RaisePropertyChanged();
                // The true argument is passed on every actual interval change, using the latest
                // underlying time as the base.
                UpdateNextBarTime(m_latestUnderlyingTime, true);
            }
        }

        public int FixedDays
        {
            get
            {
                return m_objModel.FixedDays;
            }
            set
            {
                m_objModel.FixedDays = value;
                RaisePropertyChanged();
            }
        }

        public string ExportingMessage
        {
            get
            {
                return m_objModel.ExportingMessage;
            }
            set
            {
                m_objModel.ExportingMessage = value;
                RaisePropertyChanged();
            }
        }

        public IntervalType IntervalType
        {
            get
            {
                return m_objModel.IntervalType;
            }
            set
            {
                if (m_objModel.IntervalType == value)
                {
                    return;
                }
                m_objModel.IntervalType = value;
                RaisePropertyChanged();
                // Same recomputation as for Interval, so switching between minute and second
                // intervals moves the next-bar countdown at once.
                UpdateNextBarTime(m_latestUnderlyingTime, true);
            }
        }

        public ChartMode Mode
        {
            get
            {
                return m_objModel.Mode;
            }
            set
            {
                if (m_objModel.Mode == value)
                {
                    return;
                }
                // The model is updated before the statistics call and OnModeChanged, so both see
                // the new mode, and PropertyChanged fires last.
                m_objModel.Mode = value;
                SendStatisticsData(value.ToString());
                OnModeChanged();
                RaisePropertyChanged();
            }
        }

        public TimeAmount TimeAmount
        {
            get
            {
                return m_objModel.TimeAmount;
            }
            set
            {
                if (m_objModel.TimeAmount == value)
                {
                    return;
                }
                // OnTimeAmount runs after the model holds the new value and before PropertyChanged
                // is raised.
                m_objModel.TimeAmount = value;
                OnTimeAmount();
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Typed command, created in the constructor with OnFixedDaysClick, whose parameter arrives
        /// as an int from the view.
        /// </summary>
        private readonly DelegateCommand<int> m_objFixedDaysClickCommand;
        public ICommand FixedDaysClickCommand
        {
            get
            {
                return m_objFixedDaysClickCommand;
            }
        }

        /// <summary>
        /// Carries the chart enum value from the view to OnGraphVisibleChanged.
        /// </summary>
        private readonly DelegateCommand<Enums.Chart> m_objGraphVisibleChangedCommand;
        public ICommand GraphVisibleChangedCommand
        {
            get
            {
                return m_objGraphVisibleChangedCommand;
            }
        }
        private readonly DelegateCommand<String> m_objRefreshChartDataCommand;
        public ICommand RefreshChartDataCommand
        {
            get
            {
                return m_objRefreshChartDataCommand;
            }
        }

        private readonly RelayCommand m_objExportDataCommand;
        public ICommand ExportDataCommand
        {
            get
            {
                return m_objExportDataCommand;
            }
        }

        private readonly DelegateCommand<string> m_objGraphPropertyChangedCommand;
        public ICommand GraphPropertyChangedCommand
        {
            get
            {
                return m_objGraphPropertyChangedCommand;
            }
        }

        private readonly RelayCommand m_objGoToLastPointCommand;
        public ICommand GoToLastPointCommand
        {
            get
            {
                return m_objGoToLastPointCommand;
            }
        }

        private readonly RelayCommand m_objChartMouseMoveCommand;
        public ICommand ChartMouseMoveCommand
        {
            get
            {
                return m_objChartMouseMoveCommand;
            }
        }

        private readonly RelayCommand m_objChartMouseLeaveCommand;
        public ICommand ChartMouseLeaveCommand
        {
            get
            {
                return m_objChartMouseLeaveCommand;
            }
        }

        private readonly RelayCommand m_objChartMouseDownCommand;
        public ICommand ChartMouseDownCommand
        {
            get
            {
                return m_objChartMouseDownCommand;
            }
        }

        private readonly RelayCommand m_objChartMouseUpCommand;
        public ICommand ChartMouseUpCommand
        {
            get
            {
                return m_objChartMouseUpCommand;
            }
        }

        /// <summary>
        /// Carries the chart enum value from the view to OnPopupChart.
        /// </summary>
        private readonly DelegateCommand<Enums.Chart> m_objPopupChartCommand;
        public ICommand PopupChartCommand
        {
            get
            {
                return m_objPopupChartCommand;
            }
        }

        private readonly RelayCommand m_objOpenChartSettingCommand;
        public ICommand OpenChartSettingCommand
        {
            get
            {
                return m_objOpenChartSettingCommand;
            }
        }

        private readonly RelayCommand m_objOpenTimePickerWindowCommand;
        public ICommand OpenTimePickerWindowCommand
        {
            get
            {
                return m_objOpenTimePickerWindowCommand;
            }
        }
        #endregion
        #region Event

        /// <summary>
        /// A single instance is shared by the Dark and Light menu entries; the clicked entry's view
        /// model arrives as the parameter.
        /// </summary>
        private readonly DelegateCommand<ThemeColorMenuViewModel> m_objThemeColorMenuClickCommand;
        #endregion
        #region misc

        private IEventPlatform m_objProductInfoVisibleEventPlatform;
        /// <summary>
        /// Readonly and assigned only in the constructor, unlike the other platforms declared here.
        /// </summary>
        private readonly IEventPlatform m_objChartPositionChangedEventPlatform;
        private IEventPlatform m_objRefreshChartDataEventPlatform;
        private IEventPlatform m_objIsShowExportingFormEventPlatform;
        private IEventPlatform m_objIsShowBackgroundExportingEventPlatform;
        private bool m_bIsSciChartInitialized;
        /// <summary>
        /// The mouse-down and scrolling flags let the VisibleRange setter tell user-driven range
        /// changes apart from programmatic ones. Both start false in the constructor.
        /// </summary>
        private bool m_bIsMouseDown;
        private bool m_bIsMouseScrolling;
        private bool m_bIsLoading;

        private bool m_bHadShowLastPoint;

        /// <summary>
        /// 直接把左邊界的變數也一起做控制
        /// </summary>
        private bool m_bIsPinVisibleMin;
        #endregion
        #region Quote

        /// <summary>
        /// Declared without initializers, so these three queues are null until they are assigned.
        /// </summary>
        private BlockingCollection<Puzzle.Predefine.Domains.Services.Quote.GreeksData> m_greeksQueue;
        private BlockingCollection<Puzzle.Predefine.Domains.Services.Quote.QuoteData> m_spreadQuoteQueue;
        private BlockingCollection<Puzzle.Predefine.Domains.Services.Quote.QuoteData> m_quoteQueue;
        #endregion
    }
}
