/*
 * Report handling runs as two stages that share executionReportQueue, reportQueue, worker_report
 * and Common.accountMap. DequeueExecutionReport drains the raw execution reports. It keeps those
 * whose broker-account key is in Common.accountMap, converts them with FetchReportData into
 * reportQueue, and starts or resumes worker_report. DequeueReport drains reportQueue in batches
 * and schedules each batch on the UI dispatcher at idle priority. There each report is checked
 * against accountMap again, sent on, and followed by one update message.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using static I4Framework.Define;
using static I4Framework.Func;
using TCTradeWrapperAPILib;
using TCoreAPI;
using I4Framework;

namespace Order
{
    /// <summary>
    /// ToggleButtons.xaml 的互動邏輯
    /// </summary>
    public partial class ToggleButtons : UserControl
    {
        #region 處理回報
        public void DequeueExecutionReport()
        {
            // The loop exits only when TryDequeue finds the queue empty, so reports enqueued after
            // that wait for the next call.
            while (true)
            {
                RPTExecutionReport newExecutionReport;
                if (executionReportQueue.TryDequeue(out newExecutionReport))
                {
                    try
                    {
                        // BrokerID "B1" and Account "123" give the key "B1-123", the same format
                        // DequeueReport builds.
                        var keyAccount = newExecutionReport.BrokerID + "-" + newExecutionReport.Account;

                        //要有程式才去處理
                        if (Common.accountMap.ContainsKey(keyAccount))
                        {
                            ReportData data = FetchReportData(newExecutionReport);
                            reportQueue.Enqueue(data);

                            //可能此執行緒會Abort掉，所以重啟一個執行緒來處理Queue中的回報
                            if (worker_report == null)
                            {
                                // Created and started on first use; afterwards the existing worker
                                // is resumed for each accepted report.
                                worker_report = new Order.Worker_Report();
                                worker_report.Start();
                            }
                            else
                            {
                                worker_report.Resume();
                            }
                        }// if (Common.accountMap.ContainsKey(keyAccount))
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged per report and draining continues with the next one.
                        SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
                else break;
            }// while true
        }// end of function DequeueExecutionReport()
        #endregion

        public void DequeueReport()
        {
            while (reportQueue.Count > 0)
            {
                try
                {
                    // The count snapshot bounds this batch, and reports arriving meanwhile are
                    // left for the next pass.
                    int count = reportQueue.Count;
                    // The guid ties this debug line to the one written when the batch actually
                    // runs on the UI thread.
                    string guid = System.Guid.NewGuid().ToString();

                    Logger.Debug(this, $"[DequeueReport] reportQueue.Count={count} guid={guid}");

                    // A new list per pass gives each scheduled closure its own batch, since
                    // BeginInvoke does not wait.
                    List<ReportData> reportDataList = new List<ReportData>();
                    for (int i = 0; i < count; i++)
                    {
                        ReportData reportData;
                        if (reportQueue.TryDequeue(out reportData))
                        {
                            reportDataList.Add(reportData);
                        }

                    }

                    //批次處理回報
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(() =>
                    {
                        Logger.Debug(this, $"[DequeueReport] list.Count={reportDataList.Count} guid={guid}");

                        foreach (var reportData in reportDataList)
                        {
                            //要有程式才去發送
                            var keyAccount = reportData.BrokerID + "-" + reportData.Account;
                            // The key is checked again when the batch runs, so reports whose key
                            // is absent by then are skipped.
                            if (Common.accountMap.ContainsKey(keyAccount))
                            {
                                SendMessageToUC2_New(reportData);
                            }
                        }

                        // One update message follows the whole batch rather than each report.
                        SendMessage(this, MessageType.MessageBox, null, "OrderManager_UpdateWorkBuySellQty");
                    }));

                    //休息一下，讓處理訊息的UI Thread有機會插隊做之前的排程
                    Thread.Sleep(200);
                    
                }
                catch (Exception ex)
                {
                    SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }


            }// end while
        }// end of function DequeueReport()
    }// end of class

}// end of namespace
