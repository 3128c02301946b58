/*
 * Drives a volatility and price trend chart for one option class. It picks an adapter from the
 * mode string, creates one chart line per symbol, and asks the adapter for minute and second
 * history per line. The quote service callbacks that answer are mapped back to lines through
 * per-line GUID piecewise keys, turned into points and pushed into the TimelineChartController.
 * Four maps keyed by line name (symbol, real-time flag, history-query info, spread info) plus
 * LineNamesList form the shared state, and CreateLine and DeleteLine keep them together.
 * DecideModeAdapter must run before RegisterCallBack and before any adapter work, because which
 * events are hooked depends on the adapter's type. The view model also saves and restores its
 * whole layout as JSON, rebuilds every line on refresh and exports the chart data to Excel.
 */
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using QuikVol.Adapters;
using QuikVol.Commands;
using RelayCommand = Puzzle.Predefine.Command.RelayCommand;
using QuikVol.Enums;
using QuikVol.Interfaces;
using QuikVol.Models;
using QuikVol.Utilities;
using QuikVol.Views;
using SciChart.Charting.Visuals.Axes;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Threading;
using Microsoft.Win32;
using M2UIControl.Enums;
using M2UIControl.Controller;
using M2UIControl.Models;
using M2UIControl.ViewModels;
using System.Threading.Tasks;
using System.Windows.Threading;
using TCoreAPI;

namespace QuikVol.ViewModels
{
    /// <summary>
    /// View model for one chart widget. Background tasks, quote-service callbacks and the UI thread
    /// all touch its state, which is why the per-line maps are concurrent dictionaries and each
    /// data callback has its own semaphore.
    /// </summary>
    public class QuikVolViewModel : BindableBase, IDisposable
    {
        #region 常數
        /// <summary>
        /// Palette group names handed to SeriesColorManager.SetGroup: the Dark theme uses this one
        /// and any other theme uses LIGHT_THEME_GROUP.
        /// </summary>
        private const string DARK_THEME_GROUP = "Group_1";
        private const string LIGHT_THEME_GROUP = "Group_2";
        #endregion

        #region ReadOnly
        /// <summary>
        /// Taken once from the module when the object is built. Every history and real-time
        /// subscription, cache removal and event hookup in this class goes through this one
        /// service.
        /// </summary>
        private readonly IQuoteService quoteService = QuikVolModule.QuoteService;
        #endregion

        #region 狀態
        /// <summary> 選單中目前選取的月份 </summary>
        private string menuSelectedMonth;
        /// <summary> 是否可開始加入資料 </summary>
        private bool isReadyToAddData;
        /// <summary> 是否可執行刷新 </summary>
        private bool canRefreshData = true;
        #endregion

        #region 屬性
        /// <summary> 變數名稱 </summary>
        public string VarietyName { get; set; } = "";
        /// <summary> 商品類別代號 </summary>
        public string ClassTypeInfoCode { get; set; } = "";
        /// <summary> 交易所代號 </summary>
        public string ExchangeCode { get; set; } = "";
        public string UniKey { get; set; }
        /// <summary>
        /// Prefix placed on every log line by WriteLog. For example, ClassTypeInfoCode "ABC" and
        /// UniKey "1" give "ABC-1". Before Initial fills ClassTypeInfoCode, the code is empty, so
        /// UniKey alone is used.
        /// </summary>
        public string LogUniKey
        {
            get
            {
                if (string.IsNullOrEmpty(ClassTypeInfoCode))
                {
                    return UniKey;
                }
                return $"{ClassTypeInfoCode}-{UniKey}";
            }
        }
        public string SymbolType { get; set; } = "";
        public QuikVolView View { get; set; }
        /// <summary> 平值跨式組合權登金顯示方式 </summary>
        public int ATMStraddleDisplayType { get; set; }
        /// <summary> 所屬模式 </summary>
        public ModeEnum Mode { get; set; }
        /// <summary> 每條線的名稱串列 </summary>
        public List<string> LineNamesList { get; set; }
        /// <summary> 線是否為即時訂閱狀態 </summary>
        public ConcurrentDictionary<string, bool> IsSubRealTimeByLineName { get; set; }
        /// <summary> 線與商品代號的對照表 </summary>
        private ConcurrentDictionary<string, string> SymbolByLineName { get; set; }
        /// <summary> 線與價差商品資訊對照表 </summary>
        private ConcurrentDictionary<string, SpreadInfo> SpreadInfoByLineName { get; set; }
        /// <summary> 線與訂閱商品資訊對照表 </summary>
        private ConcurrentDictionary<string, Dictionary<IntervalType, SubHistoryInfo>> SubInfoByLineNameAndIntervalType { get; set; }

        /// <summary> 趨勢圖表主控制項的ViewModel </summary>
        private TimelineChartController _chartController;
        /// <summary> 趨勢圖表主控制項的ViewModel </summary>
        public TimelineChartController ChartController
        {
            get => _chartController;
            set => SetProperty(ref _chartController, value);
        }

        /// <summary> 當前日K收盤時間點 </summary>
        private DateTime _dayIntervalClosingTime;
        /// <summary> 當前日K收盤時間點 </summary>
        public DateTime DayIntervalClosingTime
        {
            get => _dayIntervalClosingTime;
            // Only the clock time is compared. A value with a new date but the same hour and
            // minute is ignored and not stored. When the time does change, all Day-interval data
            // built with the old closing time is dropped.
            set
            {
                if (_dayIntervalClosingTime.TimeOfDay == value.TimeOfDay)
                {
                    return;
                }
                _dayIntervalClosingTime = value;
                if (_chartController != null)
                {
                    IntervalType[] needClearData = new IntervalType[] { IntervalType.Day };
                    // If the chart is showing the Day interval, lines and source data are both
                    // cleared and CheckNeedMoreData is called straight away. Otherwise only each
                    // line's cached Day source data is cleared, so the data is rebuilt when the
                    // user switches to Day.
                    if (_chartController.IntervalType == IntervalType.Day)
                    {
                        _chartController.ClearAllLineAndSourceData(VarietyName, needClearData);
                        _chartController.CheckNeedMoreData();
                    }
                    else
                    {
                        foreach (var item in _chartController.GetAllLineName(VarietyName))
                        {
                            _chartController.ClearSourceData(VarietyName, item, needClearData);
                        }
                    }
                }
            }
        }

        /// <summary> 商品內容物件 </summary>
        private ClassTypeInfo _typeInfo;
        /// <summary> 線段顏色管理者 </summary>
        private SeriesColorManager _seriesColorManager;

        private ObservableCollection<SelectionMenuInfo> _selectionMenuInfos;
        /// <summary> 個別線段控制項的選單內容 </summary>
        public ObservableCollection<SelectionMenuInfo> SelectionMenuInfos
        {
            get => _selectionMenuInfos;
            set => SetProperty(ref _selectionMenuInfos, value);
        }

        private ObservableCollection<string> _selectionMenuCallPutValues;
        /// <summary> 個別線段控制項的選單內容 </summary>
        public ObservableCollection<string> SelectionMenuCallPutValues
        {
            get => _selectionMenuCallPutValues;
            set => SetProperty(ref _selectionMenuCallPutValues, value);
        }

        private int _selectionMenuColumn;
        /// <summary> 個別線段控制項的選單內容 </summary>
        public int SelectionMenuColumn
        {
            get => _selectionMenuColumn;
            set
            {
                // Values below 2 are raised to 2. For example, OnShowCallPutValuesCommand
                // computing ceil(15 / 20.0) = 1 ends up with 2 columns.
                if (value < 2)
                {
                    value = 2;
                }
                SetProperty(ref _selectionMenuColumn, value);
            }
        }


        /// <summary> 適配器 </summary>
        private AdapterBase _adapter;
        /// <summary> 適配器 的唯讀介面 </summary>
        public AdapterBase Adapter { get => _adapter; }
        #endregion

        #region 控制項狀態與按鈕事件
        private bool _isShowPopupMenu = false;
        public bool IsShowPopupMenu
        {
            get => _isShowPopupMenu;
            set
            {
                if (_isShowPopupMenu == value)
                {
                    return;
                }
                SetProperty(ref _isShowPopupMenu, value);
            }
        }

        private bool _isShowAlertCard = false;
        public bool IsShowAlertCard
        {
            get => _isShowAlertCard;
            set
            {
                // Showing the alert card always unlocks the screen, even when the card is already
                // visible and the equality check below returns early.
                if (value)
                {
                    IsLockScreen = false;
                }
                if (_isShowAlertCard == value)
                {
                    return;
                }
                SetProperty(ref _isShowAlertCard, value);
            }
        }

        private bool _isShowManualSelectionItem = true;
        public bool IsShowManualSelectionItem
        {
            get => _isShowManualSelectionItem;
            set
            {
                if (_isShowManualSelectionItem == value)
                {
                    return;
                }
                SetProperty(ref _isShowManualSelectionItem, value);
            }
        }

        private bool _isLockScreen = false;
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

        private string _alertMessage = "";
        public string AlertMessage
        {
            get => _alertMessage;
            set => SetProperty(ref _alertMessage, value);
        }

        private bool _isBackgroundExporting = false;
        public bool IsBackgroundExporting
        {
            get => _isBackgroundExporting;
            set => SetProperty(ref _isBackgroundExporting, value);
        }

        private string _exportingMessage = "";
        public string ExportingMessage
        {
            get => _exportingMessage;
            set => SetProperty(ref _exportingMessage, value);

        }
        #endregion

        #region 主題顏色
        private ThemeColor _themeColor;
        public ThemeColor ThemeColor
        {
            get { return _themeColor; }
            set
            {
                // UpdateThemeColor runs only when SetProperty reports a real change. It recolors
                // every line and writes the choice to the user setting file. The initialization
                // paths therefore write _themeColor directly and raise the change by hand, which
                // avoids both effects.
                if (SetProperty(ref _themeColor, value))
                {
                    UpdateThemeColor(value);
                }
            }
        }
        #endregion

        #region 輸出圖表
        /// <summary> 輸出圖表到 Excel </summary>
        public ICommand ExportDataCommand { get; set; }

        /// <summary> 顯示逐筆的 CallPut </summary>
        public ICommand ShowCallPutValuesCommand { get; set; }

        /// <summary> 新增線段的動作，不會判斷線段是否已存在 </summary>
        public ICommand CreateNewLineCommand { get; set; }

        /// <summary> 刷新數值 </summary>
        public ICommand RefreshCommand { get; set; }
        #endregion

        #region 數據鎖
        /// <summary> 收到IV趨勢資料時的數據鎖，確保處理數據的程式端不同時執行 </summary>
        private readonly SemaphoreSlim On1SecIvData_lock = new SemaphoreSlim(1, 1);
        /// <summary> 收到IV趨勢資料時的數據鎖，確保處理數據的程式端不同時執行 </summary>
        private readonly SemaphoreSlim OnMinIvData_lock = new SemaphoreSlim(1, 1);
        /// <summary> 收到IV趨勢資料時的數據鎖，確保處理數據的程式端不同時執行 </summary>
        private readonly SemaphoreSlim OnGreeksData_lock = new SemaphoreSlim(1, 1);
        /// <summary> 收到即時趨勢資料時的數據鎖，確保處理數據的程式端不同時執行 </summary>
        private readonly SemaphoreSlim On1SecGreeksData_lock = new SemaphoreSlim(1, 1);
        /// <summary> 收到即時趨勢資料時的數據鎖，確保處理數據的程式端不同時執行 </summary>
        private readonly SemaphoreSlim OnMinGreeksData_lock = new SemaphoreSlim(1, 1);
        /// <summary> 收到即時走勢資料時的數據鎖，確保處理數據的程式端不同時執行 </summary>
        private readonly SemaphoreSlim On1SecData_lock = new SemaphoreSlim(1, 1);
        /// <summary> 收到即時走勢資料時的數據鎖，確保處理數據的程式端不同時執行 </summary>
        private readonly SemaphoreSlim OnMinKData_lock = new SemaphoreSlim(1, 1);
        /// <summary> 收到即時走勢資料時的數據鎖，確保處理數據的程式端不同時執行 </summary>
        private readonly SemaphoreSlim OnQuoteData_lock = new SemaphoreSlim(1, 1);
        /// <summary> 執行新增歷史數據的數據鎖，確保處理數據的程式端不同時執行 </summary>
        private readonly SemaphoreSlim AddNewHistoryQuery_lock = new SemaphoreSlim(1, 1);
        #endregion

        #region 建構子
        /// <summary>
        /// Everything starts empty. IsLockScreen starts true, so the UI stays locked until
        /// something clears it, such as the end of SubDaySmileData or showing the alert card. The
        /// commands are wired to the private handlers in the Excel region.
        /// </summary>
        public QuikVolViewModel()
        {
            _chartController = new TimelineChartController();
            _selectionMenuInfos = new ObservableCollection<SelectionMenuInfo>();
            _selectionMenuCallPutValues = new ObservableCollection<string>();
            IsLockScreen = true;
            LineNamesList = new List<string>();
            IsSubRealTimeByLineName = new ConcurrentDictionary<string, bool>();
            SymbolByLineName = new ConcurrentDictionary<string, string>();
            SpreadInfoByLineName = new ConcurrentDictionary<string, SpreadInfo>();
            SubInfoByLineNameAndIntervalType = new ConcurrentDictionary<string, Dictionary<IntervalType, SubHistoryInfo>>();
            ShowCallPutValuesCommand = new RelayCommand<SelectionMenuInfo>(OnShowCallPutValuesCommand);
            CreateNewLineCommand = new RelayCommand<string>(OnCreateNewLineCommand);
            RefreshCommand = new RelayCommand(OnRefreshCommand);
            ExportDataCommand = new RelayCommand(OnExportDataCommand);
        }
        #endregion

        #region 方法
        /// <summary> 初始化，Mode是從Process所指派的，當Mode是Null或空的，會直接返回不做任何事情，不然就會拋出Exception </summary>
        public void Initial(ClassTypeInfo typeInfo, string mode)
        {
            // Fresh-start path, with no saved layout. The order matters: identity fields first,
            // then the adapter, then the color manager (which needs the adapter), the theme,
            // callbacks that branch on the adapter type, the chart controller (which reads adapter
            // flags), and finally the adapter work on a background task. Any exception, including
            // an unknown mode name, is logged and stops the remaining steps.
            try
            {
                // An empty message still records the caller name, so the log shows that Initial
                // was entered.
                WriteLog("", false);
                _typeInfo = typeInfo;
                ClassTypeInfoCode = typeInfo.Code;
                VarietyName = typeInfo.Name;
                ExchangeCode = typeInfo.ExchangeInfo.Code;
                SymbolType = typeInfo.SymbolType.ToString();
                if (string.IsNullOrEmpty(mode))
                {
                    WriteLog($"mode is null or empty");
                    return;
                }
                // First() throws when the class has no symbols. The catch below logs it and
                // initialization ends before any adapter is chosen.
                string underlying = Util.GetUnderlying(_typeInfo.SymbolInfoHashSet.First().Symbol);
                // Enum.Parse throws for a name that is not a ModeEnum member. A parsed value that
                // the switch in DecideModeAdapter does not handle leaves _adapter null, and the
                // later steps that use it then throw and are logged.
                DecideModeAdapter((ModeEnum)Enum.Parse(typeof(ModeEnum), mode));
                _seriesColorManager = new SeriesColorManager(_adapter, typeInfo.MonthList);
                ThemeColor type = ThemeColor.Dark;
                // The theme is stored per mode in the user setting file under the key
                // "<Mode>_ThemeColorType". A missing entry falls back to the "Dark" default passed
                // to ReadString, and unparsable text falls back to Dark through TryParse.
                if (!Enum.TryParse(Util.ReadString("QuikVol", $"{Mode}_ThemeColorType", ThemeColor.Dark.ToString(), GlobalDefine.USER_SETTING_PATH, "utf-8"), out type))
                {
                    type = ThemeColor.Dark;
                }
                _seriesColorManager.SetGroup(type == ThemeColor.Dark ? DARK_THEME_GROUP : LIGHT_THEME_GROUP);
                // The backing field is written instead of the property. The property setter would
                // call UpdateThemeColor, which recolors lines that do not exist yet and rewrites
                // the setting just read.
                _themeColor = type;
                RaisePropertyChanged(nameof(ThemeColor));
                // Must come after DecideModeAdapter, because RegisterCallBack chooses IV events or
                // price events by testing the adapter's type.
                RegisterCallBack();
                InitializeChartController(underlying);
                InitializeAdapter(typeInfo);
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
        }

        /// <summary> 初始化Adapter，使用非同步是因為可能要等很久 </summary>
        private void InitializeAdapter(ClassTypeInfo typeInfo)
        {
            // Runs off the calling thread. Until the loop below finishes, isReadyToAddData is
            // false, which keeps AddNewHistoryQueryInternal waiting so that no history request
            // goes out for a half-built line set.
            _ = Task.Run(() =>
            {
                try
                {
                    if (_adapter == null)
                    {
                        WriteLog($"_adapter is null");
                        return;
                    }
                    // Waits with no timeout. If the chart never reports that it is initialized,
                    // this task never continues.
                    SpinWait.SpinUntil(() => { return _chartController.IsChartInitialized; });
                    _adapter.Initial(typeInfo);
                    _adapter.CreateChart(VarietyName);
                    if (_adapter is ISelectionMenu adapter)
                    {
                        // The collection field is passed by read-only reference, and the adapter
                        // fills the same instance that SelectionMenuInfos exposes to the view.
                        adapter.InitializeSelectionMenuInfos(in _selectionMenuInfos);
                    }
                    isReadyToAddData = false;
                    bool hasHOTSeries = false;
                    string firstDefaultLineName = "";
                    foreach (var defaultSymbol in _adapter.DefaultSymbols)
                    {
                        // A symbol counts as hot when its month equals the class's HOT month. Each
                        // default symbol gets a line, but only hot ones are visible. For example,
                        // with defaults in months A, B and C and HOT equal to B, only B's line is
                        // shown.
                        bool isHot = typeInfo.HOT == _adapter.GetSymbolMonth(defaultSymbol);
                        string lineName = _adapter.GetSymbolDisplayName(defaultSymbol, isHot);
                        CreateLine(lineName, defaultSymbol, _seriesColorManager.GetColor(defaultSymbol, lineName));
                        SetLineVisible(lineName, isHot);
                        hasHOTSeries = hasHOTSeries || isHot;
                        if (string.IsNullOrEmpty(firstDefaultLineName))
                        {
                            firstDefaultLineName = lineName;
                        }
                    }
                    // If no default symbol is in the HOT month, the first default line is made
                    // visible, so the chart never starts with every line hidden.
                    if (!hasHOTSeries && !string.IsNullOrEmpty(firstDefaultLineName))
                    {
                        SetLineVisible(firstDefaultLineName, true);
                    }
                    isReadyToAddData = true;
                }
                catch (Exception ex)
                {
                    WriteLog(ex.ToString(), true);
                }
            });
        }

        /// <summary> 初始化，並指派組合字串 </summary>
        public void InitializedByUsingSetting(ClassTypeInfo typeInfo, string mode, string setting)
        {
            // Restore path for a saved layout. Unlike Initial, it does not read the theme from the
            // user file and does not build the color manager or chart controller here. Both come
            // from the setting JSON inside InitializedAdapterByUsingSetting. Callbacks are
            // registered before any line exists.
            try
            {
                WriteLog("", false);
                _typeInfo = typeInfo;
                ClassTypeInfoCode = typeInfo.Code;
                VarietyName = typeInfo.Name;
                ExchangeCode = typeInfo.ExchangeInfo.Code;
                SymbolType = typeInfo.SymbolType.ToString();
                if (string.IsNullOrEmpty(mode))
                {
                    WriteLog($"mode is null or empty");
                    return;
                }
                DecideModeAdapter((ModeEnum)Enum.Parse(typeof(ModeEnum), mode));
                RegisterCallBack();
                InitializedAdapterByUsingSetting(typeInfo, setting);
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
        }

        /// <summary> 將色票初始化為 Mode 的預設值 </summary>
        private void InitializeSeriesColorManager(ThemeColor themeColor, List<string> monthList)
        {
            // Needs _adapter to be set already. The theme comes from the caller, which here is the
            // saved layout, and is written to the backing field so nothing is persisted or
            // recolored yet.
            try
            {
                _seriesColorManager = new SeriesColorManager(_adapter, monthList);
                _seriesColorManager.SetGroup(themeColor == ThemeColor.Dark ? DARK_THEME_GROUP : LIGHT_THEME_GROUP);
                _themeColor = themeColor;
                RaisePropertyChanged(nameof(ThemeColor));
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
        }

        /// <summary> 依據組合字串的設定，初始化Adapter </summary>
        private void InitializedAdapterByUsingSetting(ClassTypeInfo typeInfo, string setting)
        {
            // Returns when the mode produced no adapter. In that case the setting is not applied
            // at all, not even the chart-level part.
            if (_adapter == null)
            {
                WriteLog($"_adapter is null");
                return;
            }
            // Background restore. It waits for the chart, prepares the controller and adapter,
            // applies chart-axis settings, rebuilds the saved lines, adds any new default symbols,
            // then hands the rest of the JSON to InitializeChartControllerBySetting.
            _ = Task.Run(() =>
            {
                try
                {
                    WriteLog($"MonthList: " + string.Join(", ", typeInfo.MonthList));
                    SpinWait.SpinUntil(() => { return _chartController.IsChartInitialized; });
                    // 設定物件、陣列初始化
                    string underlying = Util.GetUnderlying(_typeInfo.SymbolInfoHashSet.First().Symbol);
                    // "LineStatus" is required. If it is missing, the ToString call throws, the
                    // outer catch logs it and no line is restored, but
                    // InitializeChartControllerBySetting below still runs because it sits after
                    // that catch.
                    JObject settingJson = JObject.Parse(setting);
                    JArray lineStatusArray = JArray.Parse(settingJson["LineStatus"].ToString());
                    HashSet<string> defaultSymbolHash = new HashSet<string>();

                    InitializeChartController(underlying);
                    _adapter.Initial(typeInfo);
                    _adapter.CreateChart(VarietyName);
                    if (_adapter is ISelectionMenu adapter)
                    {
                        adapter.InitializeSelectionMenuInfos(in _selectionMenuInfos);
                    }
                    // A missing or null "ThemeColor" gives Dark. A present value that parses as a
                    // ThemeColor name is used, and any other text falls back to Dark.
                    InitializeSeriesColorManager(settingJson["ThemeColor"]?.Value<string>() == null ?
                        ThemeColor.Dark : Enum.TryParse(settingJson["ThemeColor"].Value<string>(), out ThemeColor settingThemeColor) ?
                        settingThemeColor : ThemeColor.Dark, typeInfo.MonthList);
                    // Axis modes and DefaultSymbols have their own try, so a bad entry here is
                    // only logged and the lines are still restored. Each ChartMode key is read
                    // together with its AutoRange key, so a layout with one key but not the other
                    // throws and skips the rest of this block, DefaultSymbols included.
                    try
                    {
                        TechnicalChartViewModel primaryYAxisChart = _chartController.GetChart(VarietyName);
                        if (primaryYAxisChart != null)
                        {
                            if (settingJson.ContainsKey("PrimaryAxisChartMode"))
                            {
                                ChartMode primaryChartMode = (ChartMode)Enum.Parse(typeof(ChartMode), settingJson["PrimaryAxisChartMode"].ToString());
                                AutoRange primaryAutoRange = (AutoRange)Enum.Parse(typeof(AutoRange), settingJson["PrimaryAutoRange"].ToString());
                                primaryYAxisChart.PrimaryAxisChartMode = primaryChartMode;
                                primaryYAxisChart.PrimaryAutoRange = primaryAutoRange;
                            }

                            if (settingJson.ContainsKey("SecondaryAxisChartMode"))
                            {
                                ChartMode secondaryChartMode = (ChartMode)Enum.Parse(typeof(ChartMode), settingJson["SecondaryAxisChartMode"].ToString());
                                AutoRange secondaryAutoRange = (AutoRange)Enum.Parse(typeof(AutoRange), settingJson["SecondaryAutoRange"].ToString());
                                primaryYAxisChart.SecondaryAxisChartMode = secondaryChartMode;
                                primaryYAxisChart.SecondaryAutoRange = secondaryAutoRange;
                            }
                        }

                        if (settingJson.ContainsKey("DefaultSymbols"))
                        {
                            // GetSetting stores the adapter's defaults joined by commas. For
                            // example, "A,B" becomes {A, B}. The set is used below to add only
                            // default symbols that did not exist when the layout was saved.
                            defaultSymbolHash = new HashSet<string>(settingJson["DefaultSymbols"].Value<string>().Split(','));
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex.ToString(), true);
                    }
                    string symbolNotFoundAlert = "";
                    // Blocks history requests and the UI while lines are being recreated.
                    isReadyToAddData = false;
                    IsLockScreen = true;
                    foreach (JToken lineStatus in lineStatusArray)
                    {
                        string symbol = lineStatus["Symbol"].Value<string>();
                        // Symbols whose months are gone from the current month list are not
                        // recreated. Their text is collected for the alert message instead.
                        if (_adapter.CheckSymbolExpired(symbol, typeInfo.MonthList, out string expiredSymbols))
                        {
                            symbolNotFoundAlert += expiredSymbols;
                        }
                        else
                        {
                            // Older layouts may have no YAxisId or StyleType. They default to
                            // "PrimaryAxis" and AutoColor.
                            string yAxisId = lineStatus["YAxisId"]?.Value<string>() == null ? "PrimaryAxis" : lineStatus["YAxisId"].Value<string>();
                            string[] symbolInfos = symbol.Split('.');
                            bool isHot = typeInfo.HOT == _adapter.GetSymbolMonth(symbol);
                            SeriesStyleType styleType = (SeriesStyleType)Enum.Parse(typeof(SeriesStyleType), lineStatus["StyleType"]?.Value<string>() == null ? SeriesStyleType.AutoColor.ToString() : lineStatus["StyleType"].Value<string>());
                            string lineName = lineStatus["LineName"].Value<string>();
                            // The hot marker is normalized because the HOT month may differ from
                            // when the layout was saved. A saved "X *" that is no longer hot
                            // becomes "X", and a newly hot "Y" becomes "Y *".
                            if (!isHot && lineName.EndsWith(" *"))
                            {
                                lineName = lineName.Remove(lineName.Length - 2);
                            }
                            else if (isHot && !lineName.EndsWith(" *"))
                            {
                                lineName += " *";
                            }
                            bool isVisible = lineStatus["IsVisible"].Value<bool>();
                            string spreadInfoString = lineStatus["Spread"].Value<string>();
                            // The saved color is parsed but replaced by the current palette color
                            // when the style is AutoColor, so auto-colored lines follow the theme.
                            // Only lines with another style keep their saved color.
                            Color color = QuikVol.Utilities.GlobalFunctions.ConvertStringToColor(lineStatus["Color"].Value<string>());
                            if (styleType == SeriesStyleType.AutoColor)
                            {
                                color = _seriesColorManager.GetColor(symbol, lineName);
                            }
                            // A non-empty Spread value is split on commas, and the first two parts
                            // become the two legs. Fewer than two parts throws, and the outer
                            // catch then ends the whole restore loop. Adapters that do not
                            // implement ISpread ignore the spread and get a plain line.
                            if (spreadInfoString != "" && _adapter is ISpread ISpreadAdapter)
                            {
                                symbolInfos = spreadInfoString.Split(',');
                                SpreadInfo spreadInfo = new SpreadInfo
                                {
                                    SymbolA = symbolInfos[0],
                                    SymbolB = symbolInfos[1]
                                };
                                ISpreadAdapter.EditSpreadSetting(spreadInfo);
                                CreateLine(lineName, symbol, color, spreadInfo);
                            }
                            else
                            {
                                CreateLine(lineName, symbol, color);
                            }
                            // These are applied after CreateLine. Because CreateLine returns early
                            // on a duplicate name, a repeated LineStatus entry only re-applies
                            // axis, visibility and style to the existing line.
                            SetLineAxisId(lineName, yAxisId);
                            SetLineVisible(lineName, isVisible);
                            SetLineStyleType(lineName, styleType);
                        }
                    }
                    // Only defaults absent from the saved DefaultSymbols list and not already
                    // present as lines are added. Of those, only the one at index 0 of
                    // DefaultSymbols is made visible.
                    for (int i = 0; i < _adapter.DefaultSymbols.Count; i++)
                    {
                        string defaultSymbol = _adapter.DefaultSymbols[i];
                        if (!defaultSymbolHash.Contains(defaultSymbol))
                        {
                            bool isHot = typeInfo.HOT == _adapter.GetSymbolMonth(defaultSymbol);
                            string lineName = _adapter.GetSymbolDisplayName(defaultSymbol, isHot);
                            if (!LineNamesList.Contains(lineName))
                            {
                                CreateLine(lineName, defaultSymbol, _seriesColorManager.GetColor(defaultSymbol, lineName));
                                SetLineVisible(lineName, i == 0);
                                // Lines whose names contain W1 to W5 are moved to index 1 when the
                                // adapter is AdapterForModeSix and to index 0 otherwise. The move
                                // runs through the dispatcher because the controller's line
                                // collection is bound to the view.
                                if (lineName.Contains("W1") || lineName.Contains("W2") || lineName.Contains("W3") || lineName.Contains("W4") || lineName.Contains("W5"))
                                {
                                    if (_adapter is AdapterForModeSix)
                                    {
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            _chartController.ChangeLineIndex(VarietyName, lineName, 1);
                                        });
                                    }
                                    else
                                    {
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            _chartController.ChangeLineIndex(VarietyName, lineName, 0);
                                        });
                                    }
                                }
                            }
                        }
                    }
                    // Requests may run again from here on. When symbols were dropped, only the
                    // alert text is set here and the first remaining line is forced visible. An
                    // empty LineNamesList makes that index throw, which is caught and logged.
                    isReadyToAddData = true;
                    if (!string.IsNullOrEmpty(symbolNotFoundAlert))
                    {
                        AlertMessage = QuikVolModule.LanguageSupport.GetString("QuikVol.AlertCard.SymbolsRemovedAlert");
                        AlertMessage += symbolNotFoundAlert;
                        SetLineVisible(LineNamesList[0], true);
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(ex.ToString(), true);
                }
                // Runs whether or not the restore above succeeded, since it follows the catch.
                InitializeChartControllerBySetting(setting);
            });
        }

        /// <summary> 初始化 TimelineChartController 的物件，並將綁定判斷在同一個階段，避免物件與綁定策略不同步的問題 </summary>
        private void InitializeChartController(string symbol)
        {
            // All controller settings are applied on the UI thread. The second interval appears
            // only when the permission string is exactly "1". The add and delete line buttons both
            // follow the adapter's IsShowAddingButton flag. _adapter must be non-null here.
            Application.Current.Dispatcher.Invoke(() =>
            {
                string permissionString = QuikVolModule.GobalSetting.GetWidgetPermission("QuikVol-AllowSec");
                _chartController.InjectQuoteService(quoteService);
                _chartController.SetSymbol(symbol);
                _chartController.IsShowSecInterval = permissionString == "1";
                _chartController.IsShowAddNewLineButton = _adapter.IsShowAddingButton;
                _chartController.IsShowDeleteLineButton = _adapter.IsShowAddingButton;
                _chartController.IsShowIntervalTypeDayButton = _adapter.IsShowIntervalTypeDayButton;
                _chartController.IsShowSwitchButton = true;
                _chartController.IsShowDeleteChartButton = false;
                _chartController.IsShowTitle = false;
                _chartController.SwitchButtonTooltip = QuikVolModule.LanguageSupport.GetString("QuikVol.SortLine");
            });
        }

        /// <summary> 依據組合字串的設定，初始化 ChartController </summary>
        private void InitializeChartControllerBySetting(string setting)
        {
            // Applies the chart-level part of a saved layout. IntervalType, Mode, Interval,
            // TimeAmount and FixedDays are required: any missing key throws, is logged, and stops
            // the steps after it.
            if (string.IsNullOrEmpty(setting))
            {
                return;
            }
            try
            {
                JObject settingJson = JObject.Parse(setting);
                string intervalTypeString = settingJson["IntervalType"].ToString();
                string modeString = settingJson["Mode"].ToString();
                IntervalType intervalType = (IntervalType)Enum.Parse(typeof(IntervalType), intervalTypeString);
                ChartMode chartMode = (ChartMode)Enum.Parse(typeof(ChartMode), modeString);
                _chartController.SetDisplayInterval(settingJson["Interval"].Value<int>(), intervalType);
                _chartController.SetMode(chartMode);
                // The three cross-line flags have their own try, so a layout without them still
                // gets its zoom applied.
                Application.Current.Dispatcher.Invoke(() =>
                 {
                     try
                     {
                         _chartController.ChartCrossLineVisible = settingJson["ChartCrossLineVisible"].Value<bool>();
                         _chartController.ChartHorizontalLineVisible = settingJson["ChartHorizontalLineVisible"].Value<bool>();
                         _chartController.ChartVerticalLineVisible = settingJson["ChartVerticalLineVisible"].Value<bool>();
                     }
                     catch (Exception ex)
                     {
                         WriteLog(ex.ToString(), true);
                     }
                 });
                // TimeAmount wins over FixedDays when both are non-zero. When both are zero,
                // neither is applied and the controller keeps its default span.
                int timeAmount = settingJson["TimeAmount"].Value<int>();
                int fixedDays = settingJson["FixedDays"].Value<int>();
                GoToLastPoint();
                _chartController.CheckNeedMoreData();
                _ = Task.Run(() =>
                  {
                      // The span is applied only after IsLockScreen turns false, which means after
                      // the current load has unlocked the screen. The wait has no timeout.
                      SpinWait.SpinUntil(() => { return !IsLockScreen; });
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
                WriteLog(ex.ToString(), true);
            }
        }

        /// <summary> 創建線段，包含資料訂閱的實體與MonthList裡面的變數 </summary>
        private void CreateLine(string lineName, string symbol, Color color, SpreadInfo spreadInfo = null)
        {
            // Registers a line in every per-line map and then asks the adapter to draw it. Each
            // line gets two fresh GUID keys, one for Minute and one for Second history, and
            // FindLineNameByPiecewiseKey relies on them to route replies. There is no Day entry,
            // because Day data comes from SubDaySmileData. The real-time flag starts false and
            // TryToSubRealTimeData sets it.
            try
            {
                // A name already present makes the call a no-op, so color and spread info passed
                // with a duplicate name are ignored.
                if (LineNamesList.Contains(lineName))
                {
                    return;
                }
                lock (LineNamesList)
                {
                    LineNamesList.Add(lineName);
                }

                _ = SymbolByLineName.TryAdd(lineName, symbol);
                _ = IsSubRealTimeByLineName.TryAdd(lineName, false);
                Dictionary<IntervalType, SubHistoryInfo> subInfoDict = new Dictionary<IntervalType, SubHistoryInfo>
                {
                    [IntervalType.Minute] = new SubHistoryInfo { PiecewiseKey = Guid.NewGuid().ToString() },
                    [IntervalType.Second] = new SubHistoryInfo { PiecewiseKey = Guid.NewGuid().ToString() }
                };
                _ = SubInfoByLineNameAndIntervalType.TryAdd(lineName, subInfoDict);
                if (spreadInfo != null)
                {
                    // Spread info is kept only for spread lines, and GetSetting writes "" for the
                    // other lines.
                    SpreadInfoByLineName[lineName] = spreadInfo;
                }
                _adapter.CreateLine(VarietyName, lineName, color);
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
        }

        /// <summary> 刪除線段 </summary>
        public void DeleteLine(string lineName)
        {
            // Reverses CreateLine. The real-time subscription is dropped first, if one exists,
            // before the map entries are removed, because the symbol and flag come from those
            // maps. An unknown name returns early.
            try
            {
                if (!LineNamesList.Contains(lineName))
                {
                    return;
                }
                lock (LineNamesList)
                {
                    LineNamesList.Remove(lineName);
                }
                // The indexer throws if the name is in LineNamesList but not in SymbolByLineName.
                // The catch logs it, with the name already removed from the list.
                string symbol = SymbolByLineName[lineName];
                if (IsSubRealTimeByLineName[lineName])
                {
                    _adapter.UnsubRealTimeData(symbol);
                }
                _ = SubInfoByLineNameAndIntervalType.TryRemove(lineName, out _);
                _ = IsSubRealTimeByLineName.TryRemove(lineName, out _);
                _ = SymbolByLineName.TryRemove(lineName, out _);
                _adapter.DeleteLine(VarietyName, lineName);
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
        }

        /// <summary> 設定線段的可見性 </summary>
        private void SetLineVisible(string lineName, bool isVisible, bool checkMoreData = true)
        {
            // Passing checkMoreData as false lets a caller change visibility for many lines and
            // then call CheckNeedMoreData once, as RefreshData does.
            _chartController.SetLineVisible(VarietyName, lineName, isVisible, checkMoreData);
        }

        /// <summary> 設定線段的樣式 </summary>
        private void SetLineStyleType(string lineName, SeriesStyleType styleType)
        {
            _chartController.SetLineStyleType(VarietyName, lineName, styleType);
        }

        /// <summary> 設定線段的顏色 </summary>
        private void SetLineColor(string lineName, Color color)
        {
            // Keeps the current thickness and changes only the color. If the controller does not
            // know the line, nothing changes.
            int thickness;
            Color originColor;
            if (_chartController.GetLineStyle(VarietyName, lineName, out originColor, out thickness))
            {
                _chartController.SetLineStyle(VarietyName, lineName, color, thickness);
            }
        }

        /// <summary> 當所有即時/歷史資料填補完成時，觸發該事件的相關方法 </summary>
        private void GoToLastPoint()
        {
            _chartController.GoToLastPoint();
        }

        /// <summary> 完成某個區間的歷史資料填補時，需強制關閉 Loading 並依 IntervalType 作相關處理 </summary>
        private void RestoreComplete(string chartName, string lineName, IntervalType intervalType)
        {
            // Marks the line drawable before completing the interval, which the empty-history path
            // (itemCount 0) in the data handlers relies on.
            _chartController.SetLineCanDrawData(chartName, lineName);
            _chartController.RestoreComplete(chartName, lineName, intervalType);
        }

        /// <summary> 每次加入單點，在沒有該 ChartName 時不會有動作 </summary>
        private void AddPoint(string lineName, DateTime dateTime, double value)
        {
            _chartController.AddPoint(VarietyName, lineName, dateTime, value);
        }

        /// <summary> 批次加入生歷史資料，並判斷要歸屬在哪個區間裡面 </summary>
        private void AddHistoryData<T>(string lineName, List<T> values, IntervalType intervalType) where T : PointData
        {
            // Only when BDMode is 1 and the IV adapter has filtering switched on does the list go
            // through FilterIvOut before it reaches the chart. The pattern match succeeds only
            // when T is IvLineData.
            if (QuikVolModule.GobalSetting.BDMode == 1)
            {
                if (_adapter is AdapterForIV adapter && adapter.FilterIVOut)
                {
                    if (values is List<IvLineData> ivLineDatas)
                    {
                        try
                        {
                            WriteLog($"Before Filter, lineName: {lineName}, intervalType: {intervalType}, datas: {string.Join(",", values)}");
                        }
                        catch (Exception ex)
                        {
                            WriteLog(ex.ToString(), true);
                        }
                        adapter.FilterIvOut(lineName, ivLineDatas, intervalType);
                    }
                }
            }
            // Every batch is logged in full after being added, one ToString per point.
            _chartController.AddHistoryData(VarietyName, lineName, values, intervalType);

            try
            {
                WriteLog($"lineName: {lineName}, intervalType: {intervalType}, datas: {string.Join(",", values)}");
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
        }

        /// <summary> 取得顏色資訊 </summary>
        private Color GetLineColor(string lineName)
        {
            // Red is returned when the controller has no style for the line. GetSetting would then
            // save Red for that line.
            Color color;
            int thickness;
            if (_chartController.GetLineStyle(VarietyName, lineName, out color, out thickness))
            {
                return color;
            }
            return Colors.Red;
        }

        /// <summary> 取得繪圖樣式資訊 </summary>
        private SeriesStyleType GetLineStyleType(string lineName)
        {
            SeriesStyleType styleType;
            if (_chartController.GetLineStyleType(VarietyName, lineName, out styleType))
            {
                return styleType;
            }
            return SeriesStyleType.Line;
        }

        /// <summary> 取得線段可見性 </summary>
        private bool GetLineVisible(string lineName)
        {
            return _chartController.GetLineVisible(VarietyName, lineName);
        }

        /// <summary> 取得 YAxisId </summary>
        private string GetLineAxisId(string lineName)
        {
            // "y" selects the vertical axis. The value returned is the id that GetSetting saves as
            // YAxisId, such as "PrimaryAxis".
            return _chartController.GetLineAxisId(VarietyName, lineName, "y");
        }

        /// <summary> 設定 YAxisId </summary>
        private void SetLineAxisId(string lineName, string axisId)
        {
            _chartController.SetLineAxisId(VarietyName, lineName, "y", axisId);
        }

        /// <summary> 新增歷史區間 </summary>
        public async void AddNewHistoryQuery(ChartLineInfo info)
        {
            // The semaphore makes concurrent calls start one at a time. async void means callers
            // cannot await completion, and exceptions are handled inside the internal method.
            try
            {
                await AddNewHistoryQuery_lock.WaitAsync();
                AddNewHistoryQueryInternal(info);
            }
            finally
            {
                AddNewHistoryQuery_lock.Release();
            }
        }

        #region 每日硬慘曲面
        /// <summary> 執行硬慘訂閱 </summary>
        public void SubDaySmileData()
        {
            // Loads up to two years of daily IV data for the whole option class in one request and
            // fills every Day line from it. Only the IV adapter uses this. The screen is locked
            // until the reply arrives, because the unlock is in the handler's finally.
            try
            {
                if (!(_adapter is AdapterForIV))
                {
                    return;
                }
                IsLockScreen = true;
                DateTime nowDt, twoYearAgoDt;
                // Today's date plus the clock time of DayIntervalClosingTime, taken as local time
                // and converted to UTC. The request window is two years back from that instant.
                nowDt = DateTime.Now.Date.AddHours(DayIntervalClosingTime.Hour).AddMinutes(DayIntervalClosingTime.Minute).ToUniversalTime();
                twoYearAgoDt = nowDt.AddYears(-2);
                // The start number keeps only the day, with hour and minute set to 0000, while the
                // end number keeps hour and minute. The reply handler matches on these exact
                // numbers.
                long startTimeNum = long.Parse(twoYearAgoDt.ToString("yyyyMMdd0000"));
                long endTimeNum = long.Parse(nowDt.ToString("yyyyMMddHHmm"));
                string optSymbol = GetOptionSymbol();
                WriteLog($"Symbol: {optSymbol}, StartTime: {twoYearAgoDt}, EndTime: {nowDt}");
                // The handler is declared first and assigned after, so the lambda can refer to its
                // own variable and detach itself.
                Action<string, long, long, int> onDaySmileData = null;
                onDaySmileData = (symbol, startTime, endTime, itemCount) =>
                {
                    // Replies for other symbols or other windows are ignored, so this handler can
                    // stay attached while different day-smile requests are answered.
                    if (symbol != optSymbol || startTimeNum != startTime || endTimeNum != endTime)
                    {
                        return;
                    }
                    WriteLog($"Symbol: {symbol}, StartTime: {startTime}, EndTime: {endTime}, ItemCount: {itemCount}");
                    try
                    {
                        // Detaches before processing, so a repeated reply for the same window is
                        // not handled twice.
                        quoteService.OnDaySmileData -= onDaySmileData;
                        List<SmileData> smileDatas = new List<SmileData>();
                        // Items are fetched one by one by index. Empty strings are skipped, and
                        // each other string is parsed into a SmileData.
                        for (int i = 0; i < itemCount; i++)
                        {
                            string rawData = quoteService.GetDaySmileData(symbol, startTime, endTime, i);
                            if (!string.IsNullOrEmpty(rawData))
                            {
                                smileDatas.Add(SmileDataUtil.Parse(rawData));
                            }
                        }
                        AddSmileDatas(smileDatas);
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex.ToString(), true);
                    }
                    finally
                    {
                        // Runs even when parsing failed. It releases the request, marks every
                        // line's Day data complete, subscribes each line to real-time data
                        // (re-subscribing briefly if already subscribed), jumps to the last point
                        // and unlocks the screen.
                        quoteService.UnSubDaySmile(symbol, startTime, endTime);
                        foreach (var lineName in _chartController.GetAllLineName(VarietyName))
                        {
                            RestoreComplete(VarietyName, lineName, IntervalType.Day);
                            TryToSubRealTimeData(lineName, true);
                        }
                        GoToLastPoint();
                        IsLockScreen = false;
                    }
                };
                quoteService.OnDaySmileData += onDaySmileData;
                quoteService.SubDaySmile(optSymbol, startTimeNum, endTimeNum);
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
        }

        /// <summary> 透過硬慘曲面的一維陣列資料，轉換成二維，其矩陣為 [Symbol][Spot] </summary>
        private Dictionary<string, List<PointData>> GetDrawableSmileData(Dictionary<string, List<IvSmileData>> smileDataDict)
        {
            // Turns per-symbol IV lists into one series per visible line, all sharing the same
            // time axis. For example, with union times t1, t2, t3 and a line whose symbols give t1
            // = 20 and t3 = -1, the result is (t1, 20), (t2, NaN), (t3, NaN).
            var monthSymbolsDict = GroupSymbolsByMonth(smileDataDict);
            var drawableSmileData = new Dictionary<string, List<PointData>>();
            var fillTimes = GetDailyIvFilledTime(smileDataDict);

            foreach (var kv in monthSymbolsDict)
            {
                // The sorted dictionary keeps points in time order, and pre-filling with NaN gives
                // every line a point at every time.
                var dataDict = new SortedDictionary<DateTime, double>();
                foreach (var filledTime in fillTimes)
                {
                    dataDict[filledTime] = double.NaN;
                }

                // Several symbols can map to one line. For the same time, a later symbol's value
                // overwrites an earlier one.
                foreach (var symbol in kv.Value)
                {
                    foreach (var smileData in smileDataDict[symbol])
                    {
                        // -1 marks a missing IV and leaves the NaN in place. Times outside the
                        // union are never added.
                        if (smileData.Iv != -1 && dataDict.ContainsKey(smileData.Time))
                        {
                            dataDict[smileData.Time] = smileData.Iv;
                        }
                    }
                }
                List<PointData> pointDatas = new List<PointData>();
                foreach (var item in dataDict)
                {
                    pointDatas.Add(new PointData(item.Key, item.Value));
                }
                drawableSmileData.Add(kv.Key, pointDatas);
            }
            return drawableSmileData;
        }

        /// <summary> 依月份分組 </summary>
        private Dictionary<string, List<string>> GroupSymbolsByMonth(Dictionary<string, List<IvSmileData>> smileDataDict)
        {
            // Maps each symbol to the display name it would have, including the hot flag, and
            // keeps only symbols whose line already exists on the chart.
            var lineNamesHash = new HashSet<string>(_chartController.GetAllLineName(VarietyName)); // 當前 Chart 所有的 LineName
            var monthSymbolsDict = new Dictionary<string, List<string>>();
            foreach (var item in smileDataDict)
            {
                bool isHot = _typeInfo.HOT == _adapter.GetSymbolMonth(item.Key);
                string lineName = _adapter.GetSymbolDisplayName(item.Key, isHot);
                if (lineNamesHash.Contains(lineName)) // 只處理真的有顯示的
                {
                    if (!monthSymbolsDict.ContainsKey(lineName))
                    {
                        monthSymbolsDict.Add(lineName, new List<string>());
                    }
                    monthSymbolsDict[lineName].Add(item.Key);
                }
            }
            return monthSymbolsDict;
        }

        /// <summary> 處理資料，並丟進圖表中 </summary>
        private void AddSmileDatas(List<SmileData> smileDatas)
        {
            // With no data nothing is drawn, but SubDaySmileData's finally still completes each
            // line.
            if (smileDatas.Count == 0)
            {
                return;
            }
            var smileDataDict = SmileDataUtil.ProcessSmileDataList(smileDatas); // 硬慘的基本處理
            var drawableSmileData = GetDrawableSmileData(smileDataDict); // 依月份分組的硬慘、Fill 時間與 Spot 矩陣
            foreach (KeyValuePair<string, List<PointData>> item in drawableSmileData)
            {
                // Each series goes to its line with the current closing time, which the controller
                // receives together with the raw daily points.
                _chartController.AddHistoryRawData(VarietyName, item.Key, item.Value, DayIntervalClosingTime);
            }
        }

        /// <summary> 從所有顯示中的商品，合併出不重複且排序後的 Time </summary>
        private List<DateTime> GetDailyIvFilledTime(Dictionary<string, List<IvSmileData>> smileDataDict)
        {
            // Collects every time stamp from symbols whose lines exist, using the same hot and
            // name rule as GroupSymbolsByMonth. The set removes duplicates and the list keeps them
            // for sorting.
            var lineNameList = _chartController.GetAllLineName(VarietyName);
            var timeHash = new HashSet<DateTime>();
            var timeList = new List<DateTime>();
            foreach (var item in smileDataDict)
            {
                bool isHot = _typeInfo.HOT == _adapter.GetSymbolMonth(item.Key);
                string lineName = _adapter.GetSymbolDisplayName(item.Key, isHot);
                if (lineNameList.Contains(lineName)) // 只處理真的有顯示的
                {
                    foreach (var ivData in item.Value)
                    {
                        if (!timeHash.Contains(ivData.Time))
                        {
                            timeHash.Add(ivData.Time);
                            timeList.Add(ivData.Time);
                        }
                    }
                }
            }
            // Sorted ascending, so that the NaN pre-fill and the later lookups share one ordered
            // axis.
            timeList.Sort();
            return timeList;
        }

        /// <summary> 創建虛擬資料 </summary>
        private void AddFakeRawData()
        {
            // Builds 365 generated points per line, one per day starting 365 days ago at the
            // closing time. Start values go up by 3 per line: 15, 18, 21 and so on.
            var lineNames = _chartController.GetAllLineName(VarietyName);
            var random = new Random();
            var beginPoint = 15;
            foreach (var item in lineNames)
            {
                var dataArray = GlobalFunctions.GenerateFakeData(365, beginPoint, random);
                beginPoint += 3;
                List<PointData> pointDatas = new List<PointData>();
                var now = DateTime.Now.Date.AddDays(-365).AddHours(DayIntervalClosingTime.Hour).AddMinutes(DayIntervalClosingTime.Minute);
                foreach (var v in dataArray)
                {
                    pointDatas.Add(new PointData(now, v));
                    now = now.AddDays(1);
                }
                // After the loop, now is one day past the last generated point, and that value is
                // passed as the closing-time argument.
                _chartController.AddHistoryRawData(VarietyName, item, pointDatas, now);
            }
            GoToLastPoint();
        }
        #endregion

        /// <summary> 觸發新增區間，同一時間只允許執行一次 </summary>
        private async void AddNewHistoryQueryInternal(ChartLineInfo info)
        {
            // Waits off the UI thread until the line set is ready and the line's query for this
            // interval is idle, then subscribes.
            try
            {
                await Task.Run(() =>
                {
                    SpinWait.SpinUntil(() => { return isReadyToAddData; });
                    // While the line is not in the map yet, the predicate returns false, so the
                    // wait continues until CreateLine adds it. A Day interval has no entry, so the
                    // lookup throws, the exception comes back through await, and it is logged.
                    SpinWait.SpinUntil(() => { return SubInfoByLineNameAndIntervalType.ContainsKey(info.LineName) ? !SubInfoByLineNameAndIntervalType[info.LineName][info.IntervalType].IsQuerying : false; });
                });
                SubHistoryData(info.LineName, info.IntervalType);
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
        }

        /// <summary> 執行銷毀時，會執行此方法，用於模組管理器的銷毀作用 </summary>
        public void Dispose()
        {
            // Teardown order: callbacks are removed first so no handler runs during cleanup, then
            // real-time subscriptions, then the adapter's chart and the adapter itself, then the
            // local maps and menus. With no adapter, the null-conditional calls skip those steps.
            try
            {
                WriteLog("", false);
                // Must run while _adapter is still set, because DeregisterCallBack tests its type
                // to choose the same event set that RegisterCallBack hooked.
                DeregisterCallBack();
                UnsubcribedAll();
                _adapter?.DeleteChart(VarietyName);
                _adapter?.Dispose();
                LineNamesList.Clear();
                SubInfoByLineNameAndIntervalType.Clear();
                IsSubRealTimeByLineName.Clear();
                SymbolByLineName.Clear();
                SelectionMenuInfos.Clear();
                SelectionMenuCallPutValues.Clear();
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
        }

        /// <summary> 根據傳入的列舉決定該實例的 Adapter 為哪個子類 </summary>
        private void DecideModeAdapter(ModeEnum modeEnum)
        {
            // Records the mode and builds the adapter that decides symbols, names and data
            // handling. Each adapter gets this view model.
            WriteLog($"mode is {modeEnum}");
            Mode = modeEnum;
            switch (modeEnum)
            {
                // The IV mode hides the manual selection item. If the view already has its
                // settings view model, the IV filter option is shown and its current value copied
                // into the adapter.
                case ModeEnum.平值隱含波動率走勢圖:
                    _adapter = new AdapterForIV(this);
                    IsShowManualSelectionItem = false;
                    if (View?.ChartSettingViewModel != null)
                    {
                        View.ChartSettingViewModel.ShowFilterSetting = true;
                        (_adapter as AdapterForIV).FilterIVOut = View.ChartSettingViewModel.FilterIVOut;
                    }
                    break;
                case ModeEnum.期權參考標的走勢圖:
                    _adapter = new AdapterForModeSix(this);
                    break;
                case ModeEnum.跨式時間價值走勢圖:
                    _adapter = new AdapterForStraddleTimeValue(this);
                    break;
                case ModeEnum.跨式組合權利金跨月比較分析:
                    _adapter = new AdapterForFreeATM(this, ATMStraddleDisplayType);
                    break;
                // An unhandled mode leaves _adapter as it was, which is null on first use, and
                // only logs.
                default:
                    WriteLog($"Mode is invalid");
                    break;
            }
        }

        /// <summary> 刷新數據的方法 </summary>
        public async void RefreshData()
        {
            // Rebuilds every line from scratch. It clears the service's history caches for each
            // symbol, deletes and recreates each line with its axis, color and visibility, then
            // restores the zoom span. The recreated lines get new piecewise keys, so late replies
            // for the old keys no longer match any line. Style type and spread info are not
            // carried over.
            try
            {
                WriteLog(canRefreshData.ToString());
                // Ignored while a previous refresh is in its cool-down or while the screen is
                // locked by a load.
                if (!canRefreshData || IsLockScreen)
                {
                    return;
                }
                _adapter?.Refresh();
                canRefreshData = false;
                IsLockScreen = true;
                isReadyToAddData = false;
                // A copy is needed because DeleteLine and CreateLine change LineNamesList during
                // the loops below.
                List<string> lineNamesListBackup = new List<string>(LineNamesList);

                //必須在刪除線段前記住時間區段數字，因"刪除線段"會造成顯示的時間區段計算結果重置為無
                int timeAmount = _chartController.CurrentTimeAmount;
                int fixedDays = _chartController.FixedDays;

                // 清除快取的歷史資料
                foreach (string lineName in lineNamesListBackup)
                {
                    // Caches are removed one symbol at a time, each on the thread pool, and the
                    // next removal starts only after the previous one finishes.
                    string symbol = SymbolByLineName[lineName];
                    await RemoveHistoryCache(symbol);
                }

                // 重建線段
                foreach (string lineName in lineNamesListBackup)
                {
                    // Axis, color and visibility are read before DeleteLine, because they are read
                    // back from the chart line that DeleteLine removes.
                    string symbol = SymbolByLineName[lineName];
                    string axisId = GetLineAxisId(lineName);
                    Color color = GetLineColor(lineName);
                    bool isVisible = GetLineVisible(lineName);
                    DeleteLine(lineName);
                    // No spread info is passed, so a recreated spread line no longer has an entry
                    // added in SpreadInfoByLineName by this call.
                    CreateLine(lineName, symbol, color);
                    SetLineAxisId(lineName, axisId);
                    // Visibility is set without a data check, and the single CheckNeedMoreData
                    // below covers all lines.
                    SetLineVisible(lineName, isVisible, false);
                }

                // 重新訂閱
                isReadyToAddData = true;
                GoToLastPoint();

                _chartController.CheckNeedMoreData();

                // As on restore, the saved span is applied only once the screen unlocks.
                // TimeAmount wins over FixedDays.
                await Task.Run(() =>
                  {
                      SpinWait.SpinUntil(() => { return !IsLockScreen; });
                      if (timeAmount != 0)
                      {
                          _chartController.SetTimeAmount(timeAmount);
                      }
                      else if (fixedDays != 0)
                      {
                          _chartController.SetFixedDays(fixedDays);
                      }
                  });

                // Refresh is re-enabled one second after this point. The timer stops itself on its
                // first tick.
                DispatcherTimer timer = new DispatcherTimer();
                timer.Tick += (s, e) => { timer.Stop(); canRefreshData = true; };
                timer.Interval = TimeSpan.FromSeconds(1);
                timer.Start();
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
        }

        /// <summary> 刷新快取資料 </summary>
        private Task RemoveHistoryCache(string symbol)
        {
            // Clears the same cache types that RegisterCallBack listens to: second and minute IV
            // for the IV adapter, and second and minute price for the others, plus IV caches for
            // spread adapters.
            return Task.Run(() =>
            {
                if (_adapter is AdapterForIV)
                {
                    quoteService.RemoveHistoryCache(HistoryType.SecondIv, symbol);
                    quoteService.RemoveHistoryCache(HistoryType.MinuteIv, symbol);
                }
                else
                {
                    quoteService.RemoveHistoryCache(HistoryType.Second, symbol);
                    quoteService.RemoveHistoryCache(HistoryType.MinuteK, symbol);
                    if (_adapter is ISpread)
                    {
                        quoteService.RemoveHistoryCache(HistoryType.SecondIv, symbol);
                        quoteService.RemoveHistoryCache(HistoryType.MinuteIv, symbol);
                    }
                }
            });
        }

        /// <summary> 取得當前實例化物件的 Setting 與模組初始化內容 </summary>
        public JObject GetSetting()
        {
            // Builds the JSON that InitializedAdapterByUsingSetting and
            // InitializeChartControllerBySetting read back. There is one LineStatus entry per line
            // in LineNamesList order, plus axis modes, interval, span, cross-line flags, the
            // adapter's default symbols and the theme. On any exception it logs and returns null.
            try
            {
                JObject setting = new JObject();
                JArray lines = new JArray();
                foreach (var lineName in LineNamesList)
                {
                    JObject line = new JObject();
                    line["LineName"] = lineName;
                    line["IsVisible"] = GetLineVisible(lineName);
                    line["Symbol"] = SymbolByLineName[lineName];
                    line["Color"] = GetLineColor(lineName).ToString();
                    line["StyleType"] = GetLineStyleType(lineName).ToString();
                    line["YAxisId"] = GetLineAxisId(lineName);
                    // Lines without spread info get "", which the restore path reads as a plain
                    // line.
                    if (SpreadInfoByLineName.ContainsKey(lineName))
                    {
                        line["Spread"] = SpreadInfoByLineName[lineName].ToString();
                    }
                    else
                    {
                        line["Spread"] = "";
                    }
                    lines.Add(line);
                }

                var chart = ChartController.GetChart(VarietyName);
                if (chart != null)
                {
                    setting["PrimaryAutoRange"] = chart.PrimaryAutoRange.ToString();
                    setting["PrimaryAxisChartMode"] = chart.PrimaryAxisChartMode.ToString();
                    setting["SecondaryAutoRange"] = chart.SecondaryAutoRange.ToString();
                    setting["SecondaryAxisChartMode"] = chart.SecondaryAxisChartMode.ToString();
                }

                setting["LineStatus"] = lines;
                // Interval and TimeAmount are stored as strings. The reader's Value<int>()
                // converts them back to integers.
                setting["Interval"] = _chartController.Interval.ToString();
                setting["IntervalType"] = _chartController.IntervalType.ToString();
                setting["Mode"] = _chartController.Mode.ToString();
                setting["TimeAmount"] = _chartController.CurrentTimeAmount.ToString();
                setting["ChartHorizontalLineVisible"] = _chartController.ChartHorizontalLineVisible;
                setting["ChartVerticalLineVisible"] = _chartController.ChartVerticalLineVisible;
                setting["ChartCrossLineVisible"] = _chartController.ChartCrossLineVisible;
                setting["FixedDays"] = _chartController.FixedDays;
                // Saved so that a later restore can tell which default symbols are new and need a
                // line of their own.
                setting["DefaultSymbols"] = string.Join(",", _adapter.DefaultSymbols);
                setting["ThemeColor"] = ThemeColor.ToString();
                return setting;
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
            return null;
        }

        /// <summary> 是否為讀寫者，只有被訂閱的 Symbol 才可以寫入資料 </summary>
        private bool IsDataOwner(string symbol, IntervalType intervalType)
        {
            // Returns true only when the adapter has subscribed this symbol. Ticks for other
            // symbols are dropped. The interval argument does not affect the result.
            return _adapter.SubscribedSymbols.Contains(symbol);
        }

        /// <summary> 組合出選擇權商品完整代號 </summary>
        private string GetOptionSymbol()
        {
            // For example, exchange code "EX" and class code "ABC" give "TC.O.EX.ABC".
            // SubDaySmileData compares the reply's symbol to this exact string.
            return "TC.O." + ExchangeCode + "." + ClassTypeInfoCode;
        }

        /// <summary> 執行即時訂閱動作 </summary>
        private void SubRealTimeData(string symbol)
        {
            _adapter?.SubRealTimeData(symbol);
        }

        /// <summary> 執行即時解除訂閱動作 </summary>
        private void UnsubRealTimeData(string symbol)
        {
            _adapter?.UnsubRealTimeData(symbol);
        }

        /// <summary> 明確判斷線段是否為即時訂閱狀態，按照歷史訂閱結果確認是否訂閱 </summary>
        public void TryToSubRealTimeData(string lineName, bool forceSubOnce)
        {
            // Does nothing unless the line exists in both maps. An already-subscribed line without
            // forceSubOnce is left unchanged.
            if (IsSubRealTimeByLineName.TryGetValue(lineName, out bool subRealTime) && SymbolByLineName.TryGetValue(lineName, out string symbol))
            {
                if (subRealTime && forceSubOnce) // 原狀態在訂閱中，下一秒鐘執行解除訂閱
                {
                    SubRealTimeData(symbol);
                    // The delayed unsubscribe runs on a thread-pool continuation one second later
                    // and leaves IsSubRealTimeByLineName true.
                    _ = Task.Delay(1000).ContinueWith(_ => UnsubRealTimeData(symbol));
                }
                else if (!subRealTime) // 原狀態未訂閱，直接執行訂閱
                {
                    IsSubRealTimeByLineName[lineName] = true;
                    SubRealTimeData(symbol);
                }
            }
        }

        /// <summary> 歷史資料訂閱 </summary>
        private void SubHistoryData(string lineName, IntervalType intervalType)
        {
            // The lock on the line's SubHistoryInfo together with IsQuerying allows one
            // outstanding history request per line and interval. The flag is cleared by
            // UnsubHistoryData in each data handler's finally. An unknown line or interval throws
            // KeyNotFoundException.
            SubHistoryInfo subInfo = SubInfoByLineNameAndIntervalType[lineName][intervalType];
            string symbol = SymbolByLineName[lineName];
            lock (subInfo)
            {
                if (subInfo.IsQuerying)
                {
                    return;
                }
                subInfo.IsQuerying = true;
                _adapter.SubHistoryData(symbol, subInfo, intervalType);
            }
        }

        /// <summary> 歷史資料解除訂閱 </summary>
        private void UnsubHistoryData(string lineName, IntervalType intervalType)
        {
            // A no-op when nothing is querying. Otherwise the adapter releases the request before
            // the flag is cleared, all under the same lock used by SubHistoryData.
            SubHistoryInfo subInfo = SubInfoByLineNameAndIntervalType[lineName][intervalType];
            string symbol = SymbolByLineName[lineName];
            lock (subInfo)
            {
                if (!subInfo.IsQuerying)
                {
                    return;
                }
                _adapter.UnsubHistoryData(symbol, subInfo, intervalType);
                subInfo.IsQuerying = false;
            }
        }

        /// <summary> 對所有訂閱中的商品執行解除訂閱 </summary>
        private void UnsubcribedAll()
        {
            // Removes only real-time subscriptions. History requests are released by the data
            // handlers.
            WriteLog("");
            _adapter?.UnsubAllRealTimeData();
        }

        /// <summary> 註冊模組方法 </summary>
        private void RegisterCallBack()
        {
            // The IV adapter listens to second and minute IV history plus Greeks ticks. Every
            // other adapter listens to second and minute price history and quote ticks, and spread
            // adapters also listen to second and minute Greeks history plus Greeks ticks.
            // DeregisterCallBack mirrors these branches exactly, so _adapter must not be replaced
            // between the two calls.
            if (_adapter is AdapterForIV)
            {
                quoteService.On1SecIvData += On1SecIvData;
                quoteService.OnMinIvData += OnMinIvData;
                quoteService.OnGreeksData += OnGreeksData;
            }
            else
            {
                quoteService.On1SecData += On1SecData;
                quoteService.OnMinKData += OnMinKData;
                quoteService.OnQuoteData += OnQuoteData;
                if (_adapter is ISpread)
                {
                    quoteService.On1SecGreeksData += On1SecGreeksData;
                    quoteService.OnMinGreeksData += OnMinGreeksData;
                    quoteService.OnGreeksData += OnGreeksData;
                }
            }
        }

        /// <summary> 取消註冊模組方法 </summary>
        private void DeregisterCallBack()
        {
            if (_adapter is AdapterForIV)
            {
                quoteService.On1SecIvData -= On1SecIvData;
                quoteService.OnMinIvData -= OnMinIvData;
                quoteService.OnGreeksData -= OnGreeksData;
            }
            else
            {
                quoteService.On1SecData -= On1SecData;
                quoteService.OnMinKData -= OnMinKData;
                quoteService.OnQuoteData -= OnQuoteData;
                if (_adapter is ISpread)
                {
                    quoteService.On1SecGreeksData -= On1SecGreeksData;
                    quoteService.OnMinGreeksData -= OnMinGreeksData;
                    quoteService.OnGreeksData -= OnGreeksData;
                }
            }
        }

        #region 須依據屬性判斷的即時/歷史方法們
        /// <summary> 平值走勢的收分時資料 </summary>
        private async void OnMinGreeksData(string symbol, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            // Every data callback follows the same pattern: an async void wrapper that waits on
            // its own semaphore, then runs the internal method synchronously. Calls of the same
            // event never overlap, but different events can be processed at the same time.
            try
            {
                await OnMinGreeksData_lock.WaitAsync();
                OnMinGreeksDataInternal(symbol, startTime, endTime, itemCount, piecewiseKey);
            }
            finally
            {
                OnMinGreeksData_lock.Release();
            }
        }

        /// <summary> 平值走勢的收分時資料，內部方法 </summary>
        private void OnMinGreeksDataInternal(string symbol, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            // An unknown key returns before the try, so no query flag is released. This happens
            // for a line deleted, or rebuilt by refresh, after its request was sent.
            if (!FindLineNameByPiecewiseKey(piecewiseKey, out string lineName))
            {
                return;
            }
            try
            {
                WriteLog($"Symbol:{symbol}, StartTime:{startTime}, EndTime:{endTime}, " +
                    $"ItemCount: {itemCount}, PiecewiseKey: {piecewiseKey}, " + "LineName: " + lineName);
                // -1 returns at once. Because the return is inside the try, the finally still
                // releases the query.
                if (itemCount == -1)
                {
                    return;
                }
                // Zero items completes the interval. The empty list then still goes through
                // AddHistoryData.
                if (itemCount == 0)
                {
                    RestoreComplete(VarietyName, lineName, IntervalType.Minute);
                }
                // Declared outside the loop, so an item whose chosen string is "-" repeats the
                // last parsed value, or NaN before any. For example, "10", "-", "12" give 10, 10,
                // 12. Adapters other than the two tested below leave every value NaN.
                double tradingPrice = double.NaN;
                List<PointData> pointDatas = new List<PointData>();
                for (int i = 0; i < itemCount; i++)
                {
                    var data = quoteService.GetMinGreeksData(symbol, startTime, endTime, i, piecewiseKey);
                    if (data == null)
                    {
                        WriteLog($"pointData is null. symbol:{symbol}, {i}");
                        continue;
                    }
                    bool isSucceed = GlobalFunctions.GetLocalTime(data.Date, data.Time, out DateTime localTime);
                    if (!isSucceed)
                    {
                        WriteLog($"time error!! Symbol:{symbol}, " +
                                $"TradingDay:{data.Date}, Time:{data.Time}");
                        continue;
                    }
                    // ATMStraddleDisplayType selects the field: 0 reads the dollar string and 1
                    // reads the plain string. Any other value parses nothing.
                    if (_adapter is AdapterForFreeATM)
                    {
                        if (ATMStraddleDisplayType == 0 && data.StraddleDollarString != "-")
                        {
                            tradingPrice = double.Parse(data.StraddleDollarString);
                        }
                        else if (ATMStraddleDisplayType == 1 && data.StraddleString != "-")
                        {
                            tradingPrice = double.Parse(data.StraddleString);
                        }
                    }
                    else if (_adapter is AdapterForStraddleTimeValue)
                    {
                        if (ATMStraddleDisplayType == 0 && data.ATVDollarString != "-")
                        {
                            tradingPrice = double.Parse(data.ATVDollarString);
                        }
                        else if (ATMStraddleDisplayType == 1 && data.ATVString != "-")
                        {
                            tradingPrice = double.Parse(data.ATVString);
                        }
                    }
                    pointDatas.Add(new PointData { TradeingTime = localTime, Value = tradingPrice });
                }
                // True while the line has not yet received its first data. If this batch changes
                // that, the chart jumps to the last point once.
                bool oldCanDrawData = !_chartController.IsReceiveFirstData(VarietyName, lineName);
                AddHistoryData(lineName, pointDatas, IntervalType.Minute);
                if (oldCanDrawData && _chartController.IsReceiveFirstData(VarietyName, lineName))
                {
                    GoToLastPoint();
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
            finally
            {
                // Releases IsQuerying, so a waiting AddNewHistoryQueryInternal for this line and
                // interval can send the next request.
                UnsubHistoryData(lineName, IntervalType.Minute);
            }
        }

        /// <summary> 平值走勢的收秒線 </summary>
        private async void On1SecGreeksData(string symbol, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            // Same serialized wrapper as OnMinGreeksData, with its own semaphore for per-second
            // Greeks history.
            try
            {
                await On1SecGreeksData_lock.WaitAsync();
                On1SecGreeksDataInternal(symbol, startTime, endTime, itemCount, piecewiseKey);
            }
            finally
            {
                On1SecGreeksData_lock.Release();
            }
        }

        /// <summary> 平值走勢的收秒線資料，內部方法 </summary>
        private void On1SecGreeksDataInternal(string symbol, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            // Per-second version of OnMinGreeksDataInternal, with the same key lookup, -1 and 0
            // handling and value selection, but it fetches through Get1SecGreeksData and stores
            // under the Second interval.
            if (!FindLineNameByPiecewiseKey(piecewiseKey, out string lineName))
            {
                return;
            }
            try
            {
                WriteLog($"Symbol:{symbol}, StartTime:{startTime}, EndTime:{endTime}, " +
                    $"ItemCount: {itemCount}, PiecewiseKey: {piecewiseKey}, " + "LineName: " + lineName);
                if (itemCount == -1)
                {
                    return;
                }
                if (itemCount == 0)
                {
                    RestoreComplete(VarietyName, lineName, IntervalType.Second);
                }
                // As in the minute handler, the value carries over across items whose chosen
                // string is "-".
                double tradingPrice = double.NaN;
                List<PointData> pointDatas = new List<PointData>();
                for (int i = 0; i < itemCount; i++)
                {
                    var data = quoteService.Get1SecGreeksData(symbol, startTime, endTime, i, piecewiseKey);
                    if (data == null)
                    {
                        WriteLog($"pointData is null. symbol:{symbol}, {i}");
                        continue;
                    }
                    bool isSucceed = GlobalFunctions.GetLocalTime(data.Date, data.Time, out DateTime localTime);
                    if (!isSucceed)
                    {
                        WriteLog($"time error!! Symbol:{symbol}, " +
                                $"TradingDay:{data.Date}, Time:{data.Time}");
                        continue;
                    }
                    if (_adapter is AdapterForFreeATM)
                    {
                        if (ATMStraddleDisplayType == 0 && data.StraddleDollarString != "-")
                        {
                            tradingPrice = double.Parse(data.StraddleDollarString);
                        }
                        else if (ATMStraddleDisplayType == 1 && data.StraddleString != "-")
                        {
                            tradingPrice = double.Parse(data.StraddleString);
                        }
                    }
                    else if (_adapter is AdapterForStraddleTimeValue)
                    {
                        if (ATMStraddleDisplayType == 0 && data.ATVDollarString != "-")
                        {
                            tradingPrice = double.Parse(data.ATVDollarString);
                        }
                        else if (ATMStraddleDisplayType == 1 && data.ATVString != "-")
                        {
                            tradingPrice = double.Parse(data.ATVString);
                        }
                    }
                    pointDatas.Add(new PointData { TradeingTime = localTime, Value = tradingPrice });
                }
                bool oldCanDrawData = !_chartController.IsReceiveFirstData(VarietyName, lineName);
                AddHistoryData(lineName, pointDatas, IntervalType.Second);
                if (oldCanDrawData && _chartController.IsReceiveFirstData(VarietyName, lineName))
                {
                    GoToLastPoint();
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
            finally
            {
                UnsubHistoryData(lineName, IntervalType.Second);
            }
        }

        /// <summary> IV模式的收分時資料 </summary>
        private async void OnMinIvData(string symbol, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            // Serialized wrapper for minute IV history, which is hooked only for the IV adapter.
            try
            {
                await OnMinIvData_lock.WaitAsync();
                OnMinIvDataInternal(symbol, startTime, endTime, itemCount, piecewiseKey);
            }
            finally
            {
                OnMinIvData_lock.Release();
            }
        }

        /// <summary> IV模式的收分時資料，內部方法 </summary>
        private void OnMinIvDataInternal(string symbol, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            // The line name decides which IV column is read. Each item stores the chosen IV as
            // Value and IVOut as IvOutValue, which is what FilterIvOut in AddHistoryData works
            // with.
            if (!FindLineNameByPiecewiseKey(piecewiseKey, out string lineName))
            {
                return;
            }
            try
            {
                WriteLog($"Symbol:{symbol}, StartTime:{startTime}, EndTime:{endTime}, " +
                    $"ItemCount: {itemCount}, PiecewiseKey: {piecewiseKey}, " + "LineName: " + lineName);
                if (itemCount == -1)
                {
                    return;
                }
                if (itemCount == 0)
                {
                    RestoreComplete(VarietyName, lineName, IntervalType.Minute);
                }
                // Determined once per batch from the line name, because every item in the batch
                // belongs to the same line.
                IVType ivType = GlobalFunctions.GetIVTypeByLineName(lineName);
                List<IvLineData> ivDatas = new List<IvLineData>();
                for (int i = 0; i < itemCount; i++)
                {
                    var data = quoteService.GetMinIvData(symbol, startTime, endTime, i, piecewiseKey);
                    if (data == null)
                    {
                        WriteLog($"pointData is null. symbol:{symbol}, {i}");
                        continue;
                    }
                    bool isSucceed = GlobalFunctions.GetLocalTime(data.Date, data.Time, out DateTime localTime);
                    if (!isSucceed)
                    {
                        WriteLog($"time error!! Symbol:{symbol}, " +
                                $"TradingDay:{data.Date}, Time:{data.Time}");
                        continue;
                    }
                    // Reset for each item, so unlike the price handlers a "-" gives NaN for that
                    // point instead of repeating the previous value. The plain volatility case
                    // reads IVString here.
                    string ivString = "-";
                    double closePrice = double.NaN;
                    switch (ivType)
                    {
                        case IVType.波動率:
                            ivString = data.IVString;
                            break;
                        case IVType.PIV10D:
                            ivString = data.PIV10DString;
                            break;
                        case IVType.PIV25D:
                            ivString = data.PIV25DString;
                            break;
                        case IVType.CIV10D:
                            ivString = data.CIV10DString;
                            break;
                        case IVType.CIV25D:
                            ivString = data.CIV25DString;
                            break;
                        case IVType.CIIV1:
                            ivString = data.CIIV1String;
                            break;
                        case IVType.CIIV2:
                            ivString = data.CIIV2String;
                            break;
                        case IVType.CIIV3:
                            ivString = data.CIIV3String;
                            break;
                        case IVType.CRIV1:
                            ivString = data.CRIV1String;
                            break;
                        case IVType.CRIV2:
                            ivString = data.CRIV2String;
                            break;
                        case IVType.PIIV1:
                            ivString = data.PIIV1String;
                            break;
                        case IVType.PIIV2:
                            ivString = data.PIIV2String;
                            break;
                        case IVType.PIIV3:
                            ivString = data.PIIV3String;
                            break;
                        case IVType.PRIV1:
                            ivString = data.PRIV1String;
                            break;
                        case IVType.PRIV2:
                            ivString = data.PRIV2String;
                            break;
                        default:
                            break;
                    }
                    if (ivString != "-")
                    {
                        closePrice = Convert.ToDouble(ivString);
                    }
                    // IvOutValue falls back to the point's own IV when IVOut is "-" or does not
                    // parse.
                    var ivOutValue = closePrice;
                    if (data.IVOutString != "-" && double.TryParse(data.IVOutString, out double ivOut))
                    {
                        ivOutValue = ivOut;
                    }
                    ivDatas.Add(new IvLineData { TradeingTime = localTime, Value = closePrice, IvOutValue = ivOutValue });
                }
                bool oldCanDrawData = !_chartController.IsReceiveFirstData(VarietyName, lineName);
                AddHistoryData(lineName, ivDatas, IntervalType.Minute);
                if (oldCanDrawData && _chartController.IsReceiveFirstData(VarietyName, lineName))
                {
                    GoToLastPoint();
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
            finally
            {
                UnsubHistoryData(lineName, IntervalType.Minute);
            }
        }

        /// <summary> IV模式的收秒線資料 </summary>
        private async void On1SecIvData(string symbol, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            // Serialized wrapper for per-second IV history.
            try
            {
                await On1SecIvData_lock.WaitAsync();
                On1SecIvDataInternal(symbol, startTime, endTime, itemCount, piecewiseKey);
            }
            finally
            {
                On1SecIvData_lock.Release();
            }
        }

        /// <summary> IV模式的收秒線資料，內部方法 </summary>
        private void On1SecIvDataInternal(string symbol, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            // Per-second version of OnMinIvDataInternal, with the same column choice, per-item
            // reset and IVOut fallback.
            if (!FindLineNameByPiecewiseKey(piecewiseKey, out string lineName))
            {
                return;
            }
            try
            {
                WriteLog($"Symbol:{symbol}, StartTime:{startTime}, EndTime:{endTime}, " +
                    $"ItemCount: {itemCount}, PiecewiseKey: {piecewiseKey}, " + "LineName: " + lineName);
                if (itemCount == -1)
                {
                    return;
                }
                if (itemCount == 0)
                {
                    RestoreComplete(VarietyName, lineName, IntervalType.Second);
                }
                IVType ivType = GlobalFunctions.GetIVTypeByLineName(lineName);
                List<IvLineData> ivDatas = new List<IvLineData>();
                for (int i = 0; i < itemCount; i++)
                {
                    var data = quoteService.Get1SecIvData(symbol, startTime, endTime, i, piecewiseKey);
                    if (data == null)
                    {
                        WriteLog($"pointData is null. symbol:{symbol}, {i}");
                        continue;
                    }
                    bool isSucceed = GlobalFunctions.GetLocalTime(data.Date, data.Time, out DateTime localTime);
                    if (!isSucceed)
                    {
                        WriteLog($"time error!! Symbol:{symbol}, " +
                                $"TradingDay:{data.Date}, Time:{data.Time}");
                        continue;
                    }
                    string ivString = "-";
                    double closePrice = double.NaN;
                    switch (ivType)
                    {
                        // The plain volatility case reads VolatilityString here, where the minute
                        // handler reads IVString.
                        case IVType.波動率:
                            ivString = data.VolatilityString;
                            break;
                        case IVType.PIV10D:
                            ivString = data.PIV10DString;
                            break;
                        case IVType.PIV25D:
                            ivString = data.PIV25DString;
                            break;
                        case IVType.CIV10D:
                            ivString = data.CIV10DString;
                            break;
                        case IVType.CIV25D:
                            ivString = data.CIV25DString;
                            break;
                        case IVType.CIIV1:
                            ivString = data.CIIV1String;
                            break;
                        case IVType.CIIV2:
                            ivString = data.CIIV2String;
                            break;
                        case IVType.CIIV3:
                            ivString = data.CIIV3String;
                            break;
                        case IVType.CRIV1:
                            ivString = data.CRIV1String;
                            break;
                        case IVType.CRIV2:
                            ivString = data.CRIV2String;
                            break;
                        case IVType.PIIV1:
                            ivString = data.PIIV1String;
                            break;
                        case IVType.PIIV2:
                            ivString = data.PIIV2String;
                            break;
                        case IVType.PIIV3:
                            ivString = data.PIIV3String;
                            break;
                        case IVType.PRIV1:
                            ivString = data.PRIV1String;
                            break;
                        case IVType.PRIV2:
                            ivString = data.PRIV2String;
                            break;
                        default:
                            break;
                    }
                    if (ivString != "-")
                    {
                        closePrice = Convert.ToDouble(ivString);
                    }
                    var ivOutValue = closePrice;
                    if (data.IVOutString != "-" && double.TryParse(data.IVOutString, out double ivOut))
                    {
                        ivOutValue = ivOut;
                    }
                    ivDatas.Add(new IvLineData { TradeingTime = localTime, Value = closePrice, IvOutValue = ivOutValue });
                }
                bool oldCanDrawData = !_chartController.IsReceiveFirstData(VarietyName, lineName);
                AddHistoryData(lineName, ivDatas, IntervalType.Second);
                if (oldCanDrawData && _chartController.IsReceiveFirstData(VarietyName, lineName))
                {
                    GoToLastPoint();
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
            finally
            {
                UnsubHistoryData(lineName, IntervalType.Second);
            }
        }

        /// <summary> 走勢圖的收分時線 </summary>
        private async void OnMinKData(string symbol, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            // Serialized wrapper for minute price bars, hooked for every adapter except the IV
            // one.
            try
            {
                await OnMinKData_lock.WaitAsync();
                OnMinKDataInternal(symbol, startTime, endTime, itemCount, piecewiseKey);
            }
            finally
            {
                OnMinKData_lock.Release();
            }
        }

        /// <summary> 走勢圖的收分時線資料，內部方法 </summary>
        private void OnMinKDataInternal(string symbol, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            // Turns minute bars into close prices. The raw long is divided by
            // GlobalDefine.TCORE_PRICE in decimal before conversion to double. long.MinValue marks
            // a bar with no close.
            if (!FindLineNameByPiecewiseKey(piecewiseKey, out string lineName))
            {
                return;
            }
            try
            {
                WriteLog($"Symbol:{symbol}, StartTime:{startTime}, EndTime:{endTime}, " +
                    $"ItemCount: {itemCount}, PiecewiseKey: {piecewiseKey}, " + "LineName: " + lineName);
                if (itemCount == -1)
                {
                    return;
                }
                if (itemCount == 0)
                {
                    RestoreComplete(VarietyName, lineName, IntervalType.Minute);
                }
                // Declared outside the loop, so a bar without a close repeats the previous bar's
                // price, or NaN before any.
                double closePrice = double.NaN;
                List<PointData> pointDatas = new List<PointData>();
                for (int i = 0; i < itemCount; i++)
                {
                    var data = quoteService.GetMinKData(symbol, startTime, endTime, i, piecewiseKey);
                    if (data != null)
                    {
                        bool isSucceed = GlobalFunctions.GetLocalTime(data.Date, data.Time, out DateTime localTime);
                        if (!isSucceed)
                        {
                            WriteLog($"time error!! Symbol:{symbol}, " +
                                $"TradingDay:{data.Date}, Time:{data.Time}");
                            continue;
                        }
                        if (data.Close != long.MinValue)
                        {
                            closePrice = (double)((decimal)data.Close / GlobalDefine.TCORE_PRICE);
                        }
                        pointDatas.Add(new PointData { TradeingTime = localTime, Value = closePrice });
                    }
                    else
                    {
                        WriteLog($"pointData is null. symbol:{symbol}, {i}");
                        continue;
                    }
                }
                bool oldCanDrawData = !_chartController.IsReceiveFirstData(VarietyName, lineName);
                AddHistoryData(lineName, pointDatas, IntervalType.Minute);
                if (oldCanDrawData && _chartController.IsReceiveFirstData(VarietyName, lineName))
                {
                    GoToLastPoint();
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
            finally
            {
                UnsubHistoryData(lineName, IntervalType.Minute);
            }
        }

        /// <summary> 走勢圖的收秒線 </summary>
        private async void On1SecData(string symbol, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            // Serialized wrapper for per-second price history.
            try
            {
                await On1SecData_lock.WaitAsync();
                On1SecDataInternal(symbol, startTime, endTime, itemCount, piecewiseKey);
            }
            finally
            {
                On1SecData_lock.Release();
            }
        }

        /// <summary> 走勢圖的收秒線資料，內部方法 </summary>
        private void On1SecDataInternal(string symbol, int startTime, int endTime, int itemCount, string piecewiseKey)
        {
            // Per-second price history. The time comes from FilledTime and the value from
            // TradingPrice, scaled and carried over the same way as in the minute handler.
            if (!FindLineNameByPiecewiseKey(piecewiseKey, out string lineName))
            {
                return;
            }

            try
            {
                WriteLog($"Symbol:{symbol}, StartTime:{startTime}, EndTime:{endTime}, " +
                    $"ItemCount: {itemCount}, PiecewiseKey: {piecewiseKey}, " + "LineName: " + lineName);
                if (itemCount == -1)
                {
                    return;
                }
                if (itemCount == 0)
                {
                    RestoreComplete(VarietyName, lineName, IntervalType.Second);
                }
                double tradingPrice = double.NaN;
                List<PointData> pointDatas = new List<PointData>();
                for (int i = 0; i < itemCount; i++)
                {
                    var data = quoteService.Get1SecData(symbol, startTime, endTime, i, piecewiseKey);
                    if (data != null)
                    {
                        bool isSucceed = GlobalFunctions.GetLocalTime(data.Date, data.FilledTime, out DateTime localTime);
                        if (!isSucceed)
                        {
                            WriteLog($"time error!! Symbol:{symbol}, " +
                                $"TradingDay:{data.Date}, Time:{data.FilledTime}");
                            continue;
                        }
                        if (data.TradingPrice != long.MinValue)
                        {
                            tradingPrice = (double)((decimal)data.TradingPrice / GlobalDefine.TCORE_PRICE);
                        }
                        pointDatas.Add(new PointData { TradeingTime = localTime, Value = tradingPrice });
                    }
                    else
                    {
                        WriteLog($"pointData is null. symbol:{symbol}, {i}");
                        continue;
                    }
                }
                bool oldCanDrawData = !_chartController.IsReceiveFirstData(VarietyName, lineName);
                AddHistoryData(lineName, pointDatas, IntervalType.Second);
                if (oldCanDrawData && _chartController.IsReceiveFirstData(VarietyName, lineName))
                {
                    GoToLastPoint();
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
            finally
            {
                UnsubHistoryData(lineName, IntervalType.Second);
            }
        }

        /// <summary> 走勢圖的即時Tick資料 </summary>
        private async void OnQuoteData(string symbol, QuoteData data)
        {
            // Serialized wrapper for real-time quote ticks.
            try
            {
                await OnQuoteData_lock.WaitAsync();
                OnQuoteDataInternal(symbol, data);
            }
            finally
            {
                OnQuoteData_lock.Release();
            }
        }

        /// <summary> 走勢圖的即時Tick資料，內部方法 </summary>
        private void OnQuoteDataInternal(string symbol, QuoteData data)
        {
            // Adds a single live price point. It skips null data, unsubscribed symbols, bad times,
            // missing prices and zero prices.
            try
            {
                if (data == null || !IsDataOwner(symbol, IntervalType.Minute))
                {
                    return;
                }
                bool isSucceed = GlobalFunctions.GetLocalTime(data.TradeDate, data.FilledTime, out DateTime localTime);
                if (!isSucceed)
                {
                    WriteLog($"time error!! Symbol:{symbol}, " +
                        $"TradeDate:{data.TradeDate}, FilledTime:{data.FilledTime}");
                    return;
                }
                double tradingPrice = double.NaN;
                if (data.TradingPrice != long.MinValue)
                {
                    tradingPrice = (double)((decimal)data.TradingPrice / GlobalDefine.TCORE_PRICE);
                }
                // A tick with no trading price returns here, so real-time points are never NaN.
                if (double.IsNaN(tradingPrice))
                {
                    WriteLog($"tradingPrice is NaN. Symbol:{symbol}, TradingPrice:{tradingPrice}");
                    return;
                }
                // Only the first line found for the symbol gets the point. ConcurrentDictionary
                // does not promise an enumeration order.
                List<string> lineNames = GetLineNamesBySymbol(symbol);
                if (lineNames.Count == 0)
                {
                    return;
                }
                // && binds tighter than ||. The mode-six adapter always takes ticks, while the
                // free ATM and straddle time-value adapters take them only for symbols outside
                // their default list.
                if (_adapter is AdapterForModeSix || _adapter is AdapterForFreeATM && !_adapter.IsDefaultSymbol(symbol) || _adapter is AdapterForStraddleTimeValue && !_adapter.IsDefaultSymbol(symbol))
                {
                    if (Math.Abs(tradingPrice) > 0)
                    {
                        AddPoint(lineNames[0], localTime, tradingPrice);
                    }
                    else
                    {
                        WriteLog($"TradingPeice is zero, TradingTime: {localTime}, Close: {data.TradingPrice}");
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
        }

        /// <summary> 平值走勢的即時Tick資料 </summary>
        private async void OnGreeksData(string symbol, GreeksData data)
        {
            // Serialized wrapper for real-time Greeks ticks, hooked for the IV adapter and for
            // spread adapters.
            try
            {
                await OnGreeksData_lock.WaitAsync();
                OnGreeksDataInternal(symbol, data);
            }
            finally
            {
                OnGreeksData_lock.Release();
            }
        }

        /// <summary> 平值走勢的即時Tick資料，內部方法 </summary>
        private void OnGreeksDataInternal(string symbol, GreeksData data)
        {
            try
            {
                // Only ticks of type "Volatility" for subscribed symbols are used.
                if (data == null || data.GreeksType != "Volatility" || !IsDataOwner(symbol, IntervalType.Minute))
                {
                    return;
                }
                bool isSucceed = GlobalFunctions.GetLocalTime(data.TradingDay, data.TradingHours, out DateTime localTime);
                if (!isSucceed)
                {
                    WriteLog($"time error!! Symbol: [{symbol}] TradingDay:{data.TradingDay}, TradingHours:{data.TradingHours}");
                    return;
                }
                List<string> lineNames = GetLineNamesBySymbol(symbol);
                if (lineNames.Count == 0)
                {
                    return;
                }
                if (_adapter is AdapterForIV)
                {
                    // Declared before the loop. For a line whose IV type falls to the default
                    // branch, the string picked for the previous line is reused, or "-" for the
                    // first line.
                    string ivString = "-";
                    foreach (var lineName in lineNames)
                    {
                        IVType ivType = GlobalFunctions.GetIVTypeByLineName(lineName);
                        switch (ivType)
                        {
                            case IVType.波動率:
                                ivString = data.VolatilityString;
                                break;
                            case IVType.PIV10D:
                                ivString = data.PIV10DString;
                                break;
                            case IVType.PIV25D:
                                ivString = data.PIV25DString;
                                break;
                            case IVType.CIV10D:
                                ivString = data.CIV10DString;
                                break;
                            case IVType.CIV25D:
                                ivString = data.CIV25DString;
                                break;
                            case IVType.CIIV1:
                                ivString = data.CIIV1String;
                                break;
                            case IVType.CIIV2:
                                ivString = data.CIIV2String;
                                break;
                            case IVType.CIIV3:
                                ivString = data.CIIV3String;
                                break;
                            case IVType.CRIV1:
                                ivString = data.CRIV1String;
                                break;
                            case IVType.CRIV2:
                                ivString = data.CRIV2String;
                                break;
                            case IVType.PIIV1:
                                ivString = data.PIIV1String;
                                break;
                            case IVType.PIIV2:
                                ivString = data.PIIV2String;
                                break;
                            case IVType.PIIV3:
                                ivString = data.PIIV3String;
                                break;
                            case IVType.PRIV1:
                                ivString = data.PRIV1String;
                                break;
                            case IVType.PRIV2:
                                ivString = data.PRIV2String;
                                break;
                            default:
                                break;
                        }
                        // Each line sharing the symbol gets its own IV column. A "-" value is
                        // logged with the exception flag and adds no point.
                        if (ivString != "-")
                        {
                            var result = double.Parse(ivString);
                            AddPoint(lineName, localTime, result);
                        }
                        else
                        {
                            WriteLog($"Symbol:[{symbol}], LineName:[{lineName}], IVType:{ivType}", true);
                        }
                    }
                }
                else if (_adapter is AdapterForFreeATM)
                {
                    // As with history, display type 0 uses the dollar string and 1 the plain
                    // string. Any other case is logged and adds no point.
                    if (ATMStraddleDisplayType == 0 && data.StraddleDollarString != "-")
                    {
                        double result = double.Parse(data.StraddleDollarString);
                        AddPoint(lineNames[0], localTime, result);
                    }
                    else if (ATMStraddleDisplayType == 1 && data.StraddleString != "-")
                    {
                        double result = double.Parse(data.StraddleString);
                        AddPoint(lineNames[0], localTime, result);
                    }
                    else
                    {
                        WriteLog($"Symbol:[{symbol}], LineName:[{string.Join(", ", lineNames)}, ATMStraddleDisplayType:{ATMStraddleDisplayType}" +
                            $", StraddleDollarString:{data.StraddleDollarString}, StraddleString:{data.StraddleString}]", true);
                    }
                }
                else if (_adapter is AdapterForStraddleTimeValue)
                {
                    if (ATMStraddleDisplayType == 0 && data.ATVDollarString != "-")
                    {
                        double result = double.Parse(data.ATVDollarString);
                        AddPoint(lineNames[0], localTime, result);
                    }
                    else if (ATMStraddleDisplayType == 1 && data.ATVString != "-")
                    {
                        double result = double.Parse(data.ATVString);
                        AddPoint(lineNames[0], localTime, result);
                    }
                    else
                    {
                        WriteLog($"Symbol:[{symbol}], LineName:[{string.Join(", ", lineNames)}, ATMStraddleDisplayType:{ATMStraddleDisplayType}" +
                            $", ATVDollarString:{data.ATVDollarString}, ATVString:{data.ATVString}]", true);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
        }

        /// <summary> 利用PiecewiseKey回推LineName </summary>
        private bool FindLineNameByPiecewiseKey(string piecewiseKey, out string lineName)
        {
            // Scans every line's Minute and Second entries. The keys are fresh GUIDs per line and
            // interval, so at most one match is expected. Any exception during the scan is logged
            // and treated as not found.
            lineName = string.Empty;
            try
            {
                foreach (var outer in SubInfoByLineNameAndIntervalType)
                {
                    foreach (var inner in outer.Value)
                    {
                        if (inner.Value.PiecewiseKey == piecewiseKey)
                        {
                            lineName = outer.Key;
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
            return false;
        }

        /// <summary> 搜尋同一個操作週期中，相同的Symbol對應的lineName，即時線、ATM 與 IV 一種週期只會有一個lineName，而fiveWidth會有兩個以上 </summary>
        private List<string> GetLineNamesBySymbol(string symbol)
        {
            // A linear scan over all lines. Several lines can share a symbol, for example IV lines
            // of different types, and the returned order follows the dictionary's enumeration.
            List<string> lineNames = new List<string>();
            foreach (var item in SymbolByLineName)
            {
                if (item.Value == symbol)
                {
                    lineNames.Add(item.Key);
                }
            }
            return lineNames;
        }
        #endregion
        #endregion

        #region 輸出 Excel
        /// <summary> 顯示逐筆的 CallPut </summary>
        private void OnShowCallPutValuesCommand(SelectionMenuInfo selectionMenuInfo)
        {
            // Makes the month items behave like radio buttons. It remembers the chosen month for
            // the create-line handlers and shows that month's call and put values.
            try
            {
                foreach (var item in SelectionMenuInfos)
                {
                    if (item.DisplayName != selectionMenuInfo.DisplayName)
                    {
                        item.IsChecked = false;
                    }
                    else
                    {
                        selectionMenuInfo.IsChecked = true;
                    }
                }
                // OnCreateNewLineCommand and CreateSpreadLine build their lookup keys from this
                // value, so a month must be chosen here first.
                menuSelectedMonth = selectionMenuInfo.DisplayName;
                SelectionMenuCallPutValues = new ObservableCollection<string>(selectionMenuInfo.Items);
                // The IV menu always uses 5 columns. Other menus use one column per 20 values: 45
                // values give 3, and 10 values give 1, which the property raises to 2.
                if (_adapter is AdapterForIV)
                {
                    SelectionMenuColumn = 5;
                }
                else
                {
                    SelectionMenuColumn = (int)Math.Ceiling(SelectionMenuCallPutValues.Count / 20.0);
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
        }

        /// <summary> 新增任意線段 </summary>
        private void OnCreateNewLineCommand(string key)
        {
            try
            {
                // ATM-chart adapters turn any key except "ATM" into a call/put spread line.
                // Otherwise a selection-menu adapter maps "<month>.<key>" to a symbol. A line name
                // that already exists shows the alert card instead.
                if (_adapter is IATMChart ATMAdapter && key != "ATM")
                {
                    CreateSpreadLine(ATMAdapter, key);
                }
                else if (_adapter is ISelectionMenu adapter)
                {
                    // For example, month "M1" and key "K" look up "M1.K". An adapter that
                    // implements neither interface ignores the command.
                    var symbol = adapter.GetSymbolByKey(menuSelectedMonth + "." + key);
                    bool isHot = _typeInfo?.HOT == _adapter.GetSymbolMonth(symbol);
                    string lineName;
                    /// 這裡只有兩種模式，一種是 AdapterForIV，另一個是其他的，依據 VariableName 設計
                    if (_adapter is AdapterForIV)
                    {
                        lineName = _adapter.GetSymbolDisplayName(symbol, isHot, key);
                    }
                    else
                    {
                        lineName = _adapter.GetSymbolDisplayName(symbol, isHot);
                    }
                    if (LineNamesList.Contains(lineName))
                    {
                        IsShowAlertCard = true;
                        IsShowPopupMenu = false;
                        AlertMessage = QuikVolModule.LanguageSupport.GetString("QuikVol.AlertCard.AddedAlert");
                        return;
                    }
                    IsShowPopupMenu = false;
                    CreateLine(lineName, symbol, _seriesColorManager.GetColor(symbol, lineName));
                    SetLineVisible(lineName, true);
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
        }

        /// <summary> 新增價差線 </summary>
        private void CreateSpreadLine(IATMChart ATMAdapter, string callPutValue)
        {
            // The two legs are the call and put at the same value in the chosen month. For
            // example, month "M1" and value "100" look up "M1.C.100" and "M1.P.100".
            SpreadInfo spreadInfo = new SpreadInfo
            {
                SymbolA = ATMAdapter.GetSymbolByKey(menuSelectedMonth + ".C." + callPutValue),
                SymbolB = ATMAdapter.GetSymbolByKey(menuSelectedMonth + ".P." + callPutValue)
            };
            string symbol = ATMAdapter.GetSpreadSymbol(spreadInfo);
            // Spread lines are always named with the hot flag off.
            string lineName = _adapter.GetSymbolDisplayName(symbol, false);
            if (LineNamesList.Contains(lineName))
            {
                IsShowAlertCard = true;
                IsShowPopupMenu = false;
                AlertMessage = QuikVolModule.LanguageSupport.GetString("QuikVol.AlertCard.AddedAlert");
                return;
            }
            // The adapter receives the spread legs before the line is created.
            ATMAdapter.EditSpreadSetting(spreadInfo);
            IsShowPopupMenu = false;
            CreateLine(lineName, symbol, _seriesColorManager.GetColor(symbol, lineName), spreadInfo);
            SetLineVisible(lineName, true);
        }

        /// <summary> 刷新畫面 </summary>
        private void OnRefreshCommand()
        {
            RefreshData();
        }

        /// <summary> 產生Excel </summary>
        private void OnExportDataCommand()
        {
            // Proposes "<app name> <yyyy-MM-dd HHmmss>" as the file name and filters to .xlsx.
            // Export runs only when the dialog returns true, so cancel or close does nothing apart
            // from the log line.
            SaveFileDialog fileDialog = new SaveFileDialog();
            string appName = GetAppName();
            fileDialog.FileName = $"{appName} {DateTime.Now:yyyy-MM-dd HHmmss}";
            fileDialog.Filter = "Excel(*.xlsx)|*.xlsx";
            if (fileDialog.ShowDialog() == true)
            {
                ExportData(fileDialog.FileName);
            }
            WriteLog("");
        }

        /// <summary> 串出檔案的 AppName </summary>
        private string GetAppName()
        {
            // The resource key combines "QuikVol.AppName" with the mode's integer value.
            return QuikVolModule.LanguageSupport.GetString($"QuikVol.AppName{(int)Mode}");
        }
        #endregion

        /// <summary> 主題顏色更新，目前的顏色選擇分成暗黑、白亮主題 </summary>
        private void UpdateThemeColor(ThemeColor themeColor)
        {
            // Switches the palette group, gives every line its palette color and sets each line's
            // style to AutoColor, which replaces custom colors. The theme is then saved under the
            // same per-mode key that Initial reads.
            try
            {
                if (themeColor == ThemeColor.Dark)
                {
                    _seriesColorManager.SetGroup(DARK_THEME_GROUP);
                }
                else
                {
                    _seriesColorManager.SetGroup(LIGHT_THEME_GROUP);
                }
                // Every name in LineNamesList must be in SymbolByLineName. A missing one throws
                // and stops the recoloring partway, and the save below is skipped.
                foreach (var lineName in LineNamesList)
                {
                    string symbol = SymbolByLineName[lineName];
                    SetLineColor(lineName, _seriesColorManager.GetColor(symbol, lineName));
                    SetLineStyleType(lineName, SeriesStyleType.AutoColor);
                }
                Util.WriteString("QuikVol", $"{Mode}_ThemeColorType", themeColor.ToString(), GlobalDefine.USER_SETTING_PATH, "utf-8");
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
        }

        /// <summary> 自定義商品的回傳事件 </summary>
        public void OnCustomSymbolSelected(SpreadInfo spreadInfo)
        {
            // Adds a user-chosen spread as a line, with the same duplicate check and order as
            // CreateSpreadLine. Adapters without ISpread ignore the call.
            try
            {
                if (_adapter is ISpread adapter)
                {
                    string symbol = adapter.GetSpreadSymbol(spreadInfo);
                    string lineName = _adapter.GetSymbolDisplayName(symbol, false);
                    if (LineNamesList.Contains(lineName))
                    {
                        IsShowAlertCard = true;
                        IsShowPopupMenu = false;
                        AlertMessage = QuikVolModule.LanguageSupport.GetString("QuikVol.AlertCard.AddedAlert");
                        return;
                    }
                    adapter.EditSpreadSetting(spreadInfo);
                    CreateLine(lineName, symbol, _seriesColorManager.GetColor(symbol, lineName), spreadInfo);
                    SetLineVisible(lineName, true);
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
        }

        /// <summary> 設定時間是否顯示為交易日 </summary>
        public void SetPriceLabelDisplayType(YAxisDisplayType yAxisDisplayType)
        {
            // Passes the axis label mode straight to the controller.
            _chartController.YAxisDisplayType = yAxisDisplayType;
        }

        /// <summary> 輸出 Excel </summary>
        private void ExportData(string path)
        {
            try
            {
                // Temporarily changes the chart to get data for every line. It saves the visible
                // range and settings, makes all lines visible and sets a wider span, waits for
                // loading, puts everything back, then writes each line's source data for the
                // original interval type to the file.
                _chartController.CacheVisibleRange();

                var chartNames = _chartController.GetAllChartNames(); // 全部的 ChartName

                // 以下為判斷、設定、回置的物件
                var chartLineVisibleBak = new Dictionary<string, Dictionary<string, bool>>();
                IntervalType intervalTypeBak = _chartController.IntervalType;
                int intervalBak = _chartController.Interval;
                int timeAmountBak = _chartController.CurrentTimeAmount;
                int fixedDaysBak = _chartController.FixedDays;

                ExportingMessage = QuikVolModule.LanguageSupport.GetString("QuikVol.FetchData");
                View?.ShowExporting(true);
                View?.ShowBackgroundExporting(false);

                // With a fixed-day span, the display is switched to 1-minute bars before loading.
                // The original interval is restored after loading.
                if (_chartController.FixedDays != 0)
                {
                    _chartController.SetDisplayInterval(1, IntervalType.Minute);
                }

                // Each line's visibility is saved per chart before being forced on, so hidden
                // lines are loaded too and can be hidden again later.
                foreach (var chartName in chartNames)
                {
                    var allSeriesInfos = _chartController.GetChartAllSeriesInfos(chartName); // LineName 與 Type
                    chartLineVisibleBak.Add(chartName, new Dictionary<string, bool>());
                    foreach (var series in allSeriesInfos)
                    {
                        string lineName = series.Key;
                        chartLineVisibleBak[chartName].Add(lineName, GetLineVisible(lineName));
                        SetLineVisible(lineName, true);
                    }
                }

                // The span is set to 30 for minute intervals and 5 for others. This is the span
                // used while data loads for the export.
                if (_chartController.IntervalType == IntervalType.Minute)
                {
                    _chartController.SetTimeAmount(30);
                }
                else
                {
                    _chartController.SetTimeAmount(5);
                }

                // Not awaited. ExportData returns at once, and the loading, restoring and file
                // writing happen on the thread pool.
                Task.Run(() =>
                {
                    try
                    {
                        SpinWait.SpinUntil(() => { return !_chartController.IsLoading; });
                        // The condition is always false, so this waits the full 1000 ms timeout
                        // after loading finishes.
                        SpinWait.SpinUntil(() => { return false; }, 1000);
                        // 還原物件
                        foreach (var lineVisibleDict in chartLineVisibleBak.Values)
                        {
                            foreach (var lineVisible in lineVisibleDict)
                            {
                                SetLineVisible(lineVisible.Key, lineVisible.Value);
                            }
                        }
                        // The interval and span are restored before the data is read. The rows
                        // come from source data cached under the saved interval type, not from
                        // what is on screen.
                        _chartController.SetDisplayInterval(intervalBak, intervalTypeBak);
                        _chartController.SetTimeAmount(timeAmountBak);
                        if (fixedDaysBak != 0)
                        {
                            _chartController.SetFixedDays(fixedDaysBak);
                        }

                        _chartController.ResotreVisibleRange();
                        ExportingMessage = QuikVolModule.LanguageSupport.GetString("QuikVol.Exporting");
                        View?.ShowBackgroundExporting(true);
                        List<ExportInfo> resultList = new List<ExportInfo>();

                        // Writes one sheet entry per line, with the line name as title and the
                        // adapter's value format, whether or not the line was visible.
                        foreach (var chartName in chartNames)
                        {
                            var allSeriesInfos = _chartController.GetChartAllSeriesInfos(chartName);
                            foreach (var series in allSeriesInfos)
                            {
                                string lineName = series.Key;
                                var exportInfo = new ExportInfo { Title = lineName, ValueFormat = _adapter.ValueFormat };
                                var data = _chartController.GetSourceData(chartName, lineName, intervalTypeBak);
                                foreach (var item in data)
                                {
                                    exportInfo.Data.Add(new DataModel { TradingTime = item.Key, Value = item.Value });
                                }
                                resultList.Add(exportInfo);
                            }
                        }

                        ExcelHelper.Export(path, resultList);
                        View?.ShowExporting(false, true);
                    }
                    catch (Exception ex)
                    {
                        View?.ShowExporting(false);
                        WriteLog(ex.ToString(), true);
                    }
                });
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
        }

        /// <summary> 記錄log </summary>
        private void WriteLog(string logMessage = "", bool isException = false, [CallerMemberName] string caller = "")
        {
            // Produces entries such as "[ABC-1][QuikVolViewModel]Initial() message". The caller
            // name is filled in by the compiler through CallerMemberName.
            QuikVolModule.WriteLog($"[{LogUniKey}][{GetType().Name}]" + caller + "() " + logMessage, isException);
        }

        /// <summary> 取得第一次載入時的線段名稱 </summary>
        private List<string> GetDefaultLineNames()
        {
            try
            {
                // Builds display names with the same hot rule as InitializeAdapter, so they match
                // the names of the lines created on first load. Returns null if an exception is
                // logged.
                List<string> defaultLineNames = new List<string>();
                foreach (var defaultSymbol in _adapter.DefaultSymbols)
                {
                    bool isHot = _typeInfo.HOT == _adapter.GetSymbolMonth(defaultSymbol);
                    string lineName = _adapter.GetSymbolDisplayName(defaultSymbol, isHot);
                    defaultLineNames.Add(lineName);
                }
                return defaultLineNames;
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString());
            }
            return null;
        }

        /// <summary> 將線段依據一開始右下角有的項目做排序 </summary>
        internal void SortLine(string chartName)
        {
            // Puts default lines first, in the order of the adapter's DefaultSymbols. Two default
            // lines whose symbols are not found in DefaultSymbols fall back to name order, and
            // non-default lines compare equal to each other. For example, with defaults for A and
            // B and lines B, X, A, the result is A, B, X.
            if (_chartController == null || _adapter == null)
            {
                return;
            }
            List<string> defaultLineNames = GetDefaultLineNames();
            Application.Current.Dispatcher.Invoke(() =>
            {
                _chartController.SortLine(chartName, (left, right) =>
                {
                    bool isLeftContains = defaultLineNames.Contains(left.Name);
                    bool isRightContains = defaultLineNames.Contains(right.Name);
                    if (isLeftContains && isRightContains)
                    {
                        if (SymbolByLineName.TryGetValue(left.Name, out string symbolLeft) && SymbolByLineName.TryGetValue(right.Name, out string symbolRight))
                        {
                            int leftIndex = _adapter.DefaultSymbols.IndexOf(symbolLeft);
                            int rightIndex = _adapter.DefaultSymbols.IndexOf(symbolRight);
                            if (leftIndex != -1 && rightIndex != -1)
                            {
                                return leftIndex - rightIndex;
                            }
                        }
                        return left.Name.CompareTo(right.Name);
                    }
                    // Any default line sorts before any non-default line.
                    if (isLeftContains && !isRightContains)
                    {
                        return -1;
                    }
                    else if (!isLeftContains && isRightContains)
                    {
                        return 1;
                    }
                    return 0;
                });
                // LineNamesList is replaced with the controller's sorted order, so a later
                // GetSetting saves the lines in the sorted order.
                LineNamesList = _chartController.GetAllLineName(chartName);
            });
        }
    }
}
