namespace CombReport.ViewModels
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Threading;
    using Puzzle.Predefine.Domains.Services.Order;

    /// <summary>
    /// Holds the combo-order rows of CombReportView. Service replies are queued and applied on the
    /// view's dispatcher by the global Worker, which runs once per Resume.
    /// </summary>
    public class CombReportViewModel
    {
        /// <summary>
        /// Set by CombReportView after InitializeComponent; its dispatcher applies the rows.
        /// </summary>
        public DispatcherObject view;

        public ObservableCollection<ShowReportData> Datas { get; } = new ObservableCollection<ShowReportData>();

        private readonly ConcurrentQueue<CombReportData> queue = new ConcurrentQueue<CombReportData>();
        private Worker worker;

        public void SetServiceEvents()
        {
            CombReportModule.OrderService.OnAccountUpdate += OnAccountUpdate;
            CombReportModule.OrderService.OnCombReportData += OnCombReportData;
            OnAccountUpdate();
            var grid = (view as Views.CombReportView)?.myDataGrid;
            if (grid != null)
                grid.ItemsSource = Datas;
            worker = new Worker(() => view.Dispatcher.BeginInvoke(new Action(ApplyQueue)));
            worker.Start();
            DoQuery(false);
        }

        public void UnSetServiceEvents()
        {
            CombReportModule.OrderService.OnAccountUpdate -= OnAccountUpdate;
            CombReportModule.OrderService.OnCombReportData -= OnCombReportData;
            worker?.Stop();
        }

        /// <summary>
        /// Queries every account; bFromServer asks the trade server again rather than the local store.
        /// </summary>
        public void DoQuery(bool bFromServer)
        {
            CombReportModule.OrderService.QueryCombReportData("", "", "", bFromServer);
        }

        /// <summary>
        /// Keeps the "BrokerID-Account" display names that ShowReportData.DisplayName shows.
        /// </summary>
        internal void OnAccountUpdate()
        {
            try
            {
                foreach (TradingAccount acct in CombReportModule.OrderService.GetTradingAccount())
                {
                    lock (CombReportModule.mapDisplayName)
                    {
                        CombReportModule.mapDisplayName[acct.BrokerId + "-" + acct.AccountId] = acct.DisplayName;
                    }
                }
            }
            catch (Exception ex)
            {
                CombReportModule.WriteLog("OnAccountUpdate:" + ex, true);
            }
        }

        internal void OnCombReportData(CombReportData data, string txid, bool isLast)
        {
            queue.Enqueue(data);
            worker?.Resume();
        }

        /// <summary>
        /// Applies the queued reports: a row of the same broker, account, order and fill id is
        /// updated, a new one is added on top.
        /// </summary>
        internal void ApplyQueue()
        {
            while (queue.TryDequeue(out CombReportData data))
            {
                ShowReportData row = Datas.FirstOrDefault(r => r.BrokerID == data.BrokerID && r.Account == data.Account && r.OrderID == data.OrderID && r.FilledID == data.FilledID);
                if (row == null)
                {
                    Datas.Insert(0, new ShowReportData(data));
                }
                else
                {
                    row.UpdateData(data);
                }
            }
        }
    }
}
