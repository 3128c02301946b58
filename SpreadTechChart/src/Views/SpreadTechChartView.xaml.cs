/*
 * Hosts a spread chart widget that reads spread definitions from the order-spread settings file
 * and hands them to the chart, info and trade panel view models of its three child views.
 * GetOrderSpreadModels parses each settings section into an OrderSpreadModel, and Initialize gives
 * the same list to the graph and info view models. Initialize runs again at construction, when a
 * framework message reports changed spread settings, when the widget is opened with a known
 * symbol, and when a synced symbol changes. Symbol sync is switched by SetSyncSymbol messages,
 * which add or drop the ChangeSymbol subscription. A quote-service clear removes history caches
 * and reloads the chart on a background task, and Dispose removes every registration made in the
 * constructor.
 */
using I4Framework;
using static I4Framework.Define;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Enum.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Utilities;
using SpreadTechChart.ViewModels;
using SpreadTechChart.Models;
using SpreadTechChart.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TCoreAPI;

namespace SpreadTechChart.Views
{
    /// <summary>
    /// SpreadTechChartView.xaml 的互動邏輯
    /// </summary>
    public partial class SpreadTechChartView : Puzzle.Predefine.Domains.SimpleSymbolWidget
    {
        /// <summary>
        /// Taken with an as-cast from the child views' DataContext, so each is null if the XAML
        /// binds another type.
        /// </summary>
        internal readonly SpreadTechChartGraphViewModel SpreadTechChartGraphViewModel;
        internal readonly SpreadInfoViewModel SpreadInfoViewModel;
        internal readonly SpreadTradePanelViewModel SpreadTradePanelViewModel;
        /// <summary>
        /// Fetched once in the constructor; OnChangeSymbol is subscribed to it only while symbol
        /// sync is on.
        /// </summary>
        private readonly IEventPlatform changeSymbolPlatform;
        /// <summary>
        /// Starts false; set from SetSyncSymbol messages and published to the symbol search and the
        /// window title on load and open.
        /// </summary>
        private bool isSyncSymbol;
        /// <summary>
        /// SetSyncSymbol messages that arrive before the Loaded event are ignored while this is
        /// false.
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// Replaced on every Initialize, and null if parsing threw. Its indexes match the graph
        /// view model's SpreadInfoSelectedIndex because both view models get this same list.
        /// </summary>
        private List<OrderSpreadModel> _orderSpreadModels;
        /// <summary>
        /// Checked means the order confirmation window is shown, the inverse of the stored
        /// Order-DontRemind flag.
        /// </summary>
        MenuItem orderConfirmItem = new MenuItem { IsCheckable = true, StaysOpenOnClick = true };

        public SpreadTechChartView()
        {
            InitializeComponent();

            SpreadTechChartGraphViewModel = spreadTechChartGraphView.DataContext as SpreadTechChartGraphViewModel;
            SpreadInfoViewModel = spreadInfoView.DataContext as SpreadInfoViewModel;
            SpreadTradePanelViewModel = spreadTradePanelView.DataContext as SpreadTradePanelViewModel;

            // Gives each child view a reference back to this widget so it can call the public edit
            // and open methods.
            spreadTechChartGraphView.SetParentView(this);
            spreadInfoView.SetParentView(this);
            spreadTradePanelView.SetParentView(this);

            // Registered in the constructor and removed in Dispose.
            SpreadTechChartModule.QuoteService.OnSubSecurityClear += OnSubSecurityClear;
            changeSymbolPlatform = SpreadTechChartModule.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ChangeSymbol);

            // On load the sync state is published and the settings menu is built; neither can run
            // before the window exists.
            Loaded += TechChartView_Loaded;
            // Both groups are handled in OnFrameworkMessageEx and unregistered in Dispose.
            Func.RegisterMessage(this, "SpreadSetting_UpdateOrderSpread");
            Func.RegisterMessage(this, "SpreadTechChart_ChangeShowOrderConfirmWindow");

            // Loads the spread definitions at construction, before any symbol or tab parameter
            // arrives.
            Initialize();
        }

        /// <summary>
        /// Star factor of the info row, saved when the info view hides and restored when it shows
        /// again; 1.0 means 1*.
        /// </summary>
        private double spreadInfoRowHeight = 1.0;
        /// <summary>
        /// Looks up the section of the spread chosen in the graph; an index outside the list, or a
        /// null list, throws here.
        /// </summary>
        public void EditSelectedContractInfo()
        {
            OpenWidget(MenuGroupItems.SpreadSetting, _orderSpreadModels[SpreadTechChartGraphViewModel.SpreadInfoSelectedIndex].Section);
        }

        /// <summary>
        /// Opens the settings widget on an existing section so that definition is edited.
        /// </summary>
        public void EditContractInfo(string section)
        {
            OpenWidget(MenuGroupItems.SpreadSetting, section);
        }

        /// <summary>
        /// Passes no section, so the settings widget opens to add a new definition.
        /// </summary>
        public void OpenAddContractInfo(object sender, RoutedEventArgs e)
        {
            OpenWidget(MenuGroupItems.SpreadSetting);
        }

        public void OpenSpreadTrade()
        {
            OpenWidget(MenuGroupItems.SpreadTradeProgram);
        }

        /// <summary>
        /// Asks the host, over the EventPlatform_Open_Widget channel, to open another widget as a topmost
        /// window owned by this window; param carries the settings section to edit, or null to add a new
        /// one.
        /// </summary>
        private void OpenWidget(MenuGroupItems widgetType, string param = null)
        {
            try
            {
                // The channel argument identifies this widget as the sender.
                var openWidgetEventArgs = new OpenAddNewTabWidgetEventPlatformArgs(this, channel);
                openWidgetEventArgs.SetChannel(EventPlatformChannelEnum.EventPlatform_Open_Widget);
                openWidgetEventArgs.Args = widgetType;
                openWidgetEventArgs.IsTopmost = true;
                openWidgetEventArgs.From = mdiWindow;
                openWidgetEventArgs.Param = param;
                SpreadTechChartModule.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatform_Open_Widget).Publish(openWidgetEventArgs);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", callerName: "OpenWidget");
            }
        }

        /// <summary>
        /// isLoaded is set first so SetSyncSymbol replies triggered by the message below are
        /// accepted.
        /// </summary>
        private void TechChartView_Loaded(object sender, RoutedEventArgs e)
        {
            isLoaded = true;
            SendSetSyncSymbolMessageToSymbolSearch();
            SetSettingItem();
        }

        private void SetSettingItem()
        {
            // The settings menu holds only the order confirmation toggle.
            List<MenuItem> setting = new List<MenuItem> { orderConfirmItem };

            // A missing key reads as false, which leaves the item checked; a value that is not a
            // bool leaves the checkbox as it is.
            if (bool.TryParse(Util.ReadString("SpreadTechChart", "Order-DontRemind", bool.FalseString, GlobalDefine.USER_SETTING_PATH), out var read))
            {
                orderConfirmItem.IsChecked = !read;
            }

            orderConfirmItem.Header = Func.GetResource("SpreadTechChart.ShowOrderConfirmWindow", "显示下单确认视窗");
            orderConfirmItem.Tag = "ShowOrderConfirmWindow";
            orderConfirmItem.Click += Item_Click;

            // Without a host window no settings menu is shown.
            mdiWindow?.SetSettingItem(setting);
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is MenuItem menuItem && menuItem?.Tag?.ToString() is string tag && !string.IsNullOrEmpty(tag))
                {
                    if (tag == "ShowOrderConfirmWindow")
                    {
                        // IsChecked has already flipped on click because the item is checkable, so
                        // the stored flag is its inverse.
                        Util.WriteString("SpreadTechChart", "Order-DontRemind", (!menuItem.IsChecked).ToString(), GlobalDefine.USER_SETTING_PATH);
                        // The broadcast reaches every registered chart, this one included, which
                        // re-reads the flag in OnFrameworkMessageEx so all toggles agree.
                        Func.SendMessage(this, MessageType.ResourceFileChanged, null, group: "SpreadTechChart_ChangeShowOrderConfirmWindow");
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A substring match, so clearing a symbol reloads any chart whose symbol string contains
        /// it.
        /// </summary>
        private void OnSubSecurityClear(string symbol)
        {
            if (!string.IsNullOrEmpty(SpreadTechChartGraphViewModel.Symbol) && SpreadTechChartGraphViewModel.Symbol.Contains(symbol))
            {
                WriteLog($"symbol:{symbol}", callerName: "OnSubSecurityClear");
                ReloadChart(symbol);
            }
        }

        private void ReloadChart(string symbol)
        {
            // The reload runs on a thread-pool thread, so OnReload is not called on the UI thread.
            Task.Run(() =>
            {
                try
                {
                    // 清除Cache
                    SpreadTechChartModule.QuoteService.RemoveHistoryCache(HistoryType.Day, symbol);
                    SpreadTechChartModule.QuoteService.RemoveHistoryCache(HistoryType.Minute, symbol);
                    //重新載入圖表
                    SpreadTechChartGraphViewModel.OnReload();
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true, "ReloadChart");
                }
            });
        }

        /// <summary>
        /// Only the info view model's settings are saved, under the key "SpreadInfoViewModel"; any
        /// failure returns an empty string.
        /// </summary>
        public override string GetSettingString()
        {
            try
            {
                Dictionary<string, string> dic = new();
                dic[nameof(SpreadInfoViewModel)] = SpreadInfoViewModel.GetSettingString();
                return Utility.SerializableToJson(dic);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "GetSettingString");
            }
            return "";
        }

        public override void SetSettingString(string setting)
        {
            try
            {
                // A null result or a missing key leaves the info view model's settings unchanged.
                Dictionary<string, string> dic = Utility.DeserializableFromJson<Dictionary<string, string>>(setting);
                if (dic != null)
                {
                    if (dic.TryGetValue(nameof(SpreadInfoViewModel), out string sInfoVModel))
                    {
                        SpreadInfoViewModel.SetSettingString(sInfoVModel);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "SetSettingString");
            }
        }

        /// <summary>
        /// May be raised off the UI thread, so the work is queued on the dispatcher. A known symbol
        /// triggers a full re-read of all definitions; the symbol itself is not passed on.
        /// </summary>
        private void OnChangeSymbol(object obj)
        {
            try
            {
                if (obj is EventPlatformArgs args)
                {
                    if (args.Args is SymbolInfoBase symbolInfo)
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                // Symbols with no symbol info are skipped but still logged.
                                if (base.SymbolInfoService.GetSymbolInfo(symbolInfo.Symbol) != null)
                                {
                                    Initialize();
                                }
                                WriteLog($"symbol: {symbolInfo}");
                            }
                            catch (Exception ex)
                            {
                                WriteLog($"{ex}", true, "OnChangeSymbol");
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "OnChangeSymbol");
            }
        }

        protected override void OnEventPlatformMessage(object obj)
        {
            // Only SetSyncSymbol messages addressed to this widget's own channel are handled.
            if (obj is EventPlatformArgs args && args.Guid == this.channel && args.EventPlatformChannel == EventPlatformChannelEnum.SetSyncSymbol)
            {
                if (obj is SetSyncSymbolEventPlatformArgs opt && isLoaded)
                {
                    isSyncSymbol = opt.IsSync;
                    if (changeSymbolPlatform != null)
                    {
                        // Unsubscribing first keeps repeated sync-on messages from adding
                        // OnChangeSymbol more than once.
                        changeSymbolPlatform.Unsubscribe(OnChangeSymbol);
                        if (isSyncSymbol)
                        {
                            changeSymbolPlatform.Subscribe(OnChangeSymbol);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops the ChangeSymbol subscription and reloads definitions; isSyncSymbol keeps its
        /// value.
        /// </summary>
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            if (parameter is SymbolInfoBase info)
            {
                if (changeSymbolPlatform != null)
                {
                    changeSymbolPlatform.Unsubscribe(OnChangeSymbol);
                }
                Initialize();
            }
        }

        public override void SetOpenParameter(OpenWidgetEventPlatformArgs objOpenWidgetEventPlatformArgs)
        {
            WriteLog();
            // An empty symbol returns early, so no subscription is added and no sync state is
            // published.
            if (string.IsNullOrEmpty(objOpenWidgetEventPlatformArgs.Symbol))
            {
                WriteLog("symbol is empty");
                return;
            }

            string symbol = objOpenWidgetEventPlatformArgs.Symbol;
            SymbolInfoBase symbolInfo = base.SymbolInfoService.GetSymbolInfo(symbol);
            WriteLog($"symbol:{symbol}");

            if (symbolInfo != null)
            {
                Initialize();
            }
            else
            {
                WriteLog($"SymbolInfo is null");
            }

            // Re-subscribes only when sync was already on for this widget.
            if (isSyncSymbol)
            {
                if (changeSymbolPlatform != null)
                {
                    changeSymbolPlatform.Subscribe(OnChangeSymbol);
                }
            }
            SendSetSyncSymbolMessageToSymbolSearch();
        }

        private void SendSetSyncSymbolMessageToSymbolSearch()
        {
            // ContextIdle queues the publish behind pending layout and input work; isSyncSymbol is
            // read when the delegate runs, not when it is queued.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                SetSyncSymbolEventPlatformArgs arg = new(this, channel)
                {
                    IsSync = isSyncSymbol,
                };
                // Both the event platform and the window title receive the same arguments, keeping
                // the symbol search and the title's sync indicator in step.
                if (eventPlatform != null)
                {
                    eventPlatform.Publish(arg);
                }
                if (mdiWindow != null)
                {
                    mdiWindow.SendMessageToTitleContent(arg);
                }
            }));
        }

        /// <summary>
        /// An exception is logged and stops the sequence, so view models after the failing step
        /// keep their old state. A null list from GetOrderSpreadModels is passed on as is.
        /// </summary>
        private void Initialize()
        {
            try
            {
                _orderSpreadModels = GetOrderSpreadModels();
                SpreadTechChartGraphViewModel.Initialize(_orderSpreadModels);
                SpreadInfoViewModel.Initialize(_orderSpreadModels);
                SpreadTradePanelViewModel.Initialize();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "Initialize");
            }
        }

        /// <summary>
        /// Each section becomes one model. A section missing any required key, or whose ChaseTick
        /// or Active is not an integer, is skipped; Digit is optional. Returns an empty list when
        /// there are no sections and null if anything throws.
        /// </summary>
        private List<OrderSpreadModel> GetOrderSpreadModels()
        {
            try
            {
                string[] sections = Util.ReadSections(GlobalDefine.ORDER_SPREAD_PATH);
                List<OrderSpreadModel> orderSpreadModels = new();

                if (sections != null)
                {
                    foreach (var item in sections)
                    {
                        OrderSpreadModel orderSpreadModel = new OrderSpreadModel();
                        // Every key below up to OnlyCalc is required; an empty value skips the
                        // whole section.
                        string name = Util.ReadString(item, "Name", string.Empty, GlobalDefine.ORDER_SPREAD_PATH);
                        if (string.IsNullOrEmpty(name)) { continue; }
                        string spreadSymbol = Util.ReadString(item, "SpreadSymbol", string.Empty, GlobalDefine.ORDER_SPREAD_PATH);
                        if (string.IsNullOrEmpty(spreadSymbol)) { continue; }
                        string formula = Util.ReadString(item, "Formula", string.Empty, GlobalDefine.ORDER_SPREAD_PATH);
                        if (string.IsNullOrEmpty(formula)) { continue; }
                        string displayFormula = Util.ReadString(item, "DisplayFormula", string.Empty, GlobalDefine.ORDER_SPREAD_PATH);
                        if (string.IsNullOrEmpty(displayFormula)) { continue; }
                        string chaseTick = Util.ReadString(item, "ChaseTick", string.Empty, GlobalDefine.ORDER_SPREAD_PATH);
                        // ChaseTick and Active must parse as integers here, so the int.Parse calls
                        // below cannot fail.
                        if (!int.TryParse(chaseTick, out _)) { continue; }
                        string active = Util.ReadString(item, "Active", string.Empty, GlobalDefine.ORDER_SPREAD_PATH);
                        if (!int.TryParse(active, out _)) { continue; }
                        string account = Util.ReadString(item, "Account", string.Empty, GlobalDefine.ORDER_SPREAD_PATH);
                        if (string.IsNullOrEmpty(account)) { continue; }
                        string symbol = Util.ReadString(item, "Symbol", string.Empty, GlobalDefine.ORDER_SPREAD_PATH);
                        if (string.IsNullOrEmpty(symbol)) { continue; }
                        string qty = Util.ReadString(item, "Qty", string.Empty, GlobalDefine.ORDER_SPREAD_PATH);
                        if (string.IsNullOrEmpty(qty)) { continue; }
                        string timeInForce = Util.ReadString(item, "TimeInForce", string.Empty, GlobalDefine.ORDER_SPREAD_PATH);
                        if (string.IsNullOrEmpty(timeInForce)) { continue; }
                        string onlyCalc = Util.ReadString(item, "OnlyCalc", string.Empty, GlobalDefine.ORDER_SPREAD_PATH);
                        if (string.IsNullOrEmpty(onlyCalc)) { continue; }
                        string digit = Util.ReadString(item, "Digit", string.Empty, GlobalDefine.ORDER_SPREAD_PATH);

                        orderSpreadModel.Section = item;
                        orderSpreadModel.Name = name;
                        orderSpreadModel.SpreadSymbol = spreadSymbol;
                        orderSpreadModel.Formula = formula;
                        orderSpreadModel.DisplayFormula = displayFormula;
                        orderSpreadModel.ChaseTick = int.Parse(chaseTick);
                        orderSpreadModel.Active = int.Parse(active);
                        // Account, Symbol, Qty, TimeInForce and OnlyCalc are comma-separated per
                        // leg; their lengths are not checked against each other.
                        orderSpreadModel.Accounts = account.Split(',').ToList();
                        orderSpreadModel.Symbols = symbol.Split(',').ToList();
                        // Prefers the symbol name and falls back to the product show name;
                        // SymbolShowNames uses the opposite order.
                        orderSpreadModel.SymbolNames = orderSpreadModel.Symbols.Select(i =>
                        {
                            string symbolName = Util.GetSymbolName(i);
                            if (string.IsNullOrEmpty(symbolName))
                            {
                                symbolName = Util.GetProductShowName(i);
                            }
                            return symbolName;
                        }).ToList();

                        orderSpreadModel.SymbolShowNames = orderSpreadModel.Symbols.Select(i =>
                        {
                            string productShowName = Util.GetProductShowName(i);
                            if (string.IsNullOrEmpty(productShowName))
                            {
                                productShowName = Util.GetSymbolName(i);
                            }
                            return productShowName;
                        }).ToList();
                        // Entries that do not parse become 0. The sign is kept here and dropped in
                        // DisplayQunatities, so "2,-1" gives 2,-1 and 2,1.
                        orderSpreadModel.Qunatities = qty.Split(',').Select(i =>
                        {
                            _ = int.TryParse(i, out int result);
                            return result;
                        }).ToList();
                        orderSpreadModel.DisplayQunatities = qty.Split(',').Select(i =>
                        {
                            _ = int.TryParse(i, out int result);
                            return Math.Abs(result);
                        }).ToList();
                        orderSpreadModel.TimeInForces = timeInForce.Split(',').Select(i =>
                        {
                            _ = int.TryParse(i, out int result);
                            // Negative values map to ROD; a non-numeric entry parses as 0 and is
                            // cast directly.
                            return result < 0 ? TimeInForce.ROD : (TimeInForce)result;
                        }).ToList();
                        orderSpreadModel.OnlyCalcs = onlyCalc.Split(',').Select(i =>
                        {
                            _ = int.TryParse(i, out int result);
                            // Only "1" means true; any other value, including text, is false.
                            return result == 1;
                        }).ToList();
                        if (int.TryParse(digit, out int result))
                        {
                            // Builds Digit zeros followed by "1", then puts a decimal point after
                            // the first character: Digit 2 gives "001", then "0.01", so TickSize
                            // 0.01; Digit 3 gives 0.001.
                            double digitValue = double.Parse($"{new string('0', result)}{1}".Insert(1, "."));
                            orderSpreadModel.TickSize = digitValue;
                        }
                        else
                        {
                            // A missing or non-numeric Digit leaves the tick size unset.
                            orderSpreadModel.TickSize = null;
                        }

                        orderSpreadModels.Add(orderSpreadModel);
                    }
                }

                return orderSpreadModels;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", callerName: "GetOrderSpreadModels");
            }
            return null;
        }

        /// <summary>
        /// CallerMemberName fills in the calling method unless callerName is passed explicitly.
        /// </summary>
        private void WriteLog(string msg = "", bool isException = false, [CallerMemberName] string callerName = "")
        {
            SpreadTechChartModule.WriteLog($"[SpreadTechChartView]{callerName}() {msg}", isException);
        }

        /// <summary>
        /// Undoes the constructor's message registrations and the quote and ChangeSymbol
        /// subscriptions, then disposes the child view models before the base widget.
        /// </summary>
        public override void Dispose()
        {
            Func.UnRegisterMessage(this, "SpreadSetting_UpdateOrderSpread");
            Func.UnRegisterMessage(this, "SpreadTechChart_ChangeShowOrderConfirmWindow");
            SpreadTechChartModule.QuoteService.OnSubSecurityClear -= OnSubSecurityClear;
            changeSymbolPlatform?.Unsubscribe(OnChangeSymbol);
            SpreadTechChartGraphViewModel.Dispose();
            SpreadInfoViewModel.Dispose();
            SpreadTradePanelViewModel.Dispose();
            base.Dispose();
        }

        private void spreadInfoView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false)
            {
                // On a star row Height.Value is the star factor, so a 1.5* row is saved as 1.5.
                // MaxHeight 0 collapses the row without losing that value.
                spreadInfoRowHeight = main_Grid.RowDefinitions[0].Height.Value;
                main_Grid.RowDefinitions[0].MaxHeight = 0;
            }
            else
            {
                // Lifts the cap and restores the saved factor, so a 1.5* row comes back as 1.5*.
                main_Grid.RowDefinitions[0].MaxHeight = Double.PositiveInfinity;
                main_Grid.RowDefinitions[0].Height = new GridLength(spreadInfoRowHeight, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Handles the two groups registered in the constructor; any other group is ignored.
        /// </summary>
        public void OnFrameworkMessageEx(Object sender, MessageType MsgType, object MsgData, Object Group)
        {
            switch (Group.ToString())
            {
                case "SpreadSetting_UpdateOrderSpread":
                    WriteLog(Group.ToString());
                    // Spread settings changed elsewhere, so all definitions are re-read and every
                    // view model is reinitialized.
                    Initialize();
                    break;
                case "SpreadTechChart_ChangeShowOrderConfirmWindow":
                    WriteLog(Group.ToString());
                    if (bool.TryParse(Util.ReadString("SpreadTechChart", "Order-DontRemind", bool.FalseString, GlobalDefine.USER_SETTING_PATH), out var read))
                    {
                        orderConfirmItem.IsChecked = !read;
                    }
                    break;
            }
        }
    }
}
