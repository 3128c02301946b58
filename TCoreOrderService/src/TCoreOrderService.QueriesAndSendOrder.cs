/*
 * Turns account, report and order requests into keyed command objects and hands them to
 * asynchronous stores, or straight to the trading API. Most query methods wrap brokerId, accountId
 * and txid in a request object. The ToChannelKey result of that request becomes the key of a
 * context fed into _reportStore. The bFromServer variants instead issue GeneralQuery or
 * _tradeApi.QueryAccountData calls for each targeted trading account. SendOrder and
 * SendSpreadOrder only queue work into _orderWorkSet, while DoSendOrder and DoSendSpreadOrder
 * dispatch that work by OrderAction. The remaining helpers map domain enums to integer codes and
 * build NOPStock records from OrderData, converting the prices on the way.
 */
using Newtonsoft.Json;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using TCoreOrderService.Command;
using TCoreOrderService.Context;
using TCTradeWrapperAPILib;
using TCoreAPI;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        #region Service Interface function

        /// <summary>
        /// Queues a hedge pool request; nothing is returned here and no callback is taken, so
        /// results can only come back through the report store.
        /// </summary>
        public void QueryHedgePool(string brokerId, string accountId, string txid)
        {
            // Every report-store query starts with this guard: when the store is absent the
            // request is only logged as a warning and dropped, so no command is built and no
            // callback ever runs.
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryHedgePool[{1},{2}] txid[{3}] fail, _reportStore is null", _shortID, brokerId, accountId, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] TCoreOrderService QueryHedgePool[{1},{2}] txid[{3}]", _shortID, brokerId, accountId, txid));

            // Unlike the other requests built in this file, this command carries no Command enum
            // value; its type alone identifies the request.
            var cmd = new HedgePoolRequestCommand
            {
                BrokerID = brokerId,
                AccountID = accountId,
                TxID = txid
            };

            var context = new Context.HedgePoolCommandStoreContext
            {
                Key = cmd.ToChannelKey(),
                Value = cmd
            };

            _reportStore.Feed(context);
        }

        /// <summary>
        /// Same flow as QueryHedgePool, but the typed List&lt;FilledReport&gt; callback travels
        /// inside the request after being wrapped by Convert; when _reportStore is null it is never
        /// invoked.
        /// </summary>
        public void QueryFilledReport(string exchange, SymbolType symbolType, string brokerId, string accountId, string txid, Action<List<FilledReport>> callback)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryFilledReport[{1},{2},{3},{4}] txid[{5}] fail, _reportStore is null", _shortID, exchange, symbolType, brokerId, accountId, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] TCoreOrderService QueryFilledReport[{1},{2},{3},{4}] txid[{5}]", _shortID, exchange, symbolType, brokerId, accountId, txid));

            // Convert keeps a null callback null, so a filled report request can be queued without
            // one.
            var cmd = new ReportRequest
            {
                Command = ReportCommand.FilledReportRequest,
                Exchange = exchange,
                SymbolType = symbolType,
                BrokerID = brokerId,
                Account = accountId,
                TxID = txid,
                Callback = Convert(callback)
            };

            var context = new ReportCommandContext
            {
                Key = cmd.ToChannelKey(),
                Value = cmd
            };

            _reportStore.Feed(context);
        }

        /// <summary>
        /// Answers synchronously from the cached _portfolios field without touching any store; the
        /// callback receives that list reference itself, so any change it makes to the list is seen
        /// by the service.
        /// </summary>
        public void QueryPortfolio(string txid, Action<List<Portfolio>> callback)
        {

            callback(_portfolios);
        }

        //查詢行權資訊
        public void QueryExerciseData(string brokerId, string accountId, string txid)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryExerciseData[{1},{2}] txid[{3}] fail, _reportStore is null", _shortID, brokerId, accountId, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] TCoreOrderService QueryExerciseData[{1},{2}] txid[{3}]", _shortID, brokerId, accountId, txid));

            var cmd = new ExerciseRequest
            {
                Command = ExerciseCommand.ExerciseDataRequest,
                BrokerID = brokerId,
                Account = accountId,
                TxID = txid
            };

            var context = new ExerciseCommandContext
            {
                Key = cmd.ToChannelKey(),
                Value = cmd
            };

            _reportStore.Feed(context);
        }

        /// <summary>
        /// With bFromServer true, re-queries orders from the server for each account and starts a
        /// one-shot 10-second timer; otherwise it queues a comb report request in the report store
        /// like the other queries.
        /// </summary>
        public void QueryCombReportData(string brokerId, string accountId, string txid, bool bFromServer)
        {
            if (bFromServer)
            {
                // The timer field doubles as a busy flag: while it is non-null, further server
                // requests are ignored here, so overlapping calls never rebuild
                // list_ReQueryOrder_Comb mid-query.
                if (reloadTimer_queryCombReport == null)
                {
                    // Due time 10000 ms with period 0 makes ReloadTimeOut2 fire once, receiving
                    // txid as its state object.
                    reloadTimer_queryCombReport = new System.Threading.Timer(new TimerCallback(ReloadTimeOut2), txid, 10000, 0);
                    // The list is cleared only when a new timer starts, so it holds just the
                    // accounts of the current re-query.
                    list_ReQueryOrder_Comb.Clear();
                    // Both IDs must be empty to mean all accounts; if only one is empty, the
                    // single-account branch runs and builds a key such as "-A1".
                    if (string.IsNullOrEmpty(brokerId) && string.IsNullOrEmpty(accountId))
                    {
                        foreach (TradingAccount ta in GetTradingAccount())
                        {
                            list_ReQueryOrder_Comb.Add(ta);
                            // Every account goes into the list, but accounts whose ID contains
                            // "1999_" or "1998_", or whose group is BigPlayer, get no ReQueryOrder
                            // call; for broker "B" and account "A1" the query target is "B-A1".
                            if (!ta.AccountId.Contains("1999_") && !ta.AccountId.Contains("1998_") && ta.AccountGroupType != AccountGroupType.BigPlayer)
                                GeneralQuery(32, "ReQueryOrder", "ACTIONTYPE=2", 1, ta.BrokerId + "-" + ta.AccountId);
                        }
                    }
                    else
                    {
                        // Looked up with the same "broker-account" key; an unknown account is not
                        // added to the list, yet the query below is still sent for it.
                        TradingAccount ta= GetTradingAccount(brokerId + "-" + accountId);
                        if (ta!=null)
                            list_ReQueryOrder_Comb.Add(ta);
                        // Only the ID substrings are checked here; the BigPlayer group test of the
                        // all-accounts branch is not applied.
                        if (!accountId.Contains("1999_") && !accountId.Contains("1998_"))
                            GeneralQuery(32, "ReQueryOrder", "ACTIONTYPE=2", 1, brokerId + "-" + accountId);
                    }

                }
            }
            else
            {
                if (_reportStore == null)
                {
                    _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryCombReportData[{1},{2}] txid[{3}] fail, _reportStore is null", _shortID, brokerId, accountId, txid));
                    return;
                }

                _logManager.Info(string.Format("[{0}] TCoreOrderService QueryCombReportData[{1},{2}] txid[{3}]", _shortID, brokerId, accountId, txid));

                var cmd = new CombReportRequest
                {
                    Command = CombReportCommand.CombReportDataRequest,
                    BrokerID = brokerId,
                    Account = accountId,
                    TxID = txid
                };

                var context = new CombReportCommandContext
                {
                    Key = cmd.ToChannelKey(),
                    Value = cmd
                };

                _reportStore.Feed(context);
            }
        }

        /// <summary>
        /// Queues a report monitor data request; like the other store queries it returns nothing
        /// and takes no callback.
        /// </summary>
        public void QueryReportMonitorData(string brokerId, string accountId, string txid)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryReportMonitorData[{1},{2}] txid[{3}] fail, _reportStore is null", _shortID, brokerId, accountId, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] TCoreOrderService QueryReportMonitorData[{1},{2}] txid[{3}]", _shortID, brokerId, accountId, txid));

            var cmd = new ReportMonitorRequest
            {
                Command = ReportMonitorCommand.ReportMonitorDataRequest,
                BrokerID = brokerId,
                Account = accountId,
                TxID = txid
            };

            var context = new ReportMonitorCommandContext
            {
                Key = cmd.ToChannelKey(),
                Value = cmd
            };

            _reportStore.Feed(context);
        }
        
        public void QueryReportMonitorAlert(string brokerId, string accountId, string txid)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryReportMonitorAlert[{1}] txid[{2}] fail, _reportStore is null", _shortID, accountId, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] TCoreOrderService QueryReportMonitorAlert[{1}] txid[{2}]", _shortID, accountId, txid));

            var cmd = new ReportMonitorAlertRequest
            {
                Command = ReportMonitorAlertCommand.ReportMonitorAlertRequest,
                BrokerID = brokerId,
                Account = accountId,
                TxID = txid
            };

            var context = new ReportMonitorAlertCommandContext
            {
                Key = cmd.ToChannelKey(),
                Value = cmd
            };

            _reportStore.Feed(context);
        }

        /// <summary>
        /// Same shape as QueryFilledReport: the typed history callback is wrapped by Convert and
        /// carried inside the request to the store.
        /// </summary>
        public void QueryReportMonitorAlertHistory(string brokerId, string accountId, string txid, Action<List<ReportMonitorAlertHistory>> callback)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryReportMonitorAlertHistory[{1}] txid[{2}] fail, _reportStore is null", _shortID, accountId, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] TCoreOrderService QueryReportMonitorAlertHistory[{1}] txid[{2}]", _shortID, accountId, txid));

            var cmd = new ReportMonitorAlertHistoryRequest
            {
                Command = ReportMonitorAlertHistoryCommand.ReportMonitorAlertHistoryRequest,
                BrokerID = brokerId,
                Account = accountId,
                TxID = txid,
                Callback = Convert(callback)
            };

            var context = new ReportMonitorAlertHistoryCommandContext
            {
                Key = cmd.ToChannelKey(),
                Value = cmd
            };

            _reportStore.Feed(context);
        }

        //查詢已平倉
        public void QueryClosedPositionData(string brokerId, string accountId, string txid, bool bFromServer)
        {
            // With bFromServer, each targeted account is marked as loading and asked directly
            // through _tradeApi.QueryAccountData with 12; nothing goes through the report store on
            // this path.
            if (bFromServer)
            {
                // As elsewhere, both IDs empty means every trading account; otherwise only the
                // given pair is queried.
                if (string.IsNullOrEmpty(brokerId) && string.IsNullOrEmpty(accountId))
                {
                    foreach (TradingAccount ta in GetTradingAccount())
                    {
                        string key = ta.BrokerId + "-" + ta.AccountId;
                        // The Contains check keeps each "broker-account" key once in
                        // list_showLoading_closedPosition even when the query is repeated.
                        if (!list_showLoading_closedPosition.Contains(key))
                            list_showLoading_closedPosition.Add(key);
                        _tradeApi.QueryAccountData(12, ta.BrokerId, ta.AccountId);
                        _logManager.Info(string.Format("[{0}] TCoreOrderService QueryClosedPositionData QueryAccountData [{1},{2}] txid[{3}]", _shortID, ta.BrokerId, ta.AccountId, txid));
                    }
                }
                else
                {
                    string key = brokerId + "-" + accountId;
                    if (!list_showLoading_closedPosition.Contains(key))
                        list_showLoading_closedPosition.Add(key);
                    _tradeApi.QueryAccountData(12, brokerId, accountId);
                    _logManager.Info(string.Format("[{0}] TCoreOrderService QueryClosedPositionData QueryAccountData [{1},{2}] txid[{3}]", _shortID, brokerId, accountId, txid));
                }
            }
            else
            {
                if (_reportStore == null)
                {
                    _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryClosedPositionData[{1},{2}] txid[{3}] fail, _reportStore is null", _shortID, brokerId, accountId, txid));
                    return;
                }

                _logManager.Info(string.Format("[{0}] TCoreOrderService QueryClosedPositionData[{1},{2}] txid[{3}]", _shortID, brokerId, accountId, txid));

                var cmd = new ClosedPositionRequest
                {
                    Command = ClosedPositionCommand.ClosedPositionDataRequest,
                    BrokerID = brokerId,
                    Account = accountId,
                    TxID = txid
                };

                var context = new ClosedPositionCommandContext
                {
                    Key = cmd.ToChannelKey(),
                    Value = cmd
                };

                _reportStore.Feed(context);
            }
        }

        /// <summary>
        /// With bFromServer, sends a ReQueryLock GeneralQuery per account (all accounts when both
        /// IDs are empty) without the ID filters used by QueryCombReportData; otherwise queues a
        /// lock report request.
        /// </summary>
        public void QueryLockReportData(string brokerId, string accountId, string txid, bool bFromServer)
        {
            if (bFromServer)
            {
                if (string.IsNullOrEmpty(brokerId) && string.IsNullOrEmpty(accountId))
                {
                    foreach (TradingAccount ta in GetTradingAccount())
                        GeneralQuery(1, "ReQueryLock", "", 1, ta.BrokerId + "-" + ta.AccountId);
                }
                else
                {
                    GeneralQuery(1, "ReQueryLock", "", 1, brokerId + "-" + accountId);
                }
            }
            else
            {
                if (_reportStore == null)
                {
                    _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryLockReportData[{1},{2}] txid[{3}] fail, _reportStore is null", _shortID, brokerId, accountId, txid));
                    return;
                }

                _logManager.Info(string.Format("[{0}] TCoreOrderService QueryLockReportData[{1},{2}] txid[{3}]", _shortID, brokerId, accountId, txid));

                var cmd = new LockReportRequest
                {
                    Command = LockReportCommand.LockReportDataRequest,
                    BrokerID = brokerId,
                    Account = accountId,
                    TxID = txid
                };

                var context = new LockReportCommandContext
                {
                    Key = cmd.ToChannelKey(),
                    Value = cmd
                };

                _reportStore.Feed(context);
            }
        }

        #endregion

        /// <summary>
        /// Adapts a typed callback to Action&lt;object&gt; so requests can carry it without
        /// generics; null stays null, and the cast inside throws InvalidCastException if the store
        /// later passes an object that is not a T.
        /// </summary>
        public Action<object> Convert<T>(Action<T> myActionT)
        {
            if (myActionT == null) return null;
            else return new Action<object>(o => myActionT((T)o));
        }

        /// <summary>
        /// Raises OnInitialized(false) immediately when already connected, if anyone subscribed;
        /// otherwise starts the connection at most once.
        /// </summary>
        public void Initialize()
        {
            if (_isConnected)
            {
                if (OnInitialized != null)
                {
                    OnInitialized(false);
                }
            }
            else
            {
                // Checking and setting _isConnecting both happen under lockObj, so concurrent
                // callers cannot both reach Init.
                lock (lockObj)
                {
                    if (!_isConnecting)
                    {
                        // Set before Init so a call made while Init runs, even from the same
                        // thread since the lock is re-entrant, skips a second Init.
                        _isConnecting = true;

                        Init();
                    }
                }
            }
        }


        //策略單下單
        public void NewStrategyOrder(string strJson)
        {
            // The JSON is logged before the readiness check, so it appears in the log even when
            // the order is not sent.
            _logManager.Info("TCoreOrderService _tradeApi.NewStrategyOrder strJson="+ strJson);
            try
            {
                // When TCTradeWrapperAPI_is_ready is false the order is dropped, and any exception
                // from the API is discarded; the caller gets no sign of either outcome.
                if (TCTradeWrapperAPI_is_ready)
                    _tradeApi.NewStrategyOrder(strJson);
            }
            catch (Exception)
            {
            }
        }

        //下單與改刪單要求
        public void SendSpreadOrder(SpreadOrderData ordData)
        {
            // Only queues the order; the New and Cancel handling happens in DoSendSpreadOrder. A
            // null order or a missing work set is logged as an error and dropped.
            if ((ordData != null) && (_orderWorkSet != null))
            {
                _logManager.Info(string.Format("[{0}] TCoreOrderService SendSpreadOrder[{1}]", _shortID, ordData));

                var context = new OrderCommandWorkSetContext
                {
                    Key = ordData.ToChannelKey(),
                    Value = ordData
                };

                _orderWorkSet.Feed(context);
            }
            else
            {
                _logManager.Error(string.Format("[{0}] TCoreOrderService Null SpreadOrderData or _orderWorkSet is null", _shortID));
            }
        }
        //下單與改刪單要求
        public void SendOrder(OrderData ordData)
        {
            // Same queuing as SendSpreadOrder; both kinds share OrderCommandWorkSetContext, each
            // keyed by the order's own ToChannelKey.
            if ((ordData != null) && (_orderWorkSet != null))
            {
                _logManager.Info(string.Format("[{0}] TCoreOrderService SendOrder[{1}]", _shortID, ordData));

                var context = new OrderCommandWorkSetContext
                {
                    Key = ordData.ToChannelKey(),
                    Value = ordData
                };

                _orderWorkSet.Feed(context);
            }
            else
            {
                _logManager.Error(string.Format("[{0}] TCoreOrderService Null OrderData or _orderWorkSet is null", _shortID));
            }
        }

        /// <summary>
        /// Spread orders support only New and Cancel; any other OrderAction, or a null order, does
        /// nothing.
        /// </summary>
        protected void DoSendSpreadOrder(SpreadOrderData ordData)
        {
            if (ordData != null)
            {
                if (OrderAction.New.Equals(ordData.OrderAction))
                {
                    NewSpreadOrder(ordData);
                }
                else if (OrderAction.Cancel.Equals(ordData.OrderAction))
                {
                    // Cancellation needs only the ReportID, not the rest of the order.
                    CancelSpreadOrder(ordData.ReportID);
                }
            }
        }

        /// <summary>
        /// Dispatches a plain order by OrderAction; actions not listed do nothing, and any
        /// exception is logged instead of rethrown.
        /// </summary>
        protected void DoSendOrder(OrderData ordData)
        {
            try
            {
                if (ordData != null)
                {
                    if (ordData.OrderAction == OrderAction.New)
                    {
                        // UserKey1 holding this marker skips the GetNoMktTransByOrderMatrix check;
                        // it is cleared first so the marker does not travel on with the order.
                        if (ordData.UserKey1=="DoNotGetNoMktTransByOrderMatrix")
                        {
                            ordData.UserKey1 = "";
                        }
                        else
                        {
                            // A false result stops the order here, before NewOrder is called.
                            if (!GetNoMktTransByOrderMatrix(ordData))
                                return;
                        }
                        NewOrder(ordData);
                    }
                    else if (ordData.OrderAction == OrderAction.Cancel)
                    {
                        CancelOrder(ordData.ReportID);
                    }
                    else if (ordData.OrderAction == OrderAction.ReplacePrice)
                    {
                        ReplacePriceOrder(ordData);
                    }
                    else if (ordData.OrderAction == OrderAction.ReplaceQty)
                    {
                        ReplaceQtyOrder(ordData);
                    }
                    else if (ordData.OrderAction == OrderAction.ReplacePriceAndQty)
                    {
                        ReplacePriceAndQtyOrder(ordData);
                    }
                }
            }
            catch (Exception e)
            {
                _logManager.Error(this, e);
            }
        }

        /// <summary>
        /// Any value not listed maps to GeneralTimeInForce.Null; for example FOK becomes FillOrKill
        /// and FAK becomes FillAndKill.
        /// </summary>
        protected int GetTCoreTimeInForce(TimeInForce timeInForce)
        {
            switch (timeInForce)
            {
                case TimeInForce.Oco:
                    return (int)GeneralTimeInForce.Oco;
                case TimeInForce.Oto:
                    return (int)GeneralTimeInForce.Oto;
                case TimeInForce.FOK:
                    return (int)GeneralTimeInForce.FillOrKill;
                case TimeInForce.FAK:
                    return (int)GeneralTimeInForce.FillAndKill;
                case TimeInForce.GTC:
                    return (int)GeneralTimeInForce.GoodTillCancel;
                case TimeInForce.GTD:
                    return (int)GeneralTimeInForce.GoodTillDate;
                case TimeInForce.GTT:
                    return (int)GeneralTimeInForce.GoodTillTime;
                case TimeInForce.ROD:
                    return (int)GeneralTimeInForce.RestOfDay;
                default:
                    return (int)GeneralTimeInForce.Null;
            }
        }

        /// <summary>
        /// Maps the open/close intent to an integer position-effect code, with Auto giving -1;
        /// ForceClose, ManualClose and every unlisted value all give 4, so the result alone cannot
        /// tell them apart.
        /// </summary>
        protected int GetTCorePositionEffect(Puzzle.Predefine.Domains.Services.Order.OpenCloseType openClose)
        {
            switch (openClose)
            {
                case Puzzle.Predefine.Domains.Services.Order.OpenCloseType.Auto:
                    return -1;
                case Puzzle.Predefine.Domains.Services.Order.OpenCloseType.Open:
                    return 0;
                case Puzzle.Predefine.Domains.Services.Order.OpenCloseType.Close:
                    return 1;
                case Puzzle.Predefine.Domains.Services.Order.OpenCloseType.CloseToday:
                    return 11;
                case Puzzle.Predefine.Domains.Services.Order.OpenCloseType.CloseYesterday:
                    return 10;
                case Puzzle.Predefine.Domains.Services.Order.OpenCloseType.CloseOverday:
                    return 5;
                case Puzzle.Predefine.Domains.Services.Order.OpenCloseType.ForceClose:
                case Puzzle.Predefine.Domains.Services.Order.OpenCloseType.ManualClose:
                    return 4;
                case Puzzle.Predefine.Domains.Services.Order.OpenCloseType.CoverToday:
                    return 2;
                case Puzzle.Predefine.Domains.Services.Order.OpenCloseType.CoverYesterday:
                    return 3;
                case Puzzle.Predefine.Domains.Services.Order.OpenCloseType.CoverOverday:
                    return 6;
                default:
                    return 4;
            }
        }

        /// <summary>
        /// 客戶端下單產生ServiceKey
        /// </summary>
        /// <returns></returns>
        protected string GenUserKey(string serviceKeyBase="")
        {
            // Appends a fresh GUID in its 36-character dashed form to the prefix, so "K" yields
            // "K" followed by 36 characters; the default empty prefix yields the GUID alone.
            return serviceKeyBase + Guid.NewGuid().ToString();
        }
        /// <summary>
        /// Normalizes a price string for the NOPStock fields in up to three steps: offset form kept
        /// as is, known prefix given a zero offset, otherwise numeric conversion for the symbol.
        /// </summary>
        private string ConvertPriceFromOrderDataPrice(string symbol,string price)
        {
           string converted = "";
            if (price != null)
            {
                // Upper-casing makes "t" count as "T"; a price with a sign anywhere and a T
                // anywhere, such as "p+2t", is passed on as "P+2T".
                if ((price.ToUpper().Contains("+") || price.ToUpper().Contains("-")) && price.ToUpper().Contains("T"))
                {
                    converted = price.ToUpper();
                }
                else
                {
                    // Define_Price_String entries are compared with the original, not upper-cased,
                    // price, so the match is case-sensitive, and the first matching entry wins.
                    foreach (string p in Define_Price_String)
                    {
                        if (price.StartsWith(p))
                        {
                            if (price.ToUpper().EndsWith("T"))
                            {
                                if(price.ToUpper().Contains("+") || price.ToUpper().Contains("-"))
                                {
                                    converted = price.ToUpper();
                                    break;
                                }
                            }
                            // A matched prefix with no offset gets "+0T" appended; with an entry
                            // "ab", price "abc" becomes "ABC+0T".
                            converted = price.ToUpper() + "+0T";
                            break;
                        }
                    }
                }
            }
            // Checking converted for "" also covers a prefix-free price that did not match the first
            // branch. A null price skips conversion and yields "", which the NOPStock fields
            // receive as-is.
            if (converted == ""&&price!=null)
                converted = TCoreAPI.Util.ConvertToTrade(symbol, price).ToString();
            return converted;
        }

        /// <summary>
        /// Builds a NOPStock from an order; any exception while copying returns null instead of a
        /// half-filled record, so callers must check for null.
        /// </summary>
        protected NOPStock GenTCoreNOPStock(OrderData ordData, string strSubOrdData)
        {
            // Fetched before the try, so a failure inside GetNOPStockItem itself is not caught
            // here.
            NOPStock nopStock = GetNOPStockItem();
            try
            {
                nopStock.Symbol = ordData.Symbol;
                nopStock.BrokerID = ordData.BrokerId;
                nopStock.Account = ordData.AccountId;
                nopStock.OrderType = (int)ordData.OrderType;
                // Price, stop price and touch price each go through
                // ConvertPriceFromOrderDataPrice; a null input becomes "".
                string strPrice = ConvertPriceFromOrderDataPrice(ordData.Symbol, ordData.DisplayPrice);
                nopStock.Price = strPrice;
                nopStock.StopPrice = ConvertPriceFromOrderDataPrice(ordData.Symbol, ordData.StopPrice);
                nopStock.TouchPrice = ConvertPriceFromOrderDataPrice(ordData.Symbol, ordData.TouchPrice);
                nopStock.TimeInForce = GetTCoreTimeInForce(ordData.TimeInForce);
                nopStock.OrderQty = ordData.OrderQty;
                // Only BSType.B maps to Buy; every other value maps to Sell.
                nopStock.Side = ordData.BSType.Equals(BSType.B) ? (int)OrderSide.Buy : (int)OrderSide.Sell;
                nopStock.Synthetic = ordData.Synthetic;
                nopStock.UserKey1 = ordData.UserKey1;
                nopStock.UserKey2 = ordData.UserKey2;
                nopStock.UserKey3 = ordData.UserKey3;
                nopStock.Strategy = ordData.Strategy;
                nopStock.SlicedType = ordData.SlicedType;
                nopStock.DiscloseQty = ordData.DiscloseQty;
                nopStock.Variance = ordData.Variance;
                nopStock.Interval = ordData.Interval;
                nopStock.LeftoverAction = ordData.LeftoverAction;
                nopStock.GroupID = ordData.GroupID;
                nopStock.GroupType = ordData.GroupType;
                nopStock.Breakeven = ordData.Breakeven;
                nopStock.BreakevenOffset = ordData.BreakevenOffset;
                nopStock.TrailingField = ordData.TrailingField;
                nopStock.TrailingType = ordData.TrailingType;
                nopStock.TrailingAmount = ordData.TrailingAmount;
                string ext = ordData.ExtCommands;
                // Without sub-order data ExtCommands is ext alone ("" when ext is null); with it
                // the result is "sub;ext", so "S1" and "E1" give "S1;E1".
                if (string.IsNullOrEmpty(strSubOrdData))
                { 
                    nopStock.ExtCommands = string.Format("{0}", ext);
                }
                else
                {
                    nopStock.ExtCommands = string.Format("{0};{1}", strSubOrdData, ext);
                }
                if (ordData.AutoAdditional)
                    nopStock.ChasePrice = "AdditionalOrder";
                // Runs after the AutoAdditional step, so a non-empty ChasePrice on the order
                // overrides "AdditionalOrder"; otherwise that value stays.
                if (!string.IsNullOrEmpty(ordData.ChasePrice))
                    nopStock. ChasePrice = ordData.ChasePrice;
            }
            catch
            {
                nopStock = null;
            }
            return nopStock;
        }

    }
}
