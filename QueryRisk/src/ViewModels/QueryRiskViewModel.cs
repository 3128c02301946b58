using Puzzle.Predefine.Domains.Services.Order;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Threading;

namespace QueryRisk.ViewModels
{
    /// <summary>
    /// View model of QueryRiskView (its XAML DataContext): the trading accounts, the risk query sent through
    /// the order service's GeneralQuery ("QueryRiskToday" in mode 1, else "QueryRiskHistory" for the view's
    /// date range, page by page), and the reply file read into the rows of listQueryRiskDataGrid. The
    /// service writes each reply to a file named Prefix_Account_Start_End (a "Page" prefix means more pages
    /// follow); a reply starting with "ERROR" carries the code of the popup the view shows.
    /// </summary>
    public class QueryRiskViewModel : ViewModelBase
    {
        public const int ColumnCount = 50;

        /// <summary>
        /// The view, set by its constructor. Held untyped so the query and reply rules load without WPF;
        /// every use of the view goes through the methods at the end of the class.
        /// </summary>
        private object m_parent;
        public Views.QueryRiskView parent
        {
            get { return m_parent as Views.QueryRiskView; }
            set { m_parent = value; }
        }

        public int iPageCount = 50;
        public int iPageIndex = 0;
        public bool bPageMode = false;
        /// <summary>View mode from the start-up parameter or the saved setting: 1 = today's risk, no date range; other = history.</summary>
        public int m_type = 0;
        private readonly int selfHash;
        private readonly Dispatcher dispatcher;

        public ObservableCollection<QueryRiskDataViewModel> listQueryRiskDataGrid { get; } = new ObservableCollection<QueryRiskDataViewModel>();

        /// <summary>Column headers of the last reply ("*" line), first page only.</summary>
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
                    listQueryRiskDataGrid.Clear();
                    if (m_parent != null)
                    {
                        ViewClearData();
                    }
                }
            }
        }

        public QueryRiskViewModel()
        {
            // The hash goes out as the query index and picks this widget's replies from all the service returns.
            selfHash = GetHashCode();
            dispatcher = Dispatcher.CurrentDispatcher;
        }

        public void SetServiceEvents()
        {
            try
            {
                lock (QueryRiskModule.OrderService)
                {
                    QueryRiskModule.OrderService.OnAccountUpdate += OnAccountUpdate;
                    QueryRiskModule.OrderService.OnGeneralQueryReturn += OnGeneralQueryReturn;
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
                lock (QueryRiskModule.OrderService)
                {
                    QueryRiskModule.OrderService.OnAccountUpdate -= OnAccountUpdate;
                    QueryRiskModule.OrderService.OnGeneralQueryReturn -= OnGeneralQueryReturn;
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
                List<TradingAccount> accounts = QueryRiskModule.OrderService.GetTradingAccount() ?? new List<TradingAccount>();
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
        /// Sends the query for the selected account: "PAGECNT=50&amp;PAGEIDX=n", with
        /// "START_DATE=yyyyMMdd&amp;END_DATE=yyyyMMdd&amp;" before it in history mode. A new query (not the next
        /// page) drops the rows shown.
        /// </summary>
        public void DoQuery()
        {
            try
            {
                if (bPageMode == false)
                {
                    listQueryRiskDataGrid.Clear();
                }
                if (SelectTradingAccount == null)
                {
                    return;
                }
                string account = SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId;
                string ps = "PAGECNT=" + iPageCount + "&PAGEIDX=" + iPageIndex;
                string queryName = "QueryRiskToday";
                if (m_type != 1)
                {
                    queryName = "QueryRiskHistory";
                    string[] dates = m_parent != null ? ViewDates() : new string[] { "", "" };
                    ps = "START_DATE=" + dates[0] + "&END_DATE=" + dates[1] + "&" + ps;
                }
                QueryRiskModule.OrderService.GeneralQuery(selfHash, queryName, ps, 1, account);
                WriteLog("DoQuery " + queryName + " Param=" + ps + ",Account=" + account);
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
                if ((strQueryName != "QueryRiskToday" && strQueryName != "QueryRiskHistory") || lIndex != selfHash || varQueryResult == null)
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
        /// Reads a reply file named Prefix_Account_Start_End (the account may hold '_'): kept only while the
        /// same account (and, in history mode, the same dates) is shown. Lines starting "**" are skipped, a
        /// "*" line holds the comma-separated headers (first page only), every other line is a row of up to
        /// 50 cells. Rows of a next page are added to those shown.
        /// </summary>
        public void ShowDataFromFile(string file)
        {
            if (!File.Exists(file))
            {
                return;
            }
            string name = Path.GetFileNameWithoutExtension(file);
            string[] ss = name.Split('_');
            if (ss.Length < 4)
            {
                return;
            }
            string start_date = ss[ss.Length - 2];
            string end_date = ss[ss.Length - 1];
            string broker_acc = name.Substring(ss[0].Length + 1, name.Length - ss[0].Length - start_date.Length - end_date.Length - 3);
            if (ss[0].Contains("Page"))
            {
                bPageMode = true;
            }
            OnUiThread(() =>
            {
                try
                {
                    if (m_parent != null)
                    {
                        ViewChangePageMode();
                    }
                    if (SelectTradingAccount == null || SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId != broker_acc)
                    {
                        return;
                    }
                    if (m_type != 1 && m_parent != null)
                    {
                        string[] dates = ViewDates();
                        if (dates[0] != start_date || dates[1] != end_date)
                        {
                            return;
                        }
                    }
                    bool firstPage = bPageMode == false || iPageIndex == 0;
                    int lineCnt = 0;
                    foreach (string line in File.ReadAllLines(file))
                    {
                        if (line.StartsWith("**"))
                        {
                            continue;
                        }
                        if (line.StartsWith("*"))
                        {
                            if (firstPage)
                            {
                                listHeader.Clear();
                                listHeader.AddRange(line.Substring(1).Split(',').Take(ColumnCount));
                            }
                            continue;
                        }
                        lineCnt++;
                        string[] cells = new string[ColumnCount];
                        string[] items = line.Split(',');
                        for (int i = 0; i < ColumnCount; i++)
                        {
                            cells[i] = i < items.Length ? items[i] : "";
                        }
                        listQueryRiskDataGrid.Add(new QueryRiskDataViewModel(broker_acc,
                            cells[0], cells[1], cells[2], cells[3], cells[4], cells[5], cells[6], cells[7], cells[8], cells[9],
                            cells[10], cells[11], cells[12], cells[13], cells[14], cells[15], cells[16], cells[17], cells[18], cells[19],
                            cells[20], cells[21], cells[22], cells[23], cells[24], cells[25], cells[26], cells[27], cells[28], cells[29],
                            cells[30], cells[31], cells[32], cells[33], cells[34], cells[35], cells[36], cells[37], cells[38], cells[39],
                            cells[40], cells[41], cells[42], cells[43], cells[44], cells[45], cells[46], cells[47], cells[48], cells[49]));
                    }
                    if (m_parent != null)
                    {
                        ViewShowColumns(firstPage, lineCnt > 0);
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
            QueryRiskModule.WriteLog("[QueryRiskViewModel]" + strMsg, bIsException);
        }

        #region The view

        private string[] ViewDates()
        {
            return new string[] { parent.startdate, parent.enddate };
        }

        private void ViewClearData()
        {
            parent.ClearData();
        }

        private void ViewChangePageMode()
        {
            parent.ChangePageMode();
        }

        private void ViewShowDialog(int type)
        {
            parent.ShowDialogWindow(type);
        }

        /// <summary>
        /// On the first page the columns with a header are shown (their header set), the rest hidden; the
        /// next-page button is enabled while a page brought rows.
        /// </summary>
        private void ViewShowColumns(bool firstPage, bool hasRows)
        {
            var grid = parent.myDataGrid;
            if (firstPage)
            {
                for (int i = 0; i < grid.Columns.Count; i++)
                {
                    bool shown = i < listHeader.Count;
                    grid.Columns[i].Header = shown ? listHeader[i] : "";
                    grid.Columns[i].Visibility = shown ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    grid.Columns[i].Width = shown ? new System.Windows.Controls.DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.Auto) : new System.Windows.Controls.DataGridLength(0);
                }
            }
            if (listQueryRiskDataGrid.Count > 0)
            {
                grid.HeadersVisibility = System.Windows.Controls.DataGridHeadersVisibility.Column;
            }
            parent.btn_down.IsEnabled = hasRows;
        }

        #endregion
    }
}
