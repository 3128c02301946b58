/*
 * Shows one saved order strategy as a WPF grid of per-symbol, per-account rows and passes the
 * user's send, chase, resend and cancel clicks to StrategyOrderViewModel. A strategy GUID can
 * arrive from saved settings, a new-tab parameter, an open-widget parameter or an event-platform
 * message, and each path stores it and calls LoadStrategy. LoadStrategy reads the strategy from
 * the strategy file, or from the spread file, and works out account quantities and SymbolItem rows
 * on a worker thread, posting UI changes through the dispatcher. An order GUID links the view to
 * an earlier send recorded in the history file; when it is kept, saved order settings are restored
 * per row and a strategy report is requested. SetChannelId sets up the channel subscription, and
 * Dispose removes it along with the view model's service events and the framework message
 * registration.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Prism.Ioc;
using Predefine.Utilities;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using StrategyOrder.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using TCoreAPI;
using Util = TCoreAPI.Util;

namespace StrategyOrder.Views
{
    /// <summary>
    /// Interaction logic for StrategyOrderView.xaml
    /// </summary>
    public partial class StrategyOrderView : UserControl, IMasterWidget, IDisposable, IChannelObject, IAddNewTabWidget, IMasterOpenWidget
    {
        #region Property
        /// <summary>
        /// Host window given by SetMdiWindow; it stays null until then, which is why the
        /// search-mask calls check it first.
        /// </summary>
        private IMdiWindow mdiWindow;
        public IMdiWindow MdiWindow => mdiWindow;

        /// <summary>
        /// Event-platform channel this view listens on. Guid.Empty means none is set yet, and the
        /// Loaded handler then looks one up. Messages for other channels are ignored.
        /// </summary>
        public Guid channel = Guid.Empty;
        public IEventPlatformFactory eventPlatformFactory;
        /// <summary>
        /// Platform fetched for the current channel, kept so that SetChannelId and Dispose can
        /// unsubscribe the same handler before it is replaced or dropped.
        /// </summary>
        IEventPlatform eventPlatform = null;
        readonly ICommonLogs commonLogs = StrategyOrderModule.CommonLogs;
        public IGobalSetting gobalSetting;

        /// <summary>
        /// Taken from the DataContext in the constructor. Rows, selection flags and order actions
        /// live in the view model, which also holds a reference back to this view.
        /// </summary>
        StrategyOrderViewModel viewModel;

        /// <summary>
        /// Identifies one send of this strategy. Together with StrategyGuid it names the history
        /// section that holds the send time and the per-row order settings. Empty means no earlier
        /// send is tied to this view, and GetOrderGuid creates one when needed.
        /// </summary>
        public string OrderGuid = "";
        
        public string StrategyName = "";
        /// <summary>
        /// GUID of the strategy shown. It is the section name read from the strategy and spread
        /// files; while it is empty the view shows the search mask instead of rows.
        /// </summary>
        public string StrategyGuid = "";
        #endregion Property

        #region Constructor
        /// <summary>
        /// Order matters: the view model is wired to this view and its service events before the
        /// grid binds to its row collection. The three ini paths are static on Common, so every
        /// instance points at the same files in the entry executable's folder.
        /// </summary>
        public StrategyOrderView(IEventPlatformFactory eventPlatformFactory,IGobalSetting gobalSetting)
        {
            InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;
            this.gobalSetting = gobalSetting;
            // InitializeComponent creates the DataContext; if it is not a StrategyOrderViewModel,
            // the cast gives null and the next line throws.
            this.viewModel = this.DataContext as StrategyOrderViewModel;
            viewModel.view = this;
            viewModel.SetServiceEvents();
            this.dataGrid.ItemsSource = this.viewModel.symbolItems;
            var fileinfo = new FileInfo(Assembly.GetEntryAssembly().Location);
            Common.file = $"{fileinfo.Directory.FullName}\\OrderStrategy.ini";
            Common.file_spread = $"{fileinfo.Directory.FullName}\\OrderSpread.ini";
            Common.file_history = $"{fileinfo.Directory.FullName}\\OrderStrategyHistory.ini";

            // Subscribes to the account-update framework message handled by OnFrameworkMessageEx;
            // Dispose removes it with UnRegisterAllMessage.
            Func.RegisterMessage(this, "StrategySetting.UpdateAccount");
        }
        #endregion Constructor

        #region Method
        /// <summary>
        /// Removes the three subscriptions this view holds: framework messages, the view model's
        /// service events and, if a channel was ever set, the event-platform handler.
        /// </summary>
        public void Dispose()
        {
            Func.UnRegisterAllMessage(this);
            viewModel.UnSetServiceEvents();
            if (eventPlatform != null)
                eventPlatform.Unsubscribe(OnEventPlatformMessage);
        }
        /// <summary>
        /// A strategy may already be loaded before the window is attached, for example from saved
        /// settings, so the mask is hidden here as well as in LoadStrategyAction.
        /// </summary>
        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;
            if (!string.IsNullOrEmpty(StrategyGuid))
                this.mdiWindow.HideSearchMask();
        }

        public Guid GetChannelId()
        {
            return channel;
        }

        /// <summary>
        /// Unsubscribing first means the handler is not left on the previous channel's platform
        /// when the channel changes; setting the same channel again just subscribes again.
        /// </summary>
        public void SetChannelId(Guid channel)
        {
            if (eventPlatform != null)
                eventPlatform.Unsubscribe(OnEventPlatformMessage);

            this.channel = channel;

            // The platform is looked up by the string form of the channel GUID.
            eventPlatform = eventPlatformFactory.FetchEventPlatform(this.channel.ToString());
            eventPlatform.Subscribe(OnEventPlatformMessage);
        }
        /// <summary>
        /// Only a string parameter is taken as a strategy GUID; any other value leaves the view
        /// unchanged. Loading replaces any rows already shown.
        /// </summary>
        public void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            if (parameter is string strategy_guid)
            {
                this.StrategyGuid = strategy_guid;
                LoadStrategy();
            }
        }
        /// <summary>
        /// Saves the strategy GUID, the tab caption held in Tag and the order GUID as compact JSON
        /// for SetSettingString to read back. With no strategy the result is an empty string, and
        /// an exception while building it is logged and also gives an empty string.
        /// </summary>
        string IMasterWidget.GetSettingString()
        {
            string statistics_group_setting = "";
            try
            {
                if (!string.IsNullOrEmpty(StrategyGuid))
                {
                    statistics_group_setting = new JObject
                    {
                        ["StrategyGuid"] = this.StrategyGuid,
                        ["Tag"] = this.Tag.ToString(),
                        ["OrderGuid"] = this.OrderGuid,
                    }.ToString(Formatting.None);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
            return statistics_group_setting;
        }

        /// <summary>
        /// Restores the fields written by GetSettingString. A value that does not deserialize to a
        /// JSON object is ignored, and a parse exception is logged. LoadStrategy runs even when no
        /// StrategyGuid was stored; in that case it only clears the rows.
        /// </summary>
        void IMasterWidget.SetSettingString(string setting)
        {
            try
            {
                if (JsonConvert.DeserializeObject(setting) is JObject jObject)
                {
                    if (jObject["StrategyGuid"] != null)
                        StrategyGuid = jObject["StrategyGuid"].ToString();
                    if (jObject["OrderGuid"] != null)
                        OrderGuid = jObject["OrderGuid"].ToString();
                    //如果之前保存设定中有OrderGuid，则检查本地文件时候符合登录时间逻辑，如果不符合就清空OrderGuid
                    if (!string.IsNullOrEmpty(OrderGuid))
                    {
                        // The order GUID is checked against the login time only when a last-login
                        // time is stored and parses; otherwise it is kept as saved. Example: sent
                        // at 09:00 with login at 10:00 clears it, while sent at 11:00 with login
                        // at 10:00 keeps it.
                        var LoginTimestr = Func.GetAppGlobalPermanentData("LastLoginTime");
                        if (!string.IsNullOrEmpty(LoginTimestr) && DateTime.TryParse(LoginTimestr, out DateTime loginTime))
                        {
                            // The send time is read from the history section named
                            // StrategyGuid_OrderGuid. A missing or unparseable send time also
                            // clears the order GUID.
                            var SendTime = Util.ReadString($"{StrategyGuid}_{OrderGuid}", "SendTime", "", Common.file_history);
                            if (!string.IsNullOrEmpty(SendTime) && DateTime.TryParse(SendTime, out DateTime sendOrderTime))
                            {
                                if (sendOrderTime < loginTime)
                                    OrderGuid = "";
                            }
                            else
                                OrderGuid = "";
                        }
                    }
                    LoadStrategy();
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Acts only on messages for this view's channel. A WidgetAddExtraTab message carrying a
        /// string GUID fills this view if it has no strategy yet; otherwise the host window is
        /// asked to open another tab for that strategy.
        /// </summary>
        private void OnEventPlatformMessage(object obj)
        {
            EventPlatformArgs args = obj as EventPlatformArgs;
            if (args == null) return;

            if (args.Guid != channel) return;
            if (args.EventPlatformChannel == EventPlatformChannelEnum.WidgetAddExtraTab)
            {
                AddNewTabEventPlatformArgs arg = obj as AddNewTabEventPlatformArgs;
                if (arg != null)
                {
                    // The pattern variable has the same name as the field, which is why the field
                    // is written through this.
                    if (arg.Args is string StrategyGuid)
                    {
                        if (string.IsNullOrEmpty(this.StrategyGuid))
                        {
                            this.StrategyGuid = StrategyGuid;
                            LoadStrategy();
                        }
                        else
                            mdiWindow.AddTab(StrategyGuid);
                    }
                }                
            }
        }

        /// <summary>
        /// Reading the ini files and building rows run on a new thread, and LoadStrategyAction
        /// posts every UI change back through the dispatcher. Each call starts its own thread, so
        /// overlapping calls are not serialized here.
        /// </summary>
        private void LoadStrategy()
        {
            Thread thread = new Thread(new ThreadStart(LoadStrategyAction));
            thread.Start();
        }

        /// <summary>
        /// 计算明细设定里的配比下单时的期望合约数量
        /// </summary>
        public void GetGroupAccountOrderQty()
        {
            // Works on a snapshot list instead of the live row collection. Only rows whose Qty is
            // 0 are recomputed; rows that already have a quantity are left as they are.
            var ls = viewModel.symbolItems.Cast<SymbolItem>().ToList();
            foreach (var item in ls)
            {
                if (item.Qty == 0)
                {
                    //计算期望合约数量
                    var symbol = Util.ReadString(StrategyGuid, "Symbol", "", Common.file, "utf-8", 40960);
                    // Symbol and Qty are parallel comma lists, and SetQty is a multiplier applied
                    // to every entry. Spread rows read the same keys from the spread file instead.
                    var qty = Util.ReadString(StrategyGuid, "Qty", "", Common.file, "utf-8", 40960);
                    string last_qty = Util.ReadString(StrategyGuid, "SetQty", "", Common.file);
                    if (item.IsSpread)
                    {
                        symbol = Util.ReadString(StrategyGuid, "Symbol", "", Common.file_spread, "utf-8", 40960);
                        qty = Util.ReadString(StrategyGuid, "Qty", "", Common.file_spread, "utf-8", 40960);
                        last_qty = Util.ReadString(StrategyGuid, "SetQty", "", Common.file_spread);
                    }
                    var Str_Account = symbol.Split(',');//允许重复
                    var Str_Qty = qty.Split(',');

                    var str_qty = "";
                    // The first position whose symbol matches supplies the quantity, so for a
                    // repeated symbol only its first entry counts. With no match the string stays
                    // empty, which parses to 0.
                    for (int i = 0; i < Str_Account.Length; i++)
                    {
                        if (Str_Account[i] == item.Symbol)
                        {
                            str_qty = Str_Qty[i];
                            break;
                        }
                    }
                    // A missing or non-numeric SetQty defaults to 1. Example: Symbol "A,B", Qty
                    // "2,-3" and SetQty "5" give -15 for row B; the sign carries the direction and
                    // is dropped when Qty is set.
                    if (!int.TryParse(last_qty, out var str_qty_last))
                    {
                        str_qty_last = 1;
                    }
                    int str_qty_int = 0;
                    int.TryParse(str_qty, out str_qty_int);
                    str_qty_int *= str_qty_last;
                    var dicc_symbol_qty = new Dictionary<string, int>();
                    TradingAccount group_account=null;
                    //如果是价差则用已知的帐号去获取
                    if (item.IsSpread)
                    {
                        // Spread rows first try the account already stored on the row, and use the
                        // symbol lookup only when that gives nothing.
                        var account = item.BrokerAcc;
                        if (!string.IsNullOrEmpty(account))
                        {
                            group_account = StrategyOrderModule.AccountService.GetTradingAccount(account);
                        }
                        if (group_account == null)
                        {
                            group_account = Common.GetAccount(item.Symbol, item.IsSpread);
                        }
                    }
                    else
                    {
                        group_account = Common.GetAccount(item.Symbol, item.IsSpread);
                    }
                    if (group_account != null)
                    {
                        // A row without an account takes the resolved one, so the lookup at the
                        // end finds the quantity under the same BrokerId-AccountId key.
                        if (string.IsNullOrEmpty(item.BrokerAcc))
                        {
                            item.BrokerAcc=$"{group_account.BrokerId}-{group_account.AccountId}";
                        }
                        // Keys have the form BrokerId-AccountId, matching BrokerAcc on rows. The
                        // group account's own quantity is stored first, and sub-account multiples
                        // from the service are added next to it.
                        dicc_symbol_qty[$"{group_account.BrokerId}-{group_account.AccountId}"] = str_qty_int;
                        if (group_account.AccountGroupType == AccountGroupType.ProportionGroup)
                        {
                            //如果允许大小单下单的，则需要取出来可下单的产品开仓倍数
                            var str_sub_account = new List<string>();
                            // A sub-account is included when its AccountType contains the letter
                            // that matches the symbol's prefix: S for TC.S, F for TC.F, O for
                            // TC.O. Example: type "SF" is included for symbol TC.F.X but not for
                            // TC.O.X. Each entry is BrokerId|AccountId|QtyOrMultiplier|Auto action
                            // as int|true, and entries are joined by ~.
                            foreach (var subAccount in group_account.SubAccounts)
                            {
                                if ((subAccount.AccountType.Contains("S") && item.Symbol.StartsWith("TC.S"))
                                    || (subAccount.AccountType.Contains("F") && item.Symbol.StartsWith("TC.F"))
                                    || (subAccount.AccountType.Contains("O") && item.Symbol.StartsWith("TC.O")))
                                {
                                    str_sub_account.Add(string.Format("{0}|{1}|{2}|{3}|{4}", subAccount.BrokerId, subAccount.AccountId, subAccount.QtyOrMultiplier, (int)OrderSubAcctAction.Auto, true));
                                }
                            }
                            // The request carries the absolute quantity; the sign is applied again
                            // to each returned multiple below.
                            var obj = new JObject
                            {
                                ["BrokerID"] = group_account.BrokerId,
                                ["Account"] = group_account.AccountId,
                                ["Symbol"] = item.Symbol,
                                ["SubAcctOrdData"] = string.Join("~", str_sub_account),
                                ["OrderQty"] = Math.Abs(str_qty_int).ToString(),
                            };
                            object ret = "";
                            var job_str = obj.ToString(Formatting.None);
                            commonLogs.Debug(this, $"[GetGroupAccountOrderQty] DoSomething 10 1 {job_str}");
                            // The result comes back through ret and is read as a JSON array of
                            // objects with BrokerID, Account and Multiple. Any other shape, or an
                            // empty result, leaves only the group's own entry.
                            StrategyOrderModule.OrderService.DoSomething(10, 1, job_str, ref ret);
                            commonLogs.Debug(this, $"[GetGroupAccountOrderQty] DoSomething ret= {ret.ToString()}");
                            try
                            {
                                if (ret != null && !string.IsNullOrEmpty(ret.ToString()))
                                {
                                    if (JsonConvert.DeserializeObject(ret.ToString()) is JArray jsonarr)
                                    {
                                        foreach (var token in jsonarr)
                                        {
                                            var entry = (token as JObject);
                                            var broker_id = entry["BrokerID"].ToString();
                                            var account_id = entry["Account"].ToString();
                                            if (int.TryParse(entry["Multiple"].ToString(), out int n))
                                            {
                                                // Multiples take the order's direction: positive for
                                                // a positive quantity, negative for zero or
                                                // negative. Example: quantity -15 with Multiple 3
                                                // stores -3.
                                                if (str_qty_int > 0)
                                                    dicc_symbol_qty[broker_id + "-" + account_id] = n;
                                                else
                                                    dicc_symbol_qty[broker_id + "-" + account_id] = -n;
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
                        // The row's quantity is the absolute value stored under its own account
                        // key. If that key was never filled, Qty stays 0.
                        if (dicc_symbol_qty.TryGetValue(item.BrokerAcc, out int qty1))
                        {
                            item.Qty = Math.Abs(qty1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the channel first, then loads the strategy named in the JSON parameter. An empty
        /// parameter, or one without StrategyGuid, only changes the channel.
        /// </summary>
        void IMasterOpenWidget.SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            SetChannelId(openWidgetEventPlatformArgs.Guid);
            if (!string.IsNullOrEmpty(openWidgetEventPlatformArgs.Param))
            {
                object openType = JsonConvert.DeserializeObject(openWidgetEventPlatformArgs.Param);
                if (openType != null && openType is JObject json)
                {
                    if (json["StrategyGuid"] != null)
                    {
                        StrategyGuid = json["StrategyGuid"].ToString();
                        LoadStrategy();
                    }
                }
            }
        }
        #endregion Method

        #region Event
        /// <summary>
        /// A view opened without SetOpenParameter or SetChannelId gets its channel from
        /// TryGetChannel here.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (channel == Guid.Empty)
                SetChannelId(this.TryGetChannel());
            // Runs after the channel is set. The search mask appears only while no strategy is
            // chosen and a host window is attached.
            viewModel.OnAccountUpdate();//加载完成后，触发一些动作
            if (string.IsNullOrEmpty(StrategyGuid))
            {
                if (mdiWindow != null)
                    mdiWindow.ShowSearchMask();
            }
        }

        /// <summary>
        /// Row buttons carry their SymbolItem in Tag. The item is wrapped in a one-element list
        /// because the view model's cancel, resend and chase actions take lists.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                var symbolItem = btn.Tag as SymbolItem;
                if (symbolItem != null)
                {
                    var ls = new List<SymbolItem>();
                    ls.Add(symbolItem);
                    viewModel.CancelOrder(ls);
                }
            }
        }

        /// <summary>
        /// Same Tag-to-list pattern as cancel, resending only the clicked row.
        /// </summary>
        private void btn_resend_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                var symbolItem = btn.Tag as SymbolItem;
                if (symbolItem != null)
                {
                    var ls = new List<SymbolItem>();
                    ls.Add(symbolItem);
                    viewModel.SendOrder(ls);
                }
            }
        }

        /// <summary>
        /// Same pattern again, chasing only the clicked row.
        /// </summary>
        private void btn_chase_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                var symbolItem = btn.Tag as SymbolItem;
                if (symbolItem != null)
                {
                    var ls = new List<SymbolItem>();
                    ls.Add(symbolItem);
                    viewModel.ChaseOrder(ls);
                }
            }
        }

        /// <summary>
        /// Checking a row can only turn sending on: it is enabled when any selected row has
        /// ExecType -1 or 101. Unchecking leaves EnableSendButton as it was. In both cases the view
        /// model then refreshes the button states and the select-all box is recomputed.
        /// </summary>
        private void checkBox_selected_Click(object sender, RoutedEventArgs e)
        {
            bool? isChecked = ((CheckBox)sender).IsChecked;
            if (isChecked == true)
            {
                var enable = false;
                foreach (var item in viewModel.symbolItems)
                {
                    if (item.Selected)
                    {
                        if (item.ExecType == -1 || item.ExecType == 101)
                        {
                            enable = true;
                            break;
                        }
                    }
                }
                viewModel.EnableSendButton = enable;
            }
            viewModel.UpdateButtonStatus();
            UpdateSelectAllStatus();
        }

        /// <summary>
        /// 根据下面的勾选状态，来更新全选按键的状态
        /// </summary>
        public void UpdateSelectAllStatus()
        {
            // Gives a three-state result: true when every row is selected, false when none is,
            // null for a mix. An empty row list counts as all selected, so SelectAll becomes true.
            var all_selected = true;
            var none_selected = true;//如果取消全选，就需要全部禁止下单
            foreach (var item in viewModel.symbolItems)
            {
                if (!item.Selected)
                {
                    all_selected = false;
                }
                if (item.Selected)
                {
                    none_selected = false;
                }
            }
            if (all_selected)
            {
                viewModel.SelectAll = true;
            }
            else if (none_selected)
            {
                viewModel.SelectAll = false;
            }
            else
            {
                viewModel.SelectAll = null;
            }
        }

        private void checkBox_selectAll_Click(object sender, RoutedEventArgs e)
        {
            // Select-all only ticks rows whose Enable is set; disabled rows stay unselected.
            if (viewModel.SelectAll == true)
            {
                foreach (var item in viewModel.symbolItems)
                {
                    if (item.Enable)
                        item.Selected = true;
                }
                var enable = false;
                //先默认禁用重发功能
                foreach (var item in viewModel.symbolItems)
                {
                    if (item.Selected)
                    {
                        // Sending is enabled if any selected row allows resend, and turned off
                        // otherwise.
                        if (item.EnableResend)
                        {
                            enable = true;
                            break;
                        }                            
                    }
                }
                viewModel.EnableSendButton = enable;
            }
            else if (viewModel.SelectAll == false)
            {
                // Clearing deselects every row, disabled ones included, and turns sending off.
                foreach (var item in viewModel.symbolItems)
                {
                    item.Selected = false;
                }
                viewModel.EnableSendButton = false;
            }//如果是空的话,则什么都不需要做
            viewModel.UpdateButtonStatus();
        }

        /// <summary>
        /// Checks every selected row before anything is sent. A row with no time-in-force choices,
        /// or with none picked, shows the account prompt and stops the whole batch. Otherwise the
        /// clicked button's Tag text is passed to the view model.
        /// </summary>
        private void btn_order_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in viewModel.symbolItems)
            {
                if (item.Selected)
                {
                    if ((item.ListTimeInForce.Count == 0 || item.TimeInForceIndex < 0))
                    {
                        DialogWindow dialog = new DialogWindow(false)
                        {
                            Owner = Window.GetWindow(this),
                            txtBlock1 = { Text = Func.GetResource("StrategyMonitor.NoAccount", "请登录并设定下单帐号").ToString() },
                            btn_no = { Visibility = Visibility.Hidden },
                        };
                        dialog.ShowDialog();
                        return;
                    }
                }
            }
            var btn = sender as Button;
            viewModel.SendChaseCancleOrder(btn.Tag.ToString());
        }

        /// <summary>
        /// 如果还没有订单guid，则生成一个新的
        /// </summary>
        public void GetOrderGuid()
        {
            // An existing GUID is kept. A new one is this instance's hash code followed by the
            // time as HHmmssfff; for example, hash 4321 at 09:30:15.123 gives "4321093015123".
            // Creating one also disables sending.
            if (string.IsNullOrEmpty(OrderGuid))
            {
                OrderGuid = this.GetHashCode().ToString() + DateTime.Now.ToString("HHmmssfff");
                viewModel.EnableSendButton = false;
            }
        }

        /// <summary>
        /// Called for the framework messages registered in the constructor. Only the account-update
        /// group is acted on, and each row then reloads its account.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "StrategySetting.UpdateAccount")
            {
                foreach (var item in viewModel.symbolItems)
                {
                    item.UpdateAccount();
                }
            }
        }

        /// <summary>
        /// Divides a fixed integer by 10^10 to form a price (2,773,000,000 gives 0.2773), calls
        /// GetPriceByTick on a fixed code with offsets 1 and -1, and logs all three values.
        /// </summary>
        private void btn_test_Click(object sender, RoutedEventArgs e)
        {

            ulong ddd = 2_773_000_000;
            string code = "TC.O.SSE.510300.202012.C.4.7";
            decimal p = ddd / 1_0000_000_000.0m;

            decimal p1 = TCoreAPI.Util.GetPriceByTick(code, p, 1);
            decimal p2 = TCoreAPI.Util.GetPriceByTick(code, p, -1);

            commonLogs.Debug(this, "p=" + p.ToString());
            commonLogs.Debug(this, "p1=" + p1.ToString());
            commonLogs.Debug(this, "p2=" + p2.ToString());
        }
        #endregion Event

        /// <summary>
        /// Turns the drop-down into a toggle: SideIndex 0 becomes 1, and any other value becomes 0.
        /// Marking the event handled stops the ComboBox from opening its list.
        /// </summary>
        private void comboBox_side_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var cb = sender as ComboBox;
            var symbol = cb.Tag as SymbolItem;
            if (symbol.SideIndex == 0)
                symbol.SideIndex = 1;
            else
                symbol.SideIndex = 0;
            e.Handled = true;
        }
        /// <summary>
        /// Runs on the worker thread started by LoadStrategy. Row data and dict_SymbolItem are
        /// built here, while everything that touches bound controls or the row collection is posted
        /// to the dispatcher. All posts use Normal priority, so they run in the order queued: the
        /// clear comes before every add, and each symbol's subscription post runs after its row
        /// posts.
        /// </summary>
        private void LoadStrategyAction()
        {            
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
             {
                if (mdiWindow != null)
                    mdiWindow.HideSearchMask();
                 viewModel.symbolItems.Clear();
                 border_loading.Visibility = Visibility.Visible;
             }));
            // dict_SymbolItem is rebuilt here on the worker thread, while the clear of symbolItems
            // is posted above.
            viewModel.dict_SymbolItem.Clear();
            viewModel.SelectAll  = false;
            // With no strategy selected, the method clears the rows and shows the loading overlay,
            // then returns early. The overlay is collapsed again before returning.
            if (string.IsNullOrEmpty(StrategyGuid))
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() => border_loading.Visibility = Visibility.Collapsed));
                return;
            }


            //(Guid, Name, Symbol, Qty, PriceType, Sliced)
            var isSpread = false;
            // The strategy is looked up in the main file first. When either its name or its symbol
            // list is empty there, every key is read again from the spread file and the rows are
            // marked as spread.
            StrategyName = Util.ReadString(StrategyGuid, "Name", "", Common.file);
            var str_symbol = Util.ReadString(StrategyGuid, "Symbol", "", Common.file, "utf-8", 40960);
            var qty = Util.ReadString(StrategyGuid, "Qty", "", Common.file, "utf-8", 40960);
            var price_type = Util.ReadString(StrategyGuid, "PriceType", "", Common.file);
            var sliced = Util.ReadString(StrategyGuid, "Sliced", "", Common.file);
            var set_qty = Util.ReadString(StrategyGuid, "SetQty", "", Common.file);
            var chase_tick = Util.ReadString(StrategyGuid, "ChaseTick", "", Common.file);
            var str_broker = Util.ReadString(StrategyGuid, "Account", "", Common.file);
            var position_effect = Util.ReadString(StrategyGuid, "PositionEffect", "", Common.file);
            if (string.IsNullOrEmpty(StrategyName) || string.IsNullOrEmpty(str_symbol))
            {
                StrategyName = Util.ReadString(StrategyGuid, "Name", "", Common.file_spread);
                str_symbol = Util.ReadString(StrategyGuid, "Symbol", "", Common.file_spread, "utf-8", 40960);
                qty = Util.ReadString(StrategyGuid, "Qty", "", Common.file_spread, "utf-8", 40960);
                price_type = Util.ReadString(StrategyGuid, "PriceType", "", Common.file_spread);
                sliced = Util.ReadString(StrategyGuid, "Sliced", "", Common.file_spread);
                set_qty = Util.ReadString(StrategyGuid, "SetQty", "", Common.file_spread);
                chase_tick = Util.ReadString(StrategyGuid, "ChaseTick", "", Common.file_spread);
                str_broker = Util.ReadString(StrategyGuid, "Account", "", Common.file_spread, "utf-8", 40960);
                position_effect = Util.ReadString(StrategyGuid, "PositionEffect", "", Common.file_spread, "utf-8", 40960);
                isSpread = true;
            }
            // Found in neither file: the overlay is hidden and no rows are shown.
            if (string.IsNullOrEmpty(StrategyName) || string.IsNullOrEmpty(str_symbol))
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() => border_loading.Visibility = Visibility.Collapsed));
                return;
            }
            // Defaults for missing or non-numeric values are price type 0, SetQty multiplier 1,
            // ChaseTick 1 and position effect 1. Sliced is true only for the exact string "1".
            int price_type_int = 0;
            int.TryParse(price_type, out price_type_int);
            if (!int.TryParse(set_qty, out var last_qty))
            {
                last_qty = 1;
            }
            if (!int.TryParse(chase_tick, out int _chase_tick))
            {
                _chase_tick = 1;
            }
            if (!int.TryParse(position_effect, out int _position_effect))
            {
                _position_effect = 1;
            }
            viewModel.ChaseTick = _chase_tick;
            bool isSliced = sliced == "1" ? true : false;
            var Str_Account = str_symbol.Split(',');//允许重复
            var Str_Qty = qty.Split(',');
            var Str_Broker = str_broker.Split(',');

            // The Symbol and Qty lists must have the same number of entries; otherwise no rows are
            // built, though the caption and overlay are still updated below. Example: "A,B" with
            // "1" builds nothing.
            if (Str_Account.Length == Str_Qty.Length)
            {
                for (int i = 0; i < Str_Account.Length; i++)
                {
                    var symbol = Str_Account[i];
                    var str_qty = Str_Qty[i];
                    int str_qty_int = 0;
                    int.TryParse(str_qty, out str_qty_int);
                    str_qty_int *= last_qty;
                    List<string> list_broker_acc = new List<string>();//获取这个账户下有哪些带代码的账户
                    Dictionary<string, int> dicc_symbol_qty = new Dictionary<string, int>();
                    TradingAccount account = null;
                    // For spread strategies the Account list is read position by position
                    // alongside the symbols. A missing or blank entry, or one the account service
                    // does not return, falls back to the symbol lookup.
                    if (isSpread == true)
                    {
                        var str_broker_iner = "";
                        if (i < Str_Broker.Length)
                            str_broker_iner = Str_Broker[i];
                        if (!string.IsNullOrEmpty(str_broker_iner))
                        {
                            account = StrategyOrderModule.AccountService.GetTradingAccount(str_broker_iner);
                        }
                        if (account == null)
                        {
                            account = Common.GetAccount(symbol, isSpread);
                        }
                    }
                    else
                    {
                        account = Common.GetAccount(symbol, isSpread);
                    }

                    if (account != null)
                    {
                        // The account's own quantity is stored under its key. For a proportion
                        // group, the service's sub-account multiples are added next, with the same
                        // sign rule as in GetGroupAccountOrderQty.
                        dicc_symbol_qty[account.BrokerId + "-" + account.AccountId] = str_qty_int;
                        if (account.AccountGroupType == AccountGroupType.ProportionGroup)
                        {
                            //如果允许大小单下单的，则需要取出来可下单的产品开仓倍数
                            var str_sub_account = new List<string>();
                            foreach (var subAccount in account.SubAccounts)
                            {
                                if ((subAccount.AccountType.Contains("S") && symbol.StartsWith("TC.S"))
                                    || (subAccount.AccountType.Contains("F") && symbol.StartsWith("TC.F"))
                                    || (subAccount.AccountType.Contains("O") && symbol.StartsWith("TC.O")))
                                {
                                    // Only sub-accounts whose type letter matches the symbol
                                    // prefix get rows. The group account itself gets no row, so
                                    // its own quantity entry is not shown.
                                    list_broker_acc.Add(subAccount.BrokerId + "-" + subAccount.AccountId);
                                    str_sub_account.Add(string.Format("{0}|{1}|{2}|{3}|{4}", subAccount.BrokerId, subAccount.AccountId, subAccount.QtyOrMultiplier, (int)OrderSubAcctAction.Auto, true));
                                }
                            }
                            var obj = new JObject
                            {
                                ["BrokerID"] = account.BrokerId,
                                ["Account"] = account.AccountId,
                                ["Symbol"] = symbol,
                                ["SubAcctOrdData"] = string.Join("~", str_sub_account),
                                ["OrderQty"] = Math.Abs(str_qty_int).ToString(),
                            };
                            object ret = "";
                            var job_str = obj.ToString(Formatting.None);
                            commonLogs.Debug(this, $"DoSomething 10 1 {job_str}");
                            StrategyOrderModule.OrderService.DoSomething(10, 1, job_str, ref ret);
                            commonLogs.Debug(this, $"DoSomething ret= {ret.ToString()}");
                            try
                            {
                                if (ret != null && !string.IsNullOrEmpty(ret.ToString()))
                                {
                                    if (JsonConvert.DeserializeObject(ret.ToString()) is JArray jsonarr)
                                    {
                                        foreach (var token in jsonarr)
                                        {
                                            var entry = (token as JObject);
                                            var broker_id = entry["BrokerID"].ToString();
                                            var account_id = entry["Account"].ToString();
                                            if (int.TryParse(entry["Multiple"].ToString(), out int n))
                                            {
                                                if (str_qty_int > 0)
                                                    dicc_symbol_qty[broker_id + "-" + account_id] = n;
                                                else
                                                    dicc_symbol_qty[broker_id + "-" + account_id] = -n;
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
                            // A plain account gets one row with the full signed quantity.
                            list_broker_acc.Add(account.BrokerId + "-" + account.AccountId);
                        }
                    }
                    // With no account found, one row with an empty account key and quantity 0 is
                    // still created, so the symbol still appears in the grid.
                    if (list_broker_acc.Count == 0)
                    {
                        //如果没有可下单的账户，则下一个空白帐户
                        list_broker_acc.Add("");
                    }
                    var _list_sub_symbol = new List<string>();
                    foreach (var broker_acc in list_broker_acc)
                    {
                        try
                        {
                            // A sub-account that the service gave no multiple for gets quantity 0.
                            if (!dicc_symbol_qty.TryGetValue(broker_acc, out var symbol_qty))
                            {
                                symbol_qty = 0;
                            }                            
                            SymbolItem item = new SymbolItem(this, StrategyGuid, symbol, symbol_qty, price_type_int, isSliced, isSpread, broker_acc, _position_effect);
                            //symbol_qty=0,需要设置初始值为方向一致
                            if (symbol_qty == 0)
                            {
                                // Positive strategy quantity gives Side 1, zero or negative gives
                                // 2. Example: quantity -4 with no multiple gives Side 2.
                                item.Side = str_qty_int > 0 ? 1 : 2;
                            }
                            // Rows are grouped by symbol, so a symbol repeated in the list adds
                            // more rows under the same key.
                            if (!viewModel.dict_SymbolItem.ContainsKey(symbol))
                            {
                                viewModel.dict_SymbolItem[symbol] = new List<SymbolItem>();
                            }
                            viewModel.dict_SymbolItem[symbol].Add(item);
                            // The row is added on the UI thread. item, symbol and broker_acc are
                            // captured per iteration, so each post uses its own values.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                             {
                                 viewModel.symbolItems.Add(item);
                                 if (!_list_sub_symbol.Contains(symbol))
                                     _list_sub_symbol.Add(symbol);
                                 // With an order GUID, the saved settings for this symbol and
                                 // account are read from the history section
                                 // StrategyGuid_OrderGuid, under the key OrderSetting_ followed by
                                 // the converted code, a comma and the account.
                                 if (!string.IsNullOrEmpty(OrderGuid))
                                 {
                                     if (File.Exists(Common.file_history))
                                     {
                                         var item_code = Common.ConvertFromHOT(symbol);
                                         var orderSetting = Util.ReadString(StrategyGuid + "_" + OrderGuid, "OrderSetting_" + item_code + "," + broker_acc, "", Common.file_history, "utf-8", 1024);
                                         if (!string.IsNullOrEmpty(orderSetting))
                                         {
                                             int openClose = -1;
                                             int timeInForce = -1;
                                             int priceType = -1;
                                             // Each setting string is mapped to the code the row
                                             // uses. An absent or unrecognized value leaves -1,
                                             // and -1 values never override the row's defaults.
                                             // Example: {"OrderType":"JOIN","TimeInForce":"IOC"}
                                             // sets price type 1 and time in force 2 and leaves
                                             // the position effect unchanged.
                                             if (JsonConvert.DeserializeObject(orderSetting) is JObject obj)
                                             {
                                                 if (obj["OrderType"] != null)
                                                 {
                                                     switch (obj["OrderType"].ToString())
                                                     {
                                                         case "HIT":
                                                             priceType = 0; break;
                                                         case "JOIN":
                                                             priceType = 1; break;
                                                         case "MARKET":
                                                             priceType = 4; break;
                                                         case "MID":
                                                             priceType = 5; break;
                                                     }
                                                 }
                                                 if (obj["OpenClose"] != null)
                                                 {
                                                     switch (obj["OpenClose"].ToString())
                                                     {
                                                         case "Auto":
                                                             openClose = 4; break;
                                                         case "AutoSellOpen":
                                                             openClose = 401; break;
                                                         case "Open":
                                                             openClose = 0; break;
                                                         case "Close":
                                                             openClose = 1; break;
                                                         case "CoveredFlag_Close":
                                                             openClose = 11; break;
                                                         case "CoveredFlag_Open":
                                                             openClose = 10; break;
                                                     }
                                                 }
                                                 if (obj["TimeInForce"] != null)
                                                 {
                                                     switch (obj["TimeInForce"].ToString())
                                                     {
                                                         case "ROD":
                                                             timeInForce = 1; break;
                                                         case "IOC":
                                                             timeInForce = 2; break;
                                                         case "FOK":
                                                             timeInForce = 3; break;
                                                     }
                                                 }
                                                 if (openClose != -1)
                                                 {
                                                     item.Order_PositionEffect = openClose;
                                                 }
                                                 if (timeInForce != -1)
                                                 {
                                                     item.Order_TimeInForce = timeInForce;
                                                 }
                                                 if (priceType != -1)
                                                 {
                                                     item.Order_PriceType = priceType;
                                                 }
                                                 // The combo selections follow the codes by matching
                                                 // each item's Tag text; if no Tag matches, the index
                                                 // is left unchanged.
                                                 if (item.Order_PositionEffect >= 0)
                                                 {
                                                     foreach (ComboBoxItem cbi in item.ListPositionEffect)
                                                     {
                                                         if (cbi.Tag.ToString() == item.Order_PositionEffect.ToString())
                                                         {
                                                             item.PositionEffectIndex = item.ListPositionEffect.IndexOf(cbi);
                                                             break;
                                                         }
                                                     }
                                                 }
                                                 if (item.Order_TimeInForce >= 0)
                                                 {
                                                     foreach (ComboBoxItem cbi in item.ListTimeInForce)
                                                     {
                                                         if (cbi.Tag?.ToString() == item.Order_TimeInForce.ToString())
                                                         {
                                                             item.TimeInForceIndex = item.ListTimeInForce.IndexOf(cbi);
                                                             break;
                                                         }
                                                     }
                                                 }
                                                 if (item.Order_PriceType >= 0)
                                                 {
                                                     item.PriceType = item.Order_PriceType;
                                                 }
                                             }

                                         }
                                     }
                                     // A report request is made for every row whenever an order
                                     // GUID is set, even without a history file.
                                     viewModel.TradeAPI.QueryStrategyReport(StrategyGuid, OrderGuid, this.viewModel.GetHashCode().ToString());
                                 }
                             }));
                        }
                        catch (Exception e)
                        {
                            commonLogs.Error(this, e);
                        }
                    }
                    // Queued after this symbol's row posts, so _list_sub_symbol is filled when it
                    // runs. Symbols already in list_sub_symbol are not subscribed again.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        foreach (var sub_symbol in _list_sub_symbol)
                        {
                            if (!viewModel.list_sub_symbol.Contains(sub_symbol))
                                viewModel.SubSymbol(sub_symbol);
                        }
                    }));
                }

            }            
            // The earlier return guarantees a name here. The caption becomes the strategy name,
            // which GetSettingString later saves as Tag.
            if (!string.IsNullOrEmpty(StrategyName))
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                 {
                     this.Tag = StrategyName;
                     border_loading.Visibility = Visibility.Collapsed;
                 }));
            }
            // A view tied to an earlier send, with the history file present, starts with sending
            // disabled.
            if (!string.IsNullOrEmpty(OrderGuid) && File.Exists(Common.file_history))
            {
                viewModel.EnableSendButton = false;
            }
        }
    }
}
