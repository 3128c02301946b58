/*
 * Moves queued lock and combination reports into shared report lists and pushes each report to
 * every UserControl2 filter. Background workers drive the other dequeue methods on the
 * ToggleButtons.self instance. A dequeue call snapshots the shared queue and removes that many
 * entries. It then clears existing rows whose broker-account key equals AccMask, sends each
 * snapshotted report in order, and finally asks for the last one to be scrolled into view. Each
 * worker class runs one thread that waits on an auto-reset pause event, calls its dequeue method,
 * and repeats until its shutdown event is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using I4Framework;
using static I4Framework.Define;
using TCTradeWrapperAPILib;

namespace Order
{
    /// <summary>
    /// ToggleButtons.xaml 的互動邏輯
    /// </summary>
    public partial class ToggleButtons : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Holds three values together: a data type code, the account mask string and an item
        /// count.
        /// </summary>
        struct OnAccountUpdateStruct
        {
            public int dataType;
            public string AccMask;
            public int itemCount;
        }

        /// <summary>
        /// Has the same three fields as OnAccountUpdateStruct but is a separate type, so values of
        /// one cannot be assigned to the other.
        /// </summary>
        struct ThreadPoolObject
        {
            public int dataType;
            public string AccMask;
            public int itemCount;
        }

        /// <summary>
        /// Replaces every lock-report row for AccMask with the current contents of
        /// Common.onLockReport_queue. The copied entries are then taken off the queue.
        /// </summary>
        public void DequeueLockReportData(string AccMask)
        {
            try
            {
                // With an empty queue nothing happens at all, so existing rows for AccMask are
                // left in place.
                if (Common.onLockReport_queue.Any())
                {
                    // The loop below removes exactly as many entries as were copied. Entries
                    // enqueued by another thread after this snapshot stay queued for the next
                    // call. For example, with 3 copied and 2 arriving meanwhile, 3 are removed and
                    // 2 remain.
                    List<LockReportData> list_data = Common.onLockReport_queue.ToList();
                    for (int i = 0; i < list_data.Count; i++)
                    {
                        Common.onLockReport_queue.TryDequeue(out _);
                    }

                    // The lambda is invoked directly, so it runs synchronously on the calling
                    // thread before this method returns.
                    new Action(() =>
                    {
                        try
                        {
                            try
                            {
                                // The list is iterated as a copy, so Remove on the original list
                                // does not change the collection being enumerated. A row is
                                // dropped when BrokerID + '-' + Account equals AccMask.
                                foreach (LockReportData rData in Common.lockReportDatas.ToList().Cast<LockReportData>().ToList())
                                {
                                    if (rData.BrokerID + '-' + rData.Account == AccMask)
                                    {
                                        Common.lockReportDatas.Remove(rData);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Only the clearing step is guarded here, so a failure while
                                // removing rows is logged and the snapshot is still sent below.
                                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }

                            // Reports go out in snapshot order with the default reportType of 0.
                            // Each one is therefore also inserted at the head of
                            // Common.list_all_report, leaving the last-sent report first.
                            foreach (LockReportData key in list_data)
                            {
                                SendMessageToLockReport(key);
                            }

                            if (list_data != null && list_data.Count > 0)
                            {
                                // The last snapshotted report is sent as the message payload to
                                // the named scroll-into-view target.
                                Func.SendMessage(this, MessageType.None, list_data.Last(), "OrderManager_LockReportScrollIntoView");
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                    })();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Works the same way as DequeueLockReportData, but for combination reports. Rows for
        /// AccMask are cleared, then the queue snapshot is taken off the queue and sent.
        /// </summary>
        public void DequeueCombReportData(string AccMask)
        {
            try
            {
                // Follows the same snapshot, dequeue-count, clear-then-send sequence as
                // DequeueLockReportData, using the combination queue and list.
                if (Common.onCombReport_queue.Any())
                {
                    List<CombReportData> list_data = Common.onCombReport_queue.ToList();
                    for (int i = 0; i < list_data.Count; i++)
                    {
                        Common.onCombReport_queue.TryDequeue(out _);
                    }

                    new Action(() =>
                    {
                        try
                        {
                            try
                            {
                                foreach (CombReportData rData in Common.combReportDatas.ToList().Cast<CombReportData>().ToList())
                                {
                                    if (rData.BrokerID + '-' + rData.Account == AccMask)
                                    {
                                        Common.combReportDatas.Remove(rData);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }

                            foreach (CombReportData key in list_data)
                            {
                                // Each report is sent with isTrigger false and the default
                                // reportType of 0.
                                SendMessageToCombReport(key, false);
                            }

                            if (list_data != null && list_data.Count > 0)
                            {
                                Func.SendMessage(this, MessageType.None, list_data.Last(), "OrderManager_CombReportScrollIntoView");
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    })();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// A null reportData is ignored. The two steps run in separate try blocks, so a failure in
        /// the first is logged and the second still runs.
        /// </summary>
        public void SendMessageToLockReport(ReportData reportData, int reportType = 0)
        {
            try
            {
                if (reportData != null)
                {
                    new Action(() =>
                    {
                        try
                        {
                            foreach (UserControl2 i in Common.list_uc2)
                            {
                                i.SetFilter(null, true, reportData, false);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    })();

                    // Only reportType 0 records the report. Any other value leaves list_all_report
                    // unchanged after the first filter pass.
                    new Action(() =>
                    {
                        try
                        {
                            if (reportType == 0)
                            {
                                // Inserting at index 0 keeps the newest report first. The filter
                                // loop that follows runs after the insert, so the list already
                                // holds the report when each control is updated.
                                Common.list_all_report.Insert(0, reportData);
                                foreach (UserControl2 i in Common.list_uc2)
                                {
                                    i.SetFilter(null, true, reportData, false);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    })();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles reports the same way as SendMessageToLockReport. The isTrigger argument is not
        /// read by this body.
        /// </summary>
        public void SendMessageToCombReport(ReportData reportData, bool isTrigger, int reportType = 0)
        {
            try
            {
                if (reportData != null)
                {
                    new Action(() =>
                    {
                        try
                        {
                            foreach (UserControl2 i in Common.list_uc2)
                            {
                                i.SetFilter(null, true, reportData, false);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    })();

                    new Action(() =>
                    {
                        try
                        {
                            if (reportType == 0)
                            {
                                Common.list_all_report.Insert(0, reportData);
                                foreach (UserControl2 i in Common.list_uc2)
                                {
                                    i.SetFilter(null, true, reportData, false);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    })();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }

    internal class Worker_Position
    {
        private Thread _thread;
        /// <summary>
        /// Once set by Stop, it stays signaled, so the loop's non-blocking check ends the thread
        /// after the current pass.
        /// </summary>
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// Starts signaled, so the first pass runs as soon as the thread starts. Auto-reset means
        /// several Resume calls made before the next wait are merged into a single pass.
        /// </summary>
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        public Worker_Position()
        {
        }
        public void Job()
        {
            // Blocks until Resume or Stop signals, then makes one dequeue call. The shutdown check
            // happens only after that call, so a Stop also triggers one final pass.
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);

                ToggleButtons.self.DequeuePosition(null);
            } while (!_shutdownEvent.WaitOne(0));
        }
        public void Start()
        {
            // A new Thread is a foreground thread by default, so it keeps the process alive until
            // Stop is called. Start must run before Stop, because _thread is assigned only here.
            _thread = new Thread(Job);
            _thread.Start();
        }
        public void Resume()
        {
            _pauseEvent.Set();
        }
        public void Stop()
        {
            // Shutdown is set before the pause event is signaled, so the woken thread sees it
            // after its final pass. Join then blocks the caller until the thread exits.
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }

    //建立立繼續執行緒執行的類別
    internal class Worker_OnExecutionReport
    {
        /// <summary>
        /// Uses the same pause, shutdown and thread lifecycle as Worker_Position, with each pass
        /// calling DequeueExecutionReport.
        /// </summary>
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        public Worker_OnExecutionReport()
        {
        }
        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);

                ToggleButtons.self.DequeueExecutionReport();
            } while (!_shutdownEvent.WaitOne(0));
        }
        public void Start()
        {
            _thread = new Thread(Job);
            _thread.Start();
        }
        public void Resume()
        {
            _pauseEvent.Set();
        }
        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }

    internal class Worker_Report
    {
        /// <summary>
        /// Uses the same lifecycle as Worker_Position, with each pass calling DequeueReport.
        /// </summary>
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        public Worker_Report()
        {
        }
        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);

                ToggleButtons.self.DequeueReport();
            } while (!_shutdownEvent.WaitOne(0));
        }
        public void Start()
        {
            _thread = new Thread(Job);
            _thread.Start();
        }
        public void Resume()
        {
            _pauseEvent.Set();
        }
        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }

    internal class Worker_OnAccountUpdate
    {
        /// <summary>
        /// Uses the same lifecycle as Worker_Position. Stop wakes the thread for one last
        /// DequeueOnAccountUpdate call before it exits.
        /// </summary>
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        public Worker_OnAccountUpdate()
        {
        }
        /// <summary>
        /// Runs the same loop, driving DequeueOnAccountUpdate. Each pass drains the whole queue, so
        /// updates queued before one Resume are all handled.
        /// </summary>
        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);

                ToggleButtons.self.DequeueOnAccountUpdate();
            } while (!_shutdownEvent.WaitOne(0));
        }
        public void Start()
        {
            _thread = new Thread(Job);
            _thread.Start();
        }
        public void Resume()
        {
            _pauseEvent.Set();
        }
        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
