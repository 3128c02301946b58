/*
 * Drives a position-analysis chart and risk matrix. It subscribes to quotes, greeks and
 * user-defined volatility data for the underlying and its futures months. On request it fills
 * DataTables with simulated PnL and position greeks across price-change steps, and turns them into
 * SciChart band series and annotations. Every recalculation goes through RunDelayQuery into Query,
 * which a semaphore serialises; Query caches provider results per symbol and what-if results per
 * date, shift and symbol, fills working tables off the UI thread, then copies them into the bound
 * tables on the dispatcher. SetClassTypeInfo has to run before the first query, two timers drive
 * auto refresh and cache expiry, and Dispose undoes the subscriptions.
 */
using I4Framework;
using Newtonsoft.Json;
using Prism.Mvvm;
using PositionAnalyzer.DataStruct;
using PositionAnalyzer.Model;
using PositionAnalyzer.Providers;
using PositionAnalyzer.Utilities;
using PositionAnalyzer.Views;
using PositionAnalyzer.Controls;
using Puzzle.Predefine;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SciChart.Charting;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.ViewportManagers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PositionAnalyzer.ViewModels
{
    /// <summary>
    /// Bindable state lives in m_objModel, while this class holds the subscriptions, caches and
    /// query flow; m_iUniKey is used only to tag log lines.
    /// </summary>
    internal class PositionAnalyzerViewModel : BindableBase, IDisposable
    {
        private readonly PositionAnalyzerView m_objParent;
        /// <summary>
        /// Backing store for nearly every bindable property; the setters below write into it and
        /// raise the change notification from this class.
        /// </summary>
        private readonly PositionAnalyzerModel m_objModel = new PositionAnalyzerModel();
        /// <summary>
        /// Finds the exact zero-PnL price between two chart points whose values differ in sign;
        /// only the async DrawZeroPnlAnnotation uses it.
        /// </summary>
        private readonly ZeroPnlPointCalculator m_objZeroPnlPointCalculator = new ZeroPnlPointCalculator();

        /// <summary>
        /// Underlying price row of the bound RiskMatrixTable, captured by AddDataTableRow only when
        /// rows are built on that exact table; Query's UI step toggles its visibility, so it has to
        /// exist before the first render.
        /// </summary>
        private DataRow m_underlyingRow;
        /// <summary>
        /// Current and forward PnL rows of RiskMatrixTable, kept as a pair so SwitchPnlType and
        /// Query can show or hide both together.
        /// </summary>
        private Tuple<DataRow, DataRow> m_pnlByDayRow;
        /// <summary>
        /// By-trade float profit and forward PnL rows of RiskMatrixTable, always toggled opposite
        /// to m_pnlByDayRow.
        /// </summary>
        private Tuple<DataRow, DataRow> m_pnlByTradeRow;
        /// <summary>
        /// Starts true so the first Query clears m_mapQryResultBak; the expiry timer sets it to
        /// true every m_iDataTimeOut seconds and Query sets it back to false after clearing.
        /// </summary>
        private bool m_bIsDataExpired = true;
        /// <summary>
        /// Nearest expiration seen at the last cache reset; when GetEndDate returns a different
        /// value, Query drops all cached results.
        /// </summary>
        private DateTime? m_daLastQueryTime;
        /// <summary>
        /// Guards m_arrSubGreeks, which OnGreeks reads from the quote callback, GetIvAsync changes
        /// inside Task.Run and UnsubAllGreeks clears.
        /// </summary>
        private readonly object m_objSubGreeksLock = new object();
        /// <summary>
        /// Guards m_chartIndex, reset in Query's UI step and advanced in DrawLine for each new
        /// ChartSelectorViewModel.
        /// </summary>
        private readonly object m_objChartIndexLock = new object();

        /// <summary>
        /// Chart annotations; the first two items are the fixed price and zero-X lines, later items
        /// include zero lines and zero-PnL markers owned by chart selectors.
        /// </summary>
        public ObservableCollection<IAnnotationViewModel> Annotations
        {
            get { return m_objModel.Annotations; }
            set { m_objModel.Annotations = value; RaisePropertyChanged(nameof(Annotations)); }
        }

        /// <summary>
        /// One selector per drawn series, cleared and rebuilt by every render; removing a
        /// selector's annotations before clearing keeps stale markers off the chart.
        /// </summary>
        public ObservableCollection<ChartSelectorViewModel> ChartSelector
        {
            get { return m_objModel.ChartSelector; }
            set { m_objModel.ChartSelector = value; RaisePropertyChanged(nameof(ChartSelector)); }
        }

        /// <summary>
        /// Month buttons for the chart; its items' IsChecked state marks the selected symbol and is
        /// rebuilt by CreateSymbolMonthList.
        /// </summary>
        public ObservableCollection<SymbolMonthInfo> SymbolMonthList
        {
            get { return m_objModel.SymbolMonthList; }
            set { m_objModel.SymbolMonthList = value; RaisePropertyChanged(nameof(SymbolMonthList)); }
        }

        /// <summary>
        /// Top-bar symbol list, holding clones of the month entries so its selection is independent
        /// of the month buttons.
        /// </summary>
        public ObservableCollection<SymbolMonthInfo> TopBarSymbolList
        {
            get { return m_objModel.TopBarSymbolList; }
            set { m_objModel.TopBarSymbolList = value; RaisePropertyChanged(nameof(TopBarSymbolList)); }
        }

        /// <summary>
        /// Changing the top-bar selection redirects the price, historical-volatility and IV feeds
        /// shown in the top bar. The check is by reference, so a clone with the same symbol is
        /// still stored, while OnTopBarSelectedSymbolChanged ignores it because from and to match.
        /// </summary>
        public SymbolMonthInfo TopBarSelectedSymbolInfo
        {
            get => m_objModel.TopBarSelectedSymbol;
            set
            {
                if (ReferenceEquals(m_objModel.TopBarSelectedSymbol, value))
                {
                    return;
                }
                var from = m_objModel.TopBarSelectedSymbol?.Symbol;
                var to = value.Symbol;
                // The string copy outlives list rebuilds: CreateSymbolMonthList creates new clones
                // and uses this string to find the matching entry again.
                TopBarSelectedSymbol = value.Symbol;
                m_objModel.TopBarSelectedSymbol = value;
                RaisePropertyChanged(nameof(TopBarSelectedSymbolInfo));
                OnTopBarSelectedSymbolChanged(from, to);
            }
        }

        public ObservableCollection<PositionsFilterViewModel> PositionsFilterItemsSource
        {
            get { return m_objModel.PositionsFilterItemsSource; }
            set { m_objModel.PositionsFilterItemsSource = value; RaisePropertyChanged(nameof(PositionsFilterItemsSource)); }
        }

        public string AxisTitleName
        {
            get { return m_objModel.AxisTitleName; }
            set
            {
                if (m_objModel.AxisTitleName != value)
                {
                    m_objModel.AxisTitleName = value;
                    RaisePropertyChanged(nameof(AxisTitleName));
                }
            }
        }

        /// <summary>
        /// Top-bar last price text, "-" after ResetData until a quote for the top-bar symbol
        /// arrives.
        /// </summary>
        public string LastPrice
        {
            get { return m_objModel.LastPrice; }
            set
            {
                if (m_objModel.LastPrice == value)
                {
                    return;
                }
                m_objModel.LastPrice = value;
                RaisePropertyChanged(nameof(LastPrice));
            }
        }

        /// <summary>
        /// HV5 to HV90 are filled together by OnUserDefineData from the active user-define request
        /// and show "-" until then.
        /// </summary>
        public string HV5
        {
            get { return m_objModel.HV5; }
            set
            {
                if (m_objModel.HV5 == value)
                {
                    return;
                }
                m_objModel.HV5 = value;
                RaisePropertyChanged(nameof(HV5));
            }
        }

        public string HV20
        {
            get { return m_objModel.HV20; }
            set
            {
                if (m_objModel.HV20 == value)
                {
                    return;
                }
                m_objModel.HV20 = value;
                RaisePropertyChanged(nameof(HV20));
            }
        }

        public string HV45
        {
            get { return m_objModel.HV45; }
            set
            {
                if (m_objModel.HV45 == value)
                {
                    return;
                }
                m_objModel.HV45 = value;
                RaisePropertyChanged(nameof(HV45));
            }
        }

        public string HV60
        {
            get { return m_objModel.HV60; }
            set
            {
                if (m_objModel.HV60 == value)
                {
                    return;
                }
                m_objModel.HV60 = value;
                RaisePropertyChanged(nameof(HV60));
            }
        }

        public string HV90
        {
            get { return m_objModel.HV90; }
            set
            {
                if (m_objModel.HV90 == value)
                {
                    return;
                }
                m_objModel.HV90 = value;
                RaisePropertyChanged(nameof(HV90));
            }
        }

        /// <summary>
        /// Filled by OnGreeks from Volatility-type callbacks for the symbols in m_arrSubGreeksV.
        /// </summary>
        public string IV
        {
            get { return m_objModel.IV; }
            set
            {
                if (m_objModel.IV == value)
                {
                    return;
                }
                m_objModel.IV = value;
                RaisePropertyChanged(nameof(IV));
            }
        }

        /// <summary>
        /// Button text chosen in SetClassTypeInfo from whether the hot-month symbol contains ".U_".
        /// </summary>
        public string AddUnderlyingText
        {
            get { return m_objModel.AddUnderlyingText; }
            set
            {
                if (m_objModel.AddUnderlyingText == value)
                {
                    return;
                }
                m_objModel.AddUnderlyingText = value;
                RaisePropertyChanged(nameof(AddUnderlyingText));
            }
        }

        private string m_strSelectedSymbol;
        private string m_strTopBarSelectedSymbol;

        /// <summary>
        /// Plain string form of the top-bar selection, set by TopBarSelectedSymbolInfo before the
        /// model object changes.
        /// </summary>
        public string TopBarSelectedSymbol
        {
            get => m_strTopBarSelectedSymbol;
            set
            {
                if (m_strTopBarSelectedSymbol == value)
                {
                    return;
                }
                m_strTopBarSelectedSymbol = value;
                RaisePropertyChanged(nameof(TopBarSelectedSymbol));
            }
        }

        /// <summary>
        /// The selected month drives the price-mode X axis, the underlying price row and the
        /// UnderlyingPrice line; a null or empty value is logged and ignored, leaving the previous
        /// symbol in place.
        /// </summary>
        public string SelectedSymbol
        {
            get => m_strSelectedSymbol;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    WriteLog("Selected symbol is null or empty!");
                    return;
                }
                m_strSelectedSymbol = value;
                // Tick digits become an optional-digit format: a tick of 0.05 gives 2 digits and
                // the format "0.##", a whole-number tick gives "0".
                m_selSymbolTickSizeInt = GetTickSizeInt(SelectedSymbol);
                m_strSelSymbolTickSizeFormat = "0";
                if (m_selSymbolTickSizeInt > 0)
                {
                    m_strSelSymbolTickSizeFormat += "." + new string('#', m_selSymbolTickSizeInt);
                }
                // The annotation is bound to the chart, so its label format is changed on the UI
                // thread; the key check skips this while the UnderlyingPrice annotation is not
                // registered yet.
                if (m_mapAnnotations?.ContainsKey("UnderlyingPrice") ?? false)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        (m_mapAnnotations["UnderlyingPrice"] as VerticalLineAnnotationViewModel).LabelTextFormatting = m_strSelSymbolTickSizeFormat;
                    });
                }
                WriteLog($"Selected symbol:{m_strSelectedSymbol}, TickSizeInt:{m_selSymbolTickSizeInt}");
            }
        }

        /// <summary>
        /// True while Query runs; CheckAutoRefreshTimer will not start the timer while this is set.
        /// </summary>
        public bool IsLoading
        {
            get { return m_objModel.IsLoading; }
            set
            {
                if (m_objModel.IsLoading != value)
                {
                    m_objModel.IsLoading = value;
                    RaisePropertyChanged(nameof(IsLoading));
                }
            }
        }

        /// <summary>
        /// Turning auto refresh on schedules the timer with the current period and turning it off
        /// parks it.
        /// </summary>
        public bool IsAutoRefresh
        {
            get { return m_objModel.IsAutoRefresh; }
            set
            {
                if (m_objModel.IsAutoRefresh != value)
                {
                    m_objModel.IsAutoRefresh = value;
                    CheckAutoRefreshTimer(value, AutoRefreshSecond);
                    RaisePropertyChanged(nameof(IsAutoRefresh));
                }
            }
        }

        /// <summary>
        /// Set by RenderDataSeries: automatic ticks in price mode, manual ticks in percent mode.
        /// </summary>
        public bool IsAxisAutoTicks
        {
            get { return m_objModel.IsAxisAutoTicks; }
            set
            {
                if (m_objModel.IsAxisAutoTicks != value)
                {
                    m_objModel.IsAxisAutoTicks = value;
                    RaisePropertyChanged(nameof(IsAxisAutoTicks));
                }
            }
        }

        /// <summary>
        /// Query shows X grid lines only in price mode.
        /// </summary>
        public bool IsShowXAxisGridLine
        {
            get { return m_objModel.IsShowXAxisGridLine; }
            set
            {
                if (m_objModel.IsShowXAxisGridLine != value)
                {
                    m_objModel.IsShowXAxisGridLine = value;
                    RaisePropertyChanged(nameof(IsShowXAxisGridLine));
                }
            }
        }

        /// <summary>
        /// A new period reschedules the timer at once, but it only runs while auto refresh is on
        /// and no query is loading.
        /// </summary>
        public int AutoRefreshSecond
        {
            get { return m_objModel.AutoRefreshSecond; }
            set
            {
                if (m_objModel.AutoRefreshSecond != value)
                {
                    m_objModel.AutoRefreshSecond = value;
                    CheckAutoRefreshTimer(IsAutoRefresh, value);
                    RaisePropertyChanged(nameof(AutoRefreshSecond));
                }
            }
        }

        /// <summary>
        /// Switching simulation pages moves the analysis to another positions filter and re-runs
        /// Query with cached data.
        /// </summary>
        public int SimPageSelectedIndex
        {
            get { return m_objModel.SimPageSelectedIndex; }
            set
            {
                if (m_objModel.SimPageSelectedIndex != value)
                {
                    m_objModel.SimPageSelectedIndex = value;
                    // Out-of-range values, such as -1 from a cleared selection, still store the
                    // index and refresh, but keep the current filter.
                    if ((value >= 0) && (value < PositionsFilterItemsSource.Count))
                    {
                        // If the target page is not already analysing, the previous page stops
                        // analysing, so one page is shown; if it is, both stay in the analysis and
                        // are drawn together.
                        if (!PositionsFilterItemsSource[value].IsAnalyzing)
                        {
                            SelectedPositionsFilterViewModel.IsAnalyzing = false;
                        }
                        SelectedPositionsFilterViewModel = PositionsFilterItemsSource[value];
                    }
                    RunDelayQuery(delay: 0);
                    RaisePropertyChanged(nameof(SimPageSelectedIndex));
                }
            }
        }

        /// <summary>
        /// Replaced by SetAxisLabelProviderTickSize on every render, so its formats always follow
        /// the current X axis mode.
        /// </summary>
        public PriceAxisLabelProvider PriceAxisLabelProvider
        {
            get { return m_objModel.PriceAxisLabelProvider; }
            set { m_objModel.PriceAxisLabelProvider = value; RaisePropertyChanged(nameof(PriceAxisLabelProvider)); }
        }

        /// <summary>
        /// Selecting a filter marks it as analysing; Query looks the selected filter up among the
        /// analysing filters, so that flag has to stay on for it.
        /// </summary>
        public PositionsFilterViewModel SelectedPositionsFilterViewModel
        {
            get { return m_objModel.SelectedPositionsFilterViewModel; }
            set
            {
                m_objModel.SelectedPositionsFilterViewModel = value;
                if (value is not null)
                {
                    value.IsAnalyzing = true;
                }
                RaisePropertyChanged(nameof(SelectedPositionsFilterViewModel));
            }
        }

        /// <summary>
        /// Bound render tables, one per analysing filter in dictionary order; Query rebuilds them
        /// empty and fills them by copying on the UI thread.
        /// </summary>
        public List<DataTable> RenderDataTables
        {
            get => m_objModel.RenderDataTables;
            set
            {
                m_objModel.RenderDataTables = value;
                RaisePropertyChanged(nameof(RenderDataTables));
            }
        }

        /// <summary>
        /// Query's render step calls ZoomExtents on it after all series are added, so the axes fit
        /// the new data.
        /// </summary>
        public IViewportManager ViewportManager { get; } = new DefaultViewportManager();

        public LineStyleManager LineStyleManager
        {
            get => m_objModel.LineStyleManager;
            set
            {
                m_objModel.LineStyleManager = value;
                RaisePropertyChanged(nameof(LineStyleManager));
            }
        }

        /// <summary>
        /// Rebuilt from scratch on the UI thread by each Query; every entry has a matching
        /// ChartSelectorViewModel in ChartSelector.
        /// </summary>
        public ObservableCollection<IRenderableSeriesViewModel> RenderableSeriesViewModel { get; } = new ObservableCollection<IRenderableSeriesViewModel>();

        /// <summary>
        /// Services are read from static fields of PositionAnalyzerModule when the instance is
        /// created, so the module has to set them before any view model exists.
        /// </summary>
        private readonly ISymbolInfoService m_objSymbolInfoService = PositionAnalyzerModule.m_objSymbolInfoService;
        private readonly IGreeksService m_objGreekServices = PositionAnalyzerModule.m_objGreekServices;
        private readonly IQuoteService m_objQuoteService = PositionAnalyzerModule.m_objQuoteService;
        private readonly IGobalSetting m_objIGobalSetting = PositionAnalyzerModule.m_objIGobalSetting;
        private readonly ILanguageSupport m_objLanguageSupport = PositionAnalyzerModule.m_objLanguageSupport;

        /// <summary>
        /// The four fixed annotations by key; UnderlyingPrice and ZeroX are also Annotations[0] and
        /// [1], while ZeroY and ZeroY2 enter Annotations only through RenderDataSeries.
        /// </summary>
        private readonly Dictionary<string, IAnnotationViewModel> m_mapAnnotations = new Dictionary<string, IAnnotationViewModel>();
        /// <summary>
        /// Latest IV per symbol from non-Volatility greeks callbacks; a value that fails to parse
        /// is stored as 0, and GetIvAsync waits for a key to appear here.
        /// </summary>
        private readonly ConcurrentDictionary<string, double> m_mapIV = new ConcurrentDictionary<string, double>();

        /// <summary>
        /// Query cache: symbol to its results keyed by price-change step; cleared on a forced
        /// refresh, on expiry or on a new end date, and reused otherwise so unchanged symbols skip
        /// the provider.
        /// </summary>
        private readonly Dictionary<string, Dictionary<decimal, PositionAnalyzerData>> m_mapQryResultBak = new Dictionary<string, Dictionary<decimal, PositionAnalyzerData>>();
        /// <summary>
        /// What-if cache keyed "date&amp;shift&amp;symbol"; it is cleared only when a query asks
        /// for new server data.
        /// </summary>
        private readonly Dictionary<string, Dictionary<decimal, PositionAnalyzerData>> m_mapQryWhatIfResultBak = new Dictionary<string, Dictionary<decimal, PositionAnalyzerData>>();
        /// <summary>
        /// Last trading price text per subscribed symbol, "-" until its first quote; SubQuote and
        /// UnsubQuote keep its keys in step with m_arrSubQuote.
        /// </summary>
        private readonly Dictionary<string, string> m_mapSymbolLatestPrice = new Dictionary<string, string>();
        /// <summary>
        /// Prices used as provider target prices; OnQuoteData updates only keys registered here
        /// beforehand with an empty string.
        /// </summary>
        private readonly Dictionary<string, string> m_mapUnderlyingGLatestPrice = new Dictionary<string, string>();
        /// <summary>
        /// Row name to row index, built from the risk-matrix template in Query; SetValue and
        /// DrawLine apply these indices to every table, so all tables filled in one query must
        /// share that row order.
        /// </summary>
        private readonly Dictionary<string, int> rowNameAndRealRowIndexMap = new Dictionary<string, int>();
        /// <summary>
        /// Symbols with an active quote subscription, so SubQuote never subscribes the same symbol
        /// twice.
        /// </summary>
        private readonly List<string> m_arrSubQuote = new List<string>();
        /// <summary>
        /// Symbols subscribed for full greeks to obtain IV; every access holds m_objSubGreeksLock.
        /// </summary>
        private readonly List<string> m_arrSubGreeks = new List<string>();
        /// <summary>
        /// Symbols subscribed for the Volatility greeks type that feeds the IV property.
        /// </summary>
        private readonly List<string> m_arrSubGreeksV = new List<string>();
        /// <summary>
        /// Active user-define requests whose data feeds HV5 to HV90.
        /// </summary>
        private readonly List<UserDefineInfo> m_arrSubUserDefine = new List<UserDefineInfo>();
        /// <summary>
        /// Lets one Query run at a time; Query awaits it first and releases it in finally.
        /// </summary>
        private readonly SemaphoreSlim m_querySemaphoreSlim = new SemaphoreSlim(1, 1);

        private string m_strUnderlyingSymbol;
        private string m_strHotMonthUnderlyingSymbolF;
        private string m_strSelSymbolTickSizeFormat;
        private string m_strOptionTickSizeFormat;
        private bool m_bIsDispose = false;
        /// <summary>
        /// Tags every log line written by WriteLog.
        /// </summary>
        private readonly int m_iUniKey;
        private int m_selSymbolTickSizeInt;
        private int m_optionTickSizeInt;
        /// <summary>
        /// Index given to each new ChartSelectorViewModel; restarted at 0 before each render.
        /// </summary>
        private int m_chartIndex;
        private Timer autoCheckDataExpiredTimer;
        private Timer autoRefreshTimer;
        /// <summary>
        /// Seconds between cache expiries, so a cached provider result is reused for at most 300
        /// seconds unless a refresh forces new data sooner.
        /// </summary>
        private const int m_iDataTimeOut = 300;

        #region === Query ===
        /// <summary>
        /// Wraps the query callback set in the constructor; every refresh request in this class
        /// goes through RunDelayQuery into it.
        /// </summary>
        private readonly DebouncedTask<bool, bool> m_objDelayQueryTask;

        /// <summary>
        /// Defaults reuse cached data and leave the grid scroll alone; bGetNewDataFromServer clears
        /// both caches inside Query, bNeedUpdateView re-centres the grid on 0%, and delay is passed
        /// on with the flags.
        /// </summary>
        public void RunDelayQuery(bool bNeedUpdateView = false, bool bGetNewDataFromServer = false, int delay = 500)
        {
            m_objDelayQueryTask.Run(bNeedUpdateView, bGetNewDataFromServer, delay);
        }
        #endregion

        /// <summary>
        /// Choices for the refresh period, taken from the global setting in the constructor.
        /// </summary>
        public IEnumerable<int> AutoRefreshSecondItemsSource { get; }

        /// <summary>
        /// Bound risk matrix; Query replaces it only when its shape changes and otherwise copies
        /// fresh values into it.
        /// </summary>
        public DataTable RiskMatrixTable
        {
            get { return m_objModel.RiskMatrixTable; }
            set
            {
                m_objModel.RiskMatrixTable = value;
                RaisePropertyChanged(nameof(RiskMatrixTable));
            }
        }

        private readonly ICommand m_objOpenOverlaySettingCommand;
        private readonly ICommand m_objWhatIfSettingCommand;

        public ICommand OpenOverlaySettingCommand => m_objOpenOverlaySettingCommand;
        public ICommand WhatIfSettingCommand => m_objWhatIfSettingCommand;

        /// <summary>
        /// Pairs of month label and risk-matrix row, rebuilt whenever RiskMatrixTable gets its
        /// rows; Query shows a row only in price-percent mode and only for months the selected
        /// filter holds.
        /// </summary>
        public System.Collections.Generic.List<Tuple<string, DataRow>> MonthRowList = new System.Collections.Generic.List<Tuple<string, DataRow>>();

        /// <summary>
        /// Replacing the parameters moves the PropertyChanged handler from the old object to the
        /// new one, so an old instance can no longer trigger queries, and copies the display type
        /// to every positions filter.
        /// </summary>
        public ChartParameters ChartParameters
        {
            get => m_objModel.ChartParameters;
            set
            {
                if (m_objModel.ChartParameters != null)
                {
                    m_objModel.ChartParameters.PropertyChanged -= ChartParameters_PropertyChanged;
                }
                m_objModel.ChartParameters = value;
                m_objModel.ChartParameters.PropertyChanged += ChartParameters_PropertyChanged;
                foreach (var item in PositionsFilterItemsSource)
                {
                    item.DisplayType = m_objModel.ChartParameters.DisplayType;
                }
                RaisePropertyChanged(nameof(ChartParameters));
            }
        }

        private readonly DelegateCommand<SymbolMonthInfo> m_objChangeMonthCommand;

        /// <summary>
        /// Order matters here: ResetData fills display defaults, the refresh timer exists before
        /// AutoRefreshSecond is set so it can be scheduled, and the fixed annotations are
        /// registered before the query task is created.
        /// </summary>
        public PositionAnalyzerViewModel(PositionAnalyzerView objParent, int iUniKey)
        {
            ResetData();
            m_iUniKey = iUniKey;
            m_objParent = objParent;
            IsAxisAutoTicks = true;
            IsShowXAxisGridLine = true;
            Annotations = new ObservableCollection<IAnnotationViewModel>();
            SymbolMonthList = new ObservableCollection<SymbolMonthInfo>();
            PositionsFilterItemsSource = new ObservableCollection<PositionsFilterViewModel>();
            RenderDataTables = new List<DataTable>();
            AutoRefreshSecondItemsSource = m_objIGobalSetting.TechnologyChartAutoRefreshSeconds;
            // Created without a schedule; CheckAutoRefreshTimer sets its due time and period
            // later.
            autoRefreshTimer = new Timer(OnAutoRefresh);
            // Due time 0 fires the first expiry at once, then every 300 000 ms; each tick only
            // flags the query cache as expired.
            autoCheckDataExpiredTimer = new Timer(new TimerCallback((object obj) => { m_bIsDataExpired = true; }), null, 0, (int)TimeSpan.FromSeconds(m_iDataTimeOut).TotalMilliseconds);
            m_objOpenOverlaySettingCommand = new RelayCommand(OnOpenOverlaySetting);
            m_objWhatIfSettingCommand = new RelayCommand(OnWhatIfSetting);
            m_objChangeMonthCommand = new(OnChangeMonth);

            // The first configured period becomes the default; with an empty list the model's own
            // value stays.
            if (m_objIGobalSetting.TechnologyChartAutoRefreshSeconds.Count > 0)
            {
                AutoRefreshSecond = m_objIGobalSetting.TechnologyChartAutoRefreshSeconds[0];
            }

            // Dispose detaches these handlers; quote events can arrive before the annotations
            // below are added, which is why OnQuoteData checks for the UnderlyingPrice key.
            m_objQuoteService.OnQuoteData += OnQuoteData;
            m_objQuoteService.OnGreeksData += OnGreeks;
            m_objQuoteService.OnUserDefineData += OnUserDefineData;
            m_objIGobalSetting.PropertyChanged += GobalSetting_PropertyChanged;

            // Assigning through the property hooks ChartParameters_PropertyChanged; the filter
            // list is still empty at this point.
            ChartParameters = new ChartParameters();
            ChartParameters.WhatIfSetting.InitialSetting();

            LineStyleManager = new LineStyleManager();
            LineStyleManager.Initial();

            // Index 0: dashed, labelled line for the selected symbol's price in price mode; X1
            // starts at int.MinValue, far from any price, until a quote or month change moves it.
            Annotations.Add(new VerticalLineAnnotationViewModel
            {
                FontSize = 13,
                FontWeight = FontWeights.Bold,
                LabelPlacement = LabelPlacement.TopRight,
                ShowLabel = true,
                Stroke = Colors.Gray,
                StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection(new List<double>() { 8, 4 }),
                Foreground = Brushes.White,
                X1 = int.MinValue,
                LabelTextFormatting = "0.####",
                XAxisId = "PrimaryXAxis",
                YAxisId = "PrimaryYAxis",
            });
            // Index 1: vertical line at X = 0, shown instead of the price line in percent mode.
            Annotations.Add(new VerticalLineAnnotationViewModel
            {
                StrokeThickness = 1,
                Stroke = Colors.Gray,
                XAxisId = "PrimaryXAxis",
                YAxisId = "PrimaryYAxis",
                X1 = int.MinValue,
            });
            // These keys depend on the insertion order above, mapping to Annotations[0] and [1].
            m_mapAnnotations["UnderlyingPrice"] = Annotations[0];
            m_mapAnnotations["ZeroX"] = Annotations[1];
            // Horizontal zero lines for the primary and secondary Y axes; RenderDataSeries adds
            // the first once and the second only while the overlay is enabled.
            m_mapAnnotations["ZeroY"] = new HorizontalLineAnnotationViewModel
            {
                StrokeThickness = 1,
                Stroke = Colors.Gray,
                XAxisId = "PrimaryXAxis",
                YAxisId = "PrimaryYAxis",
                Y1 = 0
            };
            m_mapAnnotations["ZeroY2"] = new HorizontalLineAnnotationViewModel
            {
                StrokeThickness = 1,
                Stroke = Colors.Gray,
                XAxisId = "PrimaryXAxis",
                YAxisId = "SecondaryYAxis",
                Y1 = 0
            };
            // Any exception from Query is logged here instead of reaching m_objDelayQueryTask.
            m_objDelayQueryTask = new(async (bNeedUpdateView, bGetNewDataFromServer) =>
            {
                try
                {
                    var queryInfo = new QueryInfo()
                    {
                        GetNewDataFromServer = bGetNewDataFromServer,
                        NeedUpdateView = bNeedUpdateView
                    };
                    await Query(queryInfo);
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            });
        }

        /// <summary>
        /// Shared by every month button: it moves the selection and the price line, checks only the
        /// clicked entry, and fetches new data only when the symbol really changed.
        /// </summary>
        private void OnChangeMonth(SymbolMonthInfo objSymbolMonthInfo)
        {
            try
            {
                var bIsEndCountDownChanged = SelectedSymbol != objSymbolMonthInfo.Symbol;
                SelectedSymbol = objSymbolMonthInfo.Symbol;
                if (m_mapSymbolLatestPrice.ContainsKey(m_strSelectedSymbol))
                {
                    // The cached price can still be "-"; a failed parse leaves 0, which moves the
                    // line to 0.
                    decimal.TryParse(m_mapSymbolLatestPrice[m_strSelectedSymbol], out decimal dUnderlyingPrice);
                    m_mapAnnotations["UnderlyingPrice"].X1 = dUnderlyingPrice;
                }
                foreach (var item in SymbolMonthList)
                {
                    item.IsChecked = (item.DisplayName == objSymbolMonthInfo.DisplayName);
                }
                if (bIsEndCountDownChanged)
                {
                    // Delay 0 with both flags: the new symbol needs fresh provider data and the
                    // grid is re-centred.
                    RunDelayQuery(bNeedUpdateView: true, bGetNewDataFromServer: true, delay: 0);
                }

                WriteLog("OnChangeMonth() SymbolName: " + objSymbolMonthInfo.DisplayName);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Resets the top-bar values to "-" and starts with an empty chart selector list.
        /// </summary>
        private void ResetData()
        {
            LastPrice = "-";
            HV5 = "-";
            HV20 = "-";
            HV45 = "-";
            HV60 = "-";
            HV90 = "-";
            IV = "-";
            ChartSelector = new ObservableCollection<ChartSelectorViewModel>();
        }

        /// <summary>Set the information of the Future class.</summary>
        /// <param name="objClassTypeInfo">class information</param>
        public void SetClassTypeInfo(ClassTypeInfo objClassTypeInfo)
        {
            // Picks the hot month, derives the underlying symbol, subscribes its quotes and builds
            // the month list; MonthList and UnderlyingFList are matched by position, so unequal
            // counts abort with a log before anything is set.
            try
            {

                var arrMonthList = objClassTypeInfo.MonthList.ToList();
                var arrUnderlyingFList = objClassTypeInfo.UnderlyingFList.ToList();

                if (arrMonthList.Count != arrUnderlyingFList.Count)
                {
                    WriteLog("MonthList and UnderlyingFList count is not equal", true);
                    WriteLog($"MonthList: {string.Join(", ", arrMonthList)}");
                    WriteLog($"UnderlyingFList: {string.Join(", ", arrUnderlyingFList)}");
                    return;
                }

                for (int i = 0; i < arrMonthList.Count; i++)
                {
                    var month = arrMonthList[i];
                    var strUnderlyingF = arrUnderlyingFList[i];
                    // Only the month equal to HOT sets both symbols, and the loop stops at that
                    // first match.
                    if (month == objClassTypeInfo.HOT)
                    {
                        m_strHotMonthUnderlyingSymbolF = strUnderlyingF;
                        m_strUnderlyingSymbol = TCoreAPI.Util.GetUnderlying(strUnderlyingF);
                        if (m_strUnderlyingSymbol.Contains(".F.") && !m_strHotMonthUnderlyingSymbolF.Contains(".U_"))
                        {
                            // If m_strUnderlyingSymbol is a futures quote not an stock quote, IB API will subscribe fail.
                            m_strUnderlyingSymbol = strUnderlyingF;
                        }
                        break;
                    }
                }

                // Months are pushed into the what-if grid only while it is empty, so rows a user
                // already configured survive a second call.
                if (ChartParameters.WhatIfSetting.SettingTable.Count == 0)
                {
                    ChartParameters.WhatIfSetting.UpdateMonth(objClassTypeInfo.MonthList);
                }
                PositionAnalyzerModule.SendStatisticsData(GetHashCode(), m_strUnderlyingSymbol);
                // A ".U_" hot-month symbol selects the stock-underlying text, any other the
                // futures text.
                if (m_strHotMonthUnderlyingSymbolF.Contains(".U_"))
                {
                    AddUnderlyingText = m_objLanguageSupport.GetString("PositionAnalyzer.AddUnderlying");
                }
                else
                {
                    AddUnderlyingText = m_objLanguageSupport.GetString("PositionAnalyzer.AddUnderlyingFuture");
                }

                // Registering an empty price makes OnQuoteData record this symbol's quotes for
                // GetProviderTargetPrice.
                m_mapUnderlyingGLatestPrice[m_strUnderlyingSymbol] = "";
                SubQuote(m_strUnderlyingSymbol);
                CreateSymbolMonthList(objClassTypeInfo);
                UpdateOptionTickSize(objClassTypeInfo);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Computed once per instance: a format already set is kept. The digit count is the largest
        /// of the first underlying, first futures and first option symbol; ticks of 0.25 and 0.005
        /// give 3 and "0.###", used for zero-PnL labels.
        /// </summary>
        private void UpdateOptionTickSize(ClassTypeInfo objClassTypeInfo)
        {
            if (!string.IsNullOrEmpty(m_strOptionTickSizeFormat))
            {
                return;
            }

            int maxTickSizeInt = 0;
            if (objClassTypeInfo.UnderlyingList.Count > 0)
            {
                maxTickSizeInt = Math.Max(maxTickSizeInt, GetTickSizeInt(objClassTypeInfo.UnderlyingList.First()));
            }
            if (objClassTypeInfo.UnderlyingFList.Count > 0)
            {
                maxTickSizeInt = Math.Max(maxTickSizeInt, GetTickSizeInt(objClassTypeInfo.UnderlyingFList.First()));
            }
            if (objClassTypeInfo.SymbolInfoDictionary.Count > 0)
            {
                maxTickSizeInt = Math.Max(maxTickSizeInt, GetTickSizeInt(objClassTypeInfo.SymbolInfoDictionary.Keys.First()));
            }
            m_optionTickSizeInt = maxTickSizeInt;
            m_strOptionTickSizeFormat = "0";
            if (m_optionTickSizeInt > 0)
            {
                m_strOptionTickSizeFormat += "." + new string('#', m_optionTickSizeInt);
            }
            WriteLog($"m_optionTickSizeInt:{m_optionTickSizeInt}, m_strOptionTickSizeFormat:{m_strOptionTickSizeFormat}");
        }

        /// <summary>Add position's filter.</summary>
        /// <param name="objPositionsFilterViewModel">position's filter</param>
        public void AddPositionsFilter(PositionsFilterViewModel objPositionsFilterViewModel)
        {
            // Each filter's events re-run Query: Recalculate and CheckedUpdate with default
            // settings, ItemsSourceUpdate with a delay of 800 and its own view flag; Dispose
            // unhooks all three.
            objPositionsFilterViewModel.Recalculate += OnRecalculate;
            objPositionsFilterViewModel.CheckedUpdate += ChartSymbolParameterProvider_CheckedUpdate;
            objPositionsFilterViewModel.ItemsSourceUpdate += ChartSymbolParameterProvider_ItemsSourceUpdate;
            PositionsFilterItemsSource.Add(objPositionsFilterViewModel);
        }

        /// <summary> Create month list.</summary>
        /// <param name="objClassTypeInfo">class information</param>
        public void CreateSymbolMonthList(ClassTypeInfo objClassTypeInfo)
        {
            // Builds one entry per distinct futures symbol plus the underlying, subscribes quotes
            // for each and for every month's Underlying.G symbol, then swaps both lists on the UI
            // thread and makes sure a month and a top-bar symbol are selected.
            try
            {
                var symbolMonthInfos = new List<SymbolMonthInfo>();
                WriteLog("CreateSymbolMonthList() Start");

                var underlyingSymbolMonthInfo = new SymbolMonthInfo();

                // Stops duplicate entries when the underlying equals a month's futures symbol or
                // two months share one symbol.
                var dupBuff = new HashSet<string>();

                // The first call selects the underlying by default; later calls keep the user's
                // choice.
                if (string.IsNullOrEmpty(m_strSelectedSymbol))
                {
                    SelectedSymbol = m_strUnderlyingSymbol;
                }

                underlyingSymbolMonthInfo.Symbol = m_strUnderlyingSymbol;
                underlyingSymbolMonthInfo.IsChecked = m_strUnderlyingSymbol == m_strSelectedSymbol;
                // The " *" suffix marks the underlying entry in both lists.
                underlyingSymbolMonthInfo.DisplayName = GetSymbolName(m_strUnderlyingSymbol) + " *";
                underlyingSymbolMonthInfo.ChangeMonthCommand = m_objChangeMonthCommand;
                dupBuff.Add(m_strUnderlyingSymbol);
                symbolMonthInfos.Add(underlyingSymbolMonthInfo);

                var arrMonthList = objClassTypeInfo.MonthList.ToList();
                var arrUnderlyingFList = objClassTypeInfo.UnderlyingFList.ToList();

                if (arrMonthList.Count != arrUnderlyingFList.Count)
                {
                    WriteLog("MonthList and UnderlyingFList count is not equal", true);
                    WriteLog($"MonthList: {string.Join(", ", arrMonthList)}");
                    WriteLog($"UnderlyingFList: {string.Join(", ", arrUnderlyingFList)}");
                    return;
                }

                for (int i = 0; i < arrMonthList.Count; i++)
                {
                    string strUnderlyingF = arrUnderlyingFList[i];
                    // Underlying.G symbols are subscribed only for their prices and never get a
                    // list entry.
                    string strUnderlyingGF = TCoreAPI.Util.GetSingleInstrumentInfo("Underlying.G", strUnderlyingF);

                    // Both keys start empty so OnQuoteData stores their later prices as
                    // target-price sources.
                    m_mapUnderlyingGLatestPrice[strUnderlyingGF] = "";
                    m_mapUnderlyingGLatestPrice[strUnderlyingF] = "";
                    SubQuote(strUnderlyingGF);

                    if (!dupBuff.Contains(strUnderlyingF))
                    {
                        var symbolMonthInfo = new SymbolMonthInfo();

                        symbolMonthInfo.Symbol = strUnderlyingF;
                        symbolMonthInfo.IsChecked = strUnderlyingF == m_strSelectedSymbol;
                        symbolMonthInfo.DisplayName = GetSymbolName(strUnderlyingF);
                        symbolMonthInfo.ChangeMonthCommand = m_objChangeMonthCommand;
                        dupBuff.Add(strUnderlyingF);

                        symbolMonthInfos.Add(symbolMonthInfo);
                        SubQuote(strUnderlyingF);
                    }
                }

                if (symbolMonthInfos.Count > 0)
                {
                    // Entries are ordered by display name; with a ".U_" underlying, that entry is
                    // then moved back to the front.
                    symbolMonthInfos = symbolMonthInfos.OrderBy(i => i.DisplayName).ToList();

                    if (m_strHotMonthUnderlyingSymbolF.Contains(".U_"))
                    {
                        symbolMonthInfos.Remove(underlyingSymbolMonthInfo);
                        symbolMonthInfos.Insert(0, underlyingSymbolMonthInfo);
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            SymbolMonthList = new ObservableCollection<SymbolMonthInfo>(symbolMonthInfos);
                            // The top bar gets clones, so checking a month button does not change
                            // the top-bar items and the reverse.
                            TopBarSymbolList = new ObservableCollection<SymbolMonthInfo>(symbolMonthInfos.Select(i => i.Clone()));
                            // If the stored selection is missing from the new list, the first
                            // entry is checked and its command runs OnChangeMonth, which selects
                            // it and re-queries.
                            if (!SymbolMonthList.Any(i => i.IsChecked))
                            {
                                SymbolMonthList.First().IsChecked = true;
                                SymbolMonthList.First().ChangeMonthCommand?.Execute(SymbolMonthList.First());
                            }
                            // A previous top-bar symbol is restored by its string when still
                            // listed; otherwise the entry that was checked when the clones were
                            // made is used.
                            if (!string.IsNullOrEmpty(m_strTopBarSelectedSymbol))
                            {
                                TopBarSelectedSymbolInfo = TopBarSymbolList.FirstOrDefault(i => i.Symbol == m_strTopBarSelectedSymbol)
                                    ?? TopBarSymbolList.First(i => i.IsChecked);
                            }
                            if (TopBarSelectedSymbolInfo is null)
                            {
                                TopBarSelectedSymbolInfo = TopBarSymbolList.First(i => i.IsChecked);
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteLog($"{ex}");
                        }
                    });
                }
                else
                {
                    WriteLog("Month count is 0.");
                }

                WriteLog("CreateSymbolMonthList() End");
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Falls back to the raw symbol when no display name is known.
        /// </summary>
        private string GetSymbolName(string symbol)
        {
            string strSymbolName = TCoreAPI.Util.GetSymbolName(symbol);

            if (string.IsNullOrEmpty(strSymbolName))
            {
                strSymbolName = symbol;
            }
            return strSymbolName;
        }

        /// <summary>Quote's subscription.</summary>
        /// <param name="strSymbol">subscription symbol</param>
        private void SubQuote(string strSymbol)
        {
            // Subscribes once per symbol and seeds its cached price with "-"; because
            // m_arrSubQuote and m_mapSymbolLatestPrice change together, the Add does not meet an
            // existing key.
            try
            {
                if (m_arrSubQuote.Contains(strSymbol))
                {
                    return;
                }
                m_arrSubQuote.Add(strSymbol);

                m_objQuoteService.SubSymbol(strSymbol);
                m_mapSymbolLatestPrice.Add(strSymbol, "-");
                WriteLog("symbol:" + strSymbol);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>Quote's cancel subscription.</summary>
        /// <param name="strSymbol">cancel subscription symbol</param>
        private void UnsubQuote(string strSymbol)
        {
            // Symbols not in m_arrSubQuote are ignored; for the rest the cached price is dropped
            // as well.
            try
            {
                if (m_arrSubQuote.Contains(strSymbol))
                {
                    m_arrSubQuote.Remove(strSymbol);
                    m_objQuoteService.UnSubSymbol(strSymbol);
                    m_mapSymbolLatestPrice.Remove(strSymbol);
                    WriteLog("symbol:" + strSymbol);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>Cancel all subscription.</summary>
        private void UnsubAllQuote()
        {
            // Iterates a copy because UnsubQuote removes items from m_arrSubQuote.
            foreach (var item in m_arrSubQuote.ToArray())
            {
                UnsubQuote(item);
            }
        }

        /// <summary> Cancel all subscription greeks.</summary>
        private void UnsubAllGreeks()
        {
            // Unsubscribes and clears under the lock GetIvAsync and OnGreeks use, so no symbol is
            // added partway through.
            lock (m_objSubGreeksLock)
            {
                foreach (var item in m_arrSubGreeks.ToArray())
                {
                    WriteLog("symbol:" + item);
                    m_objQuoteService.UnSubGreeks(item, "");
                }
                m_arrSubGreeks.Clear();
            }
        }

        /// <summary>UserDefine's subscription.</summary>
        /// <param name="strSymbol">subscription symbol</param>
        private void SubUserDefine(string strSymbol)
        {
            try
            {
                // The tick-count suffix gives each request its own symbol, so after
                // UnsubAllUserDefine only data for the newest request passes the check in
                // OnUserDefineData; the parameter names the target symbol and the RTHV list.
                var objInfo = new UserDefineInfo()
                {
                    Symbol = $"UD.AEQ.{strSymbol}.{DateTime.UtcNow.Ticks}",
                    Param = "TargetSymbol=" + strSymbol + ";RTHV=1,5,20,45,60,90",
                };
                // A duplicate is only possible for two calls in the same tick, and then nothing is
                // sent.
                if (m_arrSubUserDefine.FindIndex((UserDefineInfo objData) =>
                {
                    return objData.Symbol == objInfo.Symbol;
                }) == -1)
                {
                    m_arrSubUserDefine.Add(objInfo);
                    m_objQuoteService.SubUserDefine(objInfo.Symbol, objInfo.Param);
                    WriteLog("symbol:" + objInfo.Symbol);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>UserDefine's cancel subscription.</summary>
        /// <param name="objInfo">cancel subscription info</param>
        private void UnsubUserDefine(UserDefineInfo objInfo)
        {
            // Unknown requests are ignored, so a second call for the same request does nothing.
            try
            {
                if (m_arrSubUserDefine.Contains(objInfo))
                {
                    m_arrSubUserDefine.Remove(objInfo);
                    m_objQuoteService.UnSubUserDefine(objInfo.Symbol, objInfo.Param);
                    WriteLog("symbol:" + objInfo.Symbol);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary> Cancel all subscription user defines.</summary>
        private void UnsubAllUserDefine()
        {
            try
            {
                foreach (var item in m_arrSubUserDefine.ToArray())
                {
                    UnsubUserDefine(item);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Subscribes the Volatility greeks type, whose callbacks set IV in OnGreeks; each symbol
        /// is subscribed once.
        /// </summary>
        private void SubGreeksV(string strSymbol)
        {
            try
            {
                if (m_arrSubGreeksV.Contains(strSymbol))
                {
                    return;
                }
                m_arrSubGreeksV.Add(strSymbol);
                m_objQuoteService.SubGreeks(strSymbol, "Volatility");
                WriteLog("symbol:" + strSymbol);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void UnsubGreeksV(string strSymbol)
        {
            try
            {
                if (m_arrSubGreeksV.Contains(strSymbol))
                {
                    m_arrSubGreeksV.Remove(strSymbol);
                    m_objQuoteService.UnSubGreeks(strSymbol, "Volatility");
                    WriteLog("symbol:" + strSymbol);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void UnsubAllGreeksV()
        {
            try
            {
                foreach (var item in m_arrSubGreeksV.ToArray())
                {
                    UnsubGreeksV(item);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary> set yaxis labelProvider digit </summary>
        private void SetAxisLabelProviderTickSize(int strTickSizeInt, int strCursorTickSizeInt, bool bIsPercentageMode)
        {
            // The axis format uses optional digits and the cursor format fixed digits: 2 and 2
            // give "0.##" and "0.00"; percentage mode is passed through to the label provider.
            WriteLog($"TickSize:{strTickSizeInt}, CursorTickSize:{strCursorTickSizeInt}");
            string strDigitFormat = "0";
            string strCursorDigitFormat = "0";
            if (strTickSizeInt > 0)
            {
                strDigitFormat += "." + new string('#', strTickSizeInt);
            }
            if (strCursorTickSizeInt > 0)
            {
                strCursorDigitFormat += "." + new string('0', strCursorTickSizeInt);
            }
            PriceAxisLabelProvider = new PriceAxisLabelProvider(strDigitFormat, strCursorDigitFormat, bIsPercentageMode);
        }

        /// <summary>
        /// Only a change of MarginIsIntegerType re-runs Query, with cached data.
        /// </summary>
        private void GobalSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IGobalSetting.MarginIsIntegerType))
            {
                WriteLog();
                RunDelayQuery();
            }
        }

        /// <summary>
        /// Parks the timer while a query is loading or auto refresh is off; otherwise due time and
        /// period are both the interval, so 5 seconds becomes 5000 ms. Query parks it first and
        /// calls this again with the real settings in finally, so the timer is idle while a query
        /// runs.
        /// </summary>
        private void CheckAutoRefreshTimer(bool isAutoRefresh, int second)
        {
            if (autoRefreshTimer is null)
            {
                return;
            }
            if (isAutoRefresh && !IsLoading)
            {
                var ms = second * 1000;
                autoRefreshTimer.Change(ms, ms);
            }
            else
            {
                autoRefreshTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Disposes and nulls the caller's field through ref, so later CheckAutoRefreshTimer calls
        /// return early.
        /// </summary>
        private void Release(ref Timer timer)
        {
            if (timer is not null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// Timer callback on a pool thread; refreshes with new data only while the selected filter
        /// reports it is in session.
        /// </summary>
        private void OnAutoRefresh(object state)
        {
            if (SelectedPositionsFilterViewModel.CheckInSession())
            {
                RunDelayQuery(bGetNewDataFromServer: true, delay: 0);
            }
        }

        /// <summary>
        /// Moves the top-bar feeds to the new symbol: cached price first, then a quote subscription
        /// (earlier ones stay), a new HV request and a new IV subscription; for the underlying, IV
        /// is taken from the hot-month futures symbol.
        /// </summary>
        private void OnTopBarSelectedSymbolChanged(string from, string to)
        {
            if (string.IsNullOrEmpty(to) || from == to)
            {
                return;
            }
            if (m_mapSymbolLatestPrice.ContainsKey(to))
            {
                LastPrice = m_mapSymbolLatestPrice[to];
            }
            SubQuote(to);
            UnsubAllUserDefine();
            SubUserDefine(to);
            UnsubAllGreeksV();
            if (to == m_strUnderlyingSymbol)
            {
                SubGreeksV(m_strHotMonthUnderlyingSymbolF);
            }
            else
            {
                SubGreeksV(to);
            }
        }

        /// <summary>
        /// Uses a longer delay of 800 and lets the filter decide whether the grid is re-centred.
        /// </summary>
        private void ChartSymbolParameterProvider_ItemsSourceUpdate(bool bIsQuery)
        {
            RunDelayQuery(bNeedUpdateView: bIsQuery, delay: 800);
        }

        private void ChartSymbolParameterProvider_CheckedUpdate(PositionsFilterViewModel obj)
        {
            RunDelayQuery();
        }

        private void OnRecalculate()
        {
            RunDelayQuery();
        }

        /// <summary>
        /// A DisplayType change only updates the filters' display type without querying; any other
        /// parameter change forces new data and re-centres the grid.
        /// </summary>
        private void ChartParameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ChartParameters.DisplayType))
            {
                foreach (var item in PositionsFilterItemsSource)
                {
                    item.DisplayType = this.ChartParameters.DisplayType;
                }
            }
            else
            {
                RunDelayQuery(bNeedUpdateView: true, bGetNewDataFromServer: true);
            }
        }

        /// <summary>
        /// Accepts data only for a request symbol still in m_arrSubUserDefine, so replies to
        /// cancelled requests are dropped.
        /// </summary>
        private void OnUserDefineData(string strSymbol, UserDefineData objQuoteData)
        {
            try
            {
                if (m_arrSubUserDefine.FindIndex((UserDefineInfo objData) =>
                {
                    return objData.Symbol == objQuoteData.Symbol;
                }) != -1)
                {
                    HV5 = objQuoteData.RTHV1String;
                    HV20 = objQuoteData.RTHV2String;
                    HV45 = objQuoteData.RTHV3String;
                    HV60 = objQuoteData.RTHV4String;
                    HV90 = objQuoteData.RTHV5String;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Every subscribed quote refreshes the price cache; the selected symbol also moves the
        /// price line, the top-bar symbol updates LastPrice, and registered target-price symbols
        /// update m_mapUnderlyingGLatestPrice.
        /// </summary>
        private void OnQuoteData(string strSymbol, QuoteData objQuote)
        {
            try
            {
                if (m_arrSubQuote.Contains(strSymbol) && m_mapAnnotations.ContainsKey("UnderlyingPrice"))
                {
                    m_mapSymbolLatestPrice[strSymbol] = objQuote.TradingPriceString;
                    if (strSymbol == m_strSelectedSymbol)
                    {
                        // An unparseable price moves the line to 0.
                        decimal.TryParse(objQuote.TradingPriceString, out decimal dUnderlyingPrice);
                        m_mapAnnotations["UnderlyingPrice"].X1 = dUnderlyingPrice;
                    }
                    if (strSymbol == TopBarSelectedSymbolInfo?.Symbol)
                    {
                        LastPrice = objQuote.TradingPriceString;
                    }
                    if (m_mapUnderlyingGLatestPrice.ContainsKey(strSymbol))
                    {
                        m_mapUnderlyingGLatestPrice[strSymbol] = objQuote.TradingPriceString;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Volatility-type callbacks feed the IV display for symbols in m_arrSubGreeksV; all other
        /// types feed m_mapIV for GetIvAsync, and only for symbols still in m_arrSubGreeks.
        /// </summary>
        private void OnGreeks(string strSymbol, GreeksData objGreeks)
        {
            try
            {
                if (objGreeks.GreeksType == "Volatility")
                {
                    if (m_arrSubGreeksV.Contains(strSymbol))
                    {
                        IV = objGreeks.VolatilityString;
                    }
                }
                else
                {
                    lock (m_objSubGreeksLock)
                    {
                        if (m_arrSubGreeks.Contains(strSymbol))
                        {
                            if (!m_mapIV.ContainsKey(strSymbol))
                            {
                                WriteLog("First IV, symbol: " + strSymbol + ", iv: " + objGreeks.ImpVolString);
                            }

                            // Storing 0 for a bad value still creates the key, so GetIvAsync stops
                            // waiting and uses 0.
                            if (double.TryParse(objGreeks.ImpVolString, out double dIV))
                            {
                                m_mapIV[strSymbol] = dIV;
                            }
                            else
                            {
                                m_mapIV[strSymbol] = 0;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Subscribes greeks for the symbol if needed, then waits on a pool thread up to 3000 ms
        /// for OnGreeks to record an IV. On timeout the subscription is cancelled and 0 returned,
        /// so the next call subscribes again; an empty symbol returns 0 at once.
        /// </summary>
        private async Task<double> GetIvAsync(string strSymbol)
        {
            if (string.IsNullOrEmpty(strSymbol))
            {
                return 0;
            }
            lock (m_objSubGreeksLock)
            {
                if (!m_arrSubGreeks.Contains(strSymbol))
                {
                    m_arrSubGreeks.Add(strSymbol);
                    m_objQuoteService.SubGreeks(strSymbol, "");
                    WriteLog("SubGreeks:" + strSymbol);
                }
            }
            return await Task.Run(() =>
            {
                // A value already in m_mapIV ends the wait immediately, so later queries reuse the
                // IV received earlier.
                SpinWait.SpinUntil(() =>
                {
                    return m_mapIV.ContainsKey(strSymbol);
                }, 3000);
                if (m_mapIV.TryGetValue(strSymbol, out double iv))
                {
                    return iv;
                }
                lock (m_objSubGreeksLock)
                {
                    m_arrSubGreeks.Remove(strSymbol);
                    m_objQuoteService.UnSubGreeks(strSymbol, "");
                    WriteLog("Get IV time out:" + strSymbol);
                }
                return 0;
            });
        }

        /// <summary>
        /// Returns the nearest expiration among the query symbols, or null when none has one;
        /// entries whose expiration text is empty are skipped.
        /// </summary>
        private DateTime? GetEndDate(List<QuerySymbolParameters> arrQuery)
        {
            DateTime? daMinDay = null;
            foreach (var item in arrQuery)
            {
                string strD = m_objQuoteService.GetExpirationDate(item.Symbol);
                if (strD != "")
                {
                    // The text is an eight-digit yyyyMMdd number: n / 10000 is the year, (n / 100)
                    // % 100 the month and n % 100 the day, reassembled with slashes for
                    // DateTime.Parse.
                    int iD = int.Parse(strD);
                    DateTime daD = DateTime.Parse(string.Format("{0}/{1}/{2}", iD / 10000, (iD / 100) % 100, iD % 100));
                    if (!daMinDay.HasValue || daD < daMinDay)
                    {
                        daMinDay = daD;
                    }
                }
            }
            return daMinDay;
        }

        /// <summary>
        /// Same rule as the list overload, over every filter's symbols.
        /// </summary>
        private DateTime? GetEndDate(Dictionary<PositionsFilterViewModel, List<QuerySymbolParameters>> arrQuery)
        {
            DateTime? daMinDay = null;
            foreach (var kvp in arrQuery)
            {
                foreach (var item in kvp.Value)
                {
                    string strD = m_objQuoteService.GetExpirationDate(item.Symbol);
                    if (strD != "")
                    {
                        int iD = int.Parse(strD);
                        DateTime daD = DateTime.Parse(string.Format("{0}/{1}/{2}", iD / 10000, (iD / 100) % 100, iD % 100));
                        if (!daMinDay.HasValue || daD < daMinDay)
                        {
                            daMinDay = daD;
                        }
                    }
                }
            }
            return daMinDay;
        }

        /// <summary> switch pnl type of first go button shows </summary>
        public void SwitchPnlType()
        {
            // Flips between the by-day and by-trade PnL row pairs of RiskMatrixTable; it needs a
            // finished Query, because the row fields are set only when that table's rows are
            // created.
            if (m_pnlByDayRow.Item1.Field<bool>(ColumnName.IS_VISIBLE))
            {
                m_pnlByDayRow.Item1.SetField<bool>(ColumnName.IS_VISIBLE, false);
                m_pnlByDayRow.Item2.SetField<bool>(ColumnName.IS_VISIBLE, false);
                m_pnlByTradeRow.Item1.SetField<bool>(ColumnName.IS_VISIBLE, true);
                m_pnlByTradeRow.Item2.SetField<bool>(ColumnName.IS_VISIBLE, true);
            }
            else
            {
                m_pnlByDayRow.Item1.SetField<bool>(ColumnName.IS_VISIBLE, true);
                m_pnlByDayRow.Item2.SetField<bool>(ColumnName.IS_VISIBLE, true);
                m_pnlByTradeRow.Item1.SetField<bool>(ColumnName.IS_VISIBLE, false);
                m_pnlByTradeRow.Item2.SetField<bool>(ColumnName.IS_VISIBLE, false);
            }
        }

        #region === Query ===
        /// <summary>
        /// Takes the semaphore, clones the parameters, builds one render table per analysing filter
        /// and a risk-matrix template, adds reference symbols, fetches missing results, fills the
        /// tables, runs what-if, then swaps results into the bound tables and series on the UI
        /// thread. Every early return still passes through finally.
        /// </summary>
        private async Task Query(QueryInfo objInfo)
        {
            try
            {
                await m_querySemaphoreSlim.WaitAsync();
                // A query queued before Dispose stops here instead of touching released
                // subscriptions.
                if (m_bIsDispose)
                {
                    return;
                }
                // Stop refresh timer to avoid concurrency of query requests
                CheckAutoRefreshTimer(false, -1);
                // While IsLoading is true, CheckAutoRefreshTimer cannot restart the timer until
                // finally.
                IsLoading = true;

                var arrWhatIfRenderTable = new List<DataTable>();
                // Works on a copy, so parameter edits made during the query do not mix into this
                // run.
                ChartParameters objChartParameters = ChartParameters.Clone() as ChartParameters;
                // Doubles the point count until it reaches the smoothing minimum while halving the
                // step, then keeps half per side: Percent 10 with minimum 50 gives 20, 40, 80
                // points with steps 1, 0.5, 0.25, so iCount = 40 and dInterval = 0.25.
                GetGoodPercent(objChartParameters.Percent, m_objIGobalSetting.TechnologyChartSmoothPointCount, out int iCount, out decimal dInterval);
                iCount /= 2;
                if (dInterval == decimal.Zero)
                {
                    WriteLog("Interval error");
                    return;
                }
                // Only analysing filters take part; each supplies its own symbol list, which the
                // steps below extend in place.
                var mapPositionFilterQuery = new Dictionary<PositionsFilterViewModel, List<QuerySymbolParameters>>();
                foreach (var item in PositionsFilterItemsSource)
                {
                    if (item.IsAnalyzing)
                    {
                        mapPositionFilterQuery.Add(item, item.GetSymbolParameter());
                    }
                }
                RenderDataTables.Clear();
                var objRenderDataTablesTemp = new List<DataTable>();
                var iPositionFilterEmptyCount = 0;
                // Each filter gets two tables of identical layout: a working table filled off the
                // UI thread and a bound table that later receives its values. Empty filters still
                // get tables so positions stay aligned with the dictionary order.
                foreach (var kvp in mapPositionFilterQuery)
                {
                    if (kvp.Value.Count == 0)
                    {
                        if (kvp.Key == SelectedPositionsFilterViewModel)
                        {
                            // An empty selected filter clears the bound risk matrix.
                            RiskMatrixTable = null;
                        }
                        ++iPositionFilterEmptyCount;
                    }
                    var objDataTableRender = new DataTable();
                    CreateDataTableColumn(objDataTableRender, objChartParameters.Percent, dInterval);
                    CreateDataTableRow(objDataTableRender, objChartParameters, bIsVolShock: false, null, strPageSuffix: kvp.Key.SimPage.ToString());
                    objRenderDataTablesTemp.Add(objDataTableRender);
                    var objDataTable = new DataTable();
                    CreateDataTableColumn(objDataTable, objChartParameters.Percent, dInterval);
                    CreateDataTableRow(objDataTable, objChartParameters, bIsVolShock: false, null, strPageSuffix: kvp.Key.SimPage.ToString());
                    RenderDataTables.Add(objDataTable);
                }

                // When every analysing filter is empty the chart is cleared and nothing is
                // fetched.
                if (iPositionFilterEmptyCount == mapPositionFilterQuery.Count)
                {
                    RenderDataTables.Clear();
                    ClearRenderableSeriesViewModel();
                    WriteLog("query count is empty");
                    return;
                }

                DateTime? daEndDate = GetEndDate(mapPositionFilterQuery);
                // Percent mode adds each listed month the selected filter holds so that month's
                // price row can be filled; price mode adds the selected symbol when missing,
                // because ParseDataToTable writes the underlying price row only from it. Quantity
                // int.MinValue marks these added reference entries.
                if (objChartParameters.XAxisType == XAxisType.PricePercent)
                {
                    foreach (var kvp in mapPositionFilterQuery)
                    {
                        foreach (var symbolMonth in SymbolMonthList)
                        {
                            // The month without its first two characters is compared with the
                            // filter's month set; a symbol without a month counts as "Underlying".
                            var month = GlobalFunction.ParseTCoreSymbol(symbolMonth.Symbol).Month?.Substring(2)
                                ?? "Underlying";
                            if (SelectedPositionsFilterViewModel.AllPositionMonthSet.Contains(month))
                            {
                                kvp.Value.Add(new QuerySymbolParameters()
                                {
                                    Symbol = symbolMonth.Symbol,
                                    SimPage = kvp.Key.SimPage,
                                    IsSims = true,
                                    Quantity = int.MinValue,
                                });
                            }
                        }
                    }
                }
                else
                {
                    foreach (var kvp in mapPositionFilterQuery)
                    {
                        if (!kvp.Value.Any(i => i.Symbol == m_strSelectedSymbol))
                        {
                            kvp.Value.Add(new QuerySymbolParameters()
                            {
                                Symbol = m_strSelectedSymbol,
                                SimPage = kvp.Key.SimPage,
                                IsSims = true,
                                Quantity = int.MinValue,
                            });
                        }
                    }
                }

                // 整理RiskMatrixTable rowName and index
                rowNameAndRealRowIndexMap.Clear();
                // The template uses GapPercent columns and fills rowNameAndRealRowIndexMap; its
                // row indices are then used by SetValue for every table in this query.
                var RiskMatrixTableTemp = new DataTable();
                CreateDataTableColumn(RiskMatrixTableTemp, objChartParameters.Percent, objChartParameters.GapPercent);
                CreateDataTableRow(RiskMatrixTableTemp, objChartParameters, bIsVolShock: false, rowNameAndRealRowIndexMap, strPageSuffix: "");

                // The selected filter has to be among the analysing filters for this lookup to
                // succeed. The bound matrix is replaced only when its shape no longer matches;
                // otherwise the table and its captured rows are kept and updated in place by
                // DeepCopyTable.
                if (mapPositionFilterQuery[SelectedPositionsFilterViewModel].Count > 0)
                {
                    if (RiskMatrixTable == null || RiskMatrixTable.Rows.Count != RiskMatrixTableTemp.Rows.Count || RiskMatrixTable.Columns.Count != RiskMatrixTableTemp.Columns.Count)
                    {
                        RiskMatrixTable = new DataTable();
                        CreateDataTableColumn(RiskMatrixTable, objChartParameters.Percent, objChartParameters.GapPercent);
                        // Building rows on RiskMatrixTable itself is what captures
                        // m_underlyingRow, MonthRowList and the PnL row pairs.
                        CreateDataTableRow(RiskMatrixTable, objChartParameters, bIsVolShock: false, mapRowNameAndRealRowIndexMap: null, strPageSuffix: "");
                    }
                }


                WriteLog($"IsRecalculate:{objInfo.GetNewDataFromServer}");
                // Provider results are reused unless new data was asked for, the expiry timer
                // fired, or the nearest expiration changed.
                if (objInfo.GetNewDataFromServer || m_bIsDataExpired || daEndDate != m_daLastQueryTime)
                {
                    m_mapQryResultBak.Clear();
                    m_daLastQueryTime = daEndDate;
                    m_bIsDataExpired = false;
                }

                // Cached symbols skip the provider, and a cached reference entry gets its
                // int.MinValue quantity set to 0 here, since only GetGreeksDataProvider would
                // reset it otherwise.
                var listGetIV = new List<QuerySymbolParameters>();
                foreach (var kvp in mapPositionFilterQuery)
                {
                    foreach (var item in kvp.Value)
                    {
                        if (m_mapQryResultBak.ContainsKey(item.Symbol))
                        {
                            if (item.Quantity == int.MinValue)
                            {
                                item.Quantity = 0;
                            }
                        }
                        else
                        {
                            listGetIV.Add(item);
                            WriteLog("Add QueryItem Symbol:" + item.Symbol);
                        }
                    }
                }

                // Results are valued from now up to the nearest expiration with no volatility
                // shift.
                var arrGreeksUpdateProvider = await GetGreeksDataProvider(listGetIV, iCount, dInterval, GlobalFunction.GetTimeNow(), daEndDate, 0, objChartParameters.XAxisType);
                WriteLog($"GetGreeksAndPnlAsync");
                foreach (var item in arrGreeksUpdateProvider)
                {
                    // The first result stored for a symbol wins; each provider is disposed right
                    // after its results are read.
                    var arrItem = item.GetGreeksAndPnlAsync().ToList();
                    item.Dispose();
                    foreach (var kvp in arrItem)
                    {
                        if (!m_mapQryResultBak.ContainsKey(kvp.Key))
                        {
                            m_mapQryResultBak[kvp.Key] = kvp.Value;
                        }
                    }
                    WriteLog($"GetGreeksAndPnlAsync Count:{arrItem.Count}");
                }
                WriteLog($"GetGreeksAndPnlAsync end");
                #region json
                // Debug mode writes every cached point to the log.
                if (PositionAnalyzerModule.m_bIsDebugMode)
                {
                    foreach (var kvp in m_mapQryResultBak)
                    {
                        WriteLog("key:" + kvp.Key);
                        foreach (var item in kvp.Value)
                        {
                            string strPrint = $"{item.Key}%, Charm:{item.Value.Charm}, CurrentPNL:{item.Value.CurrentPNL},"
                            + $" Delta:{item.Value.Delta}, ForwardPNL:{item.Value.ForwardPNL}, Gamma:{item.Value.Gamma},"
                            + $" GapPercent:{item.Value.GapPercent}, Rho:{item.Value.Rho}, Speed:{item.Value.Speed},"
                            + $" Symbol:{item.Value.Symbol}, Theory:{item.Value.Theory}, Theta:{item.Value.Theta},"
                            + $" Vanna:{item.Value.Vanna}, Vega:{item.Value.Vega}, Vomma:{item.Value.Vomma},"
                            + $" Zomma:{item.Value.Zomma}";
                            WriteLog(strPrint);
                        }
                    }
                    WriteLog("end");
                }
                #endregion

                // ElementAt(i) relies on the dictionary enumerating filters in the order their
                // tables were added above.
                for (int i = 0; i < mapPositionFilterQuery.Count; i++)
                {
                    var kvpQry = mapPositionFilterQuery.ElementAt(i);
                    var objDataTable = objRenderDataTablesTemp[i];
                    for (int j = 0; j < kvpQry.Value.Count; j++)
                    {
                        var objQryParam = kvpQry.Value[j];
                        var strSymbol = objQryParam.Symbol;
                        if (!m_mapQryResultBak.TryGetValue(strSymbol, out var arrQryResult))
                        {
                            WriteLog("cannot find result. symbol:" + strSymbol);
                            continue;
                        }
                        // A filter's symbols are summed into the same cells; only the last
                        // symbol's call rounds, so rounding happens once on the total.
                        var bFormatToDisplay = j == kvpQry.Value.Count - 1;
                        ParseDataToTable(arrQryResult, objQryParam, objDataTable, kvpQry.Key, bFormatToDisplay);

                        if (kvpQry.Key == SelectedPositionsFilterViewModel)
                        {
                            // In PositionVsSIMs mode positions and sims have separate rows, so the
                            // position total is also rounded at the last position before the sims
                            // begin.
                            bool bFormatToDisplayToRiskMatrix = j == kvpQry.Value.Count - 1;
                            if (objChartParameters.DisplayType == DisplayTypeEnum.PositionVsSIMs)
                            {
                                if (j < kvpQry.Value.Count - 1)
                                {
                                    bFormatToDisplayToRiskMatrix |= kvpQry.Value[j + 1].IsSims;
                                }
                            }

                            // For listed month symbols, each step's underlying price is written,
                            // not added, into the row named after that month.
                            var symbolMonthInfo = SymbolMonthList.FirstOrDefault(item => item.Symbol == objQryParam.Symbol);
                            if (symbolMonthInfo is not null)
                            {
                                var keys = arrQryResult.Keys.ToList();

                                int iTickSize = GetTickSizeInt(objQryParam.Symbol);
                                foreach (var key in keys)
                                {
                                    PositionAnalyzerData data = arrQryResult[key];
                                    SetValue(RiskMatrixTableTemp, symbolMonthInfo.DisplayName, key, data.UnderlyingPrice, iTickSize, formatToDisplay: true, plus: false);
                                }
                            }

                            // Every symbol of the selected filter is also summed into the
                            // risk-matrix template; steps with no GapPercent column are skipped by
                            // SetValue.
                            ParseDataToTable(arrQryResult, objQryParam, RiskMatrixTableTemp, kvpQry.Key, bFormatToDisplayToRiskMatrix);
                        }
                    }
                }
                // What-if lines are computed only for the selected filter and collected for its
                // main series.
                await ProcessWhatIf(objChartParameters, mapPositionFilterQuery[SelectedPositionsFilterViewModel], arrWhatIfRenderTable, iCount, dInterval, objInfo.GetNewDataFromServer);
                // Invoke runs the async lambda on the UI thread and returns its Task; awaiting it
                // keeps the semaphore held until rendering finishes.
                await Application.Current.Dispatcher.Invoke(async () =>
                {
                    // Grid lines appear only in price mode; the underlying row is hidden in
                    // price-percent mode, where month price rows are shown instead.
                    IsShowXAxisGridLine = objChartParameters.XAxisType == XAxisType.Price;
                    m_underlyingRow.SetField<bool>(ColumnName.IS_VISIBLE, objChartParameters.XAxisType != XAxisType.PricePercent);
                    foreach (var row in MonthRowList)
                    {
                        var symbols = this.SelectedPositionsFilterViewModel.AllPositionMonthSet;

                        if ((objChartParameters.XAxisType == XAxisType.PricePercent) && symbols.Contains(row.Item1))
                        {
                            row.Item2.SetField<bool>(ColumnName.IS_VISIBLE, true);
                        }
                        else
                        {
                            row.Item2.SetField<bool>(ColumnName.IS_VISIBLE, false);
                        }
                    }

                    // The PnL pairs follow the live Y axis type, not the clone: a by-day or
                    // by-trade axis shows its own pair without the switch button, any other axis
                    // shows the by-day pair with the button so SwitchPnlType can flip them.
                    if (this.ChartParameters.YAxisType == DataStruct.YAxisType.PnLFloatProfitByDay)
                    {
                        m_pnlByDayRow.Item1.SetField<bool>(ColumnName.IS_VISIBLE, true);
                        m_pnlByDayRow.Item2.SetField<bool>(ColumnName.IS_VISIBLE, true);
                        m_pnlByTradeRow.Item1.SetField<bool>(ColumnName.IS_VISIBLE, false);
                        m_pnlByTradeRow.Item2.SetField<bool>(ColumnName.IS_VISIBLE, false);

                        m_pnlByDayRow.Item1.SetField<bool>(ColumnName.SHOW_SWITCH_BUTTON, false);
                        m_pnlByDayRow.Item2.SetField<bool>(ColumnName.SHOW_SWITCH_BUTTON, false);
                        m_pnlByTradeRow.Item1.SetField<bool>(ColumnName.SHOW_SWITCH_BUTTON, false);
                        m_pnlByTradeRow.Item2.SetField<bool>(ColumnName.SHOW_SWITCH_BUTTON, false);
                    }
                    else if (this.ChartParameters.YAxisType == DataStruct.YAxisType.PnLFloatProfitByTrade)
                    {
                        m_pnlByDayRow.Item1.SetField<bool>(ColumnName.IS_VISIBLE, false);
                        m_pnlByDayRow.Item2.SetField<bool>(ColumnName.IS_VISIBLE, false);
                        m_pnlByTradeRow.Item1.SetField<bool>(ColumnName.IS_VISIBLE, true);
                        m_pnlByTradeRow.Item2.SetField<bool>(ColumnName.IS_VISIBLE, true);
                        m_pnlByDayRow.Item1.SetField<bool>(ColumnName.SHOW_SWITCH_BUTTON, false);
                        m_pnlByDayRow.Item2.SetField<bool>(ColumnName.SHOW_SWITCH_BUTTON, false);
                        m_pnlByTradeRow.Item1.SetField<bool>(ColumnName.SHOW_SWITCH_BUTTON, false);
                        m_pnlByTradeRow.Item2.SetField<bool>(ColumnName.SHOW_SWITCH_BUTTON, false);
                    }
                    else
                    {
                        m_pnlByDayRow.Item1.SetField<bool>(ColumnName.IS_VISIBLE, true);
                        m_pnlByDayRow.Item2.SetField<bool>(ColumnName.IS_VISIBLE, true);
                        m_pnlByTradeRow.Item1.SetField<bool>(ColumnName.IS_VISIBLE, false);
                        m_pnlByTradeRow.Item2.SetField<bool>(ColumnName.IS_VISIBLE, false);

                        m_pnlByDayRow.Item1.SetField<bool>(ColumnName.SHOW_SWITCH_BUTTON, true);
                        m_pnlByDayRow.Item2.SetField<bool>(ColumnName.SHOW_SWITCH_BUTTON, true);
                        m_pnlByTradeRow.Item1.SetField<bool>(ColumnName.SHOW_SWITCH_BUTTON, true);
                        m_pnlByTradeRow.Item2.SetField<bool>(ColumnName.SHOW_SWITCH_BUTTON, true);
                    }

                    // Values are copied into the existing bound table so its rows stay bound; a
                    // shape mismatch makes DeepCopyTable copy nothing.
                    if (this.RiskMatrixTable != null)
                    {
                        DeepCopyTable(RiskMatrixTableTemp, this.RiskMatrixTable);
                    }

                    // Each selector's zero-PnL annotations are removed before the selectors are
                    // cleared; afterwards no reference to them would remain and they would stay on
                    // the chart.
                    RenderableSeriesViewModel.Clear();

                    foreach (var item in ChartSelector)
                    {
                        foreach (var annotation in item.GetAnnotations())
                        {
                            Annotations.Remove(annotation);
                        }
                    }

                    ChartSelector.Clear();

                    // Restarts the index passed to each new ChartSelectorViewModel.
                    lock (m_objChartIndexLock)
                    {
                        m_chartIndex = 0;
                    }

                    // Render tables and dictionary entries are matched by position; only the
                    // selected filter's series get what-if lines and zero-PnL markers.
                    for (int i = 0; i < RenderDataTables.Count; i++)
                    {
                        DeepCopyTable(objRenderDataTablesTemp[i], RenderDataTables[i]);
                        var current = mapPositionFilterQuery.ElementAt(i);
                        if (current.Key == SelectedPositionsFilterViewModel)
                        {
                            await RenderDataSeries(RenderDataTables[i], arrWhatIfRenderTable, objChartParameters, mainSeries: true, daEndDate);
                        }
                        else
                        {
                            await RenderDataSeries(RenderDataTables[i], null, objChartParameters, mainSeries: false, daEndDate);
                        }
                    }

                    // Re-centres the grid on the 0% column only when the request asked for it.
                    if (objInfo.NeedUpdateView)
                    {
                        GlobalFunction.GetScrollViewer(this.m_objParent.myDataGrid)?.ScrollToHorizontalOffset(CalculateCenterOffect());
                    }
                });

            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
            finally
            {
                // Runs on every exit path: the next query may start, loading ends, and the timer
                // is rescheduled from the current settings.
                m_querySemaphoreSlim.Release();
                IsLoading = false;
                CheckAutoRefreshTimer(IsAutoRefresh, AutoRefreshSecond);
            }
        }

        /// <summary>
        /// Builds one table per enabled what-if line for the selected filter's symbols. Mode 0
        /// varies days with one shift, mode 1 varies the shift with one day offset, mode 2 reads a
        /// per-month shift grid; each table is named for its legend and loses its forward PnL rows.
        /// </summary>
        private async Task ProcessWhatIf(ChartParameters objChartParameters, List<QuerySymbolParameters> arrQuery, List<DataTable> arrWhatIfRenderTable, int iCount, decimal dInterval, bool bIsRecalculate)
        {
            try
            {
                WriteLog($"IsEnable:{objChartParameters.WhatIfSetting.IsEnable}, index:{objChartParameters.WhatIfSetting.LinesSelectedIndex}, IsRecalculate:{bIsRecalculate}");
                if (objChartParameters.WhatIfSetting.IsEnable)
                {
                    // The what-if cache is emptied when GetNewDataFromServer is true, and every
                    // line is requested again. Otherwise it survives.
                    if (bIsRecalculate)
                    {
                        m_mapQryWhatIfResultBak.Clear();
                    }

                    //timeChange
                    if (objChartParameters.WhatIfSetting.LinesSelectedIndex == 0)
                    {
                        // Each enabled time-change setting moves the valuation date by its Days,
                        // while all share WhatIfSetting.Shift.
                        var arrSetting = objChartParameters.WhatIfSetting.TimeChangeSetting.ToList();

                        for (int i = 0; i < arrSetting.Count; i++)
                        {
                            if (arrSetting[i].IsEnable)
                            {
                                var objTable = new DataTable();
                                var daDate = GlobalFunction.GetTimeNow().AddDays(arrSetting[i].Days);
                                var daEndDate = GetEndDate(arrQuery);
                                var dShift = objChartParameters.WhatIfSetting.Shift;
                                CreateDataTableColumn(objTable, objChartParameters.Percent, dInterval);
                                CreateDataTableRow(objTable, objChartParameters, bIsVolShock: false, null);
                                // Legend labels: 3 days gives "T+3", 0 gives "T+0", -2 gives
                                // "T-2".
                                objTable.TableName = arrSetting[i].Days >= 0 ? $"T+{arrSetting[i].Days}" : $"T{arrSetting[i].Days}";

                                var listGreeksDataProvider = new List<QuerySymbolParameters>();
                                foreach (var item in arrQuery)
                                {
                                    // Only symbols without a cached result for this date and shift
                                    // go to the provider. This key has to equal the one stored
                                    // below from the provider's CurrentDate and ChgIV, so both
                                    // sides must format date and shift the same way.
                                    string strKey = $"{daDate:yyyyMMdd}&{dShift}&{item.Symbol}";
                                    if (!m_mapQryWhatIfResultBak.ContainsKey(strKey))
                                    {
                                        listGreeksDataProvider.Add(item);
                                    }
                                }

                                // Providers are created only for the missing symbols; cached ones
                                // go straight to the table.
                                var arrWhatIfGreeksData = await GetGreeksDataProvider(listGreeksDataProvider, iCount, dInterval, daDate, daEndDate, dShift, objChartParameters.XAxisType);
                                WriteLog($"GetGreeksAndPnlAsync");
                                foreach (var item in arrWhatIfGreeksData)
                                {
                                    var arrItem = item.GetGreeksAndPnlAsync().ToList();
                                    item.Dispose();

                                    foreach (var kvp in arrItem)
                                    {
                                        string strKey = $"{item.CurrentDate}&{item.ChgIV}&{kvp.Key}";
                                        m_mapQryWhatIfResultBak[strKey] = kvp.Value;
                                    }
                                }
                                WriteLog($"GetGreeksAndPnlAsync end");

                                // Same summing rule as Query: values accumulate per cell and the
                                // last symbol rounds.
                                for (int j = 0; j < arrQuery.Count; j++)
                                {
                                    var objQryParam = arrQuery[j];
                                    string strSymbol = objQryParam.Symbol;
                                    string strKey = $"{daDate:yyyyMMdd}&{dShift}&{strSymbol}";
                                    bool bFormatToDisplay = j == arrQuery.Count - 1;
                                    if (m_mapQryWhatIfResultBak.ContainsKey(strKey))
                                    {
                                        ParseDataToTable(m_mapQryWhatIfResultBak[strKey], objQryParam, objTable, null, bFormatToDisplay);
                                    }
                                    else
                                    {
                                        WriteLog("cannot find result. " + strKey);
                                    }
                                }
                                // Forward PnL rows are removed from what-if tables before they are
                                // drawn.
                                RemoveForwardPNLRow(objTable);
                                arrWhatIfRenderTable.Add(objTable);
                            }
                        }
                    }

                    // volShock
                    else if (objChartParameters.WhatIfSetting.LinesSelectedIndex == 1)
                    {
                        var arrSetting = objChartParameters.WhatIfSetting.VolatilityShiftSetting.ToList();
                        for (int i = 0; i < arrSetting.Count; i++)
                        {
                            if (arrSetting[i].IsEnable)
                            {
                                var objTable = new DataTable();
                                // Volatility lines share one date, now plus WhatIfSetting.Days,
                                // and differ only by shift.
                                var daDate = GlobalFunction.GetTimeNow().AddDays(objChartParameters.WhatIfSetting.Days);
                                var daEndDate = GetEndDate(arrQuery);
                                var dShift = arrSetting[i].Shift;                                
                                CreateDataTableColumn(objTable, objChartParameters.Percent, dInterval);
                                CreateDataTableRow(objTable, objChartParameters, bIsVolShock: false, null);
                                // Shift 1.5 gives "V+1.5", -1 gives "V-1.0" and 0 gives "V0.0".
                                objTable.TableName = arrSetting[i].Shift > decimal.Zero ? $"V+{arrSetting[i].Shift:0.0}" : $"V{arrSetting[i].Shift:0.0}";

                                var listGreeksDataProvider = new List<QuerySymbolParameters>();
                                foreach (var item in arrQuery)
                                {
                                    string strKey = $"{daDate:yyyyMMdd}&{dShift}&{item.Symbol}";
                                    if (!m_mapQryWhatIfResultBak.ContainsKey(strKey))
                                    {
                                        listGreeksDataProvider.Add(item);
                                    }
                                }

                                // Same fetch-and-cache step as the time-change branch, with this
                                // line's shift.
                                var arrWhatIfGreeksData = await GetGreeksDataProvider(listGreeksDataProvider, iCount, dInterval, daDate, daEndDate, dShift, objChartParameters.XAxisType);
                                WriteLog($"GetGreeksAndPnlAsync");
                                foreach (var item in arrWhatIfGreeksData)
                                {
                                    var arrItem = item.GetGreeksAndPnlAsync().ToList();
                                    item.Dispose();

                                    foreach (var kvp in arrItem)
                                    {
                                        string strKey = $"{item.CurrentDate}&{item.ChgIV}&{kvp.Key}";
                                        m_mapQryWhatIfResultBak[strKey] = kvp.Value;
                                    }
                                }
                                WriteLog($"GetGreeksAndPnlAsync end");
                                #region json
                                if (PositionAnalyzerModule.m_bIsDebugMode)
                                {
                                    foreach (var kvp in m_mapQryWhatIfResultBak)
                                    {
                                        WriteLog("key:" + kvp.Key);
                                        foreach (var item in kvp.Value)
                                        {
                                            string strPrint = $"{item.Key}%, Charm:{item.Value.Charm}, CurrentPNL:{item.Value.CurrentPNL}, "
                                                + $"Delta:{item.Value.Delta}, ForwardPNL:{item.Value.ForwardPNL}, "
                                                + $"Gamma:{item.Value.Gamma}, GapPercent:{item.Value.GapPercent}, "
                                                + $"Rho:{item.Value.Rho}, Speed:{item.Value.Speed}, Symbol:{item.Value.Symbol}, "
                                                + $"Theory:{item.Value.Theory}, Theta:{item.Value.Theta}, "
                                                + $"Vanna:{item.Value.Vanna}, Vega:{item.Value.Vega}, "
                                                + $"Vomma:{item.Value.Vomma}, Zomma:{item.Value.Zomma}";
                                            WriteLog(strPrint);
                                        }
                                    }
                                    WriteLog("end");
                                }
                                #endregion
                                for (int j = 0; j < arrQuery.Count; j++)
                                {
                                    var objQryParam = arrQuery[j];
                                    string strSymbol = objQryParam.Symbol;
                                    string strKey = $"{daDate:yyyyMMdd}&{dShift}&{strSymbol}";
                                    bool bFormatToDisplay = j == arrQuery.Count - 1;
                                    if (m_mapQryWhatIfResultBak.ContainsKey(strKey))
                                    {
                                        ParseDataToTable(m_mapQryWhatIfResultBak[strKey], objQryParam, objTable, null, bFormatToDisplay);
                                    }
                                    else
                                    {
                                        WriteLog("cannot find result. " + strKey);
                                    }
                                }
                                RemoveForwardPNLRow(objTable);
                                arrWhatIfRenderTable.Add(objTable);
                            }
                        }
                    }
                    else if (objChartParameters.WhatIfSetting.LinesSelectedIndex == 2 && objChartParameters.WhatIfSetting.SettingTable.Count > 1)
                    {
                        // Row 0 of the grid holds line titles, row 1 day offsets, and each later
                        // row one month's shifts; column i is one line, and the branch needs at
                        // least the two header rows.
                        var objTitleRow = objChartParameters.WhatIfSetting.SettingTable[0];
                        var objDayRow = objChartParameters.WhatIfSetting.SettingTable[1];

                        for (int i = 0; i < objTitleRow.Content.Count; i++)
                        {
                            var objTitleCell = objTitleRow.Content[i] as TitleCellViewModel;
                            var objDayCell = objDayRow.Content[i] as IntegerUpDownCellViewModel;
                            var objTable = new DataTable();
                            var daDate = GlobalFunction.GetTimeNow().AddDays(objDayCell.Value);
                            var daEndDate = GetEndDate(arrQuery);
                            CreateDataTableColumn(objTable, objChartParameters.Percent, dInterval);
                            CreateDataTableRow(objTable, objChartParameters, bIsVolShock: false, null);
                            objTable.TableName = objTitleCell.Value;

                            var listGreeksDataProvider = new List<Puzzle.Predefine.Interfaces.IGreeksDataProvider>();

                            foreach (var item in arrQuery)
                            {
                                // Each symbol gets its own provider because its shift depends on
                                // its month.
                                decimal dShift = GetShiftSettingByMonth(i, item.Symbol, objChartParameters.WhatIfSetting.SettingTable);

                                string strKey = $"{daDate:yyyyMMdd}&{dShift}&{item.Symbol}";
                                if (!m_mapQryWhatIfResultBak.ContainsKey(strKey))
                                {
                                    // Providers are requested one symbol at a time, so each
                                    // symbol's IV wait runs in turn.
                                    var arrProvider = await GetGreeksDataProvider(new List<QuerySymbolParameters>() { item }, iCount, dInterval, daDate, daEndDate, dShift, objChartParameters.XAxisType);
                                    listGreeksDataProvider.AddRange(arrProvider);
                                }
                            }

                            WriteLog($"GetGreeksAndPnlAsync");
                            foreach (var item in listGreeksDataProvider)
                            {
                                var arrItem = item.GetGreeksAndPnlAsync().ToList();
                                item.Dispose();

                                // Only the first result of each single-symbol provider is cached;
                                // an empty result is skipped and later logged as missing.
                                if (arrItem.Count == 0)
                                {
                                    continue;
                                }
                                var kvp = arrItem[0];
                                {
                                    string strKey = $"{item.CurrentDate}&{item.ChgIV}&{kvp.Key}";
                                    m_mapQryWhatIfResultBak[strKey] = kvp.Value;
                                }
                            }
                            WriteLog($"GetGreeksAndPnlAsync end");
                            #region json
                            if (PositionAnalyzerModule.m_bIsDebugMode)
                            {
                                foreach (var kvp in m_mapQryWhatIfResultBak)
                                {
                                    WriteLog("key:" + kvp.Key);
                                    foreach (var item in kvp.Value)
                                    {
                                        string strPrint = $"{item.Key}%, Charm:{item.Value.Charm}, " 
                                            + $"CurrentPNL:{item.Value.CurrentPNL}, "
                                            + $"Delta:{item.Value.Delta}, "
                                            + $"ForwardPNL:{item.Value.ForwardPNL}, "
                                            + $"Gamma:{item.Value.Gamma}, " 
                                            + $"GapPercent:{item.Value.GapPercent}, "
                                            + $"Rho:{item.Value.Rho}, " 
                                            + $"Speed:{item.Value.Speed}, " 
                                            + "Symbol:" + item.Value.Symbol + ", " 
                                            + $"Theory:{item.Value.Theory}, "
                                            + $"Theta:{item.Value.Theta}, " 
                                            + $"Vanna:{item.Value.Vanna}, "
                                            + $"Vega:{item.Value.Vega}, " 
                                            + $"Vomma:{item.Value.Vomma}, "
                                            + $"Zomma:{item.Value.Zomma}";
                                        WriteLog(strPrint);
                                    }
                                }
                                WriteLog("end");
                            }
                            #endregion

                            // The shift is looked up again per symbol so the read key matches the
                            // key the fetch stored.
                            for (int j = 0; j < arrQuery.Count; j++)
                            {
                                var objQryParam = arrQuery[j];
                                string strSymbol = objQryParam.Symbol;
                                decimal dShift = GetShiftSettingByMonth(i, strSymbol, objChartParameters.WhatIfSetting.SettingTable);
                                string strKey = $"{daDate:yyyyMMdd}&{dShift}&{strSymbol}";
                                bool bFormatToDisplay = j == arrQuery.Count - 1;
                                if (m_mapQryWhatIfResultBak.ContainsKey(strKey))
                                {
                                    ParseDataToTable(m_mapQryWhatIfResultBak[strKey], objQryParam, objTable, null, bFormatToDisplay);
                                }
                                else
                                {
                                    WriteLog("cannot find result. " + strKey);
                                }
                            }
                            RemoveForwardPNLRow(objTable);
                            arrWhatIfRenderTable.Add(objTable);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Finds the shift for a symbol in grid column iGroup: rows from index 2 are scanned in
        /// order and the first whose Header occurs in the symbol's month wins; a symbol without a
        /// month, or with no matching row, gets 0.
        /// </summary>
        private decimal GetShiftSettingByMonth(int iGroup, string strSymbol, ObservableCollection<WhatIfRow> SettingTable)
        {
            for (int i = 2; i < SettingTable.Count; i++)
            {
                var objRow = SettingTable[i];
                var objSymbol = GlobalFunction.ParseTCoreSymbol(strSymbol);
                if (objSymbol.Month == null)
                {
                    return 0;
                }

                if (objSymbol.Month.Contains(objRow.Header))
                {
                    return (objRow.Content[iGroup] as DecimalUpDownCellViewModel).Value;
                }
            }
            return 0;
        }

        /// <summary>
        /// Removes every row whose first column contains the forward PnL name, sim rows included;
        /// the index steps back after each removal so the row that moves up is not skipped.
        /// </summary>
        private void RemoveForwardPNLRow(DataTable objTable)
        {
            for (int i = 0; i < objTable.Rows.Count; i++)
            {
                if ((objTable.Rows[i][0] as string).Contains(RowName.ROW_FORWARD_PNL))
                {
                    objTable.Rows.RemoveAt(i--);
                }
            }
        }

        /// <summary> 中央點偏移差 </summary>
        private double CalculateCenterOffect()
        {
            // Returns a horizontal offset that puts the "0%" column near the grid's middle: it
            // sums widths before that column, then walks left from it subtracting widths until
            // half the grid width is covered. With 50-wide columns, "0%" at index 10 and a
            // 400-wide grid: 500, minus four columns, gives 300, so the column sits at 500 to 550
            // of the 300 to 700 view.
            var objColumns = m_objParent.myDataGrid.Columns;
            Double dActualHalfWidth = m_objParent.myDataGrid.ActualWidth / 2; // dataGrid一半寬度
            double dCenterOffect = 0;
            double dAccumulate = 0;
            int iIndex = -1;
            for (int i = 0; i < objColumns.Count; i++)
            {
                if (objColumns[i].Header.ToString() == "0%")
                {
                    iIndex = i;
                    break;
                }
                dCenterOffect += objColumns[i].ActualWidth;
            }
            // Without a "0%" header the grid scrolls to the start.
            if (iIndex == -1)
            {
                return 0;
            }

            for (int i = iIndex; i >= 0; i--)
            {
                dCenterOffect -= objColumns[i].ActualWidth;
                dAccumulate += objColumns[i].ActualWidth;
                if (dAccumulate >= dActualHalfWidth)
                {
                    break;
                }
            }

            return dCenterOffect;
        }

        /// <summary> 一般copy用 </summary>
        private bool DeepCopyTable(DataTable objSource, DataTable objDestination)
        {
            // Copies cell values between tables of identical shape and returns false without
            // copying otherwise.
            if (objSource.Rows.Count != objDestination.Rows.Count || objSource.Columns.Count != objDestination.Columns.Count)
            {
                return false;
            }

            for (int i = 0; i < objSource.Rows.Count; ++i)
            {
                // Column 0 holds the row name and the last two columns hold the switch-button and
                // visibility flags, so the destination keeps its own labels and visibility.
                for (int j = 1; j < objSource.Columns.Count - 2; ++j)
                {
                    objDestination.Rows[i][j] = objSource.Rows[i][j];
                }
            }
            return true;
        }

        /// <summary>
        /// Creates greeks providers: position symbols of one month share a provider, each reference
        /// entry (Quantity int.MinValue) gets its own provider keyed by symbol with its quantity
        /// reset to 0, and each month-less symbol gets a separate provider. Any exception is logged
        /// and an empty list returned.
        /// </summary>
        private async Task<List<IGreeksDataProvider>> GetGreeksDataProvider(
            List<QuerySymbolParameters> objParams,
            int iCount,
            decimal dInterval,
            DateTime daDate,
            DateTime? daEndDate,
            decimal dShock,
            XAxisType enumXAxisType)
        {
            try
            {
                var mapGreeksProvider = new Dictionary<string, IGreeksDataProvider>();
                var listUnderlyingProvider = new List<IGreeksDataProvider>();
                string strCurrentDate = daDate.ToString("yyyyMMdd");
                foreach (var objParam in objParams)
                {
                    if (!string.IsNullOrEmpty(objParam.Symbol))
                    {
                        TCoreSymbolInfo tcoreSymbol = GlobalFunction.ParseTCoreSymbol(objParam.Symbol);
                        // A symbol joins an existing month provider only when it is not a
                        // reference entry; the first symbol of a month creates that provider.
                        if (tcoreSymbol.Month is not null && mapGreeksProvider.ContainsKey(tcoreSymbol.Month) && objParam.Quantity != int.MinValue)
                        {
                            mapGreeksProvider[tcoreSymbol.Month].AddSymbol(objParam.Symbol);
                            WriteLog($"Symbol:{objParam.Symbol}, IsSims:{objParam.IsSims}");
                            continue;
                        }

                        string strUnderlyingGsymbol = TCoreAPI.Util.GetSingleInstrumentInfo("Underlying.G", objParam.Symbol);
                        // Each new provider is centred on a target price, uses the symbol's IV
                        // (waiting up to three seconds for it) and the nearest expiration, or an
                        // empty end day when none is known.
                        decimal dTargetPrice = GetProviderTargetPrice(strUnderlyingGsymbol, enumXAxisType);
                        double dIV = await GetIvAsync(objParam.Symbol);
                        var strEndDay = daEndDate.HasValue ? daEndDate.Value.ToString("yyyyMMdd") : "";
                        var objPrevProvider = m_objGreekServices.GetGreeksDataProvider(dTargetPrice, strCurrentDate, strEndDay, iCount, dInterval, dShock, dIV, m_strSelectedSymbol);
                        objPrevProvider.AddSymbol(objParam.Symbol);

                        if (objParam.Quantity == int.MinValue)
                        {
                            objParam.Quantity = 0;
                            mapGreeksProvider[objParam.Symbol] = objPrevProvider;
                        }
                        else if (tcoreSymbol.Month is not null)
                        {
                            mapGreeksProvider[tcoreSymbol.Month] = objPrevProvider;
                        }
                        else
                        {
                            listUnderlyingProvider.Add(objPrevProvider);
                        }
                        WriteLog($"Symbol:{objParam.Symbol}, UnderlyingG:{strUnderlyingGsymbol}, TargetPrice:{dTargetPrice}, IsSims:{objParam.IsSims}");
                    }
                }
                // Month and reference providers come first, month-less providers last.
                var listResult = mapGreeksProvider.Values.ToList();
                listResult.AddRange(listUnderlyingProvider);
                return listResult;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
            return new List<IGreeksDataProvider>();
        }

        /// <summary>
        /// Price mode centres every provider on the selected symbol's last price, other modes on
        /// the symbol's own Underlying.G price; a missing or unparseable price gives 0.
        /// </summary>
        private decimal GetProviderTargetPrice(string strSymbol, XAxisType enumXAxisType)
        {
            string strKey = enumXAxisType == XAxisType.Price ? m_strSelectedSymbol : strSymbol;
            decimal dTargetPrice = default;
            if (m_mapUnderlyingGLatestPrice.TryGetValue(strKey, out string strUnderlyingPrice) && decimal.TryParse(strUnderlyingPrice, out decimal dPrice))
            {
                dTargetPrice = dPrice;
            }
            return dTargetPrice;
        }

        /// <summary>
        /// count starts at twice the percent and doubles, halving interval each time, until it
        /// reaches min; see the worked numbers in Query.
        /// </summary>
        private void GetGoodPercent(int percent, int min, out int count, out decimal interval)
        {
            count = percent * 2;
            interval = 1;
            while (count < min)
            {
                count = count * 2;
                interval = interval / 2;
            }
        }

        /// <summary>
        /// Sets the axes and fixed annotations for the X axis mode, draws the table's rows for the
        /// main Y axis, the overlay type on the secondary axis when enabled, and any what-if
        /// tables, then zooms to fit.
        /// </summary>
        private async Task RenderDataSeries(DataTable objDataTable, List<DataTable> arrWhatIfTable, ChartParameters objChartParameters, bool mainSeries, DateTime? daEndDate)
        {
            try
            {
                // switch between percent mode and price mode
                if (objChartParameters.XAxisType == XAxisType.Price)
                {
                    // Price mode shows the price line, hides the zero-X line and formats labels
                    // with the selected symbol's tick digits.
                    m_mapAnnotations["UnderlyingPrice"].IsHidden = false;
                    m_mapAnnotations["ZeroX"].IsHidden = true;
                    IsAxisAutoTicks = true;
                    AxisTitleName = PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.Price");
                    SetAxisLabelProviderTickSize(m_selSymbolTickSizeInt, m_selSymbolTickSizeInt, false);
                }
                else
                {
                    // Percent mode pins the zero-X line at 0, turns off automatic ticks and uses
                    // one axis digit, two cursor digits and percentage labels.
                    AxisTitleName = PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.RiseFallRatio");
                    m_mapAnnotations["UnderlyingPrice"].IsHidden = true;
                    m_mapAnnotations["ZeroX"].IsHidden = false;
                    m_mapAnnotations["ZeroX"].X1 = 0;
                    IsAxisAutoTicks = false;
                    SetAxisLabelProviderTickSize(1, 2, true);
                }
                // ZeroY is added once and then stays; ZeroY2 follows the overlay setting.
                if (!Annotations.Contains(m_mapAnnotations["ZeroY"]))
                {
                    Annotations.Add(m_mapAnnotations["ZeroY"]);
                }

                await DrawLine(objDataTable, objChartParameters.XAxisType, objChartParameters.YAxisType, mainSeries, bUseSecondaryYAxis: false, daEndDate);
                if (objChartParameters.OverlaySetting.IsEnable)
                {
                    if (!Annotations.Contains(m_mapAnnotations["ZeroY2"]))
                    {
                        Annotations.Add(m_mapAnnotations["ZeroY2"]);
                    }

                    await DrawLine(objDataTable, objChartParameters.XAxisType, objChartParameters.OverlaySetting.SelectedType, mainSeries, bUseSecondaryYAxis: true, daEndDate);
                }
                else
                {
                    Annotations.Remove(m_mapAnnotations["ZeroY2"]);
                }

                // What-if tables are drawn on the primary axis with the main Y axis type.
                if (arrWhatIfTable != null)
                {
                    for (int i = 0; i < arrWhatIfTable.Count; ++i)
                    {
                        await DrawLine(arrWhatIfTable[i], objChartParameters.XAxisType, objChartParameters.YAxisType, mainSeries, bUseSecondaryYAxis: false, daEndDate);
                    }
                }

                ViewportManager.ZoomExtents();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Each row matching the Y axis type becomes a band series and a ChartSelectorViewModel. X
        /// values come from the table's underlying row in price mode or from the column name in
        /// percent mode; Y values are the row's cells.
        /// </summary>
        private async Task DrawLine(DataTable dataTable, XAxisType enumXAxisType, DataStruct.YAxisType enumYAxisSelected, bool bMainSeries, bool bUseSecondaryYAxis, DateTime? daEndDate)
        {
            // Starts at 1 because, in tables with an underlying block, row 0 is the underlying
            // price row.
            for (int iRowIndex = 1; iRowIndex < dataTable.Rows.Count; iRowIndex++)
            {
                string strRowName = dataTable.Rows[iRowIndex][ColumnName.GAP].ToString();

                // PnL axis types keep only PnL rows: the by-trade type keeps only by-trade rows
                // and the by-day type drops them; other types keep rows whose name contains the
                // enum's name.
                if ((enumYAxisSelected == DataStruct.YAxisType.PnLFloatProfitByDay) 
                    || (enumYAxisSelected == DataStruct.YAxisType.PnLFloatProfitByTrade))
                {
                    if (!RowName.IsPNL(strRowName)
                        || ((enumYAxisSelected == DataStruct.YAxisType.PnLFloatProfitByTrade) && !RowName.IsPNLByTrade(strRowName)))
                    {
                        continue;
                    }
                    if ((enumYAxisSelected == DataStruct.YAxisType.PnLFloatProfitByDay) && RowName.IsPNLByTrade(strRowName))
                    {
                        continue;
                    }
                }   
                else if(!strRowName.Contains(enumYAxisSelected.ToString()))
                {
                    continue;
                }

                // The band's Y1 values are all zeros, appended below, so the fill is drawn between
                // the line and zero; the Y1 stroke is transparent so that zero line stays hidden.
                var dataSeries = new XyyDataSeries<double, double>();
                var renderableSeries = new BandRenderableSeriesViewModel
                {
                    DataSeries = dataSeries,
                    StyleKey = "RenderableSeriesStyle",
                    XAxisId = "PrimaryXAxis",
                    YAxisId = bUseSecondaryYAxis ? "SecondaryYAxis" : "PrimaryYAxis",
                    StrokeY1 = Colors.Transparent
                };
                RenderableSeriesViewModel.Add(renderableSeries);
                ChartSelectorViewModel objChardSelector;
                // The next selector index is taken under m_objChartIndexLock.
                lock (m_objChartIndexLock)
                {
                    objChardSelector = new ChartSelectorViewModel(renderableSeries, m_chartIndex++, LineStyleManager);
                }
                ChartSelector.Add(objChardSelector);
                // What-if tables carry a name and label every series with it, prefixed by
                // SimsHeader for sim rows; unnamed tables use the row name.
                if (dataTable.TableName != "")
                {
                    if (strRowName.Contains(RowName.SimsHeader))
                    {
                        dataSeries.SeriesName = RowName.SimsHeader + " " + dataTable.TableName;
                        objChardSelector.Name = RowName.SimsHeader + " " + dataTable.TableName;
                    }
                    else
                    {
                        dataSeries.SeriesName = dataTable.TableName;
                        objChardSelector.Name = dataTable.TableName;
                    }
                }
                else
                {
                    dataSeries.SeriesName = strRowName;
                    objChardSelector.Name = strRowName;
                }
                // Only the main series' forward PnL rows get the two fill colours on either side
                // of zero; every other series has transparent fills.
                if (bMainSeries && IsForwardPnlRow(objChardSelector.Name))
                {
                    renderableSeries.Fill = (Color)ColorConverter.ConvertFromString("#3000AA20");
                    renderableSeries.FillY1 = (Color)ColorConverter.ConvertFromString("#30FA2000");
                }
                else
                {
                    renderableSeries.Fill = Colors.Transparent;
                    renderableSeries.FillY1 = Colors.Transparent;
                }
                try
                {

                    // Sorting by X keeps the series ordered; a repeated X value keeps the Y of the
                    // last column that produced it.
                    SortedDictionary<double, double> objData = new SortedDictionary<double, double>();

                    for (int iColumnCount = 0; iColumnCount < dataTable.Columns.Count; iColumnCount++)
                    {
                        DataColumn objColumn = dataTable.Columns[iColumnCount];

                        if (objColumn.DataType == typeof(decimal))
                        {
                            var strUnderlyingName = RowName.ROW_UNDERLYING;
                            double dXValue = 0;
                            double dYValue = 0;

                            if (enumXAxisType == XAxisType.Price)
                            {
                                // Price mode reads X from the same table's underlying row, located
                                // through rowNameAndRealRowIndexMap.
                                dXValue = GetPointValue(dataTable.Rows[rowNameAndRealRowIndexMap[strUnderlyingName]][objColumn.ColumnName]);
                            }
                            else
                            {
                                // Percent mode strips any percent sign from the column name and
                                // divides by 10000, undoing the scaling in CreateDataTableColumn.
                                dXValue = (double)(decimal.Parse(objColumn.ColumnName.Replace("%", "")) / 10000);
                            }

                            // 當前價格在資料表中，會有接近0但大於0的數值。造成在這個price位置上畫了2個點 (0 及 MIN_Value)。一般作繪圖來講，沒有必要。移除它。
                            if (Math.Abs(dXValue)<0.0001)
                            {
                                continue;
                            }

                            // Empty cells plot as 0; filled ones are rounded to the display
                            // decimal places.
                            if (dataTable.Rows[iRowIndex][objColumn.ColumnName] != DBNull.Value)
                            {
                                dYValue = GetPointValue(dataTable.Rows[iRowIndex][objColumn.ColumnName]);
                                dYValue = Math.Round(dYValue, GlobalFunction.GetDisplayDecimalPoint(), MidpointRounding.AwayFromZero);
                            }

                            if (objData.ContainsKey(dXValue))
                            {
                                objData[dXValue] = dYValue;
                            }
                            else
                            {
                                objData.Add(dXValue, dYValue);
                            }
                        }
                    }

                    dataSeries.Append(objData.Keys, objData.Values, new double[objData.Keys.Count]);
                }
                catch (Exception ex)
                {
                    // A row that fails to convert is logged and gets no zero-PnL markers.
                    WriteLog($"{ex}", true);
                    continue;
                }

                // Zero-PnL markers are placed only for the main forward PnL series in price mode.
                if (bMainSeries && IsForwardPnlRow(objChardSelector.Name))
                {
                    if (enumXAxisType == XAxisType.Price)
                    {
                        var arrZeroPnlCalData = SelectedPositionsFilterViewModel.GetZeroPnlCalDataList(ChartParameters.YAxisType);
                        await DrawZeroPnlAnnotation(renderableSeries, objChardSelector, arrZeroPnlCalData, daEndDate, bUseSecondaryYAxis);
                    }
                }
            }
        }

        /// <summary>
        /// Covers the by-day and by-trade forward PnL names; sim rows, which start with SimsHeader,
        /// do not match.
        /// </summary>
        private bool IsForwardPnlRow(string strName)
        {
            return strName.StartsWith(RowName.ROW_FORWARD_PNL) || strName.StartsWith(RowName.ROW_FORWARD_PNL_BY_TRADE);
        }

        /// <summary>
        /// Marks break-even points on a forward PnL line. A line that is zero everywhere loses its
        /// fills and gets no markers. Otherwise each pair of neighbours is checked: an exact zero
        /// uses that X, a sign change asks m_objZeroPnlPointCalculator for the price between them;
        /// each hit adds a dot and a label, both registered with the selector so the next Query
        /// removes them.
        /// </summary>
        private async Task DrawZeroPnlAnnotation(BandRenderableSeriesViewModel renderableSeries, ChartSelectorViewModel objChardSelector, List<Model.ZeroPnlCalData> zeroPnlCalDataList, DateTime? daEndDate, bool bUseSecondaryYAxis)
        {
            if (!IsForwardPnlRow(objChardSelector.Name))
            {
                return;
            }

            var mapDataSeries = renderableSeries.DataSeries as XyyDataSeries<double, double>;
            var yValues = mapDataSeries.YValues.ToList();
            bool lineIsZero = true;
            foreach (var value in yValues)
            {
                if (!value.Equals(0.0))
                {
                    lineIsZero = false;
                    break;
                }
            }
            if (lineIsZero)
            {
                renderableSeries.Fill = Colors.Transparent;
                renderableSeries.FillY1 = Colors.Transparent;
                return;
            }

            var xValues = mapDataSeries.XValues.ToList();
            for (int iCountList = 0; iCountList < mapDataSeries.Count - 1; iCountList++)
            {
                double zeroPnlPrice = double.NaN;
                if (yValues[iCountList] == 0.0)
                {
                    zeroPnlPrice = xValues[iCountList];
                }
                else if ((yValues[iCountList] < 0.0 && yValues[iCountList + 1] > 0.0) || (yValues[iCountList] > 0.0 && yValues[iCountList + 1] < 0.0))
                {
                    // The calculator gets the filter's calculation data, both bracketing points
                    // and the nearest expiration.
                    zeroPnlPrice = (double)await m_objZeroPnlPointCalculator.FindBepPrice(zeroPnlCalDataList, xValues[iCountList], xValues[iCountList + 1], yValues[iCountList], yValues[iCountList + 1], daEndDate);
                }

                if (!double.IsNaN(zeroPnlPrice))
                {
                    var strYAxisId = bUseSecondaryYAxis ? "SecondaryYAxis" : "PrimaryYAxis";
                    var annotation1 = new DotAnnotationViewModel()
                    {
                        X1 = zeroPnlPrice,
                        XAxisId = "PrimaryXAxis",
                        YAxisId = strYAxisId,
                    };
                    Annotations.Add(annotation1);
                    objChardSelector.AddAnnotation(annotation1);
                    // The anchor is Top when the next point is positive and Bottom otherwise, so
                    // the label's placement follows the line's direction through zero.
                    TextAnnotationViewModel annotation = new()
                    {
                        XAxisId = "PrimaryXAxis",
                        YAxisId = strYAxisId,
                        X1 = zeroPnlPrice,
                        Y1 = 0,
                        Foreground = Application.Current.Resources["PositionAnalyzer.MajorFG"] as Brush
                            ?? Brushes.White,
                        CoordinateMode = AnnotationCoordinateMode.Absolute,
                        VerticalAnchorPoint = yValues[iCountList + 1] > 0
                            ? VerticalAnchorPoint.Top
                            : VerticalAnchorPoint.Bottom,
                    };
                    // Price labels use the option tick format from UpdateOptionTickSize; other
                    // modes print two optional decimals and a percent sign.
                    if (this.ChartParameters.XAxisType == XAxisType.Price)
                    {
                        annotation.Text = zeroPnlPrice.ToString(m_strOptionTickSizeFormat);
                    }
                    else
                    {
                        annotation.Text = $"{zeroPnlPrice:0.##}%";
                    }

                    Annotations.Add(annotation);
                    objChardSelector.AddAnnotation(annotation);
                }
            }
        }

        private decimal GetRateByDays()
        {
            var arrTabs = TCoreAPI.Util.GetCurrencyExchangeRate("RF_ON")
            .Split('|')
            .Select(i =>
             {
                 string[] arrSplit = i.Split(':');
                 return Tuple.Create(double.Parse(arrSplit[0]), double.Parse(arrSplit[1]));
             }).ToList();
            arrTabs.Insert(0, Tuple.Create(0.0, 0.0));

            var dTradeDays = (new DateTime(2024, 9, 25) - DateTime.Now).TotalDays;
            for (int j = 1; j < arrTabs.Count; ++j)
            {
                double dBeginTabValue = arrTabs[j - 1].Item1;
                double dEndTabValue = arrTabs[j].Item1;
                double dBeginTabRate = arrTabs[j - 1].Item2;
                double dEndTabRate = arrTabs[j].Item2;

                if (dTradeDays == dEndTabValue)
                {
                    return (decimal)dEndTabRate;
                }
                if (dTradeDays > dBeginTabValue && dTradeDays < dEndTabValue)
                {
                    decimal rate = (decimal)((dEndTabRate - dBeginTabRate) / (dEndTabValue - dBeginTabValue));
                    return (decimal)dBeginTabRate + ((decimal)(dTradeDays-dBeginTabValue) * rate);
                }
            }

            return 0;
        }

        /// <summary> 畫出0pnl點 以及 文字 </summary>
        private void DrawZeroPnlAnnotation(BandRenderableSeriesViewModel renderableSeries, ChartSelectorViewModel seriesViewModel, List<decimal> zeroPnlList)
        {
            if (!IsForwardPnlRow(seriesViewModel.Name))
            {
                return;
            }

            if (zeroPnlList.Count == 0)
            {
                renderableSeries.Fill = Colors.Transparent;
                renderableSeries.FillY1 = Colors.Transparent;
                return;
            }

            var mapDataSeries = renderableSeries.DataSeries as XyyDataSeries<double, double>;
            var yValues = mapDataSeries.YValues.ToList();
            var xValues = mapDataSeries.XValues.ToList();
            VerticalAnchorPoint eVerticalAnchorPt = VerticalAnchorPoint.Center;
            foreach (var objZeroPnlPoint in zeroPnlList)
            {
                for (int iCountList = 0; iCountList < xValues.Count - 1; iCountList++)
                {
                    if ((decimal)xValues[iCountList] == objZeroPnlPoint || (decimal)xValues[iCountList] < objZeroPnlPoint && (decimal)xValues[iCountList + 1] > objZeroPnlPoint)
                    {
                        eVerticalAnchorPt = yValues[iCountList] > yValues[iCountList + 1] ? VerticalAnchorPoint.Bottom : VerticalAnchorPoint.Top;
                        break;
                    }
                }

                var annotation1 = new DotAnnotationViewModel()
                {
                    X1 = objZeroPnlPoint,
                };
                Annotations.Add(annotation1);
                seriesViewModel.AddAnnotation(annotation1);

                TextAnnotationViewModel annotation = new()
                {
                    XAxisId = "PrimaryXAxis",
                    YAxisId = "PrimaryYAxis",
                    X1 = objZeroPnlPoint,
                    Y1 = 0,
                    Foreground = Application.Current.Resources["PositionAnalyzer.MajorFG"] as Brush
                        ?? Brushes.White,
                    VerticalAnchorPoint = eVerticalAnchorPt,
                };
                if (this.ChartParameters.XAxisType == XAxisType.Price)
                {
                    annotation.Text = objZeroPnlPoint.ToString(m_strOptionTickSizeFormat);
                }
                else
                {
                    annotation.Text = $"{objZeroPnlPoint:0.##}%";
                }
                Annotations.Add(annotation);
                seriesViewModel.AddAnnotation(annotation);
            }
        }

        /// <summary>
        /// Adds one symbol's results into objTable, one column per price-change key: the underlying
        /// price row, current and forward PnL against both average and open price, and seven
        /// position greeks. Sim entries get SimsHeader-prefixed rows in PositionVsSIMs mode; in
        /// PositionAndSIMs mode positions and sims share rows.
        /// </summary>
        private void ParseDataToTable(Dictionary<decimal, PositionAnalyzerData> mapQryResult, QuerySymbolParameters objQueryParam, DataTable objTable, PositionsFilterViewModel objPositionsFilter = null, bool formatToDisplay = false, int iChgIV = 0)
        {
            try
            {
                Dictionary<string, decimal> arrSimPositionAvgPrice;
                if (objPositionsFilter is not null)
                {
                    // Sim average prices come from the given filter, or from the selected one when
                    // none is passed, as for what-if tables.
                    arrSimPositionAvgPrice = objPositionsFilter.GetSimPositionAvgPrice();
                }
                else
                {
                    arrSimPositionAvgPrice = SelectedPositionsFilterViewModel.GetSimPositionAvgPrice();
                }
                string strPrefix = this.ChartParameters.DisplayType == DisplayTypeEnum.PositionAndSIMs ? string.Empty : (objQueryParam.IsSims ? RowName.SimsHeader : string.Empty);
                string strUnderlyingPriceRow = string.Empty;
                string strPnLRow = strPrefix;
                string strFowardPNLRow = strPrefix;
                string strFloatProfitByTradeRow = strPrefix;
                string strForwardPNLByTradeRow = strPrefix;
                string strDeltaRow = strPrefix;
                string strGammaRow = strPrefix;
                string strThetaRow = strPrefix;
                string strVegaRow = strPrefix;
                string strRhoRow = strPrefix;
                string strVannaRow = strPrefix;
                string strSpeedRow = strPrefix;
                // A non-zero iChgIV targets the vol-shock rows and leaves the underlying and
                // forward PnL names empty, which SetValue skips.
                if (iChgIV > 0)
                {
                    strPnLRow += RowName.ROW_VOL_SHOCK_UP_PNL;
                    strFowardPNLRow = string.Empty;
                    strDeltaRow += RowName.ROW_VOL_SHOCK_UP_DELTA;
                    strGammaRow += RowName.ROW_VOL_SHOCK_UP_GAMMA;
                    strThetaRow += RowName.ROW_VOL_SHOCK_UP_THETA;
                    strVegaRow += RowName.ROW_VOL_SHOCK_UP_VEGA;
                    strRhoRow += RowName.ROW_VOL_SHOCK_UP_RHO;
                    strVannaRow += RowName.ROW_VOL_SHOCK_UP_VANNA;
                    strSpeedRow += RowName.ROW_VOL_SHOCK_UP_SPEED;
                }
                else if (iChgIV < 0)
                {
                    strPnLRow += RowName.ROW_VOL_SHOCK_DOWN_PNL;
                    strFowardPNLRow = string.Empty;
                    strDeltaRow += RowName.ROW_VOL_SHOCK_DOWN_DELTA;
                    strGammaRow += RowName.ROW_VOL_SHOCK_DOWN_GAMMA;
                    strThetaRow += RowName.ROW_VOL_SHOCK_DOWN_THETA;
                    strVegaRow += RowName.ROW_VOL_SHOCK_DOWN_VEGA;
                    strRhoRow += RowName.ROW_VOL_SHOCK_DOWN_RHO;
                    strVannaRow += RowName.ROW_VOL_SHOCK_DOWN_VANNA;
                    strSpeedRow += RowName.ROW_VOL_SHOCK_DOWN_SPEED;
                }
                else
                {
                    strUnderlyingPriceRow = RowName.ROW_UNDERLYING;
                    strFloatProfitByTradeRow += RowName.ROW_FLOAT_PROFIT_BY_TRADE;
                    strForwardPNLByTradeRow += RowName.ROW_FORWARD_PNL_BY_TRADE;
                    strPnLRow += RowName.ROW_CURRENT_PNL;
                    strFowardPNLRow += RowName.ROW_FORWARD_PNL;
                    strDeltaRow += RowName.ROW_DELTA;
                    strGammaRow += RowName.ROW_GAMMA;
                    strThetaRow += RowName.ROW_THETA;
                    strVegaRow += RowName.ROW_VEGA;
                    strRhoRow += RowName.ROW_RHO;
                    strVannaRow += RowName.ROW_VANNA;
                    strSpeedRow += RowName.ROW_SPEED;
                }
                // The symbol's factor scales every PnL and greek value written below.
                decimal dFactor = m_objSymbolInfoService.GetFactor(objQueryParam.Symbol);
                var keys = mapQryResult.Keys.ToList();
                keys.Sort();
                decimal dSimAvgPrice = 0; // 用來顯示 sim avgprice
                if (arrSimPositionAvgPrice.ContainsKey(objQueryParam.Symbol))
                {
                    dSimAvgPrice = arrSimPositionAvgPrice[objQueryParam.Symbol];
                }

                for (int iResult = 0; iResult < keys.Count; ++iResult)
                {
                    PositionAnalyzerData data = mapQryResult[keys[iResult]];
                    // Only the selected symbol writes the underlying price row, overwriting
                    // instead of adding and always rounded to its tick digits.
                    if (objQueryParam.Symbol == m_strSelectedSymbol)
                    {
                        SetValue(objTable, strUnderlyingPriceRow, keys[iResult], data.UnderlyingPrice, m_selSymbolTickSizeInt, formatToDisplay: true, plus: false);
                    }

                    {
                        // Symbols starting with "TC.O" are valued by the provider's CurrentPNL or
                        // ForwardPNL figure, others by the underlying price; sim entries use the
                        // filter's sim average price as both average and open price.
                        decimal dCalculateTarget = data.Symbol.StartsWith("TC.O") ? data.CurrentPNL : data.UnderlyingPrice;
                        decimal dAvgPrice = objQueryParam.IsSims ? dSimAvgPrice : objQueryParam.AvgPrice;
                        decimal dOpenPrice = objQueryParam.IsSims ? dSimAvgPrice : objQueryParam.OpenPrice;
                        decimal dPNL = CalculatePnl(dCalculateTarget, dAvgPrice, objQueryParam.Quantity, dFactor);
                        SetValue(objTable, strPnLRow, keys[iResult], dPNL, m_selSymbolTickSizeInt, formatToDisplay, plus: true);
                        decimal dFPNL = CalculatePnl(dCalculateTarget, dOpenPrice, objQueryParam.Quantity, dFactor);
                        SetValue(objTable, strFloatProfitByTradeRow, keys[iResult], dFPNL, m_selSymbolTickSizeInt, formatToDisplay, plus: true);

                        dCalculateTarget = data.Symbol.StartsWith("TC.O") ? data.ForwardPNL : data.UnderlyingPrice;
                        dPNL = CalculatePnl(dCalculateTarget, dAvgPrice, objQueryParam.Quantity, dFactor);
                        SetValue(objTable, strFowardPNLRow, keys[iResult], dPNL, m_selSymbolTickSizeInt, formatToDisplay, plus: true);
                        dFPNL = CalculatePnl(dCalculateTarget, dOpenPrice, objQueryParam.Quantity, dFactor);
                        SetValue(objTable, strForwardPNLByTradeRow, keys[iResult], dFPNL, m_selSymbolTickSizeInt, formatToDisplay, plus: true);
                    }

                    {
                        // Position greeks are greek × quantity × factor, then scaled: delta by the
                        // price, gamma, vanna and speed by 0.01 × price², rho by 0.01; theta and
                        // vega are used as they are.
                        decimal data1 = GetPositionGreeks(objQueryParam.Quantity, data.Delta, dFactor);
                        SetValue(objTable, strDeltaRow, keys[iResult], data1 * data.UnderlyingPrice, m_selSymbolTickSizeInt, formatToDisplay, plus: true);

                        decimal data2 = GetPositionGreeks(objQueryParam.Quantity, data.Gamma, dFactor);
                        SetValue(objTable, strGammaRow, keys[iResult], data2 * 0.01m * data.UnderlyingPrice * data.UnderlyingPrice, m_selSymbolTickSizeInt, formatToDisplay, plus: true);

                        decimal data3 = GetPositionGreeks(objQueryParam.Quantity, data.Theta, dFactor);
                        SetValue(objTable, strThetaRow, keys[iResult], data3, m_selSymbolTickSizeInt, formatToDisplay, plus: true);

                        decimal data4 = GetPositionGreeks(objQueryParam.Quantity, data.Vega, dFactor);
                        SetValue(objTable, strVegaRow, keys[iResult], data4, m_selSymbolTickSizeInt, formatToDisplay, plus: true);

                        decimal data5 = GetPositionGreeks(objQueryParam.Quantity, data.Rho, dFactor);
                        SetValue(objTable, strRhoRow, keys[iResult], data5 * 0.01m, m_selSymbolTickSizeInt, formatToDisplay, plus: true);

                        decimal data6 = GetPositionGreeks(objQueryParam.Quantity, data.Vanna, dFactor) * 0.01m * data.UnderlyingPrice * data.UnderlyingPrice;
                        SetValue(objTable, strVannaRow, keys[iResult], data6, m_selSymbolTickSizeInt, formatToDisplay, plus: true);

                        decimal data7 = GetPositionGreeks(objQueryParam.Quantity, data.Speed, dFactor) * 0.01m * data.UnderlyingPrice * data.UnderlyingPrice;
                        SetValue(objTable, strSpeedRow, keys[iResult], data7, m_selSymbolTickSizeInt, formatToDisplay, plus: true);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Difference × quantity × factor: target 12.5, price 10, quantity 2, factor 50 gives 2.5 ×
        /// 2 × 50 = 250; reference entries with quantity 0 add nothing.
        /// </summary>
        private decimal CalculatePnl(decimal pnl, decimal price, int qty, decimal factor)
        {
            var dPNL = pnl - price;
            return GetPositionGreeks(qty, dPNL, factor);
        }

        /// <summary>
        /// Empties the chart on the UI thread, removing selector annotations before the selectors.
        /// </summary>
        private void ClearRenderableSeriesViewModel()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                RenderableSeriesViewModel.Clear();
                foreach (var item in ChartSelector)
                {
                    foreach (var annotation in item.GetAnnotations())
                    {
                        Annotations.Remove(annotation);
                    }
                }
                ChartSelector.Clear();
            });
        }

        private decimal GetPositionGreeks(int qty, decimal greeks, decimal factor)
        {
            return greeks * qty * factor;
        }

        /// <summary>
        /// Writes or adds one value into the row and column for a price-change key. The column name
        /// is key × 10000 in whole digits plus ColumnName.INTERVAL, so key 2.5 gives "25000" plus
        /// INTERVAL; empty or unknown row names and keys without a matching column are ignored.
        /// </summary>
        private void SetValue(DataTable dataTable, string rowName, decimal cellInterval, decimal value, int iTickSize, bool formatToDisplay = false, bool plus = true)
        {
            if (string.IsNullOrEmpty(rowName))
            {
                return;
            }

            // The index comes from the risk-matrix map even when dataTable is a render or what-if
            // table, relying on the shared row order.
            if (!rowNameAndRealRowIndexMap.ContainsKey(rowName))
            {
                return;
            }

            string strColumnName = (cellInterval * 10000).ToString("f0") + ColumnName.INTERVAL;
            DataColumn column = dataTable.Columns[strColumnName];
            if (column is null)
            {
                return;
            }

            if (column.DataType == typeof(decimal))
            {
                decimal dValue = value;
                int iRowIndex = rowNameAndRealRowIndexMap[rowName];

                // plus adds to an existing decimal; an empty cell just receives value.
                if (plus)
                {
                    decimal dOldValue;
                    if ((dataTable.Rows[iRowIndex][strColumnName] is decimal))
                    {
                        dOldValue = (decimal)dataTable.Rows[iRowIndex][strColumnName];
                        dValue = dOldValue + value;
                    }
                }

                // Month and underlying price rows round to the given tick digits, everything else
                // to the global display decimal places; callers ask for rounding only once a
                // cell's sum is complete.
                if (formatToDisplay)
                {
                    if (rowName == RowName.ROW_UNDERLYING || SymbolMonthList.Any(item => item.DisplayName == rowName))
                    {
                        // 標的價格
                        dValue = Math.Round(dValue, iTickSize);
                    }
                    else
                    {
                        // pnl & greeks
                        int iDisplayDecimalPoint = GlobalFunction.GetDisplayDecimalPoint();
                        dValue = Math.Round(dValue, iDisplayDecimalPoint); ;
                    }
                }

                dataTable.Rows[iRowIndex][strColumnName] = dValue;
            }
        }

        /// <summary>
        /// Converts a cell through its text, so null, DBNull or non-numeric values become 0.
        /// </summary>
        private double GetPointValue(object obj)
        {
            if (obj is null)
            {
                return 0;
            }
            if (!double.TryParse(obj.ToString(), out double val))
            {
                return 0;
            }
            return val;
        }

        /// <summary>
        /// PositionAndSIMs gets one block of rows shared by positions and sims; PositionVsSIMs adds
        /// a second block prefixed with SimsHeader and without price rows; any other display type
        /// adds no rows and is logged.
        /// </summary>
        private void CreateDataTableRow(DataTable objDataTable, ChartParameters objChartParameters, bool bIsVolShock, Dictionary<string, int> mapRowNameAndRealRowIndexMap, string strPageSuffix = "")
        {
            switch (objChartParameters.DisplayType)
            {
                case DisplayTypeEnum.PositionAndSIMs:
                    AddDataTableRow(objDataTable, bIsVolShock, string.Empty, strPageSuffix, true, mapRowNameAndRealRowIndexMap);
                    break;
                case DisplayTypeEnum.PositionVsSIMs:
                    AddDataTableRow(objDataTable, bIsVolShock, string.Empty, strPageSuffix, true, mapRowNameAndRealRowIndexMap);
                    AddDataTableRow(objDataTable, bIsVolShock, RowName.SimsHeader, strPageSuffix, false, mapRowNameAndRealRowIndexMap);
                    break;
                default:
                    WriteLog($"{this.GetType().FullName} chartParameters.DisplayType = {objChartParameters.DisplayType}");
                    break;
            }
        }

        /// <summary>
        /// Builds the GAP name column, one decimal column per step from -Percent to +Percent, and
        /// the switch-button and visibility columns last; steps grow outward from zero, so Percent
        /// 10 with gap 5 gives -10, -5, 0, 5, 10.
        /// </summary>
        private void CreateDataTableColumn(DataTable objDataTable, int iPercent, decimal dGapPercent)
        {
            int iPositivePercent = Math.Abs(iPercent);
            int iNegativePercent = iPositivePercent * -1;
            var listPrecent = new List<decimal>();

            // define table first column and column name and type
            objDataTable.Columns.Add(ColumnName.GAP, typeof(string));

            //add column of percent from min to max
            for (decimal dCircleCount = 0 - dGapPercent; dCircleCount >= iNegativePercent; dCircleCount -= dGapPercent) // -100 -50 -25 
            {
                listPrecent.Add(dCircleCount);
            }
            // Negative steps were produced from -gap downward, so they are reversed into ascending
            // order before the positive ones follow.
            listPrecent.Reverse();

            for (decimal dCircleCount = 0; dCircleCount <= iPositivePercent; dCircleCount += dGapPercent) // 50 100// 12.5, 25, 50, 100
            {
                listPrecent.Add(dCircleCount);
            }

            //將百分比變成 0.00%到1.00% 加上 interval
            for (int i = 0; i < listPrecent.Count; i++)
            {
                // Each step × 10000 in whole digits plus ColumnName.INTERVAL names the column,
                // matching the names SetValue and DrawLine read.
                string strColumnName = (listPrecent[i] * 10000).ToString("f0") + ColumnName.INTERVAL;
                objDataTable.Columns.Add(strColumnName, typeof(decimal));
            }

            // These two have to stay last, because DeepCopyTable skips the final two columns.
            objDataTable.Columns.Add(ColumnName.SHOW_SWITCH_BUTTON, typeof(bool));
            objDataTable.Columns.Add(ColumnName.IS_VISIBLE, typeof(bool));
        }

        /// <summary>
        /// Appends one block of rows in a fixed order: optionally the underlying and month price
        /// rows, then four PnL rows, then the greeks with vol-shock rows between them when
        /// requested. PnL and month rows start hidden; underlying and greek rows start visible.
        /// </summary>
        private void AddDataTableRow(DataTable objDataTable, bool bIsVolShock, string strRowNamePrefix, string strRowNameSuffix, bool bCreateUnderlying, Dictionary<string, int> mapRowNameAndRealRowIndexMap)
        {

            if (bCreateUnderlying)
            {
                // Only when rows are built on the bound RiskMatrixTable are the underlying row,
                // month rows and PnL pairs captured for Query's visibility updates.
                if (objDataTable == RiskMatrixTable)
                {
                    this.m_underlyingRow = AddRow(objDataTable, RowName.ROW_UNDERLYING, mapRowNameAndRealRowIndexMap, true);
                    this.MonthRowList.Clear();
                    foreach (var symbolMonth in SymbolMonthList)
                    {
                        var sci = GlobalFunction.ParseTCoreSymbol(symbolMonth.Symbol);
                        var objRow = AddRow(objDataTable, symbolMonth.DisplayName, mapRowNameAndRealRowIndexMap, false);
                        if (String.IsNullOrEmpty(sci.Month))
                        {
                            MonthRowList.Add(Tuple.Create("Underlying", objRow));
                        }
                        else
                        {
                            var displayMonth = GlobalFunction.ConvertMonthToDisplay(sci.Month);
                            MonthRowList.Add(Tuple.Create(displayMonth, objRow));
                        }
                    }
                }
                else
                {
                    AddRow(objDataTable, RowName.ROW_UNDERLYING, mapRowNameAndRealRowIndexMap, true);
                    foreach (var symbolMonth in SymbolMonthList)
                    {
                        AddRow(objDataTable, symbolMonth.DisplayName, mapRowNameAndRealRowIndexMap, false);
                    }
                }
            }

            // Prefix and suffix keep names unique per block, since a sim block and a per-page
            // render table reuse the same base names.
            var currentPNLRow = AddRow(objDataTable, strRowNamePrefix + RowName.ROW_CURRENT_PNL + strRowNameSuffix, mapRowNameAndRealRowIndexMap, false);
            var forwardPNLRow = AddRow(objDataTable, strRowNamePrefix + RowName.ROW_FORWARD_PNL + strRowNameSuffix, mapRowNameAndRealRowIndexMap, false);
            var floatProfitByTradeRow = AddRow(objDataTable, strRowNamePrefix + RowName.ROW_FLOAT_PROFIT_BY_TRADE + strRowNameSuffix, mapRowNameAndRealRowIndexMap, false);
            var forwardPNLByTradeRow = AddRow(objDataTable, strRowNamePrefix + RowName.ROW_FORWARD_PNL_BY_TRADE + strRowNameSuffix, mapRowNameAndRealRowIndexMap, false);

            if (objDataTable == RiskMatrixTable)
            {
                this.m_pnlByDayRow = Tuple.Create(currentPNLRow, forwardPNLRow);
                this.m_pnlByTradeRow = Tuple.Create(floatProfitByTradeRow, forwardPNLByTradeRow);
            }

            if (bIsVolShock)
            {
                AddRow(objDataTable, strRowNamePrefix + RowName.ROW_VOL_SHOCK_UP_PNL + strRowNameSuffix, mapRowNameAndRealRowIndexMap, true);
                AddRow(objDataTable, strRowNamePrefix + RowName.ROW_VOL_SHOCK_DOWN_PNL + strRowNameSuffix, mapRowNameAndRealRowIndexMap, true);
                AddRow(objDataTable, strRowNamePrefix + RowName.ROW_VOL_SHOCK_UP_DELTA + strRowNameSuffix, mapRowNameAndRealRowIndexMap, true);
            }

            AddRow(objDataTable, strRowNamePrefix + RowName.ROW_DELTA + strRowNameSuffix, mapRowNameAndRealRowIndexMap, true);

            if (bIsVolShock)
            {
                AddRow(objDataTable, strRowNamePrefix + RowName.ROW_VOL_SHOCK_DOWN_DELTA + strRowNameSuffix, mapRowNameAndRealRowIndexMap, true);
                AddRow(objDataTable, strRowNamePrefix + RowName.ROW_VOL_SHOCK_UP_GAMMA + strRowNameSuffix, mapRowNameAndRealRowIndexMap, true);
            }

            AddRow(objDataTable, strRowNamePrefix + RowName.ROW_GAMMA + strRowNameSuffix, mapRowNameAndRealRowIndexMap, true);

            if (bIsVolShock)
            {
                AddRow(objDataTable, strRowNamePrefix + RowName.ROW_VOL_SHOCK_DOWN_GAMMA + strRowNameSuffix, mapRowNameAndRealRowIndexMap, true);
                AddRow(objDataTable, strRowNamePrefix + RowName.ROW_VOL_SHOCK_UP_THETA + strRowNameSuffix, mapRowNameAndRealRowIndexMap, true);
            }

            AddRow(objDataTable, strRowNamePrefix + RowName.ROW_THETA + strRowNameSuffix, mapRowNameAndRealRowIndexMap, true);

            if (bIsVolShock)
            {
                AddRow(objDataTable, strRowNamePrefix + RowName.ROW_VOL_SHOCK_DOWN_THETA + strRowNameSuffix, mapRowNameAndRealRowIndexMap, true);
                AddRow(objDataTable, strRowNamePrefix + RowName.ROW_VOL_SHOCK_UP_VEGA + strRowNameSuffix, mapRowNameAndRealRowIndexMap, true);
            }

            AddRow(objDataTable, strRowNamePrefix + RowName.ROW_VEGA + strRowNameSuffix, mapRowNameAndRealRowIndexMap, true);

            if (bIsVolShock)
            {
                AddRow(objDataTable, strRowNamePrefix + RowName.ROW_VOL_SHOCK_DOWN_VEGA + strRowNameSuffix, mapRowNameAndRealRowIndexMap, true);
                AddRow(objDataTable, strRowNamePrefix + RowName.ROW_VOL_SHOCK_UP_RHO + strRowNameSuffix, mapRowNameAndRealRowIndexMap, true);
            }

            AddRow(objDataTable, strRowNamePrefix + RowName.ROW_RHO + strRowNameSuffix, mapRowNameAndRealRowIndexMap, true);

            if (bIsVolShock)
            {
                AddRow(objDataTable, strRowNamePrefix + RowName.ROW_VOL_SHOCK_DOWN_RHO + strRowNameSuffix, mapRowNameAndRealRowIndexMap, true);
                AddRow(objDataTable, strRowNamePrefix + RowName.ROW_VOL_SHOCK_UP_VANNA + strRowNameSuffix, mapRowNameAndRealRowIndexMap, true);
            }

            AddRow(objDataTable, strRowNamePrefix + RowName.ROW_VANNA + strRowNameSuffix, mapRowNameAndRealRowIndexMap, true);

            if (bIsVolShock)
            {
                AddRow(objDataTable, strRowNamePrefix + RowName.ROW_VOL_SHOCK_DOWN_VANNA + strRowNameSuffix, mapRowNameAndRealRowIndexMap, true);
                AddRow(objDataTable, strRowNamePrefix + RowName.ROW_VOL_SHOCK_UP_SPEED + strRowNameSuffix, mapRowNameAndRealRowIndexMap, true);
            }

            AddRow(objDataTable, strRowNamePrefix + RowName.ROW_SPEED + strRowNameSuffix, mapRowNameAndRealRowIndexMap, true);

            if (bIsVolShock)
            {
                AddRow(objDataTable, strRowNamePrefix + RowName.ROW_VOL_SHOCK_DOWN_SPEED + strRowNameSuffix, mapRowNameAndRealRowIndexMap, true);
            }
        }

        /// <summary>
        /// Creates a row with its name, visibility and a cleared switch-button flag and records its
        /// index when a map is given; the map's Add throws on a repeated name, so names in one
        /// table must be unique.
        /// </summary>
        private DataRow AddRow(DataTable dataTable, string rowName, Dictionary<string, int> nameIndexMap, bool visible = true)
        {
            var row = dataTable.NewRow();
            row.SetField(ColumnName.GAP, rowName);
            row.SetField(ColumnName.IS_VISIBLE, visible);
            row.SetField(ColumnName.SHOW_SWITCH_BUTTON, false);
            dataTable.Rows.Add(row);
            nameIndexMap?.Add(rowName, dataTable.Rows.IndexOf(row));

            return row;
        }

        #endregion

        #region Dialog

        /// <summary>
        /// The dialog edits a clone, so cancelling leaves the live overlay settings untouched;
        /// confirming replaces them and forces a refresh with new data.
        /// </summary>
        private void OnOpenOverlaySetting()
        {
            var objView = new OverlaySettingView();
            WriteLog();
            objView.DataContext = ChartParameters.OverlaySetting.Clone();
            if (objView.ShowDialog().GetValueOrDefault())
            {
                this.ChartParameters.OverlaySetting = objView.DataContext as OverlaySettingViewModel;
                WriteLog($"IsEnable:{ChartParameters.OverlaySetting.IsEnable}, SelectedType:{ChartParameters.OverlaySetting.SelectedType}");
                RunDelayQuery(bNeedUpdateView: true, bGetNewDataFromServer: true, delay: 0);
            }
        }

        /// <summary>
        /// Same clone-and-replace pattern for what-if settings; the log line summarises the chosen
        /// mode's settings before the forced refresh.
        /// </summary>
        private void OnWhatIfSetting()
        {
            var objView = new WhatIfSettingView();
            var objClone = this.ChartParameters.WhatIfSetting.Clone();
            WriteLog();
            objView.DataContext = objClone;
            if (objView.ShowDialog().GetValueOrDefault())
            {
                ChartParameters.WhatIfSetting = objView.DataContext as WhatIfSettingViewModel;
                string strPrint;
                // Mode 0 lists enabled day offsets, mode 1 enabled shifts, and any other mode
                // writes the whole grid: titles, days, then every month's shifts.
                if (ChartParameters.WhatIfSetting.LinesSelectedIndex == 0)
                {
                    var arrSetting = ChartParameters.WhatIfSetting.TimeChangeSetting;
                    strPrint = "TimeChange:";
                    for (int i = 0; i < arrSetting.Count; i++)
                    {
                        if (arrSetting[i].IsEnable)
                        {
                            strPrint += $"{arrSetting[i].Days},";
                        }
                    }

                    strPrint = strPrint.TrimEnd(',');
                }
                else if (ChartParameters.WhatIfSetting.LinesSelectedIndex == 1)
                {
                    var arrSetting = ChartParameters.WhatIfSetting.VolatilityShiftSetting;
                    strPrint = "VolatilityShift:";
                    for (int i = 0; i < arrSetting.Count; i++)
                    {
                        if (arrSetting[i].IsEnable)
                        {
                            strPrint += $"{arrSetting[i].Shift}," ;
                        }
                    }
                    strPrint = strPrint.TrimEnd(',');
                }
                else
                {
                    var arrSetting = ChartParameters.WhatIfSetting.SettingTable;
                    strPrint = "VolatilityShfitByMonth:";
                    for (int i = 0; i < arrSetting.Count; i++)
                    {
                        var objRow = arrSetting[i];
                        if (!string.IsNullOrEmpty(objRow.Header))
                        {
                            strPrint += objRow.Header + ":";
                        }
                        if (i == 0)
                        {
                            strPrint += "Title:";
                            foreach (var item in objRow.Content)
                            {
                                strPrint += (item as TitleCellViewModel).Value + ",";
                            }
                        }
                        else if (i == 1)
                        {
                            strPrint += "Day:";
                            foreach (var item in objRow.Content)
                            {
                                strPrint += $"{(item as IntegerUpDownCellViewModel).Value},";
                            }
                        }
                        else
                        {
                            foreach (var item in objRow.Content)
                            {
                                strPrint += $"{(item as DecimalUpDownCellViewModel).Value},";
                            }
                        }
                    }
                }
                WriteLog($"IsEnable:{ChartParameters.WhatIfSetting.IsEnable}, {strPrint}");                
                RunDelayQuery(bNeedUpdateView: true, bGetNewDataFromServer: true, delay: 0);
            }
        }

        /// <summary>
        /// Counts the tick size's decimal places by dividing the divisor by ten until the tick is
        /// an exact multiple: 0.05 is not a multiple of 1 or 0.1 but is of 0.01, giving 2; a tick
        /// of 1 or 0 gives 0.
        /// </summary>
        private int GetTickSizeInt(string strSymbol)
        {
            var objTickSize = m_objSymbolInfoService.GetTickSize(strSymbol);
            int iCountDigit = 0;
            for (decimal digit = decimal.One; objTickSize % digit != decimal.Zero; digit /= 10)
            {
                ++iCountDigit;
            }
            return iCountDigit;
        }
        #endregion

        #region Log 
        /// <summary>
        /// Prefixes each message with m_iUniKey, the class name and the calling member's name.
        /// </summary>
        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string strCallerName = "")
        {
            PositionAnalyzerModule.WriteLog(
                $"[{m_iUniKey}][PositionAnalyzerViewModel]{strCallerName}() {strMsg}", bIsException);
        }
        #endregion

        /// <summary>
        /// Runs once; later calls return at once. It marks the instance disposed first so queued
        /// queries stop, unhooks the events it subscribed, disposes the filters and both timers,
        /// and cancels the quote, user-define and greeks subscriptions.
        /// </summary>
        public void Dispose()
        {
            if (m_bIsDispose)
            {
                return;
            }
            m_bIsDispose = true;
            foreach (var item in PositionsFilterItemsSource)
            {
                item.Recalculate -= OnRecalculate;
                item.CheckedUpdate -= ChartSymbolParameterProvider_CheckedUpdate;
                item.ItemsSourceUpdate -= ChartSymbolParameterProvider_ItemsSourceUpdate;
                item.Dispose();
            }
            ChartParameters.PropertyChanged -= ChartParameters_PropertyChanged;
            m_objQuoteService.OnGreeksData -= OnGreeks;
            m_objQuoteService.OnUserDefineData -= OnUserDefineData;
            m_objQuoteService.OnQuoteData -= OnQuoteData;
            m_objIGobalSetting.PropertyChanged -= GobalSetting_PropertyChanged;

            Release(ref autoRefreshTimer);
            Release(ref autoCheckDataExpiredTimer);
            UnsubAllQuote();
            UnsubAllUserDefine();
            UnsubAllGreeks();
            UnsubAllGreeksV();
        }
    }
}
