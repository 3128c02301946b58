/*
 * Builds a portfolio position-analysis view. It collects the selected positions from a parameter
 * provider and creates one greeks provider per query group and vol-shock level. It then turns
 * their per-offset PnL and greeks into two DataTables: one on the user's gap grid, bound to the
 * data grid, and one on a finer grid that becomes chart line series. A query starts from
 * RunDelayQuery, which parameter changes, provider events, the auto-refresh timer, a month change
 * or a margin-format change can trigger. Queries run one at a time under a semaphore, with the
 * timer paused while they work. Quote and greeks callbacks fill price maps that the table builders
 * read to price simulated positions, and they also answer GetIv and WaitForTradingPrice; View must
 * be assigned before any query runs, since Query and the row builders read View.ClassTypeInfoList.
 */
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
using System.Windows.Media;
using PositionAnalyzerPortfolio.DataStruct;
using PositionAnalyzerPortfolio.Interface;
using PositionAnalyzerPortfolio.Model;
using PositionAnalyzerPortfolio.Provider;
using PositionAnalyzerPortfolio.Utility;
using PositionAnalyzerPortfolio.Views;
using Prism.Commands;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SciChart.Charting;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Annotations;
using TCoreAPI;

namespace PositionAnalyzerPortfolio.ViewModels
{
    public class PositionAnalyzerPortfolioViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// RenderDataSeries calls ZoomExtents on this manager after each swap of series, so the
        /// chart refits to the new data.
        /// </summary>
        public IViewportManager ViewportManager { get; } = new DefaultViewportManager();
        /// <summary>
        /// Holds every series drawn for the current show type; Up and Down below split the same
        /// series objects by whether the row name is a SIMs row (Down) or not (Up).
        /// </summary>
        public ObservableCollection<IRenderableSeriesViewModel> RenderableSeriesViewModel { get; } = new ObservableCollection<IRenderableSeriesViewModel>();
        public ObservableCollection<IRenderableSeriesViewModel> UpRenderableSeriesViewModel { get; } = new ObservableCollection<IRenderableSeriesViewModel>();
        public ObservableCollection<IRenderableSeriesViewModel> DownRenderableSeriesViewModel { get; } = new ObservableCollection<IRenderableSeriesViewModel>();

        /// <summary>
        /// Typed as object because WPF Separators are placed between the month items of different
        /// class types.
        /// </summary>
        public ObservableCollection<object> SymbolMonthList { get; } = new ObservableCollection<object>();
        /// <summary>
        /// Starts with only the selected-month line; RenderDataSeries adds or removes the
        /// center-price line as the user's center price appears or disappears.
        /// </summary>
        public ObservableCollection<IAnnotationViewModel> Annotations { get; } = new ObservableCollection<IAnnotationViewModel>();

        /// <summary>
        /// Moved forward to today by CheckDay whenever the calendar day changes.
        /// </summary>
        private DateTime _displayDateStart = DateTime.Today;

        public DateTime DisplayDateStart
        {
            get => _displayDateStart;
            set
            {
                if (_displayDateStart != value)
                {
                    _displayDateStart = value;
                    RaisePropertyChanged(nameof(DisplayDateStart));
                }
            }
        }

        /// <summary>
        /// Query switches this to the price-percent row name when more than one class type is
        /// shown, matching the x values that ParseDataToTable writes in that case.
        /// </summary>
        private string _priceRowName = RowName.ROW_UNDERLYING;

        public string PriceRowName
        {
            get => _priceRowName;
            set
            {
                if (_priceRowName != value)
                {
                    _priceRowName = value;
                    RaisePropertyChanged(nameof(PriceRowName));
                }
            }
        }

        /// <summary>
        /// Initial gives it the tick-size decimals, and its Format string is copied to both
        /// annotation labels.
        /// </summary>
        public XAxisLabelProvider XAxisLabelProvider { get; } = new XAxisLabelProvider();

        public PositionAnalyzerPortfolioViewModel(
            IQuoteService quoteService,
            IGreeksService greeksService,
            ISymbolInfoService symbolInfoService,
            IChartSymbolParameterProvider chartSymbolParameterProvider,
            IGobalSetting gobalSetting,
            ILineStatus lineStatus)
        {
            // Dependencies are stored before anything else because the setters called later in
            // this constructor use them.
            _quoteService = quoteService;
            _symbolInfoService = symbolInfoService;
            _greeksService = greeksService;
            _gobalSetting = gobalSetting;
            LineStatus = lineStatus;
            AutoRefreshSecondItemsSource = _gobalSetting.TechnologyChartAutoRefreshSeconds;
            m_objChangeMonthCommand = new DelegateCommand<SymbolMonthInfo>(OnChangeMonth);
            // A Timer built from a callback alone has no due time, so it stays idle until
            // CheckAutoRefreshTimer changes it.
            _autoRefreshTimer = new Timer(OnAutoRefresh);
            // The AutoRefreshSecond setter calls CheckAutoRefreshTimer, but IsAutoRefresh is still
            // false here, so the timer stays disabled.
            if (_gobalSetting.TechnologyChartAutoRefreshSeconds.Count > 0)
            {
                AutoRefreshSecond = _gobalSetting.TechnologyChartAutoRefreshSeconds[0];
            }
            // Must be assigned before ChartParameters, because that setter writes DisplayType and
            // SimPage into the provider.
            _chartSymbolParameterProvider = chartSymbolParameterProvider;
            ChartParameters = new ChartParameters();
            // The day-check loop runs on its own long-running thread until Release sets its stop
            // flag during Dispose.
            Task.Factory.StartNew(CheckDay, TaskCreationOptions.LongRunning);
            // Both lines share the same style; the center-price line differs only in color and is
            // not added to Annotations until it has a value to show.
            _selectedSymbolMonthAnnotation = CreateVerticalLineAnnotation();
            _centerPriceAnnotation = CreateVerticalLineAnnotation();
            _centerPriceAnnotation.Stroke = Colors.CornflowerBlue;
            Annotations.Add(_selectedSymbolMonthAnnotation);
        }

        /// <summary>
        /// X1 starts as NaN and the line hidden, so nothing is drawn until RenderDataSeries sets a
        /// price; the axis ids must match the ids the chart's axes use, or the line will not be
        /// placed.
        /// </summary>
        private VerticalLineAnnotationViewModel CreateVerticalLineAnnotation()
        {
            var instance = new VerticalLineAnnotationViewModel();
            instance.FontSize = 13;
            instance.FontWeight = FontWeights.Bold;
            instance.LabelPlacement = LabelPlacement.BottomRight;
            instance.ShowLabel = true;
            instance.Stroke = Colors.Gray;
            instance.StrokeThickness = 1;
            instance.StrokeDashArray = new DoubleCollection(new List<double>() { 8, 4 });
            instance.Foreground = Brushes.White;
            instance.X1 = double.NaN;
            instance.IsHidden = true;
            instance.LabelTextFormatting = "0.###";
            instance.XAxisId = "PrimaryXAxis";
            instance.YAxisId = "PrimaryYAxis";
            return instance;
        }

        /// <summary>
        /// The margin format decides how many decimals SetValue rounds to, so the tables are
        /// rebuilt; passing true means the rebuild is skipped when the provider reports no open
        /// session.
        /// </summary>
        private void GobalSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MarginIsIntegerType")
            {
                RunDelayQuery(true);
            }
        }

        /// <summary>
        /// A null timer means Dispose has already run. The timer is only armed when no query is
        /// loading, because Query stops it at its start and re-arms it in its finally. For example,
        /// 5 seconds gives Change(5000, 5000): the first tick after 5 s, then every 5 s; Change(-1,
        /// -1) disables it.
        /// </summary>
        private void CheckAutoRefreshTimer(bool isAutoRefresh, int second)
        {
            if (_autoRefreshTimer == null)
            {
                return;
            }

            if (isAutoRefresh && !IsLoading)
            {
                int millisecond = second * 1000;
                _autoRefreshTimer.Change(millisecond, millisecond);
            }
            else
            {
                _autoRefreshTimer.Change(-1, -1);
            }
        }

        /// <summary>
        /// The most recent delayed query; RunDelayQuery cancels it before scheduling a replacement.
        /// </summary>
        private CancelableTask<bool> _objDelayQueryTask;
        private readonly ISymbolInfoService _symbolInfoService;
        private readonly IGreeksService _greeksService;
        private readonly IQuoteService _quoteService;
        private readonly IGobalSetting _gobalSetting;
        private readonly IChartSymbolParameterProvider _chartSymbolParameterProvider;
        private readonly DelegateCommand<SymbolMonthInfo> m_objChangeMonthCommand;
        /// <summary>
        /// Set synchronously by OnChangeMonth before it awaits, so a second call for the same item
        /// sees it at once.
        /// </summary>
        private SymbolMonthInfo _selectedSymbolMonthInfo;
        /// <summary>
        /// Last trade price of the selected month, first from WaitForTradingPrice and later
        /// refreshed by OnQuoteData; GetCenterPrice falls back to it when no center price is typed.
        /// </summary>
        private decimal _selectedSymbolMonthInfoPrice;
        private VerticalLineAnnotationViewModel _selectedSymbolMonthAnnotation;
        private VerticalLineAnnotationViewModel _centerPriceAnnotation;

        private Timer _autoRefreshTimer;

        /// <summary>
        /// Assigned from outside; Query, ParseDataToTable, FormatTableData, SetValue and
        /// AddDataTableRow all read View.ClassTypeInfoList.
        /// </summary>
        public PositionAnalyzerPortfolioView View;

        private bool _isLoading;

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading != value)
                {
                    _isLoading = value;
                    RaisePropertyChanged(nameof(IsLoading));
                }
            }
        }

        private bool _isAutoRefresh;

        /// <summary>
        /// Turning this on or off arms or disarms the timer at once, using the current
        /// AutoRefreshSecond.
        /// </summary>
        public bool IsAutoRefresh
        {
            get => _isAutoRefresh;
            set
            {
                if (_isAutoRefresh != value)
                {
                    _isAutoRefresh = value;
                    CheckAutoRefreshTimer(value, AutoRefreshSecond);
                    RaisePropertyChanged(nameof(IsAutoRefresh));
                }
            }
        }

        private int _autoRefreshSecond;

        /// <summary>
        /// A change reschedules the timer immediately only while auto refresh is on and no query is
        /// loading.
        /// </summary>
        public int AutoRefreshSecond
        {
            get => _autoRefreshSecond;
            set
            {
                if (_autoRefreshSecond != value)
                {
                    _autoRefreshSecond = value;
                    CheckAutoRefreshTimer(IsAutoRefresh, value);
                    RaisePropertyChanged(nameof(AutoRefreshSecond));
                }
            }
        }

        private DataTable _dataGridItemsSource;

        /// <summary>
        /// The grid table, built on the user's GapPercent columns; the setter raises change even
        /// when the same table is set again.
        /// </summary>
        public DataTable DataGridItemsSource
        {
            get => _dataGridItemsSource;

            set
            {
                _dataGridItemsSource = value;
                RaisePropertyChanged(nameof(DataGridItemsSource));
            }
        }

        private DataTable _renderDataSeriesItemsSource;

        /// <summary>
        /// The finer table used for the chart; it is kept so a ShowType switch can re-render the
        /// series without a new query.
        /// </summary>
        public DataTable RenderDataSeriesItemsSource
        {
            get => _renderDataSeriesItemsSource;

            set
            {
                _renderDataSeriesItemsSource = value;
                RaisePropertyChanged(nameof(RenderDataSeriesItemsSource));
            }
        }

        private ChartParameters _chartParameters;

        public ChartParameters ChartParameters
        {
            get => _chartParameters;

            // Moves the PropertyChanged subscription from the old instance to the new one and
            // pushes DisplayType and SimPage into the provider so its state matches the new
            // parameters.
            set
            {
                if (_chartParameters != null)
                {
                    _chartParameters.PropertyChanged -= ChartParameters_PropertyChanged;
                }

                _chartParameters = value;
                _chartParameters.PropertyChanged += ChartParameters_PropertyChanged;
                _chartSymbolParameterProvider.DisplayType = _chartParameters.DisplayType;
                _chartSymbolParameterProvider.SimPage = _chartParameters.SimPage;
                RaisePropertyChanged(nameof(ChartParameters));
            }
        }

        private ILineStatus _lineStatus;

        public ILineStatus LineStatus
        {
            get => _lineStatus;

            // Null and repeated values are ignored; a new status object is pointed at this view
            // model's series collection so it works on the same series that are displayed.
            set
            {
                if (value != null && _lineStatus != value)
                {
                    _lineStatus = value;
                    _lineStatus.RenderableSeriesViewModels = RenderableSeriesViewModel;
                }
            }
        }

        /// <summary>
        /// Taken from the module's static service; only GetEndDate uses it.
        /// </summary>
        private IQuoteService _objQuoteService = PositionAnalyzerPortfolioModule.QuoteService;

        /// <summary>
        /// The choices offered for the refresh interval, taken from the global setting; the
        /// constructor selects its first entry.
        /// </summary>
        public IEnumerable<int> AutoRefreshSecondItemsSource { get; }

        /// <summary>
        /// Maps each row name to its row index in the grid table. SetValue and RenderDataSeries
        /// also use it on the render table, which is only sound because both tables receive the
        /// same rows in the same order.
        /// </summary>
        private Dictionary<string, int> _rowNameAndRealRowIndexMap = new Dictionary<string, int>();
        /// <summary>
        /// Holds underlyings with an IV request pending; GetIv writes it from a pool thread while
        /// OnGreeks writes it from the quote callback, which is why a concurrent map is used.
        /// </summary>
        private ConcurrentDictionary<string, double> _ivMap = new ConcurrentDictionary<string, double>();
        /// <summary>
        /// These price maps are keyed by symbol and filled by OnQuoteData and OnGreeks for
        /// subscribed position symbols; ParseDataToTable reads them with TryGetValue, so a symbol
        /// that has had no update yet prices at 0.
        /// </summary>
        private Dictionary<string, decimal> _tradingPriceMap = new Dictionary<string, decimal>();
        private Dictionary<string, decimal> _bidPriceMap = new Dictionary<string, decimal>();
        private Dictionary<string, decimal> _askPriceMap = new Dictionary<string, decimal>();
        private Dictionary<string, decimal> _theoryPriceMap = new Dictionary<string, decimal>();
        private Dictionary<string, decimal> _midPriceMap = new Dictionary<string, decimal>();
        /// <summary>
        /// Symbols subscribed for quotes and greeks by GetGreeksDataProvider; each is added once,
        /// and Dispose unsubscribes every one.
        /// </summary>
        private List<string> _subSymbolList = new List<string>();
        /// <summary>
        /// Month symbols subscribed by OnChangeMonth, used to decide whether the previous month
        /// must be unsubscribed.
        /// </summary>
        private readonly List<string> _subMonthInfoList = new List<string>();
        /// <summary>
        /// Signalled by OnGreeks when an IV answer arrives, releasing the wait in GetIv.
        /// </summary>
        private readonly AutoResetEvent _autoResetEvent = new AutoResetEvent(false);

        /// <summary>
        /// Stop flag for CheckDay, set by Release; the loop checks it once per pass, so it can take
        /// up to one 60-second sleep to exit.
        /// </summary>
        private bool _bCloseThreadCheckDay;
        /// <summary>
        /// Starts at DateTime.MinValue, so CheckDay's first pass always counts as a day change and
        /// sets today.
        /// </summary>
        private DateTime _daOldDay;

        /// <summary>
        /// A single slot, so a second query waits until the running one releases it in its finally.
        /// </summary>
        private readonly SemaphoreSlim _querySemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Runs on a timer thread; passing true makes Query skip the work when the provider reports
        /// no open session.
        /// </summary>
        private void OnAutoRefresh(object state)
        {
            RunDelayQuery(true);
        }

        private void ChartSymbolParameterProvider_ItemsSourceUpdate(IChartSymbolParameterProvider obj)
        {
            RunDelayQuery();
        }

        private void ChartSymbolParameterProvider_CheckedUpdate(IChartSymbolParameterProvider obj)
        {
            RunDelayQuery();
        }

        /// <summary>
        /// DisplayType and SimPage are only passed on to the provider here. A ShowType change
        /// re-renders the cached render table without querying. Every other property, including
        /// GapPercent and Percent, schedules a new query.
        /// </summary>
        private void ChartParameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DisplayType")
            {
                _chartSymbolParameterProvider.DisplayType = ChartParameters.DisplayType;
            }
            else if (e.PropertyName == "SimPage")
            {
                _chartSymbolParameterProvider.SimPage = ChartParameters.SimPage;
            }
            else if (e.PropertyName == "ShowType")
            {
                // Both tables are set together by Query, so a non-null grid table means there is a
                // render table to redraw.
                if (DataGridItemsSource != null)
                {
                    ClearRenderableSeriesViewModel();
                    RenderDataSeries(RenderDataSeriesItemsSource, ChartParameters.ShowType == ShowTypeEnum.PNL);
                }
            }
            else if (e.PropertyName == "GapPercent" || e.PropertyName == "Percent")
            {
                RunDelayQuery();
            }
            else
            {
                RunDelayQuery();
            }
        }

        /// <summary>
        /// 啟動延遲刷新線程。
        /// </summary>
        public void RunDelayQuery(bool isAutoRefresh = false, int delay = 500)
        {
            if (_objDelayQueryTask != null)
            {
                _objDelayQueryTask.Cancel();
            }

            // Each call cancels the task made by the previous call and starts a new one that runs
            // Query with isAutoRefresh after the given delay in milliseconds; OnChangeMonth passes
            // 0 to run it without delay.
            _objDelayQueryTask = new CancelableTask<bool>(async arg1 => { await Query(arg1); });
            _objDelayQueryTask.Run(isAutoRefresh, delay);
        }

        private void OnQuoteData(string symbol, QuoteData quote)
        {
            try
            {
                // The selected-month annotation follows every parsed trade of that symbol, whether
                // or not the symbol is also a subscribed position.
                if (_selectedSymbolMonthInfo.Symbol == symbol && decimal.TryParse(quote.TradingPriceString, out var result))
                {
                    _selectedSymbolMonthInfoPrice = result;
                    _selectedSymbolMonthAnnotation.X1 = (double)result;
                }

                // Only position symbols subscribed by GetGreeksDataProvider are kept in the price
                // maps.
                if (!_subSymbolList.Contains(symbol))
                {
                    return;
                }

                // The price falls back from trade to reference to previous close when each one
                // before it is not positive.
                var trading = (decimal)quote.TradingPrice;

                if (trading <= 0)
                {
                    trading = (decimal)quote.ReferencePrice;
                }

                if (trading <= 0)
                {
                    trading = (decimal)quote.YClosedPrice;
                }

                // A raw value equal to long.MinValue is treated as absent and becomes 0; otherwise
                // it is divided by 10,000,000,000, so a raw 1,234,000,000,000 gives 123.4.
                trading = trading == long.MinValue ? 0 : trading / 10_000_000_000;

                // A missing bid, ask or mid falls back to the scaled trading price, so every map
                // holds a value for the symbol after its first quote.
                var bid = quote.Bid == long.MinValue ? trading : (decimal)quote.Bid / 10_000_000_000;
                var ask = quote.Ask == long.MinValue ? trading : (decimal)quote.Ask / 10_000_000_000;
                var mid = quote.MidPrice == long.MinValue ? trading : (decimal)quote.MidPrice / 10_000_000_000;

                _tradingPriceMap[symbol] = trading;
                _bidPriceMap[symbol] = bid;
                _askPriceMap[symbol] = ask;
                _midPriceMap[symbol] = mid;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void OnGreeks(string symbol, GreeksData greeksData)
        {
            try
            {
                // The theoretical value uses the same sentinel and scale as the quote prices and
                // feeds price mode "3" in ParseDataToTable.
                if (_subSymbolList.Contains(symbol))
                {
                    var theory = greeksData.TheoVal == long.MinValue ? 0 : (decimal)greeksData.TheoVal / 10_000_000_000;
                    _theoryPriceMap[greeksData.Symbol] = theory;
                }

                // A pending GetIv request is answered by the first greeks update for that
                // underlying: an IV string that cannot be parsed stores 0, the greeks subscription
                // is dropped, and the waiting thread is released.
                if (_ivMap.ContainsKey(symbol))
                {
                    if (double.TryParse(greeksData.ImpVolString, out double result))
                    {
                        _ivMap[symbol] = result;
                    }
                    else
                    {
                        _ivMap[symbol] = 0;
                    }
                    _quoteService.UnSubGreeks(symbol);

                    _autoResetEvent.Set();
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Asks for one underlying's implied vol and blocks a pool thread until OnGreeks answers,
        /// or for at most 10 seconds, after which the IV is 0 and the greeks are unsubscribed.
        /// The wait is on a single shared event, so requests must not overlap; the callers await
        /// them one after another.
        /// </summary>
        private async Task<double> GetIv(string symbol)
        {
            double iv = 0;
            await Task.Run(() =>
            {
                // Registering the symbol first lets OnGreeks recognize the answer; the entry is
                // removed below, so later greeks for that symbol are no longer taken as IV
                // replies.
                _ivMap.TryAdd(symbol, 0);

                _quoteService.SubGreeks(symbol);

                if (!_autoResetEvent.WaitOne(10000))
                {
                    _quoteService.UnSubGreeks(symbol);
                }

                iv = _ivMap[symbol];

                _ivMap.TryRemove(symbol, out _);
            });
            return iv;
        }

        /// <summary>
        /// Returns the earliest expiration among the given symbols, or null when every lookup
        /// returns an empty string.
        /// </summary>
        private DateTime? GetEndDate(List<string> arrSymbol)
        {
            DateTime? endDate = null;
            foreach (var symbol in arrSymbol)
            {
                string strExpirationDate = _objQuoteService.GetExpirationDate(symbol);
                if (strExpirationDate != "")
                {
                    // The expiration is read as a yyyyMMdd integer n and split into year n/10000,
                    // month (n/100)%100 and day n%100.
                    int nYearMonthDay = int.Parse(strExpirationDate);
                    var expirationDate = DateTime.Parse($"{nYearMonthDay / 10000}/{(nYearMonthDay / 100) % 100}/{nYearMonthDay % 100}");

                    // Keeps the smallest date seen so far; equal or later dates are skipped.
                    if (endDate != null && expirationDate >= endDate)
                    {
                        continue;
                    }

                    endDate = expirationDate;
                }
            }
            return endDate;
        }

        /// <summary>
        /// Runs one full rebuild: it fetches positions, runs the greeks providers, fills both
        /// tables, and then publishes and renders them.
        /// </summary>
        private async Task Query(bool isAutoRefresh)
        {
            try
            {
                // Queries never overlap; a query started while another runs waits here, and the
                // finally releases the slot and re-arms the timer even on early returns.
                await _querySemaphore.WaitAsync();
                IsLoading = true;

                // With more than one class type the x axis shows percent offsets instead of
                // underlying prices, so the price row label is switched to match.
                if (View.ClassTypeInfoList.Count > 1)
                {
                    PriceRowName = RowName.ROW_PRICEPERCENT;
                }

                // The timer is stopped for the whole query so an auto-refresh tick cannot pile up
                // behind the semaphore.
                CheckAutoRefreshTimer(false, -1);

                // Timer ticks, month changes and margin-format changes pass true here, so outside
                // the session they leave the current tables in place.
                if (isAutoRefresh && !_chartSymbolParameterProvider.IsInSession)
                {
                    return;
                }

                var m_mapQryResult = new Dictionary<string, Dictionary<decimal, PositionAnalyzerData>>();
                // Works on a snapshot of the parameters, so edits made while awaiting do not mix
                // settings inside one build.
                var chartParameters = ChartParameters.Clone() as ChartParameters;

                bool isPnl = chartParameters.ShowType == ShowTypeEnum.PNL;

                // For example, Percent 10 with a minimum of 50 points yields count 80 and interval
                // 0.25; halving gives 40, the number of render columns on each side of zero.
                GetGoodPercent(chartParameters.Percent, _gobalSetting.TechnologyChartSmoothPointCount, out var count, out var interval);

                count /= 2;

                var queryDictionary = await _chartSymbolParameterProvider.GetSymbolParameterAsync(chartParameters.SkewType);

                WriteLog($"GetSymbolParameter. count:{queryDictionary.Count}");

                // With no positions both tables are cleared and the chart emptied rather than left
                // showing stale data.
                if (queryDictionary.Count == 0 || queryDictionary.FirstOrDefault().Value.Count == 0)
                {
                    ClearRenderableSeriesViewModel();
                    DataGridItemsSource = null;
                    RenderDataSeriesItemsSource = null;
                    return;
                }

                // Passes the live ChartParameters, while the table builders below use the
                // snapshot.
                List<IGreeksDataProvider> allProvider = await GetGreeksDataProvider(queryDictionary, ChartParameters, count, interval);

                bool isVolShock = false;

                if (allProvider.Count != 0)
                {
                    // The vol-shock rows are added to the tables only when at least one provider
                    // was built with a non-zero IV change.
                    isVolShock = allProvider.Any(g => g.ChgIV != 0);
                }

                WriteLog("GetGreeksAndPnlAsync");

                foreach (var greeksDataProvider in allProvider)
                {
                    // Each provider's results are read in full and the provider disposed before
                    // the next one runs; a later provider overwrites an earlier entry with the
                    // same symbol and shock key.
                    var queryData = greeksDataProvider.GetGreeksAndPnlAsync().ToList();

                    greeksDataProvider.Dispose();

                    foreach (var item in queryData)
                    {
                        // 將相同VS的資料重疊。
                        var key = $"{item.Key}&{greeksDataProvider.ChgIV}";
                        m_mapQryResult[key] = item.Value;
                    }
                }

                WriteLog("GetGreeksAndPnlAsync end");

                // Dispose may have run during the awaits above; the tables are not built for a
                // disposed view model.
                if (_isDispose)
                {
                    return;
                }

                // The grid table uses the user's GapPercent step while the render table uses the
                // finer interval; only the grid table records row indexes, and SetValue uses those
                // indexes for both tables.
                _rowNameAndRealRowIndexMap.Clear();
                var resultDataTable = new DataTable();
                CreateDataTableColumn(resultDataTable, chartParameters.Percent, chartParameters.GapPercent);
                CreateDataTableRow(resultDataTable, chartParameters, isVolShock, _rowNameAndRealRowIndexMap);

                var renderDataTable = new DataTable();
                CreateDataTableColumn(renderDataTable, chartParameters.Percent, interval);
                CreateDataTableRow(renderDataTable, chartParameters, isVolShock, null);

                if (_isDispose)
                {
                    return;
                }

                // Results are looked up by symbol and VolShock, which must match the key built
                // from provider output and ChgIV above; positions with no result are skipped.
                foreach (var queryItem in queryDictionary)
                {
                    foreach (var item in queryItem.Value)
                    {
                        var key = $"{item.Symbol}&{item.VolShock}";

                        if (m_mapQryResult.ContainsKey(key))
                        {
                            ParseDataToTable(resultDataTable, item.VolShock, m_mapQryResult[key], item);        // 輸出表格
                            ParseDataToTable(renderDataTable, item.VolShock, m_mapQryResult[key], item);        // 輸出圖表
                        }
                    }
                }

                // Rounding runs in a second pass, after every position has been added into the
                // shared cells, so values are summed unrounded and rounded once.
                foreach (var queryItem in queryDictionary)
                {
                    foreach (var item in queryItem.Value)
                    {
                        var key = $"{item.Symbol}&{item.VolShock}";
                        if (m_mapQryResult.ContainsKey(key))
                        {
                            var keys = m_mapQryResult[key].Keys.ToList();
                            keys.Sort();
                            FormatTableData(resultDataTable, item.VolShock, keys, item);
                            FormatTableData(renderDataTable, item.VolShock, keys, item);
                        }
                    }
                }

                // Both tables are published together; the ShowType handler relies on that pairing.
                DataGridItemsSource = resultDataTable;
                RenderDataSeriesItemsSource = renderDataTable;
                RenderDataSeries(renderDataTable, isPnl);

            }
            finally
            {
                _querySemaphore.Release();
                IsLoading = false;
                CheckAutoRefreshTimer(IsAutoRefresh, AutoRefreshSecond);
            }
        }

        /// <summary>
        /// Groups positions by query key and vol shock, creating one provider for each pair and
        /// adding every matching symbol to it. It also subscribes quotes and greeks for symbols not
        /// yet subscribed, and returns an empty list if anything throws.
        /// </summary>
        private async Task<List<IGreeksDataProvider>> GetGreeksDataProvider(Dictionary<string, List<QuerySymbolParameters>> queryDictionary, ChartParameters chartParameters, int count, decimal interval)
        {
            try
            {
                var mapGreeksProvider = new Dictionary<string, IGreeksDataProvider>();

                var tempIV = new Dictionary<string, double>();

                // The earliest expiration across all query keys is shared by every provider; with
                // none found, an empty string is passed.
                var endDate = GetEndDate(queryDictionary.Keys.ToList());

                string strEndDate = endDate?.ToString("yyyyMMdd") ?? string.Empty;

                foreach (var queryItem in queryDictionary)
                {
                    foreach (var item in queryItem.Value)
                    {
                        // An IV of -1 is passed when the skew type is not Vol; otherwise the IV is
                        // fetched once per underlying within this call and reused from tempIV.
                        double iv = -1;
                        var strUnderlyingGsymbol = Util.GetSingleInstrumentInfo("Underlying.G", item.Symbol);
                        if (chartParameters.SkewType == SkewTypeEnum.Vol)
                        {
                            if (tempIV.ContainsKey(strUnderlyingGsymbol))
                            {
                                iv = tempIV[strUnderlyingGsymbol];
                            }
                            else
                            {
                                // Awaited one at a time inside the loop, which keeps GetIv
                                // requests from overlapping on the shared event.
                                iv = await GetIv(strUnderlyingGsymbol);
                                tempIV.Add(strUnderlyingGsymbol, iv);
                            }
                        }

                        WriteLog($"AddQueryToGreeksDataProvider Symbol={item.Symbol}, VolShock={item.VolShock}, iv={iv}", null);

                        var key = $"{queryItem.Key}&{item.VolShock}";
                        if (!mapGreeksProvider.ContainsKey(key))
                        {
                            // Each provider is centered on the typed center price or, without one,
                            // on the selected month's last trade price.
                            var underlyingPrice = GetCenterPrice(chartParameters);
                            var rawTime = chartParameters.Date.ToString("yyyyMMdd");
                            var provider = _greeksService.GetGreeksDataProvider(underlyingPrice, rawTime, strEndDate, count, interval, item.VolShock, iv, _selectedSymbolMonthInfo.Symbol);
                            provider.AddSymbol(item.Symbol);
                            mapGreeksProvider[key] = provider;
                        }
                        else
                        {
                            mapGreeksProvider[key].AddSymbol(item.Symbol);
                        }

                        // New symbols are recorded and subscribed for both quotes and greeks, so
                        // the price maps fill for later pricing and Dispose can unsubscribe them.
                        if (!_subSymbolList.Contains(item.Symbol))
                        {
                            _subSymbolList.Add(item.Symbol);
                            _quoteService.SubSymbol(item.Symbol);
                            _quoteService.SubGreeks(item.Symbol);
                        }
                    }
                }

                return mapGreeksProvider.Values.ToList();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            return new List<IGreeksDataProvider>();
        }

        /// <summary>
        /// A typed center price wins; an empty CenterPriceString means the selected month's price
        /// is used instead.
        /// </summary>
        private decimal GetCenterPrice(ChartParameters chartParameters)
        {
            var price = chartParameters.CenterPrice;
            if (string.IsNullOrEmpty(chartParameters.CenterPriceString))
            {
                price = _selectedSymbolMonthInfoPrice;
            }
            return price;
        }

        /// <summary>
        /// Doubles the point count and halves the step until at least min points fit; percent 5
        /// with min 12 goes from count 10 and interval 1 to count 20 and interval 0.5. With min at
        /// or below percent*2 the values stay percent*2 and 1.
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
        /// Builds new series off the UI thread from a table's greek or PnL rows, then swaps them
        /// into the bound collections and updates both annotations in one UI call.
        /// </summary>
        private void RenderDataSeries(DataTable dataTable, bool isPnl)
        {
            var renderableSeriesViewModel = new List<IRenderableSeriesViewModel>();
            var downRenderableSeriesViewModel = new List<IRenderableSeriesViewModel>();
            var upRenderableSeriesViewModel = new List<IRenderableSeriesViewModel>();
            // Resetting the indexes makes each render hand out colors and thicknesses from the
            // start of the LineStatus sequence.
            LineStatus.CurrentColorIndex = 0;
            LineStatus.CurrentLineThicknessIndex = 0;

            // Starts at 1 because row 0 is the underlying row, which supplies the x values rather
            // than a series.
            for (int i = 1; i < dataTable.Rows.Count; i++)
            {
                string rowName = dataTable.Rows[i][ColumnName.COLUMN_NAME_GAP].ToString();
                if (isPnl)
                {
                    if (!RowName.IsPNL(rowName))
                    {
                        continue;
                    }
                }
                else
                {
                    if (!(RowName.IsGreeks(rowName)))
                    {
                        continue;
                    }
                }

                var dataSeries = new XyDataSeries<double, double>()
                {
                    SeriesName = rowName,
                    AcceptsUnsortedData = true // weird thing had to do this
                };

                var renderableSeries = new LineRenderableSeriesViewModelEx()
                {
                    DataSeries = dataSeries,
                    StyleKey = "RenderableSeriesStyle",
                    Stroke = LineStatus.GetColor(),
                    StrokeThickness = LineStatus.GetLineThickness()
                };

                try
                {
                    for (int j = 0; j < dataTable.Columns.Count; j++)
                    {
                        DataColumn column = dataTable.Columns[j];
                        if (column.DataType == typeof(decimal))
                        {
                            // The x of each point is the underlying row's value in the same
                            // column, located through the grid table's row-index map.
                            double x = GetPointValue(dataTable.Rows[_rowNameAndRealRowIndexMap[RowName.ROW_UNDERLYING]][column.ColumnName]);
                            // X值為 0 時，該欄位不存在，跳過
                            if (Math.Abs(x) < 0.0001)
                            {
                                continue;
                            }

                            // An empty cell plots as 0.
                            double y = 0;
                            if (dataTable.Rows[i][column.ColumnName] != DBNull.Value)
                            {
                                y = GetPointValue(dataTable.Rows[i][column.ColumnName]);
                            }

                            // Points must have strictly increasing x; a column whose x does not
                            // exceed the previous one is logged and left out.
                            if (dataSeries.XValues.Count > 0)
                            {
                                if (x <= dataSeries.XValues[dataSeries.XValues.Count - 1])
                                {
                                    WriteLog(
                                        $"Underlying price not sorted, x:{x}",
                                        true);
                                    continue;
                                }
                            }
                            dataSeries.Append(x, y);
                        }
                    }
                    renderableSeriesViewModel.Add(renderableSeries);
                    // The same series goes into the full collection and into either the SIMs
                    // (Down) or the non-SIMs (Up) collection.
                    if (RowName.IsSims(rowName))
                    {

                        downRenderableSeriesViewModel.Add(renderableSeries);
                    }
                    else
                    {
                        upRenderableSeriesViewModel.Add(renderableSeries);
                    }
                }
                catch (Exception ex)
                {
                    // A row that throws is logged and left out, while the other rows still render.
                    WriteLog($"{ex}", true);
                }
            }

            RunInUIThread(() =>
            {
                RenderableSeriesViewModel.Clear();
                DownRenderableSeriesViewModel.Clear();
                UpRenderableSeriesViewModel.Clear();
                RenderableSeriesViewModel.AddRange(renderableSeriesViewModel);
                DownRenderableSeriesViewModel.AddRange(downRenderableSeriesViewModel);
                UpRenderableSeriesViewModel.AddRange(upRenderableSeriesViewModel);
                // Both lines are hidden when there are no series; the center line also stays
                // hidden unless a center price is typed, and is added to Annotations only once.
                _selectedSymbolMonthAnnotation.IsHidden = RenderableSeriesViewModel.Count == 0;
                _selectedSymbolMonthAnnotation.X1 = (double)_selectedSymbolMonthInfoPrice;
                _centerPriceAnnotation.IsHidden = RenderableSeriesViewModel.Count == 0
                    || string.IsNullOrEmpty(ChartParameters.CenterPriceString);
                _centerPriceAnnotation.X1 = (double)GetCenterPrice(ChartParameters);
                if (_centerPriceAnnotation.IsHidden)
                {
                    Annotations.Remove(_centerPriceAnnotation);
                }
                else
                {
                    if (!Annotations.Contains(_centerPriceAnnotation))
                    {
                        Annotations.Add(_centerPriceAnnotation);
                    }
                }
                ViewportManager.ZoomExtents();
            });

            // Restarts auto-refresh when no query is running; Query restarts it itself when it ends.
            CheckAutoRefreshTimer(IsAutoRefresh, AutoRefreshSecond);
        }

        /// <summary>
        /// Adds one position's values into a table, one column per percent key. The row names
        /// depend on the shock sign and on whether the position is a SIM; rows absent from the
        /// table's layout are ignored by SetValue.
        /// </summary>
        private void ParseDataToTable(DataTable dataTable, int volShock, Dictionary<decimal, PositionAnalyzerData> data, object parameter)
        {
            var querySymbolParameters = parameter as QuerySymbolParameters;
            WriteLog("volShock = " + volShock +
                    ", querySymbolParameters.Quantity = " + querySymbolParameters.Quantity +
                    ", querySymbolParameters.Side = " + querySymbolParameters.Side +
                    ", IsSims = " + querySymbolParameters.IsSims, null);
            // In PositionAndSIMs mode SIM positions use the plain row names and are summed with
            // real positions; otherwise they go to rows prefixed with SimsHeader, which exist only
            // in the SIMsOnly and PositionVsSIMs layouts.
            var preheader = _chartSymbolParameterProvider.DisplayType == DisplayTypeEnum.PositionAndSIMs ? string.Empty : querySymbolParameters.IsSims ? RowName.SimsHeader : string.Empty;
            var rowNameGap = string.Empty;
            var rowName_PNL = preheader;
            var rowName_FPNL = preheader;
            var rowName_Delta = preheader;
            var rowName_Gamma = preheader;
            var rowName_Theta = preheader;
            var rowName_Vega = preheader;
            var rowName_Rho = preheader;
            var rowName_Vanna = preheader;
            var rowName_Speed = preheader;
            // Shocked data has no forward-PnL row and does not write the x row; an empty row name
            // makes SetValue skip the write.
            if (volShock > 0)
            {
                rowName_PNL += RowName.ROW_VOL_SHOCK_UP_PNL;
                rowName_FPNL = string.Empty;
                rowName_Delta += RowName.ROW_VOL_SHOCK_UP_DELTA;
                rowName_Gamma += RowName.ROW_VOL_SHOCK_UP_GAMMA;
                rowName_Theta += RowName.ROW_VOL_SHOCK_UP_THETA;
                rowName_Vega += RowName.ROW_VOL_SHOCK_UP_VEGA;
                rowName_Rho += RowName.ROW_VOL_SHOCK_UP_RHO;
                rowName_Vanna += RowName.ROW_VOL_SHOCK_UP_VANNA;
                rowName_Speed += RowName.ROW_VOL_SHOCK_UP_SPEED;
            }
            else if (volShock < 0)
            {
                rowName_PNL += RowName.ROW_VOL_SHOCK_DOWN_PNL;
                rowName_FPNL = string.Empty;
                rowName_Delta += RowName.ROW_VOL_SHOCK_DOWN_DELTA;
                rowName_Gamma += RowName.ROW_VOL_SHOCK_DOWN_GAMMA;
                rowName_Theta += RowName.ROW_VOL_SHOCK_DOWN_THETA;
                rowName_Vega += RowName.ROW_VOL_SHOCK_DOWN_VEGA;
                rowName_Rho += RowName.ROW_VOL_SHOCK_DOWN_RHO;
                rowName_Vanna += RowName.ROW_VOL_SHOCK_DOWN_VANNA;
                rowName_Speed += RowName.ROW_VOL_SHOCK_DOWN_SPEED;
            }
            else
            {
                rowNameGap = RowName.ROW_UNDERLYING;
                rowName_PNL += RowName.ROW_CURRENT_PNL;
                rowName_FPNL += RowName.ROW_FORWARD_PNL;
                rowName_Delta += RowName.ROW_DELTA;
                rowName_Gamma += RowName.ROW_GAMMA;
                rowName_Theta += RowName.ROW_THETA;
                rowName_Vega += RowName.ROW_VEGA;
                rowName_Rho += RowName.ROW_RHO;
                rowName_Vanna += RowName.ROW_VANNA;
                rowName_Speed += RowName.ROW_SPEED;
            }
            // The symbol's factor multiplies every PnL and greek through GetPositionGreeks.
            var factor = _symbolInfoService.GetFactor(querySymbolParameters.Symbol);

            var keys = data.Keys.ToList();
            keys.Sort();

            var avgPrice = querySymbolParameters.AvgPrice;
            decimal tempPrice = 0;

            // The trade-preference mode picks the entry price used for SIM positions; a mode with
            // no matching branch, or a missing map entry, leaves it 0.
            var theory_PL_PRICE_TYPE = Util.GetTradePreferenceSetting(querySymbolParameters.Symbol).THEORY_PL_PRICE_TYPE;

            if (querySymbolParameters.Symbol.StartsWith("TC.O."))
            {
                if (theory_PL_PRICE_TYPE == "0")    // 中間價
                {
                    _midPriceMap.TryGetValue(querySymbolParameters.Symbol, out decimal price4mid);
                    tempPrice = price4mid;
                }
                else if (theory_PL_PRICE_TYPE == "1")   // 加權
                {
                    _askPriceMap.TryGetValue(querySymbolParameters.Symbol, out decimal price4ask);
                    _bidPriceMap.TryGetValue(querySymbolParameters.Symbol, out decimal price4bid);
                    _tradingPriceMap.TryGetValue(querySymbolParameters.Symbol, out decimal tradingPrice);
                    // The weighting gives ask and bid 10 parts each and the trade 1; with ask 10,
                    // bid 9 and trade 9.5 this is (100 + 90 + 9.5) / 21 = 9.5.
                    tempPrice = (price4ask * 10 + price4bid * 10 + tradingPrice) / 21;
                }
                else if (theory_PL_PRICE_TYPE == "2")   // 均價
                {
                    _askPriceMap.TryGetValue(querySymbolParameters.Symbol, out decimal price4ask);
                    _bidPriceMap.TryGetValue(querySymbolParameters.Symbol, out decimal price4bid);
                    _tradingPriceMap.TryGetValue(querySymbolParameters.Symbol, out decimal tradingPrice);
                    tempPrice = (price4ask + price4bid + tradingPrice) / 3;
                }
                else if (theory_PL_PRICE_TYPE == "3")   // 理論價
                {
                    _theoryPriceMap.TryGetValue(querySymbolParameters.Symbol, out decimal theoryPrice);
                    tempPrice = theoryPrice;
                }
                else if (theory_PL_PRICE_TYPE == "4")   // 成交價
                {
                    _tradingPriceMap.TryGetValue(querySymbolParameters.Symbol, out decimal tradingPrice);
                    tempPrice = tradingPrice;
                }
            }
            else // 期貨
            {
                if (theory_PL_PRICE_TYPE == "0")    // 中間價
                {
                    _midPriceMap.TryGetValue(querySymbolParameters.Symbol, out decimal price4mid);
                    tempPrice = price4mid;
                }
                else if (theory_PL_PRICE_TYPE == "1")   // 成交價
                {
                    _tradingPriceMap.TryGetValue(querySymbolParameters.Symbol, out decimal tradingPrice);
                    tempPrice = tradingPrice;
                }
                else if (theory_PL_PRICE_TYPE == "2")   // 對價
                {
                    // Buy SIMs price at the ask, Sell SIMs at the bid; any other side leaves 0.
                    if (querySymbolParameters.Side == (int)Puzzle.Predefine.Domains.Side.Buy) // Buy
                    {
                        _askPriceMap.TryGetValue(querySymbolParameters.Symbol, out tempPrice);
                    }
                    else if (querySymbolParameters.Side == (int)Puzzle.Predefine.Domains.Side.Sell) // Sell
                    {
                        _bidPriceMap.TryGetValue(querySymbolParameters.Symbol, out tempPrice);
                    }
                }
            }

            WriteLog(querySymbolParameters.Symbol + " THEORY_PL_PRICE_TYPE=" + theory_PL_PRICE_TYPE + " price=" + tempPrice
                                                    + " avgPrice=" + avgPrice, null);

            for (int i = 0; i < keys.Count; i++)
            {
                var gPData = data[keys[i]];

                // x軸
                if (View.ClassTypeInfoList.Count > 1)
                {
                    // The x row is overwritten rather than summed (plus is false): with several
                    // class types it holds the percent key itself, otherwise the modeled
                    // underlying price.
                    SetValue(dataTable, rowNameGap, keys[i], keys[i], true, false);
                }
                else
                {
                    SetValue(dataTable, rowNameGap, keys[i], gPData.UnderlyingPrice, true, false);
                }

                decimal calcPNL = 0;

                // For symbols without the TC.O prefix, PnL is the modeled underlying price minus
                // the entry; for the others it is the provider's current PnL value minus the
                // entry. Real positions use AvgPrice and SIMs the chosen price.
                if (!gPData.Symbol.StartsWith("TC.O"))
                {
                    if (querySymbolParameters.IsSims)
                    {
                        calcPNL = gPData.UnderlyingPrice - tempPrice;
                    }
                    else
                    {
                        calcPNL = gPData.UnderlyingPrice - querySymbolParameters.AvgPrice;
                    }
                }
                else
                {
                    if (querySymbolParameters.IsSims)
                    {
                        calcPNL = gPData.CurrentPNL - tempPrice;
                    }
                    else
                    {
                        calcPNL = gPData.CurrentPNL - querySymbolParameters.AvgPrice;
                    }
                }

                // For example, quantity 2, factor 50, underlying 105 and entry 100 give (105 -
                // 100) * 2 * 50 = 500, which is added into the cell.
                var currentPNL = GetPositionGreeks(querySymbolParameters.Quantity, calcPNL, factor);
                SetValue(dataTable, rowName_PNL, keys[i], currentPNL);

                // Forward PnL uses the provider's ForwardPNL for TC.O symbols; for other symbols
                // it repeats the current-PnL calculation.
                if (!gPData.Symbol.StartsWith("TC.O"))
                {
                    if (querySymbolParameters.IsSims)
                    {
                        calcPNL = gPData.UnderlyingPrice - tempPrice;
                    }
                    else
                    {
                        calcPNL = gPData.UnderlyingPrice - querySymbolParameters.AvgPrice;
                    }
                }
                else
                {
                    if (querySymbolParameters.IsSims)
                    {
                        calcPNL = gPData.ForwardPNL - tempPrice;
                    }
                    else
                    {
                        calcPNL = gPData.ForwardPNL - querySymbolParameters.AvgPrice;
                    }
                }

                var forwardPNL = GetPositionGreeks(querySymbolParameters.Quantity, calcPNL, factor);
                SetValue(dataTable, rowName_FPNL, keys[i], forwardPNL);

                // Delta is multiplied by the underlying price; gamma, vanna and speed by 0.01 and
                // the price squared; rho by 0.01. For example, gamma 0.02 with quantity 1, factor
                // 50 and price 100 gives 0.02 * 50 * 0.01 * 100 * 100 = 100.
                var delta = GetPositionGreeks(querySymbolParameters.Quantity, gPData.Delta, factor);
                SetValue(dataTable, rowName_Delta, keys[i], delta * gPData.UnderlyingPrice);
                var gamma = GetPositionGreeks(querySymbolParameters.Quantity, gPData.Gamma, factor) * 0.01m * gPData.UnderlyingPrice * gPData.UnderlyingPrice;
                SetValue(dataTable, rowName_Gamma, keys[i], gamma);
                var theta = GetPositionGreeks(querySymbolParameters.Quantity, gPData.Theta, factor);
                SetValue(dataTable, rowName_Theta, keys[i], theta);
                var vega = GetPositionGreeks(querySymbolParameters.Quantity, gPData.Vega, factor);
                SetValue(dataTable, rowName_Vega, keys[i], vega);
                var rho = GetPositionGreeks(querySymbolParameters.Quantity, gPData.Rho, factor);
                SetValue(dataTable, rowName_Rho, keys[i], rho * 0.01m);
                var vanna = GetPositionGreeks(querySymbolParameters.Quantity, gPData.Vanna, factor) * 0.01m * gPData.UnderlyingPrice * gPData.UnderlyingPrice;
                SetValue(dataTable, rowName_Vanna, keys[i], vanna);
                var speed = GetPositionGreeks(querySymbolParameters.Quantity, gPData.Speed, factor) * 0.01m * gPData.UnderlyingPrice * gPData.UnderlyingPrice;
                SetValue(dataTable, rowName_Speed, keys[i], speed);
            }
        }

        /// <summary>
        /// A rounding pass that mirrors the row naming in ParseDataToTable: adding 0 with
        /// formatToDisplay rounds every cell this position touched once the sums are complete.
        /// </summary>
        private void FormatTableData(DataTable dataTable, int volShock, List<decimal> keys, object parameter)
        {
            var querySymbolParameters = parameter as QuerySymbolParameters;
            var preheader = _chartSymbolParameterProvider.DisplayType == DisplayTypeEnum.PositionAndSIMs ? string.Empty : querySymbolParameters.IsSims ? RowName.SimsHeader : string.Empty;
            var rowNameGap = string.Empty;
            var rowName_PNL = preheader;
            var rowName_FPNL = preheader;
            var rowName_delta = preheader;
            var rowName_gamma = preheader;
            var rowName_theta = preheader;
            var rowName_vega = preheader;
            var rowName_rho = preheader;
            var rowName_vanna = preheader;
            var rowName_speed = preheader;
            if (volShock > 0)
            {
                rowName_PNL += RowName.ROW_VOL_SHOCK_UP_PNL;
                rowName_FPNL = string.Empty;
                rowName_delta += RowName.ROW_VOL_SHOCK_UP_DELTA;
                rowName_gamma += RowName.ROW_VOL_SHOCK_UP_GAMMA;
                rowName_theta += RowName.ROW_VOL_SHOCK_UP_THETA;
                rowName_vega += RowName.ROW_VOL_SHOCK_UP_VEGA;
                rowName_rho += RowName.ROW_VOL_SHOCK_UP_RHO;
                rowName_vanna += RowName.ROW_VOL_SHOCK_UP_VANNA;
                rowName_speed += RowName.ROW_VOL_SHOCK_UP_SPEED;
            }
            else if (volShock < 0)
            {
                rowName_PNL += RowName.ROW_VOL_SHOCK_DOWN_PNL;
                rowName_FPNL = string.Empty;
                rowName_delta += RowName.ROW_VOL_SHOCK_DOWN_DELTA;
                rowName_gamma += RowName.ROW_VOL_SHOCK_DOWN_GAMMA;
                rowName_theta += RowName.ROW_VOL_SHOCK_DOWN_THETA;
                rowName_vega += RowName.ROW_VOL_SHOCK_DOWN_VEGA;
                rowName_rho += RowName.ROW_VOL_SHOCK_DOWN_RHO;
                rowName_vanna += RowName.ROW_VOL_SHOCK_DOWN_VANNA;
                rowName_speed += RowName.ROW_VOL_SHOCK_DOWN_SPEED;
            }
            else
            {
                rowNameGap = RowName.ROW_UNDERLYING;
                rowName_PNL += RowName.ROW_CURRENT_PNL;
                rowName_FPNL += RowName.ROW_FORWARD_PNL;
                rowName_delta += RowName.ROW_DELTA;
                rowName_gamma += RowName.ROW_GAMMA;
                rowName_theta += RowName.ROW_THETA;
                rowName_vega += RowName.ROW_VEGA;
                rowName_rho += RowName.ROW_RHO;
                rowName_vanna += RowName.ROW_VANNA;
                rowName_speed += RowName.ROW_SPEED;
            }

            // Both branches add zero; SetValue itself chooses how the underlying row is rounded.
            for (int i = 0; i < keys.Count; i++)
            {
                if (View.ClassTypeInfoList.Count > 1)
                {
                    SetValue(dataTable, rowNameGap, keys[i], decimal.Zero, true);
                }
                else
                {
                    SetValue(dataTable, rowNameGap, keys[i], decimal.Zero, true);
                }

                SetValue(dataTable, rowName_PNL, keys[i], decimal.Zero, true);
                SetValue(dataTable, rowName_FPNL, keys[i], decimal.Zero, true);
                SetValue(dataTable, rowName_delta, keys[i], decimal.Zero, true);
                SetValue(dataTable, rowName_gamma, keys[i], decimal.Zero, true);
                SetValue(dataTable, rowName_theta, keys[i], decimal.Zero, true);
                SetValue(dataTable, rowName_vega, keys[i], decimal.Zero, true);
                SetValue(dataTable, rowName_rho, keys[i], decimal.Zero, true);
                SetValue(dataTable, rowName_vanna, keys[i], decimal.Zero, true);
                SetValue(dataTable, rowName_speed, keys[i], decimal.Zero, true);
            }

        }

        /// <summary>
        /// Asks LineStatus to record its color and thickness state, then empties the three bound
        /// collections on the UI thread.
        /// </summary>
        private void ClearRenderableSeriesViewModel()
        {
            LineStatus.RecordColor();
            LineStatus.RecordLineThickness();
            RunInUIThread(() =>
            {
                RenderableSeriesViewModel.Clear();
                UpRenderableSeriesViewModel.Clear();
                DownRenderableSeriesViewModel.Clear();
            });
        }

        /// <summary>
        /// Scales a per-unit value by position size: 0.5 with quantity 3 and factor 10 gives 15.
        /// </summary>
        private decimal GetPositionGreeks(int qty, decimal greeks, decimal factor)
        {
            return greeks * qty * factor;
        }

        /// <summary>
        /// Writes or adds a value into the cell at a row name and percent column, optionally
        /// rounding for display. Names or columns missing from the current layout are skipped,
        /// which is how rows not in the chosen display type are filtered out.
        /// </summary>
        private void SetValue(DataTable dataTable, string rowName, decimal cellInterval, decimal value, bool formatToDisplay = false, bool plus = true)
        {

            if (string.IsNullOrEmpty(rowName))
            {
                return;
            }

            // Row indexes come from the grid table's map even when the render table is passed,
            // which relies on both tables having identical row order.
            if (!_rowNameAndRealRowIndexMap.ContainsKey(rowName))
            {
                return;
            }

            // The column name is the key times 10,000 with no decimals plus the interval suffix,
            // so 0.5 maps to "5000" and -0.25 to "-2500"; keys that are not on this table's grid
            // find no column and are dropped.
            var colName = $"{(cellInterval * 10_000):f0}{ColumnName.COLUMN_NAME_INTERVAL}";
            var column = dataTable.Columns[colName];

            if (column == null)
            {
                return;
            }

            int rowIndex = _rowNameAndRealRowIndexMap[rowName];
            if (column.DataType == typeof(decimal))
            {
                decimal valueResult = value;
                // Adding lets several positions sum into one cell; an empty DBNull cell is not a
                // decimal, so the first value is stored as is.
                if (plus)
                {
                    var orgValue = dataTable.Rows[rowIndex][colName];
                    if (orgValue is decimal)
                    {
                        decimal dorgValue = (decimal)orgValue;
                        valueResult = dorgValue + value;
                    }
                }

                int decimals;

                // Percent mode keeps 2 decimals and every other mode 0; Math.Round on decimals
                // rounds halves to even, so 12.345 becomes 12.34 and 2.5 becomes 2.
                switch (_gobalSetting.MarginIsIntegerType)
                {
                    case MarginIsIntegerTypeEnum.False:
                    case MarginIsIntegerTypeEnum.Slash:
                        decimals = 0;
                        break;
                    case MarginIsIntegerTypeEnum.Percent:
                        decimals = 2;
                        break;
                    default:
                        decimals = 0;
                        break;

                }

                // With several class types the underlying row holds percent offsets and is left
                // unrounded; with one class type it is rounded to the tick-size decimals.
                if (formatToDisplay)
                {
                    if (View.ClassTypeInfoList.Count > 1)
                    {
                        if (rowName != RowName.ROW_UNDERLYING)
                        {
                            valueResult = Math.Round(valueResult, decimals);
                        }
                    }
                    else
                    {
                        if (rowName != RowName.ROW_UNDERLYING)
                        {
                            valueResult = Math.Round(valueResult, decimals);
                        }
                        else
                        {
                            valueResult = Math.Round(valueResult, (int)_chartSymbolParameterProvider.TickSizeDecimals);
                        }
                    }
                }
                
                dataTable.Rows[rowIndex][colName] = valueResult;
            }
        }

        /// <summary>
        /// Any cell value that does not parse as a double becomes 0; DBNull's string form is empty,
        /// so an empty cell also gives 0.
        /// </summary>
        private double GetPointValue(object obj)
        {
            if (obj == null || !double.TryParse(obj.ToString(), out var value))
            {
                return 0;
            }

            return value;
        }

        /// <summary>
        /// Builds the month list, which selects the first month, applies the tick size to the
        /// parameters and labels, and only then subscribes the quote, greeks, provider and setting
        /// events; Dispose removes the same handlers.
        /// </summary>
        public void Initial(List<ClassTypeInfo> classTypeInfos)
        {
            CreateSymbolMonthList(classTypeInfos);
            ChartParameters.TickSize = _chartSymbolParameterProvider.TickSizeDecimals;
            XAxisLabelProvider.SetTickSize(_chartSymbolParameterProvider.TickSizeDecimals);
            _selectedSymbolMonthAnnotation.LabelTextFormatting = XAxisLabelProvider.Format;
            _centerPriceAnnotation.LabelTextFormatting = XAxisLabelProvider.Format;
            _quoteService.OnGreeksData += OnGreeks;
            _quoteService.OnQuoteData += OnQuoteData;
            _chartSymbolParameterProvider.CheckedUpdate += ChartSymbolParameterProvider_CheckedUpdate;
            _chartSymbolParameterProvider.ItemsSourceUpdate += ChartSymbolParameterProvider_ItemsSourceUpdate;
            _gobalSetting.PropertyChanged += GobalSetting_PropertyChanged;
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so each UI change is finished before the next class
        /// type is processed; a Separator goes in before every group after the first.
        /// </summary>
        private void CreateSymbolMonthList(List<ClassTypeInfo> classTypeInfos)
        {
            WriteLog("CreateSymbolMonthList() Start");
            RunInUIThread(() => SymbolMonthList.Clear());
            foreach (var classTypeInfo in classTypeInfos)
            {
                RunInUIThread(() =>
                {
                    if (SymbolMonthList.Count > 0)
                    {
                        SymbolMonthList.Add(new Separator());
                    }
                });
                CreateSymbolMonthListHelper(classTypeInfo);
            }
            WriteLog("CreateSymbolMonthList() End");
        }

        private void CreateSymbolMonthListHelper(ClassTypeInfo classTypeInfo)
        {
            try
            {
                List<string> monthList = classTypeInfo.MonthList.ToList();
                List<string> underlyingFList = classTypeInfo.UnderlyingFList.ToList();
                List<string> underlyingList = classTypeInfo.UnderlyingList.ToList();
                // UnderlyingList is indexed alongside the other two lists and must be at least as
                // long as MonthList.
                if (monthList.Count != underlyingFList.Count)
                {
                    WriteLog("MonthList and UnderlyingFList count is not equal", true);
                    WriteLog("MonthList: " + string.Join(", ", monthList));
                    WriteLog("UnderlyingFList: " + string.Join(", ", underlyingFList));
                    return;
                }

                List<SymbolMonthInfo> symbolMonthInfos = new List<SymbolMonthInfo>();

                HashSet<string> all = new HashSet<string>();
                HashSet<string> hot = new HashSet<string>();

                for (int i = 0; i < monthList.Count; i++)
                {
                    var m = monthList[i];
                    var symbol = underlyingList[i];
                    var fSymbol = underlyingFList[i];
                    all.Add(symbol);
                    all.Add(fSymbol);
                    // Symbols with more than four dot-separated parts are marked hot only for the
                    // class's HOT month; shorter symbols are always marked.
                    if (symbol.Split('.').Length > 4)
                    {
                        if (m == classTypeInfo.HOT)
                        {
                            hot.Add(symbol);
                        }
                    }
                    else
                    {
                        hot.Add(symbol);
                    }
                }

                // The sets remove duplicates, so a symbol listed for several months or as both
                // plain and F symbol appears once.
                foreach (var symbol in all)
                {
                    string symbolName = Util.GetSymbolName(symbol);

                    if (hot.Contains(symbol))
                    {
                        symbolName += " *"; // 表示近月類型
                    }

                    var info = new SymbolMonthInfo()
                    {
                        Symbol = symbol,
                        DisplayName = symbolName,
                        ChangeMonthCommand = m_objChangeMonthCommand
                    };

                    symbolMonthInfos.Add(info);
                }

                RunInUIThread(() =>
                {
                    SymbolMonthList.AddRange(symbolMonthInfos);
                });

                // Index 0 is the first month of the first class type; for later class types
                // OnChangeMonth sees the same item already selected and only re-checks it.
                if (SymbolMonthList.Count > 0)
                {
                    OnChangeMonth(SymbolMonthList[0] as SymbolMonthInfo);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", false);
            }
        }

        /// <summary>
        /// Switches the selected month: it unsubscribes the previous month symbol, subscribes the
        /// new one, waits for its first trade price, and queries at once when no center price is
        /// typed. Being async void, any exception is caught and logged here.
        /// </summary>
        private async void OnChangeMonth(SymbolMonthInfo objSymbolMonthInfo)
        {
            try
            {
                if (objSymbolMonthInfo == null)
                {
                    WriteLog("is null");
                    return;
                }

                // Re-clicking the selected item only restores its checked state.
                if (_selectedSymbolMonthInfo == objSymbolMonthInfo)
                {
                    objSymbolMonthInfo.IsChecked = true;
                    return;
                }

                WriteLog($"Symbol:{objSymbolMonthInfo.Symbol}");

                if (_selectedSymbolMonthInfo != null)
                {
                    if (_subMonthInfoList.Contains(_selectedSymbolMonthInfo.Symbol))
                    {
                        _quoteService.UnSubSymbol(_selectedSymbolMonthInfo.Symbol);
                    }
                }

                foreach (var item in SymbolMonthList)
                {
                    var info = item as SymbolMonthInfo;
                    if (info != null)
                    {
                        info.IsChecked = false;
                    }
                }

                _selectedSymbolMonthInfo = objSymbolMonthInfo;
                objSymbolMonthInfo.IsChecked = true;
                _subMonthInfoList.Add(objSymbolMonthInfo.Symbol);
                _quoteService.SubSymbol(objSymbolMonthInfo.Symbol);
                // No timeout applies here: the method does not continue until a quote for the
                // symbol arrives.
                _selectedSymbolMonthInfoPrice = await WaitForTradingPrice(objSymbolMonthInfo.Symbol);

                WriteLog($"Symbol:{objSymbolMonthInfo.Symbol}, Price:{_selectedSymbolMonthInfoPrice}");

                if (string.IsNullOrEmpty(ChartParameters.CenterPriceString))
                {
                    // The query runs with no delay but as an auto refresh, so it is skipped when
                    // the provider reports no open session.
                    RunDelayQuery(true, 0);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}");
            }
        }

        /// <summary>
        /// Returns a task completed by the first quote for the symbol; the handler removes itself
        /// before completing, so it fires once, and a trade price that fails to parse yields 0.
        /// </summary>
        private Task<decimal> WaitForTradingPrice(string symbol)
        {
            var tcs = new TaskCompletionSource<decimal>();
            Action<string, QuoteData> handler = null;
            handler = (s, e) =>
            {
                if (e.Symbol == symbol)
                {
                    _quoteService.OnQuoteData -= handler;
                    decimal.TryParse(e.TradingPriceString, out var result);
                    tcs.SetResult(result);
                }
            };
            _quoteService.OnQuoteData += handler;
            return tcs.Task;
        }

        /// <summary>
        /// Chooses the row layout for the display type: PositionVsSIMs adds a plain block and a
        /// SimsHeader block, the other listed types add one block, and any other value adds no
        /// rows.
        /// </summary>
        private void CreateDataTableRow(DataTable dataTable, ChartParameters chartParameters, bool isVolShock, Dictionary<string, int> rowNameAndRealRowIndexMap)
        {
            switch (_chartSymbolParameterProvider.DisplayType)
            {
                case DisplayTypeEnum.PositionsOnly:
                    // 部位
                    AddDataTableRow(dataTable, isVolShock, string.Empty, true, rowNameAndRealRowIndexMap);
                    break;
                case DisplayTypeEnum.PositionAndSIMs:
                    // 部位 + SIMs
                    AddDataTableRow(dataTable, isVolShock, string.Empty, true, rowNameAndRealRowIndexMap);
                    break;
                case DisplayTypeEnum.SIMsOnly:
                    // SIMs
                    AddDataTableRow(dataTable, isVolShock, RowName.SimsHeader, true, rowNameAndRealRowIndexMap);
                    break;
                case DisplayTypeEnum.PositionVsSIMs:
                    // 部位 vs SIMs
                    AddDataTableRow(dataTable, isVolShock, string.Empty, true, rowNameAndRealRowIndexMap);
                    // The second block passes false for createUnderlying, so there is only one
                    // underlying row and no duplicate name reaches the index map.
                    AddDataTableRow(dataTable, isVolShock, RowName.SimsHeader, false, rowNameAndRealRowIndexMap);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds the name column, one decimal column per grid step from -percent to +percent, and
        /// a visibility flag column. For percent 2 and gap 0.5 the columns are -2, -1.5, -1, -0.5,
        /// 0, 0.5, 1, 1.5, 2, named by value times 10,000.
        /// </summary>
        private static void CreateDataTableColumn(DataTable dataTable, int percent, decimal gapPercent)
        {
            dataTable.Columns.Add(ColumnName.COLUMN_NAME_GAP, typeof(string));   // 序列名稱，放在切片的第一欄 PNL、vega...等

            // Negative percents are made positive, so the range is always symmetric around 0.
            int queryPercent = Math.Abs(percent);
            int negativeQueryPercent = queryPercent * -1;

            List<decimal> percentList = new List<decimal>();
            // Steps down from -gap to -percent and is then reversed, so the negative columns come
            // out in ascending order before 0.
            for (decimal queryStepPercent = 0 - gapPercent; queryStepPercent >= negativeQueryPercent; queryStepPercent -= gapPercent)
            {
                percentList.Add(queryStepPercent);
            }

            percentList.Reverse();

            // Zero and the positive steps are added in ascending order; percent is included only
            // when it is a multiple of the step.
            for (decimal queryStepPercent = 0; queryStepPercent <= queryPercent; queryStepPercent += gapPercent)
            {
                percentList.Add(queryStepPercent);
            }

            for (int i = 0; i < percentList.Count; i++)
            {
                // Names use the same value-times-10,000 format that SetValue builds, so the two
                // must stay in step.
                var colName = $"{percentList[i] * 10_000:f0}{ColumnName.COLUMN_NAME_INTERVAL}";

                dataTable.Columns.Add(colName, typeof(decimal));
            }

            dataTable.Columns.Add("IsVisible", typeof(bool));
        }

        /// <summary>
        /// Adds the rows of one block in fixed order; the vol-shock up and down rows sit around
        /// their base greek only when shocks are present. Grid and render tables get identical rows
        /// for the same arguments.
        /// </summary>
        private void AddDataTableRow(DataTable dataTable, bool isVolShock, string insertRowName, bool createUnderlying, Dictionary<string, int> rowNameAndRealRowIndexMap)
        {
            if (createUnderlying)
            {
                if (rowNameAndRealRowIndexMap != null)
                {
                    // In the grid table the underlying row is hidden when several class types are
                    // shown; the render table's row is always visible.
                    if (View.ClassTypeInfoList.Count > 1)
                    {
                        AddRow(dataTable, RowName.ROW_UNDERLYING, rowNameAndRealRowIndexMap, false);
                    }
                    else
                    {
                        AddRow(dataTable, RowName.ROW_UNDERLYING, rowNameAndRealRowIndexMap);
                    }
                }
                else
                {
                    AddRow(dataTable, RowName.ROW_UNDERLYING, rowNameAndRealRowIndexMap);
                }
            }

            // 參考損益
            AddRow(dataTable, insertRowName + RowName.ROW_CURRENT_PNL, rowNameAndRealRowIndexMap);

            // 轉倉損益
            AddRow(dataTable, insertRowName + RowName.ROW_FORWARD_PNL, rowNameAndRealRowIndexMap);

            // Forward PnL has no shocked rows; the shocked PnL rows follow the forward row
            // directly.
            if (isVolShock)
            {

                // === 選擇權部份 ===
                // 波動上升損益
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_UP_PNL, rowNameAndRealRowIndexMap);
                // 波動下降損益
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_DOWN_PNL, rowNameAndRealRowIndexMap);
                // 波動上升Delta
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_UP_DELTA, rowNameAndRealRowIndexMap);
            }

            // Delta
            AddRow(dataTable, insertRowName + RowName.ROW_DELTA, rowNameAndRealRowIndexMap);

            if (isVolShock)
            {
                // Delta 波動下降
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_DOWN_DELTA, rowNameAndRealRowIndexMap);
                // 波動上升Gamma
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_UP_GAMMA, rowNameAndRealRowIndexMap);
            }

            // Gamma
            AddRow(dataTable, insertRowName + RowName.ROW_GAMMA, rowNameAndRealRowIndexMap);

            if (isVolShock)
            {
                // Gamma 波動下降
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_DOWN_GAMMA, rowNameAndRealRowIndexMap);
                // 波動上升Theta
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_UP_THETA, rowNameAndRealRowIndexMap);
            }

            // Theta
            AddRow(dataTable, insertRowName + RowName.ROW_THETA, rowNameAndRealRowIndexMap);

            if (isVolShock)
            {
                // Theta 波動下降
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_DOWN_THETA, rowNameAndRealRowIndexMap);
                // 波動上升Vega
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_UP_VEGA, rowNameAndRealRowIndexMap);
            }

            // Vega
            AddRow(dataTable, insertRowName + RowName.ROW_VEGA, rowNameAndRealRowIndexMap);

            if (isVolShock)
            {
                // Vega 波動下降
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_DOWN_VEGA, rowNameAndRealRowIndexMap);
                // 波動上升Rho
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_UP_RHO, rowNameAndRealRowIndexMap);

            }

            // Rho
            AddRow(dataTable, insertRowName + RowName.ROW_RHO, rowNameAndRealRowIndexMap);

            if (isVolShock)
            {
                // Rho 波動下降
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_DOWN_RHO, rowNameAndRealRowIndexMap);
                // 波動上升Vanna
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_UP_VANNA, rowNameAndRealRowIndexMap);
            }

            // Vanna
            AddRow(dataTable, insertRowName + RowName.ROW_VANNA, rowNameAndRealRowIndexMap);
            if (isVolShock)
            {
                // Vanna 波動下降
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_DOWN_VANNA, rowNameAndRealRowIndexMap);
                // 波動上升Speed
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_UP_SPEED, rowNameAndRealRowIndexMap);
            }

            // Speed
            AddRow(dataTable, insertRowName + RowName.ROW_SPEED, rowNameAndRealRowIndexMap);
            if (isVolShock)
            {
                // Speed 波動下降
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_DOWN_SPEED, rowNameAndRealRowIndexMap);
            }
        }

        /// <summary>
        /// Adds a named row with its visibility flag and records its index; AddRow throws if a name
        /// is repeated in the same map, while the render table passes a null map and records
        /// nothing.
        /// </summary>
        private void AddRow(DataTable dataTable, string rowName, Dictionary<string, int> nameIndexMap, bool visible = true)
        {
            var dataRow = dataTable.NewRow();
            dataRow[ColumnName.COLUMN_NAME_GAP] = rowName;
            dataRow["IsVisible"] = visible;
            dataTable.Rows.Add(dataRow);
            nameIndexMap?.Add(rowName, dataTable.Rows.IndexOf(dataRow));
        }

        /// <summary>
        /// Dispatcher.Invoke blocks the caller until the action has run on the UI thread, or runs
        /// it directly when already called there.
        /// </summary>
        private void RunInUIThread(Action action)
        {
            Application.Current.Dispatcher.Invoke(() => action?.Invoke());
        }

        /// <summary>
        /// Checks every minute whether the calendar day has changed and, if so, moves the chart
        /// date and the earliest selectable date to today.
        /// </summary>
        private void CheckDay()
        {
            while (true)
            {
                if (_daOldDay != DateTime.Today)
                {
                    WriteLog("changed day");
                    // Only a chart date at or before the previous day is moved to today; a date
                    // the user set later is kept.
                    if (ChartParameters.Date <= _daOldDay)
                    {
                        ChartParameters.Date = DateTime.Today;
                    }
                    _daOldDay = DateTime.Today;
                    DisplayDateStart = DateTime.Today;
                }

                // The stop flag is read after each pass, so the thread exits within one sleep of
                // Dispose.
                if (_bCloseThreadCheckDay)
                {
                    break;
                }
                else
                {
                    Thread.Sleep(60000);
                }
            }
        }

        /// <summary>
        /// Set by Dispose; Query checks it after its long awaits so a disposed view model does not
        /// build tables.
        /// </summary>
        private bool _isDispose;

        /// <summary>
        /// Runs once; later calls return at once. It cancels the pending query task, detaches every
        /// event handler attached in Initial and the constructor, stops the timer and day loop, and
        /// unsubscribes all position symbols. Exceptions are discarded.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_isDispose)
                {
                    return;
                }
                _isDispose = true;
                _objDelayQueryTask?.Dispose();

                _chartParameters.PropertyChanged -= ChartParameters_PropertyChanged;
                _chartSymbolParameterProvider.CheckedUpdate -= ChartSymbolParameterProvider_CheckedUpdate;
                _chartSymbolParameterProvider.ItemsSourceUpdate -= ChartSymbolParameterProvider_ItemsSourceUpdate;
                _quoteService.OnGreeksData -= OnGreeks;
                _quoteService.OnQuoteData -= OnQuoteData;
                _gobalSetting.PropertyChanged -= GobalSetting_PropertyChanged;

                // After this the field is null, so CheckAutoRefreshTimer returns early and the
                // later timer Dispose call does nothing.
                Release(ref _autoRefreshTimer);

                // Covers only position symbols; month symbols subscribed by OnChangeMonth are
                // tracked in a separate list.
                foreach (var item in _subSymbolList)
                {
                    _quoteService.UnSubSymbol(item);
                    _quoteService.UnSubGreeks(item);
                }

                _autoRefreshTimer?.Dispose();
                _autoResetEvent?.Dispose();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets the CheckDay stop flag besides disposing the timer and clearing the reference
        /// passed in.
        /// </summary>
        private void Release(ref Timer timer)
        {
            _bCloseThreadCheckDay = true;
            timer?.Dispose();
            timer = null;
        }

        /// <summary>
        /// Prefixes each message with the class name and the calling member, then passes the
        /// exception flag on to the module logger; some callers pass null for it.
        /// </summary>
        private void WriteLog(string strMsg = "", bool? bIsException = false, [CallerMemberName] string caller = "")
        {
            PositionAnalyzerPortfolioModule.WriteLog("[" + GetType().Name + "][" + caller + "] " + strMsg, bIsException);
        }
    }
}
