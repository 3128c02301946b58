/*
 * Routes callbacks from the quote, advanced-quote and member APIs into the WPF UI, opens web
 * pages, and saves or restores per-member settings files. Query results for reminder and risk
 * notices go through QuoteAPI_OnGeneralQueryReturn into HandleGeneralQueryMessage. That method
 * either opens a reusable popup window on the dispatcher thread or reports a query failure through
 * ShowQueryFaileMessageWindow. Connection status updates are stored in dict_statusInfo and
 * republished as a whole by SendConnectionStatus. ShowWebPage hosts pages in a modal window that
 * browser_LoadCompleted and browser_MessageHook act on through the shared WebWin field.
 * SaveUserSetting snapshots the global settings into a member folder, and CopyUserSetting seeds
 * that folder and then restores from it.
 */
using CefSharp;
using CertificateManager;
using I4Framework;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Navigation;
using System.Windows.Threading;
using TCMemberLoginAPILib;
using WebModules;

namespace APPManager
{
    public partial class MainContent : UserControl, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Only the pair "DCORE.LOGIN.STATUS" and "OK" does anything beyond logging. It marks the
        /// risk settings as ready for a user-config query and issues that query at once. Any other
        /// query name or data value is only logged.
        /// </summary>
        private void QuoteAPI_OnUserConfigUpdate(string strQueryName, string strData)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteAPI_OnUserConfigUpdate] strQueryName=" + strQueryName + " strData=" + strData);
            if (strQueryName == "DCORE.LOGIN.STATUS")
            {
                if (strData == "OK")
                {
                    SystemManager.RiskSetting.queryUserConfig_ready = true;
                    SystemManager.RiskSetting.self.QueryUserConfig();
                }
            }
        }

        /// <summary>
        /// Runs on the API callback thread and does no processing itself. Each message is copied
        /// into a MemberAPICommandMsgStruct and queued for CommandMsgWorker. The worker is created
        /// and started on the first message and resumed on every later one.
        /// </summary>
        private void memberAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, string.Format("[{0}] MsgType={1}, MsgCode={2}, MsgString={3}", "memberAPI_OnCommandMsg", MsgType, MsgCode, MsgString));

            //加入隊列
            MemberAPICommandMsgStruct d = new MemberAPICommandMsgStruct();
            d.MsgType = MsgType;
            d.MsgCode = MsgCode;
            d.MsgString = MsgString;
            // The message is enqueued before the worker is started or resumed, so the worker
            // already finds it waiting when it runs.
            CommandMsgQueue.Enqueue(d);
            //檢查worker是否啟動
            if (worker_commandMsg == null)
            {
                worker_commandMsg = new CommandMsgWorker();
                worker_commandMsg.Start();
            }
            else
            {
                worker_commandMsg.Resume();
            }
        }

        /// <summary>
        /// 主動顯示重要提醒查詢ERROR視窗
        /// </summary>
        /// <param name="msg_type"></param>
        /// <param name="query_name"></param>
        private void ShowQueryFaileMessageWindow(string msg_type, string query_name)
        {
            // -300 失敗
            // 0 沒資料
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                // This body runs later on the dispatcher thread, so the caller returns before any
                // popup is built.
                try
                {
                    struct_popViewUI d = new struct_popViewUI();

                    //設定 title
                    d.title = "";
                    // The title comes from a localized resource key, with the given text as
                    // fallback. Query names not listed here, such as "RiskNotification", keep the
                    // empty title set above.
                    switch (query_name)
                    {
                        case "QueryCoverShortage":
                        case "COVER_SHORTAGE":
                            d.title = Func.GetResource("CoverShortageWindow.k01", "备兑证券不足提醒").ToString();
                            break;
                        case "QueryExecEtfOptExercise":
                            d.title = Func.GetResource("OptionExerciseWindow.k01", "行权指派").ToString();
                            break;
                        case "QueryHoldPrompt":
                        case "HOLD_PROMPT":
                            d.title = Func.GetResource("ContractInfoWindow.k01", "持仓快到期与合约调整").ToString();
                            break;
                        case "QueryRiskToday":
                            d.title = Func.GetResource("RiskQueryWindow.k01", "风险通知").ToString();
                            break;
                        case "QueryDerivativesMsg":
                            d.title = Func.GetResource("DerivativesMsgWindow.k01", "通知讯息").ToString();
                            break;
                    }

                    //設置 type
                    d.type = -1;
                    // msg_type is the text left after "ERROR:" is stripped from a query result.
                    // Only the codes -300, -400 and 0 are mapped. Any other text leaves type at
                    // -1, so no popup is shown.
                    if (msg_type == "-300")
                    {
                        d.type = -300;
                    }
                    else if (msg_type == "-400")
                    {
                        d.type = -400;
                    }
                    else if (msg_type == "0")
                    {
                        d.type = 0;
                    }

                    //決策是否可以顯示
                    if (d.type != -1)
                    {
                        //交給主緒來執行
                        sync.Post(d.ShowPopView, null);
                    }
                }
                catch (System.Exception ex)
                {
                    // Exceptions raised while building the popup data are logged here and never
                    // reach the caller, which has already returned.
                    Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// 處理查詢的結果訊息
        /// </summary>
        /// <param name="queryType"></param>
        /// <param name="queryName"></param>
        /// <param name="resultString"></param>
        private void HandleGeneralQueryMessage(int queryType, string queryName, string resultString)
        {
            // queryType is the lIndex value passed in from QuoteAPI_OnGeneralQueryReturn. Each
            // window branch below repeats one pattern: report an error result, else hand the data
            // to the window on the dispatcher thread.
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[HandleGeneralQueryMessage] queryType=" + queryType + " queryName=" + queryName + " resultString=" + resultString);
                if (queryType == 0)
                {
                    // With queryType 0, a null, empty or "ERROR"-prefixed result is dropped
                    // silently before any branch runs, so no window or failure popup appears. A
                    // null result with any other queryType reaches ToUpper below, and the outer
                    // catch logs the exception.
                    if (string.IsNullOrEmpty(resultString))
                    {
                        return;
                    }
                    if (resultString.ToUpper().StartsWith("ERROR"))
                    {
                        return;
                    }
                }
                if (queryName == "QueryRiskToday" || queryName == "RiskNotification")
                {
                    // Error results only raise the failure popup when queryType is 1. For example,
                    // "error:-300" uppercases to "ERROR:-300" and strips to "-300", which
                    // ShowQueryFaileMessageWindow maps to popup type -300.
                    if (queryType == 1 && resultString.ToUpper().StartsWith("ERROR"))
                    {
                        //'ERROR:BW查詢失敗'
                        string msg_key = resultString.ToUpper().Replace("ERROR:", "");
                        ShowQueryFaileMessageWindow(msg_key, queryName);
                        return;
                    }
                    //交給主緒來執行
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        // Wait blocks the API callback thread until the dispatcher has run this
                        // lambda, so the next query result is not handled until the window has
                        // been updated.
                        try
                        {
                            // The window instance in self is reused while it is loaded. Once it
                            // has been closed, IsLoaded is false and a fresh window is created,
                            // because a closed WPF window cannot be shown again.
                            if (RiskQueryWindow.self == null || RiskQueryWindow.self.IsLoaded == false)
                            {
                                RiskQueryWindow.self = new RiskQueryWindow();
                            }
                            // The window is only shown when SetData returns true. Otherwise an
                            // existing window keeps its state and a new one stays hidden.
                            if (RiskQueryWindow.self.SetData(resultString))
                            {
                                RiskQueryWindow.self.Topmost = true;
                                RiskQueryWindow.self.Show();
                                RiskQueryWindow.self.Activate();

                                // Position is set after Show so Height holds the window's real
                                // size. The window lands at the bottom-left of the work area: with
                                // a work-area bottom of 1040 and a height of 300, Top becomes 740.
                                Rect r = SystemParameters.WorkArea;
                                RiskQueryWindow.self.Left = r.Left;
                                RiskQueryWindow.self.Top = r.Bottom - RiskQueryWindow.self.Height;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                        }
                    })).Wait();
                }
                else if (queryName == "QueryCoverShortage" || queryName == "COVER_SHORTAGE")
                {
                    // Same error handling as the risk branch: with queryType 1, the code after
                    // "ERROR:" picks the failure popup, whose title comes from the cover-shortage
                    // resource.
                    if (queryType == 1 && resultString.ToUpper().StartsWith("ERROR"))
                    {
                        //'ERROR:BW查詢失敗'
                        string msg_key = resultString.ToUpper().Replace("ERROR:", "");
                        ShowQueryFaileMessageWindow(msg_key, queryName);
                        return;
                    }
                    //交給主緒來執行
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            // Reuses the open cover-shortage window, or creates a new one if the
                            // previous one was closed.
                            if (CoverShortageWindow.self == null || CoverShortageWindow.self.IsLoaded == false)
                            {
                                CoverShortageWindow.self = new CoverShortageWindow();
                            }
                            if (CoverShortageWindow.self.SetData(resultString))
                            {
                                CoverShortageWindow.self.Topmost = true;
                                CoverShortageWindow.self.Show();
                                CoverShortageWindow.self.Activate();

                                Rect r = SystemParameters.WorkArea;
                                CoverShortageWindow.self.Left = r.Left;
                                CoverShortageWindow.self.Top = r.Bottom - CoverShortageWindow.self.Height;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                        }
                    })).Wait();
                }
                else if (queryName == "QueryExecEtfOptExercise")
                {
                    // With queryType 1, an "ERROR:" result goes to the failure popup under the
                    // option-exercise title instead of opening the exercise window.
                    if (queryType == 1 && resultString.ToUpper().StartsWith("ERROR"))
                    {
                        //'ERROR:BW查詢失敗'
                        string msg_key = resultString.ToUpper().Replace("ERROR:", "");
                        ShowQueryFaileMessageWindow(msg_key, queryName);
                        return;
                    }
                    //交給主緒來執行
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            // Same show-or-recreate pattern for the option exercise window, placed
                            // at the bottom-left of the work area once its data is accepted.
                            if (OptionExerciseWindow.self == null || OptionExerciseWindow.self.IsLoaded == false)
                            {
                                OptionExerciseWindow.self = new OptionExerciseWindow();
                            }
                            if (OptionExerciseWindow.self.SetData(resultString))
                            {
                                OptionExerciseWindow.self.Topmost = true;
                                OptionExerciseWindow.self.Show();
                                OptionExerciseWindow.self.Activate();

                                Rect r = SystemParameters.WorkArea;
                                OptionExerciseWindow.self.Left = r.Left;
                                OptionExerciseWindow.self.Top = r.Bottom - OptionExerciseWindow.self.Height;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                        }
                    })).Wait();
                }
                else if (queryName == "QueryHoldPrompt" || queryName == "HOLD_PROMPT")
                {
                    // Both "QueryHoldPrompt" and "HOLD_PROMPT" use this branch. With queryType 1,
                    // error results go to the failure popup under the contract-info title.
                    if (queryType == 1 && resultString.ToUpper().StartsWith("ERROR"))
                    {
                        //'ERROR:BW查詢失敗'
                        string msg_key = resultString.ToUpper().Replace("ERROR:", "");
                        ShowQueryFaileMessageWindow(msg_key, queryName);
                        return;
                    }
                    //交給主緒來執行
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            // Reuses or recreates the contract info window, then fills it from the
                            // raw result string.
                            if (ContractInfoWindow.self == null || ContractInfoWindow.self.IsLoaded == false)
                            {
                                ContractInfoWindow.self = new ContractInfoWindow();
                            }
                            if (ContractInfoWindow.self.SetData(resultString))
                            {
                                ContractInfoWindow.self.Topmost = true;
                                ContractInfoWindow.self.Show();
                                ContractInfoWindow.self.Activate();

                                Rect r = SystemParameters.WorkArea;
                                ContractInfoWindow.self.Left = r.Left;
                                ContractInfoWindow.self.Top = r.Bottom - ContractInfoWindow.self.Height;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                        }
                    })).Wait();
                }
                else if (queryName == "QueryReserveInfo")
                {
                    // Reserve info opens no window here. The raw result is passed on as a
                    // SHOW_POP_WINDOW message and is not checked for an error prefix.
                    Func.SendMessage(this, Define.MessageType.SHOW_POP_WINDOW, resultString, "QueryReserveInfo");
                }
                else if (queryName == "QueryDerivativesMsg") // 即時通知訊息
                {
                    // For derivatives messages, an "ERROR"-prefixed result is dropped for every
                    // queryType, with no failure popup.
                    if (resultString.ToUpper().StartsWith("ERROR"))
                    {
                        return;
                    }

                    // The window is only opened for queryType 0 or -777. Any other queryType with
                    // a valid result is ignored.
                    if (queryType == 0 || queryType == -777)
                    {
                        //交給主緒來執行
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                // Same show-or-recreate pattern as the other notice windows, and
                                // the callback thread again waits for the dispatcher to finish.
                                if (DerivativesMsgWindow.self == null || DerivativesMsgWindow.self.IsLoaded == false)
                                {
                                    DerivativesMsgWindow.self = new DerivativesMsgWindow();
                                }
                                if (DerivativesMsgWindow.self.SetData(resultString))
                                {
                                    DerivativesMsgWindow.self.Topmost = true;
                                    DerivativesMsgWindow.self.Show();
                                    DerivativesMsgWindow.self.Activate();

                                    Rect r = SystemParameters.WorkArea;
                                    DerivativesMsgWindow.self.Left = r.Left;
                                    DerivativesMsgWindow.self.Top = r.Bottom - DerivativesMsgWindow.self.Height;
                                }
                            }
                            catch (System.Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                            }
                        })).Wait();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The query result is handed over as an object by reference. It is read once as a string
        /// and never written back.
        /// </summary>
        private void QuoteAPI_OnGeneralQueryReturn(int lIndex, string strQueryName, ref object varQueryResult)
        {
            try
            {
                // Only the reminder and risk query names below are forwarded. Any other name is
                // logged and otherwise ignored.
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteAPI_OnGeneralQueryReturn] lIndex=" + lIndex + " strQueryName=" + strQueryName);
                //===========================
                //重要提醒窗
                if (strQueryName == "QueryCoverShortage" || strQueryName == "COVER_SHORTAGE" ||
                   strQueryName == "QueryExecEtfOptExercise" ||
                   strQueryName == "QueryHoldPrompt" || strQueryName == "HOLD_PROMPT" ||
                   strQueryName == "QueryReserveInfo" ||
                   strQueryName == "QueryRiskToday" || strQueryName == "RiskNotification" ||
                   strQueryName == "QueryDerivativesMsg"
                )
                {
                    // A null result stays null rather than becoming an empty string.
                    // HandleGeneralQueryMessage treats it as empty only when lIndex is 0.
                    string resultString = null;
                    if (varQueryResult != null)
                    {
                        resultString = varQueryResult.ToString();
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteAPI_OnGeneralQueryReturn] lIndex=" + lIndex + " strQueryName=" + strQueryName + " pvparam=" + resultString);
                    }

                    // lIndex is passed on as queryType, where 0, 1 and -777 pick different
                    // handling.
                    HandleGeneralQueryMessage(lIndex, strQueryName, resultString);
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            /*[2022/10/28] + add conditions to avoid 太多 log*/
            try
            {
                // Messages with type 2 and code 11 return before the debug log, so they are never
                // logged or handled.
                if (MsgType == 2 && MsgCode == 11)
                {
                    return;
                }

                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteAPI_OnCommandMsg] MsgType=" + MsgType + " MsgCode=" + MsgCode + " MsgString=" + MsgString);

                //====================================
                if (MsgType == 2) // connection
                {
                    if (MsgCode == 0) // connection closed
                    {
                        // Code 0 on a connection message clears the connected flag and does
                        // nothing else.
                        quoteAPI_connected = false;
                    }
                    else if (MsgCode == 1) // login ok
                    {
                        quoteAPI_connected = true;
                        // After a login, user config is queried again only if a risk settings
                        // instance already exists. Otherwise no query is sent from here.
                        if (SystemManager.RiskSetting.self != null)
                        {
                            SystemManager.RiskSetting.self.QueryUserConfig();
                        }
                        // The error report window must be created on the dispatcher thread. The
                        // null check means it is created and given SetService only once, on the
                        // first successful login.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                if (errorReportListWin == null)
                                {
                                    errorReportListWin = new ErrorReportListWindow();
                                    errorReportListWin.SetService();
                                }
                            }
                            catch (System.Exception)
                            {
                            }
                        }));
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Republishes every stored status, not just the one that changed, so a subscriber that
        /// missed earlier topics gets the full current set.
        /// </summary>
        public void SendConnectionStatus()
        {
            try
            {
                // The keys are copied into a list before the loop, so entries added or removed on
                // other threads do not disturb the enumeration.
                List<string> bstrTypeList = dict_statusInfo.Keys.ToList();
                foreach (string bstrType in bstrTypeList)
                {
                    // Per-account "TradeErrorList" entries are never published here. They only
                    // drive the trade account lights.
                    if (bstrType.StartsWith("TradeErrorList") == false)
                    {
                        int Status = dict_statusInfo[bstrType];
                        // A "Trade" status of 1 means connecting. It is published as 1 only if at
                        // least one login connection reports Status 2. Otherwise it is sent as -2,
                        // so the button shows disconnected.
                        if (bstrType == "Trade" && Status == 1) //connecting 時要判斷是否還有 server 在連線中
                        {
                            bool isServerConnected = false;
                            foreach (SystemManager.ConnectionData connData in SystemManager.ConnectionWindow.connDatas_login)
                            {
                                if (connData.Status == 2)
                                {
                                    isServerConnected = true; break;
                                }
                            }
                            if (isServerConnected == false)
                            {
                                Status = -2; //按鈕設為斷線
                            }
                        }
                        // With no member API nothing is published, but the loop still runs over
                        // every key.
                        if (memberAPI != null)
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[SendConnectionStatus] send topic App_ConnectionStatus " + Status + " " + bstrType);
                            object topicData = "";
                            // Each status goes out as its own "App_ConnectionStatus" topic, with
                            // the numeric status and the status type, and an empty string as data.
                            memberAPI.TopicPublish("App_ConnectionStatus", Status, bstrType, ref topicData);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        private void QuoteAdvAPI_OnStatusInfoUpdate(string bstrType, int Status)
        {
            // In the IsTW build, the account number in a "TradeErrorList" type is masked before
            // logging. Other builds log the type as received.
            if (Common.IsTW)
            {
                //[2022/11/3] add try catch to avoid mask 有問題戳掉
                try
                {
                    if (bstrType.StartsWith("TradeErrorList"))
                    {
                        // The account is taken as the text after the first colon. For
                        // "TradeErrorList:A123", account_no is "A123" and every occurrence of it
                        // is replaced by the masked form. A type without a colon throws here, and
                        // the empty catch skips the log line.
                        string account_no = bstrType.Split(':')[1];
                        string account_no_masked = TCoreAPI.Util.MaskID(account_no);
                        string bstrType_masked = bstrType.Replace(account_no, account_no_masked);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteAdvAPI_OnStatusInfoUpdate] bstrType=" + bstrType_masked + " Status=" + Status);
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteAdvAPI_OnStatusInfoUpdate] bstrType=" + bstrType + " Status=" + Status);
                    }
                }
                catch
                {
                }
            }
            else
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteAdvAPI_OnStatusInfoUpdate] bstrType=" + bstrType + " Status=" + Status);
            }

            // The status table and the lights are updated on the dispatcher thread. This call is
            // not waited on, so the API thread returns at once.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    // A new trade error list replaces all earlier ones, so at most one
                    // "TradeErrorList" entry stays in the table after this step.
                    if (bstrType.StartsWith("TradeErrorList"))
                    {
                        List<string> bstrTypeList = dict_statusInfo.Keys.ToList(); ;
                        foreach (string tmp in bstrTypeList)
                        {
                            if (tmp.StartsWith("TradeErrorList"))
                            {
                                int tmp_status = 0;
                                dict_statusInfo.TryRemove(tmp, out tmp_status);
                            }
                        }
                    }
                    // The store comes before SendConnectionStatus so the new value is part of the
                    // published set.
                    dict_statusInfo[bstrType] = Status;
                    this.SendConnectionStatus();
                    // Trade error lists only recolour the account lights on page3. Every other
                    // status type drives its own light on the status bar.
                    if (bstrType.StartsWith("TradeErrorList"))
                    {
                        if (page3 != null)
                        {
                            page3.UpdateTradeAccountLightColor();
                        }
                    }
                    else
                    {
                        if (StatusBar.self != null)
                        {
                            StatusBar.self.SetLightColor(bstrType, Status);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// WebBrowser.Document is an untyped COM object, so its Title is read through dynamic
        /// binding. If the document lacks the member, the binder exception is logged.
        /// </summary>
        private void browser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            try
            {
                var webBrowser = sender as System.Windows.Controls.WebBrowser;
                if (webBrowser != null)
                {
                    dynamic activeX = webBrowser.Document;
                    // The title goes to the window in the shared WebWin field, which is the one
                    // most recently created by ShowWebPage.
                    WebWin.Title = activeX.Title;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// A url starting with "ex:" is always opened outside the application. Other urls can be
        /// redirected and localized, then opened either by the shell or in a modal WebBrowser
        /// window. The method returns only when that window closes, or right after launching a
        /// process.
        /// </summary>
        public void ShowWebPage(Window owner, string url, bool needRedirect = false, bool openInBrowser = false)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ShowWebPage] url=" + url + " needRedirect=" + needRedirect + " openInBrowser=" + openInBrowser);
                // Only the exact empty string returns early. A null url throws at StartsWith, and
                // the outer catch logs it.
                if (url == "")
                {
                    return;
                }
                if (url.StartsWith("ex:")) //外部連結
                {
                    // Replace removes every "ex:" in the url, not only the leading one. The
                    // remaining address is opened by the shell with its default handler.
                    url = url.Replace("ex:", "");
                    try
                    {
                        ProcessStartInfo sInfo = new ProcessStartInfo(url);
                        Process.Start(sInfo);
                    }
                    catch (Exception ex2newVersion)
                    {
                        Func.SystemLogger(Define.LogStatus.FAIL, this, ex2newVersion.Message + Environment.NewLine + ex2newVersion.StackTrace);

                        try
                        {
                            // If the shell launch fails, the iexplore executable is started with
                            // the url as its argument. A second failure is only logged.
                            Process.Start("iexplore", url);
                        }
                        catch (Exception ex2oldVersion)
                        {
                            Func.SystemLogger(Define.LogStatus.FAIL, this, ex2oldVersion.Message + Environment.NewLine + ex2oldVersion.StackTrace);
                        }
                    }
                }
                else
                {
                    //2021/10/15 + 透過 ReDirUrl 來重新導向到指定的 url
                    string ReDirUrl = Func.GetAppGlobalPermanentData("ReDirUrl");
                    // Redirection needs both the caller's flag and a non-empty global "ReDirUrl"
                    // value. Otherwise the url is used as given.
                    if (needRedirect == true && ReDirUrl != "")
                    {
                        url = GetUrl(url);
                    }

                    //[20220712] 將 [LOCALE] 替換為地區語系 ex: zh-TW, en-US, zh-CN
                    url = url.Replace("[LOCALE]",url_locale);

                    // With openInBrowser, the shell opens the url. The empty check covers a url
                    // that GetUrl may have turned into an empty string.
                    if (openInBrowser == true) //用瀏覽器來顯示
                    {
                        if (url != "")
                        {
                            ProcessStartInfo sInfo = new ProcessStartInfo(url);
                            Process.Start(sInfo);
                        }
                    }
                    else //用 WebBrowser 來顯示
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ShowWebPage] use WebBroswer");
                        // A new Window is created on every call and stored in WebWin, overwriting
                        // any earlier reference.
                        WebWin = new Window();
                        WebWin.Owner = owner;
                        WebWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        WebWin.Width = WebBrowserWindowWidth;
                        WebWin.Height = WebBrowserWindowHeight;
                        // The icon is copied only once the main window has loaded, so a page
                        // opened during startup gets the default icon.
                        if (Application.Current.MainWindow.IsLoaded == true)
                        {
                            WebWin.Icon = Application.Current.MainWindow.Icon;
                        }
                        System.Windows.Controls.WebBrowser browser = new System.Windows.Controls.WebBrowser();
                        browser.Navigate(url);

                        // hook the Message event of the browser
                        browser.MessageHook += new System.Windows.Interop.HwndSourceHook(this.browser_MessageHook);
                        // hook the LoadComplete event of the browser
                        browser.LoadCompleted += new LoadCompletedEventHandler(this.browser_LoadCompleted);
                        WebWin.Content = browser;
                        // ShowDialog blocks until the window closes, either by the user or through
                        // browser_MessageHook.
                        WebWin.ShowDialog();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// This hook sees the hosted browser's native window messages. Every message passes through
        /// with IntPtr.Zero, and handled is never set.
        /// </summary>
        private IntPtr browser_MessageHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg != 0x0082) // WM_NCDESTROY
            {
                return IntPtr.Zero;
            }
            // When the browser's native window is destroyed, the Window hosting it is closed too.
            // This acts on WebWin, the most recent web window.
            WebWin.Close();
            return IntPtr.Zero;
        }

        /// <summary>
        /// Runs only in the IsM2 build and only for a non-empty MemberID. The member's saved
        /// settings are replaced by a fresh copy of the current global files, so anything left in
        /// the member folder before is lost.
        /// </summary>
        public void SaveUserSetting(string MemberID)
        {
            if (Common.IsM2)
            {
                if (!string.IsNullOrEmpty(MemberID))
                {
                    try
                    {
                        TCoreAPI.Logger.Debug(this, "[SaveUserSetting] MemberID=" + MemberID);

                        //判斷是否為 Master2.0，如果是讀取他的 appid 做為 key
                        string key = Func.GetAppGlobalPermanentData("Master2_Appid");

                        // di_app_sub is built even when key is empty, giving a path without the
                        // key part. It is only created or used when key is non-empty.
                        DirectoryInfo di_app = new DirectoryInfo(Prop.AppRootPath + @"Settings\" + MemberID);
                        DirectoryInfo di_app_sub = new DirectoryInfo(Prop.AppRootPath + @"Settings\" + MemberID + "\\" + key + "\\" + "Release");

                        //備份目前 member 的設定，並先刪除本機 member 設定目錄
                        bool ret = Common.DeleteDirectory(di_app.FullName);
                        TCoreAPI.Logger.Debug(this, "[SaveUserSetting] DeleteDirectory " + di_app.FullName + " ret=" + ret);
                        if (di_app.Exists == false)
                        {
                            di_app.Create();
                        }
                        if (!string.IsNullOrEmpty(key))
                        {
                            if (di_app_sub.Exists == false)
                            {
                                di_app_sub.Create();
                            }
                        }

                        //app 設定檔
                        foreach (string fName in this.appm_files)
                        {
                            // Each file has its own try block, so one failed copy is logged and
                            // the rest still copy. A file missing from the global location is
                            // skipped.
                            try
                            {
                                FileInfo fi_from = new FileInfo(Prop.AppGlobalRootPath + fName);
                                if (fi_from.Exists)
                                {
                                    FileInfo fi_to = new FileInfo(di_app.FullName + "\\" + fName);
                                    fi_from.CopyTo(fi_to.FullName, true);
                                    TCoreAPI.Logger.Debug(this, "[SaveUserSetting] 把目前設定存到帳號 " + fi_from.FullName + " --> " + fi_to.FullName);
                                }
                            }
                            catch (Exception ex)
                            {
                                TCoreAPI.Logger.Exception(this, ex);
                            }
                        }
                        // The per-app files and folders under AppFiles for this key are saved only
                        // when a Master2_Appid key is set.
                        if (!string.IsNullOrEmpty(key))
                        {
                            //app 設定檔 - v3.0 透過 account json 來管理
                            foreach (string fName in this.app_files)
                            {
                                try
                                {
                                    FileInfo fi_from = new FileInfo(Prop.AppGlobalRootPath + "AppFiles\\" + key + "\\" + "Release" + "\\" + fName);
                                    if (fi_from.Exists)
                                    {
                                        FileInfo fi_to = new FileInfo(di_app_sub.FullName + "\\" + fName);
                                        fi_from.CopyTo(fi_to.FullName, true);
                                        TCoreAPI.Logger.Debug(this, "[SaveUserSetting] 把目前 app 設定存到帳號 " + fi_from.FullName + " --> " + fi_to.FullName);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    TCoreAPI.Logger.Exception(this, ex);
                                }
                            }
                            foreach (string dirName in this.app_dirs)
                            {
                                try
                                {
                                    DirectoryInfo di_from = new DirectoryInfo(Prop.AppGlobalRootPath + "AppFiles\\" + key + "\\" + "Release" + "\\" + dirName);
                                    if (di_from.Exists)
                                    {
                                        DirectoryInfo di_to = new DirectoryInfo(di_app_sub.FullName + "\\" + dirName);
                                        if (di_to.Exists == false)
                                        {
                                            di_to.Create();
                                        }
                                        // The target folder is created before the recursive copy.
                                        // Files already in it are not deleted first, but the
                                        // member folder was cleared at the start, so it begins
                                        // empty.
                                        Common.CopyFilesRecursively(di_from.FullName, di_to.FullName);
                                        TCoreAPI.Logger.Debug(this, "[SaveUserSetting] 把目前 app 設定存到帳號 " + di_from.FullName + " --> " + di_to.FullName);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    TCoreAPI.Logger.Exception(this, ex);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        TCoreAPI.Logger.Exception(this, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Also IsM2-only and skipped for an empty MemberID. It works in two passes. The seed pass
        /// copies global settings into the member folder only where no member copy exists. The
        /// restore pass then copies every member copy back over the global files. On a member's
        /// first login the globals are unchanged, and on later logins the member's saved versions
        /// win.
        /// </summary>
        private void CopyUserSetting(string MemberID)
        {
            if (Common.IsM2)
            {
                if (!string.IsNullOrEmpty(MemberID))
                {
                    try
                    {
                        TCoreAPI.Logger.Debug(this, "[CopyUserSetting] MemberID=" + MemberID);

                        //判斷是否為 Master2.0，如果是讀取他的 appid 做為 key
                        string key = Func.GetAppGlobalPermanentData("Master2_Appid");

                        DirectoryInfo di_app = new DirectoryInfo(Prop.AppRootPath + @"Settings\" + MemberID);
                        DirectoryInfo di_app_sub = new DirectoryInfo(Prop.AppRootPath + @"Settings\" + MemberID + "\\" + key + "\\" + "Release");

                        // The member folder is created if needed, but never deleted here, so files
                        // saved earlier survive the seed pass.
                        if (di_app.Exists == false)
                        {
                            di_app.Create();
                        }
                        if (!string.IsNullOrEmpty(key))
                        {
                            if (di_app_sub.Exists == false)
                            {
                                di_app_sub.Create();
                            }
                        }

                        //app 設定檔
                        foreach (string fName in appm_files)
                        {
                            try
                            {
                                FileInfo fi_from = new FileInfo(Prop.AppGlobalRootPath + fName);
                                if (fi_from.Exists)
                                {
                                    FileInfo fi_to = new FileInfo(di_app.FullName + "\\" + fName);
                                    //若檔案存在就不複製，以免會全部登出到倒數結束
                                    if (fi_to.Exists == false)
                                    {
                                        // Seeding skips files that already exist in the member
                                        // folder, so saved member settings are never overwritten
                                        // by the current globals.
                                        File.Copy(fi_from.FullName, fi_to.FullName, true);
                                        TCoreAPI.Logger.Debug(this, "[CopyUserSetting] 把目前設定存到帳號 " + fi_from.FullName + " --> " + fi_to.FullName);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                TCoreAPI.Logger.Exception(this, ex);
                            }
                        }
                        if (!string.IsNullOrEmpty(key))
                        {
                            //app 設定檔 - v3.0 透過 account json 來管理
                            foreach (string fName in app_files)
                            {
                                try
                                {
                                    FileInfo fi_from = new FileInfo(Prop.AppGlobalRootPath + "AppFiles\\" + key + "\\" + "Release" + "\\" + fName);
                                    if (fi_from.Exists)
                                    {
                                        FileInfo fi_to = new FileInfo(di_app_sub.FullName + "\\" + fName);
                                        //若檔案存在就不複製，以免會全部登出到倒數結束
                                        if (fi_to.Exists == false)
                                        {
                                            // Same seed rule for app files: an existing member
                                            // copy is kept as it is.
                                            fi_from.CopyTo(fi_to.FullName, true);
                                            TCoreAPI.Logger.Debug(this, "[CopyUserSetting] 把目前 app 設定存到帳號 " + fi_from.FullName + " --> " + fi_to.FullName);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    TCoreAPI.Logger.Exception(this, ex);
                                }
                            }
                            foreach (string dirName in app_dirs)
                            {
                                try
                                {
                                    DirectoryInfo di_from = new DirectoryInfo(Prop.AppGlobalRootPath + "AppFiles\\" + key + "\\" + "Release" + "\\" + dirName);
                                    if (di_from.Exists)
                                    {
                                        // A member folder that already exists is not merged with
                                        // the global one, even when it lacks some files. Only
                                        // missing folders are seeded as whole copies.
                                        DirectoryInfo di_to = new DirectoryInfo(di_app_sub.FullName + "\\" + dirName);
                                        //若檔案存在就不複製，以免會全部登出到倒數結束
                                        if (di_to.Exists == false)
                                        {
                                            di_to.Create();
                                            Common.CopyFilesRecursively(di_from.FullName, di_to.FullName);
                                            TCoreAPI.Logger.Debug(this, "[CopyUserSetting] 把目前 app 設定存到帳號 " + di_from.FullName + " --> " + di_to.FullName);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    TCoreAPI.Logger.Exception(this, ex);
                                }
                            }
                        }

                        //把帳號設定取出來
                        foreach (string fName in appm_files)
                        {
                            try
                            {
                                // Restore pass: each member copy that exists overwrites the
                                // matching global file. File names come from the same appm_files
                                // list as the seed pass.
                                FileInfo fi_to = new FileInfo(di_app.FullName + "\\" + fName);
                                if (fi_to.Exists == true)
                                {
                                    FileInfo fi_from = new FileInfo(Prop.AppGlobalRootPath + fName);
                                    fi_to.CopyTo(fi_from.FullName, true);
                                    TCoreAPI.Logger.Debug(this, "[CopyUserSetting] 把帳號設定取出來 " + fi_to.FullName + " --> " + fi_from.FullName);
                                }
                            }
                            catch (Exception ex)
                            {
                                TCoreAPI.Logger.Exception(this, ex);
                            }
                        }
                        if (!string.IsNullOrEmpty(key))
                        {
                            //app 設定檔 - v3.0 透過 account json 來管理
                            foreach (string fName in app_files)
                            {
                                try
                                {
                                    FileInfo fi_to = new FileInfo(di_app_sub.FullName + "\\" + fName);
                                    // App files are restored into AppFiles for the current key. A
                                    // member file that is missing leaves the global file
                                    // unchanged.
                                    if (fi_to.Exists == true)
                                    {
                                        FileInfo fi_from = new FileInfo(Prop.AppGlobalRootPath + "AppFiles\\" + key + "\\" + "Release" + "\\" + fName);
                                        fi_to.CopyTo(fi_from.FullName, true);
                                        TCoreAPI.Logger.Debug(this, "[CopyUserSetting] 把帳號 app 設定取出來 " + fi_to.FullName + " --> " + fi_from.FullName);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    TCoreAPI.Logger.Exception(this, ex);
                                }
                            }
                            foreach (string dirName in app_dirs)
                            {
                                try
                                {
                                    DirectoryInfo di_to = new DirectoryInfo(di_app_sub.FullName + "\\" + dirName);
                                    // Each member app folder that exists replaces the global
                                    // folder completely. The global folder is deleted, recreated
                                    // and then filled, so files the member copy lacks do not
                                    // remain.
                                    if (di_to.Exists == true)
                                    {
                                        DirectoryInfo di_from = new DirectoryInfo(Prop.AppGlobalRootPath + "AppFiles\\" + key + "\\" + "Release" + "\\" + dirName);
                                        // 一定要先刪掉才能 copy recursively
                                        Common.DeleteDirectory(di_from.FullName);
                                        if (di_from.Exists == false)
                                        {
                                            di_from.Create();
                                        }
                                        Common.CopyFilesRecursively(di_to.FullName, di_from.FullName);
                                        TCoreAPI.Logger.Debug(this, "[CopyUserSetting] 把帳號 app 設定取出來 " + di_to.FullName + " --> " + di_from.FullName);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    TCoreAPI.Logger.Exception(this, ex);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        TCoreAPI.Logger.Exception(this, ex);
                    }
                }
            }
        }
    }
}
