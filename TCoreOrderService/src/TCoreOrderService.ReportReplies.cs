/*
 * Answers account queries from in-memory stores: spread positions, margins, execution and fill
 * reports, hedge pools, exercise data, combined reports, report-monitor data, alerts and alert
 * history, and closed positions. Most methods copy the matching items into a local list while
 * holding that store's reader lock, release the lock, and then raise an event once per item with
 * the request's TxID and a flag that is true only on the last item, so the receiver knows where
 * the reply ends. The key from request.ToAccountKey selects either every account (when
 * IsEmptyAccountAccountKey accepts it) or one account's bucket; execution-report queries for a
 * main account expand to its sub-accounts instead. Fill, active-report and alert-history replies
 * instead pass the whole collection to request.Callback in a single call. Most methods catch and
 * log exceptions rather than let them reach the caller.
 */
namespace TCoreOrderService
{
    using Puzzle.Predefine.Interfaces.Services.Order;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Puzzle.Predefine.Constants;
    using Puzzle.Predefine.Domains.Services.Order;
    using Puzzle.Predefine.Domains.Services.Quote;
    using Puzzle.Predefine.Interfaces;
    using global::TCoreOrderService.Command;

    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        #region [
        /// <summary>
        /// Sends each spread position whose Symbol is in request.Symbols (or every position when
        /// Symbols is null) to OnSpreadPosition, ordered by ToPositionKey. Keys go into a list and
        /// positions into a key-to-position map while the reader lock is held; the list is then
        /// sorted and walked outside the lock. For example, matches keyed "B", "A", "C" are raised
        /// as A(false), B(false), C(true). When nothing matches, no event is raised, so the
        /// receiver gets no end marker.
        /// </summary>
        private void ReplySpreadPosition(PositionRequestCommand request)
        {
            try
            {
                // With no subscriber, the method returns without taking the lock or copying
                // anything.
                if (OnSpreadPosition != null)
                {
                    Position spos = null;
                    // Add throws if two positions produce the same ToPositionKey; the inner catch
                    // then logs it, and the positions gathered before that point are still sent.
                    Dictionary<string, Position> pos = new Dictionary<string, Position>();
                    List<string> pos_list = new List<string>();
                    // 讀鎖
                    _SpreadPositionLock.AcquireReaderLock(-1);
                    try
                    {
                        foreach (KeyValuePair<string, Position> kv in _spreadpositions)
                        {
                            // symbols == null 不過濾
                            if ((request.Symbols == null || request.Symbols.Contains(kv.Value.Symbol)))
                            {
                                spos = kv.Value;
                                // Null entries in the store are skipped, so they never reach
                                // subscribers and never take up the last-item flag.
                                if (spos != null)
                                {
                                    pos_list.Add(spos.ToPositionKey());
                                    pos.Add(spos.ToPositionKey(), spos);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logManager.Error(this, ex);
                    }
                    // The lock is released before any event is raised, so subscriber code runs
                    // without holding it and writers to the spread-position store are not held up
                    // while the reply is delivered.
                    _SpreadPositionLock.ReleaseReaderLock();
                    if (pos_list.Count > 0)
                    {
                        // Sorting the keys makes the reply order independent of the dictionary's
                        // enumeration order; the map then recovers each position from its key.
                        pos_list.Sort();
                        for (int i = 0; i < pos_list.Count; i++)
                        {
                            string pos_key = pos_list[i];
                            spos = pos[pos_key];
                            // Only the final element carries true, which tells the receiver that
                            // this TxID's reply is complete.
                            if (i == pos_list.Count - 1)
                            {
                                OnSpreadPosition?.Invoke(spos, request.TxID, true);
                            }
                            else
                            {
                                OnSpreadPosition?.Invoke(spos, request.TxID, false);
                            }
                        }
                        pos_list.Clear();
                        pos.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                // The outer failure message is prefixed with _shortID and logs only the exception
                // message, not the exception object as the inner catch does.
                _logManager.Error(string.Format("[{0}] TCoreOrderService ReplySpreadPosition :{1}", _shortID, ex.Message));
            }
        }

        /// <summary>
        /// Sends BalanceMargin entries to OnBalanceMargin. _balMargins holds, for each account key,
        /// a dictionary of margins. An empty account key flattens every account; a known key sends
        /// only that account's entries; an unknown key leaves the list empty, so no event is raised
        /// at all. Entries are sent in dictionary enumeration order, without sorting.
        /// </summary>
        private void ReplyMargin(MarginRequestCommand request)
        {
            try
            {
                if (OnBalanceMargin != null)
                {
                    BalanceMargin pos = null;
                    List<BalanceMargin> pos_list = new List<BalanceMargin>();
                    // This key decides the scope: the all-accounts branch, a single-account
                    // lookup, or nothing.
                    string act_key = request.ToAccountKey();
                    if (ReportRequest.IsEmptyAccountAccountKey(act_key))
                    {
                        // 讀鎖
                        _MarginLock.AcquireReaderLock(-1);
                        try
                        {
                            // Outer entries are accounts and inner entries are individual margins.
                            // Nulls are dropped so that the last-item flag lands on a real margin.
                            foreach (KeyValuePair<string, Dictionary<string, BalanceMargin>> kv in _balMargins)
                            {
                                foreach (KeyValuePair<string, BalanceMargin> kv2 in kv.Value)
                                {
                                    pos = kv2.Value;
                                    if (pos != null)
                                    {
                                        pos_list.Add(pos);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _MarginLock.ReleaseReaderLock();
                    }
                    else if (_balMargins.ContainsKey(act_key))
                    {
                        Dictionary<string, BalanceMargin> dic = _balMargins[act_key];
                        // 讀鎖
                        _MarginLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (KeyValuePair<string, BalanceMargin> kv in dic)
                            {
                                pos = kv.Value;
                                if (pos != null)
                                {
                                    pos_list.Add(pos);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _MarginLock.ReleaseReaderLock();
                    }
                    // Runs outside the lock on the copied list. With three margins, the events
                    // carry false, false, true; with none, nothing is raised.
                    for (int i = 0; i < pos_list.Count; i++)
                    {
                        pos = pos_list[i];
                        if (i == pos_list.Count - 1)
                        {
                            OnBalanceMargin?.Invoke(pos, request.TxID, true);
                        }
                        else
                        {
                            OnBalanceMargin?.Invoke(pos, request.TxID, false);
                        }
                    }
                    pos_list.Clear();
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Sends execution reports to OnQueryExecutionReport. Order comes from the parallel key
        /// lists (_executionReport_list_all for all accounts, _executionReport_list per account),
        /// which are walked from the end to the start. The last-listed report is therefore sent
        /// first, and the first-listed one carries the true flag.
        /// </summary>
        private void ReplyExecutionReport(ReportRequest request)
        {
            try
            {
                if (OnQueryExecutionReport != null)
                {
                    ExecutionReport pos = null;
                    List<ExecutionReport> pos_list = new List<ExecutionReport>();
                    string act_key = request.ToAccountKey();
                    if (ReportRequest.IsEmptyAccountAccountKey(act_key))
                    {
                        //讀鎖
                        _ExecReportLock.AcquireReaderLock(-1);
                        try
                        {
                            // Walking the index backwards reverses the list. With keys [k1, k2,
                            // k3], the reports go out as k3, k2, k1, and k1 is flagged last.
                            for (int i = _executionReport_list_all.Count - 1; i >= 0; i--)
                            {
                                string key = _executionReport_list_all[i];
                                // Every key in the ordered list is expected in
                                // _executionReport_all. A missing key makes the indexer throw; the
                                // catch logs it, and the reports collected up to that point are
                                // still sent.
                                pos = _executionReport_all[key];
                                // SymbolType.Combined turns the symbol-type filter off; any other
                                // value keeps only reports with that exact SymbolType. This filter
                                // exists only in the all-accounts branch, so the account-specific
                                // branches below return every symbol type.
                                if (!SymbolType.Combined.Equals(request.SymbolType))
                                {
                                    if (!request.SymbolType.Equals(pos.SymbolType))
                                    {
                                        continue;
                                    }
                                }
                                pos_list.Add(pos);
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _ExecReportLock.ReleaseReaderLock();
                    }
                    else
                    {
                        //是否為子母帳號
                        bool IsMainSubAccount = false;
                        // Account records in _accounts are keyed as BrokerID-Account, which is a
                        // different format from act_key. This lookup only decides whether the
                        // request is for a main account.
                        string accountKey = request.BrokerID + "-" + request.Account;
                        if (_accounts.ContainsKey(accountKey))
                            if (_accounts[accountKey].AccountGroupType == AccountGroupType.MainAccount)
                                IsMainSubAccount = true;
                        // For a main account, only the sub-accounts' reports are gathered. The
                        // main account's own act_key bucket is not read on this path.
                        if (IsMainSubAccount) // 取得主帳號下所有子帳號資料
                        {
                            foreach (var subAccount in _accounts[accountKey].SubAccounts)
                            {
                                // Sub-account keys are built with the same AccountKeyFormat and
                                // the request's Exchange, so they match the keys used to store
                                // execution reports.
                                string act_sub_key = string.Format(PuzzleConstant.AccountKeyFormat, request.Exchange, subAccount.BrokerId, subAccount.AccountId);
                                //讀鎖
                                _ExecReportLock.AcquireReaderLock(-1);
                                if (_executionReport.ContainsKey(act_sub_key))
                                {
                                    try
                                    {
                                        var item = _executionReport[act_sub_key];
                                        // Each sub-account's key list is walked backwards as well,
                                        // so within every sub-account the last-listed report comes
                                        // first. Sub-accounts follow the order of SubAccounts.
                                        for (int i = _executionReport_list[act_sub_key].Count - 1; i >= 0; i--)
                                        {
                                            string key = _executionReport_list[act_sub_key][i];
                                            pos = item[key];
                                            pos_list.Add(pos);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        _logManager.Error(this, ex);
                                    }
                                }
                                _ExecReportLock.ReleaseReaderLock();
                            }
                        }
                        else
                        {
                            //讀鎖
                            _ExecReportLock.AcquireReaderLock(-1);
                            // Same walk as a sub-account, but for the single requested account
                            // key. An unknown key yields an empty list and no event.
                            if (_executionReport.ContainsKey(act_key))
                            {
                                try
                                {
                                    var dic = _executionReport[act_key];
                                    for (int i = _executionReport_list[act_key].Count - 1; i >= 0; i--)
                                    {
                                        string key = _executionReport_list[act_key][i];
                                        pos = dic[key];
                                        pos_list.Add(pos);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _logManager.Error(this, ex);
                                }
                            }
                            _ExecReportLock.ReleaseReaderLock();
                        }
                    }
                    // The flag is true only on the final report across all collected accounts.
                    // When no report was found, nothing is raised.
                    for (int i = 0; i < pos_list.Count; i++)
                    {
                        pos = pos_list[i];
                        if (i == pos_list.Count - 1)
                        {
                            OnQueryExecutionReport?.Invoke(pos, request.TxID, true);
                        }
                        else
                        {
                            OnQueryExecutionReport?.Invoke(pos, request.TxID, false);
                        }
                    }
                    pos_list.Clear();
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Returns fill reports as one List&lt;FilledReport&gt; through request.Callback instead of
        /// per-item events. Both branches walk the global key order from
        /// _filledReport_list_all.GetOrderedKeys(). The per-account branch keeps only the keys
        /// present in that account's dictionary, so an account's fills follow the same global
        /// ordering. The callback is invoked even when the list is empty.
        /// </summary>
        private void ReplyFilledReport(ReportRequest request)
        {
            try
            {
                // Without a callback there is nobody to deliver to, so the method returns before
                // taking the lock.
                if (request.Callback is null) return;
                List<FilledReport> fill_list = new List<FilledReport>();
                // The set drops a fill that was already added, judged by FilledReport's equality
                // (reference equality unless the type overrides it). If the ordered key sequence
                // repeats a key, only one copy reaches fill_list.
                HashSet<FilledReport> fills = new HashSet<FilledReport>();

                string act_key = request.ToAccountKey();

                _FillReportLock.AcquireReaderLock(-1);
                try
                {
                    if (ReportRequest.IsEmptyAccountAccountKey(act_key))
                    {
                        foreach (var exOrderID in _filledReport_list_all.GetOrderedKeys())
                        {
                            if (_filledReport_all.TryGetValue(exOrderID, out var ret))
                            {
                                // Combined means no symbol-type filter; otherwise only fills whose
                                // SymbolType equals the request's are kept.
                                if (!SymbolType.Combined.Equals(request.SymbolType))
                                {
                                    if (!request.SymbolType.Equals(ret.SymbolType))
                                    {
                                        continue;
                                    }
                                }
                                if (fills.Add(ret))
                                {
                                    fill_list.Add(ret);
                                }
                            }
                        }
                    }
                    else
                    {
                        Dictionary<string, FilledReport> reports;
                        // If the account has no fill dictionary, nothing is added and the callback
                        // later receives an empty list.
                        if (_filledReports.TryGetValue(act_key, out reports))
                        {
                            // Walking the global ordered keys and probing the account's dictionary
                            // costs one lookup per global fill, but keeps the per-account reply in
                            // the same order as the global list.
                            foreach (var exOrderID in _filledReport_list_all.GetOrderedKeys())
                            {
                                if (reports.TryGetValue(exOrderID, out FilledReport report))
                                {
                                    if (!SymbolType.Combined.Equals(request.SymbolType))
                                    {
                                        if (!request.SymbolType.Equals(report.SymbolType))
                                        {
                                            continue;
                                        }
                                    }
                                    if (fills.Add(report))
                                    {
                                        fill_list.Add(report);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logManager.Error(this, ex);
                }
                finally
                {
                    // Releasing in finally guarantees the reader lock is returned even when
                    // collecting throws.
                    _FillReportLock.ReleaseReaderLock();
                }
                // The callback runs after the lock has been released, and it receives the list
                // object itself; fill_list is not cleared afterwards, only the dedup set.
                request.Callback?.Invoke(fill_list);
                fills.Clear();
            }
            catch (Exception ex)
            {
                // Outer failures, including any exception thrown by the callback, go to Trace
                // rather than to _logManager.
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends hedge pools to OnHedgePool with a one-item lag: each value is held in pos and sent
        /// with false only when the next value is reached, and the value still held after the loop
        /// is sent with true. For example, pools A, B, C go out as A(false) when B is read,
        /// B(false) when C is read, and C(true) after the loop. A null value is never sent, and if
        /// the final value is null, no item carries true.
        /// </summary>
        private void ReplyHedgePool(HedgePoolRequestCommand request)
        {
            if (OnHedgePool != null)
            {
                string act_key = request.ToAccountKey();
                // The empty key covers every account's pools. A key not found in _hedgePools sends
                // nothing.
                if (ReportRequest.IsEmptyAccountAccountKey(act_key))
                {
                    HedgePool pos = null;
                    foreach (KeyValuePair<string, Dictionary<string, HedgePool>> kv in _hedgePools)
                    {
                        foreach (KeyValuePair<string, HedgePool> kv2 in kv.Value)
                        {
                            if (pos != null)
                            {
                                OnHedgePool?.Invoke(pos, request.TxID, false);
                            }
                            pos = kv2.Value;
                        }
                    }
                    // Sends whatever value the loop left held as the closing item of the reply.
                    if (pos != null)
                    {
                        OnHedgePool?.Invoke(pos, request.TxID, true);
                    }
                }
                else if (_hedgePools.ContainsKey(act_key))
                {
                    HedgePool pos = null;
                    // Same lagging walk, limited to one account's dictionary.
                    foreach (KeyValuePair<string, HedgePool> kv in _hedgePools[act_key])
                    {
                        if (pos != null)
                        {
                            OnHedgePool?.Invoke(pos, request.TxID, false);
                        }
                        pos = kv.Value;
                    }
                    if (pos != null)
                    {
                        OnHedgePool?.Invoke(pos, request.TxID, true);
                    }
                }
            }
        }

        /// <summary>
        /// Collects active execution reports into a HashSet and passes the set to request.Callback.
        /// For each report that passes the Symbols filter, the previously held pos is added first.
        /// A report then becomes pos only if it passes the SymbolType filter and IsActive is true.
        /// pos is added again after each account's dictionary. Because the set drops repeats, the
        /// outcome is every active report matching both filters. The set's enumeration order is not
        /// defined, and the callback receives an empty set when nothing matches.
        /// </summary>
        private void ReplyActiveReport(ReportRequest request)
        {
            try
            {
                Action<object> action = request.Callback;
                // A HashSet is used because the lagging pos is added many times over (once per
                // later matching report and once per dictionary); the set keeps a single copy.
                HashSet<ExecutionReport> pos_list = new HashSet<ExecutionReport>();
                if (action != null)
                {
                    string act_key = request.ToAccountKey();
                    if (ReportRequest.IsEmptyAccountAccountKey(act_key))
                    {
                        //讀鎖
                        _ExecReportLock.AcquireReaderLock(-1);
                        try
                        {
                            // pos is declared outside the account loop, so the last active report
                            // of one account is carried into the next account's walk and added
                            // again; the set absorbs the repeat.
                            ExecutionReport pos = null;
                            foreach (var dic in _executionReport)
                            {
                                foreach (var item in dic.Value)
                                {
                                    if (request.Symbols == null || request.Symbols.Contains(item.Value.Symbol))
                                    {
                                        // Example within one account: active A, inactive B, active
                                        // C, all with matching symbols. A becomes pos; at B, A is
                                        // added; at C, A is added again and C becomes pos; after
                                        // the loop, C is added. The set ends as {A, C}.
                                        if (pos != null)
                                        {
                                            pos_list.Add(pos);
                                        }
                                        // Combined disables the symbol-type filter. A report of
                                        // another type is skipped here, after the held report has
                                        // already been added.
                                        if (!SymbolType.Combined.Equals(request.SymbolType))
                                        {
                                            if (!request.SymbolType.Equals(item.Value.SymbolType))
                                            {
                                                continue;
                                            }
                                        }
                                        if (item.Value.IsActive)
                                        {
                                            pos = item.Value;
                                        }
                                    }
                                }
                                if (pos != null)
                                {
                                    pos_list.Add(pos);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _ExecReportLock.ReleaseReaderLock();
                    }
                    else
                    {
                        // The scope starts as the single requested account key; for a main
                        // account, the sub-account keys replace it.
                        List<string> actRet = new List<string>();
                        actRet.Add(act_key);
                        //是否為子母帳號
                        string accountKey = request.BrokerID + "-" + request.Account;
                        if (_accounts.ContainsKey(accountKey))
                            if (_accounts[accountKey].AccountGroupType == AccountGroupType.MainAccount)
                            {
                                actRet.Clear();
                                foreach (var subAccount in _accounts[accountKey].SubAccounts)
                                {
                                    // Sub-account keys use the same AccountKeyFormat and the
                                    // request's Exchange as the keys under which execution reports
                                    // are stored.
                                    string act_sub_key = string.Format(PuzzleConstant.AccountKeyFormat, request.Exchange, subAccount.BrokerId, subAccount.AccountId);
                                    actRet.Add(act_sub_key);
                                }
                            }
                        //讀鎖
                        ExecutionReport pos = null;
                        foreach (var act in actRet)
                        {
                            // The reader lock is taken per account, so writers may change the
                            // store between accounts of one request.
                            _ExecReportLock.AcquireReaderLock(-1);
                            if (_executionReport.ContainsKey(act))
                            {
                                try
                                {
                                    // The same lagging-pos walk as the all-accounts branch,
                                    // applied to one account's reports at a time.
                                    foreach (var item in _executionReport[act])
                                    {
                                        if (request.Symbols == null || request.Symbols.Contains(item.Value.Symbol))
                                        {
                                            if (pos != null)
                                            {
                                                pos_list.Add(pos);
                                            }
                                            if (!SymbolType.Combined.Equals(request.SymbolType))
                                            {
                                                if (!request.SymbolType.Equals(item.Value.SymbolType))
                                                {
                                                    continue;
                                                }
                                            }
                                            if (item.Value.IsActive)
                                            {
                                                pos = item.Value;
                                            }
                                        }
                                    }
                                    if (pos != null)
                                    {
                                        pos_list.Add(pos);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _logManager.Error(this, ex);
                                }
                            }
                            _ExecReportLock.ReleaseReaderLock();
                        }
                    }
                    // The callback receives the HashSet as an object, including when it is empty.
                    action?.Invoke(pos_list);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Sends exercise data to OnExerciseData. Each _exerciseDatas value is a sequence of
        /// ExerciseData items rather than a keyed dictionary. An empty key covers every account and
        /// a known key covers one account. Nulls are skipped, and an unknown key or an empty result
        /// raises no event.
        /// </summary>
        private void ReplyExerciseData(ExerciseRequest request)
        {
            try
            {
                if (OnExerciseData != null)
                {
                    ExerciseData pos = null;
                    List<ExerciseData> pos_list = new List<ExerciseData>();
                    string act_key = request.ToAccountKey();
                    // This uses ExerciseRequest's own empty-key test, which decides whether the
                    // request covers every account.
                    if (ExerciseRequest.IsEmptyAccountAccountKey(act_key))
                    {
                        //讀鎖
                        _ExerciseLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var kv in _exerciseDatas)
                            {
                                foreach (var item in kv.Value)
                                {
                                    pos = item;
                                    if (pos != null)
                                    {
                                        pos_list.Add(pos);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _ExerciseLock.ReleaseReaderLock();
                    }
                    else if (_exerciseDatas.ContainsKey(act_key))
                    {
                        var dic = _exerciseDatas[act_key];
                        //讀鎖
                        _ExerciseLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var item in dic)
                            {
                                pos = item;
                                if (pos != null)
                                {
                                    pos_list.Add(pos);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _ExerciseLock.ReleaseReaderLock();
                    }
                    // Items go out in collection order. Only the last one carries true, so with
                    // one item that item is both first and last.
                    for (int i = 0; i < pos_list.Count; i++)
                    {
                        pos = pos_list[i];
                        if (i == pos_list.Count - 1)
                        {
                            OnExerciseData?.Invoke(pos, request.TxID, true);
                        }
                        else
                        {
                            OnExerciseData?.Invoke(pos, request.TxID, false);
                        }
                    }
                    pos_list.Clear();
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Sends combined-report data to OnCombReportData in the same collect-then-raise way. The
        /// difference is that an empty result still produces exactly one event, carrying null with
        /// the true flag, so the receiver always learns that the reply for this TxID has ended. An
        /// unknown account key also takes that path.
        /// </summary>
        private void ReplyCombReportData(CombReportRequest request)
        {
            try
            {
                if (OnCombReportData != null)
                {
                    CombReportData pos = null;
                    List<CombReportData> pos_list = new List<CombReportData>();
                    string act_key = request.ToAccountKey();
                    // CombReportRequest's own empty-key test decides whether every account's data
                    // is gathered.
                    if (CombReportRequest.IsEmptyAccountAccountKey(act_key))
                    {
                        _CombReportLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var kv in _combReportDatas)
                            {
                                foreach (var item in kv.Value)
                                {
                                    pos = item;
                                    if (pos != null)
                                    {
                                        pos_list.Add(pos);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _CombReportLock.ReleaseReaderLock();
                    }
                    else if (_combReportDatas.ContainsKey(act_key))
                    {
                        var dic = _combReportDatas[act_key];
                        _CombReportLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var item in dic)
                            {
                                pos = item;
                                if (pos != null)
                                {
                                    pos_list.Add(pos);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _CombReportLock.ReleaseReaderLock();
                    }
                    // With at least one item, the last one carries the end flag. Otherwise the
                    // null item below serves as the end marker.
                    if (pos_list.Count > 0)
                    {
                        for (int i = 0; i < pos_list.Count; i++)
                        {
                            pos = pos_list[i];
                            if (i == pos_list.Count - 1)
                            {
                                OnCombReportData?.Invoke(pos, request.TxID, true);
                            }
                            else
                            {
                                OnCombReportData?.Invoke(pos, request.TxID, false);
                            }
                        }
                        pos_list.Clear();
                    }
                    else
                    {
                        // Subscribers must accept a null item: it appears exactly once, with true,
                        // whenever nothing was collected.
                        OnCombReportData?.Invoke(null, request.TxID, true); // 沒交易
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Sends report-monitor data to OnReportMonitorData. It follows the same pattern as
        /// combined reports, including a single null item flagged true when nothing is found. It
        /// uses _ReportMonitorLock, which is also shared with the alert and alert-history replies.
        /// </summary>
        private void ReplyReportMonitorData(ReportMonitorRequest request)
        {
            try
            {
                if (OnReportMonitorData != null)
                {
                    ReportMonitorData pos = null;
                    List<ReportMonitorData> pos_list = new List<ReportMonitorData>();
                    string act_key = request.ToAccountKey();
                    // The empty-key test here is ReportMonitorRequest's.
                    if (ReportMonitorRequest.IsEmptyAccountAccountKey(act_key))
                    {
                        _ReportMonitorLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var kv in _reportMonitorDatas)
                            {
                                foreach (var item in kv.Value)
                                {
                                    pos = item;
                                    if (pos != null)
                                    {
                                        pos_list.Add(pos);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _ReportMonitorLock.ReleaseReaderLock();
                    }
                    else if (_reportMonitorDatas.ContainsKey(act_key))
                    {
                        var dic = _reportMonitorDatas[act_key];
                        _ReportMonitorLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var item in dic)
                            {
                                pos = item;
                                if (pos != null)
                                {
                                    pos_list.Add(pos);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _ReportMonitorLock.ReleaseReaderLock();
                    }
                    // Example: two items give (item1, false), (item2, true); zero items give
                    // (null, true).
                    if (pos_list.Count > 0)
                    {
                        for (int i = 0; i < pos_list.Count; i++)
                        {
                            pos = pos_list[i];
                            if (i == pos_list.Count - 1)
                            {
                                OnReportMonitorData?.Invoke(pos, request.TxID, true);
                            }
                            else
                            {
                                OnReportMonitorData?.Invoke(pos, request.TxID, false);
                            }
                        }
                        pos_list.Clear();
                    }
                    else
                    {
                        OnReportMonitorData?.Invoke(null, request.TxID, true); // 沒交易
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Sends report-monitor alerts to OnReportMonitorAlert. Alerts whose AlertID is in
        /// _delete_reportMonitorAlert_list are left out, and so are nulls. As with monitor data, an
        /// empty result still sends a single null flagged true.
        /// </summary>
        private void ReplyReportMonitorAlert(ReportMonitorAlertRequest request)
        {
            try
            {
                if (OnReportMonitorAlert != null)
                {
                    ReportMonitorAlert pos = null;
                    List<ReportMonitorAlert> pos_list = new List<ReportMonitorAlert>();
                    string act_key = request.ToAccountKey();
                    // The empty-key test for alert requests comes from ReportMonitorRequest.
                    if (ReportMonitorRequest.IsEmptyAccountAccountKey(act_key))
                    {
                        _ReportMonitorLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var kv in _reportMonitorAlerts)
                            {
                                foreach (var item in kv.Value)
                                {
                                    pos = item;
                                    // The deleted-ID list is read under the same reader lock as
                                    // the alerts themselves, so the filter and the data come from
                                    // the same locked view.
                                    if (pos != null && !_delete_reportMonitorAlert_list.Contains(item.AlertID))
                                    {
                                        pos_list.Add(pos);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _ReportMonitorLock.ReleaseReaderLock();
                    }
                    else if (_reportMonitorAlerts.ContainsKey(act_key))
                    {
                        var dic = _reportMonitorAlerts[act_key];
                        _ReportMonitorLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var item in dic)
                            {
                                pos = item;
                                // The same deletion filter is applied to a single account's
                                // alerts.
                                if (pos != null && !_delete_reportMonitorAlert_list.Contains(item.AlertID))
                                {
                                    pos_list.Add(pos);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _ReportMonitorLock.ReleaseReaderLock();
                    }
                    // A result in which every alert was filtered out counts as empty and gets the
                    // null end marker.
                    if (pos_list.Count > 0)
                    {
                        for (int i = 0; i < pos_list.Count; i++)
                        {
                            pos = pos_list[i];
                            if (i == pos_list.Count - 1)
                            {
                                OnReportMonitorAlert?.Invoke(pos, request.TxID, true);
                            }
                            else
                            {
                                OnReportMonitorAlert?.Invoke(pos, request.TxID, false);
                            }
                        }
                        pos_list.Clear();
                    }
                    else
                    {
                        OnReportMonitorAlert?.Invoke(null, request.TxID, true); // 沒交易
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Returns the alert history through request.Callback as one list, sorted by AlertDateTime
        /// with the newest first. Unlike the fill and active-report replies, the callback is not
        /// invoked when the list is empty. No null marker is sent either, so a caller sees no reply
        /// in that case. The method has no outer try block; only the collection steps catch and
        /// log.
        /// </summary>
        private void ReplyReportMonitorAlertHistory(ReportMonitorAlertHistoryRequest request)
        {
            Action<object> action = request.Callback;
            if (action != null)
            {
                if (action != null)
                {
                    ReportMonitorAlertHistory pos = null;
                    List<ReportMonitorAlertHistory> pos_list = new List<ReportMonitorAlertHistory>();
                    string act_key = request.ToAccountKey();
                    // An empty key gathers every account's history; an unknown key gathers
                    // nothing.
                    if (ReportMonitorRequest.IsEmptyAccountAccountKey(act_key))
                    {
                        _ReportMonitorLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var kv in _reportMonitorAlertsHistory)
                            {
                                foreach (var item in kv.Value)
                                {
                                    pos = item;
                                    if (pos != null)
                                    {
                                        pos_list.Add(pos);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _ReportMonitorLock.ReleaseReaderLock();
                    }
                    else if (_reportMonitorAlertsHistory.ContainsKey(act_key))
                    {
                        var dic = _reportMonitorAlertsHistory[act_key];
                        _ReportMonitorLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var item in dic)
                            {
                                pos = item;
                                if (pos != null)
                                {
                                    pos_list.Add(pos);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _ReportMonitorLock.ReleaseReaderLock();
                    }
                    // OrderByDescending is a stable sort, so entries with the same AlertDateTime
                    // keep the order in which they were collected.
                    pos_list = pos_list.OrderByDescending(x => x.AlertDateTime).ToList();
                    // The callback fires only when at least one history entry exists.
                    if (pos_list.Count > 0 && action != null)
                    {
                        action?.Invoke(pos_list);
                    }
                }
            }
        }

        /// <summary>
        /// Sends closed-position data to OnClosedPositionData. Each account's value is a sequence
        /// of ClosedPositionData items. An empty key covers every account and a known key covers
        /// one account, under _ClosedPositionLock. Nulls are skipped, and an empty result or
        /// unknown key raises no event and sends no end marker.
        /// </summary>
        private void ReplyClosedPositionData(ClosedPositionRequest request)
        {
            try
            {
                if (OnClosedPositionData != null)
                {
                    ClosedPositionData pos = null;
                    List<ClosedPositionData> pos_list = new List<ClosedPositionData>();
                    string act_key = request.ToAccountKey();
                    if (ClosedPositionRequest.IsEmptyAccountAccountKey(act_key))
                    {
                        _ClosedPositionLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var kv in _closedPositionDatas)
                            {
                                foreach (var item in kv.Value)
                                {
                                    pos = item;
                                    if (pos != null)
                                    {
                                        pos_list.Add(pos);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _ClosedPositionLock.ReleaseReaderLock();
                    }
                    else if (_closedPositionDatas.ContainsKey(act_key))
                    {
                        var dic = _closedPositionDatas[act_key];
                        _ClosedPositionLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var item in dic)
                            {
                                pos = item;
                                if (pos != null)
                                {
                                    pos_list.Add(pos);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _ClosedPositionLock.ReleaseReaderLock();
                    }
                    // The copied list is walked outside the lock, and only the final element
                    // carries true.
                    for (int i = 0; i < pos_list.Count; i++)
                    {
                        pos = pos_list[i];
                        if (i == pos_list.Count - 1)
                        {
                            OnClosedPositionData?.Invoke(pos, request.TxID, true);
                        }
                        else
                        {
                            OnClosedPositionData?.Invoke(pos, request.TxID, false);
                        }
                    }
                    pos_list.Clear();
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }
        #endregion
    }
}
