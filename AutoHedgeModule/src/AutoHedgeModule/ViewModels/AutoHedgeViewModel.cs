/*
 * Backs the AutoHedge window: it lists hedge pools, shows positions for the selected pool and
 * builds new extend orders from an input area. The constructor subscribes to the order service's
 * hedge-pool, position and account events and asks for all hedge pools; handlers hop onto the UI
 * dispatcher before they touch the bound lists. Choosing a pool resets the position list and
 * queries positions, and after the last report a view filter narrows rows to the pool's monitor
 * account and security. Commands send report IDs to the order service to activate, stop or delete
 * pools, or submit a new extend order and clear the inputs.
 */
using AutoHedge;
using CommonServiceLocator;
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace AutoHedgeModule.ViewModels
{
    public class AutoHedgeViewModel : BindableBase, IDisposable
    {
        private ICommonLogs _logManager;
        private IOrderService _orderService;
        private List<TradingAccount> _accounts;        
        private SymbolInfoBase _symbolInfo;
        private RelayCommand<object> _acceptCommand;
        private RelayCommand<object> _selectAllItemCommand;
        private TradingAccount _selectedMonitorAccount;
        private TradingAccount _selectedOrderAccount;
        private System.Windows.Input.ICommand _newExtendOrderCommand;
        private Decimal _inputCondtionDelta;
        private System.Windows.Input.ICommand _activeCommand;
        private System.Windows.Input.ICommand _stopCommand;
        private RelayCommand<object> _deleteHPCommand;
        private RelayCommand<object> _activeHPCommand;
        private RelayCommand<object> _deActiveHPCommand;
        /// <summary>
        /// Created here so OnPosition and SelectedPool can use them at once; Dispose sets both to
        /// null, after which queued dispatcher callbacks return early.
        /// </summary>
        private PositionLists<Position> _positions = new PositionLists<Position>();
        private HedgePoolLists<HedgePool> _hedgePools = new HedgePoolLists<HedgePool>();
        private HedgePool _selectedPool;
        private ClassTypeInfo _monitorSecurity;
        private RelayCommand _cancelCommand;

        /// <summary>
        /// Services come from the service locator because the constructor takes no arguments.
        /// </summary>
        public AutoHedgeViewModel()
        {
            var ocf = ServiceLocator.Current.GetInstance<ICommonLogsFactory>();
            _logManager = ocf.GetInstance();

            var orderSF = ServiceLocator.Current.GetInstance<IOrderServiceFactory>();
            _orderService = orderSF.FetchOrderService();
            // The handler is attached before QueryHedgePool so replies that arrive during or right
            // after the query are not missed.
            _orderService.OnHedgePool += OnHedgePool;
            _orderService.QueryHedgePool("", "", "");

            _orderService.OnPosition += OnPosition;

            _orderService.OnAccountUpdate += OnAccountUpdate;
            // Accounts is replaced wholesale here and on each account update, so bindings see a
            // new list rather than changes to the old one.
            Accounts = _orderService.GetTradingAccount(false);
        }

        private void OnAccountUpdate()
        {
            Accounts = _orderService.GetTradingAccount(false);
        }

        /// <summary>
        /// Handlers are detached before _orderService is cleared; nulling HedgePools and Positions
        /// makes dispatcher work that is already queued return without touching them.
        /// </summary>
        public void Dispose()
        {
            _orderService.OnHedgePool -= OnHedgePool;
            _orderService.OnPosition -= OnPosition;
            _orderService.OnAccountUpdate -= OnAccountUpdate;
            _orderService = null;

            Accounts.Clear();
            HedgePools = null;
            Positions = null;
        }

        public PositionLists<Position> Positions
        {
            get
            {
                return _positions;
            }
            set
            {
                SetProperty(ref _positions, value);
            }
        }

        public ClassTypeInfo MonitorSecurity
        {
            get
            {
                return _monitorSecurity;
            }
            set
            {
                SetProperty(ref _monitorSecurity, value);
            }
        }
        public HedgePoolLists<HedgePool> HedgePools
        {
            get
            {
                return _hedgePools;
            }
            set
            {
                SetProperty(ref _hedgePools, value);
            }
        }

        public List<TradingAccount> Accounts
        {
            get
            {
                return _accounts;
            }
            set
            {
                SetProperty(ref _accounts, value);
            }
        }

        public SymbolInfoBase SymbolInfo
        {
            get
            {
                return _symbolInfo;
            }
            set
            {
                SetProperty(ref _symbolInfo, value);
                // symbolesearchzindex has no field and is derived from SymbolInfo, so its change
                // notice must be raised here.
                RaisePropertyChanged("symbolesearchzindex");
            }
        }
        
        public TradingAccount SelectedMonitorAccount
        {
            get { return _selectedMonitorAccount; }
            set { SetProperty(ref  _selectedMonitorAccount, value); }
        }

        public TradingAccount SelectedOrderAccount
        {
            get { return _selectedOrderAccount; }
            set { SetProperty(ref _selectedOrderAccount, value); }
        }

        public HedgePool SelectedPool
        {
            get { return _selectedPool; }
            // Clears the previous pool's positions only once a list was published, then asks for
            // positions of the new pool's AccountID; the answers arrive through OnPosition.
            // Setting null clears without a new query.
            set {
                SetProperty(ref _selectedPool, value);

                if(Positions.PositionList != null)
                {
                    Positions.ReportReset();
                }
                
                if(_orderService!=null && SelectedPool != null)
                    _orderService.QueryPosition("", "", SelectedPool.AccountID, null, "");
            }
        }

        public decimal InputCondtionDelta
        {
            get { return _inputCondtionDelta; }
            set { SetProperty(ref _inputCondtionDelta, value); }
        }

        /// <summary>
        /// 10 while a symbol is chosen and 0 otherwise, which lifts the symbol-search area above
        /// its neighbours only while it shows a symbol.
        /// </summary>
        public int symbolesearchzindex
        {
            get
            {
                if (SymbolInfo != null)
                    return 10;
                else
                    return 0;
            }
        }

        /// <summary>
        /// The pool and account checks run on the calling thread before dispatch; a report is kept
        /// only if its AccountID equals the selected pool's MonitorAccount.
        /// </summary>
        private void OnPosition(Position pos, string arg2, bool isLast)
        {
            if (SelectedPool == null)
                return;

            if(SelectedPool.MonitorAccount == pos.AccountID)
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                {
                    if (Positions == null)
                        return;
                    // A report with Quantity, SumLongQty and SumShortQty all zero is removed; for
                    // example Quantity 0 with SumLongQty 5 is still fed and shown.
                    if (pos.Quantity == 0 & pos.SumLongQty == 0 & pos.SumShortQty==0)
                        Positions.Remove(pos, arg2, isLast);
                    else
                        Positions.Feed(pos, arg2, isLast);

                    // The filter is applied only after the last report, once the list is published
                    // and a collection view exists.
                    if (isLast)
                    {
                        FilterUpdate();
                    }
                }));
        }

        /// <summary>
        /// Status 0 removes the pool; any other status stores or updates it.
        /// </summary>
        private void OnHedgePool(HedgePool hpool, string reportid, bool isLast)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                if (HedgePools == null)
                    return;
                if (hpool.Status == 0)
                {
                    HedgePools.Remove(hpool, reportid, isLast);
                }
                else
                {
                    // Display names are looked up by account ID; an ID with no match yields null,
                    // and an empty account list leaves both names as they arrived.
                    if (Accounts.Count > 0)
                    {
                        hpool.DisplayMonitorAccount = Accounts.Where(p => p.AccountId == hpool.MonitorAccount).FirstOrDefault()?.DisplayName;
                        hpool.DisplayOrderAccount = Accounts.Where(p => p.AccountId == hpool.OrderAccount).FirstOrDefault()?.DisplayName;
                    }
                    HedgePools.Feed(hpool, reportid, isLast);
                }
            }));
        }
        public System.Windows.Input.ICommand ActiveCommand
        {
            get
            {
                if (_activeCommand == null)
                {
                    _activeCommand = new RelayCommand(ActiveSelected);
                }
                return _activeCommand;
            }
        }

        public System.Windows.Input.ICommand StopCommand
        {
            get
            {
                if (_stopCommand == null)
                {
                    _stopCommand = new RelayCommand(StopSelected);
                }
                return _stopCommand;
            }
        }

        /// <summary>
        /// Sends one ActiveExtendOrder per row whose IsSelected is set; before the first hedge-pool
        /// batch is published there are no rows and nothing is sent.
        /// </summary>
        private void ActiveSelected()
        {
            if (HedgePools.HedgePoolList == null)
                return;

            foreach (var p in HedgePools.HedgePoolList)
            {
                if (p.IsSelected)
                {
                    _orderService.ActiveExtendOrder(p.ReportID);
                }
            }
        }

        /// <summary>
        /// Same selection rule as ActiveSelected, sending StopExtendOrder instead.
        /// </summary>
        private void StopSelected()
        {
            if (HedgePools.HedgePoolList == null)
                return;

            foreach (var p in HedgePools.HedgePoolList)
            {
                if (p.IsSelected)
                {
                    _orderService.StopExtendOrder(p.ReportID);
                }
            }
        }

        public System.Windows.Input.ICommand AcceptCommand
        {
            get
            {
                if (_acceptCommand == null)
                {
                    _acceptCommand = new RelayCommand<object>(NewExtendOrder, CanExecuteNewExtendOrder);
                }
                return _acceptCommand;
            }
        }

        /// <summary>
        /// Monitor account, monitor security, order account and order symbol must all be chosen
        /// before an order can be accepted.
        /// </summary>
        private bool CanExecuteNewExtendOrder(object obj)
        {
            if (SelectedMonitorAccount == null)
            { return false; }
            if (MonitorSecurity == null)
            { return false; }
            if (SelectedOrderAccount == null)
            { return false; }
            if (SymbolInfo == null)
            { return false; }
            if (string.IsNullOrEmpty(InputCondtionDelta.ToString()))
            { return false; }

            return true;
        }

        /// <summary>
        /// Monitor-side broker, login and account come from SelectedMonitorAccount and order-side
        /// ones from SelectedOrderAccount. The watched security is encoded by GetSecurityCode,
        /// while the order symbol comes from SymbolInfo and the user key from the security's name.
        /// </summary>
        private void NewExtendOrder(object obj)
        {
            var order = new ExtendOrder();
            order.DataType = 2;
            order.BrokerID = SelectedMonitorAccount.BrokerId;
            order.LoginID = SelectedMonitorAccount.LoginId;
            order.OrderLoginID = SelectedOrderAccount.LoginId;
            order.OrderBrokerID = SelectedOrderAccount.BrokerId;

            order.MonitorAccount = SelectedMonitorAccount.AccountId;
            order.MonitorSecurity = GetSecurityCode(MonitorSecurity);
            order.OrderAccount = SelectedOrderAccount.AccountId;
            order.OrderSymbol = SymbolInfo.Symbol;
            // The delta is sent as text produced by decimal.ToString in the current culture.
            order.ConditionDelta = InputCondtionDelta.ToString();
            order.UserKey = MonitorSecurity.Name;
            _orderService.NewExtendOrder(order);

            // Clearing the inputs makes CanExecuteNewExtendOrder return false until a new order is
            // filled in.
            ClearInputArea();
        }

        private string GetSecurityCode(ClassTypeInfo monitorSecurity)
        {
            // Joins the fixed TC.O prefix, the exchange code and the security code with dots.
            return $"TC.O.{monitorSecurity.ExchangeInfo.Code}.{monitorSecurity.Code}";// TC.O.SH.000001
        }

        public RelayCommand<object> DeleteHPCommand
        {
            get
            {
                if (_deleteHPCommand == null)
                {
                    _deleteHPCommand = new RelayCommand<object>(DeleteHP);
                }
                return _deleteHPCommand;
            }
        }

        /// <summary>
        /// The parameter must be a HedgePool; anything else, or a disposed view model, is ignored.
        /// The list itself is not touched here, since rows leave it only through OnHedgePool with
        /// Status 0.
        /// </summary>
        private void DeleteHP(object obj)
        {
            HedgePool pool;
            if ((pool = (obj as HedgePool)) != null)
            {
                if (_orderService != null)
                    _orderService.DeleteExtendOrder(pool.ReportID);
            }
        }

        public RelayCommand<object> ActiveHPCommand
        {
            get
            {
                if (_activeHPCommand == null)
                {
                    _activeHPCommand = new RelayCommand<object>(ActiveHP);
                }
                return _activeHPCommand;
            }
        }

        /// <summary>
        /// Same parameter rules as DeleteHP; asks the service to activate one pool.
        /// </summary>
        private void ActiveHP(object obj)
        {
            HedgePool pool;
            if ((pool = (obj as HedgePool)) != null)
            {
                if (_orderService != null)
                    _orderService.ActiveExtendOrder(pool.ReportID);
            }
        }

        public RelayCommand<object> DeActiveHPCommand
        {
            get
            {
                if (_deActiveHPCommand == null)
                {
                    _deActiveHPCommand = new RelayCommand<object>(DeActiveHP);
                }
                return _deActiveHPCommand;
            }
        }


        /// <summary>
        /// Same parameter rules as DeleteHP; asks the service to stop one pool.
        /// </summary>
        private void DeActiveHP(object obj)
        {
            HedgePool pool;
            if ((pool = (obj as HedgePool)) != null)
            {
                if (_orderService != null)
                    _orderService.StopExtendOrder(pool.ReportID);
            }
        }

        public System.Windows.Input.ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(ClearInputArea);
                }
                return _cancelCommand;
            }
        }

        /// <summary>
        /// Resets every input of the new-order form; clearing SymbolInfo also drops
        /// symbolesearchzindex to 0.
        /// </summary>
        private void ClearInputArea()
        {
            SelectedMonitorAccount = null;
            SelectedOrderAccount = null;
            MonitorSecurity = null;
            SymbolInfo = null;
            InputCondtionDelta = 0;
        }

        public System.Windows.Input.ICommand SelectAllItemCommand
        {
            get
            {
                if (_selectAllItemCommand == null)
                {
                    _selectAllItemCommand = new RelayCommand<object>(SelectAllItem);
                }
                return _selectAllItemCommand;
            }
        }

        /// <summary>
        /// The parameter is read through ToString and bool.TryParse, which ignores case: true or
        /// "True" selects every row, and anything unparsable leaves isSel false and clears every
        /// selection.
        /// </summary>
        private void SelectAllItem(object obj)
        {
            if (HedgePools.HedgePoolList == null)
                return;

            bool isSel = false;
            Boolean.TryParse(obj.ToString(), out isSel);
            foreach (var hp in HedgePools.HedgePoolList)
            {
                hp.IsSelected = isSel;
            }
        }

        /// <summary>
        /// With no published position list, GetDefaultView gets null and nothing happens.
        /// </summary>
        public void FilterUpdate()
        {
            var cv = CollectionViewSource.GetDefaultView(Positions.PositionList);
            if (cv == null)
                return;
            // The filter is set in a later background dispatcher call, after the current list
            // updates; assigning it makes the view re-evaluate every row.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                System.Diagnostics.Stopwatch st = new System.Diagnostics.Stopwatch();
                st.Start();
                cv.Filter = o =>
                {
                    Position p = o as Position;
                    // The pool is read on each evaluation, so rows follow the pool selected when
                    // the view refilters, not when the filter was set.
                    var monitorAccount = SelectedPool.MonitorAccount;
                    var monitorSecurity = SelectedPool.MonitorSecurityID;
                    bool result = false;
                    if (p.AccountID == monitorAccount && p.Security == monitorSecurity)
                     {
                        result = true;
                    }
                    return result;
                };
                st.Stop();
            }));
        }
    }
}
