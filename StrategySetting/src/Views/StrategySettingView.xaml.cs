/*
 * Shows the order strategies saved as sections of OrderStrategy.ini (next to the executable) in a
 * WPF grid, and sends a strategy's legs as orders. The constructor wires the view model, wraps its
 * strategyItems in a ListCollectionView and sets the paths to the strategy and history INI files,
 * which later steps need. UserControl_Loaded joins a channel, runs a full reload of every section,
 * then applies either the saved drag order or an ascending sort by Name. Single-strategy updates
 * arrive as framework messages or channel events and replace one row. SendOrder checks an account
 * for every leg, builds all OrderData, and only then sends them and writes history. Dragging rows
 * saves their Guid order to UserSetting.ini, and sorting a column clears that saved order.
 */
#region << using >>
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Utilities;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Color = System.Windows.Media.Color;
using System.Collections.Concurrent;
using System.Windows.Threading;
using System.Windows.Media;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using Predefine.Utilities;
using StrategySetting.ViewModels;
#endregion

namespace StrategySetting.Views

{
    /// <summary>
    /// StrategySettingView.xaml 的交互逻辑
    /// </summary>
    public partial class StrategySettingView : System.Windows.Controls.UserControl, IMasterWidget
    {
        /// <summary>
        /// Set by SetMdiWindow and passed as the From window when the strategy editor is opened.
        /// </summary>
        private IMdiWindow mdiWindow = null;
        public IMdiWindow MdiWindow { get => mdiWindow; }
        /// <summary>
        /// Stays Guid.Empty until SetChannelId runs. UserControl_Loaded checks for Guid.Empty to
        /// decide whether it must fetch a channel itself.
        /// </summary>
        public System.Guid channel = Guid.Empty;
        /// <summary>
        /// Injected by the constructor. It is used both for the fixed strategy-setting channel and
        /// for this view's own channel platform.
        /// </summary>
        public IEventPlatformFactory eventPlatformFactory;
        /// <summary>
        /// The platform for the current channel. SetChannelId swaps its subscription and Dispose
        /// removes it, so there is at most one OnEventPlatformMessage handler at a time.
        /// </summary>
        IEventPlatform eventPlatform;

        private readonly ICommonLogs commonLogs = StrategySettingModule.CommonLogs;

        public IGobalSetting gobalSetting;

        /// <summary>
        /// Taken from the DataContext set by the XAML. The view model keeps a back reference to
        /// this view, and its strategyItems collection is the source every row operation works on.
        /// </summary>
        StrategySettingViewModel viewModel;

        /// <summary>
        /// Grid-facing wrapper over strategyItems. Sort descriptions live here, while Move, Add and
        /// Remove act on the source collection.
        /// </summary>
        ListCollectionView view;

        /// <summary>
        /// The row under the last left press. PreviewMouseMove reads it to start a drag and clears
        /// it when the button is up.
        /// </summary>
        DataGridRow rowobj;
        /// <summary>
        /// Read from the module once, when this class is first used. A service assigned to the
        /// module later is not picked up here.
        /// </summary>
        private static readonly IOrderService TradeAPI = StrategySettingModule.OrderService;
        private static readonly IAccountService AccountAPI = StrategySettingModule.AccountService;
        /// <summary>
        /// Scratch map from upper-case order type to its list of time-in-force names. SendOrder
        /// clears and refills it for each account it builds an order for.
        /// </summary>
        private Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();

        public StrategySettingView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {

            // InitializeComponent must run first, because the DataContext and dataGrid used below
            // are created by it.
            InitializeComponent();

            this.eventPlatformFactory = eventPlatformFactory;
          
            this.gobalSetting = gobalSetting;
            // The XAML must supply a StrategySettingViewModel. Otherwise the as-cast yields null
            // and the next line throws.
            viewModel = this.DataContext as StrategySettingViewModel;
            viewModel.view = this;
            // Paired with UnSetServiceEvents in Dispose.
            viewModel.SetServiceEvents();

            // The view is built over the live collection, so rows added or removed later show up
            // without rebinding. The grid binds to this view, not to the collection, so sorts set
            // on the view take effect.
            view = new ListCollectionView(viewModel.strategyItems);
            dataGrid.ItemsSource = view;

            // Both INI paths are built from the folder of the entry assembly, not the current
            // directory. They are stored in the static Common fields, which GetAccount, SendOrder
            // and the reloads read.
            System.IO.FileInfo execPath = new FileInfo(Assembly.GetEntryAssembly().Location);
            Common.file = execPath.Directory.FullName + "\\OrderStrategy.ini";
            Common.file_history = execPath.Directory.FullName + "\\OrderStrategyHistory.ini";
            // Framework messages of the "UpdateOrderStrategy" group reach OnFrameworkMessageEx
            // from here on, until Dispose unregisters them.
            I4Framework.Func.RegisterMessage(this, "UpdateOrderStrategy");

        }

        public void Dispose()
        {
            // Messages, subscriptions, service events and the channel handler are all released
            // here.
            I4Framework.Func.UnRegisterAllMessage(this);
            // Called with no item, this releases every strategy. It starts a background thread, so
            // the release may still be running after Dispose returns.
            UnSubSymbols();
            viewModel.UnSetServiceEvents();
            if (eventPlatform != null)
            {
                eventPlatform.Unsubscribe(OnEventPlatformMessage);
            }

        }
        /// <summary>
        /// Publishes an open request on the strategy-setting channel. The editor itself is opened
        /// by whatever handles that channel. IsTopmost and the From window place it above this
        /// view.
        /// </summary>
        private void btn_newStrategy_Click(object sender, RoutedEventArgs e)
        {
            // The arguments carry this view's channel as their source, while SetChannel marks them
            // for the strategy-setting channel.
            var openArgs = new OpenAddNewTabWidgetEventPlatformArgs(this, channel);
            openArgs.SetChannel(EventPlatformChannelEnum.EventPlatformChannel_StrategySetting);
            openArgs.Args = MenuGroupItems.Group_Strategy;
            openArgs.IsTopmost = true;
            openArgs.From = mdiWindow;
            // Mode "1" with no StrategyGuid opens the editor for a new strategy.
            openArgs.Param = new JObject { ["StrategyMode"] = "1" }.ToString(Formatting.None);
            eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_StrategySetting).Publish(openArgs);
        }


        /// <summary>
        /// Any group other than "UpdateOrderStrategy" is ignored. For that group the message data
        /// is used as the strategy Guid text, and an empty text makes UpdateOrderStrategy do a full
        /// reload instead of a single-row update.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "UpdateOrderStrategy")
            {
                string StrategyGuid = MsgData.ToString();
                UpdateOrderStrategy(StrategyGuid);
            }
        }

        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;
        }

        public System.Guid GetChannelId()
        {
            return channel;
        }

        public void SetChannelId(System.Guid channel)
        {
            // The handler is detached from the old channel first, so messages are never received
            // twice.
            if (eventPlatform != null)
            {
                eventPlatform.Unsubscribe(OnEventPlatformMessage);
            }
            this.channel = channel;
            // The platform is looked up by the channel Guid's string form. Any view that publishes
            // on that string reaches OnEventPlatformMessage.
            eventPlatform = eventPlatformFactory.FetchEventPlatform(this.channel.ToString());
            eventPlatform.Subscribe(OnEventPlatformMessage);
        }

        public void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {

        }

        string IMasterWidget.GetSettingString()
        {
            return "";
        }

        void IMasterWidget.SetSettingString(string setting)
        {

        }

        /// <summary>
        /// Reacts only to AddNewTabEventPlatformArgs published on the StrategySettingToActive
        /// channel. Every other message on the subscribed channel is ignored.
        /// </summary>
        private void OnEventPlatformMessage(object obj)
        {
            try
            {
                var e = obj as EventPlatformArgs;
                if (e != null)
                {
                    if (e.EventPlatformChannel == EventPlatformChannelEnum.EventPlatformChannel_StrategySettingToActive)
                    {
                        if (e is AddNewTabEventPlatformArgs)
                        {
                            var tabArgs = e as AddNewTabEventPlatformArgs;
                            if (tabArgs != null)
                            {
                                // Args must hold a JSON object. Any other text gives null here,
                                // the indexer below throws, and the catch at the end logs it.
                                JObject args = JsonConvert.DeserializeObject(tabArgs.Args.ToString()) as JObject;
                                // Only arguments that carry a StrategyGuid are handled. The
                                // strategy is reloaded, its history name is updated, and its new
                                // name is broadcast.
                                if (args["StrategyGuid"] != null)
                                {
                                    string StrategyGuid = args["StrategyGuid"].ToString();
                                    UpdateOrderStrategy(StrategyGuid);
                                    Common.UpdateHistoryName(StrategyGuid);

                                    // An empty Guid has already caused a full reload in
                                    // UpdateOrderStrategy. No rename notice is sent for it.
                                    if (!string.IsNullOrEmpty(StrategyGuid))
                                    {
                                        // The name is read back from the file after the reload, so
                                        // the notice carries the saved name, not the row's old
                                        // one.
                                        string Name = TCoreAPI.Util.ReadString(StrategyGuid, "Name", "", Common.file);
                                        // The group name ends with the Guid, so only listeners
                                        // registered for that one strategy get the new name.
                                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.MsgType_Notify, Name, "OrderSetting_ChangeName_" + StrategyGuid);
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // A failed parse or reload is logged and swallowed, so the channel subscription
                // stays active for later messages.
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Runs in one of two modes. A non-empty Guid rebuilds that single row through the
        /// dispatcher and returns. An empty Guid clears the list and rebuilds every row right away
        /// on the calling thread. If the file is missing, or the Guid's section has no keys or
        /// lacks Name, Symbol or Qty, the list is left as it was.
        /// </summary>
        private void UpdateOrderStrategy(string StrategyGuid = "")
        {

            if (File.Exists(Common.file))
            {
                if (!string.IsNullOrEmpty(StrategyGuid))
                {
                    //update
                    var section = StrategyGuid;
                    // When no keys come back for the section, any current row for this Guid stays
                    // unchanged.
                    var keys = TCoreAPI.Util.ReadKeys(section, Common.file);
                    if (keys != null)
                    {
                        // Each value starts empty, so a key that is missing from the section
                        // counts as empty in the checks below.
                        string name = "";
                        string symbols = "";
                        string qtys = "";
                        string setQty = "";
                        string priceType = "";
                        string sliced = "";
                        string positionEffect = "";

                        // Only these seven key names are read. Any other key in the section is
                        // ignored.
                        foreach (var key in keys)
                        {
                            if (key == "Name")
                            {
                                name = TCoreAPI.Util.ReadString(section, key, "", Common.file);
                            }
                            else if (key == "Symbol")
                            {
                                symbols = TCoreAPI.Util.ReadString(section, key, "", Common.file, "utf-8", 40960);
                            }
                            else if (key == "Qty")
                            {
                                qtys = TCoreAPI.Util.ReadString(section, key, "", Common.file, "utf-8", 40690);
                            }
                            else if (key == "SetQty")
                            {
                                setQty = TCoreAPI.Util.ReadString(section, key, "", Common.file);
                            }
                            else if (key == "PriceType")
                            {
                                priceType = TCoreAPI.Util.ReadString(section, key, "", Common.file);
                            }
                            else if (key == "Sliced")
                            {
                                sliced = TCoreAPI.Util.ReadString(section, key, "", Common.file);
                            }
                            else if (key == "PositionEffect")
                            {
                                positionEffect = TCoreAPI.Util.ReadString(section, key, "", Common.file);
                            }
                        }

                        // Unlike the full reload, an incomplete section here does not remove the
                        // row already shown for this Guid. The method just ends.
                        if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(symbols) && !string.IsNullOrEmpty(qtys))
                        {
                            // In this path a SetQty of zero or less is kept. Only the full load
                            // below forces it up to 1.
                            int setqty = 1;
                            // TryParse writes 0 when it fails, so the value is set back to 1. For
                            // example, "" or "abc" become 1, while "0" stays 0 and "-2" stays -2.
                            if (!int.TryParse(setQty, out setqty))
                            {
                                setqty = 1;
                            }

                            int pt = 0;
                            // A missing or unreadable PriceType leaves pt at 0, because TryParse
                            // writes 0 on failure.
                            int.TryParse(priceType, out pt);

                            int pe = 0;
                            if (!int.TryParse(positionEffect, out pe))
                            {
                                // PositionEffect defaults to 1 when the value is missing or
                                // unreadable. PriceType defaults to 0.
                                pe = 1;
                            }

                            // The section name is passed as the item's identity. SendOrder and
                            // delete later use item.Guid as the section to read or remove.
                            StrategyItem item = new StrategyItem(viewModel, section, name, symbols, qtys, setqty, pt, sliced, pe);

                            // Legs pair Symbol and Qty by position. Qty needs at least as many
                            // comma entries as Symbol, or the indexer throws.
                            string[] symbols_split = symbols.Split(new char[] { ','});
                            string[] qtys_split = qtys.Split(new char[] { ',' });
                            ObservableCollection<StrategyDetailItem> strategyDetailItems = new ObservableCollection<StrategyDetailItem>();
                            // One detail row is made per symbol, with the quantity kept as raw
                            // text. For example, Symbol "A,B" with Qty "1,-1" gives two rows, with
                            // quantities "1" and "-1".
                            for(int i = 0; i < symbols_split.Length; i++)
                            {
                                StrategyDetailItem strategyDetailItem = new StrategyDetailItem()
                                {
                                    ProductShowName = TCoreAPI.Util.GetProductShowName2(symbols_split[i]),
                                    SymbolName = TCoreAPI.Util.GetSymbolName(symbols_split[i]),
                                    Qty= qtys_split[i]
                                };

                                strategyDetailItems.Add(strategyDetailItem);
                            }

                            item.strategyDetailItem = strategyDetailItems;


                            // An updated strategy is removed and re-added, so it moves to the last
                            // row, and its subscriptions are redone.
                            var olditem = viewModel.strategyItems.Where(x => x.Guid == item.Guid).FirstOrDefault();
                            if (olditem != null)
                            {
                                // The list change and subscription are queued onto the UI thread,
                                // because the bound collection may only change there.
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    // The old row's symbols are released before the new row is
                                    // added and subscribed. Each of these calls starts its own
                                    // background thread.
                                    UnSubSymbols(olditem);
                                    viewModel.strategyItems.Remove(olditem);
                                    viewModel.strategyItems.Add(item);
                                    SubSymbols(item);
                                }));
                            }
                            else
                            {
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    viewModel.strategyItems.Add(item);
                                    SubSymbols(item);
                                }));

                            }

                            // After a single-strategy update, the full reload below is skipped.
                            return;

                        }
                    }
                }
                else
                {
                    //new
                    UnSubSymbols();
                    // The view model drops all subscriptions, and the list is emptied before the
                    // file is read again, so removed sections disappear from the grid.
                    viewModel.strategyItems.Clear();
                    //读取配置文件
                    var sections = TCoreAPI.Util.ReadSections(Common.file);
                    if (sections != null)
                    {
                        foreach (var section in sections)
                        {
                            // The ACCOUNT section holds the exchange-to-account map read by
                            // GetAccount, not a strategy.
                            if (section == "ACCOUNT")
                            {
                                continue;
                            }

                            //读取section中的key+value
                            var keys = TCoreAPI.Util.ReadKeys(section, Common.file);
                            if (keys != null)
                            {
                                string name = "";
                                string symbols = "";
                                string qtys = "";
                                string setQty = "";
                                string priceType = "";
                                string sliced = "";
                                string positionEffect = "";
                                foreach (var key in keys)
                                {
                                    if (key == "Name")
                                    {
                                        name = TCoreAPI.Util.ReadString(section, key, "", Common.file);
                                    }
                                    else if (key == "Symbol")
                                    {
                                        symbols = TCoreAPI.Util.ReadString(section, key, "", Common.file, "utf-8", 40960);
                                    }
                                    else if (key == "Qty")
                                    {
                                        qtys = TCoreAPI.Util.ReadString(section, key, "", Common.file, "utf-8", 40960);
                                    }
                                    else if (key == "SetQty")
                                    {
                                        setQty = TCoreAPI.Util.ReadString(section, key, "", Common.file);
                                    }
                                    else if (key == "PriceType")
                                    {
                                        priceType = TCoreAPI.Util.ReadString(section, key, "", Common.file);
                                    }
                                    else if(key== "Sliced")
                                    {
                                        sliced = TCoreAPI.Util.ReadString(section, key, "", Common.file);
                                    }
                                    else if (key == "PositionEffect")
                                    {
                                        positionEffect = TCoreAPI.Util.ReadString(section, key, "", Common.file);
                                    }
                                }

                                // A section without Name, Symbol or Qty is skipped and never
                                // shown.
                                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(symbols) && !string.IsNullOrEmpty(qtys))
                                {
                                    // Here a failed parse gives 0, and the check below lifts 0 or
                                    // less to 1. For example, "", "0" and "-3" all become 1.
                                    int setqty = 1;
                                    int.TryParse(setQty, out setqty);
                                    if (setqty <= 0)
                                    {
                                        setqty = 1;
                                    }

                                    int pt = 0;
                                    int.TryParse(priceType, out pt);

                                    int pe = 0;
                                    // A missing or unreadable PositionEffect becomes 1, as in the
                                    // single-row path.
                                    if (!int.TryParse(positionEffect, out pe))
                                    {
                                        pe = 1;
                                    }

                                    StrategyItem item = new StrategyItem(viewModel, section, name, symbols, qtys, setqty, pt, sliced, pe);
                                    // Symbol and Qty are split into parallel arrays, paired by
                                    // position. Qty needs an entry for every symbol.
                                    string[] symbols_split = symbols.Split(new char[] { ',' });
                                    string[] qtys_split = qtys.Split(new char[] { ',' });
                                    ObservableCollection<StrategyDetailItem> strategyDetailItems = new ObservableCollection<StrategyDetailItem>();
                                    for (int i = 0; i < symbols_split.Length; i++)
                                    {
                                        StrategyDetailItem strategyDetailItem = new StrategyDetailItem()
                                        {
                                            ProductShowName = TCoreAPI.Util.GetProductShowName2(symbols_split[i]),
                                            SymbolName = TCoreAPI.Util.GetSymbolName(symbols_split[i]),
                                            Qty = qtys_split[i]
                                        };

                                        strategyDetailItems.Add(strategyDetailItem);
                                    }

                                    item.strategyDetailItem = strategyDetailItems;


                                    // This path adds rows directly on the calling thread, without
                                    // the dispatcher hop that the single-row update uses.
                                    viewModel.strategyItems.Add(item);
                                    // Each strategy is subscribed on its own new thread, so a file
                                    // with many strategies starts many short threads.
                                    SubSymbols(item);
                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Subscribing runs on a new thread so the UI thread does not wait on it.
        /// </summary>
        private void SubSymbols(StrategyItem item = null)
        {
            new Thread(new ThreadStart(() =>
            {
                this.viewModel.SubSymbols(item);
            })).Start();
        }

        /// <summary>
        /// Called with no item by the full reload and by Dispose, and with the old item when one
        /// row is replaced. The view model receives whichever was passed.
        /// </summary>
        private void UnSubSymbols(StrategyItem item = null)
        {
            new Thread(new ThreadStart(() =>
            {
                this.viewModel.UnSubSymbols(item);
            })).Start();
        }

        /// <summary>
        /// The button's Tag carries the row's StrategyItem. Without one, nothing is published.
        /// Otherwise an order-submit widget is requested for that strategy's Guid in the current
        /// window, with AddNewWindow set to false.
        /// </summary>
        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn.Tag != null)
            {
                var item = btn.Tag as StrategyItem;
                if (item != null)
                {
                    var eventPlatform = eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_StrategySetting);
                    var args = new OpenWidgetEventPlatformArgs(this, default);
                    args.Param = new JObject { ["StrategyGuid"] = item.Guid }.ToString(Formatting.None);
                    args.Args = MenuGroupItems.Group_OrderSubmit;
                    args.SetChannel(EventPlatformChannelEnum.EventPlatformChannel_StrategySetting);
                    args.AddNewWindow = false;
                    eventPlatform.Publish(args);
                }
            }
        }

        /// <summary>
        /// Opens the editor for an existing strategy. Like new-strategy mode it sends StrategyMode
        /// "1", but it adds the Guid and the current legs.
        /// </summary>
        private void btn_edit_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn.Tag != null)
            {
                var item = btn.Tag as StrategyItem;
                if (item != null)
                {
                    var openArgs = new OpenAddNewTabWidgetEventPlatformArgs(this, channel);
                    openArgs.SetChannel(EventPlatformChannelEnum.EventPlatformChannel_StrategySetting);
                    openArgs.Args = MenuGroupItems.Group_Strategy;
                    openArgs.IsTopmost = true;
                    openArgs.From = mdiWindow;
                    // The editor gets the current legs as "symbol,qty" pairs joined by ';'.
                    JObject jobj = new JObject { ["StrategyMode"] = "1", ["StrategyGuid"] = item.Guid };
                    List<string> symbolqty = new List<string>();
                    // Pairs follow the enumeration order of dict_SymbolQty. For example, entries
                    // A→1 and B→-1 give "A,1;B,-1".
                    foreach (var SymbolName in item.dict_SymbolQty.Keys)
                    {
                        symbolqty.Add($"{SymbolName},{item.dict_SymbolQty[SymbolName]}");
                    }
                    jobj["StrategySymbolQty"] = string.Join(";", symbolqty);
                    openArgs.Param = jobj.ToString(Formatting.None);
                    eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_StrategySetting).Publish(openArgs);
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A channel is taken at load only when SetChannelId was not called before.
            if (channel == Guid.Empty)
            {
                SetChannelId(this.TryGetChannel());
            }
            // The full reload runs synchronously here, before the ordering step below is queued.
            UpdateOrderStrategy("");
            // This runs at ContextIdle, after the full load above has filled strategyItems. By
            // then the saved order can be matched against the loaded Guids.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                // Stays false if ReadGuidOrder throws, but the exception skips the name sort in
                // this pass.
                bool ret = false;
                try
                {
                    ret = ReadGuidOrder();
                    // The sort by name is applied only when no saved drag order exists. A saved
                    // order and a sort would otherwise fight over row positions.
                    if (!ret && view != null)
                    {
                        // DeferRefresh makes the view re-sort once, after both sort changes,
                        // instead of once per change.
                        using (view.DeferRefresh())
                        {
                            view.SortDescriptions.Clear();
                            view.SortDescriptions.Add(new SortDescription(nameof(StrategyItem.Name), ListSortDirection.Ascending));
                        }
                    }
                }
                catch (Exception ex)
                {
                    commonLogs.Error(this, ex);
                }
            }));

            viewModel.OnAccountUpdate();

            // Only the text "1" turns slicing on. A missing or different value hides the column.
            // SendOrder reads the same flag, so the column and the slicing of orders follow one
            // setting.
            if (I4Framework.Func.GetAppGlobalPermanentData("Master2_EnableStrategyOrderSliced", "0") == "1")
            {
                // Column index 3 is the slice column. The index follows the column order in the
                // XAML.
                dataGrid.Columns[3].Visibility = Visibility.Visible;
                btn_slicedSetting.Visibility = Visibility.Visible;
            }
            else
            {
                dataGrid.Columns[3].Visibility = Visibility.Collapsed;
                btn_slicedSetting.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Asks for confirmation in a modal dialog owned by this window, then deletes the
        /// strategy's section and its row.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn.Tag != null)
            {
                var item = btn.Tag as StrategyItem;
                if (item != null)
                {
                    //删除？
                    var windowdialog = new TCoreAPI.DialogWindow(false);
                    // The second argument is the fallback text if the resource is missing, and
                    // "[NAME]" is replaced by the strategy name.
                    windowdialog.txtBlock1.Text = I4Framework.Func.GetResource("StrategySetting.DeleteConfirm", "是否确定删除策略：[NAME]？").ToString().Replace("[NAME]", item.Name);
                    windowdialog.btn_ok.Content = I4Framework.Func.GetResource("StrategySetting.Delete", "删除").ToString();
                    windowdialog.Owner = Window.GetWindow(this);
                    windowdialog.ShowDialog();
                    // Closing the dialog without a choice leaves DialogResult null, and nothing is
                    // deleted.
                    if (windowdialog.DialogResult != null)
                    {
                        if (windowdialog.DialogResult == true)
                        {
                            // The strategy is removed from the file first and from the list after
                            // that. A reload then cannot bring it back.
                            TCoreAPI.Util.WriteString(item.Guid, null, null, Common.file);
                            // The Guid can remain in the saved GuidOrder. ReadGuidOrder skips
                            // Guids that no longer load.
                            viewModel.strategyItems.Remove(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The system name from the global data is compared in lower case by prefix. A match opens
        /// the TW account window. Any other name, including the empty default, opens the plain one.
        /// Both get the view model and are modal over this window.
        /// </summary>
        private void btn_account_Click(object sender, RoutedEventArgs e)
        {
            var tcSystemName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "");
            if (tcSystemName.ToLower().StartsWith("tcvoltrader"))
            {
                var accountSettingWindow = new AccountSettingWindowTW(viewModel) { Owner = Window.GetWindow(this) };
                accountSettingWindow.ShowDialog();
            }
            else{
                var accountSettingWindow = new AccountSettingWindow(viewModel) { Owner = Window.GetWindow(this) };
                accountSettingWindow.ShowDialog();
            }
            
        }

        /// <summary>
        /// The slice-setting window is requested through a quote-service topic. Without a quote
        /// service the click does nothing.
        /// </summary>
        private void btn_slicedSetting_Click(object sender, RoutedEventArgs e)
        {
            if (StrategySettingModule.QuoteService != null)
            {
                StrategySettingModule.QuoteService.TopicPublish("App_ShowSlicedSettingWindow", 0, "");
            }
        }

        private void btn_buy_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn.Tag != null)
            {
                var item = btn.Tag as StrategyItem;
                if (item != null)
                {
                    // Side 1 means the buy button. SendOrder flips the side for legs with a
                    // negative quantity.
                    SendOrder(item, 1);
                }
            }
        }


        private void btn_sell_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn.Tag != null)
            {
                var item = btn.Tag as StrategyItem;
                if (item != null)
                {
                    // Side 2 means the sell button.
                    SendOrder(item, 2);
                }
            }
        }

        /// <summary>
        /// Symbols, quantities and SetQty are read again from the file, while Name, PriceType,
        /// PositionEffect and EnableSliced come from the row item. The method works in three
        /// phases: it checks an account for every leg, builds OrderData for every leg and account,
        /// and then sends them all and writes history. A return in the first two phases sends
        /// nothing.
        /// </summary>
        private void SendOrder(StrategyItem item, int Side)
        {
            string section = item.Guid;
            string symbols = TCoreAPI.Util.ReadString(section, "Symbol", "", Common.file, "utf-8", 40960);
            string qtys = TCoreAPI.Util.ReadString(section, "Qty", "", Common.file, "utf-8", 40960);
            string setQty = TCoreAPI.Util.ReadString(section, "SetQty", "", Common.file);
            // A missing or unreadable SetQty gives 1. A parsed 0 or negative value is used as
            // read, unlike the full reload, which lifts it to 1.
            int multiple = 1;
            if (!int.TryParse(setQty, out multiple))
            {
                multiple = 1;
            }

            // One id is used for every leg of this send. It ties the order Strategy tags to the
            // history section.
            string OrderGuid = GetOrderGuid();
            string[] symbols_split = symbols.Split(new char[]{','});
            string[] qtys_split = qtys.Split(new char[] { ',' });

            //检查每个合约是否设定了下单帐户
            for (int i = 0; i < symbols_split.Length; i++)
            {
                // Account lookup and the order symbol both use the converted symbol, while
                // sub-account matching uses the symbol as stored.
                string symbol2 = Common.ConvertFromHOT(symbols_split[i]);
                if (GetAccount(symbol2) == null)
                {
                    var windowdialog = new TCoreAPI.DialogWindow(false);
                    windowdialog.txtBlock1.Text = I4Framework.Func.GetResource("StrategySetting.SemeltaZoccount", "請設定下單账号").ToString().Replace("[NAME]", item.Name);
                    windowdialog.btn_ok.Content = I4Framework.Func.GetResource("StrategySetting.Close", "关闭").ToString();
                    windowdialog.Owner = Window.GetWindow(this);
                    // Only the close button is shown, so the dialog is a notice, not a question.
                    windowdialog.btn_no.Visibility = Visibility.Collapsed;
                    windowdialog.ShowDialog();
                    return;
                }
            }

            Common.ShowNewOrderPlaceCountMessage(this);
            // One timestamp is shared by all legs and by the history entries of this send.
            string OrderTime = DateTime.Now.ToString($"yyyy/MM/dd HH:mm:ss.fff");
            // Reassigned for each leg. The last leg's account is the one still held after the
            // loop.
            TradingAccount tradingaccount = null;

            List<OrderData> orderDataList = new List<OrderData>();
            for (int i = 0; i < symbols_split.Length; i++)
            {
                string symbol = symbols_split[i];

                int qty = 0;
                // A quantity that does not parse becomes 0. A zero leg then counts as not
                // positive, so the side logic below treats it like a negative leg.
                int.TryParse(qtys_split[i], out qty);
                string symbol2 = Common.ConvertFromHOT(symbol);
                // The account is looked up again with the same converted symbol that the check
                // loop used.
                tradingaccount = GetAccount(symbol2);

                #region 如果是多帐户或者是帐户组--StrategySetting,获取正确的帐户和乘数
                //***说明：原策略的下单并不依赖帐户选择条件，而是依赖了帐户附属属性中的SptType（是否为交易系统），导致当时设计的在设置中进行了筛选，
                //但现在新版本中没有，所以如果是帐户组，就存在报错问题，因此需要特殊处理；而带帐户选择条件的策略下单倒无问题。本方法只供处理StrategySetting使用，不影响带帐户选择条件的策略下单。***
                List<string> brokerids = new List<string>();
                List<string> accounts = new List<string>();
                List<string> brokerGroups = new List<string>();
                Dictionary<string, int> dictAccountQtyMultiple = new Dictionary<string, int>();
                // This is the leg quantity times the strategy multiple. For example, a leg qty of
                // -2 with SetQty 3 gives 6. It is negative only when SetQty itself is negative.
                var multiple1 = Math.Abs(qty) * multiple;
                // Keys have the form "BrokerId-AccountId", which is the same form used for the
                // lookup further down.
                dictAccountQtyMultiple[tradingaccount.BrokerId + "-" + tradingaccount.AccountId] = multiple1;
                // A group account is split into the sub-accounts that cover the symbol's class.
                // Their quantities come from the service reply below, not from the leg quantity.
                if (tradingaccount.AccountGroupType == AccountGroupType.SingleAllot)
                {
                    List<string> subAccountQtyMultiple = new List<string>();
                    foreach (var e in tradingaccount.SubAccounts)
                    {
                        // A sub-account is used only when its AccountType letters cover the
                        // symbol's class: S for stocks, F for futures and O for options. A
                        // sub-account covering none of them gets no order for this leg.
                        if ((e.AccountType.Contains("S") && symbol.StartsWith("TC.S")) || (e.AccountType.Contains("F") && symbol.StartsWith("TC.F")) || (e.AccountType.Contains("O") && symbol.StartsWith("TC.O")))
                        {
                            brokerids.Add(e.BrokerId);
                            accounts.Add(e.AccountId);
                            // Each entry has the form "broker|account|qtyOrMultiplier|4|True", and
                            // entries are joined with "~" below.
                            subAccountQtyMultiple.Add($"{e.BrokerId}|{e.AccountId}|{e.QtyOrMultiplier}|4|{true}");
                        }
                    }
                    // The request names the parent account, the stored symbol, the joined
                    // sub-account entries and the total quantity as a positive text value.
                    var requestData = new JObject()
                    {
                        ["BrokerID"] = tradingaccount.BrokerId,
                        ["Account"] = tradingaccount.AccountId,
                        ["Symbol"] = symbol,
                        ["SubAcctOrdData"] = string.Join("~", subAccountQtyMultiple),
                        ["OrderQty"] = Math.Abs(multiple1).ToString()
                    };

                    object ev = "";
                    var inputjson = requestData.ToString(Newtonsoft.Json.Formatting.None);
                    commonLogs.Debug(this, $"DoSomething 10 1 {inputjson}");
                    // The reply comes back through ev as text. The code expects a JSON array of
                    // objects with BrokerID, Account and Multiple fields.
                    TradeAPI.DoSomething(10, 1, inputjson, ref ev);
                    commonLogs.Debug(this, $"DoSomething ret= {ev.ToString()}");
                    try
                    {
                        if (ev != null && !string.IsNullOrEmpty(ev.ToString()))
                        {
                            JArray json = JsonConvert.DeserializeObject(ev.ToString()) as JArray;
                            // A reply that is not a JSON array gives null here. The loop then
                            // throws, the catch below logs it, and no sub-account quantities are
                            // set.
                            foreach (JObject sub in json)
                            {
                                string brokerid = sub["BrokerID"].ToString();
                                string account = sub["Account"].ToString();
                                // A sub-account whose Multiple does not parse gets no entry. The
                                // build loop then treats it as an account with no quantity and
                                // stops the send.
                                if (int.TryParse(sub["Multiple"].ToString(), out int qtyMultiple))
                                {
                                    // The sub-account multiplier takes the sign of multiple1. The
                                    // side is decided separately from the leg qty's sign, so
                                    // multiple1 is normally positive here.
                                    if (multiple1 > 0)
                                    {
                                        dictAccountQtyMultiple[brokerid + "-" + account] = qtyMultiple;
                                    }
                                    else
                                    {
                                        dictAccountQtyMultiple[brokerid + "-" + account] = -qtyMultiple;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        commonLogs.Error(this, ex);
                    }
                }
                else
                {
                    // A plain account gets exactly one order for this leg, using the multiple1
                    // value stored above under its own key.
                    brokerids.Add(tradingaccount.BrokerId);
                    accounts.Add(tradingaccount.AccountId);
                    brokerGroups.Add(tradingaccount.BrokerGroup);
                }
                #endregion

                // For a plain account this runs once. For a group it runs once per matching
                // sub-account, in the order they were added.
                for (int j = 0; j < brokerids.Count; j++)
                {
                    string brokerid = brokerids[j];
                    string account = accounts[j];
                    // brokerGroups is filled only for a plain account, so sub-accounts of a group
                    // use the parent account's BrokerGroup.
                    string brokerGroup = j < brokerGroups.Count ? brokerGroups[j] : tradingaccount.BrokerGroup;

                    // The matrix is rebuilt for every account. The text has the form
                    // "ORDERTYPE:TIF,TIF;...", and only the first TIF of a type is used. For
                    // example, "LIMIT:ROD,IOC;MARKET:IOC" gives ROD for limit orders.
                    dict_orderTypeMatrix.Clear();
                    // The result is upper-cased, so the matrix keys compare against "LIMIT" and
                    // "MARKET", and the TIF names against upper-case case labels.
                    string ordertypeMatrixStr = AccountAPI.GetTimeInForce(brokerid, account, symbol2).ToUpper();
                    commonLogs.Debug(this, $"[GetOrderTypeMatrix] GetOrderTypeMatrix brokerid={brokerid} account={account} symbol={symbol2} result={ordertypeMatrixStr}");
                    foreach (var typeMatrix in ordertypeMatrixStr.Split(';'))
                    {
                        if (typeMatrix != "")
                        {
                            string[] type = typeMatrix.Split(':');
                            // Every non-empty segment needs a ':' in it. Without one, type[1]
                            // throws, and nothing in SendOrder catches it.
                            List<string> matrix = type[1].Split(',').ToList();
                            dict_orderTypeMatrix[type[0]] = matrix;
                        }
                    }


                    // A new OrderData is made for each account. Fields that no branch sets keep
                    // the values a fresh OrderData has.
                    var OrderData = new OrderData();
                    OrderData.ExtCommands = $"FitOrderFreq=1";
                    // The tag has the form "<strategy Guid>_<send id>_<name>", which matches the
                    // history section name plus the name.
                    OrderData.Strategy = item.Guid + "_" + OrderGuid + "_" + item.Name;
                    OrderData.BrokerId = brokerid;
                    OrderData.AccountId = account;
                    // The converted symbol is what the order carries, and the slice lookup below
                    // uses it too.
                    OrderData.Symbol = symbol2;
                    // This is only a starting value, replaced by the map lookup next. For a plain
                    // account with leg qty -2 and SetQty 3, both give 6.
                    OrderData.OrderQty = Math.Abs(qty) * multiple;

                    //多帐户 或者 帐户组，下单时按照各帐户/ 各子帐户的乘数 去下单
                    if (dictAccountQtyMultiple.TryGetValue(brokerid + "-" + account, out int accountqty))
                    {
                        // For a sub-account this is the Multiple from the reply as it came, not
                        // multiplied by the leg quantity.
                        OrderData.OrderQty = accountqty;
                    }
                    else
                    {
                        // A leg with no quantity entry ends the whole SendOrder after the error
                        // dialog. Orders are sent only after every leg is built, so no leg of the
                        // strategy goes out.
                        OrderData.OrderQty = 0;

                        // OrderQty was just set to 0, so this branch runs every time an account
                        // has no quantity entry.
                        if (OrderData.OrderQty <= 0)
                        {
                            int ret = -24;
                            // The message for this code is fetched on the calling thread before
                            // the dialog is queued.
                            var errMsg = TCoreAPI.Util.GetNewOrderErrorMsg(ret);
                            commonLogs.Debug(this, "[SendOrder] Qty<=0 --> show -24 error");
                            if (ret < 0)
                            {
                                // BeginInvoke only queues the dialog. SendOrder returns before the
                                // dialog is shown.
                                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    var windowdialog = new TCoreAPI.DialogWindow(false);
                                    windowdialog.txtBlock1.Text = errMsg;
                                    windowdialog.btn_no.Visibility = System.Windows.Visibility.Collapsed;
                                    windowdialog.Owner = System.Windows.Application.Current.MainWindow;
                                    // When the main window is less than 100 pixels tall, the
                                    // dialog is centered on the screen instead of being placed by
                                    // its owner.
                                    if (System.Windows.Application.Current.MainWindow.ActualHeight < 100)
                                    {
                                        windowdialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                    }
                                    windowdialog.ShowDialog();
                                }));
                            }
                            return;
                        }
                    }

                    // Side 1 is the buy button and 2 is the sell button. A leg with a negative qty
                    // trades the opposite way. For example, Buy on legs +1 and -1 buys the first
                    // leg and sells the second.
                    if (Side == 1)
                    {
                        OrderData.BSType = qty > 0 ? BSType.Buy : BSType.Sell;
                    }
                    else
                    {
                        OrderData.BSType = qty > 0 ? BSType.Sell : BSType.Buy;
                    }

                    // PositionEffect is cast to the strategy enum. Any value outside the four
                    // cases maps to Auto.
                    switch ((StrategyPositionEffect)item.PositionEffect)
                    {
                        case StrategyPositionEffect.Auto:
                            OrderData.OpenClose = OpenCloseType.Auto;
                            break;
                        case StrategyPositionEffect.Open:
                            OrderData.OpenClose = OpenCloseType.Open;
                            break;
                        case StrategyPositionEffect.Close:
                            OrderData.OpenClose = OpenCloseType.Close;
                            break;
                        case StrategyPositionEffect.CloseToday:
                            OrderData.OpenClose = OpenCloseType.CloseToday;
                            break;
                        default:
                            OrderData.OpenClose = OpenCloseType.Auto;
                            break;
                    }

                    // A PriceType matching none of these cases leaves OrderType, DisplayPrice and
                    // TimeInForce as a fresh OrderData has them.
                    switch ((StrategyPriceType)item.PriceType)
                    {
                        // BuyFirst prices a buy from the ask side and a sell from the bid side.
                        // SellFirst below does the reverse.
                        case StrategyPriceType.BuyFirst:
                            OrderData.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Limit;
                            if (OrderData.BSType == BSType.Buy)
                            {
                                OrderData.DisplayPrice = "ASK+0T";

                            }
                            else
                            {
                                OrderData.DisplayPrice = "BID+0T";
                            }

                            if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                            {
                                // Only the first listed TIF is used. A first entry other than ROD,
                                // IOC or FOK leaves TimeInForce at its default. For example,
                                // "LIMIT:GTC" or "LIMIT:" sets nothing.
                                switch (dict_orderTypeMatrix["LIMIT"][0])
                                {
                                    case "ROD":
                                        OrderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                                        break;
                                    case "IOC":
                                        OrderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.IOC;
                                        break;
                                    case "FOK":
                                        OrderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.FOK;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                // With no LIMIT entry for this account and symbol, a limit order
                                // gets ROD.
                                OrderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                            }

                            break;
                        case StrategyPriceType.SellFirst:
                            OrderData.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Limit;
                            if (OrderData.BSType == BSType.Buy)
                            {
                                OrderData.DisplayPrice = "BID+0T";

                            }
                            else
                            {
                                OrderData.DisplayPrice = "ASK+0T";
                            }

                            if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                            {
                                switch (dict_orderTypeMatrix["LIMIT"][0])
                                {
                                    case "ROD":
                                        OrderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                                        break;
                                    case "IOC":
                                        OrderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.IOC;
                                        break;
                                    case "FOK":
                                        OrderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.FOK;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                OrderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                            }

                            break;
                        // Last and Market3 return at once, so no leg of the strategy is sent.
                        case StrategyPriceType.Last:
                            return;
                        case StrategyPriceType.Market3:
                            return;
                        // Market orders get no DisplayPrice. Only the order type and time in force
                        // are set.
                        case StrategyPriceType.Market:
                            OrderData.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Market;
                            // For a market order with no MARKET entry, the time in force defaults
                            // to IOC. The limit-price branches default to ROD.
                            if (dict_orderTypeMatrix.ContainsKey("MARKET"))
                            {
                                switch (dict_orderTypeMatrix["MARKET"][0])
                                {
                                    case "ROD":
                                        OrderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                                        break;
                                    case "IOC":
                                        OrderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.IOC;
                                        break;
                                    case "FOK":
                                        OrderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.FOK;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                OrderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.IOC;
                            }
                            break;
                        // Mid is a limit order priced from the midpoint, using the same LIMIT
                        // time-in-force rules as BuyFirst.
                        case StrategyPriceType.Mid:
                            OrderData.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Limit;
                            OrderData.DisplayPrice = "MID+0T";
                            if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                            {
                                switch (dict_orderTypeMatrix["LIMIT"][0])
                                {
                                    case "ROD":
                                        OrderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                                        break;
                                    case "IOC":
                                        OrderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.IOC;
                                        break;
                                    case "FOK":
                                        OrderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.FOK;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                OrderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                            }

                            break;
                    }

                    #region 拆单

                    // Slicing needs both the global switch and the strategy's own Sliced flag.
                    if (I4Framework.Func.GetAppGlobalPermanentData("Master2_EnableStrategyOrderSliced", "0") == "1" && item.EnableSliced)
                    {
                        int sizeqty = -1;
                        // The lookup uses the broker group, the account and the converted symbol.
                        // For sub-accounts, brokerGroup is the parent's.
                        string slicedsetting = TCoreAPI.Util.GetSlicedSetting(brokerGroup, OrderData.AccountId, OrderData.Symbol);
                        if (!string.IsNullOrEmpty(slicedsetting))
                        {
                            // The slice setting is a comma list of "KEY:value" pairs. TYPE gives
                            // the side and QTY gives the slice size. When TYPE equals the Sell
                            // value, the size is negated. For example, "TYPE:<Sell value>,QTY:5"
                            // gives -5. Without a setting, DiscloseQty stays -1.
                            int bstype = -1;// 0买1卖
                            var settings = slicedsetting.Split(new[] { ',' });
                            foreach (var setting in settings)
                            {
                                var s = setting.Split(new[] { ':' });
                                if (s[0] == "TYPE")
                                {
                                    int.TryParse(s[1], out bstype);
                                }
                                else if (s[0] == "QTY")
                                {
                                    int.TryParse(s[1], out sizeqty);
                                }
                            }

                            if (bstype == (int)BSType.Sell)
                            {
                                sizeqty = -sizeqty;
                            }
                        }

                        // SlicedType is set whenever slicing is enabled, whether or not a stored
                        // setting was found.
                        OrderData.SlicedType = 4;
                        OrderData.DiscloseQty = sizeqty;
                    }

                    #endregion
                    //判断是否不下单，而是发送给风控
                    if (TradeAPI.GetNoMktTransByOrderMatrix(OrderData))
                    {
                        OrderData.UserKey1 = "DoNotGetNoMktTransByOrderMatrix";
                        orderDataList.Add(OrderData);
                    }
                }
            }
            #region 下单
            // Reached only when every leg and account was built without an early return. Orders go
            // out in the order they were built: leg by leg, then account by account.
            foreach (OrderData order in orderDataList)
            {
                JObject order_history = new JObject();
                // History records a type name taken from the strategy's price type. BuyFirst is
                // recorded as OpponentPrice, SellFirst as QueuePrice, Mid as Midpoint and Market
                // as Market. Any other price type records the order's own type.
                if ((StrategyPriceType)item.PriceType == StrategyPriceType.BuyFirst)
                {
                    order_history["OrderType"] = Puzzle.Predefine.Enum.Services.Order.OrderType.OpponentPrice.ToString();
                }
                else if ((StrategyPriceType)item.PriceType == StrategyPriceType.SellFirst)
                {
                    order_history["OrderType"] = Puzzle.Predefine.Enum.Services.Order.OrderType.QueuePrice.ToString();
                }
                else if ((StrategyPriceType)item.PriceType == StrategyPriceType.Market)
                {
                    order_history["OrderType"] = Puzzle.Predefine.Enum.Services.Order.OrderType.Market.ToString();
                }
                else if ((StrategyPriceType)item.PriceType == StrategyPriceType.Mid)
                {
                    order_history["OrderType"] = Puzzle.Predefine.Enum.Services.Order.OrderType.Midpoint.ToString();
                }
                else
                {
                    order_history["OrderType"] = order.OrderType.ToString();
                }

                order_history["OpenClose"] = order.OpenClose.ToString();
                order_history["TimeInForce"] = order.TimeInForce.ToString();
                order_history["OrderQty"] = order.OrderQty;
                // The history side uses the same 1 for buy and 2 for sell as the buttons, but here
                // it is the leg's actual side after any flip.
                order_history["Side"] = (order.BSType == BSType.Buy ? 1 : 2);
                order_history["SendTime"] = OrderTime;
                // The history key is per symbol and account, so two legs with the same symbol on
                // the same account keep only the later entry.
                TCoreAPI.Util.WriteString(item.Guid + "_" + OrderGuid, $"OrderSetting_{order.Symbol},{order.BrokerId}-{order.AccountId}", order_history.ToString(Newtonsoft.Json.Formatting.None), Common.file_history);
                // The history line is written before the order goes out, so an order that fails to
                // send still has a history entry.
                TradeAPI.SendOrder(order);
                commonLogs.Debug(this, $"[NewOrder] Symbol={order.Symbol} BrokerId={order.BrokerId} AccountId={order.AccountId} OrderQty={order.OrderQty} BSType={order.BSType.ToString()} OrderType={order.OrderType.ToString()} TimeInForce={order.TimeInForce.ToString()} OpenClose={order.OpenClose.ToString()} DisplayPrice={order.DisplayPrice} SlicedType={order.SlicedType} DiscloseQty={order.DiscloseQty} Strategy={order.Strategy}");
            }
            #endregion

            //写入下单时间和策略名字
            TCoreAPI.Util.WriteString(item.Guid + "_" + OrderGuid, $"Name", item.Name, Common.file_history);
            TCoreAPI.Util.WriteString(item.Guid + "_" + OrderGuid, $"SendTime", OrderTime, Common.file_history);
             // History listeners are told about the new entries. Empty data is sent, and
             // ContextIdle is passed as the priority argument.
             I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.MsgType_Notify, "", DispatcherPriority.ContextIdle, "StrategyManager.UpdateHistory");
        }

        private TradingAccount GetAccount(string symbol)
        {
            TradingAccount tradingAccount = null;
            string section = "";
            // The exchange is picked by symbol prefix, and the key is read from the ACCOUNT
            // section. The stored value must be "BrokerId-AccountId". An unmatched prefix or an
            // unknown account returns null.
            if (symbol.StartsWith("TC.S.SSE"))
            {
                section = TCoreAPI.Util.ReadString("ACCOUNT", "SSE.S", "", Common.file);

            }
            else if (symbol.StartsWith("TC.F.SSE") || symbol.StartsWith("TC.O.SSE"))
            {
                section = TCoreAPI.Util.ReadString("ACCOUNT", "SSE.FO", "", Common.file);
            }
            else if (symbol.StartsWith("TC.F.CFFEX"))
            {
                section = TCoreAPI.Util.ReadString("ACCOUNT", "CFFEX.F", "", Common.file);
            }
            else if (symbol.StartsWith("TC.O.CFFEX"))
            {
                section = TCoreAPI.Util.ReadString("ACCOUNT", "CFFEX.O", "", Common.file);
            }
            else if (symbol.StartsWith("TC.S.SZSE"))
            {
                section = TCoreAPI.Util.ReadString("ACCOUNT", "SZSE.S", "", Common.file);
            }
            else if (symbol.StartsWith("TC.F.SZSE") || symbol.StartsWith("TC.O.SZSE"))
            {
                section = TCoreAPI.Util.ReadString("ACCOUNT", "SZSE.FO", "", Common.file);
            }
            else if (symbol.StartsWith("TC.F.SHFE"))
            {
                section = TCoreAPI.Util.ReadString("ACCOUNT", "SHFE.F", "", Common.file);
            }
            else if (symbol.StartsWith("TC.O.SHFE"))
            {
                section = TCoreAPI.Util.ReadString("ACCOUNT", "SHFE.O", "", Common.file);
            }
            else if (symbol.StartsWith("TC.F.DCE"))
            {
                section = TCoreAPI.Util.ReadString("ACCOUNT", "DCE.F", "", Common.file);
            }
            else if (symbol.StartsWith("TC.O.DCE"))
            {
                section = TCoreAPI.Util.ReadString("ACCOUNT", "DCE.O", "", Common.file);
            }
            else if (symbol.StartsWith("TC.F.CZCE"))
            {
                section = TCoreAPI.Util.ReadString("ACCOUNT", "CZCE.F", "", Common.file);
            }
            else if (symbol.StartsWith("TC.O.CZCE"))
            {
                section = TCoreAPI.Util.ReadString("ACCOUNT", "CZCE.O", "", Common.file);
            }
            else if (symbol.StartsWith("TC.F.INE"))
            {
                section = TCoreAPI.Util.ReadString("ACCOUNT", "INE.F", "", Common.file);
            }
            else if (symbol.StartsWith("TC.O.INE"))
            {
                section = TCoreAPI.Util.ReadString("ACCOUNT", "INE.O", "", Common.file);
            }
            else if (symbol.StartsWith("TC.F.GFEX"))
            {
                section = TCoreAPI.Util.ReadString("ACCOUNT", "GFEX.F", "", Common.file);
            }
            else if (symbol.StartsWith("TC.O.GFEX"))
            {
                section = TCoreAPI.Util.ReadString("ACCOUNT", "GFEX.O", "", Common.file);
            }
            else if (symbol.StartsWith("TC.F.TWF"))
            {
                section = TCoreAPI.Util.ReadString("ACCOUNT", "TWF.F", "", Common.file);
            }
            else if (symbol.StartsWith("TC.O.TWF"))
            {
                section = TCoreAPI.Util.ReadString("ACCOUNT", "TWF.O", "", Common.file);
            }

            if (!string.IsNullOrEmpty(section))
            {
                try
                {
                    // A copy of the list is walked so that a change to the shared list during the
                    // loop does not break enumeration.
                    foreach (TradingAccount item in Common.list_tradingAccount.ToList())
                    {
                        // The first account whose joined ids equal the stored value is returned.
                        if (item.BrokerId + "-" + item.AccountId == section)
                        {
                            tradingAccount = item;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure while walking the list is logged, and null is returned, so the
                    // caller shows the missing-account dialog.
                    TCoreAPI.Logger.Exception(this, ex);
                }
            }

            return tradingAccount;
        }

        private string GetOrderGuid()
        {
            // The id is this view's hash code followed by the time as HHmmssfff. For example,
            // 12345 at 09:30:15.123 gives "12345093015123". Two sends in the same millisecond from
            // the same view get the same id.
            return this.GetHashCode().ToString() + DateTime.Now.ToString("HHmmssfff");
        }

        /// <summary>
        /// Holds the row item being dragged. It is set when a drag starts and read by
        /// dataGrid_Drop. The property is registered under its own name with UIElement as owner.
        /// </summary>
        public static readonly DependencyProperty DraggedItemProperty =
            DependencyProperty.Register("StrategySettingDraggedItem", typeof(StrategyItem), typeof(UIElement));

        public StrategyItem DraggedItem
        {
            get { return (StrategyItem)GetValue(DraggedItemProperty); }
            set { SetValue(DraggedItemProperty, value); }
        }
        /// <summary>
        /// The press position, taken relative to the root element like the positions in
        /// PreviewMouseMove, so their difference measures how far the mouse moved.
        /// </summary>
        private System.Windows.Point startPoint;
        /// <summary>
        /// True only while DoDragDrop runs, so moves during a drag cannot start a second one.
        /// </summary>
        private bool isDragging;

        private void dataGrid_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    // Releasing the button forgets the pressed row, so a later move cannot start a
                    // drag from a stale row.
                    if (rowobj != null)
                    {
                        rowobj = null;
                    }
                    return;
                }

                // Uses the same null reference as startPoint, so both points are in one coordinate
                // space.
                var position = e.GetPosition(null);
                Vector diff = startPoint - position;
                if (!isDragging)
                {
                    // A drag starts only after the mouse passes the system drag distance, so plain
                    // clicks on buttons in a row still work.
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        // A press that found no row, such as one on a column header, never starts
                        // a drag.
                        if (rowobj != null)
                        {
                            isDragging = true;
                            // Find the data behind the row
                            DraggedItem = (StrategyItem)rowobj.Item;
                            // Initialize the drag & drop operation
                            DataObject dragData = new DataObject();
                            dragData.SetData("Data", DraggedItem);
                            // Set the cursor
                            this.Cursor = System.Windows.Input.Cursors.ScrollNS;
                            GiveFeedbackEventHandler feedbackHandler = new GiveFeedbackEventHandler(DragSource_GiveFeedback);
                            this.GiveFeedback += feedbackHandler;
                            // Start the drag & drop operation
                            System.Windows.DragDrop.DoDragDrop(this, dragData, System.Windows.DragDropEffects.Move);

                            this.GiveFeedback -= feedbackHandler;
                            isDragging = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void dataGrid_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // The walk goes from the pressed element up through its parents and stops at the
                // first column header or cell. It reaches null if there is neither.
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                // 查找可视树以确定鼠标点击的源头是否为DataGridColumnHeader  

                while ((dep != null) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader) && !(dep is DataGridCell))
                {

                    dep = VisualTreeHelper.GetParent(dep);

                }

                // A press on a column header is left to sorting and is never recorded as the start
                // of a drag.
                if (dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
                {
                    return;
                }

                startPoint = e.GetPosition(null);
                // The row is found at the press point in grid coordinates and kept for
                // PreviewMouseMove.
                rowobj = I4Framework.Utilities.TreeHelper.TryFindFromPoint<DataGridRow>((UIElement)sender, e.GetPosition(dataGrid));
                if (rowobj == null)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOGSTATUS_DEBUG, this, new[] { "rowobj=null" });
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }



        private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            try
            {
                // Marking feedback handled keeps the ScrollNS cursor set above in place of the
                // default drag cursors.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOGSTATUS_ERROR, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

        }

        /// <summary>
        /// Moves the dragged strategy to the target row's position and saves the new Guid order.
        /// </summary>
        private void dataGrid_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // Reset the cursor
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                // A drop outside any row changes nothing.
                DataGridRow droptarget = I4Framework.Utilities.TreeHelper.TryFindFromPoint<DataGridRow>((UIElement)sender, e.GetPosition(dataGrid));
                if (droptarget != null)
                {
                    StrategyItem target = (StrategyItem)droptarget.Item;
                    // Dropping A onto C in [A,B,C] gives indexes 0 and 2, and Move then yields
                    // [B,C,A]. The dragged row takes the target's position.
                    int removedIdx = viewModel.strategyItems.IndexOf(DraggedItem);
                    int targetIdx = viewModel.strategyItems.IndexOf(target);
                    // A row that left the collection during the drag gives -1, and nothing moves
                    // or is saved.
                    if (removedIdx >= 0 && targetIdx >= 0)
                    {
                        // A drag sets a manual order, so the column sort is dropped and the column
                        // sort arrows are cleared as well. The view then shows the source
                        // collection's own order, and the drop persists that.
                        if (view != null && view.SortDescriptions.Count > 0)
                        {
                            view.SortDescriptions.Clear();
                            foreach (DataGridColumn column in dataGrid.Columns)
                            {
                                column.SortDirection = null;
                            }
                        }
                        // Both indexes come from the source collection, which is what Move works
                        // on, so the view's earlier sort order does not change which rows move.
                        viewModel.strategyItems.Move(removedIdx, targetIdx);

                        // The saved order is read from the grid after the move. It is a
                        // comma-joined list of strategy Guids, and ReadGuidOrder reads it back on
                        // the next load.
                        List<string> list = new List<string>();
                        // dataGrid.Items follows the view. With the sort cleared above, it lists
                        // rows in the source order after the move.
                        foreach (StrategyItem draggedItem in dataGrid.Items)
                        {
                            list.Add(draggedItem.Guid);
                        }

                        // UserSetting.ini under the app root is the file that ReadGuidOrder and
                        // dataGrid_Sorting also use.
                        var iniFile = I4Framework.Prop.AppRootPath + "UserSetting.ini";
                        TCoreAPI.Util.WriteString("StrategySetting", "GuidOrder", string.Join(",", list), iniFile);
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Returns true whenever a non-empty GuidOrder was read, even if none of its Guids match a
        /// loaded strategy. In that case no row moves, and the name sort is still skipped.
        /// </summary>
        private bool ReadGuidOrder()
        {
            try
            {
                var iniFile = I4Framework.Prop.AppRootPath + "UserSetting.ini";
                // A missing file or an empty GuidOrder returns false, so the caller applies the
                // name sort.
                if (File.Exists(iniFile))
                {
                    var str = TCoreAPI.Util.ReadString("StrategySetting", "GuidOrder", "", iniFile);
                    if (!string.IsNullOrEmpty(str))
                    {
                        var guids = str.Split(new[] { ',' });
                        List<string> existGuids = new List<string>();
                        for (int i = 0; i < guids.Length; i++)
                        {
                            var item = guids[i];
                            // Saved Guids are kept only if a loaded strategy has them, so Move
                            // below never targets an index past the listed strategies.
                            foreach (var strategy in viewModel.strategyItems)
                            {
                                if (strategy.Guid == item)
                                {
                                    existGuids.Add(item);
                                    break;
                                }
                            }
                        }

                        // Each saved Guid is moved to position i in turn. Saved Guids with no
                        // loaded strategy are dropped first, and strategies missing from the saved
                        // list end up after the listed ones. For example, a saved "B,A" and items
                        // [A,B,C] give [B,A,C].
                        for (int i = 0; i < existGuids.Count; i++)
                        {
                            StrategyItem item = null;
                            foreach (var strategy in viewModel.strategyItems)
                            {
                                if (strategy.Guid == existGuids[i])
                                {
                                    item = strategy;
                                    break;
                                }
                            }

                            if (item != null)
                            {
                                var index = viewModel.strategyItems.IndexOf(item);
                                viewModel.strategyItems.Move(index, i);
                            }
                        }

                        // True means a saved order was applied, so the load path skips the default
                        // sort by name.
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while reading or moving returns false, so the name sort is applied.
                commonLogs.Error(this, ex);
            }

            return false;
        }

        /// <summary>
        /// Runs before the grid applies the new sort and does not cancel it. The saved order is
        /// cleared only if the settings file already exists.
        /// </summary>
        private void dataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                var iniFile = I4Framework.Prop.AppRootPath + "UserSetting.ini";
                if (File.Exists(iniFile))
                {
                    // Sorting a column discards the manual drag order. The next load then falls
                    // back to the ascending sort by Name.
                    TCoreAPI.Util.WriteString("StrategySetting", "GuidOrder", null, iniFile);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// The toggle's visual parents lead to its cell and then its row. A toggle outside any cell
        /// does nothing. Checking shows the strategy's detail rows.
        /// </summary>
        private void btn_expand_Checked(object sender, RoutedEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            // 查找可视树以确定鼠标点击的源头是否为DataGridColumnHeader 

            while ((dep != null) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader) && !(dep is DataGridCell))
            {

                dep = VisualTreeHelper.GetParent(dep);

            }

            if (dep is DataGridCell)
            {
                while (dep != null && !(dep is DataGridRow))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                var row = dep as DataGridRow;
                if (row != null)
                {
                    // The row's own grid gives its index in view order, which matches Items for
                    // the lookup on the next lines.
                    var con = ItemsControl.ItemsControlFromItemContainer(row);
                    var myDataGrid = con as DataGrid;
                    var index = myDataGrid.ItemContainerGenerator.IndexFromContainer(row);
                    var item = myDataGrid.Items[index] as StrategyItem;
                    if (item != null)
                    {
                        // The row index is in view order, so the item is found again in the source
                        // collection before its visibility is changed.
                        index = viewModel.strategyItems.IndexOf(item);
                        viewModel.strategyItems[index].DetailVisibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Same row lookup as the checked handler. Unchecking collapses the strategy's detail rows.
        /// </summary>
        private void btn_expand_UnChecked(object sender, RoutedEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            // 查找可视树以确定鼠标点击的源头是否为DataGridColumnHeader   

            while ((dep != null) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader) && !(dep is DataGridCell))
            {

                dep = VisualTreeHelper.GetParent(dep);

            }

            if (dep is DataGridCell)
            {
                while (dep != null && !(dep is DataGridRow))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                var row = dep as DataGridRow;
                if (row != null)
                {
                    var con = ItemsControl.ItemsControlFromItemContainer(row);
                    var myDataGrid = con as DataGrid;
                    var index = myDataGrid.ItemContainerGenerator.IndexFromContainer(row);
                    var item = myDataGrid.Items[index] as StrategyItem;
                    if (item != null)
                    {
                        index = viewModel.strategyItems.IndexOf(item);
                        viewModel.strategyItems[index].DetailVisibility = Visibility.Collapsed;
                    }
                }
            }
        }
   

        /// <summary>
        /// Same row lookup as the expand toggles. Checking shows the row's action buttons.
        /// </summary>
        private void btn_lock_Checked(object sender, RoutedEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            // 查找可视树以确定鼠标点击的源头是否为DataGridColumnHeader   

            while ((dep != null) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader) && !(dep is DataGridCell))
            {

                dep = VisualTreeHelper.GetParent(dep);

            }

            if (dep is DataGridCell)
            {
                while (dep != null && !(dep is DataGridRow))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                var row = dep as DataGridRow;
                if (row != null)
                {
                    var con = ItemsControl.ItemsControlFromItemContainer(row);
                    var myDataGrid = con as DataGrid;
                    var index = myDataGrid.ItemContainerGenerator.IndexFromContainer(row);
                    var item = myDataGrid.Items[index] as StrategyItem;
                    if (item != null)
                    {
                        index = viewModel.strategyItems.IndexOf(item);
                        viewModel.strategyItems[index].ButtonVisibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Unchecking collapses the row's action buttons again, using the same row lookup.
        /// </summary>
        private void btn_lock_UnChecked(object sender, RoutedEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            // 查找可视树以确定鼠标点击的源头是否为DataGridColumnHeader   

            while ((dep != null) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader) && !(dep is DataGridCell))
            {

                dep = VisualTreeHelper.GetParent(dep);

            }

            if (dep is DataGridCell)
            {
                while (dep != null && !(dep is DataGridRow))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                var row = dep as DataGridRow;
                if (row != null)
                {
                    var con = ItemsControl.ItemsControlFromItemContainer(row);
                    var myDataGrid = con as DataGrid;
                    var index = myDataGrid.ItemContainerGenerator.IndexFromContainer(row);
                    var item = myDataGrid.Items[index] as StrategyItem;
                    if (item != null)
                    {
                        index = viewModel.strategyItems.IndexOf(item);
                        viewModel.strategyItems[index].ButtonVisibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// The resize is queued at ContextIdle, after pending layout and render work, so the new
        /// selection text is in place first. Column index 4 follows the XAML column order.
        /// </summary>
        private void comboBox_positionEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                try
                {
                    // Setting a fixed width and then Auto makes the column resize to fit the new
                    // selection text.
                    dataGrid.Columns[4].Width = new DataGridLength(dataGrid.Columns[4].ActualWidth);
                    dataGrid.Columns[4].Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOGSTATUS_ERROR, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }));
        }
    }

}
