/*
 * Keeps a WPF list of combined positions in step with an order service, with a summary row of
 * totals at its head. Service events feed the list: multi-leg positions are buffered per
 * broker-account until a batch's last item, then merged into a position cache keyed by
 * broker-account, symbol, combination id and BSType, and stale rows are dropped. Two background
 * loops do the slower work, each pausing between passes: the position loop turns the cache into
 * row view models on the UI thread, and every row it feeds wakes the sum loop, which totals
 * quantities and margins into the summary row. The queues are only wake-up signals, drained on
 * each pass, and Reset or an account update clears everything before querying again.
 */
using CombPositionModule.Models;
using CombPositionModule.Views;
using Prism.Mvvm;
using CommonServiceLocator;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace CombPositionModule.ViewModels
{
    /// <summary>
    /// Its caches are touched from service event threads, both loop threads and the UI thread, so
    /// each change to listPositon from a service or loop thread goes through
    /// Application.Current.Dispatcher.
    /// </summary>
    public class CombPositionViewModel : ViewModelBase
    {
        /// <summary>
        /// The rows live in the model; the setter raises a change only when a different collection
        /// instance is assigned, so reassigning the same one does not notify the view.
        /// </summary>
        public ObservableCollection<PositionDataViewModel> listPositon
        {
            get { return m_objModel.listPositon; }
            set
            {
                if (m_objModel.listPositon == value)
                {
                    return;
                }
                m_objModel.listPositon = value;
                OnPropertyChanged("listPositon");
            }
        }
        public CombPositionView parent;
        /// <summary>
        /// Owns the collection behind listPositon.
        /// </summary>
        private CombPositionModel m_objModel = new CombPositionModel();
        /// <summary>
        /// After Reset this is the first row of listPositon; PositionSum writes the totals into its
        /// Show properties.
        /// </summary>
        public SummaryPositionDataViewModel summaryPositionDataViewModel = new SummaryPositionDataViewModel();
        /// <summary>
        /// Created by the first completed batch and resumed by each later one.
        /// </summary>
        private Worker_Position worker_Position;
        /// <summary>
        /// Created or resumed by Reset, by Feed and by a position pass that finds the cache empty.
        /// </summary>
        private Sum_Position sum_Position;
        /// <summary>
        /// Latest position for each four-part key "broker-account,symbol,OptCombID,BSType"; the
        /// position loop reads its values to build rows.
        /// </summary>
        private ConcurrentDictionary<string, Puzzle.Predefine.Domains.Services.Order.Position> m_dicPositionData = new ConcurrentDictionary<string, Puzzle.Predefine.Domains.Services.Order.Position>();
        /// <summary>
        /// Only the count matters: each entry asks the position loop for one more pass, and a pass
        /// drains them all.
        /// </summary>
        private ConcurrentQueue<string> PositionQueue = new ConcurrentQueue<string>();
        private ConcurrentQueue<string> SumPositionQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Maps each four-part key to an inner dictionary under that same key, so an inner
        /// dictionary holds at most one row.
        /// </summary>
        private ConcurrentDictionary<string, Dictionary<string, PositionDataViewModel>> m_dicSymbol_DataViewModel = new ConcurrentDictionary<string, Dictionary<string, PositionDataViewModel>>();
        /// <summary>
        /// Multi-leg positions of the current batch, grouped by "broker-account", held until the
        /// batch's last item merges them.
        /// </summary>
        private ConcurrentDictionary<string, List<Puzzle.Predefine.Domains.Services.Order.Position>> dict_acc_position = new ConcurrentDictionary<string, List<Puzzle.Predefine.Domains.Services.Order.Position>> { };
      
        public CombPositionViewModel()
        {

        }

        /// <summary>
        /// Handlers are attached before Reset and the query, so events raised in answer to the
        /// query find them in place.
        /// </summary>
        public void SetServiceEvents()
        {
            try
            {
                CombPositionModule.m_objIOrderService.OnAccountUpdate += OrderService_OnAccountUpdate;

                CombPositionModule.m_objIOrderService.OnCombPosition += OrderService_OnCombPosition;

                CombPositionModule.m_objIOrderService.OnCombPositionRemove += OrderService_OnCombPositionRemove;

                CombPositionModule.m_objIOrderService.OnCombPositionCount += M_objIOrderService_OnCombPositionCount;


                Reset();
                QueryPosition(false);
            }

            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Runs when the view is disposed: unsubscribes, leaves only the summary row, empties the
        /// position caches and ends both loops.
        /// </summary>
        public void UnSetServiceEvents()
        {
            try
            {
                CombPositionModule.m_objIOrderService.OnAccountUpdate -= OrderService_OnAccountUpdate;

                CombPositionModule.m_objIOrderService.OnCombPosition -= OrderService_OnCombPosition;

                CombPositionModule.m_objIOrderService.OnCombPositionRemove -= OrderService_OnCombPositionRemove;

                CombPositionModule.m_objIOrderService.OnCombPositionCount -= M_objIOrderService_OnCombPositionCount;

                listPositon.Clear();
                listPositon.Add(summaryPositionDataViewModel);

                m_dicSymbol_DataViewModel.Clear();
                m_dicPositionData.Clear();

                // The view is disposed, so both loops end. Stop joins and the position loop invokes
                // onto the UI thread, so they are stopped off it; the position loop first, since
                // its last pass may still start the sum loop.
                ThreadPool.QueueUserWorkItem(o => { worker_Position?.Stop(); sum_Position?.Stop(); });
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        public void Reset()
        {
            try
            {

                // Invoke waits for the UI thread, so the list is back to just the summary row
                // before the caches are cleared and a sum pass is signalled.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    listPositon.Clear();
                    listPositon.Add(summaryPositionDataViewModel);
                }));
                m_dicSymbol_DataViewModel.Clear();
                m_dicPositionData.Clear();
                PositionDataViewModel viewModel = new PositionDataViewModel();


                // With only the summary row left, the next sum pass recomputes the totals from
                // that row alone.
                SumPositionQueue.Enqueue("sum");

                // The first call creates and starts the loop, whose pause event starts signalled
                // so one pass runs at once; later calls Resume it for one more pass.
                if (null == sum_Position)
                {
                    sum_Position = new Sum_Position(this);
                    sum_Position.Start();
                }
                else
                {
                    sum_Position.Resume();
                }
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Sends empty strings for the first three arguments and null for the fourth; this
        /// instance's hash code goes as the caller tag, and isReload is passed through unchanged.
        /// </summary>
        public void QueryPosition(bool isReload)
        {
            try
            {
                string caller = this.GetHashCode().ToString();
                CombPositionModule.m_objIOrderService.QueryCombPosition(string.Empty, string.Empty, string.Empty, null, caller, isReload);
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        private void OrderService_OnCombPositionRemove(string exchange, string brokerId, string accountId, List<string> symbols)
        {
        }

        /// <summary>
        /// An account change discards every row and cache, then asks for all positions again.
        /// </summary>
        private void OrderService_OnAccountUpdate()
        {
            try
            {
                Reset();
                QueryPosition(false);
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Only a count of zero changes anything: that account's cache entries, row caches and rows
        /// are removed. Any other count is ignored here.
        /// </summary>
        private void M_objIOrderService_OnCombPositionCount(string accMask, int count)
        {
            // "-" is also the key that the row loop below builds for a row whose BrokerID and
            // AccountID are both empty, so such a mask never reaches it.
            if (accMask == "-") return;

            if (count == 0)
            {
                // Example: for mask "B1-A7", key "B1-A7,S,C,T" is removed, while "B1-A70,S,C,T" is
                // kept, because the comma must follow the account straight away.
                foreach (var item in m_dicPositionData.Keys.ToList())
                {
                    if (item.StartsWith(accMask + ","))
                    {
                        Puzzle.Predefine.Domains.Services.Order.Position oldPosition;
                        m_dicPositionData.TryRemove(item, out oldPosition);
                    }
                }

                var dataoldKeys = m_dicSymbol_DataViewModel.Keys.ToList();
                foreach (var item in dataoldKeys)
                {
                    // This matches keys that begin with "broker-account," so only that account's
                    // entries match.
                    if (item.StartsWith(accMask + ","))
                    {
                        Dictionary<string, PositionDataViewModel> value;
                        bool success = m_dicSymbol_DataViewModel.TryRemove(item, out value);
                    }
                }

                // The snapshot lets rows be removed while looping; each Remove runs synchronously
                // on the UI thread.
                foreach (PositionDataViewModel viewModel in listPositon.Cast<PositionDataViewModel>().ToList())
                {
                    var key = viewModel.BrokerID + "-" + viewModel.AccountID;
                    if (key == accMask)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            listPositon.Remove(viewModel);
                        }));
                    }
                }
            }
        }

        //送完請求後，接收委托統一刷新倉位
        private void OrderService_OnCombPosition(Puzzle.Predefine.Domains.Services.Order.Position position, string txid, bool IsLast)
        {
            try
            {
                WriteLog($"[OrderService_OnCombPosition] txid={txid} " + $"AccountID={position.AccountID} " + $"Symbol = {position.Symbol} " + $"Quantity = {position.Quantity} " + $"Quantity = {position.Quantity} " + $"IsLast = {IsLast.ToString()}");
                // This "broker-account" key groups a batch and prefixes every four-part key.
                string acckey = position.BrokerID + "-" + position.AccountID;//owner key 賬戶key
                // Positions that are not multi-leg are never buffered or shown, but one marked
                // IsLast still closes the batch.
                if (position.IsMultiLegs)
                {
                    if (!dict_acc_position.ContainsKey(acckey))
                    {
                        dict_acc_position[acckey] = new List<Puzzle.Predefine.Domains.Services.Order.Position>();
                    }
                    dict_acc_position[acckey].Add(position);
                }

                // Only the last item merges; earlier items just add to the buffer.
                if (IsLast)//最後一個統一按新數據添加刪除倉位
                {
                    // Dropping the account's old entries first means a position missing from the
                    // new batch is gone once the buffer is written back.
                    foreach (var item in m_dicPositionData.Keys.ToList())
                    {
                        if (item.StartsWith(acckey + ","))
                        {
                            Puzzle.Predefine.Domains.Services.Order.Position value;
                            bool success = m_dicPositionData.TryRemove(item, out value);
                        }
                    }


                    // Every buffered account is merged here, which can include accounts other than
                    // the last item's.
                    foreach (var poskey in dict_acc_position.Keys.ToList())
                    {
                        foreach (var pos in dict_acc_position[poskey])
                        {
                            // Example: broker "B1", account "A7", symbol "S", OptCombID "C" give
                            // "B1-A7,S,C," followed by the BSType text, so long and short holdings
                            // of one contract stay apart.
                            var key = pos.BrokerID + "-" + pos.AccountID + "," + pos.Symbol;
                            key = key + "," + pos.OptCombID;
                            key = key + "," + pos.BSType.ToString();//多空分倉

                            #region
                            m_dicPositionData[key] = pos;
                            #endregion
                        }

                        try
                        {
                            // Drops row caches whose four-part key no longer appears in this
                            // account's batch. The symbol is the second comma field of the key.
                            var viewkeys = m_dicSymbol_DataViewModel.Keys.ToList();
                            // A cached row whose key is in the batch is kept; an absent one loses
                            // its inner dictionary, so a later Feed builds a new row for that key.
                            foreach (var item in viewkeys)
                            {
                                if (item.StartsWith(poskey + ","))
                                {
                                    string symbol = item.Split(',')[1];
                                    bool check = false;
                                    foreach (var dd in dict_acc_position[poskey])
                                    {
                                        if (dd.BrokerID + "-" + dd.AccountID + "," + dd.Symbol + "," + dd.OptCombID + "," + dd.BSType.ToString() == item)
                                        {
                                            check = true;
                                            break;
                                        }
                                    }

                                    if (!check)
                                    {
                                        Dictionary<string, PositionDataViewModel> value;
                                        bool success = m_dicSymbol_DataViewModel.TryRemove(item, out value);
                                    }
                                }
                            }
                        }
                        catch
                        {

                        }
                    }

                    // Rows are checked against the cache as it stands after the merge; rows with
                    // an empty BrokerID or AccountID are left alone.
                    var posKeys = m_dicPositionData.Keys.ToList();
                    foreach (PositionDataViewModel viewModel in listPositon.Cast<PositionDataViewModel>().ToList())
                    {
                        if (!string.IsNullOrEmpty(viewModel.BrokerID) && !string.IsNullOrEmpty(viewModel.AccountID))
                        {
                            var viewkey = viewModel.BrokerID + "-" + viewModel.AccountID + "," + viewModel.Symbol + "," + viewModel.OptCombID + "," + viewModel.BSType;
                            if (!posKeys.Contains(viewkey))
                            {
                                // Waiting on the BeginInvoke operation blocks this thread until
                                // the row is removed, as Invoke would.
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    listPositon.Remove(viewModel);
                                })).Wait();
                            }
                        }
                    }

                    // Every pass removes the buffered list of poskey.
                    foreach (var poskey in dict_acc_position.Keys.ToList())
                    {
                        List<Puzzle.Predefine.Domains.Services.Order.Position> value;
                        bool success = dict_acc_position.TryRemove(poskey, out value);
                    }

                    // The signal plus Start or Resume makes the position loop rebuild rows from
                    // the merged cache.
                    PositionQueue.Enqueue("update");

                    if (null == worker_Position)
                    {
                        worker_Position = new Worker_Position(this);
                        worker_Position.Start();
                    }
                    else
                    {
                        worker_Position.Resume();
                    }

                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Runs once per pass on the position loop thread. The half-second sleep lets signals pile
        /// up, and draining them all turns them into this one pass.
        /// </summary>
        public void PositionUpdate(object state)
        {
            try
            {
                 
                System.Threading.Thread.Sleep(500);
                
                if (PositionQueue.Count > 0)
                {
                    while (PositionQueue.TryDequeue(out string item)) { }

                    List<Puzzle.Predefine.Domains.Services.Order.Position> data = new List<Puzzle.Predefine.Domains.Services.Order.Position>();
                    // The values are copied to a list, so the feed below works on a fixed snapshot
                    // while events keep changing the cache.
                    lock (m_dicPositionData)
                    {
                        if (m_dicPositionData.Count > 0)
                        {
                            data = m_dicPositionData.Values.ToList();
                        }
                    }

                    if (null != data)
                    {
                        // With no positions to feed, nothing would wake the sum loop, so it is
                        // signalled here to bring the totals up to date.
                        if (data.Count == 0)
                        {
                            SumPositionQueue.Enqueue("sum");
                            if (null == sum_Position)
                            {
                                sum_Position = new Sum_Position(this);
                                sum_Position.Start();
                            }
                            else
                            {
                                sum_Position.Resume();
                            }
                        }
                        else
                        {
                            // New rows are only ever appended, so sorting by account, symbol and
                            // BSType sets the order in which rows of one pass join the list.
                            data = data.OrderBy(x => x.AccountID + "-" + x.Symbol + "-" + x.BSType).ToList();
                            foreach (var position in data)
                            {
                                Feed(position);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Creates, updates or removes the one row for a position, then signals the sum loop.
        /// Callers in this class are position passes, one call per cached position.
        /// </summary>
        private void Feed(Puzzle.Predefine.Domains.Services.Order.Position position)
        {
            try
            {
                // Locks the list object, so Feed calls run one at a time.
                lock (listPositon)
                {
                    string key = position.BrokerID + "-" + position.AccountID + "," + position.Symbol;
                    key = key + "," + position.OptCombID;
                    key = key + "," + position.BSType;
                    if (!m_dicSymbol_DataViewModel.ContainsKey(key))
                    {
                        m_dicSymbol_DataViewModel[key] = new Dictionary<string, PositionDataViewModel>();
                    }

                    Dictionary<string, PositionDataViewModel> data = m_dicSymbol_DataViewModel[key];

                    // An existing row takes the new values; once all three quantities are zero it
                    // leaves the list and its inner dictionary, while the empty inner dictionary
                    // stays under the key.
                    if (data.ContainsKey(key))
                    {

                        data[key].Update(position);
                        if (0 == position.SumLongQty && 0 == position.SumShortQty && 0 == position.Quantity)
                        {
                            // Invoke is synchronous, so the next Feed already sees the row gone.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                listPositon.Remove(data[key]);
                                data.Remove(key);
                            }));
                        }
                    }
                    else
                    {
                        // The row is filled off the UI thread and added only when a quantity is
                        // non-zero. Example: Quantity 0, SumLongQty 0, SumShortQty 2 adds a row;
                        // all three zero adds nothing.
                        PositionDataViewModel positionViewData = new PositionDataViewModel();
                        positionViewData.Update(position);
                        if (0 != position.SumLongQty || 0 != position.SumShortQty || 0 != position.Quantity)//new add
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                // The inner entry is written inside the same synchronous Invoke,
                                // so the next Feed for this key finds the row and updates it.
                                data[key] = positionViewData;
                                listPositon.Add(positionViewData);
                            }));
                        }
                    }

                    // Every fed position queues a signal, but the auto-reset pause event and the
                    // draining pass merge a burst of them into one more sum pass.
                    SumPositionQueue.Enqueue("sum");

                    if (null == sum_Position)
                    {
                        sum_Position = new Sum_Position(this);
                        sum_Position.Start();
                    }
                    else
                    {
                        sum_Position.Resume();
                    }
                }
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        /// <summary>
        /// Runs once per pass on the sum loop thread, after the same half-second wait and drain as
        /// the position loop.
        /// </summary>
        public void PositionSum(object state)
        {
            try
            {
                 
                System.Threading.Thread.Sleep(500);
               
                if (SumPositionQueue.Count > 0)
                {
                    while (SumPositionQueue.TryDequeue(out string item)) { }

                    // After Reset the summary row is in the list, so this holds unless the list
                    // was emptied some other way.
                    if (listPositon.Count > 0)
                    {
                        int sumQty = 0;
                        int sumLongQty = 0;
                        int sumShortQty = 0;
                        decimal sumUsedMagin = 0;
                        decimal sumSplitMargin = 0;
                        // The snapshot covers every row in the list, the summary row included, and
                        // adds up their quantity and margin fields.
                        foreach (PositionDataViewModel viewModel in listPositon.Cast<PositionDataViewModel>().ToList())
                        {
                            sumQty += viewModel.Quantity;
                            sumLongQty += viewModel.SumLongQty;
                            sumShortQty += viewModel.SumShortQty;
                            // A margin equal to long.MinValue converted to decimal is left out of
                            // its total; the quantity totals take every row.
                            if (!viewModel.UsedMargin.Equals(new decimal(long.MinValue)))
                            {
                                sumUsedMagin += viewModel.UsedMargin;
                            }
                            if (!viewModel.SplitMargin.Equals(new decimal(long.MinValue)))
                            {
                                sumSplitMargin += viewModel.SplitMargin;
                            }

                        }

                        // The totals reach the view only through the summary row's Show
                        // properties; margin text comes from the order service's conversion.
                        summaryPositionDataViewModel.ShowQuantity = sumQty.ToString();
                        summaryPositionDataViewModel.ShowSumLongQty = sumLongQty.ToString();
                        summaryPositionDataViewModel.ShowSumShortQty = sumShortQty.ToString();
                        summaryPositionDataViewModel.ShowUsedMargin = CombPositionModule.m_objIOrderService.TCoreConvertToDisplay("x", sumUsedMagin, -3);
                        summaryPositionDataViewModel.ShowSplitMargin = CombPositionModule.m_objIOrderService.TCoreConvertToDisplay("x", sumSplitMargin, -3);
                    }
                }
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }

        #region writeLog
        /// <summary>
        /// Prefixes the class and calling member, so a message from Reset is logged as
        /// "[CombPositionViewModel][Reset]" followed by the text.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            CombPositionModule.WriteLog("[CombPositionViewModel][" + strCaller + "]" + strMsg, bIsException);
        }
        #endregion
    }

    /// <summary>
    /// Runs PositionUpdate on a background thread, one pass per signal of its pause event, until
    /// stopped.
    /// </summary>
    class Worker_Position
    {
        private CombPositionViewModel ViewModel;
        private System.Threading.Thread _thread;
        // Need to use events for proper thread stopping and pausing
        private System.Threading.ManualResetEvent _shutdownEvent = new System.Threading.ManualResetEvent(false);
        /// <summary>
        /// Starts signalled, so the first pass runs as soon as the thread starts. Each WaitOne uses
        /// up the signal, so every later pass needs a Resume, and several Resume calls before the
        /// next wait count as one.
        /// </summary>
        private System.Threading.AutoResetEvent _pauseEvent = new System.Threading.AutoResetEvent(true);
        public Worker_Position(CombPositionViewModel viewmodel)
        {
            ViewModel = viewmodel;
        }

        /// <summary>
        /// Shutdown is checked only after a pass, so the pass released by Stop still runs before
        /// the loop ends.
        /// </summary>
        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                ViewModel.PositionUpdate(null);
            }
            while (!_shutdownEvent.WaitOne(0));
        }
        /// <summary>
        /// The thread is a background thread, so it does not keep the process alive.
        /// </summary>
        public void Start()
        {
            _thread = new Thread(Job) { IsBackground = true };
            _thread.Start();
        }

        /// <summary>
        /// Allows exactly one more pass, whether the loop is waiting now or mid-pass.
        /// </summary>
        public void Resume()
        {
            _pauseEvent.Set();
        }

        /// <summary>
        /// Must follow Start, because _thread is only set there.
        /// </summary>
        public void Stop()
        {
            // Signal the shutdown event
            _shutdownEvent.Set();
            // Make sure to resume any paused threads
            _pauseEvent.Set();
            // Wait for the thread to exit
            _thread.Join();
        }
    }

    /// <summary>
    /// Same pause and stop pattern as Worker_Position, but each pass runs PositionSum.
    /// </summary>
    class Sum_Position
    {
        private CombPositionViewModel ViewModel;
        private System.Threading.Thread _thread;
        // Need to use events for proper thread stopping and pausing
        private System.Threading.ManualResetEvent _shutdownEvent = new System.Threading.ManualResetEvent(false);
        /// <summary>
        /// Starts signalled, so the first sum pass runs at once; each later pass needs a Resume.
        /// </summary>
        private System.Threading.AutoResetEvent _pauseEvent = new System.Threading.AutoResetEvent(true);
        public Sum_Position(CombPositionViewModel viewmodel)
        {
            ViewModel = viewmodel;
        }

        /// <summary>
        /// After Stop, one last pass still runs before the shutdown check ends the loop.
        /// </summary>
        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                ViewModel.PositionSum(null);
            }
            while (!_shutdownEvent.WaitOne(0));
        }
        public void Start()
        {
            _thread = new Thread(Job) { IsBackground = true };
            _thread.Start();
        }

        /// <summary>
        /// Feed, Reset and an empty position pass call this to ask for one more pass of totals.
        /// </summary>
        public void Resume()
        {
            _pauseEvent.Set();
        }

        /// <summary>
        /// Must follow Start, because _thread is only set there.
        /// </summary>
        public void Stop()
        {
            // Signal the shutdown event
            _shutdownEvent.Set();
            // Make sure to resume any paused threads
            _pauseEvent.Set();
            // Wait for the thread to exit
            _thread.Join();
        }
    }
}
