/*
 * Drives a multi-pane timeline chart that compares instruments and user-built two-symbol spread
 * formulas, fed by a shared quote service. Initial builds a symbol tree menu from the given class
 * types and creates pane "0". It then either adds a default line for each class type that has one,
 * or rebuilds panes from a saved JSON setting, and hooks the quote-service events. History
 * requests are queued through AddNewHistoryQuery and drained by a long-running loop that calls
 * SubHistoryData once lines are ready. History callbacks turn each batch into PointData, hand it
 * to the chart, then unsubscribe and advance the query index. Real-time quote and Greeks events
 * pass through two BlockingCollections, each drained by its own background task into AddPoint.
 * chartNameToManagerDict and SymbolToChartNameDict are the shared pane-to-line-to-symbol maps that
 * every path reads, and Dispose unhooks, cancels and clears them.
 */
using M2UIControl.Controller;
using M2UIControl.Enums;
using M2UIControl.Models;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Utilities;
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
using IntercommoditySpread.Commands;
using RelayCommand = Puzzle.Predefine.Command.RelayCommand;
using IntercommoditySpread.Enums;
using IntercommoditySpread.Models;
using IntercommoditySpread.Utilities;
using IntercommoditySpread.Views;
using TCoreAPI;

namespace IntercommoditySpread.ViewModels
{
    /// <summary>
    /// View model bound by the spread view. Calls arrive from background tasks and quote-service
    /// callbacks, so nearly all chart and bound-collection work is marshalled to the UI thread with
    /// Application.Current.Dispatcher.Invoke, which blocks the caller until the UI thread has run
    /// the delegate.
    /// </summary>
    internal class IntercommoditySpreadViewModel : BindableBase
    {
        /// <summary>
        /// Used by ExportData to show and hide exporting overlays; every use goes through ?. so a
        /// missing view just skips those calls.
        /// </summary>
        public IntercommoditySpreadView View { get; set; }

        /// <summary>
        /// Prefixed to every log line by WriteLog so output from several instances can be told
        /// apart.
        /// </summary>
        public int UniKey { get; set; }

        /// <summary>
        /// Set by UpdateChartFormula when the formula card opens; OnFormulaConfirmCommand and
        /// OnCloseFormulaCardCommand use it to decide whether an existing pane is being edited or a
        /// new pane must be created.
        /// </summary>
        public string SelectedChartPaneName { get; set; }

        /// <summary>
        /// Chooses between volatility lines (Iv) and price lines (Underlying): it drives the
        /// subscription type, tree layout, axis decimals, spread-symbol header, registered
        /// callbacks and which quote fields become point values.
        /// </summary>
        public Mode Mode { get; set; }

        /// <summary>
        /// Gate read by ProcessOnNeedMoreData: held false while lines are being created or rebuilt
        /// so queued history requests wait rather than being dropped for lack of subscription info.
        /// </summary>
        private bool isReadyToAddData;
        /// <summary>
        /// Reset to false at the end of a successful Initial.
        /// </summary>
        public bool IsClearing { get; set; }
        /// <summary>
        /// Number used as the name of the next pane to create. After InitialHelper it is 1, so the
        /// first confirmed formula gets pane "1", the next "2", and so on.
        /// </summary>
        private int ChartCount;

        /// <summary>
        /// Snapshot of the formula card contents taken by UpdateChartFormula, restored into the
        /// pane by OnCloseFormulaCardCommand when the card is closed without confirming.
        /// </summary>
        private List<FormulaItem> formulaItemsBackup;

        /// <summary>
        /// e.g. TIME.TAIEX, TIME.DJI, UDN1 ...
        /// </summary>
        public string VarietyNames { get; set; } = "";

        /// <summary>
        /// e.g. TIME, TIME_NIGHT ...
        /// </summary>
        public string ClassTypeInfoCodes { get; set; } = "";

        /// <summary>
        /// e.g. EXC_TFX, EXC_TME ...
        /// </summary>
        public string ExchangeCodes { get; set; } = "";

        /// <summary>
        /// e.g. FUTURE, STATISTICS ...
        /// </summary>
        public string SymbolTypes { get; set; } = "";

        /// <summary>
        /// 實際使用的ClassTypeInfo
        /// </summary>
        public List<ClassTypeInfo> ClassTypeInfoList { get; set; }

        /// <summary>
        /// Flat list of every leaf tree item, rebuilt by CreateTreeMenu;
        /// InitialByUsingSettingHelper looks operands up here by Value to recover their display
        /// Content.
        /// </summary>
        private List<TreeMenuItem> symbolTreeMneuItems;
        /// <summary>
        /// Pane name to ChartManager, which holds each pane's lines, subscription info, formulas
        /// and percentage flag. Concurrent because UI handlers, background tasks and quote
        /// callbacks all read it.
        /// </summary>
        private readonly ConcurrentDictionary<string, ChartManager> chartNameToManagerDict;

        /// <summary>
        /// 記錄symbol對應到的圖表名稱
        /// </summary>
        public ConcurrentDictionary<string, string> SymbolToChartNameDict { get; set; }

        /// <summary>
        /// Cache for GetClassTypeInfoOfSymbol keyed by the fourth dot-separated segment of a
        /// symbol, filled on each successful lookup so repeated lookups skip the scans.
        /// </summary>
        private readonly ConcurrentDictionary<string, ClassTypeInfo> classTypeInfoByCodeDict = new ConcurrentDictionary<string, ClassTypeInfo>();
        /// <summary>
        /// History requests pushed by AddNewHistoryQuery and consumed one at a time by
        /// ProcessOnNeedMoreData.
        /// </summary>
        private readonly ConcurrentQueue<SubChartLineInfo> needToSubChartLineInfoQueue;

        // Key:線名, Value:該線的树狀菜單(引用)
        private readonly Dictionary<string, ObservableCollection<TreeMenuItem>> lineNameToTreeDict;

        // Value:月份
        private readonly Dictionary<string, string> _monthBySymbol = new Dictionary<string, string>();
        /// <summary>
        /// Symbols currently holding a live quote subscription. SubRealTimeData and
        /// UnsubRealTimeData use it to avoid double subscribing or unsubscribing, and OnQuoteData
        /// drops events for symbols not in it.
        /// </summary>
        private System.Collections.Generic.HashSet<string> _subscribedQuoteSymbols = new System.Collections.Generic.HashSet<string>();
        /// <summary>
        /// Same bookkeeping as the quote set but for Greeks subscriptions; OnGreeksData filters on
        /// it.
        /// </summary>
        private System.Collections.Generic.HashSet<string> _subscribedGreeksSymbols = new System.Collections.Generic.HashSet<string>();

        /// <summary>
        /// Data需要推送的BlockingCollection
        /// </summary>
        private BlockingCollection<QuoteData> _quoteQueue;

        /// <summary>
        /// Greeks需要推送的BlockingCollection
        /// </summary>
        private BlockingCollection<GreeksData> _greeksQueue;

        /// <summary>
        /// 線程是否要消耗
        /// </summary>
        private CancellationTokenSource _quoteCancellationTokenSource;

        /// <summary>
        /// 線程是否要消耗
        /// </summary>
        private CancellationTokenSource _greeksCancellationTokenSource;

        /// <summary>
        /// Token source for the need-more-data loop. The constructor starts the loop with this
        /// source; Initial replaces it and starts a new loop only after Dispose has cancelled it.
        /// </summary>
        private CancellationTokenSource _needMoreDataCancellationTokenSource = new CancellationTokenSource();

        private TimelineChartController _chartController;

        /// <summary>
        /// 价差系统需要的配置
        /// </summary>
        private readonly IQuoteService quoteService = IntercommoditySpreadModule.QuoteService;

        /// <summary>
        /// Used in EditSpread to register each spread definition before a spread line subscribes to
        /// its symbol.
        /// </summary>
        private readonly IGreeksService greeksService = IntercommoditySpreadModule.GreekServices;

        /// <summary>
        /// A formula holds at most two operands, so every spread is "A op B". The tree click
        /// handler and operator handler both stop adding items once this count is reached.
        /// </summary>
        private readonly int MaxFormulaSymbolCount = 2;
        /// <summary>
        /// Pane "0" holds the plain instrument lines; every other pane holds a spread line built
        /// from a formula.
        /// </summary>
        public readonly string FirstChartPaneName = "0";

        /// <summary>
        /// Chart controller bound by the view; SetProperty raises change notification when it is
        /// replaced.
        /// </summary>
        public TimelineChartController ChartController
        {
            get => _chartController;
            set => SetProperty(ref _chartController, value);
        }

        private ObservableCollection<SelectionMenuInfo> _selectionMenuInfos;

        public ObservableCollection<SelectionMenuInfo> SelectionMenuInfos
        {
            get => _selectionMenuInfos;
            set => SetProperty(ref _selectionMenuInfos, value);
        }

        private ObservableCollection<TreeMenuItem> _treeMenuItems;

        public ObservableCollection<TreeMenuItem> TreeMenuItems
        {
            get => _treeMenuItems;
            set => SetProperty(ref _treeMenuItems, value);

        }

        private ObservableCollection<FormulaItem> _formulaItems;

        public ObservableCollection<FormulaItem> FormulaItems
        {
            get => _formulaItems;
            set => SetProperty(ref _formulaItems, value);
        }

        /// <summary>
        /// Backing value for the number of rows in the month selection popup; starts at 0 but any
        /// set goes through the clamp below.
        /// </summary>
        private int _selectionMenuRow = 0;
        /// <summary>
        /// 月份窗格有幾列
        /// </summary>
        public int SelectionMenuRow
        {
            get => _selectionMenuRow;
            // Clamped to at least 1 so the popup always has a row; for example an empty month list
            // gives Ceiling(0 / 5) = 0, stored as 1.
            set
            {
                if (value < 1)
                {
                    value = 1;
                }
                SetProperty(ref _selectionMenuRow, value);
            }
        }

        private int _colorIndex;

        public int ColorIndex
        {
            get => _colorIndex;
            // Wraps modulo the palette length so it can be used as an index directly. With an
            // eight-colour palette, ColorIndex++ at 7 indexes colour 7, then sets 8, which is
            // stored as 0.
            set => SetProperty(ref _colorIndex, value % GlobalDefine.DEFAULT_COLORS.Length);
        }

        private bool _isShowMonthMenu;

        public bool IsShowMonthMenu
        {
            get => _isShowMonthMenu;
            set
            {
                // Skips the set when unchanged so no redundant change notification is raised.
                if (_isShowMonthMenu == value)
                {
                    return;
                }

                SetProperty(ref _isShowMonthMenu, value);
            }
        }

        private string _formulaSettingAlertMessage = "";

        public string FormulaSettingAlertMessage
        {
            get => _formulaSettingAlertMessage;
            set
            {
                // Same early-out on an unchanged message as the month menu flag above.
                if (_formulaSettingAlertMessage == value)
                {
                    return;
                }

                SetProperty(ref _formulaSettingAlertMessage, value);
            }
        }

        private bool _isShowFormulaSettingCard;

        public bool IsShowFormulaSettingCard
        {
            get => _isShowFormulaSettingCard;
            set => SetProperty(ref _isShowFormulaSettingCard, value);
        }

        /// <summary>
        /// Mirrors the percentage option of the pane being edited while the card is open; when true
        /// the spread symbol gets a trailing "%" and the formula a leading "%".
        /// </summary>
        private bool _calculateAfterPercentage;

        public bool CalculateAfterPercentage
        {
            get => _calculateAfterPercentage;
            set => SetProperty(ref _calculateAfterPercentage, value);
        }

        /// <summary>
        /// RefreshData returns at once while this is false; a background task inside RefreshData
        /// sets it back to true one second after each refresh.
        /// </summary>
        public bool IsRefreshButtonReady { get; set; } = true;

        private bool _isLockScreen;
        /// <summary>
        /// Set to true by the constructor. RefreshData does nothing while it is true, and the
        /// deferred time-window restores in RefreshData and InitializeChartControllerBySetting spin
        /// until it becomes false.
        /// </summary>
        public bool IsLockScreen
        {
            get => _isLockScreen;
            set
            {
                if (_isLockScreen == value)
                {
                    return;
                }
                SetProperty(ref _isLockScreen, value);
            }
        }

        private bool _isBackgroundExporting;
        /// <summary>
        /// Flag for the background-export state; the setter just forwards to SetProperty.
        /// </summary>
        public bool IsBackgroundExporting
        {
            get => _isBackgroundExporting;
            set
            {
                SetProperty(ref _isBackgroundExporting, value);
            }
        }

        private string _exportingMessage;

        /// <summary>
        /// Status text shown during export; ExportData switches it from the fetching message to the
        /// exporting message.
        /// </summary>
        public string ExportingMessage
        {
            get => _exportingMessage;
            set => SetProperty(ref _exportingMessage, value);
        }

        #region ICommand宣告
        /// <summary>
        ///  月份菜單中, 點擊月份按鈕後要做事的Command
        /// </summary>
        public ICommand MonthChangedCommand { get; set; }

        /// <summary>
        /// 左側列表中, 點擊時要做事的Command
        /// </summary>
        public ICommand TreeMenuItemClickCommand { get; set; }

        /// <summary>
        /// 公式設置中項目，點擊時要做事的Command
        /// </summary>
        public ICommand FormulaItemClickCommand { get; set; }
        /// <summary>
        /// 運算符號按下時要做事的Command
        /// </summary>
        public ICommand OperatorClickCommand { get; set; }

        /// <summary>
        /// 確認公式時要做的事的Command
        /// </summary>
        public ICommand FormulaConfirmCommand { get; set; }

        /// <summary>
        /// Bound to the formula card's close button; runs OnCloseFormulaCardCommand.
        /// </summary>
        public ICommand CloseFormulaCardCommand { get; set; }

        /// <summary>
        /// Bound to the refresh button; runs RefreshData through OnRefreshCommand.
        /// </summary>
        public ICommand RefreshCommand { get; set; }

        /// <summary>
        /// Bound to the export button; opens a save dialog and then runs ExportData.
        /// </summary>
        public ICommand ExportDataCommand { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the controller, collections and commands and immediately starts the
        /// need-more-data loop. That loop idles because isReadyToAddData starts false and the queue
        /// is empty until lines exist.
        /// </summary>
        public IntercommoditySpreadViewModel()
        {
            _chartController = new TimelineChartController();
            // The screen starts locked, so refresh and time-window restores wait until the view
            // unlocks it.
            IsLockScreen = true;
            ClassTypeInfoList = new List<ClassTypeInfo>();

            chartNameToManagerDict = new ConcurrentDictionary<string, ChartManager>();
            SymbolToChartNameDict = new ConcurrentDictionary<string, string>();
            needToSubChartLineInfoQueue = new ConcurrentQueue<SubChartLineInfo>();

            TreeMenuItems = new ObservableCollection<TreeMenuItem>();
            FormulaItems = new ObservableCollection<FormulaItem>();
            formulaItemsBackup = new List<FormulaItem>();
            SelectionMenuInfos = new ObservableCollection<SelectionMenuInfo>();
            lineNameToTreeDict = new Dictionary<string, ObservableCollection<TreeMenuItem>>();

            // Each RelayCommand forwards the bound command parameter, typed as shown, to its
            // handler.
            TreeMenuItemClickCommand = new RelayCommand<TreeMenuItem>(OnTreeMenuItemClickCommand);
            MonthChangedCommand = new RelayCommand<SelectionMenuInfo>(OnMonthChangedCommand);
            FormulaItemClickCommand = new RelayCommand<FormulaItem>(OnFormulaItemClickCommand);
            OperatorClickCommand = new RelayCommand<object>(OnOperatorClickCommand);
            FormulaConfirmCommand = new RelayCommand(OnFormulaConfirmCommand);
            CloseFormulaCardCommand = new RelayCommand(OnCloseFormulaCardCommand);
            RefreshCommand = new RelayCommand(OnRefreshCommand);
            ExportDataCommand = new RelayCommand(OnExportDataCommand);
            // LongRunning asks for a dedicated thread because this loop spins for the life of the
            // instance instead of finishing quickly.
            Task.Factory.StartNew(ProcessOnNeedMoreData, TaskCreationOptions.LongRunning);
        }
        #endregion

        #region Greeks相關方法
        /// <summary>
        /// Creates fresh quote and Greeks queues and token sources and starts one consumer task for
        /// each. It must run before RegisterCallBack, because OnQuoteData and OnGreeksData add
        /// straight into these queues.
        /// </summary>
        private void StartDataTask()
        {
            // Quote相關
            // 初始化BlockingCollection和CancellationTokenSource
            WriteLog();
            _quoteQueue = new BlockingCollection<QuoteData>();
            _quoteCancellationTokenSource = new CancellationTokenSource();

            // 啟動背景Task來處理BlockingCollection中的項目
            Task.Run(() => ProcessQuotes(_quoteCancellationTokenSource.Token));

            // Greeks相關
            _greeksQueue = new BlockingCollection<GreeksData>();
            _greeksCancellationTokenSource = new CancellationTokenSource();
            // Greeks consumer, started the same way as the quote consumer and stopped by the same
            // cancel-then-CompleteAdding sequence in Dispose.
            Task.Run(() => ProcessGreeks(_greeksCancellationTokenSource.Token));
        }

        #endregion

        #region 圖表與匯出相關方法

        /// <summary>
        /// 价差系统初始化
        /// </summary>
        /// <param name="classTypeInfoList"></param>
        /// <param name="mode"></param>
        /// <param name="unikey"></param>
        /// <param name="setting"></param>
        public void Initial(List<ClassTypeInfo> classTypeInfoList, Mode mode, int unikey, string setting = "")
        {
            // Order matters here: queues exist before callbacks are hooked, the tree is built
            // before saved settings are read (they look up symbolTreeMneuItems), and the chart
            // must report initialized before any pane is added.
            try
            {

                UniKey = unikey;
                Mode = mode;
                WriteLog($"mode is {Mode}");
                ClassTypeInfoList = classTypeInfoList;
                // Comma-joined summaries for display and logging; for two class types with codes X
                // and Y this gives "X,Y", while VarietyNames joins names with ", ".
                ClassTypeInfoCodes = string.Join(",", classTypeInfoList.Select(i => i.Code));
                VarietyNames = string.Join(", ", classTypeInfoList.Select(i => i.Name));
                ExchangeCodes = string.Join(",", classTypeInfoList.Select(i => i.ExchangeInfo.Code));
                SymbolTypes = string.Join(",", classTypeInfoList.Select(i => i.SymbolType));

                // Each Initial starts new consumer tasks on new queues.
                StartDataTask();
                // After Dispose the old loop has exited on its cancelled token, so a
                // re-initialised instance needs a new source and a new loop. On a first Initial
                // the constructor's loop is still running and nothing is started.
                if (_needMoreDataCancellationTokenSource.IsCancellationRequested)
                {
                    _needMoreDataCancellationTokenSource = new CancellationTokenSource();
                    Task.Factory.StartNew(ProcessOnNeedMoreData, TaskCreationOptions.LongRunning);
                }

                // Hooks the history and real-time events; the set of events depends on Mode, so
                // Mode must be assigned first, as above.
                RegisterCallBack();

                CreateTreeMenu(classTypeInfoList);

                // 確保圖表初始化完成
                SpinWait.SpinUntil(() => _chartController.IsChartInitialized);

                // Uses the underlying of the first symbol of the first class type to seed the
                // controller; an empty list or empty symbol set throws here and is logged by the
                // catch below.
                var symbol = Util.GetUnderlying(classTypeInfoList[0].SymbolInfoHashSet.First().Symbol);
                InitializeChartController(symbol);

                // Without a saved setting the default layout is built; with one, panes, lines and
                // then the controller's display state are restored from the JSON.
                if (string.IsNullOrEmpty(setting))
                {
                    InitialHelper(classTypeInfoList);
                }
                else
                {
                    InitialByUsingSettingHelper(classTypeInfoList, setting);
                    InitializeChartControllerBySetting(setting);
                }

                WriteLog($"success. VarietyNames: {VarietyNames}, Setting: {setting}");
                IsClearing = false;
            }
            catch (Exception ex)
            {
                // Any failure is logged with the exception text; the method does not rethrow, so a
                // partial initialisation can remain.
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Builds the default layout: pane named by ChartCount (0 on a fresh instance), palette
        /// restarted at 0, one default line for each class type that has one, then ChartCount
        /// becomes 1.
        /// </summary>
        private void InitialHelper(List<ClassTypeInfo> classTypeInfoList)
        {
            ColorIndex = 0;
            CreateChart(ChartCount.ToString());
            CreateDefaultLines(classTypeInfoList);
            ChartCount += 1;
        }

        /// <summary>
        /// Rebuilds panes from a setting shaped like GetSetting's output: ChartLineStatus is an
        /// array with one entry for each pane in order, each an array of objects with Symbol,
        /// LineName, IsVisible and Color, and ColorIndex sits beside it.
        /// </summary>
        private void InitialByUsingSettingHelper(List<ClassTypeInfo> classTypeInfoList, string setting)
        {
            // The setting is parsed twice, here and for ColorIndex; a missing key or malformed
            // JSON throws to Initial's catch.
            var chartLineStatusJA = JArray.Parse(JObject.Parse(setting)["ChartLineStatus"].ToString());

            // Holds back queued history requests until every line below exists and has its
            // subscription info.
            isReadyToAddData = false;
            // Restored so lines added later continue the palette where the saved session stopped.
            ColorIndex = (int)JObject.Parse(setting)["ColorIndex"];
            // Panes are renumbered from 0 in array order, so saved pane names are not kept; saved
            // panes "0", "2", "3" come back as "0", "1", "2".
            ChartCount = 0;
            foreach (var subCharLineStatusJA in chartLineStatusJA)
            {
                var chartName = ChartCount.ToString();
                // Only pane 0 in Iv mode subscribes volatility; spread panes use K data even in Iv
                // mode.
                var subscriptionType = (ChartCount == 0 && Mode == Mode.Iv) ? SubscriptionType.Iv : SubscriptionType.K;
                // Pane 0 is created up front; spread panes are created further down only after
                // their formula validates, so an invalid saved spread leaves no empty pane.
                if (chartName == FirstChartPaneName)
                {
                    CreateChart(chartName);
                }

                foreach (var lineStatusJO in subCharLineStatusJA)
                {
                    var symbol = lineStatusJO["Symbol"].Value<string>();
                    var lineName = lineStatusJO["LineName"].Value<string>();
                    var isVisible = lineStatusJO["IsVisible"].Value<bool>();

                    // The colour string is the text GetSetting wrote from Color.ToString.
                    var colorString = lineStatusJO["Color"].Value<string>();
                    var color = GlobalFunctions.ConvertStringToColor(colorString);

                    var lineFormulaItems = new ObservableCollection<FormulaItem>();
                    SpreadSetting spreadSetting = null;
                    var isCalculateAfterPercentage = false;
                    // Pane 0 lines are plain instruments, checked for their class type and expiry.
                    if (chartName == FirstChartPaneName)
                    {
                        // 商品已過期時改用該類型的預設線
                        var classTypeInfo = GetClassTypeInfoOfSymbol(symbol, classTypeInfoList);
                        // A symbol whose class type cannot be resolved is dropped from the
                        // restored layout.
                        if (classTypeInfo == null)
                        {
                            continue;
                        }

                        // An expired contract month is swapped for that class type's default line
                        // (name and symbol), forced visible; if no default exists the line is
                        // dropped.
                        if (CheckSymbolExpired(symbol, classTypeInfo.MonthList))
                        {
                            var defaultLineInfo = GetDefaultLineInfo(classTypeInfo);
                            if (defaultLineInfo == null)
                            {
                                continue;
                            }

                            isVisible = true;
                            lineName = defaultLineInfo.Item1;
                            symbol = defaultLineInfo.Item2;
                        }
                    }
                    else
                    {
                        // Spread panes store the composed spread symbol; splitting on the header
                        // separators keeps the formula text after the first one, for example
                        // "H.SPREAD.P-Q%" yields "P-Q%".
                        var splitWord = new string[] { ".GREEKS.", ".SPREAD." };
                        var spreadSymbol = symbol.Split(splitWord, StringSplitOptions.RemoveEmptyEntries)[1];
                        var dealSymbols = new List<string>();
                        // Collects operator characters in order; for "P-Q%" this gives ["-"].
                        foreach (var dealSymbol in spreadSymbol)
                        {
                            switch (dealSymbol)
                            {
                                case '+':
                                case '-':
                                case '*':
                                case '/':
                                    dealSymbols.Add(dealSymbol.ToString());
                                    break;
                                default:
                                    break;
                            }
                        }

                        // Splitting the same text on the operators yields the operand symbols in
                        // order, for "P-Q%" giving ["P", "Q%"].
                        splitWord = new string[] { "+", "-", "*", "/" };
                        var symbolList = spreadSymbol.Split(splitWord, StringSplitOptions.RemoveEmptyEntries);
                        var canBeInitialByGivenSetting = true;
                        for (int i = 0; i < symbolList.Length; i++)
                        {
                            // A trailing "%" marks percentage mode and is stripped before lookup;
                            // GetSpreadSymbol appends it after the last operand, so "Q%" becomes
                            // "Q" with the flag set.
                            if (symbolList[i].EndsWith("%"))
                            {
                                isCalculateAfterPercentage = true;
                                symbolList[i] = symbolList[i].Remove(symbolList[i].Length - 1);
                            }

                            // If any operand is unknown or expired the whole spread pane is
                            // skipped.
                            var classTypeInfo = GetClassTypeInfoOfSymbol(symbolList[i], classTypeInfoList);
                            if (classTypeInfo == null || CheckSymbolExpired(symbolList[i], classTypeInfo.MonthList))
                            {
                                canBeInitialByGivenSetting = false;
                                break;
                            }

                            // Each operand must match a tree leaf by Value; the leaf supplies the
                            // display Content used in the rebuilt formula card.
                            var item = symbolTreeMneuItems.FirstOrDefault(menuItem => menuItem.Value == symbolList[i]);
                            if (item == null)
                            {
                                canBeInitialByGivenSetting = false;
                                break;
                            }

                            lineFormulaItems.Add(new FormulaItem
                            {
                                Content = item.Content,
                                Value = item.Value,
                                Type = FormulaItemType.Operand
                            });

                            // Interleaves operator i after operand i, so operands [P, Q] and
                            // operators ["-"] become P, -, Q, matching how the card builds
                            // formulas.
                            if (i < dealSymbols.Count)
                            {
                                lineFormulaItems.Add(new FormulaItem
                                {
                                    Content = dealSymbols[i],
                                    Value = dealSymbols[i],
                                    Type = FormulaItemType.Operator
                                });
                            }
                        }

                        // Skipped spreads still advance ChartCount at the end of the outer loop,
                        // so the next restored pane gets the following number.
                        if (!canBeInitialByGivenSetting)
                        {
                            continue;
                        }

                        // Re-registers the spread with the Greeks service and gets back the
                        // formula string stored on the line.
                        var spreadInfo = GetFormulaItemsSpreadInfo(lineFormulaItems, isCalculateAfterPercentage);
                        spreadSetting = EditSpread(spreadInfo);
                        // The spread pane is created only now, named after the current ChartCount.
                        CreateChart(chartName);
                    }

                    // Applies the restored formula items and percentage flag to the pane, then
                    // creates the line with its saved name, symbol and colour.
                    if (chartNameToManagerDict.TryGetValue(chartName, out var chartManager))
                    {
                        chartManager.CalculateAfterPercentage = isCalculateAfterPercentage;
                        chartManager.FormulaItems = lineFormulaItems;
                        CreateLine(chartName, lineName, symbol, color, subscriptionType);
                        // Passing false skips the chart's more-data check while lines are still
                        // being rebuilt.
                        SetLineVisible(chartName, lineName, isVisible, false);
                        if (spreadSetting != null)
                        {
                            // Only spread lines have a formula; pane 0 lines leave spreadSetting
                            // null.
                            chartManager.SetFormula(lineName, spreadSetting.Formula);
                        }
                    }
                }

                // Advances once for each saved pane entry, whether or not any of its lines were
                // restored.
                ChartCount += 1;
            }
            // Lines now exist, so ProcessOnNeedMoreData may start issuing queued history requests.
            isReadyToAddData = true;
        }

        /// <summary>
        /// Configures the controller on the UI thread: injects the quote service, sets the
        /// underlying and fixes which pane buttons are shown.
        /// </summary>
        private void InitializeChartController(string symbol)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var defaultChartPaneIntervalIndex = "0";
                _chartController.InjectQuoteService(quoteService);
                _chartController.SetSymbol(Util.GetUnderlying(symbol));
                // The index is the literal "0", so this evaluates to false and the seconds
                // interval is hidden.
                _chartController.IsShowSecInterval = defaultChartPaneIntervalIndex == "1";
                _chartController.IsShowAddNewLineButton = false;
                _chartController.IsShowDeleteLineButton = false;
                _chartController.IsShowEditLineButton = true;
                _chartController.IsShowDeleteChartButton = false;
                // No pane here handles the switch button.
                _chartController.IsShowSwitchButton = false;
                _chartController.IsShowTitle = false;
            });
        }

        /// <summary>
        /// Restores interval, chart mode and crosshair line flags from the setting, then the saved
        /// time window once the screen unlocks.
        /// </summary>
        private void InitializeChartControllerBySetting(string setting)
        {
            if (string.IsNullOrEmpty(setting))
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    var settingJO = JObject.Parse(setting);

                    // Enum.Parse throws on an unknown name, caught and logged below without
                    // applying the rest.
                    var intervalType = (IntervalType)Enum.Parse(typeof(IntervalType), settingJO["IntervalType"].ToString());
                    var mode = (ChartMode)Enum.Parse(typeof(ChartMode), settingJO["Mode"].ToString());
                    _chartController.SetDisplayInterval(settingJO["Interval"].Value<int>(), intervalType);
                    _chartController.SetMode(mode);
                    _chartController.ChartCrossLineVisible = settingJO["ChartCrossLineVisible"].Value<bool>();
                    _chartController.ChartHorizontalLineVisible = settingJO["ChartHorizontalLineVisible"].Value<bool>();
                    _chartController.ChartVerticalLineVisible = settingJO["ChartVerticalLineVisible"].Value<bool>();
                    var timeAmount = settingJO["TimeAmount"].Value<int>();
                    var fixedDays = settingJO["FixedDays"].Value<int>();
                    // Jumps to the newest data and asks the chart to request any history it still
                    // needs for the restored window.
                    GoToLastPoint();
                    _chartController.CheckNeedMoreData();

                    // Runs off the UI thread so waiting for unlock does not block it. TimeAmount
                    // wins over FixedDays; when both are 0 neither is applied.
                    Task.Run(() =>
                    {
                        SpinWait.SpinUntil(() => !IsLockScreen);
                        if (timeAmount != 0)
                        {
                            _chartController.SetTimeAmount(timeAmount);
                        }
                        else if (fixedDays != 0)
                        {
                            _chartController.SetFixedDays(fixedDays);
                        }
                    });
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            });
        }

        /// <summary>
        /// Returns (line name, symbol) for a class type's default line, or null when it has no
        /// mixed symbols.
        /// </summary>
        private Tuple<string, string> GetDefaultLineInfo(ClassTypeInfo classTypeInfo)
        {
            var mixSymbolList = Utility.GetMixSymbolList(classTypeInfo);
            if (mixSymbolList.Count == 0)
            {
                return null;
            }

            string symbol;
            string line;
            // Futures class types use the underlying future of their first symbol for both name
            // and symbol.
            if (classTypeInfo.SymbolInfoHashSet.FirstOrDefault() is FutureSymbolInfo futureSymbolInfo)
            {
                symbol = GetUnderlying_F(futureSymbolInfo.Symbol);
                line = GetSymbolName(symbol);
            }
            else
            {
                // Other types prefer the entry whose Month equals the class type's HOT value, else
                // the first entry.
                var mixSymbol = mixSymbolList.FirstOrDefault(i => i.Month == classTypeInfo.HOT) ?? mixSymbolList[0];
                // In Iv mode the line subscribes the option symbol itself, otherwise its
                // underlying future; the name comes from the underlying future in both cases.
                symbol = Mode == Mode.Iv ? mixSymbol.Symbol : mixSymbol.UnderlyingF;
                line = GetSymbolName(mixSymbol.UnderlyingF);
            }

            return Tuple.Create(line, symbol);
        }

        /// <summary>
        /// Adds one line to pane 0 for each class type that yields a default, with consecutive
        /// palette colours, while the history gate is closed.
        /// </summary>
        private void CreateDefaultLines(List<ClassTypeInfo> classTypeInfoList)
        {
            WriteLog();
            isReadyToAddData = false;
            foreach (var classTypeInfo in classTypeInfoList)
            {
                var lineInfo = GetDefaultLineInfo(classTypeInfo);
                if (lineInfo == null)
                {
                    continue;
                }

                var lineName = lineInfo.Item1;
                var symbol = lineInfo.Item2;
                switch (Mode)
                {
                    case Mode.Iv:
                        // ColorIndex++ uses the current colour and then advances through the
                        // wrapping setter.
                        CreateLine(FirstChartPaneName, lineName, symbol, GlobalDefine.DEFAULT_COLORS[ColorIndex++], SubscriptionType.Iv);
                        break;
                    case Mode.Underlying:
                        CreateLine(FirstChartPaneName, lineName, symbol, GlobalDefine.DEFAULT_COLORS[ColorIndex++], SubscriptionType.K);
                        break;
                    default:
                        break;
                }

                // Made visible without the more-data check; GoToLastPoint below scrolls once all
                // lines are in.
                SetLineVisible(FirstChartPaneName, lineName, true, false);
            }

            isReadyToAddData = true;
            GoToLastPoint();
        }

        /// <summary>
        /// Rebuilds the flat leaf list and appends one collapsed header for each class type; each
        /// header is built on the UI thread because TreeMenuItems is bound.
        /// </summary>
        private void CreateTreeMenu(List<ClassTypeInfo> classTypeInfoList)
        {
            WriteLog();
            symbolTreeMneuItems = new List<TreeMenuItem>();
            foreach (var classTypeInfo in classTypeInfoList)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (Mode == Mode.Iv)
                    {
                        CreateUnderlying_FTreeMenuHelper(classTypeInfo);
                    }
                    else
                    {
                        CreateUnderlyingTreeMenuHelper(classTypeInfo);
                    }
                });
            }
        }

        /// <summary>
        /// Builds the Underlying-mode tree: each mixed symbol can contribute two leaves, its
        /// normalized underlying and its underlying future, de-duplicated by Value.
        /// </summary>
        private void CreateUnderlyingTreeMenuHelper(ClassTypeInfo classTypeInfo)
        {
            try
            {
                var childItemList = new ObservableCollection<TreeMenuItem>();
                var parent = new TreeMenuItem()
                {
                    IsHeader = true,
                    IsUnfold = false,
                    Content = classTypeInfo.Name
                };

                var mixSymbolList = Utility.GetMixSymbolList(classTypeInfo);
                foreach (var mixSymbol in mixSymbolList)
                {
                    var month = GlobalFunctions.ConvertMonthDisplay(mixSymbol.Month);
                    var underlying = Util.GetUnderlying(mixSymbol.UnderlyingF);
                    // An underlying containing ".F." keeps its first four dot-separated segments
                    // and gets ".000000" appended, for example "P.F.Q.R.S" becomes
                    // "P.F.Q.R.000000"; fewer than four segments throws and is logged.
                    if (underlying.Contains(".F."))
                    {
                        var parts = underlying.Split('.');
                        underlying = parts[0] + "." + parts[1] + "." + parts[2] + "." + parts[3] + ".000000";
                    }

                    // Empty underlyings and values already added under this header are skipped.
                    if (!string.IsNullOrEmpty(underlying) && !childItemList.Any(c => c.Value == underlying))
                    {
                        var child = new TreeMenuItem()
                        {
                            IsHeader = false,
                            Content = GetSymbolName(underlying),
                            Parent = parent,
                            Value = underlying
                        };

                        childItemList.Add(child);
                        symbolTreeMneuItems.Add(child);
                    }

                    // The underlying future is added once even when several months share it.
                    if (!childItemList.Any(c => c.Value == mixSymbol.UnderlyingF))
                    {
                        var child = new TreeMenuItem()
                        {
                            IsHeader = false,
                            Content = GetSymbolName(mixSymbol.UnderlyingF),
                            Parent = parent,
                            Value = mixSymbol.UnderlyingF
                        };
                        childItemList.Add(child);
                        symbolTreeMneuItems.Add(child);
                    }

                    // Remembers the month for each underlying future; a later entry with the same
                    // symbol overwrites the earlier one.
                    _monthBySymbol[mixSymbol.UnderlyingF] = mixSymbol.Month;
                }

                // Maps every leaf name to this header's whole child list, which UpdateLineMonth
                // shows as the choices for that line. If two headers share a leaf name, the header
                // built last wins.
                foreach (var childItem in childItemList)
                {
                    if (!lineNameToTreeDict.ContainsKey(childItem.Content))
                    {
                        lineNameToTreeDict.Add(childItem.Content, new ObservableCollection<TreeMenuItem>());
                    }

                    lineNameToTreeDict[childItem.Content] = childItemList;
                }

                // Children are kept on the header and only inserted into TreeMenuItems when the
                // header is unfolded.
                parent.ChildList = childItemList;
                TreeMenuItems.Add(parent);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Builds the Iv-mode tree: leaves are option symbols, de-duplicated by Value, named after
        /// their underlying future.
        /// </summary>
        private void CreateUnderlying_FTreeMenuHelper(ClassTypeInfo classTypeInfo)
        {
            try
            {
                var childItemList = new ObservableCollection<TreeMenuItem>();
                var parent = new TreeMenuItem()
                {
                    IsHeader = true,
                    IsUnfold = false,
                    Content = classTypeInfo.Name
                };

                var mixSymbolList = Utility.GetMixSymbolList(classTypeInfo);
                foreach (var mixSymbol in mixSymbolList)
                {
                    _ = GlobalFunctions.ConvertMonthDisplay(mixSymbol.Month);
                    if (!childItemList.Any(c => c.Value == mixSymbol.Symbol))
                    {
                        // A Month longer than six characters adds its remaining characters to the
                        // name, so an eight-character month appends its last two to tell series
                        // apart.
                        string name = GetSymbolName(mixSymbol.UnderlyingF);
                        if (mixSymbol.Month.Length > 6)
                        {
                            name += mixSymbol.Month.Substring(6);
                        }
                        var child = new TreeMenuItem()
                        {
                            IsHeader = false,
                            Content = name,
                            Parent = parent,
                            Value = mixSymbol.Symbol
                        };

                        childItemList.Add(child);
                        symbolTreeMneuItems.Add(child);
                    }
                    // Month recorded against the option symbol for UpdateLineMonth.
                    _monthBySymbol[mixSymbol.Symbol] = mixSymbol.Month;
                }

                foreach (var childItem in childItemList)
                {
                    if (!lineNameToTreeDict.ContainsKey(childItem.Content))
                    {
                        lineNameToTreeDict.Add(childItem.Content, new ObservableCollection<TreeMenuItem>());
                    }

                    lineNameToTreeDict[childItem.Content] = childItemList;
                }

                parent.ChildList = childItemList;
                TreeMenuItems.Add(parent);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 取得圖表設定
        /// </summary>
        /// <returns>圖表設定，如果有錯誤則返回null</returns>
        public JObject GetSetting()
        {
            // Produces the JSON that InitialByUsingSettingHelper and
            // InitializeChartControllerBySetting read back: per-pane line arrays ordered by pane
            // name, plus controller state.
            try
            {
                var jo = new JObject();

                var chartArray = new JArray();

                foreach (var subChartPair in chartNameToManagerDict.OrderBy(i => i.Key))
                {
                    var chartName = subChartPair.Key;
                    var chartManager = subChartPair.Value;
                    var lineInfoArray = new JArray();

                    // Iterates a clone so concurrent line changes do not break the loop.
                    foreach (var lineName in chartManager.GetLineNameListClone())
                    {
                        // Lines without subscription info are left out of the saved setting.
                        if (!chartManager.TryGetSubscriptionInfo(lineName, out var subscriptionInfo))
                        {
                            continue;
                        }

                        var lineInfoJO = new JObject();
                        lineInfoJO["LineName"] = lineName;
                        lineInfoJO["IsVisible"] = GetLineVisible(chartName, lineName);
                        lineInfoJO["Symbol"] = subscriptionInfo.Symbol;
                        // Color.ToString gives the "#AARRGGBB" text that ConvertStringToColor
                        // turns back into a colour on restore.
                        lineInfoJO["Color"] = GetLineColor(chartName, lineName).ToString();
                        lineInfoArray.Add(lineInfoJO);
                    }

                    chartArray.Add(lineInfoArray);
                }

                jo["ChartLineStatus"] = chartArray;
                jo["ColorIndex"] = ColorIndex;
                // Interval and TimeAmount are stored as strings and the line flags and FixedDays
                // as native JSON values; the restore code reads them with Value<int> and
                // Value<bool>.
                jo["Interval"] = _chartController.Interval.ToString();
                jo["IntervalType"] = _chartController.IntervalType.ToString();
                jo["Mode"] = _chartController.Mode.ToString();
                jo["TimeAmount"] = _chartController.CurrentTimeAmount.ToString();
                jo["ChartHorizontalLineVisible"] = _chartController.ChartHorizontalLineVisible;
                jo["ChartVerticalLineVisible"] = _chartController.ChartVerticalLineVisible;
                jo["ChartCrossLineVisible"] = _chartController.ChartCrossLineVisible;
                jo["FixedDays"] = _chartController.FixedDays;
                return jo;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            // Callers receive null when building the setting failed.
            return null;
        }

        /// <summary>
        /// 檢查symbol所代表的月份有沒有過期
        /// </summary>
        /// <param name="symbol"> 商品代碼 </param>
        /// <param name="monthList"> 有效的月份清單 </param>
        /// <returns> true: 過期, false: 沒過期 </returns>
        private bool CheckSymbolExpired(string symbol, List<string> monthList)
        {
            // The contract month is the fifth dot-separated segment; a symbol "P.Q.R.S.M" is
            // expired when "M" is not in monthList. Symbols with fewer than five segments are
            // treated as not expired.
            try
            {
                var symbolSplit = symbol.Split('.');
                var isExpired = false;
                if (symbolSplit.Length >= 5 && !monthList.Contains(symbolSplit[4]))
                {
                    isExpired = true;
                    WriteLog($"Symbol [{symbol}] is expired");
                }

                return isExpired;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            return false;
        }

        /// <summary>
        /// 找特定symbol屬於的類型
        /// </summary>
        /// <param name="symbol">symbol</param>
        /// <param name="classTypeInfoList">symbol所屬類型清單</param>
        /// <returns>symbol所屬類型，找不到則回傳null</returns>
        private ClassTypeInfo GetClassTypeInfoOfSymbol(string symbol, List<ClassTypeInfo> classTypeInfoList)
        {
            try
            {
                // Class code is the fourth dot-separated segment; a symbol with fewer than four
                // segments throws and the method returns null.
                string code = symbol.Split('.')[3];
                if (classTypeInfoByCodeDict.ContainsKey(code))
                {
                    return classTypeInfoByCodeDict[code];
                }

                // First tries a direct code match; failing that, scans every symbol of every class
                // type for one whose underlying or underlying future equals the given symbol.
                var classTypeInfo = classTypeInfoList.Where(i => i.Code == code).FirstOrDefault();
                if (classTypeInfo == null)
                {
                    foreach (var search in classTypeInfoList)
                    {
                        foreach (var symbolInfoBase in search.SymbolInfoHashSet)
                        {
                            var underlying = Util.GetUnderlying(symbolInfoBase.Symbol);
                            if (GetUnderlying_F(symbolInfoBase.Symbol) == symbol || underlying == symbol)
                            {
                                classTypeInfo = search;
                                // break leaves only the inner loop; the outer loop keeps scanning
                                // the remaining class types.
                                break;
                            }
                        }
                    }
                }

                if (classTypeInfo != null)
                {
                    // Caches under the code even when the match came from the scan, so the next
                    // lookup with this code is immediate.
                    classTypeInfoByCodeDict[code] = classTypeInfo;
                }

                return classTypeInfo;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}");
            }

            return null;
        }

        #region 圖表相關

        /// <summary>
        /// 圖表新增
        /// </summary>
        /// <param name="chartName"></param>
        public void CreateChart(string chartName)
        {
            // Creating an existing pane is a no-op, which InitialByUsingSettingHelper relies on
            // when several lines target one pane.
            if (chartNameToManagerDict.ContainsKey(chartName))
            {
                return;
            }

            // Volatility axes show two decimals, price axes three.
            var yAxisDemicalPoint = Mode == Mode.Iv ? 2 : 3;
            // The manager is registered before the UI pane exists, then panes are reordered by
            // name.
            chartNameToManagerDict.TryAdd(chartName, new ChartManager());

            Application.Current.Dispatcher.Invoke(() => _chartController.AddChart(chartName, yAxisDemicalPoint));

            SortChart();
            // Pane 0 offers the add-line button and cannot be deleted; spread panes are deletable
            // but cannot take extra lines.
            if (chartName == FirstChartPaneName)
            {
                _chartController.GetChart(chartName).IsShowAddNewLineButton = true;
                _chartController.GetChart(chartName).IsShowDeleteChartButton = false;
            }
            else
            {
                _chartController.GetChart(chartName).IsShowDeleteChartButton = true;
                _chartController.GetChart(chartName).IsShowAddNewLineButton = false;
            }
        }

        /// <summary>
        /// 刪除圖表
        /// </summary>
        /// <param name="chartName"></param>
        public void DeleteChart(string chartName)
        {
            // Removes the manager and the UI pane, then removes the first symbol mapping that
            // points at this pane.
            if (chartNameToManagerDict.TryRemove(chartName, out ChartManager chartManager))
            {
                Application.Current.Dispatcher.Invoke(() => _chartController.DeleteChart(chartName));

                var symbolKV = SymbolToChartNameDict.Where(i => i.Value == chartName).First();
                SymbolToChartNameDict.TryRemove(symbolKV.Key, out _);
            }
        }

        /// <summary>
        /// 線圖新增
        /// </summary>
        /// <param name="chartName">想增加線圖的圖表名稱</param>
        /// <param name="lineName">要新增的線圖名稱</param>
        /// <param name="symbol">商品名稱</param>
        /// <param name="color">線圖顏色</param>
        /// <param name="subscriptionType">訂閱類型(IV/K)</param>
        public void CreateLine(string chartName, string lineName, string symbol, Color color, SubscriptionType subscriptionType)
        {
            try
            {
                // Records which pane owns the symbol, creates the manager's line (holding its
                // subscription info) and then the UI line. No data subscription starts here;
                // history arrives through the request queue and real-time data through
                // TryToSubRealTimeData.
                if (chartNameToManagerDict.TryGetValue(chartName, out var chartManager))
                {
                    // TryAdd leaves an existing mapping unchanged, so a symbol already shown keeps
                    // its first pane.
                    SymbolToChartNameDict.TryAdd(symbol, chartName);
                    chartManager.CreateLine(lineName, symbol, subscriptionType);
                    Application.Current.Dispatcher.Invoke(() => _chartController.AddLine(chartName, lineName, color, false));
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 刪除線圖
        /// </summary>
        /// <param name="chartName"></param>
        /// <param name="lineName"></param>
        public void DeleteLine(string chartName, string lineName)
        {
            try
            {
                // Cancels the line's real-time subscription and symbol mapping before removing the
                // line from the manager and the chart.
                if (chartNameToManagerDict.TryGetValue(chartName, out var chartManager))
                {
                    if (chartManager.TryGetSubscriptionInfo(lineName, out var subscriptionInfo))
                    {
                        UnsubRealTimeData(subscriptionInfo.Symbol, subscriptionInfo.SubscriptionType);
                        SymbolToChartNameDict.TryRemove(subscriptionInfo.Symbol, out _);
                    }

                    chartManager.DeleteLine(lineName);
                    Application.Current.Dispatcher.Invoke(() => _chartController.DeleteLine(chartName, lineName));
                }
                else
                {
                    WriteLog($"{chartName}-{lineName} is not found.");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// checkMoreData lets bulk builds suppress the chart's history request per line;
        /// interactive changes keep the default true.
        /// </summary>
        private void SetLineVisible(string chartName, string lineName, bool isVisible, bool checkMoreData = true)
        {
            Application.Current.Dispatcher.Invoke(() => _chartController.SetLineVisible(chartName, lineName, isVisible, checkMoreData));
        }

        private void GoToLastPoint()
        {
            Application.Current.Dispatcher.Invoke(() => _chartController.GoToLastPoint());
        }

        /// <summary>
        /// Reorders UI panes by name using string ordering of the manager keys.
        /// </summary>
        private void SortChart()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var chartNameList = chartNameToManagerDict.Keys.OrderBy(i => i).ToList();
                _chartController.ChangePosition(chartNameList);
            });
        }

        /// <summary>
        /// Marks the line drawable, then tells the chart on the UI thread that no more history is
        /// coming for this interval.
        /// </summary>
        private void RestoreComplete(string chartName, string lineName, IntervalType intervalType)
        {
            _chartController.SetLineCanDrawData(chartName, lineName);
            Application.Current.Dispatcher.Invoke(() => _chartController.RestoreComplete(chartName, lineName, intervalType));
        }

        private void AddPoint(string chartName, string lineName, DateTime dateTime, double value)
        {
            // Adds one live point given as time and value; used for Greeks volatility.
            Application.Current.Dispatcher.Invoke(() => _chartController.AddPoint(chartName, lineName, dateTime, value));
        }

        /// <summary>
        /// 增加一個新的資料點，如果時間與目前線圖資料點的時間戳相同，則套用最後面的那個
        /// </summary>
        /// <param name="chartName">圖表名稱</param>
        /// <param name="lineName">欲加入資料的線名</param>
        /// <param name="data">新資料</param>
        private void AddPoint(string chartName, string lineName, PointData data)
        {
            Application.Current.Dispatcher.Invoke(() => _chartController.AddPoint(chartName, lineName, data));
        }

        /// <summary>
        /// Appends a history batch for the given interval on the UI thread.
        /// </summary>
        private void AddHistoryData<T>(string chartName, string lineName, List<T> values, IntervalType intervalType) where T : PointData
        {
            Application.Current.Dispatcher.Invoke(() => _chartController.AddHistoryData(chartName, lineName, values, intervalType));
        }

        /// <summary>
        /// 取得線圖顏色
        /// </summary>
        /// <param name="chartName"></param>
        /// <param name="lineName"></param>
        /// <returns></returns>
        private Color GetLineColor(string chartName, string lineName)
        {
            // Starts from the current palette colour, overwritten by whatever GetLineStyle
            // reports; the line width is read but discarded.
            var color = GlobalDefine.DEFAULT_COLORS[ColorIndex];
            var lineWidth = 0;
            Application.Current.Dispatcher.Invoke(() => _chartController.GetLineStyle(chartName, lineName, out color, out lineWidth));
            return color;
        }

        /// <summary>
        /// 取得線圖顯示狀態
        /// </summary>
        /// <param name="chartName"></param>
        /// <param name="lineName"></param>
        /// <returns></returns>
        private bool GetLineVisible(string chartName, string lineName)
        {
            // Reads visibility on the UI thread; false if the controller call does not set it.
            var isVisible = false;
            Application.Current.Dispatcher.Invoke(() => isVisible = _chartController.GetLineVisible(chartName, lineName));
            return isVisible;
        }

        /// <summary>
        /// 加入一個需要 Refresh 的 Request
        /// </summary>
        /// <param name="info"></param>
        public void AddNewHistoryQuery(SubChartLineInfo info)
        {
            // Called by the view when a line needs history; the request waits in the queue until
            // ProcessOnNeedMoreData picks it up.
            needToSubChartLineInfoQueue?.Enqueue(info);
        }
        #endregion
        #endregion

        #region Dispose
        public void Dispose()
        {
            // Tears down on the UI thread: unhook callbacks first so no new data is queued, cancel
            // subscriptions, delete panes (which clears symbol mappings), stop the loops and clear
            // bound collections.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    WriteLog();
                    DeregisterCallBack();

                    UnsubcribedAll();

                    // Copies the keys because DeleteChart removes entries while this loop runs.
                    var chartNameList = new List<string>(chartNameToManagerDict.Keys);
                    foreach (var chartName in chartNameList)
                    {
                        DeleteChart(chartName);
                    }

                    // 停止線程
                    _quoteCancellationTokenSource.Cancel();
                    // Cancelling the Greeks token ends its GetConsumingEnumerable loop with
                    // OperationCanceledException, logged as a normal stop.
                    _greeksCancellationTokenSource.Cancel();
                    _needMoreDataCancellationTokenSource.Cancel();

                    // 完成添加和處理
                    _quoteQueue.CompleteAdding();
                    // Marks both queues complete so no further items can be added.
                    _greeksQueue.CompleteAdding();

                    formulaItemsBackup.Clear();
                    ClassTypeInfoList.Clear();
                    // Drains pending history requests so none are issued after a later Initial.
                    while (needToSubChartLineInfoQueue.TryDequeue(out _))
                    {
                    }

                    SelectionMenuInfos.Clear();
                    TreeMenuItems.Clear();
                    FormulaItems.Clear();
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            });
        }
        #endregion

        #region 訂閱相關方法
        /// <summary>
        /// The quote service reports every response to every registered handler, so this keeps only
        /// symbols this instance shows and, when a piecewise key is given, keys one of its managers
        /// issued.
        /// </summary>
        private bool IsDataOwner(string symbol, string piecewiseKey)
        {
            return SymbolToChartNameDict.Keys.Contains(symbol) && (piecewiseKey == "" || chartNameToManagerDict.Values.Any(i => i.ContainsPiecewiseKey(piecewiseKey)));
        }

        /// <summary>
        /// 重新建立所有線圖並重新取得資料
        /// </summary>
        public void RefreshData()
        {
            // Recreates every line with the same name, symbol, colour, visibility and formula so
            // the chart reloads all its data, then restores the saved time window.
            try
            {
                // Ignored while the cooldown flag is false or the screen is locked.
                if (!IsRefreshButtonReady || IsLockScreen)
                {
                    return;
                }

                // Closes the history gate while lines are torn down and recreated.
                isReadyToAddData = false;
                // Captured before the rebuild because recreating lines can reset the controller's
                // window.
                var timeAmount = _chartController.CurrentTimeAmount;
                var fixedDays = _chartController.FixedDays;

                foreach (var subChartPair in chartNameToManagerDict)
                {
                    var chartManager = subChartPair.Value;
                    var chartName = subChartPair.Key;

                    // A clone is needed because DeleteLine and CreateLine change the manager's
                    // line list.
                    foreach (var lineName in chartManager.GetLineNameListClone())
                    {
                        if (!chartManager.TryGetSubscriptionInfo(lineName, out var subscriptionInfo))
                        {
                            continue;
                        }

                        var color = GetLineColor(chartName, lineName);
                        var isVisible = GetLineVisible(chartName, lineName);
                        // The formula is read before DeleteLine removes the line and is reapplied
                        // after CreateLine.
                        var formula = chartManager.GetFormula(lineName);
                        DeleteLine(chartName, lineName);
                        CreateLine(chartName, lineName, subscriptionInfo.Symbol, color, subscriptionInfo.SubscriptionType);
                        SetLineVisible(chartName, lineName, isVisible, false);
                        chartManager.SetFormula(lineName, formula);
                    }
                }

                isReadyToAddData = true;
                GoToLastPoint();
                // Reopening the gate and triggering the chart's more-data check lets the recreated
                // lines queue fresh history requests.
                _chartController.CheckNeedMoreData();

                // Same deferred window restore as in InitializeChartControllerBySetting:
                // TimeAmount first, FixedDays otherwise.
                Task.Run(() =>
                {
                    SpinWait.SpinUntil(() => !IsLockScreen);
                    if (timeAmount != 0)
                    {
                        _chartController.SetTimeAmount(timeAmount);
                    }
                    else if (fixedDays != 0)
                    {
                        _chartController.SetFixedDays(fixedDays);
                    }
                });
                // SpinUntil with a false condition and 1000 ms is a one-second wait on a pool
                // thread before the refresh button is enabled again.
                Task.Run(() =>
                {
                    SpinWait.SpinUntil(() => false, 1000);
                    IsRefreshButtonReady = true;
                });
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 訂閱訂閱用報價表
        /// </summary>
        /// <param name="symbol">標的</param>
        /// <param name="subscriptionType">IV/K</param>
        private void SubRealTimeData(string symbol, SubscriptionType subscriptionType)
        {
            // Iv lines subscribe Greeks and K lines subscribe quotes; the sets prevent a second
            // subscription for a symbol already live.
            switch (subscriptionType)
            {
                case SubscriptionType.Iv:
                    if (!_subscribedGreeksSymbols.Contains(symbol))
                    {
                        quoteService.SubGreeks(symbol, "");
                        _subscribedGreeksSymbols.Add(symbol);
                    }

                    break;

                case SubscriptionType.K:
                    if (!_subscribedQuoteSymbols.Contains(symbol))
                    {
                        quoteService.SubSymbol(symbol);
                        _subscribedQuoteSymbols.Add(symbol);
                    }

                    break;
            }

            WriteLog($"symbol: [{symbol}]");
        }

        public void TryToSubRealTimeData(string chartName, string lineName)
        {
            // Subscribes only when the pane exists, the manager allows it for this line and
            // subscription info is present; the line is marked subscribed before the service call.
            if (chartNameToManagerDict.TryGetValue(chartName, out var chartManager) && chartManager.CanSubRealData(lineName) && chartManager.TryGetSubscriptionInfo(lineName, out var subscriptionInfo))
            {
                chartManager.SetSubRealTimeStatus(lineName, true);
                SubRealTimeData(subscriptionInfo.Symbol, subscriptionInfo.SubscriptionType);

            }
        }

        private void SubHistoryData(SubscriptionInfo subscriptionInfo, IntervalType intervalType)
        {
            try
            {
                WriteLog($"[{subscriptionInfo}], intervalType: [{intervalType}]");
                // IsQuerying prevents a second request for this line before the reply arrives; the
                // unsubscribe in the matching callback clears it.
                if (!subscriptionInfo.IsQuerying)
                {
                    subscriptionInfo.IsQuerying = true;
                    switch (subscriptionInfo.SubscriptionType)
                    {
                        case SubscriptionType.Iv:
                            if (intervalType == IntervalType.Second)
                            {
                                // QueryIndex and PiecewiseKey identify this page of history; the
                                // callbacks use the key in IsDataOwner to match responses.
                                quoteService.Sub1SecIv(subscriptionInfo.Symbol, 0, subscriptionInfo.QueryIndex, subscriptionInfo.PiecewiseKey);
                            }
                            else
                            {
                                quoteService.SubMinIv(subscriptionInfo.Symbol, 0, subscriptionInfo.QueryIndex, subscriptionInfo.PiecewiseKey);
                            }

                            break;
                        case SubscriptionType.K:
                            if (intervalType == IntervalType.Second)
                            {
                                quoteService.Sub1Sec(subscriptionInfo.Symbol, 0, subscriptionInfo.QueryIndex, subscriptionInfo.PiecewiseKey);
                            }
                            else
                            {
                                quoteService.SubMinK(subscriptionInfo.Symbol, 0, subscriptionInfo.QueryIndex, subscriptionInfo.PiecewiseKey);
                            }

                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 取消訂閱實時報價
        /// </summary>
        /// <param name="symbol"> 商品代碼 </param>
        /// <param name="subscriptionType"> 訂閱的種類（波動率or非波動率） </param>
        private void UnsubRealTimeData(string symbol, SubscriptionType subscriptionType)
        {
            WriteLog($"symbol: [{symbol}], SubscriptionType: {subscriptionType}");
            switch (subscriptionType)
            {
                case SubscriptionType.Iv:
                    // The symbol leaves the set before the service call, so OnGreeksData drops any
                    // Greeks that arrive afterwards.
                    if (_subscribedGreeksSymbols.Contains(symbol))
                    {
                        WriteLog($"Unsubscribed Greeks: {symbol}");
                        _subscribedGreeksSymbols.Remove(symbol);
                        quoteService.UnSubGreeks(symbol, "");
                    }

                    break;
                case SubscriptionType.K:
                    // Same for quotes: OnQuoteData stops queuing this symbol once it is removed
                    // here.
                    if (_subscribedQuoteSymbols.Contains(symbol))
                    {
                        WriteLog($"Unsubscribed Quote: {symbol}");
                        _subscribedQuoteSymbols.Remove(symbol);
                        quoteService.UnSubSymbol(symbol);
                    }

                    break;
            }
        }

        private void UnsubHistoryData(SubscriptionInfo subscriptionInfo, IntervalType intervalType)
        {
            try
            {
                WriteLog($"[{subscriptionInfo}], intervalType: [{intervalType}]");
                // Acts only after a request was issued. Afterwards QueryIndex advances so the next
                // request asks for the following page, for example 0 to 1, and IsQuerying is
                // cleared so ProcessOnNeedMoreData may send it.
                if (subscriptionInfo.IsQuerying)
                {
                    switch (subscriptionInfo.SubscriptionType)
                    {
                        case SubscriptionType.Iv:
                            if (intervalType == IntervalType.Second)
                            {
                                quoteService.UnSub1SecIv(subscriptionInfo.Symbol, 0, subscriptionInfo.QueryIndex, subscriptionInfo.PiecewiseKey);
                            }
                            else
                            {
                                quoteService.UnSubMinIv(subscriptionInfo.Symbol, 0, subscriptionInfo.QueryIndex, subscriptionInfo.PiecewiseKey);
                            }

                            break;
                        case SubscriptionType.K:
                            if (intervalType == IntervalType.Second)
                            {
                                quoteService.UnSub1Sec(subscriptionInfo.Symbol, 0, subscriptionInfo.QueryIndex, subscriptionInfo.PiecewiseKey);
                            }
                            else
                            {
                                quoteService.UnSubMinK(subscriptionInfo.Symbol, 0, subscriptionInfo.QueryIndex, subscriptionInfo.PiecewiseKey);
                            }

                            break;
                    }

                    subscriptionInfo.QueryIndex++;
                    subscriptionInfo.IsQuerying = false;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 取消訂閱所有報價表
        /// </summary>
        private void UnsubcribedAll()
        {
            // Copies each set because UnsubRealTimeData removes from it while the loop runs.
            var quoteSymbollist = _subscribedQuoteSymbols.ToList();
            foreach (var symbol in quoteSymbollist)
            {
                UnsubRealTimeData(symbol, SubscriptionType.K);
            }

            var greeksSymbols = _subscribedGreeksSymbols.ToList();
            foreach (var symbol in greeksSymbols)
            {
                UnsubRealTimeData(symbol, SubscriptionType.Iv);
            }

            WriteLog();
        }

        private void RegisterCallBack()
        {
            // Volatility history and Greeks are hooked only in Iv mode; K events are hooked in
            // every mode because spread lines use K data even in Iv mode.
            if (Mode == Mode.Iv)
            {
                quoteService.On1SecIvData += On1SecIvData;
                quoteService.OnMinIvData += OnMinIvData;
                quoteService.OnGreeksData += OnGreeksData;
            }

            quoteService.On1SecData += On1SecKData;
            quoteService.OnMinKData += OnMinKData;
            quoteService.OnQuoteData += OnQuoteData;
        }

        private void DeregisterCallBack()
        {
            // Must match what RegisterCallBack added, which relies on Mode being unchanged since
            // then.
            if (Mode == Mode.Iv)
            {
                quoteService.On1SecIvData -= On1SecIvData;
                quoteService.OnMinIvData -= OnMinIvData;
                quoteService.OnGreeksData -= OnGreeksData;
            }

            quoteService.On1SecData -= On1SecKData;
            quoteService.OnMinKData -= OnMinKData;
            quoteService.OnQuoteData -= OnQuoteData;
        }

        /// <summary>
        /// 非K值的歷史資料(波動率、均價Delta/Gamma/Theta)，分K
        /// </summary>
        /// <param name="symbol">symbol</param>
        /// <param name="startTime">起始時間 (ex. 53700)</param>
        /// <param name="endTime">結束時間 (ex. 54100)</param>
        /// <param name="itemCount">總數</param>
        /// <param name="piecewiseKey">訂閱時的分片鍵</param>
        private void OnMinIvData(string symbol, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            try
            {
                // itemCount -1 is ignored, as are responses for symbols or keys this instance did
                // not request.
                if (itemCount == -1 || !IsDataOwner(symbol, piecewiseKey))
                {
                    return;
                }

                // Resolves pane and line from the symbol; a symbol with no line in its pane is
                // ignored.
                var chartName = SymbolToChartNameDict[symbol];
                if (!chartNameToManagerDict[chartName].TryGetLineName(symbol, out var lineName))
                {
                    return;
                }

                WriteLog($"Symbol:{symbol}, StartTime:{startTime}, EndTime:{endTime}, ItemCount:{itemCount}, PiecewiseKey:{piecewiseKey}");

                // An empty batch signals that no more history exists; processing still continues
                // so the request is closed and an empty batch is passed on.
                if (itemCount == 0)
                {
                    RestoreComplete(chartName, lineName, IntervalType.Minute);
                }

                var values = new List<PointData>();
                var first = new DateTime();
                var last = new DateTime();
                for (var i = 0; i < itemCount; i++)
                {
                    var pointData = quoteService.GetMinIvData(symbol, startTime, endTime, i, piecewiseKey);
                    if (pointData == null)
                    {
                        WriteLog($"pointData is null. symbol:{symbol}, {i}");
                        continue;
                    }

                    // Points whose date and time cannot be converted are logged and skipped,
                    // though first and last are still captured for the summary log.
                    if (!GlobalFunctions.GetLocalTime(pointData.Date, pointData.Time, out var pointDateTimeData))
                    {
                        if (i == 0)
                        {
                            first = pointDateTimeData;
                        }

                        if (i == itemCount - 1)
                        {
                            last = pointDateTimeData;
                        }

                        WriteLog($"time error!! Symbol:{symbol}, TradingDay:{pointData.Date}, Time:{pointData.Time}");
                        continue;
                    }

                    if (i == 0)
                    {
                        first = pointDateTimeData;
                    }

                    if (i == itemCount - 1)
                    {
                        last = pointDateTimeData;
                    }

                    if (IntercommoditySpreadModule.IsDebugMode)
                    {
                        WriteLog($"Symbol: {symbol}, DateTime: {pointData.Date}-{pointData.Time}, IV: {pointData.IV}");
                    }

                    // An unparsable IV becomes NaN so the timestamp is kept without a usable
                    // value.
                    if (double.TryParse(pointData.IVString, out var value))
                    {
                        values.Add(new PointData(pointDateTimeData, value));
                    }
                    else
                    {
                        values.Add(new PointData(pointDateTimeData, double.NaN));
                    }
                }

                WriteLog($"First:{first}, Last:{last}");

                // Closing the request here advances QueryIndex so the next page can be asked for.
                if (chartNameToManagerDict[chartName].TryGetSubscriptionInfo(lineName, out var subscriptionInfo))
                {
                    UnsubHistoryData(subscriptionInfo, IntervalType.Minute);
                }

                // isSynced is true when the line had no data yet; if this batch gave it its first
                // data, the chart scrolls to the newest point.
                var isSynced = !_chartController.IsReceiveFirstData(chartName, lineName);
                AddHistoryData(chartName, lineName, values, IntervalType.Minute);
                if (isSynced && _chartController.IsReceiveFirstData(chartName, lineName))
                {
                    GoToLastPoint();
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// 波動率的歷史資料(波動率、均價Delta/Gamma/Theta)，秒K
        /// </summary>
        /// <param name="symbol">symbol</param>
        /// <param name="startTime">起始時間 (ex. 53900)</param>
        /// <param name="endTime">結束時間 (ex. 54100)</param>
        /// <param name="itemCount">總數</param>
        /// <param name="piecewiseKey">訂閱時的分片鍵</param>
        private void On1SecIvData(string symbol, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            try
            {
                // Same ownership filter as the minute handler.
                if (itemCount == -1 || !IsDataOwner(symbol, piecewiseKey))
                {
                    return;
                }

                // Second-interval counterpart of OnMinIvData, reading Volatility instead of IV.
                var chartName = SymbolToChartNameDict[symbol];
                if (!chartNameToManagerDict[chartName].TryGetLineName(symbol, out var lineName))
                {
                    return;
                }

                WriteLog($"Symbol:{symbol}, StartTime:{startTime}, EndTime:{endTime}, ItemCount:{itemCount}, PiecewiseKey:{piecewiseKey}");

                // An empty batch ends second-interval history for this line.
                if (itemCount == 0)
                {
                    RestoreComplete(chartName, lineName, IntervalType.Second);
                }

                var values = new List<PointData>();
                var first = new DateTime();
                var last = new DateTime();
                for (var i = 0; i < itemCount; i++)
                {
                    var pointData = quoteService.Get1SecIvData(symbol, startTime, endTime, i, piecewiseKey);
                    if (pointData == null)
                    {
                        WriteLog($"pointData is null. symbol:{symbol}, {i}");
                        continue;
                    }

                    // Invalid times are logged and skipped as in the minute handler.
                    if (!GlobalFunctions.GetLocalTime(pointData.Date, pointData.Time, out var pointDateTimeData))
                    {
                        if (i == 0)
                        {
                            first = pointDateTimeData;
                        }

                        if (i == itemCount - 1)
                        {
                            last = pointDateTimeData;
                        }

                        WriteLog($"time error!! Symbol:{symbol}, TradingDay:{pointData.Date}, Time:{pointData.Time}");
                        continue;
                    }

                    if (i == 0)
                    {
                        first = pointDateTimeData;
                    }

                    if (i == itemCount - 1)
                    {
                        last = pointDateTimeData;
                    }

                    if (IntercommoditySpreadModule.IsDebugMode)
                    {
                        WriteLog($"Symbol: {symbol}, DateTime: {pointData.Date}-{pointData.Time}, Volatility: {pointData.Volatility}");
                    }

                    // Unparsable volatility is kept as NaN at its timestamp.
                    if (double.TryParse(pointData.VolatilityString, out var value))
                    {
                        values.Add(new PointData(pointDateTimeData, value));
                    }
                    else
                    {
                        values.Add(new PointData(pointDateTimeData, double.NaN));
                    }
                }

                WriteLog($"First:{first}, Last:{last}");

                // Closes the second-interval request and advances its page index.
                if (chartNameToManagerDict[chartName].TryGetSubscriptionInfo(lineName, out var subscriptionInfo))
                {
                    UnsubHistoryData(subscriptionInfo, IntervalType.Second);
                }

                // Scrolls to the last point only when this batch gave the line its first data.
                var isSynced = !_chartController.IsReceiveFirstData(chartName, lineName);
                AddHistoryData(chartName, lineName, values, IntervalType.Second);
                if (isSynced && _chartController.IsReceiveFirstData(chartName, lineName))
                {
                    GoToLastPoint();
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        private void OnGreeksData(string symbol, GreeksData data)
        {
            try
            {
                // Only real-time ("REAL") Greeks for subscribed symbols are queued; the work is
                // left to ProcessGreeks so the callback returns quickly.
                if (data.GreeksType == "REAL" && _subscribedGreeksSymbols.Contains(symbol))
                {
                    _greeksQueue.Add(data);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// K值的歷史資料(Open、High、Low、Close)，分K
        /// </summary>
        /// <param name="symbol">symbol</param>
        /// <param name="startTime">起始時間 (ex. 53700)</param>
        /// <param name="endTime">結束時間 (ex. 54100)</param>
        /// <param name="itemCount">總數</param>
        /// <param name="piecewiseKey">訂閱時的分片鍵</param>
        private void OnMinKData(string symbol, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            try
            {
                // Ignores -1 counts and responses not owned by this instance.
                if (itemCount == -1 || !IsDataOwner(symbol, piecewiseKey))
                {
                    return;
                }

                var chartName = SymbolToChartNameDict[symbol];
                if (!chartNameToManagerDict[chartName].TryGetLineName(symbol, out var lineName))
                {
                    return;
                }

                WriteLog($"Symbol:{symbol}, StartTime:{startTime}, EndTime:{endTime}, ItemCount:{itemCount}, PiecewiseKey:{piecewiseKey}");

                // An empty batch signals the end of minute history.
                if (itemCount == 0)
                {
                    RestoreComplete(chartName, lineName, IntervalType.Minute);
                }

                var values = new List<PointData>();
                var first = new DateTime();
                var last = new DateTime();
                for (var i = 0; i < itemCount; i++)
                {
                    var minKData = quoteService.GetMinKData(symbol, startTime, endTime, i, piecewiseKey);
                    if (minKData == null)
                    {
                        WriteLog($"pointData is null. symbol:{symbol}, {i}");
                        continue;
                    }

                    // Invalid times are logged and skipped.
                    if (!GlobalFunctions.GetLocalTime(minKData.Date, minKData.Time, out var pointDateTimeData))
                    {
                        if (i == 0)
                        {
                            first = pointDateTimeData;
                        }

                        if (i == itemCount - 1)
                        {
                            last = pointDateTimeData;
                        }

                        WriteLog($"time error!! Symbol:{symbol}, TradingDay:{minKData.Date}, Time:{minKData.Time}");
                        continue;
                    }

                    if (i == 0)
                    {
                        first = pointDateTimeData;
                    }

                    if (i == itemCount - 1)
                    {
                        last = pointDateTimeData;
                    }

                    if (IntercommoditySpreadModule.IsDebugMode)
                    {
                        WriteLog($"Symbol: {symbol}, DateTime: {minKData.Date}-{minKData.Time}, K: {minKData.Close}");
                    }

                    // The formula and flag are read for each point, so a line with a formula in
                    // percentage mode gets FormulaLineData.
                    var formula = chartNameToManagerDict[chartName].GetFormula(lineName);
                    // Percentage mode applies only when the line has a formula and its pane has
                    // the flag set.
                    var isCalculateAfterPercentage = !string.IsNullOrEmpty(formula) && chartNameToManagerDict[chartName].CalculateAfterPercentage;
                    if (double.TryParse(minKData.CloseString, out var price))
                    {
                        PointData pointData;
                        if (isCalculateAfterPercentage)
                        {
                            // Carries close as the value and open, high and low as A, B and C for
                            // the formula; a field that fails to parse is left at its default.
                            var formulaLineData = new FormulaLineData(pointDateTimeData, price, formula);
                            if (double.TryParse(minKData.OpenString, out var open))
                            {
                                formulaLineData.A = open;
                            }

                            if (double.TryParse(minKData.HighString, out var high))
                            {
                                formulaLineData.B = high;
                            }

                            if (double.TryParse(minKData.LowString, out var low))
                            {
                                formulaLineData.C = low;
                            }

                            pointData = formulaLineData;
                        }
                        else
                        {
                            pointData = new PointData(pointDateTimeData, price);
                        }

                        values.Add(pointData);
                    }
                    else
                    {
                        // An unparsable close still adds a NaN point of the matching type so the
                        // timestamp is kept.
                        PointData pointData;
                        if (isCalculateAfterPercentage)
                        {
                            pointData = new FormulaLineData(pointDateTimeData, double.NaN, formula);
                        }
                        else
                        {
                            pointData = new PointData(pointDateTimeData, double.NaN);
                        }

                        values.Add(pointData);
                    }
                }

                WriteLog($"First:{first}, Last:{last}");

                // Closes the minute request and advances its page index.
                if (chartNameToManagerDict[chartName].TryGetSubscriptionInfo(lineName, out var subscriptionInfo))
                {
                    UnsubHistoryData(subscriptionInfo, IntervalType.Minute);
                }

                // Scrolls to the newest point when this batch gave the line its first data.
                var isSynced = !_chartController.IsReceiveFirstData(chartName, lineName);
                AddHistoryData(chartName, lineName, values, IntervalType.Minute);
                if (isSynced && _chartController.IsReceiveFirstData(chartName, lineName))
                {
                    GoToLastPoint();
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// K值的歷史資料(成交)，秒K
        /// </summary>
        /// <param name="symbol">symbol</param>
        /// <param name="startTime">起始時間 (ex. 53900)</param>
        /// <param name="endTime">結束時間 (ex. 54100)</param>
        /// <param name="itemCount">總數</param>
        /// <param name="piecewiseKey">訂閱時的分片鍵</param>
        private void On1SecKData(string symbol, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            try
            {
                // Ignores -1 counts and responses not owned by this instance.
                if (itemCount == -1 || !IsDataOwner(symbol, piecewiseKey))
                {
                    return;
                }

                var chartName = SymbolToChartNameDict[symbol];
                if (!chartNameToManagerDict[chartName].TryGetLineName(symbol, out var lineName))
                {
                    return;
                }

                WriteLog($"Symbol:{symbol}, StartTime:{startTime}, EndTime:{endTime}, ItemCount:{itemCount}, PiecewiseKey:{piecewiseKey}");

                if (itemCount == 0)
                {
                    // An empty batch signals the end of second-interval history.
                    RestoreComplete(chartName, lineName, IntervalType.Second);
                }

                var values = new List<PointData>();
                var first = new DateTime();
                var last = new DateTime();
                for (var i = 0; i < itemCount; i++)
                {
                    var secData = quoteService.Get1SecData(symbol, startTime, endTime, i, piecewiseKey);
                    if (secData == null)
                    {
                        WriteLog($"pointData is null. symbol:{symbol}, {i}");
                        continue;
                    }

                    // Second K data is timed by FilledTime rather than Time.
                    if (!GlobalFunctions.GetLocalTime(secData.Date, secData.FilledTime, out var pointDateTimeData))
                    {
                        if (i == 0)
                        {
                            first = pointDateTimeData;
                        }

                        if (i == itemCount - 1)
                        {
                            last = pointDateTimeData;
                        }

                        WriteLog($"time error!! Symbol:{symbol}, TradingDay:{secData.Date}, Time:{secData.FilledTime}");
                        continue;
                    }

                    if (i == 0)
                    {
                        first = pointDateTimeData;
                    }

                    if (i == itemCount - 1)
                    {
                        last = pointDateTimeData;
                    }

                    if (IntercommoditySpreadModule.IsDebugMode)
                    {
                        WriteLog($"Symbol: {symbol}, DateTime: {secData.Date}-{secData.FilledTime}, K: {secData.TradingPriceString}");
                    }

                    // Second K points use the traded price as a plain value, with no formula
                    // handling.
                    if (double.TryParse(secData.TradingPriceString, out var price))
                    {
                        values.Add(new PointData
                        {
                            TradeingTime = pointDateTimeData,
                            Value = price
                        });
                    }
                    else
                    {
                        values.Add(new PointData
                        {
                            TradeingTime = pointDateTimeData,
                            Value = double.NaN
                        });
                    }
                }

                WriteLog($"First:{first}, Last:{last}");

                // Closes the second-interval request and advances its page index.
                if (chartNameToManagerDict[chartName].TryGetSubscriptionInfo(lineName, out var subscriptionInfo))
                {
                    UnsubHistoryData(subscriptionInfo, IntervalType.Second);
                }

                // Scrolls to the newest point when this batch gave the line its first data.
                var isSynced = !_chartController.IsReceiveFirstData(chartName, lineName);
                AddHistoryData(chartName, lineName, values, IntervalType.Second);
                if (isSynced && _chartController.IsReceiveFirstData(chartName, lineName))
                {
                    GoToLastPoint();
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        private void OnQuoteData(string symbol, QuoteData data)
        {
            try
            {
                // Quotes for symbols no longer subscribed are dropped; the rest go to the quote
                // queue for ProcessQuotes.
                if (_subscribedQuoteSymbols.Contains(symbol))
                {
                    _quoteQueue.Add(data);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        #endregion

        #region 圖表資料即時更新方法
        private void ProcessQuotes(CancellationToken cancellationToken)
        {
            try
            {
                // Blocks until an item arrives; the loop ends when the token is cancelled, which
                // throws OperationCanceledException, or when the queue is marked complete and
                // empty.
                foreach (var item in _quoteQueue.GetConsumingEnumerable(cancellationToken))
                {
                    ProcessQuoteData(item);
                }
            }
            catch (OperationCanceledException)
            {
                // 正常取消
                WriteLog("Processing was canceled.");
            }
        }

        private void ProcessGreeks(CancellationToken cancellationToken)
        {
            try
            {
                // Same consumption pattern for the Greeks queue; per-item errors are caught inside
                // ProcessGreeksData so the loop keeps running.
                foreach (var item in _greeksQueue.GetConsumingEnumerable(cancellationToken))
                {
                    ProcessGreeksData(item);
                }
            }
            catch (OperationCanceledException)
            {
                // 正常取消
                WriteLog("Processing was canceled.");
            }
        }

        /// <summary>
        /// 報價表資料處理
        /// </summary>
        /// <param name="quoteData">最新報價表</param>
        private void ProcessQuoteData(QuoteData quoteData)
        {
            try
            {
                var symbol = quoteData.Symbol;
                // Quotes with an unconvertible trade date and filled time are logged and dropped.
                if (!GlobalFunctions.GetLocalTime(quoteData.TradeDate, quoteData.FilledTime, out var dataDateTimeData))
                {
                    WriteLog($"time error!! Symbol:{symbol}, TradeDate:{quoteData.TradeDate}, FilledTime:{quoteData.FilledTime}");
                    return;
                }

                if (IntercommoditySpreadModule.IsDebugMode)
                {
                    WriteLog($"Symbol: {symbol}, DateTime: {quoteData.TradingDate}-{quoteData.FilledTime}, TradingPrice: {quoteData.TradingPrice}");
                }

                // A symbol whose mapping was removed after the quote was queued throws here and is
                // logged.
                var chartName = SymbolToChartNameDict[symbol];
                if (chartNameToManagerDict[chartName].TryGetLineName(symbol, out var lineName))
                {
                    var formula = chartNameToManagerDict[chartName].GetFormula(lineName);
                    PointData pointData;
                    // Percentage formula lines take A, B and C from delta, gamma and theta in Iv
                    // mode or from open, high and low otherwise; unparsable entries stay 0, the
                    // array default.
                    if (!string.IsNullOrEmpty(formula) && chartNameToManagerDict[chartName].CalculateAfterPercentage)
                    {
                        var formulaLineData = new FormulaLineData(dataDateTimeData, double.NaN, formula);
                        var priceStringList = Mode == Mode.Iv ? new[] { quoteData.SP_DDeltaString, quoteData.SP_DGammaString, quoteData.SP_DThetaString } : new[] { quoteData.OpeningPriceString, quoteData.HighPriceString, quoteData.LowPriceString };
                        var priceList = new double[priceStringList.Length];
                        for (var i = 0; i < priceList.Length; i++)
                        {
                            if (double.TryParse(priceStringList[i], out var price))
                            {
                                priceList[i] = price;
                            }
                        }

                        formulaLineData.A = priceList[0];
                        formulaLineData.B = priceList[1];
                        formulaLineData.C = priceList[2];
                        pointData = formulaLineData;
                    }
                    else
                    {
                        pointData = new PointData(dataDateTimeData, double.NaN);
                    }

                    // The point value is SP_IV in Iv mode and the traded price otherwise.
                    var value = Mode == Mode.Iv ? quoteData.SP_IVString : quoteData.TradingPriceString;
                    if (double.TryParse(value, out var result))
                    {
                        pointData.Value = result;
                    }
                    else
                    {
                        WriteLog((Mode == Mode.Iv ? "SP_IVString" : "TradingPriceString") + ":" + value + " is invalid, symbol:" + symbol);
                    }

                    // A point whose value stays NaN is not drawn, so an unparsable value produces
                    // no point.
                    if (!double.IsNaN(pointData.Value))
                    {
                        AddPoint(chartName, lineName, pointData);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Greeks資料處理
        /// </summary>
        /// <param name="greeksData">最新Greeks資料</param>
        private void ProcessGreeksData(GreeksData greeksData)
        {
            try
            {
                var symbol = greeksData.Symbol;
                // Greeks with an unconvertible trading day and time are logged and dropped.
                if (!GlobalFunctions.GetLocalTime(greeksData.TradingDay, greeksData.TradingHours, out var dataDateTimeData))
                {
                    WriteLog($"time error!! Symbol: [{symbol}] TradingDay:{greeksData.TradingDay}, TradingHours:{greeksData.TradingHours}");
                    return;
                }

                if (IntercommoditySpreadModule.IsDebugMode)
                {
                    WriteLog($"Symbol: {symbol}, DateTime: {greeksData.TradingDay}-{greeksData.TradingHours}, Volatility: {greeksData.Volatility}");
                }

                // Only a parsable volatility is plotted; the line is looked up by symbol as in
                // ProcessQuoteData.
                if (double.TryParse(greeksData.VolatilityString, out var value))
                {
                    var chartName = SymbolToChartNameDict[symbol];
                    if (chartNameToManagerDict[chartName].TryGetLineName(symbol, out var lineName))
                    {
                        AddPoint(chartName, lineName, dataDateTimeData, value);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 需要更多資料的處理loop
        /// </summary>
        private void ProcessOnNeedMoreData()
        {
            // The token is captured once, so a later Initial that replaces the source does not
            // affect this loop, which stops on its own cancelled token.
            var token = _needMoreDataCancellationTokenSource.Token;
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // This loop runs on a long-running task until the view model is disposed.
                    // It blocks in a spin-wait until lines are no longer being built
                    // (isReadyToAddData) and at least one history request is queued. Both
                    // conditions are needed: while lines are being rebuilt, their subscription
                    // info may be missing, so queued requests wait instead of being dropped.
                    SpinWait.SpinUntil(() => token.IsCancellationRequested || (isReadyToAddData && needToSubChartLineInfoQueue.Count != 0));
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }
                    // A request is dropped if its pane or line no longer exists or a request for
                    // that line is already outstanding.
                    if (needToSubChartLineInfoQueue.TryDequeue(out var subChartLineInfo) &&
                        chartNameToManagerDict.TryGetValue(subChartLineInfo.ChartName, out var chartManager) &&
                        chartManager.TryGetSubscriptionInfo(subChartLineInfo.LineName, out var subscriptionInfo) && !subscriptionInfo.IsQuerying)
                    {
                        SubHistoryData(subscriptionInfo, subChartLineInfo.IntervalType);
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            }
        }
        #endregion

        #region 按鈕觸發的方法
        /// <summary>
        /// 匯出Excel檔案
        /// </summary>
        private void OnExportDataCommand()
        {
            // Offers an .xlsx file named after the localized app name and the current time, for
            // example "Name 2024-01-31 153000" for that date and time.
            SaveFileDialog saveDialog = new SaveFileDialog();
            string appName = IntercommoditySpreadModule.LanguageSupport.GetString("IntercommoditySpread.AppName");
            saveDialog.FileName = $"{appName} {DateTime.Now:yyyy-MM-dd HHmmss}";
            saveDialog.Filter = "Excel(*.xlsx)|*.xlsx";

            // ShowDialog returns bool?, so cancelling or closing the dialog (false or null) skips
            // the export.
            if (saveDialog.ShowDialog() is true)
            {
                ExportData(saveDialog.FileName);
            }

            WriteLog();
        }

        /// <summary>
        /// 重新整理數據
        /// </summary>
        private void OnRefreshCommand()
        {
            RefreshData();
        }

        /// <summary>
        /// 月份選單內的月份被點下的時候觸發的事件
        /// Ex. TEW內的月份被點下(選單是月份，線是商品，假設由S1800已被點下)
        /// </summary>
        /// <param name="selectionMenuInfo">選單的資訊(在XAML有使用到選單的格式與顯示)</param>
        private void OnMonthChangedCommand(SelectionMenuInfo selectionMenuInfo)
        {
            try
            {
                // The popup closes first; choosing the month already shown does nothing else.
                IsShowMonthMenu = false;

                string originLineName = selectionMenuInfo.SelectedLineName;
                string newLineName = selectionMenuInfo.LineName;
                if (originLineName == newLineName)
                {
                    return;
                }

                // The old line's position is read before it is deleted so the replacement can take
                // the same slot.
                List<string> tmpLineNames = chartNameToManagerDict[FirstChartPaneName].GetLineNameList();
                int originIndex = tmpLineNames.IndexOf(originLineName);

                // The replacement keeps the old line's colour and subscribes by Mode, Iv or K.
                var color = GetLineColor(FirstChartPaneName, originLineName);
                DeleteLine(FirstChartPaneName, originLineName);
                CreateLine(FirstChartPaneName, newLineName, selectionMenuInfo.Symbol, color, Mode == Mode.Iv ? SubscriptionType.Iv : SubscriptionType.K);
                SetLineVisible(FirstChartPaneName, newLineName, true);

                // Updates the local name list to match the new order.
                tmpLineNames.Remove(newLineName);
                tmpLineNames.Insert(originIndex, newLineName);

                // With lines [X, Y, Z] and Y replaced by Y2, the new line is created at the end
                // and then moved to index 1.
                Application.Current.Dispatcher.Invoke(() => _chartController.ChangeLineIndex(FirstChartPaneName, newLineName, originIndex));

                WriteLog($"change line from {originLineName} to {newLineName}");
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 取得代號的中文名或是代號本身
        /// </summary>
        /// <param name="symbol">代號</param>
        /// <returns></returns>
        private string GetSymbolName(string symbol)
        {
            // Falls back to the raw symbol when no display name is known.
            var name = Util.GetSymbolName(symbol);
            if (!string.IsNullOrEmpty(name))
            {
                return name;
            }

            return symbol;
        }

        /// <summary>
        /// 左側選單列表被點下時觸發的事件
        ///     1. 若標頭點下去則展開或收合下面的商品（列表的Insert/Remove）
        ///     2. 若商品點下去則加入公式設置中
        /// </summary>
        /// <param name="treeMenuItem">列表的項目</param>
        private void OnTreeMenuItemClickCommand(TreeMenuItem treeMenuItem)
        {
            try
            {
                // Header clicks toggle folding; leaf clicks add the symbol to the formula card.
                if (treeMenuItem.IsHeader)
                {
                    treeMenuItem.IsUnfold = !treeMenuItem.IsUnfold;
                    if (treeMenuItem.IsUnfold)
                    {
                        // Children are inserted directly after the header in order; a header at
                        // index 2 with three children fills indexes 3, 4 and 5.
                        int index = TreeMenuItems.IndexOf(treeMenuItem);
                        int limit = 1;
                        foreach (var child in treeMenuItem.ChildList)
                        {
                            Application.Current.Dispatcher.Invoke(() => TreeMenuItems.Insert(index + limit, child));
                            limit++;
                        }
                    }
                    else
                    {
                        // Folding removes each child from the bound list.
                        foreach (var child in treeMenuItem.ChildList)
                        {
                            Application.Current.Dispatcher.Invoke(() => TreeMenuItems.Remove(child));
                        }
                    }
                }
                else
                {
                    var formulaItem = new FormulaItem()
                    {
                        Content = treeMenuItem.Content,
                        Value = treeMenuItem.Value,
                        Type = FormulaItemType.Operand
                    };

                    // 1. 先檢查看有沒有被選中的公式欄位要修改
                    if (IsFormulaItemOnEdit(formulaItem))
                    {
                        return;
                    }

                    // 2. 如果是空的，或是最後一個是符號，且symbol數量小於上限
                    if ((FormulaItems.Count == 0 || FormulaItems.Last().Type != FormulaItemType.Operand) && FormulaItems.Where(i => i.Type == FormulaItemType.Operand).Count() < MaxFormulaSymbolCount)
                    {
                        AddFormulaItem(formulaItem);
                        FormulaSettingAlertMessage = "";

                        // After the first operand, a "-" operator already selected for editing is
                        // appended, so clicking an operator button replaces it. Tracing from
                        // empty: clicking A gives [A, -], then clicking B deselects the "-",
                        // appends B, and stops since two operands is the limit.
                        if (formulaItem.Type == FormulaItemType.Operand && FormulaItems.Where(i => i.Type == FormulaItemType.Operand).Count() < MaxFormulaSymbolCount)
                        {
                            AddFormulaItem(new FormulaItem()
                            {
                                Content = "-",
                                Value = "-",
                                Type = FormulaItemType.Operator,
                                IsSelectedToEdit = true
                            });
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
        /// 公式設置中運算符號按鈕被點下時的觸發事件，依方法傳進來的參數，產生新的FormulaItem
        /// 會先判斷有沒有被選中的FormulaItem，有被選中就代表要修改
        /// </summary>
        private void OnOperatorClickCommand(object obj)
        {
            try {
                // Operators do nothing on an empty formula.
                if (FormulaItems.Count == 0)
                {
                    return;
                }

                // The bound command parameter must be an OperatorType; anything else throws and is
                // logged.
                OperatorType operatorType = (OperatorType)obj;
                FormulaItem formulaItem = null;
                switch (operatorType)
                {
                    case OperatorType.Plus:
                        formulaItem = new FormulaItem()
                        {
                            Content = "+",
                            Value = "+",
                            Type = FormulaItemType.Operator
                        };
                        break;

                    case OperatorType.Sub:
                        formulaItem = new FormulaItem()
                        {
                            Content = "-",
                            Value = "-",
                            Type = FormulaItemType.Operator
                        };
                        break;

                    case OperatorType.Mul:
                        formulaItem = new FormulaItem()
                        {
                            Content = "*",
                            Value = "*",
                            Type = FormulaItemType.Operator
                        };
                        break;

                    case OperatorType.Divide:
                        formulaItem = new FormulaItem()
                        {
                            Content = "/",
                            Value = "/",
                            Type = FormulaItemType.Operator
                        };
                        break;

                    case OperatorType.Delete:
                        // Delete removes the last item; formulaItem stays null, so the method
                        // returns at the next check.
                        RemoveFormulaItem(FormulaItems.Last());
                        break;

                    default:
                        break;
                }

                FormulaSettingAlertMessage = "";
                // If an operator is selected for editing, it is replaced in place and nothing is
                // appended; for example [A, -] with "-" selected and "+" clicked becomes [A, +].
                if (formulaItem == null || IsFormulaItemOnEdit(formulaItem))
                {
                    return;
                }

                if (operatorType == OperatorType.Delete)
                {
                    return;
                }

                // An operator is appended only after an operand and while fewer than the maximum
                // operands exist; [A] plus "+" gives [A, +], while [A, -, B] ignores it.
                if (FormulaItems.Last().Type == FormulaItemType.Operator || FormulaItems.Where(i => i.Type == FormulaItemType.Operand).Count() == MaxFormulaSymbolCount)
                {
                    return;
                }

                AddFormulaItem(formulaItem);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 公式設置卡片中的選項被點下時的觸發事件
        /// </summary>
        /// <param name="formulaItem"></param>
        private void OnFormulaItemClickCommand(FormulaItem formulaItem)
        {
            // Toggles the clicked item and deselects every other, so at most one item is selected
            // for editing.
            foreach (var item in FormulaItems)
            {
                if (item == formulaItem)
                {
                    item.IsSelectedToEdit = !item.IsSelectedToEdit;
                }
                else
                {
                    item.IsSelectedToEdit = false;
                }
            }
        }

        /// <summary>
        /// 新建公式中確認公式觸發的事項
        /// 到最後一個是否是運算符號，是則提醒不能結尾為符號
        /// </summary>
        private void OnFormulaConfirmCommand()
        {
            // A formula needs at least two items and must not end on an operator: [A] and [A, -]
            // are rejected, [A, -, B] is accepted.
            if (FormulaItems.Count <= 1 || FormulaItems.Last().Type == FormulaItemType.Operator)
            {
                FormulaSettingAlertMessage = IntercommoditySpreadModule.LanguageSupport.GetString("IntercommoditySpread.FormulaSettingAlert.FormulaInvalid");
                return;
            }

            // Runs off the UI thread because the chart helpers block on Dispatcher.Invoke and the
            // spread registration talks to the Greeks service.
            Task.Run(() =>
            {
                try
                {
                    // The line name is the items' display text joined by spaces, plus " (%)" in
                    // percentage mode, for example "NameA - NameB (%)".
                    var spreadName = string.Join(" ", FormulaItems.Select(i => i.Content));
                    if (CalculateAfterPercentage)
                    {
                        spreadName = $"{spreadName} (%)";
                    }

                    var spreadInfo = GetFormulaItemsSpreadInfo(FormulaItems, CalculateAfterPercentage);
                    var symbol = GetSpreadSymbol(spreadInfo);
                    // A formula whose composed symbol is already shown is rejected with an alert
                    // and the card stays open.
                    if (SymbolToChartNameDict.ContainsKey(symbol))
                    {
                        FormulaSettingAlertMessage = IntercommoditySpreadModule.LanguageSupport.GetString("IntercommoditySpread.FormulaSettingAlert.FormulaExist");
                        return;
                    }

                    IsShowFormulaSettingCard = false;

                    var spreadSetting = EditSpread(spreadInfo);
                    // Editing an existing pane replaces its first line, keeping its colour;
                    // otherwise a new pane named after ChartCount is created.
                    if (chartNameToManagerDict.ContainsKey(SelectedChartPaneName))
                    {
                        var lineName = chartNameToManagerDict[SelectedChartPaneName].GetLineNameListClone().FirstOrDefault();
                        if (!string.IsNullOrEmpty(lineName))
                        {
                            var color = GetLineColor(SelectedChartPaneName, lineName);
                            DeleteLine(SelectedChartPaneName, lineName);
                            CreateLine(SelectedChartPaneName, spreadName, symbol, color, SubscriptionType.K);
                            SetLineVisible(SelectedChartPaneName, spreadName, true);
                            if (chartNameToManagerDict.TryGetValue(SelectedChartPaneName, out var chartManager))
                            {
                                // The pane's FormulaItems is not reassigned here because
                                // UpdateChartFormula bound FormulaItems to the pane's own
                                // collection, so card edits already changed it.
                                chartManager.CalculateAfterPercentage = CalculateAfterPercentage;
                                chartManager.SetFormula(spreadName, spreadSetting.Formula);
                            }
                        }
                    }
                    else
                    {
                        // Post-increment: the new pane takes the current count and ChartCount
                        // moves on for the next one.
                        var chartName = (ChartCount++).ToString();
                        CreateChart(chartName);
                        CreateLine(chartName, spreadName, symbol, GlobalDefine.DEFAULT_COLORS[ColorIndex++], SubscriptionType.K);
                        SetLineVisible(chartName, spreadName, true);
                        var chartManager = chartNameToManagerDict[chartName];
                        chartManager.CalculateAfterPercentage = CalculateAfterPercentage;
                        // The new pane keeps a reference to the card's collection, which later
                        // opens of the card for this pane will show.
                        chartManager.FormulaItems = FormulaItems;
                        chartManager.SetFormula(spreadName, spreadSetting.Formula);
                    }

                    FormulaSettingAlertMessage = "";
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            });
        }

        /// <summary>
        /// 公式設置視窗關閉時要做的事
        /// </summary>
        public void OnCloseFormulaCardCommand()
        {
            // Cancelling the card discards edits: since the card edited the pane's collection
            // directly, the pane gets a new collection built from the snapshot taken when the card
            // opened.
            IsShowFormulaSettingCard = false;
            FormulaSettingAlertMessage = "";
            if (chartNameToManagerDict.ContainsKey(SelectedChartPaneName))
            {
                foreach (var item in formulaItemsBackup)
                {
                    // The snapshot holds the same item objects, so their edit flags are cleared
                    // before reuse.
                    item.IsSelectedToEdit = false;
                }

                chartNameToManagerDict[SelectedChartPaneName].FormulaItems = new ObservableCollection<FormulaItem>(formulaItemsBackup);
            }
        }
        #endregion

        /// <summary>
        /// 匯出Excel
        /// </summary>
        /// <param name="path"></param>
        private void ExportData(string path)
        {
            try
            {
                // Saves the visible range, interval, time window and fixed days so they can be
                // restored after the export window is loaded.
                _chartController.CacheVisibleRange();
                var chartNames = _chartController.GetAllChartNames();
                var chartLineVisibleBak = new Dictionary<string, Dictionary<string, bool>>();
                var intervalTypeBak = _chartController.IntervalType;
                var intervalBak = _chartController.Interval;
                var timeAmountBak = _chartController.CurrentTimeAmount;
                var fixedDaysBak = _chartController.FixedDays;

                ExportingMessage = IntercommoditySpreadModule.LanguageSupport.GetString("IntercommoditySpread.FetchData");
                View?.ShowExporting(true, false);
                View?.ShowBackgroundExporting(false);

                // In fixed-days mode the display switches to one-minute bars while data is
                // fetched.
                if (_chartController.FixedDays != 0)
                {
                    _chartController.SetDisplayInterval(1, IntervalType.Minute);
                }

                //先將該圖表所有Series顯示，並等待所有圖表資料加載完成。
                foreach (var chartName in chartNames)
                {
                    // Records each line's visibility and shows every line so all series load data.
                    var chartAllSeriesInfos = _chartController.GetChartAllSeriesInfos(chartName);
                    chartLineVisibleBak.Add(chartName, new Dictionary<string, bool>());
                    foreach (var lineInfo in chartAllSeriesInfos)
                    {
                        string seriesName = lineInfo.Key;
                        chartLineVisibleBak[chartName].Add(seriesName, GetLineVisible(chartName, seriesName));
                        SetLineVisible(chartName, seriesName, true, false);
                    }
                }

                // Widens the loaded window to 30 for minute intervals or 5 otherwise to fetch data
                // for export.
                if (_chartController.IntervalType == IntervalType.Minute)
                {
                    _chartController.SetTimeAmount(30);
                }
                else
                {
                    _chartController.SetTimeAmount(5);
                }

                // Waiting happens on a pool thread so the UI can keep loading.
                Task.Run(() =>
                {
                    try
                    {
                        // Waits for loading to finish, then one more second, before touching the
                        // chart again.
                        SpinWait.SpinUntil(() => !_chartController.IsLoading);
                        SpinWait.SpinUntil(() => false, 1000);
                        //圖表資料加載完成後，將顯示狀態還原，並開始準備export data。
                        foreach (var chartLineVisible in chartLineVisibleBak)
                        {
                            string chartname = chartLineVisible.Key;
                            foreach (var lineInfo in chartLineVisible.Value)
                            {
                                string seriesName = lineInfo.Key;
                                bool visible = lineInfo.Value;
                                // Restores each line's saved visibility, this time with the
                                // more-data check enabled.
                                SetLineVisible(chartname, seriesName, visible, true);
                            }
                        }

                        // Interval, time amount and fixed days (when set) return to their saved
                        // values before the range is restored.
                        _chartController.SetDisplayInterval(intervalBak, intervalTypeBak);
                        _chartController.SetTimeAmount(timeAmountBak);
                        if (fixedDaysBak != 0)
                        {
                            _chartController.SetFixedDays(fixedDaysBak);
                        }

                        _chartController.ResotreVisibleRange();

                        ExportingMessage = IntercommoditySpreadModule.LanguageSupport.GetString("IntercommoditySpread.Exporting");
                        View?.ShowBackgroundExporting(true);

                        // One export block for each series in each pane, formatted with two
                        // decimals.
                        var exportInfoList = new List<ExportInfo>();
                        foreach (var chartName in chartNames)
                        {
                            var chartAllSeriesInfos = _chartController.GetChartAllSeriesInfos(chartName);

                            foreach (var lineInfo in chartAllSeriesInfos)
                            {
                                string seriesName = lineInfo.Key;
                                var exportInfo = new ExportInfo()
                                {
                                    Title = seriesName,
                                    ValueFormat = "0.00"
                                };
                                // Source data is read at the original interval type, one row for
                                // each timestamp and value.
                                foreach (var pointData in _chartController.GetSourceData(chartName, seriesName, intervalTypeBak))
                                {
                                    exportInfo.Data.Add(new DataModel()
                                    {
                                        TradingTime = pointData.Key,
                                        Value = pointData.Value,
                                    });
                                }

                                exportInfoList.Add(exportInfo);
                            }
                        }

                        ExcelHelper.Export(path, exportInfoList, false);

                        // The overlay flags distinguish success (false, true) from failure (false,
                        // false) in the catch below.
                        View?.ShowExporting(false, true);
                    }
                    catch (Exception ex)
                    {
                        View?.ShowExporting(false, false);
                        WriteLog($"{ex}", true);
                    }
                });
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        #region 公式輸入相關方法
        private void AddFormulaItem(FormulaItem formulaItem)
        {
            // FormulaItems is bound, and these helpers are also called from the background confirm
            // task, so changes go through the UI thread.
            Application.Current.Dispatcher.Invoke(() => FormulaItems.Add(formulaItem));
        }

        private void RemoveFormulaItem(FormulaItem formulaItem)
        {
            Application.Current.Dispatcher.Invoke(() => FormulaItems.Remove(formulaItem));
        }

        private bool IsFormulaItemOnEdit(FormulaItem formulaItem)
        {
            // Replaces the first selected item whose type matches the new item and returns true.
            // Selected items of the other type are deselected along the way; false means nothing
            // was replaced.
            for (int i = 0; i < FormulaItems.Count; i++)
            {
                if (FormulaItems[i].IsSelectedToEdit)
                {
                    if (FormulaItems[i].Type == formulaItem.Type)
                    {
                        Application.Current.Dispatcher.Invoke(() => FormulaItems[i] = formulaItem);
                        return true;
                    }

                    FormulaItems[i].IsSelectedToEdit = false;
                }
            }

            return false;
        }
        #endregion

        public void UpdateLineMonth(string lineName)
        {
            try
            {
                // Only line names registered by the tree builders have month choices; others open
                // nothing.
                if (!lineNameToTreeDict.ContainsKey(lineName))
                {
                    return;
                }

                var selectionMenuInfos = new ObservableCollection<SelectionMenuInfo>();

                // Offers every sibling of the line under its tree header as a choice, with the
                // current line checked.
                foreach (var item in lineNameToTreeDict[lineName])
                {
                    var symbol = item.Value;
                    string displayName;
                    if (_monthBySymbol.TryGetValue(symbol, out var month))
                    {
                        // The recorded month is shown without its first two characters, for
                        // example "202406" displays as "2406"; otherwise the fifth symbol segment
                        // is used the same way, or the leaf name.
                        displayName = month.Substring(2);
                    }
                    else
                    {
                        var split = symbol.Split('.');
                        displayName = split.Length >= 5 ? split[4].Substring(2) : item.Content;
                    }

                    selectionMenuInfos.Add(new SelectionMenuInfo()
                    {
                        SelectedLineName = lineName,
                        LineName = item.Content,
                        Symbol = symbol,
                        DisplayName = displayName,
                        IsChecked = item.Content == lineName,
                    });
                }

                // Five choices fit in a row: 7 choices need Ceiling(7 / 5) = 2 rows.
                SelectionMenuRow = (int)Math.Ceiling(selectionMenuInfos.Count / 5d);
                SelectionMenuInfos = selectionMenuInfos;
                IsShowMonthMenu = true;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        public void UpdateChartFormula(string chartName)
        {
            try
            {
                // Opens the formula card for a pane. FormulaItems is bound to the pane's own
                // collection, and a snapshot of its items is kept for cancel.
                SelectedChartPaneName = chartName;
                FormulaItems = chartNameToManagerDict[chartName].FormulaItems;
                CalculateAfterPercentage = chartNameToManagerDict[chartName].CalculateAfterPercentage;
                formulaItemsBackup = new List<FormulaItem>(FormulaItems);
                IsShowFormulaSettingCard = true;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        public void RemoveAllChildInTreeMenu()
        {
            try
            {
                // Collapses every header and removes its children; ToList is needed because
                // removing children changes TreeMenuItems during the loop.
                foreach (var item in TreeMenuItems.Where(i => i.IsHeader).ToList())
                {
                    item.IsUnfold = false;
                    foreach (var child in item.ChildList)
                    {
                        Application.Current.Dispatcher.Invoke(() => TreeMenuItems.Remove(child));
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        #region SDK
        private string GetUnderlying_F(string symbol)
        {
            // Looks up the underlying future by appending ".C" to the symbol; if nothing is found
            // the input symbol is returned unchanged.
            string output = Util.GetUnderlying_F(symbol + ".C");
            if (!string.IsNullOrEmpty(output))
            {
                return output;
            }

            return symbol;
        }
        #endregion


        /// <summary>
        /// 取得公式設置中設置的Symbol與運算符號
        /// </summary>
        /// <param name="formulaItems"></param>
        /// <param name="calculateAfterPercentage"></param>
        /// <returns></returns>
        private SpreadInfo GetFormulaItemsSpreadInfo(IEnumerable<FormulaItem> formulaItems, bool calculateAfterPercentage)
        {
            // Operands fill SymbolA to SymbolE and operators Op1 to Op4 in order; [A, -, B] gives
            // SymbolA = A, Op1 = "-", SymbolB = B. Items beyond those slots are ignored.
            var _spreadInfo = new SpreadInfo();
            _spreadInfo.CalculateAfterPercentage = calculateAfterPercentage;
            try
            {
                int symbolIndex = 0;
                int opIndex = 0;
                foreach (var element in formulaItems)
                {
                    if (element.Type == FormulaItemType.Operand)
                    {
                        switch (symbolIndex)
                        {
                            case 0:
                                _spreadInfo.SymbolA = element.Value;
                                break;
                            case 1:
                                _spreadInfo.SymbolB = element.Value;
                                break;
                            case 2:
                                _spreadInfo.SymbolC = element.Value;
                                break;
                            case 3:
                                _spreadInfo.SymbolD = element.Value;
                                break;
                            case 4:
                                _spreadInfo.SymbolE = element.Value;

                                break;
                        }

                        symbolIndex++;
                    }
                    else
                    {
                        switch (opIndex)
                        {
                            case 0:
                                _spreadInfo.Op1 = element.Value;
                                break;
                            case 1:
                                _spreadInfo.Op2 = element.Value;
                                break;
                            case 2:
                                _spreadInfo.Op3 = element.Value;
                                break;
                            case 3:
                                _spreadInfo.Op4 = element.Value;
                                break;
                        }

                        opIndex++;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            return _spreadInfo;
        }

        private string GetSpreadSymbol(SpreadInfo spreadInfo)
        {
            // Composes the spread symbol as the mode's header followed by operands and operators;
            // unset parts are null and add nothing, so [A, -, B] gives header + "A-B", plus "%" in
            // percentage mode.
            var header = Mode == Mode.Iv ? GlobalDefine.GREEKS_HEADER : GlobalDefine.SPREAD_HEADER;

            var symbol = header +
                          spreadInfo.SymbolA +
                          spreadInfo.Op1 +
                          spreadInfo.SymbolB +
                          spreadInfo.Op2 +
                          spreadInfo.SymbolC +
                          spreadInfo.Op3 +
                          spreadInfo.SymbolD +
                          spreadInfo.Op4 +
                          spreadInfo.SymbolE;
            if (spreadInfo.CalculateAfterPercentage)
            {
                symbol += "%";
            }
            return symbol;
        }

        /// <summary>
        /// 設定價差商品
        /// </summary>
        private SpreadSetting EditSpread(SpreadInfo spreadInfo)
        {
            try
            {
                // Picks the longest formula the set operators allow; with only Op1 = "-" it is
                // "A.Price-B.Price", and with no operator just "A.Price".
                string formula = "A.Price";
                if (spreadInfo.Op4 != null)
                {
                    formula = $"A.Price{spreadInfo.Op1}B.Price{spreadInfo.Op2}C.Price{spreadInfo.Op3}D.Price{spreadInfo.Op4}E.Price";
                }
                else if (spreadInfo.Op3 != null)
                {
                    formula = $"A.Price{spreadInfo.Op1}B.Price{spreadInfo.Op2}C.Price{spreadInfo.Op3}D.Price";
                }
                else if (spreadInfo.Op2 != null)
                {
                    formula = $"A.Price{spreadInfo.Op1}B.Price{spreadInfo.Op2}C.Price";
                }
                else if (spreadInfo.Op1 != null)
                {
                    formula = $"A.Price{spreadInfo.Op1}B.Price";
                }

                if (spreadInfo.CalculateAfterPercentage)
                {
                    // Percentage mode is marked by a leading "%", for example "%A.Price-B.Price".
                    formula = formula.Insert(0, "%");
                }

                var symbol = GetSpreadSymbol(spreadInfo);

                var spreadSetting = new SpreadSetting
                {
                    Symbol = symbol,
                    SymbolName = symbol,
                    SymbolA = spreadInfo.SymbolA,
                    SymbolB = spreadInfo.SymbolB,
                    SymbolC = spreadInfo.SymbolC,
                    SymbolD = spreadInfo.SymbolD,
                    SymbolE = spreadInfo.SymbolE,
                    Formula = formula
                };

                WriteLog($"Symbol={spreadSetting.Symbol}, SymbolName={spreadSetting.SymbolName}, SymbolA={spreadSetting.SymbolA}, SymbolB={spreadSetting.SymbolB}, SymbolC={spreadSetting.SymbolC}, SymbolD={spreadSetting.SymbolD}, SymbolE={spreadSetting.SymbolE}, Formula={formula}");
                // The definition is registered with the Greeks service so the composed symbol can
                // be subscribed; the method returns null if building or registering throws.
                greeksService.EditSpread(spreadSetting);

                return spreadSetting;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            return null;
        }

        public void SetPriceLabelDisplayType(YAxisDisplayType yAxisDisplayType)
        {
            // Sets the controller's price label mode directly without going through the
            // dispatcher.
            _chartController.YAxisDisplayType = yAxisDisplayType;
        }

        #region Log
        private void WriteLog(string logMessage = "", bool isException = false, [CallerMemberName] string caller = "")
        {
            // Log lines take the form "[UniKey][IntercommoditySpreadViewModel]Caller() message",
            // where the caller name is filled in automatically with the calling member's name.
            IntercommoditySpreadModule.WriteLog($"[{UniKey}][IntercommoditySpreadViewModel]{caller}() {logMessage}", isException);
        }
        #endregion


    }
}
