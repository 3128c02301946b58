using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using Puzzle.Predefine.Domains.Services.Order;

namespace ExerciseStatus.ViewModels
{
    /// <summary>
    /// The exercise-status view's data source: the option accounts' exercise requests from the
    /// order service, the query per option account and the cancel request of one row.
    /// </summary>
    public class ExerciseStatusViewModel : ViewModelBase
    {
        /// <summary>
        /// The view; rows from the service thread are applied on its dispatcher.
        /// </summary>
        public DispatcherObject parent;

        /// <summary>
        /// Keys are "BrokerId-AccountId", the form the exercise rows and the cancel request use.
        /// </summary>
        public Dictionary<string, TradingAccount> account_map = new Dictionary<string, TradingAccount>();

        /// <summary>
        /// The service's rows per account key, kept so the grid can be rebuilt when the list type changes.
        /// </summary>
        private Dictionary<string, List<ExerciseData>> dict_exerciseData = new Dictionary<string, List<ExerciseData>>();

        private ObservableCollection<ExerciseDataViewModel> _listExerciseDataGrid = new ObservableCollection<ExerciseDataViewModel>();
        private int _listType = 0;

        public ObservableCollection<ExerciseDataViewModel> listExerciseDataGrid
        {
            get { return _listExerciseDataGrid; }
        }

        /// <summary>
        /// 0: every request; 1: only the requests the exchange accepted (see ExerciseDataViewModel.ExecStatus).
        /// </summary>
        public int ListType
        {
            get { return _listType; }
            set
            {
                if (_listType == value)
                    return;
                _listType = value;
                OnPropertyChanged("ListType");
                RunOnView(RebuildRows);
            }
        }

        public void SetServiceEvents()
        {
            try
            {
                lock (ExerciseStatusModule.OrderService)
                {
                    ExerciseStatusModule.OrderService.OnAccountUpdate += OnAccountUpdate;
                    ExerciseStatusModule.OrderService.OnExerciseData += OnExerciseData;
                    ExerciseStatusModule.OrderService.OnGeneralQueryReturn += OnGeneralQueryReturn;
                    OnAccountUpdate();
                    DoQueryExecEtfOptExercise();
                }
            }
            catch (Exception ex)
            {
                ExerciseStatusModule.WriteLog(string.Format("SetServiceEvents:{0}", ex), true);
            }
        }

        public void UnSetServiceEvents()
        {
            try
            {
                lock (ExerciseStatusModule.OrderService)
                {
                    ExerciseStatusModule.OrderService.OnAccountUpdate -= OnAccountUpdate;
                    ExerciseStatusModule.OrderService.OnExerciseData -= OnExerciseData;
                    ExerciseStatusModule.OrderService.OnGeneralQueryReturn -= OnGeneralQueryReturn;
                }
            }
            catch (Exception ex)
            {
                ExerciseStatusModule.WriteLog(string.Format("UnSetServiceEvents:{0}", ex), true);
            }
        }

        private void OnAccountUpdate()
        {
            try
            {
                foreach (TradingAccount acct in ExerciseStatusModule.OrderService.GetTradingAccount())
                {
                    if (!account_map.ContainsKey(acct.BrokerId + "-" + acct.AccountId))
                    {
                        account_map.Add(acct.BrokerId + "-" + acct.AccountId, acct);
                    }
                }
            }
            catch (Exception ex)
            {
                ExerciseStatusModule.WriteLog(string.Format("OnAccountUpdate:{0}", ex), true);
            }
        }

        /// <summary>
        /// One query per option account (AccountType containing "O"); the answers come back
        /// through OnExerciseData, each account's batch replacing that account's rows.
        /// </summary>
        public void DoQueryExecEtfOptExercise()
        {
            try
            {
                foreach (TradingAccount acct in account_map.Values.ToList())
                {
                    if (acct.AccountType != null && acct.AccountType.Contains("O"))
                    {
                        ExerciseStatusModule.OrderService.QueryExerciseData(acct.BrokerId, acct.AccountId, "100");
                        ExerciseStatusModule.WriteLog("[DoQueryExecEtfOptExercise] " + acct.BrokerId + "-" + acct.AccountId);
                    }
                }
            }
            catch (Exception ex)
            {
                ExerciseStatusModule.WriteLog(string.Format("DoQueryExecEtfOptExercise:{0}", ex), true);
            }
        }

        /// <summary>
        /// Exercise and abandon requests (action 1, 2) are withdrawn with ACTIONTYPE=3 and the
        /// exchange's request id; a self-close (action 3) is deleted with SELFCLOSEDELETE.
        /// </summary>
        public void CancelExercise(ExerciseDataViewModel data)
        {
            try
            {
                string param = data.BrokerID + "-" + data.Account;
                if (data.ActionType == "1" || data.ActionType == "2")
                {
                    string ctrl_data = "SYMBOL=" + data.Symbol + "&VOLUME=" + data.Volume + "&ACTIONTYPE=3&ID=" + data.ExecOrderSysID;
                    if (!string.IsNullOrEmpty(data.SelfCloseRef))
                        ctrl_data += "&ID=" + data.SelfCloseRef;
                    ExerciseStatusModule.OrderService.GeneralQuery(1, "ExecEtfOptExercise", ctrl_data, 1, param);
                    ExerciseStatusModule.WriteLog("[CancelExercise] ExecEtfOptExercise " + ctrl_data + " " + param);
                }
                else if (data.ActionType == "3")
                {
                    string ctrl_data = "SYMBOL=" + data.Symbol + "&SELFCLOSEFLAG=" + data.SelfCloseFlag;
                    if (!string.IsNullOrEmpty(data.SelfCloseRef))
                        ctrl_data += "&ID=" + data.SelfCloseRef;
                    ExerciseStatusModule.OrderService.GeneralQuery(1, "SELFCLOSEDELETE", ctrl_data, 1, param);
                    ExerciseStatusModule.WriteLog("[CancelExercise] SELFCLOSEDELETE " + ctrl_data + " " + param);
                }
            }
            catch (Exception ex)
            {
                ExerciseStatusModule.WriteLog(string.Format("CancelExercise:{0}", ex), true);
            }
        }

        /// <summary>
        /// The answer to a cancel request; the new state arrives as an exercise row, so it is only logged.
        /// </summary>
        private void OnGeneralQueryReturn(int lIndex, string strQueryName, object varQueryResult)
        {
            if (strQueryName == "ExecEtfOptExercise" || strQueryName == "SELFCLOSEDELETE")
            {
                ExerciseStatusModule.WriteLog(string.Format("OnGeneralQueryReturn:{0} {1}", strQueryName, varQueryResult));
            }
        }

        /// <summary>
        /// A batch (txid "100" answers a query) replaces its account's rows: the first row after
        /// the previous batch's last one clears them.
        /// </summary>
        private void OnExerciseData(ExerciseData data, string txid, bool isLast)
        {
            RunOnView(() =>
            {
                string key = data.BrokerID + "-" + data.Account;
                List<ExerciseData> rows;
                if (!dict_exerciseData.TryGetValue(key, out rows) || rows.Count == 0 || rows[rows.Count - 1].IsLast)
                {
                    rows = new List<ExerciseData>();
                    dict_exerciseData[key] = rows;
                }
                data.IsLast = isLast;
                rows.Add(data);
                RebuildRows();
            });
        }

        private void RebuildRows()
        {
            listExerciseDataGrid.Clear();
            foreach (List<ExerciseData> rows in dict_exerciseData.Values)
            {
                foreach (ExerciseData d in rows)
                {
                    TradingAccount acct;
                    string showAccount = account_map.TryGetValue(d.BrokerID + "-" + d.Account, out acct) ? acct.DisplayName : d.Account;
                    listExerciseDataGrid.Add(new ExerciseDataViewModel(this, d.LoginID, d.UserName, d.BrokerID, d.BrokerName, showAccount, d.Account, d.AccountName,
                        d.Symbol, d.Volume, d.OffsetFlag, d.HedgeFlag, d.ActionType, d.PosiDirection, d.ReservePositionFlag, d.CloseFlag, d.RequestID,
                        d.ExchangeID, d.ExchangeInstID, d.TradingDay, d.SettlementID, d.InsertDate, d.InsertTime, d.CancelTime, d.ExecResult, d.StatusMsg,
                        d.ExecOrderSysID, d.ExecStatus, d.UpdateTime, d.SetPRIADJ, d.SelfCloseFlag, d.SymbolA, d.SymbolB, d.SpreadType, d.SpreadTypeString,
                        d.Product, d.IsOffset, d.SelfCloseRef, d.Underlying));
                }
            }
        }

        private void RunOnView(Action action)
        {
            if (parent == null || parent.CheckAccess())
                action();
            else
                parent.Dispatcher.BeginInvoke(action);
        }
    }
}
