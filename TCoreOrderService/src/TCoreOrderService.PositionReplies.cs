/*
 * Keeps in-memory stores of positions, margins, hedge pools and several report record types,
 * grouped by account, and answers position requests from them by raising events. Defining TRACE
 * keeps the Trace.WriteLine calls in the catch blocks compiled in. The Store methods build an
 * account key, create the inner dictionary or list on first use, then merge or append; most do
 * this under a ReaderWriterLock writer lock. The position, margin and hedge pool stores return the
 * stored object, or null on failure. The Reply methods copy matching positions into local
 * collections under a reader lock on _PositionLock and release the lock. They then sort the keys
 * and raise OnPosition, OnCombPosition, OnGrpAcctPosition or OnStrategyPosition once per position,
 * with a flag that marks the end of a batch.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;
using CommonServiceLocator;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Domains.Services;
using Puzzle.Predefine.Utilities;


using TCoreOrderService.Command;
namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// Merges one position into _positions_comb and returns the entry held there. It returns
        /// null when the position is rejected, when its account is not in _accounts, when an
        /// exception occurs, or when the stored entry fails the final symbol check.
        /// </summary>
        private Position StoreCombPosition(Position position)
        {
            Position ret = null;
            // The writer lock is taken before the try, so the finally below releases a lock that
            // this thread holds.
            _PositionLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                string accKey = position.BrokerID + "-" + position.AccountID;
                // The combination key keeps positions that share Key but differ in OptCombID,
                // SpreadType or BSType as separate entries. For example, Key "k", OptCombID "7"
                // and SpreadType "S" give "k,7,S," followed by BSType.ToString().
                string combKey = position.Key + "," + position.OptCombID + "," + position.SpreadType + "," + position.BSType.ToString();

                // Positions without an account or symbol, or whose Exchange is the literal "warn",
                // are not stored, and ret stays null.
                if (!Utility.IsNullOrEmpty(position.AccountID) &&
                     !Utility.IsNullOrEmpty(position.Symbol) &&
                   position.Exchange != "warn")
                {
                    string key = position.BrokerID + "-" + position.AccountID;
                    // Only accounts already present in _accounts are stored; for any other account
                    // the method returns null. key is built the same way as accKey.
                    if (_accounts.ContainsKey(key))
                    {
                        if(!_positions_comb.ContainsKey(accKey))
                        {
                            _positions_comb[accKey] = new Dictionary<string, Position>();
                        }
                        // An existing entry keeps its object and receives the new data through
                        // update. A new entry stores the caller's object itself, where StoreMargin
                        // stores a clone.
                        if (_positions_comb[accKey].ContainsKey(combKey))
                        {
                            _positions_comb[accKey][combKey].update(position);
                        }
                        else
                        {
                            _positions_comb[accKey][combKey] = position;                            
                        }
                        // ret is the object held in the map, so the caller gets the merged entry
                        // rather than the argument when one already existed.
                        ret = _positions_comb[accKey][combKey];                        
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure is traced and reported to the caller as null; finally still releases
                // the writer lock.
                Trace.WriteLine(exc.Message + Environment.NewLine + exc.StackTrace);
                ret = null;
            }
            finally
            {
                _PositionLock.ReleaseWriterLock();
            }
            if (ret != null)
            {                
                // This check runs after the lock is released and on the merged entry. An entry can
                // therefore stay in _positions_comb while the caller receives null, for example a
                // symbol starting with "TC.O" whose StrikeString is still empty.
                if (Utility.IsNullOrEmpty(ret.AccountID) ||
                    Utility.IsNullOrEmpty(ret.Symbol) ||
                    (ret.Symbol.StartsWith("TC.O") && string.IsNullOrEmpty(ret.StrikeString)))
                {
                   return null;
                }
            }
            return ret;
        }
        /// <summary>
        /// Merges a margin record into _balMargins, keyed first by ToAccountKey() and then by Key.
        /// It returns the object held in the map, or null if anything throws.
        /// </summary>
        private BalanceMargin StoreMargin(BalanceMargin balMargin)
        {
            BalanceMargin ret = null;
            try
            {
                string ak = balMargin.ToAccountKey();
                string key = balMargin.Key;
                _MarginLock.AcquireWriterLock(Timeout.Infinite);
                if (!_balMargins.ContainsKey(ak))
                {
                    _balMargins[ak] = new Dictionary<string, BalanceMargin>();
                }
                if (_balMargins[ak].ContainsKey(key))
                {
                    // Both branches pass a clone() result rather than balMargin itself. Later
                    // changes the caller makes to its argument are therefore not written into the
                    // map through this call.
                    _balMargins[ak][key].update(balMargin.clone());
                }
                else
                {
                    _balMargins[ak].Add(key, balMargin.clone());
                }
                // After update this is the existing stored object; after Add it is the fresh
                // clone.
                ret = _balMargins[ak][key];
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.Message + Environment.NewLine + exc.StackTrace);
                ret = null;
            }
            finally
            {
                _MarginLock.ReleaseWriterLock();
            }
            return ret;
        }
        /// <summary>
        /// Merges a hedge pool into _hedgePools with the same account-then-Key scheme as
        /// StoreMargin, storing a clone. It returns the stored object, or null on failure.
        /// </summary>
        private HedgePool StoreHedgePool(HedgePool hedgePool)
        {
            HedgePool ret = null;
            try
            {
                string ak = hedgePool.ToAccountKey();
                string key = hedgePool.Key;

                if (!_hedgePools.ContainsKey(ak))
                {
                    _hedgePools[ak] = new Dictionary<string, HedgePool>();
                }
                if (_hedgePools[ak].ContainsKey(key))
                {
                    // The as cast yields null, not an exception, if clone() returns something
                    // other than a HedgePool.
                    _hedgePools[ak][key].update((hedgePool.clone() as HedgePool));
                }
                else
                {
                    _hedgePools[ak].Add(key, hedgePool.clone() as HedgePool);
                }
                ret = _hedgePools[ak][key];
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.Message + Environment.NewLine + exc.StackTrace);
                ret = null;
            }
            return ret;
        }
        /// <summary>
        /// Appends an exercise record to the account's list in _exerciseDatas under _ExerciseLock.
        /// There is no duplicate check, so storing the same record twice keeps both.
        /// </summary>
        private void StoreExerciseData(ExerciseData data)
        {
            _ExerciseLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                string ak = data.ToAccountKey();
                // The list for an account is created on its first record; every later record for
                // that key is appended in arrival order.
                if (!_exerciseDatas.ContainsKey(ak))
                {
                    _exerciseDatas[ak] = new List<ExerciseData>();
                }            
                _exerciseDatas[ak].Add(data);
                return;
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.Message + Environment.NewLine + exc.StackTrace);
                return;
            }
            finally
            {
                _ExerciseLock.ReleaseWriterLock();
            }
        }
        /// <summary>
        /// Appends combination report records per account in _combReportDatas under
        /// _CombReportLock. Entries are only ever added here, never replaced or merged.
        /// </summary>
        private void StoreCombReportData(CombReportData data)
        {
            _CombReportLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                string ak = data.ToAccountKey();
                if (!_combReportDatas.ContainsKey(ak))
                {
                    _combReportDatas[ak] = new List<CombReportData>();
                }
                _combReportDatas[ak].Add(data);
                return;
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.Message + Environment.NewLine + exc.StackTrace);
                return;
            }
            finally
            {
                _CombReportLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Appends monitor data per account. _ReportMonitorLock is shared with the alert,
        /// alert-history and delete methods, so none of these four runs at the same time as another
        /// on different threads.
        /// </summary>
        private void StoreReportMonitorData(ReportMonitorData data)
        {
            _ReportMonitorLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                string ak = data.ToAccountKey();
                if (!_reportMonitorDatas.ContainsKey(ak))
                {
                    _reportMonitorDatas[ak] = new List<ReportMonitorData>();
                }
                _reportMonitorDatas[ak].Add(data);
                return;
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.Message + Environment.NewLine + exc.StackTrace);
                return;
            }
            finally
            {
                _ReportMonitorLock.ReleaseWriterLock();
            }
        }
        /// <summary>
        /// Appends an alert to the account's list in _reportMonitorAlerts. DeleteReportMonitorAlert
        /// removes entries from the same lists by alert ID.
        /// </summary>
        private void StoreReportMonitorAlert(ReportMonitorAlert data)
        {
            _ReportMonitorLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                string ak = data.ToAccountKey();
                if (!_reportMonitorAlerts.ContainsKey(ak))
                {
                    _reportMonitorAlerts[ak] = new List<ReportMonitorAlert>();
                }
                _reportMonitorAlerts[ak].Add(data);
                return;
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.Message + Environment.NewLine + exc.StackTrace);
                return;
            }
            finally
            {
                _ReportMonitorLock.ReleaseWriterLock();
            }
        }
        /// <summary>
        /// Records an alert history entry once per date, time, account and symbol, and, when
        /// bSaveFile is true, sends it out as one text line.
        /// </summary>
        private void StoreReportMonitorAlertHistory(ReportMonitorAlertHistory data, bool bSaveFile = false)
        {
            _ReportMonitorLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                // This is the deduplication key. A second entry with the same AlertDate,
                // AlertTime, Account and Symbol is ignored even if its Msg differs, and it is not
                // sent out again.
                string ak = data.AlertDate + "," + data.AlertTime + "," + data.Account + "," + data.Symbol;
                if (!_reportMonitorAlertsHistoryMap.ContainsKey(ak))
                {
                    // The map and the per-account list receive the same object, so each distinct
                    // entry appears once in its account's list, in arrival order.
                    _reportMonitorAlertsHistoryMap[ak] = data;
                    string acKey = data.ToAccountKey();
                    if (!_reportMonitorAlertsHistory.ContainsKey(acKey))
                    {
                        _reportMonitorAlertsHistory[acKey] = new List<ReportMonitorAlertHistory>();
                    }
                    _reportMonitorAlertsHistory[acKey].Add(data);

                    if (bSaveFile)
                    {
                        // Fields are joined with the class's separator in this fixed order. Msg
                        // comes last, so a Msg that contains the separator only adds trailing
                        // fields.
                        string outputText = data.AlertDate + separator +
                            data.AlertTime + separator +
                            data.BrokerID + separator +
                            data.Account + separator +
                            data.AccountName + separator +
                            data.Symbol + separator +
                            data.Msg;
                        // The line is passed to Func.SendMessage with MessageType.Write and the
                        // "M2_SaveReportMonitorAlertHistory" tag while the writer lock is still
                        // held.
                        Func.SendMessage(this, MessageType.Write, outputText, "M2_SaveReportMonitorAlertHistory");
                    }
                }
                return;
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.Message + Environment.NewLine + exc.StackTrace);
                return;
            }
            finally
            {
                _ReportMonitorLock.ReleaseWriterLock();
            }
        }
        /// <summary>
        /// Removes every alert in the AccMask bucket whose comma-separated AlertID list holds the
        /// given ID. For example, "12" removes "12" and "12,13" but leaves "112" and "120".
        /// </summary>
        private void DeleteReportMonitorAlert(string AccMask,string AlertID)
        {
            _ReportMonitorLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                string ak = AccMask;
                if (_reportMonitorAlerts.ContainsKey(ak))
                {
                    // ToList() enumerates a copy, so calling Remove on the live list does not
                    // invalidate the enumeration.
                    foreach (var data in _reportMonitorAlerts[ak].ToList())
                    {
                        // Contains compares the whole split items, which gives the exact-ID
                        // matching described above. An item with surrounding spaces, such as "
                        // 12", does not equal "12".
                        if(data.AlertID.Split(',').Contains(AlertID))
                        {
                            _reportMonitorAlerts[ak].Remove(data);
                        }                        
                    }
                }
                return;
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.Message + Environment.NewLine + exc.StackTrace);
                return;
            }
            finally
            {
                _ReportMonitorLock.ReleaseWriterLock();
            }
        }
     
        /// <summary>
        /// Appends a closed-position record. isDetail chooses the target: true goes to
        /// _closedPositionDatas_detail and false to _closedPositionDatas. Both are per-account
        /// lists guarded by _ClosedPositionLock.
        /// </summary>
        private void StoreClosedPositionData(ClosedPositionData data,bool isDetail)
        {
            _ClosedPositionLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                // The same account key indexes both maps, so a detail record and a summary record
                // for one account land in parallel lists.
                string ak = data.ToAccountKey();
              
                if (isDetail)
                {
                    if (!_closedPositionDatas_detail.ContainsKey(ak))
                    {
                        _closedPositionDatas_detail[ak] = new List<ClosedPositionData>();
                    }
                    _closedPositionDatas_detail[ak].Add(data);
                }
                else
                {
                    if (!_closedPositionDatas.ContainsKey(ak))
                    {
                        _closedPositionDatas[ak] = new List<ClosedPositionData>();
                    }
                    _closedPositionDatas[ak].Add(data);
                }
                return;
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.Message + Environment.NewLine + exc.StackTrace);
                return;
            }
            finally
            {
                _ClosedPositionLock.ReleaseWriterLock();
            }
        }
        /// <summary>
        /// Appends lock report records per account under _LockReportLock. Like the other list
        /// stores, it keeps duplicates.
        /// </summary>
        private void StoreLockReportData(LockReportData data)
        {
            _LockReportLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                string ak = data.ToAccountKey();
                if (!_lockReportDatas.ContainsKey(ak))
                {
                    _lockReportDatas[ak] = new List<LockReportData>();
                }
                _lockReportDatas[ak].Add(data);
                return;
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.Message + Environment.NewLine + exc.StackTrace);
                return;
            }
            finally
            {
                _LockReportLock.ReleaseWriterLock();
            }
        }
        /// <summary>
        /// Raises OnPosition for every single-leg position in _positions that matches the request's
        /// account and symbol filter. Positions are ordered by position key and grouped, and the
        /// last position of each group carries true.
        /// </summary>
        private void ReplyPosition(PositionRequestCommand request)
        {
            try
            {
                // With no subscriber nothing is scanned. When no position matches, no event is
                // raised at all, so the caller never receives a true flag.
                if (OnPosition != null)
                {
                    string ak = request.ToAccountKey();
                    Position pos = null;
                    Dictionary<string, Position> tmpPositionMap = new Dictionary<string, Position>();
                    List<string> sortedKeyList = new List<string>();
                    _PositionLock.AcquireReaderLock(Timeout.Infinite);
                    try
                    {
                        // An empty account key means all accounts, and every inner dictionary of
                        // _positions is scanned.
                        if (ReportRequest.IsEmptyAccountAccountKey(ak))
                        {
                            try
                            {
                                foreach (var acctkv in _positions)
                                {
                                    foreach (var it in acctkv.Value)
                                    {
                                        // A null Symbols list turns the symbol filter off;
                                        // otherwise only exact symbol matches pass.
                                        if (request.Symbols == null || request.Symbols.Contains(it.Value.Symbol))
                                        {
                                            pos = it.Value;
                                            // Multi-leg positions are left to ReplyCombPosition.
                                            // UpdateDollarGreeksString rewrites the string fields
                                            // on the stored object itself before it is handed out.
                                            if (pos != null && !pos.IsMultiLegs)
                                            {
                                                UpdateDollarGreeksString(pos);
                                                sortedKeyList.Add(pos.ToPositionKey());
                                                // Add throws on a repeated position key. The catch
                                                // below then logs it and ends the scan, and the
                                                // positions gathered so far are still sent.
                                                tmpPositionMap.Add(pos.ToPositionKey(), pos);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                _logManager.Error(this, exc);
                            }
                        }
                        else if (_positions.ContainsKey(ak))
                        {
                            Dictionary<string, Position> poss = _positions[ak];
                            try
                            {
                                foreach (var it in poss)
                                {                                  
                                    if (request.Symbols == null || request.Symbols.Contains(it.Value.Symbol))
                                    {                                        
                                        pos = it.Value;
                                        if (pos != null && !pos.IsMultiLegs)
                                        {
                                            UpdateDollarGreeksString(pos);
                                            sortedKeyList.Add(pos.ToPositionKey());
                                            tmpPositionMap.Add(pos.ToPositionKey(), pos);
                                        }
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                _logManager.Error(this, exc);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        _logManager.Error(this, exc);
                    }
                    // Events are raised after the reader lock is released, so handlers run without
                    // holding _PositionLock. They still receive the stored Position objects
                    // themselves.
                    _PositionLock.ReleaseReaderLock();
                    if( sortedKeyList.Count > 0)
                    {
                        // List<string>.Sort uses the default string comparer, which is
                        // culture-sensitive, so the order follows the current culture.
                        sortedKeyList.Sort();
                        Dictionary<string, List<string>> summarySortedMap = new Dictionary<string, List<string>>();

                        foreach(var k in sortedKeyList)
                        {
                            // The summary key drops the first two '-' segments of the position
                            // key, so positions that share the rest form one group. For example,
                            // "b-a1-X" and "b-a2-X" both map to "X".
                            string[] keyArray = k.Split('-');
                            string summaryKey = "";
                            // Segments after the second are joined back with '-', so a remainder
                            // that itself contains '-' stays whole.
                            for (int i=2; i < keyArray.Length; i++)
                            {
                                if(summaryKey.Length > 0)
                                {
                                    summaryKey += "-";
                                }
                                summaryKey += keyArray[i];
                            }
                            if(!summarySortedMap.ContainsKey(summaryKey))
                            {
                                summarySortedMap[summaryKey] = new List<string>();
                            }
                            summarySortedMap[summaryKey].Add(k);
                        }

                        // Sorted keys "b-a1-X", "b-a1-Y" and "b-a2-X" give groups X = [b-a1-X,
                        // b-a2-X] and Y = [b-a1-Y]. They raise a1-X false, a2-X true, then a1-Y
                        // true. The true flag closes each group, so one request can produce
                        // several.
                        foreach(var summaryKey in summarySortedMap.Keys)
                        {
                            List<string> list = summarySortedMap[summaryKey];
                            for (int i = 0; i < list.Count; i++)
                            {
                                string key = list[i];
                                pos = tmpPositionMap[key];
                                if (i == list.Count - 1)
                                {
                                    OnPosition?.Invoke(pos, request.TxID, true);
                                }
                                else
                                {
                                    OnPosition?.Invoke(pos, request.TxID, false);
                                }
                            }
                        }

                        sortedKeyList.Clear();
                        tmpPositionMap.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"[{_shortID}] TCoreOrderService ReplyPosition :{ex.Message}");
            }
        }
        /// <summary>
        /// Uses the same scan, sort and group reply as ReplyPosition, but over _positions_comb, for
        /// multi-leg positions only, raising OnCombPosition.
        /// </summary>
        private void ReplyCombPosition(CombPositionRequestCommand request)
        {
            try
            {
                Dictionary<string, List<Position>> accKeyMap = new Dictionary<string, List<Position>>();
                if (OnCombPosition != null)
                {
                    string ak = request.ToAccountKey();
                    Position pos = null;
                    Dictionary<string, Position> tmpPositionMap = new Dictionary<string, Position>();
                    List<string> sortedKeyList = new List<string>();
                    _PositionLock.AcquireReaderLock(Timeout.Infinite);
                    try
                    {
                        // As in ReplyPosition, an empty account key scans every account's
                        // combination map, and otherwise only the requested account's map is read
                        // if present.
                        if (ReportRequest.IsEmptyAccountAccountKey(ak))
                        {
                            try
                            {
                                foreach (var acctkv in _positions_comb)
                                {
                                    foreach (var it in acctkv.Value)
                                    {
                                        if (request.Symbols == null || request.Symbols.Contains(it.Value.Symbol))
                                        {
                                           
                                            pos = it.Value;
                                            if (pos != null && pos.IsMultiLegs)
                                            {

                                                // The sort key is the position key plus OptCombID,
                                                // SpreadType and BSType. Several combinations under
                                                // one position key therefore sort next to each other
                                                // yet stay distinct.
                                                string combKey = pos.ToPositionKey() + "," + pos.OptCombID + "," + pos.SpreadType + "," + pos.BSType.ToString();

                                                UpdateDollarGreeksString(pos);
                                                sortedKeyList.Add(combKey);
                                                // Indexer assignment does not throw on a repeated
                                                // combKey, unlike the Add used in ReplyPosition.
                                                tmpPositionMap[combKey] = pos;

                                                string accKey = pos.BrokerID + "-" + pos.AccountID;
                                                if(!accKeyMap.ContainsKey(accKey))
                                                {
                                                    accKeyMap[accKey] = new List<Position>();
                                                }
                                                accKeyMap[accKey].Add(pos);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                _logManager.Error(this, exc);
                            }
                        }
                        else if (_positions_comb.ContainsKey(ak))
                        { 
                            Dictionary<string, Position> poss = _positions_comb[ak];
                            try
                            {
                                foreach (var it in poss)
                                {
                                    if (request.Symbols == null || request.Symbols.Contains(it.Value.Symbol))
                                    {                                       
                                        pos = it.Value;
                                        if (pos != null && pos.IsMultiLegs)
                                        {

                                            string combKey = pos.ToPositionKey() + "," + pos.OptCombID + "," + pos.SpreadType + "," + pos.BSType.ToString();

                                            UpdateDollarGreeksString(pos);
                                            sortedKeyList.Add(combKey);
                                            tmpPositionMap[combKey] = pos;

                                            string accKey = pos.BrokerID + "-" + pos.AccountID;
                                            if (!accKeyMap.ContainsKey(accKey))
                                            {
                                                accKeyMap[accKey] = new List<Position>();
                                            }
                                            accKeyMap[accKey].Add(pos);
                                        }
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                _logManager.Error(this, exc);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        _logManager.Error(this, exc);
                    }
                    _PositionLock.ReleaseReaderLock();
                    if (sortedKeyList.Count > 0)
                    {
                        sortedKeyList.Sort();
                        Dictionary<string, List<string>> summarySortedMap = new Dictionary<string, List<string>>();

                        foreach (var k in sortedKeyList)
                        {
                            // Only the part before the first ',' is split on '-', and the loop
                            // keeps segments two through the second-to-last. For example,
                            // "b-a-X-Y-Z,7,S,B" groups under "X-Y". A key with three or fewer
                            // segments gives an empty summary key, so all such positions share one
                            // group.
                            string[] keyArray = k.Split(',')[0].Split('-');
                            string summaryKey = "";
                            for (int i = 2; i < keyArray.Length-1; i++)
                            {
                                if (summaryKey.Length > 0)
                                {
                                    summaryKey += "-";                                   
                                }
                                summaryKey += keyArray[i];
                            }
                            if (!summarySortedMap.ContainsKey(summaryKey))
                            {
                                summarySortedMap[summaryKey] = new List<string>();
                            }
                            summarySortedMap[summaryKey].Add(k);
                        }

                        
                        foreach (var summaryKey in summarySortedMap.Keys)
                        {
                            List<string> list = summarySortedMap[summaryKey];
                            for (int i = 0; i < list.Count; i++)
                            {
                                string key = list[i];
                                pos = tmpPositionMap[key];
                                // bLastOne is true only for the final position of each summary
                                // group, as in ReplyPosition.
                                bool bLastOne = false;
                                if (i == list.Count - 1)
                                {
                                    bLastOne = true;
                                }
                                OnCombPosition?.Invoke(pos, request.TxID, bLastOne);
                            }
                        }

                        sortedKeyList.Clear();
                        tmpPositionMap.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"[{_shortID}] TCoreOrderService ReplyPosition :{ex.Message}");
            }
        }
        /// <summary>
        /// Rebuilds each display string field from its Ori_ source value through
        /// ConvertToDollarGreeksString, changing the given Position in place.
        /// </summary>
        public void UpdateDollarGreeksString(Position inpos)
        {  
            inpos.DDeltaString = ConvertToDollarGreeksString(inpos.Ori_DDelta);            
            inpos.TdDDeltaString = ConvertToDollarGreeksString(inpos.Ori_TdDDelta);            
            inpos.YdDDeltaString = ConvertToDollarGreeksString(inpos.Ori_YdDDelta);            
            inpos.DGammaString = ConvertToDollarGreeksString(inpos.Ori_DGamma);            
            inpos.TdDGammaString = ConvertToDollarGreeksString(inpos.Ori_TdDGamma);            
            inpos.YdDGammaString = ConvertToDollarGreeksString(inpos.Ori_YdDGamma);            
            inpos.PctDGammaString = ConvertToDollarGreeksString(inpos.Ori_PctDGamma);            
            inpos.PctTdDGammaString = ConvertToDollarGreeksString(inpos.Ori_PctTdDGamma);            
            inpos.PctYdDGammaString = ConvertToDollarGreeksString(inpos.Ori_PctYdDGamma);                    
            inpos.DVegaString = ConvertToDollarGreeksString(inpos.Ori_DVega);            
            inpos.TdDVegaString = ConvertToDollarGreeksString(inpos.Ori_TdDVega);            
            inpos.YdDVegaString = ConvertToDollarGreeksString(inpos.Ori_YdDVega);
            inpos.DThetaString = ConvertToDollarGreeksString(inpos.Ori_DTheta);            
            inpos.DLongThetaString = ConvertToDollarGreeksString(inpos.Ori_DLongTheta);            
            inpos.DShortThetaString = ConvertToDollarGreeksString(inpos.Ori_DShortTheta);            
            inpos.TdDThetaString = ConvertToDollarGreeksString(inpos.Ori_TdDTheta);            
            inpos.YdDThetaString = ConvertToDollarGreeksString(inpos.Ori_YdDTheta);
            inpos.DRhoString = ConvertToDollarGreeksString(inpos.Ori_DRho);            
            inpos.TdDRhoString = ConvertToDollarGreeksString(inpos.Ori_TdDRho);            
            inpos.YdDRhoString = ConvertToDollarGreeksString(inpos.Ori_YdDRho);
            inpos.TimeValueString = ConvertToDollarGreeksString(inpos.Ori_TimeValue);            
            inpos.LongTimeValueString = ConvertToDollarGreeksString(inpos.Ori_LongTimeValue);            
            inpos.ShortTimeValueString = ConvertToDollarGreeksString(inpos.Ori_ShortTimeValue);            
            inpos.TdTimeValueString = ConvertToDollarGreeksString(inpos.Ori_TdTimeValue);            
            inpos.YdTimeValueString = ConvertToDollarGreeksString(inpos.Ori_YdTimeValue);
            inpos.DCharmString = ConvertToDollarGreeksString(inpos.Ori_DCharm);                   
            inpos.DVannaString = ConvertToDollarGreeksString(inpos.Ori_DVanna);                   
            inpos.DVommaString = ConvertToDollarGreeksString(inpos.Ori_DVomma);

            long Speed = inpos.Ori_DSpeed;
            // Speed alone is scaled before conversion. long.MinValue passes through unchanged; any
            // other value is divided by 100 with integer division truncating toward zero, so 12345
            // gives 123 and -250 gives -2.
            Speed = Speed == long.MinValue ? Speed : (Speed / 100L);
            inpos.DSpeedString = ConvertToDollarGreeksString(Speed);

            inpos.DZommaString = ConvertToDollarGreeksString(inpos.Ori_DZomma);                   
            inpos.PctDVannaString = ConvertToDollarGreeksString(inpos.Ori_PctDVanna);
        } 

        /// <summary>
        /// Raises OnGrpAcctPosition for positions in _grpacctpositions. Unlike ReplyPosition, it
        /// keeps multi-leg entries, skips the dollar-greeks refresh and does not group, so only the
        /// last position in sorted order carries true.
        /// </summary>
        private void ReplyGrpAcctPosition(PositionRequestCommand request)
        {
            try
            {
                if (OnGrpAcctPosition != null)
                {
                    string ak = request.ToAccountKey();
                    Position pos = null;
                    Dictionary<string, Position> tmpPositionMap = new Dictionary<string, Position>();
                    List<string> sortedKeyList = new List<string>();
                    // An empty account key scans every account; otherwise only that account's
                    // dictionary is read, if it exists.
                    if (ReportRequest.IsEmptyAccountAccountKey(ak))
                    {
                        _PositionLock.AcquireReaderLock(Timeout.Infinite);
                        try
                        {
                            foreach (var acctkv in _grpacctpositions)
                            {
                                foreach (var it in acctkv.Value)
                                {
                                    if (request.Symbols == null || request.Symbols.Contains(it.Value.Symbol))
                                    {
                                        pos = it.Value;
                                        if (pos != null)
                                        {
                                            sortedKeyList.Add(pos.ToPositionKey());
                                            // As in ReplyPosition, a repeated position key makes
                                            // Add throw, which logs the error and ends the scan
                                            // while keeping what was already collected.
                                            tmpPositionMap.Add(pos.ToPositionKey(), pos);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            _logManager.Error(this, exc);
                        }
                        _PositionLock.ReleaseReaderLock();
                    }
                    else if (_grpacctpositions.ContainsKey(ak))
                    {
                        Dictionary<string, Position> poss = _grpacctpositions[ak];
                        _PositionLock.AcquireReaderLock(Timeout.Infinite);
                        try
                        {
                            foreach (var it in poss)
                            {
                                if (request.Symbols == null || request.Symbols.Contains(it.Value.Symbol))
                                {
                                    pos = it.Value;
                                    if (pos != null)
                                    {
                                        sortedKeyList.Add(pos.ToPositionKey());
                                        tmpPositionMap.Add(pos.ToPositionKey(), pos);
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            _logManager.Error(this, exc);
                        }
                        _PositionLock.ReleaseReaderLock();
                    }
                    if (sortedKeyList.Count > 0)
                    {
                        sortedKeyList.Sort();
                        // Keys "k2", "k1" and "k3" are sent in the order k1 false, k2 false, k3
                        // true.
                        for (int i = 0; i < sortedKeyList.Count; i++)
                        {
                            string key = sortedKeyList[i];
                            pos = tmpPositionMap[key];
                            if (i == sortedKeyList.Count - 1)
                            {
                                OnGrpAcctPosition?.Invoke(pos, request.TxID, true);
                            }
                            else
                            {
                                OnGrpAcctPosition?.Invoke(pos, request.TxID, false);
                            }
                        }
                        sortedKeyList.Clear();
                        tmpPositionMap.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"[{_shortID}] TCoreOrderService ReplyGrpAcctPosition :{ex.Message}");
            }
        }
        /// <summary>
        /// Follows the same flow as ReplyGrpAcctPosition over _strategypositions, raising
        /// OnStrategyPosition.
        /// </summary>
        private void ReplyStrategyPosition(PositionRequestCommand request)
        {
            try
            {
                if (OnStrategyPosition != null)
                {
                    // The lookup key here is request.AccountID itself, not request.ToAccountKey().
                    // _strategypositions must be keyed by plain account ID for a single-account
                    // request to match.
                    string ak = request.AccountID;
                    Position pos = null;
                    Dictionary<string, Position> tmpPositionMap = new Dictionary<string, Position>();
                    List<string> sortedKeyList = new List<string>();
                    if (ReportRequest.IsEmptyAccountAccountKey(ak))
                    {
                        _PositionLock.AcquireReaderLock(Timeout.Infinite);
                        try
                        {
                            foreach (var acctkv in _strategypositions)
                            {
                                foreach (var it in acctkv.Value)
                                {
                                    if (request.Symbols == null || request.Symbols.Contains(it.Value.Symbol))
                                    {
                                        pos = it.Value;
                                        if (pos != null)
                                        {
                                            sortedKeyList.Add(pos.ToPositionKey());
                                            tmpPositionMap.Add(pos.ToPositionKey(), pos);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            _logManager.Error(this, exc);
                        }
                        _PositionLock.ReleaseReaderLock();
                    }
                    else if (_strategypositions.ContainsKey(ak))
                    {
                        Dictionary<string, Position> poss = _strategypositions[ak];
                        _PositionLock.AcquireReaderLock(Timeout.Infinite);
                        try
                        {
                            foreach (var it in poss)
                            {
                                if (request.Symbols == null || request.Symbols.Contains(it.Value.Symbol))
                                {
                                    pos = it.Value;
                                    if (pos != null)
                                    {
                                        sortedKeyList.Add(pos.ToPositionKey());
                                        tmpPositionMap.Add(pos.ToPositionKey(), pos);
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            _logManager.Error(this, exc);
                        }
                        _PositionLock.ReleaseReaderLock();
                    }
                    if (sortedKeyList.Count > 0)
                    {
                        sortedKeyList.Sort();
                        // The single true flag goes to the last key after sorting; a request that
                        // matches nothing raises no event.
                        for (int i = 0; i < sortedKeyList.Count; i++)
                        {
                            string key = sortedKeyList[i];
                            pos = tmpPositionMap[key];
                            if (i == sortedKeyList.Count - 1)
                            {
                                OnStrategyPosition?.Invoke(pos, request.TxID, true);
                            }
                            else
                            {
                                OnStrategyPosition?.Invoke(pos, request.TxID, false);
                            }
                        }
                        sortedKeyList.Clear();
                        tmpPositionMap.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"[{_shortID}] TCoreOrderService ReplyStrategyPosition :{ex.Message}");
            }
        }
    }
}
