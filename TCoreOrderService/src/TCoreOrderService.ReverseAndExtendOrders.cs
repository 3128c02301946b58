/*
 * Places orders that flatten or reverse the net position in one symbol, for a single account or
 * for each sub-account of a group account. Each of the two order methods builds account keys from
 * the broker segment of the symbol and reads the shared _positions map under _PositionLock. For
 * each matching position it fills an OrderData and may block on UI-thread dialogs: one for
 * market-order limits and one confirmation before the first order. It then hands the order to
 * NewOrder. The remaining members forward active-report queries to _reportStore, pass extend-order
 * commands and no-market-transaction lookups to _tradeApi, and reset or request leaves quantities
 * through leavesqtyWorker.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Utilities;
using TCoreAPI;
using TCTradeWrapperAPILib;

using TCoreOrderService.Command;
using TCoreOrderService.Context;
namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService
    {
        #region +IAccountService

        public int CloseNetPositionByQty(string brokerID, string account, string symbol, int qty
            , OrderType orderType = OrderType.None, TimeInForce timeInForce = TimeInForce.None, object objParam = null, List<string> list_sub_broker_acc = null, bool showCancelCloseWorkingMsg = true)
        {
            // Returns 1 when at least one order was sent, 0 when the user declines the
            // confirmation dialog, and -1 when nothing was sent. Nothing is sent when the account
            // is unknown, no position matches, qty is not positive, or an exception ends the run
            // before any order.
            _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.CloseNetPositionByQty Start {1},{2},{3},{4}", _shortID, brokerID, account, symbol, qty));
            var sent = false;

            try
            {
                // The broker code is the third dot-separated part of the symbol, so "A.B.C.D"
                // gives "C". A symbol with fewer than three parts throws here, and the outer catch
                // then makes the method return -1.
                var broker = symbol.Split('.')[2];
                // The "brokerID-account" string is only a lookup key into _accounts. Position keys
                // are built separately with PuzzleConstant.AccountKeyFormat.
                var ba = string.Format("{0}-{1}", brokerID, account);

                List<string> bas = new List<string>();

                // An account missing from _accounts leaves bas empty, so the loop below never runs
                // and the method returns -1.
                if (this._accounts.ContainsKey(ba))
                {
                    // A group account expands into one position key per sub-account. Orders are
                    // then built per sub-account from that sub-account's own positions.
                    if (this._accounts[ba].AccountGroupType == AccountGroupType.Group)
                    {
                        foreach (var acct in this._accounts[ba].SubAccounts)
                        {
                            var ba1 = string.Format(PuzzleConstant.AccountKeyFormat, broker, acct.BrokerId, acct.AccountId);
                            bas.Add(ba1);
                        }
                    }
                    else
                    {
                        var key = string.Format(PuzzleConstant.AccountKeyFormat, broker, brokerID, account);
                        bas.Add(key);
                    }
                }

                // first limits the confirmation dialog to the first order across all account keys.
                // One answer then covers a whole group.
                var first = true;
                foreach (string ba1 in bas)
                {
                    var bFound = true;
                    // When a filter list is given, a key is kept if it contains any list entry as
                    // a substring. The entry "B1" keeps every key whose text includes "B1". A null
                    // or empty list keeps every key.
                    if ((list_sub_broker_acc != null) && (list_sub_broker_acc.Count > 0))
                    {
                        bFound = false;
                        foreach (string item in list_sub_broker_acc)
                        {
                            if (ba1.Contains(item))
                            {
                                bFound = true;
                                break;
                            }
                        }
                    }

                    if (bFound == true)
                    {
                        var poss = new Dictionary<string, Position>();
                        // The reader lock guards only the lookup. The position dictionary is then
                        // enumerated after the lock is released.
                        _PositionLock.AcquireReaderLock(Timeout.Infinite);
                        try
                        {
                            if (_positions.ContainsKey(ba1) == false)
                            {
                                // The lock is released here because continue skips the release
                                // that follows the try block.
                                this._PositionLock.ReleaseReaderLock();
                                continue; 
                            }
                            _positions.TryGetValue(ba1, out poss);
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        this._PositionLock.ReleaseReaderLock();

                        // Only positions whose Symbol equals the requested symbol exactly produce
                        // an order. Null entries are skipped.
                        foreach (var item in poss.Values)
                        {
                            if((item != null) && (item.Symbol == symbol))
                            {
                                var ord = new OrderData();

                                try
                                {
                                    // UserKey3 is copied from objParam when it parses as a JSON
                                    // object that has that property. A null objParam or unparsable
                                    // text lands in the catch, and the order goes on without
                                    // UserKey3.
                                    var jObj = JsonConvert.DeserializeObject(objParam.ToString()) as JObject;
                                    if (jObj["UserKey3"] != null)
                                    {
                                        ord.UserKey3 = jObj["UserKey3"].ToString();
                                    }
                                }
                                catch (Exception e5)
                                {
                                    Trace.WriteLine(e5.Message + Environment.NewLine + e5.StackTrace);
                                }

                                ord.AccountId = item.AccountID;
                                ord.BrokerId = item.BrokerID;
                                // The close order takes the side opposite to the held position: a
                                // buy position produces a sell.
                                ord.BSType = item.BSType == BSType.Buy ? BSType.Sell : BSType.Buy;
                                ord.Exchange = item.Exchange;
                                ord.Symbol = item.Symbol;
                                ord.OrderAction = OrderAction.New;

                                // If either the order type or the time in force is left as None,
                                // both are chosen here. The caller's values are used only when
                                // both are given.
                                if (orderType == OrderType.None
                                    || timeInForce == TimeInForce.None)
                                {
                                    ord.OrderType = OrderType.Limit;
                                    ord.TimeInForce = TimeInForce.Rod;

                                    // The order-type matrix comes back as an upper-cased list
                                    // separated by ';'.
                                    var strOrderMatrix = _tradeApi.GetOrderTypeMatrix(ord.BrokerId, ord.AccountId, ord.Symbol, 0).ToUpper();
                                    string[] items = strOrderMatrix.Split(';');

                                    for (int nn = 0; nn < items.Length; nn++)
                                    {
                                        var sOrderType = items[nn];
                                        // Only the first entry that contains LIMIT decides the
                                        // time in force. In "MARKET IOC;LIMIT IOC;LIMIT ROD" the
                                        // entry "LIMIT IOC" gives Ioc. Inside one entry ROD is
                                        // tested before IOC and FOK.
                                        if (sOrderType.IndexOf("LIMIT") != -1)
                                        {
                                            //有限價單
                                            if (sOrderType.IndexOf("ROD") != -1) { ord.TimeInForce = TimeInForce.Rod; break; }
                                            if (sOrderType.IndexOf("IOC") != -1) { ord.TimeInForce = TimeInForce.Ioc; break; }
                                            if (sOrderType.IndexOf("FOK") != -1) { ord.TimeInForce = TimeInForce.Fok; break; }
                                            // A LIMIT entry with none of the three tokens keeps
                                            // the Rod default and still stops the scan.
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    ord.OrderType = orderType;
                                    ord.TimeInForce = timeInForce;
                                }

                                // The side is set before this call, and the call receives the
                                // "FLAT" mode along with the symbol.
                                SetFlatReversePriceByTradePreference(ord, symbol, "FLAT");
                                ord.OpenClose = OpenCloseType.Close;


                                // A false answer from the market-order check skips this position
                                // without sending. A zero-quantity position is skipped as well.
                                if (this.GetNoMktTransByOrderMatrix(ord) && item.Quantity!=0)
                                {
                                    ord.SymbolType = item.SymbolType;
                                    // As in `CloseNetPosition`, symbols starting with "TC.S."
                                    // send CancelCloseWorking=2, all other symbols send 3.
                                    if (item.Symbol.StartsWith("TC.S."))
                                        ord.ExtCommands = "CancelCloseWorking=2";
                                    else
                                        ord.ExtCommands = "CancelCloseWorking=3";
                                    // The quantity is the caller's qty, not the position size. A
                                    // qty of zero or less sends nothing for this position, and the
                                    // loop moves to the next one.
                                    ord.OrderQty = qty;
                                    bool bCheck = true;

                                    if (ord.OrderQty > 0)
                                    {
                                        if (showCancelCloseWorkingMsg)
                                        {
                                            if (first)
                                            {
                                                first = false;
                                                // A stored "1" under DoNotShowCancelCloseWorkingMsg
                                                // skips the dialog, and the order is sent without
                                                // confirmation.
                                                if (Util.ReadString("Common", "DoNotShowCancelCloseWorkingMsg", "0", userSettingFile_appm) == "0")
                                                {
                                                    // Wait blocks this thread until the dialog on the UI
                                                    // thread closes, so bCheck and the setting write are
                                                    // final before the send decision below.
                                                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                                    {
                                                        DialogWindow dlg = new DialogWindow(false);
                                                        dlg.Height = 220;
                                                        dlg.Width = 350;
                                                        dlg.txtBlock1.Text = Func.GetResource("CommonDialogMsg.4", "是否确定平仓？/n/n此操作将撤销该持仓合约的挂单和行权挂单，再以交易偏好设定的平仓快捷按钮价格发出平仓指令，但不确保成交。").ToString().Replace("/n", Environment.NewLine);
                                                        if (symbol.StartsWith("TC.S"))
                                                        {
                                                            dlg.txtBlock1.Text = Func.GetResource("CommonDialogMsg.9", "是否确定平仓？/n/n此操作将撤销该持仓合约的挂单，再以交易偏好设定的全卖快捷按钮价格发出卖出指令，但不确保成交。").ToString().Replace("/n", Environment.NewLine);
                                                        }
                                                        else
                                                        {
                                                            dlg.txtBlock1.Text = Func.GetResource("CommonDialogMsg.8", "是否确定平仓？/n/n此操作将撤销该持仓合约的挂单和行权挂单，再以交易偏好设定的平仓快捷按钮价格发出平仓指令，但不确保成交。").ToString().Replace("/n", Environment.NewLine);
                                                        }
                                                        dlg.txtBlock1.Margin = new Thickness(20, 20, 20, 20);

                                                        dlg.checkBox.Content = Func.GetResource("CommonDialogMsg.2", "下次不再提示");
                                                        dlg.checkBox.Visibility = System.Windows.Visibility.Visible;
                                                        dlg.checkBox.Margin = new Thickness(22, 0, 22, 22);
                                                        dlg.Owner = Application.Current.MainWindow;
                                                        dlg.ShowInTaskbar = true;
                                                        // When the main window is under 100 units tall, the
                                                        // dialog is centred on the screen instead of being
                                                        // placed by its owner.
                                                        if (Application.Current.MainWindow.ActualHeight < 100)
                                                        {
                                                            dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                                        }
                                                        dlg.ShowDialog();
                                                        // Only an explicit false counts as a refusal. A null
                                                        // DialogResult leaves bCheck true.
                                                        if (dlg.DialogResult == false)
                                                        {
                                                            bCheck = false;
                                                        }
                                                        // The "do not show again" choice is saved whether
                                                        // the user confirmed or cancelled.
                                                        if (dlg.checkBox.IsChecked == true)
                                                        {
                                                            Util.WriteString("Common", "DoNotShowCancelCloseWorkingMsg", "1", userSettingFile_appm);
                                                        }
                                                    })).Wait();
                                                }
                                            }
                                        }

                                        if (bCheck == true)
                                        {
                                            // With a single account key this returns after the
                                            // first qualifying position. With several keys the
                                            // loop goes on to the next sub-account.
                                            NewOrder(ord);
                                            sent = true;
                                            // With one account key the first sent order ends the
                                            // call with 1.
                                            if (bas.Count == 1)
                                            {
                                                return 1;
                                            }
                                            // This continue moves on to the next entry in
                                            // poss.Values for the same account key. The outer loop
                                            // over keys resumes once those entries are exhausted.
                                            continue;
                                        }

                                        // A declined confirmation returns 0 at once, so no other
                                        // position or sub-account gets an order.
                                        return 0;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // If an exception occurs after some orders were already sent, sent stays true and
                // the method still returns 1.
                _logManager.Error(string.Format("[{0}] TCoreOrderService _tradeApi.CloseNetPositionByQty Error {1}", _shortID, e.Message));
            }

            _logManager.Error(string.Format("[{0}] TCoreOrderService _tradeApi.CloseNetPositionByQty End", _shortID));
            // sent is true when NewOrder has been called at least once, including in a group run
            // that ended in an exception.
            return sent ? 1 : -1;
        }

        public int ReverseNetPosition(string brokerID, string account, string symbol
            , OrderType orderType = OrderType.None, TimeInForce timeInForce = TimeInForce.None, object objParam = null, List<string> list_sub_broker_acc = null, bool showCancelCloseWorkingMsg = true)
        {
            // Follows the same key, filter, lock and dialog steps as CloseNetPositionByQty. The
            // differences: the quantity is twice the held size, the price mode is "REVERSE", there
            // is no caller quantity, and every symbol gets CancelCloseWorking=3.
            _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.ReverseNetPosition Start {1},{2},{3}", _shortID, brokerID, account, symbol));
            var sent = false;

            try
            {
                // As in CloseNetPositionByQty, a symbol with fewer than three dot-separated parts
                // throws here, and the method then returns -1.
                var broker = symbol.Split('.')[2];
                var ba = string.Format("{0}-{1}", brokerID, account);
                List<string> bas = new List<string>();
                if (this._accounts.ContainsKey(ba))
                {
                    if (this._accounts[ba].AccountGroupType == AccountGroupType.Group)
                    {
                        foreach (var acct in this._accounts[ba].SubAccounts)
                        {
                            var ba1 = string.Format(PuzzleConstant.AccountKeyFormat, broker, acct.BrokerId, acct.AccountId);
                            bas.Add(ba1);
                        }
                    }
                    else
                    {
                        var key = string.Format(PuzzleConstant.AccountKeyFormat, broker, brokerID, account);
                        bas.Add(key);
                    }
                }


                var first = true;
                foreach (string ba1 in bas)
                {
                    var bFound = true;
                    if ((list_sub_broker_acc != null) && (list_sub_broker_acc.Count > 0))
                    {
                        bFound = false;
                        foreach (string item in list_sub_broker_acc)
                        {
                            if (ba1.Contains(item))
                            {
                                bFound = true;
                                break;
                            }
                        }
                    }

                    if (bFound == true)
                    {
                        var poss = new Dictionary<string, Position>();
                        _PositionLock.AcquireReaderLock(Timeout.Infinite);
                        try
                        {
                            if (_positions.ContainsKey(ba1) == false)
                            {
                                this._PositionLock.ReleaseReaderLock();
                                continue;
                            }
                            _positions.TryGetValue(ba1, out poss);
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        this._PositionLock.ReleaseReaderLock();
                        foreach (var item in poss.Values)
                        {
                            if((item != null) && (item.Symbol == symbol))
                            {
                                var ord = new OrderData();

                                try
                                {
                                    var jObj = JsonConvert.DeserializeObject(objParam.ToString()) as JObject;
                                    if (jObj["UserKey3"] != null)
                                    {
                                        ord.UserKey3 = jObj["UserKey3"].ToString();
                                    }
                                }
                                catch (Exception e5)
                                {
                                    Trace.WriteLine(e5.Message + Environment.NewLine + e5.StackTrace);
                                }

                                ord.AccountId = item.AccountID;
                                ord.BrokerId = item.BrokerID;
                                ord.Exchange = item.Exchange;
                                ord.Symbol = item.Symbol;
                                ord.OrderAction = OrderAction.New;
                                // The time in force is resolved from the order-type matrix exactly
                                // as in CloseNetPositionByQty.
                                if (orderType == OrderType.None
                                    || timeInForce == TimeInForce.None)
                                {
                                    ord.OrderType = OrderType.Limit;
                                    ord.TimeInForce = TimeInForce.Rod;

                                    var strOrderMatrix = _tradeApi.GetOrderTypeMatrix(ord.BrokerId, ord.AccountId, ord.Symbol, 0).ToUpper();
                                    string[] items = strOrderMatrix.Split(';');

                                    for (int nn = 0; nn < items.Length; nn++)
                                    {
                                        var sOrderType = items[nn];
                                        if (sOrderType.IndexOf("LIMIT") != -1)
                                        {
                                            //有限價單
                                            if (sOrderType.IndexOf("ROD") != -1) { ord.TimeInForce = TimeInForce.Rod; break; }
                                            if (sOrderType.IndexOf("IOC") != -1) { ord.TimeInForce = TimeInForce.Ioc; break; }
                                            if (sOrderType.IndexOf("FOK") != -1) { ord.TimeInForce = TimeInForce.Fok; break; }
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    ord.OrderType = orderType;
                                    ord.TimeInForce = timeInForce;
                                }
                                ord.OpenClose = OpenCloseType.Reverse;

                                // The market-order check runs before the side is set. It uses only
                                // the order type, broker, account and symbol.
                                if (this.GetNoMktTransByOrderMatrix(ord))
                                {
                                    ord.SymbolType = item.SymbolType;
                                    // Doubling the absolute position size closes the position and
                                    // opens the same size the other way. A long 3 gives a sell of
                                    // 6, and a short 5 gives a buy of 10. A flat position gives 0
                                    // and is skipped at the quantity check below.
                                    ord.OrderQty = Math.Abs(item.Quantity) * 2;
                                    ord.ExtCommands = "CancelCloseWorking=3";

                                    if (item.BSType == BSType.Buy)
                                    {
                                        ord.BSType = BSType.Sell;
                                    }
                                    else
                                    {
                                        ord.BSType = BSType.Buy;
                                    }
                                    // The price helper runs after the side is chosen and receives
                                    // the "REVERSE" mode.
                                    SetFlatReversePriceByTradePreference(ord, symbol, "REVERSE");

                                    if (ord.OrderQty > 0)
                                    {
                                        var bCheck = true;
                                        if (showCancelCloseWorkingMsg == true)
                                        {
                                            if (first == true)
                                            {
                                                first = false;
                                                // The dialog is skipped when a "1" is stored under
                                                // DoNotShowCancelCloseWorkingMsg. This is the same
                                                // setting the close path uses, so one choice
                                                // silences both.
                                                if (Util.ReadString("Common", "DoNotShowCancelCloseWorkingMsg", "0", userSettingFile_appm) == "0")
                                                {
                                                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                                    {
                                                        DialogWindow dlg = new DialogWindow(false);
                                                        dlg.Height = 220;
                                                        dlg.Width = 350;
                                                        dlg.txtBlock1.Text = Func.GetResource("CommnDialogMsg.3", "是否确定反手？/n/n此操作将撤销该持仓合约的挂单和行权挂单，再以交易偏好设定的反手快捷按钮价格发出平仓和反向开仓指令，但不确保成交。").ToString().Replace("/n", Environment.NewLine);
                                                        dlg.txtBlock1.Margin = new Thickness(20, 20, 20, 20);

                                                        dlg.checkBox.Content = Func.GetResource("CommonDialogMsg.2", "下次不再提示");
                                                        dlg.checkBox.Visibility = System.Windows.Visibility.Visible;
                                                        dlg.checkBox.Margin = new Thickness(22, 0, 22, 22);
                                                        dlg.Owner = Application.Current.MainWindow;
                                                        dlg.ShowInTaskbar = true;
                                                        if (Application.Current.MainWindow.ActualHeight < 100)
                                                        {
                                                            dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                                        }
                                                        dlg.ShowDialog();
                                                        if (dlg.DialogResult == false)
                                                        {
                                                            bCheck = false;
                                                        }
                                                        if (dlg.checkBox.IsChecked == true)
                                                        {
                                                            Util.WriteString("Common", "DoNotShowCancelCloseWorkingMsg", "1", userSettingFile_appm);
                                                        }
                                                    })).Wait();
                                                }
                                            }
                                        }

                                        if (bCheck == true)
                                        {
                                            NewOrder(ord);
                                            sent = true;
                                            // A single account key returns 1 after the first
                                            // order. With several keys, continue moves on to the
                                            // next position entry for the current key.
                                            if (bas.Count == 1)
                                            {
                                                return 1;
                                            }
                                            continue;
                                        }
                                        // A declined dialog stops every remaining order and
                                        // returns 0.
                                        return 0;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logManager.Error(string.Format("[{0}] TCoreOrderService _tradeApi.ReverseNetPosition Error {1}", _shortID, e.Message));
            }

            _logManager.Debug(string.Format("[{0}] TCoreOrderService _tradeApi.ReverseNetPosition End", _shortID));

            // Returns 1 if any reverse order was sent, otherwise -1.
            return sent ? 1 : -1;
        }

        public void QueryActiveReports(string exchange, SymbolType symbolType, string brokerId, string accountId,
            HashSet<string> symbols, string txid, Action<HashSet<ExecutionReport>> callback)
        {

            // Without a report store the request is dropped after a warning, and the callback is
            // never invoked.
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryActiveReports[{1},{2},{3},{4}] txid[{5}] fail, _reportStore is null", _shortID, exchange, symbolType, brokerId, accountId, txid));
                return;
            }
            _logManager.Info(string.Format("[{0}] TCoreOrderService QueryActiveReports[{1},{2},{3},{4}] txid[{5}]", _shortID, exchange, symbolType, brokerId, accountId, txid));

            // The caller's callback is adapted by Convert and travels inside the request. Results
            // reach the caller only through it, never through a return value.
            var request = new ReportRequest
            {
                Command = ReportCommand.ActvieReportRequest,
                Exchange = exchange,
                SymbolType = symbolType,
                BrokerID = brokerId,
                Account = accountId,
                Symbols = symbols,
                TxID = txid,
                Callback = Convert(callback)
            };

            // The channel key is derived from the request itself, so the store can route it by
            // that key.
            var context = new ReportCommandContext
            {
                Key = request.ToChannelKey(),
                Value = request
            };

            // Feed hands the request to the store, and this method returns without waiting for a
            // reply.
            this._reportStore.Feed(context);
        }

        public void DeleteExtendOrder(string reportID)
        {
            _logManager.Info(string.Format("[{0}] TCoreOrderService DeleteExtendOrder: start ", _shortID));
            try
            {
                // The four extend-order methods share the first argument 2 and differ in the
                // second (0, 12, 11 or 1) and in the payload: a report ID or JSON. Exceptions are
                // logged and swallowed, so callers get no failure signal.
                _tradeApi.ExtendOrder(2, 0, reportID);
            }
            catch (Exception e)
            {
                _logManager.Error(string.Format("[{0}] TCoreOrderService _tradeApi.DeleteExtendOrder Error {1}", _shortID, e.Message));
            }
        }

        public void StopExtendOrder(string reportID)
        {
            _logManager.Info(string.Format("[{0}] TCoreOrderService StopExtendOrder: start ", _shortID));
            try
            {
                // Same call shape as DeleteExtendOrder, with 12 as the second argument and the
                // report ID as payload.
                _tradeApi.ExtendOrder(2, 12, reportID);
            }
            catch (Exception e)
            {
                _logManager.Error(string.Format("[{0}] TCoreOrderService _tradeApi.StopExtendOrder Error {1}", _shortID, e.Message));
            }
        }

        public void ActiveExtendOrder(string reportID)
        {
            _logManager.Info(string.Format("[{0}] TCoreOrderService ActiveExtendOrder: start ", _shortID));
            try
            {
                // Same call shape, with 11 as the second argument and the report ID as payload.
                _tradeApi.ExtendOrder(2, 11, reportID);
            }
            catch (Exception e)
            {
                _logManager.Error(string.Format("[{0}] TCoreOrderService _tradeApi.ActiveExtendOrder Error {1}", _shortID, e.Message));
            }
        }

        public void NewExtendOrder(ExtendOrder ord)
        {
            _logManager.Info(string.Format("[{0}] TCoreOrderService NewExtendOrder: start ", _shortID));
            try
            {
                // The extend order is sent as JSON text rather than as an object, using 1 as the
                // second argument.
                var json = Utility.SerializableToJson(ord);
                _tradeApi.ExtendOrder(2, 1, json);
            }
            catch (Exception e)
            {
                _logManager.Error(string.Format("[{0}] TCoreOrderService _tradeApi.NewExtendOrder Error {1}", _shortID, e.Message));
            }
        }

        /// <summary>
        /// Passes straight through to the trade API. The account string takes the
        /// "brokerId-accountId" form, as built in GetNoMktTransByOrderMatrix.
        /// </summary>
        public string GetNoMarketTrans(string BrokerAccount, string Symbol)
        {
            return _tradeApi.GetNoMarketTrans(BrokerAccount, Symbol);
        }

        public bool GetNoMktTransByOrderMatrix(OrderData ord)
        {
            // Returns true unless a market order has a non-empty no-market-transaction message and
            // the user explicitly declines the dialog. Limit and other order types return true
            // without any lookup.
            bool ret = true;

            if (ord.OrderType == OrderType.Market)
            {
                var noMarketTrans = _tradeApi.GetNoMarketTrans(ord.BrokerId + "-" + ord.AccountId, ord.Symbol);

                if (!string.IsNullOrEmpty(noMarketTrans))
                {
                    _logManager.Debug(this, "[GetNoMktTransByOrderMatrix] GetNoMarketTrans Account=" + ord.BrokerId + "-" + ord.AccountId + " Symbol=" + ord.Symbol + " ret=" + noMarketTrans);

                    // Wait blocks until the UI-thread delegate finishes, so ret holds the dialog
                    // outcome before it is returned.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            Window dlg = Util.ShowMarketDialogMessage(noMarketTrans, Application.Current.MainWindow, ord.Symbol);

                            if (dlg != null)
                            {
                                // A null dialog, a null DialogResult or an exception inside the
                                // delegate all leave ret true. Only an explicit false blocks the
                                // order.
                                if (dlg.DialogResult != null && (bool)dlg.DialogResult == false)
                                {
                                    ret = false;
                                }
                                else
                                {
                                    ret = true;
                                }
                            }
                            else
                            {
                                ret = true;
                            }
                        }
                        catch (Exception ex3)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, ex3.Message + Environment.NewLine + ex3.StackTrace);
                        }
                    })).Wait();
                }
            }
            return ret;
        }

        public void QueryWorkingOrderQty(string txid)
        {
            // The reply flag is set before the worker resumes, so it is already true when the
            // worker runs.
            _bReplyWorgingOrderQty = true;
            leavesqtyWorker.Resume();
        }

        public void ClearLeavesQty()
        {
            try
            {
                //<brokerID-account, <symbol, leavesqty>>
                foreach (var dct1 in _dctLeavesQty.Values)
                {
                    // Keys are copied with ToList before their values are overwritten, so the
                    // writes do not disturb the enumeration. Entries are set to zero rather than
                    // removed, and every symbol key stays in place.
                    foreach (var symbol in dct1.Keys.ToList())
                    { 
                        dct1[symbol] = 0;
                    }
                }
            }
            catch (Exception e)
            {
                _logManager.Error(string.Format("[{0}] TCoreOrderService ClearLeavesQty exception {1}", _shortID, e.ToString()));
            }

            // The worker resumes even when clearing threw, so it runs after every call.
            leavesqtyWorker.Resume();
        }
        #endregion
    }
}
