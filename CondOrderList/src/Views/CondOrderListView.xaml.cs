/*
 * Shows saved condition orders in a data grid and handles adding, editing, starting, stopping and
 * deleting them. Each order is one section of an INI file next to the entry assembly. SaveOrder
 * writes a section from an AddConditionOrderWindowViewModel, and LoadOrders reads every section
 * back, turns its coded values into localized text and attaches execution reports held by the view
 * model. Add and edit work goes through AddConditionOrderWindow, which is given this view; a
 * symbol chosen in the product selector comes back on the symbol-selected event channel, which is
 * subscribed on first load. Sending, cancelling and deleting are passed to the view model, which
 * owns the row collection the grid is bound to.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CondOrderList.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using I4Framework;

#endregion

namespace CondOrderList.Views
{
    /// <summary>
    ///     Interaction logic for CondOrderListView.xaml
    /// </summary>
    public partial class CondOrderListView : Puzzle.Predefine.Domains.SimpleSymbolWidget
    {
        /// <summary>
        /// Fetched and subscribed to OnSymbolSelected only in the first Loaded handler, so it stays
        /// null until the view has loaded once.
        /// </summary>
        private Puzzle.Interfaces.Infrastructure.IEventPlatform eventPlatformSymbolSelected;
        /// <summary>
        /// Kept from the constructor and used only to fetch the symbol-selected channel on first
        /// load.
        /// </summary>
        private Puzzle.Interfaces.Infrastructure.IEventPlatformFactory eventPlatformFactory;
        /// <summary>
        /// Read from the module's static service when the view is built; LoadOrders uses it to turn
        /// broker and account ids into account names.
        /// </summary>
        private readonly IOrderService OrderService = CondOrderListModule.OrderService;
        /// <summary>
        /// The DataContext created by the XAML, cast in the constructor; its orderDatas collection
        /// is the grid's item source.
        /// </summary>
        public CondOrderListViewModel viewModel;
        /// <summary>
        /// The one add window that OpenSettingWindow reuses while it is loaded; btn_edit_Click
        /// replaces it with a new window, and OnSymbolSelected writes the picked symbol into
        /// whichever window it holds.
        /// </summary>
        public AddConditionOrderWindow addConditionOrderWindow;
        /// <summary>
        /// Guards the Loaded handler so that subscribing and the first LoadOrders happen once.
        /// </summary>
        private bool isFirstLoaded = true;

        public CondOrderListView(IEventPlatformFactory eventPlatformFactory)
        {
            // Must run first so that dataGrid, col_buysell and the DataContext declared in XAML
            // exist before the lines below use them.
            InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;

            // ini file
            FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
            // The order file is ConditionOrder.ini in the entry executable's folder. The field is
            // static, so every instance shares it and each constructor sets the same value again.
            file = fileInfo.Directory.FullName + "\\ConditionOrder.ini";

            // Requires the XAML DataContext to be a CondOrderListViewModel; the back reference
            // lets the view model call into this view.
            viewModel = DataContext as CondOrderListViewModel;
            viewModel.view = this;
            // The grid shows the view model's collection itself, which LoadOrders clears and
            // refills in place instead of replacing, so the binding is kept.
            dataGrid.ItemsSource = viewModel.orderDatas;

            viewModel.SetService();

            // Localized header; the second argument is the fallback text used when no resource is
            // found.
            col_buysell.Header = I4Framework.Func.GetResource("CondOrderList.BuySell", "买/卖").ToString();
        }

        public static string file = "";
        public static string template_file = I4Framework.Prop.AppRootPath + "ConditionOrderTemplate.ini";

        /// <summary>
        /// No per-widget settings are kept: nothing is restored and an empty string is saved.
        /// </summary>
        public override void SetSettingString(string setting)
        {
        }

        public override string GetSettingString()
        {
            return "";
        }

        public override void SetNewTabParameter(Puzzle.Predefine.Interfaces.IMdiWindow mdiWindow, object parameter)
        {
        }

        /// <summary>
        ///     Set the parameters when the program starts
        /// </summary>
        public override void SetOpenParameter(Puzzle.Predefine.Domains.OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            // Only an open request that carries a symbol does anything; otherwise the widget just
            // opens with its list.
            if (!string.IsNullOrEmpty(openWidgetEventPlatformArgs.Symbol))
            {
                // Deferred at ContextIdle so it runs on the UI thread after pending layout and
                // loading work; any exception is logged with its stack trace instead of being
                // thrown.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    try
                    {
                        OpenSettingWindow(openWidgetEventPlatformArgs.Symbol,
                            openWidgetEventPlatformArgs.BrokerId, openWidgetEventPlatformArgs.AccountId,
                            openWidgetEventPlatformArgs.Lots, openWidgetEventPlatformArgs.Param);
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }));
            }
        }

        /// <summary>
        ///     Topic notification invoked
        /// </summary>
        /// <param name="obj">Notification parameter</param>
        protected override void OnEventPlatformMessage(object obj)
        {
        }

        private void btn_Add_Click(object sender, RoutedEventArgs e)
        {
            OpenSettingWindow();
        }
        /// <summary>
        /// Two modes. With a non-empty param it places an order from a template without showing any
        /// window; without it, it opens or reuses the add window. Lots defaults to 1.
        /// </summary>
        private void OpenSettingWindow(string symbol = "", string brokerID = "", string accountID = "", int lots = 1, string param = "")
        {
            if (!string.IsNullOrEmpty(param))
            {
                try
                {
                    // If param is JSON but not an object, netParam is null and the next line
                    // throws into the empty catch, so nothing happens.
                    JObject netParam = JsonConvert.DeserializeObject(param) as JObject;
                    string template = "";
                    if (netParam["template"] != null)
                        template = netParam["template"].ToString();
                    // A missing or empty "template" value stops here, and no window is opened.
                    if (string.IsNullOrEmpty(template))
                        return;

                    // This window is built but never shown. It exists only to set the symbol and
                    // account and run SaveAndOrder with the template; every failure is swallowed,
                    // and the method always returns right after.
                    AddConditionOrderWindow w = new AddConditionOrderWindow(this, "", symbol, brokerID, accountID, lots);
                    w.SetSymbolAndAccount(symbol, brokerID, accountID, lots);
                    w.SaveAndOrder(template, brokerID, accountID);
                }
                catch { }
                return;
            }
            // Do not repeat the interface opened
            if (addConditionOrderWindow != null && addConditionOrderWindow.IsLoaded)
            {
                addConditionOrderWindow.Activate();
                // An empty Guid means the open window is creating a new order, so it takes the new
                // symbol and account. A window editing a saved order keeps its own and is only
                // brought to the front.
                if (string.IsNullOrEmpty(addConditionOrderWindow.viewModel.Guid))
                {
                    addConditionOrderWindow.SetSymbolAndAccount(symbol, brokerID, accountID, lots);
                }
            }
            else
            {
                // An empty guid makes the window create a new order rather than edit a saved one.
                addConditionOrderWindow = new AddConditionOrderWindow(this, "", symbol, brokerID, accountID, lots);
                addConditionOrderWindow.Show();
            }
        }
        public void ShowSymbolPicker(AddConditionOrderWindow win)
        {
            // The win argument is not used here; the chosen symbol comes back later through
            // OnSymbolSelected.
            mdiWindow.ShowProductSelector("", "", "", 0, null, false);
        }

        private void SimpleSymbolWidget_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded more than once, for example when the control is re-attached in
            // a tab. The flag keeps to one subscription and one initial load.
            if (isFirstLoaded)
            {
                isFirstLoaded = false;
                this.eventPlatformSymbolSelected = eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_Symbol_Selected);
                this.eventPlatformSymbolSelected.Subscribe(OnSymbolSelected);
                LoadOrders();
            }
        }

        private void OnSymbolSelected(object obj)
        {
            try
            {
                var eventPlatformArgs = obj as EventPlatformArgs;
                if (eventPlatformArgs != null)
                {
                    // Events from other widgets are filtered out by requiring the event's Guid to
                    // equal the channel value, and by checking that it is a symbol-selected event.
                    if ((eventPlatformArgs.Guid == channel) &&
                        (eventPlatformArgs.EventPlatformChannel == EventPlatformChannelEnum.EventPlatformChannel_Symbol_Selected))
                    {
                        var symbols = eventPlatformArgs.Args as List<Puzzle.Predefine.Domains.SymbolInfoBase>;
                        if (symbols != null)
                        {
                            // Only the first symbol is used. An empty list, or no add window
                            // having been opened, throws into the empty catch and the event is
                            // ignored.
                            var symbolInfo = symbols[0];
                            addConditionOrderWindow.viewModel.SelectedSymbolInfo = symbolInfo;
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes every field of the view model into the INI section named by its Guid, creating
        /// the Guid on first save, then reloads the grid. Returns the section key, or "" if an
        /// exception occurs before the key is assigned; a later failure returns the key with some
        /// keys possibly unwritten.
        /// </summary>
        public string SaveOrder(AddConditionOrderWindowViewModel vm)
        {
            string guid = "";
            try
            {
                //1. Save the contents of the setting and return to the save order message
                if (string.IsNullOrEmpty(vm.Guid))
                {
                    // A new key is made from a fresh GUID: its 16 bytes give 24 Base64 characters
                    // ending in "==", and removing '/', '+' and '=' leaves at most 22 letters and
                    // digits to use as the section name.
                    vm.Guid = Regex.Replace(Convert.ToBase64String(Guid.NewGuid().ToByteArray()), "[/+=]", "");
                    // AddTime is written only on the first save, so editing keeps an order's place
                    // in LoadOrders' sort. The yyyy/MM/dd HH:mm:ss format sorts correctly as plain
                    // text.
                    TCoreAPI.Util.WriteString(vm.Guid, "AddTime", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), file);
                }
                guid = vm.Guid;
                // Every key is rewritten on each save, so an edit fully replaces the section's
                // earlier values.
                TCoreAPI.Util.WriteString(vm.Guid, "Symbol", vm.SelectedSymbolInfo.Symbol, file);
                TCoreAPI.Util.WriteString(vm.Guid, "Broker", vm.TradingAccount.BrokerId, file);
                TCoreAPI.Util.WriteString(vm.Guid, "Account", vm.TradingAccount.AccountId, file);
                // Stored as the text of each value; LoadOrders compares these texts against codes
                // such as "0" to "3" to build its display strings.
                TCoreAPI.Util.WriteString(vm.Guid, "TimeCond", vm.TimeCond.ToString(), file);
                // Stored as HH:mm and shown as-is after the "after time" label when TimeCond is
                // "2".
                TCoreAPI.Util.WriteString(vm.Guid, "AfterTime", vm.AfterTime.ToString("HH:mm"), file);
                TCoreAPI.Util.WriteString(vm.Guid, "PriceCondPriceType", vm.PriceCondPriceType.ToString(), file);
                TCoreAPI.Util.WriteString(vm.Guid, "PriceCondBiggerLess", vm.PriceCondBiggerLess.ToString(), file);
                TCoreAPI.Util.WriteString(vm.Guid, "PriceCondValue", vm.PriceCondValue.ToString(), file);
                // Flags are stored as "1" or "0", which is what LoadOrders tests for
                // EnablePriceCond and AutoChase.
                TCoreAPI.Util.WriteString(vm.Guid, "EnablePriceCond", vm.EnablePriceCond ? "1" : "0", file);
                TCoreAPI.Util.WriteString(vm.Guid, "QtyCond", vm.QtyCond.ToString(), file);
                TCoreAPI.Util.WriteString(vm.Guid, "QtyCondPriceType", vm.QtyCondPriceType.ToString(), file);
                TCoreAPI.Util.WriteString(vm.Guid, "QtyCondBiggerLess", vm.QtyCondBiggerLess.ToString(), file);
                TCoreAPI.Util.WriteString(vm.Guid, "QtyCondValue", vm.QtyCondValue.ToString(), file);
                TCoreAPI.Util.WriteString(vm.Guid, "OrderPriceType", vm.OrderPriceType.ToString(), file);
                TCoreAPI.Util.WriteString(vm.Guid, "OrderTick", vm.OrderTick.ToString(), file);
                TCoreAPI.Util.WriteString(vm.Guid, "OrderSide", vm.OrderSide.ToString(), file);
                TCoreAPI.Util.WriteString(vm.Guid, "OrderOpenClose", vm.OrderOpenClose.ToString(), file);
                TCoreAPI.Util.WriteString(vm.Guid, "OrderQty", vm.OrderQty.ToString(), file);
                // This key, and the tolerate and slicing keys below, are written here but not read
                // by LoadOrders.
                TCoreAPI.Util.WriteString(vm.Guid, "TimeInForce", vm.TimeInForceIndex.ToString(), file);
                TCoreAPI.Util.WriteString(vm.Guid, "AutoChase", vm.AutoChase ? "1" : "0", file);
                TCoreAPI.Util.WriteString(vm.Guid, "ChaseSecond", vm.ChaseSecond.ToString(), file);
                TCoreAPI.Util.WriteString(vm.Guid, "ChasePriceType", vm.ChasePriceType.ToString(), file);
                TCoreAPI.Util.WriteString(vm.Guid, "ChaseTick", vm.ChaseTick.ToString(), file);
                TCoreAPI.Util.WriteString(vm.Guid, "ChaseTimes", vm.ChaseTimes.ToString(), file);
                TCoreAPI.Util.WriteString(vm.Guid, "TolerateTick", vm.TolerateTick.ToString(), file);
                TCoreAPI.Util.WriteString(vm.Guid, "EnableTolerateTick", vm.EnableTolerateTick ? "1" : "0", file);
                TCoreAPI.Util.WriteString(vm.Guid, "AutoSliced", vm.AutoSliced ? "1" : "0", file);
                TCoreAPI.Util.WriteString(vm.Guid, "SlicedOverQty", vm.SlicedOverQty.ToString(), file);
                TCoreAPI.Util.WriteString(vm.Guid, "SlicedUpLimitQty", vm.SlicedUpLimitQty.ToString(), file);
                TCoreAPI.Util.WriteString(vm.Guid, "SlicedDownLimitQty", vm.SlicedDownLimitQty.ToString(), file);
                TCoreAPI.Util.WriteString(vm.Guid, "SlicedOrderQty", vm.SlicedOrderQty.ToString(), file);
                TCoreAPI.Util.WriteString(vm.Guid, "SlicedWaitTime", vm.SlicedWaitTime.ToString(), file);

                //2. refresh
                LoadOrders();
            }
            catch { }
            return guid;
        }

        /// <summary>
        /// Rebuilds the grid rows from the INI file. Each section becomes one OrderData with
        /// localized summary strings, reports are attached on background threads, and rows are
        /// sorted by AddTime and numbered. Any exception ends the load silently, which can leave
        /// the grid partly filled.
        /// </summary>
        public void LoadOrders()
        {
            try
            {
                // Cleared before reading, so a missing file or failed load leaves an empty or
                // partial list rather than stale rows.
                viewModel.orderDatas.Clear();
                List<OrderData> orderDatas = new List<OrderData>();

                if (File.Exists(file))
                {
                    // trading accounts
                    List<TradingAccount> tradingAccounts = OrderService.GetTradingAccount();

                    // sections
                    string[] sections = TCoreAPI.Util.ReadSections(file);
                    // With no sections there are no rows, but sorting, UpdateReport and the width
                    // update still run.
                    if (sections != null)
                    {
                        foreach (string section in sections)
                        {
                            // read values
                            string SendOrderTime = TCoreAPI.Util.ReadString(section, "SendOrderTime", "", file);
                            string AddTime = TCoreAPI.Util.ReadString(section, "AddTime", "", file);
                            string Symbol = TCoreAPI.Util.ReadString(section, "Symbol", "", file);
                            string broker = TCoreAPI.Util.ReadString(section, "Broker", "", file);
                            string account = TCoreAPI.Util.ReadString(section, "Account", "", file);
                            string TimeCond = TCoreAPI.Util.ReadString(section, "TimeCond", "", file);
                            string AfterTime = TCoreAPI.Util.ReadString(section, "AfterTime", "", file);
                            string PriceCondPriceType = TCoreAPI.Util.ReadString(section, "PriceCondPriceType", "", file);
                            string PriceCondBiggerLess = TCoreAPI.Util.ReadString(section, "PriceCondBiggerLess", "", file);
                            string PriceCondValue = TCoreAPI.Util.ReadString(section, "PriceCondValue", "", file);
                            string EnablePriceCond = TCoreAPI.Util.ReadString(section, "EnablePriceCond", "", file);
                            string QtyCond = TCoreAPI.Util.ReadString(section, "QtyCond", "", file);
                            string QtyCondPriceType = TCoreAPI.Util.ReadString(section, "QtyCondPriceType", "", file);
                            string QtyCondBiggerLess = TCoreAPI.Util.ReadString(section, "QtyCondBiggerLess", "", file);
                            string QtyCondValue = TCoreAPI.Util.ReadString(section, "QtyCondValue", "", file);
                            string OrderPriceType = TCoreAPI.Util.ReadString(section, "OrderPriceType", "", file);
                            string OrderTick = TCoreAPI.Util.ReadString(section, "OrderTick", "", file);
                            string OrderSide = TCoreAPI.Util.ReadString(section, "OrderSide", "", file);
                            string OrderOpenClose = TCoreAPI.Util.ReadString(section, "OrderOpenClose", "", file);
                            string OrderQty = TCoreAPI.Util.ReadString(section, "OrderQty", "", file);
                            string AutoChase = TCoreAPI.Util.ReadString(section, "AutoChase", "", file);
                            string ChaseSecond = TCoreAPI.Util.ReadString(section, "ChaseSecond", "", file);
                            string ChasePriceType = TCoreAPI.Util.ReadString(section, "ChasePriceType", "", file);
                            string ChaseTick = TCoreAPI.Util.ReadString(section, "ChaseTick", "", file);
                            string ChaseTimes = TCoreAPI.Util.ReadString(section, "ChaseTimes", "", file);

                            TradingAccount trading_account = null;
                            foreach (TradingAccount ta in tradingAccounts)
                            {
                                // The first account whose broker-account pair equals the stored
                                // one is used; with no match, AccountName falls back to the raw
                                // account id.
                                if (ta.BrokerId + "-" + ta.AccountId == broker + "-" + account)
                                {
                                    trading_account = ta;
                                    break;
                                }
                            }

                            // calculate fields
                            string timeCondString = "";
                            // Codes "0" to "2" select the label; only "2" appends the stored
                            // AfterTime. Any other value leaves the text empty.
                            if (TimeCond == "0")
                                timeCondString += I4Framework.Func.GetResource("CondOrderList.TimeCondition.1", "").ToString();
                            else if (TimeCond == "1")
                                timeCondString += I4Framework.Func.GetResource("CondOrderList.TimeCondition.2", "").ToString();
                            else if (TimeCond == "2")
                            {
                                timeCondString += I4Framework.Func.GetResource("CondOrderList.TimeCondition.3", "").ToString();
                                timeCondString += " " + AfterTime;
                            }

                            string priceCondString = "";
                            // The price condition is shown only when enabled. For example, type
                            // "1", comparison "2" and value "0.25" give the IV label, then a space
                            // and the Less label, then " 0.25".
                            if (EnablePriceCond == "1")
                            {
                                if (PriceCondPriceType == "0")
                                    priceCondString += I4Framework.Func.GetResource("CondOrderList.TV", "").ToString();
                                else if (PriceCondPriceType == "1")
                                    priceCondString += I4Framework.Func.GetResource("CondOrderList.IV", "").ToString();
                                if (PriceCondBiggerLess == "0")
                                    priceCondString += " " + I4Framework.Func.GetResource("CondOrderList.Bigger", "").ToString();
                                else if (PriceCondBiggerLess == "1")
                                    priceCondString += " " + I4Framework.Func.GetResource("CondOrderList.BiggerEqual", "").ToString();
                                else if (PriceCondBiggerLess == "2")
                                    priceCondString += " " + I4Framework.Func.GetResource("CondOrderList.Less", "").ToString();
                                else if (PriceCondBiggerLess == "3")
                                    priceCondString += " " + I4Framework.Func.GetResource("CondOrderList.LessEqual", "").ToString();
                                priceCondString += " " + PriceCondValue;
                            }

                            string qtyCondString = "";
                            // "0" shows the no-condition label. "1" builds type, comparison and
                            // value in the same way as the price condition. Any other code leaves
                            // the text empty.
                            if (QtyCond == "0")
                                qtyCondString += I4Framework.Func.GetResource("CondOrderList.NoCondition", "").ToString();
                            else if (QtyCond == "1")
                            {
                                if (QtyCondPriceType == "0")
                                    qtyCondString += I4Framework.Func.GetResource("CondOrderList.TV", "").ToString();
                                if (QtyCondPriceType == "1")
                                    qtyCondString += I4Framework.Func.GetResource("CondOrderList.IV", "").ToString();
                                if (QtyCondBiggerLess == "0")
                                    qtyCondString += " " + I4Framework.Func.GetResource("CondOrderList.Bigger", "").ToString();
                                else if (QtyCondBiggerLess == "1")
                                    qtyCondString += " " + I4Framework.Func.GetResource("CondOrderList.BiggerEqual", "").ToString();
                                else if (QtyCondBiggerLess == "2")
                                    qtyCondString += " " + I4Framework.Func.GetResource("CondOrderList.Less", "").ToString();
                                else if (QtyCondBiggerLess == "3")
                                    qtyCondString += " " + I4Framework.Func.GetResource("CondOrderList.LessEqual", "").ToString();
                                qtyCondString += " " + QtyCondValue;
                            }

                            string orderStrategyString = "";
                            // Price type, side and open/close are joined with "、". For example,
                            // codes "2", "1" and "0" give the Join label, "、", the Sell label,
                            // "、", the Open label. An unknown code adds nothing, and its separator
                            // is dropped too.
                            if (OrderPriceType == "0")
                                orderStrategyString += I4Framework.Func.GetResource("CondOrderList.Mid", "").ToString();
                            else if (OrderPriceType == "1")
                                orderStrategyString += I4Framework.Func.GetResource("CondOrderList.Hit", "").ToString();
                            else if (OrderPriceType == "2")
                                orderStrategyString += I4Framework.Func.GetResource("CondOrderList.Join", "").ToString();
                            else if (OrderPriceType == "3")
                                orderStrategyString += I4Framework.Func.GetResource("CondOrderList.Join2", "").ToString();

                            if (OrderSide == "0")
                                orderStrategyString += "、" + I4Framework.Func.GetResource("CondOrderList.Buy", "").ToString();
                            else if (OrderSide == "1")
                                orderStrategyString += "、" + I4Framework.Func.GetResource("CondOrderList.Sell", "").ToString();

                            if (OrderOpenClose == "0")
                                orderStrategyString += "、" + I4Framework.Func.GetResource("CondOrderList.Open", "").ToString();
                            else if (OrderOpenClose == "1")
                                orderStrategyString += "、" + I4Framework.Func.GetResource("CondOrderList.Close", "").ToString();
                            else if (OrderOpenClose == "2")
                                orderStrategyString += "、" + I4Framework.Func.GetResource("CondOrderList.Auto", "").ToString();
                            else if (OrderOpenClose == "3")
                                orderStrategyString += "、" + I4Framework.Func.GetResource("CondOrderList.Auto2", "").ToString();

                            // Buy gets a trailing ideographic space and Sell a leading one, which
                            // places the two labels apart in the column; any other side leaves the
                            // cell empty.
                            string BuySell = "";
                            if (OrderSide == "0")
                                BuySell = I4Framework.Func.GetResource("CondOrderList.Buy", "买").ToString() + "　";
                            if (OrderSide == "1")
                                BuySell = "　" + I4Framework.Func.GetResource("CondOrderList.Sell", "卖").ToString();
                            // Side "0" gives 3; every other value, including an empty one, gives
                            // 4.
                            int ColorSide = (OrderSide == "0" ? 3 : 4);

                            // chase
                            string chaseStrategyString = "";
                            // With chase on, for example ChaseSecond "5", type "1" and ChaseTimes
                            // "3", this gives "5", a space, the SecAutoChase label, "、", the Hit
                            // label, "、", the ChaseTime label and ":3". "0" shows the no-chase
                            // label; other values leave it empty.
                            if (AutoChase == "1")
                            {
                                chaseStrategyString += ChaseSecond;
                                chaseStrategyString += " " + I4Framework.Func.GetResource("CondOrderList.SecAutoChase", "").ToString();
                                chaseStrategyString += "、";

                                if (ChasePriceType == "0")
                                    chaseStrategyString += I4Framework.Func.GetResource("CondOrderList.Mid", "").ToString();
                                else if (ChasePriceType == "1")
                                    chaseStrategyString += I4Framework.Func.GetResource("CondOrderList.Hit", "").ToString();
                                else if (ChasePriceType == "2")
                                    chaseStrategyString += I4Framework.Func.GetResource("CondOrderList.Join", "").ToString();
                                else if (ChasePriceType == "3")
                                    chaseStrategyString += I4Framework.Func.GetResource("CondOrderList.Join2", "").ToString();

                                chaseStrategyString += "、" + I4Framework.Func.GetResource("CondOrderList.ChaseTime", "").ToString();
                                chaseStrategyString += ":" + ChaseTimes;
                            }
                            else if (AutoChase == "0")
                                chaseStrategyString += I4Framework.Func.GetResource("CondOrderList.NoChase", "").ToString();

                            int orderQty;
                            // An unparsable or empty quantity leaves orderQty at 0.
                            Int32.TryParse(OrderQty, out orderQty);
                            OrderData orderData = new OrderData()
                            {
                                Guid = section,
                                SendOrderTime = SendOrderTime,
                                AddTime = AddTime,
                                Symbol = Symbol,
                                BrokerAcc = broker + "-" + account,
                                Broker = broker,
                                Account = account,
                                AccountName = (trading_account != null ? trading_account.AccountName : account),
                                TimeCondString = timeCondString,
                                PriceCondString = priceCondString,
                                QtyCondString = qtyCondString,
                                OrderStrategyString = orderStrategyString,
                                ChaseStrategyString = chaseStrategyString,
                                OrderQty = orderQty,
                                BuySell = BuySell,
                                ColorSide = ColorSide,
                            };
                            orderDatas.Add(orderData);

                            // One thread per order fills its reports, so LoadOrders returns
                            // without waiting for them; the row is already in the list the thread
                            // updates.
                            new System.Threading.Thread(() =>
                            {
                                // 找出该条件单的所有委托回报
                                Dictionary<string, ExecutionReport> dict;
                                // Reports are grouped under the order's section key and its send
                                // time joined by "_", so an order with no SendOrderTime is looked
                                // up as its key followed by "_".
                                if (viewModel.dict_all_report.TryGetValue(orderData.Guid + "_" + orderData.SendOrderTime, out dict))
                                {
                                    // Iterates over a copy of the keys, so the loop does not walk
                                    // the live key collection.
                                    foreach (string key in dict.Keys.ToList())
                                    {
                                        ExecutionReport report = dict[key];
                                        orderData.dict_report[report.ReportID] = report;
                                    }
                                    // Recomputed only when reports were found; otherwise the row
                                    // keeps its initial status and quantity.
                                    orderData.GetStatus();
                                    orderData.GetCumQty();
                                }
                            }).Start();
                        }
                    }
                }


                // Sorted by the AddTime text, which is chronological for the format SaveOrder
                // writes; rows without AddTime sort first.
                orderDatas = orderDatas.OrderBy(x => x.AddTime).ToList();
                foreach (var data in orderDatas)
                {
                    // IDs are 1-based positions after sorting, so the oldest order shows as 1.
                    data.ID = orderDatas.IndexOf(data) + 1;
                    viewModel.orderDatas.Add(data);
                    // Indexed by section key so the view model can find a row by its Guid; entries
                    // for the same key are overwritten.
                    viewModel.dict_orderData[data.Guid] = data;
                }
                // Runs after all rows are in place; the background report threads may still be
                // running.
                viewModel.UpdateReport();

                //3. update width
                UpdateColumnWidth();
            }
            catch { }
        }

        /// <summary>
        /// Re-fits every column to its content. It is queued at ContextIdle so it runs after the
        /// refilled rows have been laid out.
        /// </summary>
        private void UpdateColumnWidth()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                try
                {
                    foreach (var column in dataGrid.Columns)
                    {
                        // Setting 0 and then Auto makes the grid measure again, so columns can
                        // shrink to new content as well as grow.
                        column.Width = new DataGridLength(0);
                        column.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                    }
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }));
        }

        private void SelectAllCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            foreach (OrderData data in viewModel.orderDatas)
            {
                // Copies the header box's state to every row, so rows added later start with their
                // own default.
                data.IsChecked = chk.IsChecked.Value;
            }
        }

        private void btn_start_Click(object sender, RoutedEventArgs e)
        {
            // Each row's button carries its OrderData in Tag.
            OrderData data = (sender as Button).Tag as OrderData;
            viewModel.SendOrder(data);
        }

        private void btn_stop_Click(object sender, RoutedEventArgs e)
        {
            OrderData data = (sender as Button).Tag as OrderData;
            viewModel.CancelOrder(data);
        }

        private void btn_edit_Click(object sender, RoutedEventArgs e)
        {
            OrderData data = (sender as Button).Tag as OrderData;
            // Editing always opens a new window for the row's Guid and replaces the reused add
            // window reference. Because the Guid is set, OpenSettingWindow will not overwrite this
            // window's symbol.
            addConditionOrderWindow = new AddConditionOrderWindow(this, data.Guid, "", "", "", 1);
            addConditionOrderWindow.Show();
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            OrderData data = (sender as Button).Tag as OrderData;
            // A single delete passes true, while the batch delete below passes false and reloads
            // once itself.
            viewModel.DeleteOrder(data, true);
        }

        private void btn_DeleteSelected_Click(object sender, RoutedEventArgs e)
        {
            bool deleted = false;
            // Works on a copy, so deleting rows does not disturb the loop; the list is reloaded
            // once, and only if something was deleted.
            foreach (OrderData data in viewModel.orderDatas.Cast<OrderData>().ToList())
            {
                if (data.IsChecked)
                {
                    deleted = true;
                    viewModel.DeleteOrder(data, false);
                }
            }
            if (deleted)
                LoadOrders();
        }

        private void btn_StartSelected_Click(object sender, RoutedEventArgs e)
        {
            foreach (OrderData data in viewModel.orderDatas.Cast<OrderData>().ToList())
            {
                // Only checked rows whose start button is enabled are sent.
                if (data.IsChecked && data.StartBtnEnable)
                    viewModel.SendOrder(data);
            }
        }

        private void btn_StopAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (OrderData data in viewModel.orderDatas.Cast<OrderData>().ToList())
            {
                // Despite its name this acts only on checked rows, and only on those whose cancel
                // button is enabled.
                if (data.IsChecked && data.CancelBtnEnable)
                    viewModel.CancelOrder(data);
            }
        }

        private void btn_ColumnSetting_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btn_SlicedSetting_Click(object sender, RoutedEventArgs e)
        {
            // The sliced-order settings window is not opened here; a topic is published through
            // the quote service.
            CondOrderListModule.QuoteService.TopicPublish("App_ShowSlicedSettingWindow", 0, "");
        }

        private void btn_FilterAccount_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
