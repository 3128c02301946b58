/*
 * Shows strategy orders recorded in INI history files. A list box holds one entry per
 * strategy-and-order history section, and a data grid holds one SymbolItem row per symbol and
 * account of each checked entry. Checking or unchecking an entry updates list_guid through
 * SelectItem; LoadStrategy then runs, mostly on a new thread, either to parse the entry's order
 * settings and marshal new rows onto the UI thread, or to drop rows whose entry has left
 * list_guid. The Working, Filled and All buttons, the name filter and the check-all box change
 * which entries are visible and checked, and the Working, Filled, All and check-all paths then
 * rebuild the row collection from list_guid. Much state lives in StrategyMonitorViewModel:
 * symbolItems, the dictionaries of rows, quotes, reports and filled flags, and the symbol
 * subscriptions, which are dropped before each rebuild.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Prism.Ioc;
using Predefine.Utilities;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using StrategyMonitor.ViewModels;
using StrategyMonitor.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Threading;
using TCoreAPI;
using System.Collections.Concurrent;
using Puzzle.Predefine.Domains;
using System.Windows.Controls.Primitives;

namespace StrategyMonitor.Views
{
    /// <summary>
    /// StrategyMonitorView.xaml 的交互逻辑
    /// </summary>
    public partial class StrategyMonitorView : UserControl, IMasterWidget, IDisposable, IChannelObject, IWidget, IAddNewTabWidget, IMasterOpenWidget
    {
        /// <summary>
        /// Window handed in through SetMdiWindow; the control only stores it and exposes it through
        /// the read-only MdiWindow property.
        /// </summary>
        private Puzzle.Predefine.Interfaces.IMdiWindow mdiWindow;
        public Puzzle.Predefine.Interfaces.IMdiWindow MdiWindow
        {
            get { return mdiWindow; }
        }
        /// <summary>
        /// Factory from the constructor; SetChannelId uses it to fetch the event platform that
        /// belongs to the current channel.
        /// </summary>
        public IEventPlatformFactory eventPlatformFactory;
        /// <summary>
        /// Platform the control is subscribed to. It is null until a channel is set, is replaced on
        /// each SetChannelId, and is unsubscribed in Dispose.
        /// </summary>
        IEventPlatform eventPlatform;
        public IGobalSetting gobalSetting;
        /// <summary>
        /// Guid.Empty means no channel yet; UserControl_Loaded checks for it and calls SetChannelId
        /// with TryGetChannel on every Loaded until a channel is set.
        /// </summary>
        public Guid channel = Guid.Empty;
        private readonly ICommonLogs commonLogs = StrategyMonitorModule.CommonLogs;
        /// <summary>
        /// Taken from the DataContext created by InitializeComponent. The constructor dereferences
        /// it at once, so the DataContext must be a StrategyMonitorViewModel or construction
        /// throws.
        /// </summary>
        StrategyMonitorViewModel viewModel;

        ListCollectionView view;
        /// <summary>
        /// Guards the one-time work in UserControl_Loaded, because WPF raises Loaded again each
        /// time the control re-enters the visual tree.
        /// </summary>
        bool isLoaded;
        /// <summary>
        /// Keys of the form "strategyGuid_orderGuid" for the history entries currently checked.
        /// SelectItem keeps it in step with each entry's IsSelected, a Delete load removes every
        /// row whose key is absent, and SetItemCheck and checkBox_all_Click reload each listed key.
        /// A key is never added twice.
        /// </summary>
        public List<string> list_guid = new List<string>();
        /// <summary>
        /// True until the first LoadHistoryList finishes. Only that first call shows the loading
        /// overlay and locks the mode buttons, and the callback it queues clears the flag again.
        /// </summary>
        private bool m_bIsFirstLoaded = true;
        /// <summary>
        /// Maps "strategyGuid_orderGuid" to the list box entry created for it, so LoadHistoryList
        /// and RemoveFromWorkingOrFilled can find an entry without scanning listBox.Items.
        /// </summary>
        private Dictionary<string, HistoryReportItem> m_dicReportItem = new Dictionary<string, HistoryReportItem>();

        public StrategyMonitorView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;
            this.gobalSetting = gobalSetting;
            this.viewModel = this.DataContext as StrategyMonitorViewModel;
            // Gives the view model a reference to this control before SetServiceEvents hooks it to
            // its services; Dispose undoes that hookup with UnSetServiceEvents.
            this.viewModel.view = this;
            this.viewModel.SetServiceEvents();

            // Rows sort by OriSendOrderTime descending, then by Index descending. Among rows of
            // one send time, the order settings read later from the history section therefore come
            // first. SetItemCheck and checkBox_all_Click reapply the same two sorts after
            // rebinding.
            dataGrid.Items.SortDescriptions.Clear();
            dataGrid.Items.SortDescriptions.Add(new SortDescription("OriSendOrderTime", ListSortDirection.Descending));
            dataGrid.Items.SortDescriptions.Add(new SortDescription("Index", ListSortDirection.Descending));
            // All three INI files sit in the entry assembly's folder: the strategy settings, the
            // spread strategy settings and the order history. LoadHistoryList and LoadStrategy
            // read these paths.
            FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
            Common.file = fileInfo.Directory.FullName + "\\OrderStrategy.ini";
            Common.file_spread = fileInfo.Directory.FullName + "\\OrderSpread.ini";
            Common.file_history = fileInfo.Directory.FullName + "\\OrderStrategyHistory.ini";

            // These three message groups are dispatched by OnFrameworkMessageEx; Dispose
            // unregisters every one of them.
            Func.RegisterMessage(this, "StrategySetting.UpdateAccount");
            Func.RegisterMessage(this, "StrategyManager.UpdateHistory");
            Func.RegisterMessage(this, "StrategyManager.ReloadOrderSetting");

            // Each column drag saves the new order. UserControl_Loaded unhooks this handler while
            // restoring, so the restore itself is not saved half done.
            dataGrid.ColumnDisplayIndexChanged += DataGrid_ColumnDisplayIndexChanged;
            // Runs before the first Loaded, so LoadHistoryList never sees the sections pruned
            // here.
            ClearOldHistory();
        }


        // Remove the history sections which were sent before the last login
        void ClearOldHistory()
        {
            try
            {
                // With no stored LastLoginTime, or one that does not parse as a date, the method
                // does nothing and every section is kept.
                var lastLoginTimeStr = Func.GetAppGlobalPermanentData("LastLoginTime");
                DateTime lastLoginTime;

                if (!string.IsNullOrEmpty(lastLoginTimeStr) && DateTime.TryParse(lastLoginTimeStr, out lastLoginTime))
                {
                    // Each section is one strategy-and-order history entry; a null section list
                    // leaves the file untouched.
                    string[] sections = Util.ReadSections(Common.file_history);
                    if (sections != null)
                    {
                        foreach (string section in sections)
                        {
                            // SendTime is read as UTF-8 text from the section and compared only
                            // after it parses.
                            string sendTimeStr = Util.ReadString(section, "SendTime", "", Common.file_history, "utf-8");
                            DateTime sendTime;
                            if (!string.IsNullOrEmpty(sendTimeStr) && DateTime.TryParse(sendTimeStr, out sendTime))
                            {
                                // Strictly earlier only. For a login at 09:00:00, a section sent
                                // at 08:59:59 is removed and one sent at exactly 09:00:00 is kept.
                                if (sendTime < lastLoginTime)
                                {
                                    // Passing null for both key and value is how the whole section
                                    // is removed from the history file.
                                    Util.WriteString(section, null, null, Common.file_history, "utf-8");
                                }
                            }
                            else
                            {
                                // A section with no SendTime, or one that does not parse, is
                                // removed as well, since it cannot be compared with the login
                                // time.
                                Util.WriteString(section, null, null, Common.file_history, "utf-8");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is only logged; sections removed before it stay removed and later
                // ones are not checked.
                WriteLog(string.Format("{0}", e), true);
            }
        }
        private void DataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                // WPF raises this event for each column whose display position changes, so one
                // drag can save several times. Every save writes the full current order, so the
                // last one wins.
                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        // Save the column setting to "UserSetting.ini".
        private void SaveColumnSetting()
        {
            try
            {
                // Position in the list is the column's place in dataGrid.Columns, and the value is
                // where that column is shown. For example, three columns with the third dragged to
                // the front save "1,2,0". Only text and template columns are listed, so the
                // positions match dataGrid.Columns only when every column is one of these two
                // kinds.
                List<int> columnIndex = new List<int>();
                foreach (var item in dataGrid.Columns)
                {
                    var textCol = item as DataGridTextColumn;
                    if (textCol != null)
                    {
                        columnIndex.Add(textCol.DisplayIndex);
                        continue;
                    }
                    var templateCol = item as DataGridTemplateColumn;
                    if (templateCol != null)
                    {
                        columnIndex.Add(templateCol.DisplayIndex);
                        continue;
                    }
                }
                // AppRootPath is joined without a separator, so it must end with one. The value
                // goes to section StrategyMonitor, key ColumnIndex, which RestoreColumnSetting
                // reads back.
                string file = Prop.AppRootPath + "UserSetting.ini";
                Util.WriteString("StrategyMonitor", "ColumnIndex", string.Join(",", columnIndex), file, "utf-8");
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        public void Dispose()
        {
            try
            {
                // Unhooks everything the control hooked up: framework messages, the view model's
                // service events and, if a channel was ever set, the event platform. A failure in
                // one step skips the steps after it and is only logged.
                Func.UnRegisterAllMessage(this);
                viewModel.UnSetServiceEvents();
                if (eventPlatform != null)
                {
                    eventPlatform.Unsubscribe(OnEventPlatformMessage);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        #region IWidget Member

        public void SetMdiWindow(Puzzle.Predefine.Interfaces.IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;
        }

        #endregion

        #region IChannleObject Member

        public Guid GetChannelId()
        {
            // Returns Guid.Empty until SetChannelId has run.
            return this.channel;
        }

        public void SetChannelId(Guid channel)
        {
            try
            {
                // Unsubscribing from the old platform first keeps OnEventPlatformMessage from
                // being hooked to two channels at once.
                if (this.eventPlatform != null)
                {
                    this.eventPlatform.Unsubscribe(this.OnEventPlatformMessage);
                }

                // The channel is stored before the lookup, so a failed fetch leaves the new id set
                // but the control subscribed to no platform.
                this.channel = channel;
                // The platform is looked up by the channel's string form.
                this.eventPlatform = this.eventPlatformFactory.FetchEventPlatform(this.channel.ToString());
                this.eventPlatform.Subscribe(this.OnEventPlatformMessage);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        #endregion

        #region IAddNewTabWidget Members

        /// <summary>
        /// Nothing is taken from the new-tab parameters; both arguments are ignored.
        /// </summary>
        public void SetNewTabParameter(Puzzle.Predefine.Interfaces.IMdiWindow mdiWindow, object parameter)
        {

        }

        #endregion

        #region IMasterWidget Members

        string IMasterWidget.GetSettingString()
        {
            // No layout goes through the master widget: an empty string comes out, and
            // SetSettingString ignores whatever it receives.
            return "";
        }

        void IMasterWidget.SetSettingString(string setting)
        {

        }
        #endregion

        /// <summary>
        /// Messages from the channel's event platform arrive here and are ignored.
        /// </summary>
        private void OnEventPlatformMessage(object obj)
        {

        }

        /// <summary>
        /// Chooses what LoadStrategy does with a guid. Add appends missing rows, Insert places them
        /// next to rows of the same order, Delete drops rows not listed in list_guid, IsHas
        /// re-shows rows already built for the guid, and New parses the entry without adding any
        /// row.
        /// </summary>
        public enum LoadAction
        {
            Add,
            Insert,
            Delete,
            New,
            IsHas
        }

        // Load the data of strategy
        // When guid is null, clear the data
        // LoadAction is the way of load data 
        // Add is load the new item from the collection
        // Insert is insert the new item to the collection
        // The data of action type is IsHas is check if the data is exist or not.
        public void LoadStrategy(string guid, LoadAction action)
        {
            try
            {
                // A null guid clears every row and lifts the loading overlay. Wait blocks the
                // calling thread until the dispatcher has run the work, and both callers start
                // this on a worker thread.
                if (guid == null)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                    {
                        viewModel.symbolItems.Clear();
                        commonLogs.Debug(this, "[viewModel.symbolItems][Clear][334]");
                        border_loading.Visibility = Visibility.Collapsed;
                        dataGrid.IsEnabled = true;
                        dataGrid.Opacity = 1.0;
                    })).Wait();
                    return;
                }

                // Delete does not use the guid's content: every row whose "strategyGuid_orderGuid"
                // is missing from list_guid is removed. Callers therefore update list_guid through
                // SelectItem before starting this.
                if (action == LoadAction.Delete)
                {
                    // From a worker thread the removal runs on the dispatcher and the thread
                    // waits, so the load ends only after the rows are gone.
                    if (!this.Dispatcher.CheckAccess())
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            // ToList takes a snapshot because RemoveItem changes symbolItems
                            // during the walk. RemoveFromWorkingOrFilled then collapses and
                            // unchecks the row's entry if it is still shown.
                            foreach (var symbolItem in viewModel.symbolItems.Cast<SymbolItem>().ToList())
                            {
                                if (!list_guid.Contains(symbolItem.StrategyGuid + "_" + symbolItem.OrderGuid))
                                {
                                    RemoveItem(symbolItem);
                                    commonLogs.Debug(this, $"[RemoveFromWorkingOrFilled]");
                                    RemoveFromWorkingOrFilled(symbolItem.StrategyGuid, symbolItem.OrderGuid);
                                }
                            }
                        })).Wait();
                    }
                    else
                    {
                        foreach (var symbolItem in viewModel.symbolItems.Cast<SymbolItem>().ToList())
                        {
                            if (!list_guid.Contains(symbolItem.StrategyGuid + "_" + symbolItem.OrderGuid))
                            {
                                RemoveItem(symbolItem);
                                commonLogs.Debug(this, $"[RemoveFromWorkingOrFilled]");
                                RemoveFromWorkingOrFilled(symbolItem.StrategyGuid, symbolItem.OrderGuid);
                            }
                        }
                    }
                    return;
                }
                // IsHas reads no file. It takes the rows kept in dict_guid_symbol_acck_item whose
                // key starts with the guid and lets HasItem put each back into symbolItems on the
                // UI thread, one synchronous call per row.
                if (action == LoadAction.IsHas)
                {
                    // The guid must have the form "strategyGuid_orderGuid"; without an underscore
                    // the index throws, and the catch at the end only logs it.
                    string strategyguid = guid.Split('_')[0];
                    string orderguid = guid.Split('_')[1];

                    SymbolItem _symbolItem = null;
                    foreach (var key in viewModel.dict_guid_symbol_acck_item.Keys.ToList())
                    {
                        if (key.StartsWith(strategyguid + "_" + orderguid))
                        {
                            viewModel.dict_guid_symbol_acck_item.TryGetValue(key, out _symbolItem);
                            this.Dispatcher.Invoke(new Action(() => HasItem(_symbolItem)));
                        }
                    }
                    return;
                }

                // Same split for Add, Insert and New; an empty strategy part ends the load with no
                // rows.
                string strategy = guid.Split('_')[0];
                string order = guid.Split('_')[1];

                if (string.IsNullOrEmpty(strategy))
                {
                    return;
                }

                int length = 0;
                foreach (var item in Util.ReadKeyValuePairs(strategy + "_" + order, Common.file_history))
                {
                    if (item.StartsWith("OrderSetting_"))
                    {
                        length++;
                    }
                }
                // Both start as the section's SendTime. sendtime can be replaced by a per-order
                // SendTime from JSON below, while OriTime keeps the section value for every row of
                // the entry.
                string sendtime = Util.ReadString(guid, "SendTime", "", Common.file_history, "utf-8", 1024);
                string OriTime = Util.ReadString(guid, "SendTime", "", Common.file_history, "utf-8", 1024);
                List<string> item_Key = new List<string>();
                // Keys named "OrderSetting_<symbol>,<account>" become one row each, in file order,
                // and that order also gives each row its Index.
                var keyItem = Util.ReadKeys(guid, Common.file_history);
                if (keyItem != null)
                {
                    foreach (var item in keyItem)
                    {
                        if (item.StartsWith("OrderSetting_"))
                        {
                            item_Key.Add(item);
                        }
                    }
                }
                bool bIsSpread = false;

                // The strategy is looked up in the strategy file first. If it has no Name there,
                // all five settings come from the spread file and the rows are marked as spread.
                string strategyname = Util.ReadString(strategy, "Name", "", Common.file, "utf-8", 1024);
                string pricetype = Util.ReadString(strategy, "PriceType", "", Common.file, "utf-8", 1024);
                string sliced = Util.ReadString(strategy, "Sliced", "", Common.file, "utf-8", 1024);
                string setQty = Util.ReadString(strategy, "SetQty", "", Common.file, "utf-8", 1024);
                string chaseTick = Util.ReadString(strategy, "ChaseTick", "", Common.file, "utf-8", 1024);

                if (string.IsNullOrEmpty(strategyname))
                {
                    strategyname = Util.ReadString(strategy, "Name", "", Common.file_spread, "utf-8", 1024);
                    pricetype = Util.ReadString(strategy, "PriceType", "", Common.file_spread, "utf-8", 1024);
                    sliced = Util.ReadString(strategy, "Sliced", "", Common.file_spread, "utf-8", 1024);
                    setQty = Util.ReadString(strategy, "SetQty", "", Common.file_spread, "utf-8", 1024);
                    chaseTick = Util.ReadString(strategy, "ChaseTick", "", Common.file_spread, "utf-8", 1024);

                    bIsSpread = true;
                }

                // A strategy found in neither file yields no rows.
                if (string.IsNullOrEmpty(strategyname))
                {
                    return;
                }

                // The color must already be assigned; LoadHistoryList does so when it adds the
                // entry. A missing key throws, the catch logs it, and no rows load.
                string colorStrategy = Common.dict_strategy_color[strategy];
                int strategyType = 0;
                // TryParse leaves 0 when PriceType is missing or not a number, so such a strategy
                // falls back to price type 0.
                int.TryParse(pricetype, out strategyType);
                int _setQty = 1;
                // Missing or non-numeric SetQty and ChaseTick both fall back to 1; for example
                // SetQty "abc" gives a multiplier of 1.
                if (!int.TryParse(setQty, out _setQty))
                {
                    _setQty = 1;
                }
                int _chaseTick = 1;
                if (!int.TryParse(chaseTick, out _chaseTick))
                {
                    _chaseTick = 1;
                }
                // One value on the view model, overwritten by every strategy loaded, so the
                // strategy loaded last decides it.
                viewModel.ChaseTick = _chaseTick;
                // Only the exact text "1" marks the strategy as sliced; "true" or " 1" do not.
                bool isSliced = (sliced == "1") ? true : false;

                for (int i = 0; i < item_Key.Count; i++)
                {
                    var key = item_Key[i];
                    // For key "OrderSetting_ABC,ACC1" the symbol part is "ABC" and accInfo is
                    // "ACC1". A key without a comma throws here and ends the load for the
                    // remaining keys.
                    string key_old = key.Split(',')[0].Replace("OrderSetting_", "");
                    var accInfo = key.Split(',')[1];

                    // An empty setting is skipped without a row, but later rows still count it in
                    // Index, since Index comes from item_Key.
                    string orderJson = Util.ReadString(guid, key, "", Common.file_history, "utf-8", 1024);
                    if (string.IsNullOrEmpty(orderJson))
                    {
                        continue;
                    }
                    // -1 marks a value the setting did not give; only type gets a fallback, to the
                    // strategy's PriceType, further down.
                    int positioneffect = -1;
                    int tif = -1;
                    int type = -1;
                    string qty = "";
                    SymbolItem item;

                    // Side defaults to 1 when the setting gives none; the price switch below
                    // treats 1 and 2 as the two sides.
                    int side = 1;
                    // An order setting is either a JSON object or a legacy comma list. In the
                    // legacy list, field 1 is open/close, field 2 is time in force and field 4 is
                    // side. Only text starting with '{' is parsed as JSON.
                    if (orderJson.TrimStart().StartsWith("{") && JsonConvert.DeserializeObject(orderJson) is JObject jObj)
                    {
                        // HIT and JOIN map to 0 and 1, the same numbers the price switch below
                        // reads; any other or missing OrderType leaves -1.
                        switch (jObj["OrderType"]?.ToString())
                        {
                            case "HIT":
                                type = 0;
                                break;
                            case "JOIN":
                                type = 1;
                                break;
                            case "MARKET":
                                type = (int)ProtoOAOrderType.Market;
                                break;
                            case "MID":
                                type = (int)ProtoOAOrderType.MID;
                                break;
                        }
                        // Names map to enum values or to the fixed codes 401, 11 and 10; an
                        // unknown or missing name leaves -1.
                        switch (jObj["OpenClose"]?.ToString())
                        {
                            case "Auto":
                                positioneffect = (int)ProtoOAPositionEffect.Auto;
                                break;
                            case "AutoSellOpen":
                                positioneffect = 401;
                                break;
                            case "Open":
                                positioneffect = (int)ProtoOAPositionEffect.Open;
                                break;
                            case "Close":
                                positioneffect = (int)ProtoOAPositionEffect.Close;
                                break;
                            case "CoveredFlag_Close":
                                positioneffect = 11;
                                break;
                            case "CoveredFlag_Open":
                                positioneffect = 10;
                                break;
                        }
                        // ROD maps to GoodTillDate; an unknown or missing name leaves -1.
                        switch (jObj["TimeInForce"]?.ToString())
                        {
                            case "ROD":
                                tif = (int)ProtoOATimeInForce.GoodTillDate;
                                break;
                            case "IOC":
                                tif = (int)ProtoOATimeInForce.ImmediateOrCancel;
                                break;
                            case "FOK":
                                tif = (int)ProtoOATimeInForce.FillOrKill;
                                break;
                        }
                        // sendtime lives outside the loop, so a per-order SendTime applies to this
                        // row and to later rows of the same load whose settings give none.
                        if (jObj["SendTime"] != null)
                        {
                            sendtime = jObj["SendTime"].ToString();
                        }
                        if (jObj["Side"] != null)
                        {
                            // int.Parse throws on a non-numeric Side, which ends the load at this
                            // key.
                            side = int.Parse(jObj["Side"].ToString());
                        }
                        if (jObj["OrderQty"] != null)
                        {
                            // Only the JSON form carries a quantity; in the legacy form qty stays
                            // empty.
                            qty = jObj["OrderQty"].ToString();
                        }
                    }
                    else
                    {
                        // Fields 0 and 3 of the legacy list are not read.
                        string[] o_key = orderJson.Split(',');
                        // A numeric field is used as is. Otherwise TryParse has already set
                        // positioneffect to 0, so a name not listed below leaves 0 rather than -1.
                        // For example "x,Open,IOC,y,2" gives Open, IOC and side 2.
                        if (o_key.Length > 1 && !int.TryParse(o_key[1], out positioneffect))
                        {
                            switch (o_key[1])
                            {
                                case "Auto":
                                    positioneffect = (int)ProtoOAPositionEffect.Auto;
                                    break;
                                case "Open":
                                    positioneffect = (int)ProtoOAPositionEffect.Open;
                                    break;
                                case "Close":
                                    positioneffect = (int)ProtoOAPositionEffect.Close;
                                    break;
                                case "AutoSellOpen":
                                    positioneffect = 401;
                                    break;
                            }
                        }
                        // Same rule for time in force: numbers pass through, and an unknown name
                        // leaves 0.
                        if (o_key.Length > 2 && !int.TryParse(o_key[2], out tif))
                        {
                            switch (o_key[2])
                            {
                                case "ROD":
                                    tif = (int)ProtoOATimeInForce.GoodTillDate;
                                    break;
                                case "IOC":
                                    tif = (int)ProtoOATimeInForce.ImmediateOrCancel;
                                    break;
                                case "FOK":
                                    tif = (int)ProtoOATimeInForce.FillOrKill;
                                    break;
                            }
                        }
                        // Side is set only when the list has at least five fields; int.Parse
                        // throws on a non-numeric value and ends the load.
                        if (o_key.Length > 4)
                        {
                            side = int.Parse(o_key[4]);
                        }
                    }

                    // Only an order type absent from the setting falls back to the strategy's
                    // PriceType.
                    if (type == -1)
                    {
                        type = strategyType;
                    }
                    int qty_num = 1;
                    // TryParse writes 0 on failure, so an empty or non-numeric qty gives 0 rather
                    // than 1. OrderQty "3" with SetQty 2 gives 6.
                    int.TryParse(qty, out qty_num);
                    qty_num = qty_num * _setQty;
                    bool add_flag = false;
                    // Set for the last key only, so the strategy report is requested once per
                    // load, after every row has been built.
                    if (i == item_Key.Count - 1)
                    {
                        add_flag = true;
                    }
                    item = new SymbolItem(this, strategy, order, key_old, qty_num, type, isSliced, strategyname, sendtime, side, positioneffect, tif, bIsSpread, OriTime, accInfo);
                    item.ColorStrategy = colorStrategy;
                    // Position of this key in item_Key, equal to i when keys are distinct; the
                    // grid sorts on it descending within one send time.
                    item.Index = item_Key.IndexOf("OrderSetting_" + key_old + "," + accInfo);
                    // The dictionary is keyed "strategyGuid_orderGuid,symbol,account" with the
                    // symbol passed through ConvertFromHOT; loading the same key again replaces
                    // the stored row.
                    string symbol = Common.ConvertFromHOT(key_old);
                    viewModel.dict_guid_symbol_acck_item[strategy + "_" + order + "," + symbol + "," + accInfo] = item;
                    // Quotes already cached under the raw symbol seed the new row; a symbol with
                    // no cached quote leaves the row's own value.
                    if (viewModel.dict_symbol_tradingPrice.ContainsKey(key_old))
                    {
                        item.TradingPrice = viewModel.dict_symbol_tradingPrice[key_old];
                    }
                    if (viewModel.dict_symbol_bid.ContainsKey(key_old))
                    {
                        item.Bid = viewModel.dict_symbol_bid[key_old];
                    }
                    if (viewModel.dict_symbol_ask.ContainsKey(key_old))
                    {
                        item.Ask = viewModel.dict_symbol_ask[key_old];
                    }
                    if (viewModel.dict_symbol_mid.ContainsKey(key_old))
                    {
                        item.MID = viewModel.dict_symbol_mid[key_old];
                    }
                    // The price follows PriceType: 0 takes Ask for side 1 and Bid for side 2, 1
                    // the reverse, 2 to 4 the trading price, and 5 the MID. Other price types or
                    // sides leave Price unchanged.
                    switch (item.PriceType)
                    {
                        case 0:
                            if (item.Side == 1)
                            {
                                item.Price = item.Ask;
                            }
                            else if (item.Side == 2)
                            {
                                item.Price = item.Bid;
                            }
                            break;
                        case 1:
                            if (item.Side == 1)
                            {
                                item.Price = item.Bid;
                            }
                            else if (item.Side == 2)
                            {
                                item.Price = item.Ask;
                            }
                            break;
                        case 2:
                            item.Price = item.TradingPrice;
                            break;
                        case 3:
                            item.Price = item.TradingPrice;
                            break;
                        case 4:
                            item.Price = item.TradingPrice;
                            break;
                        case 5:
                            item.Price = item.MID;
                            break;
                    }
                    // A row matching on symbol, broker, account, original send time, order and
                    // strategy is not added again, so reloading an entry does not duplicate its
                    // rows.
                    if (this.viewModel.symbolItems.IndexOf(this.viewModel.symbolItems.FirstOrDefault(x => x.Symbol == item.Symbol && x.Order_BrokerID == item.Order_BrokerID && x.Order_Account == item.Order_Account && x.OriSendOrderTime == item.OriSendOrderTime && x.OrderGuid == item.OrderGuid && x.StrategyGuid == item.StrategyGuid)) < 0)
                    {
                        // On the UI thread the row is added directly. Otherwise the call waits
                        // for the dispatcher, so rows stay in key order.
                        if (this.Dispatcher.CheckAccess())
                        {
                            // New and the other actions fall through both branches, so they add no
                            // row here.
                            if (action == LoadAction.Add)
                            {
                                AddItem(item);
                            }
                            else if (action == LoadAction.Insert)
                            {
                                InsertItem(item);
                            }
                        }
                        else
                        {
                            // Waiting for each row keeps the rows of one load in key order, and
                            // the next row is built only after this one is in the collection. An
                            // exception inside is logged without stopping the load.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                            {
                                try
                                {
                                    if (action == LoadAction.Add)
                                    {
                                        AddItem(item);
                                    }
                                    else if (action == LoadAction.Insert)
                                    {
                                        InsertItem(item);
                                    }
                                }
                                catch (Exception e)
                                {
                                    commonLogs.Error(this, e);
                                }
                            })).Wait();
                        }
                    }
                    // Report key is "strategyGuid_orderGuid,symbol,broker-account"; a report
                    // already received under it is applied to the new row at once.
                    string reportKey = strategy + "_" + order + "," + item.Symbol + "," + item.Order_BrokerID + "-" + item.Order_Account;
                    if (viewModel.dict_guid_report.TryGetValue(reportKey, out StrategyReport report))
                    {
                        viewModel.UpdateReportData(report, item);
                    }
                    // Quotes are subscribed once per raw symbol; list_sub_symbol prevents a second
                    // subscription.
                    if (!viewModel.list_sub_symbol.Contains(key_old))
                    {
                        viewModel.SubSymbol(key_old);
                    }
                    if (add_flag)
                    {
                        // Entries with an empty order part skip the query; the view model's hash
                        // code is passed as the query's identifier.
                        if (!string.IsNullOrEmpty(order))
                        {
                            viewModel.TradeAPI.QueryStrategyReport(strategy, order, viewModel.GetHashCode().ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the load; rows added before it stay in the grid.
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        #region IMasterOpenWidget Members

        void IMasterOpenWidget.SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {

        }

        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Retried every time Loaded fires while no channel is set, even after the one-time
                // work below has run.
                if (this.channel == Guid.Empty)
                {
                    this.SetChannelId(this.TryGetChannel());
                }

                if (isLoaded)
                    return;

                isLoaded = true;

                // true makes each entry added now the SelectedItem, so the last one added ends up
                // selected; SelectionChanged is unhooked meanwhile, so no entry is toggled.
                LoadHistoryList(true);

                viewModel.OnAccountUpdate();

                // Restore the column setting for DataGrid
                dataGrid.ColumnDisplayIndexChanged -= DataGrid_ColumnDisplayIndexChanged;
                // Each DisplayIndex set below would otherwise raise the save handler and store a
                // half-restored order.
                RestoreColumnSetting();
                dataGrid.ColumnDisplayIndexChanged += DataGrid_ColumnDisplayIndexChanged;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        // Restore the column setting from "UserSetting.ini".
        private void RestoreColumnSetting()
        {
            try
            {
                string file = Prop.AppRootPath + "UserSetting.ini";
                // An empty setting, as on a first run, leaves the column order from XAML.
                var setting = Util.ReadString("StrategyMonitor", "ColumnIndex", "", file, "utf-8", 1024);
                string columnIndex = setting.ToString();
                if (columnIndex != "")
                {
                    // The stored list is inverted so that index[displayPosition] holds the column.
                    // For "1,2,0" this gives index {2,0,1}: column 2 is shown first, then column
                    // 0, then column 1. A value that does not parse or exceeds the list length
                    // throws, and columns already set keep their new place.
                    var list = columnIndex.Split(',');
                    int[] index = new int[list.Length];
                    for (int i = 0; i < list.Length; i++)
                    {
                        index[int.Parse(list[i])] = i;
                    }
                    for (int i = 0; i < index.Length; i++)
                    {
                        // Stored entries for columns that no longer exist are skipped.
                        if (dataGrid.Columns.Count > index[i])
                        {
                            dataGrid.Columns[index[i]].DisplayIndex = i;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        public void LoadHistoryList(bool fromLoaded)
        {
            try
            {
                // Only the first call covers the grid with the loading overlay and locks the mode
                // buttons; the callback queued at the end undoes both.
                if (m_bIsFirstLoaded)
                {
                    EnableButton(false);
                    border_loading.Visibility = Visibility.Visible;
                    dataGrid.IsEnabled = false;
                    dataGrid.Opacity = 0.8;
                }

                // SelectionChanged is unhooked while entries are added and selected, since
                // listBox_SelectionChanged would toggle and reload any entry selected here; it is
                // hooked again after the scan.
                listBox.SelectionChanged -= listBox_SelectionChanged;
                // 加载hitorytrade
                if (File.Exists(Common.file_history))
                {
                    // Every section is one entry keyed "strategyGuid_orderGuid"; a missing history
                    // file adds nothing.
                    string[] sections = Util.ReadSections(Common.file_history);
                    if (sections != null)
                    {
                        foreach (var guid in sections)
                        {
                            // A section name without an underscore throws here and ends the scan
                            // for the remaining sections.
                            string strategyguid = guid.Split('_')[0];
                            string orderguid = guid.Split('_')[1];
                            // Both strategy files are read again for every section, and an entry
                            // is listed only while its strategy still exists in one of them.
                            string[] strategySections = Util.ReadSections(Common.file);
                            string[] spreadSections = Util.ReadSections(Common.file_spread);
                            if ((strategySections != null && strategySections.Contains(strategyguid)) || (spreadSections != null && spreadSections.Contains(strategyguid)))
                            {
                                string name = Util.ReadString(guid, "Name", "", Common.file_history, "utf-8", 1024);
                                string sendtime = Util.ReadString(guid, "SendTime", "", Common.file_history, "utf-8", 1024);
                                // An entry needs both Name and SendTime. SendTime is shown as
                                // yyyy/MM/dd HH:mm:ss, and one that does not parse throws and
                                // stops the scan.
                                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(sendtime))
                                {
                                    DateTime time = DateTime.Parse(sendtime);
                                    sendtime = time.ToString("yyyy/MM/dd HH:mm:ss");
                                    bool isHas = false;
                                    // An entry counts as present when some list box entry has the
                                    // same strategy and order guids.
                                    foreach (HistoryReportItem item in listBox.Items)
                                    {
                                        if (item.viewModel.StrategyGuid == strategyguid && item.viewModel.OrderGuid == orderguid)
                                        {
                                            isHas = true;
                                            break;
                                        }
                                    }
                                    if (!isHas)
                                    {
                                        if (!Common.dict_strategy_color.ContainsKey(strategyguid))
                                        {
                                            // Colors are given out in order of first appearance,
                                            // wrapping around past the end of list_color. For
                                            // example, with 5 colors the 7th strategy gets index 6
                                            // % 5 = 1.
                                            int index = Common.dict_strategy_color.Keys.Count;
                                            if (Common.list_color.Count < index + 1)
                                            {
                                                index = index % Common.list_color.Count;
                                            }
                                            if (index < 0)
                                            {
                                                index = 0;
                                            }
                                            Common.dict_strategy_color[strategyguid] = Common.list_color[index];
                                        }

                                        HistoryReportItem item = new HistoryReportItem(strategyguid, orderguid, sendtime, name);

                                        if (!listBox.Items.Contains(item))
                                        {
                                            item.parent = this;
                                            // Inserting at 0 puts each newly found section above
                                            // the ones read before it.
                                            listBox.Items.Insert(0, item);
                                            m_dicReportItem[strategyguid + "_" + orderguid] = item;
                                        }

                                        if (fromLoaded)
                                        {
                                            // With SelectionChanged unhooked, this only moves the
                                            // selection and does not toggle the entry.
                                            listBox.SelectedItem = item;
                                        }
                                        if (viewModel.radioButtonTypeEnum == RadioButtonTypeEnum.Working)
                                        {
                                            // In Working mode an entry is filled only when every
                                            // TC. key's value has "102" as its fourth comma field;
                                            // an entry with no TC. keys counts as filled. For
                                            // "TC.1=a,b,c,102" the field is "102". A value with
                                            // fewer than four fields throws and stops the scan.
                                            string[] keys = Util.ReadKeyValuePairs(guid, Common.file_history);
                                            bool isFilled = true;
                                            foreach (var key in keys)
                                            {
                                                if (key.StartsWith("TC."))
                                                {
                                                    if (!key.Split('=')[1].Split(',')[3].Equals("102"))
                                                    {
                                                        isFilled = false;
                                                        break;
                                                    }
                                                }
                                            }
                                            // Cached per entry, so RadioButton_Changed can decide
                                            // visibility without reading the file again.
                                            viewModel.m_dicIsFilled[guid] = isFilled;
                                            // Unfilled entries are shown, checked and loaded;
                                            // filled ones are hidden and unchecked and load no
                                            // rows.
                                            if (!isFilled)
                                            {
                                                if (!list_guid.Contains(guid))
                                                {
                                                    list_guid.Add(guid);
                                                }
                                                // IsVisible on the entry's view model is separate
                                                // from the entry's own Visibility: this path sets
                                                // IsVisible, while the mode and filter code sets
                                                // Visibility.
                                                item.viewModel.IsVisible = Visibility.Visible;
                                                item.viewModel.IsSelected = true;
                                                // Each entry loads on its own thread with Insert,
                                                // which marshals every row to the UI thread, so this
                                                // scan does not wait for the parsing.
                                                new Thread(() =>
                                                {
                                                    LoadStrategy(guid, LoadAction.Insert);
                                                }).Start();
                                            }
                                            else
                                            {
                                                item.viewModel.IsVisible = Visibility.Collapsed;
                                                item.viewModel.IsSelected = false;
                                            }
                                        }
                                        else
                                        {
                                            // In Filled and All modes every new entry is shown,
                                            // checked and loaded, whatever its state.
                                            if (!list_guid.Contains(guid))
                                            {
                                                list_guid.Add(guid);
                                            }
                                            item.viewModel.IsVisible = Visibility.Visible;
                                            item.viewModel.IsSelected = true;
                                            new Thread(() =>
                                            {
                                                LoadStrategy(guid, LoadAction.Insert);
                                            }).Start();
                                        }
                                    }
                                    else
                                    {
                                        // An entry already listed is reloaded only when the file
                                        // has exactly one more OrderSetting key than there are
                                        // rows kept for it, which picks up one order setting added
                                        // since the last load. With 3 keys and 2 kept rows it
                                        // reloads; with 3 and 3, or 4 and 2, it does not.
                                        int item_num = 0;
                                        int key_num = 0;
                                        foreach (var key in viewModel.dict_guid_symbol_acck_item.Keys)
                                        {
                                            if (key.StartsWith(strategyguid + "_" + orderguid))
                                            {
                                                item_num++;
                                            }
                                        }
                                        foreach (var item in Util.ReadKeyValuePairs(strategyguid + "_" + orderguid, Common.file_history))
                                        {
                                            if (item.StartsWith("OrderSetting_"))
                                            {
                                                key_num++;
                                            }
                                        }
                                        if (item_num == key_num - 1)
                                        {
                                            isHas = false;
                                        }
                                        if (!isHas)
                                        {
                                            // The entry was registered in m_dicReportItem when
                                            // this method first inserted it; an unregistered one
                                            // throws here and stops the scan.
                                            HistoryReportItem _item = m_dicReportItem[strategyguid + "_" + orderguid];
                                            if (!list_guid.Contains(guid))
                                            {
                                                list_guid.Add(guid);
                                            }
                                            _item.viewModel.IsSelected = true;
                                            new Thread(() =>
                                            {
                                                LoadStrategy(guid, LoadAction.Insert);
                                            }).Start();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Hooked again only after the scan, so user clicks from now on toggle entries.
                listBox.SelectionChanged += listBox_SelectionChanged;
                if (m_bIsFirstLoaded)
                {
                    // The callback runs when the dispatcher reaches ContextIdle. It binds
                    // ItemsSource if unset, lifts the overlay, re-enables the mode buttons and
                    // ends the first-load state; rows from the background loads may still arrive
                    // after it.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        EnableButton(true);
                        m_bIsFirstLoaded = false;
                        if (dataGrid.ItemsSource == null)
                        {
                            dataGrid.ItemsSource = viewModel.symbolItems;
                        }
                        border_loading.Visibility = Visibility.Collapsed;
                        dataGrid.IsEnabled = true;
                        dataGrid.Opacity = 1.0;
                    }));
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("{0}", e), true);
            }
        }
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each row's button carries its SymbolItem in Tag. A click acts on that row alone,
                // wrapped in a one-item list for the view model's list-based call, and a button
                // without a SymbolItem tag does nothing.
                Button btn = sender as Button;
                if (btn != null)
                {
                    SymbolItem item = btn.Tag as SymbolItem;
                    if (item != null)
                    {
                        List<SymbolItem> list = new List<SymbolItem>();
                        list.Add(item);
                        viewModel.CancelOrder(list);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        private void btn_resend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same pattern as cancel; SendOrder receives the single row with true as its
                // second argument.
                Button btn = sender as Button;
                if (btn != null)
                {

                    SymbolItem item = btn.Tag as SymbolItem;
                    if (item != null)
                    {
                        List<SymbolItem> list = new List<SymbolItem>();
                        list.Add(item);
                        viewModel.SendOrder(list, true);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        private void btn_chase_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Chases only the clicked row, through the same one-item list.
                Button btn = sender as Button;
                if (btn != null)
                {
                    SymbolItem item = btn.Tag as SymbolItem;
                    if (item != null)
                    {
                        List<SymbolItem> list = new List<SymbolItem>();
                        list.Add(item);
                        viewModel.ChaseOrder(list);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        private void checkBox_selected_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The order buttons are enabled when some selected row can be resent, and
                // select-all is set only when every row, enabled or not, is selected.
                if (sender is CheckBox && (sender as CheckBox).IsChecked == true)
                {
                    // 检查是否有可重发的项被选中
                    bool hasSelectedItems = false;
                    foreach (SymbolItem item in viewModel.symbolItems)
                    {
                        if (item.Selected && item.EnableResend)
                        {
                            hasSelectedItems = true;
                            break;
                        }
                    }
                    viewModel.EnableButton = hasSelectedItems;

                    // 更新Select All状态
                    bool allSelected = true;
                    foreach (SymbolItem item in viewModel.symbolItems)
                    {
                        if (!item.Selected)
                        {
                            allSelected = false;
                            break;
                        }
                    }
                    viewModel.SelectAll = allSelected;
                }
                else
                {
                    // 取消选中时的处理
                    bool hasSelectedItems = false;
                    // Unchecking a row always clears select-all, then recomputes the buttons from
                    // the rows still selected.
                    foreach (SymbolItem item in viewModel.symbolItems)
                    {
                        if (item.Selected && item.EnableResend)
                        {
                            hasSelectedItems = true;
                            break;
                        }
                    }
                    viewModel.EnableButton = hasSelectedItems;
                    viewModel.SelectAll = false;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void checkBox_selectAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The branch follows viewModel.SelectAll as it stands when the handler runs.
                // Selecting all skips rows whose Enable is false, while clearing reaches every row
                // and disables the buttons at once.
                if (viewModel.SelectAll)
                {
                    // 全选操作
                    foreach (SymbolItem item in viewModel.symbolItems.Where(x => x.Enable))
                    {
                        item.Selected = true;
                    }

                    // 一次性计算按钮状态
                    bool hasSelectedItems = false;
                    foreach (SymbolItem item in viewModel.symbolItems)
                    {
                        if (item.Selected && item.EnableResend)
                        {
                            hasSelectedItems = true;
                            break;
                        }
                    }
                    viewModel.EnableButton = hasSelectedItems;
                }
                else
                {
                    // 取消全选操作
                    foreach (SymbolItem item in viewModel.symbolItems)
                    {
                        item.Selected = false;
                    }
                    viewModel.EnableButton = false;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void btn_order_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //取得选取的策略列表
                foreach (SymbolItem item in viewModel.symbolItems)
                {
                    // One selected row without time-in-force choices, or without a chosen one,
                    // stops the whole send with a message asking for login and an order account;
                    // no order goes out for any row.
                    if (item.Selected)
                    {
                        if (item.ListTimeInForce.Count == 0 || item.TimeInForceIndex < 0)
                        {
                            // 從已登入的帳號中選擇交易帳號
                            DialogWindow win = new DialogWindow(false);
                            // The dialog is modal and owned by the window that holds this control.
                            win.Owner = Window.GetWindow(this);
                            win.txtBlock1.Text = Func.GetResource("StrategyMonitor.NoAccount", "请登录并设定下单帐号").ToString();
                            win.btn_no.Visibility = Visibility.Collapsed;
                            win.ShowDialog();
                            return;
                        }
                    }
                }
                Button btn = sender as Button;
                if (btn != null)
                {
                    // The button's Tag text is passed to SendChaseCancleOrder; a null Tag throws
                    // and is only logged.
                    viewModel.SendChaseCancleOrder(btn.Tag.ToString());
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        public string GetOrderGuid()
        {
            // Joins this control's hash code with the time of day to the millisecond: hash 12345
            // at 14:03:07.250 gives "12345140307250". Two calls in the same millisecond, or at the
            // same time on another day, give the same text. Each call also disables the order
            // buttons.
            string orderGuid = this.GetHashCode().ToString() + DateTime.Now.ToString("HHmmssfff");
            viewModel.EnableButton = false;
            return orderGuid;
        }

        // Toggle the selected strategy in the history list
        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Setting SelectedItem to null at the end raises this event again; this return
                // absorbs that second call.
                if (listBox.SelectedItem == null)
                {
                    return;
                }
                HistoryReportItem item = listBox.SelectedItem as HistoryReportItem;
                // A click toggles the entry's check rather than selecting it; clearing the
                // selection afterwards lets the same entry be clicked again.
                item.viewModel.IsSelected = !item.viewModel.IsSelected;

                // Must unsubscribe the symbols-in-subscription firstly!
                viewModel.UnSubSymbols(); // 这里千万不能用异步的方法

                // list_guid must change before the load starts, since a Delete load decides which
                // rows to drop by reading it.
                SelectItem(item);

                string strategyguid = item.viewModel.StrategyGuid;
                string orderguid = item.viewModel.OrderGuid;
                string selectedGuid = strategyguid + "_" + orderguid;
                // Checked entries load with Add; unchecked ones run Delete, which removes the rows
                // of every entry no longer in list_guid.
                if (item.viewModel.IsSelected)
                {
                    new Thread(() =>
                    {
                        LoadStrategy(selectedGuid, LoadAction.Add);
                    }).Start();
                }
                else
                {
                    new Thread(() =>
                    {
                        LoadStrategy(selectedGuid, LoadAction.Delete);
                    }).Start();
                }
                listBox.SelectedItem = null;

                viewModel.StartGreeksTimer(500);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        public void SelectItem(HistoryReportItem item)
        {
            try
            {
                string strategyguid = item.viewModel.StrategyGuid;
                string orderguid = item.viewModel.OrderGuid;
                string selectedGuid = strategyguid + "_" + orderguid;

                // An entry whose strategy is gone from both strategy files is removed from the
                // list box instead, and list_guid is left alone for it.
                string[] strategySections = Util.ReadSections(Common.file);
                string[] spreadSections = Util.ReadSections(Common.file_spread);
                List<string> list_strategy = new List<string>();
                if (strategySections != null)
                {
                    list_strategy.AddRange(strategySections);
                }
                if (spreadSections != null)
                {
                    list_strategy.AddRange(spreadSections);
                }
                if (list_strategy.Contains(strategyguid))
                {
                    // list_guid follows IsSelected: checked adds the key once, unchecked removes
                    // it.
                    if (item.viewModel.IsSelected)
                    {
                        if (!list_guid.Contains(selectedGuid))
                        {
                            list_guid.Add(selectedGuid);
                        }
                    }
                    else
                    {
                        if (list_guid.Contains(selectedGuid))
                        {
                            list_guid.Remove(selectedGuid);
                        }
                    }
                }
                else
                {
                    listBox.Items.Remove(item);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        // Receive the update message
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Group holds the registered message name; a null Group throws and is logged, and
                // any other group is ignored.
                if (Group.ToString() == "StrategySetting.UpdateAccount")
                {
                    foreach (SymbolItem item in viewModel.symbolItems)
                    {
                        // Each row refreshes its own account choices.
                        item.UpdateAccount();
                    }
                }
                else if (Group.ToString() == "StrategyManager.UpdateHistory")
                {
                    // false keeps the current list box selection; only new entries and entries
                    // with one added setting are loaded.
                    LoadHistoryList(false);
                }
                else if (Group.ToString() == "StrategyManager.ReloadOrderSetting")
                {
                    // MsgData must be a Tuple of strategy guid and order guid; anything else
                    // leaves tuple null, the next line throws, and the catch only logs it.
                    var tuple = MsgData as Tuple<string, string>;
                    string strategyguid = tuple.Item1;
                    string orderguid = tuple.Item2;
                    // Keys starting with the strategy guid, a comma and the order guid are
                    // handled. For each, the text after "strategyGuid," forms the OrderSetting_
                    // key, which is read from the history section named by the strategy guid
                    // alone.
                    foreach (var key in viewModel.dict_guid_symbol_acck_item.Keys.ToList())
                    {
                        if (key.StartsWith(strategyguid + "," + orderguid))
                        {
                            if (viewModel.dict_guid_symbol_acck_item.TryGetValue(key, out SymbolItem _symbolItem))
                            {
                                string symbolAndBrokerID = key.Replace(strategyguid + ",", "");
                                string orderJson = TCoreAPI.Util.ReadString(strategyguid, "OrderSetting_" + symbolAndBrokerID, "", Common.file_history, "utf-8", 1024);
                                int positioneffect = -1;
                                int tif = -1;
                                int type = -1;
                                string sendtime = "";
                                if (!string.IsNullOrEmpty(orderJson))
                                {
                                    // Parsed like LoadStrategy's settings, with -1 for anything
                                    // not given, but only order type, open/close, time in force
                                    // and send time reach the row.
                                    if (orderJson.TrimStart().StartsWith("{") && JsonConvert.DeserializeObject(orderJson) is JObject jObj)
                                    {
                                        switch (jObj["OrderType"]?.ToString())
                                        {
                                            case "HIT":
                                                type = 0;
                                                break;
                                            case "JOIN":
                                                type = 1;
                                                break;
                                            case "MARKET":
                                                type = (int)ProtoOAOrderType.Market;
                                                break;
                                            case "MID":
                                                type = (int)ProtoOAOrderType.MID;
                                                break;
                                        }
                                        switch (jObj["OpenClose"]?.ToString())
                                        {
                                            case "Auto":
                                                positioneffect = (int)ProtoOAPositionEffect.Auto;
                                                break;
                                            case "Open":
                                                positioneffect = (int)ProtoOAPositionEffect.Open;
                                                break;
                                            case "Close":
                                                positioneffect = (int)ProtoOAPositionEffect.Close;
                                                break;
                                            case "CoveredFlag_Close":
                                                positioneffect = 11;
                                                break;
                                            case "CoveredFlag_Open":
                                                positioneffect = 10;
                                                break;
                                        }
                                        switch (jObj["TimeInForce"]?.ToString())
                                        {
                                            case "ROD":
                                                tif = (int)ProtoOATimeInForce.GoodTillDate;
                                                break;
                                            case "IOC":
                                                tif = (int)ProtoOATimeInForce.ImmediateOrCancel;
                                                break;
                                            case "FOK":
                                                tif = (int)ProtoOATimeInForce.FillOrKill;
                                                break;
                                        }
                                        if (jObj["SendTime"] != null)
                                        {
                                            sendtime = jObj["SendTime"].ToString();
                                        }
                                        if (jObj["Side"] != null)
                                        {
                                            int.Parse(jObj["Side"].ToString());
                                        }
                                    }
                                    else
                                    {
                                        string[] o_key = orderJson.Split(',');
                                        // Legacy form: numbers pass through, and an unknown name
                                        // leaves 0 from the failed TryParse.
                                        if (o_key.Length > 1 && !int.TryParse(o_key[1], out positioneffect))
                                        {
                                            switch (o_key[1])
                                            {
                                                case "Auto":
                                                    positioneffect = (int)ProtoOAPositionEffect.Auto;
                                                    break;
                                                case "Open":
                                                    positioneffect = (int)ProtoOAPositionEffect.Open;
                                                    break;
                                                case "Close":
                                                    positioneffect = (int)ProtoOAPositionEffect.Close;
                                                    break;
                                            }
                                        }
                                        if (o_key.Length > 2 && !int.TryParse(o_key[2], out tif))
                                        {
                                            switch (o_key[2])
                                            {
                                                case "ROD":
                                                    tif = (int)ProtoOATimeInForce.GoodTillDate;
                                                    break;
                                                case "IOC":
                                                    tif = (int)ProtoOATimeInForce.ImmediateOrCancel;
                                                    break;
                                                case "FOK":
                                                    tif = (int)ProtoOATimeInForce.FillOrKill;
                                                    break;
                                            }
                                        }
                                        if (o_key.Length > 4)
                                        {
                                            int.Parse(o_key[4]);
                                        }
                                    }
                                    // The row's send time changes only when the setting carries
                                    // one that parses.
                                    if (!string.IsNullOrEmpty(sendtime) && DateTime.TryParse(sendtime, out DateTime time))
                                    {
                                        _symbolItem.SendOrderTime = time;
                                    }
                                    // type is written as parsed, -1 included; there is no fallback
                                    // to the strategy's PriceType here.
                                    _symbolItem.PriceType = type;
                                    // Combo box indexes change on the UI thread. Each list is
                                    // searched for the item whose Tag text equals the code, so -1
                                    // or an unlisted code leaves the current choice in place.
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                                    {
                                        foreach (ComboBoxItem item in _symbolItem.ListPositionEffect)
                                        {
                                            if (item.Tag.ToString() == positioneffect.ToString())
                                            {
                                                _symbolItem.PositionEffectIndex = _symbolItem.ListPositionEffect.IndexOf(item);
                                                break;
                                            }
                                        }
                                        foreach (ComboBoxItem item in _symbolItem.ListTimeInForce)
                                        {
                                            if (item.Tag.ToString() == tif.ToString())
                                            {
                                                _symbolItem.TimeInForceIndex = _symbolItem.ListTimeInForce.IndexOf(item);
                                                break;
                                            }
                                        }
                                    }));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void textBox_filter_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                // The watermark shows only while the filter box is empty.
                if (string.IsNullOrEmpty(textBox_filter.Text))
                {
                    text_watermark.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    text_watermark.Visibility = System.Windows.Visibility.Collapsed;
                }
                FilterStrategy(textBox_filter.Text);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        private void FilterStrategy(string key)
        {
            try
            {
                // An empty filter shows every entry again, undoing any hiding done by the Working
                // or Filled mode.
                if (string.IsNullOrEmpty(key))
                {
                    foreach (HistoryReportItem item in listBox.Items)
                    {
                        item.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    foreach (HistoryReportItem item in listBox.Items)
                    {
                        // Case-insensitive substring match on the entry name: "abc" keeps "My ABC
                        // Plan" and hides "Other". Hidden entries keep their checked state, and
                        // UpdateSelectAllStatus counts only the visible ones.
                        if (item.name.ToUpper().Contains(key.ToUpper()))
                        {
                            item.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            item.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                UpdateSelectAllStatus();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void WorkingButton_Click(object sender, RoutedEventArgs e)
        {
            // All three mode buttons run the same refresh; the mode itself is read from
            // viewModel.radioButtonTypeEnum.
            RadioButton_Changed();
        }
        private void FilledButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton_Changed();
        }
        private void AllButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton_Changed();
        }

        public void RadioButton_Changed(bool fromHistoryList = false)
        {
            try
            {
                // The mode buttons stay locked until the callback queued by SetItemCheck
                // re-enables them.
                EnableButton(false);
                if (viewModel.radioButtonTypeEnum == RadioButtonTypeEnum.All)
                {
                    commonLogs.Debug(this, "[RadioButton_Changed][All]");

                    foreach (HistoryReportItem item in listBox.Items)
                    {
                        item.Visibility = Visibility.Visible;   // All：列表上所有項目都顯示
                    }
                }
                else if (viewModel.radioButtonTypeEnum == RadioButtonTypeEnum.Working)
                {
                    commonLogs.Debug(this, "[RadioButton_Changed][Working]");

                    foreach (HistoryReportItem item in listBox.Items)
                    {
                        // Working hides entries cached as filled and shows the rest.
                        if (viewModel.m_dicIsFilled.ContainsKey(item.viewModel.StrategyGuid + "_" + item.viewModel.OrderGuid))
                        {
                            if (viewModel.m_dicIsFilled[item.viewModel.StrategyGuid + "_" + item.viewModel.OrderGuid])
                            {
                                item.Visibility = Visibility.Collapsed;   // Working：已成交(102) 的 item 隱藏
                            }
                            else
                            {
                                item.Visibility = Visibility.Visible;     // Working：未成交/掛單中 的 item 顯示
                            }
                        }
                        else
                        {
                            // 若此 strategy+order 尚未快取判斷結果 → 先預設隱藏
                            item.Visibility = Visibility.Collapsed;

                            // Without a cached result, the entry is shown only if one of its
                            // current rows has an ExecType other than 102. An entry with no rows
                            // stays hidden and is cached as filled.
                            foreach (SymbolItem symbolitem in viewModel.symbolItems)
                            {
                                // 只要任一 symbol status 不是 102(Filled) → 代表 Working 中，切回顯示
                                if (symbolitem.StrategyGuid == item.viewModel.StrategyGuid
                                    && symbolitem.OrderGuid == item.viewModel.OrderGuid
                                    && symbolitem.ExecType != 102)
                                {
                                    item.Visibility = Visibility.Visible;
                                    break;
                                }
                            }
                            // Cached as filled exactly when the entry ended up hidden.
                            viewModel.m_dicIsFilled[item.viewModel.StrategyGuid + "_" + item.viewModel.OrderGuid] = item.Visibility == Visibility.Collapsed;
                        }
                    }
                }
                else if (viewModel.radioButtonTypeEnum == RadioButtonTypeEnum.Filled)
                {
                    commonLogs.Debug(this, "[RadioButton_Changed][Filled]");

                    foreach (HistoryReportItem item in listBox.Items)
                    {
                        // Filled mirrors Working: cached filled entries show and the rest hide.
                        if (viewModel.m_dicIsFilled.ContainsKey(item.viewModel.StrategyGuid + "_" + item.viewModel.OrderGuid))
                        {
                            if (viewModel.m_dicIsFilled[item.viewModel.StrategyGuid + "_" + item.viewModel.OrderGuid])
                            {
                                item.Visibility = Visibility.Visible;   // Filled：已成交(102) 的 item 顯示
                            }
                            else
                            {
                                item.Visibility = Visibility.Collapsed;     // Filled：未成交/掛單中 的 item 隱藏
                            }
                        }
                        else
                        {
                            // 若此 strategy+order 尚未快取判斷結果 → 先預設顯示
                            item.Visibility = Visibility.Visible;

                            // Without a cached result, any row with an ExecType other than 102
                            // hides the entry. An entry with no rows stays visible and is cached
                            // as filled.
                            foreach (SymbolItem symbolitem in viewModel.symbolItems)
                            {
                                // 只要任一 symbol status 不是 102(Filled) → 代表 Working 中，切回隱藏
                                if (symbolitem.StrategyGuid == item.viewModel.StrategyGuid
                                    && symbolitem.OrderGuid == item.viewModel.OrderGuid
                                    && symbolitem.ExecType != 102)
                                {
                                    item.Visibility = Visibility.Collapsed;
                                    break;
                                }
                            }
                            viewModel.m_dicIsFilled[item.viewModel.StrategyGuid + "_" + item.viewModel.OrderGuid] = item.Visibility == Visibility.Visible;
                        }
                    }
                }

                // 依目前可見狀態設定各 HistoryReportItem 的 IsSelected
                SetItemCheck(fromHistoryList);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        // Setting the button enabled
        public void EnableButton(bool bIsEnable)
        {
            try
            {
                // The Working, Filled and All buttons are locked or unlocked together.
                WorkingButton.IsEnabled = bIsEnable;
                FilledButton.IsEnabled = bIsEnable;
                AllButton.IsEnabled = bIsEnable;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void SetItemCheck(bool fromHistoryList)
        {
            try
            {
                // Prevent to let previous symbol to receive a lot of quotes
                viewModel.UnSubSymbols();

                // Visible means checked and hidden means unchecked; SelectItem then brings
                // list_guid in line. The list is copied first because SelectItem may remove
                // entries whose strategy no longer exists.
                foreach (HistoryReportItem item in listBox.Items.Cast<HistoryReportItem>().ToList())
                {
                    if (item.Visibility == Visibility.Visible)
                    {
                        item.viewModel.IsSelected = true;
                    }
                    else
                    {
                        item.viewModel.IsSelected = false;
                    }

                    commonLogs.Debug(this, $"[item.viewModel.IsSelected][2056]{item.viewModel.IsSelected}");
                    SelectItem(item); // 依新勾選狀態，加入/移出 list_guid
                }

                // ItemsSource is cleared before the rows, so the grid is not bound while they are
                // removed; a fresh collection then replaces the old one on the view model.
                dataGrid.ItemsSource = null;
                viewModel.symbolItems.Clear();
                commonLogs.Debug(this, "[viewModel.symbolItems][Clear][2061]");
                viewModel.symbolItems = new ObservableCollection<SymbolItem>();
                // The overlay goes up only when rows are about to load.
                if (list_guid.Count > 0) // 只有在「本次切換後仍有要顯示的 guid」時，才顯示 loading 遮罩並等資料載入
                {
                    border_loading.Visibility = Visibility.Visible;
                    dataGrid.IsEnabled = false;
                    dataGrid.Opacity = 0.8;
                }

                if (list_guid.Count == 0)
                {
                    // The null load blocks its caller until the dispatcher runs it, so it is
                    // started on a worker thread.
                    new Thread(() =>
                    {
                        commonLogs.Debug(this, "[LoadStrategy][Null][2071]");
                        LoadStrategy(null, LoadAction.Delete); // 清空所有 symbol rows（並順便清掉 UI）
                    }).Start();
                }
                else
                {
                    // Called on the UI thread, each Add load parses its entry and adds the rows
                    // directly, one entry after another, before this method returns.
                    foreach (string guid in list_guid)
                    {
                        LoadStrategy(guid, LoadAction.Add); // 依序把要顯示的 guid 丟進去載入
                    }
                }

                UpdateSelectAllStatus(); // 更新「全選」checkbox 狀態（避免還顯示舊狀態）
                // ApplicationIdle is a lower priority than ContextIdle, so the button callback
                // queued next runs first; the grid is rebound to the new collection, with its
                // sort, after that.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate
                {
                    if (dataGrid.ItemsSource == null)
                    {
                        dataGrid.ItemsSource = viewModel.symbolItems;
                        commonLogs.Debug(this, $"[viewModel.symbolItems][SetItemSource][2105]{viewModel.symbolItems.Count}");

                        dataGrid.Items.SortDescriptions.Clear();
                        dataGrid.Items.SortDescriptions.Add(new SortDescription("OriSendOrderTime", ListSortDirection.Descending));
                        dataGrid.Items.SortDescriptions.Add(new SortDescription("Index", ListSortDirection.Descending));
                    }
                    border_loading.Visibility = Visibility.Collapsed;
                    dataGrid.IsEnabled = true;
                    dataGrid.Opacity = 1.0;
                }));

                // After refreshed, the buttons should enabled.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    // Re-enables the mode buttons locked at the start of RadioButton_Changed.
                    EnableButton(true);
                }));
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        // If this Strategy changing to filed, then remove this Strategy from the list
        public void RemoveFromWorkingOrFilled(string strategyguid, string orderguid)
        {
            try
            {
                // Entries never registered in m_dicReportItem are left alone.
                if (m_dicReportItem.TryGetValue(strategyguid + "_" + orderguid, out HistoryReportItem item))
                {
                    // IsVisible is collapsed before listBoxUnCheck runs. The Delete load it starts
                    // can call back here for other rows of the same entry, and this check keeps
                    // those calls from unchecking the entry again.
                    if (item.viewModel.IsVisible == Visibility.Visible)
                    {
                        item.viewModel.IsVisible = Visibility.Collapsed;
                        item.viewModel.IsSelected = false;

                        // Invoke runs inline when already on the UI thread, as inside a Delete
                        // load, and otherwise waits for the dispatcher.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            listBoxUnCheck(item);
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        // If this Strategy changing to filed, then remove this Strategy from the list
        private void listBoxUnCheck(HistoryReportItem item)
        {
            try
            {
                // Must unsubscribe the symbols-in-subscription firstly!
                viewModel.UnSubSymbols(); // 这里千万不能用异步的方法

                // The entry is already unchecked, so SelectItem drops its key from list_guid and
                // the Delete load then removes its rows.
                SelectItem(item);

                string strategyguid = item.viewModel.StrategyGuid;
                string orderguid = item.viewModel.OrderGuid;
                string selectedGuid = strategyguid + "_" + orderguid;
                new Thread(() =>
                {
                    LoadStrategy(selectedGuid, LoadAction.Delete);
                }).Start();
                listBox.SelectedItem = null;

                viewModel.StartGreeksTimer(500);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        // If this Strategy changing to working, then add this Strategy to the list
        public void AddFromWorkingOrFilled(string strategyguid, string orderguid)
        {
            try
            {
                // Only the first entry matching both guids is handled. An entry already visible is
                // left as it is; a collapsed one is shown, checked and brought back through
                // listBoxCheck on the UI thread.
                foreach (HistoryReportItem item in listBox.Items)
                {
                    if (item.viewModel.StrategyGuid.Equals(strategyguid) && item.viewModel.OrderGuid.Equals(orderguid))
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            if (item.Visibility.Equals(Visibility.Collapsed))
                            {
                                item.Visibility = Visibility.Visible;
                                item.viewModel.IsSelected = true;
                                listBoxCheck(item);
                            }
                        }));
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        // If this Strategy changing to working, then add this Strategy to the list
        private void listBoxCheck(HistoryReportItem item)
        {
            try
            {
                // Must unsubscribe the symbols-in-subscription firstly!
                viewModel.UnSubSymbols(); // 这里千万不能用异步的方法

                // Checking before SelectItem makes it add the key to list_guid.
                item.viewModel.IsSelected = true;

                SelectItem(item);

                string strategyguid = item.viewModel.StrategyGuid;
                string orderguid = item.viewModel.OrderGuid;
                string selectedGuid = strategyguid + "_" + orderguid;
                // IsHas brings back rows kept from an earlier load instead of reading the file
                // again, so an entry never loaded gets no rows this way.
                new Thread(() =>
                {
                    LoadStrategy(selectedGuid, LoadAction.IsHas);
                }).Start();
                listBox.SelectedItem = null;

                viewModel.StartGreeksTimer(500);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        // All is selected, then the list all check box is chcked
        private void checkBox_all_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Subscriptions are dropped first, because the rows of every checked entry are
                // rebuilt below.
                viewModel.UnSubSymbols();

                // Only visible entries change. Entries hidden by the mode or the filter keep their
                // checked state and stay in or out of list_guid as before.
                if (checkBox_all.IsChecked == true)
                {
                    foreach (HistoryReportItem item in listBox.Items.Cast<HistoryReportItem>().ToList())
                    {
                        if (item.Visibility == Visibility.Visible)
                        {
                            item.viewModel.IsSelected = true;
                            SelectItem(item);
                        }
                    }
                    // Both checking and unchecking all rebuild the collection, and the loads
                    // below refill it from list_guid.
                    dataGrid.ItemsSource = null;
                    viewModel.symbolItems.Clear();
                    commonLogs.Debug(this, "[viewModel.symbolItems][Clear][2245]");
                    viewModel.symbolItems = new ObservableCollection<SymbolItem>(); // 重建 ObservableCollection 實例，確保 UI binding 立即更新
                }
                else if (checkBox_all.IsChecked == false)
                {
                    foreach (HistoryReportItem item in listBox.Items.Cast<HistoryReportItem>().ToList())
                    {
                        if (item.Visibility == Visibility.Visible)
                        {
                            item.viewModel.IsSelected = false;  // 將所有「可見」項目設為未勾選（IsSelected=false）
                            SelectItem(item);                   // 依勾選狀態更新 list_guid
                        }
                    }
                    // Unchecking rebuilds the collection the same way, so the loads below start
                    // from an empty grid.
                    dataGrid.ItemsSource = null;
                    viewModel.symbolItems.Clear();
                    viewModel.symbolItems = new ObservableCollection<SymbolItem>();
                }

                if (list_guid.Count > 0) // 只有在「本次切換後仍有要顯示的 guid」時，才顯示 loading 遮罩並等資料載入
                {
                    border_loading.Visibility = Visibility.Visible;
                    dataGrid.IsEnabled = false;
                    dataGrid.Opacity = 0.8;
                }

                if (list_guid.Count == 0)
                {
                    new Thread(() =>
                    {
                        commonLogs.Debug(this, "[LoadStrategy][Null][2270]");
                        LoadStrategy(null, LoadAction.Delete); // 清空所有 symbol rows（並順便清掉 UI）
                    }).Start();
                }
                else
                {
                    // On the UI thread each Add load adds its rows before the next starts. When
                    // IsChecked is null neither branch above ran, so the loads go into the
                    // existing collection and AddItem skips rows already there.
                    foreach (string guid in list_guid)
                    {
                        LoadStrategy(guid, LoadAction.Add); // 依序把要顯示的 guid 丟進去載入
                    }
                }

                UpdateSelectAllStatus(); // 更新「全選」checkbox 狀態（避免還顯示舊狀態）
                // Unlike SetItemCheck, this rebinds at ContextIdle and leaves the mode buttons as
                // they are.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    if (dataGrid.ItemsSource == null)
                    {
                        dataGrid.ItemsSource = viewModel.symbolItems;
                        commonLogs.Debug(this, $"[viewModel.symbolItems][SetItemSource][2294]{viewModel.symbolItems.Count}");

                        dataGrid.Items.SortDescriptions.Clear();
                        dataGrid.Items.SortDescriptions.Add(new SortDescription("OriSendOrderTime", ListSortDirection.Descending));
                        dataGrid.Items.SortDescriptions.Add(new SortDescription("Index", ListSortDirection.Descending));
                    }
                    border_loading.Visibility = Visibility.Collapsed;
                    dataGrid.IsEnabled = true;
                    dataGrid.Opacity = 1.0;
                }));
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        // If all is chcked, then the all box should be chcked auto.
        public void UpdateSelectAllStatus()
        {
            try
            {
                // Off the UI thread the same check is queued on the dispatcher. Only visible
                // entries count.
                if (this.Dispatcher.CheckAccess())
                {
                    checkBox_all.IsChecked = false;
                    bool all_check = true;
                    bool all_nocheck = true;
                    foreach (HistoryReportItem item in listBox.Items)
                    {
                        if (item.Visibility == Visibility.Visible)
                        {
                            if (item.viewModel.IsSelected)
                            {
                                all_nocheck = false;
                            }
                            else
                            {
                                all_check = false;
                            }
                        }
                    }
                    // Tri-state result: all visible entries checked gives true, none checked gives
                    // false, and a mix gives null. With no visible entry both flags stay true, so
                    // the box ends up null.
                    if (all_check && !all_nocheck)
                    {
                        checkBox_all.IsChecked = true;
                    }
                    else if (all_nocheck && !all_check)
                    {
                        checkBox_all.IsChecked = false;
                    }
                    else
                    {
                        checkBox_all.IsChecked = null;
                    }
                }
                else
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        checkBox_all.IsChecked = false;
                        bool all_check = true;
                        bool all_nocheck = true;
                        foreach (HistoryReportItem item in listBox.Items)
                        {
                            if (item.Visibility == Visibility.Visible)
                            {
                                if (item.viewModel.IsSelected)
                                {
                                    all_nocheck = false;
                                }
                                else
                                {
                                    all_check = false;
                                }
                            }
                        }

                        if (all_check && !all_nocheck)
                        {
                            checkBox_all.IsChecked = true;
                        }
                        else if (all_nocheck && !all_check)
                        {
                            checkBox_all.IsChecked = false;
                        }
                        else
                        {
                            checkBox_all.IsChecked = null;
                        }

                    }));
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        #region Collection view Control

        void SetGroup()
        {
            try
            {
                // Replaces any grouping on view with one grouping by GroupName.
                view.GroupDescriptions.Clear();
                view.GroupDescriptions.Add(new PropertyGroupDescription("GroupName"));
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 將新 SymbolItem 插入到 UI 集合（ObservableCollection&lt;SymbolItem&gt;）
        /// </summary>
        private void InsertItem(object item)
        {
            try
            {
                // Insertions are serialised on the view model's uiThreadLockObject.
                lock (viewModel.uiThreadLockObject)
                {
                    SymbolItem symbolItem = item as SymbolItem; // 只接受 SymbolItem
                    if (symbolItem != null)
                    {
                        // (1) 已經存在「同 GroupName+OriSendOrderTime+OrderGuid+StrategyGuid」的列
                        //     → 取該策略在集合中的位置，再往前插入（讓新資料靠前）
                        if (viewModel.symbolItems.IndexOf(viewModel.symbolItems.FirstOrDefault(x => x.GroupName == symbolItem.GroupName && x.OriSendOrderTime == symbolItem.OriSendOrderTime && x.OrderGuid == symbolItem.OrderGuid && x.StrategyGuid == symbolItem.StrategyGuid)) >= 0)
                        {
                            // Inserting at the first row of the same strategy and order puts a row
                            // added later before that order's earlier rows: with rows [A1, A2,
                            // B1], a new A3 lands at 0, giving [A3, A1, A2, B1].
                            int index = viewModel.symbolItems.IndexOf(viewModel.symbolItems.FirstOrDefault(x => x.OrderGuid == symbolItem.OrderGuid && x.StrategyGuid == symbolItem.StrategyGuid));
                            viewModel.symbolItems.Insert(index == -1 ? 0 : index, symbolItem); // 若找不到錨點（index==-1）就插到最前面
                        }
                        else
                        {
                            // (2) 沒有 GroupName 匹配 → 改用「Symbol + Broker + Account + 時間 + OrderGuid + StrategyGuid」做唯一性比對
                            int index = viewModel.symbolItems.IndexOf(viewModel.symbolItems.FirstOrDefault(x => x.Symbol == symbolItem.Symbol && x.Order_BrokerID == symbolItem.Order_BrokerID && x.Order_Account == symbolItem.Order_Account && x.OriSendOrderTime == symbolItem.OriSendOrderTime && x.OrderGuid == symbolItem.OrderGuid && x.StrategyGuid == symbolItem.StrategyGuid));

                            if (index < 0)
                            {
                                viewModel.symbolItems.Add(symbolItem);
                            }
                            else
                            {
                                viewModel.symbolItems[index] = symbolItem; // 直接覆蓋該索引位置的 SymbolItem 物件
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        private void AddItem(object item)
        {
            try
            {
                // Appends the row only if no row matches it on symbol, broker, account, original
                // send time, order and strategy. The lock is taken on the collection instance
                // current on entry.
                lock (viewModel.symbolItems)
                {
                    SymbolItem symbolItem = item as SymbolItem;
                    if (symbolItem != null)
                    {
                        if (this.viewModel.symbolItems.IndexOf(this.viewModel.symbolItems.FirstOrDefault(x => x.Symbol == symbolItem.Symbol && x.Order_BrokerID == symbolItem.Order_BrokerID && x.Order_Account == symbolItem.Order_Account && x.OriSendOrderTime == symbolItem.OriSendOrderTime && x.OrderGuid == symbolItem.OrderGuid && x.StrategyGuid == symbolItem.StrategyGuid)) == -1)
                        {
                            viewModel.symbolItems.Add(symbolItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        private void HasItem(object item)
        {
            try
            {
                // Re-adds a kept row only when no identical row is shown. Its place follows the
                // list box: a row of the first entry goes to the top; otherwise it is inserted at
                // the position of the last row of the entry just above, or at the top if that
                // entry has no rows. A row whose entry is not in the list box adds nothing.
                lock (viewModel.symbolItems)
                {
                    SymbolItem symbolItem = item as SymbolItem;
                    if (symbolItem != null)
                    {
                        if (this.viewModel.symbolItems.IndexOf(this.viewModel.symbolItems.FirstOrDefault(x => x.Symbol == symbolItem.Symbol && x.Order_BrokerID == symbolItem.Order_BrokerID && x.Order_Account == symbolItem.Order_Account && x.OriSendOrderTime == symbolItem.OriSendOrderTime && x.OrderGuid == symbolItem.OrderGuid && x.StrategyGuid == symbolItem.StrategyGuid)) == -1)
                        {
                            commonLogs.Debug(this, $"[AddFromWorkingOrFilled]");

                            int count = 0;
                            foreach (HistoryReportItem hriItem in listBox.Items)
                            {
                                if (hriItem.viewModel.StrategyGuid == symbolItem.StrategyGuid && hriItem.viewModel.OrderGuid == symbolItem.OrderGuid)
                                {
                                    if (count == 0)
                                    {
                                        viewModel.symbolItems.Insert(0, symbolItem);
                                        commonLogs.Debug(this, $"[HasItem][symbolItems]:{viewModel.symbolItems.Count}");
                                    }
                                    else
                                    {
                                        var obj = listBox.Items[count - 1];
                                        HistoryReportItem _symbolItem = obj as HistoryReportItem;
                                        if (_symbolItem != null)
                                        {
                                            int index = this.viewModel.symbolItems.IndexOf(viewModel.symbolItems.LastOrDefault(x => x.OrderGuid == _symbolItem.viewModel.OrderGuid && x.StrategyGuid == _symbolItem.viewModel.StrategyGuid));
                                            this.viewModel.symbolItems.Insert(index == -1 ? 0 : index, symbolItem);
                                            commonLogs.Debug(this, $"[HasItem][symbolItems]:{viewModel.symbolItems.Count}");
                                        }
                                    }
                                    break;
                                }
                                count++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        private void RemoveItem(object item)
        {
            // Removes this exact row object; a row not in the collection, or an object that is not
            // a SymbolItem, changes nothing.
            lock (viewModel.symbolItems)
            {
                try
                {
                    SymbolItem symbolItem = item as SymbolItem;
                    if (symbolItem != null)
                        viewModel.symbolItems.Remove(symbolItem);
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("{0}", ex), true);
                }
            }
        }
        #endregion

        private void WriteLog(string strMsg, bool bIsException = false)
        {
            // Every message from the control carries the [StrategyMonitorView] prefix, and the
            // flag is passed on to the module's logger.
            StrategyMonitorModule.WriteLog("[StrategyMonitorView]" + strMsg, bIsException);
        }
    }
}
