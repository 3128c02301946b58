using Puzzle.Predefine.Domains.Services.Order;
using StrategyPositionModule.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using System.Windows.Data;
using System.Windows.Threading;

namespace StrategyPositionModule.ViewModels
{
    /// <summary>
    /// Rows of StrategyPositionView: the strategy positions of the order service, one row per position
    /// key, grouped by risk group (ShowAccountName). It also keeps the risk groups (id to name) and the
    /// "Symbol:Quantity" members of each group that the view publishes on "STRATEGYPOSITION_UPDATE".
    /// </summary>
    public class StrategyPositionViewModel : ViewModelBase
    {
        public StrategyPositionView parent;

        public CheckboxViewModel listCheckbox = new CheckboxViewModel() { IsShowOpen = true, IsShowClose = true };

        public ObservableCollection<PositionDataViewModel> listPositionDataGrid { get; } = new ObservableCollection<PositionDataViewModel>();

        public ICollectionView m_GroupView;

        /// <summary>The total row (DataGrid_PositionSum): the sums of the rows in listPositionDataGrid.</summary>
        public PositionSumDataViewModel PositionSum { get; } = new PositionSumDataViewModel();

        public List<PositionSumDataViewModel> listPositionSumDataGrid { get; }

        /// <summary>Risk group id to its name ("Other" for the ungrouped positions).</summary>
        public Dictionary<string, string> m_dicAccountIDAccountName = new Dictionary<string, string>();

        /// <summary>Risk group id to its members, each "Symbol:Quantity".</summary>
        public Dictionary<string, List<string>> m_dicTopicPublish = new Dictionary<string, List<string>>();

        /// <summary>Symbol to its rows, keyed by the position key.</summary>
        public Dictionary<string, Dictionary<string, PositionDataViewModel>> m_dicSymbol_DataViewModel = new Dictionary<string, Dictionary<string, PositionDataViewModel>>();

        public StrategyPositionViewModel()
        {
            m_GroupView = CollectionViewSource.GetDefaultView(listPositionDataGrid);
            m_GroupView.GroupDescriptions.Add(new PropertyGroupDescription("ShowAccountName"));
            listPositionSumDataGrid = new List<PositionSumDataViewModel> { PositionSum };
            // Rows added, removed (moved to a risk group) or cleared (reload) change the totals.
            listPositionDataGrid.CollectionChanged += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    PositionSum.Clear();
                }
                foreach (PositionDataViewModel row in e.OldItems ?? new List<PositionDataViewModel>())
                {
                    PositionSum.Remove(row);
                }
                foreach (PositionDataViewModel row in e.NewItems ?? new List<PositionDataViewModel>())
                {
                    PositionSum.Add(row);
                }
            };
        }

        public void SetServiceEvents()
        {
            StrategyPositionModule.m_objIOrderService.OnStrategyPosition += OnStrategyPosition;
            QueryPosition();
        }

        public void UnSetServiceEvents()
        {
            StrategyPositionModule.m_objIOrderService.OnStrategyPosition -= OnStrategyPosition;
        }

        /// <summary>
        /// Empties the rows and the groups and asks the order service for all strategy positions again.
        /// </summary>
        public void Reset()
        {
            listPositionDataGrid.Clear();
            m_dicSymbol_DataViewModel.Clear();
            m_dicAccountIDAccountName.Clear();
            m_dicTopicPublish.Clear();
            QueryPosition();
        }

        private void QueryPosition()
        {
            StrategyPositionModule.m_objIOrderService.QueryStrategyPosition("", null, "");
        }

        private void OnStrategyPosition(Position position, string txid, bool isLast)
        {
            // The view subscribes before it sets parent, so replies go through the application's dispatcher.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => Feed(position)));
        }

        /// <summary>
        /// Adds or updates the row of the position and records its group and membership.
        /// </summary>
        public void Feed(Position position)
        {
            try
            {
                if (!m_dicSymbol_DataViewModel.TryGetValue(position.Symbol, out Dictionary<string, PositionDataViewModel> rows))
                {
                    rows = m_dicSymbol_DataViewModel[position.Symbol] = new Dictionary<string, PositionDataViewModel>();
                }
                if (!rows.TryGetValue(position.Key, out PositionDataViewModel row))
                {
                    row = rows[position.Key] = new PositionDataViewModel();
                    row.Update(position);
                    listPositionDataGrid.Add(row);
                }
                else
                {
                    row.Update(position);
                }

                if (!row.bIsTotal && !string.IsNullOrEmpty(row.AccountID))
                {
                    m_dicAccountIDAccountName[row.AccountID] = position.AccountName;
                    if (!m_dicTopicPublish.TryGetValue(row.AccountID, out List<string> members))
                    {
                        members = m_dicTopicPublish[row.AccountID] = new List<string>();
                    }
                    string member = string.Format("{0}:{1}", row.Symbol, row.Quantity);
                    if (!members.Contains(member))
                    {
                        members.Add(member);
                    }
                }
                // The risk groups' headers show their total rows' sums.
                parent?.RefreshSum();
            }
            catch (Exception ex)
            {
                StrategyPositionModule.WriteLog("[StrategyPositionViewModel]Feed:" + ex, true);
            }
        }
    }
}
