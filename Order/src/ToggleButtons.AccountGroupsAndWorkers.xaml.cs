/*
 * Part of the ToggleButtons control that keeps the cached trading data in step with the set of
 * logged-in accounts. It also builds the account buttons and pulls per-account lock-report and
 * combination-order items from the trade API. The static fields hold state that every instance
 * shares, and the methods coordinate through the Common maps, with Common.accountMap as the
 * reference. resetDataAndViews empties that map, the panels and the margin and report stores.
 * RemoveOldPositionData and FilterAccountMap then drop every cached row, dictionary key and button
 * whose "BrokerID-Account" key is no longer in accountMap. Worker_Report reads items one index at
 * a time on its caller's thread and converts their UTC times to local text. It then hands the
 * finished list to the UI thread through the control's Dispatcher or synchronization context.
 */
using I4Framework;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using TCTradeWrapperAPILib;
using System.Windows;
using System.Runtime.InteropServices;
using static I4Framework.Define;
using System.Text.RegularExpressions;
using System.Threading;
using System;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Linq;
using Newtonsoft.Json;

namespace Order
{
    /// <summary>
    /// XAML 程式碼後置邏輯。
    /// </summary>
    public partial class ToggleButtons : UserControl
    {
        /// <summary>
        /// Static reference to a ToggleButtons instance. Inside the nested Worker_Report, the plain
        /// name self resolves to that class's own instance field, not to this static.
        /// </summary>
        public static ToggleButtons self = null;
        public static Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();
        public static int productType = 0;
        /// <summary>
        /// Read once, when the type is first initialized, from the app's common properties with "0"
        /// as the default. Later changes to the property are not seen without a restart.
        /// </summary>
        public static string OrderManager_Touchance = Func.GetAppCommonProperty("OrderManager_Touchance", "0").ToString();
        /// <summary>
        /// Used as the key into Common.dict_groupID_showAcc in AddAccountGroupButtons. A lookup
        /// that fails there is caught and logged for that one account, and the loop moves on.
        /// </summary>
        public static string groupID = "";

        public static List<string> list_showLoading_report = new List<string>();
        public static List<string> list_showLoading_margin = new List<string>();
        public static List<string> list_showLoading_position = new List<string>();
        public static List<string> list_showLoading_combPosition = new List<string>();
        public static List<string> list_showLoading_closedPosition = new List<string>();

        /// <summary>
        /// Both values are read once at type initialization with "" as the fallback, so code
        /// comparing them must handle the empty case.
        /// </summary>
        public static string TCSystemName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false);
        public static string VersionType = I4Framework.Func.GetAppGlobalPermanentData("VersionType", "", false);

        public static BitmapImage ExpandImage = null;
        public static Dictionary<string, string> dict_brokerAcc_showName = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_brokerAcc_account = new Dictionary<string, string>();

        private static Worker_OnAccountUpdate worker_OnAccountUpdate = null;
        private static Worker_OnExecutionReport worker_executionReport = null;
        /// <summary>
        /// The Order. prefix names the namespace-level Worker_Report type. A bare Worker_Report
        /// here would resolve to the nested class declared further down, which is a different type.
        /// </summary>
        private static Order.Worker_Report worker_report = null;
        /// <summary>
        /// Fixed integer code sets, and some codes belong to several of them. For example,
        /// list_execType7 {5,8,9} and list_execType8 {10,12,18} together make exactly
        /// list_execType3. list_execType9 {15,20} is contained in list_execType4. These are public
        /// mutable arrays, so any writer changes them for every reader.
        /// </summary>
        public static int[] list_execType1 = new int[] { 0, 1, 2, 4, 6, 11, 13, 14, 15, 16, 23 };
        public static int[] list_execType2 = new int[] { 3, 4, 5, 6, 7 };
        public static int[] list_execType3 = new int[] { 5, 8, 9, 10, 12, 18 };
        public static int[] list_execType4 = new int[] { 13, 14, 15, 16, 20 };
        public static int[] list_execType7 = new int[] { 5, 8, 9 };
        public static int[] list_execType8 = new int[] { 10, 12, 18 };
        public static int[] list_execType9 = new int[] { 15, 20 };
        public static int[] list_canNotCancel = new int[] { 3, 5, 7, 8, 10, 11, 12, 15, 18, 21, 22 };
        public static List<string> list_ReQueryOrder = new List<string>();
        public static string selectedGroupBrokerAccount = "";

        /// <summary>
        /// Clears the margin, report and account stores, empties both button panels and hides the
        /// select-all checkbox. It touches WPF controls, so it must run on the UI thread.
        /// Everything sits in one try, so an exception at any step skips the remaining steps and is
        /// only logged.
        /// </summary>
        private void resetDataAndViews()
        {
            try
            {
                Common.ClearMarginData();
                Common.dict_marginData.Clear();
                Func.SystemLogger(LogStatus.Info, this, "[TradeAPI_OnCommandMsg] dict_marginData Clear");
                wrapPanel.Children.Clear();
                Func.SystemLogger(LogStatus.Info, this, "[TradeAPI_OnCommandMsg] wrapPanel Clear");
                wrapPanel_Group.Children.Clear();
                Func.SystemLogger(LogStatus.Info, this, "[TradeAPI_OnCommandMsg] wrapPanel_Group Clear");
                // Both panels were just emptied. FilterAccountMap shows checkBox_all only while a
                // panel has children, so hiding it here keeps the two methods consistent.
                checkBox_all.Visibility = Visibility.Collapsed;
                Common.dict_reportData.Clear();
                // After this, accountMap is empty. RemoveOldPositionData and FilterAccountMap
                // treat every key missing from accountMap as stale, so a later call to either one
                // purges every cached row and button.
                Common.accountMap.Clear();
                Func.SystemLogger(LogStatus.Info, this, "[TradeAPI_OnCommandMsg] accountMap clear");
                Common.reportMap.Clear();
                Common.marginMap.Clear();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void deleteViewsAboutAccount()
        {
            try
            {
                // Broadcasts OrderManager_DeleteView with a null payload. Failures are logged and
                // not rethrown.
                Func.SendMessage(this, MessageType.A, null, "OrderManager_DeleteView");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Logs, then broadcasts OrderManager_ReportLoadOK with no payload. Unlike its neighbours
        /// it has no try/catch, so an exception from SendMessage reaches the caller.
        /// </summary>
        private void sendReportLoadOK(object e)
        {
            TCoreAPI.Logger.Debug(this, "5 send OrderManager_ReportLoadOK");
            Func.SendMessage(this, MessageType.A, null, "OrderManager_ReportLoadOK");
        }


        /// <summary>
        /// Adds one button per entry of Common.accountGroupMap, and the last key alone is flagged
        /// with isLast. Each account has its own try, so one failing account does not stop the
        /// others. Iterating a ToList snapshot of the keys keeps the loop valid even if the map
        /// changes meanwhile.
        /// </summary>
        private void AddAccountGroupButtons()
        {
            foreach (string accKey in Common.accountGroupMap.Keys.ToList())
            {
                try
                {
                    ADIAccount account = Common.accountGroupMap[accKey];
                    // The key list is rebuilt on each pass to find its last element. For example,
                    // with keys A, B and C, only C is passed with isLast = true.
                    bool isLast = false;
                    if (accKey == Common.accountGroupMap.Keys.ToList().Last())
                        isLast = true;
                    AddBtn(account, true, isLast);
                    Func.SystemLogger(LogStatus.Info, this, $"[DequeueOnAccountUpdate] (Group) Account={account.Account} AccountName={account.AccountName} LoginID={account.LoginID} Status={account.Status}");

                    // When default_BrokerAccount is set, the group's visible-account list is
                    // synced to it. The matching account is added if absent, every other account
                    // is removed if present, and the tooltip update message is sent only when the
                    // list actually changed. For example, with default "X-1", group accounts X-1
                    // and X-2, and a list of [X-2], the list ends as [X-1] and two messages are
                    // sent.
                    if (default_BrokerAccount != "")
                    {
                        string k = account.BrokerID + "-" + account.Account;
                        if (k == default_BrokerAccount)
                        {
                            if (!Common.dict_groupID_showAcc[groupID].Contains(k))
                            {
                                Common.dict_groupID_showAcc[groupID].Add(k);
                                Func.SendMessage(this, MessageType.A, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                            }
                        }
                        else
                        {
                            if (Common.dict_groupID_showAcc[groupID].Contains(k))
                            {
                                Common.dict_groupID_showAcc[groupID].Remove(k);
                                Func.SendMessage(this, MessageType.A, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }
        /// <summary>
        /// Purges every cache of entries that belong to accounts no longer in Common.accountMap.
        /// Most caches are matched by the exact key BrokerID + "-" + Account. Each collection is
        /// walked over a ToList snapshot, so removing items during the loop does not break
        /// enumeration. A single try covers all stages, so an exception in one stage skips every
        /// later stage.
        /// </summary>
        private void RemoveOldPositionData()
        {
            try
            {
                foreach (PositionData positionData in Common.positionDatas.ToList())
                {
                    if (!Common.accountMap.ContainsKey(positionData.BrokerID + "-" + positionData.Account))
                    {
                        // Only the removal from positionDatas is done under a lock on that
                        // collection. Rows flagged IsTopMost are kept in both position lists even
                        // when their account is gone.
                        lock (Common.positionDatas)
                        {
                            if (!positionData.IsTopMost)
                                Common.positionDatas.Remove(positionData);
                        }
                    }
                }

                foreach (PositionData positionData in Common.positionDatas2.ToList())
                {
                    if (!Common.accountMap.ContainsKey(positionData.BrokerID + "-" + positionData.Account))
                    {
                        if (!positionData.IsTopMost)
                            Common.positionDatas2.Remove(positionData);
                    }
                }

                foreach (ExerciseData exerciseData in Common.exerciseDatas.ToList())
                {
                    if (!Common.accountMap.ContainsKey(exerciseData.BrokerID + "-" + exerciseData.Account))
                    {
                        Common.exerciseDatas.Remove(exerciseData);
                    }
                }

                foreach (string key_exerciseData in Common.dict_exerciseData.Keys.ToList())
                {
                    // The account part of an exercise key is the text before the first comma. A
                    // key of the form "B1-123,rest" is checked as "B1-123".
                    string brokerAcc = key_exerciseData.Split(',')[0];
                    if (!Common.accountMap.ContainsKey(brokerAcc))
                    {
                        Common.dict_exerciseData.TryRemove(key_exerciseData, out _);
                    }
                }

                foreach (MarginData marginData in Common.marginDatas.Cast<MarginData>().ToList())
                {
                    if (!Common.accountMap.ContainsKey(marginData.BrokerID + "-" + marginData.Account))
                    {
                        // Each margin row removal is queued separately to the Dispatcher at
                        // ContextIdle priority and runs later, after this method returns. Until
                        // then, marginDatas still holds those rows.
                        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            Common.RemoveMarginData(marginData, "DequeueOnAccountUpdate 1");
                        }));
                   }
                }

                // With no accounts left, every margin key would fail the match below. The
                // dictionary is cleared in one step and logged once instead.
                if (Common.accountMap.Count <= 0)
                {
                    Common.dict_marginData.Clear();
                    Func.SystemLogger(LogStatus.Info, this, "[DequeueOnAccountUpdate] dict_marginData Clear");
                }

                // Here exist = true means no current account matched, and such keys are removed. A
                // key matches when it contains an account key followed by "-". For example, with
                // account "B1-123", the key "B1-123-TWD" is kept, but "B1-1234-TWD" does not
                // contain "B1-123-" and is removed.
                foreach (string marginKey in Common.dict_marginData.Keys.ToList())
                {
                    bool exist = true;
                    foreach (string accountKey in Common.accountMap.Keys.ToList())
                    {
                        if (marginKey.Contains(accountKey + "-"))
                        {
                            exist = false;
                            break;
                        }
                    }
                    if (exist)
                    {
                        Common.dict_marginData.TryRemove(marginKey, out _);
                        Func.SystemLogger(LogStatus.Info, this, "[DequeueOnAccountUpdate] dict_marginData remove margin_key=" + marginKey);
                    }
                }

                foreach (ClosedPositionData closedPositionData in Common.closedPositionSummary.ToList())
                {
                    if (!Common.accountMap.ContainsKey(closedPositionData.BrokerID + "-" + closedPositionData.Account))
                    {
                        Common.closedPositionSummary.Remove(closedPositionData);
                    }
                }
             
                foreach (string key_closedPositionSummary in Common.dic_closedPositionSummary.Keys.ToList())
                {
                    // A closed-position key that contains no current account key is removed
                    // here; keys of current accounts stay. The match is a substring test, so one
                    // account key inside another also matches.
                    if (!Common.accountMap.Keys.ToList().Any(brokerAcc => key_closedPositionSummary.Contains(brokerAcc)))
                    {
                        Common.dic_closedPositionSummary.Remove(key_closedPositionSummary);
                    }
                }

                foreach (CombReportData combReportData in Common.combReportDatas.ToList())
                {
                    if (!Common.accountMap.ContainsKey(combReportData.BrokerID + "-" + combReportData.Account))
                    {
                        Common.combReportDatas.Remove(combReportData);
                    }
                }

                foreach (LockReportData lockReportData in Common.lockReportDatas.ToList())
                {
                    if (!Common.accountMap.ContainsKey(lockReportData.BrokerID + "-" + lockReportData.Account))
                    {
                        Common.lockReportDatas.Remove(lockReportData);
                    }
                }

                // Cover-quantity rows are matched by their BrokerAccount value as a whole. That
                // value must use the same "BrokerID-Account" form as the accountMap keys to
                // survive.
                foreach (CoverQtyData coverQtyData in Common.coverQtyDatas.ToList())
                {
                    if (!Common.accountMap.ContainsKey(coverQtyData.BrokerAccount)) //將不存在的account清除
                    {
                        Common.coverQtyDatas.Remove(coverQtyData);
                    }
                }

                // LockReport.self may be null. When it is set, its query results are pruned the
                // same way, and only then are SetCoverQtyData and QueryCoverQty("") called, so
                // they run after the cover-quantity caches above are pruned.
                if (LockReport.self != null)
                {
                    foreach (string keyWorking in LockReport.self.dict_queryCoverQtyResult.Keys.ToList())
                    {
                        if (!Common.accountMap.ContainsKey(keyWorking)) //將不存在的account清除
                        {
                            LockReport.self.dict_queryCoverQtyResult.Remove(keyWorking);
                        }
                    }

                    LockReport.self.SetCoverQtyData();
                    LockReport.self.QueryCoverQty("");
                }
                // The working buy and sell quantity dictionaries are keyed directly by account
                // key, so a key survives only when it exactly matches an accountMap key.
                foreach (string keyWorking in Common.dict_acc_reportID_workBuyQty.Keys.ToList())
                {
                    if (!Common.accountMap.ContainsKey(keyWorking)) //將不存在的account清除
                        Common.dict_acc_reportID_workBuyQty.Remove(keyWorking);
                }
                foreach (string keyWorking in Common.dict_acc_reportID_workSellQty.Keys.ToList())
                {
                    if (!Common.accountMap.ContainsKey(keyWorking)) //將不存在的account清除
                        Common.dict_acc_reportID_workSellQty.Remove(keyWorking);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes account buttons whose Tag is no longer an accountMap key, then updates the
        /// select-all checkbox and, while the control is visible, enables or disables trade
        /// buttons. wrapPanel must hold only ToggleButtons with a non-null Tag. Otherwise Cast or
        /// Tag.ToString throws, and the catch ends the method at that point.
        /// </summary>
        private void FilterAccountMap()
        {
            try
            {
                List<string> list_logined_acc = new List<string>();
                foreach (ToggleButton toggleButton in wrapPanel.Children.Cast<ToggleButton>().ToList())
                {
                    if (!Common.accountMap.ContainsKey(toggleButton.Tag.ToString()))
                    {
                        Func.SystemLogger(LogStatus.Info, this, "[TradeAPI_OnCommandMsg] wrapPanel Remove " + toggleButton.Content + " tag=" + toggleButton.Tag);
                        wrapPanel.Children.Remove(toggleButton);
                    }
                }
                // The select-all checkbox is visible while either the account panel or the group
                // panel has at least one button.
                if (wrapPanel.Children.Count == 0 && wrapPanel_Group.Children.Count == 0)
                {
                    checkBox_all.Visibility = Visibility.Collapsed;
                }
                else
                {
                    checkBox_all.Visibility = Visibility.Visible;
                }
                foreach (string acc in Common.accountMap.Keys.ToList())
                {
                    if (Common.accountMap.TryGetValue(acc, out ADIAccount account))
                    {
                        // Status is compared as text, so an account counts as logged in only when
                        // its Status renders as "2". The list is local to this method, and here
                        // its effect is the log lines that follow.
                        if (account.Status.ToString() == "2")
                        {
                            list_logined_acc.Add(acc);
                            Func.SystemLogger(LogStatus.Info, this, "[DequeueOnAccountUpdate] list_logined_acc add " + acc);
                        }
                        else
                        {
                            Func.SystemLogger(LogStatus.Info, this, "[DequeueOnAccountUpdate] list_logined_acc NO add " + acc + " Status=" + account.Status);
                        }
                    }
                }
                // No message is sent while the control is not visible, so the trade buttons keep
                // whatever state was last broadcast. Having either group accounts or plain
                // accounts is enough to enable them.
                if (this.Visibility == Visibility.Visible)
                {
                    if (Common.accountGroupMap.Count > 0 || Common.accountMap.Count > 0)
                    {
                        Func.SendMessage(this, MessageType.A, null, "OrderManager_EnableTradeButtons");
                    }
                    else
                    {
                        Func.SendMessage(this, MessageType.A, null, "OrderManager_DisableTradeButtons");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Worker that reads itemCount entries of one data type for one account from the trade API.
        /// The caller must set dataType, AccMask, itemCount and self before calling Work or
        /// WorkCombPosition. Both methods read on the calling thread and push their results to the
        /// UI through self.Dispatcher or self.sync, so the data pull can run off the UI thread.
        /// </summary>
        class Worker_Report
        {
            public int dataType;
            /// <summary>
            /// Account key in "BrokerID-Account" form. It is passed to GetAccountData and, in Work,
            /// compared against BrokerID + "-" + Account of the existing lock rows.
            /// </summary>
            public string AccMask;
            /// <summary>
            /// Indices 0 to itemCount - 1 are read. With zero or less nothing is read, but Work
            /// still posts the removal of the account's existing lock rows, so the account's list
            /// ends up empty.
            /// </summary>
            public int itemCount;
            public ToggleButtons self;
            public Worker_Report() { }
            /// <summary>
            /// Builds one LockReportData per readable index, converting its date and times from UTC
            /// to local. On the UI thread it then replaces all lock rows of AccMask with the new
            /// list. Each item has its own try, so a bad item is logged and skipped without losing
            /// the others.
            /// </summary>
            public void Work()
            {
                try
                {
                    List<LockReportData> list_data = new List<LockReportData>();
                    List<string> list_strLockKind = new List<string>();
                    for (int i = 0; i < itemCount; i++)
                    {
                        try
                        {
                            // A fresh COM object is created from the class id for every index and
                            // filled by GetAccountData. If the class cannot be created, the
                            // exception is caught and logged for that item.
                            ADIExerciseStatus exercise = (ADIExerciseStatus)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("8823D1F7-95BF-47C2-B576-F3C9AB38F610")));
                            if (exercise == null)
                            {
                                Func.SystemLogger(LogStatus.Info, self, "new ADIExerciseStatus failed, exercise is null");
                                continue;
                            }
                            // Only a return value of 1 counts as success. Any other value is
                            // logged and the index is skipped.
                            int ret = ToggleButtons.TradeAPI.GetAccountData(dataType, i, AccMask, exercise);
                            if (ret != 1)
                            {
                                Func.SystemLogger(LogStatus.Info, self, "GetAccountData ret=" + ret + " dataType=" + dataType + " AccMask=" + AccMask + " i=" + i);
                                continue;
                            }
                            if (exercise == null)
                            {
                                Func.SystemLogger(LogStatus.Info, self, "GetAccountData ADIExerciseStatus failed, exercise is null AccMask=" + AccMask);
                                continue;
                            }
                            string LoginID = exercise.GetItemData("LoginID");
                            string UserName = exercise.GetItemData("UserName");
                            string BrokerID = exercise.GetItemData("BrokerID");
                            string BrokerName = exercise.GetItemData("BrokerName");
                            string Account = exercise.GetItemData("Account");
                            string AccountName = exercise.GetItemData("AccountName");
                            string Symbol = exercise.GetItemData("Symbol");
                            string Volume = exercise.GetItemData("Volume");
                            string OrderID = exercise.GetItemData("OrderID");
                            string ActionType = exercise.GetItemData("ActionType");
                            string ExchangeID = exercise.GetItemData("ExchangeID");
                            string ExchangeInstID = exercise.GetItemData("ExchangeInstID");
                            string insert_date = exercise.GetItemData("InsertDate");
                            string insert_time = exercise.GetItemData("InsertTime");
                            string update_time = exercise.GetItemData("UpdateTime");
                            string ExecResult = exercise.GetItemData("ExecResult");
                            string StatusMsg = exercise.GetItemData("StatusMsg");
                            string LockStatus = exercise.GetItemData("LockStatus");
                            Func.SystemLogger(LogStatus.Info, self, string.Format("LoginID={0} UserName={1} BrokerID={2} BrokerName={3} Account={4} AccountName={5} Symbol={6} " +
                                "Volume={7} OrderID={8} ActionType={9} ExchangeID={10} ExchangeInstID={11} insert_date={12} insert_time={13} update_time={14} " +
                                "ExecResult={15} StatusMsg={16} LockStatus={17}", LoginID, UserName, BrokerID, BrokerName, Account, AccountName, Symbol, Volume, OrderID, ActionType,
                                ExchangeID, ExchangeInstID, insert_date, insert_time, update_time, ExecResult, StatusMsg, LockStatus));
                            //我只是要轉換時間格式，而已


                            string insertDate = "";
                            // insertDate and insertTime end as the local-time display text. The
                            // raw insert_date and insert_time fields are left untouched.
                            string insertTime = "";
                            string updateTime = "";
                            // A colon-free value of up to six characters is read as the number
                            // HHmmss. For example, "93015" gives 9, 93015 / 100 % 100 = 30 and
                            // 93015 % 100 = 15, which becomes "09:30:15". If it is not a number,
                            // insertTime stays "".
                            if (insert_time != "" && insert_time.Length <= 6 && insert_time.IndexOf(':') < 0)
                            {
                                int timeNum = 0;
                                if (int.TryParse(insert_time, out timeNum))
                                {
                                    insertTime = string.Format("{0:00}:{1:00}:{2:00}", (timeNum / 10000) % 100, (timeNum / 100) % 100, timeNum % 100);
                                }
                            }
                            else
                            {
                                insertTime = insert_time;
                            }
                            // Eight or more characters are read as yyyyMMdd, and only the first
                            // eight are used, joined as yyyy/MM/dd. An empty date becomes "-", and
                            // any other text is kept as it is.
                            if (insert_date.Length >= 8)
                            {
                                insertDate = insert_date.Substring(0, 4) + "/" + insert_date.Substring(4, 2) + "/" + insert_date.Substring(6, 2);
                            }
                            else if (insert_date == "")
                            {
                                insertDate = "-";
                            }
                            else
                            {
                                insertDate = insert_date;
                            }
                            // Only a 10-character date, the yyyy/MM/dd form produced above, is
                            // joined with the time, parsed as UTC and moved to local time. This
                            // can change the date: 23:30:00 UTC becomes 07:30:00 of the next day
                            // at UTC+8. A parse failure clears only the time and keeps the date.
                            if (insertDate != "" && insertDate != "-")
                            {
                                try
                                {
                                    if (insertDate.Length == 10)
                                    {
                                        //insert_date+insert_time Utc format
                                        DateTime dt = DateTime.SpecifyKind(DateTime.Parse(insertDate + " " + insertTime), DateTimeKind.Utc);
                                        //convert to local time
                                        DateTime localTime = dt.ToLocalTime();
                                        insertDate = localTime.ToString("yyyy/MM/dd");
                                        insertTime = localTime.ToString("HH:mm:ss");
                                    }
                                }
                                catch (Exception)
                                {
                                    insertTime = "";
                                }
                            }
                            else
                            {
                                // This branch is reached only when the date is "-", because an
                                // empty input date was already turned into "-". The time alone is
                                // parsed, so today's date is assumed for the UTC-to-local shift.
                                // An empty or unparsable time ends as "".
                                try
                                {
                                    insertDate = "-";
                                    insertTime = DateTime.SpecifyKind(DateTime.Parse(insertTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                }
                                catch (Exception)
                                {
                                    insertTime = "";
                                }
                            }
                            // The update time gets the same HHmmss-to-"HH:mm:ss" conversion,
                            // written back into update_time itself before it is parsed.
                            if (update_time != "" && update_time.Length <= 6 && update_time.IndexOf(':') < 0)
                            {
                                int timeNum = 0;
                                if (int.TryParse(update_time, out timeNum))
                                {
                                    update_time = string.Format("{0:00}:{1:00}:{2:00}", (timeNum / 10000) % 100, (timeNum / 100) % 100, timeNum % 100);
                                }
                            }
                            updateTime = "";
                            if (update_time != "")
                            {
                                try
                                {
                                    // Parsed as a UTC time of day and shown in local time. The
                                    // date part is not shown.
                                    updateTime = DateTime.SpecifyKind(DateTime.Parse(update_time), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                }
                                catch (Exception)
                                {
                                    updateTime = "";
                                }
                            }
                            // Built from the converted local date and times, while the other
                            // fields are passed through as raw text from the COM item.
                            LockReportData lockReportData = new LockReportData(LoginID, UserName, BrokerID, BrokerName, Account, AccountName, Symbol, Volume, OrderID, ActionType,
                                ExchangeID, ExchangeInstID, insertDate, insertTime, updateTime, ExecResult, StatusMsg, LockStatus);

                            list_data.Add(lockReportData);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, self, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    // Runs on the UI thread at ContextIdle priority, after the whole read loop has
                    // finished. The removal has its own try, so if it fails the new rows are still
                    // added.
                    self.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        try
                        {
                            try
                            {
                                foreach (LockReportData data in Common.lockReportDatas.Cast<LockReportData>().ToList())
                                {
                                    // Rows are removed by matching BrokerID + "-" + Account to
                                    // AccMask. Together with the additions below, this makes the
                                    // call a full replacement of that account's lock rows.
                                    if (data.BrokerID + "-" + data.Account == AccMask)
                                    {
                                        Common.lockReportDatas.Remove(data);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Error, self, ex.Message + Environment.NewLine + ex.StackTrace);
                            }

                            foreach (LockReportData lockReportData in list_data)
                            {
                                self.SendMessageToLockReport(lockReportData);
                            }
                            // The scroll message carries the last row added. It is not sent when
                            // the read produced no rows.
                            if (list_data != null && list_data.Count > 0)
                            {
                                Func.SendMessage(self, MessageType.A, list_data.Last(), "OrderManager_LockReportScrollIntoView");
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, self, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, self, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }

            /// <summary>
            /// Reads combination-order items for AccMask the same way Work does. An empty
            /// OptCombCode falls back to GroupCode. Items with an empty Symbol are skipped after
            /// being logged, and the finished list is passed on without removing existing rows
            /// here.
            /// </summary>
            public void WorkCombPosition()
            {
                try
                {
                    List<CombReportData> list_data = new List<CombReportData>();
                    List<string> list_strLockKind = new List<string>();
                    for (int i = 0; i < itemCount; i++)
                    {
                        try
                        {
                            adiCombinationOrderItem combOrder = (adiCombinationOrderItem)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("461286A0-EC62-47C9-B93D-9CBED37194ED")));
                            if (combOrder == null)
                            {
                                Func.SystemLogger(LogStatus.Info, self, "new adiCombinationOrderItem failed, combOrder is null");
                                continue;
                            }
                            int ret = ToggleButtons.TradeAPI.GetAccountData(dataType, i, AccMask, combOrder);
                            if (ret != 1)
                            {
                                Func.SystemLogger(LogStatus.Info, self, $"GetAccountData ret={ret} dataType={dataType} AccMask={AccMask} i={i}");
                                continue;
                            }
                            if (combOrder == null)
                            {
                                Func.SystemLogger(LogStatus.Info, self, "GetAccountData adiCombinationOrderItem failed, combOrder is null AccMask=" + AccMask);
                                continue;
                            }
                            string BrokerID = combOrder.GetItemData("BrokerID");
                            string Account = combOrder.GetItemData("Account");
                            string CombSide = combOrder.GetItemData("CombSide");
                            string StatusMsg = combOrder.GetItemData("StatusMsg");
                            string ExecType = combOrder.GetItemData("ExecType");
                            string InsertTime = combOrder.GetItemData("InsertTime");
                            string FilledTime = combOrder.GetItemData("FilledTime");
                            string OptCombCode = combOrder.GetItemData("OptCombCode");
                            if (OptCombCode == "")
                            {
                                OptCombCode = combOrder.GetItemData("GroupCode");
                            }
                            string OrderID = combOrder.GetItemData("OrderID");
                            string FilledID = combOrder.GetItemData("FilledID");
                            string Quantity = combOrder.GetItemData("Quantity");
                            string FilledQuantity = combOrder.GetItemData("FilledQuantity");
                            string Symbol = combOrder.GetItemData("Symbol");
                            string SpreadType = combOrder.GetItemData("SpreadType");
                            string SpreadTypeString = combOrder.GetItemData("SpreadTypeString");
                            string OptCombID = combOrder.GetItemData("OptCombID");

                            Func.SystemLogger(LogStatus.Info, self, string.Format("[DequeueOnAccountUpdate] 32 BrokerID={0} Account={1} CombSide={2} StatusMsg={3} ExecType={4} InsertTime={5} FilledTime={6} OptCombCode={7} " +
                                "OrderID={8} FilledID={9} Quantity={10} FilledQuantity={11} Symbol={12} SpreadType={13} OptCombID={14}", BrokerID, Account, CombSide, StatusMsg, ExecType, InsertTime, FilledTime, OptCombCode, OrderID, FilledID,
                                Quantity, FilledQuantity, Symbol, SpreadType, OptCombID));
                            string insertTime = "";
                            // Unlike in Work, there is no length limit here, so any colon-free
                            // number is read as HHmmss with the higher digits dropped. For
                            // example, "1093015" gives 1093015 / 10000 % 100 = 9, then 30 and 15,
                            // which becomes "09:30:15".
                            if (InsertTime != "" && InsertTime.IndexOf(':') < 0)
                            {
                                int timeNum = 0;
                                if (int.TryParse(InsertTime, out timeNum))
                                {
                                    InsertTime = string.Format("{0:00}:{1:00}:{2:00}", (timeNum / 10000) % 100, (timeNum / 100) % 100, timeNum % 100);
                                }
                            }
                            insertTime = "";
                            if (InsertTime != "")
                            {
                                try
                                {
                                    // Parsed as a UTC time of day on today's date and formatted as
                                    // local "HH:mm:ss". Text that cannot be parsed leaves
                                    // insertTime as "".
                                    insertTime = DateTime.SpecifyKind(DateTime.Parse(InsertTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                }
                                catch (Exception)
                                {
                                    insertTime = "";
                                }
                            }


                            string filledTime = "";
                            // Filled time follows the same numeric conversion and UTC-to-local
                            // step as the insert time above, with "" as the result on any parse
                            // failure.
                            if (FilledTime != "" && FilledTime.IndexOf(':') < 0)
                            {
                                int timeNum = 0;
                                if (int.TryParse(FilledTime, out timeNum))
                                {
                                    FilledTime = string.Format("{0:00}:{1:00}:{2:00}", (timeNum / 10000) % 100, (timeNum / 100) % 100, timeNum % 100);
                                }
                            }

                            filledTime = "";
                            if (FilledTime != "")
                            {
                                try
                                {
                                    filledTime = DateTime.SpecifyKind(DateTime.Parse(FilledTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                }
                                catch (Exception)
                                {
                                    filledTime = "";
                                }
                            }
                            // The Symbol check comes after all parsing and logging, so skipped
                            // items still appear in the log.
                            if (Symbol == "")
                                continue;
                            CombReportData combReportData = new CombReportData(BrokerID, Account, CombSide, StatusMsg, ExecType, insertTime, filledTime, OptCombCode, OrderID, FilledID,
                                Quantity, FilledQuantity, Symbol, SpreadType, SpreadTypeString, OptCombID);
                            list_data.Add(combReportData);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, self, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }

                    // The parsed list is handed to setCombToReportView on the synchronization
                    // context.
                    self.sync.Post(self.setCombToReportView, list_data);
                }
                catch (Exception ex)
                {
                    // A failure here comes from outside the per-item loop, for example from
                    // posting to self.sync. It is logged, and no list is delivered for this call.
                    Func.SystemLogger(LogStatus.Error, self, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }
    }
}
