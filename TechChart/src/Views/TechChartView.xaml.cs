/*
 * Hosts a TechChartGraphView inside a widget and decides which symbol it charts. A symbol can
 * arrive from saved settings, open parameters, new-tab parameters, event platform messages
 * addressed to this widget, or the ChangeSymbol channel while sync is on. Most of these paths end
 * in Initialize, which runs loading on a background task. When the quote service clears data for
 * the current symbol, a timer that stops itself on its first tick waits 60 seconds, drops the
 * cached day and minute history, and reloads. isSyncSymbol is saved with the settings and
 * published so other parts of the UI know whether linking is on, and Dispose detaches all of this.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using SciChart;
using SciChart.Charting;
using Puzzle.Predefine.Utilities;
using TechChart.ViewModels;

namespace TechChart.Views
{
    /// <summary>
    /// TechChartView.xaml 的互動邏輯
    /// </summary>
    public partial class TechChartView : SimpleSymbolWidget, IMasterOpenWidget
    {
        /// <summary>
        /// Taken from the child view's DataContext, so it is the same view model instance that
        /// TechChartGraphView holds.
        /// </summary>
        private readonly TechChartGraphViewModel graphViewModel;
        private readonly IEventPlatform changeSymbolPlatform;
        /// <summary>
        /// True while no Initialize task body is running. A task spins until it is true, then
        /// clears it and sets it back in its finally block.
        /// </summary>
        private bool isInit = true;
        private bool isSyncSymbol;
        private bool isLoaded;
        /// <summary>
        /// Non-null while an initialization is pending or running. Initialize calls made during
        /// that time are dropped, not queued.
        /// </summary>
        private Task initTask;
        private System.Timers.Timer subSecurityClearTimer;

        public TechChartView()
        {
            InitializeComponent();

            subSecurityClearTimer = new System.Timers.Timer();
            subSecurityClearTimer.Elapsed += SubSecurityClearTimer_Elapsed;
            // AutoReset is left at its default, but SubSecurityClearTimer_Elapsed stops the timer
            // first, so each Start produces a single tick 60 seconds later.
            subSecurityClearTimer.Interval = TimeSpan.FromSeconds(60).TotalMilliseconds;
            // This relies on InitializeComponent having already set the child view's DataContext;
            // otherwise this field is null.
            graphViewModel = techChartGraphView.DataContext as TechChartGraphViewModel;
            TechChartModule.QuoteService.OnSubSecurityClear += OnSubSecurityClear;
            changeSymbolPlatform = TechChartModule.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ChangeSymbol);
            Loaded += TechChartView_Loaded;
        }

        private void SubSecurityClearTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            subSecurityClearTimer.Stop();
            // The cache removal and reload run on a pool thread, and any exception is logged
            // instead of escaping.
            Task.Run(() =>
            {
                try
                {
                    if (string.IsNullOrEmpty(graphViewModel?.Symbol))
                        return;

                    // Both the Day and Min caches are removed before OnReload, so the reload
                    // cannot be served from the stale history.
                    TechChartModule.QuoteService.RemoveHistoryCache(Puzzle.Predefine.Enum.Services.Quote.HistoryType.Day, graphViewModel.Symbol);
                    TechChartModule.QuoteService.RemoveHistoryCache(Puzzle.Predefine.Enum.Services.Quote.HistoryType.Min, graphViewModel.Symbol);
                    graphViewModel.OnReload();
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            });
        }

        private void TechChartView_Loaded(object sender, RoutedEventArgs e)
        {
            isLoaded = true;
            SendSetSyncSymbolMessageToSymbolSearch();
        }

        private void OnSubSecurityClear(string symbol)
        {
            // This is a substring match, not equality. For example, a clear for "AB" also matches
            // a current symbol "XAB1".
            if (!string.IsNullOrEmpty(graphViewModel.Symbol) && graphViewModel.Symbol.Contains(symbol))
            {
                WriteLog($"symbol:{symbol}");
                subSecurityClearTimer.Start();
            }
        }

        public override string GetSettingString()
        {
            try
            {
                // If Tag is null, Tag.ToString() throws; the catch logs it and the method returns
                // an empty string.
                return Puzzle.Predefine.Utilities.Utility.SerializableToJson(new Dictionary<string, string>()
                {
                    ["TechChartGraphView"] = graphViewModel.GetSettingString(),
                    ["Symbol"] = graphViewModel.Symbol,
                    ["isSyncSymbol"] = isSyncSymbol.ToString(),
                    ["Tag"] = Tag.ToString()
                });
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
            return "";
        }

        public override void SetSettingString(string setting)
        {
            try
            {
                WriteLog(setting);
                var mapSetting = Puzzle.Predefine.Utilities.Utility.DeserializableFromJson<Dictionary<string, string>>(setting);
                if (mapSetting != null)
                {
                    // nameof(isSyncSymbol) produces the same "isSyncSymbol" key written by
                    // GetSettingString. Convert.ToBoolean accepts the "True"/"False" text from
                    // bool.ToString and throws on other text, which the catch logs, skipping the
                    // symbol restore.
                    if (mapSetting.TryGetValue(nameof(isSyncSymbol), out string isSync))
                    {
                        isSyncSymbol = Convert.ToBoolean(mapSetting[nameof(isSyncSymbol)]);
                    }

                    // nameof(SymbolInfoBase.Symbol) is "Symbol", matching the key written by
                    // GetSettingString.
                    if (mapSetting.TryGetValue(nameof(SymbolInfoBase.Symbol), out string symbol) && !string.IsNullOrEmpty(symbol))
                    {
                        // The delegate runs later on the dispatcher, so exceptions inside it are
                        // not caught by this method's try block.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            var symbolInfo = SymbolInfoService.GetSymbolInfo(symbol);
                            ApplySymbol(symbolInfo);
                            // When a saved chart setting exists, the graph view model restores
                            // itself from that setting instead of going through Initialize.
                            if (mapSetting.TryGetValue("TechChartGraphView", out string techChartGraphView))
                            {
                                graphViewModel.SetSettingString(techChartGraphView);
                            }
                            else
                            {
                                Initialize(symbolInfo);
                            }

                            // The subscription is made only when the restored setting had sync
                            // turned on.
                            if (isSyncSymbol && changeSymbolPlatform != null)
                            {
                                changeSymbolPlatform.Subscribe(OnChangeSymbol);
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void OnChangeSymbol(object obj)
        {
            try
            {
                if (obj is EventPlatformArgs args)
                {
                    if (args.Args is SymbolInfoBase symbolinfo)
                    {
                        // The delegate carries its own try/catch, because the outer catch has
                        // finished by the time the dispatcher runs it.
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                // The symbol is looked up again through SymbolInfoService, and the
                                // chart is initialized only if that lookup returns a
                                // SymbolInfoBase; the sender's object is used only for its Symbol
                                // text.
                                if ((SymbolInfoService.GetSymbolInfo(symbolinfo.Symbol) is SymbolInfoBase symbolInfo))
                                {
                                    Initialize(symbolInfo);
                                }
                                WriteLog($"symbol: {symbolinfo}");
                            }
                            catch (Exception ex)
                            {
                                WriteLog($"{ex}", true);
                            }
                        }));
                       
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        protected override void OnEventPlatformMessage(object obj)
        {
            // Messages whose Guid differs from this widget's channel are ignored.
            if (obj is EventPlatformArgs args && args.Guid == channel)
            {
                switch (args.EventPlatformChannel)
                {
                    case EventPlatformChannelEnum.AddNewTab:
                        if (args is AddNewTabEventPlatformArgs arg)
                        {
                            switch (arg.AddType)
                            {
                                // AddType 0 either opens the symbol in new tabs or replaces the
                                // current chart.
                                case 0:
                                    if (args.Args is SymbolInfoBase symbolInfo)
                                    {
                                        // With IsAddNewTab set, a new tab is opened and selected.
                                        // Otherwise the current chart is replaced, behind the
                                        // mask, only when it is empty or shows a different symbol.
                                        if (arg.IsAddNewTab)
                                        {
                                            mdiWindow.AddTab(symbolInfo, symbolInfo.Name, true);
                                        }
                                        else if (string.IsNullOrEmpty(graphViewModel.Symbol) || symbolInfo.Symbol != graphViewModel.Symbol)
                                        {
                                            graphViewModel.ShowChartMask = true;
                                            Initialize(symbolInfo);
                                        }
                                    }
                                    else if (args.Args is List<SymbolInfoBase> list)
                                    {
                                        if (arg.IsAddNewTab)
                                        {
                                            for (int i = 0; i < list.Count; i++)
                                            {
                                                // Only the first tab in the list is passed true.
                                                mdiWindow.AddTab(list[i], list[i].Name, i == 0);
                                            }
                                        }
                                        else
                                        {
                                            // The first symbol replaces the current chart without
                                            // the symbol comparison done for a single symbol. The
                                            // rest open as tabs passed false.
                                            Initialize(list[0]);
                                            for (int i = 1; i < list.Count; i++)
                                            {
                                                mdiWindow.AddTab(list[i], list[i].Name, false);
                                            }
                                        }
                                    }
                                    break;
                                // AddType 1 never replaces a chart that already has a symbol. It
                                // fills an empty chart and sends the other symbols to MdiChild
                                // windows.
                                case 1:
                                    if (args.Args is SymbolInfoBase info)
                                    {
                                        if (string.IsNullOrEmpty(graphViewModel.Symbol))
                                        {
                                            Initialize(info);
                                        }
                                        else
                                        {
                                            mdiWindow.AddMdiChild(info);
                                        }
                                    }
                                    else if (args.Args is List<SymbolInfoBase> symbols)
                                    {
                                        for (int i = 0; i < symbols.Count; i++)
                                        {
                                            if (i == 0 && string.IsNullOrEmpty(graphViewModel.Symbol))
                                            //還沒有切換過商品時，若跳出模式下商品清單有大於一項以上的商品，模式為不取代目前選擇商品，則會拆成頁籤(不含第一項)
                                            {
                                                Initialize(symbols[0]);
                                                continue;
                                            }
                                            mdiWindow.AddMdiChild(symbols[i]);
                                        }
                                    }
                                    break;
                            }
                        }
                        break;
                    case EventPlatformChannelEnum.SetSyncSymbol:
                        if (args is SetSyncSymbolEventPlatformArgs setSyncSymbolArgs && isLoaded)
                        {
                            // This is ignored until Loaded has run. The handler is unsubscribed
                            // first and subscribed again only when IsSync is true.
                            isSyncSymbol = setSyncSymbolArgs.IsSync;
                            if (changeSymbolPlatform != null)
                            {
                                changeSymbolPlatform.Unsubscribe(OnChangeSymbol);
                                if (isSyncSymbol)
                                {
                                    changeSymbolPlatform.Subscribe(OnChangeSymbol);
                                }
                            }
                        }
                        break;
                }
            }
        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            if (parameter is SymbolInfoBase symbolInfo)
            {
                if (changeSymbolPlatform != null)
                {
                    // The tab is detached from ChangeSymbol events even though isSyncSymbol itself
                    // is left unchanged.
                    changeSymbolPlatform.Unsubscribe(OnChangeSymbol);
                }
                Initialize(symbolInfo);
            }
        }

        public override void SetOpenParameter(OpenWidgetEventPlatformArgs objOpenWidgetEventPlatformArgs)
        {
            WriteLog();
            // An empty symbol returns before the sync subscription and the broadcast below.
            if (string.IsNullOrEmpty(objOpenWidgetEventPlatformArgs.Symbol))
            {
                WriteLog($"symbol is empty");
                return;
            }
            var symbol = objOpenWidgetEventPlatformArgs.Symbol;
            var symbolInfo = SymbolInfoService.GetSymbolInfo(symbol);
            WriteLog($"symbol:{symbol}");
            if (symbolInfo != null)
            {
                Initialize(symbolInfo);
            }
            else
            {
                WriteLog("SymbolInfo is null");
            }

            // isSyncSymbol may already be true from an earlier SetSettingString.
            if (isSyncSymbol && changeSymbolPlatform != null)
            {
                changeSymbolPlatform.Subscribe(OnChangeSymbol);
            }

            SendSetSyncSymbolMessageToSymbolSearch();
        }

        /// <summary>
        /// 通知目前是否開啟聯動模式, 給 SymbolSearch 跟 MenuBar 判斷按鈕是否需要作用 (視窗第一次被Open時才會接收到此訊號)
        /// </summary>
        private void SendSetSyncSymbolMessageToSymbolSearch()
        {
            // At ContextIdle priority, the message is published after pending higher-priority
            // dispatcher work, and isSyncSymbol is read at that later moment.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                SetSyncSymbolEventPlatformArgs args = new SetSyncSymbolEventPlatformArgs(this, channel)
                {
                    IsSync = isSyncSymbol
                };
                eventPlatform?.Publish(args);
                mdiWindow?.SendMessageToTitleContent(args);
            }));
        }

        private void Initialize(SymbolInfoBase symbolInfoBase)
        {
            // Only one initialization is accepted at a time. For example, if symbol A is still
            // loading when symbol B arrives, B is silently dropped.
            if (initTask == null)
            {
                initTask = new Task(() =>
                {
                    // The task busy-waits until no other initialization body is running, then
                    // claims the flag.
                    SpinWait.SpinUntil(() => isInit);
                    isInit = false;
                    try
                    {
                        var symbol = symbolInfoBase.Symbol;
                        var name = symbolInfoBase.Name;
                        // ApplySymbol runs synchronously on the UI thread and finishes before
                        // graphViewModel.Initialize runs on this background thread.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            ApplySymbol(symbolInfoBase);
                        }));
                        graphViewModel.Initialize(symbol, name);
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"{ex}", true);
                    }
                    finally
                    {
                        isInit = true;
                        // Clearing initTask last reopens Initialize, also when an exception
                        // was thrown above.
                        initTask = null;
                    }
                });
                initTask.Start();
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling member's name, and LogId tags each line with this
        /// chart's identifier.
        /// </summary>
        private void WriteLog(string msg = "", bool isException = false, [System.Runtime.CompilerServices.CallerMemberName] string callerName = "")
        {
            TechChartModule.WriteLog($"[{graphViewModel?.LogId}][TechChartView]{callerName}() {msg}", isException);
        }

        public override void Dispose()
        {
            // Handlers and the subscription are removed before the timer is stopped and disposed,
            // followed by the view model and then the base widget.
            TechChartModule.QuoteService.OnSubSecurityClear -= OnSubSecurityClear;
            changeSymbolPlatform?.Unsubscribe(OnChangeSymbol);
            subSecurityClearTimer.Stop();
            subSecurityClearTimer.Elapsed -= SubSecurityClearTimer_Elapsed;
            subSecurityClearTimer.Dispose();
            graphViewModel.Dispose();
            base.Dispose();
        }
    }
}
