/*
 * Closes or nets out an account's holdings in one symbol by building orders from cached positions
 * and sending each through NewOrder. Both methods turn brokerID and account into one or more
 * position keys, one per sub-account for a consolidated account. They can narrow those keys with
 * list_sub_broker_acc, then fetch each key's position dictionary under the shared _PositionLock
 * reader lock and build an OrderData per matching position. CloseAllPosition closes long and short
 * lots with separate sell and buy orders, may ask the user once per call on the WPF dispatcher,
 * and returns 1, 0 or -1. LockNetPosition sends one Flat order sized by the net quantity and
 * returns nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : Puzzle.Predefine.Interfaces.Services.Order.IAccountService, Puzzle.Predefine.Interfaces.IProcessMessageService, Puzzle.Predefine.Interfaces.Services.Order.IOrderService
    {
        #region 全平
        /// <summary>
        /// 全平
        /// </summary>
        /// <param name="brokerID"></param>
        /// <param name="account"></param>
        /// <param name="symbol"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public int CloseAllPosition(string brokerID, string account, string symbol, Puzzle.Predefine.Enum.Services.Order.OrderType orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.N_A, Puzzle.Predefine.Enum.Services.Order.TimeInForce timeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.N_A, object objParam = null, List<string> list_sub_broker_acc = null, bool showCancelCloseWorkingMsg = true)
        {
            // The start line logs the broker, account and symbol exactly as given, before any
            // checks, so a call that later fails still leaves its inputs in the log.
            _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.CloseAllPosition Start {1},{2},{3}", _shortID, brokerID, account, symbol));
            // A non-empty list_sub_broker_acc restricts the accounts handled below; null or empty
            // means every account built into list_acc.
            if (list_sub_broker_acc != null && list_sub_broker_acc.Count > 0)
            {
                _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.CloseAllPosition Start list_sub_broker_acc={1}", _shortID, string.Join(",", list_sub_broker_acc)));
            }
            // The whole body sits in one try block. A symbol with fewer than three dot-separated
            // parts makes Split('.')[2] throw, which lands in the outer catch and ends with -1 and
            // no orders sent. The third part is the exchange used in every position key.
            try
            {
                // 將Symbol的字串資訊切開, 放到不同的變數
                string exchange = symbol.Split('.')[2];
                // strID joins broker and account with a hyphen, e.g. broker "B1" and account "A1"
                // give "B1-A1". This key is looked up only in _accounts, never in _positions.
                string strID = string.Format("{0}-{1}", brokerID, account);

                List<string> list_acc = new List<string>();

                // An unknown brokerID-account pair leaves list_acc empty, so nothing is sent and
                // the method returns -1.
                if (_accounts.ContainsKey(strID))
                {
                    // ta decides whether the request fans out to sub-accounts; when it does,
                    // brokerID and account no longer appear in any position key.
                    var ta = _accounts[strID];
                    // A consolidated account is expanded into one position key per sub-account, so
                    // every sub-account's holdings in this symbol are closed by the same call.
                    if (ta.AccountGroupType == Puzzle.Predefine.Domains.Services.Order.AccountGroupType.ConsolidationAccounts)
                    {
                        foreach (var subAccData in ta.SubAccounts)
                        {
                            // Each sub-account key uses that sub-account's own broker and account
                            // IDs with the exchange from the requested symbol, in the same
                            // AccountKeyFormat as the single-account key, so the lookups in
                            // _positions below treat both kinds of key alike.
                            string key = string.Format(Puzzle.Predefine.Constants.PuzzleConstant.AccountKeyFormat, exchange, subAccData.BrokerId, subAccData.AccountId);
                            list_acc.Add(key);
                        }
                    }
                    else
                    {
                        // For a plain account the key uses the caller's brokerID and account
                        // directly, so list_acc holds exactly one entry and the single-account
                        // early returns further down can apply.
                        string acckey = string.Format(Puzzle.Predefine.Constants.PuzzleConstant.AccountKeyFormat, exchange, brokerID, account);
                        list_acc.Add(acckey);
                    }
                }

                // x is true until the first position that passes the order-matrix check. It is
                // cleared before the setting is read, so the confirmation dialog is considered at
                // most once per call, however many accounts or positions follow.
                bool x = true;

                // Accounts are handled in list_acc order, which for a consolidated account is the
                // order of ta.SubAccounts.
                foreach (var acckey in list_acc)
                {
                    // Without a filter every key stays selected; with a filter a key is kept only
                    // when some filter entry is found inside it.
                    bool selected = true;
                    // Matching uses substring Contains on the whole key, so a filter entry that is
                    // part of another account's ID also selects that account.
                    if (list_sub_broker_acc != null && list_sub_broker_acc.Count > 0)
                    {
                        bool matched = false;
                        foreach (string o in list_sub_broker_acc)
                        {
                            if (acckey.Contains(o))
                            {
                                matched = true;
                                break;
                            }
                        }
                        if (matched)
                        {
                            selected = true;
                        }
                        else
                        {
                            selected = false;
                        }
                    }

                    if (selected)
                    {
                        // positions starts as an empty dictionary, so if the lookup under the lock
                        // throws before assigning it, the loop below has nothing to enumerate.
                        Dictionary<string, Puzzle.Predefine.Domains.Services.Order.Position> positions = new Dictionary<string, Puzzle.Predefine.Domains.Services.Order.Position>();
                        // 鎖定持倉
                        _PositionLock.AcquireReaderLock(-1);
                        // The reader lock taken just above is requested with a timeout of -1, so
                        // this thread waits without limit until no writer holds _PositionLock.
                        try
                        {
                            if (_positions.ContainsKey(acckey))
                            {
                                // Only the reference to the account's inner dictionary is fetched
                                // under the lock; its values are enumerated after the lock has
                                // been released.
                                _positions.TryGetValue(acckey, out positions);
                            }
                            else
                            {
                                // The lock is released here before continue, because the release
                                // after the try block is skipped on this path.
                                _PositionLock.ReleaseReaderLock();
                                continue;
                            }
                        }
                        catch (Exception ex)
                {
                    // On an exception the lock is still released by the line after this block, and
                    // positions keeps whatever value it had.
                    _logManager.Error(this, ex);
                }
                        // 解開持倉
                        _PositionLock.ReleaseReaderLock();

                        // 將持倉做一次讀取迴圈
                        foreach (Puzzle.Predefine.Domains.Services.Order.Position position in positions.Values)
                        {
                            // Null entries in an account's position dictionary are skipped without
                            // error.
                            if (position != null)
                            {
                                    // Only an exact, case-sensitive match on the full symbol
                                    // string is closed; the account's other holdings are left
                                    // untouched.
                                    if (position.Symbol == symbol)
                                    {
                                        // 複製一份為新的下單物件
                                        bool DialogResult;
                                        // A fresh OrderData is built for each matching position,
                                        // so UserKey3, price and quantity from one position never
                                        // carry over to the next.
                                        Puzzle.Predefine.Domains.Services.Order.OrderData sNewOrder = new Puzzle.Predefine.Domains.Services.Order.OrderData();
                                        try
                                        {
                                            // Only UserKey3 is taken from objParam's JSON text;
                                            // text that is not a JSON object leaves data null, and
                                            // the resulting exception is traced and ignored, so
                                            // the order goes out without UserKey3.
                                            if (objParam != null)
                                            {
                                                // objParam is read through ToString(), so it may be
                                                // a JSON string or any object whose ToString()
                                                // yields JSON object text.
                                                Newtonsoft.Json.Linq.JObject data = Newtonsoft.Json.JsonConvert.DeserializeObject(objParam.ToString()) as Newtonsoft.Json.Linq.JObject;
                                                if (data["UserKey3"] != null)
                                                {
                                                    sNewOrder.UserKey3 = data["UserKey3"].ToString();
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                        // Identity fields come from the position rather than from
                                        // the method arguments, so for a consolidated account each
                                        // order goes out under the sub-account that holds the
                                        // position.
                                        sNewOrder.AccountId = position.AccountID;
                                        sNewOrder.BrokerId = position.BrokerID;
                                        sNewOrder.Exchange = position.Exchange;
                                        sNewOrder.Symbol = position.Symbol;
                                        // Every order built here is a new order; this method never
                                        // amends or cancels an existing order itself.
                                        sNewOrder.OrderAction = Puzzle.Predefine.Enum.Services.Order.OrderAction.NEW;
                                        // If either the order type or the time in force is N_A,
                                        // both caller values are dropped: the order defaults to
                                        // Limit/ROD and the time in force is taken from the
                                        // broker's order-type matrix.
                                        if (orderType == Puzzle.Predefine.Enum.Services.Order.OrderType.N_A || timeInForce == Puzzle.Predefine.Enum.Services.Order.TimeInForce.N_A)
                                        {
                                            sNewOrder.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Limit;
                                            sNewOrder.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                                            // The matrix for this broker, account and symbol is
                                            // upper-cased before splitting on ';', so the keyword
                                            // tests below ignore case. Example: "limit ioc;market
                                            // rod" gives two entries, and the first, holding LIMIT
                                            // and IOC, sets IOC.
                                            string[] arrOrderTypeMatrice = this._tradeApi.GetOrderTypeMatrix(sNewOrder.BrokerId, sNewOrder.AccountId, sNewOrder.Symbol, 0).ToUpper().Split(';');
                                            for (int i = 0; i < arrOrderTypeMatrice.Length; ++i)
                                            {
                                                string sOrderTypeMatrix = arrOrderTypeMatrice[i];

                                                // Only the first matrix entry containing "LIMIT" is
                                                // used; its first match in the order ROD, IOC, FOK
                                                // wins, and if it names none of them the ROD default
                                                // stays.
                                                if (sOrderTypeMatrix.IndexOf("LIMIT") != -1)
                                                {
                                                    if (sOrderTypeMatrix.IndexOf("ROD") != -1)
                                                    {
                                                        sNewOrder.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                                                        break;
                                                    }
                                                    else if (sOrderTypeMatrix.IndexOf("IOC") != -1)
                                                    {
                                                        sNewOrder.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.IOC;
                                                        break;
                                                    }
                                                    else if (sOrderTypeMatrix.IndexOf("FOK") != -1)
                                                    {
                                                        sNewOrder.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.FOK;
                                                        break;
                                                    }
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // The caller's order type and time in force reach the
                                            // order only when both are set, and the broker matrix
                                            // is then not consulted at all.
                                            sNewOrder.OrderType = orderType;
                                            sNewOrder.TimeInForce = timeInForce;
                                        }
                                        // Close marks every order below as a closing order, on
                                        // both the stock path and the long/short path.
                                        sNewOrder.OpenClose = Puzzle.Predefine.Domains.Services.Order.OpenCloseType.Close;
                                        // 先檢查市場交易對應表是否支援，不支援就繼續迴圈，不支援OrderType是0的話還是會送，但送單會失敗				
                                        if ((this.GetNoMktTransByOrderMatrix(sNewOrder)))
                                        {
                                            // SymbolType is copied only after the matrix check
                                            // passes. A position that fails the check sends
                                            // nothing and leaves x untouched, so the dialog can
                                            // still appear for a later position.
                                            sNewOrder.SymbolType = position.SymbolType;
                                            DialogResult = true;
                                            if (showCancelCloseWorkingMsg == true)
                                            {
                                                if (x == true)
                                                {
                                                    x = false;
                                                    // The prompt flag is read from section "Common", key
                                                    // "DoNotShowCancelCloseWorkingMsg" in
                                                    // userSettingFile_appm, with "0" as default. Only
                                                    // the exact value "0" shows the dialog, and the
                                                    // checkbox handling below writes "1" so later calls
                                                    // skip it.
                                                    if (TCoreAPI.Util.ReadString("Common", "DoNotShowCancelCloseWorkingMsg", "0", userSettingFile_appm, "utf-8", 1024) == "0")
                                                    {
                                                        // Wait() blocks this thread until the dialog closes,
                                                        // so the DialogResult captured by the delegate is
                                                        // set before it is read below. If this method runs
                                                        // on the UI thread itself, BeginInvoke plus Wait
                                                        // would block the dispatcher the delegate needs.
                                                        System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate ()
                                                        {
                                                            try
                                                            {
                                                                // This log line shows that the dialog path was
                                                                // entered on the dispatcher thread, before the
                                                                // window is built.
                                                                _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.CloseAllPosition show alert dialog", _shortID));
                                                                TCoreAPI.DialogWindow dgTemp = new TCoreAPI.DialogWindow(false);
                                                                // The dialog size is fixed at 350 by 220 no matter
                                                                // which message text ends up in it.
                                                                dgTemp.Height = 220;
                                                                dgTemp.Width = 350;
                                                                // The text is looked up by resource key with the
                                                                // given Chinese text as fallback, and each "/n"
                                                                // marker becomes Environment.NewLine. This general
                                                                // close-all wording stays when the order type or
                                                                // time in force was left N_A.
                                                                dgTemp.txtBlock1.Text = I4Framework.Func.GetResource("CommonDialogMsg.10", "是否确定平仓？/n/n此操作将撤销持仓合约的挂单和行权挂单，再以交易偏好设定 期权/期货的平仓快捷按钮价格发出平仓指令，现货以全卖快捷按钮价格发出卖出指令，但不确保成交。").ToString().Replace("/n", Environment.NewLine);
                                                                // With an explicit order type and time in force, the
                                                                // text is replaced by a wording chosen from the
                                                                // symbol prefix.
                                                                if (orderType != Puzzle.Predefine.Enum.Services.Order.OrderType.N_A && timeInForce != Puzzle.Predefine.Enum.Services.Order.TimeInForce.N_A)
                                                                {
                                                                    // Symbols starting with "TC.S" get the sell-all
                                                                    // wording and all others the close wording; the
                                                                    // quantity logic below tests the prefix "TC.S."
                                                                    // instead.
                                                                    if (symbol.StartsWith("TC.S"))
                                                                    {
                                                                        dgTemp.txtBlock1.Text = I4Framework.Func.GetResource("CommonDialogMsg.6", "是否确定全卖？/n/n此操作将撤销该持仓合约的挂单，再以交易偏好设定的全卖快捷按钮价格发出卖出指令，但不确保成交。").ToString().Replace("/n", Environment.NewLine);
                                                                    }
                                                                    else
                                                                    {
                                                                        dgTemp.txtBlock1.Text = I4Framework.Func.GetResource("CommonDialogMsg.11", "是否确定平仓？/n/n此操作将撤销该持仓合约的挂单和行权挂单，再以交易偏好设定的平仓快捷按钮价格发出平仓指令，但不确保成交。").ToString().Replace("/n", Environment.NewLine);
                                                                    }
                                                                }
                                                                dgTemp.txtBlock1.Margin = new System.Windows.Thickness(20);
                                                                // The checkbox label also comes from resources, with
                                                                // its own fallback text.
                                                                dgTemp.checkBox.Content = I4Framework.Func.GetResource("CommonDialogMsg.2", "下次不再提示");
                                                                dgTemp.checkBox.Visibility = System.Windows.Visibility.Visible;
                                                                dgTemp.checkBox.Margin = new System.Windows.Thickness(22, 0, 22, 22);
                                                                // Owning the dialog by the main window keeps it in
                                                                // front of that window, and ShowInTaskbar still
                                                                // gives it its own taskbar entry.
                                                                dgTemp.Owner = System.Windows.Application.Current.MainWindow;
                                                                dgTemp.ShowInTaskbar = true;
                                                                // When the main window's ActualHeight is under 100,
                                                                // the dialog is centred on the screen instead of
                                                                // taking its default placement.
                                                                if (System.Windows.Application.Current.MainWindow.ActualHeight < 100)
                                                                {
                                                                    dgTemp.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                                                }
                                                                // ShowDialog blocks inside the dispatcher callback
                                                                // until the user closes the window, and its result
                                                                // is read right after it returns.
                                                                dgTemp.ShowDialog();
                                                                // A null DialogResult (window closed without a
                                                                // button) counts as confirmation here; only an
                                                                // explicit false sets DialogResult to false and
                                                                // stops the sends.
                                                                if (dgTemp.DialogResult != false)
                                                                {
                                                                    _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.CloseAllPosition show alert dialog --> ok", _shortID));
                                                                }
                                                                else
                                                                {
                                                                    _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.CloseAllPosition show alert dialog --> cancel", _shortID));
                                                                    // In this branch dgTemp.DialogResult is false, so
                                                                    // the comparison with true yields false and this
                                                                    // line can only clear DialogResult.
                                                                    DialogResult = dgTemp.DialogResult == true;
                                                                }
                                                                // The checkbox is honoured whether the user
                                                                // confirmed or cancelled, so ticking it and
                                                                // cancelling still hides the prompt on later calls.
                                                                if (dgTemp.checkBox.IsChecked == true)
                                                                {
                                                                    TCoreAPI.Util.WriteString("Common", "DoNotShowCancelCloseWorkingMsg", "1", userSettingFile_appm, "utf-8");
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // An exception while building or showing the dialog
                                                                // is logged and leaves DialogResult true, so the
                                                                // orders below are still sent.
                                                                _logManager.Error(this, ex);
                                                            }
                                                        })).Wait();
                                                    }
                                                }
                                            }

                                            // DialogResult stays true when no prompt is shown,
                                            // which happens when showCancelCloseWorkingMsg is
                                            // false, when this is not the first order, or when the
                                            // user disabled the prompt.
                                            if (DialogResult)
                                            {
                                                int iOrderQty;
                                                // For "TC.S." symbols the whole of LongAvailable
                                                // plus WorkingShort is sold in one order; positions
                                                // with zero or less to sell are skipped and never
                                                // count toward the single-account return.
                                                if (position.Symbol.StartsWith("TC.S."))
                                                {
                                                    // Example: LongAvailable 5 and WorkingShort 2 give
                                                    // one sell order for 7 lots.
                                                    iOrderQty = position.LongAvailable + position.WorkingShort;
                                                    // 可平數量為0，表示該持倉商品已經全數出清，所以再往下判斷
                                                    sNewOrder.ExtCommands = "CancelCloseWorking=2";
                                                    if (iOrderQty <= 0)
                                                    {
                                                        continue;
                                                    }
                                                    sNewOrder.BSType = Puzzle.Predefine.Domains.Services.Order.BSType.Sell;
                                                    // The price comes from the trade preference for the
                                                    // "FLAT" action on the requested symbol, and the
                                                    // call is made after BSType has been set to Sell.
                                                    this.SetFlatReversePriceByTradePreference(sNewOrder, symbol, "FLAT");
                                                    // iOrderQty is already positive at this point, so
                                                    // Math.Abs leaves it unchanged.
                                                    sNewOrder.OrderQty = Math.Abs(iOrderQty);
                                                    this.NewOrder(sNewOrder);
                                                    // continue moves to the next position of the same
                                                    // account; the stock path has no return of its own,
                                                    // so after the last position the loops end at the
                                                    // final return.
                                                    continue;
                                                }
                                                bool sflat = false;
                                                bool lflat = false;
                                                // Long and Short start from the summed quantities
                                                // per side. A value that drops to zero or below
                                                // after the combination step fails the > 0 tests
                                                // below and sends nothing for that side.
                                                int Long = position.SumLongQty;
                                                int Short = position.SumShortQty;
                                                // For SSE and SZSE symbols, quantities held in
                                                // combination positions are taken out first, so only
                                                // uncombined lots are closed. Example: SumLongQty 10
                                                // with CombLongPosition 4 sells 6.
                                                if (position.Symbol.Contains(".SSE.") || position.Symbol.Contains(".SZSE."))
                                                {
                                                    // Only positive combination counts are subtracted;
                                                    // zero or negative counts leave the sums unchanged.
                                                    if (position.CombLongPosition > 0)
                                                    {
                                                        Long -= position.CombLongPosition;
                                                    }

                                                    if (position.CombShortPosition > 0)
                                                    {
                                                        Short -= position.CombShortPosition;
                                                    }
                                                }

                                                if (Long > 0)
                                                {
                                                    // sflat means long lots exist and are closed by
                                                    // selling; lflat means short lots are closed by
                                                    // buying.
                                                    sflat = true;
                                                }
                                                if (Short > 0)
                                                {
                                                    lflat = true;
                                                }

                                                // When neither side has a positive remaining
                                                // quantity, none of the three branches runs and the
                                                // position is passed over without any log.
                                                if (sflat && lflat)
                                                {
                                                    // The same order object is sent twice, first as a
                                                    // sell for Long and then as a buy for Short; each
                                                    // field is set again before the second NewOrder.
                                                    sNewOrder.ExtCommands = "CancelCloseWorking=1";
                                                    sNewOrder.BSType = Puzzle.Predefine.Domains.Services.Order.BSType.Sell;
                                                    this.SetFlatReversePriceByTradePreference(sNewOrder, symbol, "FLAT");
                                                    sNewOrder.OrderQty = Long;
                                                    // The sell for Long goes out before the buy for
                                                    // Short. Both carry CancelCloseWorking=1 rather than
                                                    // the =2 used when only one side is closed.
                                                    this.NewOrder(sNewOrder);

                                                    sNewOrder.BSType = Puzzle.Predefine.Domains.Services.Order.BSType.Buy;
                                                    this.SetFlatReversePriceByTradePreference(sNewOrder, symbol, "FLAT");
                                                    sNewOrder.OrderQty = Short;
                                                    // Between the two sends only BSType, the preference
                                                    // price and OrderQty are reassigned; ExtCommands,
                                                    // OpenClose, account and symbol keep the values set
                                                    // before the first send.
                                                    this.NewOrder(sNewOrder);

                                                    // With a single account the method returns 1 right
                                                    // after the first order set for the symbol. With
                                                    // several accounts it keeps going and finally
                                                    // returns -1, the same value the exception path
                                                    // gives.
                                                    if (list_acc.Count == 1)
                                                    {
                                                        return 1;
                                                    }
                                                }
                                                else if (sflat)
                                                {
                                                    // A long-only position sells its Long lots. Example:
                                                    // SumLongQty 8 and SumShortQty 0 send one sell for
                                                    // 8.
                                                    sNewOrder.ExtCommands = "CancelCloseWorking=2";
                                                    sNewOrder.BSType = Puzzle.Predefine.Domains.Services.Order.BSType.Sell;
                                                    this.SetFlatReversePriceByTradePreference(sNewOrder, symbol, "FLAT");
                                                    sNewOrder.OrderQty = Long;
                                                    this.NewOrder(sNewOrder);

                                                    if (list_acc.Count == 1)
                                                    {
                                                        return 1;
                                                    }
                                                }
                                                else if (lflat)
                                                {
                                                    // A short-only position buys back its Short lots.
                                                    // Example: SumShortQty 3 with no long lots sends one
                                                    // buy for 3.
                                                    sNewOrder.ExtCommands = "CancelCloseWorking=2";
                                                    sNewOrder.BSType = Puzzle.Predefine.Domains.Services.Order.BSType.Buy;
                                                    this.SetFlatReversePriceByTradePreference(sNewOrder, symbol, "FLAT");
                                                    sNewOrder.OrderQty = Short;
                                                    this.NewOrder(sNewOrder);

                                                    if (list_acc.Count == 1)
                                                    {
                                                        return 1;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // A cancelled dialog returns 0 at once, so no
                                                // position in any remaining account is closed,
                                                // including those after the first matching one.
                                                return 0;
                                            }
                                        }
                                    }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here, not the stack trace, and control
                // falls through to the end log and the -1 below.
                _logManager.Error(string.Format("[{0}] TCoreOrderService _tradeApi.CloseAllPosition Error {1}", _shortID, ex.Message));
            }
            // The end line is logged at debug level and only on paths that reach the bottom; the
            // early returns of 1 and 0 skip it.
            _logManager.Debug(string.Format("[{0}] TCoreOrderService _tradeApi.CloseAllPosition End", _shortID));
            // -1 is returned both when nothing matched and when a consolidated account closed
            // positions, so callers cannot tell those apart from this value alone.
            return -1;
        }
        #endregion

        #region 部位鎖定
        /// <summary>
        /// 部位鎖定
        /// </summary>
        /// <param name="brokerID"></param>
        /// <param name="account"></param>
        /// <param name="symbol"></param>
        public void LockNetPosition(string brokerID, string account, string symbol, Puzzle.Predefine.Enum.Services.Order.OrderType orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.N_A, Puzzle.Predefine.Enum.Services.Order.TimeInForce timeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.N_A, object objParam = null, List<string> list_sub_broker_acc = null)
        {
            // There is no confirmation dialog, return value or early exit here, so every selected
            // account and every matching position is processed.
            _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.LockNetPosition Start {1},{2},{3}", _shortID, brokerID, account, symbol));
            // As in CloseAllPosition, a symbol without a third dot-separated part throws inside
            // this try and ends the call with only an error log.
            try
            {
                // 將Symbol的字串資訊切開, 放到不同的變數
                string exchange = symbol.Split('.')[2];
                // This is the same hyphenated key into _accounts. An unknown pair leaves list_acc
                // empty, and the method then only logs its start and end.
                string strID = string.Format("{0}-{1}", brokerID, account);

                List<string> list_acc = new List<string>();

                if (_accounts.ContainsKey(strID))
                {
                    var ta = _accounts[strID];
                    // A consolidated account expands to one key per sub-account using the exchange
                    // from symbol, so the net position in each sub-account is flattened
                    // separately.
                    if (ta.AccountGroupType == Puzzle.Predefine.Domains.Services.Order.AccountGroupType.ConsolidationAccounts)
                    {
                        foreach (var subAccData in ta.SubAccounts)
                        {
                            string key = string.Format(Puzzle.Predefine.Constants.PuzzleConstant.AccountKeyFormat, exchange, subAccData.BrokerId, subAccData.AccountId);
                            list_acc.Add(key);
                        }
                    }
                    else
                    {
                        string acckey = string.Format(Puzzle.Predefine.Constants.PuzzleConstant.AccountKeyFormat, exchange, brokerID, account);
                        list_acc.Add(acckey);
                    }
                }


                // The filter below keeps a key when any list_sub_broker_acc entry occurs anywhere
                // inside it, the same substring rule CloseAllPosition uses.
                foreach (var acckey in list_acc)
                {
                    bool selected = true;
                    if (list_sub_broker_acc != null && list_sub_broker_acc.Count > 0)
                    {
                        bool matched = false;
                        foreach (string o in list_sub_broker_acc)
                        {
                            if (acckey.Contains(o))
                            {
                                matched = true;
                                break;
                            }
                        }
                        if (matched)
                        {
                            selected = true;
                        }
                        else
                        {
                            selected = false;
                        }
                    }

                    if (selected)
                    {
                        // positions begins empty, so an exception before the lookup assigns it
                        // leaves nothing to enumerate for this account.
                        Dictionary<string, Puzzle.Predefine.Domains.Services.Order.Position> positions = new Dictionary<string, Puzzle.Predefine.Domains.Services.Order.Position>();
                        // 鎖定持倉
                        _PositionLock.AcquireReaderLock(-1);
                        // The reader lock acquired just above also uses the -1 timeout and waits
                        // without limit for any writer to finish.
                        try
                        {
                            if (_positions.ContainsKey(acckey))
                            {
                                _positions.TryGetValue(acckey, out positions);
                            }
                            else
                            {
                                // The missing-key path releases the reader lock itself, because
                                // continue skips the release that follows this block.
                                _PositionLock.ReleaseReaderLock();
                                continue;
                            }
                        }
                        catch (Exception ex)
                {
                    // An exception during the lookup is logged, and the release after this block
                    // still runs, so the lock is not left held.
                    _logManager.Error(this, ex);
                }

                        // 解開持倉
                        _PositionLock.ReleaseReaderLock();

                        // 將持倉做一次讀取迴圈
                        foreach (Puzzle.Predefine.Domains.Services.Order.Position _position in positions.Values)
                        {
                            // Null entries in the account's dictionary are skipped.
                            if (_position != null)
                            {
                                    // Only the exact symbol string is flattened; the account's
                                    // other holdings are not touched.
                                    if (_position.Symbol == symbol)
                                    {
                                        // 複製一份為新的下單物件
                                        Puzzle.Predefine.Domains.Services.Order.OrderData sNewOrder = new Puzzle.Predefine.Domains.Services.Order.OrderData();
                                        try
                                        {
                                            if (objParam != null)
                                            {
                                                // Only UserKey3 is copied from objParam's JSON text.
                                                // Text that does not parse to a JSON object is
                                                // traced and ignored, and the order is still sent.
                                                Newtonsoft.Json.Linq.JObject data = Newtonsoft.Json.JsonConvert.DeserializeObject(objParam.ToString()) as Newtonsoft.Json.Linq.JObject;
                                                if (data["UserKey3"] != null)
                                                {
                                                    sNewOrder.UserKey3 = data["UserKey3"].ToString();
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                        // Identity fields come from the position, so each
                                        // sub-account of a consolidated account gets its own order
                                        // under its own IDs.
                                        sNewOrder.AccountId = _position.AccountID;
                                        sNewOrder.BrokerId = _position.BrokerID;
                                        sNewOrder.Exchange = _position.Exchange;
                                        sNewOrder.Symbol = _position.Symbol;
                                        sNewOrder.OrderAction = Puzzle.Predefine.Enum.Services.Order.OrderAction.NEW;
                                        // Same fallback as in CloseAllPosition, but the default is
                                        // Market/ROD and the time in force comes from the first
                                        // matrix entry containing "MARKET".
                                        if (orderType == Puzzle.Predefine.Enum.Services.Order.OrderType.N_A || timeInForce == Puzzle.Predefine.Enum.Services.Order.TimeInForce.N_A)
                                        {
                                            // Market is the default order type here, unlike the
                                            // Limit default CloseAllPosition uses.
                                            sNewOrder.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Market;
                                            sNewOrder.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                                            // The broker matrix is upper-cased and split on ';' so
                                            // the MARKET, ROD, IOC and FOK tests ignore case.
                                            string[] arrOrderTypeMatrice = this._tradeApi.GetOrderTypeMatrix(sNewOrder.BrokerId, sNewOrder.AccountId, sNewOrder.Symbol, 0).ToUpper().Split(';');
                                            for (int i = 0; i < arrOrderTypeMatrice.Length; ++i)
                                            {
                                                string sOrderTypeMatrix = arrOrderTypeMatrice[i];

                                                if (sOrderTypeMatrix.IndexOf("MARKET") != -1)
                                                {
                                                    if (sOrderTypeMatrix.IndexOf("ROD") != -1)
                                                    {
                                                        sNewOrder.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                                                        break;
                                                    }
                                                    else if (sOrderTypeMatrix.IndexOf("IOC") != -1)
                                                    {
                                                        sNewOrder.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.IOC;
                                                        break;
                                                    }
                                                    else if (sOrderTypeMatrix.IndexOf("FOK") != -1)
                                                    {
                                                        sNewOrder.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.FOK;
                                                        break;
                                                    }
                                                    // This break ends the scan at the first MARKET entry
                                                    // even when it names no time in force, leaving the
                                                    // ROD default.
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // The caller's values are used unchanged only when
                                            // both are set, without reading the matrix.
                                            sNewOrder.OrderType = orderType;
                                            sNewOrder.TimeInForce = timeInForce;
                                        }
                                        // Flat open/close type with CancelCloseWorking=4 sends one
                                        // order against the net Quantity, unlike CloseAllPosition,
                                        // which closes the long and short sides separately.
                                        sNewOrder.OpenClose = Puzzle.Predefine.Domains.Services.Order.OpenCloseType.Flat;
                                            // 先檢查市場交易<->送單對應表是否支援，不支援就繼續迴圈，不支援OrderType是0的話還是會送，但送單會失敗				
                                            if ((this.GetNoMktTransByOrderMatrix(sNewOrder)))
                                            {
                                                // Only a non-zero net quantity sends anything.
                                                // Example: Quantity -3 buys 3, and Quantity 5 sells
                                                // 5.
                                                if (_position.Quantity != 0)
                                                {
                                                    // The sign of the net quantity picks the side: a
                                                    // positive net is sold, a negative net is bought
                                                    // back.
                                                    if (_position.Quantity > 0)
                                                    {
                                                        sNewOrder.BSType = Puzzle.Predefine.Domains.Services.Order.BSType.Sell;
                                                    }
                                                    else if (_position.Quantity < 0)
                                                    {
                                                        sNewOrder.BSType = Puzzle.Predefine.Domains.Services.Order.BSType.Buy;
                                                    }
                                                    // The preference price is filled for the "FLAT"
                                                    // action after the side is known, and SymbolType is
                                                    // copied from the position.
                                                    this.SetFlatReversePriceByTradePreference(sNewOrder, symbol, "FLAT");
                                                    sNewOrder.SymbolType = _position.SymbolType;
                                                    // CancelCloseWorking=4 is the value this path always
                                                    // sends, distinct from the 1 and 2 used by
                                                    // CloseAllPosition.
                                                    sNewOrder.ExtCommands = "CancelCloseWorking=4";
                                                    // The order size is the magnitude of the net
                                                    // quantity, and the side chosen above carries the
                                                    // direction.
                                                    sNewOrder.OrderQty = Math.Abs(_position.Quantity);
                                                    if (sNewOrder.OrderQty != 0)
                                                    {
                                                        // Each matching position produces at most one order,
                                                        // and the loop then continues with the account's
                                                        // remaining positions.
                                                        this.NewOrder(sNewOrder);
                                                    }
                                                }
                                            }
                                    }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception anywhere ends the whole call, so accounts after the failing one are
                // not processed; only the message text is logged.
                _logManager.Error(string.Format("[{0}] TCoreOrderService _tradeApi.LockNetPosition Error {1}", _shortID, ex.Message));
            }
            // The end line is logged at debug level on every path, since this method has no early
            // return.
            _logManager.Debug(string.Format("[{0}] TCoreOrderService _tradeApi.LockNetPosition End", _shortID));
        }
        #endregion
    }

}
