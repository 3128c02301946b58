/*
 * Keeps the conditional orders shown in the list view and relays them to the order service.
 * SetService subscribes to the service events and requests a replay of past execution reports
 * tagged with this instance's GUID. Replayed and live reports are grouped by their Strategy
 * string, which has the form "guid_HHmmss", in dict_all_report. Live reports also update the
 * matching OrderData found through dict_orderData. SendOrder reads one order's settings from the
 * section-and-key file named by CondOrderListView.file and sends one request per slice, each
 * stamped with that Strategy tag so later reports can be matched back. DeleteOrder removes an
 * order from both collections, cancels its open child orders and clears its section in the file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using Prism.Mvvm;
using System.Windows;
using CondOrderList.Views;
using System.IO;
using TCoreAPI;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using System.Threading;
using System.Text.RegularExpressions;
using Puzzle.Predefine.Enum.Services.Order;
using Newtonsoft.Json.Linq;
using Prism.Commands;

namespace CondOrderList.ViewModels
{
    public class CondOrderListViewModel : BindableBase
    {
        //界面
        public CondOrderListView view;

        //界面使用的数据源
        public ObservableCollection<OrderData> orderDatas = new ObservableCollection<OrderData>();
        //使用Dictionary方便查找
        public Dictionary<string, OrderData> dict_orderData = new Dictionary<string, OrderData>();

        //Domain
        private readonly Puzzle.Predefine.Interfaces.Services.Order.IOrderService OrderService = CondOrderListModule.OrderService;
        private readonly Puzzle.Interfaces.Infrastructure.ICommonLogs commonLogs = CondOrderListModule.CommonLogs;

        //目前的回补单
        public ConcurrentDictionary<string, Dictionary<string, ExecutionReport>> dict_all_report = new ConcurrentDictionary<string, Dictionary<string, ExecutionReport>>();

        //这个ViewModel的GUID
        private string _viewModelGUID = System.Guid.NewGuid().ToString();

        //记录待删除的条件单
        private List<string> list_waiting_delete_guid = new List<string>();
        /// <summary>
        /// Statuses in which an order can be deleted. This collection is not read anywhere in this class.
        /// </summary>
        private int[] status_can_delete = new int[] { int.MinValue, 3, 5, 7, 8, 10 };

        //当界面尚未初始化时，记录OnExecutionReport事件中的报单记录
        private List<ExecutionReport> list_temp_report = new List<ExecutionReport>();

        public CondOrderListViewModel()
        {

        }

        /// <summary>
        /// This must run before reports can be tracked. The query passes empty filters and this
        /// instance's GUID as the transaction id, so OnQueryExecutionReport can tell its own
        /// replies from replies requested by others. Calling this twice attaches every handler
        /// twice.
        /// </summary>
        public void SetService()
        {
            OrderService.OnAccountUpdate += OrderService_OnAccountUpdate;
            OrderService.OnExecutionReport += OrderService_OnExecutionReport;
            OrderService.OnQueryExecutionReport += OrderService_OnQueryExecutionReport;
            OrderService.OnReportReset += OrderService_OnReportReset;
            OrderService.QueryExecutionReport(string.Empty, SymbolType.Unknown, string.Empty, string.Empty, this._viewModelGUID);
        }

        private void OrderService_OnReportReset()
        {
            // Only the strategy-grouped map is cleared. Each order's dict_report and the pending
            // list stay as they are.
            dict_all_report.Clear();
        }

        private void OrderService_OnQueryExecutionReport(ExecutionReport report, string txid, bool isLast)
        {
            // Replies to queries made by other instances carry a different txid and are ignored.
            if (this._viewModelGUID != txid)
                return;
            // Reports whose Strategy has no underscore are skipped. SendOrder always builds
            // Strategy as the order Guid, then "_", then the send time.
            if (!string.IsNullOrEmpty(report.Strategy) && report.Strategy.Contains("_"))
            {
                if (!dict_all_report.ContainsKey(report.Strategy))
                    dict_all_report[report.Strategy] = new Dictionary<string, ExecutionReport>();
                // The inner map is keyed by ReportID, so a later report with the same id replaces
                // the earlier one and only the latest is kept. Unlike live reports, replayed
                // reports are not attached to any OrderData here.
                dict_all_report[report.Strategy][report.ReportID] = report;
            }
        }

        private void OrderService_OnExecutionReport(ExecutionReport report, string reportId, bool isLast)
        {
            if (!string.IsNullOrEmpty(report.Strategy) && report.Strategy.Contains("_"))
            {
                if (!dict_all_report.ContainsKey(report.Strategy))
                    dict_all_report[report.Strategy] = new Dictionary<string, ExecutionReport>();
                dict_all_report[report.Strategy][report.ReportID] = report;

                // The key is the part before the first underscore. For example, Strategy
                // "abc_093015" gives the key "abc", which is looked up as the order Guid.
                string key = report.Strategy.Split('_')[0];
                // While no orders are loaded yet, the report is buffered so that UpdateReport can
                // replay it after loading.
                if (dict_orderData.Count == 0)
                {
                    list_temp_report.Add(report);
                }

                OrderData order_data;
                if (dict_orderData.TryGetValue(key, out order_data))
                {
                    // Only reports from the latest send are attached. If SendOrderTime is
                    // "093015", a report tagged "abc_090000" from an earlier send is ignored.
                    if (report.Strategy == order_data.Guid + "_" + order_data.SendOrderTime)
                    {
                        //添加回报到回报字典中
                        order_data.dict_report[report.ReportID] = report;

                        //獲取最新狀態
                        order_data.GetStatus();
                        // Both refreshes run after dict_report is updated, so they see the new
                        // report.
                        order_data.GetCumQty();
                    }
                }
            }
        }

        /// <summary>
        /// Replays the buffered reports with the same matching rule as live reports. The buffer is
        /// cleared afterwards whether or not each report matched, so unmatched reports are dropped.
        /// </summary>
        public void UpdateReport()
        {
            foreach (ExecutionReport report in list_temp_report)
            {
                string key = report.Strategy.Split('_')[0];
                OrderData order_data;
                if (dict_orderData.TryGetValue(key, out order_data))
                {
                    if (report.Strategy == order_data.Guid + "_" + order_data.SendOrderTime)
                    {
                        //添加回报到回报字典中
                        order_data.dict_report[report.ReportID] = report;

                        //獲取最新狀態
                        order_data.GetStatus();
                        order_data.GetCumQty();
                    }
                }
            }
            list_temp_report.Clear();
        }

        private void OrderService_OnAccountUpdate()
        {
            // An order's AccountName is refreshed when its BrokerAcc equals "brokerId-accountId".
            // For example, broker "B1" with account "123" matches "B1-123". Orders with no
            // matching account keep their previous name.
            List<TradingAccount> accs = OrderService.GetTradingAccount();
            foreach (OrderData order_data in orderDatas)
            {
                foreach (TradingAccount acc in accs)
                {
                    if (acc.BrokerId + "-" + acc.AccountId == order_data.BrokerAcc)
                    {
                        order_data.AccountName = acc.AccountName;
                        break;
                    }
                }
            }
        }

        public void UnSetService()
        {
            // These four lines undo the subscriptions made in SetService. No query is issued here.
            OrderService.OnAccountUpdate -= OrderService_OnAccountUpdate;
            OrderService.OnExecutionReport -= OrderService_OnExecutionReport;
            OrderService.OnQueryExecutionReport -= OrderService_OnQueryExecutionReport;
            OrderService.OnReportReset -= OrderService_OnReportReset;
        }

        //刪除選定條件單
        public void DeleteOrder(OrderData data, bool bNeedReload)
        {
            try
            {
                if (data == null)
                    return;
                if (this.orderDatas == null)
                    return;
                if (this.dict_orderData == null)
                    return;

                this.orderDatas.Remove(data);
                // The order is removed from both the displayed list and the Guid lookup, so no
                // further live reports are attached to it.
                this.dict_orderData.Remove(data.Guid);
                //撤销已发送并未成交的报单
                CancelOrder(data);
                // The order's Guid section is written with a null key and value after the cancel
                // requests are issued.
                Util.WriteString(data.Guid, null, null, CondOrderListView.file, "utf-8");
                if (bNeedReload)
                {
                    if (view != null)
                    {
                        // The reload is posted at ContextIdle, so it runs after pending UI work.
                        // Its own try/catch is needed because the outer catch cannot see
                        // exceptions thrown later on the dispatcher.
                        view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)(() =>
                        {
                            try
                            {
                                view.LoadOrders();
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

        //刪除條件單前需先确保内部没有未完成的委托
        public void CancelOrder(OrderData data)
        {
            // Collects the ReportIDs of reports that still have LeavesQty above zero and sends one
            // cancel per id with a flow-control option string. For example, if report A has 2 left
            // and report B has 0, only A is cancelled. An exception logs the error and skips the
            // cancels not yet sent.
            try
            {
                List<string> list_other_strategy = new List<string>();
                foreach (ExecutionReport report in data.dict_report.Values)
                {
                    if (report != null)
                    {
                        if (report.LeavesQty > 0)
                        {
                            // Each id is cancelled only once, even if it appears in several
                            // reports.
                            if (!list_other_strategy.Contains(report.ReportID))
                                list_other_strategy.Add(report.ReportID);
                        }
                    }
                }

                foreach (string report_id in list_other_strategy)
                {
                    OrderService.CancelOrder(report_id, "FlowControl;FitOrderFreq=1");
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Returns without doing anything when data is null, its Guid is empty or the settings file
        /// does not exist. Every setting is read as a string, and an absent key gives "".
        /// </summary>
        public void SendOrder(OrderData data)
        {
            if (data == null)
                return;

            if (string.IsNullOrEmpty(data.Guid))
                return;

            if (File.Exists(CondOrderListView.file))
            {
                string section = data.Guid;
                string path = CondOrderListView.file;

                string symbol = Util.ReadString(section, "Symbol", "", path);
                string broker = Util.ReadString(section, "Broker", "", path);
                string account = Util.ReadString(section, "Account", "", path);

                string timeCondition = Util.ReadString(section, "TimeCond", "", path);
                string afterTime = Util.ReadString(section, "AfterTime", "", path);

                string priceCondType = Util.ReadString(section, "PriceCondPriceType", "", path);
                string priceCondBiggerLess = Util.ReadString(section, "PriceCondBiggerLess", "", path);
                string priceCondValue = Util.ReadString(section, "PriceCondValue", "", path);
                string enablePriceCond = Util.ReadString(section, "EnablePriceCond", "", path);

                string qtyCondition = Util.ReadString(section, "QtyCond", "", path);
                string qtyCondType = Util.ReadString(section, "QtyCondPriceType", "", path);
                string qtyCondBiggerLess = Util.ReadString(section, "QtyCondBiggerLess", "", path);
                string qtyCondValue = Util.ReadString(section, "QtyCondValue", "", path);

                string priceType = Util.ReadString(section, "OrderPriceType", "", path);
                string tick = Util.ReadString(section, "OrderTick", "", path);
                string side = Util.ReadString(section, "OrderSide", "", path);
                string openClose = Util.ReadString(section, "OrderOpenClose", "", path);

                string qty = Util.ReadString(section, "OrderQty", "", path);
                string timeInForce = Util.ReadString(section, "TimeInForce", "", path);

                string autoChase = Util.ReadString(section, "AutoChase", "", path);
                string chaseSecond = Util.ReadString(section, "ChaseSecond", "", path);
                string chasePriceType = Util.ReadString(section, "ChasePriceType", "", path);
                string chaseTick = Util.ReadString(section, "ChaseTick", "", path);
                string chaseTimes = Util.ReadString(section, "ChaseTimes", "", path);
                string tolerateTick = Util.ReadString(section, "TolerateTick", "", path);
                string enableTolerateTick = Util.ReadString(section, "EnableTolerateTick", "", path);

                string autoSliced = Util.ReadString(section, "AutoSliced", "", path);
                string sliceQty = Util.ReadString(section, "SlicedOrderQty", "", path);
                string waitTime = Util.ReadString(section, "SlicedWaitTime", "", path);

                // Quantities that cannot be parsed become 0.
                int iTotalOrderQty = 0;
                int.TryParse(qty, out iTotalOrderQty);
                int slicedQty = 0;
                int.TryParse(sliceQty, out slicedQty);
                List<int> list_qty = new List<int>();//拆单後的拆单列表
                // Slicing example: OrderQty 10 with SlicedOrderQty 3 gives 3, 3, 3, 1. A total of
                // 0 with slicing on gives an empty list and nothing is sent. Without slicing, or
                // with a slice size of 0 or less, the whole quantity goes as a single entry, even
                // when it is 0.
                if (autoSliced == "1" && slicedQty > 0)
                {
                    while (iTotalOrderQty > slicedQty)
                    {
                        list_qty.Add(slicedQty);
                        iTotalOrderQty -= slicedQty;
                    }
                    if (iTotalOrderQty > 0)
                        list_qty.Add(iTotalOrderQty);
                }
                else
                {
                    list_qty.Add(iTotalOrderQty);
                }

                string group_id = "";
                // A group id is made only when there is more than one slice. It is a base64 form
                // of a new GUID with '/', '+' and '=' removed.
                if (list_qty.Count > 1)
                    group_id = Regex.Replace(Convert.ToBase64String(Guid.NewGuid().ToByteArray()), "[/+=]", "");

                //写入每次发送条件单的时间
                //每次发送委托都重新写入SendOrderTime的内容，来区分不同次数的发送委托
                string time_now = DateTime.Now.ToString("HHmmss");
                // Every slice of one send shares time_now. All slices therefore carry the same
                // Strategy tag, and their reports count toward the same order. Two sends within
                // the same second produce the same tag.
                foreach (int qty_temp in list_qty)
                {
                    //查询账户是否存在
                    List<TradingAccount> accs = OrderService.GetTradingAccount();
                    bool blnAccountExisted = false;
                    foreach (TradingAccount acc in accs)
                    {
                        if (acc.BrokerId + "-" + acc.AccountId == broker + "-" + account)
                        {
                            blnAccountExisted = true;
                            break;
                        }
                    }
                    // The account is checked again before each slice. If it has disappeared, the
                    // method returns, and slices already sent stay sent.
                    if (blnAccountExisted == false)
                    {
                        return;
                    }

                    Puzzle.Predefine.Domains.Services.Order.OrderData reqOrd = new Puzzle.Predefine.Domains.Services.Order.OrderData();
                    reqOrd.UserKey3 = "CondOrderListView";

                    reqOrd.Symbol = symbol;
                    // The symbol prefix chooses the symbol type. Other prefixes leave SymbolType
                    // at its default.
                    if (reqOrd.Symbol.StartsWith("TC.S"))
                        reqOrd.SymbolType = SymbolType.Stock;
                    else if (reqOrd.Symbol.StartsWith("TC.F"))
                        reqOrd.SymbolType = SymbolType.Future;
                    else if (reqOrd.Symbol.StartsWith("TC.O"))
                        reqOrd.SymbolType = SymbolType.Option;

                    reqOrd.BrokerId = broker;
                    reqOrd.AccountId = account;

                    reqOrd.OrderQty = qty_temp;

                    // A side other than "0" or "1" leaves BSType at its default, so none of the
                    // side-dependent branches below add an offset.
                    if (side == "0")
                    {
                        reqOrd.BSType = BSType.Buy;
                    }
                    else if (side == "1")
                    {
                        reqOrd.BSType = BSType.Sell;
                    }

                    // Price base: "0" is MID; "1" takes the opposite side's quote, so a buy uses
                    // ASK; "2" takes the same side's quote; and "3" takes the second level on the
                    // same side.
                    if (priceType == "0")
                    {
                        reqOrd.DisplayPrice = "MID";
                    }
                    else if (priceType == "1")
                    {
                        if (reqOrd.BSType == BSType.Buy)
                        {
                            reqOrd.DisplayPrice = "ASK";
                        }
                        else
                        {
                            reqOrd.DisplayPrice = "BID";
                        }
                    }
                    else if (priceType == "2")
                    {
                        if (reqOrd.BSType == BSType.Buy)
                        {
                            reqOrd.DisplayPrice = "BID";
                        }
                        else
                        {
                            reqOrd.DisplayPrice = "ASK";
                        }
                    }
                    else if (priceType == "3")
                    {
                        if (reqOrd.BSType == BSType.Buy)
                        {
                            reqOrd.DisplayPrice = "BID2";
                        }
                        else
                        {
                            reqOrd.DisplayPrice = "ASK2";
                        }
                    }

                    int tick_value = 0;
                    int.TryParse(tick, out tick_value);

                    // A tick of zero or more raises a buy price and lowers a sell price, and a
                    // negative tick does the reverse. For example, a buy with base "1" and tick 2
                    // gives "ASK+2T", and a sell with base "1" and tick -1 gives "BID+1T".
                    if (tick_value >= 0)
                    {
                        if (reqOrd.BSType == BSType.Buy)
                        {
                            reqOrd.DisplayPrice = reqOrd.DisplayPrice + "+" + Math.Abs(tick_value) + "T";
                        }
                        else if (reqOrd.BSType == BSType.Sell)
                        {
                            reqOrd.DisplayPrice = reqOrd.DisplayPrice + "-" + Math.Abs(tick_value) + "T";
                        }
                    }
                    else
                    {
                        if (reqOrd.BSType == BSType.Buy)
                        {
                            reqOrd.DisplayPrice = reqOrd.DisplayPrice + "-" + Math.Abs(tick_value) + "T";
                        }
                        else if (reqOrd.BSType == BSType.Sell)
                        {
                            reqOrd.DisplayPrice = reqOrd.DisplayPrice + "+" + Math.Abs(tick_value) + "T";
                        }
                    }


                    // With the price condition on, the order goes as a synthetic order carrying
                    // touch fields; otherwise it goes as a plain limit order.
                    if (enablePriceCond == "1")
                    {
                        reqOrd.OrderType = OrderType.SyntheticOrder;
                        reqOrd.Synthetic = 1;
                    }
                    else
                    {
                        reqOrd.OrderType = OrderType.LmtOrder;
                        reqOrd.Synthetic = 0;
                    }

                    // Values outside "1"–"3" leave TimeInForce at its default. The same holds for
                    // OpenClose outside "0"–"3".
                    if (timeInForce == "1")
                    {
                        reqOrd.TimeInForce = TimeInForce.Day;
                    }
                    else if (timeInForce == "2")
                    {
                        reqOrd.TimeInForce = TimeInForce.GTC;
                    }
                    else if (timeInForce == "3")
                    {
                        reqOrd.TimeInForce = TimeInForce.GTD;
                    }

                    if (openClose == "0")
                    {
                        reqOrd.OpenClose = OpenCloseType.Open;
                    }
                    else if (openClose == "1")
                    {
                        reqOrd.OpenClose = OpenCloseType.Close;
                    }
                    else if (openClose == "2")
                    {
                        reqOrd.OpenClose = OpenCloseType.CloseToday;
                    }
                    else if (openClose == "3")
                    {
                        reqOrd.OpenClose = OpenCloseType.CloseYesterday;
                    }

                    // This is the tag that the report handlers split on '_' and compare with Guid
                    // plus SendOrderTime.
                    reqOrd.Strategy = section + "_" + time_now;

                    if (enablePriceCond == "1")
                    {
                        // The touch field code depends on both the condition price type and the
                        // side. Types other than "0" and "1" leave it unset.
                        if (priceCondType == "0")
                        {
                            if (reqOrd.BSType == BSType.Buy)
                            {
                                reqOrd.TouchField = 9;
                            }
                            else
                            {
                                reqOrd.TouchField = 8;
                            }
                        }
                        else if (priceCondType == "1")
                        {
                            if (reqOrd.BSType == BSType.Buy)
                            {
                                reqOrd.TouchField = 6;
                            }
                            else
                            {
                                reqOrd.TouchField = 5;
                            }
                        }

                        if (priceCondType == "0")
                        {
                            decimal priceCondValueDecimal = 0;
                            decimal.TryParse(priceCondValue, out priceCondValueDecimal);
                            // For type "0", the stored value is divided by the symbol's point
                            // value before it is sent. For example, 100 with a point value of 50
                            // gives "2". Other types send the stored text unchanged.
                            reqOrd.TouchPrice = (priceCondValueDecimal / Common.GetPointValue(symbol)).ToString();
                        }
                        else
                        {
                            reqOrd.TouchPrice = priceCondValue;
                        }

                        // The comparison choices "0"–"3" map to touch condition codes. Any other
                        // value leaves TouchCondition unset.
                        if (priceCondBiggerLess == "0")
                        {
                            reqOrd.TouchCondition = 1;
                        }
                        else if (priceCondBiggerLess == "1")
                        {
                            reqOrd.TouchCondition = 2;
                        }
                        else if (priceCondBiggerLess == "2")
                        {
                            reqOrd.TouchCondition = 5;
                        }
                        else if (priceCondBiggerLess == "3")
                        {
                            reqOrd.TouchCondition = 4;
                        }
                    }

                    if (autoChase == "1")
                    {
                        reqOrd.AutoAdditional = true;
                        string _pricetype = "";

                        if (chasePriceType == "0")
                        {
                            _pricetype = "MID";
                        }
                        else if (chasePriceType == "1")
                        {
                            _pricetype = "HIT";
                        }
                        else if (chasePriceType == "2")
                        {
                            _pricetype = "JOIN";
                        }
                        else if (chasePriceType == "3")
                        {
                            _pricetype = "JOIN2";
                        }


                        // ChasePrice has the form "tick|times|seconds|L|type|toleranceT". The
                        // tolerance is used only with HIT and with tolerance enabled; otherwise it
                        // is "0T". For example, tick 1, 3 times, 5 seconds, HIT and tolerance 2
                        // give "1|3|5|L|HIT|2T".
                        if (chasePriceType == "1" && enableTolerateTick == "1")
                        {
                            reqOrd.ChasePrice = chaseTick + "|" + chaseTimes + "|" + chaseSecond + "|L|" + _pricetype + "|" + tolerateTick + "T";
                        }
                        else
                        {
                            reqOrd.ChasePrice = chaseTick + "|" + chaseTimes + "|" + chaseSecond + "|L|" + _pricetype + "|0T";
                        }
                    }

                    if (!string.IsNullOrEmpty(group_id))
                    {
                        // Group fields are set only for sliced sends, and all slices share one
                        // GroupID.
                        reqOrd.GroupID = group_id;
                        reqOrd.GroupType = 5;
                    }

                    // The new time is stored and the report map cleared before sending, so reports
                    // from this send match the new tag and reports from earlier sends no longer
                    // count. The time is also saved to the file, so it is still there when the
                    // order is reloaded.
                    data.SendOrderTime = time_now;
                    data.dict_report.Clear();
                    Util.WriteString(data.Guid, "SendOrderTime", data.SendOrderTime, CondOrderListView.file, "utf-8");

                    OrderService.SendOrder(reqOrd);


                    string OrderInfo = "[SendOrder] Symbol=" + reqOrd.Symbol + " BrokerId=" + reqOrd.BrokerId + " AccountId=" + reqOrd.AccountId + " OrderQty=" + reqOrd.OrderQty + " BSType=" + reqOrd.BSType + " OrderType=" + reqOrd.OrderType +
                                      " TimeInForce=" + reqOrd.TimeInForce + " OpenClose=" + reqOrd.OpenClose + " DisplayPrice=" + reqOrd.DisplayPrice + " SlicedType=" + reqOrd.SlicedType +
                                      " DiscloseQty=" + reqOrd.DiscloseQty + " Strategy=" + reqOrd.Strategy +
                                      " TouchField=" + reqOrd.TouchField + " TouchPrice=" + reqOrd.TouchPrice + " TouchCondition=" + reqOrd.TouchCondition +
                                      " AutoAdditional=" + reqOrd.AutoAdditional + " ChasePrice=" + reqOrd.ChasePrice + " GroupID=" + reqOrd.GroupID + " GroupType=" + reqOrd.GroupType;
                    foreach (var item in reqOrd.dict_ExtraStr.Keys)
                    {
                        OrderInfo = OrderInfo + " " + item + "=" + reqOrd.dict_ExtraStr[item];
                    }
                    // The request is logged at debug level after it has been handed to the
                    // service, including any extra string fields.
                    commonLogs.Debug(this, OrderInfo);
                }
            }
        }
    }
}
