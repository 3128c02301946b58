/*
 * Hosts a spread chart widget. It turns a list of commodity classes into one subscribed symbol per
 * class and builds the time-line chart's trading sessions from the first symbol plus the user's
 * custom times. It then hands the classes to the view model, which holds the chart content and the
 * queries. A widget starts from a class list (SetNewTabParameter or an add-tab event, through
 * Initial) or from a saved string (SetSettingString, through InitializedByUsingSetting), and
 * GetSettingString writes that string back. A rebuild saves the setting string, disposes, and
 * restores from it; this happens after the custom sessions change and sixty seconds after a
 * charted symbol's subscription is cleared.
 */
using IntercommoditySpread.Enums;
using IntercommoditySpread.Models;
using IntercommoditySpread.Utilities;
using IntercommoditySpread.ViewModels;
using M2UIControl.Enums;
using M2UIControl.Models;
using M2UIControl.Utilities;
using M2UIControl.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Color = System.Windows.Media.Color;

namespace IntercommoditySpread.Views
{
    public partial class IntercommoditySpreadView : SimpleSymbolWidget
    {
        /// <summary>
        /// Services come from static module properties, so they are read once when the view is
        /// constructed.
        /// </summary>
        private readonly ISymbolInfoService symbolInfoService = IntercommoditySpreadModule.SymbolInfoService;
        private readonly IQuoteService quoteService = IntercommoditySpreadModule.QuoteService;
        private readonly IEventPlatform selectSymbolPlatform = IntercommoditySpreadModule.SelectSymbolPlatform;

        private readonly IntercommoditySpreadViewModel vm;
        /// <summary>
        /// Replaced as a whole when the settings dialog is accepted; GetSettingString serializes
        /// whatever instance is current.
        /// </summary>
        private ChartSettingViewModel _chartSettingViewModel;

        // 訂閱商品編號
        private readonly List<string> symbolList;
        /// <summary>
        /// Set from GetHashCode in the constructor. It prefixes every log line, so lines from
        /// several open widgets can be told apart, and it is passed to the view model on
        /// initialization.
        /// </summary>
        private int unikey;
        /// <summary>
        /// Used as a one-shot delay: OnSubSecurityClear starts it and the Tick handler stops it
        /// before rebuilding.
        /// </summary>
        private DispatcherTimer subSecurityClearTimer = new();

        /// <summary>
        /// Defaults to Underlying; CreateViewForIV sets Iv, and SetSettingString overwrites it from
        /// the saved "Mode" entry before initializing.
        /// </summary>
        private Mode _mode = Mode.Underlying;
        /// <summary>
        /// Only set by CreateViewForIV; when present, ApplyTitle also copies the title into its
        /// Tag.
        /// </summary>
        private SimpleSymbolWidget _parent;


        /// <summary>
        /// 用來建構一個新的 ViewModel
        /// </summary>
        public IntercommoditySpreadView()
        {
            // Creates the XAML controls, so it must run before DataContext and TimeLineChart are
            // used.
            InitializeComponent();
            unikey = GetHashCode();
            // The view model is taken from DataContext. If it is not an
            // IntercommoditySpreadViewModel, vm is null and the next line throws.
            vm = DataContext as IntercommoditySpreadViewModel;
            vm.View = this;
            _chartSettingViewModel = new ChartSettingViewModel();
            symbolList = [];

            // Fires on the dispatcher thread 60 seconds after a start, rebuilding the widget from
            // its own saved setting string.
            subSecurityClearTimer.Tick += (s, e) =>
            {
                // Stopping first keeps one cleared subscription from causing repeated rebuilds.
                subSecurityClearTimer.Stop();
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        // Setting IsClearing before the rebuild makes OnSubSecurityClear ignore
                        // further clear notifications instead of restarting the timer.
                        vm.IsClearing = true;
                        string setting = GetSettingString();
                        // The setting string must be taken before Dispose, because Dispose clears
                        // the view model and the symbol list that GetSettingString reads.
                        Dispose();
                        SetSettingString(setting);
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"{ex}", true);
                    }
                });
            };
            subSecurityClearTimer.Interval = TimeSpan.FromSeconds(60);
        }

        /// <summary>
        /// The object initializer runs after the constructor, so _mode and _parent are in place
        /// before any initialization call reads them.
        /// </summary>
        public static IntercommoditySpreadView CreateViewForIV(SimpleSymbolWidget parent)
        {
            return new IntercommoditySpreadView {_mode = Mode.Iv, _parent = parent};
        }


        #region Initial Method

        /// <summary>
        /// 初始圖表
        /// </summary>
        private void InitializeTimeLineChart()
        {
            try
            {
                // The sessions are computed from the first subscribed symbol, so symbolList must
                // already be filled when this runs.
                var chartSetting = new TechnicalCharSetting
                {
                    TradingTimeInfo = UpdateSession(),
                    DaysForSec = [1, 2, 5],
                    DaysForMin = [1, 2, 5, 30]
                };

                TimeLineChart.Initial(chartSetting);

                // Each handler added here is removed in DisposeTimeLineChart. A rebuild therefore
                // does not leave duplicate handlers on the chart.
                TimeLineChart.SettingClick += OnSettingClick;
                TimeLineChart.NeedMoreData += OnNeedMoreData;
                TimeLineChart.LoadingBarChanged += OnLoadingBarChanged;
                TimeLineChart.RefreshClick += OnRefreshClick;
                TimeLineChart.RequestEditLine += OnEditLine;
                TimeLineChart.RequestDeleteChart += OnDeleteChart;
                TimeLineChart.RequestAddNewLine += OnAddNewChart;

                // Maps the stored display type 0 to absolute and 1 to percentage values. Any other
                // number leaves the chart's Y-axis setting untouched.
                if (_chartSettingViewModel.ShowPriceLabel)
                {
                    switch (_chartSettingViewModel.PriceLabelDisplayType)
                    {
                        case 0:
                            TimeLineChart.YAxisDisplayType = YAxisDisplayType.AbsoluteValue;
                            break;
                        case 1:
                            TimeLineChart.YAxisDisplayType = YAxisDisplayType.PercentageValue;
                            break;
                    }
                }
                else
                {
                    TimeLineChart.YAxisDisplayType = YAxisDisplayType.None;
                }

                WriteLog("initialize TimeLineChart success!");
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 更新時段，重新繪製
        /// </summary>
        private List<TradingTimeInfo> UpdateSession()
        {
            // The custom session string from the settings dialog acts as a filter over the
            // symbol's default sessions.
            string session = _chartSettingViewModel.GetSession();
            // The default ranges come from the first symbol's tradable time and are converted to
            // local time. The filter ranges on the next lines are not converted.
            var list = GetDefaultTradingTime();
            _chartSettingViewModel.SetDefaultTimeRange(list);
            _chartSettingViewModel.SetTimeRange(list);

            List<TradingTimeInfo> filterTimeInfos = GetTradingTime(session, false);
            if (filterTimeInfos != null)
            {
                // With custom sessions, only the parts of the default ranges that
                // GlobalFunction.CanDraw accepts against them are returned.
                return FilterTradingTimeByDefault(list, filterTimeInfos);
            }

            // With no custom session string, GetTradingTime returns null and a shallow copy of the
            // default ranges is used.
            return list.ToList();
        }

        /// <summary>
        /// 取得時段
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        private string GetSession(string symbol)
        {
            // The tradable time text has the session format parsed by GetTradingTime, "start~end"
            // pairs separated by ';'.
            var info = TCoreAPI.Util.GetInstrumentInfo(symbol);
            WriteLog($"{symbol} -> TradableTime:{info.TradableTime}");

            return info.TradableTime;
        }

        /// <summary>
        /// 取得預設時段
        /// </summary>
        /// <returns></returns>
        private List<TradingTimeInfo> GetDefaultTradingTime()
        {
            // Only the first symbol decides the chart's sessions. With no symbol collected yet,
            // the result is null.
            string symbol = symbolList.FirstOrDefault();
            if (symbol == null)
            {
                return null;
            }

            string session = GetSession(symbol);
            return GetTradingTime(session, true);
        }

        /// <summary>
        /// 將時段轉個成時間範圍
        /// </summary>
        /// <param name="session"></param>
        /// <param name="toLocal"></param>
        /// <returns></returns>
        private List<TradingTimeInfo> GetTradingTime(string session, bool toLocal)
        {
            // Parses "HH:mm~HH:mm" pairs separated by ';' onto today's date and shifts them by
            // whole days so each range ends after it starts. Each range also starts no earlier
            // than the previous one ends. Example: "08:45~13:45;15:00~05:00" gives today
            // 08:45–13:45 and today 15:00 to 05:00 the next day. Any exception is logged and
            // yields null.
            try
            {
                // Returning null here tells UpdateSession that no custom filter applies.
                if (string.IsNullOrEmpty(session))
                {
                    return null;
                }

                DateTime now = GlobalFunctions.GetTimeNow();
                DateTime timeInfoEndDate = new DateTime();
                var list = new List<TradingTimeInfo>();

                foreach (string str in session.Split(';'))
                {
                    string[] items = str.Split('~');
                    // A segment without exactly one '~' is logged and skipped, so the other
                    // sessions are still used.
                    if (items.Length != 2)
                    {
                        WriteLog($"Daypart time error! value:{str}");
                        continue;
                    }

                    string startTime = items[0];
                    string endTime = items[1];

                    var info = new TradingTimeInfo
                    {
                        OpenTime = DateTime.Parse($"{now:yyyy/MM/dd} {startTime}:00"),
                        CloseTime = DateTime.Parse($"{now:yyyy/MM/dd} {endTime}:00")
                    };

                    // DateTime.Parse yields an unspecified kind, which ToLocalTime treats as UTC,
                    // so the session text is read as UTC times here.
                    if (toLocal)
                    {
                        info.OpenTime = info.OpenTime.ToLocalTime();
                        info.CloseTime = info.CloseTime.ToLocalTime();
                    }

                    // The default DateTime marks "no previous session yet", so the first session
                    // keeps today's date.
                    if (timeInfoEndDate != new DateTime())
                    {
                        // Pushes a session that would begin before the previous one closed to the
                        // next day, keeping sessions in time order across midnight.
                        while (info.OpenTime < timeInfoEndDate)
                        {
                            info.OpenTime = info.OpenTime.AddDays(1);
                        }
                    }

                    // A close at or before the open means the session crosses midnight;
                    // "15:00~05:00" moves the close to 05:00 the next day.
                    while (info.CloseTime <= info.OpenTime)
                    {
                        info.CloseTime = info.CloseTime.AddDays(1);
                    }

                    timeInfoEndDate = info.CloseTime;
                    list.Add(info);
                }

                for (int i = 0; i < list.Count; i++)
                {
                    WriteLog($"OpenTime:{list[i].OpenTime} -> CloseTime:{list[i].CloseTime}");
                }

                return list;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            return null;
        }

        /// <summary>
        /// 以預設時段來過濾時間
        /// </summary>
        /// <param name="tradingTimeInfos"></param>
        /// <param name="filterTimeInfos"></param>
        private List<TradingTimeInfo> FilterTradingTimeByDefault(List<TradingTimeInfo> tradingTimeInfos, List<TradingTimeInfo> filterTimeInfos)
        {
            // Walks each default range second by second and keeps runs of seconds that
            // GlobalFunction.CanDraw accepts against the filter ranges. A range becomes split
            // wherever rejected seconds appear. If only 09:00–12:00 is accepted inside
            // 08:45–13:45, one range from the first to the last accepted second is returned.
            var resultList = new List<TradingTimeInfo>();

            foreach (var timeInfo in tradingTimeInfos)
            {
                // The default DateTime in t.OpenTime marks that no accepted run is open.
                var t = new TradingTimeInfo();
                while (timeInfo.OpenTime <= timeInfo.CloseTime)
                {
                    if (GlobalFunction.CanDraw(timeInfo.OpenTime, filterTimeInfos, true))
                    {
                        // 可以顯示的時段
                        if (t.OpenTime == new DateTime())
                        {
                            t.OpenTime = timeInfo.OpenTime;
                        }

                        // CloseTime is moved forward on every accepted second, so it ends on the
                        // last accepted second of the run.
                        t.CloseTime = timeInfo.OpenTime;

                    }
                    else
                    {
                        // 要切斷的時段
                        if (t.OpenTime != new DateTime())
                        {
                            // A rejected second closes the current run, and a fresh
                            // TradingTimeInfo starts the next one.
                            resultList.Add(t);
                        }

                        t = new TradingTimeInfo();
                    }
                    // Advancing OpenTime changes the input item itself, so after the call the
                    // items in tradingTimeInfos no longer hold their original start times.
                    timeInfo.OpenTime = timeInfo.OpenTime.AddSeconds(1);
                }

                // Adds a run that lasts to the end of the range, since no rejected second closed
                // it.
                if (t.OpenTime != new DateTime())
                {
                    resultList.Add(t);
                }
            }

            return resultList;
        }

        /// <summary>
        /// 實際初始，一開始建立或按確定會走
        /// </summary>
        /// <param name="classTypeInfoList"></param>
        void Initial(List<ClassTypeInfo> classTypeInfoList)
        {
            // Subscribes to clear notifications, collects one symbol per class, builds the chart,
            // and then starts the view model with an empty setting. Errors, such as a class with
            // no symbols, are logged, and whatever steps already ran stay in effect.
            try
            {
                // Dispose removes this handler, so each Dispose must be paired with one Initial or
                // InitializedByUsingSetting to avoid double subscription.
                quoteService.OnSubSecurityClear += OnSubSecurityClear;
                foreach (ClassTypeInfo classTypeInfo in classTypeInfoList)
                {
                    string symbol = classTypeInfo.SymbolInfoHashSet.First().Symbol;
                    // For option classes, the first symbol whose Adj is not "A" is used instead of
                    // simply the first one.
                    if (classTypeInfo.SymbolInfoHashSet.First() is OptionSymbolInfo)
                    {
                        symbol = classTypeInfo.SymbolInfoHashSet.First(i => (i as OptionSymbolInfo).Adj != "A").Symbol;
                    }

                    // Symbols are appended, so the list relies on Dispose having cleared it before
                    // a re-initialization.
                    symbolList.Add(symbol);
                }

                // Must follow the loop, because the chart's sessions are derived from symbolList's
                // first entry.
                InitializeTimeLineChart();
                vm.Initial(classTypeInfoList, _mode, unikey, "");
                string classification = string.Join(", ", classTypeInfoList.Select(i => i.Name));
                // The title lists the class names joined with ", "; the settings path below does
                // not set it.
                ApplyTitle(classification);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 透過設定值來建構
        /// </summary>
        /// <param name="classTypeInfoList"></param>
        /// <param name="setting"></param>
        void InitializedByUsingSetting(List<ClassTypeInfo> classTypeInfoList, string setting)
        {
            // Same steps as Initial, except that the view model is given the saved setting and no
            // title is applied.
            try
            {
                quoteService.OnSubSecurityClear += OnSubSecurityClear;
                foreach (ClassTypeInfo classTypeInfo in classTypeInfoList)
                {
                    string symbol = classTypeInfo.SymbolInfoHashSet.First().Symbol;
                    if (classTypeInfo.SymbolInfoHashSet.First() is OptionSymbolInfo)
                    {
                        symbol = classTypeInfo.SymbolInfoHashSet.First(i => (i as OptionSymbolInfo).Adj != "A").Symbol;
                    }

                    symbolList.Add(symbol);
                }

                InitializeTimeLineChart();
                vm.Initial(classTypeInfoList, _mode, unikey, setting);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 當網路中斷時，會想辦法偷偷重新訂閱
        /// </summary>
        /// <param name="symbol"></param>
        private void OnSubSecurityClear(string symbol)
        {
            // A rebuild is scheduled only for a non-empty symbol that appears inside some key of
            // SymbolToChartNameDict. The match is by substring, so a key that merely contains the
            // symbol text counts.
            if (!string.IsNullOrEmpty(symbol))
            {
                WriteLog($"Symbol: [{symbol}]");

                if (vm.SymbolToChartNameDict.Keys.Where(i => i.Contains(symbol)).Count() > 0)
                {
                    // While a rebuild is already in progress, further notifications are ignored.
                    if (!vm.IsClearing)
                    {
                        subSecurityClearTimer?.Start();
                    }
                }
            }
        }

        private void OnDeleteChart(string chartName)
        {
            // The first pane cannot be deleted; requests for it are dropped.
            if (chartName == vm.FirstChartPaneName)
            {
                return;
            }

            vm.DeleteChart(chartName);
        }

        private void OnEditLine(string chartName, string lineName)
        {
            // The first pane edits the month of a line, while any other pane edits its formula;
            // the tree menu is emptied before either.
            vm.RemoveAllChildInTreeMenu();
            if (chartName == vm.FirstChartPaneName)
            {
                vm.UpdateLineMonth(lineName);
            }
            else
            {
                vm.UpdateChartFormula(chartName);
            }
        }

        /// <summary>
        /// A history request is queued for the line first, and then a real-time subscription is
        /// attempted for it.
        /// </summary>
        private void OnNeedMoreData(string chartName, string lineName, IntervalType intervalType)
        {
            // 發送請求
            vm.AddNewHistoryQuery(new SubChartLineInfo
            {
                ChartName = chartName,
                LineName = lineName,
                IntervalType = intervalType,
            });

            vm.TryToSubRealTimeData(chartName, lineName);
        }

        private void OnSettingClick()
        {
            try
            {
                // The dialog edits a deep clone, so cancelling leaves the current settings
                // untouched. Accepting replaces the whole settings object.
                var view = new ChartSettingView();

                var viewModel = _chartSettingViewModel.DeepClone();
                view.DataContext = viewModel;
                bool? result = view.ShowDialog();
                if (result == true)
                {
                    // SequenceEqual compares the session lists item by item with the items' own
                    // Equals. Any difference forces a full rebuild, because the chart's sessions
                    // are fixed at initialization.
                    var needUpdateTimeInfo = !_chartSettingViewModel.TradingTimes.SequenceEqual(viewModel.TradingTimes);
                    // Assigned before the rebuild, so GetSettingString below serializes the new
                    // sessions.
                    _chartSettingViewModel = viewModel;

                    if (needUpdateTimeInfo)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                string setting = GetSettingString();
                                Dispose();
                                SetSettingString(setting);
                            }
                            catch (Exception ex)
                            {
                                WriteLog($"{ex}", true);
                            }
                        });
                        WriteLog("chart setting changed");
                    }

                    // The price label choice is applied through the view model without a rebuild;
                    // display types other than 0 and 1 change nothing.
                    if (viewModel.ShowPriceLabel)
                    {
                        switch (viewModel.PriceLabelDisplayType)
                        {
                            case 0:
                                vm.SetPriceLabelDisplayType(YAxisDisplayType.AbsoluteValue);
                                break;
                            case 1:
                                vm.SetPriceLabelDisplayType(YAxisDisplayType.PercentageValue);
                                break;
                        }
                    }
                    else
                    {
                        vm.SetPriceLabelDisplayType(YAxisDisplayType.None);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void OnRefreshClick()
        {
            vm.RefreshData();
            // The button is marked not ready right after the refresh request is sent.
            vm.IsRefreshButtonReady = false;
        }

        private void OnAddNewChart(string chartName)
        {
            // Resets the formula editor to an empty state with no selected pane and then shows the
            // formula card, so the card starts a new chart.
            vm.RemoveAllChildInTreeMenu();
            vm.CalculateAfterPercentage = false;
            vm.FormulaItems = new ObservableCollection<FormulaItem>();
            vm.SelectedChartPaneName = "";
            vm.IsShowFormulaSettingCard = true;
        }

        /// <summary>
        /// 正在載入中，鎖定畫面
        /// </summary>
        private void OnLoadingBarChanged()
        {
            // The loading flag is read and the screen lock set on the UI thread, since this event
            // may arrive from another thread.
            System.Windows.Application.Current.Dispatcher.Invoke(() => vm.IsLockScreen = vm.ChartController.IsLoading);
        }

        /// <summary>
        /// 釋放資源
        /// </summary>
        public override void Dispose()
        {
            WriteLog();
            // Releases the view model and the chart, then detaches from the quote service and
            // empties symbolList. The clearing lets a later Initial start from an empty symbol
            // list.
            vm.Dispose();
            DisposeTimeLineChart();
            quoteService.OnSubSecurityClear -= OnSubSecurityClear;
            symbolList.Clear();
        }

        /// <summary>
        /// Dispose 圖表
        /// </summary>
        private void DisposeTimeLineChart()
        {
            // Removes exactly the handlers added in InitializeTimeLineChart before disposing the
            // chart.
            TimeLineChart.SettingClick -= OnSettingClick;
            TimeLineChart.NeedMoreData -= OnNeedMoreData;
            TimeLineChart.LoadingBarChanged -= OnLoadingBarChanged;
            TimeLineChart.RefreshClick -= OnRefreshClick;
            TimeLineChart.RequestEditLine -= OnEditLine;
            TimeLineChart.RequestDeleteChart -= OnDeleteChart;
            TimeLineChart.RequestAddNewLine -= OnAddNewChart;
            TimeLineChart.Dispose();
        }

        /// <summary>
        /// 取得設定值
        /// </summary>
        /// <returns></returns>
        public override string GetSettingString()
        {
            // Builds a string-to-string map and serializes it; the keys match those read by
            // SetSettingString. "Tag" carries the variety names but is not read back there. Any
            // exception is logged and null is returned.
            try
            {
                WriteLog("Started");

                // The view model's setting is stored as compact JSON text inside the map, and
                // SetSettingString passes it back unchanged to InitializedByUsingSetting.
                var map = new Dictionary<string, string>
                {
                    {
                        nameof(IntercommoditySpreadViewModel),
                        ((JToken)vm.GetSetting()).ToString(Formatting.None)
                    },
                    {
                        "Tag", vm.VarietyNames
                    },
                    {
                        nameof(vm.ClassTypeInfoCodes), vm.ClassTypeInfoCodes
                    },
                    {
                        nameof(vm.ExchangeCodes), vm.ExchangeCodes
                    },
                    {
                        nameof(vm.SymbolTypes), vm.SymbolTypes
                    },
                    {
                        nameof(vm.Mode), ((int)vm.Mode).ToString()
                    },
                    {
                        nameof(_chartSettingViewModel.PriceLabelDisplayType), _chartSettingViewModel.PriceLabelDisplayType.ToString()
                    },
                    {
                        nameof(_chartSettingViewModel.ShowPriceLabel), _chartSettingViewModel.ShowPriceLabel.ToString()
                    },
                };

                JArray jArray = new JArray();
                // The times are copied into the saved setting. SetSettingString clears the live
                // collection before adding them back through AddTradingTime, so a rebuild does not
                // duplicate the sessions.
                var customTradintTimeList = _chartSettingViewModel.TradingTimes.ToList();
                // Each session is saved with its title, enabled flag and start and end hour,
                // minute and second. SetSettingString reads back the same eight fields.
                foreach (var tradingTime in customTradintTimeList)
                {
                    var jObject = new JObject();
                    jObject["Title"] = tradingTime.Title;
                    jObject["IsEnable"] = tradingTime.IsEnable;
                    jObject["StartHour"] = tradingTime.StartHour;
                    jObject["StartMinute"] = tradingTime.StartMinute;
                    jObject["StartSecond"] = tradingTime.StartSecond;
                    jObject["EndHour"] = tradingTime.EndHour;
                    jObject["EndMinute"] = tradingTime.EndMinute;
                    jObject["EndSecond"] = tradingTime.EndSecond;
                    jArray.Add(jObject);
                }
                map.Add(nameof(_chartSettingViewModel.TradingTimes), jArray.ToString(Formatting.None));

                return map.SerializableToJson();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            return null;
        }

        /// <summary>
        /// 透過設定值來設定
        /// </summary>
        /// <param name="setting"></param>
        public override void SetSettingString(string setting)
        {
            // An empty setting shows the search mask so the user can pick classes instead.
            if (string.IsNullOrEmpty(setting))
            {
                mdiWindow.ShowSearchMask();
                return;
            }

            // Restoration runs on a worker thread because it waits for the symbol info service.
            // Changes to the session collection are marshalled to the UI thread.
            Task.Run(() =>
            {
                try
                {
                    // Busy-waits with no timeout until the symbol info service is ready.
                    SpinWait.SpinUntil(() => symbolInfoService.IsSymbolInfoServiceReady);
                    WriteLog("SymbolInfoServiceReady ok");
                    WriteLog($"Setting:{setting}");

                    var map = setting.DeserializableFromJson<Dictionary<string, string>>();
                    if (map == null)
                    {
                        WriteLog("ClassTypeInfo is null");
                        return;
                    }

                    // The three comma-separated lists are read index by index, so entry i of each
                    // list together describes class i. Example: exchanges "X,Y" with codes "a,b"
                    // and types "s,t" ask for (X,a,s) and (Y,b,t).
                    var exchangeCodes = map.GetSafeMapData("ExchangeCodes", "").Split(',');
                    var classTypeInfoCodes = map.GetSafeMapData("ClassTypeInfoCodes", "").Split(',');
                    var symbolTypes = map.GetSafeMapData("SymbolTypes", "").Split(',');
                    var mode = map.GetSafeMapData("Mode", "0");

                    // Lists of different lengths cannot be paired, so the restore stops without
                    // any log.
                    if ((exchangeCodes.Length != classTypeInfoCodes.Length) || (exchangeCodes.Length != symbolTypes.Length))
                    {
                        return;
                    }

                    List<ClassTypeInfo> classTypeInfoList = new List<ClassTypeInfo>();
                    for (int i = 0; i < exchangeCodes.Length; i++)
                    {
                        var classTypeInfo = symbolInfoService.GetClassTypeInfo(exchangeCodes[i], classTypeInfoCodes[i], symbolTypes[i]);
                        // One class that cannot be resolved stops the whole restore; no partial
                        // widget is built.
                        if (classTypeInfo == null)
                        {
                            WriteLog("ClassTypeInfo is null");
                            return;
                        }
                        classTypeInfoList.Add(classTypeInfo);
                    }

                    _mode = (Mode)Enum.Parse(typeof(Mode), mode);
                    var tradingTimeText = map.GetSafeMapData(nameof(_chartSettingViewModel.TradingTimes), "");
                    var priceLabelDisplayText = map.GetSafeMapData(nameof(_chartSettingViewModel.PriceLabelDisplayType), "");
                    var showPriceLabelText = map.GetSafeMapData(nameof(_chartSettingViewModel.ShowPriceLabel), "");

                    // The saved sessions replace the current ones rather than being added to them,
                    // which keeps a rebuild from duplicating sessions.
                    if (!string.IsNullOrEmpty(tradingTimeText))
                    {
                        JArray jArray = JArray.Parse(tradingTimeText);
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            _chartSettingViewModel.TradingTimes.Clear();
                        });
                        foreach (var tradingTimeJToken in jArray)
                        {
                            CustomTradingTime tradingTimeClone = new CustomTradingTime
                            {
                                Title = tradingTimeJToken["Title"].Value<string>(),
                                IsEnable = tradingTimeJToken["IsEnable"].Value<bool>(),
                                EndHour = tradingTimeJToken["EndHour"].Value<int>(),
                                EndMinute = tradingTimeJToken["EndMinute"].Value<int>(),
                                EndSecond = tradingTimeJToken["EndSecond"].Value<int>(),
                                StartHour = tradingTimeJToken["StartHour"].Value<int>(),
                                StartMinute = tradingTimeJToken["StartMinute"].Value<int>(),
                                StartSecond = tradingTimeJToken["StartSecond"].Value<int>(),
                            };

                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                _chartSettingViewModel.AddTradingTime(tradingTimeClone);
                            });
                        }

                    }

                    // Text that does not parse as an int is ignored and keeps the current display
                    // type.
                    if (!string.IsNullOrEmpty(priceLabelDisplayText))
                    {
                        if (int.TryParse(priceLabelDisplayText, out var value))
                        {
                            _chartSettingViewModel.PriceLabelDisplayType = value;
                        }
                    }

                    if (!string.IsNullOrEmpty(showPriceLabelText))
                    {
                        if (bool.TryParse(showPriceLabelText, out var value))
                        {
                            _chartSettingViewModel.ShowPriceLabel = value;
                        }
                    }

                    // Settings are restored before this call because InitializeTimeLineChart reads
                    // the sessions and price label options as it builds the chart.
                    InitializedByUsingSetting(classTypeInfoList, map.GetSafeMapData(nameof(IntercommoditySpreadViewModel), ""));

                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            });
        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            // Initialization runs on a worker thread; any other parameter type is only logged.
            if (parameter is List<ClassTypeInfo> param)
            {
                Task.Run(() => Initial(param));
            }
            else
            {
                WriteLog("Parameter is not ClassTypeInfo.", true);
            }
        }
        #endregion

        #region EventPlatform實作
        /// <summary>
        /// EventPlatform的通知事件
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            // Only AddNewTab messages addressed to this widget's channel are handled. When the
            // payload is a class list, the message is assumed to be AddNewTabEventPlatformArgs.
            if (obj is EventPlatformArgs args && args.Guid == GetChannelId() && args.EventPlatformChannel == EventPlatformChannelEnum.AddNewTab)
            {
                var addNewTabEventArgs = obj as AddNewTabEventPlatformArgs;
                if (args.Args is List<ClassTypeInfo> list)
                {
                    // Applies the class list either as a new tab or in place of this widget's
                    // content.
                    ApplyClass(list, addNewTabEventArgs.IsAddNewTab);
                }
            }
        }

        /// <summary>
        /// 更新Form Title
        /// </summary>
        protected override void ApplyTitle(string title)
        {
            // For a view created by CreateViewForIV, the title is also written to the parent's Tag
            // on the UI thread.
            base.ApplyTitle(title);
            // Iv要更新tag
            if (_parent != null)
            {
                Dispatcher.Invoke(() => _parent.Tag = title);
            }
        }

        private void ApplyClass(List<ClassTypeInfo> classTypeInfoList, bool isAddNewTab)
        {
            // Opens a new tab with a copy of the list, or else disposes this widget on the UI
            // thread and re-initializes it with the new classes on a worker thread.
            string classification = string.Join(", ", classTypeInfoList.Select(i => i.Name));
            WriteLog($"AddTab. VarietyNames:{classification}, IsAddNewTab:{isAddNewTab}");

            // 判斷是否要更新此Tab
            if (isAddNewTab)
            {
                // New A Tab
                MdiWindow?.AddTab(classTypeInfoList.ToList(), classification, true);
            }
            else
            {
                // Invoke is synchronous, so Dispose, which also empties symbolList, finishes
                // before Initial starts.
                System.Windows.Application.Current.Dispatcher.Invoke(() => Dispose());
                Task.Run(() => Initial(classTypeInfoList));
            }
        }
        #endregion

        #region 共用方法

        /// <summary>
        /// Log記錄
        /// </summary>
        private void WriteLog(string logMessage = "", bool isException = false, [CallerMemberName] string caller = "")
        {
            // The caller's member name is filled in by the compiler, so each line names the method
            // that logged it.
            IntercommoditySpreadModule.WriteLog($@"[{unikey}][IntercommoditySpreadView]{caller}() {logMessage}", isException);
        }
        #endregion

        #region 匯出圖片相關

        /// <summary>
        /// With isOpen set, the progress overlay is shown. Otherwise the background flag is cleared
        /// and a result message appears: green success for 3 seconds, or red failure with a detail
        /// line for 5 seconds, after which it hides.
        /// </summary>
        internal void ShowExporting(bool isOpen, bool isSuccess)
        {
            if (isOpen)
            {
                Dispatcher.Invoke(() =>
                {
                    grid_ExportingMessage.Visibility = Visibility.Hidden;
                    grid_IsExporting.Visibility = Visibility.Visible;
                });
            }
            else
            {
                // Cleared before the message appears, so the view model no longer treats the
                // export as running in the background.
                vm.IsBackgroundExporting = false;
                if (isSuccess)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            tbMessage.Text = IntercommoditySpreadModule.LanguageSupport.GetString("IntercommoditySpread.ExportingSuccess");
                            tbMessage.Foreground = new SolidColorBrush(Color.FromRgb(38, 255, 38));
                            tbMessageDetail.Text = null;
                            grid_ExportingMessage.Visibility = Visibility.Visible;
                            grid_IsExporting.Visibility = Visibility.Hidden;
                        });

                        Task.Run(() => {
                            // With a condition that never becomes true, SpinUntil just waits out
                            // its 3000 ms timeout before the message is hidden.
                            SpinWait.SpinUntil(() => false, 3000);
                            Dispatcher.Invoke(() =>
                            {
                                grid_ExportingMessage.Visibility = Visibility.Hidden;
                            });
                        });
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        tbMessage.Text = IntercommoditySpreadModule.LanguageSupport.GetString("IntercommoditySpread.ExportingFailed");
                        tbMessage.Foreground = new SolidColorBrush(Color.FromRgb(255, 54, 54));
                        tbMessageDetail.Text = IntercommoditySpreadModule.LanguageSupport.GetString("IntercommoditySpread.ExportingFailed.Detail");
                        grid_ExportingMessage.Visibility = Visibility.Visible;
                        grid_IsExporting.Visibility = Visibility.Hidden;
                    });

                    Task.Run(() => {
                        // Waits out the 5000 ms timeout the same way, leaving the failure message
                        // visible longer than the success message.
                        SpinWait.SpinUntil(() => false, 5000);
                        Dispatcher.Invoke(() =>
                        {
                            grid_ExportingMessage.Visibility = Visibility.Hidden;
                        });
                    });
                    
                }
            }
        }

        internal void ShowBackgroundExporting(bool canBackgroundExporting)
        {
            // Runs on the UI thread, so callers on any thread can toggle the background-export
            // button.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                if (canBackgroundExporting)
                {
                    bth_BackgroundExporting.Visibility = Visibility.Visible;
                }
                else
                {
                    bth_BackgroundExporting.Visibility = Visibility.Hidden;
                }
            });
        }

        private void BackgroundExportButton_Click(object sender, RoutedEventArgs e)
        {
            // Sets the background flag and hides both the progress and the message overlays.
            // ShowExporting clears the flag again when it reports the result.
            vm.IsBackgroundExporting = true;

            Dispatcher.Invoke(() =>
            {
                grid_ExportingMessage.Visibility = Visibility.Hidden;
                grid_IsExporting.Visibility = Visibility.Hidden;
            });
        }
        #endregion

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
