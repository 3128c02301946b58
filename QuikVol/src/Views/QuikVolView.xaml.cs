/*
 * Hosts a chart widget that plots volatility data over time for one class of symbols. It builds
 * the time-line chart, passes chart events to its view model, and saves or restores its state as a
 * flat JSON string. A widget starts in one of two ways: from a new-tab parameter or message
 * through Initial, or from a saved setting string through SetSettingString and then
 * InitializedByUsingSetting. Both paths subscribe to the quote, symbol-info and symbol-selection
 * services and set up the chart before the view model. A changed month list, a cleared
 * subscription on the watched underlying, or chart settings that need a redraw all rebuild the
 * widget the same way: read the setting string, Dispose, then apply that string again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ChartSetting;

using M2UIControl.Enums;
using M2UIControl.Models;
using M2UIControl.Utilities;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Utilities;

using QuikVol.Adapters;
using QuikVol.Enums;
using QuikVol.Models;
using QuikVol.Utilities;
using QuikVol.ViewModels;

using static TCoreAPI.Util;

using static QuikVol.QuikVolModule;

namespace QuikVol.Views
{
    /// <summary>
    /// QuikVolView.xaml 的互動邏輯
    /// </summary>
    public partial class QuikVolView : Puzzle.Predefine.Domains.SimpleSymbolWidget
    {
        /// <summary>
        /// Taken from the DataContext that the XAML sets up. The constructor writes to it at once,
        /// so the view cannot be built unless a QuikVolViewModel is there.
        /// </summary>
        readonly QuikVolViewModel vm;
        /// <summary>
        /// The services are captured once from the module, so RegisterEvent and Dispose attach and
        /// detach their handlers on the same instances.
        /// </summary>
        private readonly ISymbolInfoService symbolInfoService = QuikVolModule.SymbolInfoService;
        private readonly IQuoteService quoteService = QuoteService;
        private readonly IEventPlatform selectSymbolPlatform = SelectSymbolPlatform;
        /// <summary>
        /// The symbol used to look up the class type info and the trading session. The first symbol
        /// of the loaded class sets it, and OnSubSecurityClearInternal replaces it with the cleared
        /// symbol before the delayed rebuild.
        /// </summary>
        private string _symbol = null;
        /// <summary>
        /// Acts as a one-shot delay. OnSubSecurityClearInternal starts it, and its Tick handler
        /// stops it before rebuilding, so one Start leads to at most one rebuild.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer subSecurityClearTimer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Each semaphore has a single slot, so each of the three service callbacks waits until its
        /// own previous call has finished before running again.
        /// </summary>
        private readonly SemaphoreSlim OnSubSecurityClear_lock = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim SymbolInfoUpdate_lock = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim OnSetTopic_lock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// A snapshot of the class's months that SymbolInfoUpdateInternal compares against. Null
        /// means nothing is loaded yet, and that always counts as a change.
        /// </summary>
        private List<string> monthList = null;
        /// <summary>
        /// Holds the session, price-label and FilterIVOut settings. OnSettingClick replaces the
        /// whole object with the copy the user accepted, and GetSettingString saves from whichever
        /// object is current.
        /// </summary>
        internal ChartSettingViewModel ChartSettingViewModel;
        /// <summary>
        /// The string form of this instance's GetHashCode, handed to the view model as its UniKey.
        /// </summary>
        private readonly string hashCode;
        /// <summary>
        /// Wraps vm.SubDaySmileData with 200 as the throttle interval. OnNeedMoreData runs it for
        /// Day-interval requests.
        /// </summary>
        private readonly ThrottleTask subDaySmileDataThrottle;

        public QuikVolView()
        {
            InitializeComponent();
            // The hash is taken only once here, so the view model keeps the same key for the whole
            // life of this view.
            this.hashCode = this.GetHashCode().ToString();
            vm = DataContext as QuikVolViewModel;
            vm.UniKey = hashCode;

            // The starting display type comes from the global setting. OnSetTopicInternal keeps it
            // in step when that setting changes later.
            vm.ATMStraddleDisplayType = GobalSetting.ATMStraddleDisplayType;

            // Gives the view model a reference back to this view.
            vm.View = this;
            ChartSettingViewModel = new ChartSettingViewModel()
            {
                FilterIVOut = ChartSetting.MainControl.GetFilterIvOut()
            };
            // Runs on the UI thread after the delay. It first refreshes monthList from _symbol's
            // class, so a later SymbolInfoUpdate compares against the current months. It then
            // reads the setting string before Dispose, because Dispose tears down the view model
            // it is built from, and applies the string again. That re-registers the service
            // handlers Dispose removed.
            this.subSecurityClearTimer.Tick += (s, e) =>
            {
                subSecurityClearTimer.Stop();
                try
                {
                    var classTypeInfo = symbolInfoService.GetClassTypeInfoBySymbol(_symbol);
                    if (classTypeInfo != null)
                    {
                        monthList = classTypeInfo.MonthList.ToList();
                    }
                    var setting = GetSettingString();
                    Dispose();
                    SetSettingString(setting);
                }
                catch (Exception exception)
                {
                    WriteLog($"{exception}", true);
                }
            };

            // The rebuild after a cleared subscription waits 60 seconds from the call to Start.
            subSecurityClearTimer.Interval = TimeSpan.FromSeconds(60);

            // The day-interval closing time comes from the chart settings. OnSettingClick sets it
            // again from the accepted copy.
            vm.DayIntervalClosingTime = ChartSettingViewModel.SpecifyClosingTimeViewModel.GetClosingTime();

            subDaySmileDataThrottle = new ThrottleTask((Action)(() =>
            {
                vm?.SubDaySmileData();
            }), 200);
        }

        /// <summary>
        /// Builds the chart from the trading sessions that UpdateSession returns and from fixed
        /// look-back day lists. It then attaches the seven chart events that DisposeTimeLineChart
        /// detaches. Any exception is only logged, so the chart can be left partly set up.
        /// </summary>
        private void InitializeTimeLineChart()
        {
            try
            {
                var setting = new TechnicalCharSetting()
                {
                    TradingTimeInfo = UpdateSession()
                };

                // The look-back day choices the chart offers for second, minute and day intervals.
                setting.DaysForSec = new List<int>() { 1, 2, 5 };
                setting.DaysForMin = new List<int>() { 1, 2, 5, 30 };
                setting.DaysForDay = new List<int>() { 30, 90, 180, 365 };

                this.TimeLineChart.Initial(setting);
                // Keep this list in step with DisposeTimeLineChart. A handler added here but not
                // removed there stays attached to the chart after Dispose.
                this.TimeLineChart.SettingClick += this.OnSettingClick;
                this.TimeLineChart.NeedMoreData += this.OnNeedMoreData;
                this.TimeLineChart.RefreshClick += this.OnRefreshClick;
                this.TimeLineChart.RequestAddNewLine += OnAddNewLine;
                this.TimeLineChart.RequestDeleteLine += OnDeleteLine;
                this.TimeLineChart.LoadingBarChanged += OnLoadingBarChanged;
                this.TimeLineChart.RequestSwitch += TimeLineChart_RequestSwitch;

                // Mapping: PriceLabelDisplayType 0 gives First, 1 gives Last, and any other value
                // leaves the chart's current axis type unchanged. ShowPriceLabel false gives None.
                // OnSettingClick applies the same mapping through the view model.
                if (this.ChartSettingViewModel.ShowPriceLabel)
                {
                    switch (this.ChartSettingViewModel.PriceLabelDisplayType)
                    {
                        case 0:
                            this.TimeLineChart.YAxisDisplayType = YAxisDisplayType.First;
                            break;

                        case 1:
                            this.TimeLineChart.YAxisDisplayType = YAxisDisplayType.Last;
                            break;

                        default:
                            break;
                    }
                }
                else
                {
                    this.TimeLineChart.YAxisDisplayType = YAxisDisplayType.None;
                }

                this.WriteLog("initialize TimeLineChart success!");
            }
            catch (Exception e)
            {
                this.WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// The chart passes a string that goes straight to the view model's SortLine.
        /// </summary>
        private void TimeLineChart_RequestSwitch(string obj)
        {
            vm.SortLine(obj);
        }

        /// <summary>
        /// The fresh start, with no saved setting. _symbol must be set before
        /// InitializeTimeLineChart, because UpdateSession looks up the session by that symbol. The
        /// chart is built before vm.Initial. Exceptions are logged and the widget stays
        /// uninitialised.
        /// </summary>
        private void Initial(ClassTypeInfo typeInfo, string mode)
        {
            try
            {
                RegisterEvent();

                // Takes the first symbol the set enumerates, or null when the set is empty.
                _symbol = typeInfo.SymbolInfoHashSet.FirstOrDefault()?.Symbol;
                monthList = typeInfo.MonthList.ToList();
                InitializeTimeLineChart();

                vm.Initial(typeInfo, mode);
                // Tag is set on the UI thread because Initial can run on a thread-pool task
                // started by SetNewTabParameter.
                this.Dispatcher.Invoke(() =>
                {
                    this.Tag = (string)typeInfo.Name;
                });
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// An async void event handler. The single-slot semaphore makes overlapping update
        /// notifications run one after another instead of rebuilding at the same time.
        /// </summary>
        private async void SymbolInfoUpdate()
        {
            try
            {
                await SymbolInfoUpdate_lock.WaitAsync();
                SymbolInfoUpdateInternal();
            }
            finally
            {
                SymbolInfoUpdate_lock.Release();
            }

        }
        /// <summary>
        /// Rebuilds only when the class's months differ from monthList: either the counts differ,
        /// or some new month is not in the old list. For example, old [A, B] and new [A, C] have
        /// equal counts, but C is missing, so the widget rebuilds. If the class is no longer found,
        /// nothing happens.
        /// </summary>
        private void SymbolInfoUpdateInternal()
        {
            var classTypeInfo = this.symbolInfoService.GetClassTypeInfoBySymbol(this._symbol);
            if (classTypeInfo == null)
            {
                return;
            }
            
            var bUpdate = false;
            if (monthList == null || classTypeInfo.MonthList.Count != monthList.Count)
            {
                bUpdate = true;
            }
            else
            {
                foreach(var month in classTypeInfo.MonthList)
                {
                    if (monthList.Contains(month) == false)
                    {
                        bUpdate = true;
                        break;
                    }
                }
            }

            if (bUpdate)
            {

                try
                {                 
                    // Moves _symbol to the refreshed class's first symbol, so the rebuilt widget
                    // and later comparisons use it.
                    _symbol = classTypeInfo.SymbolInfoHashSet.FirstOrDefault()?.Symbol;
                    monthList = classTypeInfo.MonthList.ToList();

                    // Read, Dispose and reapply run on the application dispatcher because Dispose
                    // detaches and disposes the chart control. Dispose also removes this very
                    // handler, and SetSettingString re-registers it later from its background
                    // task.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var setting = GetSettingString();
                        Dispose();
                        SetSettingString(setting);
                    });
                }
                catch (Exception exception)
                {
                    WriteLog($"{exception}", true);
                }
                this.WriteLog(this._symbol ?? "");
            }




        }

        /// <summary>
        /// Called from both Initial and InitializedByUsingSetting. Dispose removes the four
        /// handlers added here. TopicSub subscribes to the topic that OnSetTopicInternal checks
        /// for.
        /// </summary>
        private void RegisterEvent()
        {
            this.selectSymbolPlatform.Subscribe(OnCustomSymbolSelected);
            this.quoteService.OnSubSecurityClear += OnSubSecurityClear;
            this.symbolInfoService.SymbolInfoUpdate += SymbolInfoUpdate;
            this.quoteService.OnSetTopic += OnSetTopic;
            this.quoteService.TopicSub("App_UpdateGreeksSetting2");
        }

        /// <summary>
        /// Same order as Initial, but the view model restores itself from the saved JSON string.
        /// Tag is not set here. This runs on the background task started by SetSettingString.
        /// </summary>
        private void InitializedByUsingSetting(ClassTypeInfo typeInfo, string mode, string setting)
        {
            try
            {
                RegisterEvent();
                _symbol = typeInfo.SymbolInfoHashSet.FirstOrDefault()?.Symbol;
                monthList = typeInfo.MonthList.ToList();
                InitializeTimeLineChart();
                vm.InitializedByUsingSetting(typeInfo, mode, setting);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Serialises topic notifications through its own single-slot semaphore before handling
        /// them.
        /// </summary>
        private async void OnSetTopic(string topic, int iParam, string strParam, object objParam)
        {
            try
            {
                await OnSetTopic_lock.WaitAsync();
                OnSetTopicInternal(topic, iParam, strParam, objParam);
            }
            finally
            {
                OnSetTopic_lock.Release();
            }
        }

        /// <summary>
        /// The default sessions come from the instrument's tradable time, converted to local time.
        /// They are stored in the chart settings as both the default and the current range. When
        /// the chart's session gives custom times, the defaults are clipped to them second by
        /// second; otherwise the defaults are returned as they are.
        /// </summary>
        private List<TradingTimeInfo> UpdateSession()
        {
            var session = ChartSettingViewModel.GetSession();
            var defaultTradingTime = GetDefaultTradingTime();
            this.ChartSettingViewModel.SetDefaultTimeRange(defaultTradingTime);
            this.ChartSettingViewModel.SetTimeRange(defaultTradingTime);
            var customTradingTime = GetCustomTradingTime(session);

            if (customTradingTime != null)
            {
                return this.FilterTradingTimeByDefault(defaultTradingTime, customTradingTime);
            }
            return defaultTradingTime.ToList();
        }

        /// <summary>
        /// Returns the instrument's TradableTime string for the symbol and logs it. GetTradingTime
        /// parses this string.
        /// </summary>
        private string GetSession(string symbol)
        {
            var instrument = GetInstrumentInfo(symbol);
            WriteLog($"{symbol} -> TradableTime:{instrument.TradableTime}");
            return instrument.TradableTime;
        }
        /// <summary>
        /// toLocal is true here. DateTime.Parse gives an unspecified kind, and ToLocalTime treats
        /// that as UTC, so the instrument's session times are read as UTC and shifted to local
        /// time.
        /// </summary>
        private List<TradingTimeInfo> GetDefaultTradingTime()
        {
            var session = GetSession(_symbol);

            return GetTradingTime(session, true);
        }
        
        /// <summary>
        /// A custom session that is empty or equal to the default one checks first for a time
        /// template for _symbol. If one exists, it is applied to the chart settings, which changes
        /// them, and the session is read again. An empty session with no template returns null, and
        /// UpdateSession then uses the defaults.
        /// </summary>
        private List<TradingTimeInfo> GetCustomTradingTime(string customSession)
        {
            var defaultSession = this.ChartSettingViewModel.GetDefaultSession();
            List<TradingTimeInfo> customTradingTime;

            if (string.IsNullOrEmpty(customSession) || customSession == defaultSession)
            {
                var template = ChartSetting.MainControl.GetTimeTemplateProductBySymbol(_symbol);

                if (string.IsNullOrEmpty(template))
                {
                    customTradingTime = GetTradingTime(customSession, false);
                }
                else
                {
                    this.ChartSettingViewModel.ApplyTemplate(template, TemplateItemType.Global);
                    customSession = this.ChartSettingViewModel.GetSession();
                    customTradingTime = GetTradingTime(customSession, false);
                }
            }
            else
            {
                customTradingTime = GetTradingTime(customSession, false);
            }
            return customTradingTime;
        }
        
        /// <summary>
        /// Parses a session of the form open~close;open~close with hour:minute values. Each time
        /// gets today's date and ":00" seconds. For example, "08:45~13:45;15:00~05:00" gives
        /// 08:45–13:45 today. The second piece opens at 15:00, which is after the previous close,
        /// and its 05:00 close is before its open, so the close moves to 05:00 the next day.
        /// Malformed pieces are skipped; a parse error returns null.
        /// </summary>
        private List<TradingTimeInfo> GetTradingTime(string session, bool toLocal)
        {
            try
            {
                if (string.IsNullOrEmpty(session))
                {
                    return null;
                }

                // Only the date part of the current time is used, to anchor the parsed hours.
                var now = GlobalFunctions.GetTimeNow();
                DateTime prevCloseTime = default;

                var tradingTime = new List<TradingTimeInfo>();
                foreach (var time in session.Split(';'))
                {
                    var ary = time.Split('~');
                    if (ary.Length != 2)
                    {
                        WriteLog($"Daypart time error! value:{time}");
                        continue;
                    }

                    var openTimeStr = ary[0];
                    var closeTimeStr = ary[1];

                    var range = new TradingTimeInfo()
                    {
                        OpenTime = DateTime.Parse(string.Format($"{now:yyyy/MM/dd} {openTimeStr}:00")),
                        CloseTime = DateTime.Parse(string.Format($"{now:yyyy/MM/dd} {closeTimeStr}:00")),
                    };

                    if (toLocal)
                    {
                        range.OpenTime = range.OpenTime.ToLocalTime();
                        range.CloseTime = range.CloseTime.ToLocalTime();
                    }

                    // Skipped for the first piece. For later pieces, an open earlier than the
                    // previous close moves forward a day at a time, which keeps the ranges in
                    // chronological order.
                    if (prevCloseTime != default)
                    {
                        while (range.OpenTime < prevCloseTime)
                        {
                            range.OpenTime = range.OpenTime.AddDays(1);
                        }
                    }
                    // A close at or before its open moves to the next day. Equal times such as
                    // "00:00~00:00" therefore give a full 24-hour range.
                    while (range.CloseTime <= range.OpenTime)
                    {
                        range.CloseTime = range.CloseTime.AddDays(1);
                    }

                    prevCloseTime = range.CloseTime;
                    tradingTime.Add(range);
                }

                for (int i = 0; i < tradingTime.Count; i++)
                {
                    WriteLog($"OpenTime:{tradingTime[i].OpenTime} -> CloseTime:{tradingTime[i].CloseTime}");
                }
                return tradingTime;
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }

            // Reached only after an exception has been logged.
            return null;
        }

        /// <summary>
        /// Walks each default range one second at a time, both ends included, and keeps runs of
        /// seconds that GlobalFunction.CanDraw accepts against the custom ranges. Each run becomes
        /// an output range from its first to its last accepted second, so the output can only
        /// narrow or split the defaults. A 5-hour range costs 18,001 CanDraw calls.
        /// </summary>
        private List<TradingTimeInfo> FilterTradingTimeByDefault(
            List<TradingTimeInfo> tradingTimeInfos, List<TradingTimeInfo> filterTimeInfos)
        {
            var outputTimeInfos = new List<TradingTimeInfo>();
            foreach (var tradingTime in tradingTimeInfos)
            {
                var outputTime = new TradingTimeInfo();
                var iterateTime = new TradingTimeInfo()
                {
                    CloseTime = tradingTime.CloseTime,
                    OpenTime = tradingTime.OpenTime,
                };

                while (iterateTime.OpenTime <= iterateTime.CloseTime)
                {
                    if (GlobalFunction.CanDraw(iterateTime.OpenTime, filterTimeInfos, true))
                    {
                        // A default OpenTime marks that no run is open, so the first accepted
                        // second starts one.
                        if (outputTime.OpenTime == default)
                        {
                            outputTime.OpenTime = iterateTime.OpenTime;
                        }

                        // The close follows each accepted second, so a run ends at its last
                        // accepted second and not at the first rejected one.
                        outputTime.CloseTime = iterateTime.OpenTime;
                    }
                    else
                    {
                        // A rejected second ends the current run, if there is one, and starts a
                        // fresh empty one.
                        if (outputTime.OpenTime != default)
                        {
                            outputTimeInfos.Add(outputTime);
                        }

                        outputTime = new TradingTimeInfo();
                    }
                    iterateTime.OpenTime = iterateTime.OpenTime.AddSeconds(1);
                }

                // Keeps a run that was still open when the range ended.
                if (outputTime.OpenTime != default)
                {
                    outputTimeInfos.Add(outputTime);
                }
            }
            return outputTimeInfos;
        }

        /// <summary>
        /// Reacts only to the subscribed topic when strParam names the ATM straddle display type;
        /// every other call does nothing. The view model always takes the new global value. The
        /// free-ATM adapter also receives the value before its refresh, while the straddle
        /// time-value adapter is only refreshed.
        /// </summary>
        private void OnSetTopicInternal(string topic, int iParam, string strParam, object objParam)
        {
            if (topic == "App_UpdateGreeksSetting2")
            {
                if (strParam == "ATMStraddleDisplayType")
                {
                    // 更新 ATMStraddleDisplayType
                    this.vm.ATMStraddleDisplayType = this.GobalSetting.ATMStraddleDisplayType;
                    if (this.vm.Adapter is AdapterForFreeATM adapter)
                    {
                        adapter.UpdateDisplayType(this.GobalSetting.ATMStraddleDisplayType);
                        // 刷新目前圖表
                        this.vm.RefreshData();
                    }

                    if (this.vm.Adapter is AdapterForStraddleTimeValue adapter2)
                    {
                        this.vm.RefreshData();
                    }
                }
            }
        }

        /// <summary>
        /// Clear notifications are handled one at a time through the single-slot semaphore.
        /// </summary>
        private async void OnSubSecurityClear(string symbol)
        {
            try
            {
                await OnSubSecurityClear_lock.WaitAsync();
                OnSubSecurityClearInternal(symbol);
            }
            finally
            {
                OnSubSecurityClear_lock.Release();
            }
        }

        /// <summary>
        /// Decides whether a cleared symbol affects this widget. It takes the first subscribed
        /// symbol, uses the first leg in the two spread modes, and reduces the result to its
        /// underlying. If that underlying contains the cleared symbol, it records the symbol and
        /// starts the delayed rebuild timer. An empty cleared symbol or an empty subscription list
        /// returns early.
        /// </summary>
        private void OnSubSecurityClearInternal(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return;
            }

            this.WriteLog($"Symbol: [{symbol}]");

            // vm.Adapter is read without a null check.
            var currentSymbol = this.vm.Adapter.SubscribedSymbols.FirstOrDefault();
            if (string.IsNullOrEmpty(currentSymbol))
            {
                return;
            }

            if (this.vm.Mode == ModeEnum.跨式時間價值走勢圖 ||
                this.vm.Mode == ModeEnum.跨式組合權利金跨月比較分析)
            {
                // SeperateSpread returns null unless the symbol splits into three pieces, and then
                // the whole symbol is used.
                var spreadInfo = this.SeperateSpread(currentSymbol);
                if (spreadInfo != null)
                {
                    currentSymbol = spreadInfo.SymbolA;
                }
            }

            // A symbol containing ".S." is taken as its own underlying; any other symbol goes
            // through GetUnderlying.
            string symbolUnderlying =
                currentSymbol.Contains(".S.") ? currentSymbol : GetUnderlying(currentSymbol);
            // This is a substring test, so any underlying that contains the cleared symbol's text
            // counts as a match.
            if (symbolUnderlying.Contains(symbol))
            {
                _symbol = symbol;
                subSecurityClearTimer.Start();
            }
        }

        /// <summary>
        /// Day-interval requests go to the throttled smile-data subscription, so bursts of requests
        /// collapse into fewer calls. Other intervals stop the line's real-time subscription before
        /// queuing a history query for that chart, line and interval.
        /// </summary>
        private void OnNeedMoreData(string chartName, string lineName, IntervalType intervalType)
        {
            if (intervalType == IntervalType.Day)
            {
                this.subDaySmileDataThrottle?.Run();
                return;
            }
            // 先取消該 Line 的報價訂閱
            this.vm.TryToSubRealTimeData(lineName, false);

            var lineInfo = new ChartLineInfo
            {
                ChartName = chartName,
                LineName = lineName,
                IntervalType = intervalType
            };
            this.vm.AddNewHistoryQuery(lineInfo);
        }

        /// <summary>
        /// Edits a deep copy, so cancelling leaves the current settings untouched. On OK, the
        /// closing time is applied. A rebuild is needed when the trading times differ in order or
        /// content, or, for the IV adapter, when FilterIVOut changed. The adapter always takes the
        /// new FilterIVOut.
        /// </summary>
        private void OnSettingClick()
        {
            try
            {
                var newSettingViewModel = this.ChartSettingViewModel.DeepClone();
                var window = new ChartSettingView
                {
                    DataContext = newSettingViewModel
                };
                if (window.ShowDialog() == true)
                {
                    this.vm.DayIntervalClosingTime = newSettingViewModel.SpecifyClosingTimeViewModel.GetClosingTime();

                    // SequenceEqual compares element by element, in order, using each item's
                    // Equals.
                    bool isNeedRedraw =
                        !this.ChartSettingViewModel.TradingTimes.SequenceEqual(newSettingViewModel.TradingTimes);

                    if (this.vm.Adapter is AdapterForIV adapter)
                    {
                        isNeedRedraw |= this.ChartSettingViewModel.FilterIVOut != newSettingViewModel.FilterIVOut;
                        adapter.FilterIVOut = newSettingViewModel.FilterIVOut;
                    }

                    // The accepted copy must become current before the rebuild below, because
                    // GetSettingString saves from ChartSettingViewModel. Otherwise the rebuilt
                    // widget would come back with the old settings.
                    this.ChartSettingViewModel = newSettingViewModel;

                    if (isNeedRedraw)
                    {
                        // The rebuild uses the same read, Dispose and reapply sequence as the
                        // other rebuild paths. SetSettingString then finishes on a background
                        // task.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                var setting = GetSettingString();
                                Dispose();
                                SetSettingString(setting);
                            }
                            catch (Exception exception)
                            {
                                WriteLog($"{exception}", true);
                            }
                        }));
                        WriteLog("chart setting changed");
                    }

                    // The price label changes go through the view model and do not need a rebuild.
                    if (this.ChartSettingViewModel.ShowPriceLabel)
                    {
                        switch (this.ChartSettingViewModel.PriceLabelDisplayType)
                        {
                            case 0:
                                this.vm.SetPriceLabelDisplayType(YAxisDisplayType.First);
                                break;

                            case 1:
                                this.vm.SetPriceLabelDisplayType(YAxisDisplayType.Last);
                                break;

                            default:
                                break;
                        }
                    }
                    else
                    {
                        this.vm.SetPriceLabelDisplayType(YAxisDisplayType.None);
                    }

                }
            }
            catch (Exception e)
            {
                this.WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Asks the view model to reload the chart's data.
        /// </summary>
        private void OnRefreshClick()
        {
            this.vm.RefreshData();
        }

        /// <summary>
        /// Only opens the view model's popup menu; the menu handles the rest of adding a line.
        /// </summary>
        private void OnAddNewLine(string obj)
        {
            this.vm.IsShowPopupMenu = true;
        }

        /// <summary>
        /// Only the line name is passed on to the view model.
        /// </summary>
        private void OnDeleteLine(string chartName, string lineName)
        {
            this.vm.DeleteLine(lineName);
        }

        /// <summary>
        /// The screen lock mirrors the chart controller's loading flag each time the loading bar
        /// changes.
        /// </summary>
        private void OnLoadingBarChanged()
        {
            this.vm.IsLockScreen = this.vm.ChartController.IsLoading;
        }

        /// <summary>
        /// Acts only on messages for this widget's channel that carry exactly two symbols. Both
        /// symbols must belong to the view model's exchange and class, or the message is ignored.
        /// The pair is passed on as spread legs A and B in the order received.
        /// </summary>
        private void OnCustomSymbolSelected(object obj)
        {
            try
            {
                if (obj is EventPlatformArgs args && args.Guid == channel)
                {
                    var symbols = args.Args as List<SymbolInfoBase>;

                    if (symbols.Count == 2)
                    {
                        for (var i = 0; i < symbols.Count; i++)
                        {
                            if (symbols[i].ExchangeInfo.Code != this.vm.ExchangeCode
                                || symbols[i].ClassTypeInfo.Code != this.vm.ClassTypeInfoCode)
                            {
                                return;
                            }
                        }

                        var spreadInfo = new SpreadInfo()
                        {
                            SymbolA = symbols[0].Symbol,
                            SymbolB = symbols[1].Symbol,
                        };

                        this.vm.OnCustomSymbolSelected(spreadInfo);
                    }
                }
            }
            catch (Exception e)
            {
                this.WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Disposes the view model and the chart, then detaches the four service handlers that
        /// RegisterEvent attached. The rebuild paths call this and then SetSettingString on the
        /// same instance, which registers everything again.
        /// </summary>
        public override void Dispose()
        {
            this.WriteLog();
            vm.Dispose();
            this.DisposeTimeLineChart();

            this.selectSymbolPlatform.Unsubscribe(OnCustomSymbolSelected);
            this.quoteService.OnSubSecurityClear -= OnSubSecurityClear;
            this.symbolInfoService.SymbolInfoUpdate -= SymbolInfoUpdate;
            this.quoteService.OnSetTopic -= OnSetTopic;
        }

        /// <summary>
        /// Detaches every handler that InitializeTimeLineChart attaches, then disposes the chart.
        /// </summary>
        private void DisposeTimeLineChart()
        {
            this.TimeLineChart.SettingClick -= this.OnSettingClick;
            this.TimeLineChart.NeedMoreData -= this.OnNeedMoreData;
            this.TimeLineChart.RefreshClick -= this.OnRefreshClick;
            this.TimeLineChart.RequestAddNewLine -= OnAddNewLine;
            this.TimeLineChart.RequestDeleteLine -= OnDeleteLine;
            this.TimeLineChart.LoadingBarChanged -= OnLoadingBarChanged;
            this.TimeLineChart.RequestSwitch -= TimeLineChart_RequestSwitch;
            this.TimeLineChart.Dispose();
        }
        
        /// <summary>
        /// Builds a flat string-to-string map. The view model's setting and the trading-time list
        /// are stored as compact JSON strings. Mode is stored as its integer value, and the
        /// booleans use ToString, which bool.TryParse in SetSettingString reads back. The keys must
        /// match the ones SetSettingString reads. An exception returns null, and SetSettingString
        /// treats that as empty and shows the search mask.
        /// </summary>
        public override string GetSettingString()
        {
            try
            {
                this.WriteLog("Started");

                var jObject = new Dictionary<string, string>();
                jObject.Add("QuikVolViewModel", this.vm.GetSetting().ToString(Formatting.None));
                jObject.Add("Tag", this.vm.VarietyName);
                jObject.Add("ClassTypeInfoCode", this.vm.ClassTypeInfoCode);
                jObject.Add("ExchangeCode", this.vm.ExchangeCode);
                jObject.Add("SymbolType", this.vm.SymbolType);
                jObject.Add("Mode", ((int)this.vm.Mode).ToString());
                jObject.Add("PriceLabelDisplayType", this.ChartSettingViewModel.PriceLabelDisplayType.ToString());
                jObject.Add("ShowPriceLabel", this.ChartSettingViewModel.ShowPriceLabel.ToString());
                jObject.Add("FilterIVOut", this.ChartSettingViewModel.FilterIVOut.ToString());

                // Each trading time is stored field by field, with its title, enabled flag and
                // start and end hour, minute and second, so SetSettingString can rebuild
                // CustomTradingTime objects from them.
                var tradingTimes = new JArray();
                foreach (var time in this.ChartSettingViewModel.TradingTimes)
                {
                    var item = new JObject();
                    item["Title"] = time.Title;
                    item["IsEnable"] = time.IsEnable;
                    item["StartHour"] = time.StartHour;
                    item["StartMinute"] = time.StartMinute;
                    item["StartSecond"] = time.StartSecond;
                    item["EndHour"] = time.EndHour;
                    item["EndMinute"] = time.EndMinute;
                    item["EndSecond"] = time.EndSecond;

                    tradingTimes.Add(item);
                }
                jObject.Add("TradingTimes", tradingTimes.ToString(Formatting.None));

                var setting = Utility.SerializableToJson(jObject);
                this.WriteLog($"{setting}");
                return setting; ;
            }
            catch (Exception e)
            {
                this.WriteLog($"{e}", true);
            }

            return null;
        }

        /// <summary>
        /// An empty string shows the search mask. Otherwise a background task waits until the
        /// symbol-info service is ready, then finds the class by exchange, class code and symbol
        /// type. It restores the trading times and label and filter flags into the chart settings,
        /// then calls InitializedByUsingSetting. A missing class or an empty mode stops the restore
        /// after logging.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            if (string.IsNullOrEmpty(setting))
            {
                this.mdiWindow.ShowSearchMask();
                return;
            }
            Task.Run(() =>
            {
                try
                {
                    // There is no timeout, so the pool thread keeps spinning until the service
                    // reports it is ready.
                    SpinWait.SpinUntil(() => symbolInfoService.IsSymbolInfoServiceReady);
                    WriteLog("SymbolInfoServiceReady ok");
                    WriteLog($"Setting:{setting}");

                    var jObject = Utility.DeserializableFromJson<Dictionary<string, string>>(setting);

                    if (jObject != null)
                    {
                        var classTypeInfo = this.symbolInfoService.GetClassTypeInfo(
                            jObject.GetSafeMapData("ExchangeCode", ""),
                            jObject.GetSafeMapData("ClassTypeInfoCode", ""),
                            jObject.GetSafeMapData("SymbolType", ""));

                        var mode = jObject.GetSafeMapData("Mode", "");
                        if (classTypeInfo == null || string.IsNullOrEmpty(mode))
                        {
                            this.WriteLog("ClassTypeInfo is null");
                            return;
                        }

                        var tradingTimes = jObject.GetSafeMapData("TradingTimes", "");
                        var priceLabelDisplayType = jObject.GetSafeMapData("PriceLabelDisplayType", "");
                        var showPriceLabel = jObject.GetSafeMapData("ShowPriceLabel", "");
                        var filterIVOut = jObject.GetSafeMapData("FilterIVOut", "");

                        // Restored times replace the current list completely. A missing key keeps
                        // whatever times the settings already hold.
                        if (!string.IsNullOrEmpty(tradingTimes))
                        {
                            var arry = JArray.Parse(tradingTimes);
                            // The collection is cleared on the UI thread, and each item below is
                            // added through its own Invoke.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                this.ChartSettingViewModel.TradingTimes.Clear();
                            });
                            foreach (var item in arry)
                            {
                                CustomTradingTime tradingTimeClone = new CustomTradingTime()
                                {
                                    Title = item["Title"].Value<string>(),
                                    IsEnable = item["IsEnable"].Value<bool>(),
                                    EndHour = item["EndHour"].Value<int>(),
                                    EndMinute = item["EndMinute"].Value<int>(),
                                    EndSecond = item["EndSecond"].Value<int>(),
                                    StartHour = item["StartHour"].Value<int>(),
                                    StartMinute = item["StartMinute"].Value<int>(),
                                    StartSecond = item["StartSecond"].Value<int>()
                                };

                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    this.ChartSettingViewModel.AddTradingTime(tradingTimeClone);
                                });
                            }
                        }

                        // Missing or unparsable values leave the current chart setting as it is.
                        if (!string.IsNullOrEmpty(priceLabelDisplayType)
                            && int.TryParse(priceLabelDisplayType, out var parseDisplayType))
                        {
                            this.ChartSettingViewModel.PriceLabelDisplayType = parseDisplayType;
                        }

                        if (!string.IsNullOrEmpty(showPriceLabel)
                            && bool.TryParse(showPriceLabel, out var parseShowPriceLabel))
                        {
                            this.ChartSettingViewModel.ShowPriceLabel = parseShowPriceLabel;
                        }

                        if (!string.IsNullOrEmpty(filterIVOut)
                            && bool.TryParse(filterIVOut, out var parseFilterIVOut))
                        {
                            this.ChartSettingViewModel.FilterIVOut = parseFilterIVOut;
                        }

                        // Runs on this background task, so InitializedByUsingSetting and
                        // InitializeTimeLineChart execute off the UI thread here.
                        this.InitializedByUsingSetting(
                            classTypeInfo,
                            mode,
                            jObject.GetSafeMapData("QuikVolViewModel", ""));
                    }
                    else
                    {
                        this.WriteLog("ClassTypeInfo is null");
                    }
                }
                catch (Exception e)
                {
                    this.WriteLog($"{e}", true);
                }
            });
        }

        /// <summary>
        /// Expects a tuple of class info and mode string, as ApplyClass builds it, and starts
        /// Initial on the thread pool. Any other parameter is only logged.
        /// </summary>
        public override void SetNewTabParameter(Puzzle.Predefine.Interfaces.IMdiWindow mdiWindow, object parameter)
        {
            if (parameter is Tuple<ClassTypeInfo, string> input)
            {
                Task.Run(() => this.Initial(input.Item1, input.Item2));
            }
            else
            {
                this.WriteLog($"Parameter is not ClassTypeInfo.", true);
            }
        }

        /// <summary>
        /// Does nothing; opening by parameter is handled elsewhere in this view.
        /// </summary>
        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            return;
        }

        /// <summary>
        /// Only AddNewTab messages on this widget's channel count. The mode is the message's start-up
        /// parameter, else the window's; an empty one means there is no mode, so nothing is opened.
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            if (obj is EventPlatformArgs args && args.Guid == GetChannelId() && args.EventPlatformChannel == EventPlatformChannelEnum.AddNewTab)
            {
                AddNewTabEventPlatformArgs addNewTabEventPlatformArgs = obj as AddNewTabEventPlatformArgs;
                string startUpParam = addNewTabEventPlatformArgs.StartUpParam ?? this.mdiWindow?.StartUpParam;
                if (string.IsNullOrEmpty(startUpParam))
                {
                    return;
                }

                // Args must be a list of class infos; anything else is ignored.
                List<ClassTypeInfo> classes = args.Args as List<ClassTypeInfo>;
                if (classes != null)
                {
                    ApplyClass(classes, addNewTabEventPlatformArgs.IsAddNewTab, startUpParam);
                }
            }
            
        }

        /// <summary>
        /// While the view model's VarietyName is empty, each class initialises this widget
        /// directly. Once it is set, each class opens a new tab whose parameter SetNewTabParameter
        /// unpacks. Only the first class in the list passes true as the third AddTab argument.
        /// </summary>
        private void ApplyClass(List<ClassTypeInfo> arrVariety, bool isAddNewTab, string mode)
        {
            for (int i = 0; i < arrVariety.Count; i++)
            {
                WriteLog($"AddTab. VarietyName:{arrVariety[i].Name}, IsLast:{i == arrVariety.Count - 1}, IsAddNewTab:{isAddNewTab}");
                if (vm.VarietyName == "")
                {
                    Initial(arrVariety[i], mode);
                }
                else
                {
                    var parameter = new Tuple<ClassTypeInfo, string>(arrVariety[i], mode);
                    MdiWindow?.AddTab(parameter, arrVariety[i].Name, i == 0);
                }
            }
        }

        /// <summary>
        /// Splits on "TC." and drops empty pieces. Exactly three pieces are required, and the legs
        /// are rebuilt from pieces 1 and 2 with the prefix added back. For example, "xTC.aTC.b"
        /// gives "x", "a" and "b", so the legs are "TC.a" and "TC.b". "TC.aTC.b" gives only two
        /// pieces, so the result is null.
        /// </summary>
        public SpreadInfo SeperateSpread(string spread)
        {
            string tickerA = "TC.";
            string[] SplitA = new string[] { tickerA };

            var assets = spread.Split(SplitA, StringSplitOptions.RemoveEmptyEntries);
            SpreadInfo spreadInfo = null;
            if (assets.Length == 3)
            {
                spreadInfo = new SpreadInfo()
                {
                    SymbolA = $"{tickerA}{assets[1]}",
                    SymbolB = $"{tickerA}{assets[2]}"
                };
            }

            return spreadInfo;
        }

        #region 自訂函式
        
        /// <summary>
        /// Prefixes each message with the view model's log key, the class name and the calling
        /// member's name, filled in by CallerMemberName. vm?. lets it log before the view model is
        /// assigned.
        /// </summary>
        private void WriteLog(string logMessage = "", bool isException = false, [System.Runtime.CompilerServices.CallerMemberName] string caller = "")
        {
            QuikVolModule.WriteLog($"[{vm?.LogUniKey}][QuikVolView]{caller}() " + logMessage, isException);
        }

        #endregion

        /// <summary>
        /// Unchecks every menu entry and clears the chosen call and put values, so the next opening
        /// starts empty. Any exception is swallowed.
        /// </summary>
        private void PopupMenu_Closed(object sender, EventArgs e)
        {
            try
            {
                foreach (var item in this.vm.SelectionMenuInfos)
                {
                    if (item.IsChecked)
                    {
                        item.IsChecked = false;
                    }
                }
                this.vm.SelectionMenuCallPutValues.Clear();
            }
            catch { ; }
        }

        /// <summary>
        /// Asks the window to show the product selector for this widget's symbol type, exchange and
        /// class code.
        /// </summary>
        private void MannualSelectionButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                this.mdiWindow.ShowProductSelector(this.vm.SymbolType, this.vm.ExchangeCode, this.vm.ClassTypeInfoCode, 2, null);
            }
        }

        /// <summary>
        /// Both handlers only hide the alert card.
        /// </summary>
        private void btnAlertCardClose_Click(object sender, RoutedEventArgs e)
        {
            this.vm.IsShowAlertCard = false;
        }

        private void Border_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.vm.IsShowAlertCard = false;
        }

        /// <summary>
        /// isOpen true shows the progress panel. false clears the background-export flag, then
        /// shows a green success message for 3 seconds or a red failure message with detail for 5
        /// seconds. All UI changes go through the dispatcher, so any thread may call this.
        /// </summary>
        internal void ShowExporting(bool isOpen, bool isSuccess = false)
        {
            if (isOpen)
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.grid_ExportingMessage.Visibility = Visibility.Collapsed;
                    this.grid_IsExporting.Visibility = Visibility.Visible;
                });
            }
            else
            {
                this.vm.IsBackgroundExporting = false;
                if (isSuccess)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.tbMessage.Text = LanguageSupport.GetString(new string[] { "QuikVol.ExportingSuccess" });
                        this.tbMessage.Foreground = new SolidColorBrush(Color.FromRgb(38, 255, 38));
                        this.tbMessageDetail.Text = null;
                        this.grid_ExportingMessage.Visibility = Visibility.Visible;
                        this.grid_IsExporting.Visibility = Visibility.Collapsed;
                    });
                    Task.Run(() =>
                    {
                        // The condition is always false, so SpinUntil only waits out its 3000 ms
                        // timeout before the message is hidden.
                        SpinWait.SpinUntil(() => false, 3000);
                        this.Dispatcher.Invoke(() =>
                        {
                            this.grid_ExportingMessage.Visibility = Visibility.Collapsed;
                        });
                    });
                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.tbMessage.Text = LanguageSupport.GetString(new string[] { "QuikVol.ExportingFailed" });
                        this.tbMessage.Foreground = new SolidColorBrush(Color.FromRgb(255, 54, 54));
                        this.tbMessageDetail.Text = LanguageSupport.GetString(new string[] { "QuikVol.ExportingFailed.Detail" });
                        this.grid_ExportingMessage.Visibility = Visibility.Visible;
                        this.grid_IsExporting.Visibility = Visibility.Collapsed;
                    });
                    Task.Run(() =>
                    {
                        // Same wait as the success branch, but 5000 ms, so the failure message
                        // stays up longer.
                        SpinWait.SpinUntil(() => false, 5000);
                        this.Dispatcher.Invoke(() =>
                        {
                            this.grid_ExportingMessage.Visibility = Visibility.Collapsed;
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Shows or collapses the background-export button on the UI thread.
        /// </summary>
        internal void ShowBackgroundExporting(bool canBackgroundExporting)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (canBackgroundExporting)
                {
                    this.bth_BackgroundExporting.Visibility = Visibility.Visible;
                }
                else
                {
                    this.bth_BackgroundExporting.Visibility = Visibility.Collapsed;
                }
            });
        }

        /// <summary>
        /// Marks the export as running in the background and hides both export panels.
        /// ShowExporting(false) clears the flag again when the export ends.
        /// </summary>
        private void BackgroundExportButton_Click(object sender, RoutedEventArgs e)
        {
            this.vm.IsBackgroundExporting = true;
            this.Dispatcher.Invoke(() =>
            {
                this.grid_ExportingMessage.Visibility = Visibility.Collapsed;
                this.grid_IsExporting.Visibility = Visibility.Collapsed;
            });
        }
    }
}
