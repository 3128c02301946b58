/*
 * Turns the application's order records into calls on the TCore trading API. Single orders become
 * API order objects sent with NewOrder2, spread orders become a JSON object sent with
 * NewSpreadOrder, and working orders can have a market order switched to a limit order or have
 * their time in force changed. NewOrder classifies the symbol by prefix, refuses index contracts
 * with a dialog and builds the group sub-account string, then builds the order object on a worker
 * thread through GenTCoreNOPFutOpt or GenTCoreNOPStock and sends it. NewOrder and NewSpreadOrder
 * do nothing when _tradeApi or _orderWorkSet is null. Failures are logged through _logManager, and
 * negative API results are shown in a modal dialog posted to the WPF dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using TCoreAPI;
using Puzzle.Predefine.Interfaces;
using System.IO;
using Puzzle.Predefine.Interfaces.Services.Order;
using System.Windows;
using Puzzle.Predefine.Interfaces.Services.Quote;
using TCTradeWrapperAPILib;
using I4Framework;
using Puzzle.Predefine.Interfaces.Infrastructure;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// 產生下單交易API物件 - 期貨適用
        /// </summary>
        /// <param name="ordData">下單資料</param>
        /// <returns></returns>
        protected NOPFutOpt GenTCoreNOPFutOpt(Puzzle.Predefine.Domains.Services.Order.OrderData ordData, string strSubOrdData)
        {
            // The object is obtained before the try block so the catch can discard it. On any
            // exception while filling it, the method returns null, and NewOrder treats a null
            // order object as "send nothing".
            NOPFutOpt newOrder = GetNOPFutOptItem();
            try
            {
                newOrder.Symbol = ordData.Symbol;
                newOrder.BrokerID = ordData.BrokerId;
                newOrder.Account = ordData.AccountId;
                newOrder.OrderType = (int)ordData.OrderType;

                // Each optional price string is converted through the symbol-specific
                // ConvertPriceFromOrderDataPrice only when it is non-empty. An empty DisplayPrice,
                // StopPrice or TouchPrice leaves that property as GetNOPFutOptItem returned it.
                if (!string.IsNullOrEmpty(ordData.DisplayPrice))
                {
                    newOrder.Price = ConvertPriceFromOrderDataPrice(ordData.Symbol, ordData.DisplayPrice);
                }
                if (!string.IsNullOrEmpty(ordData.StopPrice))
                {
                    newOrder.StopPrice = ConvertPriceFromOrderDataPrice(ordData.Symbol, ordData.StopPrice);
                }
                if (!string.IsNullOrEmpty(ordData.TouchPrice))
                {
                    newOrder.TouchPrice = ConvertPriceFromOrderDataPrice(ordData.Symbol, ordData.TouchPrice);
                }
                newOrder.TimeInForce = GetTCoreTimeInForce(ordData.TimeInForce);
                newOrder.OrderQty = ordData.OrderQty;
                // Side is encoded as 1 for Buy and 2 for every other BSType, so any value that is
                // not Buy is sent as a sell.
                newOrder.Side = Puzzle.Predefine.Domains.Services.Order.BSType.Buy.Equals(ordData.BSType) ? 1 : 2;

                var openClose = ordData.OpenClose;

                // A sell tagged DayTrade is sent with the Sell open/close type. For example,
                // BSType Sell with OpenClose DayTrade yields GetTCorePositionEffect(Sell), while
                // Buy with DayTrade keeps DayTrade. Working on the local copy leaves
                // ordData.OpenClose itself unchanged.
                if (ordData.BSType == Puzzle.Predefine.Domains.Services.Order.BSType.Sell && openClose == Puzzle.Predefine.Domains.Services.Order.OpenCloseType.DayTrade)
                {
                    openClose = Puzzle.Predefine.Domains.Services.Order.OpenCloseType.Sell;
                }

                newOrder.PositionEffect = GetTCorePositionEffect(openClose);
                newOrder.Synthetic = ordData.Synthetic;
                newOrder.UserKey1 = ordData.UserKey1;
                newOrder.UserKey2 = ordData.UserKey2;
                newOrder.UserKey3 = ordData.UserKey3;
                newOrder.Strategy = ordData.Strategy;
                newOrder.SlicedType = ordData.SlicedType;
                newOrder.DiscloseQty = ordData.DiscloseQty;
                newOrder.Variance = ordData.Variance;
                newOrder.Interval = ordData.Interval;
                newOrder.LeftoverAction = ordData.LeftoverAction;
                newOrder.GroupID = ordData.GroupID;
                newOrder.GroupType = ordData.GroupType;
                newOrder.Breakeven = ordData.Breakeven;
                newOrder.BreakevenOffset = ordData.BreakevenOffset;
                newOrder.TrailingField = ordData.TrailingField;
                newOrder.TrailingType = ordData.TrailingType;
                newOrder.TrailingAmount = ordData.TrailingAmount;
                newOrder.TouchField = ordData.TouchField;
                newOrder.TouchCondition = ordData.TouchCondition;
                string extCommands = ordData.ExtCommands;

                // The sub-account string that NewOrder builds for group accounts is placed in
                // front of the caller's ExtCommands, separated by ';'. For example, strSubOrdData
                // "S" with ExtCommands "X" gives "S;X", and an empty strSubOrdData gives just "X".
                // A null extCommands formats as an empty string.
                if (string.IsNullOrEmpty(strSubOrdData))
                {
                    newOrder.ExtCommands = string.Format("{0}", extCommands);
                }
                else
                {
                    newOrder.ExtCommands = string.Format("{0};{1}", strSubOrdData, extCommands);
                }


                //優步下單
                if (ordData.AutoAdditional)
                {
                    newOrder.ChasePrice = "AdditionalOrder";
                }

                //新版優步 
                if (!String.IsNullOrEmpty(ordData.ChasePrice))
                {
                    newOrder.ChasePrice = ordData.ChasePrice;
                }

                newOrder.SpreadType = ordData.SpreadType;
                newOrder.DayTrade = ordData.DayTrade;

                // Extra string fields are copied under their own keys. TouchPrice2 is the
                // exception: it goes through the same price conversion as the other prices before
                // it is stored.
                foreach (var key in ordData.dict_ExtraStr.Keys)
                {
                    if (key == "TouchPrice2")
                    {
                        var tempTouchPrice = ConvertPriceFromOrderDataPrice(ordData.Symbol, ordData.dict_ExtraStr[key]);
                        newOrder.SetExtraStr(key, tempTouchPrice);
                        continue;
                    }


                    newOrder.SetExtraStr(key, ordData.dict_ExtraStr[key]);
                }
            }
            catch (System.Exception ex)
            {
                // Errors here go to the Trace listeners rather than _logManager. The half-filled
                // object is dropped so that it is never sent.
                System.Diagnostics.Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
                newOrder = null;
            }

            return newOrder;
        }




        /// <summary>
        /// API回應訊息
        /// </summary>
        /// <param name="errID"></param>
        /// <returns></returns>
        public static string GetTCoreAPIReturnErrorDescription(int errID)
        {
            // Maps a TCore API return code to a display message. Any code not listed, including
            // positive values other than 0, falls through to the generic unknown-error text.
            // NewOrder and ChangeMarketOrder use Util.GetNewOrderErrorMsg rather than this table.
            switch (errID)
            {
                case 0:
                    return "请求发送成功";
                case -10:
                    return "Unknow Error";
                case -11:
                    return "买卖别不对";
                case -12:
                    return "複式单商品代码解晰错误";
                case -13:
                    return "下单帐号, 不可下此交易所商品";
                case -14:
                    return "下单错误, 不支援的价格或 OrderType 或 TimeInForce";
                case -15:
                    return "不支援证券下单";
                case -20:
                    return "连线未建立";
                case -22:
                    return "价格的TickSize错误";
                case -23:
                    return "下单数量超过该商品的上下限";
                case -24:
                    return "下单数量错误";
                case -25:
                    return "价格不能小于0";
                default:
                    return "未知错误!!";
            }
        }

        /// <summary>
        /// 是否為集團交易帳號
        /// </summary>
        /// <param name="BrokerId"></param>
        /// <param name="AccountId"></param>
        /// <returns></returns>
        protected bool IsGroupAccount(string BrokerId, string AccountId)
        {
            // Accounts are keyed as "BrokerId-AccountId". For example, broker "B" with account "A"
            // looks up "B-A", the same form that NewSpreadOrder builds for its leg accounts.
            string accountKey = string.Format("{0}-{1}", BrokerId, AccountId);
            // The reader lock is taken with an infinite timeout (-1), so concurrent readers
            // proceed together while writer locks on _AccountLock are excluded. Both return paths
            // release it before returning.
            this._AccountLock.AcquireReaderLock(-1);
            if (this._accounts.ContainsKey(accountKey) && Puzzle.Predefine.Domains.Services.Order.AccountGroupType.Group == this._accounts[accountKey].AccountGroupType)
            {
                this._AccountLock.ReleaseReaderLock();
                return true;
            }
            this._AccountLock.ReleaseReaderLock();
            return false;
        }

        /// <summary>
        /// 下價差單
        /// </summary>
        /// <param name="ordData"></param>
        protected void NewSpreadOrder(Puzzle.Predefine.Domains.Services.Order.SpreadOrderData ordData)
        {
            try
            {
                // 如果 _tradeApi 是 null 或者 _orderWorkSet 是 null，则表示下单组件未初始化或者网络连线有问题
                if (_tradeApi != null && _orderWorkSet != null)
                {
                    // Optional fields are added only when they hold values, so the JSON sent to
                    // NewSpreadOrder omits keys for empty inputs.
                    Newtonsoft.Json.Linq.JObject jo = new Newtonsoft.Json.Linq.JObject();

                    // If any per-leg account A through E is set, the per-leg broker and account
                    // keys are sent and the single BrokerId/AccountId pair is not used. Otherwise
                    // that single pair is sent as BrokerID and Account.
                    if (!string.IsNullOrEmpty(ordData.AccountA) || !string.IsNullOrEmpty(ordData.AccountB) || !string.IsNullOrEmpty (ordData.AccountC) || !string.IsNullOrEmpty(ordData.AccountD) || !string.IsNullOrEmpty (ordData.AccountE))
                    {
                        if (!String.IsNullOrEmpty(ordData.BrokerA))
                        {
                            jo["BrokerIDA"] = ordData.BrokerA;
                        }
                        if (!String.IsNullOrEmpty(ordData.BrokerB))
                        {
                            jo["BrokerIDB"] = ordData.BrokerB;
                        }
                        if (!String.IsNullOrEmpty(ordData.BrokerC))
                        {
                            jo["BrokerIDC"] = ordData.BrokerC;
                        }
                        if (!String.IsNullOrEmpty(ordData.BrokerD))
                        {
                            jo["BrokerIDD"] = ordData.BrokerD;
                        }
                        if (!String.IsNullOrEmpty(ordData.BrokerE))
                        {
                            jo["BrokerIDE"] = ordData.BrokerE;
                        }

                        if (ordData.AccountA != null && ordData.AccountA != "")
                        {
                            jo["AccountA"] = ordData.AccountA;
                        }
                        if (ordData.AccountB != null && ordData.AccountB != "")
                        {
                            jo["AccountB"] = ordData.AccountB;
                        }
                        if (ordData.AccountC != null && ordData.AccountC != "")
                        {
                            jo["AccountC"] = ordData.AccountC;
                        }
                        if (ordData.AccountD != null && ordData.AccountD != "")
                        {
                            jo["AccountD"] = ordData.AccountD;
                        }
                        if (ordData.AccountE != null && ordData.AccountE != "")
                        {
                            jo["AccountE"] = ordData.AccountE;
                        }
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(ordData.BrokerId))
                        {
                            jo["BrokerID"] = ordData.BrokerId;
                        }

                        if (ordData.AccountId != null && ordData.AccountId != "")
                        {
                            jo["Account"] = ordData.AccountId;
                        }
                    }

                    // The symbol is sent under the key "Symbool". Changing the key name changes
                    // the JSON that _tradeApi.NewSpreadOrder receives.
                    jo["Symbool"] = ordData.Symbol;

                    // As with single orders, Buy maps to "1" and every other side maps to "2".
                    // Here the value is sent as a string.
                    jo["Side"] = ordData.BSType == Puzzle.Predefine.Domains.Services.Order.BSType.Buy ? "1" : "2";


                    jo["OrderQty"] = ordData.OrderQty.ToString();

                    // MaxOrderQty, OrderInterval and TransferPosType are sent only when positive.
                    // OrderQty and TransferBasis are always sent, even when zero.
                    if (ordData.MaxOrderQty > 0)
                    {
                        jo["MaxOrderQty"] = ordData.MaxOrderQty.ToString();
                    }

                    if (ordData.OrderInterval > 0)
                    {
                        jo["OrderInterval"] = ordData.OrderInterval.ToString();
                    }

                    jo["Price"] = ordData.Price;

                    if (ordData.TransferPosType > 0)
                    {
                        jo["TransferPosType"] = ordData.TransferPosType.ToString();
                    }

                    jo["TransferBasis"] = ordData.TransferBasis.ToString();

                    string strStrategy = "";

                    //取出策略

                    if (!string.IsNullOrEmpty(ordData.SpreadGuid))
                    {

                        // The ini file is looked up in the folder of the entry executable, not in
                        // the current working directory.
                        FileInfo fileInfo = new FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
                        string fileDir = fileInfo.Directory.FullName;
                        string iniPath = fileDir + @"\OrderSpread.ini";
                        strStrategy = Util.ReadString(ordData.SpreadGuid, "Name", "", iniPath);

                        // The chase count is placed in a pipe-separated ChasePrice value. For
                        // example, ChaseTimes 3 produces "x|3|X|X".
                        jo["ChasePrice"] = "x|" + ordData.ChaseTimes.ToString() + "|X|X";

                        //重組為帳號清單，以便查詢有無此交易帳號

                        var accountList = new List<string> { };


                        // A leg is checked only when it has both a broker and an account. A leg
                        // with an account but no broker is still written into the JSON above but
                        // is not verified here.
                        if (!string.IsNullOrEmpty(ordData.BrokerA) && !string.IsNullOrEmpty(ordData.AccountA))
                        {
                            accountList.Add(ordData.BrokerA + "-" + ordData.AccountA);
                        }
                        if (!string.IsNullOrEmpty(ordData.BrokerB) && !string.IsNullOrEmpty(ordData.AccountB))
                        {
                            accountList.Add(ordData.BrokerB + "-" + ordData.AccountB);
                        }
                        if (!string.IsNullOrEmpty(ordData.BrokerC) && !string.IsNullOrEmpty(ordData.AccountC))
                        {
                            accountList.Add(ordData.BrokerC + "-" + ordData.AccountC);
                        }
                        if (!string.IsNullOrEmpty(ordData.BrokerD) && !string.IsNullOrEmpty(ordData.AccountD))
                        {
                            accountList.Add(ordData.BrokerD + "-" + ordData.AccountD);
                        }
                        if (!string.IsNullOrEmpty(ordData.BrokerE) && !string.IsNullOrEmpty(ordData.AccountE))
                        {
                            accountList.Add(ordData.BrokerE + "-" + ordData.AccountE);
                        }

                        //如果沒有帳號，就不要送單
                        if (accountList.Count == 0 )
                        {
                            // With a SpreadGuid but no complete broker/account leg, the spread
                            // order is dropped. An info log line is the only trace of it.
                            _logManager.Info("TCoreOrderService _tradeApi.NewSpreadOrder Account is empty --> return");

                            return; //打轉會卡 return 出去

                        }

                        // GetTradingAccount is called once, and its list is scanned linearly for
                        // each leg. A single unmatched leg aborts the whole spread order, so no
                        // part of the spread is sent.
                        var tradingAccounts = GetTradingAccount();

                        foreach (var acc in accountList)
                        {
                            //如果沒有帳號，就不要送單
                            if (string.IsNullOrEmpty(acc))
                            {
                                _logManager.Info("TCoreOrderService _tradeApi.NewSpreadOrder Account is empty --> return");

                                return; //打轉會卡 return 出去

                            }


                            //如果帳號並不存在，也不送單
                            bool exist = false;

                            foreach (var tradingAccount in tradingAccounts)
                            {

                                // Matching rebuilds the same "BrokerId-AccountId" form and
                                // compares it with ordinal, case-sensitive string equality.
                                if (tradingAccount.BrokerId + "-" + tradingAccount.AccountId == acc)
                                {
                                    exist = true;
                                    break;

                                }
                            }

                            if (exist == false)
                            {
                                _logManager.Info("TCoreOrderService _tradeApi.NewSpreadOrder Account is not match --> return");

                                return;
                            }



                        }
                    }

                    if (!string.IsNullOrEmpty(ordData.ExtCommands))
                    {
                        jo["ExtCommands"] = ordData.ExtCommands;
                    }

                    //如果 策略ID !=  "",  套用策略ID
                    jo["Strategy"] = strStrategy == "" ? ordData.Strategy : strStrategy;

                    jo["UserKey1"] = ordData.UserKey1;

                    jo["UserKey2"] = ordData.UserKey2;
                    jo["UserKey3"] = ordData.UserKey3;

                    // The numeric risk and OCO settings are always sent as strings, even when
                    // zero.
                    jo["TakeProfit"] = ordData.TakeProfit.ToString();
                    jo["StopLoss"] = ordData.StopLoss.ToString();
                    jo["TrailingAmount"] = ordData.TrailingAmount.ToString();
                    jo["Consecutive"] = ordData.Consecutive.ToString();
                    jo["OCOsUpTicks"] = ordData.OCOsUpTicks.ToString();
                    jo["OCOsDownTicks"] = ordData.OCOsDownTicks.ToString();
                    jo["OCOsTime"] = ordData.OCOsTime.ToString();

                    if (!string.IsNullOrEmpty(ordData.StartTime))
                    {
                        jo["StartTime"] = ordData.StartTime;
                    }
                    if (!string.IsNullOrEmpty(ordData.EndTime))
                    {
                        jo["EndTime"] = ordData.EndTime;
                    }
                    if (!string.IsNullOrEmpty(ordData.GroupID))
                    {
                        jo["GroupID"] = ordData.GroupID;
                    }
                    if (ordData.GroupType > 0)
                    {
                        jo["GroupType"] = ordData.GroupType.ToString();
                    }

                    // Extra strings are written last. A key that matches a field set above, such
                    // as Strategy, overwrites that field's value in the JSON.
                    foreach (var key in ordData.dict_ExtraStr.Keys)
                    {
                        jo[key] = ordData.dict_ExtraStr[key];
                    }

                    // Formatting.None produces single-line JSON, and that same string is logged
                    // next to the returned ReportID.
                    string jsOrderData = jo.ToString(Newtonsoft.Json.Formatting.None);


                    // The ReportID is only logged. The method returns nothing, so callers cannot
                    // see from here whether the spread order was accepted.
                    string ReportID = _tradeApi.NewSpreadOrder(jsOrderData);

                    _logManager.Info("TCoreOrderService _tradeApi.NewSpreadOrder ReportID=" + ReportID + " OrderData=" + jsOrderData);
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions from the ini read, the account lookup or the API call are logged and
                // not rethrown.
                _logManager.Error(this, ex);
            }
        }



        /// <summary>
        /// 送出下單指令
        /// </summary>
        /// <param name="ordData"></param>
        protected void NewOrder(Puzzle.Predefine.Domains.Services.Order.OrderData ordData)
        {
            try
            {
                // 如果 _tradeApi 是 null 或者 _orderWorkSet 是 null，则表示下单组件未初始化或者网络连线有问题
                if (_tradeApi != null && _orderWorkSet != null)
                {
                    // Symbol information decides whether the contract is an index. When no symbol
                    // info is found, the order is treated as tradable.
                    var si = this.symbolInfoService.GetSymbolInfo(ordData.Symbol);

                    bool itIsIndex = false;
                    if (si != null)
                    {
                        // A class name containing "指数" marks the contract as an index. However, if
                        // the symbol has a fifth dot-separated part that parses as an integer and
                        // starts with "20", the contract is treated as tradable. A symbol with
                        // four or fewer parts under such a class is always refused.
                        var condition = !String.IsNullOrEmpty(si.ClassTypeInfo.Name) && si.ClassTypeInfo.Name.Contains("指数");

                        if (condition)
                        {
                            itIsIndex = true;

                            var contractMonth = ordData.Symbol.Split('.');

                            if (contractMonth.Length > 4)
                            {
                                int contractNum;

                                if (int.TryParse(contractMonth[4], out contractNum) && contractMonth[4].StartsWith("20"))
                                {
                                    itIsIndex = false;
                                }
                            }
                        }
                    }

                    if (itIsIndex)
                    {
                        // The refusal dialog is posted to the UI dispatcher without waiting.
                        // NewOrder returns at once and sends nothing for index contracts.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
                        {
                            var dialog = new TCoreAPI.DialogWindow(false);

                            dialog.txtBlock1.Text = I4Framework.Func.GetResource("CommonDialogMsg.5", "該合約為指數合約，無法下單！").ToString();
                            dialog.btn_no.Visibility = Visibility.Hidden;

                            dialog.Owner = System.Windows.Application.Current.MainWindow;

                            // When the main window is shorter than 100 device-independent units,
                            // the dialog is centred on the screen instead of using its default
                            // position.
                            if (System.Windows.Application.Current.MainWindow.ActualHeight < 100)
                            {
                                dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            }

                            dialog.ShowDialog();

                        }));

                        return;
                    }




                    Object orderObject = null;
                    int securityType = 0; // 證券種類。8:證券、9:期貨、10:選擇權


                    // SymbolType is overwritten on the caller's ordData based on the symbol
                    // prefix. "TC.S." means a security, "TC.F." or "TC.F2." means futures, and
                    // every other prefix is treated as options.
                    if (ordData.Symbol.StartsWith("TC.S."))
                    {
                        ordData.SymbolType = Puzzle.Predefine.Domains.Services.Quote.SymbolType.Security;
                    }
                    else if ((ordData.Symbol.StartsWith("TC.F.") || ordData.Symbol.StartsWith("TC.F2.")))
                    {
                        ordData.SymbolType = Puzzle.Predefine.Domains.Services.Quote.SymbolType.Futures;
                    }
                    else
                    {
                        ordData.SymbolType = Puzzle.Predefine.Domains.Services.Quote.SymbolType.Options;
                    }

                    string strSubOrdData = "";

                    // Sub-account allocations are encoded only for group accounts that have at
                    // least one SubAcctOrder entry. For example, two subs produce
                    // "SubAcctOrdData:b1|a1|q1|p1|s1~b2|a2|q2|p2|s2" once the trailing '~' is
                    // trimmed. Otherwise strSubOrdData stays empty.
                    if (IsGroupAccount(ordData.BrokerId, ordData.AccountId) && (ordData.SubAcctOrder != null && ordData.SubAcctOrder.Count > 0))
                    {
                        strSubOrdData = "SubAcctOrdData:";
                        var lstSubOrdData = new List<string>();
                        foreach (Puzzle.Predefine.Domains.Services.Order.SubAcctOrdData sub in ordData.SubAcctOrder)
                        {
                            var typeOpenClose = sub.OpenClose;

                            // This is the same rule as in GenTCoreNOPFutOpt, applied per
                            // sub-account: a sell tagged DayTrade is sent with the Sell position
                            // effect. The check uses the parent order's BSType together with each
                            // sub-account's own OpenClose.
                            if (ordData.BSType == Puzzle.Predefine.Domains.Services.Order.BSType.Sell && typeOpenClose == Puzzle.Predefine.Domains.Services.Order.OpenCloseType.DayTrade)
                            {
                                typeOpenClose = Puzzle.Predefine.Domains.Services.Order.OpenCloseType.Sell;
                            }

                            lstSubOrdData.Add(
                            string.Format("{0}|{1}|{2}|{3}|{4}~",
                                sub.SubBrokerId,
                                sub.SubAccount,
                               sub.QtyOrMtpl,
                                GetTCorePositionEffect(typeOpenClose),
                                sub.SendOrder
                            ));
                        }
                        foreach (string item in lstSubOrdData)
                        {
                            strSubOrdData = strSubOrdData + item;
                        }
                        strSubOrdData = strSubOrdData.TrimEnd('~');
                    }


                    // The order object is built and sent on a new thread. orderObject and
                    // securityType are captured locals that are written inside the thread and read
                    // only inside it.
                    Thread thread = new Thread(delegate ()
                    {
                        if (Puzzle.Predefine.Domains.Services.Quote.SymbolType.Security.Equals(ordData.SymbolType))
                        {
                            // Securities are built by GenTCoreNOPStock and sent with security type
                            // 8. Every other symbol type is built as a futures/options object.
                            NOPStock NewOrder = GenTCoreNOPStock(ordData, strSubOrdData);
                            orderObject = NewOrder;
                            securityType = 8;
                        }
                        else
                        {
                            NOPFutOpt NewOrder = GenTCoreNOPFutOpt(ordData, strSubOrdData);
                            orderObject = NewOrder;
                            //判斷 若為期貨
                            if (Puzzle.Predefine.Domains.Services.Quote.SymbolType.Futures.Equals(ordData.SymbolType))
                            {
                                securityType = 9;
                            }
                            else if (Puzzle.Predefine.Domains.Services.Quote.SymbolType.Stock.Equals(ordData.SymbolType))
                            {
                                securityType = 9;
                            }
                            //判斷 若為選擇權
                            else
                            {
                                securityType = 10;
                            }
                        }

                        // A null order object from the builder means nothing is sent, logged or
                        // shown for this order.
                        if (orderObject != null)
                        {

                            // NewOrder2 receives the security type code together with the object.
                            // In the code below, 1 is handled as success and negative values as
                            // errors.
                            int ret = _tradeApi.NewOrder2(securityType, orderObject);

                            //股票
                            NOPStock nots = orderObject as NOPStock;
                            // The two as-casts select the log line that matches the kind of object
                            // that was built. Only the one matching the built type is non-null.
                            if (nots != null)
                            {
                                _logManager.Info("TCoreOrderService _tradeApi.NewOrder2 ret=" + ret.ToString() + " " + "●[Symbol]" + nots.Symbol.ToString() + " ●[BrokerID]" + nots.BrokerID.ToString() + " ●[Account]" + nots.Account.ToString() + " ●[OrderQty]" + nots.OrderQty.ToString() + " ●[UserKey1]" + nots.UserKey1.ToString() + " ●[UserKey2]" + nots.UserKey2.ToString() + " ●[UserKey3]" + nots.UserKey3.ToString() + " ●[Side]" + nots.Side.ToString() + " ●[OrderType]" + nots.OrderType.ToString() + " ●[TimeInForce]" + nots.TimeInForce.ToString() + " ●[Price]" + nots.Price.ToString() + " ●[StopPrice]" + nots.StopPrice.ToString() + " ●[ChasePrice]" + nots.ChasePrice.ToString() + " ●[ExtCommands]" + nots.ExtCommands.ToString() + " ●[Synthetic]" + nots.Synthetic.ToString() + " ●[SliceType]" + nots.SlicedType.ToString() + " ●[DiscloseQty]" + nots.DiscloseQty.ToString() + " ●[Variance]" + nots.Variance.ToString() + " " + "●[TrailingField]" + nots.TrailingField.ToString() + " ●[TrailingType]" + nots.TrailingType.ToString() + " ●[TrailingAmount]" + nots.TrailingAmount.ToString() + " ●[Interval]" + nots.Interval.ToString());
                            }

                            //期貨、選擇權
                            NOPFutOpt nofs = orderObject as NOPFutOpt;
                            if (nofs != null)
                            {
                                _logManager.Info("TCoreOrderService _tradeApi.NewOrder2 ret=" + ret.ToString() + " " + "●[Symbol]" + nofs.Symbol.ToString() + " ●[BrokerID]" + nofs.BrokerID.ToString() + " ●[Account]" + nofs.Account.ToString() + " ●[OrderQty]" + nofs.OrderQty.ToString() + " ●[UserKey1]" + nofs.UserKey1.ToString() + " ●[UserKey2]" + nofs.UserKey2.ToString() + " ●[UserKey3]" + nofs.UserKey3.ToString() + " ●[Side]" + nofs.Side.ToString() + " ●[OrderType]" + nofs.OrderType.ToString() + " ●[PositionEffect]" + nofs.PositionEffect.ToString() + " ●[TimeInForce]" + nofs.TimeInForce.ToString() + " ●[Price]" + nofs.Price.ToString() + " ●[StopPrice]" + nofs.StopPrice.ToString() + " ●[ChasePrice]" + nofs.ChasePrice.ToString() + " ●[TouchPrice]" + nofs.TouchPrice.ToString() + " " + "●[TouchField]" + nofs.TouchField.ToString() + " ●[TouchCondition]" + nofs.TouchCondition.ToString() + " ●[GroupType]" + nofs.GroupType.ToString() + " ●[GroupID]" + nofs.GroupID.ToString() + " ●[ExtCommands]" + nofs.ExtCommands.ToString() + " ●[Synthetic]" + nofs.Synthetic.ToString() + " ●[SlicedType]" + nofs.SlicedType.ToString() + " ●[DiscloseQty]" + nofs.DiscloseQty.ToString() + " ●[TrailingField]" + nofs.TrailingField.ToString() + " ●[TrailingType]" + nofs.TrailingType.ToString() + " ●[TrailingAmount]" + nofs.TrailingAmount.ToString() + " ●[Interval]" + nofs.Interval.ToString() + " ●[SpreadType]" + nofs.SpreadType.ToString());

                            }


                            // A result of 1 is logged as success and ends the thread. Any other
                            // value continues to the failure handling.
                            if (ret == 1)
                            {
                                _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.NewOrder2[{1}] success", _shortID, orderObject.ToString()));
                                return;
                            }

                            //礼拜五指数停止交易 错误训息-34 提示过滤页面也不需要。

                            if (!(ordData.Symbol.StartsWith("TC.S") && ret == -34))
                            {
                                string errMsg = Util.GetNewOrderErrorMsg(ret);
                                _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.NewOrder2[{1}] fail[{2}] [{3}]", _shortID, orderObject.ToString(), ret, errMsg));
                                if (ret < 0)
                                {
                                    // The dialog is posted to the dispatcher because WPF windows
                                    // must be created on the UI thread, and this code runs on the
                                    // worker thread.
                                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
                                    {

                                        var dialog = new TCoreAPI.DialogWindow(false);
                                        dialog.txtBlock1.Text = errMsg;
                                        dialog.btn_no.Visibility = Visibility.Hidden;

                                        dialog.Owner = System.Windows.Application.Current.MainWindow;
                                        if (System.Windows.Application.Current.MainWindow.ActualHeight < 100)
                                        {
                                            dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                        }
                                        dialog.ShowDialog();

                                    }));
                                }
                            }
                        }
                    });



                    // Join blocks the caller until the worker thread finishes. NewOrder therefore
                    // still returns only after the API call, while the error dialogs it posted may
                    // appear later.
                    thread.Start();
                    thread.Join();
                }
            }
            catch (System.Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// 市價單改限價單
        /// </summary>
        /// <param name="ord"></param>
        public void ChangeMarketOrder(Puzzle.Predefine.Domains.Services.Order.OrderData ord)
        {
            // Replace request type 6 converts the working market order identified by ReportID into
            // a limit order.
            NOPReplaceOrder rt = new NOPReplaceOrder();

            // 6 - 市價單改限價單(MARKET　change to LIMIT)
            rt.ReplaceExecType = 6;
            rt.ReportID = ord.ReportID;

            /* 預設用IOC，提高成交機會 */
            int varTmp = 0;

            // GetOrderTypeMatrix returns ';'-separated entries of the form TYPE:TIF,TIF, which are
            // upper-cased first. For example, "market:ioc,fok;limit:rod" becomes MARKET→[IOC,FOK]
            // and LIMIT→[ROD]. Empty entries, such as one after a trailing ';', are skipped, and a
            // repeated type replaces the earlier one.
            Dictionary<string, List<string>> dict = new Dictionary<string, List<string>>();

            foreach (var strOrdTypeMatrix in this._tradeApi.GetOrderTypeMatrix(ord.BrokerId, ord.AccountId, ord.Symbol, 0).ToUpper().Split(';'))
            {
                if (strOrdTypeMatrix != "")
                {
                    var OrderTypeMatrix = strOrdTypeMatrix.Split(':');
                    var lstOrdTypeMatrix = OrderTypeMatrix[1].Split(',').ToList<string>();
                    dict[OrderTypeMatrix[0]] = lstOrdTypeMatrix;
                }
            }

            // The time in force is the first of ROD, IOC and FOK allowed for MARKET, coded as 1, 2
            // and 3. For example, [IOC,FOK] gives 2. A MARKET entry that lists none of them leaves
            // 0, and a matrix with no MARKET entry defaults to IOC (2).
            if (dict.ContainsKey("MARKET"))
            {
                var lstOrdTypeDetial = dict["MARKET"];

                if (lstOrdTypeDetial.Contains("ROD"))
                    varTmp = 1;

                else if (lstOrdTypeDetial.Contains("IOC"))
                    varTmp = 2;

                else if (lstOrdTypeDetial.Contains("FOK"))
                    varTmp = 3;
            }

            else
            {
                //市價單改限價單
                varTmp = 2;
            }

            // GetNoMktTransByOrderMatrix gates the whole replacement. When it returns false,
            // nothing is sent and no message is shown, even though the time in force was already
            // chosen.
            if (!GetNoMktTransByOrderMatrix(ord))
            {
                return;


            }

            // With 0, TimeInForce is not assigned, so the request carries NOPReplaceOrder's
            // default value.
            if (varTmp >= 1)
            {
               rt.TimeInForce = varTmp;
            }



            // ReplaceOrder runs on the calling thread. Its result is logged at debug level
            // whatever it is.
            int result = _tradeApi.ReplaceOrder(rt);


            _logManager.Debug("[ChangeMarketOrder] ReportID=" + ord.ReportID + " ret=" + result.ToString());

            // Only negative results are treated as errors. They are written to the system logger
            // with the ReportID and shown in a dialog on the UI thread.
            if (result < 0)
            {
                string errMsg = TCoreAPI.Util.GetNewOrderErrorMsg(result);

                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, "[ChangeMarketOrder] error message = " + errMsg + " ReportID = " + rt.ReportID);

                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
                {
                    // The nested object initializers set the text, hide the No button and clear
                    // the OK button's margin before the dialog is shown modally.
                    var dialog = new TCoreAPI.DialogWindow(false)
                    {
                        Owner = System.Windows.Application.Current.MainWindow,
                        txtBlock1 = { Text = errMsg },
                        btn_no = { Visibility = Visibility.Hidden },
                        btn_ok = { Margin = new System.Windows.Thickness(0, 0, 0, 0) }
                    };

                    dialog.ShowDialog();
                }));
            }
        }

        /// <summary>
        /// 更改ROD,FOK,IOC
        /// </summary>
        /// <param name="ord"></param>
        /// <param name="Action">1=ROD; 2=IOC; 3=FOK</param>
        public void ChangeOrderAction(Puzzle.Predefine.Domains.Services.Order.OrderData ord, int Action)
        {
            try
            {
                // Action is passed straight through to the API (1=ROD, 2=IOC, 3=FOK per the
                // parameter description). The API's return value is not checked.
                _tradeApi.ChangeOrderAction(ord.ReportID, Action);

                _logManager.Debug("[ChangeOrderAction] ReportID=" + ord.ReportID + "Action=" + Action.ToString());
            }
            catch (Exception)
            {
                // Any exception is swallowed, and the same debug line as on success is written.
                _logManager.Debug("[ChangeOrderAction] ReportID=" + ord.ReportID + "Action=" + Action.ToString());
            }
        }

    }

}
