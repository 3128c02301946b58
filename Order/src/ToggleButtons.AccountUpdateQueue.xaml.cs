/*
 * Drains a concurrent queue of account events and applies each one to shared state by its data
 * type. Account and group lists rebuild accountMap and accountGroupMap and prune account-scoped
 * caches to the accounts that remain. Balance and summary records merge into persistent MarginData
 * rows, and exercise requests and closed positions are merged or replaced per account. Position
 * events rebuild combination rows, and a report reset reloads every report. Most state lives in
 * static Common collections keyed by "BrokerID-Account". Work on view-bound collections goes
 * through the Dispatcher, buttons and summary rows are built on new threads, and results go out as
 * Func.SendMessage messages.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;
using TCoreAPI;

namespace Order
{
    public partial class ToggleButtons
    {
        /// <summary>
        /// Drains the account-update queue until it is empty and handles each event by its data
        /// type. TryDequeue returning false is the only exit. An exception inside one event is
        /// logged by the outer catch, and the loop then moves on to the next event, so one bad
        /// event does not stop the ones queued behind it.
        /// </summary>
        public void DequeueOnAccountUpdate()
        {
            // The loop never waits for work. When TryDequeue finds the queue empty the method
            // returns, so an event enqueued after that point stays queued until the next call.
            // Every branch runs on this one thread, apart from the work it hands to the Dispatcher
            // or to the threads it starts. A slow branch, such as the full account rebuild,
            // therefore delays every event queued behind it.
            while (true)
            {
                // The event is a struct that carries dataType, AccMask and itemCount. Its fields
                // are copied into locals at the top of the try, and the branches and closures
                // below read those locals, not the struct. The name i is used only for the event.
                // The counters inside the branches are named i2, j or index, so they never shadow
                // it.
                OnAccountUpdateStruct i;
                // The queue is concurrent, so producers can keep adding while this loop runs.
                // Anything enqueued before the final TryDequeue is still processed in this pass.
                if (!onAccountUpdateQueue.TryDequeue(out i))
                {
                    break;
                }
                // One try surrounds the whole switch. If a branch does not catch an exception
                // itself, that branch stops at once. Every step after the failing line is then
                // skipped for this event, including closing messages and loading-list updates. The
                // catch at the bottom logs the message and stack trace, and the loop goes on to
                // the next event.
                try
                {
                    // These locals are declared inside the loop body, so each pass gets fresh
                    // variables. This matters for the delegates and threads started below. A
                    // closure over AccMask or itemCount keeps the value of its own event even
                    // after the queue loop has moved on to later events.
                    int dataType = i.dataType;
                    // In the per-account branches, AccMask is compared with keys of the form
                    // BrokerID-Account, for example "B1-100". The ACCOUNT and GROUP_ACCOUNT
                    // branches only log it, because their items are fetched with an empty mask.
                    // The balance, exercise, closed-position and position branches ignore an event
                    // with an empty AccMask, and so does SUMMARY through continue. BALANCE_QUERY
                    // never checks it.
                    string AccMask = i.AccMask;
                    // For most types itemCount is a row count, but its meaning changes by branch.
                    // Negative values carry a status instead of rows. The balance, closed-position
                    // and position branches test for -200, and the closed-position branch also
                    // tests for -300. For BALANCE_QUERY the decimal digits are separate flags.
                    // REPORT_RESET does not read itemCount, because the report API supplies its
                    // own count.
                    int itemCount = i.itemCount;

                    // A data type with no matching case drops out of the switch without a log
                    // line, and the loop reads the next event. Where a case uses continue instead
                    // of break, control jumps straight to the next loop pass and skips the rest of
                    // that case.
                    switch (dataType)
                    {
                        // A full account list arrives here. accountMap is rebuilt from scratch,
                        // and then every cache keyed by "BrokerID-Account" is pruned to the
                        // accounts that survived.
                        case Define.ACCOUNT_DATA_TYPE_ACCOUNT:
                            {
                                // After the rebuild and the prunes, this branch continues in a
                                // fixed order. The view-bound collections are pruned on the UI
                                // thread, the group panel is reset and waited on, a new thread
                                // adds the buttons, and the status and summary messages go out
                                // last. The delayed steps read accountMap when they run, so they
                                // see any later change to it.
                                Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "[DequeueOnAccountUpdate] .............ACCOUNT_DATA_TYPE_ACCOUNT " + itemCount + " " + AccMask);

                                // accountMap is cleared before it is refilled. Every prune step
                                // below treats "not in accountMap" as "remove", so an account left
                                // out of this batch loses all its cached data.
                                Common.accountMap.Clear();
                                // From this point until the loop below refills it, accountMap is
                                // empty. A worker thread that is still adding buttons from an
                                // earlier batch reads accountMap by key inside its own per-key
                                // try. An old key that is missing in this window is therefore
                                // logged there and does not stop that thread.
                                Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "[DequeueOnAccountUpdate] accountMap clear");

                                // The per-account log snapshots are reset so the next position and
                                // margin dumps are written again even when their text has not
                                // changed.
                                dict_q_position_log_string.Clear();
                                dict_rt_position_log_string.Clear();
                                dict_rt_margin_log_string.Clear();

                                // The index runs from 0 to itemCount - 1, and each item is fetched
                                // with an empty mask because this list is not scoped to one
                                // account. If itemCount is 0 or a negative status, nothing is read
                                // and accountMap stays empty. Every prune below then removes all
                                // account data and the four loading lists pruned below become
                                // empty. While the control is visible and no group exists, the
                                // trade buttons are also turned off.
                                for (int i2 = 0; i2 < itemCount; i2++)
                                {
                                    // A fresh wrapper object is used for each index. If none can
                                    // be obtained, that index is skipped and the other accounts
                                    // are still read.
                                    TCTradeWrapperAPILib.ADIAccount account = Common.GetAccountItem();
                                    if (account == null)
                                    {
                                        // Skipping this index keeps the account out of accountMap
                                        // for the whole batch. Its cached data is then pruned
                                        // below exactly as if the list had not included it.
                                        Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "[DequeueOnAccountUpdate] new ADIAccount failed, account is null");
                                        continue;
                                    }
                                    // GetAccountData fills the object in place. Only a positive
                                    // return counts as success, and a non-positive result skips
                                    // the index without logging.
                                    int iRst = TradeAPI.GetAccountData(dataType, i2, "", account);
                                    if (iRst > 0)
                                    {
                                        if (account == null)
                                        {
                                            Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "[DequeueOnAccountUpdate] GetAccountData ADIAccount failed, account is null AccMask=" + AccMask);
                                            continue;
                                        }

                                        // The broker name map is updated even for accounts that
                                        // are about to be rejected as incomplete, because this
                                        // assignment comes before the emptiness check.
                                        Common.dict_broker_id_name[account.BrokerID] = account.BrokerName;
                                        // BrokerType is read from a named item only for the log
                                        // line below, and nothing else uses it. That log line is
                                        // written before the emptiness check, so even a record
                                        // that is about to be dropped leaves its Account, BrokerID
                                        // and AccountType values in the log.
                                        string BrokerType = account.GetStringItem("BrokerType");
                                        Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "[DequeueOnAccountUpdate] Account=" + account.Account + " AccountName=" + account.AccountName + " AccountType=" + account.AccountType + " BrokerType=" + BrokerType + " Status=" + account.Status + " BrokerID=" + account.BrokerID + " BrokerName=" + account.BrokerName);
                                        // Account, BrokerID and AccountType must all be non-empty.
                                        // The composite key and the type label below are built
                                        // from them, so an incomplete record is dropped here.
                                        if (string.IsNullOrEmpty(account.Account) || string.IsNullOrEmpty(account.BrokerID) || string.IsNullOrEmpty(account.AccountType))
                                        {
                                            Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "[DequeueOnAccountUpdate] account is empty!!!");
                                            continue;
                                        }

                                        // The account type is turned into a slash-separated label
                                        // with one letter per type. For example, "SF" becomes
                                        // "S/F/" after the regex, "S/F" after dropping the last
                                        // character, and then "Stock/Future" after the resource
                                        // lookups.
                                        string n = Regex.Replace(account.AccountType, ".{1}", "$0/").Trim();
                                        // This removes the trailing slash added by the regex.
                                        // AccountType is known to be non-empty here, so the length
                                        // is at least 2.
                                        n = n.Substring(0, n.Length - 1);
                                        // The replacements run in the order S, F, O on single
                                        // letters. A translated resource string that contains one
                                        // of the later letters would be rewritten by the following
                                        // replace.
                                        n = n.Replace("S", Func.GetResource("AccountType.S", "Stock").ToString());
                                        n = n.Replace("F", Func.GetResource("AccountType.F", "Future").ToString());
                                        // Letters other than S, F and O are left in the label as
                                        // they are. For example, an AccountType of "SX" becomes
                                        // "S/X" after the slash steps and then "Stock/X". Replace
                                        // is case-sensitive, so a lower-case "s" is not
                                        // translated.
                                        n = n.Replace("O", Func.GetResource("AccountType.O", "Option").ToString());

                                        // n2 becomes the caption stored in dict_brokerAcc_showName
                                        // for this key. All three branches below append the type
                                        // label n in parentheses. The two non-guest branches also
                                        // add AccountName. The caption therefore always ends with
                                        // the account types, even when AccountName is empty.
                                        string n2 = "";
                                        // The guest sim account shows only the part of AccountName
                                        // after the last '#'. If there is no '#', the whole name
                                        // is shown.
                                        if (account.Account.ToUpper() == "GUESTSIM")
                                        {
                                            // Split keeps empty parts, so a name that ends in '#'
                                            // gives an empty last part and the caption starts with
                                            // " (". For example, AccountName "demo#Sim One" with
                                            // type "F" gives "Sim One (Future)". Because of
                                            // ToUpper, "guestsim" and "GuestSim" also take this
                                            // branch.
                                            n2 = account.AccountName.Split('#').Last() + " (" + n + ")";
                                        }
                                        else if (account.Account.StartsWith("1999_") || account.Account.StartsWith("1998_"))
                                        {
                                            // Accounts with these two prefixes keep their full
                                            // account string in the label.
                                            n2 = account.Account + " (" + account.AccountName + ") (" + n + ")";
                                        }
                                        else
                                        {
                                            // For all other accounts the prefix up to the first
                                            // '-' is dropped. For example, "123-456789" shows as
                                            // "456789". If there is no '-', IndexOf returns -1 and
                                            // the whole string is kept.
                                            n2 = account.Account.Substring(account.Account.IndexOf("-") + 1) + " (" + account.AccountName + ") (" + n + ")";
                                        }
                                        // "BrokerID-Account" is the composite key used by every
                                        // account-scoped cache in this method. All the prune loops
                                        // below rebuild the same format.
                                        string key = account.BrokerID + "-" + account.Account;
                                        // The display name and the raw account number are recorded
                                        // for every account that passes validation, whatever its
                                        // status. Only Status == 2 accounts get into accountMap.
                                        dict_brokerAcc_showName[key] = n2;
                                        dict_brokerAcc_account[key] = account.Account;

                                        // Only accounts with Status 2 enter accountMap. Every
                                        // other status is kept out of the selector, and the prune
                                        // steps below treat it like a removed account.
                                        if (account.Status == 2)
                                        {
                                            // The stored object is the same wrapper that
                                            // GetAccountData filled, not a copy, so the button
                                            // thread below sees exactly the record read here. A
                                            // later batch replaces it under the same key with
                                            // whatever object that batch fetched, because
                                            // accountMap is cleared first.
                                            Common.accountMap[key] = account;
                                            // Each active key is logged here, so the account log
                                            // shows exactly which keys the prunes below will keep.
                                            Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "[DequeueOnAccountUpdate] accountMap add " + key);
                                            // dict_accountName is written here only for active
                                            // accounts. The group branch writes group names into
                                            // the same map with the same key format. Nothing in
                                            // this method clears it, so the names of accounts that
                                            // have gone inactive stay in it.
                                            Common.dict_accountName[key] = account.AccountName;

                                            // A key seen for the first time, or a status that
                                            // changed since last time, raises AccountStatusChange.
                                            // That flag later triggers a single
                                            // OrderManager_RefreshData.
                                            if (!Common.m_dict_Status.ContainsKey(key))
                                            {
                                                // A key that m_dict_Status has never seen counts as
                                                // a change. This branch never clears m_dict_Status,
                                                // so a key is new only once. The first batch in
                                                // which an account is active sends
                                                // OrderManager_RefreshData, and later batches send
                                                // it only when the stored status differs.
                                                Common.m_dict_Status[key] = account.Status;
                                                AccountStatusChange = true;
                                            }
                                            else if (Common.m_dict_Status[key] != account.Status)
                                            {
                                                // For example, suppose the previous batch stored
                                                // status 1 for "B1-100" and this batch reports 2.
                                                // The flag is set and the key enters accountMap. If
                                                // the previous batch had also stored 2, nothing is
                                                // flagged. A change away from 2 is never flagged
                                                // here, because this test runs only inside the
                                                // Status 2 branch.
                                                AccountStatusChange = true;
                                            }
                                        }
                                        else
                                        {
                                            // An account with any other status gets no accountMap
                                            // entry. It gets no button, none of its cached data
                                            // survives the prunes below, and its name is not
                                            // written to dict_accountName. Its caption and raw
                                            // account number are still stored in the two
                                            // dictionaries above.
                                            Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "[DequeueOnAccountUpdate] accountMap NO add " + key + " Status=" + account.Status);
                                        }

                                        // The last status is recorded for every account, including
                                        // ones kept out of accountMap. The next batch can then
                                        // detect a change to or from Status 2.
                                        Common.m_dict_Status[key] = account.Status;
                                    }
                                }

                                // Selected tags that no longer match an active account are
                                // removed. The copy made by ToList allows removing from the list
                                // while iterating over it.
                                foreach (string key in list_select_tag.ToList())
                                {
                                    // A tag is kept only when it equals the full key of an active
                                    // account, for example "B1-100". Group keys are never in
                                    // accountMap, so a selected tag that is a group key is also
                                    // removed by this step.
                                    if (!Common.accountMap.Keys.ToList().Contains(key))
                                    {
                                        // The loop walks a ToList copy, which is why it can remove
                                        // from list_select_tag while it runs. This method does not
                                        // restore a removed tag when the account becomes active
                                        // again in a later batch.
                                        list_select_tag.Remove(key);
                                    }
                                }

                                // removed_report is only the out target that TryRemove requires,
                                // and its value is never read. Both report passes use it.
                                ReportData removed_report;
                                // Each of the two report passes has its own try. An exception
                                // while walking m_dict_Status or dict_reportData is logged, and
                                // the later steps, including the position and margin prunes, still
                                // run.
                                try
                                {
                                    // Report data is dropped for every known key that is not
                                    // active. The dictionary is concurrent, so TryRemove during
                                    // the walk does not throw.
                                    foreach (var kv in Common.m_dict_Status)
                                    {
                                        if (!Common.accountMap.ContainsKey(kv.Key))
                                        {
                                            // TryRemove returns false for a key that is not in
                                            // dict_reportData. Walking every known status key,
                                            // active or not, therefore changes nothing for keys
                                            // that never had a report stored under them.
                                            Common.dict_reportData.TryRemove(kv.Key, out removed_report);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }

                                // The shown-accounts list of the current group keeps only active
                                // accounts. This line indexes groupID directly, so the entry must
                                // already exist. The BALANCE branch checks ContainsKey first.
                                foreach (string key in Common.dict_groupID_showAcc[groupID].ToList())
                                {
                                    // The list for groupID is indexed directly. If groupID has no
                                    // entry, the indexer throws outside any inner try and the
                                    // outer catch logs it. Everything after this point for the
                                    // event is then skipped: the UI prune, the panel reset, the
                                    // button thread and the closing messages.
                                    if (!Common.accountMap.ContainsKey(key))
                                    {
                                        // Only keys missing from accountMap are dropped, and only
                                        // the list for the current groupID is pruned here. The
                                        // lists of other group IDs in dict_groupID_showAcc are
                                        // left as they are.
                                        Common.dict_groupID_showAcc[groupID].Remove(key);
                                    }
                                }

                                try
                                {
                                    // The second pass removes reports by ReportID when their
                                    // owning BrokerID-Account is inactive.
                                    foreach (var rpt in Common.dict_reportData.Values.ToList())
                                    {
                                        // The key is rebuilt from each report's own BrokerID and
                                        // Account, so the test does not depend on how the report
                                        // is keyed in the dictionary. The values are copied with
                                        // ToList first, so TryRemove inside the loop does not
                                        // disturb the walk. For example, a report with BrokerID
                                        // "B1" and Account "100" is removed unless "B1-100" is
                                        // active.
                                        string key = rpt.BrokerID + "-" + rpt.Account;
                                        if (!Common.accountMap.ContainsKey(key))
                                        {
                                            Common.dict_reportData.TryRemove(rpt.ReportID, out removed_report);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }

                                // list_all_report is a plain list, pruned outside any inner try.
                                // An exception here reaches the outer catch, which skips the
                                // position, margin and UI prunes that follow. ToList copies the
                                // list first, so Remove can run inside the loop.
                                foreach (var rpt in Common.list_all_report.ToList())
                                {
                                    string key = rpt.BrokerID + "-" + rpt.Account;
                                    if (!Common.accountMap.ContainsKey(key))
                                    {
                                        Common.list_all_report.Remove(rpt);
                                    }
                                }

                                // This collects quote symbols that only removed positions were
                                // using, so their subscriptions can be dropped.
                                List<string> remove_symbols = new List<string>();

                                foreach (var posData in Common.list_all_position.ToList())
                                {
                                    // Position rows use the same composite key. For example, a row
                                    // with BrokerID "B1" and Account "100" survives only while
                                    // "B1-100" is in accountMap. The same account number under
                                    // another broker, "B2-100", is a different key and is pruned
                                    // separately.
                                    string key = posData.BrokerID + "-" + posData.Account;
                                    if (!Common.accountMap.ContainsKey(key))
                                    {
                                        // The row leaves list_all_position before its symbols are
                                        // examined. When the keep pass below decides which symbols
                                        // are still needed, it therefore sees only rows of active
                                        // accounts.
                                        Common.list_all_position.Remove(posData);
                                        // Both the contract symbol and its related Future symbol
                                        // are candidates, but only if they are currently
                                        // subscribed.
                                        if (UserControl4.m_subSymbolList.Contains(posData.Symbol))
                                        {
                                            // A symbol enters remove_symbols only if it is
                                            // currently subscribed, and only once even when
                                            // several removed rows share it. The unsubscribe loop
                                            // below therefore cancels each symbol a single time.
                                            if (!remove_symbols.Contains(posData.Symbol)) remove_symbols.Add(posData.Symbol);
                                        }

                                        // The Future symbol is checked separately, so one removed
                                        // row can add up to two symbols. A Future value that is
                                        // not subscribed, including an empty one, is not added.
                                        if (UserControl4.m_subSymbolList.Contains(posData.Future))
                                        {
                                            if (!remove_symbols.Contains(posData.Future)) remove_symbols.Add(posData.Future);
                                        }
                                    }
                                }

                                // Any symbol still used by a remaining position is taken off the
                                // list. This keeps a subscription alive while another account
                                // holds the same symbol.
                                foreach (var posData in Common.list_all_position.ToList())
                                {
                                    // For example, accounts A and B both hold symbol X. A is
                                    // removed, so the pass above adds X to remove_symbols. B's row
                                    // is still in list_all_position, so this pass takes X off
                                    // again and the quote stays subscribed. Only symbols that no
                                    // remaining row uses reach the unsubscribe loop.
                                    if (remove_symbols.Contains(posData.Symbol)) remove_symbols.Remove(posData.Symbol);
                                    if (remove_symbols.Contains(posData.Future)) remove_symbols.Remove(posData.Future);
                                }

                                foreach (var symbol in remove_symbols)
                                {
                                    // Unsubscribing happens only after the two passes above.
                                    // Changing the order would cancel quotes that a remaining
                                    // position still needs.
                                    TCoreAPI.Quote.UnSubSymbol(UserControl4.QuoteAPI, 1, symbol);
                                    // The symbol is taken out of m_subSymbolList right after the
                                    // unsubscribe call. A later batch then does not see it as
                                    // subscribed and does not try to cancel it again.
                                    UserControl4.m_subSymbolList.Remove(symbol);
                                    Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "[DequeueOnAccountUpdate] 取消訂閱(持倉) " + symbol);
                                }

                                // list_all_position2 holds the rows that the position branch of
                                // this method matches by symbol, OptCombID, spread type and side.
                                // Here its rows are pruned only by account key, and no quote
                                // symbols are released for them.
                                foreach (PositionData posData in Common.list_all_position2.ToList())
                                {
                                    string key = posData.BrokerID + "-" + posData.Account;
                                    if (!Common.accountMap.ContainsKey(key))
                                    {
                                        Common.list_all_position2.Remove(posData);
                                    }
                                }

                                // list_all_margin is pruned here on the queue thread. The bound
                                // collection marginDatas and the dictionary dict_marginData are
                                // pruned later, inside the UI delegate below.
                                foreach (var marginData in Common.list_all_margin.ToList())
                                {
                                    string key = marginData.BrokerID + "-" + marginData.Account;
                                    if (!Common.accountMap.ContainsKey(key))
                                    {
                                        Common.list_all_margin.Remove(marginData);
                                    }
                                }

                                try
                                {
                                    // Each loading list drops inactive accounts. When a list
                                    // becomes empty, the matching ReloadOK message is sent, so a
                                    // loading indicator does not wait on an account that will
                                    // never answer.
                                    foreach (var v in list_showLoading_margin.ToList())
                                    {
                                        if (!Common.accountMap.ContainsKey(v))
                                        {
                                            list_showLoading_margin.Remove(v);
                                        }
                                    }
                                    // The count is tested even when nothing was removed. As long
                                    // as no account is waiting on margin data, MarginReloadOK is
                                    // sent on every account batch. The position, combination and
                                    // report lists below behave the same way.
                                    if (list_showLoading_margin.Count == 0)
                                    {
                                        Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_MarginReloadOK");
                                    }

                                    foreach (var v in list_showLoading_position.ToList())
                                    {
                                        if (!Common.accountMap.ContainsKey(v))
                                        {
                                            list_showLoading_position.Remove(v);
                                        }
                                    }
                                    if (list_showLoading_position.Count == 0)
                                    {
                                        Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_PositionReloadOK");
                                    }

                                    // Combination-position loading has its own list, separate from
                                    // list_showLoading_position. It is ended either here or by the
                                    // position branch of this method.
                                    foreach (var v in list_showLoading_combPosition.ToList())
                                    {
                                        if (!Common.accountMap.ContainsKey(v))
                                        {
                                            list_showLoading_combPosition.Remove(v);
                                        }
                                    }
                                    if (list_showLoading_combPosition.Count == 0)
                                    {
                                        Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_CombPositionReloadOK");
                                    }

                                    foreach (var v in list_showLoading_report.ToList())
                                    {
                                        if (!Common.accountMap.ContainsKey(v))
                                        {
                                            list_showLoading_report.Remove(v);
                                        }
                                    }
                                    if (list_showLoading_report.Count == 0)
                                    {
                                        // The numbered debug tag tells which path sent
                                        // ReportLoadOK. The same message is also sent from the
                                        // BALANCE_QUERY and REPORT_RESET branches.
                                        Logger.Debug(this,"1 send OrderManager_ReportLoadOK");
                                        Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_ReportLoadOK");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }

                                // These collections are pruned on the UI thread because they are
                                // presumably bound to views. Touching them from the queue thread
                                // could collide with the binding.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    // This delegate runs on the UI thread some time after the
                                    // queue thread has moved on. Each test inside reads
                                    // Common.accountMap as it is when the delegate runs, so if a
                                    // newer account batch has already rebuilt the map, the prune
                                    // follows the newer set of accounts.
                                    try
                                    {
                                        // positionDatas is walked through a ToList copy. Only the
                                        // removal itself takes a lock on the collection, and the
                                        // IsTopMost test is made inside that lock.
                                        foreach (var posData in Common.positionDatas.ToList())
                                        {
                                            string key = posData.BrokerID + "-" + posData.Account;
                                            if (!Common.accountMap.ContainsKey(key))
                                            {
                                                // Entries marked IsTopMost are kept even when their
                                                // account is gone.
                                                lock (Common.positionDatas)
                                                {
                                                    if (!posData.IsTopMost)
                                                    {
                                                        Common.positionDatas.Remove(posData);
                                                    }
                                                }
                                            }
                                        }
                                        // positionDatas2 follows the same IsTopMost rule but takes
                                        // no lock. Rows marked IsTopMost stay here too, even when
                                        // their account is gone.
                                        foreach (var posData in Common.positionDatas2.ToList())
                                        {
                                            string key = posData.BrokerID + "-" + posData.Account;
                                            if (!Common.accountMap.ContainsKey(key))
                                            {
                                                if (!posData.IsTopMost)
                                                {
                                                    Common.positionDatas2.Remove(posData);
                                                }
                                            }
                                        }
                                        // exerciseDatas rows carry their own BrokerID and Account,
                                        // so the usual key is rebuilt from them. The dictionary
                                        // behind this list is pruned next, using the prefix of its
                                        // keys instead.
                                        foreach (var exerciseData in Common.exerciseDatas.ToList())
                                        {
                                            string key = exerciseData.BrokerID + "-" + exerciseData.Account;
                                            if (!Common.accountMap.ContainsKey(key))
                                            {
                                                Common.exerciseDatas.Remove(exerciseData);
                                            }
                                        }                                        
                                        // dict_exerciseData keys have the form "AccMask,RequestID"
                                        // or "AccMask,SelfCloseRef". The part before the first
                                        // comma is the BrokerID-Account key.
                                        foreach (var exerciseData in Common.dict_exerciseData.Keys.ToList())
                                        {
                                            // The key is split on ',' and the first part is used.
                                            // For "B1-100,R7" the first part is "B1-100", which is
                                            // then looked up in accountMap. A key without a comma
                                            // gives the whole key as arr[0], so it is kept only if
                                            // the whole key is an active account.
                                            var arr = exerciseData.Split(',');
                                            string key = arr[0];
                                            if (!Common.accountMap.ContainsKey(key))
                                            {
                                                ExerciseData removed;
                                                Common.dict_exerciseData.TryRemove(exerciseData, out removed);
                                            }
                                        }
                                        // Cast<MarginData>() throws if marginDatas holds an item
                                        // of another type. The delegate's catch then logs it and
                                        // the rest of this UI prune is skipped for the batch. Rows
                                        // are not removed inside this loop; one removal delegate
                                        // is queued per row.
                                        foreach (MarginData rec in Common.marginDatas.Cast<MarginData>().ToList())
                                        {
                                            string key = rec.BrokerID + "-" + rec.Account;
                                            if (!Common.accountMap.ContainsKey(key))
                                            {
                                                // Margin rows are removed at ContextIdle priority,
                                                // after the current Normal-priority work, through
                                                // RemoveMarginData rather than a direct Remove.
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                                                {
                                                    // rec is a new variable on each foreach pass, so
                                                    // each queued delegate removes its own row and not
                                                    // the last one read. The label
                                                    // "DequeueOnAccountUpdate 1" is passed along with
                                                    // the row.
                                                    Common.RemoveMarginData(rec, "DequeueOnAccountUpdate 1");
                                                }));
                                            }
                                        }
                                        // When there are no active accounts, every margin entry
                                        // goes. The loop below would remove them one by one
                                        // anyway.
                                        if (Common.accountMap.Count <= 0)
                                        {
                                            Common.dict_marginData.Clear();
                                            Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "[DequeueOnAccountUpdate] dict_marginData Clear");
                                        }
                                        foreach (var margin_key in Common.dict_marginData.Keys.ToList())
                                        {
                                            // For example, margin key "B1-100-USD-USD-0" is kept
                                            // while "B1-100" is active, because it contains
                                            // "B1-100-". An active key "B1-10" looks for "B1-10-".
                                            // That text does not occur in this key, so "B1-10"
                                            // alone would not keep the row.
                                            bool bRemove = true;
                                            foreach (var acc in Common.accountMap.Keys.ToList())
                                            {
                                                // Margin keys have the form
                                                // "BrokerID-Account-CurrencyToClient-CurrencyToSystem-OB".
                                                // A key is kept when it contains an active account
                                                // key followed by '-'. This is a substring match,
                                                // not a prefix match.
                                                if (margin_key.Contains(acc + "-"))
                                                {
                                                    bRemove = false;
                                                    break;
                                                }
                                            }

                                            if (bRemove)
                                            {
                                                MarginData removed;
                                                // TryRemove returns the removed row through removed,
                                                // which is not used. The log line records each key
                                                // that is dropped.
                                                Common.dict_marginData.TryRemove(margin_key, out removed);
                                                Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "[DequeueOnAccountUpdate] dict_marginData remove margin_key=" + margin_key);
                                            }
                                        }
                                        // closedPositionSummary rows carry BrokerID and Account
                                        // and are pruned by the usual key. The keyed summary store
                                        // below uses a looser test.
                                        foreach (var summary in Common.closedPositionSummary.ToList())
                                        {
                                            string key = summary.BrokerID + "-" + summary.Account;
                                            if (!Common.accountMap.ContainsKey(key))
                                            {
                                                Common.closedPositionSummary.Remove(summary);
                                            }
                                        }
                                        // A key in dic_closedPositionSummary is kept when it
                                        // contains any active account key as a substring, without
                                        // the trailing '-' that the margin test adds. For example,
                                        // with "B1-10" active, a key built for "B1-100" also
                                        // contains "B1-10" and is kept.
                                        foreach (var dic_key in Common.dic_closedPositionSummary.Keys.ToList())
                                        {
                                            if (!Common.accountMap.Keys.ToList().Any(acc => dic_key.Contains(acc)))
                                            {
                                                Common.dic_closedPositionSummary.Remove(dic_key);
                                            }
                                        }

                                        foreach (var repData in Common.combReportDatas.ToList())
                                        {
                                            string key = repData.BrokerID + "-" + repData.Account;
                                            if (!Common.accountMap.ContainsKey(key))
                                            {
                                                Common.combReportDatas.Remove(repData);
                                            }
                                        }

                                        foreach (var repData in Common.lockReportDatas.ToList())
                                        {
                                            string key = repData.BrokerID + "-" + repData.Account;
                                            if (!Common.accountMap.ContainsKey(key))
                                            {
                                                Common.lockReportDatas.Remove(repData);
                                            }
                                        }

                                        // coverQtyDatas rows hold the key in a single
                                        // BrokerAccount field, which is compared with accountMap
                                        // keys directly.
                                        foreach (var coverData in Common.coverQtyDatas.ToList())
                                        {
                                            if (!Common.accountMap.ContainsKey(coverData.BrokerAccount))
                                            {
                                                Common.coverQtyDatas.Remove(coverData);
                                            }
                                        }

                                        // LockReport.self is only touched when a LockReport
                                        // instance exists. After pruning its cover-quantity
                                        // results, it rebuilds its data and sends a fresh query.
                                        if (LockReport.self != null)
                                        {
                                            // The keys of dict_queryCoverQtyResult are compared
                                            // with accountMap directly, so they are treated as
                                            // BrokerID-Account keys.
                                            foreach (var key in LockReport.self.dict_queryCoverQtyResult.Keys.ToList())
                                            {
                                                if (!Common.accountMap.ContainsKey(key))
                                                {
                                                    LockReport.self.dict_queryCoverQtyResult.Remove(key);
                                                }
                                            }
                                            // SetCoverQtyData runs after the prune, and
                                            // QueryCoverQty is called with an empty string. Both
                                            // run on the UI thread inside this delegate, after
                                            // every prune above it has finished.
                                            LockReport.self.SetCoverQtyData();
                                            LockReport.self.QueryCoverQty("");
                                        }

                                        // Only the outer key of these two dictionaries is compared
                                        // with accountMap. An entry for an inactive account is
                                        // removed whole, whatever it holds.
                                        foreach (var key in Common.dict_acc_reportID_workBuyQty.Keys.ToList())
                                        {
                                            if (!Common.accountMap.ContainsKey(key))
                                            {
                                                Common.dict_acc_reportID_workBuyQty.Remove(key);
                                            }
                                        }
                                        foreach (var key in Common.dict_acc_reportID_workSellQty.Keys.ToList())
                                        {
                                            if (!Common.accountMap.ContainsKey(key))
                                            {
                                                Common.dict_acc_reportID_workSellQty.Remove(key);
                                            }
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        // This catch sits outside all the loops, so a single
                                        // exception ends every remaining prune step in this
                                        // delegate for this batch.
                                        Func.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));

                                // The following UI step is waited on with op.Wait(), so the group
                                // panel is cleared before the background thread starts adding
                                // buttons.
                                List<string> list_logined_acc = new List<string>();
                                // This delegate is queued at Normal priority after the prune
                                // delegate above. The Dispatcher runs items of equal priority in
                                // the order they were queued, so the prune runs first. op holds
                                // this operation so the queue thread can wait for it.
                                DispatcherOperation op = this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    try
                                    {
                                        // Only wrapPanel_Group is cleared here. wrapPanel is not
                                        // touched, so its existing children still count in the
                                        // checkbox test below.
                                        wrapPanel_Group.Children.Clear();
                                        Func.SystemLogger(LogStatus.LOG_LEVEL_DEBUG, this, "[DequeueOnAccountUpdate] wrapPanel_Group Clear");

                                        // The "all" checkbox is shown only when at least one
                                        // button panel still has children.
                                        if (wrapPanel.Children.Count == 0 && wrapPanel_Group.Children.Count == 0)
                                        {
                                            checkBox_all.Visibility = Visibility.Collapsed;
                                        }
                                        else
                                        {
                                            checkBox_all.Visibility = Visibility.Visible;
                                        }

                                        // The trade buttons are enabled or disabled only while
                                        // this control is visible. They are enabled when there is
                                        // any group or any account.
                                        if (this.Visibility == Visibility.Visible)
                                        {
                                            if (Common.accountGroupMap.Count > 0 || Common.accountMap.Count > 0)
                                            {
                                                Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_EnableTradeButtons");
                                            }
                                            else
                                            {
                                                Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_DisableTradeButtons");
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }

                                }));
                                op.Wait();

                                // Buttons are added on a separate thread so the queue is not
                                // blocked. AddBtn receives isLast for the final key, so the last
                                // button can be handled differently.
                                new Thread(new ThreadStart(delegate
                                {
                                    // The keys are copied once, when the thread starts after
                                    // op.Wait has returned. Each key has its own try, so an error
                                    // for one key is logged and the remaining keys still get
                                    // buttons. Such an error can come from AddBtn or from a key
                                    // that is no longer in accountMap.
                                    foreach (var key in Common.accountMap.Keys.ToList())
                                    {
                                        try
                                        {
                                            TCTradeWrapperAPILib.ADIAccount account = Common.accountMap[key];
                                            // A null stored value is skipped with no button and no
                                            // log line.
                                            if (account == null) continue;

                                            bool isLast = false;
                                            // The key list is rebuilt on each iteration to find
                                            // the last key. If accountMap changes while this runs,
                                            // "last" is judged against the current key set.
                                            if (key == Common.accountMap.Keys.ToList().Last())
                                            {
                                                isLast = true;
                                            }

                                            // AddBtn is called from this worker thread, not the UI
                                            // thread. Its second argument is true for every
                                            // account, and isLast is true only for the final key.
                                            AddBtn(account, true, isLast);

                                            Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "[DequeueOnAccountUpdate] (Group) Account=" + account.Account + " AccountName=" + account.AccountName + " LoginID=" + account.LoginID + " Status=" + account.Status);

                                            // When a default account is configured, it is kept in
                                            // the current group's shown list and every other
                                            // account is taken out. The tooltip is refreshed only
                                            // when the list actually changes.
                                            if (default_BrokerAccount != "")
                                            {
                                                // The key is rebuilt from the account's own fields
                                                // in the same BrokerID-Account format as the
                                                // accountMap key. It is then compared with
                                                // default_BrokerAccount as a plain string.
                                                string default_key = account.BrokerID + "-" + account.Account;
                                                if (default_key == default_BrokerAccount)
                                                {
                                                    // The shown list of groupID is indexed here without
                                                    // a ContainsKey test, so a missing entry throws. The
                                                    // per-key catch logs it and the loop moves on to the
                                                    // next account.
                                                    if (!Common.dict_groupID_showAcc[groupID].Contains(default_key))
                                                    {
                                                        Common.dict_groupID_showAcc[groupID].Add(default_key);
                                                        Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                                    }
                                                }
                                                else
                                                {
                                                    // The key of every active account other than the
                                                    // default is taken out of the shown list. After the
                                                    // loop, the default is the only active account that
                                                    // can remain shown. Each change sends one tooltip
                                                    // message.
                                                    if (Common.dict_groupID_showAcc[groupID].Contains(default_key))
                                                    {
                                                        Common.dict_groupID_showAcc[groupID].Remove(default_key);
                                                        Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                                    }

                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }
                                })).Start();

                                // RefreshData is sent once per batch, and only if some account's
                                // status changed. The flag is reset after the margin sum message.
                                if (AccountStatusChange)
                                {
                                    Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_RefreshData");
                                }
                                // MarginDataSumChange is sent after every account batch, whether
                                // or not any status changed.
                                Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_MarginDataSumChange");
                                AccountStatusChange = false;
                                // OnAccountUpdate is sent last, after RefreshData and
                                // MarginDataSumChange. Nothing waits for the button thread started
                                // above, so it may still be adding buttons when these messages go
                                // out.
                                Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_OnAccountUpdate");
                            }
                            break;

                        // A group account list arrives here. Groups are shown as buttons in the
                        // same way as accounts, and each group's sub-accounts are recorded in
                        // accountGroupDetail.
                        case Define.ACCOUNT_DATA_TYPE_GROUP_ACCOUNT:
                            {
                                Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, ".............ACCOUNT_DATA_TYPE_GROUP_ACCOUNT " + itemCount + " " + AccMask);

                                // Group keys are removed from the current group's shown list
                                // before the group maps are cleared, while accountGroupDetail
                                // still identifies which keys are groups.
                                foreach (var key in Common.dict_groupID_showAcc[groupID].ToList())
                                {
                                    if (Common.accountGroupDetail.ContainsKey(key))
                                    {
                                        Common.dict_groupID_showAcc[groupID].Remove(key);
                                        // One tooltip message is sent per removed group key, so
                                        // removing three group keys sends it three times.
                                        Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                    }
                                }
                                // Both group maps are cleared before the refill, so a group
                                // missing from this batch disappears. accountMap is not touched by
                                // this branch.
                                Common.accountGroupMap.Clear();
                                Common.accountGroupDetail.Clear();
                                // Each index is fetched with an empty mask, as for the account
                                // list. Only a positive return stores the group, and the item
                                // object is stored in accountGroupMap as it is.
                                for (int i2 = 0; i2 < itemCount; i2++)
                                {
                                    TCTradeWrapperAPILib.ADIAccount account = Common.GetAccountItem();
                                    int iRst = TradeAPI.GetAccountData(dataType, i2, "", account);
                                    if (iRst > 0)
                                    {
                                        // The group is stored and its name recorded before the
                                        // emptiness check, so an incomplete group is still added
                                        // to accountGroupMap. Only its sub-account list is
                                        // skipped.
                                        Common.accountGroupMap[account.BrokerID + "-" + account.Account] = account;

                                        // From here dict_accountName holds group names alongside
                                        // account names, under the same BrokerID-Account key
                                        // format.
                                        Common.dict_accountName[account.BrokerID + "-" + account.Account] = account.AccountName;

                                        Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "[DequeueOnAccountUpdate] (Group) Account=" + account.Account + " AccountName=" + account.AccountName + " AccountType=" + account.AccountType);
                                        if (string.IsNullOrEmpty(account.Account) || string.IsNullOrEmpty(account.BrokerID) || string.IsNullOrEmpty(account.AccountType))
                                        {
                                            Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "[DequeueOnAccountUpdate] (Group) account is empty!!!");
                                            continue;
                                        }

                                        // A group with zero sub-accounts still gets an empty list
                                        // in accountGroupDetail. That entry is enough for the next
                                        // group batch's cleanup to treat its key as a group.
                                        int sub_account_count = account.GetSubAccountCount();
                                        var l = new List<string>();
                                        // The sub-account strings are stored as returned, in index
                                        // order.
                                        for (int j = 0; j < sub_account_count; j++)
                                        {
                                            string subAccount = account.GetSubAccountData(j);
                                            Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "[DequeueOnAccountUpdate] (Group) Sub Account=" + subAccount);
                                            l.Add(subAccount);
                                        }
                                        // The list replaces any earlier list for the same key, so
                                        // a group listed twice in one batch keeps the sub-accounts
                                        // read last.
                                        Common.accountGroupDetail[account.BrokerID + "-" + account.Account] = l;
                                    }
                                }

                                // This is the same UI reset as in the account branch, now run
                                // against the refilled accountGroupMap. While the control is
                                // visible, the trade buttons are enabled as soon as any group
                                // exists, even with no active account.
                                DispatcherOperation op = this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    try
                                    {
                                        wrapPanel_Group.Children.Clear();
                                        Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "[DequeueOnAccountUpdate] wrapPanel_Group Clear");

                                        if (wrapPanel.Children.Count == 0 && wrapPanel_Group.Children.Count == 0)
                                        {
                                            checkBox_all.Visibility = Visibility.Collapsed;
                                        }
                                        else
                                        {
                                            checkBox_all.Visibility = Visibility.Visible;
                                        }

                                        if (this.Visibility == Visibility.Visible)
                                        {
                                            if (Common.accountGroupMap.Count > 0 || Common.accountMap.Count > 0)
                                            {
                                                Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_EnableTradeButtons");
                                            }
                                            else
                                            {
                                                Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_DisableTradeButtons");
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }

                                }));
                                // As in the account branch, the UI reset is waited on before the
                                // button thread starts.
                                op.Wait();

                                // Group buttons are added on their own thread in key order, with
                                // isLast marking the final group key, in the same way as for
                                // accounts.
                                new Thread(new ThreadStart(delegate
                                {
                                    foreach (var key in Common.accountGroupMap.Keys.ToList())
                                    {
                                        try
                                        {
                                            TCTradeWrapperAPILib.ADIAccount account = Common.accountGroupMap[key];

                                            bool isLast = false;
                                            // The last key is judged against accountGroupMap
                                            // alone. The account thread and the group thread each
                                            // mark their own final button.
                                            if (key == Common.accountGroupMap.Keys.ToList().Last())
                                            {
                                                isLast = true;
                                            }

                                            AddBtn(account, true, isLast);

                                            Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "[DequeueOnAccountUpdate] (Group) Account=" + account.Account + " AccountName=" + account.AccountName + " LoginID=" + account.LoginID + " Status=" + account.Status);

                                            // The default-account rule also runs for groups. A
                                            // group whose key equals default_BrokerAccount is
                                            // added to the shown list, and any other group key
                                            // found there is removed.
                                            if (default_BrokerAccount != "")
                                            {
                                                string default_key = account.BrokerID + "-" + account.Account;
                                                if (default_key == default_BrokerAccount)
                                                {
                                                    if (!Common.dict_groupID_showAcc[groupID].Contains(default_key))
                                                    {
                                                        Common.dict_groupID_showAcc[groupID].Add(default_key);
                                                        Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                                    }
                                                }
                                                else
                                                {
                                                    if (Common.dict_groupID_showAcc[groupID].Contains(default_key))
                                                    {
                                                        Common.dict_groupID_showAcc[groupID].Remove(default_key);
                                                        Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }
                                })).Start();
                            }
                            break;

                        // A real-time balance update arrives for one account. There is one record
                        // per currency pair, and each is merged into a persistent MarginData.
                        case Define.ACCOUNT_DATA_TYPE_BALANCE:
                            {
                                // An empty AccMask has no account to attach balances to, so the
                                // event is ignored.
                                if ((AccMask == "")) break;

                                // strLog starts with AccMask and gains one
                                // "|OB,CurrencyToClient,CurrencyToSystem" part per record, in
                                // index order. For two records it could read
                                // "B1-100|0,USD,USD|0,TWD,TWD".
                                string strLog = AccMask;
                                // list keeps only the records that have a non-empty Account. The
                                // merge loop below works on these and ignores the rest.
                                List<TCTradeWrapperAPILib.ADIMargin> list = new List<TCTradeWrapperAPILib.ADIMargin>();
                                // This flag records whether any record in this batch is in the
                                // base currency. New rows are then shown only for the base
                                // currency when one exists, and for every currency when none does.
                                bool bHasBaseCurrency = false;
                                for (int i2 = 0; i2 < itemCount; i2++)
                                {
                                    TCTradeWrapperAPILib.ADIMargin margin = Common.GetMarginItem();
                                    // The return value of GetAccountData is not read here. Each
                                    // record is judged only by its Account field below.
                                    TradeAPI.GetAccountData(dataType, i2, AccMask, margin);
                                    // strLog collects OB and both currencies for each record. It
                                    // is written to the log only when it differs from the last
                                    // logged text for this account.
                                    strLog += "|" + margin.GetItemData("OB") + "," + margin.CurrencyToClient + "," + margin.CurrencyToSystem;

                                    string CurrencyToClient = margin.CurrencyToClient;
                                    string CurrencyToSystem = margin.CurrencyToSystem;
                                    string OB = margin.GetItemData("OB");

                                    if (CurrencyToClient == Common.BaseCurrencyString)
                                    {
                                        bHasBaseCurrency = true;
                                    }

                                    // Records without an account are skipped, but they still count
                                    // toward bHasBaseCurrency above.
                                    if (margin.Account == "")
                                    {
                                        Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "margin.Account is empty");
                                        // Skipped records never reach the merge loop, so no
                                        // MarginData row is created or updated for them. They are
                                        // still part of strLog.
                                        continue;
                                    }
                                    list.Add(margin);
                                }

                                // The flag is replaced on every batch for this AccMask. A batch
                                // with no base-currency record therefore clears it, even if an
                                // earlier batch had one. The summary branch writes the same entry.
                                Common.dict_broker_acc_hasBaseCurrency[AccMask] = bHasBaseCurrency;

                                // Nothing is logged for an empty batch, so the last snapshot for
                                // that account stays in place.
                                if (itemCount > 0)
                                {
                                    if (!dict_rt_margin_log_string.ContainsKey(AccMask) || dict_rt_margin_log_string[AccMask] != strLog)
                                    {
                                        Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "9strLog=" + strLog);
                                        dict_rt_margin_log_string[AccMask] = strLog;
                                    }
                                }

                                try
                                {
                                    // bResetTimer_CalcSumMarketValue tracks total equity, and
                                    // bResetTimer_CalcSummary tracks the P&L and equity fields.
                                    // Both start as false for each event.
                                    bool bResetTimer_CalcSummary = false;
                                    bool bResetTimer_CalcSumMarketValue = false;

                                    // Each record has its own try, so an error on one currency
                                    // record is logged and the other records still update. The
                                    // loading-list handling after this loop still runs.
                                    foreach (TCTradeWrapperAPILib.ADIMargin rec in list.ToList())
                                    {
                                        try
                                        {
                                            decimal temp_d = 0;
                                            decimal.TryParse(rec.GetItemData("OB"), out temp_d);
                                            // OB is parsed as a number so it matches the OB stored
                                            // on existing rows. The sentinel long.MinValue shows
                                            // as "-", and a parse failure gives "0".
                                            string OB = (temp_d == long.MinValue) ? "-" : temp_d.ToString();
                                            // The dictionary key uses the raw OB text. The list
                                            // fallback below compares the normalised OB, so a row
                                            // can be found by either form.
                                            string margin_key = rec.BrokerID + "-" + rec.Account + "-" + rec.CurrencyToClient + "-" + rec.CurrencyToSystem + "-" + rec.GetItemData("OB");
                                            // myData ends up as an existing row found by key, an
                                            // existing row found by the list scan, or a new row.
                                            // Every field write below goes to that same object, so
                                            // a row that is already shown is updated in place
                                            // rather than replaced.
                                            MarginData myData = null;
                                            if (Common.dict_marginData.ContainsKey(margin_key))
                                            {
                                                myData = Common.dict_marginData[margin_key];
                                            }
                                            else
                                            {
                                                Logger.Debug(this, "[DequeueOnAccountUpdate] 9 dict_marginData NO margin_key=" + margin_key);
                                            }

                                            // The slower list scan catches rows that exist in
                                            // list_all_margin but not in the dictionary.
                                            if ((myData == null) && Common.list_all_margin.Count > 0)
                                            {
                                                // The scan compares the normalised OB stored on each
                                                // row. For example, a record whose OB text is "00"
                                                // parses to 0, so it matches a stored OB of "0" even
                                                // though its raw key ends in "-00" and missed the
                                                // dictionary. A row found this way is not added to
                                                // dict_marginData.
                                                foreach (var a in Common.list_all_margin)
                                                {
                                                    if (a.BrokerID == rec.BrokerID && a.Account == rec.Account && a.CurrencyToClient == rec.CurrencyToClient && a.CurrencyToSystem == rec.CurrencyToSystem && a.OB == OB)
                                                    {
                                                        // The first matching row in list order wins, and the
                                                        // search stops there.
                                                        myData = a;
                                                        break;
                                                    }
                                                }

                                                if (myData == null)
                                                {
                                                    Logger.Debug(this, "[DequeueOnAccountUpdate] 9 list_all_margin NO MarginData");
                                                }
                                            }

                                            if ((myData == null))
                                            {
                                                Logger.Debug(this, "[DequeueOnAccountUpdate] 9 new MarginData margin_key=" + margin_key);
                                                // A new row starts with every numeric field set to
                                                // long.MinValue, which means "no value" in this
                                                // code. The fields are filled in from the record
                                                // below.
                                                myData = new MarginData(rec.AccountName, rec.LoginID, rec.BrokerID, rec.Account,
                                                             long.MinValue, long.MinValue, long.MinValue,
                                                             long.MinValue, long.MinValue, long.MinValue,
                                                             long.MinValue, long.MinValue, long.MinValue,
                                                             long.MinValue, long.MinValue, long.MinValue,
                                                             long.MinValue, long.MinValue, long.MinValue,
                                                             long.MinValue, long.MinValue, long.MinValue,
                                                             long.MinValue, long.MinValue, long.MinValue,
                                                             "-", long.MinValue, long.MinValue
                                                             );


                                                // The row stores the normalised OB but is entered in
                                                // the dictionary under the raw-OB key. This matches
                                                // how the two lookups above search for it.
                                                myData.OB = OB;
                                                Common.list_all_margin.Add(myData);
                                                Common.dict_marginData[margin_key] = myData;



                                                // CurrencyToClient is set now because the view test
                                                // below reads it. CurrencyToSystem and the amounts
                                                // are written later, for new and existing rows
                                                // alike.
                                                myData.CurrencyToClient = rec.CurrencyToClient;

                                                try
                                                {
                                                    // A new row is added to the view only when it is in
                                                    // the base currency, or when the account has no
                                                    // base-currency record, and only if the current
                                                    // group shows this account. A group with no entry
                                                    // shows every account.
                                                    if (!bHasBaseCurrency || myData.CurrencyToClient == Common.BaseCurrencyString)
                                                    {
                                                        if (!Common.dict_groupID_showAcc.ContainsKey(groupID) || Common.dict_groupID_showAcc[groupID].Contains(myData.BrokerID + "-" + myData.Account))
                                                        {
                                                            // AddMarginData runs on the UI thread. The row is
                                                            // already in the caches, so the next update finds it
                                                            // there even before the view adds it.
                                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                                            {
                                                                Common.AddMarginData(myData, "DequeueOnAccountUpdate 9");
                                                            }));
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Func.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                                }


                                            }

                                            // temp holds the raw BeginningBalance, and temp2 holds
                                            // the fallback text, which is read only when temp is
                                            // 0. Neither is applied until after the change checks
                                            // further down.
                                            long temp = rec.BeginningBalance;
                                            string temp2 = "0";
                                            // A BeginningBalance of 0 falls back to the
                                            // "OriBeginningBalance" text, which is used as it is
                                            // and not scaled by a million. The same rule applies
                                            // to EndingBalance, ExcessEquity and TotalEquity.
                                            if (temp == 0)
                                            {
                                                // The fallback text is parsed later with
                                                // decimal.TryParse. For a new row whose fallback
                                                // does not parse, BeginningBalance keeps the
                                                // long.MinValue it started with.
                                                temp2 = rec.GetItemData("OriBeginningBalance");
                                            }
                                            // These amounts are copied raw here and scaled by a
                                            // million only when they are written below. A
                                            // long.MinValue value is written unscaled as the
                                            // sentinel.
                                            long PreCredit = rec.PreCredit;
                                            long PreMortgage = rec.PreMortgage;
                                            long Mortgage = rec.Mortgage;
                                            long Deposit = rec.Deposit;
                                            long Withdraw = rec.Withdraw;
                                            long EndingBalance = rec.EndingBalance;
                                            string temp3 = "0";
                                            if (EndingBalance == 0)
                                            {
                                                temp3 = rec.GetItemData("OriEndingBalance");
                                            }
                                            long GrossPL = rec.GrossPL;
                                            // GrossOptionPL comes from item text. When the item is
                                            // missing or does not parse, TryParse leaves 0, so the
                                            // row shows 0 rather than the sentinel.
                                            long GrossOptionPL = 0;
                                            long.TryParse(rec.GetItemData("GrossOptionPL"), out GrossOptionPL);
                                            long Commissions = rec.Commissions;
                                            long CurrMargin = rec.CurrMargin;
                                            long FrozenMargin = rec.FrozenMargin;
                                            long FrozenCommission = rec.FrozenCommission;
                                            long OptionPremium = rec.OptionPremium;
                                            long FrozenCash = rec.FrozenCash;
                                            long Credit = rec.Credit;
                                            long ExcessEquity = rec.ExcessEquity;
                                            string temp5 = "0";
                                            if (ExcessEquity == 0)
                                            {
                                                temp5 = rec.GetItemData("OriExcessEquity");
                                            }
                                            long ReserveBalance = rec.ReserveBalance;
                                            long WithdrawQuota = rec.WithdrawQuota;
                                            long PreMargin = rec.PreMargin;
                                            long CashIn = rec.CashIn;
                                            long DeliveryMargin = rec.DeliveryMargin;
                                            string TempAvailableAmount = rec.GetItemData("AvailableAmount");
                                            long tempAvailableAmount = long.MinValue;
                                            // The text is parsed as a whole number. A failure,
                                            // including a decimal text such as "1.5", leaves the
                                            // sentinel in tempAvailableAmount.
                                            if (!long.TryParse(rec.GetItemData("AvailableAmount"), out tempAvailableAmount))
                                            {
                                                tempAvailableAmount = long.MinValue;
                                            }
                                            // Amounts arrive as integers scaled by 1,000,000. For
                                            // example, 12345670000 becomes 12345.67. The
                                            // long.MinValue sentinel is kept unscaled so views can
                                            // spot it.
                                            myData.AvailableAmount = (tempAvailableAmount == long.MinValue) ? long.MinValue : (decimal)tempAvailableAmount / 1000000;

                                            // MarginDeficit is a numeric property, so no parse is
                                            // needed. The cast and the division follow the same
                                            // sentinel rule.
                                            decimal tempMarginDeficit = (decimal)rec.MarginDeficit;
                                            // The cast to decimal keeps the sentinel comparison
                                            // exact. long.MinValue converts to decimal without
                                            // loss.
                                            myData.MarginDeficit = (tempMarginDeficit == long.MinValue) ? long.MinValue : tempMarginDeficit / 1000000;

                                            string strTemp = rec.GetItemData("UsedMargin");
                                            long l_temp = long.MinValue;
                                            // UsedMargin text follows the AvailableAmount rule.
                                            // For example, "2500000" becomes 2.5, and "" stays
                                            // long.MinValue.
                                            if (!long.TryParse(rec.GetItemData("UsedMargin"), out l_temp))
                                            {
                                                l_temp = long.MinValue;
                                            }
                                            myData.UsedMargin = (l_temp == long.MinValue) ? long.MinValue : (decimal)l_temp / 1000000;

                                            // TotalEquity feeds Dynamic_Query and the market-value
                                            // timer check. The displayed Dynamic value comes from
                                            // the separate DynamicEquity text.
                                            long tempTotalEquity = rec.TotalEquity;
                                            string tempStrTotalEquity = "0";
                                            if (tempTotalEquity == 0)
                                            {
                                                tempStrTotalEquity = rec.GetItemData("OriTotalEquity");
                                            }





                                            // The MG_ fields start at 0, and a failed parse also
                                            // gives 0. Unlike most fields they are copied without
                                            // dividing by a million, so "1500" is stored as 1500.
                                            decimal MG_PreFundMortgageIn = 0;
                                            decimal MG_PreFundMortgageOut = 0;
                                            decimal MG_FundMortgageIn = 0;
                                            decimal MG_FundMortgageOut = 0;
                                            decimal MG_FundMortgageAvailable = 0;
                                            decimal MG_MortgageableFund = 0;
                                            decimal MG_SpecProductMargin = 0;
                                            decimal MG_SpecProductFrozenMargin = 0;
                                            decimal MG_SpecProductCommission = 0;
                                            decimal MG_SpecProductFrozenCommission = 0;
                                            decimal MG_SpecProductPositionProfit = 0;
                                            decimal MG_SpecProductCloseProfit = 0;
                                            decimal MG_SpecProductPositionProfitByAlg = 0;
                                            decimal MG_SpecProductExchangeMargin = 0;

                                            decimal.TryParse(rec.GetItemData("MG_PreFundMortgageIn"), out MG_PreFundMortgageIn);
                                            decimal.TryParse(rec.GetItemData("MG_PreFundMortgageOut"), out MG_PreFundMortgageOut);
                                            decimal.TryParse(rec.GetItemData("MG_FundMortgageIn"), out MG_FundMortgageIn);
                                            decimal.TryParse(rec.GetItemData("MG_FundMortgageOut"), out MG_FundMortgageOut);
                                            decimal.TryParse(rec.GetItemData("MG_FundMortgageAvailable"), out MG_FundMortgageAvailable);
                                            decimal.TryParse(rec.GetItemData("MG_MortgageableFund"), out MG_MortgageableFund);
                                            decimal.TryParse(rec.GetItemData("MG_SpecProductMargin"), out MG_SpecProductMargin);
                                            decimal.TryParse(rec.GetItemData("MG_SpecProductFrozenMargin"), out MG_SpecProductFrozenMargin);
                                            decimal.TryParse(rec.GetItemData("MG_SpecProductCommission"), out MG_SpecProductCommission);
                                            decimal.TryParse(rec.GetItemData("MG_SpecProductFrozenCommission"), out MG_SpecProductFrozenCommission);
                                            decimal.TryParse(rec.GetItemData("MG_SpecProductPositionProfit"), out MG_SpecProductPositionProfit);
                                            decimal.TryParse(rec.GetItemData("MG_SpecProductCloseProfit"), out MG_SpecProductCloseProfit);
                                            decimal.TryParse(rec.GetItemData("MG_SpecProductPositionProfitByAlg"), out MG_SpecProductPositionProfitByAlg);
                                            decimal.TryParse(rec.GetItemData("MG_SpecProductExchangeMargin"), out MG_SpecProductExchangeMargin);


                                            // OpenTradeEquity here and FloatProfitByTrade below
                                            // are both read from the "FloatProfitByTrade" item, so
                                            // they always hold the same value.
                                            decimal OpenTradeEquity = long.MinValue;
                                            string tempStrOpenTradeEquity = rec.GetItemData("FloatProfitByTrade");
                                            // The string fields follow one pattern: an empty text
                                            // or the sentinel's text leaves the local at
                                            // long.MinValue, and a parse failure leaves 0.
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(tempStrOpenTradeEquity, out OpenTradeEquity);
                                            }

                                            decimal FloatProfitByDate = long.MinValue;
                                            tempStrOpenTradeEquity = rec.GetItemData("FloatProfitByDate");
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(tempStrOpenTradeEquity, out FloatProfitByDate);
                                            }

                                            decimal FloatProfitByTrade = long.MinValue;
                                            tempStrOpenTradeEquity = rec.GetItemData("FloatProfitByTrade");
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(tempStrOpenTradeEquity, out FloatProfitByTrade);
                                            }

                                            // When ReferenceRiskRate is absent, refRisk stays at
                                            // the sentinel and is not written to RefRisk, so the
                                            // row keeps its old value.
                                            decimal refRisk = long.MinValue;
                                            string strRefRisk = rec.GetItemData("ReferenceRiskRate");
                                            if (strRefRisk != "" && strRefRisk != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(strRefRisk, out refRisk);
                                            }

                                            // The TW build takes these extra fields. A missing
                                            // value is stored as long.MinValue rather than
                                            // skipped, so old values are cleared.
                                            if (VersionType == "TW")
                                            {
                                                decimal FPL = long.MinValue;
                                                tempStrOpenTradeEquity = rec.GetItemData("FPL");
                                                if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                                {
                                                    decimal.TryParse(tempStrOpenTradeEquity, out FPL);
                                                }
                                                // For example, FPL text "-3000000" becomes -3. A
                                                // present text that fails to parse leaves FPL at 0,
                                                // so 0 is written rather than the sentinel.
                                                if (FPL != long.MinValue)
                                                {
                                                    myData.FPL = FPL / 1000000;
                                                }
                                                else
                                                {
                                                    myData.FPL = long.MinValue;
                                                }

                                                decimal ExerciseIncome = long.MinValue;
                                                tempStrOpenTradeEquity = rec.GetItemData("ExerciseIncome");
                                                if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                                {
                                                    decimal.TryParse(tempStrOpenTradeEquity, out ExerciseIncome);
                                                }
                                                if (ExerciseIncome != long.MinValue)
                                                {
                                                    myData.ExerciseIncome = ExerciseIncome / 1000000;
                                                }
                                                else
                                                {
                                                    myData.ExerciseIncome = long.MinValue;
                                                }

                                                decimal UPLForFuture = long.MinValue;
                                                tempStrOpenTradeEquity = rec.GetItemData("UPLForFuture");
                                                if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                                {
                                                    decimal.TryParse(tempStrOpenTradeEquity, out UPLForFuture);
                                                }
                                                if (UPLForFuture != long.MinValue)
                                                {
                                                    myData.UPLForFuture = UPLForFuture / 1000000;
                                                }
                                                else
                                                {
                                                    myData.UPLForFuture = long.MinValue;
                                                }

                                                decimal UPLForOptions = long.MinValue;
                                                tempStrOpenTradeEquity = rec.GetItemData("UPLForOptions");
                                                if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                                {
                                                    decimal.TryParse(tempStrOpenTradeEquity, out UPLForOptions);
                                                }
                                                if (UPLForOptions != long.MinValue)
                                                {
                                                    myData.UPLForOptions = UPLForOptions / 1000000;
                                                }
                                                else
                                                {
                                                    myData.UPLForOptions = long.MinValue;
                                                }

                                                // S49, S70, S71 and S72 are copied under the same
                                                // names. Each uses the same present-or-sentinel rule
                                                // and the same scaling as FPL.
                                                decimal S49 = long.MinValue;
                                                tempStrOpenTradeEquity = rec.GetItemData("S49");
                                                if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                                {
                                                    decimal.TryParse(tempStrOpenTradeEquity, out S49);
                                                }
                                                if (S49 != long.MinValue)
                                                {
                                                    myData.S49 = S49 / 1000000;
                                                }
                                                else
                                                {
                                                    myData.S49 = long.MinValue;
                                                }

                                                decimal S70 = long.MinValue;
                                                tempStrOpenTradeEquity = rec.GetItemData("S70");
                                                if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                                {
                                                    decimal.TryParse(tempStrOpenTradeEquity, out S70);
                                                }
                                                if (S70 != long.MinValue)
                                                {
                                                    myData.S70 = S70 / 1000000;
                                                }
                                                else
                                                {
                                                    myData.S70 = long.MinValue;
                                                }

                                                decimal S71 = long.MinValue;
                                                tempStrOpenTradeEquity = rec.GetItemData("S71");
                                                if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                                {
                                                    decimal.TryParse(tempStrOpenTradeEquity, out S71);
                                                }
                                                if (S71 != long.MinValue)
                                                {
                                                    myData.S71 = S71 / 1000000;
                                                }
                                                else
                                                {
                                                    myData.S71 = long.MinValue;
                                                }

                                                decimal S72 = long.MinValue;
                                                tempStrOpenTradeEquity = rec.GetItemData("S72");
                                                if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                                {
                                                    decimal.TryParse(tempStrOpenTradeEquity, out S72);
                                                }
                                                if (S72 != long.MinValue)
                                                {
                                                    myData.S72 = S72 / 1000000;
                                                }
                                                else
                                                {
                                                    myData.S72 = long.MinValue;
                                                }

                                                decimal FrozenpPremium = long.MinValue;
                                                tempStrOpenTradeEquity = rec.GetItemData("FrozenpPremium");
                                                if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                                {
                                                    decimal.TryParse(tempStrOpenTradeEquity, out FrozenpPremium);
                                                }
                                                if (FrozenpPremium != long.MinValue)
                                                {
                                                    myData.FrozenpPremium = FrozenpPremium / 1000000;
                                                }
                                                else
                                                {
                                                    myData.FrozenpPremium = long.MinValue;
                                                }

                                                decimal MarginLevel = long.MinValue;
                                                tempStrOpenTradeEquity = rec.GetItemData("MarginLevel");
                                                if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                                {
                                                    decimal.TryParse(tempStrOpenTradeEquity, out MarginLevel);
                                                }
                                                if (MarginLevel != long.MinValue)
                                                {
                                                    // MarginLevel is shown as a percentage. For example,
                                                    // 1500000 becomes 1500000 × 100 / 1000000 = 150.
                                                    myData.MarginLevel = MarginLevel * 100 / 1000000;
                                                }
                                                else
                                                {
                                                    myData.MarginLevel = long.MinValue;
                                                }

                                                string TransactTime = "";
                                                try
                                                {
                                                    // TransactTime is packed as HHMMSS, so 93015 becomes
                                                    // "09:30:15". It is read as UTC and shown in local
                                                    // time. A parse failure leaves it empty.
                                                    TransactTime = string.Format("{0:00}:{1:00}:{2:00}", rec.TransactTime / 10000 % 100, rec.TransactTime / 100 % 100, rec.TransactTime % 100);
                                                    // Parsing a time-only string gives today's date, so
                                                    // the UTC-to-local shift uses today's offset. For
                                                    // example, with a local offset of +8 hours,
                                                    // "01:30:00" becomes "09:30:00".
                                                    DateTime _dt = DateTime.SpecifyKind(DateTime.Parse(TransactTime), DateTimeKind.Utc);
                                                    DateTime local_dt = _dt.ToLocalTime();
                                                    TransactTime = local_dt.ToString("HH:mm:ss");
                                                }
                                                catch (Exception)
                                                {
                                                    // A packed value above 235959, such as 250000,
                                                    // formats as "25:00:00". Parse rejects that, so
                                                    // TransactTime ends up empty.
                                                    TransactTime = "";
                                                }
                                                myData.TransactTime = TransactTime;
                                            }

                                            decimal tempExcessEquity = long.MinValue;
                                            string tempStrExcessEquity = rec.GetItemData("TryExcessEquity");
                                            if (tempStrExcessEquity != "" && tempStrExcessEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(tempStrExcessEquity, out tempExcessEquity);
                                            }

                                            decimal dynamicEquity = long.MinValue;
                                            tempStrOpenTradeEquity = rec.GetItemData("DynamicEquity");
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(rec.GetItemData("DynamicEquity"), out dynamicEquity);
                                            }

                                            decimal CoinEquity = long.MinValue;
                                            // CoinEquity is read from the "MarketPremium" item and
                                            // is later stored as NetLiquidityValue.
                                            tempStrOpenTradeEquity = rec.GetItemData("MarketPremium");
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(rec.GetItemData("MarketPremium"), out CoinEquity);
                                            }

                                            // FutureProfitByDay later becomes OTEnPL,
                                            // OptionPremiumCoin becomes MVO, and
                                            // StockReferenceMarket becomes MVS. Each is written
                                            // only when present.
                                            decimal FutureProfitByDay = long.MinValue;
                                            tempStrOpenTradeEquity = rec.GetItemData("FutureProfitByDay");
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(tempStrOpenTradeEquity, out FutureProfitByDay);
                                            }

                                            decimal OptionPremiumCoin = long.MinValue;
                                            tempStrOpenTradeEquity = rec.GetItemData("OptionPremiumCoin");
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(tempStrOpenTradeEquity, out OptionPremiumCoin);
                                            }

                                            decimal StockReferenceMarket = long.MinValue;
                                            tempStrOpenTradeEquity = rec.GetItemData("StockReferenceMarket");
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(tempStrOpenTradeEquity, out StockReferenceMarket);
                                            }

                                            decimal GrossAssetValue = long.MinValue;
                                            tempStrOpenTradeEquity = rec.GetItemData("GrossAssetValue");
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(tempStrOpenTradeEquity, out GrossAssetValue);
                                            }

                                            decimal BondNetMarketValue = long.MinValue;
                                            tempStrOpenTradeEquity = rec.GetItemData("BondNetMarketValue");
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(tempStrOpenTradeEquity, out BondNetMarketValue);
                                            }

                                            // The SH and SZ purchase-limit amounts and their
                                            // remaining amounts follow the same present-or-keep
                                            // rule as the other optional fields.
                                            decimal SHPurchaseLimitAmt = long.MinValue;
                                            tempStrOpenTradeEquity = rec.GetItemData("SHPurchaseLimitAmt");
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(tempStrOpenTradeEquity, out SHPurchaseLimitAmt);
                                            }

                                            decimal SHPurchaseLimitAmtRest = long.MinValue;
                                            tempStrOpenTradeEquity = rec.GetItemData("SHPurchaseLimitAmtRest");
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(tempStrOpenTradeEquity, out SHPurchaseLimitAmtRest);
                                            }

                                            decimal SZPurchaseLimitAmt = long.MinValue;
                                            tempStrOpenTradeEquity = rec.GetItemData("SZPurchaseLimitAmt");
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(tempStrOpenTradeEquity, out SZPurchaseLimitAmt);
                                            }

                                            decimal SZPurchaseLimitAmtRest = long.MinValue;
                                            tempStrOpenTradeEquity = rec.GetItemData("SZPurchaseLimitAmtRest");
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(tempStrOpenTradeEquity, out SZPurchaseLimitAmtRest);
                                            }

                                            decimal StockMarketValue = long.MinValue;
                                            tempStrOpenTradeEquity = rec.GetItemData("StockMarketValue");
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(tempStrOpenTradeEquity, out StockMarketValue);
                                            }

                                            // Any change in these displayed P&L or equity figures
                                            // raises a flag, so the summary message is sent once
                                            // after the batch instead of once per record. The
                                            // comparisons run before the new values are written.
                                            if (myData.Commission != (decimal)Commissions / 1000000)
                                            {
                                                bResetTimer_CalcSummary = true;
                                            }

                                            if (myData.GrossPL != (decimal)GrossPL / 1000000)
                                            {
                                                bResetTimer_CalcSummary = true;
                                            }

                                            // When the item is absent, the local holds
                                            // long.MinValue. The test then compares the stored
                                            // value with long.MinValue divided by a million, so
                                            // unless the stored value is exactly that, an absent
                                            // field also raises the flag.
                                            if (myData.FloatProfitByTrade != FloatProfitByTrade / 1000000)
                                            {
                                                bResetTimer_CalcSummary = true;
                                            }

                                            if (myData.FloatProfitByDate != FloatProfitByDate / 1000000)
                                            {
                                                bResetTimer_CalcSummary = true;
                                            }

                                            if (myData.OTEnPL != FutureProfitByDay / 1000000)
                                            {
                                                bResetTimer_CalcSummary = true;
                                            }

                                            if (myData.NetLiquidityValue != CoinEquity / 1000000)
                                            {
                                                bResetTimer_CalcSummary = true;
                                            }

                                            if (myData.Dynamic != dynamicEquity / 1000000)
                                            {
                                                bResetTimer_CalcSummary = true;
                                            }

                                            // When TotalEquity is 0, the comparison uses the raw
                                            // fallback text. Otherwise a change counts only when
                                            // the stored value is not the sentinel, so the first
                                            // fill does not restart the timers.
                                            if (tempTotalEquity == 0)
                                            {
                                                decimal temp_tempStrTotalEquity;
                                                if (decimal.TryParse(tempStrTotalEquity, out temp_tempStrTotalEquity) && myData.Dynamic_Query != temp_tempStrTotalEquity)
                                                {
                                                    bResetTimer_CalcSumMarketValue = true;
                                                }
                                            }
                                            else if (myData.Dynamic_Query != (decimal)tempTotalEquity / 1000000 && myData.Dynamic_Query != long.MinValue)
                                            {
                                                bResetTimer_CalcSumMarketValue = true;
                                            }



                                            string CurrencyToClient = rec.CurrencyToClient;
                                            string CurrencyToSystem = rec.CurrencyToSystem;

                                            myData.CurrencyToClient = CurrencyToClient;
                                            myData.CurrencyToSystem = CurrencyToSystem;

                                            // A 0 balance falls back to the text value, and an
                                            // unparseable fallback leaves the old value in place.
                                            if (temp == 0)
                                            {
                                                decimal temp_temp2;
                                                if (decimal.TryParse(temp2, out temp_temp2))
                                                {
                                                    myData.BeginningBalance = temp_temp2;
                                                }

                                            }
                                            else
                                            {
                                                // For example, 5000000000 becomes 5000, while
                                                // long.MinValue is stored unscaled as the sentinel.
                                                myData.BeginningBalance = (temp == long.MinValue) ? long.MinValue : (decimal)temp / 1000000;
                                            }

                                            myData.PreCredit = (PreCredit == long.MinValue) ? long.MinValue : (decimal)PreCredit / 1000000;
                                            myData.PreMortgage = (PreMortgage == long.MinValue) ? long.MinValue : (decimal)PreMortgage / 1000000;
                                            myData.Mortgage = (Mortgage == long.MinValue) ? long.MinValue : (decimal)Mortgage / 1000000;
                                            myData.Deposit = (Deposit == long.MinValue) ? long.MinValue : (decimal)Deposit / 1000000;
                                            myData.Withdraw = (Withdraw == long.MinValue) ? long.MinValue : (decimal)Withdraw / 1000000;

                                            if (EndingBalance == 0)
                                            {
                                                decimal temp_temp3;
                                                if (decimal.TryParse(temp3, out temp_temp3))
                                                {
                                                    myData.EndingBalance = temp_temp3;
                                                }
                                            }
                                            else
                                            {
                                                myData.EndingBalance = (EndingBalance == long.MinValue) ? long.MinValue : (decimal)EndingBalance / 1000000;
                                            }

                                            // GrossPL is written here and again, with the same
                                            // value, in the OrderManager_Jalrelor block below.
                                            myData.GrossPL = (GrossPL == long.MinValue) ? long.MinValue : (decimal)GrossPL / 1000000;
                                            myData.GrossOptionPL = (GrossOptionPL == long.MinValue) ? long.MinValue : (decimal)GrossOptionPL / 1000000;
                                            myData.Commission = (Commissions == long.MinValue) ? long.MinValue : (decimal)Commissions / 1000000;
                                            myData.CurrMargin = (CurrMargin == long.MinValue) ? long.MinValue : (decimal)CurrMargin / 1000000;
                                            myData.FrozenMargin = (FrozenMargin == long.MinValue) ? long.MinValue : (decimal)FrozenMargin / 1000000;
                                            myData.FrozenCommission = (FrozenCommission == long.MinValue) ? long.MinValue : (decimal)FrozenCommission / 1000000;
                                            myData.OptionPremium = (OptionPremium == long.MinValue) ? long.MinValue : (decimal)OptionPremium / 1000000;
                                            myData.FrozenCash = (FrozenCash == long.MinValue) ? long.MinValue : (decimal)FrozenCash / 1000000;
                                            myData.Credit = (Credit == long.MinValue) ? long.MinValue : (decimal)Credit / 1000000;


                                            myData.ReserveBalance = (ReserveBalance == long.MinValue) ? long.MinValue : (decimal)ReserveBalance / 1000000;
                                            myData.WithdrawQuota = (WithdrawQuota == long.MinValue) ? long.MinValue : (decimal)WithdrawQuota / 1000000;
                                            myData.PreMargin = (PreMargin == long.MinValue) ? long.MinValue : (decimal)PreMargin / 1000000;
                                            myData.CashIn = (CashIn == long.MinValue) ? long.MinValue : (decimal)CashIn / 1000000;
                                            myData.DeliveryMargin = (DeliveryMargin == long.MinValue) ? long.MinValue : (decimal)DeliveryMargin / 1000000;

                                            if (ExcessEquity == 0)
                                            {
                                                decimal temp_temp5;
                                                if (decimal.TryParse(temp5, out temp_temp5))
                                                {
                                                    // ExcessEquity_Query follows the BeginningBalance
                                                    // fallback rule. The displayed ExcessEquity field is
                                                    // set separately further down.
                                                    myData.ExcessEquity_Query = temp_temp5;
                                                }
                                            }
                                            else
                                            {
                                                myData.ExcessEquity_Query = (ExcessEquity == long.MinValue) ? long.MinValue : (decimal)ExcessEquity / 1000000;
                                            }

                                            if (tempTotalEquity == 0)
                                            {
                                                decimal temp_tempStrTotalEquity;
                                                if (decimal.TryParse(tempStrTotalEquity, out temp_tempStrTotalEquity))
                                                {
                                                    // Dynamic_Query is the value the market-value check
                                                    // above compared against, so the next update
                                                    // compares against this write.
                                                    myData.Dynamic_Query = temp_tempStrTotalEquity;
                                                }
                                            }
                                            else
                                            {
                                                myData.Dynamic_Query = (tempTotalEquity == long.MinValue) ? long.MinValue : (decimal)tempTotalEquity / 1000000;
                                            }

                                            // The MG_ values are written on every update. A
                                            // missing item therefore resets the field to 0 instead
                                            // of keeping the old value.
                                            myData.PreFundMortgageIn = MG_PreFundMortgageIn;
                                            myData.PreFundMortgageOut = MG_PreFundMortgageOut;
                                            myData.FundMortgageIn = MG_FundMortgageIn;
                                            myData.FundMortgageOut = MG_FundMortgageOut;
                                            myData.FundMortgageAvailable = MG_FundMortgageAvailable;
                                            myData.MortgageableFund = MG_MortgageableFund;
                                            myData.SpecProductMargin = MG_SpecProductMargin;
                                            myData.SpecProductFrozenMargin = MG_SpecProductFrozenMargin;
                                            myData.SpecProductCommission = MG_SpecProductCommission;
                                            myData.SpecProductFrozenCommission = MG_SpecProductFrozenCommission;
                                            myData.SpecProductPositionProfit = MG_SpecProductPositionProfit;
                                            myData.SpecProductCloseProfit = MG_SpecProductCloseProfit;
                                            myData.SpecProductPositionProfitByAlg = MG_SpecProductPositionProfitByAlg;
                                            myData.SpecProductExchangeMargin = MG_SpecProductExchangeMargin;

                                            // Optional fields are written only when present. A
                                            // missing value keeps what the row already had.
                                            if (FloatProfitByTrade != long.MinValue)
                                            {
                                                myData.FloatProfitByTrade = FloatProfitByTrade / 1000000;
                                            }
                                            if (FloatProfitByDate != long.MinValue)
                                            {
                                                myData.FloatProfitByDate = FloatProfitByDate / 1000000;
                                            }
                                            if (OpenTradeEquity != long.MinValue)
                                            {
                                                myData.OpenTradeEquity = OpenTradeEquity / 1000000;
                                            }
                                            if (refRisk != long.MinValue)
                                            {
                                                // For example, ReferenceRiskRate "850000" gives a
                                                // RefRisk of 0.85. An absent item keeps the previous
                                                // RefRisk.
                                                myData.RefRisk = refRisk / 1000000;
                                            }
                                            if (FutureProfitByDay != long.MinValue)
                                            {
                                                myData.OTEnPL = FutureProfitByDay / 1000000;
                                            }

                                            // The TW build shows ExcessEquity from the numeric
                                            // field. Other builds use the "TryExcessEquity" text
                                            // and keep the old value when it is missing.
                                            if (VersionType == "TW")
                                            {
                                                myData.ExcessEquity = (ExcessEquity == long.MinValue) ? long.MinValue : (decimal)ExcessEquity / 1000000;
                                            }
                                            else
                                            {
                                                if (tempExcessEquity != long.MinValue)
                                                {
                                                    myData.ExcessEquity = tempExcessEquity / 1000000;
                                                }
                                            }

                                            if (dynamicEquity != long.MinValue)
                                            {
                                                myData.Dynamic = dynamicEquity / 1000000;
                                            }
                                            if (CoinEquity != long.MinValue)
                                            {
                                                myData.NetLiquidityValue = CoinEquity / 1000000;
                                            }
                                            if (OptionPremiumCoin != long.MinValue)
                                            {
                                                myData.MVO = OptionPremiumCoin / 1000000;
                                            }
                                            if (StockReferenceMarket != long.MinValue)
                                            {
                                                myData.MVS = StockReferenceMarket / 1000000;
                                            }

                                            // Without a RiskPct from the server, the value is
                                            // computed locally from the current margin and the
                                            // unscaled dynamic equity.
                                            if (String.IsNullOrEmpty(rec.GetItemData("RiskPct")))
                                            {
                                                // When DynamicEquity was absent, dynamicEquity is
                                                // still the long.MinValue sentinel here. CalcRisk
                                                // receives it as it is, together with the raw long
                                                // CurrMargin.
                                                myData.RiskPct = Common.CalcRisk(CurrMargin, dynamicEquity);
                                            }
                                            else
                                            {
                                                var l_RiskPct = 0L;
                                                // If the field does not parse, l_RiskPct is 0 and
                                                // RiskPct is stored as 0, not as the sentinel.
                                                long.TryParse(rec.GetItemData("RiskPct"), out l_RiskPct);
                                                myData.RiskPct = (l_RiskPct == long.MinValue) ? long.MinValue : (decimal)l_RiskPct / 1000000;
                                            }

                                            var l_RiskRate = 0L;
                                            // RiskRate has no presence check. A missing or
                                            // unparseable item gives 0, and 0 is stored.
                                            long.TryParse(rec.GetItemData("RiskRate"), out l_RiskRate);
                                            myData.RiskRate = (l_RiskRate == long.MinValue) ? long.MinValue : (decimal)l_RiskRate / 1000000;

                                            if (BondNetMarketValue != long.MinValue)
                                            {
                                                myData.BondNetMarketValue = BondNetMarketValue / 1000000;
                                            }
                                            if (GrossAssetValue != long.MinValue)
                                            {
                                                myData.GrossAssetValue = GrossAssetValue / 1000000;
                                            }
                                            if (SHPurchaseLimitAmt != long.MinValue)
                                            {
                                                myData.SHPurchaseLimitAmt = SHPurchaseLimitAmt / 1000000;
                                            }
                                            if (SHPurchaseLimitAmtRest != long.MinValue)
                                            {
                                                myData.SHPurchaseLimitAmtRest = SHPurchaseLimitAmtRest / 1000000;
                                            }
                                            if (SZPurchaseLimitAmt != long.MinValue)
                                            {
                                                myData.SZPurchaseLimitAmt = SZPurchaseLimitAmt / 1000000;
                                            }
                                            if (SZPurchaseLimitAmtRest != long.MinValue)
                                            {
                                                myData.SZPurchaseLimitAmtRest = SZPurchaseLimitAmtRest / 1000000;
                                            }
                                            if (StockMarketValue != long.MinValue)
                                            {
                                                myData.StockMarketValue = StockMarketValue / 1000000;
                                            }

                                            // OB is rewritten in its normalised form on every
                                            // update. A row found by the raw-OB key thus ends up
                                            // with the same OB that the list scan compares.
                                            myData.OB = OB;

                                            // This extra field set applies only when
                                            // OrderManager_Jalrelor is "1". Some of its values
                                            // overwrite ones set above, such as ExerciseIncome,
                                            // UPLForOptions, MarginExcess and ExcessEquity.
                                            if (OrderManager_Jalrelor == "1")
                                            {
                                                decimal d_NetPL = (decimal)rec.NetPL;
                                                myData.NetPL = (d_NetPL == long.MinValue) ? long.MinValue : d_NetPL / 1000000;

                                                decimal d_ExchangeClearinigFee = (decimal)rec.ExchangeClearinigFee;
                                                myData.ExchangeClearinigFee = (d_ExchangeClearinigFee == long.MinValue) ? long.MinValue : d_ExchangeClearinigFee / 1000000;

                                                string TransactTime = "";
                                                try
                                                {
                                                    // In this path the time is formatted without the
                                                    // UTC-to-local conversion used in the TW block.
                                                    TransactTime = string.Format("{0:00}:{1:00}:{2:00}", rec.TransactTime / 10000 % 100, rec.TransactTime / 100 % 100, rec.TransactTime % 100);
                                                }
                                                catch (Exception)
                                                {
                                                    TransactTime = "";
                                                }
                                                myData.TransactTime = TransactTime;
                                                myData.LoginID = rec.LoginID;
                                                myData.UserName = rec.UserName;
                                                var l_TransactDate = rec.TransactDate;
                                                // TransactDate is shown as its plain number text, or
                                                // "-" for the sentinel. It is not split into parts
                                                // here.
                                                myData.TransactDate = (l_TransactDate != long.MinValue) ? ((decimal)l_TransactDate).ToString() : "-";

                                                decimal d_CashActivity = (decimal)rec.CashActivity;
                                                myData.CashActivity = (d_CashActivity == long.MinValue) ? long.MinValue : d_CashActivity / 1000000;

                                                decimal d_OptionNetMarketValue = (decimal)rec.OptionNetMarketValue;
                                                myData.OptionNetMarketValue = (d_OptionNetMarketValue == long.MinValue) ? long.MinValue : d_OptionNetMarketValue / 1000000;

                                                decimal d_InitialMarginRequirement = (decimal)rec.InitialMarginRequirement;
                                                myData.InitialMarginRequirement = (d_InitialMarginRequirement == long.MinValue) ? long.MinValue : d_InitialMarginRequirement / 1000000;

                                                decimal d_PreDeposit = (decimal)rec.PreDeposit;
                                                myData.PreDeposit = (d_PreDeposit == long.MinValue) ? long.MinValue : d_PreDeposit / 1000000;

                                                decimal d_ExchangeMargin = (decimal)rec.ExchangeMargin;
                                                myData.ExchangeMargin = (d_ExchangeMargin == long.MinValue) ? long.MinValue : d_ExchangeMargin / 1000000;

                                                decimal d_ExerciseIncome = (decimal)rec.ExerciseIncome;
                                                myData.ExerciseIncome = (d_ExerciseIncome == long.MinValue) ? long.MinValue : d_ExerciseIncome / 1000000;

                                                decimal d_BrokerageFee = (decimal)rec.BrokerageFee;
                                                myData.BrokerageFee = (d_BrokerageFee == long.MinValue) ? long.MinValue : d_BrokerageFee / 1000000;

                                                decimal d_AccountValueAtMarket = (decimal)rec.AccountValueAtMarket;
                                                myData.AccountValueAtMarket = (d_AccountValueAtMarket == long.MinValue) ? long.MinValue : d_AccountValueAtMarket / 1000000;

                                                decimal d_ExchangeDeliveryMargin = (decimal)rec.ExchangeDeliveryMargin;
                                                myData.ExchangeDeliveryMargin = (d_ExchangeDeliveryMargin == long.MinValue) ? long.MinValue : d_ExchangeDeliveryMargin / 1000000;

                                                decimal d_CurrencyConversionRate = (decimal)rec.CurrencyConversionRate;
                                                // CurrencyConversionRate is stored as text without
                                                // scaling, or as "-" for the sentinel.
                                                myData.CurrencyConversionRate = (d_CurrencyConversionRate != long.MinValue) ? d_CurrencyConversionRate.ToString() : "-";

                                                decimal d_IncomeBalance = (decimal)rec.IncomeBalance;
                                                myData.IncomeBalance = (d_IncomeBalance == long.MinValue) ? long.MinValue : d_IncomeBalance / 1000000;

                                                decimal d_Interest = (decimal)rec.Interest;
                                                myData.Interest = (d_Interest == long.MinValue) ? long.MinValue : d_Interest / 1000000;

                                                decimal d_InterestBase = (decimal)rec.InterestBase;
                                                myData.InterestBase = (d_InterestBase == long.MinValue) ? long.MinValue : d_InterestBase / 1000000;

                                                decimal d_ConvertedAccountValueAtMkt = (decimal)rec.ConvertedAccountValueAtMkt;
                                                myData.ConvertedAccountValueAtMkt = (d_ConvertedAccountValueAtMkt == long.MinValue) ? long.MinValue : d_ConvertedAccountValueAtMkt / 1000000;

                                                decimal d_UPLForOptions = 0;
                                                decimal.TryParse(rec.GetItemData("UPLForOptions"), out d_UPLForOptions);
                                                // UPLForOptions is parsed here with no presence
                                                // check. A missing item therefore writes 0,
                                                // replacing any value the TW block set above.
                                                myData.UPLForOptions = (d_UPLForOptions == long.MinValue) ? long.MinValue : d_UPLForOptions / 1000000;

                                                decimal d_LongOptionNetMarketValue = 0;
                                                decimal.TryParse(rec.GetItemData("LongOptionNetMarketValue"), out d_LongOptionNetMarketValue);
                                                myData.LongOptionNetMarketValue = (d_LongOptionNetMarketValue == long.MinValue) ? long.MinValue : d_LongOptionNetMarketValue / 1000000;

                                                decimal d_ShortOptionNetMarketValue = 0;
                                                decimal.TryParse(rec.GetItemData("ShortOptionNetMarketValue"), out d_ShortOptionNetMarketValue);
                                                myData.ShortOptionNetMarketValue = (d_ShortOptionNetMarketValue == long.MinValue) ? long.MinValue : d_ShortOptionNetMarketValue / 1000000;

                                                decimal d_MarginExcess = 0;
                                                decimal.TryParse(rec.GetItemData("MarginExcess"), out d_MarginExcess);
                                                myData.MarginExcess = (d_MarginExcess == long.MinValue) ? long.MinValue : d_MarginExcess / 1000000;

                                                decimal d_AdjustedEquity = 0;
                                                decimal.TryParse(rec.GetItemData("AdjustedEquity"), out d_AdjustedEquity);
                                                myData.AdjustedEquity = (d_AdjustedEquity == long.MinValue) ? long.MinValue : d_AdjustedEquity / 1000000;

                                                decimal d_ExchangeRate = 0;
                                                decimal.TryParse(rec.GetItemData("ExchangeRate"), out d_ExchangeRate);
                                                // ExchangeRate text that is missing or fails to
                                                // parse gives 0, so the row shows "0" rather than
                                                // "-". Only a text that parses to exactly
                                                // long.MinValue shows "-".
                                                myData.ExchangeRate = (d_ExchangeRate != long.MinValue) ? d_ExchangeRate.ToString() : "-";

                                                decimal d_DayTradeMargin = 0;
                                                decimal.TryParse(rec.GetItemData("_DayTradeMargin"), out d_DayTradeMargin);
                                                myData.DayTradeMargin = (d_DayTradeMargin == long.MinValue) ? long.MinValue : d_DayTradeMargin / 1000000;

                                                decimal d_EFTXMargin = 0;
                                                decimal.TryParse(rec.GetItemData("EFTXMargin"), out d_EFTXMargin);
                                                myData.EFTXMargin = (d_EFTXMargin == long.MinValue) ? long.MinValue : d_EFTXMargin / 1000000;

                                                decimal d_WithholdPremiun = 0;
                                                decimal.TryParse(rec.GetItemData("WithholdPremiun"), out d_WithholdPremiun);
                                                myData.WithholdPremiun = (d_WithholdPremiun == long.MinValue) ? long.MinValue : d_WithholdPremiun / 1000000;

                                                decimal d_PreTotalEquity = 0;
                                                decimal.TryParse(rec.GetItemData("PreTotalEquity"), out d_PreTotalEquity);
                                                myData.PreTotalEquity = (d_PreTotalEquity == long.MinValue) ? long.MinValue : d_PreTotalEquity / 1000000;

                                                decimal d_ToatlRiskInterests_Night = 0;
                                                decimal.TryParse(rec.GetItemData("ToatlRiskInterests_Night"), out d_ToatlRiskInterests_Night);
                                                myData.ToatlRiskInterests_Night = (d_ToatlRiskInterests_Night == long.MinValue) ? long.MinValue : d_ToatlRiskInterests_Night / 1000000;

                                                decimal d_OpenFutureEquity_Night = 0;
                                                decimal.TryParse(rec.GetItemData("OpenFutureEquity_Night"), out d_OpenFutureEquity_Night);
                                                myData.OpenFutureEquity_Night = (d_OpenFutureEquity_Night == long.MinValue) ? long.MinValue : d_OpenFutureEquity_Night / 1000000;

                                                decimal d_RiskInterests_Night = 0;
                                                decimal.TryParse(rec.GetItemData("RiskInterests_Night"), out d_RiskInterests_Night);
                                                myData.RiskInterests_Night = (d_RiskInterests_Night == long.MinValue) ? long.MinValue : d_RiskInterests_Night / 1000000;

                                                myData.GrossPL = (GrossPL == long.MinValue) ? long.MinValue : (decimal)GrossPL / 1000000;

                                                decimal d_MsgEquity = 0;
                                                if (rec.GetItemData("MsgEquity") != "" && rec.GetItemData("MsgEquity") != long.MinValue.ToString())
                                                {
                                                    decimal.TryParse(rec.GetItemData("MsgEquity"), out d_MsgEquity);
                                                    // Equity is written only when MsgEquity is present.
                                                    // A present text that fails to parse writes 0.
                                                    myData.Equity = d_MsgEquity / 1000000;
                                                }

                                                decimal d_MsgExcessEquity = 0;
                                                if (rec.GetItemData("MsgExcessEquity") != "" && rec.GetItemData("MsgExcessEquity") != long.MinValue.ToString())
                                                {
                                                    decimal.TryParse(rec.GetItemData("MsgExcessEquity"), out d_MsgExcessEquity);
                                                    // When present, MsgExcessEquity replaces the
                                                    // ExcessEquity value chosen above by build type.
                                                    myData.ExcessEquity = d_MsgExcessEquity / 1000000;
                                                }

                                                // Outside the TW build, MarginExcess is replaced
                                                // with MaintenanceMarginRequirement when that field
                                                // is present.
                                                if ((VersionType != "TW"))
                                                {
                                                    decimal d_MsgMarginExcess = 0;
                                                    if (rec.GetItemData("MaintenanceMarginRequirement") != "" && rec.GetItemData("MaintenanceMarginRequirement") != long.MinValue.ToString())
                                                    {
                                                        decimal.TryParse(rec.GetItemData("MaintenanceMarginRequirement"), out d_MsgMarginExcess);
                                                        myData.MarginExcess = d_MsgMarginExcess / 1000000;
                                                    }
                                                }

                                                decimal d_MsgTotalEquity = 0;
                                                if (rec.GetItemData("MsgTotalEquity") != "" && rec.GetItemData("MsgTotalEquity") != long.MinValue.ToString())
                                                {
                                                    decimal.TryParse(rec.GetItemData("MsgTotalEquity"), out d_MsgTotalEquity);
                                                    // SumEquity is set only from MsgTotalEquity, and
                                                    // only in this block.
                                                    myData.SumEquity = d_MsgTotalEquity / 1000000;
                                                }

                                                decimal d_MsgMarginLevel = 0;
                                                if (rec.GetItemData("MsgMarginLevel") != "" && rec.GetItemData("MsgMarginLevel") != long.MinValue.ToString())
                                                {
                                                    decimal.TryParse(rec.GetItemData("MsgMarginLevel"), out d_MsgMarginLevel);
                                                    // Risk is stored as text. For example, 1200000 gives
                                                    // "1.2".
                                                    myData.Risk = (d_MsgMarginLevel / 1000000).ToString();
                                                }

                                                decimal d_MsgOpenTradeEquity = 0;
                                                if (rec.GetItemData("MsgOpenTradeEquity") != "" && rec.GetItemData("MsgOpenTradeEquity") != long.MinValue.ToString())
                                                {
                                                    string strMsgOpenTradeEquity = rec.GetItemData("MsgOpenTradeEquity");
                                                    decimal.TryParse(strMsgOpenTradeEquity, out d_MsgOpenTradeEquity);
                                                    // When present, MsgOpenTradeEquity replaces the
                                                    // FloatProfitByTrade set earlier. The change check
                                                    // above compared the earlier value, so this
                                                    // replacement on its own does not raise
                                                    // bResetTimer_CalcSummary.
                                                    myData.FloatProfitByTrade = d_MsgOpenTradeEquity / 1000000;
                                                }
                                            }
                                            // These fields are stored as parsed and are not scaled
                                            // by a million, unlike most of the fields above.
                                            if (rec.GetItemData("HEDGE_EXCH_RISK_DEGREE") != "" && rec.GetItemData("HEDGE_EXCH_RISK_DEGREE") != long.MinValue.ToString())
                                            {
                                                string strTemp_HEDGE_EXCH_RISK_DEGREE = rec.GetItemData("HEDGE_EXCH_RISK_DEGREE");
                                                decimal temp_HEDGE_EXCH_RISK_DEGREE;
                                                decimal.TryParse(strTemp_HEDGE_EXCH_RISK_DEGREE, out temp_HEDGE_EXCH_RISK_DEGREE);
                                                myData.HEDGE_EXCH_RISK_DEGREE = temp_HEDGE_EXCH_RISK_DEGREE;
                                            }

                                            if (rec.GetItemData("COMB_BAIL_BALANCE") != "" && rec.GetItemData("COMB_BAIL_BALANCE") != long.MinValue.ToString())
                                            {
                                                string strTemp_COMB_BAIL_BALANCE = rec.GetItemData("COMB_BAIL_BALANCE");
                                                decimal temp_COMB_BAIL_BALANCE;
                                                decimal.TryParse(strTemp_COMB_BAIL_BALANCE, out temp_COMB_BAIL_BALANCE);
                                                myData.COMB_BAIL_BALANCE = temp_COMB_BAIL_BALANCE; ;
                                            }

                                            if (rec.GetItemData("SPLIT_MARGIN") != "" && rec.GetItemData("SPLIT_MARGIN") != long.MinValue.ToString())
                                            {
                                                string strTemp_SPLIT_MARGIN = rec.GetItemData("SPLIT_MARGIN");
                                                decimal temp_SPLIT_MARGIN;
                                                decimal.TryParse(strTemp_SPLIT_MARGIN, out temp_SPLIT_MARGIN);
                                                myData.SPLIT_MARGIN = temp_SPLIT_MARGIN;
                                            }
                                            if (rec.GetItemData("SHORT_BALANCE") != "" && rec.GetItemData("SHORT_BALANCE") != long.MinValue.ToString())
                                            {
                                                string strTemp_SHORT_BALANCE = rec.GetItemData("SHORT_BALANCE");
                                                decimal temp_SHORT_BALANCE;
                                                decimal.TryParse(strTemp_SHORT_BALANCE, out temp_SHORT_BALANCE);
                                                myData.SHORT_BALANCE = temp_SHORT_BALANCE;
                                            }

                                            string OPTRISK_TYPE = rec.GetItemData("OPTRISK_TYPE");
                                            if (string.IsNullOrEmpty(OPTRISK_TYPE))
                                            {
                                                OPTRISK_TYPE = "-";
                                            }
                                            // OPTRISK_TYPE always gets a value: the item text, or
                                            // "-" when the text is null or empty.
                                            myData.OPTRISK_TYPE = OPTRISK_TYPE;

                                            if (rec.GetItemData("PnL") != "" && rec.GetItemData("PnL") != long.MinValue.ToString())
                                            {
                                                string strPnL = rec.GetItemData("PnL");
                                                decimal temp_PnL;
                                                decimal.TryParse(strPnL, out temp_PnL);
                                                // PnL, TdBSPnL and EstCommission are scaled by a
                                                // million. Each keeps its old value when the item is
                                                // absent or holds the sentinel text.
                                                myData.PnL = temp_PnL / 1000000;
                                            }

                                            if (rec.GetItemData("TdBSPnL") != "" && rec.GetItemData("TdBSPnL") != long.MinValue.ToString())
                                            {
                                                string strTdBSPnL = rec.GetItemData("TdBSPnL");
                                                decimal temp_TdBSPnL;
                                                decimal.TryParse(strTdBSPnL, out temp_TdBSPnL);
                                                myData.TdBSPnL = temp_TdBSPnL / 1000000;
                                            }

                                            if (rec.GetItemData("EstCommission") != "" && rec.GetItemData("EstCommission") != long.MinValue.ToString())
                                            {
                                                string strEstCommission = rec.GetItemData("EstCommission");
                                                decimal temp_EstCommission;
                                                decimal.TryParse(strEstCommission, out temp_EstCommission);
                                                myData.EstCommission = temp_EstCommission / 1000000;
                                            }

                                            decimal MVO = 0;
                                            if (Common.m_dict_AccMVO.ContainsKey(myData.BrokerID + "-" + myData.Account + "-" + myData.CurrencyToSystem))
                                            {
                                                MVO = Common.m_dict_AccMVO[myData.BrokerID + "-" + myData.Account + "-" + myData.CurrencyToSystem];
                                            }

                                            decimal MVS = 0;
                                            if (Common.m_dict_AccMVS.ContainsKey(myData.BrokerID + "-" + myData.Account + "-" + myData.CurrencyToSystem))
                                            {
                                                MVS = Common.m_dict_AccMVS[myData.BrokerID + "-" + myData.Account + "-" + myData.CurrencyToSystem];
                                            }

                                            // itemCount is at least 0 for every record reached
                                            // inside this loop, so a margin update message is sent
                                            // for each currency record.
                                            if (itemCount >= 0)
                                            {
                                                // The parameter is
                                                // "BrokerID-Account-CurrencyToClient" built from the
                                                // record, not from AccMask, for example
                                                // "B1-100-USD".
                                                Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, rec.BrokerID + "-" + rec.Account + "-" + rec.CurrencyToClient, "OrderManager_AccountMarginUpdate");
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }

                                    // Changes in total equity restart all three market-value
                                    // timers together.
                                    if (bResetTimer_CalcSumMarketValue)
                                    {
                                        StartTimer_CalcSumMarketValue();
                                        StartTimer_CalcNetMarketValue();
                                        StartTimer_CalcPositionLeverageRatio();
                                    }

                                    if (bResetTimer_CalcSummary)
                                    {
                                        // This is the same message that the ACCOUNT branch sends
                                        // at its end.
                                        Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_MarginDataSumChange");
                                    }

                                    // A non-negative count means the query finished, so this
                                    // account stops showing as loading. -200 means the query
                                    // failed and the failure window is shown, but only if the
                                    // account was still marked as loading.
                                    if (itemCount >= 0)
                                    {
                                        if (list_showLoading_margin.Contains(AccMask))
                                        {
                                            list_showLoading_margin.Remove(AccMask);
                                            Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "list_showLoading_margin remove acc=" + AccMask);
                                        }

                                        if (list_showLoading_margin.Count == 0)
                                        {
                                            // MarginReloadOK goes out whenever no account is still
                                            // loading margin data, even if this AccMask was never
                                            // in the list.
                                            Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_MarginReloadOK");
                                        }
                                    }
                                    else if (itemCount == -200)
                                    {
                                        if (list_showLoading_margin.Contains(AccMask))
                                        {
                                            list_showLoading_margin.Remove(AccMask);
                                            Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "list_showLoading_margin remove acc=" + AccMask);

                                            Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, (int)Define.SHOW_MSG_TYPE.QUERY_MARGIN, "OrderManager_ShowQueryMarginFailMsgWindow");
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }
                        break;

                        // Exercise-request updates arrive here. Each request is merged into
                        // dict_exerciseData by account and request reference.
                        case Define.ACCOUNT_DATA_TYPE_EXERCISE_STATUS:
                            {
                                Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, ".............ACCOUNT_DATA_TYPE_EXERCISE_STATUS itemCount=" + itemCount + " AccMash=" + AccMask);

                                if ((AccMask == "")) break;

                                // Nothing happens for a zero or negative itemCount. This branch
                                // never removes exercise requests; only the account prune does.
                                if ((itemCount > 0))
                                {
                                    // One wrapper object is reused across events. Each
                                    // GetAccountData call refills it before any field is read.
                                    if (exercise == null)
                                        exercise = new TCTradeWrapperAPILib.ADIExerciseStatus();

                                    List<ExerciseData> list = new List<ExerciseData>();

                                    int i2 = 0;
                                    // i2 is incremented after the try, outside it. A record that
                                    // throws is therefore stepped past and not read again.
                                    while ((i2 < itemCount))
                                    {
                                        try
                                        {
                                            // iRst is not read. The fields below are read from
                                            // exercise after every call, whatever it returned.
                                            int iRst = TradeAPI.GetAccountData(dataType, i2, AccMask, exercise);
                                            string s_Symbol = exercise.GetItemData("Symbol");
                                            string s_RequestID = exercise.GetItemData("RequestID");
                                            string s_LoginID = exercise.GetItemData("LoginID");
                                            string s_UserName = exercise.GetItemData("UserName");
                                            string s_BrokerID = exercise.GetItemData("BrokerID");
                                            string s_BrokerName = exercise.GetItemData("BrokerName");
                                            string s_Account = exercise.GetItemData("Account");
                                            string s_AccountName = exercise.GetItemData("AccountName");
                                            string s_Volume = exercise.GetItemData("Volume");
                                            string s_OffsetFlag = exercise.GetItemData("OffsetFlag");
                                            string s_HedgeFlag = exercise.GetItemData("HedgeFlag");
                                            string s_ActionType = exercise.GetItemData("ActionType");
                                            string s_PosiDirection = exercise.GetItemData("PosiDirection");
                                            string s_ReservePositionFlag = exercise.GetItemData("ReservePositionFlag");
                                            string s_CloseFlag = exercise.GetItemData("CloseFlag");
                                            string s_ExchangeID = exercise.GetItemData("ExchangeID");
                                            string s_ExchangeInstID = exercise.GetItemData("ExchangeInstID");
                                            string s_TradingDay = exercise.GetItemData("TradingDay");
                                            string s_SettlementID = exercise.GetItemData("SettlementID");
                                            string s_InsertDate = exercise.GetItemData("InsertDate");
                                            string s_InsertTime = exercise.GetItemData("InsertTime");
                                            string s_CancelTime = exercise.GetItemData("CancelTime");
                                            string s_ExecResult = exercise.GetItemData("ExecResult");
                                            string s_StatusMsg = exercise.GetItemData("StatusMsg");
                                            string s_ExecOrderSysID = exercise.GetItemData("ExecOrderSysID");
                                            string s_ExecStatus = exercise.GetItemData("ExecStatus");
                                            string s_UpdateTime = exercise.GetItemData("UpdateTime");
                                            // This line depends on the instrument lookup returning
                                            // an object for the symbol. If the lookup throws, the
                                            // catch below logs it and this record is skipped.
                                            string s_SetPRIADJ = TCoreAPI.Util.GetInstrumentInfo(s_Symbol).SetPRIADJ;
                                            string s_SelfCloseFlag = exercise.GetItemData("SelfCloseFlag");
                                            string s_SymbolA = exercise.GetItemData("SymbolA");
                                            string s_SymbolB = exercise.GetItemData("SymbolB");
                                            string s_SpreadType = exercise.GetItemData("SpreadType");
                                            string s_SpreadTypeString = exercise.GetItemData("SpreadTypeString");
                                            string s_ProductID = exercise.GetItemData("ProductID");
                                            string s_UnderlyingInstrID = exercise.GetItemData("UnderlyingInstrID");
                                            string s_IsOffset = exercise.GetItemData("IsOffset");
                                            string s_SelfCloseRef = exercise.GetItemData("SelfCloseRef");

                                            string iInsertDate = "";
                                            string iInsertTime = "";

                                            // Times with no colon and up to 6 digits are packed
                                            // HHMMSS, so 93015 becomes "09:30:15". Other text is
                                            // passed on as it is.
                                            if (s_InsertTime != "" && s_InsertTime.Length <= 6 && s_InsertTime.IndexOf(':') < 0)
                                            {
                                                int i_InsertTime = 0;
                                                if (int.TryParse(s_InsertTime, out i_InsertTime))
                                                {
                                                    iInsertTime = string.Format("{0:00}:{1:00}:{2:00}", i_InsertTime / 10000 % 100, i_InsertTime / 100 % 100, i_InsertTime % 100);
                                                }
                                            }
                                            else
                                            {
                                                iInsertTime = s_InsertTime;
                                            }

                                            // An 8-digit yyyymmdd date is reformatted to
                                            // "yyyy/MM/dd", an empty date becomes "-", and
                                            // anything else is kept as it is.
                                            if (s_InsertDate.Length >= 8)
                                            {
                                                iInsertDate = s_InsertDate.Substring(0, 4) + "/" + s_InsertDate.Substring(4, 2) + "/" + s_InsertDate.Substring(6, 2);
                                            }
                                            else if (s_InsertDate == "")
                                            {
                                                iInsertDate = "-";
                                            }
                                            else
                                            {
                                                iInsertDate = s_InsertDate;
                                            }

                                            if (iInsertDate != "" && iInsertDate != "-")
                                            {
                                                try
                                                {
                                                    // Only a 10-character "yyyy/MM/dd" date is joined
                                                    // with the time and converted from UTC to local
                                                    // time, so the date can roll over with the time. If
                                                    // parsing fails, only the time is cleared.
                                                    if (iInsertDate.Length == 10)
                                                    {
                                                        // For example, with a local offset of +8 hours, a
                                                        // UTC time of 20:00:00 becomes 04:00:00, and the
                                                        // date moves forward by one day.
                                                        DateTime _dt = DateTime.SpecifyKind(DateTime.Parse(iInsertDate + " " + iInsertTime), DateTimeKind.Utc);
                                                        DateTime local_dt = _dt.ToLocalTime();
                                                        iInsertDate = local_dt.ToString("yyyy/MM/dd");
                                                        iInsertTime = local_dt.ToString("HH:mm:ss");
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    iInsertTime = "";
                                                }
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    // Without a date, only the time is converted from
                                                    // UTC to local, using today's date.
                                                    iInsertDate = "-";
                                                    DateTime _dt = DateTime.SpecifyKind(DateTime.Parse(iInsertTime), DateTimeKind.Utc);
                                                    DateTime local_dt = _dt.ToLocalTime();
                                                    iInsertTime = local_dt.ToString("HH:mm:ss");
                                                }
                                                catch (Exception)
                                                {
                                                    // If iInsertTime is empty, Parse throws, so the time
                                                    // stays empty and the date stays "-".
                                                    iInsertTime = "";
                                                }
                                            }

                                            // UpdateTime follows the InsertTime packing rule but
                                            // rewrites s_UpdateTime in place. A short non-numeric
                                            // text is passed to Parse unchanged.
                                            if (s_UpdateTime != "" && s_UpdateTime.Length <= 6 && s_UpdateTime.IndexOf(':') < 0)
                                            {
                                                int i_UpdateTime = 0;
                                                if (int.TryParse(s_UpdateTime, out i_UpdateTime))
                                                {
                                                    s_UpdateTime = string.Format("{0:00}:{1:00}:{2:00}", i_UpdateTime / 10000 % 100, i_UpdateTime / 100 % 100, i_UpdateTime % 100);

                                                }
                                            }

                                            string UpdateTime = "";
                                            if (s_UpdateTime != "")
                                            {
                                                try
                                                {
                                                    // The converted time is kept only if the parse
                                                    // succeeds. Otherwise UpdateTime stays empty, even
                                                    // when s_UpdateTime held text.
                                                    DateTime _dt = DateTime.SpecifyKind(DateTime.Parse(s_UpdateTime), DateTimeKind.Utc);
                                                    DateTime local_dt = _dt.ToLocalTime();
                                                    UpdateTime = local_dt.ToString("HH:mm:ss");
                                                }
                                                catch (Exception)
                                                {
                                                    UpdateTime = "";
                                                }
                                            }

                                            string iCancelTime = "";
                                            // CancelTime goes through the same two steps as
                                            // UpdateTime: a short numeric value is unpacked, and
                                            // the result is converted from UTC to local time.
                                            if (s_CancelTime != "" && s_CancelTime.Length <= 6 && s_CancelTime.IndexOf(':') < 0)
                                            {
                                                int i_CancelTime = 0;
                                                if (int.TryParse(s_CancelTime, out i_CancelTime))
                                                {
                                                    s_CancelTime = string.Format("{0:00}:{1:00}:{2:00}", i_CancelTime / 10000 % 100, i_CancelTime / 100 % 100, i_CancelTime % 100);

                                                }
                                            }

                                            string CancelTime = "";
                                            if (s_CancelTime != "")
                                            {
                                                try
                                                {
                                                    DateTime _dt = DateTime.SpecifyKind(DateTime.Parse(s_CancelTime), DateTimeKind.Utc);
                                                    DateTime local_dt = _dt.ToLocalTime();
                                                    CancelTime = local_dt.ToString("HH:mm:ss");
                                                }
                                                catch (Exception)
                                                {
                                                    CancelTime = "";
                                                }
                                            }


                                            // The record is built from the raw fields plus the
                                            // converted date and times. SetPRIADJ comes from the
                                            // instrument lookup above.
                                            ExerciseData edata = new ExerciseData(s_LoginID, s_UserName, s_BrokerID, s_BrokerName, s_Account, s_AccountName, s_Symbol, s_Volume, s_OffsetFlag, s_HedgeFlag, s_ActionType, s_PosiDirection, s_ReservePositionFlag, s_CloseFlag, s_RequestID, s_ExchangeID, s_ExchangeInstID, s_TradingDay, s_SettlementID, iInsertDate, iInsertTime, CancelTime, s_ExecResult, s_StatusMsg, s_ExecOrderSysID, s_ExecStatus, UpdateTime, s_SetPRIADJ, s_SelfCloseFlag, s_SymbolA, s_SymbolB, s_SpreadType, s_SpreadTypeString, s_ProductID, s_IsOffset, s_SelfCloseRef, s_UnderlyingInstrID);

                                            // The key is "AccMask,RequestID", or
                                            // "AccMask,SelfCloseRef" when a self-close reference
                                            // exists. The account prune relies on the part before
                                            // the first comma being the account key.
                                            string key = AccMask + "," + s_RequestID;
                                            // For example, AccMask "B1-100" with RequestID "7"
                                            // gives "B1-100,7". If SelfCloseRef is "S9", the key
                                            // becomes "B1-100,S9" instead.
                                            if (!String.IsNullOrEmpty(s_SelfCloseRef))
                                            {
                                                key = AccMask + "," + s_SelfCloseRef;
                                            }

                                            // An existing entry is updated field by field instead
                                            // of replaced. The object already in exerciseDatas,
                                            // and in any view bound to it, therefore shows the
                                            // change.
                                            if (Common.dict_exerciseData.ContainsKey(key))
                                            {
                                                // Some fields are not copied here, such as the
                                                // account and broker values, SymbolA, SymbolB, the
                                                // spread type, ProductID and UnderlyingInstrID. They
                                                // keep the values from the first record stored for
                                                // this key.
                                                Common.dict_exerciseData[key].Volume = edata.Volume;
                                                Common.dict_exerciseData[key].ActionType = edata.ActionType;
                                                Common.dict_exerciseData[key].InsertDate = edata.InsertDate;
                                                Common.dict_exerciseData[key].InsertTime = edata.InsertTime;
                                                Common.dict_exerciseData[key].CancelTime = edata.CancelTime;
                                                Common.dict_exerciseData[key].ExecResult = edata.ExecResult;
                                                Common.dict_exerciseData[key].StatusMsg = edata.StatusMsg;
                                                Common.dict_exerciseData[key].ExecOrderSysID = edata.ExecOrderSysID;
                                                Common.dict_exerciseData[key].ExecStatus = edata.ExecStatus;
                                                Common.dict_exerciseData[key].UpdateTime = edata.UpdateTime;
                                                Common.dict_exerciseData[key].SelfCloseFlag = edata.SelfCloseFlag;
                                                Common.dict_exerciseData[key].Symbol = edata.Symbol;
                                                Common.dict_exerciseData[key].OffsetFlag = edata.OffsetFlag;
                                                Common.dict_exerciseData[key].HedgeFlag = edata.HedgeFlag;
                                                Common.dict_exerciseData[key].PosiDirection = edata.PosiDirection;
                                                Common.dict_exerciseData[key].ReservePositionFlag = edata.ReservePositionFlag;
                                                Common.dict_exerciseData[key].CloseFlag = edata.CloseFlag;
                                                Common.dict_exerciseData[key].RequestID = edata.RequestID;
                                                Common.dict_exerciseData[key].ExchangeID = edata.ExchangeID;
                                                Common.dict_exerciseData[key].ExchangeInstID = edata.ExchangeInstID;
                                                Common.dict_exerciseData[key].TradingDay = edata.TradingDay;
                                                Common.dict_exerciseData[key].SettlementID = edata.SettlementID;
                                                Common.dict_exerciseData[key].SetPRIADJ = edata.SetPRIADJ;
                                                Common.dict_exerciseData[key].IsOffset = edata.IsOffset;
                                                Common.dict_exerciseData[key].SelfCloseRef = edata.SelfCloseRef;
                                            }
                                            else
                                            {
                                                Common.dict_exerciseData[key] = edata;

                                                // New requests go on top of the list at ContextIdle
                                                // priority. The dictionary entry is set first, so a
                                                // second update for the same key before that runs
                                                // updates this same object.
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                                                {
                                                    Common.exerciseDatas.Insert(0, edata);
                                                }));
                                            }

                                            list.Add(edata);
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }

                                        i2++;
                                    }
                                }
                            }
                            break;

                        // A closed-position snapshot arrives for one account. All its rows are
                        // replaced, and then the summary for that account is rebuilt.
                        case Define.ACCOUNT_DATA_TYPE_CLOSED_POSITION:
                            {
                                // AccMask is not added to this log text, so only the label
                                // appears.
                                Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "[DequeueOnAccountUpdate] dataType=" + dataType + " AccMask=" + " itemCount=" + itemCount);

                                // An empty AccMask ends the case before the view is deleted, so
                                // the event changes nothing.
                                if ((AccMask == "")) break;

                                try
                                {
                                    // The view is deleted before the list is cleared and recreated
                                    // at ContextIdle priority afterwards, so the grid is not
                                    // redrawn for each removed row.
                                    Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, DispatcherPriority.Normal, "OrderManager_ClosedPositionData_DeleteView");
                                    // The lock covers only this removal pass. Each row added below
                                    // takes the lock again on its own.
                                    lock (Common.closedPositionDatas)
                                    {
                                        if (Common.closedPositionDatas != null)
                                        {
                                            foreach (ClosedPositionData posData in Common.closedPositionDatas.Cast<ClosedPositionData>().ToList())
                                            {
                                                // Null entries are removed along with this account's
                                                // rows.
                                                if (posData == null)
                                                {
                                                    Common.closedPositionDatas.Remove(posData);
                                                }
                                                else
                                                {
                                                    // For example, AccMask "B1-100" removes only rows
                                                    // with BrokerID "B1" and Account "100". Rows of
                                                    // other accounts stay.
                                                    if ((posData.BrokerID + "-" + posData.Account == AccMask))
                                                    {
                                                        Common.closedPositionDatas.Remove(posData);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // The loop runs from the last index to the first.
                                    for (int i2 = itemCount - 1; 0 <= i2; i2 += -1)
                                    {
                                        try
                                        {
                                            if ((AccMask == ""))
                                            {
                                                continue;
                                            }
                                            TCTradeWrapperAPILib.ADIFutureClosedPosition data = new TCTradeWrapperAPILib.ADIFutureClosedPosition();
                                            // The return value is not read. The fields are taken
                                            // from data as the call left them.
                                            int iRst = TradeAPI.GetAccountData(dataType, i2, AccMask, data);
                                            string s_Account = data.Account;
                                            string s_AccountName = data.AccountName;
                                            string s_BrokerID = data.BrokerID;
                                            string s_BrokerName = data.BrokerName;
                                            // Closed-position amounts are scaled by
                                            // 10,000,000,000, not by a million. For example,
                                            // 25000000000 becomes 2.5. The long.MinValue sentinel
                                            // is kept unscaled.
                                            decimal s_CloseProfitByDate = data.CloseProfitByDate == long.MinValue ? long.MinValue : (decimal)data.CloseProfitByDate / 10000000000;
                                            decimal s_CloseProfitByTrade = data.CloseProfitByTrade == long.MinValue ? long.MinValue : (decimal)data.CloseProfitByTrade / 10000000000;
                                            decimal s_Fee = data.Fee == long.MinValue ? long.MinValue : (decimal)data.Fee / 10000000000;
                                            string s_OrderID = data.OrderID;
                                            string s_OrgOrderID = data.OrgOrderID;
                                            int s_Side = data.Side;
                                            string s_Symbol = data.Symbol;
                                            decimal s_Tax = data.Tax == long.MinValue ? long.MinValue : (decimal)data.Tax / 10000000000;
                                            // TradingDay is reformatted below and becomes the
                                            // row's TransactDate.
                                            string _TradingDay = data.TradingDay.ToString();
                                            // If the instrument lookup throws, the per-row catch
                                            // skips this row, and the other rows are still read.
                                            string SetPRIADJ = TCoreAPI.Util.GetInstrumentInfo(s_Symbol).SetPRIADJ;
                                            string _Exchange = data.Exchange;
                                            string s_CloseVolume = data.CloseQuantity.ToString("N");
                                            int i_CloseVolume = data.CloseQuantity;

                                            string s_OpenDate = data.OpenDate.ToString();
                                            // A non-positive OpenDate is shown as empty. An
                                            // 8-digit value is shown as yyyy/MM/dd.
                                            if (data.OpenDate > 0)
                                            {
                                                try
                                                {
                                                    if (s_OpenDate.Length >= 8)
                                                    {
                                                        s_OpenDate = s_OpenDate.Substring(0, 4) + "/" + s_OpenDate.Substring(4, 2) + "/" + s_OpenDate.Substring(6, 2);
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    s_OpenDate = "";
                                                }
                                            }
                                            else
                                            {
                                                s_OpenDate = "";
                                            }

                                            // A TradingDay shorter than eight characters, such as
                                            // 0, is kept as its plain number text.
                                            if (_TradingDay.Length >= 8)
                                            {
                                                _TradingDay = _TradingDay.Substring(0, 4) + "/" + _TradingDay.Substring(4, 2) + "/" + _TradingDay.Substring(6, 2);
                                            }

                                            string s_TransactDate2 = data.TransactDate.ToString();

                                            string s_TransactTime = "";
                                            try
                                            {
                                                if (s_TransactDate2.Length >= 8)
                                                {
                                                    s_TransactDate2 = s_TransactDate2.Substring(0, 4) + "/" + s_TransactDate2.Substring(4, 2) + "/" + s_TransactDate2.Substring(6, 2);
                                                }
                                                s_TransactTime = string.Format("{0:00}:{1:00}:{2:00}", data.TransactTime / 10000 % 100, data.TransactTime / 100 % 100, data.TransactTime % 100);
                                            }
                                            catch (Exception)
                                            {
                                                s_TransactTime = "";
                                            }

                                            DateTime now = DateTime.Now;
                                            // The Index is a local timestamp to the millisecond
                                            // plus " 1". Rows added in the same millisecond get
                                            // the same Index.
                                            string strIndex = now.ToString("yyyy/MM/dd HH:mm:ss.fff");

                                            ClosedPositionData closedPosition = new ClosedPositionData();
                                            closedPosition.Account = s_Account;
                                            closedPosition.AccountName = s_AccountName;
                                            closedPosition.BrokerID = s_BrokerID;
                                            closedPosition.BrokerName = s_BrokerName;
                                            closedPosition.ClosePrice = data.ClosePrice;
                                            closedPosition.CloseProfitByDate = s_CloseProfitByDate;
                                            closedPosition.CloseProfitByTrade = s_CloseProfitByTrade;
                                            closedPosition.CloseVolume = i_CloseVolume;
                                            closedPosition.Fee = s_Fee;
                                            // OpenPrice on the row is always the sentinel. The
                                            // real open price goes into the long or short average
                                            // column below.
                                            closedPosition.OpenPrice = long.MinValue;
                                            closedPosition.OrderID = s_OrderID;
                                            closedPosition.OrgOrderID = s_OrgOrderID;
                                            closedPosition.Side = s_Side;
                                            closedPosition.Symbol = s_Symbol;
                                            closedPosition.Tax = s_Tax;
                                            closedPosition.OpenDate = s_OpenDate;
                                            closedPosition.TransactDate = _TradingDay;
                                            closedPosition.Index = strIndex + " 1";
                                            closedPosition.SetPRIADJ = SetPRIADJ;
                                            closedPosition.Exchange = _Exchange;

                                            // For a buy-side close, the close price goes in the
                                            // long column and the open price in the short column.
                                            // A sell-side close is the reverse.
                                            if (s_Side == (int)BSEnum.Buy)
                                            {
                                                closedPosition.LongAvgPrice = data.ClosePrice;
                                                closedPosition.ShortAvgPrice = data.OpenPrice;
                                            }
                                            else if (s_Side == (int)BSEnum.Sell)
                                            {
                                                // A side that is neither Buy nor Sell leaves both
                                                // average prices unset.
                                                closedPosition.LongAvgPrice = data.OpenPrice;
                                                closedPosition.ShortAvgPrice = data.ClosePrice;
                                            }

                                            // Colour codes: 0 for flat, 1 for profit, 2 for loss,
                                            // taken from the raw unscaled value.
                                            int ColorCloseProfitByDate = 0;
                                            // The test uses the raw long, so a long.MinValue
                                            // sentinel counts as negative and gives colour code 2.
                                            if (data.CloseProfitByDate == 0)
                                            {
                                                ColorCloseProfitByDate = 0;
                                            }
                                            else if (data.CloseProfitByDate > 0)
                                            {
                                                ColorCloseProfitByDate = 1;
                                            }
                                            else if (data.CloseProfitByDate < 0)
                                            {
                                                ColorCloseProfitByDate = 2;
                                            }
                                            closedPosition.ColorCloseProfitByDate = ColorCloseProfitByDate;

                                            int ColorCloseProfitByTrade = 0;
                                            if (data.CloseProfitByTrade == 0)
                                            {
                                                ColorCloseProfitByTrade = 0;
                                            }
                                            else if (data.CloseProfitByTrade > 0)
                                            {
                                                ColorCloseProfitByTrade = 1;
                                            }
                                            else if (data.CloseProfitByTrade < 0)
                                            {
                                                ColorCloseProfitByTrade = 2;
                                            }
                                            closedPosition.ColorCloseProfitByTrade = ColorCloseProfitByTrade;

                                            lock (Common.closedPositionDatas)
                                            {
                                                Common.closedPositionDatas.Add(closedPosition);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }

                                    // The summary is rebuilt only after every row for this account
                                    // is in place, and only for AccMask.
                                    CreateClosedPositionSummary(AccMask);

                                    Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_RefreshClosedPositionData");
                                    // The view is recreated at ContextIdle priority, after the
                                    // refresh message. The delete was sent at Normal priority at
                                    // the start of the case.
                                    Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, DispatcherPriority.ContextIdle, "OrderManager_ClosedPositionData_CreateView");
                                    // A non-negative count ends loading for this account. -200
                                    // shows the query failure window and -300 shows the
                                    // not-supported window, and each does so only while the
                                    // account is still marked as loading.
                                    if (itemCount >= 0)
                                    {
                                        if (list_showLoading_closedPosition.Contains(AccMask))
                                        {
                                            list_showLoading_closedPosition.Remove(AccMask);
                                        }
                                        if (list_showLoading_closedPosition.Count == 0)
                                        {
                                            Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_ClosedPositionReloadOK");
                                        }
                                    }
                                    else
                                    {
                                        if (itemCount == -200)
                                        {
                                            if (list_showLoading_closedPosition.Contains(AccMask))
                                            {
                                                list_showLoading_closedPosition.Remove(AccMask);
                                                Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, (int)Define.SHOW_MSG_TYPE.CLOSED_POSITION_DATA, "OrderManager_ShowQueryClosedPositionFailMsgWindow");
                                            }
                                        }
                                        else if (itemCount == -300)
                                        {
                                            if (list_showLoading_closedPosition.Contains(AccMask))
                                            {
                                                list_showLoading_closedPosition.Remove(AccMask);
                                                Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, ((int)Define.SHOW_MSG_TYPE.CLOSED_POSITION_NOT_SUPPORT + "," + AccMask), "OrderManager_ShowQueryClosedPositionNotSupportMsgWindow");
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }
                            break;

                        // itemCount is used as decimal digit flags, not as a count. The ones digit
                        // starts loading, the tens digit ends margin loading, the hundreds digit
                        // ends position loading and the thousands digit ends report loading. For
                        // example, 1011 starts loading and ends margin and report loading.
                        case Define.ACCOUNT_DATA_TYPE_BALANCE_QUERY:
                            {
                                // For an itemCount of 1, only the ones digit is set: AccMask joins
                                // all three loading lists and the three show messages go out. A
                                // digit counts only when it is exactly 1, so 2 does nothing.
                                if (itemCount % 10 == 1)
                                {
                                    // This branch never checks AccMask for empty. An empty AccMask
                                    // is added to and removed from the loading lists like any
                                    // other key.
                                    if (!list_showLoading_margin.Contains(AccMask))
                                    {
                                        list_showLoading_margin.Add(AccMask);
                                        Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "list_showLoading_margin add acc=" + AccMask);
                                    }

                                    if (!list_showLoading_report.Contains(AccMask))
                                    {
                                        list_showLoading_report.Add(AccMask);
                                        Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "list_showLoading_report add acc=" + AccMask);
                                    }

                                    if (!list_showLoading_position.Contains(AccMask))
                                    {
                                        list_showLoading_position.Add(AccMask);
                                        Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "list_showLoading_position add acc=" + AccMask);
                                    }

                                    // The show messages go out even when AccMask was already in
                                    // every list.
                                    Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_ShowLoadingMargin");
                                    Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_ShowLoadingReport");
                                    Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_ShowLoadingPosition");
                                }

                                // For 1011: 1011 / 10 is 101 and 101 % 10 is 1, so margin loading
                                // ends for AccMask.
                                if (itemCount / 10 % 10 == 1)
                                {
                                    if (list_showLoading_margin.Contains(AccMask))
                                    {
                                        list_showLoading_margin.Remove(AccMask);
                                        Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "list_showLoading_margin remove acc=" + AccMask);
                                    }
                                    if (list_showLoading_margin.Count == 0)
                                    {
                                        Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_MarginReloadOK");
                                    }
                                }

                                // For 1011: 1011 / 100 is 10 and 10 % 10 is 0, so position loading
                                // is left as it is.
                                if (itemCount / 100 % 10 == 1)
                                {
                                    if (list_showLoading_position.Contains(AccMask))
                                    {
                                        list_showLoading_position.Remove(AccMask);
                                        Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "list_showLoading_position remove acc=" + AccMask);
                                    }
                                    if (list_showLoading_position.Count == 0)
                                    {
                                        Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_PositionReloadOK");
                                    }
                                }

                                // The thousands test uses a plain division with no % 10, so a
                                // value of 2000 or more does not match.
                                if (itemCount / 1000 == 1)
                                {
                                    if (list_showLoading_report.Contains(AccMask))
                                    {
                                        list_showLoading_report.Remove(AccMask);
                                        Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "list_showLoading_report remove acc=" + AccMask);
                                    }
                                    if (list_showLoading_report.Count == 0)
                                    {
                                        Logger.Debug(this, "2 send OrderManager_ReportLoadOK");
                                        Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_ReportLoadOK");
                                    }
                                }
                            }
                            break;

                        // The account summary is read on its own thread into one MarginData, which
                        // is then stored in dict_spGidMargin under AccMask.
                        case Define.ACCOUNT_DATA_TYPE_SUMMARY:
                            {
                                if (AccMask == "")
                                {
                                    // continue moves on to the next queued event, with the same
                                    // effect as break here.
                                    continue;
                                }

                                // The thread closes over AccMask, which is declared inside the
                                // loop body. It keeps this event's value while the queue loop
                                // moves on.
                                new Thread(new ThreadStart(delegate
                                {
                                    // A new ADIMargin is read at index 0 only, so a summary is
                                    // always a single record.
                                    TCTradeWrapperAPILib.ADIMargin p = new TCTradeWrapperAPILib.ADIMargin();
                                    TradeAPI.GetAccountData(Define.ACCOUNT_DATA_TYPE_SUMMARY, 0, AccMask, p);

                                    MarginDataQuery removedQuery;
                                    // Any pending query-dialog entry for this account is dropped
                                    // as soon as the summary arrives.
                                    Common.dict_queryMargin_QueryDialog.TryRemove(AccMask, out removedQuery);


                                    // The flag reflects only this one record, and it overwrites
                                    // whatever the BALANCE branch last stored for AccMask.
                                    bool bHasBaseCurrency = false;
                                    string CurrencyToClient = p.CurrencyToClient;
                                    string CurrencyToSystem = p.CurrencyToSystem;
                                    string OB = p.GetItemData("OB");

                                    if (CurrencyToClient == Common.BaseCurrencyString)
                                    {
                                        bHasBaseCurrency = true;
                                    }

                                    Common.dict_broker_acc_hasBaseCurrency[AccMask] = bHasBaseCurrency;

                                    // The base-currency flag has already been stored before this
                                    // check, even when the summary has no account.
                                    if (p.Account == "")
                                    {
                                        Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "margin.Account is empty");
                                        // return ends only this worker thread. By this time the
                                        // queue loop may already have gone on to later events.
                                        return;
                                    }
                                    decimal temp_d = 0;
                                    decimal.TryParse(p.GetItemData("OB"), out temp_d);
                                    string margin_OB = (temp_d == long.MinValue) ? "-" : temp_d.ToString();
                                    // The key uses the raw OB text, as in the balance branch. A
                                    // summary record and a balance record with the same key
                                    // therefore update the same MarginData object.
                                    string margin_key = p.BrokerID + "-" + p.Account + "-" + p.CurrencyToClient + "-" + p.CurrencyToSystem + "-" + p.GetItemData("OB");
                                    MarginData myData = null;
                                    if (Common.dict_marginData.ContainsKey(margin_key))
                                    {
                                        myData = Common.dict_marginData[margin_key];
                                    }
                                    else
                                    {
                                        Logger.Debug(this, "[DequeueOnAccountUpdate] 99 dict_marginData NO margin_key=" + margin_key);
                                    }

                                    // There is no list_all_margin scan here, unlike in the balance
                                    // branch. A row that exists only in that list is not found,
                                    // and a new row is made.
                                    if (myData == null)
                                    {
                                        Logger.Debug(this, "[DequeueOnAccountUpdate] 99 new MarginData margin_key=" + margin_key);
                                        myData = new MarginData(p.AccountName, p.LoginID, p.BrokerID, p.Account,
                                                     long.MinValue, long.MinValue, long.MinValue,
                                                     long.MinValue, long.MinValue, long.MinValue,
                                                     long.MinValue, long.MinValue, long.MinValue,
                                                     long.MinValue, long.MinValue, long.MinValue,
                                                     long.MinValue, long.MinValue, long.MinValue,
                                                     long.MinValue, long.MinValue, long.MinValue,
                                                     long.MinValue, long.MinValue, long.MinValue,
                                                     "-", long.MinValue, long.MinValue
                                                     );


                                        myData.OB = margin_OB;
                                        Common.list_all_margin.Add(myData);
                                        Common.dict_marginData[margin_key] = myData;

                                        myData.CurrencyToClient = p.CurrencyToClient;

                                        try
                                        {
                                            // The rule for a new row is the same as in the balance
                                            // branch. With a single record, bHasBaseCurrency is
                                            // true only when this record is itself in the base
                                            // currency.
                                            if (!bHasBaseCurrency || myData.CurrencyToClient == Common.BaseCurrencyString)
                                            {
                                                if (!Common.dict_groupID_showAcc.ContainsKey(groupID) || Common.dict_groupID_showAcc[groupID].Contains(myData.BrokerID + "-" + myData.Account))
                                                {
                                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                                    {
                                                        Common.AddMarginData(myData, "DequeueOnAccountUpdate 9");
                                                    }));
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }


                                    }

                                    long temp = p.BeginningBalance;
                                    string temp2 = "0";
                                    if (temp == 0)
                                    {
                                        temp2 = p.GetItemData("OriBeginningBalance");
                                    }

                                    long tempPreCredit = p.PreCredit;
                                    long tempPreMortgage = p.PreMortgage;
                                    long tempMortgage = p.Mortgage;
                                    long tempDeposit = p.Deposit;
                                    long tempWithdraw = p.Withdraw;

                                    long EndingBalance = p.EndingBalance;
                                    string temp3 = "0";
                                    if (EndingBalance == 0)
                                    {
                                        temp3 = p.GetItemData("OriEndingBalance");
                                    }

                                    long tempGrossPL = p.GrossPL;

                                    long GrossOptionPL = 0;
                                    long.TryParse(p.GetItemData("GrossOptionPL"), out GrossOptionPL);

                                    long tempCommissions = p.Commissions;
                                    long tempCurrMargin = p.CurrMargin;
                                    long tempFrozenMargin = p.FrozenMargin;
                                    long tempFrozenCommission = p.FrozenCommission;
                                    long tempOptionPremium = p.OptionPremium;
                                    long tempFrozenCash = p.FrozenCash;
                                    long tempCredit = p.Credit;
                                    long ExcessEquity = p.ExcessEquity;
                                    string temp5 = "0";
                                    if(ExcessEquity == 0)
                                    {
                                        temp5 = p.GetItemData("OriExcessEquity");
                                    }
                                    long tempReserveBalance = p.ReserveBalance;
                                    long tempWithdrawQuota = p.WithdrawQuota;
                                    long tempPreMargin = p.PreMargin;
                                    long tempCashIn = p.CashIn;
                                    long tempDeliveryMargin = p.DeliveryMargin;
                                    string TempAvailableAmount = p.GetItemData("AvailableAmount");
                                    long tempAvailableAmount = long.MinValue;
                                    if (!long.TryParse(p.GetItemData("AvailableAmount"), out tempAvailableAmount))
                                    {
                                        tempAvailableAmount = long.MinValue;
                                    }
                                    // AvailableAmount, MarginDeficit and UsedMargin are written
                                    // before the try below, so they are set even if a later step
                                    // throws.
                                    myData.AvailableAmount = (tempAvailableAmount == long.MinValue) ? long.MinValue : (decimal)tempAvailableAmount / 1000000;


                                    decimal tempMarginDeficit = (decimal)p.MarginDeficit;
                                    myData.MarginDeficit = (tempMarginDeficit == long.MinValue) ? long.MinValue : tempMarginDeficit / 1000000;

                                    string strTemp = p.GetItemData("UsedMargin");
                                    long l_temp = long.MinValue;
                                    if (!long.TryParse(p.GetItemData("UsedMargin"), out l_temp))
                                    {
                                        l_temp = long.MinValue;
                                    }
                                    myData.UsedMargin = (l_temp == long.MinValue) ? long.MinValue : (decimal)l_temp / 1000000;

                                    long tempTotalEquity = p.TotalEquity;
                                    string tempStrTotalEquity = "0";
                                    if (tempTotalEquity == 0)
                                    {
                                        tempStrTotalEquity = p.GetItemData("OriTotalEquity");
                                    }



                                    try
                                    {
                                        decimal MG_PreFundMortgageIn = 0;
                                        decimal MG_PreFundMortgageOut = 0;
                                        decimal MG_FundMortgageIn = 0;
                                        decimal MG_FundMortgageOut = 0;
                                        decimal MG_FundMortgageAvailable = 0;
                                        decimal MG_MortgageableFund = 0;
                                        decimal MG_SpecProductMargin = 0;
                                        decimal MG_SpecProductFrozenMargin = 0;
                                        decimal MG_SpecProductCommission = 0;
                                        decimal MG_SpecProductFrozenCommission = 0;
                                        decimal MG_SpecProductPositionProfit = 0;
                                        decimal MG_SpecProductCloseProfit = 0;
                                        decimal MG_SpecProductPositionProfitByAlg = 0;
                                        decimal MG_SpecProductExchangeMargin = 0;

                                        decimal.TryParse(p.GetItemData("MG_PreFundMortgageIn"), out MG_PreFundMortgageIn);
                                        decimal.TryParse(p.GetItemData("MG_PreFundMortgageOut"), out MG_PreFundMortgageOut);
                                        decimal.TryParse(p.GetItemData("MG_FundMortgageIn"), out MG_FundMortgageIn);
                                        decimal.TryParse(p.GetItemData("MG_FundMortgageOut"), out MG_FundMortgageOut);
                                        decimal.TryParse(p.GetItemData("MG_FundMortgageAvailable"), out MG_FundMortgageAvailable);
                                        decimal.TryParse(p.GetItemData("MG_MortgageableFund"), out MG_MortgageableFund);
                                        decimal.TryParse(p.GetItemData("MG_SpecProductMargin"), out MG_SpecProductMargin);
                                        decimal.TryParse(p.GetItemData("MG_SpecProductFrozenMargin"), out MG_SpecProductFrozenMargin);
                                        decimal.TryParse(p.GetItemData("MG_SpecProductCommission"), out MG_SpecProductCommission);
                                        decimal.TryParse(p.GetItemData("MG_SpecProductFrozenCommission"), out MG_SpecProductFrozenCommission);
                                        decimal.TryParse(p.GetItemData("MG_SpecProductPositionProfit"), out MG_SpecProductPositionProfit);
                                        decimal.TryParse(p.GetItemData("MG_SpecProductCloseProfit"), out MG_SpecProductCloseProfit);
                                        decimal.TryParse(p.GetItemData("MG_SpecProductPositionProfitByAlg"), out MG_SpecProductPositionProfitByAlg);
                                        decimal.TryParse(p.GetItemData("MG_SpecProductExchangeMargin"), out MG_SpecProductExchangeMargin);

                                        myData.PreFundMortgageIn = MG_PreFundMortgageIn;
                                        myData.PreFundMortgageOut = MG_PreFundMortgageOut;
                                        myData.FundMortgageIn = MG_FundMortgageIn;
                                        myData.FundMortgageOut = MG_FundMortgageOut;
                                        myData.FundMortgageAvailable = MG_FundMortgageAvailable;
                                        myData.MortgageableFund = MG_MortgageableFund;
                                        myData.SpecProductMargin = MG_SpecProductMargin;
                                        myData.SpecProductFrozenMargin = MG_SpecProductFrozenMargin;
                                        myData.SpecProductCommission = MG_SpecProductCommission;
                                        myData.SpecProductFrozenCommission = MG_SpecProductFrozenCommission;
                                        myData.SpecProductPositionProfit = MG_SpecProductPositionProfit;
                                        myData.SpecProductCloseProfit = MG_SpecProductCloseProfit;
                                        myData.SpecProductPositionProfitByAlg = MG_SpecProductPositionProfitByAlg;
                                        myData.SpecProductExchangeMargin = MG_SpecProductExchangeMargin;


                                        decimal OpenTradeEquity2 = long.MinValue;
                                        string tempStrOpenTradeEquity = p.GetItemData("FloatProfitByTrade");
                                        if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(tempStrOpenTradeEquity, out OpenTradeEquity2);
                                        }

                                        decimal FloatProfitByDate2 = long.MinValue;
                                        tempStrOpenTradeEquity = p.GetItemData("FloatProfitByDate");
                                        if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(tempStrOpenTradeEquity, out FloatProfitByDate2);
                                        }

                                        decimal FloatProfitByTrade2 = long.MinValue;
                                        tempStrOpenTradeEquity = p.GetItemData("FloatProfitByTrade");
                                        if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(tempStrOpenTradeEquity, out FloatProfitByTrade2);
                                        }

                                        decimal refRisk = long.MinValue;
                                        string strRefRisk = p.GetItemData("ReferenceRiskRate");
                                        if (strRefRisk != "" && strRefRisk != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(strRefRisk, out refRisk);
                                        }

                                        // The TW-only fields follow the balance branch's
                                        // always-write rule, so an absent item writes the
                                        // sentinel.
                                        if (VersionType == "TW")
                                        {
                                            decimal FPL = long.MinValue;
                                            tempStrOpenTradeEquity = p.GetItemData("FPL");
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(tempStrOpenTradeEquity, out FPL);
                                            }
                                            if (FPL != long.MinValue)
                                            {
                                                myData.FPL = FPL / 1000000;
                                            }
                                            else
                                            {
                                                myData.FPL = long.MinValue;
                                            }

                                            decimal ExerciseIncome = long.MinValue;
                                            tempStrOpenTradeEquity = p.GetItemData("ExerciseIncome");
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(tempStrOpenTradeEquity, out ExerciseIncome);
                                            }
                                            if (ExerciseIncome != long.MinValue)
                                            {
                                                myData.ExerciseIncome = ExerciseIncome / 1000000;
                                            }
                                            else
                                            {
                                                myData.ExerciseIncome = long.MinValue;
                                            }

                                            decimal UPLForFuture = long.MinValue;
                                            tempStrOpenTradeEquity = p.GetItemData("UPLForFuture");
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(tempStrOpenTradeEquity, out UPLForFuture);
                                            }
                                            if (UPLForFuture != long.MinValue)
                                            {
                                                myData.UPLForFuture = UPLForFuture / 1000000;
                                            }
                                            else
                                            {
                                                myData.UPLForFuture = long.MinValue;
                                            }

                                            decimal UPLForOptions = long.MinValue;
                                            tempStrOpenTradeEquity = p.GetItemData("UPLForOptions");
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(tempStrOpenTradeEquity, out UPLForOptions);
                                            }
                                            if (UPLForOptions != long.MinValue)
                                            {
                                                myData.UPLForOptions = UPLForOptions / 1000000;
                                            }
                                            else
                                            {
                                                myData.UPLForOptions = long.MinValue;
                                            }

                                            decimal S49 = long.MinValue;
                                            tempStrOpenTradeEquity = p.GetItemData("S49");
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(tempStrOpenTradeEquity, out S49);
                                            }
                                            if (S49 != long.MinValue)
                                            {
                                                myData.S49 = S49 / 1000000;
                                            }
                                            else
                                            {
                                                myData.S49 = long.MinValue;
                                            }

                                            decimal S70 = long.MinValue;
                                            tempStrOpenTradeEquity = p.GetItemData("S70");
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(tempStrOpenTradeEquity, out S70);
                                            }
                                            if (S70 != long.MinValue)
                                            {
                                                myData.S70 = S70 / 1000000;
                                            }
                                            else
                                            {
                                                myData.S70 = long.MinValue;
                                            }

                                            decimal S71 = long.MinValue;
                                            tempStrOpenTradeEquity = p.GetItemData("S71");
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(tempStrOpenTradeEquity, out S71);
                                            }
                                            if (S71 != long.MinValue)
                                            {
                                                myData.S71 = S71 / 1000000;
                                            }
                                            else
                                            {
                                                myData.S71 = long.MinValue;
                                            }

                                            decimal S72 = long.MinValue;
                                            tempStrOpenTradeEquity = p.GetItemData("S72");
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(tempStrOpenTradeEquity, out S72);
                                            }
                                            if (S72 != long.MinValue)
                                            {
                                                myData.S72 = S72 / 1000000;
                                            }
                                            else
                                            {
                                                myData.S72 = long.MinValue;
                                            }

                                            decimal FrozenpPremium = long.MinValue;
                                            tempStrOpenTradeEquity = p.GetItemData("FrozenpPremium");
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(tempStrOpenTradeEquity, out FrozenpPremium);
                                            }
                                            if (FrozenpPremium != long.MinValue)
                                            {
                                                myData.FrozenpPremium = FrozenpPremium / 1000000;
                                            }
                                            else
                                            {
                                                myData.FrozenpPremium = long.MinValue;
                                            }

                                            decimal MarginLevel = long.MinValue;
                                            tempStrOpenTradeEquity = p.GetItemData("MarginLevel");
                                            if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(tempStrOpenTradeEquity, out MarginLevel);
                                            }
                                            if (MarginLevel != long.MinValue)
                                            {
                                                myData.MarginLevel = MarginLevel * 100 / 1000000;
                                            }
                                            else
                                            {
                                                myData.MarginLevel = long.MinValue;
                                            }

                                            string TransactTime = "";
                                            try
                                            {
                                                // The summary's TransactTime is converted from UTC
                                                // to local time in the same way as in the balance
                                                // branch.
                                                TransactTime = string.Format("{0:00}:{1:00}:{2:00}", p.TransactTime / 10000 % 100, p.TransactTime / 100 % 100, p.TransactTime % 100);
                                                DateTime _dt = DateTime.SpecifyKind(DateTime.Parse(TransactTime), DateTimeKind.Utc);
                                                DateTime local_dt = _dt.ToLocalTime();
                                                TransactTime = local_dt.ToString("HH:mm:ss");
                                            }
                                            catch (Exception)
                                            {
                                                TransactTime = "";
                                            }
                                            myData.TransactTime = TransactTime;
                                        }

                                        decimal tempExcessEquity = long.MinValue;
                                        string tempStrExcessEquity = p.GetItemData("TryExcessEquity");
                                        if (tempStrExcessEquity != "" && tempStrExcessEquity != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(tempStrExcessEquity, out tempExcessEquity);
                                        }

                                        decimal dynamicEquity = long.MinValue;
                                        tempStrOpenTradeEquity = p.GetItemData("DynamicEquity");
                                        if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(p.GetItemData("DynamicEquity"), out dynamicEquity);
                                        }

                                        decimal CoinEquity = long.MinValue;
                                        tempStrOpenTradeEquity = p.GetItemData("MarketPremium");
                                        if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(p.GetItemData("MarketPremium"), out CoinEquity);
                                        }

                                        decimal FutureProfitByDay = long.MinValue;
                                        tempStrOpenTradeEquity = p.GetItemData("FutureProfitByDay");
                                        if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(tempStrOpenTradeEquity, out FutureProfitByDay);
                                        }

                                        decimal OptionPremiumCoin = long.MinValue;
                                        tempStrOpenTradeEquity = p.GetItemData("OptionPremiumCoin");
                                        if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(tempStrOpenTradeEquity, out OptionPremiumCoin);
                                        }

                                        decimal StockReferenceMarket = long.MinValue;
                                        tempStrOpenTradeEquity = p.GetItemData("StockReferenceMarket");
                                        if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(tempStrOpenTradeEquity, out StockReferenceMarket);
                                        }

                                        decimal GrossAssetValue = long.MinValue;
                                        tempStrOpenTradeEquity = p.GetItemData("GrossAssetValue");
                                        if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(tempStrOpenTradeEquity, out GrossAssetValue);
                                        }

                                        decimal BondNetMarketValue = long.MinValue;
                                        tempStrOpenTradeEquity = p.GetItemData("BondNetMarketValue");
                                        if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(tempStrOpenTradeEquity, out BondNetMarketValue);
                                        }

                                        decimal SHPurchaseLimitAmt = long.MinValue;
                                        tempStrOpenTradeEquity = p.GetItemData("SHPurchaseLimitAmt");
                                        if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(tempStrOpenTradeEquity, out SHPurchaseLimitAmt);
                                        }

                                        decimal SHPurchaseLimitAmtRest = long.MinValue;
                                        tempStrOpenTradeEquity = p.GetItemData("SHPurchaseLimitAmtRest");
                                        if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(tempStrOpenTradeEquity, out SHPurchaseLimitAmtRest);
                                        }

                                        decimal SZPurchaseLimitAmt = long.MinValue;
                                        tempStrOpenTradeEquity = p.GetItemData("SZPurchaseLimitAmt");
                                        if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(tempStrOpenTradeEquity, out SZPurchaseLimitAmt);
                                        }

                                        decimal SZPurchaseLimitAmtRest = long.MinValue;
                                        tempStrOpenTradeEquity = p.GetItemData("SZPurchaseLimitAmtRest");
                                        if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(tempStrOpenTradeEquity, out SZPurchaseLimitAmtRest);
                                        }

                                        decimal StockMarketValue = long.MinValue;
                                        tempStrOpenTradeEquity = p.GetItemData("StockMarketValue");
                                        if (tempStrOpenTradeEquity != "" && tempStrOpenTradeEquity != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(tempStrOpenTradeEquity, out StockMarketValue);
                                        }



                                        // The fallback and scaling rules for each field are the
                                        // same as in the balance branch. This branch sets no timer
                                        // or summary flags.
                                        if (temp == 0)
                                        {
                                            decimal temp_temp2;
                                            if (decimal.TryParse(temp2, out temp_temp2))
                                            {
                                                myData.BeginningBalance = temp_temp2;
                                            }
                                        }
                                        else
                                        {
                                            myData.BeginningBalance = (temp == long.MinValue) ? long.MinValue : (decimal)temp / 1000000;
                                        }

                                        myData.PreCredit = (tempPreCredit == long.MinValue) ? long.MinValue : (decimal)tempPreCredit / 1000000;
                                        myData.PreMortgage = (tempPreMortgage == long.MinValue) ? long.MinValue : (decimal)tempPreMortgage / 1000000;
                                        myData.Mortgage = (tempMortgage == long.MinValue) ? long.MinValue : (decimal)tempMortgage / 1000000;
                                        myData.Deposit = (tempDeposit == long.MinValue) ? long.MinValue : (decimal)tempDeposit / 1000000;
                                        myData.Withdraw = (tempWithdraw == long.MinValue) ? long.MinValue : (decimal)tempWithdraw / 1000000;

                                        if (EndingBalance == 0)
                                        {
                                            decimal temp_temp3;
                                            if (decimal.TryParse(temp3, out temp_temp3))
                                            {
                                                myData.EndingBalance = temp_temp3;
                                            }
                                        }
                                        else
                                        {
                                            myData.EndingBalance = (EndingBalance == long.MinValue) ? long.MinValue : (decimal)EndingBalance / 1000000;
                                        }

                                        myData.GrossPL = (tempGrossPL == long.MinValue) ? long.MinValue : (decimal)tempGrossPL / 1000000;
                                        myData.GrossOptionPL = (GrossOptionPL == long.MinValue) ? long.MinValue : (decimal)GrossOptionPL / 1000000;
                                        myData.Commission = (tempCommissions == long.MinValue) ? long.MinValue : (decimal)tempCommissions / 1000000;
                                        myData.CurrMargin = (tempCurrMargin == long.MinValue) ? long.MinValue : (decimal)tempCurrMargin / 1000000;
                                        myData.FrozenMargin = (tempFrozenMargin == long.MinValue) ? long.MinValue : (decimal)tempFrozenMargin / 1000000;
                                        myData.FrozenCommission = (tempFrozenCommission == long.MinValue) ? long.MinValue : (decimal)tempFrozenCommission / 1000000;
                                        myData.OptionPremium = (tempOptionPremium == long.MinValue) ? long.MinValue : (decimal)tempOptionPremium / 1000000;
                                        myData.FrozenCash = (tempFrozenCash == long.MinValue) ? long.MinValue : (decimal)tempFrozenCash / 1000000;
                                        myData.Credit = (tempCredit == long.MinValue) ? long.MinValue : (decimal)tempCredit / 1000000;


                                        myData.ReserveBalance = (tempReserveBalance == long.MinValue) ? long.MinValue : (decimal)tempReserveBalance / 1000000;
                                        myData.WithdrawQuota = (tempWithdrawQuota == long.MinValue) ? long.MinValue : (decimal)tempWithdrawQuota / 1000000;
                                        myData.PreMargin = (tempPreMargin == long.MinValue) ? long.MinValue : (decimal)tempPreMargin / 1000000;
                                        myData.CashIn = (tempCashIn == long.MinValue) ? long.MinValue : (decimal)tempCashIn / 1000000;
                                        myData.DeliveryMargin = (tempDeliveryMargin == long.MinValue) ? long.MinValue : (decimal)tempDeliveryMargin / 1000000;

                                        if (ExcessEquity == 0)
                                        {
                                            decimal temp_temp5;
                                            if (decimal.TryParse(temp5, out temp_temp5))
                                            {
                                                myData.ExcessEquity_Query = temp_temp5;
                                            }
                                        }
                                        else
                                        {
                                            myData.ExcessEquity_Query = (ExcessEquity == long.MinValue) ? long.MinValue : (decimal)ExcessEquity / 1000000;
                                        }


                                        // OTEnPL is written when present, without the change check
                                        // that the balance branch runs first.
                                        if (FutureProfitByDay != long.MinValue)
                                        {
                                            myData.OTEnPL = FutureProfitByDay / 1000000;
                                        }

                                        if (VersionType == "TW")
                                        {
                                            myData.ExcessEquity = (ExcessEquity == long.MinValue) ? long.MinValue : (decimal)ExcessEquity / 1000000;
                                        }
                                        else
                                        {
                                            if (tempExcessEquity != long.MinValue)
                                            {
                                                myData.ExcessEquity = tempExcessEquity / 1000000;
                                            }
                                        }

                                        if (dynamicEquity != long.MinValue)
                                        {
                                            myData.Dynamic = dynamicEquity / 1000000;
                                        }
                                        if (CoinEquity != long.MinValue)
                                        {
                                            myData.NetLiquidityValue = CoinEquity / 1000000;
                                        }
                                        if (OptionPremiumCoin != long.MinValue)
                                        {
                                            myData.MVO = OptionPremiumCoin / 1000000;
                                        }
                                        if (StockReferenceMarket != long.MinValue)
                                        {
                                            myData.MVS = StockReferenceMarket / 1000000;
                                        }

                                        if (String.IsNullOrEmpty(p.GetItemData("RiskPct")))
                                        {
                                            myData.RiskPct = Common.CalcRisk(tempCurrMargin, dynamicEquity);
                                        }
                                        else
                                        {
                                            var l_RiskPct = 0L;
                                            long.TryParse(p.GetItemData("RiskPct"), out l_RiskPct);
                                            myData.RiskPct = (l_RiskPct == long.MinValue) ? long.MinValue : (decimal)l_RiskPct / 1000000;
                                        }

                                        var l_RiskRate = 0L;
                                        long.TryParse(p.GetItemData("RiskRate"), out l_RiskRate);
                                        myData.RiskRate = (l_RiskRate == long.MinValue) ? long.MinValue : (decimal)l_RiskRate / 1000000;

                                        if (BondNetMarketValue != long.MinValue)
                                        {
                                            myData.BondNetMarketValue = BondNetMarketValue / 1000000;
                                        }
                                        if (GrossAssetValue != long.MinValue)
                                        {
                                            myData.GrossAssetValue = GrossAssetValue / 1000000;
                                        }
                                        if (SHPurchaseLimitAmt != long.MinValue)
                                        {
                                            myData.SHPurchaseLimitAmt = SHPurchaseLimitAmt / 1000000;
                                        }
                                        if (SHPurchaseLimitAmtRest != long.MinValue)
                                        {
                                            myData.SHPurchaseLimitAmtRest = SHPurchaseLimitAmtRest / 1000000;
                                        }
                                        if (SZPurchaseLimitAmt != long.MinValue)
                                        {
                                            myData.SZPurchaseLimitAmt = SZPurchaseLimitAmt / 1000000;
                                        }
                                        if (SZPurchaseLimitAmtRest != long.MinValue)
                                        {
                                            myData.SZPurchaseLimitAmtRest = SZPurchaseLimitAmtRest / 1000000;
                                        }
                                        if (StockMarketValue != long.MinValue)
                                        {
                                            myData.StockMarketValue = StockMarketValue / 1000000;
                                        }

                                        myData.OB = OB;

                                        if (OrderManager_Jalrelor == "1")
                                        {
                                            decimal d_NetPL = (decimal)p.NetPL;
                                            myData.NetPL = (d_NetPL == long.MinValue) ? long.MinValue : d_NetPL / 1000000;

                                            decimal d_ExchangeClearinigFee = (decimal)p.ExchangeClearinigFee;
                                            myData.ExchangeClearinigFee = (d_ExchangeClearinigFee == long.MinValue) ? long.MinValue : d_ExchangeClearinigFee / 1000000;

                                            string TransactTime = "";
                                            try
                                            {
                                                TransactTime = string.Format("{0:00}:{1:00}:{2:00}", p.TransactTime / 10000 % 100, p.TransactTime / 100 % 100, p.TransactTime % 100);
                                            }
                                            catch (Exception)
                                            {
                                                TransactTime = "";
                                            }
                                            myData.TransactTime = TransactTime;
                                            myData.LoginID = p.LoginID;
                                            myData.UserName = p.UserName;
                                            var l_TransactDate = p.TransactDate;
                                            myData.TransactDate = (l_TransactDate != long.MinValue) ? ((decimal)l_TransactDate).ToString() : "-";

                                            decimal d_CashActivity = (decimal)p.CashActivity;
                                            myData.CashActivity = (d_CashActivity == long.MinValue) ? long.MinValue : d_CashActivity / 1000000;

                                            decimal d_OptionNetMarketValue = (decimal)p.OptionNetMarketValue;
                                            myData.OptionNetMarketValue = (d_OptionNetMarketValue == long.MinValue) ? long.MinValue : d_OptionNetMarketValue / 1000000;

                                            decimal d_InitialMarginRequirement = (decimal)p.InitialMarginRequirement;
                                            myData.InitialMarginRequirement = (d_InitialMarginRequirement == long.MinValue) ? long.MinValue : d_InitialMarginRequirement / 1000000;

                                            decimal d_PreDeposit = (decimal)p.PreDeposit;
                                            myData.PreDeposit = (d_PreDeposit == long.MinValue) ? long.MinValue : d_PreDeposit / 1000000;

                                            decimal d_ExchangeMargin = (decimal)p.ExchangeMargin;
                                            myData.ExchangeMargin = (d_ExchangeMargin == long.MinValue) ? long.MinValue : d_ExchangeMargin / 1000000;

                                            decimal d_ExerciseIncome = (decimal)p.ExerciseIncome;
                                            myData.ExerciseIncome = (d_ExerciseIncome == long.MinValue) ? long.MinValue : d_ExerciseIncome / 1000000;

                                            decimal d_BrokerageFee = (decimal)p.BrokerageFee;
                                            myData.BrokerageFee = (d_BrokerageFee == long.MinValue) ? long.MinValue : d_BrokerageFee / 1000000;

                                            decimal d_AccountValueAtMarket = (decimal)p.AccountValueAtMarket;
                                            myData.AccountValueAtMarket = (d_AccountValueAtMarket == long.MinValue) ? long.MinValue : d_AccountValueAtMarket / 1000000;

                                            decimal d_ExchangeDeliveryMargin = (decimal)p.ExchangeDeliveryMargin;
                                            myData.ExchangeDeliveryMargin = (d_ExchangeDeliveryMargin == long.MinValue) ? long.MinValue : d_ExchangeDeliveryMargin / 1000000;

                                            decimal d_CurrencyConversionRate = (decimal)p.CurrencyConversionRate;
                                            myData.CurrencyConversionRate = (d_CurrencyConversionRate != long.MinValue) ? d_CurrencyConversionRate.ToString() : "-";

                                            decimal d_IncomeBalance = (decimal)p.IncomeBalance;
                                            myData.IncomeBalance = (d_IncomeBalance == long.MinValue) ? long.MinValue : d_IncomeBalance / 1000000;

                                            decimal d_Interest = (decimal)p.Interest;
                                            myData.Interest = (d_Interest == long.MinValue) ? long.MinValue : d_Interest / 1000000;

                                            decimal d_InterestBase = (decimal)p.InterestBase;
                                            myData.InterestBase = (d_InterestBase == long.MinValue) ? long.MinValue : d_InterestBase / 1000000;

                                            decimal d_ConvertedAccountValueAtMkt = (decimal)p.ConvertedAccountValueAtMkt;
                                            myData.ConvertedAccountValueAtMkt = (d_ConvertedAccountValueAtMkt == long.MinValue) ? long.MinValue : d_ConvertedAccountValueAtMkt / 1000000;

                                            decimal d_UPLForOptions = 0;
                                            decimal.TryParse(p.GetItemData("UPLForOptions"), out d_UPLForOptions);
                                            myData.UPLForOptions = (d_UPLForOptions == long.MinValue) ? long.MinValue : d_UPLForOptions / 1000000;

                                            decimal d_LongOptionNetMarketValue = 0;
                                            decimal.TryParse(p.GetItemData("LongOptionNetMarketValue"), out d_LongOptionNetMarketValue);
                                            myData.LongOptionNetMarketValue = (d_LongOptionNetMarketValue == long.MinValue) ? long.MinValue : d_LongOptionNetMarketValue / 1000000;

                                            decimal d_ShortOptionNetMarketValue = 0;
                                            decimal.TryParse(p.GetItemData("ShortOptionNetMarketValue"), out d_ShortOptionNetMarketValue);
                                            myData.ShortOptionNetMarketValue = (d_ShortOptionNetMarketValue == long.MinValue) ? long.MinValue : d_ShortOptionNetMarketValue / 1000000;

                                            decimal d_MarginExcess = 0;
                                            decimal.TryParse(p.GetItemData("MarginExcess"), out d_MarginExcess);
                                            myData.MarginExcess = (d_MarginExcess == long.MinValue) ? long.MinValue : d_MarginExcess / 1000000;

                                            decimal d_AdjustedEquity = 0;
                                            decimal.TryParse(p.GetItemData("AdjustedEquity"), out d_AdjustedEquity);
                                            myData.AdjustedEquity = (d_AdjustedEquity == long.MinValue) ? long.MinValue : d_AdjustedEquity / 1000000;

                                            decimal d_ExchangeRate = 0;
                                            decimal.TryParse(p.GetItemData("ExchangeRate"), out d_ExchangeRate);
                                            myData.ExchangeRate = (d_ExchangeRate != long.MinValue) ? d_ExchangeRate.ToString() : "-";

                                            decimal d_DayTradeMargin = 0;
                                            decimal.TryParse(p.GetItemData("_DayTradeMargin"), out d_DayTradeMargin);
                                            myData.DayTradeMargin = (d_DayTradeMargin == long.MinValue) ? long.MinValue : d_DayTradeMargin / 1000000;

                                            decimal d_EFTXMargin = 0;
                                            decimal.TryParse(p.GetItemData("EFTXMargin"), out d_EFTXMargin);
                                            myData.EFTXMargin = (d_EFTXMargin == long.MinValue) ? long.MinValue : d_EFTXMargin / 1000000;

                                            decimal d_WithholdPremiun = 0;
                                            decimal.TryParse(p.GetItemData("WithholdPremiun"), out d_WithholdPremiun);
                                            myData.WithholdPremiun = (d_WithholdPremiun == long.MinValue) ? long.MinValue : d_WithholdPremiun / 1000000;

                                            decimal d_PreTotalEquity = 0;
                                            decimal.TryParse(p.GetItemData("PreTotalEquity"), out d_PreTotalEquity);
                                            myData.PreTotalEquity = (d_PreTotalEquity == long.MinValue) ? long.MinValue : d_PreTotalEquity / 1000000;

                                            decimal d_ToatlRiskInterests_Night = 0;
                                            decimal.TryParse(p.GetItemData("ToatlRiskInterests_Night"), out d_ToatlRiskInterests_Night);
                                            myData.ToatlRiskInterests_Night = (d_ToatlRiskInterests_Night == long.MinValue) ? long.MinValue : d_ToatlRiskInterests_Night / 1000000;

                                            decimal d_OpenFutureEquity_Night = 0;
                                            decimal.TryParse(p.GetItemData("OpenFutureEquity_Night"), out d_OpenFutureEquity_Night);
                                            myData.OpenFutureEquity_Night = (d_OpenFutureEquity_Night == long.MinValue) ? long.MinValue : d_OpenFutureEquity_Night / 1000000;

                                            decimal d_RiskInterests_Night = 0;
                                            decimal.TryParse(p.GetItemData("RiskInterests_Night"), out d_RiskInterests_Night);
                                            myData.RiskInterests_Night = (d_RiskInterests_Night == long.MinValue) ? long.MinValue : d_RiskInterests_Night / 1000000;

                                            myData.GrossPL = (tempGrossPL == long.MinValue) ? long.MinValue : (decimal)tempGrossPL / 1000000;

                                            decimal d_MsgEquity = 0;
                                            if (p.GetItemData("MsgEquity") != "" && p.GetItemData("MsgEquity") != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(p.GetItemData("MsgEquity"), out d_MsgEquity);
                                                myData.Equity = d_MsgEquity / 1000000;
                                            }

                                            decimal d_MsgExcessEquity = 0;
                                            if (p.GetItemData("MsgExcessEquity") != "" && p.GetItemData("MsgExcessEquity") != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(p.GetItemData("MsgExcessEquity"), out d_MsgExcessEquity);
                                                myData.ExcessEquity = d_MsgExcessEquity / 1000000;
                                            }

                                            if ((VersionType != "TW"))
                                            {
                                                decimal d_MsgMarginExcess = 0;
                                                if (p.GetItemData("MaintenanceMarginRequirement") != "" && p.GetItemData("MaintenanceMarginRequirement") != long.MinValue.ToString())
                                                {
                                                    decimal.TryParse(p.GetItemData("MaintenanceMarginRequirement"), out d_MsgMarginExcess);
                                                    myData.MarginExcess = d_MsgMarginExcess / 1000000;
                                                }
                                            }

                                            decimal d_MsgTotalEquity = 0;
                                            if (p.GetItemData("MsgTotalEquity") != "" && p.GetItemData("MsgTotalEquity") != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(p.GetItemData("MsgTotalEquity"), out d_MsgTotalEquity);
                                                myData.SumEquity = d_MsgTotalEquity / 1000000;
                                            }

                                            decimal d_MsgMarginLevel = 0;
                                            if (p.GetItemData("MsgMarginLevel") != "" && p.GetItemData("MsgMarginLevel") != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(p.GetItemData("MsgMarginLevel"), out d_MsgMarginLevel);
                                                myData.Risk = (d_MsgMarginLevel / 1000000).ToString();
                                            }

                                            decimal d_MsgOpenTradeEquity = 0;
                                            if (p.GetItemData("MsgOpenTradeEquity") != "" && p.GetItemData("MsgOpenTradeEquity") != long.MinValue.ToString())
                                            {
                                                string strMsgOpenTradeEquity = p.GetItemData("MsgOpenTradeEquity");
                                                decimal.TryParse(strMsgOpenTradeEquity, out d_MsgOpenTradeEquity);
                                                myData.FloatProfitByTrade = d_MsgOpenTradeEquity / 1000000;
                                            }
                                        }

                                        if (p.GetItemData("HEDGE_EXCH_RISK_DEGREE") != "" && p.GetItemData("HEDGE_EXCH_RISK_DEGREE") != long.MinValue.ToString())
                                        {
                                            string strTemp_HEDGE_EXCH_RISK_DEGREE = p.GetItemData("HEDGE_EXCH_RISK_DEGREE");
                                            decimal temp_HEDGE_EXCH_RISK_DEGREE;
                                            decimal.TryParse(strTemp_HEDGE_EXCH_RISK_DEGREE, out temp_HEDGE_EXCH_RISK_DEGREE);
                                            myData.HEDGE_EXCH_RISK_DEGREE = temp_HEDGE_EXCH_RISK_DEGREE;
                                        }

                                        if (p.GetItemData("COMB_BAIL_BALANCE") != "" && p.GetItemData("COMB_BAIL_BALANCE") != long.MinValue.ToString())
                                        {
                                            string strTemp_COMB_BAIL_BALANCE = p.GetItemData("COMB_BAIL_BALANCE");
                                            decimal temp_COMB_BAIL_BALANCE;
                                            decimal.TryParse(strTemp_COMB_BAIL_BALANCE, out temp_COMB_BAIL_BALANCE);
                                            myData.COMB_BAIL_BALANCE = temp_COMB_BAIL_BALANCE; ;
                                        }

                                        if (p.GetItemData("SPLIT_MARGIN") != "" && p.GetItemData("SPLIT_MARGIN") != long.MinValue.ToString())
                                        {
                                            string strTemp_SPLIT_MARGIN = p.GetItemData("SPLIT_MARGIN");
                                            decimal temp_SPLIT_MARGIN;
                                            decimal.TryParse(strTemp_SPLIT_MARGIN, out temp_SPLIT_MARGIN);
                                            myData.SPLIT_MARGIN = temp_SPLIT_MARGIN;
                                        }
                                        if (p.GetItemData("SHORT_BALANCE") != "" && p.GetItemData("SHORT_BALANCE") != long.MinValue.ToString())
                                        {
                                            string strTemp_SHORT_BALANCE = p.GetItemData("SHORT_BALANCE");
                                            decimal temp_SHORT_BALANCE;
                                            decimal.TryParse(strTemp_SHORT_BALANCE, out temp_SHORT_BALANCE);
                                            myData.SHORT_BALANCE = temp_SHORT_BALANCE;
                                        }

                                        string OPTRISK_TYPE = p.GetItemData("OPTRISK_TYPE");
                                        if (string.IsNullOrEmpty(OPTRISK_TYPE))
                                        {
                                            OPTRISK_TYPE = "-";
                                        }
                                        myData.OPTRISK_TYPE = OPTRISK_TYPE;

                                        if (p.GetItemData("PnL") != "" && p.GetItemData("PnL") != long.MinValue.ToString())
                                        {
                                            string strPnL = p.GetItemData("PnL");
                                            decimal temp_PnL;
                                            decimal.TryParse(strPnL, out temp_PnL);
                                            myData.PnL = temp_PnL / 1000000;
                                        }

                                        if (p.GetItemData("TdBSPnL") != "" && p.GetItemData("TdBSPnL") != long.MinValue.ToString())
                                        {
                                            string strTdBSPnL = p.GetItemData("TdBSPnL");
                                            decimal temp_TdBSPnL;
                                            decimal.TryParse(strTdBSPnL, out temp_TdBSPnL);
                                            myData.TdBSPnL = temp_TdBSPnL / 1000000;
                                        }

                                        if (p.GetItemData("EstCommission") != "" && p.GetItemData("EstCommission") != long.MinValue.ToString())
                                        {
                                            string strEstCommission = p.GetItemData("EstCommission");
                                            decimal temp_EstCommission;
                                            decimal.TryParse(strEstCommission, out temp_EstCommission);
                                            myData.EstCommission = temp_EstCommission / 1000000;
                                        }

                                        decimal MVO = 0;
                                        if (Common.m_dict_AccMVO.ContainsKey(myData.BrokerID + "-" + myData.Account + "-" + myData.CurrencyToSystem))
                                        {
                                            MVO = Common.m_dict_AccMVO[myData.BrokerID + "-" + myData.Account + "-" + myData.CurrencyToSystem];
                                        }

                                        decimal MVS = 0;
                                        if (Common.m_dict_AccMVS.ContainsKey(myData.BrokerID + "-" + myData.Account + "-" + myData.CurrencyToSystem))
                                        {
                                            MVS = Common.m_dict_AccMVS[myData.BrokerID + "-" + myData.Account + "-" + myData.CurrencyToSystem];
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }

                                    // The row is stored and the view notified even if the block
                                    // above threw part way through. The row then holds whatever
                                    // fields were filled in before the error.
                                    Common.dict_spGidMargin[AccMask] = myData;
                                    // The view message carries AccMask and is sent from this
                                    // worker thread.
                                    Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, AccMask, "OrderManager_UpdateSpGidMarginView");
                                })).Start();
                            }
                            break;

                        // Position updates arrive by one of two types. Before the API reports
                        // ready, only pushed POSITION events are used, and after that only
                        // POSITION_QUERY results.
                        case Define.ACCOUNT_DATA_TYPE_POSITION:
                        case Define.ACCOUNT_DATA_TYPE_POSITION_QUERY:
                            {
                                if (Common.TCTradeAPI_is_ready && dataType == Define.ACCOUNT_DATA_TYPE_POSITION) break;
                                if (!Common.TCTradeAPI_is_ready && dataType == Define.ACCOUNT_DATA_TYPE_POSITION_QUERY) break;

                                // The temporary position list is cleared for every accepted event,
                                // before any of the skip checks below.
                                Common.list_all_position_temp.Clear();

                                // An empty result is ignored while a previous query for this
                                // account returned rows. The rows are kept rather than wiped by a
                                // possibly stale empty push.
                                if (itemCount == 0)
                                {
                                    // For example, if the last recorded count for "B1-100" is 3,
                                    // an empty event for that account is skipped. If the recorded
                                    // count is 0 or there is no entry, the empty event goes on.
                                    // The prune after the loop then removes every combination row
                                    // of that account.
                                    int ret;
                                    if (dict_query_position_item_count.TryGetValue(AccMask, out ret))
                                    {
                                        if (ret > 0) continue;
                                    }
                                }

                                if ((AccMask == "")) continue;
                                // A negative count carries a status code, not rows. The loading
                                // state is not updated here because continue skips the handling at
                                // the end of this case.
                                if ((itemCount < 0)) continue;

                                // combCount counts the open combination rows read in this batch.
                                // It decides only whether the final sum message is sent.
                                int combCount = 0;
                                try
                                {
                                    string brokerID = "";
                                    string account = "";
                                    // symbols collects the identity of every open combination row
                                    // seen, for use by the prune after the loop.
                                    List<string> symbols = new List<string>(); ;
                                    // strLog2 starts with AccMask and gains one part per open
                                    // combination row.
                                    string strLog2 = AccMask;

                                    for (int i2 = 0; i2 < itemCount; i2++)
                                    {
                                        try
                                        {
                                            TCTradeWrapperAPILib.ADIPosition position = Common.GetPositionItem();
                                            int iRst = TradeAPI.GetAccountData(dataType, i2, AccMask, position);

                                            // A return other than 1 stops reading this batch. The
                                            // rows already read are still used, and the rows after
                                            // it are treated as gone by the prune below.
                                            if (iRst != 1)
                                            {
                                                Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "GetAccountData ret=" + iRst + " dataType=" + dataType + " AccMask=" + AccMask + " i=" + i2);
                                                break;
                                            }

                                            int i_LongQty = 0;
                                            int i_ShortQty = 0;
                                            int i_LongSelfCloseVolume = 0;
                                            int i_ShortSelfCloseVolume = 0;

                                            brokerID = position.BrokerID;
                                            account = position.Account;
                                            // A row with an empty symbol is skipped before any
                                            // counting or logging.
                                            if ((position.Symbol == "")) continue;

                                            // Only combination symbols are handled in this branch.
                                            // Every other symbol is skipped.
                                            if ((position.Symbol.Contains("TC.F2") || position.Symbol.Contains("TC.O2") || position.Symbol.Contains("TC.FO")))
                                            {
                                                // A combination with all quantities at zero has been
                                                // closed. The matching row is zeroed and hidden but
                                                // left in the list.
                                                if (position.SumLongQty == 0 && position.SumShortQty == 0 && position.Quantity == 0)
                                                {
                                                    // Only the first matching row is zeroed; the break
                                                    // ends the search there.
                                                    foreach (PositionData posData2 in Common.list_all_position2.ToList())
                                                    {
                                                        if (posData2.Account == position.Account && posData2.Symbol == position.Symbol && posData2.OptCombID == position.GetItemData("OptCombID") && posData2.SpreadTypeString == position.GetItemData("SpreadTypeString") && posData2.Side == position.Side)
                                                        {
                                                            posData2.IsShow = false;
                                                            posData2.Qty = 0;
                                                            posData2.SumLongQty = 0;
                                                            posData2.SumShortQty = 0;
                                                            // CalcMarketValue runs after Qty and both sums are
                                                            // set to 0, but before TQty and YQty are cleared.
                                                            posData2.CalcMarketValue();
                                                            posData2.TQty = 0;
                                                            posData2.YQty = 0;
                                                            break;
                                                        }
                                                    }
                                                    // A closed combination is not added to symbols, so
                                                    // the prune after the loop also removes this zeroed
                                                    // row from list_all_position2.
                                                    continue;
                                                }

                                                combCount++;

                                                // The identity of a combination row is its symbol,
                                                // OptCombID, SpreadTypeString and side. The prune
                                                // below compares against the same four parts.
                                                symbols.Add(position.Symbol + "," + position.GetItemData("OptCombID") + "," + position.GetItemData("SpreadTypeString") + "," + position.Side);

                                                // The CombLongPosition and CombShortPosition texts
                                                // give the long and short counts. A parse failure
                                                // gives 0.
                                                string combLongPosition = position.GetItemData("CombLongPosition");
                                                string combShortPosition = position.GetItemData("CombShortPosition");
                                                int.TryParse(combLongPosition, out i_LongQty);
                                                int.TryParse(combShortPosition, out i_ShortQty);
                                                string longSelfCloseVolume = position.GetItemData("LongSelfCloseVolume");
                                                string shortSelfCloseVolume = position.GetItemData("ShortSelfCloseVolume");

                                                int.TryParse(longSelfCloseVolume, out i_LongSelfCloseVolume);
                                                int.TryParse(shortSelfCloseVolume, out i_ShortSelfCloseVolume);

                                                strLog2 += "|" + TCoreAPI.Util.GetProductShowName2(position.Symbol) + "," + position.SumLongQty + "," + position.SumShortQty + "," + position.Quantity + "," + position.Side + ",OptCombID=" + position.GetItemData("OptCombID");
                                            }
                                            else
                                            {
                                                continue;
                                            }

                                            // If the instrument lookup throws, the per-row catch
                                            // skips sending this row. Its identity is already in
                                            // symbols, so an existing row for it survives the
                                            // prune.
                                            string s_SetPRIADJ = TCoreAPI.Util.GetInstrumentInfo(position.Symbol).SetPRIADJ;
                                            string SymbolName = "";
                                            if (SymbolName == "")
                                            {
                                                SymbolName = TCoreAPI.Util.GetProductShowName(position.Symbol);
                                            }

                                            DateTime now = System.DateTime.Now;
                                            try
                                            {
                                                int TransactDate = position.TransactDate;
                                                int TransactTime = position.TransactTime;
                                                // The row time comes from the packed UTC date
                                                // (yyyymmdd) and time (HHMMSS). If either is missing
                                                // or invalid, the current time is used, and that
                                                // time is treated as local.
                                                if (TransactDate != int.MinValue && TransactTime != int.MinValue)
                                                {
                                                    // For example, a time of 93015 gives 09:30:15 UTC.
                                                    // An impossible value, such as month 13, makes the
                                                    // constructor throw, and the empty catch keeps
                                                    // DateTime.Now.
                                                    now = new DateTime(TransactDate / 10000, TransactDate % 10000 / 100, TransactDate % 100, TransactTime / 10000, TransactTime % 10000 / 100, TransactTime % 100, DateTimeKind.Utc);
                                                }
                                            }
                                            catch
                                            {
                                            }

                                            // ToLocalTime leaves DateTime.Now unchanged because
                                            // its kind is Local. A UTC value is shifted by the
                                            // local offset.
                                            DateTime local_dt = now.ToLocalTime();
                                            string TransactTime2 = local_dt.ToString("HH:mm:ss");
                                            string ExpirationDate = TCoreAPI.Util.GetExpirationDate(position.Symbol);

                                            string SpreadType = position.GetItemData("SpreadType");
                                            if (SpreadType == "")
                                            {
                                                SpreadType = "0";
                                            }
                                            string SpreadTypeString = position.GetItemData("SpreadTypeString");

                                            decimal SettlemmentPrice = 0;
                                            decimal PrevSettlemmentPrice = 0;
                                            // Both settlement locals are the sentinel. The display
                                            // strings passed to the row come from the position's
                                            // own settlement prices instead.
                                            SettlemmentPrice = long.MinValue;
                                            PrevSettlemmentPrice = long.MinValue;
                                            string OptCombID_ = position.GetItemData("OptCombID");
                                            string OptCombCode = position.GetItemData("OptCombCode");
                                            if (OptCombCode == "")
                                            {
                                                OptCombCode = position.GetItemData("GroupCode");
                                            }
                                            string OptCombEnableAmount = position.GetItemData("OptCombEnableAmount");
                                            int OptCombEnableAmount_ = 0;
                                            int.TryParse(OptCombEnableAmount, out OptCombEnableAmount_);

                                            string hf = position.GetItemData("HedgeFlag");
                                            string hf2 = position.GetItemData("HedgeFlag2");

                                            string tempSplitMargin = position.GetItemData("SplitMargin");
                                            decimal SplitMargin = 0;
                                            if (((tempSplitMargin == "")) || tempSplitMargin == long.MinValue.ToString())
                                            {
                                                SplitMargin = long.MinValue;
                                            }
                                            else
                                            {
                                                // For example, "25000000000" gives 2.5. A text that
                                                // fails to parse gives 0.
                                                decimal.TryParse(tempSplitMargin, out SplitMargin);
                                                // SplitMargin uses the 1e10 scale. An empty value or
                                                // the sentinel text gives long.MinValue.
                                                SplitMargin = SplitMargin / 10000000000;
                                            }

                                            // Position amounts are scaled by 1e10. Missing
                                            // quantities, which come as int.MinValue or below,
                                            // become 0, while missing amounts keep the
                                            // long.MinValue sentinel.
                                            PositionData posData = new PositionData(position.Account + "", SymbolName, position.Side + "", position.Quantity, position.TodayLongQty - position.TodayShortQty, position.YdLongQty - position.YdShortQty, (position.Side == (int)BSEnum.Buy) ? position.Quantity : 0, (position.Side == (int)BSEnum.Sell) ? position.Quantity : 0, position.AvgPrice, position.LongAvgPrice, position.ShortAvgPrice, SettlemmentPrice, PrevSettlemmentPrice, position.BrokerID, position.Symbol, position.SymbolA, position.SymbolB, position.CurrencyToSystem, position.AccountName, position.UsedMargin == long.MinValue ? long.MinValue : (decimal)position.UsedMargin / 10000000000, position.FrozenMargin == long.MinValue ? long.MinValue : (decimal)position.FrozenMargin / 10000000000, position.Commission == long.MinValue ? long.MinValue : (decimal)position.Commission / 10000000000, position.StrikePrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(position.Symbol, position.StrikePrice), position.CallPut, position.SettlementPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(position.Symbol, position.SettlementPrice), position.PrevSettlementPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(position.Symbol, position.PrevSettlementPrice), "", "", "", 0, true, 0, position.LongFrozen <= int.MinValue ? 0 : position.LongFrozen, position.ShortFrozen <= int.MinValue ? 0 : position.ShortFrozen, position.LongFrozenAmount <= long.MinValue ? 0 : (decimal)position.LongFrozenAmount, position.ShortFrozenAmount <= long.MinValue ? 0 : (decimal)position.ShortFrozenAmount, position.OpenVolume <= int.MinValue ? 0 : position.OpenVolume, position.CloseVolume <= int.MinValue ? 0 : position.CloseVolume, position.PositionCost == long.MinValue ? long.MinValue : (decimal)position.PositionCost / 10000000000, position.OpenCost == long.MinValue ? long.MinValue : (decimal)position.OpenCost / 10000000000, position.OpenAmount == long.MinValue ? long.MinValue : (decimal)position.OpenAmount / 10000000000, position.CloseAmount == long.MinValue ? long.MinValue : (decimal)position.CloseAmount / 10000000000, position.CloseProfitByDate == long.MinValue ? long.MinValue : (decimal)position.CloseProfitByDate / 10000000000, position.CloseProfitByTrade == long.MinValue ? long.MinValue : (decimal)position.CloseProfitByTrade / 10000000000, position.PreMargin == long.MinValue ? long.MinValue : (decimal)position.PreMargin / 10000000000, position.FrozenCash == long.MinValue ? long.MinValue : (decimal)position.FrozenCash / 10000000000, position.CashIn == long.MinValue ? long.MinValue : (decimal)position.CashIn / 10000000000, position.StrikeFrozen <= int.MinValue ? 0 : position.StrikeFrozen, position.StrikeFrozenAmount == long.MinValue ? long.MinValue : (decimal)position.StrikeFrozenAmount / 10000000000, position.AbandonFrozen <= int.MinValue ? 0 : position.AbandonFrozen, i_LongQty <= int.MinValue ? 0 : i_LongQty, i_ShortQty <= int.MinValue ? 0 : i_ShortQty, position.CombLongFrozen <= int.MinValue ? 0 : position.CombLongFrozen, position.CombShortFrozen <= int.MinValue ? 0 : position.CombShortFrozen, position.Covered <= int.MinValue ? 0 : position.Covered, position.TodayLongQty <= int.MinValue ? 0 : position.TodayLongQty, position.TodayShortQty <= int.MinValue ? 0 : position.TodayShortQty, position.YdLongQty <= int.MinValue ? 0 : position.YdLongQty, position.YdShortQty <= int.MinValue ? 0 : position.YdShortQty, position.WorkingLong <= int.MinValue ? 0 : position.WorkingLong, position.WorkingShort <= int.MinValue ? 0 : position.WorkingShort, TransactTime2, position.Lock_ExecFrozen <= int.MinValue ? 0 : position.Lock_ExecFrozen, position.LongAvailable <= int.MinValue ? 0 : position.LongAvailable, position.ShortAvailable <= int.MinValue ? 0 : position.ShortAvailable, position.TdBuyQty <= int.MinValue ? 0 : position.TdBuyQty, position.TdSellQty <= int.MinValue ? 0 : position.TdSellQty, position.TdTotalQty <= int.MinValue ? 0 : position.TdTotalQty, position.OpenPrice == long.MinValue ? 0 : position.OpenPrice, position.Exchange, ExpirationDate, SpreadType, SpreadTypeString, i_LongSelfCloseVolume <= int.MinValue ? 0 : i_LongSelfCloseVolume, i_ShortSelfCloseVolume <= int.MinValue ? 0 : i_ShortSelfCloseVolume, s_SetPRIADJ, OptCombID_, OptCombCode, OptCombEnableAmount_ <= int.MinValue ? 0 : OptCombEnableAmount_, hf, hf2, position.BrokerName);
                                            // SplitMargin is not among the constructor arguments
                                            // here, so it is set on the row afterwards.
                                            posData.SplitMargin = SplitMargin;

                                            // The -4 lookup type fills in the contract's Chinese
                                            // name. An empty result leaves the existing value.
                                            string ChineseContractName = UserControl4.QuoteAPI.SymbolLookup(-4, position.Symbol);
                                            if (!String.IsNullOrEmpty(ChineseContractName))
                                            {
                                                posData.ChineseContractName = ChineseContractName;
                                            }

                                            long Delta = position.GetItemVal("$Delta");
                                            long Gamma = position.GetItemVal("1Pct$Gamma");
                                            long Vega = position.GetItemVal("$Vega");
                                            long Theta = position.GetItemVal("$Theta");
                                            long Rho = position.GetItemVal("$Rho");

                                            decimal dk1 = 0;
                                            decimal dk2 = 0;
                                            decimal dk3 = 0;
                                            decimal dk4 = 0;
                                            decimal dk5 = 0;

                                            // A missing Greek is shown as 0 and not as the
                                            // sentinel. Values use the 1e10 scale.
                                            if (Delta != long.MinValue)
                                            {
                                                // For example, a raw Delta of 5000000000 gives 0.5.
                                                dk1 = (decimal)Delta / 10000000000;
                                            }
                                            if (Gamma != long.MinValue)
                                            {
                                                dk2 = (decimal)Gamma / 10000000000;
                                            }
                                            if (Vega != long.MinValue)
                                            {
                                                dk3 = (decimal)Vega / 10000000000;
                                            }
                                            if (Theta != long.MinValue)
                                            {
                                                dk4 = (decimal)Theta / 10000000000;
                                            }
                                            if (Rho != long.MinValue)
                                            {
                                                dk5 = (decimal)Rho / 10000000000;
                                            }

                                            posData.DDelta = dk1;
                                            posData.PctDGamma = dk2;
                                            posData.DTheta = dk4;
                                            posData.DVega = dk3;
                                            posData.DRho = dk5;

                                            if (position.Side == (int)BSEnum.Sell)
                                            {
                                                decimal NomMarketValue = (posData.PositionCost == long.MinValue) ? 0 : posData.PositionCost;
                                            }

                                            posData.dataobj = posData;

                                            // Plain futures and stocks get a delta of 1, formatted
                                            // with Common.frac_Delta decimal places.
                                            if (posData.Symbol.StartsWith("TC.F.") || posData.Symbol.StartsWith("TC.S."))
                                            {
                                                // For example, with frac_Delta 2 the text is "1.00".
                                                posData.Delta = string.Format("{0:F" + Common.frac_Delta + "}", 1);
                                            }

                                            decimal tempValue = 0;
                                            tempValue = (posData.UsedMargin == long.MinValue) ? 0 : posData.UsedMargin;
                                            if (posData.UsedMargin != long.MinValue)
                                            {
                                                // These dictionaries are keyed by Account plus
                                                // Symbol with no separator, so Account "100" and
                                                // Symbol "TC.F2.X" give "100TC.F2.X". Amounts are
                                                // stored only when present.
                                                Common.m_dict_UsedMargin[posData.Account + posData.Symbol] = tempValue;
                                            }
                                            if (posData.FrozenMargin != long.MinValue)
                                            {
                                                Common.m_dict_FrozenMargin[posData.Account + posData.Symbol] = posData.FrozenMargin;
                                            }
                                            if (posData.Commission != long.MinValue)
                                            {
                                                Common.m_dict_Commission[posData.Account + posData.Symbol] = posData.Commission;
                                            }
                                            if (posData.OpenAmount != long.MinValue)
                                            {
                                                Common.m_dict_OpenAmount[posData.Account + posData.Symbol] = posData.OpenAmount;
                                            }
                                            if (posData.CloseAmount != long.MinValue)
                                            {
                                                Common.m_dict_CloseAmount[posData.Account + posData.Symbol] = posData.CloseAmount;
                                            }
                                            if (posData.CloseProfitByDate != long.MinValue)
                                            {
                                                Common.m_dict_CloseProfitByDate[posData.Account + posData.Symbol] = posData.CloseProfitByDate;
                                            }
                                            if (posData.CloseProfitByTrade != long.MinValue)
                                            {
                                                Common.m_dict_CloseProfitByTrade[posData.Account + posData.Symbol] = posData.CloseProfitByTrade;
                                            }
                                            if (posData.PreMargin != long.MinValue)
                                            {
                                                Common.m_dict_PreMargin[posData.Account + posData.Symbol] = posData.PreMargin;
                                            }
                                            if (posData.FrozenCash != long.MinValue)
                                            {
                                                Common.m_dict_FrozenCash[posData.Account + posData.Symbol] = posData.FrozenCash;
                                            }
                                            if (posData.CashIn != long.MinValue)
                                            {
                                                Common.m_dict_CashIn[posData.Account + posData.Symbol] = posData.CashIn;
                                            }
                                            // StrikeFrozen, AbandonFrozen and the four combination
                                            // counts are stored for every row, with no presence
                                            // test.
                                            Common.m_dict_StrikeFrozen[posData.Account + posData.Symbol] = posData.StrikeFrozen;
                                            if (posData.StrikeFrozenAmount != long.MinValue)
                                            {
                                                Common.m_dict_StrikeFrozenAmount[posData.Account + posData.Symbol] = posData.StrikeFrozenAmount;
                                            }
                                            Common.m_dict_AbandonFrozen[posData.Account + posData.Symbol] = posData.AbandonFrozen;
                                            Common.m_dict_CombLongPosition[posData.Account + posData.Symbol] = posData.CombLongPosition;
                                            Common.m_dict_CombShortPosition[posData.Account + posData.Symbol] = posData.CombShortPosition;
                                            Common.m_dict_CombLongFrozen[posData.Account + posData.Symbol] = posData.CombLongFrozen;
                                            Common.m_dict_CombShortFrozen[posData.Account + posData.Symbol] = posData.CombShortFrozen;

                                            // The finished row is passed on through
                                            // SendMessageToUC4 without a refresh request, which is
                                            // what the false argument asks for.
                                            SendMessageToUC4(posData, false);
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }

                                    // POSITION and POSITION_QUERY share this snapshot. A change of
                                    // source alone therefore logs nothing if the text is the same.
                                    if (!dict_q_position_log_string.ContainsKey(AccMask) || dict_q_position_log_string[AccMask] != strLog2)
                                    {
                                        if (dataType == Define.ACCOUNT_DATA_TYPE_POSITION)
                                        {
                                            Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "8strLog=" + strLog2);
                                        }
                                        else if (dataType == Define.ACCOUNT_DATA_TYPE_POSITION_QUERY)
                                        {
                                            Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "11strLog=" + strLog2);
                                        }
                                        dict_q_position_log_string[AccMask] = strLog2;
                                    }

                                    // Rows for this account that were absent from the batch are
                                    // zeroed, so any view still holding them shows nothing. They
                                    // are then removed from the list.
                                    foreach (PositionData posData in Common.list_all_position2.ToList())
                                    {
                                        // For example, a row for "B1-100" whose identity
                                        // "TC.F2.X,12,SP,1" is missing from symbols is zeroed and
                                        // then removed.
                                        if (posData.BrokerID + "-" + posData.Account == AccMask && !symbols.Contains(posData.Symbol + "," + posData.OptCombID + "," + posData.SpreadTypeString + "," + posData.Side))
                                        {
                                            posData.IsShow = false;
                                            posData.Qty = 0;
                                            posData.SumLongQty = 0;
                                            posData.SumShortQty = 0;
                                            posData.CalcMarketValue();
                                            posData.TQty = 0;
                                            posData.YQty = 0;

                                            Common.list_all_position2.Remove(posData);
                                        }
                                    }


                                    // UpdatePosition goes out with an empty string even when no
                                    // row changed.
                                    Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, "", "OrderManager_UpdatePosition");
                                    Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_RefreshPositionData2");
                                    // One refresh is sent for the default view and one for each
                                    // non-empty group ID.
                                    foreach (string _groupID in Common.dict_groupID_showAcc.Keys)
                                    {
                                        if (_groupID != "")
                                        {
                                            Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, _groupID, "OrderManager_RefreshPositionData2");
                                        }
                                    }

                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }

                                // A non-negative count ends combination-position loading for this
                                // account. -200 can only arrive here through the POSITION_QUERY
                                // and readiness checks, because other negative counts leave the
                                // case early.
                                if (itemCount >= 0)
                                {
                                    if (list_showLoading_combPosition.Contains(AccMask))
                                    {
                                        list_showLoading_combPosition.Remove(AccMask);
                                        Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "list_showLoading_combPosition remove acc=" + AccMask);
                                    }

                                    // CombPositionReloadOK goes out whenever no account is still
                                    // loading combination positions, even if AccMask was not in
                                    // the list.
                                    if (list_showLoading_combPosition.Count == 0)
                                    {
                                        Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_CombPositionReloadOK");
                                    }
                                }
                                else if (itemCount == -200)
                                {
                                    if (list_showLoading_combPosition.Contains(AccMask))
                                    {
                                        list_showLoading_combPosition.Remove(AccMask);
                                        Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "list_showLoading_combPosition remove acc=" + AccMask);

                                        Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, (int)Define.SHOW_MSG_TYPE.QUERY_POSITION, "OrderManager_ShowQueryPositionFailMsgWindow");
                                    }
                                }

                                // The summary message is sent only when this batch held at least
                                // one active combination.
                                if (combCount > 0)
                                {
                                    Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_CombPositionDataSumChange");
                                }
                            }
                            break;

                        // The report list is reset and every report is reloaded. The maps are
                        // cleared first, and the views are deleted on the UI thread before they
                        // are filled again.
                        case Define.ACCOUNT_DATA_TYPE_REPORT_RESET:
                            {
                                try
                                {
                                    TCTradeWrapperAPILib.RPTReports itemArray = new TCTradeWrapperAPILib.RPTReportsClass();
                                    // Call 3 with an empty ID fills itemArray with the IDs of all
                                    // reports. Each report is then read by ID with call 0.
                                    TradeAPI.GetReportData(3, "", itemArray);

                                    // reportMap, list_all_report and dict_reportData are all
                                    // emptied on the queue thread before the view delete is
                                    // queued.
                                    Common.reportMap.Clear();
                                    Common.list_all_report.Clear();
                                    Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "clear list_all_report ReportID");

                                    Common.dict_reportData.Clear();

                                    Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "[DequeueOnAccountUpdate] TradeAPI_OnReportReset reports.Count = " + itemArray.Count);

                                    DispatcherOperation op = this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                    {
                                        try
                                        {
                                            Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_DeleteView");

                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }

                                    }));
                                    // The wait makes sure the views are deleted before reports are
                                    // pushed at ContextIdle priority.
                                    op.Wait();

                                    // The loop runs from the last index to the first. Only a
                                    // return of 1 stores the report.
                                    for (int index = itemArray.Count - 1; 0 <= index; index += -1)
                                    {
                                        string reportID = itemArray.GetReportID(index);
                                        TCTradeWrapperAPILib.RPTExecutionReport report = Common.GetReportItem();
                                        // A report whose read does not return 1 is skipped. It
                                        // stays missing from reportMap until the next reset.
                                        int ret = TradeAPI.GetReportData(0, reportID, report);
                                        if (ret == 1)
                                        {
                                            string s_BrokerAccount = report.BrokerID + "-" + report.Account;

                                            Common.reportMap[reportID] = report;

                                            // reportMap is filled on this thread, while each
                                            // report's view update is queued at ContextIdle
                                            // through SendMessageToUC2.
                                            SendMessageToUC2(report, false, DispatcherPriority.ContextIdle, 0);
                                        }

                                    }

                                    Func.SystemLogger(LogStatus.LOG_LEVEL_ACCOUNT, this, "[DequeueOnAccountUpdate] TradeAPI_OnReportReset end");

                                    // CreateView and UpdateWorkBuySellQty are sent after every
                                    // report has been queued.
                                    Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_CreateView");

                                    Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_UpdateWorkBuySellQty");

                                    // ReportLoadOK is posted through sync, so it runs after the
                                    // messages queued above.
                                    sync.Post(_ =>
                                    {
                                        Logger.Debug(this, "5 send OrderManager_ReportLoadOK");
                                        Func.SendMessage(this, MessageType.MESSAGE_TYPE_GENERAL, null, "OrderManager_ReportLoadOK");
                                    }, null);
                                }
                                catch (System.Exception)
                                {
                                }
                            }
                            // The empty catch above swallows any exception in the reset, with no
                            // log line and no ReportLoadOK.
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // The event that threw is not requeued. Its message and stack trace are logged
                    // at error level.
                    Func.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }

    }
}
