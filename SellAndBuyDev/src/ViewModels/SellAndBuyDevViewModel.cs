/*
 * Drives one timeline chart that plots two quote series, UV and DV, as lines and their difference
 * as a column series. History arrives in pages: AddNewHistoryQuery queues a request, a
 * long-running worker (ProcessOnNeedMoreData) issues it once no query for that symbol is
 * outstanding, and the OnMinKData callback loads the bars and releases the symbol. When a reply's
 * endTime is 0, OnMinKData also subscribes that symbol to live quotes. Live ticks from OnQuoteData
 * pass through a queue to a second worker (ProcessOnQuoteData), which pairs UV and DV by minute to
 * add column points. Series are tracked through LineNamesList, two-way line/symbol maps and a
 * per-symbol SubHistoryInfo whose key filters callbacks. Initial must run before data flows,
 * RefreshData rebuilds the series in place, and Dispose stops the workers and subscriptions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SellAndBuyDev.Commands;
using RelayCommand = Puzzle.Predefine.Command.RelayCommand;
using Prism.Mvvm;
using SellAndBuyDev.Utilities;
using System.Runtime.CompilerServices;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Domains.Services.Quote;
using System.Windows.Media;
using M2UIControl.Controller;
using M2UIControl.Models;
using SciChart.Charting.Visuals.PaletteProviders;
using SellAndBuyDev.Models;
using M2UIControl.Enums;
using Newtonsoft.Json.Linq;
using SellAndBuyDev.Providers;

namespace SellAndBuyDev.ViewModels
{
    /// <summary>
    /// Binds to the view through Prism's BindableBase; only ChartController, IsLockScreen,
    /// ColorIndex and RefreshCommand raise change notifications.
    /// </summary>
    internal class SellAndBuyDevViewModel : BindableBase
    {
        #region [Private Member Variables]
        //------
        private IQuoteService quoteService = SellAndBuyDevModule.QuoteService;  

        //------
        private TimelineChartController _chartController;
        /// <summary>
        /// Backs IsLockScreen; the deferred SetTimeAmount/SetFixedDays tasks in
        /// InitializeChartController and RefreshData spin until this is false.
        /// </summary>
        private bool _isLockScreen;
        /// <summary>
        /// Backs ColorIndex, which is stored after % against the DEFAULT_COLORS length.
        /// </summary>
        private int _colorIndex;
        private RelayCommand _refreshCommand;

        //------
        private bool isReadyToAddData;
        /// <summary>
        /// Shared stop signal for both workers; each worker captures the token when it starts, so
        /// Initial swaps a cancelled source for a new one before starting new workers.
        /// </summary>
        private System.Threading.CancellationTokenSource workersStop = new System.Threading.CancellationTokenSource();
        /// <summary>
        /// Pending history requests from AddNewHistoryQuery, taken one at a time by
        /// ProcessOnNeedMoreData; every access takes a lock on the queue object itself.
        /// </summary>
        private Queue<SubChartLineInfo> needToSubChartLineInfoQueue;
        /// <summary>
        /// Live ticks handed from the OnQuoteData callback to ProcessOnQuoteData; enqueue and
        /// dequeue both lock the queue object.
        /// </summary>
        private Queue<QuoteData> quoteDatasQueue;

        //------
        public readonly string chartName = "chart";
        /// <summary>
        /// Line names for the two series; the quote worker compares a symbol's line name against
        /// these to decide which side of the difference a tick belongs to.
        /// </summary>
        public readonly string uvLineName = "UV";
        public readonly string dvLineName = "DV";
        /// <summary>
        /// Name of the difference column; it has no symbol mapping, so AddNewHistoryQuery drops
        /// requests for it and DeleteLine only removes it from the chart.
        /// </summary>
        public readonly string columnName = "UV - DV";
        #endregion

        #region [Print Member Variables]
        //------
        public int UniKey { set; get; }

        /// <summary>The view's symbol, whose trading days and holidays the chart's time picker looks up.</summary>
        public string Symbol { set; get; }

        //------
        public List<string> LineNamesList { set; get; } 

        //------
        public ConcurrentDictionary<string, string> LineNameToSymbolDict { set; get; }

        //------
        public ConcurrentDictionary<string, string> SymbolToLineNameDict { set; get; }

        //------
        public ConcurrentDictionary<string, SubHistoryInfo> SymbolToHistoryInfoDict { set; get; }

        //------
        public ConcurrentDictionary<DateTime, double> UVHistoryDateTimeToValueDict { set; get; }

        //------
        public ConcurrentDictionary<DateTime, double> DVHistoryDateTimeToValueDict { set; get; }

        //------
        public ConcurrentDictionary<DateTime, double> UVRealTimeDateTimeToValueDict { set; get; }

        //------
        public ConcurrentDictionary<DateTime, double> DVRealTimeDateTimeToValueDict { set; get; }
        #endregion

        #region [Binding Data]

        #region [Private Member Variables]

        //------
        public bool IsRefreshButtonReady { get; set; } = true;

        //------ 
        public TimelineChartController ChartController
        {
            get { return _chartController; }
            set
            {
                SetProperty(ref _chartController, value);
            }
        }

        //------ 
        public bool IsLockScreen
        {
            get { return _isLockScreen; }
            set
            {
                if (_isLockScreen == value)
                    return;

                SetProperty(ref _isLockScreen, value); 
            }
        }

        //------
        public int ColorIndex
        {
            get { return _colorIndex; }
            // Wraps the index into the palette, e.g. with 8 default colours a value of 9 is stored
            // as 1.
            set { SetProperty(ref _colorIndex, value % GlobalDefine.DEFAULT_COLORS.Length); }
        }

        //------
        public RelayCommand RefreshCommand
        {
            get { return _refreshCommand; }
            set
            {
                SetProperty(ref _refreshCommand, value);
            }
        }
        #endregion

        #endregion

        #region [Constructor / Disposer]
        /// <summary>
        /// Builds empty collections and starts both background workers at once; they idle until
        /// Initial creates series and data arrive.
        /// </summary>
        public SellAndBuyDevViewModel()
        {
            _chartController = new TimelineChartController();

            needToSubChartLineInfoQueue = new Queue<SubChartLineInfo>();

            LineNamesList = new List<string>();

            SymbolToHistoryInfoDict = new ConcurrentDictionary<string, SubHistoryInfo>();
            LineNameToSymbolDict = new ConcurrentDictionary<string, string>();
            SymbolToLineNameDict = new ConcurrentDictionary<string, string>();

            UVHistoryDateTimeToValueDict = new ConcurrentDictionary<DateTime, double>();
            DVHistoryDateTimeToValueDict = new ConcurrentDictionary<DateTime, double>();

            UVRealTimeDateTimeToValueDict = new ConcurrentDictionary<DateTime, double>();
            DVRealTimeDateTimeToValueDict = new ConcurrentDictionary<DateTime, double>();

            quoteDatasQueue = new Queue<QuoteData>();

            StartWorkers();
        }
        /// <summary>
        /// Starts the quote worker and the history worker as long-running tasks, since each loops
        /// until its token is cancelled; both read the token of the current workersStop source.
        /// </summary>
        private void StartWorkers()
        {
            var stop = workersStop.Token;
            Task.Factory.StartNew(() => ProcessOnQuoteData(stop), TaskCreationOptions.LongRunning);
            Task.Factory.StartNew(() => ProcessOnNeedMoreData(stop), TaskCreationOptions.LongRunning);
        }
        #endregion

        #region [Public Methods]
        /// <summary>
        /// Brings the view up. It ensures the workers run, hooks the quote callbacks, configures
        /// the controller on the UI thread and waits for the chart to be ready. It then creates the
        /// chart (from a saved JSON setting when one is given) and the UV, DV and difference
        /// series. Any exception, including a malformed setting, is logged and leaves the remaining
        /// steps undone.
        /// </summary>
        public void Initial(string setting = "")
        {
            try
            {
                // A rebuild after Dispose (OnSubSecurityClear) starts new workers; the stopped
                // ones end on their own token.
                if (workersStop.IsCancellationRequested)
                {
                    workersStop = new System.Threading.CancellationTokenSource();
                    StartWorkers();
                }

                //-----
                UniKey = GetHashCode();

                //-----
                RegisterCallBack();

                //-----
                InitializeChartController(setting);

                // No timeout is given, so Initial does not continue until the controller sets
                // IsChartInitialized.
                System.Threading.SpinWait.SpinUntil(
                    () => _chartController.IsChartInitialized);
                

                if (string.IsNullOrEmpty(setting))
                {
                    InitialHelper();
                }
                else
                {
                    InitialByUsingSettingHelper(setting);
                }

                // Holds the history worker back while the series are added, so
                // ProcessOnNeedMoreData issues no query until both lines and the column exist.
                isReadyToAddData = false;
                // Each CreateLine also registers its symbol and a fresh SubHistoryInfo; history
                // for these lines is only loaded once requests arrive through AddNewHistoryQuery.
                CreateLine(chartName, uvLineName, "TC.F.TWF.UV", Color.FromRgb(255, 139, 0));
                CreateLine(chartName, dvLineName, "TC.F.TWF.DV", Color.FromRgb(0, 245, 255));
                SetLineVisible(chartName, uvLineName, true);
                SetLineVisible(chartName, dvLineName, true);

                // The column is created after the lines and drawn red with thickness 1;
                // RefreshData later restores it with its saved colour instead.
                CreateColumn(chartName, columnName, new ColumnProvider());
                SetLineStyle(chartName, columnName, Colors.Red, 1);

                isReadyToAddData = true;

                //-----
                WriteLog($"success.");
            }
            catch (Exception e)
            {
                WriteLog($"{e}");
            }
        }
        /// <summary>
        /// Default path: resets the palette index and creates the chart with two y-axis decimals.
        /// </summary>
        private void InitialHelper()
        {
            ColorIndex = 0;
            CreateChart(chartName, 2);
        }
        /// <summary>
        /// Restores a saved layout from the keys GetSetting writes. Unlike
        /// InitializeChartController, it sets TimeAmount and FixedDays immediately and does not
        /// catch parse errors, so a bad setting propagates to Initial's catch.
        /// </summary>
        private void InitialByUsingSettingHelper(string setting)
        {
            var settingJson = JObject.Parse(setting);
            CreateChart(chartName, 2);

            _chartController.SetDisplayInterval(
                 settingJson["Interval"].Value<int>(),
                 (IntervalType)Enum.Parse(typeof(IntervalType), settingJson["IntervalType"].ToString()));
            _chartController.SetMode(
                (ChartMode)Enum.Parse(typeof(ChartMode), settingJson["Mode"].ToString()));
            _chartController.SetTimeAmount(
                settingJson["TimeAmount"].Value<int>());
            _chartController.SetFixedDays(
                settingJson["FixedDays"].Value<int>());
            _chartController.ChartHorizontalLineVisible
                = settingJson["ChartHorizontalLineVisible"].Value<bool>();
            _chartController.ChartVerticalLineVisible
                = settingJson["ChartVerticalLineVisible"].Value<bool>();
            _chartController.ChartCrossLineVisible
                = settingJson["ChartCrossLineVisible"].Value<bool>();
        }
        private void InitializeChartController(string setting = "")
        {
            // Runs synchronously on the WPF dispatcher, so Initial does not continue until the
            // controller is configured.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                #region [Chart View Sttting]
                // sec is fixed to "0", so IsShowSecInterval is always false here.
                var sec = "0";
                _chartController.IsShowSecInterval = sec == "1";

                // 設定為圖
                _chartController.IsShowAddNewLineButton = false;
                _chartController.IsShowDeleteLineButton = false;
                _chartController.IsShowEditLineButton   = false;
                _chartController.IsShowDeleteChartButton = false;
                _chartController.IsShowTitle             = false;
                // No pane here handles the switch button.
                _chartController.IsShowSwitchButton      = false;
                // Symbol must be set before Initial, since it is read here and passed to the
                // controller.
                _chartController.InjectQuoteService(quoteService);
                _chartController.SetSymbol(Symbol);

                // The column holds UV minus DV and can go negative; the axis is set zero-centred.
                _chartController.IsYAxisZeroCenter = true; 

                // Init
                if (!string.IsNullOrEmpty(setting))
                {
                    // Parse or enum errors here are only logged; InitialByUsingSettingHelper
                    // parses the same setting again later.
                    try
                    {
                        var settingJson = JObject.Parse(setting);
                        var intervalType = (IntervalType)Enum.Parse(typeof(IntervalType), settingJson["IntervalType"].ToString());
                        var mode = (ChartMode)Enum.Parse(typeof(ChartMode), settingJson["Mode"].ToString());
                        _chartController.SetDisplayInterval(
                            settingJson["Interval"].Value<int>(), intervalType);
                        _chartController.SetMode(mode);
                        _chartController.ChartCrossLineVisible
                            = settingJson["ChartCrossLineVisible"].Value<bool>();
                        _chartController.ChartHorizontalLineVisible
                            = settingJson["ChartHorizontalLineVisible"].Value<bool>();
                        _chartController.ChartVerticalLineVisible
                            = settingJson["ChartVerticalLineVisible"].Value<bool>(); 

                        // TimeAmount and FixedDays are applied on a background task once the
                        // screen is unlocked, so this dispatcher call does not wait for the lock.
                        Task.Run(() =>
                        {   
                            System.Threading.SpinWait.SpinUntil(
                                () => !_isLockScreen);
                             
                            _chartController.SetTimeAmount(
                                settingJson["TimeAmount"].Value<int>());

                            _chartController.SetFixedDays(
                                settingJson["FixedDays"].Value<int>());
                        });
                    }
                    catch (Exception e)
                    {
                        WriteLog($"{e}");
                    }
                }
                #endregion
            });
        }
        /// <summary>
        /// Dispatcher.Invoke returns AddChart's result, which this method discards;
        /// yAxisDemicalPoint is passed straight through.
        /// </summary>
        public void CreateChart(string chartName, int yAxisDemicalPoint = 2)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                return _chartController.AddChart(chartName, yAxisDemicalPoint);
            });
        }
        /// <summary>
        /// Registers a line in LineNamesList, the two-way line/symbol maps and
        /// SymbolToHistoryInfoDict, then adds it to the chart. A duplicate name returns early with
        /// nothing changed, and TryAdd keeps any existing entry for a symbol already present.
        /// </summary>
        public void CreateLine(
            string chartName, string lineName, string symbol, Color color)
        {
            try
            {
                if (LineNamesList.Contains(lineName))
                    return;

                lock (LineNamesList)
                {
                    LineNamesList.Add(lineName);
                }

                LineNameToSymbolDict.TryAdd(lineName, symbol);
                SymbolToLineNameDict.TryAdd(symbol, lineName);

                // A new Guid per creation means replies to queries made for an earlier instance of
                // this line fail IsDataOwner's key check.
                SymbolToHistoryInfoDict.TryAdd(symbol, new SubHistoryInfo
                {
                    PiecewiseKey = Guid.NewGuid().ToString(),
                });

                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    return _chartController.AddLine(chartName, lineName, color, true);
                });
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }
        /// <summary>
        /// Shares the name registry with the lines but gets no symbol or history info, so no query
        /// or live subscription is tied to the column.
        /// </summary>
        public void CreateColumn(
            string chartName, 
            string columnName, 
            IPaletteProvider paletteProvider)
        {
            try
            {
                if (LineNamesList.Contains(columnName))
                    return;

                lock (LineNamesList)
                {
                    LineNamesList.Add(columnName);
                }

                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    return _chartController.AddColumn(
                        chartName, columnName, paletteProvider, false);
                });
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }
        /// <summary>
        /// Unknown names return early. Removing the maps and history info makes later ticks and
        /// history replies for the symbol fail IsDataOwner; only names with a symbol are
        /// unsubscribed, so the column skips that step.
        /// </summary>
        public void DeleteLine(string chartName, string lineName)
        {
            try
            { 
                if (!LineNamesList.Contains(lineName))
                    return ;

                lock (LineNamesList)
                {
                    LineNamesList.Remove(lineName);
                }

                // remove records
                if (LineNameToSymbolDict.TryRemove(lineName, out String symbol))
                {
                    // unsub real time
                    UnsubRealTimeData(symbol);

                    // removes 
                    SymbolToLineNameDict.TryRemove(symbol, out String _);
                    SymbolToHistoryInfoDict.TryRemove(symbol, out SubHistoryInfo _);
                }

                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    return _chartController.DeleteLine(chartName, lineName);
                });
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }
        /// <summary>
        /// This and the wrappers below run one controller call synchronously on the WPF dispatcher,
        /// so they can be called from the worker threads; their results are discarded.
        /// </summary>
        private void SetLineVisible(string chartName, string lineName, bool isVisible)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                return _chartController.SetLineVisible(chartName, lineName, isVisible);
            });
        }
        private void SetLineStyle(string chartName, string lineName, Color color, int thickness)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                return _chartController.SetLineStyle(chartName, lineName, color, thickness);
            });
        }
        private void GoToLastPoint()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                _chartController.GoToLastPoint();
            });
        }
        /// <summary>
        /// Called for a line when a history reply has itemCount 0, and for the column when a UV
        /// reply has endTime 0.
        /// </summary>
        private void RestoreComplete(string chartName, string lineName, IntervalType intervalType)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                return _chartController.RestoreComplete(chartName, lineName, intervalType);
            });
        }
        /// <summary>
        /// Called per live tick from the quote worker, each a blocking dispatcher round trip.
        /// </summary>
        private void AddPoint(
            string chartName, string lineName, DateTime dateTime, double value)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                return _chartController.AddPoint(chartName, lineName, dateTime, value);
            });
        }
        private void AddHistoryData(
            string chartName, string lineName, List<PointData> values, IntervalType intervalType)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                return _chartController.AddHistoryData(chartName, lineName, values, intervalType);
            });
        }
        /// <summary>
        /// GetLineStyle's out argument replaces the palette default whenever that call returns; the
        /// thickness is discarded.
        /// </summary>
        private Color GetLineColor(string chartName, string lineName)
        {
            Color color = GlobalDefine.DEFAULT_COLORS[ColorIndex];
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                int _ = default;
                return _chartController.GetLineStyle(chartName, lineName, out color, out _);
            });
            return color;
        }
        /// <summary>
        /// Reads visibility on the UI thread; RefreshData uses it to restore each series after
        /// recreating it.
        /// </summary>
        private bool GetLineVisible(string chartName, string lineName)
        {
            bool isVisible = false;
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                return isVisible = _chartController.GetLineVisible(chartName, lineName);
            });
            return isVisible;
        }
        /// <summary>
        /// Quote worker: waits for a queued tick, drops nulls and symbols this view has no line
        /// for, converts trade date and filled time to local time and plots the value parsed from
        /// HighPriceString. UV and DV values are kept per minute, and when the other series already
        /// has a value for that minute, UV minus DV is plotted on the column.
        /// </summary>
        private void ProcessOnQuoteData(System.Threading.CancellationToken stop)
        {
            while (!stop.IsCancellationRequested)
            {
                try
                {
                    // Spins rather than blocks; it wakes on a tick or on cancellation, and
                    // cancellation breaks out before the queue is touched.
                    System.Threading.SpinWait.SpinUntil(
                        () => quoteDatasQueue.Count != 0 || stop.IsCancellationRequested);
                    if (stop.IsCancellationRequested)
                        break;

                    // All handling, including the dispatcher calls, runs under the queue lock, so
                    // OnQuoteData waits while a tick is being charted.
                    lock (quoteDatasQueue)
                    {
                        var data = quoteDatasQueue.Dequeue();

                        if (data == null)
                            continue;

                        string symbol = data.Symbol;

                        // Ticks for symbols with no history entry, such as those of deleted lines,
                        // are discarded.
                        if (!IsDataOwner(symbol))
                            continue;

                        DateTime dateTime;
                        if (!GlobalFunctions.GetLocalTime(
                            data.TradeDate, data.FilledTime, out dateTime))
                        {
                            WriteLog($"time error!! Symbol:{symbol}, TradeDate:{data.TradeDate}, FilledTime:{data.FilledTime}");
                            continue;
                        }

                        if (SellAndBuyDevModule.IsDebugMode)
                            WriteLog($"Symbol: {symbol}, DateTime: {data.TradingDate}-{data.FilledTime}, ParseDateTime:{dateTime}, TradingPrice: {data.TradingPrice}");

                        // double.TryParse can succeed on a NaN text, so the extra check keeps NaN
                        // out of both the line and the difference.
                        if (double.TryParse(data.HighPriceString, out double value) && !double.IsNaN(value))
                        {
                            // The indexer throws if the symbol has no line name; the loop's catch
                            // logs it and moves on to the next tick.
                            string lineName = SymbolToLineNameDict[symbol];
                            // NaN means no column point; it stays NaN when the opposite series has
                            // nothing yet for this minute.
                            var diff = double.NaN;
                            // Live ticks are bucketed to the start of their minute so they pair
                            // with the other series, e.g. 09:31:42 becomes 09:31:00; sub-second
                            // parts are dropped as well.
                            DateTime minuteTime = dateTime.AddTicks(-(dateTime.Ticks % TimeSpan.TicksPerMinute));

                            // Example: DV stored 80 for 09:31:00, then a UV tick of 120 at
                            // 09:31:42 gives diff 40; a later DV tick of 85 at 09:31:50 gives 120
                            // − 85 = 35. The latest value per minute replaces the earlier one.
                            if (lineName == uvLineName)
                            {
                                if (DVRealTimeDateTimeToValueDict.ContainsKey(minuteTime))
                                {
                                    diff = value - DVRealTimeDateTimeToValueDict[minuteTime];
                                }

                                UVRealTimeDateTimeToValueDict[minuteTime] = value;
                            }
                            else if (lineName == dvLineName)
                            {
                                if (UVRealTimeDateTimeToValueDict.ContainsKey(minuteTime))
                                {
                                    diff = UVRealTimeDateTimeToValueDict[minuteTime] - value;
                                }

                                DVRealTimeDateTimeToValueDict[minuteTime] = value;
                            }
                            // The line point keeps the exact tick time; only the pairing uses the
                            // minute bucket, and the column point is placed at the tick time too.
                            AddPoint(chartName, lineName, dateTime, value);

                            if (!double.IsNaN(diff))
                                AddPoint(chartName, columnName, dateTime, diff);
                        }
                        else
                        {
                            WriteLog("tradingPrice is invalid value");
                        }
                    }
                }
                catch (Exception e)
                {
                    WriteLog($"{e}", true);
                }
            }
        }
        /// <summary>
        /// History worker: takes requests in FIFO order and issues each only when loading is
        /// allowed, the line still has a symbol and that symbol's previous query has been answered,
        /// so at most one MinK query per symbol is in flight from here.
        /// </summary>
        private void ProcessOnNeedMoreData(System.Threading.CancellationToken stop)
        {
            string chartName = "";
            string lineName = "";
            while (!stop.IsCancellationRequested)
            {
                try
                {
                    // isReadyToAddData is false while Initial or RefreshData rebuild the series.
                    System.Threading.SpinWait.SpinUntil(
                        () => isReadyToAddData || stop.IsCancellationRequested);

                    // The head is only peeked here; it stays queued until its condition holds, so
                    // later requests wait behind it.
                    System.Threading.SpinWait.SpinUntil(() =>
                    {
                        if (stop.IsCancellationRequested)
                            return true;

                        lock (needToSubChartLineInfoQueue)
                        {
                            if (needToSubChartLineInfoQueue.Count == 0)
                                return false;

                            chartName = needToSubChartLineInfoQueue.Peek().ChartName;
                            lineName = needToSubChartLineInfoQueue.Peek().LineName;
                        }

                        if (!LineNameToSymbolDict.ContainsKey(lineName))
                            return false;

                        // IsQuerying is set by SubHistoryData and cleared by UnsubHistoryData once
                        // OnMinKData has handled the reply.
                        return !SymbolToHistoryInfoDict[LineNameToSymbolDict[lineName]].IsQuerying;
                    });

                    if (stop.IsCancellationRequested)
                        break;

                    // Dequeue happens under the same queue lock that AddNewHistoryQuery enqueues
                    // under.
                    SubChartLineInfo subInfo;
                    lock (needToSubChartLineInfoQueue)
                    {
                        subInfo = needToSubChartLineInfoQueue.Dequeue();
                    }

                    // Only this worker calls SubHistoryData, which is what makes the IsQuerying
                    // check above enough to serialise queries per symbol.
                    SubHistoryData(
                        LineNameToSymbolDict[subInfo.LineName],
                        SymbolToHistoryInfoDict[LineNameToSymbolDict[subInfo.LineName]],
                        subInfo.IntervalType);
                }
                catch (Exception e)
                {
                    WriteLog($"{e}", true);
                }
            }
        }
        /// <summary>
        /// Builds the difference column from loaded history. Each timestamp present in both UV and
        /// DV history gives UV minus DV, e.g. UV 150 and DV 100 at 09:30 give 50; timestamps found
        /// in only one series are skipped. Both history dictionaries are emptied afterwards, so a
        /// second call without new history adds an empty set.
        /// </summary>
        public void CreateColumns()
        {
            try
            {
                List<PointData> pointDatas = new List<PointData>();

                foreach (var item in UVHistoryDateTimeToValueDict)
                {
                    if (DVHistoryDateTimeToValueDict.TryGetValue(item.Key, out double dv))
                    {
                        pointDatas.Add(new PointData()
                        {
                            Value = item.Value - dv,
                            TradeingTime = item.Key
                        });
                    }
                }

                AddHistoryData(chartName, columnName, pointDatas, IntervalType.Minute);

                UVHistoryDateTimeToValueDict.Clear();
                DVHistoryDateTimeToValueDict.Clear();
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }
        /// <summary>
        /// Rebuilds every series in place. It remembers each one's colour and visibility and clears
        /// the stored UV/DV values. Each series is deleted and recreated, which gives lines a new
        /// PiecewiseKey and fresh query state. The previous time amount and fixed days are then
        /// reapplied. Calls within one second of a refresh are ignored.
        /// </summary>
        public void RefreshData()
        {
            try
            {
                if (!IsRefreshButtonReady)
                    return;

                IsRefreshButtonReady = false;

                // A copy, because DeleteLine and CreateLine modify LineNamesList during the loop.
                var lineNamesListCopy = new List<string>(LineNamesList);

                // Saved before the series are deleted so they can be reapplied afterwards.
                var currentDays = _chartController.CurrentTimeAmount;
                var fixedDays = _chartController.FixedDays;

                // Stops the history worker from issuing queries until every series is recreated.
                isReadyToAddData = false;

                // clear dict
                UVHistoryDateTimeToValueDict.Clear();
                DVHistoryDateTimeToValueDict.Clear();

                UVRealTimeDateTimeToValueDict.Clear();
                DVRealTimeDateTimeToValueDict.Clear();

                foreach (string lineName in lineNamesListCopy)
                {
                    Color color = GetLineColor(chartName, lineName);
                    bool isVisile = GetLineVisible(chartName, lineName);

                    // Looked up before DeleteLine removes the mapping; for the column symbol stays
                    // null, and the column branch does not use it.
                    LineNameToSymbolDict.TryGetValue(lineName, out string symbol);

                    DeleteLine(chartName, lineName);

                    // The column is recreated with a new ColumnProvider and its saved colour at
                    // thickness 1; lines get back their symbol and colour.
                    if (lineName == columnName)
                    {
                        CreateColumn(chartName, columnName, new ColumnProvider());
                        SetLineStyle(chartName, columnName, color, 1);
                    }
                    else
                    {
                        CreateLine(chartName, lineName, symbol, color);
                    }
                    SetLineVisible(chartName, lineName, isVisile);
                }

                isReadyToAddData = true;

                GoToLastPoint();

                WriteLog("");

                // Waits off the caller's thread until the screen is unlocked before reapplying the
                // saved time amount and fixed days.
                Task.Run(() =>
                {
                    System.Threading.SpinWait.SpinUntil(() => !_isLockScreen);

                    _chartController.SetTimeAmount(currentDays);
                    _chartController.SetFixedDays(fixedDays);
                });

                Task.Run(() =>
                {
                    // SpinUntil with a predicate that never holds just waits the 1000 ms timeout,
                    // then re-enables refresh.
                    System.Threading.SpinWait.SpinUntil(() => false, 1000);
                    IsRefreshButtonReady = true;
                });
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }
        /// <summary>
        /// Cancels both workers, detaches the quote callbacks and drops live subscriptions for each
        /// symbol still mapped; the maps and LineNamesList are left as they are.
        /// </summary>
        public void Dispose()
        {
            workersStop.Cancel();
            DeregisterCallBack();

            // unsub all symbol real-time
            foreach (string symbol in SymbolToLineNameDict.Keys)
            {
                UnsubRealTimeData(symbol);
            }

            WriteLog("");
        }
        /// <summary>
        /// Serialises the controller's display state into the keys that InitialByUsingSettingHelper
        /// and InitializeChartController read back. Interval and TimeAmount are stored as strings,
        /// which Value&lt;int&gt;() converts on load. Returns null if reading the controller
        /// throws.
        /// </summary>
        public JObject GetSetting()
        {
            try
            {
                var settingJsonObject = new JObject();
                settingJsonObject["Interval"] = _chartController.Interval.ToString();
                settingJsonObject["IntervalType"] = _chartController.IntervalType.ToString();
                settingJsonObject["Mode"] = _chartController.Mode.ToString();
                settingJsonObject["TimeAmount"] = _chartController.CurrentTimeAmount.ToString();
                settingJsonObject["ChartHorizontalLineVisible"] = _chartController.ChartHorizontalLineVisible;
                settingJsonObject["ChartVerticalLineVisible"] = _chartController.ChartVerticalLineVisible;
                settingJsonObject["ChartCrossLineVisible"] = _chartController.ChartCrossLineVisible;
                settingJsonObject["FixedDays"] = _chartController.FixedDays;

                WriteLog($"{settingJsonObject}");

                return settingJsonObject;
            }
            catch (Exception e)
            {
                WriteLog($"{e}");
            }
            return null;
        }

        #region [SubService Method]
        /// <summary>
        /// Marks the symbol busy before requesting MinK data so the history worker holds further
        /// requests for it; QueryIndex and PiecewiseKey identify the query and are passed unchanged
        /// to UnSubMinK later.
        /// </summary>
        private void SubHistoryData(string symbol, SubHistoryInfo historyInfo, IntervalType intervalType)
        {
            historyInfo.IsQuerying = true;
            quoteService.SubMinK(symbol, 0, historyInfo.QueryIndex, historyInfo.PiecewiseKey);
            WriteLog($"symbol: [{symbol}] intervalType: [{intervalType}]");
        }

        private void SubRealTimeData(string symbol)
        {
            quoteService.SubSymbol(symbol);

            WriteLog($"symbol: [" + symbol + "]");
        }

        /// <summary>
        /// Column requests are dropped because the column has no symbol to query; the worker checks
        /// later whether a queued line still exists.
        /// </summary>
        public void AddNewHistoryQuery(SubChartLineInfo info)
        {
            try
            {
                if (info.LineName == columnName)
                    return;

                lock (needToSubChartLineInfoQueue)
                {
                    needToSubChartLineInfoQueue.Enqueue(info);
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }
        #endregion
        #endregion

        #region [Private Methods]
        #region [Callback Services]
        /// <summary>
        /// History reply handler. It ignores replies with itemCount −1 and those whose symbol or
        /// PiecewiseKey does not match the current SubHistoryInfo. It reads each bar from the quote
        /// service, plots the parsed closes, records them for CreateColumns, then unsubscribes,
        /// which frees the symbol for its next query. When endTime is 0 it completes the column (on
        /// the UV reply), scrolls to the end and starts live quotes.
        /// </summary>
        private void OnMinKData(
            string symbol, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            try
            {
                WriteLog($"Symbol:{symbol}, StartTime:{startTime}, EndTime:{endTime}, ItemCount:{itemCount}, PiecewiseKey:{piecewiseKey}");

                if (!IsDataOwner(symbol, piecewiseKey) || itemCount == -1)
                    return;

                string lineName = SymbolToLineNameDict[symbol];

                // An empty reply marks the line's restore as complete; the rest still runs with no
                // points, so the query is still released.
                if (itemCount == 0)
                {
                    RestoreComplete(chartName, lineName, IntervalType.Minute);
                }

                List<PointData> pointDatas = new List<PointData>();

                // Symbols matching neither UV nor DV write into this throwaway dictionary; the
                // choice is made by symbol text, not by line name.
                ConcurrentDictionary<DateTime, double> valueDict = new ConcurrentDictionary<DateTime, double>();

                if (symbol.Contains("UV"))
                {
                    valueDict = UVHistoryDateTimeToValueDict;
                }
                else if (symbol.Contains("DV"))
                {
                    valueDict = DVHistoryDateTimeToValueDict;
                }

                for (var i = 0; i < itemCount; i++)
                {
                    // Each bar is fetched by index with the same symbol, time range and key as the
                    // callback.
                    var kInfo = quoteService.GetMinKData(symbol, startTime, endTime, i, piecewiseKey);
                    if (kInfo != null)
                    {
                        DateTime dateTime;
                        if (!GlobalFunctions.GetLocalTime(kInfo.Date, kInfo.Time, out dateTime))
                        {
                            WriteLog($"time error!! Symbol:{symbol}, TradingDay:{kInfo.Date}, Time:{kInfo.Time}");
                            continue;
                        }

                        if (SellAndBuyDevModule.IsDebugMode)
                            WriteLog($"Symbol: {symbol}, DateTime: {kInfo.Date}-{kInfo.Time}, ParseDateTime: {dateTime}, K: {kInfo.Close}");

                        if (double.TryParse(kInfo.CloseString, out double value))
                        {
                            pointDatas.Add(new PointData()
                            {
                                TradeingTime = dateTime,
                                Value = value
                            });

                            // TryAdd keeps the first close stored for a timestamp; these entries
                            // are only cleared by CreateColumns and RefreshData.
                            valueDict.TryAdd(dateTime, value);
                        }
                    }
                    else
                    {
                        WriteLog($"pointData is null. symbol:{symbol}, {i}");
                    }
                }

                AddHistoryData(chartName, lineName, pointDatas, IntervalType.Minute);
                 
                // Releases the query: QueryIndex advances and IsQuerying clears, letting
                // ProcessOnNeedMoreData issue the next request for this symbol.
                UnsubHistoryData(
                    symbol, SymbolToHistoryInfoDict[symbol], IntervalType.Minute);

                if (endTime == 0)
                {
                    // Only the UV reply completes the column, so a DV reply with endTime 0 leaves
                    // it open.
                    if (SymbolToLineNameDict[symbol] == uvLineName)
                    {
                        RestoreComplete(chartName, columnName, IntervalType.Minute);
                    }
                    GoToLastPoint();
                    // Live quotes for a symbol start only after a reply with endTime 0, and each
                    // such reply subscribes again.
                    SubRealTimeData(symbol);
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }
        /// <summary>
        /// Runs on the quote service's callback thread and only enqueues, leaving parsing and
        /// charting to ProcessOnQuoteData; the symbol argument is unused because QuoteData carries
        /// its own.
        /// </summary>
        private void OnQuoteData(string symbol, QuoteData data)
        {
            try
            {
                lock (quoteDatasQueue)
                {
                    quoteDatasQueue.Enqueue(data);
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }
        #endregion

        #region [SubService Method]
        /// <summary>
        /// Used by DeleteLine and Dispose to stop live data for a symbol.
        /// </summary>
        private void UnsubRealTimeData(string symbol)
        {  
            quoteService.UnSubGreeks(symbol, ""); 
            WriteLog($"symbol: [" + symbol + "]");
        }
        /// <summary>
        /// After a query at index n, the next SubMinK for this symbol uses n + 1 with the same
        /// PiecewiseKey.
        /// </summary>
        private void UnsubHistoryData(string symbol, SubHistoryInfo historyInfo, IntervalType intervalType)
        {
            WriteLog($"symbol: [{symbol}] intervalType: [{intervalType}]");
            quoteService.UnSubMinK(symbol, 0, historyInfo.QueryIndex, historyInfo.PiecewiseKey);
            historyInfo.QueryIndex++;
            historyInfo.IsQuerying = false;
        }
        #endregion

        private void RegisterCallBack()
        {
            // Initial runs again on a layout restore, so the handlers are detached first.
            quoteService.OnMinKData -= OnMinKData;
            quoteService.OnQuoteData -= OnQuoteData;
            quoteService.OnMinKData += OnMinKData;
            quoteService.OnQuoteData += OnQuoteData;
            WriteLog($"");
        }
        /// <summary>
        /// Called by Dispose after the workers are cancelled, so this instance's handlers receive
        /// no further ticks or history replies.
        /// </summary>
        private void DeregisterCallBack()
        {
            quoteService.OnMinKData -= OnMinKData;
            quoteService.OnQuoteData -= OnQuoteData;
            WriteLog($"");
        }
        /// <summary>
        /// With no key, any symbol that has a line counts (live ticks); with a key, it must also
        /// equal the symbol's current PiecewiseKey, so replies to queries from a deleted or
        /// recreated line are ignored.
        /// </summary>
        private bool IsDataOwner(string symbol, string piecewiseKey = null)
        {
            if (piecewiseKey == null)
            {
                return SymbolToHistoryInfoDict.ContainsKey(symbol);
            }
            else
            {
                return SymbolToHistoryInfoDict.ContainsKey(symbol)
                    && SymbolToHistoryInfoDict[symbol].PiecewiseKey == piecewiseKey;
            }
        }
        /// <summary>
        /// Prefixes the class and calling member, e.g. WriteLog("") inside RefreshData logs
        /// "[SellAndBuyDevViewModel] RefreshData() "; isException is passed through.
        /// </summary>
        private void WriteLog(string logMessage, bool isException = false, [CallerMemberName] string callerName = "")
        {
            SellAndBuyDevModule.WriteLog("[SellAndBuyDevViewModel] " + callerName + "() " + logMessage, isException);
        }
        #endregion
    }
}
