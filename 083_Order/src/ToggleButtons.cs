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
        struct OnAccountUpdateStruct
        {
            public int dataType;
            public string AccMask;
            public int itemCount;
        }
        /// <summary>
        /// Takes one pending update from the front of _list_onAccountUpdateObject and processes it.
        /// Each update says how many entries it owns in Common.onAccountUpdate_queue, and this
        /// method consumes exactly that many. When the list is empty, the method returns without
        /// touching the shared queue.
        /// </summary>
        public void DequeueOnAccountUpdate()
        {
            OnAccountUpdateStruct? olist = null;

            try
            {
                // The lock covers only the peek-and-remove, so producers are blocked just briefly.
                // All processing after it runs outside the lock, on the worker thread.
                lock (onAccountUpdateLock)
                {
                    try
                    {
                        if (_list_onAccountUpdateObject.Count > 0)
                        {
                            // Reading index 0 and then removing it keeps the updates in first-in,
                            // first-out order.
                            olist = _list_onAccountUpdateObject[0];
                            _list_onAccountUpdateObject.RemoveAt(0);
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }

                // This is null when the list was empty or the read above threw.
                if (olist != null)
                {
                    int curDataType = (int)olist.Value.dataType;

                    string AccMask = ((OnAccountUpdateStruct)olist).AccMask;
                    int itemCount = ((OnAccountUpdateStruct)olist).itemCount;

                    if (Common.onAccountUpdate_queue.Any())
                    {
                        // itemCount is a precondition. The shared queue must hold at least that
                        // many entries. If it holds fewer, Take returns fewer items but Dequeue
                        // throws InvalidOperationException, which lands in the outer catch.
                        // Entries already dequeued by then are lost. The items are copied before
                        // they are dequeued, so the loop below works on its own list.
                        var listData = Common.onAccountUpdate_queue.Take(itemCount).ToList();
                        for (int i = 0; i < itemCount; i++)
                        {
                            Common.onAccountUpdate_queue.Dequeue();
                        }

                        // Distinct drops repeated account keys in the batch, so AddBtn runs once
                        // per key. For example, ["B1-7", "B1-7", "B2-9"] becomes ["B1-7", "B2-9"].
                        var all_list_logined_acc = listData.Select(s => s).Distinct().ToList();
                        // Invoking the lambda directly runs it synchronously on the calling worker
                        // thread. It is not dispatched elsewhere.
                        new Action(() =>
                        {
                            var list_logined_acc = all_list_logined_acc;
                            foreach (string key in list_logined_acc)
                            {
                                // The try sits inside the loop, so a failure on one key is logged
                                // and the remaining keys are still processed.
                                try
                                {
                                    Func.SystemLogger(LogStatus.Debug, this, "[DequeueOnAccountUpdate] list_logined_acc key=" + key);
                                    if (Common.accountMap.TryGetValue(key, out ADIAccount account))
                                    {
                                        if (account.Status.ToString() == "2")//登入成功，失敗是8
                                        {
                                            bool lastItem = false;
                                            // After Distinct, a key can equal Last() only at the
                                            // final position. Exactly one AddBtn call in the batch
                                            // therefore gets lastItem set to true.
                                            if (key == list_logined_acc.Last())
                                            {
                                                lastItem = true;
                                            }
                                            Func.SystemLogger(LogStatus.Debug, this, "[DequeueOnAccountUpdate] Do AddBtn"
                                                + " Account=" + account.Account
                                                + " AccountName=" + account.AccountName
                                                + " LoginID=" + account.LoginID
                                                + " Status=" + account.Status
                                                );
                                            AddBtn(account, false, lastItem);

                                            //左上角Margin的顯示
                                            if (default_BrokerAccount != "")
                                            {
                                                // This builds the same BrokerID-Account form used
                                                // for the keys in this file. For example, broker B1
                                                // and account 7 give "B1-7". Adding a char to a
                                                // string concatenates it as text.
                                                string _acc = account.BrokerID + '-' + account.Account;
                                                if (_acc == default_BrokerAccount)
                                                {
                                                    // The tooltip message is sent only when the
                                                    // shown-account list for this group actually
                                                    // changes. Repeated updates for the same account
                                                    // send nothing.
                                                    if (!Common.dict_groupID_showAcc[groupID].Contains(_acc))
                                                    {
                                                        Common.dict_groupID_showAcc[groupID].Add(_acc);
                                                        Func.SendMessage(this, MessageType.None, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                                    }
                                                }
                                                else
                                                {
                                                    // An account that does not match
                                                    // default_BrokerAccount is taken out of the group's
                                                    // shown list.
                                                    if (Common.dict_groupID_showAcc[groupID].Contains(_acc))
                                                    {
                                                        Common.dict_groupID_showAcc[groupID].Remove(_acc);
                                                        Func.SendMessage(this, MessageType.None, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Func.SystemLogger(LogStatus.Debug, this, "[DequeueOnAccountUpdate] accountMap NOT have key=" + key);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }
                        })();

                        //保證金查詢
                        MarginData myData = null;
                        try
                        {
                            // Margin rows are matched by the composite key and sorted newest
                            // UpdateTime first. Index 0 is therefore the most recently updated
                            // row.
                            var list_margin_data = Common.marginDatas.Where(c => (c.BrokerID + '-' + c.Account) == AccMask).OrderByDescending(x => x.UpdateTime).ToList();
                            if (list_margin_data != null && list_margin_data.Count > 0)
                            {
                                myData = list_margin_data[0];//一個帳號多個用戶代碼的情況，只取最一開始的
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        if (myData != null)
                        {
                            TCTradeWrapperAPILib.ADIAccount _account;
                            // The identity fields come from accountMap and overwrite the ones on
                            // the margin row. This happens only when the account is present and
                            // not null.
                            if (Common.accountMap.TryGetValue(AccMask, out _account))
                            {
                                if (_account != null)
                                {
                                    myData.Account = _account.Account;
                                    myData.AccountName = _account.AccountName;
                                    myData.LoginID = _account.LoginID;
                                    new Action(() =>
                                    {
                                        Common.AddMarginData(myData, "DequeueOnAccountUpdate 9");
                                    })();
                                }
                            }
                        }

                        //成交歷史
                        ExerciseData edata;
                        // An exercise entry exists only for accounts in ExerciseMapByAccount.
                        // Inserting it at index 0 places it ahead of earlier entries.
                        if (Common.ExerciseMapByAccount.TryGetValue(AccMask, out edata))
                        {
                            new Action(() =>
                            {
                                Common.exerciseDatas.Insert(0, edata);
                            })();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        struct ThreadPoolObject
        {
            public int dataType;
            public string AccMask;
            public int itemCount;
        }

        /// <summary>
        /// Replaces every lock-report row for AccMask with the current contents of
        /// Common.onLockReport_queue. The queue is copied, not drained, so the same entries stay
        /// queued for later calls.
        /// </summary>
        public void DequeueLockReportData(string AccMask)
        {
            try
            {
                if (Common.onLockReport_queue.Any())
                {
                    List<LockReportData> list_data = Common.onLockReport_queue.ToList();

                    new Action(() =>
                    {
                        try
                        {
                            try
                            {
                                // The removal loop walks a copied list. This lets Remove change
                                // lockReportDatas during the loop without breaking the
                                // enumeration.
                                foreach (LockReportData rData in Common.lockReportDatas.ToList().Cast<LockReportData>().ToList())
                                {
                                    if (rData.BrokerID + '-' + rData.Account == AccMask)
                                    {
                                        // Old rows are removed before the new ones are sent, so
                                        // the account's rows are not duplicated.
                                        Common.lockReportDatas.Remove(rData);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }

                            foreach (LockReportData key in list_data)
                            {
                                SendMessageToLockReport(key);
                            }

                            // The view scrolls to the last queued entry only when the snapshot was
                            // non-empty.
                            if (list_data != null && list_data.Count > 0)
                            {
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
        /// AccMask are cleared, then the queue snapshot is re-sent without draining the queue.
        /// </summary>
        public void DequeueCombReportData(string AccMask)
        {
            try
            {
                if (Common.onCombReport_queue.Any())
                {
                    List<CombReportData> list_data = Common.onCombReport_queue.ToList();

                    new Action(() =>
                    {
                        try
                        {
                            try
                            {
                                // A copy is enumerated so that removing from combReportDatas
                                // during the loop is allowed.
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
                                // isTrigger is passed as false for every queued entry.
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
        /// Every UserControl2 in Common.list_uc2 gets SetFilter with this report. When reportType
        /// is 0, the report is also placed at the head of list_all_report, and the views get
        /// SetFilter a second time after that insertion. A null report does nothing.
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

                    // The second pass runs after the insert, so the views see the report once it
                    // is already in list_all_report.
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

        /// <summary>
        /// Follows the same steps as SendMessageToLockReport. isTrigger is not read here.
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
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// Because the event starts signaled, the first pass runs immediately after Start, without
        /// a Resume.
        /// </summary>
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        public Worker_Position()
        {
        }
        /// <summary>
        /// The loop runs one dequeue pass each time the pause event is released. The AutoResetEvent
        /// resets itself after each wait, so every pass after the first needs a Resume. The
        /// shutdown flag is checked only after a pass has finished.
        /// </summary>
        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);

                ToggleButtons.self.DequeuePosition(null);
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
        /// <summary>
        /// Setting the shutdown flag first and then the pause event wakes a blocked Job. That lets
        /// it finish one more pass and then see the flag. Join waits for the thread to exit. Stop
        /// must follow Start, because _thread is assigned only there.
        /// </summary>
        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }

    //建立立繼續執行緒執行的類別
    internal class Worker_OnExecutionReport
    {
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        public Worker_OnExecutionReport()
        {
        }
        /// <summary>
        /// Runs the same pause/resume/shutdown loop as Worker_Position, driving
        /// DequeueExecutionReport.
        /// </summary>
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
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        public Worker_Report()
        {
        }
        /// <summary>
        /// Runs the same loop, driving DequeueReport.
        /// </summary>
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
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        public Worker_OnAccountUpdate()
        {
        }
        /// <summary>
        /// Runs the same loop, driving DequeueOnAccountUpdate. Each pass handles at most one queued
        /// account update, so one Resume is needed per update.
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
