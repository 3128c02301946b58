/*
 * Backs the delivery query view. The constructor builds a QueryDeliverDataControll from services
 * resolved out of the module's container, loads the trading accounts and the permission chain
 * profile, then queues a read of the account the combo box has selected. Accounts reach that combo
 * box only once the parent view is assigned, because binding needs the view. DoQuery clears the
 * view and hands the selected account and the paging values to the controller on the dispatcher.
 * Teardown goes through UnSetServiceEvents to the controller.
 */
namespace QueryDeliver.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using TCoreAPI;
    using I4Framework;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json;
    using Puzzle.Predefine.Interfaces.Services;
    using Puzzle.Predefine.Interfaces.Services.Permission;
    using Puzzle.Predefine.Interfaces.Menu;
    using TCoreAPI.Model.Response.MergedOrders;
    using Puzzle.Predefine.Enum.Order;
    using Newtonsoft.Json.Converters;
    using QueryDeliver.Views;
    using Puzzle.Predefine.Domains;
    using Puzzle.Predefine.Enum.Menu;
    using Puzzle.Predefine.Interfaces.Services.Order;
    using Puzzle.Predefine;
    using QueryDeliver.Controller;
    using Puzzle.Interfaces.Infrastructure;

    public partial class QueryDeliverViewModel : ViewModelBase
    {
        /// <summary>
        /// Built in the constructor; every query, permission lookup and teardown call of this view
        /// model goes through it.
        /// </summary>
        private QueryDeliverDataControll m_QueryDeliverData;

        private List<TradingAccount> lstTradingAccount;
        private TradingAccount selectTradingAccount;
        private bool curTradeState;/* 当前交易状态*/
        /// <summary>
        /// Rows asked for per query; iPageIndex chooses the page, and both go to the controller
        /// unchanged on each DoQuery.
        /// </summary>
        public int iPageSize { get; set; } = 15;
        public int iPageIndex { get; set; } = 0;
        public bool bPageMode { get; set; } = false;
        public QueryDeliverDataViewModel listQueryDeliverDataModel;
        public ObservableCollection<QueryDeliverDataViewModel> listQueryDeliverDataGrid { get; set; } = new ObservableCollection<QueryDeliverDataViewModel>();
        private QueryDeliverView parentdivsion;
        /// <summary>
        /// Assigning the view binds the accounts loaded so far to its combo box. The constructor's
        /// own bind call comes before any view is set, so that call returns early.
        /// </summary>
        public QueryDeliverView parent
        {
            get { return parentdivsion; }
            set { SetValue(ref parentdivsion, value); this.BindTradingAccounts(); }
        }
        public QueryDeliverViewModel()
        {


            this.listQueryDeliverDataGrid.Clear();
            this.lstTradingAccount = new List<TradingAccount>();
            // Every dependency is resolved from the module container at this point, so the
            // container has to be set up before the view model is created.
            m_QueryDeliverData = new QueryDeliverDataControll(QueryDeliverModule.ContainerProvider.Resolve<IUserService>(),
                                                      QueryDeliverModule.ContainerProvider.Resolve<ITradingAccountService>(),
                                                      QueryDeliverModule.ContainerProvider.Resolve<ITradingTargetService>(),
                                                      QueryDeliverModule.ContainerProvider.Resolve<IEndpointService>(),
                                                      QueryDeliverModule.ContainerProvider.Resolve<IEventPlatformFactory>(),
                                                      QueryDeliverModule.ContainerProvider.Resolve<IGobalSetting>(),
                                                      QueryDeliverModule.ContainerProvider.Resolve<ITradingPermissionPlatform>(),
                                                      QueryDeliverModule.ContainerProvider.Resolve<IPermissionService>(),
                                                      QueryDeliverModule.CommonLogs);


            // Accounts are loaded before the selection handler is queued. The handler is called
            // with null arguments only to pick up whatever the combo box has selected by the time
            // the queued work runs.
            this.InitTradingAccounts();
            this.GetPermissionChainProfile();
            this.comboBox_account_SelectionChanged(null, null);
        }

        /// <summary>
        /// 初始化交易账户列表
        /// </summary>
        private void InitTradingAccounts()
        {

            this.lstTradingAccount = m_QueryDeliverData.GetTradingAccounts();
            this.BindTradingAccounts();
        }

        /// <summary>
        /// Fills the account combo box once the view has been assigned.
        /// </summary>
        private void BindTradingAccounts()
        {
            // With no view there is nothing to bind to; the later assignment of parent makes this
            // call again.
            if (this.parent == null)
            {
                return;
            }
            this.parent.comboBox_account.ItemsSource = this.lstTradingAccount;
            // An empty account list leaves the combo box with no selection, so nothing here picks
            // an account.
            if (this.lstTradingAccount.Count > 0)
            {
                this.parent.comboBox_account.SelectedIndex = 0;
            }

        }
        #region 数据请求
        /// <summary>
        /// 查询按扭
        /// </summary>
        public void DoQuery()
        {

            try
            {
                    // Queued on the dispatcher, so the view's old rows are cleared before the
                    // controller is asked for the page of the selected account, both on the UI
                    // thread.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        this.parent.ClearData();
                       
                        m_QueryDeliverData.DoQuery(this.SelectTradingAccount, iPageSize, iPageIndex, m_type - 5);
                        
                    }));
            }
            catch (Exception e)
            {
                WriteLog($"DoQuery:{e}", true);
            }
        }
        #endregion
        #region 权限模块相关方法
        /// <summary>
        /// 获取该平台的下单权限集合
        /// </summary>
        public void GetPermissionChainProfile()
        {
            m_QueryDeliverData.GetPermissionChainProfile();
        }
        #endregion

        #region foreground
        /// <summary>
        /// 账户下拉框值被改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void comboBox_account_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                // A selection that is empty or not a TradingAccount leaves the current account as
                // it was.
                TradingAccount aTradingAccount = this.parent.comboBox_account.SelectedItem as TradingAccount;
                if (aTradingAccount != null)
                {
                    #region 切换交易账号
                    this.SelectTradingAccount = aTradingAccount;
                    #endregion
                }
            }));
        }
        #endregion
        /// <summary>
        /// 交易账户列表
        /// </summary>
        public List<TradingAccount> TradingAccounts
        {
            get { return this.lstTradingAccount; }
        }

        /// <summary>
        /// 当前选择的交易账户
        /// </summary>
        public TradingAccount SelectTradingAccount
        {
            get { return this.selectTradingAccount; }
            set
            {
                // Assigning the account already held raises no PropertyChanged, so bound controls
                // are not refreshed for nothing.
                if (this.selectTradingAccount == value)
                {
                    return;
                }

                this.selectTradingAccount = value;
                OnPropertyChanged("SelectTradingAccount");

            }
        }

        /// <summary>
        /// 当前交易状态
        /// </summary>
        public bool TradeState
        {
            get { return this.curTradeState; }
            set
            {
                // Same guard as the account: an unchanged state raises no notification.
                if (this.curTradeState == value)
                {
                    return;
                }

                this.curTradeState = value;
                OnPropertyChanged("TradeState");
            }
        }

        public void SetServiceEvents()
        {
        }

        public void UnSetServiceEvents()
        {
            m_QueryDeliverData.UnRegistServiceEvents();
        }
        
        /// <summary>
        /// Prefixes the class name so this view model's lines can be told apart in the module log.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            QueryDeliverModule.WriteLog($"[QueryDeliverViewModel]{strMsg}", bIsException);
        }
    }
}
