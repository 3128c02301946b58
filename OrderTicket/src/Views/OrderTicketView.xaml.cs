/*
 * Drives an order-entry widget. It routes button clicks, keystrokes, mouse-wheel steps and
 * price-border clicks to an OrderTicketViewModel, and it keeps the widget in step with
 * event-platform channels and framework messages. Symbol, account, sync and group-size state come
 * back through SetOpenParameter or SetSettingString and go out again through GetSettingString.
 * SetSymbol clears the view model, queries positions and starts two background reloads. Handlers
 * that come in off the UI thread hand their work to the Dispatcher. The ini file path, the
 * cover-quantity dictionary and the column dialog are static, so every ticket instance shares
 * them; column order, column visibility and the two menu toggles are also kept in that ini file.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OrderTicket.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace OrderTicket.Views
{
    public partial class OrderTicketView : SimpleSymbolWidget
    {
        /// <summary>
        /// Created in the constructor and set as DataContext. Nearly every handler below only
        /// forwards to it, so order logic lives there and this class mostly wires UI and messages.
        /// </summary>
        public OrderTicketViewModel viewModel;
        /// <summary>
        /// Static logger taken from the module, so every ticket instance writes through the same
        /// log sink.
        /// </summary>
        private static readonly ICommonLogs commonLogs = OrderTicketModule.CommonLogs;
        /// <summary>
        /// Static, so each newly constructed view overwrites it and all instances see the setting
        /// object passed to the most recent constructor.
        /// </summary>
        public static IGobalSetting gobalSetting;
        /// <summary>
        /// Channel that carries other widgets' symbol changes. OnChangeSymbol is subscribed to it
        /// only while SyncSymbol is true.
        /// </summary>
        private IEventPlatform changeSymbolPlatform;
        private IEventPlatform orderTypeMatrixPlatform;
        /// <summary>
        /// When true, this ticket follows symbol changes from changeSymbolPlatform. It is set by
        /// SetOpenParameter, SetSettingString or a SetSyncSymbol message, and is saved as "1" or
        /// "0" by GetSettingString.
        /// </summary>
        private bool SyncSymbol = false;
        /// <summary>
        /// Kept as the string "1" or "0" rather than a bool, because it is read from and written
        /// back to the ini file as text. The CheckTradeCost menu item flips it.
        /// </summary>
        public string CheckTradeCost = "0";
        /// <summary>
        /// Shared ini path for per-user ticket settings: CheckTradeCost, ShowOrderConfirmWindow,
        /// ColumnVisible and ColumnOrder all live under the OrderTicket section here.
        /// </summary>
        public static string user_setting_file = Prop.AppRootPath + @"UserSetting.ini";
        /// <summary>
        /// Shared by all tickets. The key is the message's ACCOUNT value plus "-" plus symbol, and
        /// the value is the parsed ENABLE_COVER_QTY, or -1 when the value is missing, "-" or not an
        /// int.
        /// </summary>
        public static ConcurrentDictionary<string, int> dict_ENABLE_COVER_QTY = new ConcurrentDictionary<string, int>();
        /// <summary>
        /// One static columns dialog reused by every ticket while it stays loaded.
        /// ColumnsButton_Click builds a new one only when it is null or has been closed.
        /// </summary>
        public static DataGridColumnsView setting_win = null;
        /// <summary>
        /// Extra height added to the window when a group account is shown. SetSettingString also
        /// subtracts it when a restored layout was saved in the grown state.
        /// </summary>
        private double dGroupSize = 100;
        /// <summary>
        /// True while this ticket has grown its window for the group-account grid. It keeps
        /// ChangeHeight from growing twice and tells it when to shrink back.
        /// </summary>
        private bool bGroupSize = false;
        /// <summary>
        /// Passed to viewModel.SetAccount only with the first non-null account message from the
        /// account selector. It is then cleared, even when that message names the account already
        /// selected.
        /// </summary>
        private bool bFirstSetFromAccountSelector = true;
        /// <summary>
        /// Gates ApplySymbol in SetSymbol and the handling of SetSyncSymbol messages, so neither
        /// acts before the control's Loaded event.
        /// </summary>
        private bool isLoaded = false;
        private bool isDisposed = false;
        private bool isFirstLoad = true;
        /// <summary>
        /// Keeps the raw string last passed to SetSettingString.
        /// </summary>
        private string settingString = "";
        /// <summary>
        /// Symbol text restored from settings. OnSymbolClassificationsUpdate uses it to retry the
        /// lookup when m_symbolInfo is still null.
        /// </summary>
        public string m_symbol = "";
        public string m_broker = "";
        public string m_account = "";
        /// <summary>
        /// Stays null while the restored symbol cannot be resolved by SymbolInfoService; a later
        /// classifications update fills it.
        /// </summary>
        public SymbolInfoBase m_symbolInfo = null;
        /// <summary>
        /// Absolute value of the Lots given when the widget is opened.
        /// </summary>
        public int m_qty = 0;
        private string OrderTicket = "1";
        /// <summary>
        /// Height actually added by ChangeHeight. It is subtracted when the group grid is hidden,
        /// so the window returns to its exact earlier height.
        /// </summary>
        double dHeightDiff = 0.0;
        /// <summary>
        /// Filled once by SetSettingItem and then handed to the MDI window as its settings menu.
        /// </summary>
        List<MenuItem> list_menuItem = new List<MenuItem>();
        public MenuItem item_showOrderConfirm = new MenuItem();

        /// <summary>
        /// Builds the view model and binds it, subscribes to order-type-matrix updates, reads the
        /// trade-cost setting, registers for framework messages, restores column layout and
        /// localises the fixed labels. The Loaded hook comes last, so symbol and menu work waits
        /// until the control is in the tree.
        /// </summary>
        public OrderTicketView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            InitializeComponent();
            viewModel = new OrderTicketViewModel();
            // Gives the view model its back-reference to this view before its service events are
            // attached.
            viewModel.view = this;
            this.DataContext = viewModel;
            viewModel.SetServiceEvents();

            // The group-account grid is bound straight to the view model's collection, so rows
            // added or changed there show without any further code in this class.
            dataGrid_account.ItemsSource = viewModel.accountDatas;

            changeSymbolPlatform = eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ChangeSymbol);
            orderTypeMatrixPlatform = eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.OrderTypeMatrix);
            // Only the order-type matrix is subscribed unconditionally. The change-symbol channel
            // is subscribed later, and only when SyncSymbol is on.
            orderTypeMatrixPlatform.Subscribe(OnOrderTypeMatrixUpdate);

            OrderTicketView.gobalSetting = gobalSetting;

            // Read before SetSettingItem builds the menu, because that method decides the initial
            // check state from this value. Default "0".
            this.CheckTradeCost = TCoreAPI.Util.ReadString("OrderTicket", "CheckTradeCost", "0", OrderTicketView.user_setting_file, "utf-8", 1024);

            // Each group name registered here must match a branch in OnFrameworkMessageEx. A name
            // missing from either side means the message is silently not handled.
            Func.RegisterMessage(this, "CheckTradeCostResult", false);
            Func.RegisterMessage(this, "UpdateEnableCoverQty", false);
            Func.RegisterMessage(this, "ReQueryOrder_OK", false);
            Func.RegisterMessage(this, "OrderTicket_ColumnVisible", false);
            Func.RegisterMessage(this, "OrderTicket_ChangeShowOrderConfirmWindow", false);

            // Visibility is applied first and display order second. Both read the ini file, and
            // RestoreColumnSetting only hooks the reorder event after it has finished.
            ChangeGridVisibleByRecord();
            this.RestoreColumnSetting();

            text_checkingTradeCost.Text = Func.GetResource("OrderTicket.CheckingTradeCost", "正在检查交易成本...").ToString();
            // Resource strings carry a literal "/n" that is turned into a real line break, so
            // these narrow labels stack onto two lines.
            text_qty.Text = Func.GetResource("OrderTicket.Qty", "数/n量").ToString().Replace("/n", Environment.NewLine);
            text_limitPrice.Text = Func.GetResource("OrderTicket.LimitPrice", "价/n格").ToString().Replace("/n", Environment.NewLine);
            text_stopPrice.Text = Func.GetResource("OrderTicket.StopPrice", "停/n损").ToString().Replace("/n", Environment.NewLine);
            text_marketPrice.Text = Func.GetResource("OrderTicket.MarketProtectPrice", "保护/n限价").ToString().Replace("/n", Environment.NewLine);
            textBox_fiveLVL.Text = Func.GetResource("OrderTicket.5LVLMKT", "五档市价").ToString();
            text_canOpenCover.Text = Func.GetResource("OrderTicket.CanOpenCoverQty", "备兑可开").ToString();
            text_canCloseCover.Text = Func.GetResource("OrderTicket.CanCloseCoverQty", "备兑可平").ToString();

            this.col_accountName.Header = Func.GetResource("OrderTicket.GroupAccount.AccountName", "名称").ToString();

            // For every theme other than Dark, the reload button and trading-price text switch to
            // their light-theme resources.
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() != "Dark")
            {
                this.btn_reload.Style = this.FindResource("ReloadButtonStyle_white") as Style;
                this.text_tradingPrice.Foreground = (Func.GetResource("DataGridFG", null) as SolidColorBrush);
            }

            this.Loaded += UserControl_Loaded;
        }

        /// <summary>
        /// Runs on an event-platform thread. The payload is ignored, and the view model re-reads
        /// the whole matrix on the UI thread. Exceptions are logged instead of thrown out of the
        /// dispatcher.
        /// </summary>
        private void OnOrderTypeMatrixUpdate(object obj)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                try
                {
                    viewModel.GetOrderTypeMatrix();
                }
                catch (Exception ex)
                {
                    commonLogs.Error(this, ex);
                }
            }));
        }

        /// <summary>
        /// Handler for synced symbol changes. Only EventPlatformArgs whose Args is a SymbolInfoBase
        /// are acted on; anything else is dropped quietly. SetSymbol runs on the UI thread.
        /// </summary>
        private void OnChangeSymbol(object obj)
        {
            try
            {
                if (obj is EventPlatformArgs arg)
                {
                    if (arg.Args is SymbolInfoBase symbolInfo)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            try
                            {
                                SetSymbol(symbolInfo);
                            }
                            catch (Exception ex)
                            {
                                commonLogs.Error(this, ex);
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Handles widget-channel messages after the base class has seen them. Only messages whose
        /// Guid equals this widget's channel are processed, so sibling tickets on other channels
        /// ignore each other.
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            try
            {
                base.OnEventPlatformMessage(obj);

                EventPlatformArgs eventPlatformArgs = obj as EventPlatformArgs;

                if (eventPlatformArgs != null && eventPlatformArgs.Guid == channel)
                {
                    switch (eventPlatformArgs.EventPlatformChannel)
                    {
                        // AddType 0 opens symbols as tabs, or loads the first one into this
                        // ticket. AddType 1 loads into this ticket only while it is empty and
                        // otherwise opens MDI children. Any other AddType does nothing.
                        case EventPlatformChannelEnum.AddNewTab:
                            if (eventPlatformArgs is AddNewTabEventPlatformArgs eventPlatformArgsEx)
                            {
                                switch (eventPlatformArgsEx.AddType)
                                {
                                    case 0:
                                        // With IsAddNewTab every symbol gets its own tab, and only
                                        // the first one in a list is selected. For example, a
                                        // three-item list adds three tabs and selects the first.
                                        if (eventPlatformArgsEx.IsAddNewTab)
                                        {
                                            if (eventPlatformArgs.Args is SymbolInfoBase symbolInfoBase)
                                            {
                                                mdiWindow.AddTab(symbolInfoBase, symbolInfoBase.Name, true);
                                            }
                                            else if (eventPlatformArgs.Args is List<SymbolInfoBase> list)
                                            {
                                                for (int i = 0; i < list.Count; i++)
                                                {
                                                    // The third AddTab argument marks the tab to select;
                                                    // only index 0 is true.
                                                    mdiWindow.AddTab(list[i], list[i].Name, (i == 0));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Without IsAddNewTab the first symbol replaces this
                                            // ticket's symbol, and any further symbols in a list
                                            // open as extra tabs.
                                            if (eventPlatformArgs.Args is SymbolInfoBase symbolLookupData)
                                            {
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                                {
                                                    try
                                                    {
                                                        SetSymbol(symbolLookupData);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        commonLogs.Error(this, ex);
                                                    }
                                                }));
                                            }
                                            else if (eventPlatformArgs.Args is List<SymbolInfoBase> list)
                                            {
                                                for (int i = 0; i < list.Count; i++)
                                                {
                                                    // Copied into a local so the dispatched delegate
                                                    // uses this item and not whatever the loop variable
                                                    // holds when the delegate runs.
                                                    SymbolInfoBase symbolInfo = list[i];
                                                    if (i == 0)
                                                    {
                                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                                        {
                                                            try
                                                            {
                                                                SetSymbol(symbolInfo);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                commonLogs.Error(this, ex);
                                                            }
                                                        }));
                                                    }
                                                    else
                                                    {
                                                        // Here i is at least 1, so these extra tabs are
                                                        // added without being selected.
                                                        mdiWindow.AddTab(list[i], list[i].Name, (i == 0));
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    case 1:
                                        // This ticket takes the symbol only while viewModel.Symbol
                                        // is empty; otherwise the symbol opens in a new MDI child
                                        // window.
                                        if (eventPlatformArgs.Args is SymbolInfoBase _symbolInfo)
                                        {
                                            if (string.IsNullOrEmpty(viewModel.Symbol))
                                            {
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                                {
                                                    try
                                                    {
                                                        SetSymbol(_symbolInfo);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        commonLogs.Error(this, ex);
                                                    }
                                                }));
                                            }
                                            else
                                            {
                                                mdiWindow.AddMdiChild(_symbolInfo, "");
                                            }
                                        }
                                        else if (eventPlatformArgs.Args is List<SymbolInfoBase> list)
                                        {
                                            // Example: a three-item list with no current symbol
                                            // loads item 0 here and opens items 1 and 2 as
                                            // children. With a symbol already set, all three open
                                            // as children.
                                            for (int i = 0; i < list.Count; i++)
                                            {
                                                if (i == 0 && string.IsNullOrEmpty(viewModel.Symbol))
                                                {
                                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                                    {
                                                        try
                                                        {
                                                            SetSymbol(list[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            commonLogs.Error(this, ex);
                                                        }
                                                    }));
                                                }
                                                else
                                                {
                                                    mdiWindow.AddMdiChild(list[i], "");
                                                }
                                            }
                                        }
                                        break;
                                }
                            }
                            break;
                        case EventPlatformChannelEnum.EventPlatformChannel_MdiChange_Account:
                            // A null account clears the account-dependent data and leaves
                            // bFirstSetFromAccountSelector unchanged.
                            if (eventPlatformArgs.Args == null)
                            {
                                viewModel.ClearAccountData();
                            }
                            else
                            {
                                {
                                    var account = eventPlatformArgs.Args as TradingAccount;
                                    // Accounts are compared by the "BrokerId-AccountId" key, so
                                    // repeated messages for the selected account do not reload it.
                                    if (viewModel.SelectTradingAccount == null || viewModel.SelectTradingAccount.BrokerId + "-" + viewModel.SelectTradingAccount.AccountId != account.BrokerId + "-" + account.AccountId)
                                        viewModel.SetAccount(eventPlatformArgs.Args as TradingAccount, bFirstSetFromAccountSelector);
                                    // Cleared after every non-null account message, so only the
                                    // first one from the selector passes true.
                                    bFirstSetFromAccountSelector = false;
                                }
                            }
                            break;
                        case EventPlatformChannelEnum.SetSyncSymbol:
                            // Ignored until the control is loaded.
                            if (eventPlatformArgs is SetSyncSymbolEventPlatformArgs eventPlatformArgsEx2 && isLoaded)
                            {
                                SyncSymbol = eventPlatformArgsEx2.IsSync;
                                if (changeSymbolPlatform != null)
                                {
                                    // The handler is always unsubscribed first, so switching sync
                                    // on repeatedly never subscribes OnChangeSymbol twice.
                                    changeSymbolPlatform.Unsubscribe(OnChangeSymbol);
                                    if (SyncSymbol)
                                    {
                                        changeSymbolPlatform.Subscribe(OnChangeSymbol);
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Tells the symbol search box and the window title whether this ticket follows synced
        /// symbols. Running at ContextIdle lets pending loading and settings work finish first, so
        /// the published IsSync and the logged symbol are up to date.
        /// </summary>
        private void SendSetSyncSymbolMessageToSymbolSearch()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                try
                {
                    commonLogs.Debug(this, "[SendSetSyncSymbolMessageToSymbolSearch] symbol=" + this.viewModel.Symbol + " SyncSymbol=" + this.SyncSymbol);
                    SetSyncSymbolEventPlatformArgs setSyncSymbolEventPlatformArgs = new SetSyncSymbolEventPlatformArgs(this, channel)
                    {
                        IsSync = SyncSymbol
                    };
                    // Both targets are optional; the message goes to whichever exists.
                    if (eventPlatform != null)
                        eventPlatform.Publish(setSyncSymbolEventPlatformArgs);
                    if (mdiWindow != null)
                        mdiWindow.SendMessageToTitleContent(setSyncSymbolEventPlatformArgs);
                }
                catch (Exception ex)
                {
                    commonLogs.Error(this, ex);
                }
            }));
        }

        /// <summary>
        /// Marks the ticket loaded, announces the sync state, applies a symbol restored before
        /// loading, and syncs the confirm-window menu item from the ini file.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (isFirstLoad)
            {
                isFirstLoad = false;
            }

            this.isLoaded = true;

            SendSetSyncSymbolMessageToSymbolSearch();

            // SetSymbol skips ApplySymbol until isLoaded is true, so a symbol restored before
            // Loaded is applied here.
            if (!string.IsNullOrEmpty(viewModel.Symbol))
            {
                ApplySymbol(OrderTicketModule.SymbolInfoService.GetSymbolInfo(viewModel.ConvertToHOT(viewModel.Symbol)));
            }

            // A missing key reads as "1", so the order-confirm window is shown by default.
            if (TCoreAPI.Util.ReadString("OrderTicket", "ShowOrderConfirmWindow", "1", OrderTicketView.user_setting_file, "utf-8", 1024) == "1")
            {
                this.item_showOrderConfirm.IsChecked = true;
            }
            else
            {
                this.item_showOrderConfirm.IsChecked = false;
            }

            // Run on every Loaded. The menu items are built only once, but the list is handed to
            // the MDI window again each time.
            this.SetSettingItem();
        }

        /// <summary>
        /// Clearing isLoaded makes SetSymbol skip ApplySymbol and makes SetSyncSymbol messages be
        /// ignored until the control loads again.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.isLoaded = false;
        }

        private void btn_qtyDown_Click(object sender, RoutedEventArgs e)
        {
            // Steps the order quantity down one step; the view model handles step size and limits.
            viewModel.ChangeQty(-1);
        }

        private void btn_qtyUp_Click(object sender, RoutedEventArgs e)
        {
            viewModel.ChangeQty(1);
        }

        private static bool IsTextAllowed_Int(string text)
        {
            Regex regex = new Regex("[^0-9-]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        private static bool IsTextAllowed_Num(string text)
        {
            Regex regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Allows only digits and dots. Only the newly typed text is checked, not the whole
        /// contents of the box.
        /// </summary>
        private static bool IsTextAllowed_PosNum(string text)
        {
            Regex regex = new Regex("[^0-9.]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Same as IsTextAllowed_PosNum but also accepts '-', for symbols whose prices can be
        /// negative.
        /// </summary>
        private static bool IsTextAllowed_PosNum2(string text)
        {
            Regex regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Digits only. For example, "12" passes, while "-" or "." sets e.Handled and the keystroke
        /// is dropped.
        /// </summary>
        private static bool IsTextAllowed_PosInt(string text)
        {
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        private void textBox_qty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Quantity accepts no sign and no decimal point.
            e.Handled = !IsTextAllowed_PosInt(e.Text);
        }

        /// <summary>
        /// Symbols containing TC.F2 or TC.O2 may take a minus sign in price fields. All other
        /// symbols, or no symbol, allow digits and dots only.
        /// </summary>
        private void textBox_price_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!string.IsNullOrEmpty(viewModel.Symbol))
            {
                if (viewModel.Symbol.Contains("TC.F2") || viewModel.Symbol.Contains("TC.O2"))
                {
                    e.Handled = !IsTextAllowed_PosNum2(e.Text);
                }
                else
                {
                    e.Handled = !IsTextAllowed_PosNum(e.Text);
                }
            }
            else
            {
                e.Handled = !IsTextAllowed_PosNum(e.Text);
            }
        }

        private void btn_priceDown_Click(object sender, RoutedEventArgs e)
        {
            // Steps the limit price down one step; ChangePrice2 and ChangePrice3 below do the same
            // for the second and third price boxes.
            viewModel.ChangePrice(-1);
        }

        private void btn_priceUp_Click(object sender, RoutedEventArgs e)
        {
            viewModel.ChangePrice(1);
        }

        private void btn_priceDown2_Click(object sender, RoutedEventArgs e)
        {
            viewModel.ChangePrice2(-1);
        }

        private void btn_priceUp2_Click(object sender, RoutedEventArgs e)
        {
            viewModel.ChangePrice2(1);
        }

        private void btn_priceDown3_Click(object sender, RoutedEventArgs e)
        {
            viewModel.ChangePrice3(-1);
        }

        private void btn_priceUp3_Click(object sender, RoutedEventArgs e)
        {
            viewModel.ChangePrice3(1);
        }

        private void border_bid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // SetPrice selector: 0 for the bid border, 1 for the trading-price border and 2 for
            // the ask border.
            viewModel.SetPrice(0);
        }

        private void border_tradingPrice_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            viewModel.SetPrice(1);
        }

        private void border_ask_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            viewModel.SetPrice(2);
        }

        private void btn_buy_Click(object sender, RoutedEventArgs e)
        {
            // Side code 1 is buy and 2 is sell. The statistics call runs after NewOrder returns,
            // whatever NewOrder did.
            viewModel.NewOrder(1);

            viewModel.SendStatisticsData("btn_buy");
        }

        private void btn_sell_Click(object sender, RoutedEventArgs e)
        {
            viewModel.NewOrder(2);

            viewModel.SendStatisticsData("btn_sell");
        }

        private void btn_closeNetQty_Click(object sender, RoutedEventArgs e)
        {
            viewModel.CloseNetPosition();

            viewModel.SendStatisticsData("btn_closeNetQty");
        }

        /// <summary>
        /// Serialises the widget state to compact JSON with the keys Tag, Symbol, Account,
        /// SyncSymbol and GroupSize, with flags written as "1" or "0". If anything throws, for
        /// example when Tag is null, the error is logged and an empty string is returned.
        /// </summary>
        public override string GetSettingString()
        {
            string result = "";

            try
            {
                JObject settingData = new JObject
                {
                    ["Tag"] = this.Tag.ToString(),
                };

                var symbol = viewModel.Symbol == null ? "" : viewModel.Symbol;
                // Saved in the ConvertToHOT form, and SetSettingString passes it through
                // ConvertToHOT again when looking it up.
                symbol = viewModel.ConvertToHOT(symbol);
                settingData["Symbol"] = symbol;
                // The account is stored as its ToString text; SetSettingString does not read this
                // key back.
                settingData["Account"] = viewModel.SelectTradingAccount == null ? "" : viewModel.SelectTradingAccount.ToString();
                settingData["SyncSymbol"] = this.SyncSymbol ? "1" : "0";
                settingData["GroupSize"] = this.bGroupSize ? "1" : "0";

                result = settingData.ToString(Formatting.None);
            }
            catch (Exception ae)
            {
                commonLogs.Error(this, ae);
            }

            return result;
        }

        /// <summary>
        /// Restores state written by GetSettingString. A string that is not a JSON object is
        /// ignored. Keys are applied in order: Tag, then Symbol with its lookup, then SyncSymbol
        /// with its subscription, then GroupSize.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            this.settingString = setting;

            try
            {
                if (JsonConvert.DeserializeObject(setting) is JObject obj)
                {
                    try
                    {
                        if (obj["Tag"] != null)
                        {
                            this.Tag = obj["Tag"].ToString();
                        }

                        if (obj["Symbol"] != null)
                        {
                            // m_symbol is kept even when the lookup below fails, so
                            // OnSymbolClassificationsUpdate can retry once symbol data arrives.
                            m_symbol = obj["Symbol"].ToString();
                            this.m_symbolInfo = OrderTicketModule.SymbolInfoService.GetSymbolInfo(viewModel.ConvertToHOT(m_symbol));
                            if (this.m_symbolInfo != null)
                            {
                                // Symbol is set before SetSymbol, so SetSymbol sees an unchanged
                                // symbol and returns early. It still applies the symbol if the
                                // control is loaded, but skips clearing data and reloading
                                // positions.
                                this.viewModel.Symbol = m_symbol;
                                SetSymbol(this.m_symbolInfo);
                            }
                            else
                            {
                                // No resolvable symbol, so the MDI window shows its search mask.
                                mdiWindow.ShowSearchMask();
                            }
                        }
                        else
                        {
                            mdiWindow.ShowSearchMask();
                        }

                        if (obj["SyncSymbol"] != null)
                        {
                            var value = obj["SyncSymbol"].ToString();

                            // Values other than "1" or "0" leave SyncSymbol as it was.
                            if (value == "1")
                            {
                                this.SyncSymbol = true;
                            }
                            else if (value == "0")
                            {
                                this.SyncSymbol = false;
                            }
                        }

                        if (SyncSymbol && changeSymbolPlatform != null)
                        {
                            changeSymbolPlatform.Subscribe(OnChangeSymbol);
                        }

                        // If the layout was saved while grown, the extra height is taken off at
                        // ContextIdle and bGroupSize stays false. The window starts ungrown, and
                        // ChangeHeight can grow it again when a group account is selected.
                        bGroupSize = false;
                        if (obj["GroupSize"] != null && obj["GroupSize"].ToString() == "1")
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                            {
                                mdiWindow.AddSize(0, -dGroupSize);
                            }));
                        }
                    }
                    catch (Exception ae)
                    {
                        commonLogs.Error(this, ae);
                    }
                }
            }
            catch (Exception ae)
            {
                commonLogs.Error(this, ae);
            }
        }

        private void btn_cancelAll_Click(object sender, RoutedEventArgs e)
        {
            // Cancels orders through the view model; CancelLast below does the same for only the
            // last order.
            viewModel.CancelAll();
        }

        private void btn_cancelLast_Click(object sender, RoutedEventArgs e)
        {
            viewModel.CancelLast();
        }

        /// <summary>
        /// Applies the open request: it adopts the channel Guid unless it is empty, the sync flag,
        /// the absolute lot size and any non-empty broker and account. It then subscribes for
        /// synced symbols, announces the sync state and applies the symbol.
        /// </summary>
        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            base.SetOpenParameter(openWidgetEventPlatformArgs);

            if (openWidgetEventPlatformArgs.Guid != Guid.Empty)
            {
                channel = openWidgetEventPlatformArgs.Guid;
            }

            SyncSymbol = openWidgetEventPlatformArgs.SyncSymbol;

            string brokerId = openWidgetEventPlatformArgs.BrokerId;
            string accountId = openWidgetEventPlatformArgs.AccountId;
            // Math.Abs makes a sell-side Lots of -5 arrive as 5; side is chosen separately by the
            // buy and sell buttons.
            m_qty = Math.Abs(openWidgetEventPlatformArgs.Lots);

            if (!string.IsNullOrEmpty(brokerId))
            {
                m_broker = brokerId;
            }

            if (!string.IsNullOrEmpty(accountId))
            {
                m_account = accountId;
            }

            if (SyncSymbol && changeSymbolPlatform != null)
            {
                changeSymbolPlatform.Subscribe(OnChangeSymbol);
            }

            SendSetSyncSymbolMessageToSymbolSearch();

            SetSymbol(symbolInfo);
        }

        /// <summary>
        /// A new tab receives its symbol through the dispatcher; parameters that are not a
        /// SymbolInfoBase are ignored.
        /// </summary>
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            if (parameter is SymbolInfoBase symbolLookupData)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    try
                    {
                        this.SetSymbol(symbolLookupData);
                    }
                    catch (Exception ex)
                    {
                        commonLogs.Error(this, ex);
                    }
                }));
            }
        }

        /// <summary>
        /// A null account is only logged; the current account stays in place.
        /// </summary>
        public void SetAccount(TradingAccount account)
        {
            commonLogs.Debug(this, "[SetAccount] account=" + (account != null ? account.ToString() : null));

            if (account != null)
            {
                ApplyTradingAccount(account);
            }
        }

        /// <summary>
        /// Shows the group-account grid for group accounts and grows the window once. For example,
        /// with height 250 and dGroupSize 100, dHeightDiff becomes 273 + 100 - 250 = 123 and the
        /// height becomes 373. Leaving group mode then subtracts 123, back to 250. Windows taller
        /// than 273 only get the grid made visible, with no resize.
        /// </summary>
        public void ChangeHeight(TradingAccount account)
        {
            if (account != null)
            {
                if (account.AccountGroupType == AccountGroupType.Group)
                {
                    this.grid_group_account.Visibility = Visibility.Visible;

                    var size = mdiWindow.GetSize();

                    // bGroupSize blocks a second growth while the grid is already shown.
                    if (size.Height <= 273 && !bGroupSize)
                    {
                        dHeightDiff = 273 + dGroupSize - size.Height;
                        bGroupSize = true;
                        mdiWindow.SetHeight(273 + dGroupSize);
                    }
                }
                else
                {
                    this.grid_group_account.Visibility = Visibility.Collapsed;

                    if (bGroupSize)
                    {
                        bGroupSize = false;
                        // Subtracts exactly what was added, not dGroupSize, so the window returns
                        // to its earlier height.
                        mdiWindow.AddSize(0, -dHeightDiff);
                    }
                }
            }
            else
            {
                this.grid_group_account.Visibility = Visibility.Collapsed;
                if (bGroupSize)
                {
                    bGroupSize = false;
                    mdiWindow.AddSize(0, -dHeightDiff);
                }
            }
        }

        /// <summary>
        /// Symbols starting with TC.S get the k04.1 and k05.1 labels, and all others the k04 and
        /// k05 labels. With no symbol the labels are left as they are.
        /// </summary>
        public void ChangeTextBySymbol()
        {
            if (!string.IsNullOrEmpty(viewModel.Symbol))
            {
                if (viewModel.Symbol.StartsWith("TC.S"))
                {
                    this.text_canBuy.Text = Func.GetResource("OrderTicket.k04.1", "可买").ToString();
                    this.text_canSell.Text = Func.GetResource("OrderTicket.k05.1", "可卖").ToString();
                }
                else
                {
                    this.text_canBuy.Text = Func.GetResource("OrderTicket.k04", "可买开").ToString();
                    this.text_canSell.Text = Func.GetResource("OrderTicket.k05", "可卖开").ToString();
                }
            }
        }

        /// <summary>
        /// Switches the ticket to a symbol. When loaded it applies the symbol info first. If the
        /// symbol differs from the current one, it clears symbol and account data, sets the symbol,
        /// updates Tag, queries positions and starts two background threads. Null or empty input
        /// does nothing.
        /// </summary>
        public void SetSymbol(SymbolInfoBase symbolLookupData)
        {
            try
            {
                if (symbolLookupData != null)
                {
                    if (!string.IsNullOrEmpty(symbolLookupData.Symbol))
                    {
                        var lastSymbol = symbolLookupData.Symbol;
                        // The current symbol may be stored in either form, so the raw symbol and
                        // its ConvertFromHOT form are both treated as a match.
                        var lastSymbol2 = viewModel.ConvertFromHOT(symbolLookupData.Symbol);

                        // This runs before the same-symbol check, so selecting the current symbol
                        // again still re-applies its info while loaded.
                        if (isLoaded)
                            ApplySymbol(OrderTicketModule.SymbolInfoService.GetSymbolInfo(viewModel.ConvertToHOT(symbolLookupData.Symbol)));

                        if (viewModel.Symbol == lastSymbol || viewModel.Symbol == lastSymbol2)
                        {
                            return;
                        }

                        if (viewModel.Symbol == symbolLookupData.Symbol)
                        {
                            return;
                        }

                        // Both are cleared before the new symbol is set, so no old quotes or
                        // account values stay on screen for the new symbol.
                        viewModel.ClearSymbolData();
                        viewModel.ClearAccountData();

                        viewModel.Symbol = symbolLookupData.Symbol;
                        var s = OrderTicketModule.SymbolInfoService.GetSymbolInfo(viewModel.Symbol);
                        if (s != null)
                        {
                            // Tag is shown as the title text; the name is preferred and the symbol
                            // code is used when the name is empty.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                if (!string.IsNullOrEmpty(s.Name))
                                {
                                    this.Tag = s.Name;
                                }
                                else
                                {
                                    this.Tag = s.Symbol;
                                }
                            }));
                        }

                        viewModel.QueryPosition();

                        // Trade preferences and the account reset run on two separate threads with
                        // no ordering between them, while this method returns at once.
                        new Thread(new ThreadStart(delegate
                        {
                            viewModel.GetTradePreferenceSetting(viewModel.Symbol, true, true);
                        })).Start();

                        if (mdiWindow != null)
                        {
                            mdiWindow.HideSearchMask();
                        }

                        new Thread(new ThreadStart(delegate
                        {
                            // Re-applies the current account with false, so account-dependent
                            // values are recalculated for the new symbol.
                            viewModel.SetAccount(viewModel.SelectTradingAccount, false);
                        })).Start();
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void QuoteService_OnDayIvData(string arg1, int arg2, int arg3, int arg4)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                MessageBox.Show("QuoteService_OnDayIvData " + arg1 + " " + arg2.ToString() + " " + arg3.ToString() + " " + arg4.ToString());
            }));
        }

        private void QuoteService_OnMinGreeksData(string arg1, int arg2, int arg3, int arg4, string arg5)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                MessageBox.Show("QuoteService_OnMinGreeksData " + arg1 + " " + arg2.ToString() + " " + arg3.ToString() + " " + arg4.ToString() + " " + arg5);
            }));

            OrderTicketModule.QuoteService.GetMinGreeksData(arg1, arg2, arg3, 0, arg5);
        }

        private void QuoteService_OnMinIvData(string arg1, int arg2, int arg3, int arg4, string arg5)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                MessageBox.Show("QuoteService_OnMinIvData " + arg1 + " " + arg2.ToString() + " " + arg3.ToString() + " " + arg4.ToString() + " " + arg5);
            }));
        }

        private void QuoteService_OnDayGreeksData(string arg1, int arg2, int arg3, int arg4)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                MessageBox.Show("QuoteService_OnDayGreeksData " + arg1 + " " + arg2.ToString() + " " + arg3.ToString() + " " + arg4.ToString());
            }));
        }

        /// <summary>
        /// Retries a restored symbol whose lookup failed earlier. It does nothing once m_symbolInfo
        /// is set or when no symbol was restored.
        /// </summary>
        public void OnSymbolClassificationsUpdate()
        {
            if (this.m_symbolInfo == null)
            {
                if (!string.IsNullOrEmpty(this.m_symbol))
                {
                    this.m_symbolInfo = OrderTicketModule.SymbolInfoService.GetSymbolInfo(viewModel.ConvertToHOT(this.m_symbol));
                    SetSymbol(this.m_symbolInfo);
                }
            }
        }

        /// <summary>
        /// When the cover-quantity mode is on, the covered quantity is recalculated for the
        /// underlying; otherwise a query for the openable volume is queued.
        /// </summary>
        private void btn_reload_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel.EnableCanOpenCoverQty)
                viewModel.DoCoverQty_Underlying(1);
            else
                viewModel.AddQueue_QueryCanOpenVolume(true);
        }

        /// <summary>
        /// Builds the settings menu once and then hands it to the MDI window. The CheckTradeCost
        /// item exists only when the global EnableCheckTradeCost flag is "1", and the
        /// confirm-window item is always added.
        /// </summary>
        void SetSettingItem()
        {
            if (list_menuItem.Count == 0)
            {
                MenuItem item = null;

                if (Func.GetAppGlobalPermanentData("EnableCheckTradeCost", "0", false) == "1")
                {
                    item = new MenuItem();
                    list_menuItem.Add(item);
                    item.IsCheckable = true;
                    item.StaysOpenOnClick = true;
                    if (CheckTradeCost == "1")
                    {
                        item.IsChecked = true;
                    }
                    item.Header = Func.GetResource("OrderTicket.CheckTradeCost", "卖出平仓检查交易成本").ToString();
                    item.Tag = "CheckTradeCost";
                    // Both items share Item_Click, which tells them apart by their Tag strings.
                    item.Click += new RoutedEventHandler(Item_Click);
                }

                list_menuItem.Add(item_showOrderConfirm);

                item_showOrderConfirm.IsCheckable = true;
                item_showOrderConfirm.StaysOpenOnClick = true;
                if (CheckTradeCost == "1")
                {
                    item_showOrderConfirm.IsChecked = true;
                }
                item_showOrderConfirm.Header = Func.GetResource("OrderTicket.ShowOrderConfirmWindow", "显示下单确认视窗").ToString();
                item_showOrderConfirm.Tag = "ShowOrderConfirmWindow";
                item_showOrderConfirm.Click += new RoutedEventHandler(Item_Click);
            }

            if (mdiWindow != null)
            {
                mdiWindow.SetSettingItem(list_menuItem);
            }
        }

        /// <summary>
        /// Writes the toggled setting to the ini file. For the confirm window it also sends
        /// OrderTicket_ChangeShowOrderConfirmWindow so registered tickets re-read the value and
        /// update their check mark.
        /// </summary>
        void Item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is MenuItem varItem && varItem.Tag != null)
                {
                    switch (varItem.Tag.ToString())
                    {
                        case "CheckTradeCost":
                            // StaysOpenOnClick keeps the menu open while the check state flips, so
                            // IsChecked already holds the new value here.
                            if (varItem.IsChecked)
                                CheckTradeCost = "1";
                            else
                                CheckTradeCost = "0";
                            TCoreAPI.Util.WriteString("OrderTicket", "CheckTradeCost", CheckTradeCost, user_setting_file, "utf-8");
                            break;

                        case "ShowOrderConfirmWindow":
                            if (varItem.IsChecked)
                                TCoreAPI.Util.WriteString("OrderTicket", "ShowOrderConfirmWindow", "1", user_setting_file, "utf-8");
                            else
                                TCoreAPI.Util.WriteString("OrderTicket", "ShowOrderConfirmWindow", "0", user_setting_file, "utf-8");
                            Func.SendMessage(this, MessageType.MessageEx, null, "OrderTicket_ChangeShowOrderConfirmWindow");
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Dispatches the framework message groups registered in the constructor by their group
        /// name. Every branch runs inside one try, so a malformed payload is logged and not thrown.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // The payload is "key,result[,description]". Result "1" continues the order.
                // Result "2" asks with a fixed prompt, "3" asks with the given description, and
                // any other result continues without asking. For example, "K1,3,Fee too high"
                // shows "Fee too high" and sends only on OK.
                if (Group.ToString() == "CheckTradeCostResult")
                {
                    TCoreAPI.Logger.Debug(this, "[OnFrameworkMessageEx] CheckTradeCostResult MsgData=" + (MsgData != null ? MsgData.ToString() : null));

                    if (MsgData == null)
                        return;

                    var items = MsgData.ToString().Split(',');
                    var msgKey = items[0];
                    var result = items[1];
                    var descr = "";
                    if (items.Length > 2)
                        descr = items[2];

                    // The loading overlay is hidden and the view re-enabled before the key is
                    // checked, so even a result for an unknown key unlocks the ticket.
                    viewModel.LoadingVisibility = Visibility.Collapsed;
                    this.IsEnabled = true;

                    Timer timer;
                    // Only keys still waiting in dict_timer are processed. The timer is disposed
                    // and removed first, so it cannot fire for an order that has already been
                    // answered.
                    if (viewModel.dict_timer.TryGetValue(msgKey, out timer))
                    {
                        if (timer != null)
                        {
                            timer.Dispose();
                        }
                        viewModel.dict_timer.Remove(msgKey);
                    }
                    else
                    {
                        return;
                    }

                    if (result == "1")
                    {
                        viewModel.ContinueSendOrder(msgKey);
                    }
                    else
                    {
                        if (result == "2")
                        {
                            TCoreAPI.DialogWindow dialogWindow = new TCoreAPI.DialogWindow(false);
                            dialogWindow.txtBlock1.Text = Func.GetResource("OrderTicket.CheckTradeCostFalse", "卖出平仓所得无法覆盖交易成本，是否继续下单？").ToString();
                            dialogWindow.Owner = Window.GetWindow(this);
                            dialogWindow.ShowDialog();
                            // DialogResult is a nullable bool, so closing the dialog without
                            // choosing counts as no and removes the pending order data.
                            if (dialogWindow.DialogResult != null && dialogWindow.DialogResult == true)
                            {
                                viewModel.ContinueSendOrder(msgKey);
                            }
                            else
                            {
                                viewModel.dict_orderData.Remove(msgKey);
                                return;
                            }
                        }
                        else if (result == "3")
                        {
                            TCoreAPI.DialogWindow dialogWindow = new TCoreAPI.DialogWindow(false);
                            dialogWindow.txtBlock1.Text = descr;
                            dialogWindow.txtBlock1.TextWrapping = TextWrapping.Wrap;
                            dialogWindow.Owner = Window.GetWindow(this);
                            dialogWindow.ShowDialog();
                            if (dialogWindow.DialogResult != null && dialogWindow.DialogResult == true)
                            {
                                viewModel.ContinueSendOrder(msgKey);
                            }
                            else
                            {
                                viewModel.dict_orderData.Remove(msgKey);
                                return;
                            }
                        }
                        else
                        {
                            viewModel.ContinueSendOrder(msgKey);
                        }
                    }
                }
                else if (Group.ToString() == "UpdateEnableCoverQty")
                {
                    commonLogs.Debug(this, "[OnFrameworkMessageEx] Group=" + Group.ToString() + " MsgData=" + MsgData);

                    if (MsgData == null)
                        return;

                    // Expects
                    // {"ACCOUNT":"broker-account","Data":[{"SYMBOL":...,"ENABLE_COVER_QTY":...}]}.
                    // Every row goes into the shared dictionary, and a row for the selected
                    // account's underlying also updates the view model and recalculates the
                    // openable cover quantity.
                    if (JsonConvert.DeserializeObject(MsgData.ToString()) is JObject obj)
                    {
                        if (obj["ACCOUNT"] != null && obj["Data"] != null)
                        {
                            var account = "";
                            var symbol = "";
                            var data = "";

                            {
                                if (obj["ACCOUNT"] != null)
                                {
                                    account = obj["ACCOUNT"].ToString();
                                    if (viewModel.SelectTradingAccount != null)
                                    {
                                        if (account == viewModel.SelectTradingAccount.BrokerId + "-" + viewModel.SelectTradingAccount.AccountId)
                                        {
                                            // Reset to 0 first, so if no row names the underlying
                                            // the value stays 0 and not a stale figure.
                                            viewModel.enable_cover_qty_underlying = 0;

                                            commonLogs.Debug(this, "(UpdateEnableCoverQty) Symbol_Underlying=" + viewModel.Symbol_Underlying + " enable_cover_qty_underlying=" + viewModel.enable_cover_qty_underlying + " (init)");
                                        }
                                    }
                                    else
                                    {
                                        commonLogs.Debug(this, "(UpdateEnableCoverQty) SelectTradingAccount is null!!");
                                    }
                                }

                                if (obj["Data"] != null)
                                {
                                    foreach (JObject row in obj["Data"] as JArray)
                                    {
                                        if (row["SYMBOL"] != null)
                                        {
                                            // symbol and data are declared outside the loop, so a
                                            // row missing either key reuses the previous row's
                                            // value.
                                            symbol = row["SYMBOL"].ToString();
                                        }

                                        if (row["ENABLE_COVER_QTY"] != null)
                                        {
                                            data = row["ENABLE_COVER_QTY"].ToString();
                                            // An empty value or the long.MinValue text becomes
                                            // "-", which fails int.TryParse and is stored as -1.
                                            // For example, "150" stores 150, while "" or "abc"
                                            // stores -1.
                                            if (data == "" || data == long.MinValue.ToString())
                                            {
                                                data = "-";
                                            }
                                        }

                                        int value = 0;
                                        if (!int.TryParse(data, out value))
                                        {
                                            value = -1;
                                        }
                                        OrderTicketView.dict_ENABLE_COVER_QTY[account + "-" + symbol] = value;

                                        if (viewModel.SelectTradingAccount != null && account == viewModel.SelectTradingAccount.BrokerId + "-" + viewModel.SelectTradingAccount.AccountId)
                                        {
                                            if (symbol == viewModel.Symbol_Underlying)
                                            {
                                                var enableCoverQty = -1;
                                                if (!int.TryParse(data, out enableCoverQty))
                                                {
                                                    enableCoverQty = -1;
                                                }

                                                viewModel.enable_cover_qty_underlying = enableCoverQty;
                                                commonLogs.Debug(this, "(UpdateEnableCoverQty) Symbol_Underlying=" + viewModel.Symbol_Underlying + " enable_cover_qty_underlying=" + viewModel.enable_cover_qty_underlying);

                                                viewModel.CalcCanOpenCoverQty();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (Group.ToString() == "OrderTicket_ColumnVisible")
                {
                    // Re-reads column visibility after another view has changed it in the ini
                    // file.
                    ChangeGridVisibleByRecord();
                }
                else if (Group.ToString() == "OrderTicket_ChangeShowOrderConfirmWindow")
                {
                    // Brings this ticket's check mark in line with the ini value another ticket
                    // just wrote; a missing key reads as "1".
                    if (TCoreAPI.Util.ReadString("OrderTicket", "ShowOrderConfirmWindow", "1", OrderTicketView.user_setting_file, "utf-8", 1024) == "1")
                    {
                        this.item_showOrderConfirm.IsChecked = true;
                    }
                    else
                    {
                        this.item_showOrderConfirm.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// The wheel steps the limit price only while limit-price entry is enabled. A positive
        /// Delta steps up, and any other Delta, including 0, steps down.
        /// </summary>
        private void textBox_price_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (viewModel.EnableLimitPrice)
            {
                if (e.Delta > 0)
                {
                    btn_priceUp_Click(null, null);
                }
                else
                {
                    btn_priceDown_Click(null, null);
                }
            }
        }

        /// <summary>
        /// The second and third price boxes step on the wheel without checking EnableLimitPrice.
        /// </summary>
        private void textBox_price2_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                btn_priceUp2_Click(null, null);
            }
            else
            {
                btn_priceDown2_Click(null, null);
            }
        }

        private void textBox_price3_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                btn_priceUp3_Click(null, null);
            }
            else
            {
                btn_priceDown3_Click(null, null);
            }
        }

        /// <summary>
        /// Shows the shared columns dialog modally for the selected account. An open dialog is
        /// reset and reloaded, and a closed one is rebuilt. Exceptions go to the system logger.
        /// </summary>
        private void ColumnsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (setting_win == null || !setting_win.IsLoaded)
                {
                    setting_win = new DataGridColumnsView(dataGrid_account, viewModel.SelectTradingAccount);
                }
                else
                {
                    setting_win.m_tradingAccount = viewModel.SelectTradingAccount;
                    setting_win.Reset();
                    setting_win.ReloadColumns();
                }

                Window owner = Window.GetWindow(this);
                setting_win.Owner = owner;
                setting_win.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Recalculates each sub-account row's order quantity. This happens only for a group
        /// account with a symbol, and only when the symbol prefix TC.S, TC.O or TC.F matches a
        /// letter S, O or F in the account type.
        /// </summary>
        public void UpdateGroupAccountOrderQty()
        {
            if (viewModel.SelectTradingAccount != null)
            {
                if (viewModel.SelectTradingAccount.AccountGroupType == AccountGroupType.Group && !string.IsNullOrEmpty(viewModel.Symbol))
                {
                    if ((viewModel.Symbol.StartsWith("TC.S") && viewModel.SelectTradingAccount.AccountType.Contains("S")) || viewModel.Symbol.StartsWith("TC.O") && viewModel.SelectTradingAccount.AccountType.Contains("O") || viewModel.Symbol.StartsWith("TC.F") && viewModel.SelectTradingAccount.AccountType.Contains("F"))
                    {
                        foreach (var item in viewModel.accountDatas)
                        {
                            item.CalcOrderQty();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the order service, synchronously, how to split the current quantity across eligible
        /// sub-accounts, and writes the signed results into the grid rows. It needs
        /// SelectTradingAccount and Symbol to be non-null, because they are used before the try
        /// block.
        /// </summary>
        public void GetAccountOrderQty()
        {
            var subAccountList = new List<string>();

            foreach (SubAccount subAccount in viewModel.SelectTradingAccount.SubAccounts)
            {
                // Here the prefixes include the trailing dot, such as TC.S., unlike the check in
                // UpdateGroupAccountOrderQty.
                if ((subAccount.AccountType.Contains("S") && viewModel.Symbol.StartsWith("TC.S.")) || (subAccount.AccountType.Contains("F") && viewModel.Symbol.StartsWith("TC.F.")) || (subAccount.AccountType.Contains("O") && viewModel.Symbol.StartsWith("TC.O.")))
                {
                    // Each entry is "broker|account|qtyOrMultiplier|4|True", since bool true
                    // formats as True. Entries are joined with "~" in SubAcctOrdData.
                    subAccountList.Add(String.Format("{0}|{1}|{2}|{3}|{4}", subAccount.BrokerId, subAccount.AccountId, subAccount.QtyOrMultiplier, 4, true));
                }
            }

            var line = viewModel.Qty;

            var request = new JObject
            {
                ["BrokerID"] = viewModel.SelectTradingAccount.BrokerId,
                ["Account"] = viewModel.SelectTradingAccount.AccountId,
                ["Symbol"] = viewModel.Symbol,
                ["SubAcctOrdData"] = string.Join("~", subAccountList)
            };

            // The request always carries the absolute quantity; the sign is put back onto the
            // reply values below.
            if (line > 0)
            {
                request["OrderQty"] = Math.Abs(line).ToString();
            }
            else
            {
                request["OrderQty"] = Math.Abs(line).ToString();
            }

            object reply = "";
            var strRequest = request.ToString(Formatting.None);

            commonLogs.Debug(this, "[GetAccountOrderQty] DoSomething 10 1 " + strRequest);
            OrderTicketModule.OrderService.DoSomething(10, 1, strRequest, ref reply);
            commonLogs.Debug(this, "[GetAccountOrderQty] DoSomething ret= " + reply);

            try
            {
                if (reply != null && !string.IsNullOrEmpty(reply.ToString()))
                {
                    if (JsonConvert.DeserializeObject(reply.ToString()) is JArray jArray)
                    {
                        // An empty reply array sets every row's OrderQty to 0.
                        if (jArray.Count == 0)
                        {
                            foreach (var item in viewModel.accountDatas)
                            {
                                item.OrderQty = 0;
                            }
                        }

                        foreach (var obj in jArray)
                        {
                            var BrokerID = obj["BrokerID"].ToString();
                            var Account = obj["Account"].ToString();
                            // Rows whose Multiple does not parse as an int are skipped and keep
                            // their old OrderQty. For example, with Qty 5 and Multiple "2" the row
                            // gets 2, and with Qty -5 it gets -2. A Qty of 0 also negates.
                            if (int.TryParse(obj["Multiple"].ToString(), out var value))
                            {
                                var OrderQty = value;

                                if (line > 0)
                                {
                                    OrderQty = value;
                                }
                                else
                                {
                                    OrderQty = -value;
                                }

                                // Every row matching the broker and account is zeroed first, and
                                // only the first matching row then receives the value, so
                                // duplicate rows end up at 0.
                                foreach (var item in viewModel.accountDatas)
                                {
                                    if (item.BrokerID == BrokerID && item.Account == Account)
                                    {
                                        item.OrderQty = 0;
                                    }
                                }

                                foreach (var item in viewModel.accountDatas)
                                {
                                    if (item.BrokerID == BrokerID && item.Account == Account)
                                    {
                                        item.OrderQty = OrderQty;
                                        break;
                                    }
                                }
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

        /// <summary>
        /// Scrolls the account grid by 1 per wheel notch instead of the default step. Marking the
        /// event handled stops the surrounding container from scrolling as well.
        /// </summary>
        private void dataGrid_account_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            int iPreviewMouseWheel = 0;

            if (e.Delta > 0)
                iPreviewMouseWheel = 1;
            else if (e.Delta < 0)
                iPreviewMouseWheel = -1;

            // The DataGrid's own ScrollViewer is found by walking its visual tree. Before the
            // template is applied none is found and nothing scrolls.
            var scrollViewer = GetVisualChild<ScrollViewer>(dataGrid_account);
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - iPreviewMouseWheel);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Depth-first search that returns the first descendant of type T, checking each child
        /// before its subtree. It returns null when none is found.
        /// </summary>
        private static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// Applies ColumnVisible from the ini file, a comma list read by column index where "1"
        /// means visible with auto width and anything else means collapsed with width 0. It then
        /// hides the quantity or multiplier column according to the group account's order type.
        /// </summary>
        public void ChangeGridVisibleByRecord()
        {
            try
            {
                var strCount = TCoreAPI.Util.ReadString("OrderTicket", "ColumnVisible", "", OrderTicketView.user_setting_file, "utf-8", 1024);
                if (strCount != "")
                {
                    string[] items = strCount.Split(',');
                    for (int i = 0; i < items.Length; i++)
                    {
                        // Entries beyond the column count are ignored, and columns beyond the list
                        // keep their current state. For example, "1,0" on four columns changes
                        // only the first two.
                        if (dataGrid_account.Columns.Count > i)
                        {
                            if (items[i] == "1")
                            {
                                dataGrid_account.Columns[i].Visibility = Visibility.Visible;
                                dataGrid_account.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                            }
                            else
                            {
                                dataGrid_account.Columns[i].Visibility = Visibility.Collapsed;
                                dataGrid_account.Columns[i].Width = new DataGridLength(0);
                            }
                        }
                    }
                }
                else
                {
                    // With no saved setting every column except the account name is shown, and the
                    // name column keeps its XAML state.
                    for (int i = 0; i < dataGrid_account.Columns.Count; i++)
                    {
                        if (dataGrid_account.Columns[i] != this.col_accountName)
                        {
                            dataGrid_account.Columns[i].Visibility = Visibility.Visible;
                            dataGrid_account.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                        }
                    }
                }

                // Quantity entry is enabled again on every call, and only the BySubAccountDefQty
                // case below turns it off.
                this.textBox_qty.IsEnabled = true;
                if (viewModel.SelectTradingAccount != null && viewModel.SelectTradingAccount.AccountGroupType == AccountGroupType.Group && viewModel.SelectTradingAccount.GrpAcctOrdType != GrpAcctOrdTypeType.OffAccountSetOrdQty)
                {
                    // 各子帳號委託量來自於顯示設定的數量
                    if (viewModel.SelectTradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.BySubAccountDefQty)
                    {
                        this.col_account_OrderQty.Visibility = Visibility.Collapsed;
                        this.col_account_OrderQty.Width = new DataGridLength(0);
                        this.textBox_qty.IsEnabled = false;
                    }
                    // 各子帳號委託量為交易數量
                    else if (viewModel.SelectTradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.Multiple || viewModel.SelectTradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.BySubAccountDefQtyMul)
                    {
                        this.col_account_Multiplier.Visibility = Visibility.Collapsed;
                        this.col_account_Multiplier.Width = new DataGridLength(0);
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Restores column order from the ini ColumnOrder list. The reorder handler is unhooked
        /// during the restore so setting DisplayIndex does not write the ini back. Any failure,
        /// such as a duplicate entry or a non-number, is logged and the handler is still
        /// re-attached.
        /// </summary>
        private void RestoreColumnSetting()
        {
            this.dataGrid_account.ColumnDisplayIndexChanged -= this.DataGrid_account_ColumnDisplayIndexChanged;

            try
            {
                var strCount = TCoreAPI.Util.ReadString("OrderTicket", "ColumnOrder", "", OrderTicketView.user_setting_file, "utf-8", 1024);
                if (strCount != "")
                {
                    string[] items = strCount.Split(',');
                    // The saved list is indexed by column and holds each column's display index.
                    // It is inverted here into display index to column.
                    Dictionary<int, int> dict_col = new Dictionary<int, int>();
                    for (int i = 0; i < items.Length; i++)
                    {
                        dict_col.Add(int.Parse(items[i]), i);
                    }

                    for (int i = 0; i < dict_col.Count; i++)
                    {
                        if (dataGrid_account.Columns.Count > i)
                        {
                            // Example: "2,0,1" gives {2:0, 0:1, 1:2}. Then i=0 puts column 1
                            // first, i=1 puts column 2 second, and i=2 puts column 0 last.
                            dataGrid_account.Columns[dict_col[i]].DisplayIndex = i;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < dataGrid_account.Columns.Count; i++)
                    {
                        dataGrid_account.Columns[i].DisplayIndex = i;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }

            this.dataGrid_account.ColumnDisplayIndexChanged += this.DataGrid_account_ColumnDisplayIndexChanged;
        }

        /// <summary>
        /// Saves each column's DisplayIndex in collection order, the same format
        /// RestoreColumnSetting reads. It then broadcasts OrderTicket_ColumnOrder.
        /// </summary>
        private void DataGrid_account_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                List<int> list = new List<int>();
                foreach (DataGridColumn column in this.dataGrid_account.Columns)
                {
                    list.Add(column.DisplayIndex);
                }
                TCoreAPI.Util.WriteString("OrderTicket", "ColumnOrder", string.Join<int>(",", list), OrderTicketView.user_setting_file, "utf-8");
                Func.SendMessage(this, MessageType.MessageEx, null, "OrderTicket_ColumnOrder");
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void btn_test_sub_Click(object sender, RoutedEventArgs e)
        {
            // The instance hash code is the subscriber id, so the unsubscribe button below removes
            // this ticket's own subscription.
            OrderTicketModule.QuoteService.SubSymbolEx(viewModel.Symbol, this.GetHashCode().ToString());
        }

        private void btn_test_unsub_Click(object sender, RoutedEventArgs e)
        {
            OrderTicketModule.QuoteService.UnSubSymbolEx(viewModel.Symbol, this.GetHashCode().ToString());
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // A single row checkbox changed, so the view model recomputes the select-all state.
            viewModel.UpdateSelectAllAccountStatus();
        }

        private void SelectAllCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Copies the select-all state onto every account row.
            foreach (var item in viewModel.accountDatas)
            {
                item.Enable = viewModel.SelectAllAccount;
            }
        }
    }
}
