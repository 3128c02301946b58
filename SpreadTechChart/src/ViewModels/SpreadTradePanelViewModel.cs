/*
 * Runs a spread trading panel that keeps the working spread orders for each symbol from
 * order-service reports, shows the remaining buy and sell quantities, and sends or cancels spread
 * orders from commands. The constructor subscribes to the service's report and query-report
 * events, and Dispose detaches them. Initialize runs in the background. It reads the selected
 * spread from the parent chart view, resets the inputs, picks a tick size and requests existing
 * reports. Both event handlers feed HandleSpreadReport, which updates the per-symbol map that the
 * count properties, enable properties and withdraw commands read. The Buy and Sell commands check
 * the price and accounts, may ask for confirmation, and then split each order and send it through
 * PlaceOrder.
 */
using I4Framework;
using NPOI.HSSF.Record;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains.Services.Order;
using Prism.Mvvm;
using SpreadTechChart.Models;
using SpreadTechChart.Utilities;
using SpreadTechChart.Views;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;
using System.Runtime.CompilerServices;

namespace SpreadTechChart.ViewModels
{
    class SpreadTradePanelViewModel : BindableBase, IDisposable
    {
        #region Properties
        /// <summary>
        /// Initialize skips all setup while this is null. Order reads its broker and account fields
        /// and combo boxes directly, so a null view ends in Order's logged-exception path.
        /// </summary>
        public SpreadTradePanelView View;

        public ICommand BuyCommand { get; set; }
        public ICommand SellCommand { get; set; }
        public ICommand WithdrawBuyCommand { get; set; }
        public ICommand WithdrawSellCommand { get; set; }
        /// <summary>
        /// Maps each spread symbol to its working reports, keyed by ReportID. Only
        /// HandleSpreadReport writes to it; the counts and the withdraw commands read the entry for
        /// SelectedSymbol.
        /// </summary>
        private readonly ConcurrentDictionary<string, Dictionary<string, SpreadReport>> _symbolToReport = new ConcurrentDictionary<string, Dictionary<string, SpreadReport>>();

        private OrderSpreadModel _selectedOrderSpread;
        private SpreadInfoModel _selectedSpreadInfo;

        /// <summary>
        /// Empty when no spread is selected. An empty key normally matches no map entry, so the
        /// counts read zero and the withdraw commands cancel nothing.
        /// </summary>
        private string SelectedSymbol => _selectedOrderSpread?.SpreadSymbol ?? "";

        #region Buy / Sell
        /// <summary>
        /// Sums LeavesQty over the selected symbol's BUY reports, recomputed on each read. For
        /// example, buy reports with 3 and 2 remaining give 5, and an unknown symbol gives 0.
        /// </summary>
        public int BuyCount
        {
            get
            {
                if (_symbolToReport.ContainsKey(SelectedSymbol))
                {
                    var reportList = _symbolToReport[SelectedSymbol].Where(i => i.Value.BSType == BSType.BUY);
                    if (reportList.Count() > 0)
                    {
                        return reportList.Sum(i => i.Value.LeavesQty);
                    }
                }
                return 0;
            }
            // The setter discards its value, so views learn of changes only through
            // RaiseBuySellChanged.
            set { }
        }

        /// <summary>
        /// Same as BuyCount, but over SELL reports.
        /// </summary>
        public int SellCount
        {
            get
            {
                if (_symbolToReport.ContainsKey(SelectedSymbol))
                {
                    var reportList = _symbolToReport[SelectedSymbol].Where(i => i.Value.BSType == BSType.SELL);
                    if (reportList.Count() > 0)
                    {
                        return reportList.Sum(i => i.Value.LeavesQty);
                    }
                }
                return 0;
            }
            set { }
        }

        /// <summary>
        /// True exactly when BuyCount is non-zero, recomputed on every read.
        /// </summary>
        public bool WidthdrawButtonEnable
        {
            get
            {
                return BuyCount == 0 ? false : true;
            }
            set { }
        }

        /// <summary>
        /// True exactly when SellCount is non-zero.
        /// </summary>
        public bool WidthdrawalButtonEnable
        {
            get
            {
                return SellCount == 0 ? false : true;
            }
            set { }
        }

        #endregion

        /// <summary>
        /// When true, Order splits each repetition into chunks of MaxEntrustNumber. When false, the
        /// split count is 0 and each repetition goes out as one order.
        /// </summary>
        private bool _isSplitOrder = false;
        public bool IsSplitOrder
        {
            set { SetProperty(ref _isSplitOrder, value); }
            get { return _isSplitOrder; }
        }

        /// <summary>
        /// Set false when Initialize's background work starts and true when it ends, even if no
        /// view or selection was found.
        /// </summary>
        private bool _isInitialized = false;
        public bool IsInitialized
        {
            set { SetProperty(ref _isInitialized, value);}
            get { return _isInitialized; }
        }

        /// <summary>
        /// Null means no price was entered; Order then shows a hint dialog and sends nothing.
        /// </summary>
        private double? _spreadPrice;
        public double? SpreadPrice
        {
            set { SetProperty(ref _spreadPrice, value); }
            get { return _spreadPrice; }
        }

        /// <summary>
        /// Number of repetitions Order sends. When it is above 1, all repetitions share one
        /// generated group ID with group type 5.
        /// </summary>
        private int _orderCount;
        public int OrderCount
        {
            set { SetProperty(ref _orderCount, value); }
            get { return _orderCount; }
        }

        /// <summary>
        /// Quantity given to each repetition before any splitting.
        /// </summary>
        private int _orderMultiplier;
        public int OrderMultiplier
        {
            set { SetProperty(ref _orderMultiplier, value); }
            get { return _orderMultiplier; }
        }

        private int _chaseTimes;
        public int ChaseTimes
        {
            set { SetProperty(ref _chaseTimes, value); }
            get { return _chaseTimes; }
        }

        /// <summary>
        /// Chunk size used when IsSplitOrder is set; null is treated as 0, which means no split.
        /// </summary>
        private int? _maxEntrustNumber;
        public int? MaxEntrustNumber
        {
            set { SetProperty(ref _maxEntrustNumber, value); }
            get { return _maxEntrustNumber; }
        }

        /// <summary>
        /// Null is sent as 0.
        /// </summary>
        private int? _takeProfitSpread;
        public int? TakeProfitSpread
        {
            set { SetProperty(ref _takeProfitSpread, value); }
            get { return _takeProfitSpread; }
        }

        /// <summary>
        /// Null is sent as 0.
        /// </summary>
        private int? _stopLossSpread;
        public int? StopLossSpread
        {
            set { SetProperty(ref _stopLossSpread, value); }
            get { return _stopLossSpread; }
        }

        /// <summary>
        /// Sent as the order's Consecutive value; null is sent as 0, and Initialize resets it to 1.
        /// </summary>
        private int? _loopTimes;
        public int? LoopTimes
        {
            set { SetProperty(ref _loopTimes, value); }
            get { return _loopTimes; }
        }
        /// <summary>
        /// Initialize sets this from the selected spread, or to 0.001 when the spread has no usable
        /// tick size.
        /// </summary>
        private double _tickSize;
        public double TickSize
        {
            set { SetProperty(ref _tickSize, value); }
            get { return _tickSize; }
        }
        /// <summary>
        /// Passed only to the confirmation view.
        /// </summary>
        private int _positionActionSelectedIndex;
        public int PositionActionSelectedIndex
        {
            set { SetProperty(ref _positionActionSelectedIndex, value); }
            get { return _positionActionSelectedIndex; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The event subscriptions made here stay in place until Dispose removes them.
        /// </summary>
        public SpreadTradePanelViewModel()
        {
            BuyCommand = new RelayCommand(OnBuy);
            SellCommand = new RelayCommand(OnSell);
            WithdrawBuyCommand = new RelayCommand(OnWithdrawBuy);
            WithdrawSellCommand = new RelayCommand(OnWithdrawSell);

            SpreadTechChartModule.OrderService.OnSpreadReport += OrderService_OnSpreadReport;
            SpreadTechChartModule.OrderService.OnQuerySpreadReport += OrderService_OnQuerySpreadReport;
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Runs on a thread-pool task, so it returns before setup finishes; IsInitialized marks
        /// when the work is complete.
        /// </summary>
        public void Initialize()
        {
            Task.Run(() =>
            {
                IsInitialized = false;
                var view = View?.ParentView as SpreadTechChartView;
                if (view != null)
                {
                    SpreadTechChartGraphViewModel graphViewModel = view.SpreadTechChartGraphViewModel;
                    SpreadInfoViewModel spreadInfoViewModel = view.SpreadInfoViewModel;

                    // A lifted comparison: if either side is null the result is false, so a
                    // missing graph view model or list skips this block. Otherwise the selected
                    // index must be below the list count.
                    if (graphViewModel?.OrderSpreadModels?.Count > graphViewModel?.SpreadInfoSelectedIndex)
                    {
                        // SpinUntil polls until the tick size arrives or 3000 ms pass; on timeout
                        // the fallback below applies.
                        _selectedOrderSpread = graphViewModel.OrderSpreadModels[graphViewModel.SpreadInfoSelectedIndex];

                        // 切換 item 時，等待取得最新的 tick size
                        SpinWait.SpinUntil(() => 
                            {
                                return _selectedOrderSpread.TickSize != null;
                            }, 3000);

                        // Dispatcher.Invoke resets the inputs on the UI thread and blocks this
                        // task until the reset is done.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            SpreadPrice = null;
                            OrderCount = 1;
                            OrderMultiplier = 1;
                            ChaseTimes = 5;
                            MaxEntrustNumber = null;
                            TakeProfitSpread = null;
                            StopLossSpread = null;
                            LoopTimes = 1;
                        });

                        // A null value or a magnitude of at most 1e-7 counts as missing. For
                        // example, a reported 0.0 becomes 0.001, while 0.25 is kept.
                        if (_selectedOrderSpread.TickSize == null || Math.Abs(_selectedOrderSpread.TickSize.Value) <= 0.0000001)
                        {
                            // 預設是 0.001
                            TickSize = 0.001;
                        }
                        else
                        {
                            TickSize = _selectedOrderSpread.TickSize.Value;
                        }

                        // Requests the selected symbol's reports, passing an empty string as the
                        // second argument. The counts are raised right after, from whatever the
                        // map holds at that moment.
                        SpreadTechChartModule.OrderService.QuerySpreadReport(SelectedSymbol, string.Empty);

                        RaiseBuySellChanged();
                    }

                    // Uses the graph view model's index. If the graph view model is null the
                    // comparison is false, and the previous info selection is kept.
                    if (spreadInfoViewModel?.SpreadInfoItemsSource?.Count > graphViewModel?.SpreadInfoSelectedIndex)
                    {
                        _selectedSpreadInfo = spreadInfoViewModel.SpreadInfoItemsSource[graphViewModel.SpreadInfoSelectedIndex];
                    }
                }

                IsInitialized = true;
            });
        }

        /// <summary>
        /// Live reports and query results go through the same map update, and then all four count
        /// properties are re-announced.
        /// </summary>
        private void OrderService_OnSpreadReport(SpreadReport report, string txId, bool isLast)
        {
            HandleSpreadReport(report);
            RaiseBuySellChanged();
        }

        private void OrderService_OnQuerySpreadReport(SpreadReport report, string txId, bool isLast)
        {
            HandleSpreadReport(report);
            RaiseBuySellChanged();
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Updates one report in its symbol's map. For example, a report with LeavesQty 0 removes
        /// its ReportID, while a NEW report with 4 remaining inserts or replaces it. A report with
        /// 3 remaining but an exec type outside IsReportValid's list neither removes nor replaces
        /// the stored entry.
        /// </summary>
        private void HandleSpreadReport(SpreadReport spreadReport)
        {
            // Creates the inner dictionary on the first report for a symbol, so the indexer writes
            // below always find it.
            if (!_symbolToReport.ContainsKey(spreadReport.Symbol))
            {
                _symbolToReport[spreadReport.Symbol] = new Dictionary<string, SpreadReport>();
            }

            if (spreadReport.LeavesQty == 0)
            {
                _symbolToReport[spreadReport.Symbol].Remove(spreadReport.ReportID);
            }

            if (IsReportValid(spreadReport))
            {
                _symbolToReport[spreadReport.Symbol][spreadReport.ReportID] = spreadReport;
            }
        }

        /// <summary>
        /// A report counts as working only when quantity remains and its exec type is one of the
        /// eight listed; anything else, including any quantity of 0 or less, is rejected.
        /// </summary>
        public bool IsReportValid(SpreadReport report)
        {
            return report.LeavesQty > 0 && 
                (report.ExecType == ExecType.NEW || report.ExecType == ExecType.PARTIAL_FILL
                || report.ExecType == ExecType.REPLACED_NEW || report.ExecType == ExecType.SENT
                || report.ExecType == ExecType.STATUS || report.ExecType == ExecType.STOPPED
                || report.ExecType == ExecType.PENDING_NEW || report.ExecType == ExecType.SUSPENDED);
        }

        /// <summary>
        /// Calls CancelSpreadOrder with each SELL ReportID of the selected symbol. The map is not
        /// changed here; entries leave only when later reports arrive with no remaining quantity.
        /// </summary>
        private void OnWithdrawSell()
        {
            try
            {
                WriteLog();
                if (_symbolToReport.ContainsKey(SelectedSymbol))
                {
                    foreach (var reportKey in _symbolToReport[SelectedSymbol].Where(i => i.Value.BSType == BSType.SELL).Select(i=>i.Key))
                    {
                        SpreadTechChartModule.OrderService.CancelSpreadOrder(reportKey);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Buy-side counterpart of OnWithdrawSell. An exception from any cancel stops the loop and
        /// is logged.
        /// </summary>
        private void OnWithdrawBuy()
        {
            try
            {
                WriteLog();
                if (_symbolToReport.ContainsKey(SelectedSymbol))
                {
                    foreach (var reportKey in _symbolToReport[SelectedSymbol].Where(i => i.Value.BSType == BSType.BUY).Select(i => i.Key))
                    {
                        SpreadTechChartModule.OrderService.CancelSpreadOrder(reportKey);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
           
        }

        /// <summary>
        /// Logs the caller's name, then runs the full order flow for the sell side.
        /// </summary>
        private void OnSell()
        {
            WriteLog();
            Order(BSType.SELL);
        }

        private void OnBuy()
        {
            WriteLog();
            Order(BSType.BUY);
        }

        /// <summary>
        /// Checks the symbol and spread GUID, then splits the quantity. For example, qty 10 with a
        /// split of 3 sends 3, 3, 3 and then the remainder 1. Qty 9 sends three orders of 3 with no
        /// remainder order.
        /// </summary>
        private void Order(string symbol, string spreadGuid, double price, int qty, BSType bsType, int chaseTimes, int takeProfit, int stopLoss, int loopTimes, int splitOrderCount, string groupID, int groupType, List<string> list_broker, List<string> list_account, List<string> list_positioneffect)
        {
            try
            {

                WriteLog($"Symbol:{symbol}, ChaseTimes:{chaseTimes}, BSType:{bsType}, Price:{price}, Qty:{qty}, " +
                        $"TakeProfit:{takeProfit}, StopLoss:{stopLoss}, Consecutive:{loopTimes}, SplitOrderCount:{splitOrderCount}");
                if (string.IsNullOrEmpty(symbol))
                {
                    WriteLog("Symbol is null");
                    return;
                }

                if (string.IsNullOrEmpty(spreadGuid))
                {
                    WriteLog("SpreadGuid is null");
                    return;
                }

                // No split when splitting is off or the quantity fits in one chunk; qty 3 with a
                // split of 3 goes out as a single order.
                if (splitOrderCount <= 0 || qty <= splitOrderCount)
                {
                    PlaceOrder(symbol, spreadGuid, price, qty, bsType, chaseTimes, takeProfit, stopLoss, loopTimes, groupID, groupType, list_broker, list_account, list_positioneffect);
                }
                else
                {
                    while (qty >= splitOrderCount)
                    {
                        PlaceOrder(symbol, spreadGuid, price, splitOrderCount, bsType, chaseTimes, takeProfit, stopLoss, loopTimes, groupID, groupType, list_broker, list_account, list_positioneffect);
                        qty -= splitOrderCount;
                    }

                    if (qty > 0)
                    {
                        PlaceOrder(symbol, spreadGuid, price, qty, bsType, chaseTimes, takeProfit, stopLoss, loopTimes, groupID, groupType, list_broker, list_account, list_positioneffect);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Builds one SpreadOrderData and sends it. Legs A to E take the list entries by position.
        /// </summary>
        private void PlaceOrder(
            string symbol,
            string spreadGuid,
            double price,
            int qty,
            BSType bsType,
            int chaseTimes,
            int takeProfit,
            int stopLoss,
            int loopTimes,
            string groupID,
            int groupType,
            List<string> list_broker,
            List<string> list_account,
            List<string> list_positioneffect)
        {
            // The price is sent as text via double.ToString, and the extension command string is
            // passed as written.
            var order = new SpreadOrderData()
            {
                SpreadGuid = spreadGuid,
                Symbol = symbol,
                ChaseTimes = chaseTimes,
                BSType = bsType,
                Price = price.ToString(),
                OrderQty = qty,
                TakeProfit = takeProfit,
                StopLoss = stopLoss,
                Consecutive = loopTimes,
                ExtCommands = "FitOrderFreq=1",
                GroupID= groupID,
                GroupType=groupType
        };

            // Entries beyond the fifth are ignored. Empty strings are still assigned, which keeps
            // each leg matched to its list position.
            if (list_broker.Count > 0) { order.BrokerA = list_broker[0]; }
            if (list_broker.Count > 1) { order.BrokerB = list_broker[1]; }
            if (list_broker.Count > 2) { order.BrokerC = list_broker[2]; }
            if (list_broker.Count > 3) { order.BrokerD = list_broker[3]; }
            if (list_broker.Count > 4) { order.BrokerE = list_broker[4]; }

            if (list_account.Count > 0) { order.AccountA = list_account[0]; }
            if (list_account.Count > 1) { order.AccountB = list_account[1]; }
            if (list_account.Count > 2) { order.AccountC = list_account[2]; }
            if (list_account.Count > 3) { order.AccountD = list_account[3]; }
            if (list_account.Count > 4) { order.AccountE = list_account[4]; }

            // Position effects go in as extra strings keyed by leg letter, in the same positional
            // order.
            if (list_positioneffect.Count > 0) { order.SetExtraStr("PositionEffectA", list_positioneffect[0]); }
            if (list_positioneffect.Count > 1) { order.SetExtraStr("PositionEffectB", list_positioneffect[1]); }
            if (list_positioneffect.Count > 2) { order.SetExtraStr("PositionEffectC", list_positioneffect[2]); }
            if (list_positioneffect.Count > 3) { order.SetExtraStr("PositionEffectD", list_positioneffect[3]); }
            if (list_positioneffect.Count > 4) { order.SetExtraStr("PositionEffectE", list_positioneffect[4]); }

            
           
            SpreadTechChartModule.OrderService.SendSpreadOrder(order);
        }

        /// <summary>
        /// Full order flow: check the price, build the account list, confirm unless the user opted
        /// out, verify that each account is logged in, gather per-leg settings, then send
        /// OrderCount repetitions. A null selected spread makes it do nothing.
        /// </summary>
        private void Order(BSType bsType)
        {
            // Returns before anything is built or sent, after the user dismisses the single-button
            // hint dialog.
            if(SpreadPrice == null)
            {
                WriteLog($"SpreadPrice is null");
                new DialogWindow(false)
                {
                    txtBlock1 = { Text = Func.GetResource("SpreadTechChart.SpreadPriceIsNullHint", "请输入下单价差").ToString() },
                    Owner = Window.GetWindow(View),
                    btn_no = { Visibility = Visibility.Collapsed },
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                }.ShowDialog();

                return;
            }
                
            try
            {
                if (_selectedOrderSpread != null)
                {
                    double.TryParse(_selectedSpreadInfo?.LatestPrice, out double lotPrice);
                    double spreadPrice = SpreadPrice.Value;
                    // For example, IsSplitOrder with MaxEntrustNumber 3 gives 3; a null
                    // MaxEntrustNumber or IsSplitOrder false gives 0, which means no split.
                    int splitOrderCount = IsSplitOrder ? (MaxEntrustNumber ?? 0) : 0;

                    // bool.Parse throws on any text other than true or false. That exception is
                    // caught below and logged, and nothing is sent.
                    bool dontRemind = bool.Parse(Util.ReadString("SpreadTechChart", "Order-DontRemind", bool.FalseString, GlobalDefine.USER_SETTING_PATH));
                    // Works on a clone and rebuilds its Accounts from the view's five broker and
                    // account slots.
                    var order = _selectedOrderSpread.Clone();
                    order.Accounts.Clear();
                    // A slot is added only when both its broker and account are non-empty, as
                    // "broker-account", the same form the login check below builds.
                    if (!string.IsNullOrEmpty(View.BrokerIDA) && !string.IsNullOrEmpty(View.AccountA))
                    {
                        order.Accounts.Add(View.BrokerIDA + "-" + View.AccountA);
                    }
                    if (!string.IsNullOrEmpty(View.BrokerIDB) && !string.IsNullOrEmpty(View.AccountB))
                    {
                        order.Accounts.Add(View.BrokerIDB + "-" + View.AccountB);
                    }
                    if (!string.IsNullOrEmpty(View.BrokerIDC) && !string.IsNullOrEmpty(View.AccountC))
                    {
                        order.Accounts.Add(View.BrokerIDC + "-" + View.AccountC);
                    }
                    if (!string.IsNullOrEmpty(View.BrokerIDD) && !string.IsNullOrEmpty(View.AccountD))
                    {
                        order.Accounts.Add(View.BrokerIDD + "-" + View.AccountD);
                    }
                    if (!string.IsNullOrEmpty(View.BrokerIDE) && !string.IsNullOrEmpty(View.AccountE))
                    {
                        order.Accounts.Add(View.BrokerIDE + "-" + View.AccountE);
                    }

                    var orderConfirmView = new OrderConfirmView(order, spreadPrice, OrderMultiplier, OrderCount, bsType, PositionActionSelectedIndex);

                    // With dontRemind set, the dialog is skipped. Otherwise only a true dialog
                    // result goes on, so cancelling or closing sends nothing.
                    if (dontRemind || orderConfirmView.ShowDialog() == true)
                    {
                        //實作檢查是否已登入帳號
                        List<TradingAccount> tradingAccountList = SpreadTechChartModule.OrderService.GetTradingAccount();
                        // Each account must match a logged-in "BrokerId-AccountId". The first miss
                        // shows a dialog and returns before any order is sent. An empty Accounts
                        // list passes.
                        foreach(var acc in order.Accounts)
                        {


                            if (!tradingAccountList.Any(a=>(a.BrokerId + "-" + a.AccountId) == acc))
                            {
                                WriteLog("Account:" + acc + " is not in trading account list");
                                new DialogWindow(false)
                                {
                                    txtBlock1 = { Text = Func.GetResource("SpreadTechChart.PleaseLoginTradingAccount", "请先登录价差账号").ToString() },
                                    Owner = Window.GetWindow(View),
                                    btn_no = { Visibility = Visibility.Collapsed },
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                                }.ShowDialog();
                                return;
                            }
                        }



                        WriteLog($"OrderCount:{OrderCount}");
                        string groupID = "";
                        int groupType = 0;
                        // A single repetition keeps an empty group ID and group type 0.
                        if (OrderCount >1)
                        {
                            Guid guid = Guid.NewGuid();
                            // A GUID's 16 bytes encode to 24 Base64 characters ending in "==".
                            // Removing '/', '+' and '=' leaves at most 22 characters.
                            groupID = Regex.Replace(Convert.ToBase64String(guid.ToByteArray()), "[/+=]", "");
                            groupType = 5;
                        }

                        List<string> list_broker = new List<string>();
                        List<string> list_account = new List<string>();

                        //Build combo box account info
                        foreach (var item in View.comboBox_spreadAccount.Items)
                        {
                            // Legs without a trading account add empty entries, so the broker and
                            // account lists stay in step with the leg order.
                            if (item is SymbolItemView symbolItemView)
                            {
                                if (symbolItemView.viewModel.TradingAccount != null)
                                {
                                    list_broker.Add(symbolItemView.viewModel.TradingAccount.BrokerId);
                                    list_account.Add(symbolItemView.viewModel.TradingAccount.AccountId);
                                }
                                else
                                {
                                    list_broker.Add("");
                                    list_account.Add("");
                                }
                            }
                        }

                        //Build position effect info
                        List<string> list_positionEffect = new List<string>();
                        // Adds an empty string when a leg has no selection, so each position
                        // effect stays matched to its leg.
                        foreach (var item in View.comboBox_spread_positionEffect.Items)
                        {
                            if (item is SymbolItemView symbolItemView)
                            {
                                string positionEffect = "";
                                if (symbolItemView.comboBox_positionEffect.SelectedItem != null)
                                {
                                    // Sends the selected ComboBoxItem's Tag text as the position
                                    // effect.
                                    positionEffect = ((ComboBoxItem)symbolItemView.comboBox_positionEffect.SelectedItem).Tag.ToString();
                                }
                                list_positionEffect.Add(positionEffect);
                            }
                        }

                        // Each repetition passes OrderMultiplier as its quantity. For example,
                        // OrderCount 2, OrderMultiplier 10 and a split of 3 send 3, 3, 3, 1 twice,
                        // which is eight orders sharing one group ID.
                        for (int i = 0; i < OrderCount; ++i)
                        {
                            Order(SelectedSymbol, order.Section, spreadPrice, OrderMultiplier, bsType, ChaseTimes, TakeProfitSpread ?? 0, StopLossSpread ?? 0, LoopTimes??0,splitOrderCount, groupID, groupType, list_broker, list_account, list_positionEffect);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// The four properties have no backing fields, so this is the only way bound views learn
        /// that the map changed.
        /// </summary>
        private void RaiseBuySellChanged()
        {
            RaisePropertyChanged(nameof(BuyCount));
            RaisePropertyChanged(nameof(SellCount));
            RaisePropertyChanged(nameof(WidthdrawButtonEnable));
            RaisePropertyChanged(nameof(WidthdrawalButtonEnable));
        }

        /// <summary>
        /// Detaches both handlers from the static OrderService. Without this, the service keeps
        /// this instance reachable and goes on calling its handlers.
        /// </summary>
        public void Dispose()
        {
            SpreadTechChartModule.OrderService.OnSpreadReport -= OrderService_OnSpreadReport;
            SpreadTechChartModule.OrderService.OnQuerySpreadReport -= OrderService_OnQuerySpreadReport;
        }
        #endregion

        #region Log
        /// <summary>
        /// CallerMemberName fills in the calling method. For example, a call from OnBuy logs
        /// "[SpreadTradePanelViewModel]OnBuy() " followed by the message.
        /// </summary>
        private void WriteLog(string msg = "", bool isException = false, [CallerMemberName] string callerName = "")
        {
            SpreadTechChartModule.WriteLog($"[{nameof(SpreadTradePanelViewModel)}]{callerName}() {msg}", isException);
        }
        #endregion
    }
}
