/*
 * Creates the trading platform's COM objects (position, margin, account, position tracker and
 * new-order parameter items), queues and replays simulated positions, re-queries orders per
 * account, cancels orders by broker/account/symbol key, and turns per-symbol trade preferences
 * into a display price on flat or reverse orders. Each Get...Item method finds the install path in
 * the registry, loads the object through LoadApi from the Components folder when
 * ApiLoader_is_ready allows it, and otherwise creates it by CLSID. Simulated positions pass
 * through _simPositions, which is shared with QuerySimPosition, and through dict_setSimPosition
 * plus setSimPositionQueue, which are drained by a one-second timer. ReQueryOrder and
 * ReloadTimeOut are paired through reloadTimer_queryOrder, which is non-null while a re-query is
 * in progress. GetTradePreferenceSetting rereads two ini files on every call, and
 * SetFlatReversePriceByTradePreference calls it once per setting.
 */
using System;
using System.Windows;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using CommonServiceLocator;
using I4Framework;
using static I4Framework.Define;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// Returns a position item, loaded through LoadApi when possible and otherwise created by
        /// CLSID, so the caller gets an object unless the CLSID creation itself throws.
        /// </summary>
        TCTradeWrapperAPILib.ADIPosition GetPositionItem()
        {
            TCTradeWrapperAPILib.ADIPosition api = null;
            // Loading through the install folder is attempted only when ApiLoader_is_ready is set;
            // otherwise the code goes straight to the CLSID fallback below.
            if (ApiLoader_is_ready)
            {
                // The registry lookup and load run on a separate thread started without
                // SetApartmentState, and the result is passed back through the captured api
                // variable.
                System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(
                    delegate ()
                    {
                        try
                        {
                            // Registry.GetValue returns null when the key is missing and returns
                            // the "" default when the key exists but has no "TCore" value, so
                            // tcorePath stays empty in both cases.
                            object registryValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + TCoreOrderService._systemName_, "TCore", "");
                            string tcorePath = "";
                            if (registryValue != null)
                            {
                                tcorePath = registryValue.ToString();
                            }
                            else
                            {
                                // When the native key is missing, the 32-bit registry view under
                                // WOW6432Node is tried with the same key and value name.
                                registryValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\WOW6432Node\\JALRELOR\\" + TCoreOrderService._systemName_, "TCore", "");
                                if (registryValue != null)
                                {
                                    tcorePath = registryValue.ToString();
                                }
                            }
                            // The stored value must be the full path of an existing file, and its
                            // folder is used as the install root; an empty path fails File.Exists
                            // and leads to the fallback.
                            if (File.Exists(tcorePath))
                            {
                                FileInfo fi = new FileInfo(tcorePath);
                                if (File.Exists(fi.DirectoryName + "\\Components\\ApiLoader64.dll"))
                                {
                                    // SetDllDirectory adds the Components folder to the process
                                    // DLL search path before LoadApi runs, so native dependencies
                                    // next to ApiLoader64.dll can be resolved.
                                    SetDllDirectory(fi.DirectoryName + "\\Components");
                                    // LoadApi takes the install folder and a name string and
                                    // returns an IDispatch, which is cast to the position
                                    // interface; a failed cast throws into the catch below.
                                    IDispatch dp = LoadApi(fi.DirectoryName, "TCore.TradeDataPositionItem.1");
                                    api = (TCTradeWrapperAPILib.ADIPosition)dp;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure is logged and swallowed, leaving api null so the CLSID
                            // fallback takes over.
                            Func.SystemLogger(LogStatus.ERROR, Puzzle.Predefine.Enum.LogTag.Common, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                ));
                thread.Start();
                // Join blocks until the loader thread finishes, so api is final before the null
                // check below.
                thread.Join();
            }

            // Fallback: the COM class is looked up by its CLSID and created through Activator; if
            // the class is not registered, this throws to the caller.
            if (api == null)
            {
                Guid clsGuid = new Guid("D5F1627F-0150-45C4-86EB-6FAAC952775C");
                Object o = Activator.CreateInstance(Marshal.GetTypeFromCLSID(clsGuid));
                api = (TCTradeWrapperAPILib.ADIPosition)o;
            }
            return api;
        }

        /// <summary>
        /// Same lookup and fallback as GetPositionItem, but the load runs on the caller's thread
        /// instead of a joined helper thread.
        /// </summary>
        TCTradeWrapperAPILib.ADIMargin GetMarginItem()
        {
            TCTradeWrapperAPILib.ADIMargin api = null;
            if (ApiLoader_is_ready)
            {
                try
                {
                    object registryValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + TCoreOrderService._systemName_, "TCore", "");
                    string tcorePath = "";
                    if (registryValue != null)
                    {
                        tcorePath = registryValue.ToString();
                    }
                    else
                    {
                        registryValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\WOW6432Node\\JALRELOR\\" + TCoreOrderService._systemName_, "TCore", "");
                        if (registryValue != null)
                        {
                            tcorePath = registryValue.ToString();
                        }
                    }
                    if (File.Exists(tcorePath))
                    {
                        FileInfo fi = new FileInfo(tcorePath);
                        if (File.Exists(fi.DirectoryName + "\\Components\\ApiLoader64.dll"))
                        {
                            SetDllDirectory(fi.DirectoryName + "\\Components");
                            // The IDispatch from LoadApi is cast directly to the margin interface
                            // inside the try, so a wrong type is logged and handled by the
                            // fallback.
                            api = (TCTradeWrapperAPILib.ADIMargin)LoadApi(fi.DirectoryName, "TCore.TradeDataMarginItem.1");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, Puzzle.Predefine.Enum.LogTag.Common, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            // Reached when the loader is not ready, the path or ApiLoader64.dll is missing, or
            // loading threw.
            if (api == null)
            {
                Guid clsGuid = new Guid("000F4D92-9D84-4B59-AFEF-8EBCDE144D36");
                Object o = Activator.CreateInstance(Marshal.GetTypeFromCLSID(clsGuid));
                api = (TCTradeWrapperAPILib.ADIMargin)o;
            }
            return api;
        }
        /// <summary>
        /// Returns an account item using the same registry, LoadApi and CLSID fallback order as
        /// GetMarginItem.
        /// </summary>
        TCTradeWrapperAPILib.ADIAccount GetAccountItem()
        {
            TCTradeWrapperAPILib.ADIAccount api = null;
            if (ApiLoader_is_ready)
            {
                try
                {
                    object registryValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + TCoreOrderService._systemName_, "TCore", "");
                    string tcorePath = "";
                    if (registryValue != null)
                    {
                        tcorePath = registryValue.ToString();
                    }
                    else
                    {
                        registryValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\WOW6432Node\\JALRELOR\\" + TCoreOrderService._systemName_, "TCore", "");
                        if (registryValue != null)
                        {
                            tcorePath = registryValue.ToString();
                        }
                    }

                    if (File.Exists(tcorePath))
                    {
                        FileInfo fi = new FileInfo(tcorePath);
                        if (File.Exists(fi.DirectoryName + "\\Components\\ApiLoader64.dll"))
                        {
                            SetDllDirectory(fi.DirectoryName + "\\Components");
                            // The account object is requested by its own name string, and the cast
                            // happens inside the try.
                            api = (TCTradeWrapperAPILib.ADIAccount)LoadApi(fi.DirectoryName, "TCore.TradeDataAccount.1");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, Puzzle.Predefine.Enum.LogTag.Common, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            // The CLSID fallback runs on the caller's thread even when the loader path was
            // skipped.
            if (api == null)
            {
                Guid clsGuid = new Guid("758B63D4-D8C9-492B-AB2B-A1014AAC1FA3");
                Object o = Activator.CreateInstance(Marshal.GetTypeFromCLSID(clsGuid));
                api = (TCTradeWrapperAPILib.ADIAccount)o;
            }
            return api;
        }
        /// <summary>
        /// Unlike the other getters, this one tries the LoadApi path without checking
        /// ApiLoader_is_ready, and it runs that attempt on a joined helper thread like
        /// GetPositionItem.
        /// </summary>
        TCTradeWrapperAPILib.adiPositionTracker GetPositionTrackerItem()
        {
            TCTradeWrapperAPILib.adiPositionTracker api = null;

            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(
                delegate ()
                {
                    try
                    {
                        object registryValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + TCoreOrderService._systemName_, "TCore", "");
                        string tcorePath = "";
                        if (registryValue != null)
                        {
                            tcorePath = registryValue.ToString();
                        }
                        else
                        {
                            registryValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\WOW6432Node\\JALRELOR\\" + TCoreOrderService._systemName_, "TCore", "");
                            if (registryValue != null)
                            {
                                tcorePath = registryValue.ToString();
                            }
                        }

                        if (File.Exists(tcorePath))
                        {
                            FileInfo fi = new FileInfo(tcorePath);
                            if (File.Exists(fi.DirectoryName + "\\Components\\ApiLoader64.dll"))
                            {
                                SetDllDirectory(fi.DirectoryName + "\\Components");
                                // The tracker is requested by the plain name "PositionTracker"
                                // rather than a dotted name like the other items.
                                IDispatch dp = LoadApi(fi.DirectoryName, "PositionTracker");
                                api = (TCTradeWrapperAPILib.adiPositionTracker)dp;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, Puzzle.Predefine.Enum.LogTag.Common, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            ));
            thread.Start();
            // Join makes the call synchronous, so a slow load blocks the caller here.
            thread.Join();

            // When the helper thread left api null, the tracker is created by CLSID on the calling
            // thread.
            if (api == null)
            {
                Guid clsGuid = new Guid("6E586DA2-9AA7-48DA-83EB-510F61E3CBB9");
                Object o = Activator.CreateInstance(Marshal.GetTypeFromCLSID(clsGuid));
                api = (TCTradeWrapperAPILib.adiPositionTracker)o;
            }
            return api;
        }

        /// <summary>
        /// Returns the futures/options new-order parameter object, with the same loader-then-CLSID
        /// order as GetMarginItem.
        /// </summary>
        TCTradeWrapperAPILib.NOPFutOpt GetNOPFutOptItem()
        {
            TCTradeWrapperAPILib.NOPFutOpt api = null;
            if (ApiLoader_is_ready)
            {
                try
                {
                    object registryValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + TCoreOrderService._systemName_, "TCore", "");
                    string tcorePath = "";
                    if (registryValue != null)
                    {
                        tcorePath = registryValue.ToString();
                    }
                    else
                    {
                        registryValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\WOW6432Node\\JALRELOR\\" + TCoreOrderService._systemName_, "TCore", "");
                        if (registryValue != null)
                        {
                            tcorePath = registryValue.ToString();
                        }
                    }

                    if (File.Exists(tcorePath))
                    {
                        FileInfo fi = new FileInfo(tcorePath);
                        if (File.Exists(fi.DirectoryName + "\\Components\\ApiLoader64.dll"))
                        {
                            SetDllDirectory(fi.DirectoryName + "\\Components");
                            api = (TCTradeWrapperAPILib.NOPFutOpt)LoadApi(fi.DirectoryName, "TCore.TradeNewOrderParametersFutOpt.1");
                        }
                    }

                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, Puzzle.Predefine.Enum.LogTag.Common, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            if (api == null)
            {
                Guid clsGuid = new Guid("FD1350F3-7D1B-4DAF-840F-B7BF6DE06607");
                Object o = Activator.CreateInstance(Marshal.GetTypeFromCLSID(clsGuid));
                api = (TCTradeWrapperAPILib.NOPFutOpt)o;
                // The debug line records that the CLSID path was used, tagged with _shortID, which
                // makes the fallback visible in logs.
                _logManager.Debug(string.Format("[{0}] GetNOPFutOptItem use new api", _shortID));
            }
            return api;
        }
        /// <summary>
        /// Returns the stock new-order parameter object; it differs from GetNOPFutOptItem only in
        /// the name string, the CLSID and the log text.
        /// </summary>
        TCTradeWrapperAPILib.NOPStock GetNOPStockItem()
        {
            TCTradeWrapperAPILib.NOPStock api = null;
            if (ApiLoader_is_ready)
            {
                try
                {
                    object registryValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + TCoreOrderService._systemName_, "TCore", "");
                    string tcorePath = "";
                    if (registryValue != null)
                    {
                        tcorePath = registryValue.ToString();
                    }
                    else
                    {
                        registryValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\WOW6432Node\\JALRELOR\\" + TCoreOrderService._systemName_, "TCore", "");
                        if (registryValue != null)
                        {
                            tcorePath = registryValue.ToString();
                        }
                    }

                    if (File.Exists(tcorePath))
                    {
                        FileInfo fi = new FileInfo(tcorePath);
                        if (File.Exists(fi.DirectoryName + "\\Components\\ApiLoader64.dll"))
                        {
                            SetDllDirectory(fi.DirectoryName + "\\Components");
                            api = (TCTradeWrapperAPILib.NOPStock)LoadApi(fi.DirectoryName, "TCore.TradeNewOrderParametersStock.1");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, Puzzle.Predefine.Enum.LogTag.Common, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }

            if (api == null)
            {
                Guid clsGuid = new Guid("26A9FCF9-93E2-486F-8139-A3D2772957B9");
                Object o = Activator.CreateInstance(Marshal.GetTypeFromCLSID(clsGuid));
                api = (TCTradeWrapperAPILib.NOPStock)o;
                // As with the futures/options item, the debug log marks the CLSID fallback.
                _logManager.Debug(string.Format("[{0}] GetNOPStockItem use new api", _shortID));
            }

            return api;
        }

        /// <summary>
        /// Forwards the call unchanged to _tradeApi; obj is passed by ref, so anything the API
        /// writes into it reaches the caller.
        /// </summary>
        public void DoSomething(int funcType, int param1, string param2, ref object obj)
        {
            this._tradeApi.DoSomething(funcType, param1, param2, ref obj);
        }

        /// <summary>
        /// Rebuilds the simulated-position cache from _tradeAdvAPI and raises OnSimPosition once
        /// per entry; strData is not read.
        /// </summary>
        private void TradeAdvAPI_OnSimPositionUpdate(string strData)
        {
            int liCount = this._tradeAdvAPI.GetSimPositionCount();
            for (int i = 0; i < liCount; i++)
            {
                string symbolOut = "";
                // GetSimPosition fills the symbol through the ref argument and returns the
                // quantity for index i.
                int posQty = this._tradeAdvAPI.GetSimPosition(i, ref symbolOut);

                SimPosition simPosition = new SimPosition();
                simPosition.Symbol = symbolOut;
                simPosition.Quantity = posQty;

                // The cache is keyed by symbol, so a later entry for the same symbol replaces the
                // earlier one; the lock matches the one in QuerySimPosition.
                lock (this._simPositions)
                {
                    this._simPositions[symbolOut] = simPosition;
                }
                bool isEndOfList = false;
                // Only the last index is flagged as the end, e.g. with 3 entries the flags are
                // false, false, true; with 0 entries no event is raised at all.
                if (i == liCount - 1)
                {
                    isEndOfList = true;
                }
                // The handler runs on the thread that delivered the update, outside the cache
                // lock.
                if (this.OnSimPosition != null)
                {
                    this.OnSimPosition(simPosition, isEndOfList);
                }
            }
        }

        /// <summary>
        /// Ignored when no advanced API is present; Param is not forwarded, and the call only
        /// queues the request.
        /// </summary>
        public void SetSimPosition(string Symbol, int Qty, string Param)
        {
            if (this._tradeAdvAPI == null)
                return;
            this.AddSetSimPositionQueue(Symbol, Qty);
        }

        /// <summary>
        /// Debounces simulated-position writes: only the latest quantity per symbol is kept, and a
        /// single one-shot timer sends them one second after the last call.
        /// </summary>
        private void AddSetSimPositionQueue(string Symbol, int Qty)
        {
            // Null or empty symbols are dropped, so they never reach the queue or the dictionary.
            if (string.IsNullOrEmpty(Symbol))
                return;
            lock (this.dict_setSimPosition)
            {
                // Overwrites any pending quantity, e.g. calls with 5 and then 7 for the same
                // symbol within a second send only 7.
                this.dict_setSimPosition[Symbol] = Qty;
            }
            // The symbol is queued only once even if it is set many times before the flush.
            if (!this.setSimPositionQueue.Contains(Symbol))
                this.setSimPositionQueue.Enqueue(Symbol);
            // Due time 1000 ms with period 0 makes the timer fire once; Change on the existing
            // timer restarts the one-second wait on every new request.
            if (this.setSimPositionTimer == null)
                this.setSimPositionTimer = new System.Threading.Timer(new System.Threading.TimerCallback(this.DoSetSimPosition), null, 1000, 0);
            else
                this.setSimPositionTimer.Change(1000, 0);
        }
        /// <summary>
        /// Timer callback that drains the queue and sends each symbol's latest quantity to
        /// _tradeAdvAPI.
        /// </summary>
        private void DoSetSimPosition(object state)
        {
            while (this.setSimPositionQueue.Count > 0)
            {
                string Symbol = this.setSimPositionQueue.Dequeue();
                int Qty = 0;
                lock (this.dict_setSimPosition)
                {
                    // The quantity is taken and removed under the same lock used by
                    // AddSetSimPositionQueue, so a value set after this point gets a new queue
                    // entry and a later send.
                    if (this.dict_setSimPosition.ContainsKey(Symbol))
                    {
                        Qty = dict_setSimPosition[Symbol];
                        this.dict_setSimPosition.Remove(Symbol);
                    }
                    else
                    {
                        // A queued symbol with no pending quantity ends the drain, and any symbols
                        // still queued wait for the next timer run.
                        break;
                    }
                }
                // The send happens outside the lock, so new requests can be queued while the API
                // call runs.
                this._tradeAdvAPI.SetSimPosition(Symbol, Qty, null);
                _logManager.Debug(string.Format("[{0}] SetSimPosition {1} {2}", _shortID, Symbol, Qty));
            }
        }

        /// <summary>
        /// Gives OnQuerySimPosition a list snapshot of the cached positions; nothing happens when
        /// no handler is attached.
        /// </summary>
        public void QuerySimPosition()
        {
            if (this.OnQuerySimPosition != null)
            {
                // The handler is invoked while the cache lock is held, so a concurrent
                // OnSimPosition update waits until the handler returns.
                lock (this._simPositions)
                {
                    List<SimPosition> simPositions = this._simPositions.Values.ToList();
                    this.OnQuerySimPosition(simPositions);
                }
            }
        }

        /// <summary>
        /// Logs the request and passes every argument through to _tradeApi.GeneralQuery.
        /// </summary>
        public void GeneralQuery(int index, string queryName, string queryParam, int lContentEncodeType, string acctMask)
        {
            _logManager.Debug(this, "[GeneralQuery] index=" + index + " queryName=" + queryName + " queryParam=" + queryParam + " acctMask=" + acctMask);
            this._tradeApi.GeneralQuery(index, queryName, queryParam, lContentEncodeType, acctMask);
        }

        /// <summary>
        /// Starts an order re-query for every TC-group trading account, unless one is already in
        /// progress.
        /// </summary>
        public void ReQueryOrder()
        {
            _logManager.Debug(this, "[ReQueryOrder]");
            // A non-null reloadTimer_queryOrder means a re-query is running, so repeated calls do
            // nothing until ReloadTimeOut clears the timer.
            if (this.reloadTimer_queryOrder == null)
            {
                // One-shot 10-second timer; when it fires, ReloadTimeOut clears the state and
                // triggers the report reset.
                this.reloadTimer_queryOrder = new System.Threading.Timer(new System.Threading.TimerCallback(this.ReloadTimeOut), null, 10000, 0);
                string queryName = "ReQueryOrder";
                int index = 1;
                // The false argument is passed through to GetTradingAccount as given.
                List<TradingAccount> trdAccounts = GetTradingAccount(false);
                foreach (TradingAccount acct in trdAccounts)
                {
                    // Only accounts in the TC group are tracked in list_ReQueryOrder and
                    // considered for a query.
                    if (acct.AccountGroupType == AccountGroupType.TC)
                    {
                        this.list_ReQueryOrder.Add(acct);
                        // Accounts whose IDs start with "1999_" or "1998_" are still added to the
                        // list, but no query is sent for them; others are queried with mask
                        // "BrokerId-AccountId", index 1 and encode type 1.
                        if (acct.AccountId.StartsWith("1999_") == false && acct.AccountId.StartsWith("1998_") == false)
                        {
                            this.GeneralQuery(index, queryName, "", 1, acct.BrokerId + "-" + acct.AccountId);
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Ends a re-query round: releases the timer so ReQueryOrder can start again, empties the
        /// tracked accounts, and starts the report reset in the background.
        /// </summary>
        private void ReloadTimeOut(object state)
        {
            _logManager.Debug(this, "[ReloadTimeOut]");
            try
            {
                // Disposing and nulling the timer is what re-arms ReQueryOrder's guard.
                if (this.reloadTimer_queryOrder != null)
                {
                    this.reloadTimer_queryOrder.Dispose();
                    this.reloadTimer_queryOrder = null;
                }
                this.list_ReQueryOrder.Clear();
                // The reset runs on a thread that is not joined, so this timer callback returns at
                // once; exceptions thrown by the reset are swallowed inside the thread.
                System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(
                        delegate()
                        {
                            try
                            {
                                TradeAPI_OnReportReset();
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                    ));
                thread.Start();
                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Timer callback for reloadTimer_queryCombReport: releases that timer, clears
        /// list_ReQueryOrder and re-queries the combination report data.
        /// </summary>
        private void ReloadTimeOut2(object state)
        {
            _logManager.Debug(this, "[ReloadTimeOut2]");
            try
            {
                if (this.reloadTimer_queryCombReport != null)
                {
                    this.reloadTimer_queryCombReport.Dispose();
                    this.reloadTimer_queryCombReport = null;
                }
                this.list_ReQueryOrder.Clear();
                // The timer state must carry the account mask; a null state throws here and is
                // logged by the catch.
                string acctMask = state.ToString();
                // The two empty strings and false are passed to QueryCombReportData as they stand,
                // with the mask from the timer state.
                QueryCombReportData("", "", acctMask, false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds a one-line "Name":value text for logging from whichever known report or
        /// order-parameter object is passed in.
        /// </summary>
        string GetTCoreLog(object obj)
        {
            // Types are tried in order: execution report, filled order, futures/options order
            // parameters, stock order parameters; the first match returns.
            TCTradeWrapperAPILib.RPTExecutionReport rPTExecutionReport = obj as TCTradeWrapperAPILib.RPTExecutionReport;
            if (rPTExecutionReport != null)
            {
                return string.Format(@"""ReportID"":{0}, ""Account"":{1}, ""BrokerID"":{2}, ""Symbol"":{3}, ""Side"":{4}, ""OriginalQty"":{5}, ""OrderQty"":{6}, ""Price"":{7}, ""OrderType"":{8}, ""PositionEffect"":{9}, ""TimeInForce"":{10}, ""UserKey2"":{11}, ""CumQty"":{12}, ""LeavesQty"":{13}, ""ExecType"":{14}, ""TransactDate"":{15}, ""TransactTime"":{16}, ""ExecTypeText"":{17}, ""FilledOrdersCount"":{18}, ""OrderResult"":{19}, ""OrderID"":{20},  ""ErrorCode"":{21},", new object[]
                        {
                            rPTExecutionReport.ReportID,
                            rPTExecutionReport.Account,
                            rPTExecutionReport.BrokerID,
                            rPTExecutionReport.Symbol,
                            rPTExecutionReport.Side,
                            rPTExecutionReport.OriginalQty,
                            rPTExecutionReport.OrderQty,
                            rPTExecutionReport.Price,
                            rPTExecutionReport.OrderType,
                            rPTExecutionReport.PositionEffect,
                            rPTExecutionReport.TimeInForce,
                            rPTExecutionReport.UserKey2,
                            rPTExecutionReport.CumQty,
                            rPTExecutionReport.LeavesQty,
                            rPTExecutionReport.ExecType,
                            rPTExecutionReport.TransactDate,
                            rPTExecutionReport.TransactTime,
                            rPTExecutionReport.ExecTypeText,
                            rPTExecutionReport.FilledOrdersCount,
                            rPTExecutionReport.OrderResult,
                            rPTExecutionReport.OrderID,
                            rPTExecutionReport.ErrorCode
                        });
            }
            // Filled-order reports log match price and quantity, trade type and exchange code
            // instead of the order quantities.
            TCTradeWrapperAPILib.RptFilledOrder rptFilledOrder = obj as TCTradeWrapperAPILib.RptFilledOrder;
            if (rptFilledOrder != null)
            {
                return string.Format(@"""ReportID"":{0}, ""Account"":{1}, ""BrokerID"":{2}, ""Symbol"":{3}, ""Side"":{4}, ""OrderID"":{5}, ""MatchedPrice"":{6}, ""MatchedQty"":{7}, ""PositionEffect"":{8}, ""TransactDate"":{9}, ""TransactTime"":{10}, ""UserKey2"":{11}, ""TradeType"":{12}, ""ExCode"":{13}", new object[]
                        {
                            rptFilledOrder.ReportID,
                            rptFilledOrder.Account,
                            rptFilledOrder.BrokerID,
                            rptFilledOrder.Symbol,
                            rptFilledOrder.Side,
                            rptFilledOrder.OrderID,
                            rptFilledOrder.MatchedPrice,
                            rptFilledOrder.MatchedQty,
                            rptFilledOrder.PositionEffect,
                            rptFilledOrder.TransactDate,
                            rptFilledOrder.TransactTime,
                            rptFilledOrder.UserKey2,
                            rptFilledOrder.TradeType,
                            rptFilledOrder.ExCode
                        });
            }
            // The futures/options parameters include PositionEffect; the stock parameters below do
            // not.
            TCTradeWrapperAPILib.NOPFutOpt nOPFutOpt = obj as TCTradeWrapperAPILib.NOPFutOpt;
            if (nOPFutOpt != null)
            {
                return string.Format(@"""BrokerID"":{0}, ""Account"":{1}, ""Symbol"":{2}, ""Price"":{3}, ""Side"":{4}, ""TimeInForce"":{5}, ""OrderType"":{6}, ""OrderQty"":{7}, ""PositionEffect"":{8}, ""ExtCommands"":{9}, ""UserKey1"":{10}, ""UserKey2"":{11}, ""UserKey3"":{12}, ""SlicedType"":{13},", new object[]
                        {
                            nOPFutOpt.BrokerID,
                            nOPFutOpt.Account,
                            nOPFutOpt.Symbol,
                            nOPFutOpt.Price,
                            nOPFutOpt.Side,
                            nOPFutOpt.TimeInForce,
                            nOPFutOpt.OrderType,
                            nOPFutOpt.OrderQty,
                            nOPFutOpt.PositionEffect,
                            nOPFutOpt.ExtCommands,
                            nOPFutOpt.UserKey1,
                            nOPFutOpt.UserKey2,
                            nOPFutOpt.UserKey3,
                            nOPFutOpt.SlicedType
                        });
            }
            // Stock parameters use the same fields as futures/options except PositionEffect, and
            // SlicedType sits in a different position.
            TCTradeWrapperAPILib.NOPStock nOPStock = obj as TCTradeWrapperAPILib.NOPStock;
            if (nOPStock != null)
            {
                return string.Format(@"""BrokerID"":{0}, ""Account"":{1}, ""Symbol"":{2}, ""Price"":{3}, ""Side"":{4}, ""TimeInForce"":{5}, ""OrderType"":{6}, ""OrderQty"":{7}, ""SlicedType"":{8}, ""ExtCommands"":{9}, ""UserKey1"":{10}, ""UserKey2"":{11}, ""UserKey3"":{12}, ", new object[]
                        {
                            nOPStock.BrokerID,
                            nOPStock.Account,
                            nOPStock.Symbol,
                            nOPStock.Price,
                            nOPStock.Side,
                            nOPStock.TimeInForce,
                            nOPStock.OrderType,
                            nOPStock.OrderQty,
                            nOPStock.SlicedType,
                            nOPStock.ExtCommands,
                            nOPStock.UserKey1,
                            nOPStock.UserKey2,
                            nOPStock.UserKey3
                        });
            }
            // Returned for null input or any other type.
            return "undefined";
        }

        /// <summary>
        /// Cancels each report that the time-sequenced position query returns for the
        /// broker@account@symbol key, using an empty cancel parameter; errors are logged and not
        /// rethrown.
        /// </summary>
        public void CancelLastOne(string brokerID, string account, string symbol)
        {
            try
            {
                // A fresh report collection is created by CLSID for GetReportData to fill.
                TCTradeWrapperAPILib.RPTReports rpts = (TCTradeWrapperAPILib.RPTReports)System.Activator.CreateInstance(System.Type.GetTypeFromCLSID(new System.Guid("597B9AE7-55D3-48B4-92F0-12840541C8C7")));
                String key = String.Format("{0}@{1}@{2}", brokerID, account, symbol);
                _tradeApi.GetReportData((int)TCTradeWrapperAPILib.AccountSummaryReportDataType.llReportQty_TimeSeqPos, key, rpts);

                // CancelOrder is called once per returned report; an exception partway through
                // stops the loop, so the remaining reports are not cancelled.
                for (int i = 0; i < rpts.Count; i++)
                {
                    string reportID = rpts.GetReportID(i);
                    this.CancelOrder(reportID, "");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Cancels every report returned by the buy/sell-and-new-pending query for the
        /// broker@account@symbol key.
        /// </summary>
        public void CancelAllOrders(string brokerID, string account, string symbol)
        {
            try
            {
                TCTradeWrapperAPILib.RPTReports rpts = (TCTradeWrapperAPILib.RPTReports)System.Activator.CreateInstance(System.Type.GetTypeFromCLSID(new System.Guid("597B9AE7-55D3-48B4-92F0-12840541C8C7")));
                String key = String.Format("{0}@{1}@{2}", brokerID, account, symbol);
                // Only the report data type differs from CancelLastOne.
                _tradeApi.GetReportData((int)TCTradeWrapperAPILib.AccountSummaryReportDataType.llReportQty_BuySell_AndNewPending, key, rpts);

                for (int i = 0; i < rpts.Count; i++)
                {
                    string reportID = rpts.GetReportID(i);
                    // Each cancel carries the "FlowControl;FitOrderFreq=1" parameter string to
                    // CancelOrder.
                    this.CancelOrder(reportID, "FlowControl;FitOrderFreq=1");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }


        /// <summary>
        /// Looks up one preference value for a symbol, trying the user file TradePreference.ini
        /// first and then TradePreference_default.ini; returns "" when nothing is found or any step
        /// throws.
        /// </summary>
        public string GetTradePreferenceSetting(string symbol, string key)
        {
            string result = "";
            try
            {
                string symbolPrefix = "";
                // The section name is the first three dot-separated parts, e.g. "TC.F.ABC.XYZ"
                // gives "TC.F.ABC"; a symbol with fewer than three parts throws, and the catch
                // returns "".
                string[] splitSymbol = symbol.Split('.');
                symbolPrefix = splitSymbol[0] + "." + splitSymbol[1] + "." + splitSymbol[2];

                // Both ini files are read in full on every call, so edits take effect on the next
                // lookup.
                string filename = Prop.AppManagerPath + "TradePreference_default.ini";
                string[] sections;
                string[] keys;
                Dictionary<string, string> keyValues = new Dictionary<string, string>();
                Dictionary<string, Dictionary<string, string>> dicDic_Default = new Dictionary<string, Dictionary<string, string>>();
                if (File.Exists(filename))
                {
                    // Builds section to key to value maps; a missing file or a null section or key
                    // list leaves the map empty or without that section.
                    sections = TCoreAPI.Util.ReadSections(filename);
                    if (sections != null)
                    {
                        foreach (string section in sections.ToList())
                        {
                            keys = TCoreAPI.Util.ReadKeys(section, filename);
                            if (keys != null)
                            {
                                keyValues = new Dictionary<string, string>();
                                foreach (string keyName in keys.ToList())
                                {
                                    keyValues[keyName] = TCoreAPI.Util.ReadValue(section, keyName, filename, "");
                                }
                                dicDic_Default[section] = keyValues;
                            }
                        }
                    }
                }

                // The user file is parsed the same way into its own map, so its values never
                // overwrite the defaults.
                filename = Prop.AppManagerPath + "TradePreference.ini";
                Dictionary<string, Dictionary<string, string>> dicDic = new Dictionary<string, Dictionary<string, string>>();
                if (File.Exists(filename))
                {
                    sections = TCoreAPI.Util.ReadSections(filename);
                    if (sections != null)
                    {
                        foreach (string section in sections.ToList())
                        {
                            keys = TCoreAPI.Util.ReadKeys(section, filename);
                            if (keys != null)
                            {
                                keyValues = new Dictionary<string, string>();
                                foreach (string keyName in keys.ToList())
                                {
                                    keyValues[keyName] = TCoreAPI.Util.ReadValue(section, keyName, filename, "");
                                }
                                dicDic[section] = keyValues;
                            }
                        }
                    }
                }

                keyValues = new Dictionary<string, string>();
                // The category section FUTURE, OPTION or STOCK replaces the exact prefix only when
                // the default file lacks it, and then the user file is also searched by the
                // category name; symbols that match none keep the exact prefix.
                if (dicDic_Default.ContainsKey(symbolPrefix) == false)
                {
                    // "TC.F" and "TC.O" have no trailing dot, unlike "TC.S.", so these match on
                    // the first four characters only.
                    if (symbol.StartsWith("TC.F"))
                    {
                        symbolPrefix = "FUTURE";
                    }
                    else if (symbol.StartsWith("TC.O"))
                    {
                        symbolPrefix = "OPTION";
                    }
                    else if (symbol.StartsWith("TC.S."))
                    {
                        symbolPrefix = "STOCK";
                    }
                }

                keyValues = new Dictionary<string, string>();
                // The two filled-in keys below are added to this call's local map only and never
                // written back to the file.
                if (dicDic.ContainsKey(symbolPrefix) == true)
                {
                    keyValues = dicDic[symbolPrefix];
                    if (keyValues.ContainsKey("THEORY_PL_PRICE_TYPE") == false)
                    {
                        keyValues["THEORY_PL_PRICE_TYPE"] = "0";
                    }
                    if (keyValues.ContainsKey("POSITION_EFFECT") == false)
                    {
                        keyValues["POSITION_EFFECT"] = "1";
                    }

                    // A key that exists with an empty value counts as not found, so the default
                    // file is consulted next.
                    if (keyValues.ContainsKey(key))
                    {
                        result = keyValues[key];
                    }
                }

                if (string.IsNullOrEmpty(result))
                {
                    // A prefix missing from the default file throws KeyNotFoundException here,
                    // which the catch turns into a "" result.
                    keyValues = dicDic_Default[symbolPrefix];
                    if (keyValues.ContainsKey("THEORY_PL_PRICE_TYPE") == false)
                    {
                        keyValues["THEORY_PL_PRICE_TYPE"] = "0";
                    }
                    if (keyValues.ContainsKey("POSITION_EFFECT") == false)
                    {
                        keyValues["POSITION_EFFECT"] = "1";
                    }

                    if (keyValues.ContainsKey(key))
                    {
                        result = keyValues[key];
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, (ex.Message + Environment.NewLine + ex.StackTrace));
            }
            return result;
        }
 

       

        /// <summary>
        /// Sets DisplayPrice for flat or reverse orders from the FLAT_/REVERSE_ preference keys,
        /// e.g. a Buy with FLAT_PRICE "0", FLAT_TICK_ENABLE "1" and FLAT_TICK "2" gets "BID-2T".
        /// </summary>
        private void SetFlatReversePriceByTradePreference(OrderData ord, string symbol, string key)
        {
            // Market orders are left untouched; every other type starts from "LAST".
            if (ord.OrderType != Puzzle.Predefine.Enum.Services.Order.OrderType.Market)
            {
                ord.DisplayPrice = "LAST";
                // Only Limit orders go further; other non-market types keep plain "LAST" with no
                // tick suffix.
                if (ord.OrderType == Puzzle.Predefine.Enum.Services.Order.OrderType.Limit) 
                {
                    string enable_flag = "0";
                    if (key == "FLAT")
                    {
                        // The enable flags default to "0", and any key other than FLAT or REVERSE
                        // also leaves the flag at "0", so the price stays "LAST".
                        enable_flag = Func.GetAppGlobalPermanentData("EnableTradePreferenceFlat", "0", false);
                    }
                    else if (key == "REVERSE")
                    {
                        enable_flag = Func.GetAppGlobalPermanentData("EnableTradePreferenceReverse", "0", false);
                    }

                    // With the flag off, Limit orders keep plain "LAST".
                    if (enable_flag == "1")
                    {
                        string tradePreferenceSetting_Price = this.GetTradePreferenceSetting(symbol, key + "_PRICE");
                        // "0" uses the own side of the book (Buy BID, Sell ASK), "1" uses LAST,
                        // "2" the opposite side (Buy ASK, Sell BID); any other value, including
                        // "", keeps "LAST". Any side other than Buy is handled as Sell.
                        if (tradePreferenceSetting_Price == "0")
                        {
                            if (ord.BSType == BSType.Buy)
                            {
                                ord.DisplayPrice = "BID";
                            }
                            else
                            {
                                ord.DisplayPrice = "ASK";
                            }
                        }
                        else if (tradePreferenceSetting_Price == "1")
                        {
                            ord.DisplayPrice = "LAST";
                        }
                        else if (tradePreferenceSetting_Price == "2")
                        {
                            if (ord.BSType == BSType.Buy)
                            {
                                ord.DisplayPrice = "ASK";
                            }
                            else
                            {
                                ord.DisplayPrice = "BID";
                            }
                        }

                        // The tick count is used as read, with no check that it is a number.
                        string tradePreferenceSetting_Tick = this.GetTradePreferenceSetting(symbol, key + "_TICK");

                        string tradePreferenceSetting_Tick_Enable = this.GetTradePreferenceSetting(symbol, key + "_TICK_ENABLE");
                        // Buys step down and sells step up by the configured ticks, e.g. Sell with
                        // ASK and tick "3" gives "ASK+3T".
                        if (tradePreferenceSetting_Tick_Enable == "1")
                        {
                            if (ord.BSType == BSType.Buy)
                            {
                                ord.DisplayPrice = ord.DisplayPrice + "-" + tradePreferenceSetting_Tick + "T";
                            }
                            else
                            {
                                ord.DisplayPrice = ord.DisplayPrice + "+" + tradePreferenceSetting_Tick + "T";
                            }
                        }
                        else
                        {
                            // With ticks disabled a zero offset is still appended, e.g. "LAST+0T".
                            ord.DisplayPrice = ord.DisplayPrice + "+0T";
                        }
                    }
                }
            }
        }
    }
}
