using Puzzle.Predefine.Domains.Services.Order;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Threading;

namespace QueryHoldLimit.ViewModels
{
    /// <summary>
    /// View model of QueryHoldLimitView (wired by Prism's ViewModelLocator): the trading accounts, the
    /// hold-limit query sent through the order service's GeneralQuery ("QueryHoldLimit"), and the reply file
    /// read into the rows of listQueryHoldLimitDataGrid. The service writes each reply to a file named
    /// Prefix_Account[_...]; a reply starting with "ERROR" carries the code of the popup the view shows.
    /// </summary>
    public class QueryHoldLimitViewModel : ViewModelBase
    {
        public const int ColumnCount = 50;

        /// <summary>
        /// The view, set by its constructor. Held untyped so the query and reply rules load without WPF;
        /// every use of the view goes through the methods at the end of the class.
        /// </summary>
        private object m_parent;
        public Views.QueryHoldLimitView parent
        {
            get { return m_parent as Views.QueryHoldLimitView; }
            set { m_parent = value; }
        }

        private readonly int selfHash;
        private readonly Dispatcher dispatcher;

        public ObservableCollection<QueryHoldLimitDataViewModel> listQueryHoldLimitDataGrid { get; } = new ObservableCollection<QueryHoldLimitDataViewModel>();

        /// <summary>Column headers of the last reply ("*" line).</summary>
        public List<string> listHeader { get; } = new List<string>();

        private ObservableCollection<TradingAccount> _listAccount = new ObservableCollection<TradingAccount>();
        public ObservableCollection<TradingAccount> ListAccount
        {
            get { return _listAccount; }
            set
            {
                if (_listAccount != value)
                {
                    _listAccount = value;
                    OnPropertyChanged("ListAccount");
                }
            }
        }

        private TradingAccount _selectTradingAccount;
        /// <summary>Another account drops the rows shown for the last one.</summary>
        public TradingAccount SelectTradingAccount
        {
            get { return _selectTradingAccount; }
            set
            {
                if (_selectTradingAccount != value)
                {
                    _selectTradingAccount = value;
                    OnPropertyChanged("SelectTradingAccount");
                    listQueryHoldLimitDataGrid.Clear();
                    if (m_parent != null)
                    {
                        ViewClearData();
                    }
                }
            }
        }

        public QueryHoldLimitViewModel()
        {
            // The hash goes out as the query index and picks this widget's replies from all the service returns.
            selfHash = GetHashCode();
            dispatcher = Dispatcher.CurrentDispatcher;
        }

        public void SetServiceEvents()
        {
            try
            {
                lock (QueryHoldLimitModule.OrderService)
                {
                    QueryHoldLimitModule.OrderService.OnAccountUpdate += OnAccountUpdate;
                    QueryHoldLimitModule.OrderService.OnGeneralQueryReturn += OnGeneralQueryReturn;
                    OnAccountUpdate();
                }
            }
            catch (Exception ex)
            {
                WriteLog($"SetServiceEvents:{ex}", true);
            }
        }

        public void UnSetServiceEvents()
        {
            try
            {
                lock (QueryHoldLimitModule.OrderService)
                {
                    QueryHoldLimitModule.OrderService.OnAccountUpdate -= OnAccountUpdate;
                    QueryHoldLimitModule.OrderService.OnGeneralQueryReturn -= OnGeneralQueryReturn;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"UnSetServiceEvents:{ex}", true);
            }
        }

        /// <summary>
        /// Lists the logged-in accounts but underlying ones, one per display name, and selects the first.
        /// </summary>
        private void OnAccountUpdate()
        {
            try
            {
                List<TradingAccount> accounts = QueryHoldLimitModule.OrderService.GetTradingAccount() ?? new List<TradingAccount>();
                OnUiThread(() =>
                {
                    var list = new ObservableCollection<TradingAccount>();
                    foreach (TradingAccount acc in accounts)
                    {
                        if (acc.AccountGroupType != AccountGroupType.Underlying && !list.Any(a => a.DisplayName == acc.DisplayName))
                        {
                            list.Add(acc);
                        }
                    }
                    SelectTradingAccount = null;
                    ListAccount = list;
                    SelectTradingAccount = list.FirstOrDefault();
                });
            }
            catch (Exception ex)
            {
                WriteLog($"OnAccountUpdate:{ex}", true);
            }
        }

        /// <summary>
        /// Sends the query for the selected account; the rows shown are dropped first.
        /// </summary>
        public void DoQuery()
        {
            try
            {
                listQueryHoldLimitDataGrid.Clear();
                if (SelectTradingAccount == null)
                {
                    return;
                }
                string account = SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId;
                QueryHoldLimitModule.OrderService.GeneralQuery(selfHash, "QueryHoldLimit", "", 1, account);
                WriteLog("DoQuery QueryHoldLimit Account=" + account);
            }
            catch (Exception ex)
            {
                WriteLog($"DoQuery:{ex}", true);
            }
        }

        /// <summary>
        /// The popup for an "ERROR:code" reply: -300 not supported (14), -400 timeout (15), 0 no data (16),
        /// -500 not implemented (17); any other code -1, which shows nothing.
        /// </summary>
        public static int ToDialogType(string reply)
        {
            string code = reply.ToUpper().Replace("ERROR:", "");
            if (code.StartsWith("-300")) return 14;
            if (code.StartsWith("-400")) return 15;
            if (code.StartsWith("0")) return 16;
            if (code.StartsWith("-500")) return 17;
            return -1;
        }

        private void OnGeneralQueryReturn(int lIndex, string strQueryName, object varQueryResult)
        {
            try
            {
                if (strQueryName != "QueryHoldLimit" || lIndex != selfHash || varQueryResult == null)
                {
                    return;
                }
                WriteLog("OnGeneralQueryReturn:strQueryName=" + strQueryName);
                string reply = varQueryResult.ToString();
                if (reply.ToUpper().StartsWith("ERROR"))
                {
                    if (SelectTradingAccount != null && m_parent != null)
                    {
                        ViewShowDialog(ToDialogType(reply));
                    }
                }
                else
                {
                    ShowDataFromFile(reply);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"OnGeneralQueryReturn:{ex}", true);
            }
        }

        /// <summary>
        /// Reads a reply file named Prefix_Account[_...]: kept only while the same account is shown. Lines
        /// starting "**" are skipped, a "*" line holds the comma-separated headers, every other line is a row
        /// of up to 50 cells.
        /// </summary>
        public void ShowDataFromFile(string file)
        {
            if (!File.Exists(file))
            {
                return;
            }
            string[] ss = Path.GetFileNameWithoutExtension(file).Split('_');
            if (ss.Length < 2)
            {
                return;
            }
            string broker_acc = ss[1];
            OnUiThread(() =>
            {
                try
                {
                    if (SelectTradingAccount == null || SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId != broker_acc)
                    {
                        return;
                    }
                    listQueryHoldLimitDataGrid.Clear();
                    foreach (string line in File.ReadAllLines(file))
                    {
                        if (line.StartsWith("**"))
                        {
                            continue;
                        }
                        if (line.StartsWith("*"))
                        {
                            listHeader.Clear();
                            listHeader.AddRange(line.Substring(1).Split(',').Take(ColumnCount));
                            continue;
                        }
                        string[] cells = new string[ColumnCount];
                        string[] items = line.Split(',');
                        for (int i = 0; i < ColumnCount; i++)
                        {
                            cells[i] = i < items.Length ? items[i] : "";
                        }
                        listQueryHoldLimitDataGrid.Add(new QueryHoldLimitDataViewModel(broker_acc,
                            cells[0], cells[1], cells[2], cells[3], cells[4], cells[5], cells[6], cells[7], cells[8], cells[9],
                            cells[10], cells[11], cells[12], cells[13], cells[14], cells[15], cells[16], cells[17], cells[18], cells[19],
                            cells[20], cells[21], cells[22], cells[23], cells[24], cells[25], cells[26], cells[27], cells[28], cells[29],
                            cells[30], cells[31], cells[32], cells[33], cells[34], cells[35], cells[36], cells[37], cells[38], cells[39],
                            cells[40], cells[41], cells[42], cells[43], cells[44], cells[45], cells[46], cells[47], cells[48], cells[49]));
                    }
                    if (m_parent != null)
                    {
                        ViewShowColumns();
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"ShowDataFromFile:{ex}", true);
                }
            });
        }

        /// <summary>Runs on the view's thread: at once when already there, else queued (service callbacks).</summary>
        private void OnUiThread(Action action)
        {
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }

        private void WriteLog(string strMsg, bool bIsException = false)
        {
            QueryHoldLimitModule.WriteLog("[QueryHoldLimitViewModel]" + strMsg, bIsException);
        }

        #region The view

        private void ViewClearData()
        {
            parent.ClearData();
        }

        private void ViewShowDialog(int type)
        {
            parent.ShowDialogWindow(type);
        }

        /// <summary>The columns with a header are shown (their header set), the rest hidden.</summary>
        private void ViewShowColumns()
        {
            var grid = parent.myDataGrid;
            for (int i = 0; i < grid.Columns.Count; i++)
            {
                bool shown = i < listHeader.Count;
                grid.Columns[i].Header = shown ? listHeader[i] : "";
                grid.Columns[i].Visibility = shown ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                grid.Columns[i].Width = shown ? new System.Windows.Controls.DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.Auto) : new System.Windows.Controls.DataGridLength(0);
            }
            if (listQueryHoldLimitDataGrid.Count > 0)
            {
                grid.HeadersVisibility = System.Windows.Controls.DataGridHeadersVisibility.Column;
            }
        }

        #endregion
    }
}
