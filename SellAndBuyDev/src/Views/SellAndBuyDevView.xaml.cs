/*
 * Hosts a time-line chart widget for one fixed symbol. It connects the chart's events to
 * SellAndBuyDevViewModel and saves or restores its state as a JSON string. The chart's visible
 * trading windows come from the user's custom times held in chartSettingViewModel.
 * UnionCustomTradingTime normalizes and merges those times, and IntersectTradingTime clips them to
 * the instrument's real tradable sessions; if nothing is left, the real sessions are used alone.
 * Both construction and SetSettingString end with chart setup followed by vm.Initial on a
 * thread-pool task. Chart handlers are attached in InitializeTimeLineChart and detached in
 * DisposeTimeLineChart, so each rebuild calls the two as a pair.
 */
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Puzzle.Predefine.Domains;
using M2UIControl.Models;
using SellAndBuyDev.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using SellAndBuyDev.Utilities;
using System.Threading.Tasks;
using Puzzle.Predefine.Utilities;
using Newtonsoft.Json.Linq;
using SellAndBuyDev.Models;
using System.Collections.ObjectModel;
using M2UIControl.Enums;
using System.Runtime.CompilerServices;

namespace SellAndBuyDev.Views
{
    public partial class SellAndBuyDevView : SimpleSymbolWidget
    {
        #region property & variable

        /// <summary>
        /// View model taken from the DataContext that InitializeComponent sets up. The constructor
        /// dereferences it straight away, so a null here would throw at vm.Symbol.
        /// </summary>
        private readonly SellAndBuyDevViewModel vm;
        
        /// <summary>
        /// Holds the user's custom trading windows, shared by the settings dialog, chart setup and
        /// the saved setting string.
        /// </summary>
        private ChartSettingViewModel chartSettingViewModel;
        private string symbol;
        /// <summary>
        /// Services are read from module-level statics once, when the instance is created. Later
        /// changes to those module values are not seen by this instance.
        /// </summary>
        private ISymbolInfoService symbolInfoService = SellAndBuyDevModule.SymbolInfoService;
        private IQuoteService quoteService = SellAndBuyDevModule.QuoteService;
        private IEventPlatform selectSymbolPlatform = SellAndBuyDevModule.SelectSymbolPlatform;
        #endregion property & variable

        #region Constructor

        /// <summary>
        /// Order matters: vm can only be read after InitializeComponent, and the symbol field must
        /// be set before Initial. Initial builds the chart, and the real-session lookup reads that
        /// field.
        /// </summary>
        public SellAndBuyDevView()
        {
            InitializeComponent();

            vm = this.DataContext as SellAndBuyDevViewModel;
            chartSettingViewModel = new ChartSettingViewModel();
            symbol = "TC.F.TWF.TXF";
            vm.Symbol = symbol;
            Initial();
        }
        #endregion Constructor    

        #region Private Function

        /// <summary>
        /// Builds a TechnicalCharSetting from the custom windows or the real sessions, initializes
        /// TimeLineChart with it and attaches the chart's four events. Any exception is only
        /// logged.
        /// </summary>
        private void InitializeTimeLineChart()
        {
            try
            {
                TechnicalCharSetting technicalCharSetting = new TechnicalCharSetting();
                ObservableCollection<CustomTradingTime> customTradingTimes = chartSettingViewModel.TradingTimes;
                technicalCharSetting.TradingTimeInfo = new List<TradingTimeInfo>();
                // Custom windows are first merged into non-overlapping ranges, then clipped to the
                // instrument's real sessions.
                if (customTradingTimes != null && customTradingTimes.Count != 0)
                {
                    List<TradingTimeInfo> unionTradingTimes = UnionCustomTradingTime(customTradingTimes);
                    foreach (TradingTimeInfo timeInfo in IntersectTradingTime(unionTradingTimes))
                    {
                        technicalCharSetting.TradingTimeInfo.Add(timeInfo);
                    }
                }

                // Also covers custom windows that are all disabled or lie wholly outside trading
                // hours. A null list from GetRealTradingTime adds nothing here.
                if (technicalCharSetting.TradingTimeInfo.Count == 0)
                {
                    foreach (TradingTimeInfo timeInfo in GetRealTradingTime() ?? new List<TradingTimeInfo>())
                    {
                        // Real sessions are passed through as they are. A session that crosses
                        // midnight is not split here, unlike in IntersectTradingTime.
                        TradingTimeInfo tTInfo = new TradingTimeInfo();
                        tTInfo.OpenTime = timeInfo.OpenTime;
                        tTInfo.CloseTime = timeInfo.CloseTime;
                        technicalCharSetting.TradingTimeInfo.Add(tTInfo);
                    }
                }
                technicalCharSetting.DaysForSec = new List<int> { 1, 2, 5 };
                technicalCharSetting.DaysForMin = new List<int> { 1, 2, 5, 30 };
                TimeLineChart.Initial(technicalCharSetting);
                // These handlers are detached in DisposeTimeLineChart. Every re-initialization
                // must call that first, or each event will fire its handler twice.
                TimeLineChart.NeedMoreData += OnNeedMoreData;
                TimeLineChart.LoadingBarChanged += OnLoadingBarChanged;
                TimeLineChart.RefreshClick += OnRefreshClick;
                TimeLineChart.SettingClick += OnSettingClick;
                WriteLog($"success.");
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        /// <summary>
        /// Reads the instrument's TradableTime string as ';'-separated 'start~end' pairs in HH:mm
        /// and turns each pair into a TradingTimeInfo on today's date. Returns null when the symbol
        /// or the string is empty, or when parsing fails. For example, a segment without '~' throws
        /// IndexOutOfRangeException, which is logged.
        /// </summary>
        private List<TradingTimeInfo> GetRealTradingTime()
        {
            try
            {
                List<TradingTimeInfo> tradingTimeInfos = new List<TradingTimeInfo>(); ;
                if (String.IsNullOrEmpty(symbol))
                {
                    return null;
                }
                var now = GlobalFunctions.GetTimeNow();
                var info = TCoreAPI.Util.GetInstrumentInfo(symbol);
                WriteLog($"{symbol} -> TradableTime:{info.TradableTime}, Now:{now}");
                if (string.IsNullOrEmpty(info.TradableTime))
                {
                    return null;
                }
                var times = info.TradableTime.Split(';');
                // Walking backwards and inserting at index 0 keeps the result in the same order as
                // the string.
                for (int i = times.Length - 1; i >= 0; --i)
                {
                    var split = times[i].Split('~');
                    var start = split[0];
                    var end = split[1];
                    TradingTimeInfo tradingTimeInfo = new TradingTimeInfo();
                    // Parse yields an Unspecified DateTime, which ToLocalTime treats as UTC, so
                    // times shift by the machine's UTC offset. In UTC+8, '01:00~05:00' becomes
                    // 09:00 to 13:00. Only the time of day is kept, so a shift past midnight can
                    // leave the close earlier than the open.
                    var tstart = DateTime.Parse($"{now:yyyy/MM/dd} {start}:00").ToLocalTime();
                    var tend = DateTime.Parse($"{now:yyyy/MM/dd} {end}:00").ToLocalTime();
                    var time1 = ConvertDateTimeToTime(tstart);
                    var time2 = ConvertDateTimeToTime(tend);
                    tradingTimeInfo.OpenTime = time1;
                    tradingTimeInfo.CloseTime = time2;
                    tradingTimeInfos.Insert(0, tradingTimeInfo);
                }
                for (int i = 0; i < tradingTimeInfos.Count; i++)
                {
                    WriteLog($"OpenTime:{tradingTimeInfos[i].OpenTime} -> CloseTime:{tradingTimeInfos[i].CloseTime}");
                }
                return tradingTimeInfos;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
            return null;
        }
        /// <summary>
        /// Turns the enabled custom windows into a sorted list of non-overlapping ranges. Disabled
        /// entries are dropped, so an empty or all-disabled input gives an empty list.
        /// </summary>
        private List<TradingTimeInfo> UnionCustomTradingTime(IList<CustomTradingTime> tradingTimes)
        {
            List<CustomTradingTime> list = new List<CustomTradingTime>();
            List<TradingTimeInfo> unionTradingTimes = new List<TradingTimeInfo>();
            TradingTimeInfo tradingTimeInfo = new TradingTimeInfo();
            foreach (CustomTradingTime cus in tradingTimes)
            {
                if (cus.IsEnable)
                {
                    // A window whose end comes before its start crosses midnight and is split in
                    // two. For example, 15:00:00-05:00:00 becomes 15:00:00-23:59:59 and
                    // 00:00:00-05:00:00. An end equal to the start is kept as a zero-length
                    // window.
                    if (cus.EndHour < cus.StartHour ||
                        (cus.EndHour == cus.StartHour && cus.EndMinute < cus.StartMinute) ||
                        (cus.EndHour == cus.StartHour && cus.EndMinute == cus.StartMinute && cus.EndSecond < cus.StartSecond))
                    {
                        list.Add(new CustomTradingTime(cus.StartHour, cus.StartMinute, cus.StartSecond, 23, 59, 59));
                        list.Add(new CustomTradingTime(0, 0, 0, cus.EndHour, cus.EndMinute, cus.EndSecond));
                    }
                    else
                    {
                        list.Add(cus);
                    }
                }
            }
            // Sorts by start time, then by end time, both built on today's date so only the time
            // of day is compared. The merge below relies on this order.
            list.Sort((x, y) =>
            {
                var startX = DateTime.Parse($"{DateTime.Now:yyyy/MM/dd} {x.StartHour}:{x.StartMinute}:{x.StartSecond}");
                var endX = DateTime.Parse($"{DateTime.Now:yyyy/MM/dd} {x.EndHour}:{x.EndMinute}:{x.EndSecond}");
                var startY = DateTime.Parse($"{DateTime.Now:yyyy/MM/dd} {y.StartHour}:{y.StartMinute}:{y.StartSecond}");
                var endY = DateTime.Parse($"{DateTime.Now:yyyy/MM/dd} {y.EndHour}:{y.EndMinute}:{y.EndSecond}");
                if (startX > startY)
                {
                    return 1;
                }
                else if (startX < startY)
                {
                    return -1;
                }
                else
                {
                    if (endX > endY)
                    {
                        return 1;
                    }
                    else if (endX < endY)
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            });

            // Merges in one pass. A window starting after the last range's close opens a new
            // range; otherwise it overlaps or touches the last range and can only extend its
            // close. Example: 08:00-10:00, 09:30-11:00 and 11:00-12:00 merge into 08:00-12:00,
            // while 13:00-14:00 stays separate.
            for (int i = 0; i < list.Count; i++)
            {
                if (unionTradingTimes.Count == 0)
                {
                    // The first range reuses the TradingTimeInfo created before the loop; later
                    // ranges get new instances.
                    tradingTimeInfo.OpenTime = new Time(list[i].StartHour, list[i].StartMinute, list[i].StartSecond);
                    tradingTimeInfo.CloseTime = new Time(list[i].EndHour, list[i].EndMinute, list[i].EndSecond);
                    unionTradingTimes.Add(tradingTimeInfo);
                    continue;
                }
                var start = DateTime.Parse($"{DateTime.Now:yyyy/MM/dd} {list[i].StartHour}:{list[i].StartMinute}:{list[i].StartSecond}");
                var end = DateTime.Parse($"{DateTime.Now:yyyy/MM/dd} {list[i].EndHour}:{list[i].EndMinute}:{list[i].EndSecond}");
                var tt1 = unionTradingTimes.Last<TradingTimeInfo>().OpenTime;
                var tt2 = unionTradingTimes.Last<TradingTimeInfo>().CloseTime;
                var tStart = ConvertTimeToDateTime(tt1);
                var tEnd = ConvertTimeToDateTime(tt2);
                if (start > tEnd)
                {
                    tradingTimeInfo = new TradingTimeInfo();
                    tradingTimeInfo.OpenTime = new Time(list[i].StartHour, list[i].StartMinute, list[i].StartSecond);
                    tradingTimeInfo.CloseTime = new Time(list[i].EndHour, list[i].EndMinute, list[i].EndSecond);
                    unionTradingTimes.Add(tradingTimeInfo);
                }
                else
                {
                    // A window lying wholly inside the last range changes nothing.
                    if(end > tEnd)
                    {
                        var lastTime = unionTradingTimes.Last<TradingTimeInfo>();
                        lastTime.CloseTime = new Time(list[i].EndHour, list[i].EndMinute, list[i].EndSecond);
                    }
                }
            }

            return unionTradingTimes;
        }
        /// <summary>
        /// Clips the merged custom ranges to the real sessions by comparing each session with each
        /// custom range and adding any overlap. Output follows session order, then custom order.
        /// Ranges that only touch or do not overlap add nothing, and an empty result sends the
        /// caller to its fallback.
        /// </summary>
        private List<TradingTimeInfo> IntersectTradingTime(List<TradingTimeInfo> tradingTimeInfos)
        {
            List<TradingTimeInfo> sessions = new List<TradingTimeInfo>();
            List<TradingTimeInfo> clipped = new List<TradingTimeInfo>();
            // A null list from GetRealTradingTime leaves nothing to clip to.
            var realTradingTimes = GetRealTradingTime() ?? new List<TradingTimeInfo>();
            foreach (TradingTimeInfo realTradingTime in realTradingTimes)
            {
                DateTime start = ConvertTimeToDateTime(realTradingTime.OpenTime);
                DateTime end = ConvertTimeToDateTime(realTradingTime.CloseTime);
                // A session whose close is earlier than its open crosses midnight. It is split at
                // 23:59:59 and 00:00:00, matching how the custom windows were split.
                if (start > end)
                {
                    sessions.Add(new TradingTimeInfo
                    {
                        OpenTime = realTradingTime.OpenTime,
                        CloseTime = new Time(23, 59, 59)
                    });
                    sessions.Add(new TradingTimeInfo
                    {
                        OpenTime = new Time(0, 0, 0),
                        CloseTime = realTradingTime.CloseTime
                    });
                }
                else
                {
                    sessions.Add(realTradingTime);
                }
            }
            foreach (TradingTimeInfo session in sessions)
            {
                DateTime realOpenTime = ConvertTimeToDateTime(session.OpenTime);
                DateTime realCloseTime = ConvertTimeToDateTime(session.CloseTime);
                foreach (TradingTimeInfo custom in tradingTimeInfos)
                {
                    DateTime openTime = ConvertTimeToDateTime(custom.OpenTime);
                    DateTime closeTime = ConvertTimeToDateTime(custom.CloseTime);

                    // Four overlap cases are tried in order. Custom inside session keeps the
                    // custom range, and session inside custom keeps the session. A custom range
                    // starting inside the session and ending after it gives custom open to session
                    // close. One starting before the session and ending inside it gives session
                    // open to custom close. Example: session 08:45-13:45 with custom 08:00-10:00
                    // falls into the last case and gives 08:45-10:00.
                    if (realOpenTime <= openTime && realCloseTime >= closeTime)
                    {
                        clipped.Add(custom);
                    }
                    else if (realOpenTime >= openTime && realCloseTime <= closeTime)
                    {
                        clipped.Add(session);
                    }
                    else if (realCloseTime > openTime && realOpenTime < openTime && realCloseTime < closeTime)
                    {
                        clipped.Add(new TradingTimeInfo
                        {
                            OpenTime = custom.OpenTime,
                            CloseTime = session.CloseTime
                        });
                    }
                    else if (realCloseTime > closeTime && realOpenTime < closeTime && realOpenTime > openTime)
                    {
                        clipped.Add(new TradingTimeInfo
                        {
                            OpenTime = session.OpenTime,
                            CloseTime = custom.CloseTime
                        });
                    }
                }
            }
            return clipped;
        }

        /// <summary>
        /// First-time setup called from the constructor. It subscribes to the quote service's clear
        /// event, builds the chart, then starts the view model with an empty setting on the thread
        /// pool so the constructor does not wait for it.
        /// </summary>
        private void Initial()
        {
            try
            {
                quoteService.OnSubSecurityClear += OnSubSecurityClear;
                InitializeTimeLineChart();
                Task.Run(() =>
                {
                    vm.Initial(String.Empty);
                });
                Dispatcher.Invoke(() =>
                {
                    // GetSettingString writes this Tag into the saved setting.
                    this.Tag = nameof(SellAndBuyDev);
                });
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        /// <summary>
        /// Rebuild path used once a setting string is applied. Removing before adding keeps exactly
        /// one OnSubSecurityClear subscription, and detaching chart events before
        /// InitializeTimeLineChart keeps each chart handler attached only once.
        /// </summary>
        private void InitializedByUsingSetting(string setting)
        {
            try
            {
                quoteService.OnSubSecurityClear -= OnSubSecurityClear;
                quoteService.OnSubSecurityClear += OnSubSecurityClear;
                DisposeTimeLineChart();
                InitializeTimeLineChart();
                Task.Run(() =>
                {
                    vm.Initial(setting);
                });
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// The parameter hides the symbol field. For a non-empty symbol, the widget is rebuilt on
        /// the UI thread. Settings are captured before Dispose detaches everything, then
        /// SetSettingString restores them, which re-subscribes through InitializedByUsingSetting.
        /// </summary>
        private void OnSubSecurityClear(string symbol)
        {
            if (!string.IsNullOrEmpty(symbol))
            {
                WriteLog("Symbol: [" + symbol + "]");
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        string settingString = this.GetSettingString();
                        this.Dispose();
                        this.SetSettingString(settingString);
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"{ex}", false);
                    }
                });
            }
        }
        private void OnNeedMoreData(string chartName, string lineName, M2UIControl.Enums.IntervalType intervalType)
        {
            // Lines named after vm.columnName are skipped; every other line gets a history query
            // for its chart, line and interval.
            if (lineName != vm.columnName)
            {
                vm.AddNewHistoryQuery(new SubChartLineInfo() { ChartName = chartName, LineName = lineName, IntervalType = intervalType });
            }
        }
        /// <summary>
        /// The dialog binds directly to chartSettingViewModel, so a snapshot of the trading times
        /// is taken first. On OK, the chart is rebuilt with the edited times and the data is
        /// refreshed. Otherwise the snapshot replaces whatever the dialog changed.
        /// </summary>
        private void OnSettingClick()
        {
            try
            {
                ChartSettingView setting = new ChartSettingView();
                setting.DataContext = chartSettingViewModel;
                ObservableCollection<CustomTradingTime> tradingTimeInfos = chartSettingViewModel.CloneCustomTradingTimes();
                if (setting.ShowDialog() == true)
                {
                    DisposeTimeLineChart();
                    InitializeTimeLineChart();
                    OnRefreshClick();
                    WriteLog($"chart setting changed");
                }
                else
                {
                    chartSettingViewModel.TradingTimes = tradingTimeInfos;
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
            vm.IsRefreshButtonReady = false;
        }
        /// <summary>
        /// IsLockScreen follows the chart's loading flag and is set through the application
        /// dispatcher. Once loading ends, the view model builds its columns on the thread that
        /// raised the event.
        /// </summary>
        private void OnLoadingBarChanged()
        {
            Application.Current.Dispatcher.Invoke(() => vm.IsLockScreen = vm.ChartController.IsLoading);
            if (!vm.ChartController.IsLoading)
            {
                vm.CreateColumns();
            }
        }
        /// <summary>
        /// Tears down in this order: view model, chart handlers, then the quote-service
        /// subscription. OnSubSecurityClear relies on this to reset the widget before reapplying
        /// its settings.
        /// </summary>
        public override void Dispose()
        {
            WriteLog("");
            vm.Dispose();
            DisposeTimeLineChart();
            quoteService.OnSubSecurityClear -= OnSubSecurityClear;
        }
        private void DisposeTimeLineChart()
        {
            this.TimeLineChart.NeedMoreData -= OnNeedMoreData;
            this.TimeLineChart.LoadingBarChanged -= OnLoadingBarChanged;
            this.TimeLineChart.RefreshClick -= OnRefreshClick;
            this.TimeLineChart.SettingClick -= OnSettingClick;
        }
        /// <summary>
        /// Produces a JSON object with three string entries, each itself JSON text. They hold the
        /// view model's setting under its type name, the Tag, and the custom trading times as an
        /// array of objects. On any exception, such as a null Tag, it logs and returns null.
        /// </summary>
        public override string GetSettingString()
        {
            try
            {
                WriteLog("Started");
                Dictionary<string, string> settingDict = new Dictionary<string, string>();
                settingDict.Add(nameof(SellAndBuyDevViewModel), vm.GetSetting().ToString(Newtonsoft.Json.Formatting.None));
                settingDict.Add("Tag", Tag.ToString());
                JArray tradingTimeArray = new JArray();
                foreach (var t in chartSettingViewModel.TradingTimes)
                {
                    JObject tradingTime = new JObject();
                    tradingTime["Title"] = t.Title;
                    tradingTime["IsEnable"] = t.IsEnable;
                    tradingTime["StartHour"] = t.StartHour;
                    tradingTime["StartMinute"] = t.StartMinute;
                    tradingTime["StartSecond"] = t.StartSecond;
                    tradingTime["EndHour"] = t.EndHour;
                    tradingTime["EndMinute"] = t.EndMinute;
                    tradingTime["EndSecond"] = t.EndSecond;
                    tradingTimeArray.Add(tradingTime);
                }
                settingDict.Add("TradingTimes", tradingTimeArray.ToString(Newtonsoft.Json.Formatting.None));
                return Puzzle.Predefine.Utilities.Utility.SerializableToJson(settingDict);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}");
            }
            return null;
        }
        /// <summary>
        /// Applies a string from GetSettingString on a thread-pool task and returns at once. An
        /// empty setting only shows the search mask. Otherwise that task blocks until the symbol
        /// info service is ready, restores the custom trading times, and passes the view model's
        /// part to InitializedByUsingSetting on another task.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            Task.Run(() =>
            {
                try
                {
                    if (string.IsNullOrEmpty(setting))
                    {
                        this.mdiWindow.ShowSearchMask();
                        return;
                    }
                    //等待SymbolInfoService Ready，依賴商品資訊的視窗才會順利開啟
                    SpinWait.SpinUntil(() => { return symbolInfoService.IsSymbolInfoServiceReady; });
                    WriteLog("SymbolInfoServiceReady ok");
                    WriteLog("Setting:" + setting);
                    Dictionary<string, string> settingDict = Utility.DeserializableFromJson<Dictionary<string, string>>(setting);
                    if (settingDict != null)
                    {
                        // A missing key yields an empty string, which leaves the custom trading
                        // times empty.
                        var vpTradingTime = GlobalFunctions.GetSafeMapData(settingDict, "TradingTimes", String.Empty);
                        ObservableCollection<CustomTradingTime> tradingTimes = new ObservableCollection<CustomTradingTime>();
                        if (!string.IsNullOrEmpty(vpTradingTime))
                        {
                            var parseObj = JArray.Parse(vpTradingTime);
                            foreach (var t in parseObj)
                            {
                                // Entries are read field by field, using the names
                                // GetSettingString writes.
                                CustomTradingTime customTradingTime = new CustomTradingTime()
                                {
                                    Title = t["Title"].Value<string>(),
                                    IsEnable = t["IsEnable"].Value<bool>(),
                                    EndHour = t["EndHour"].Value<int>(),
                                    EndMinute = t["EndMinute"].Value<int>(),
                                    EndSecond = t["EndSecond"].Value<int>(),
                                    StartHour = t["StartHour"].Value<int>(),
                                    StartMinute = t["StartMinute"].Value<int>(),
                                    StartSecond = t["StartSecond"].Value<int>()
                                };
                                tradingTimes.Add(customTradingTime);
                            }
                        }
                        // Times are assigned before InitializedByUsingSetting is started, because
                        // its chart rebuild reads them.
                        chartSettingViewModel.TradingTimes = tradingTimes;
                        Task.Run(() =>
                        {
                            InitializedByUsingSetting(GlobalFunctions.GetSafeMapData(settingDict, nameof(SellAndBuyDevViewModel), String.Empty));
                        });
                    }
                    else
                    {
                        WriteLog("ClassTypeInfo is null");
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            });
        }
        /// <summary>
        /// Places a Time on today's date so that two times of day can be compared. 23:59:59 is
        /// therefore the latest possible value, and comparisons never wrap past midnight.
        /// </summary>
        private DateTime ConvertTimeToDateTime(Time time)
        {
            return DateTime.Parse($"{DateTime.Now:yyyy/MM/dd} {time.Hours}:{time.Minutes}:{time.Seconds}");
        }
        /// <summary>
        /// Keeps hour, minute and second, dropping the date and any fraction of a second.
        /// </summary>
        private Time ConvertDateTimeToTime(DateTime time)
        {
            return new Time(time.Hour, time.Minute, time.Second);
        }
        /// <summary>
        /// Prefixes the message with the class and the calling member's name, e.g.
        /// '[SellAndBuyDevView] Initial() ...', and passes the exception flag on to the module
        /// logger.
        /// </summary>
        private void WriteLog(string logMessage, bool isException = false, [CallerMemberName] string callerName = "")
        {
            SellAndBuyDevModule.WriteLog("[SellAndBuyDevView] " + callerName + "() " + logMessage, isException);
        }

        #endregion Private Function  

        #region Public Function  

        #region implement
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            //Do nothing
        }

        #endregion Implement

        #endregion Public Function
    }
}
