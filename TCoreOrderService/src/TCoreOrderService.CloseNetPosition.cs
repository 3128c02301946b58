/*
 * Sends orders that flatten net positions in one symbol, across one account or across every
 * sub-account of a family account, and can confirm with the user first. CloseNetPosition closes
 * the whole net quantity. CloseNetPositionByPercent closes a share of it, and the size comes from
 * QtyOfCloseNetPositionByPercent. Both turn the broker-account pair into per-exchange position
 * keys and read _positions under _PositionLock. For each matching position they build an
 * OrderData, pick an order type and time in force, and then pass the order to NewOrder. A WPF
 * confirmation dialog runs on the UI dispatcher, and the calling thread blocks until the user
 * answers it.
 */
#region

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using TCoreAPI;
using TCTradeWrapperAPILib;
using DispatcherPriority = System.Windows.Threading.DispatcherPriority;

#endregion

namespace TCoreOrderService {
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService {
        #region IService实现


        /// <summary>
        /// Returns 1 when a single account key is involved and its order was sent, and 0 when the
        /// user declines the dialog. In every other case it returns -1: several sub-accounts were
        /// closed, nothing matched, or an exception was caught.
        /// </summary>
        public int CloseNetPosition(string brokerID, string account, string symbol,
            OrderType orderType = OrderType.None, TimeInForce timeInForce = TimeInForce.None, object objParam = null,
            List<string> list_sub_broker_acc = null, bool showCancelCloseWorkingMsg = true) {
            _logManager.Info(
                $"[{_shortID}] TCoreOrderService _tradeApi.CloseNetPosition Start {brokerID},{account},{symbol}");

            try {
                // The exchange is the third dot-separated segment of the symbol, so "A.B.C.D"
                // gives "C". A symbol with fewer than three segments throws here, and the outer
                // catch then makes the method return -1.
                var exchange = symbol.Split('.')[2];
                // _accounts is keyed by "broker-account". When the pair is not found,
                // list_account_key stays empty, no order is sent and the result is -1.
                var key = $"{brokerID}-{account}";
                var list_account_key = new List<string>();
                if (_accounts.ContainsKey(key)) {
                    // A family account expands into one position key per sub-account, each with
                    // that sub-account's own broker and account id. Any other account type yields
                    // only its own key.
                    if (_accounts[key].AccountGroupType == AccountGroupType.Family) {
                        foreach (var sa in _accounts[key].SubAccounts) {
                            var account_key = string.Format(PuzzleConstant.AccountKeyFormat, exchange, sa.BrokerId,
                                sa.AccountId);
                            list_account_key.Add(account_key);
                        }
                    }
                    else {
                        var account_key = string.Format(PuzzleConstant.AccountKeyFormat, exchange, brokerID, account);
                        list_account_key.Add(account_key);
                    }
                }

                // Shared across all account keys, so at most one confirmation dialog appears per
                // call, whatever number of positions get closed.
                var firstCloseWithDialog = true;
                foreach (var account_key in list_account_key) {
                    var WhetherToClose = true;
                    // A non-empty list_sub_broker_acc restricts closing to keys that contain one
                    // of its entries as a substring. A null or empty list closes every key.
                    if (list_sub_broker_acc != null && list_sub_broker_acc.Count > 0) {
                        WhetherToClose = false;
                        foreach (var sub_broker_acc in list_sub_broker_acc)
                            if (account_key.Contains(sub_broker_acc)) {
                                WhetherToClose = true;
                                break;
                            }
                    }

                    if (WhetherToClose) {
                        var positions = new Dictionary<string, Position>();
                        // A timeout of -1 waits indefinitely for the reader lock. Both exit paths,
                        // the continue below and the release after the try, release the lock
                        // exactly once.
                        _PositionLock.AcquireReaderLock(-1);
                        try {
                            // The lock is released here because continue skips the release that
                            // follows the try block.
                            if (!_positions.ContainsKey(account_key)) {
                                _PositionLock.ReleaseReaderLock();
                                continue;
                            }

                            // After the lock is released, the dictionary read here is enumerated
                            // while unlocked.
                            _positions.TryGetValue(account_key, out positions);
                        }
                        catch (Exception ex) {
                            _logManager.Error(this, ex);
                        }

                        _PositionLock.ReleaseReaderLock();
                        // Only the entry whose Symbol equals the requested symbol exactly is
                        // closed. Null entries are skipped.
                        foreach (var pos in positions.Values)
                            if (pos != null && pos.Symbol == symbol) {
                                var DialogResult = true; //客户点击平仓后的弹窗选择结果
                                var orderData = new OrderData();
                                try {
                                    // objParam is expected to be JSON text. If it has a "UserKey3"
                                    // property, that value is copied onto the order. If objParam
                                    // is null or not valid JSON, the exception is only traced, and
                                    // the order goes out without UserKey3.
                                    if (JsonConvert.DeserializeObject(objParam.ToString()) is JObject newObject &&
                                        newObject["UserKey3"] != null) orderData.UserKey3 = newObject["UserKey3"].ToString();
                                }
                                catch (Exception ex) {
                                    Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                                }

                                orderData.AccountId = pos.AccountID;
                                orderData.BrokerId = pos.BrokerID;
                                orderData.Exchange = pos.Exchange;
                                orderData.Symbol = pos.Symbol;
                                orderData.OrderAction = OrderAction.New;
                                // If either orderType or timeInForce is None, both caller values
                                // are ignored. The order then becomes a limit order, and the
                                // account's order-type matrix decides its time in force.
                                if (orderType == OrderType.None || timeInForce == TimeInForce.None) {
                                    orderData.OrderType = OrderType.Limit;
                                    orderData.TimeInForce = TimeInForce.GoodTillCancel;
                                    // The matrix is a semicolon-separated string, upper-cased here
                                    // so that the substring checks below ignore case.
                                    var OrderTypeMatrix = _tradeApi.GetOrderTypeMatrix(orderData.BrokerId, orderData.AccountId,
                                        orderData.Symbol, 0).ToUpper().Split(';');
                                    // Only the first entry containing "LIMIT" counts, and ROD is
                                    // checked before IOC, which is checked before FOK. For
                                    // example, "MARKET IOC;LIMIT ROD IOC" skips the first entry
                                    // and picks GoodTillCancel from the second.
                                    foreach (var om in OrderTypeMatrix) {
                                        if (om.IndexOf("LIMIT") != -1) {
                                            if (om.IndexOf("ROD") != -1) {
                                                orderData.TimeInForce = TimeInForce.GoodTillCancel;
                                                break;
                                            }

                                            if (om.IndexOf("IOC") != -1) {
                                                orderData.TimeInForce = TimeInForce.ImmediateOrCancel;
                                                break;
                                            }

                                            if (om.IndexOf("FOK") != -1) {
                                                orderData.TimeInForce = TimeInForce.FillOrKill;
                                                break;
                                            }

                                            // A LIMIT entry naming none of ROD, IOC or FOK keeps
                                            // the GoodTillCancel default and ends the search.
                                            break;
                                        }
                                    }
                                }
                                else {
                                    orderData.OrderType = orderType;
                                    orderData.TimeInForce = timeInForce;
                                }

                                orderData.OpenClose = OpenCloseType.OpenClose;
                                // The order continues only when GetNoMktTransByOrderMatrix accepts
                                // it and the position quantity is non-zero. Otherwise this
                                // position is skipped silently.
                                if (GetNoMktTransByOrderMatrix(orderData))
                                    if (Math.Abs(pos.Quantity) != 0) {
                                        // The ExtCommands value depends only on whether the symbol
                                        // starts with "TC.S.". That prefix also selects different
                                        // dialog text below.
                                        if (pos.Symbol.StartsWith("TC.S."))
                                            orderData.ExtCommands = "CancelCloseWorking=2";
                                        else
                                            orderData.ExtCommands = "CancelCloseWorking=3";
                                        // The full net quantity is closed. NetSide 1 sells and
                                        // NetSide 2 buys, and any other NetSide leaves BSType at
                                        // its default.
                                        orderData.OrderQty = pos.NetQty;
                                        if (pos.NetSide == 1) //多仓
                                            orderData.BSType = BSType.Sell;
                                        else if (pos.NetSide == 2)
                                            orderData.BSType = BSType.Buy;
                                        // A zero net quantity sends nothing, even when Quantity is
                                        // non-zero.
                                        if (orderData.OrderQty != 0) {
                                            // The price is set from the trade preference for
                                            // "FLAT" only after the quantity is known to be
                                            // non-zero.
                                            SetFlatReversePriceByTradePreference(orderData, symbol, "FLAT");
                                            orderData.SymbolType = pos.SymbolType;
                                            
                                            if (showCancelCloseWorkingMsg) {
                                                if (firstCloseWithDialog) { //第一次才弹窗
                                                    firstCloseWithDialog = false;
                                                    // The dialog is skipped once the user settings file
                                                    // holds "1" for DoNotShowCancelCloseWorkingMsg. In
                                                    // that case DialogResult stays true and the order is
                                                    // sent.
                                                    if (Util.ReadString("Common", "DoNotShowCancelCloseWorkingMsg", "0", userSettingFile_appm) == "0") {
                                                        // BeginInvoke followed by Wait makes the calling
                                                        // thread block until the modal dialog has closed.
                                                        // That way the closure has updated DialogResult
                                                        // before it is checked below.
                                                        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                                                            var d = new DialogWindow(false);
                                                            d.Height = 220;
                                                            d.Width = 350;
                                                            // The resource text contains "/n" markers, and these
                                                            // are replaced with real line breaks.
                                                            d.txtBlock1.Text = $"{I4Framework.Func.GetResource("CommonDialogMsg.4", @"是否确定平仓？/n/n此操作将撤销该持仓合约的挂单和行权挂单，再以交易偏好设定的平仓快捷按钮价格发出平仓指令，但不确保成交。")}".Replace("/n", Environment.NewLine);
                                                            // This test uses "TC.S" without the trailing dot,
                                                            // unlike the ExtCommands test above.
                                                            if (symbol.StartsWith("TC.S")) {
                                                                d.txtBlock1.Text = $"{I4Framework.Func.GetResource("CommonDialogMsg.7", @"是否确定平仓？/n/n此操作将撤销该持仓合约的挂单，再以交易偏好设定的全卖快捷按钮价格发出卖出指令，但不确保成交。")}".Replace("/n", Environment.NewLine);
                                                            }
                                                            d.txtBlock1.Margin = new Thickness(20);
                                                            d.checkBox.Content = I4Framework.Func.GetResource("CommonDialogMsg.2", "下次不再提示");
                                                            d.checkBox.Visibility = Visibility.Visible;
                                                            d.checkBox.Margin = new Thickness(22, 0, 22, 22);
                                                            d.Owner = Application.Current.MainWindow;
                                                            d.ShowInTaskbar = true;
                                                            // If the main window is nearly collapsed or hidden,
                                                            // with a height under 100, the dialog centres on the
                                                            // screen instead of on its owner.
                                                            if (Application.Current.MainWindow.ActualHeight < 100)
                                                                d.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                            d.ShowDialog();
                                                            // DialogResult changes only when the dialog returned
                                                            // an explicit non-true value. Closing it with no
                                                            // result leaves DialogResult true, so the order is
                                                            // still sent.
                                                            if (d.DialogResult.HasValue && d.DialogResult != true)
                                                                DialogResult = d.DialogResult.Value;
                                                            // Ticking the checkbox stores "1", which suppresses
                                                            // the dialog on every later call that reads this
                                                            // setting.
                                                            if (d.checkBox.IsChecked == true)
                                                                Util.WriteString("Common", "DoNotShowCancelCloseWorkingMsg", "1", userSettingFile_appm);
                                                        })).Wait();
                                                    }
                                                }
                                            }
                                            
                                            // Positions after the first one never show the dialog,
                                            // because each has its own DialogResult that starts at
                                            // true. Those orders are sent without asking.
                                            if (DialogResult == true) {
                                                NewOrder(orderData);
                                                // A family account with several keys keeps looping
                                                // to close every sub-account's position, then falls
                                                // through to return -1.
                                                if (list_account_key.Count == 1) return 1;
                                            }
                                            else {
                                                // Declining stops the whole call, so no further
                                                // accounts or positions are closed.
                                                return 0;
                                            }
                                        }
                                    }
                            }
                    }
                }
            }
            catch (Exception ex) {
                // Exceptions are logged with their message only, and execution continues to the -1
                // return.
                _logManager.Error(
                    $"[{_shortID}] TCoreOrderService _tradeApi.CloseNetPosition Error {ex.Message}");
            }

            _logManager.Debug(
                $"[{_shortID}] TCoreOrderService _tradeApi.CloseNetPosition End");
            // Reached after closing several family sub-accounts, when nothing matched, or after an
            // exception.
            return -1;
        }


        
        ///通过比率计算平仓的单量（单位：手）
        public int QtyOfCloseNetPositionByPercent(string brokerID, string account, string symbol,
            decimal percent, Position pos = null) {
            // Returns the quantity to close for a share of the net position. It returns 0 only
            // when no position can be found. Callers pass percent as a fraction, so 0.5 closes
            // half.
            var Qty = 0;
            // When no position is passed in, it is looked up under the per-exchange key built from
            // the symbol, broker and account. That key is the format the close methods use.
            if (pos == null) {
                var exchange = symbol.Split('.')[2];
                var key = string.Format(PuzzleConstant.AccountKeyFormat, exchange, brokerID, account);
                var positions = new Dictionary<string, Position>();
                _PositionLock.AcquireReaderLock(-1);
                try {
                    _positions.TryGetValue(key, out positions);
                }
                catch (Exception ex) {
                    _logManager.Error(this, ex);
                }

                _PositionLock.ReleaseReaderLock();
                // TryGetValue sets positions to null when the key is missing, so this check guards
                // the enumeration.
                if (positions != null)
                    foreach (var p in positions.Values)
                        if (p != null && p.Symbol == symbol) {
                            pos = p;
                            break;
                        }
            }

            // With no position found, 0 is returned, and the caller then sends no order.
            if (pos == null) return Qty;

            // Combination positions trade in lots of 100. For example, 0.35 times a NetQty of 1000
            // gives 350, which truncates to 300.
            if (pos.SymbolType == SymbolType.Combination) {
                Qty = (int)Math.Round(percent * pos.NetQty, 0, MidpointRounding.AwayFromZero);
                //向下取整，并且小于100向上取整
                Qty = Qty / 100 * 100;
                // When truncation leaves less than a full lot, the odd remainder of LongAvailable
                // is used if there is one, otherwise one full lot. For example, 0.05 times 1000
                // gives 50, which truncates to 0. A LongAvailable of 1050 then gives 50, while one
                // of 1000 gives 100.
                if (Qty < 100) {
                    if (pos.LongAvailable % 100 > 0)
                        Qty = pos.LongAvailable % 100;
                    else
                        Qty = 100;
                }

                // The result never exceeds NetQty, so 100 becomes 60 when NetQty is 60.
                if (Qty > pos.NetQty) Qty = pos.NetQty;
            }
            else {
                // Midpoint values round away from zero, so 0.5 times 3 gives 1.5, which rounds to
                // 2.
                Qty = (int)Math.Round(percent * pos.NetQty, 0, MidpointRounding.AwayFromZero);
                // Any non-empty position closes at least 1, so 0.1 times 3 gives 0.3, then 0, then
                // 1. The cap below still applies.
                if (Qty < 1) Qty = 1;
                if (Qty > pos.NetQty) Qty = pos.NetQty;
            }

            return Qty;
        }
        /// <summary>
        /// Follows the same account expansion, filtering, order-type selection and dialog as
        /// CloseNetPosition, with the quantity taken from QtyOfCloseNetPositionByPercent. It
        /// returns 1 right after the first order it sends, 0 when the user declines, and -1
        /// otherwise.
        /// </summary>
        public int CloseNetPositionByPercent(string brokerID, string account, string symbol,
            decimal percent, OrderType orderType = OrderType.None, TimeInForce timeInForce = TimeInForce.None, object objParam = null,
            List<string> list_sub_broker_acc = null, bool showCancelCloseWorkingMsg = true) {

            _logManager.Info(
                $"[{_shortID}] TCoreOrderService _tradeApi.CloseNetPositionByPercent Start {brokerID},{account},{symbol},{percent}");

            try {
                var exchange = symbol.Split('.')[2];
                // When the pair is missing from _accounts, no key is built and the result is -1.
                var key = $"{brokerID}-{account}";
                var list_account_key = new List<string>();
                if (_accounts.ContainsKey(key)) {
                    if (_accounts[key].AccountGroupType == AccountGroupType.Family) {
                        foreach (var sa in _accounts[key].SubAccounts) {
                            var account_key =
                                string.Format(PuzzleConstant.AccountKeyFormat, exchange, sa.BrokerId, sa.AccountId);
                            list_account_key.Add(account_key);
                        }
                    }
                    else {
                        var account_key = string.Format(PuzzleConstant.AccountKeyFormat, exchange, brokerID, account);
                        list_account_key.Add(account_key);
                    }
                }

                var firstCloseWithDialog = true;
                // Because the method returns on the first order, family sub-accounts after the
                // first matching one are not closed in the same call.
                foreach (var account_key in list_account_key) {
                    var WhetherToClose = true;
                    if (list_sub_broker_acc != null && list_sub_broker_acc.Count > 0) {
                        WhetherToClose = false;
                        foreach (var sub_broker_acc in list_sub_broker_acc)
                            if (account_key.Contains(sub_broker_acc)) {
                                WhetherToClose = true;
                                break;
                            }
                    }

                    if (WhetherToClose) {
                        var positions = new Dictionary<string, Position>();
                        _PositionLock.AcquireReaderLock(-1);
                        try {
                            if (!_positions.ContainsKey(account_key)) {
                                _PositionLock.ReleaseReaderLock();
                                continue;
                            }

                            _positions.TryGetValue(account_key, out positions);
                        }
                        catch (Exception ex) {
                            _logManager.Error(this, ex);
                        }

                        _PositionLock.ReleaseReaderLock();
                        foreach (var pos in positions.Values)
                            if (pos != null && pos.Symbol == symbol) {
                                var DialogResult = true; //客户点击平仓后的弹窗选择结果
                                var orderData = new OrderData();
                                try {
                                    if (JsonConvert.DeserializeObject(objParam.ToString()) is JObject newObject &&
                                        newObject["UserKey3"] != null) orderData.UserKey3 = newObject["UserKey3"].ToString();
                                }
                                catch (Exception ex) {
                                    Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                                }

                                orderData.AccountId = pos.AccountID;
                                orderData.BrokerId = pos.BrokerID;
                                // The side comes from NetSide as in CloseNetPosition: 1 sells, 2
                                // buys, and any other value keeps the default.
                                if (pos.NetSide == 1) //多仓
                                    orderData.BSType = BSType.Sell;
                                else if (pos.NetSide == 2)
                                    orderData.BSType = BSType.Buy;
                                orderData.Exchange = pos.Exchange;
                                orderData.Symbol = pos.Symbol;
                                orderData.OrderAction = OrderAction.New;
                                // Either value left as None makes both fall back to a limit order,
                                // with the time in force taken from the order-type matrix.
                                if (orderType == OrderType.None || timeInForce == TimeInForce.None) {
                                    orderData.OrderType = OrderType.Limit;
                                    orderData.TimeInForce = TimeInForce.GoodTillCancel;
                                    var OrderTypeMatrix = _tradeApi.GetOrderTypeMatrix(orderData.BrokerId, orderData.AccountId,
                                        orderData.Symbol, 0).ToUpper().Split(';');
                                    foreach (var om in OrderTypeMatrix) {
                                        if (om.IndexOf("LIMIT") != -1) {
                                            if (om.IndexOf("ROD") != -1) {
                                                orderData.TimeInForce = TimeInForce.GoodTillCancel;
                                                break;
                                            }

                                            if (om.IndexOf("IOC") != -1) {
                                                orderData.TimeInForce = TimeInForce.ImmediateOrCancel;
                                                break;
                                            }

                                            if (om.IndexOf("FOK") != -1) {
                                                orderData.TimeInForce = TimeInForce.FillOrKill;
                                                break;
                                            }

                                            break;
                                        }
                                    }
                                }
                                else {
                                    orderData.OrderType = orderType;
                                    orderData.TimeInForce = timeInForce;
                                }

                                // Here the preference price is applied before the quantity and the
                                // matrix gate are checked. CloseNetPosition applies it afterwards.
                                SetFlatReversePriceByTradePreference(orderData, symbol, "FLAT");
                                orderData.OpenClose = OpenCloseType.OpenClose;
                                // This gate checks Quantity directly rather than its absolute
                                // value, which gives the same result for non-zero values.
                                if (GetNoMktTransByOrderMatrix(orderData))
                                    if (pos.Quantity != 0) {
                                        orderData.SymbolType = pos.SymbolType;
                                        // As in `CloseNetPosition`, symbols starting with "TC.S."
                                        // send CancelCloseWorking=2, all other symbols send 3.
                                        if (pos.Symbol.StartsWith("TC.S."))
                                            orderData.ExtCommands = "CancelCloseWorking=2";
                                        else
                                            orderData.ExtCommands = "CancelCloseWorking=3";
                                        // The position is looked up again by its own broker and
                                        // account id rather than passed in. The quantity therefore
                                        // reflects _positions at this moment.
                                        orderData.OrderQty = QtyOfCloseNetPositionByPercent(pos.BrokerID, pos.AccountID, symbol, percent,null);
                                        // A zero result means the re-lookup found no position, and
                                        // this entry is then skipped.
                                        if (orderData.OrderQty != 0) {
                                            if (showCancelCloseWorkingMsg) {
                                                if (firstCloseWithDialog) { //第一次才弹窗
                                                    firstCloseWithDialog = false;
                                                    if (Util.ReadString("Common", "DoNotShowCancelCloseWorkingMsg", "0", userSettingFile_appm) == "0") {
                                                        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                                                            var d = new DialogWindow(false);
                                                            d.Height = 220;
                                                            d.Width = 350;
                                                            d.txtBlock1.Text = $"{I4Framework.Func.GetResource("CommonDialogMsg.4", @"是否确定平仓？/n/n此操作将撤销该持仓合约的挂单和行权挂单，再以交易偏好设定的平仓快捷按钮价格发出平仓指令，但不确保成交。")}".Replace("/n", Environment.NewLine);
                                                            // The default texts differ between "TC.S" symbols
                                                            // and other symbols, and each uses its own resource
                                                            // key.
                                                            if (symbol.StartsWith("TC.S")) {
                                                                d.txtBlock1.Text = $"{I4Framework.Func.GetResource("CommonDialogMsg.9", @"是否确定平仓？/n/n此操作将撤销该持仓合约的挂单，再以交易偏好设定的全卖快捷按钮价格发出卖出指令，但不确保成交。")}".Replace("/n", Environment.NewLine);
                                                            }
                                                            else {
                                                                d.txtBlock1.Text = $"{I4Framework.Func.GetResource("CommonDialogMsg.8", @"是否确定平仓？/n/n此操作将撤销该持仓合约的挂单和行权挂单，再以交易偏好设定的平仓快捷按钮价格发出平仓指令，但不确保成交。")}".Replace("/n", Environment.NewLine);
                                                            }
                                                            d.txtBlock1.Margin = new Thickness(20);
                                                            d.checkBox.Content = I4Framework.Func.GetResource("CommonDialogMsg.2", "下次不再提示");
                                                            d.checkBox.Visibility = Visibility.Visible;
                                                            d.checkBox.Margin = new Thickness(22, 0, 22, 22);
                                                            d.Owner = Application.Current.MainWindow;
                                                            d.ShowInTaskbar = true;
                                                            if (Application.Current.MainWindow.ActualHeight < 100)
                                                                d.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                            d.ShowDialog();
                                                            // As in CloseNetPosition, only an explicit non-true
                                                            // result cancels. A dialog closed with no result
                                                            // still sends the order.
                                                            if (d.DialogResult.HasValue && d.DialogResult != true)
                                                                DialogResult = d.DialogResult.Value;
                                                            if (d.checkBox.IsChecked == true)
                                                                Util.WriteString("Common", "DoNotShowCancelCloseWorkingMsg", "1", userSettingFile_appm);
                                                        })).Wait();
                                                    }
                                                }
                                            }
                                            // DialogResult stays true when the dialog is not
                                            // shown, whether because the setting suppresses it,
                                            // showCancelCloseWorkingMsg is false, or an earlier
                                            // position already showed it.
                                            if (DialogResult == true) {
                                                NewOrder(orderData);
                                                // Returns right after the first order, regardless of
                                                // the number of account keys.
                                                return 1;
                                            }
                                            else {
                                                // A declined dialog returns before any order is
                                                // sent.
                                                return 0;
                                            }
                                        }
                                    }
                            }
                    }
                }

            }
            catch (Exception ex) {
                _logManager.Error(
                    $"[{_shortID}] TCoreOrderService _tradeApi.CloseNetPositionByPercent Error {ex.Message}");
            }

            // Reached only when no order was sent and the user was not asked to decline, or after
            // an exception.
            _logManager.Error($"[{_shortID}] TCoreOrderService _tradeApi.CloseNetPositionByPercent End");
            // -1 covers three cases: no matching position, a zero quantity, or a caught exception.
            return -1;
        }


        #endregion
    }
}
