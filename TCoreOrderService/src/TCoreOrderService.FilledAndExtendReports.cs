/*
 * Converts trade API report callbacks into domain objects, feeds them to the order work set, and
 * maps numeric and string codes onto the project's enums. A filled report is read on the caller's
 * thread into one reused report item, converted, and fed under its channel key. Each extended
 * report is handled on a new thread and dispatched on its numeric data type. The four handled
 * types build combination-order data, parse monitor statistics, raise a monitor alert (with sound,
 * system message and history), and delete an alert. Raising and deleting alerts share the delete
 * list, which is guarded by a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Events;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum.Services;
using Puzzle.Predefine.Enum.Services.Order;
using Newtonsoft.Json.Linq;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services;
using System.Threading;
using System.Xml.Linq;
using System.Xml;
using System.Media;
using TCTradeWrapperAPILib;
using I4Framework;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Order;
using TCoreAPI;

using TCoreOrderService.Context;
namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, Puzzle.Predefine.Interfaces.IProcessMessageService, Puzzle.Predefine.Interfaces.Services.Order.IOrderService
    {
        /// <summary>
        /// Handles one filled-report notification: it fetches the report data for reportId,
        /// converts it, and feeds the result to the work set. Start and End are always logged, so
        /// an empty Start/End pair means the report was skipped or failed.
        /// </summary>
        public void TradeAPI_OnFilledReport(string reportId)
        {
            _logManager.Info(string.Format("[{0}] {1} {2}[{3}] {4}", _shortID, "TCoreOrderService", "TradeAPI_OnFilledReport", reportId, "Start"),
                12033, "TradeAPI_OnFilledReport", "D:\\GitLab-Runner\\builds\\ZR6tUx9o\\0\\winapp\\i5\\MDIPrismFramework\\05.Services\\TCoreOrderService\\TCoreOrderService.cs");

            // Without a work set there is nowhere to feed the report, so the call only logs a
            // warning. When the trade API is null, nothing is logged between Start and End.
            if(_orderWorkSet == null)
            {
                _logManager.Warn(string.Format("[{0}] {1} {2}[{3}] {4}", _shortID, "TCoreOrderService", "TradeAPI_OnFilledReport", reportId, "fail, _orderWorkSet is null"),
                    12037, "TradeAPI_OnFilledReport", "D:\\GitLab-Runner\\builds\\ZR6tUx9o\\0\\winapp\\i5\\MDIPrismFramework\\05.Services\\TCoreOrderService\\TCoreOrderService.cs");
            }
            else if (_tradeApi != null)
            {
                // The report item is created on first use and reused on later calls, so it is
                // shared state across filled-report callbacks.
                if (m_RptFilledOrder == null)
                {
                    m_RptFilledOrder = GetFilledReportItem();
                }
                else
                {
                    // A reused item is passed "ClearAllData" before it is refilled, so fields left
                    // over from the previous report cannot leak into this one.
                    m_RptFilledOrder.GetItemData("ClearAllData");
                }

                // Fills m_RptFilledOrder in place. Only a return code of 1 is treated as success;
                // any other code just falls through to the End log.
                int nErrCode = _tradeApi.GetReportData(0, reportId, m_RptFilledOrder);
                if (nErrCode == 1)
                {
                    _logManager.Info(string.Format("[{0}] {1} {2}[{3}]", _shortID, "TCoreOrderService", "_tradeApi.GetReportData update filled", reportId),
                        12048, "TradeAPI_OnFilledReport", "D:\\GitLab-Runner\\builds\\ZR6tUx9o\\0\\winapp\\i5\\MDIPrismFramework\\05.Services\\TCoreOrderService\\TCoreOrderService.cs");

                    // FetchFilledReport reads the filled item's fields. A null result means the
                    // data could not be turned into a report, and that case is only logged.
                    Puzzle.Predefine.Domains.Services.Order.FilledReport filledReport = FetchFilledReport(m_RptFilledOrder);
                    if (filledReport != null)
                    {
                        FilledReportWorkSetDataContext postValue = new FilledReportWorkSetDataContext();
                        // The channel key decides which subscribers of the work set receive this
                        // report.
                        postValue.Key = filledReport.ToChannelKey();
                        postValue.Value = filledReport;
                        _orderWorkSet.Feed(postValue);
                    }
                    else
                    {
                        _logManager.Info(string.Format("[{0}] {1} {2}[{3}] {4}", _shortID, "TCoreOrderService", "TradeAPI_OnExecutionReport", reportId, "Execution Report Error"),
                            12056, "TradeAPI_OnFilledReport", "D:\\GitLab-Runner\\builds\\ZR6tUx9o\\0\\winapp\\i5\\MDIPrismFramework\\05.Services\\TCoreOrderService\\TCoreOrderService.cs");
                    }
                    
                }
            }                                 
            // Reached on every path, including a null work set, a null API and a failed
            // GetReportData.
            _logManager.Info(string.Format("[{0}] {1} {2}[{3}] {4}", _shortID, "TCoreOrderService", "TradeAPI_OnFilledReport", reportId, "End"),
                12068, "TradeAPI_OnFilledReport", "D:\\GitLab-Runner\\builds\\ZR6tUx9o\\0\\winapp\\i5\\MDIPrismFramework\\05.Services\\TCoreOrderService\\TCoreOrderService.cs");
        }

        /// <summary>
        /// Dispatches an extended report by dataType. All work runs on a newly started thread, so
        /// the callback returns at once and several reports may be processed at the same time.
        /// Every early return below ends only that thread.
        /// </summary>
        private void TradeApi_OnExtendReport(int dataType, string strReportData)
        {
            // Each call starts its own thread, and nothing orders them, so two reports of the same
            // type can be stored and fed in either order.
            new Thread(new ThreadStart(() => {
                // The outer catch logs any exception, such as an index past the end of subStr.
                // Without it, an exception here would go unhandled on the worker thread.
                try
                {
                    // Type 32: the payload's first two pipe fields are a client order ID and a
                    // numeric exec ID. The full combination-order record is then pulled from the
                    // API by those keys.
                    if (dataType == 32)
                    {
                        // Split needs at least two fields, because subStr[1] is read next. Data
                        // with no pipe would throw and be caught by the outer catch.
                        string[] subStr = strReportData.Split('|');
                        string strClOrderID = subStr[0];
                        // An empty client order ID drops the report without a log entry.
                        if (strClOrderID == "")
                            return;
                        int nExecID;
                        // A non-numeric exec ID skips the whole report silently.
                        if (int.TryParse(subStr[1], out nExecID))
                        {
                            bool IsLast = true;
                            adiCombinationOrderItem adiOrderItem = new adiCombinationOrderItem();
                            // GetAccountData fills adiOrderItem, and each field is then read back
                            // by name as a string.
                            _tradeApi.GetAccountData(dataType, nExecID, strClOrderID, adiOrderItem);
                            string BrokerID = adiOrderItem.GetItemData("BrokerID");
                            string Account = adiOrderItem.GetItemData("Account");
                            string CombSide = adiOrderItem.GetItemData("CombSide");
                            string StatusMsg = adiOrderItem.GetItemData("StatusMsg");
                            string ExecType = adiOrderItem.GetItemData("ExecType");
                            string InsertTime = adiOrderItem.GetItemData("InsertTime");
                            string FilledTime = adiOrderItem.GetItemData("FilledTime");
                            string OptCombCode = adiOrderItem.GetItemData("OptCombCode");
                            // When OptCombCode is empty, GroupCode is used in its place, so the
                            // record always carries one of the two codes when the API supplies
                            // either.
                            if (OptCombCode == "")
                            {
                                OptCombCode = adiOrderItem.GetItemData("GroupCode");
                            }
                            string OrderID = adiOrderItem.GetItemData("OrderID");
                            string FilledID = adiOrderItem.GetItemData("FilledID");
                            string Quantity = adiOrderItem.GetItemData("Quantity");
                            string FilledQuantity = adiOrderItem.GetItemData("FilledQuantity");
                            string Symbol = adiOrderItem.GetItemData("Symbol");
                            string SpreadType = adiOrderItem.GetItemData("SpreadType");
                            string SpreadTypeString = adiOrderItem.GetItemData("SpreadTypeString");
                            string OptCombID = adiOrderItem.GetItemData("OptCombID");

                            _logManager.Debug(this, string.Format("[TradeApi_OnExtendReport] 32 BrokerID={0} Account={1} CombSide={2} StatusMsg={3} ExecType={4} InsertTime={5} FilledTime={6} OptCombCode={7} OrderID={8} FilledID={9} Quantity={10} FilledQuantity={11} Symbol={12} SpreadType={13} OptCombID={14}",
                                BrokerID, Account, CombSide, StatusMsg, ExecType, InsertTime, FilledTime, OptCombCode, OrderID, FilledID, Quantity, FilledQuantity, Symbol, SpreadType, OptCombID));

                            // A missing or non-numeric quantity becomes 0 instead of failing the
                            // report.
                            int nQuantity = 0;
                            int.TryParse(Quantity, out nQuantity);
                            int nFilledQuantity = 0;
                            int.TryParse(FilledQuantity, out nFilledQuantity);

                            //目前OrderTime沒有時間格式 只有數值 先做轉換
                            if (InsertTime != "" && InsertTime.IndexOf(':') < 0)
                            {
                                int n = 0;
                                // Packs HHMMSS digits into a clock string. For example, 93015
                                // gives 93015/10000%100 = 9, 93015/100%100 = 30 and 93015%100 =
                                // 15, which yields "09:30:15". A non-numeric value is left as is
                                // and usually fails to parse below.
                                if( int.TryParse(InsertTime, out n) )
                                {
                                    InsertTime = string.Format("{0:00}:{1:00}:{2:00}", (n / 10000) % 100, (n / 100) % 100, n % 100);
                                }
                            }
                            string InsertTimeLocal = "";
                            if (InsertTime != "")
                            {
                                //api 給的時間是採用UTC 時間
                                try
                                {
                                    // Parsing a bare time gives today's date at that time. It is
                                    // then marked UTC, converted to local time, and only HH:mm:ss
                                    // is kept, so the date part is thrown away.
                                    var dt_local = System.DateTime.Parse(InsertTime);
                                    InsertTimeLocal = System.DateTime.SpecifyKind(dt_local, System.DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                }
                                catch (Exception)
                                {
                                    // An unparsable time becomes an empty string instead of
                                    // stopping the report.
                                    InsertTimeLocal = "";
                                }
                            }


                            //目前FilledTime沒有時間格式 只有數值 先做轉換
                            if (FilledTime != "" && FilledTime.IndexOf(':') < 0)
                            {
                                // Same HHMMSS-to-"HH:mm:ss" conversion as InsertTime, for example
                                // 141500 becomes "14:15:00".
                                int n = 0;
                                if (int.TryParse(FilledTime, out n))
                                {
                                    FilledTime = string.Format("{0:00}:{1:00}:{2:00}", (n / 10000) % 100, (n / 100) % 100, n % 100);
                                }
                            }

                            string FilledTimeLocal = "";
                            if (FilledTime != "")
                            {
                                //api 給的時間是採用UTC 時間
                                try
                                {
                                    var dt_local = System.DateTime.Parse(FilledTime);
                                    // As with InsertTime, the value is treated as UTC and shown as
                                    // local HH:mm:ss. A conversion that crosses midnight still
                                    // shows only the time.
                                    FilledTimeLocal = System.DateTime.SpecifyKind(dt_local, System.DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                }
                                catch (Exception)
                                {
                                    FilledTimeLocal = "";
                                }
                            }

                            // This check comes after all the conversions. A record without a
                            // symbol is dropped and never stored or fed, and no log entry beyond
                            // the debug line is written.
                            if (Symbol == "")
                                return;

                            // Both times hold the local strings, not the raw API values, and both
                            // quantities hold the parsed integers.
                            CombReportData result = new CombReportData
                            {
                                BrokerID = BrokerID,
                                Account = Account,
                                CombSide = CombSide,
                                StatusMsg = StatusMsg,
                                ExecType = ExecType,
                                InsertTime = InsertTimeLocal,
                                FilledTime = FilledTimeLocal,
                                OptCombCode = OptCombCode,
                                OrderID = OrderID,
                                FilledID = FilledID,
                                Quantity = nQuantity,
                                FilledQuantity = nFilledQuantity,
                                Symbol = Symbol,
                                SpreadType = SpreadType,
                                SpreadTypeString = SpreadTypeString,
                                OptCombID = OptCombID,
                            };

                            result.IsLast = IsLast;

                            if (result != null)
                            {
                                // Stores the record before feeding it, so anything that reads the
                                // store when the feed arrives sees the new entry.
                                StoreCombReportData(result);

                                CombReportDataWorkSetDataContext postValue = new CombReportDataWorkSetDataContext();
                                // Subscribers are reached through the record's own channel key.
                                postValue.Key = result.ToChannelKey();
                                postValue.Value = result;
                                _orderWorkSet.Feed(postValue);
                            }
                        }
                    }
                    else if (dataType == 40)
                    {
                        _logManager.Debug(this, "[TradeApi_OnExtendReport] 40 " + strReportData);

                        // Type 40 is a pipe-delimited monitor statistics line with ten fixed
                        // fields and three optional trailing fields, in the order read below.
                        string[] subStr = strReportData.Split('|');
                        // Fewer than ten fields drops the line, leaving only the debug log above.
                        if (subStr.Length >= 10)
                        {
                            string Symbol = subStr[0];
                            string BrokerID = subStr[1];
                            string Account = subStr[2];
                            string InfoAmount = subStr[3];
                            string ReportCount = subStr[4];
                            string FilledCount = subStr[5];
                            string CancelCount = subStr[6];
                            string OTR = subStr[7];
                            string Ratio = subStr[8];
                            string MaxQty = subStr[9];
                            string RepeatOrder1 = "";
                            string RepeatOrder2 = "";
                            string CumQty = "";
                            // Fields 10 to 12 may be missing. When a field is missing its string
                            // stays empty, and it parses to 0 below.
                            if (subStr.Length > 10)
                                RepeatOrder1 = subStr[10];
                            if (subStr.Length > 11)
                                RepeatOrder2 = subStr[11];
                            if (subStr.Length > 12)
                                CumQty = subStr[12];

                            // A record needs symbol, broker and account, because the account
                            // lookup below and the channel key use them. Any empty one ends the
                            // thread.
                            if (Symbol == "")
                            {
                                return;
                            }
                            if (BrokerID == "")
                            {
                                return;
                            }
                            if (Account == "")
                            {
                                return;
                            }

                            int nInfoAmount = 0;
                            int nReportCount = 0;
                            int nFilledCount = 0;
                            int nCancelCount = 0;
                            decimal nOTR = 0;
                            decimal nRatio = 0;
                            int nMaxQty = 0;
                            int nRepeatOrder1 = 0;
                            int nRepeatOrder2 = 0;
                            int nCumQty = 0;
                            // TryParse leaves 0 for any text that does not parse. OTR and Ratio
                            // are parsed as decimals and the rest as ints. For example, "abc" in
                            // CancelCount yields CancelCount = 0.
                            int.TryParse(InfoAmount, out nInfoAmount);
                            int.TryParse(ReportCount, out nReportCount);
                            int.TryParse(FilledCount, out nFilledCount);
                            int.TryParse(CancelCount, out nCancelCount);
                            decimal.TryParse(OTR, out nOTR);
                            decimal.TryParse(Ratio, out nRatio);
                            int.TryParse(MaxQty, out nMaxQty);
                            int.TryParse(RepeatOrder1, out nRepeatOrder1);
                            int.TryParse(RepeatOrder2, out nRepeatOrder2);
                            int.TryParse(CumQty, out nCumQty);

                            bool IsLast = true;

                            ReportMonitorData result = new ReportMonitorData
                            {
                                Symbol = Symbol,
                                BrokerID = BrokerID,
                                Account = Account,
                                InfoAmount = nInfoAmount,
                                ReportCount = nReportCount,
                                FilledCount = nFilledCount,
                                CancelCount = nCancelCount,
                                OTR = nOTR,
                                Ratio = nRatio,
                                MaxQty = nMaxQty,
                                RepeatOrder1 = nRepeatOrder1,
                                RepeatOrder2 = nRepeatOrder2,
                                CumQty = nCumQty,
                                IsLast = IsLast
                            };

                            // Trading accounts are looked up by a "BrokerID-Account" key, for
                            // example "B1-A7". When no account matches, AccountName and
                            // AccountType keep their defaults.
                            TradingAccount trading_account = GetTradingAccount(BrokerID + "-" + Account);
                            if (trading_account != null)
                            {
                                result.AccountName = trading_account.AccountName;
                                result.AccountType = trading_account.AccountType;
                            }

                            if (result != null)
                            {
                                // Stores the record, then feeds it to work-set subscribers under
                                // its channel key.
                                StoreReportMonitorData(result);

                                ReportMonitorDataWorkSetDataContext postValue = new ReportMonitorDataWorkSetDataContext();
                                postValue.Key = result.ToChannelKey();
                                postValue.Value = result;
                                _orderWorkSet.Feed(postValue);
                            }
                        }
                    }
                    else if (dataType == 41)
                    {
                        _logManager.Debug(this, "[TradeApi_OnExtendReport] 41 " + strReportData);

                        // Type 41 raises an alert from broker, account, symbol, comma-separated
                        // index names and matching conditions. An optional sixth field is the sent
                        // flag and an optional seventh is the alert ID.
                        string[] subStr = strReportData.Split('|');
                        // Fewer than five fields drops the alert after logging.
                        if (subStr.Length >= 5)
                        {
                            string BrokerID = subStr[0];
                            string Account = subStr[1];
                            string Symbol = subStr[2];
                            string Index = subStr[3];
                            string Condition = subStr[4];
                            string IsSent = "";
                            string AlertID = "";
                            if (subStr.Length >= 6)
                                IsSent = subStr[5];
                            if (subStr.Length >= 7)
                                AlertID = subStr[6];

                            // Builds a short display symbol. With five or more dot-separated parts
                            // it uses part 3 plus part 4, and drops the first two characters of
                            // part 4 when that part is six or more long. For example,
                            // "X.Y.Z.ABC.202406" becomes "ABC 2406". Otherwise the full symbol is
                            // shown.
                            string[] aSymbol = Symbol.Split('.');
                            string sSymbol = "";
                            if (aSymbol.Length >= 5)
                            {
                                if (aSymbol[4].Length >= 6)
                                    sSymbol = aSymbol[3] + " " + aSymbol[4].Substring(2);
                                else
                                    sSymbol = aSymbol[3] + " " + aSymbol[4];
                            }
                            else
                            {
                                sSymbol = Symbol;
                            }

                            bool IsLast = true;

                            // The stored alert keeps the full Symbol. sSymbol is used only in the
                            // message texts.
                            ReportMonitorAlert result = new ReportMonitorAlert
                            {
                                BrokerID = BrokerID,
                                Account = Account,
                                Symbol = Symbol,
                                Index = Index,
                                Condition = Condition,
                                AlertID = AlertID,
                                IsLast = IsLast
                            };

                            // An alert that is raised again is taken off the delete list, so the
                            // deletion recorded by a type-42 report no longer applies to it. The
                            // lock serializes this with the concurrent type-42 threads.
                            if (!string.IsNullOrEmpty(AlertID))
                            {
                                lock (_delete_reportMonitorAlert_list)
                                    _delete_reportMonitorAlert_list.Remove(AlertID);
                            }
                            if (result != null)
                            {
                                // The alert is stored and fed before the sound and messages, so a
                                // failure in those later steps does not lose the alert.
                                StoreReportMonitorAlert(result);

                                ReportMonitorAlertWorkSetDataContext postValue = new ReportMonitorAlertWorkSetDataContext();
                                postValue.Key = result.ToChannelKey();
                                postValue.Value = result;
                                _orderWorkSet.Feed(postValue);
                            }

                            // A sound plays only when the sent field contains "1". An empty or
                            // missing field means the alert is silent.
                            if (IsSent.Contains("1"))
                            {
                                //播放音效
                                try
                                {
                                    string strFilePath = @"C:\Windows\Media\Ring06.wav";
                                    if (System.IO.File.Exists(strFilePath))
                                    {
                                        // The player is created on the first played alert and
                                        // reused after that. The file is checked each time, and if
                                        // it is missing the alert stays silent.
                                        if (soundPlayer_alert == null)
                                            soundPlayer_alert = new System.Media.SoundPlayer(strFilePath);
                                        soundPlayer_alert.Play();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A sound failure is logged and does not stop the message and
                                    // history steps below.
                                    _logManager.Error(this,ex);
                                }

                            }
                           

                            // Messages and history are built in their own try, so a failure here
                            // is logged while the stored and fed alert stays in place.
                            try
                            {

                                string IndexCondition = "";

                                string[] sArrayIndex = Index.Split(',');
                                string[] sArrayCondition = Condition.Split(',');

                                // Pairs each index with the condition at the same position. For
                                // example, Index "a,b" and Condition "x,y" give " A x, B y", where
                                // A and B are the resource texts for "ReportMonitorAlert.Index.a"
                                // and "ReportMonitorAlert.Index.b", falling back to "a" and "b".
                                // The loop runs once per index, so each index needs a matching
                                // condition.
                                for (int i = 0; i < sArrayIndex.Length; i++)
                                {
                                    if (IndexCondition.Length > 0)
                                    {
                                        IndexCondition += ",";
                                    }

                                    IndexCondition += " " + (Func.GetResource("ReportMonitorAlert.Index." + sArrayIndex[i], sArrayIndex[i].ToString()));
                                    IndexCondition += " " + sArrayCondition[i];

                                }


                                string AccountName = "";
                                // The display name is preferred. When no trading account matches,
                                // the raw account ID is shown instead.
                                TradingAccount trading_account = GetTradingAccount(BrokerID + "-" + Account);
                                if (trading_account != null)
                                {
                                    AccountName = trading_account.DisplayName;
                                }
                                else
                                {
                                    AccountName = Account;
                                }

                                // The system message payload is JSON that carries the app ID and
                                // the text under "MSG".
                                JObject msg_json = new JObject();
                                msg_json[GET_APP_ID] = I4Framework.Prop.AppID;

                                // Each GetResource call falls back to the given Chinese text when
                                // no localized resource exists. The text is built line by line as
                                // title, account, then symbol with the threshold phrase, then the
                                // index conditions.
                                string msg = Func.GetResource("ReportMonitorAlert.Msg1", ("信息量监控警示")).ToString();
                                msg += "\n" + Func.GetResource("ReportMonitorAlert.Msg4", ("账号")).ToString();
                                msg += " " + AccountName + " ";
                                msg += "\n" + Func.GetResource("ReportMonitorAlert.Msg2", ("合约")).ToString();
                                msg += " " + sSymbol + " ";
                                msg += Func.GetResource("ReportMonitorAlert.Msg3", ("达到监控线")).ToString();
                                msg += "\n" + IndexCondition;

                                msg_json[("MSG")] = msg;

                                TCoreAPI.Logger.Debug(this, "TopicPublish App_ShowSystemMessage");

                                object tracingNumber = null;
                                // Publishes the JSON on the "App_ShowSystemMessage" topic. The
                                // tracing number returned through ref is not used afterwards.
                                _tradeApi.TopicPublish(

                                    "App_ShowSystemMessage",
                                    0,
                                    msg_json.ToString(Newtonsoft.Json.Formatting.None, null),
                                    ref tracingNumber
                                    );

                                // A shorter one-line text without title or account. IndexCondition
                                // supplies its own leading space.
                                string msg_custom = Func.GetResource("ReportMonitorAlert.Msg2", ("合约")).ToString();
                                msg_custom += " " + sSymbol + " ";
                                msg_custom += Func.GetResource("ReportMonitorAlert.Msg3", ("达到监控线")).ToString();
                                msg_custom += IndexCondition;

                                // Sends the short text to the "M2_ReportMonitorMessage" target.
                                // The same text becomes the history entry below.
                                Func.SendMessage(this, I4Framework.Define.MessageType.Activate, msg_custom, "M2_ReportMonitorMessage");

                                //報價監控歷史訊息
                                ReportMonitorAlertHistory his_report_monitor = new ReportMonitorAlertHistory
                                {
                                    BrokerID = BrokerID,
                                    Account = Account,
                                    AccountName = AccountName,
                                    Symbol = Symbol,
                                    Msg = msg_custom
                                };

                                // Each raised alert adds one history entry, which is stored before
                                // it is fed.
                                StoreReportMonitorAlertHistory(his_report_monitor, true);

                                ReportMonitorAlertHistoryWorkSetDataContext postValueHistory = new ReportMonitorAlertHistoryWorkSetDataContext();
                                // The history entry is fed under the alert's channel key, not one
                                // of its own.
                                postValueHistory.Key = result.ToChannelKey();
                                postValueHistory.Value = his_report_monitor;
                                _orderWorkSet.Feed(postValueHistory);
                            }
                            catch (Exception ex)
                            {

                                _logManager.Error(this, ex);
                            }


                        }
                    }
                    else if (dataType == 42)
                    {
                        // Type 42 deletes an alert. It uses the same field layout as type 41, but
                        // the sent field is ignored and the alert ID is still read from the
                        // seventh field.
                        _logManager.Debug(this, "[TradeApi_OnExtendReport] 42 " + strReportData);

                        string[] subStr = strReportData.Split('|');
                        if (subStr.Length >= 5)
                        {
                            string BrokerID = subStr[0];
                            string Account = subStr[1];
                            string Symbol = subStr[2];
                            string Index = subStr[3];
                            string Condition = subStr[4];
                            string AlertID = "";
                            // With fewer than seven fields there is no alert ID, and the branch
                            // then does nothing beyond the debug log.
                            if (subStr.Length >= 7)
                                AlertID = subStr[6];

                            bool IsLast = true;

                            ReportMonitorAlert result = new ReportMonitorAlert
                            {
                                BrokerID = BrokerID,
                                Account = Account,
                                Symbol = Symbol,
                                Index = Index,
                                Condition = Condition,
                                AlertID = AlertID,
                                IsLast = IsLast
                            };

                            if (!string.IsNullOrEmpty(AlertID))
                            {
                                // Records the ID at most once. A later type-41 report for the same
                                // ID takes it back off this list.
                                lock (_delete_reportMonitorAlert_list)
                                {
                                    if (!_delete_reportMonitorAlert_list.Contains(AlertID))
                                        _delete_reportMonitorAlert_list.Add(AlertID);
                                }
                                // Removes the stored alert under the "BrokerID-Account" key before
                                // subscribers are told.
                                DeleteReportMonitorAlert(BrokerID + "-" + Account, AlertID);

                                // Subscribers receive the alert built from this report, and the
                                // store is not consulted.
                                ReportMonitorAlertWorkSetDataContext postValue = new ReportMonitorAlertWorkSetDataContext();
                                postValue.Key = result.ToChannelKey();
                                postValue.Value = result;
                                _orderWorkSet.Feed(postValue);
                            }


                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches anything thrown on the worker thread, including bad indexes and API
                    // failures, and logs it. The report is then lost.
                    _logManager.Error(this, ex);
                }
            })).Start();
        }

       

        #region 類型轉換
        /// <summary>
        /// Only code 2 maps to Sell. Codes 1, 3, 4 and every other value, including 0 and negative
        /// numbers, map to Buy.
        /// </summary>
        public BSType GetBSType(int iVal)
        {
            switch (iVal)
            {
                case 1:
                    return BSType.Buy;
                case 2:
                    return BSType.Sell;
                case 3:
                    return BSType.Buy;
                case 4:
                    return BSType.Buy;
                default:
                    return BSType.Buy;
            }
        }

        /// <summary>
        /// Casts the raw state to TCoreExecType and folds several exec types into each OrderState.
        /// For example, both PartialFill and Pending give PartialFill, and both Triggered and
        /// NotApplicable give Wat.
        /// </summary>
        public static OrderState GetOrderState(int iState)
        {
            switch ((TCoreExecType)iState)
            {
                case TCoreExecType.PendingNew:
                case TCoreExecType.New:
                case TCoreExecType.Elimination:
                    return OrderState.Pending;
                case TCoreExecType.DoneForDay:
                    return OrderState.Reject;
                case TCoreExecType.Canceled:
                    return OrderState.Cancel;
                case TCoreExecType.PendingCancel:
                case TCoreExecType.Stopped:
                case TCoreExecType.Restated:
                    return OrderState.Reject;
                case TCoreExecType.Calculated:
                case TCoreExecType.PendingReplace:
                    return OrderState.Replace;
                case TCoreExecType.JudgmentPass:
                    return OrderState.Elimination;
                case TCoreExecType.PartialFill:
                case TCoreExecType.TradePendingCancel:
                    return OrderState.PartialFill;
                case TCoreExecType.Fill:
                case TCoreExecType.FailJudgment:
                    return OrderState.Fill;
                case TCoreExecType.Pending:
                    return OrderState.PartialFill;
                case TCoreExecType.Triggered:
                    return OrderState.Wat;
                case TCoreExecType.TriggerFail:
                    return OrderState.TriggerFail;
                case TCoreExecType.Expired:
                    return OrderState.Expired;
                case TCoreExecType.NotApplicable:
                    return OrderState.Wat;
                // A state with no case returns -1 cast to OrderState, so callers must expect a
                // value outside the named enum members.
                default:
                    return (OrderState)(-1);
            }
        }

        /// <summary>
        /// The combination codes "F2" and "O2" map to the same type as their single-leg codes.
        /// Unknown codes, including null, give None.
        /// </summary>
        public SymbolType GetSymbolType(string SecurityType)
        {
            switch (SecurityType)
            {
                case "S": // 股票
                    return SymbolType.Stock;
                case "F":// 期貨
                    return SymbolType.Future;
                case "O"://選擇權
                    return SymbolType.Option;
                case "F2":// 期貨組合
                    return SymbolType.Future;
                case "O2"://選擇權組合
                    return SymbolType.Option;
                default:
                    return SymbolType.None;
            }
        }
        /// <summary>
        /// Only the single-leg codes "S", "F" and "O" return false. Every other code, including
        /// "FO", an empty string and null, is treated as multi-leg.
        /// </summary>
        public bool IsMultiLegs(string SecurityType)
        {
            
            switch (SecurityType)
            {
                case "S":
                    return false;
                case "F":
                    return false;
                case "O":
                    return false;
                case "F2":
                    return true;
                case "O2":
                    return true;
                case "FO":
                    return true;
                default:
                    return true;
            }
        }
        #endregion

    }
}
