using ClosedPosition.Views;
using I4Framework;
using Puzzle.Predefine.Domains.Services.Order;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace ClosedPosition.ViewModels
{
    /// <summary>
    /// Holds the closed-position rows of ClosedPositionView. Service replies are queued and applied on
    /// the view's dispatcher by a Worker; a SumWorker then refreshes the totals row.
    /// </summary>
    public class ClosedPositionViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// "1" shows amounts as whole numbers, any other value with decimals; empty defers to the
        /// global MarginIsIntegerType (ShowClosedPositionData.DecimalConverttoString).
        /// </summary>
        public static string MarginIsInteger = "";

        public ClosedPositionView view;

        public bool IsShowTotalRow { get; set; }

        public ObservableCollection<ShowClosedPositionData> showDatas = new ObservableCollection<ShowClosedPositionData>();

        public SummaryShowClosedPositionData summaryData = new SummaryShowClosedPositionData();

        private ICollectionView _listView;
        public ICollectionView listView
        {
            get { return _listView; }
            set { _listView = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("listView")); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private readonly ConcurrentQueue<Tuple<ClosedPositionData, bool>> queue = new ConcurrentQueue<Tuple<ClosedPositionData, bool>>();
        private Worker worker;
        private SumWorker sumWorker;

        /// <summary>
        /// True between batches: the first row of a batch replaces the rows of its account.
        /// </summary>
        private bool bUpdateEnd = true;

        public void SetServiceEvents()
        {
            ClosedPositionModule.OrderService.OnAccountUpdate += OnAccountUpdate;
            ClosedPositionModule.OrderService.OnClosedPositionData += OnClosedPositionData;
            OnAccountUpdate();
            worker = new Worker();
            worker.Start(ApplyQueue);
            sumWorker = new SumWorker();
            sumWorker.Start(SumAll);
            DoQuery(false);
        }

        public void UnSetServiceEvents()
        {
            ClosedPositionModule.OrderService.OnAccountUpdate -= OnAccountUpdate;
            ClosedPositionModule.OrderService.OnClosedPositionData -= OnClosedPositionData;
            worker?.Stop();
            sumWorker?.Stop();
        }

        /// <summary>
        /// Queries every account; bFromServer asks the trade server again rather than the local store.
        /// </summary>
        public void DoQuery(bool bFromServer)
        {
            ClosedPositionModule.OrderService.QueryClosedPositionData("", "", "", bFromServer);
        }

        /// <summary>
        /// Keeps the "BrokerID-Account" display names that ShowClosedPositionData.DisplayName shows.
        /// </summary>
        private void OnAccountUpdate()
        {
            try
            {
                foreach (TradingAccount acct in ClosedPositionModule.OrderService.GetTradingAccount())
                {
                    lock (ClosedPositionModule.mapDisplayName)
                    {
                        ClosedPositionModule.mapDisplayName[acct.BrokerId + "-" + acct.AccountId] = acct.DisplayName;
                    }
                }
            }
            catch (Exception ex)
            {
                ClosedPositionModule.WriteLog("OnAccountUpdate:" + ex, true);
            }
        }

        private void OnClosedPositionData(ClosedPositionData data, string txid, bool isLast)
        {
            queue.Enqueue(Tuple.Create(data, isLast));
            worker?.Resume();
        }

        /// <summary>
        /// Applies the queued rows on the view's thread: a row of the same account and symbol is
        /// updated, a new one added.
        /// </summary>
        private void ApplyQueue()
        {
            if (queue.IsEmpty)
            {
                return;
            }
            view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                while (queue.TryDequeue(out Tuple<ClosedPositionData, bool> item))
                {
                    ClosedPositionData data = item.Item1;
                    if (bUpdateEnd)
                    {
                        bUpdateEnd = false;
                        foreach (ShowClosedPositionData old in showDatas.Where(r => !r.IsTopMost && r.BrokerID == data.BrokerID && r.Account == data.Account).ToList())
                        {
                            showDatas.Remove(old);
                        }
                    }
                    ShowClosedPositionData row = showDatas.FirstOrDefault(r => !r.IsTopMost && r.BrokerID == data.BrokerID && r.Account == data.Account && r.Symbol == data.Symbol);
                    if (row == null)
                    {
                        showDatas.Add(new ShowClosedPositionData(data, view));
                    }
                    else
                    {
                        row.UpdateData(data);
                    }
                    if (item.Item2)
                    {
                        bUpdateEnd = true;
                    }
                }
            }));
            sumWorker?.Resume();
        }

        /// <summary>
        /// Totals of the realized profits over all rows except the totals row itself.
        /// </summary>
        private void SumAll()
        {
            view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                List<ShowClosedPositionData> rows = showDatas.Where(r => !r.IsTopMost).ToList();
                summaryData.CloseProfitByDate = rows.Sum(r => r.CloseProfitByDate);
                summaryData.CloseProfitByTrade = rows.Sum(r => r.CloseProfitByTrade);
                summaryData.TodayProfit = rows.Where(r => r.TodayProfit != long.MinValue).Sum(r => r.TodayProfit);
                summaryData.NotifyAll();
            }));
        }
    }
}
