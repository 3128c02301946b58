/*
 * Drives a positions grid. Position events from the order service are cached per broker-account,
 * queued, and fed to a DefaultPositionView by a background worker, and quote events patch price
 * and underlying-future fields into the rows already shown. An account-set change or a reload
 * clears the queue, the view and the grid's ItemsSource. Each reload stamps a transaction id so
 * that replies tagged for other queries are ignored. Commands send close-all, reverse and
 * partial-close orders through the order service. Column filter dialogs fill four string sets that
 * the row predicate registered in the constructor reads on every filter pass.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using PositionModule.DataStruct;
using PositionModule.Models;
using PositionModule.Views;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Common;
using Puzzle.Predefine.Domains.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Notifications;
using TCoreAPI;
using I4Framework;
using System.Threading;
using System.Collections.ObjectModel;
using System.Windows;
using Xceed.Wpf.Toolkit;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PositionModule.ViewModels
{
    /// <summary>
    /// Bindable view model that owns a DefaultPositionView and the subscriptions feeding it. It
    /// captures SynchronizationContext.Current when constructed and later posts grid resets through
    /// it, so it is created on the thread that owns the grid. Dispose unhooks every event the
    /// constructor hooks.
    /// </summary>
    public class PositionViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// 添加异步执行委派
        /// </summary>
        private readonly SynchronizationContext synchronizationContext;

        /// <summary>
        /// 委托存储
        /// </summary>
        private IOrderService _orderService;

        /// <summary>
        /// 委托存储
        /// </summary>
        private IQuoteService _quoteService;

        /// <summary>
        /// 持仓变量
        /// </summary>
        public System.Windows.FrameworkElement parentView;
        /// <summary>
        /// The hosting view, assigned from outside after construction. It supplies the Dispatcher,
        /// the scroll viewer and the data grid. Members that use it either check it for null or run
        /// inside a try block that logs the failure.
        /// </summary>
        public PositionView parent;
        /// <summary>
        /// Account list read once in the constructor and cleared in Dispose. OnAccountUpdate reads
        /// a fresh list each time instead of this one.
        /// </summary>
        private List<TradingAccount> _accList;
        /// <summary>
        /// Holds the displayed rows, the filter predicate, the per-symbol quote map and the
        /// symbol-to-row map that the quote handler updates.
        /// </summary>
        public DefaultPositionView defaultPositionView;

        private PositionViewData _selectedPosition;
        private PositionGroupingTypeEnum _selectedGroup;
        private ObservableCollection<string> _groupingItems;

        #region 可分组属性变量列表
        /// <summary>
        /// Grouping choices offered to the view, filled once in the constructor.
        /// </summary>
        private List<PositionGroupingTypeEnum> _positionGroupingList;
        #endregion

        private RelayCommand<object> _filterColumnCommand;
        /// <summary>
        /// Set only in Dispose.
        /// </summary>
        bool _isDispose = false;

        /// <summary>
        /// 是否启用调试模式
        /// </summary>
        public bool IsDebugMode;

        /// <summary>
        /// Toggles whether rows with a nonzero long or short quantity pass the filter.
        /// </summary>
        public bool IsShowOpen
        {
            get { return isShowOpen; }
            set
            {
                if (isShowOpen == value)
                    return;
                // The field must be assigned before UpdateFilter runs, because the predicate reads
                // this property during that pass.
                isShowOpen = value;
                DefaultPositionView.UpdateFilter();
                RaisePropertyChanged(nameof(IsShowOpen));
            }
        }
        /// <summary>
        /// Toggles whether rows with both long and short quantity at zero pass the filter.
        /// </summary>
        public bool IsShowClosed
        {
            get { return isShowClosed; }
            set
            {
                if (isShowClosed == value)
                    return;
                isShowClosed = value;
                DefaultPositionView.UpdateFilter();
                RaisePropertyChanged(nameof(IsShowClosed));
            }
        }

        /// <summary>
        /// Reload命令
        /// </summary>
        public ICommand ReloadCommand
        {
            get
            {
                // A new RelayCommand is built on every read, and its CanExecute always returns
                // true.
                return new RelayCommand(o => ReloadCommandExcute(), o => CanReloadCommandExcute());
            }
        }

        private bool _isShowTotalRow = true;

        /// <summary>
        /// Both flags start true, so every row with non-negative quantities passes the open/closed
        /// test until one is switched off.
        /// </summary>
        private bool isShowOpen = true;
        private bool isShowClosed = true;

        /// <summary>
        /// Set true on each reload and not read anywhere else in this class.
        /// </summary>
        private bool _isQuery = true;

        private RelayCommand<object> _closeAllPositionCommand;
        private RelayCommand<object> _reversePositionCommand;
        private RelayCommand<object> _closePercentCommand;

        private int _ColorFloatProfitByDate;

        #region 指令
        public ICommand CloseAllPositionCommand
        {
            get
            {
                // Created lazily once, so the binding keeps a single instance whose CanExecute
                // checks that the view has rows.
                if (_closeAllPositionCommand == null)
                {
                    _closeAllPositionCommand = new RelayCommand<object>(CloseAllPosition, CanExecuteCloseAllPosition);
                }

                return _closeAllPositionCommand;
            }
        }

        public ICommand ReversePositionCommand
        {
            get
            {
                if (_reversePositionCommand == null)
                {
                    _reversePositionCommand = new RelayCommand<object>(ReversePosition, CanExecuteReversePosition);
                }

                return _reversePositionCommand;
            }
        }
      
        public ICommand ClosePercentCommand
        { 
            get
            {
                if (_closePercentCommand == null)
                {
                    _closePercentCommand = new RelayCommand<object>(ClosePercentCommandExcute,CanExecuteClosePercentPosition);
                }

                return _closePercentCommand;
            }
        } 
        #endregion

        public List<PositionGroupingTypeEnum> PositionGroupingList
        {
            get { return _positionGroupingList; }
            set { SetProperty(ref _positionGroupingList, value); }
        }

        /// <summary>
        /// Changing the grouping also empties the contract filter set and re-runs the filter. The
        /// account, symbol-type and exchange filters are left as they are.
        /// </summary>
        public PositionGroupingTypeEnum SelectedPositionGrouping
        {
            get { return _selectedGroup; }
            set
            {
                SetProperty(ref _selectedGroup, value);
                ClearFilter();
            }
        }

        public ObservableCollection<string> GroupingItems
        {
            get { return _groupingItems; }
            set { SetProperty(ref _groupingItems, value); }
        }

        /// <summary>
        /// Only the selected DetailPositionViewData has IsShowDetail true. For example, selecting
        /// row B after row A turns A's detail off before B's is turned on. Setting null only turns
        /// the old row off.
        /// </summary>
        public PositionViewData SelectedPosition
        {
            get { return _selectedPosition; }
            set
            {
                if (_selectedPosition is DetailPositionViewData)
                    (_selectedPosition as DetailPositionViewData).IsShowDetail = false;
                SetProperty(ref _selectedPosition, value);
                if (value is DetailPositionViewData)
                    (value as DetailPositionViewData).IsShowDetail = true;
            }
        }

        public DefaultPositionView DefaultPositionView { get => defaultPositionView; }

        public bool IsShowTotalRow
        {
            get { return _isShowTotalRow; }
            set { SetProperty(ref _isShowTotalRow, value); }
        }

        public int ColorFloatProfitByDate
        {
            get { return _ColorFloatProfitByDate; }
            set { SetProperty(ref _ColorFloatProfitByDate, value); }
        }

        /// <summary>
        /// Producer is OrderService_OnPosition and consumer is DequeuePosition on the worker. A
        /// queued Position serves only as a key: DequeuePosition feeds whatever _mapPositionData
        /// holds for that key at dequeue time.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentQueue<Position> DataUpdateQueue = new System.Collections.Concurrent.ConcurrentQueue<Position>();
       
        /// <summary>
        /// Outer key is "Broker-Account". Inner key is "Broker-Account,Symbol", which maps to the
        /// latest Position received, for example "B1-A1" → "B1-A1,SYM" → Position. A whole
        /// account's inner map is dropped by _orderService_OnPositionRemove.
        /// </summary>
        public System.Collections.Concurrent.ConcurrentDictionary<string, System.Collections.Concurrent.ConcurrentDictionary<string, Position>> _mapPositionData = new System.Collections.Concurrent.ConcurrentDictionary<string, System.Collections.Concurrent.ConcurrentDictionary<string, Position>>();
       
        /// <summary>
        /// Maps "Broker-Account,Symbol" to the symbol alone. It is written on each single-leg
        /// position and pruned when an account's positions are removed.
        /// </summary>
        public System.Collections.Concurrent.ConcurrentDictionary<string, string> _mapAllPositionData = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();
       
        /// <summary>
        /// Sorted, comma-joined "Broker-Account" list of default-group accounts. Accounts B2-A1 and
        /// B1-A9 give "B1-A9,B2-A1". It starts empty, so when there are no default accounts the
        /// first OnAccountUpdate sees no change and returns early.
        /// </summary>
        public string all_tradingAcc_key = "";
        
        /// <summary>
        /// Last logged "long,short" quantity text per "Broker-Account,Symbol", used to skip debug
        /// lines whose quantities have not changed. It is emptied on every account update.
        /// </summary>
        public System.Collections.Concurrent.ConcurrentDictionary<string, string> dict_position_log = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();

        /// <summary>
        /// Started with DequeuePosition in the constructor. Resume is called after each enqueue,
        /// and Stop is called in Dispose.
        /// </summary>
        private DataStruct.Worker worker = new DataStruct.Worker();
       
        /// <summary>
        /// Maps an underlying future symbol to the position symbols that reference it. A key is
        /// present once a subscription to that underlying has been started.
        /// </summary>
        private Dictionary<string, List<string>> m_listSubFutures = new Dictionary<string, List<string>>();
        /// <summary>
        /// Latest quote received for each underlying in m_listSubFutures. Rows whose underlying
        /// appears later are filled from it.
        /// </summary>
        private Dictionary<string, QuoteData> m_dicFutureQuote = new Dictionary<string, QuoteData>();

        /// <summary>
        /// Empty until the first reload, so until then every position reply is accepted. After a
        /// reload it holds this instance's hash code.
        /// </summary>
        private string m_txid = "";
        /// <summary>The view's XAML creates this view model as its DataContext, with the services the module resolved.</summary>
        public PositionViewModel() : this(PositionModule.m_objQuoteService, PositionModule.OrderService, CommonServiceLocator.ServiceLocator.Current.GetInstance<ICommonLogsFactory>())
        {
        }

        /// <summary>
        /// Steps run in a fixed order: register the filter, read accounts, hook service events,
        /// compute the initial account key, build the grouping and close-percent lists, create the
        /// dialog request, and start the worker. All of them share one outer try, so a failure
        /// skips the remaining steps and is only logged.
        /// </summary>
        public PositionViewModel(IQuoteService quoteService, IOrderService orderService, ICommonLogsFactory commonLogsFactory)
        {
            //当前线程者的同步上下文
            synchronizationContext = SynchronizationContext.Current; ;

            _quoteService = quoteService;

            _orderService = orderService;
            defaultPositionView = new DefaultPositionView(_orderService, _quoteService);
            try
            {
                //添加筛选函数
                defaultPositionView.AddFilter(x =>
                {
                    // Filters combine with AND; an empty set means no filter for that column. The
                    // window's account filter sends "Broker-Account", the Account column's dialog
                    // lists ShowAccount values; a row matches either.
                    if (FilterContact.Count > 0)
                    {
                        // The Contract column's dialog lists Product values, so this set is
                        // matched against Product.
                        if (!FilterContact.Contains(x.Product))
                            return false;
                    }

                    if (FilterAccount.Count > 0)
                    {
                        // One account filter can hold both forms, because the two filter sources
                        // send different text for the same account.
                        if (!FilterAccount.Contains(x.BrokerID + "-" + x.AccountID) && !FilterAccount.Contains(x.ShowAccount))
                            return false;
                    }

                    if (FilterSymbolType.Count > 0)
                    {
                        // Compares the localized name that SymbolTypeName produces, which is the
                        // same text the SymbolType dialog lists.
                        if (!FilterSymbolType.Contains(SymbolTypeName(x.SymbolType)))
                            return false;
                    }

                    if (FilterExchange.Count > 0)
                    {
                        if (!FilterExchange.Contains(x.Exchange))
                            return false;
                    }

                    //显示留仓或
                    if (IsShowOpen)
                    {
                        // Open means any long or short quantity. For example, long 0 and short 3
                        // passes here.
                        if (x.SumLongQty > 0 || x.SumShortQty > 0)
                            return true;
                    }

                    //显示平仓或
                    if (IsShowClosed)
                    {
                        // Closed means both sides are exactly zero. A row with negative quantities
                        // matches neither test and is hidden.
                        if ((x.SumLongQty == 0 && x.SumShortQty == 0))
                            return true;
                    }
                    // With both toggles off, every row is hidden.
                    return false;
                });

                //系統交易帳號
                _accList = _orderService.GetTradingAccount();

                // Account changes recompute the default-account key and reset the grid when it
                // differs.
                _orderService.OnAccountUpdate += OnAccountUpdate;

                //持仓更新
                _orderService.OnPosition += OrderService_OnPosition;

                //移除持仓
                _orderService.OnPositionRemove += _orderService_OnPositionRemove ;

                //邏輯服務即時報價接收訊息
                _quoteService.OnQuoteData += QuoteService_OnQuoteData;

                // Subscribes to the "App_OrderBoxClickType" topic; OnSetTopic forwards it to the
                // parent view.
                PositionModule.m_objQuoteService.TopicSub("App_OrderBoxClickType");
                PositionModule.m_objQuoteService.OnSetTopic += OnSetTopic;

                // Called here so that all_tradingAcc_key is set before the worker starts. Without
                // it, DequeuePosition would match no account. parent is normally unset at this
                // point, so the scroll reset is skipped.
                OnAccountUpdate();

                //分组列表
                PositionGroupingList = new List<PositionGroupingTypeEnum>()
                {
                    PositionGroupingTypeEnum.None,
                    PositionGroupingTypeEnum.RiskGroup,
                    PositionGroupingTypeEnum.Account,
                    PositionGroupingTypeEnum.Exchange,
                    PositionGroupingTypeEnum.Contract,
                    PositionGroupingTypeEnum.Product,
                };
                // The first entry is the localized "Set" placeholder. Picking it opens the edit
                // dialog in ClosePercentSelectedItem instead of closing anything.
                try
                {
                    _closePercents.Add(new StringItems() { Value = I4Framework.Func.GetResource("PositionModule.SetPercent", "Set").ToString() });
                    _closePercents.Add(new StringItems() { Value = "100" });
                    _closePercents.Add(new StringItems() { Value = "50" });
                    _closePercents.Add(new StringItems() { Value = "20" });


                    // Goes through the setter, but "100" is not the placeholder text, so no dialog
                    // opens.
                    ClosePercentSelectedItem = _closePercents.FirstOrDefault(p => p.Value == "100");
                }catch(Exception err)
                {
                    Logger.Exception(this, err);
                }


                FilterDialogConfirm = new InteractionRequest<FilterDialogConfirmNotification>();

                // Started last, after the filter, the maps and the account key are ready for
                // DequeuePosition.
                worker.Start( DequeuePosition);
            }
            catch (Exception err)
            {
                Logger.Exception(this, err);
            }
        }

        /// <summary>
        /// Drops the account's cached positions and symbol entries. Rows already in
        /// DefaultPositionView are not touched here.
        /// </summary>
        private void _orderService_OnPositionRemove(string arg1, string BrokerID, string AccountID, List<string> arg4)
        {
            try
            {
                // Locks on the dictionary object itself; the same object is used as the lock when
                // clearing the other map below.
                lock (_mapPositionData)
                {
                    string key = BrokerID + "-" + AccountID;
                    _mapPositionData.TryRemove(key, out var outData);
                }

                lock (_mapAllPositionData)
                {
                    // Keys are copied first so that entries can be removed while iterating. A key
                    // is removed when its text contains the "Broker-Account" pair.
                    List<string> listdel = _mapAllPositionData.Keys.ToList();
                   
                    foreach (string key in listdel)
                    {
                        if (key.Contains(BrokerID + "-" + AccountID))
                        {
                            _mapAllPositionData.TryRemove(key, out var outData);
                        }
                    }
                }
            }catch(Exception err)
            {
                Logger.Exception(this, err);
            }
        }


        /// <summary>
        /// Reacts only to the "App_OrderBoxClickType" topic. If parent is still null, the exception
        /// is logged.
        /// </summary>
        private void OnSetTopic(string strTopic, int lParam, string strParam, object pvParam)
        {
            try
            {
                if (strTopic == "App_OrderBoxClickType")
                {
                    parent.SetOrderBoxClickType();
                }
            }catch(System.Exception err)
            {
                Logger.Exception(this, err);
            }
        }
        /// <summary>
        /// nType selects the level: 0 Info, 1 Debug (written only when IsDebugMode is set), 2 Warn,
        /// 3 Error. Any other value writes nothing.
        /// </summary>
        public void WriteLog(string strMsg, int nType = 1)
        {
            try
            {
                switch (nType)
                {
                    case 0: //Info
                        {
                            PositionModule.CommonLogs.Info(strMsg);
                            break;
                        }
                    case 1: //Debug
                        {
                            if (IsDebugMode)
                                PositionModule.CommonLogs.Debug(strMsg);
                            break;
                        }
                    case 2: //Warn
                        {
                            PositionModule.CommonLogs.Warn(strMsg);
                            break;
                        }
                    case 3: //Error
                        {
                            PositionModule.CommonLogs.Error(strMsg);
                            break;
                        }
                }
            }
            catch (Exception err)
            {
                Logger.Exception(this, err);
            }
        }
            /// <summary>
            /// Stops the worker before the view is cleared and disposed, then unhooks every handler
            /// the constructor attached and unsubscribes the topic. Because everything is in one
            /// try block, an exception in an early step leaves the later steps undone.
            /// </summary>
            public void Dispose()
        {
            try
            {
                _accList.Clear();

                _isDispose = true;

                worker.Stop();

                DefaultPositionView.ClearFilter();

                DefaultPositionView.Dispose();

                _orderService.OnAccountUpdate -= OnAccountUpdate;

                //持仓更新
                _orderService.OnPosition -= OrderService_OnPosition;

                //移除持仓
                _orderService.OnPositionRemove -= _orderService_OnPositionRemove;

                //邏輯服務即時報價接收訊息
                _quoteService.OnQuoteData -= QuoteService_OnQuoteData;

                PositionModule.m_objQuoteService.TopicUnsub("App_OrderBoxClickType");
                PositionModule.m_objQuoteService.OnSetTopic -= OnSetTopic;

                _closePercents.Clear();
            }
            catch (Exception err)
            {
                Logger.Exception(this, err);
            }
        }
        #region 持倉
        /// <summary>
        /// Recomputes the default-account key. If the key is unchanged, nothing else happens. If it
        /// changed, the method resets horizontal scroll on the UI thread and waits for that,
        /// discards queued positions, posts a null ItemsSource to the grid, and clears the view. It
        /// does not query positions itself.
        /// </summary>
        private void OnAccountUpdate()
        {
            try
            {
                Logger.Debug(this, $"[OnAccountUpdate] start");

                // Cleared even when the key turns out unchanged, so the next update for every
                // symbol is logged again.
                dict_position_log.Clear();
                List<TradingAccount> listAccount = _orderService.GetTradingAccount();
                List<string> listAccVet = new List<string>();

                foreach (var item in listAccount)
                {
                    // Only default-group accounts count toward the key and therefore toward the
                    // rows DequeuePosition feeds.
                    if (item.AccountGroupType == AccountGroupType.Default)
                    {
                        listAccVet.Add($"{item.BrokerId}-{item.AccountId}");
                    }
                }
                // Sorting makes the key independent of the order the service returns accounts in,
                // so an unchanged set compares equal.
                listAccVet.Sort();
                string key = String.Join(",", listAccVet.ToArray());

                if (key == all_tradingAcc_key)
                    return;


                all_tradingAcc_key = key;

                try
                {
                    if (parent != null)
                    {
                        // BeginInvoke followed by Wait blocks this caller until the scroll reset
                        // has run on the UI thread.
                        parent.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {

                                if (this.parent.scrollViewer1 != null)
                                {
                                    this.parent.scrollViewer1.ScrollToHorizontalOffset(0);
                                    this.parent.PART_DefaultPositionViewDataGrid.UpdateLayout();
                                }

                            }
                            catch (Exception err)
                            {
                                Logger.Exception(this, err);
                            }
                        }
                        )).Wait();
                    }
                }catch
                {
                    
                }
                
                // Positions queued under the old account set are discarded before the view is
                // cleared, so they are not fed into the emptied view.
                lock (DataUpdateQueue)
                {
                    Logger.Debug(this, "[OnAccountUpdate] clear DataUpdateQueue count=" + DataUpdateQueue.Count);
                    while (DataUpdateQueue.Count > 0 && DataUpdateQueue.TryDequeue(out Position pos))
                    { }
                }

                // Posted asynchronously to the captured context; it may run after
                // DefaultPositionView.Clear below.
                this.synchronizationContext.Post(new SendOrPostCallback(_ =>
                {
                    try
                    {
                        Logger.Debug(this, "[OnAccountUpdate] ItemsSource is null");
                        this.parent.PART_DefaultPositionViewDataGrid.ItemsSource = null;
                    }
                    catch (Exception err)
                    {
                        Logger.Exception(this, err);
                    }
                }),
                null);

                DefaultPositionView.Clear();
            }
            catch (Exception err)
            {
                Logger.Exception(this, err);
            }
        }

        /// <summary>
        /// Writes a debug line only when a position's long/short quantities differ from the last
        /// ones logged for the same key.
        /// </summary>
        private void LogPositionData(Position pos)
        {
            try
            {


                if (pos == null)
                    return;


                // For example, key "B1-A1,SYM" with value "5,0". A second update carrying the same
                // 5 and 0 is not logged.
                string key = pos.BrokerID + "-" + pos.AccountID + "," + pos.Symbol;
                string value = pos.SumLongQty.ToString() + "," + pos.SumShortQty.ToString();

                if (dict_position_log.ContainsKey(key))
                {
                    if (dict_position_log[key] == value)
                        return;
                }

                dict_position_log[key] = value;

                Logger.Debug(this, $"[OrderService_OnPosition] BrokerID={pos.BrokerID} AccountID={pos.AccountID} Symbol={pos.Symbol} SumLongQty={pos.SumLongQty.ToString()} SumShortQty={pos.SumShortQty.ToString()} ShowAccount={pos.ShowAccount}");
                   
            }catch(Exception err)
            {
                Logger.Exception(this, err);
            }
        }
            /// <summary>
            /// Accepts a position when txid is empty or equals m_txid. Multi-leg positions go
            /// straight to the queue. Single-leg positions are stored as the latest entry for their
            /// key, then queued and the worker resumed. Positions without a broker or account id
            /// are dropped.
            /// </summary>
            private void OrderService_OnPosition(Position pos, string txid,bool isLast)
        {
            try
            {
                // A reply tagged with another query's id is ignored. An untagged push is always
                // accepted.
                if (!String.IsNullOrEmpty(txid))
                {
                    if (txid != m_txid)
                    {
                        return;
                    }
                }


                LogPositionData(pos);



                if (!String.IsNullOrEmpty(pos.BrokerID) && !String.IsNullOrEmpty(pos.AccountID))
                {
                    if (pos == null)
                        return;
                    if (pos.Symbol == null)
                        return;

                   

                    string brokerAccountID = pos.BrokerID + "-" + pos.AccountID;

                    // Multi-leg positions are queued without being stored in _mapPositionData.
                    // DequeuePosition feeds them only if an entry with the same broker, account
                    // and symbol key is already stored.
                    if(pos.IsMultiLegs)
                    {
                        
                        WriteLog("PositionViewModel [OnPosition] IsMultiLegs queue:" + pos.AccountID,1);
                        DataUpdateQueue.Enqueue(pos);
                        worker.Resume();
                        return;
                    }



                    string brokerAccountIDMapKey = pos.BrokerID + "-" + pos.AccountID + "," + pos.Symbol;

                    if (!_mapPositionData.ContainsKey(brokerAccountID))
                    {
                        System.Collections.Concurrent.ConcurrentDictionary<string, Position> brokerAccountPositions = new System.Collections.Concurrent.ConcurrentDictionary<string, Position>();
                        _mapPositionData[brokerAccountID] = brokerAccountPositions;
                    }

                    // Later updates overwrite earlier ones, so a dequeue always reads the newest
                    // Position for the key.
                    _mapPositionData[brokerAccountID][brokerAccountIDMapKey] = pos;
                    _mapAllPositionData[brokerAccountIDMapKey] = pos.Symbol; //僅為對應 產品 


                    // Contains scans the whole queue using Position equality. A different object
                    // with the same key is queued again, and both dequeues then resolve to the
                    // same latest map entry.
                    if (!DataUpdateQueue.Contains(pos))
                    {
                        DataUpdateQueue.Enqueue(pos);
                        worker.Resume();
                    }
                }
            }catch(Exception err)
            {
                Logger.Exception(this, err);
            }
                        
        }

        /// <summary>
        /// Runs in three stages for each quote. First, the cached QuoteData in the view is updated
        /// in place. Second, if the symbol is a tracked underlying, the quote is stored and the
        /// future columns of dependent rows are refreshed. Third, if rows exist for the symbol,
        /// their quote fields are copied, the underlying is resolved, the future columns are filled
        /// from the cached underlying quote, and a one-time underlying subscription is registered.
        /// </summary>
        private void QuoteService_OnQuoteData(string symbol, QuoteData quoteData)
        {
            try
            {
                if(String.IsNullOrEmpty(symbol))
                    return;
                // The existing QuoteData object is mutated rather than replaced, so anything
                // already holding it sees the new values.
                if (DefaultPositionView.m_mapSymbolQuote.ContainsKey(symbol))
                {
                    QuoteData quote = DefaultPositionView.m_mapSymbolQuote[symbol];
                    quote.TradingPriceString = quoteData.TradingPriceString;
                    quote.ChangeString = quoteData.ChangeString;
                    quote.Change = quoteData.Change;

                    quote.BidString = quoteData.BidString;
                    quote.AskString = quoteData.AskString;

                    quote.BidVolume = quoteData.BidVolume;
                    quote.AskVolume = quoteData.AskVolume;

                    quote.MidPriceString = quoteData.MidPriceString;
                    quote.TradingPrice = quoteData.TradingPrice;
                    quote.MidPrice = quoteData.MidPrice;
                }


                if (m_listSubFutures.ContainsKey(symbol))
                {
                    // Cached so that option rows resolved later can fill their future columns
                    // without waiting for the next tick.
                    m_dicFutureQuote[symbol] = quoteData;

                    foreach (string name in m_listSubFutures[symbol])
                    {
                        if (DefaultPositionView.symbolPositionMap.TryGetValue(name, out var dict))
                        {


                            // Rows are copied to a list before the loop, so changes to the
                            // dictionary during the loop do not break it.
                            foreach (var item in dict.Values.ToList())
                            {
                                item.FutureName = TCoreAPI.Util.GetProductShowName(symbol); ;

                                String futurechange = null;
                                // Int64.MinValue marks a missing change and leaves the text null.
                                // Otherwise the sign picks the arrow: -150 gives "▼" followed by
                                // 150 in display form, and zero gives an empty string.
                                if (quoteData.Change != Int64.MinValue)
                                {
                                    futurechange =
                                         quoteData.Change < 0 ? ($"▼{TCoreAPI.Util.ConvertToDisplay(symbol, Math.Abs(quoteData.Change))}")
                                        : quoteData.Change > 0 ? ($"▲{TCoreAPI.Util.ConvertToDisplay(symbol, quoteData.Change)}")
                                        : "";
                                }

                                item.FutureChange = futurechange;

                                string change;
                                // Change 50 with ReferencePrice 1000 gives "5.00%". A missing
                                // value gives "0.00%", and a zero reference gives "－" so that no
                                // division by zero happens.
                                if ((quoteData.Change == Int64.MinValue || quoteData.ReferencePrice == Int64.MinValue))
                                    change = "0.00%";
                                else
                                {
                                    if (quoteData.ReferencePrice == 0)
                                    {
                                        change = "－";
                                    }
                                    else
                                    {
                                        change = (((double)(quoteData.Change) / quoteData.ReferencePrice) * 100).ToString("0.00") + "%";
                                    }
                                }
                                item.FutureChangePercent = change;
                                item.FutureSettlementPrice = TCoreAPI.Util.ConvertToDisplay(symbol, quoteData.SettlementPrice);
                                item.FuturePrevSettlementPrice = TCoreAPI.Util.ConvertToDisplay(symbol, quoteData.ReferencePrice);

                                // Falls back from the last trade to the reference price, then to
                                // yesterday's close, taking the first value above zero.
                                long tradingPrice = quoteData.TradingPrice;
                                if (tradingPrice <= 0)
                                {
                                    tradingPrice = quoteData.ReferencePrice;
                                }
                                if (tradingPrice <= 0)
                                {
                                    tradingPrice = quoteData.YClosedPrice;
                                }
                                item.FutureTradingPrice = TCoreAPI.Util.ConvertToDisplay(symbol, tradingPrice);

                                // Colors from the raw TradingPrice, not the fallback price above.
                                // Type 1 enables the limit-price colors when both limits are
                                // usable.
                                item.ColorFuture = this.getColorType(1, quoteData.TradingPrice, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
                                item.UpdateExerciseVisibility();
                            }
                        }
                    }
                }

                // Rows whose own symbol is this quote's symbol receive its price, bid/ask and
                // style fields.
                if (DefaultPositionView.symbolPositionMap.TryGetValue(symbol, out var itemDict))
                {
                    foreach (var positionViewData in itemDict.Values.ToList())
                    {
                        positionViewData.TradingPriceString = quoteData.TradingPriceString;
                        positionViewData.ChangePercentString = quoteData.ChangeString;
                        positionViewData.ChangePercent = quoteData.Change;
                        positionViewData.BidString = quoteData.BidString;
                        positionViewData.AskString = quoteData.AskString;

                        positionViewData.BidVolumeString = quoteData.BidVolume.ToString();
                        positionViewData.AskVolumeString = quoteData.AskVolume.ToString();

                        positionViewData.MidPriceString = quoteData.MidPriceString;

                        positionViewData.GetTradingPriceStyle(quoteData);
                        positionViewData.GetMidPriceStyle(quoteData);

                        // Takes the third dot-separated part of the symbol as the exchange. For
                        // SSE, SZSE and CFFEX the underlying comes from instrument info, otherwise
                        // from the quote. A symbol with fewer than three parts throws here; the
                        // outer catch logs it and the remaining rows are skipped.
                        if (quoteData.Symbol.Split('.')[2] == "SSE" || quoteData.Symbol.Split('.')[2] == "SZSE" || quoteData.Symbol.Split('.')[2] == "CFFEX")
                            positionViewData.Future = TCoreAPI.Util.GetSingleInstrumentInfo("Underlying", quoteData.Symbol);
                        else
                            positionViewData.Future = quoteData.Future;

                        positionViewData.OptionStyle = quoteData.OptionStyle;
                        positionViewData.FutureSecurityName = quoteData.SecurityName;

                        if (!String.IsNullOrEmpty(positionViewData.Future))
                        {
                            // Future columns are filled only after a quote for the underlying has
                            // been cached. Until then they stay as they were.
                            if (m_dicFutureQuote.TryGetValue(positionViewData.Future, out var futureQuote))
                            {
                                positionViewData.FutureName = TCoreAPI.Util.GetProductShowName(positionViewData.Future);

                                String futurechange = null;
                                if (futureQuote.Change != Int64.MinValue)
                                {
                                    futurechange =
                                         futureQuote.Change < 0 ? ($"▼{TCoreAPI.Util.ConvertToDisplay(symbol, Math.Abs(futureQuote.Change))}")
                                        : futureQuote.Change > 0 ? ($"▲{TCoreAPI.Util.ConvertToDisplay(symbol, futureQuote.Change)}")
                                        : "";
                                }

                                positionViewData.FutureChange = futurechange;

                                string change;
                                if ((futureQuote.Change == Int64.MinValue || futureQuote.ReferencePrice == Int64.MinValue))
                                    change = "0.00%";
                                else
                                {
                                    if (futureQuote.ReferencePrice == 0)
                                    {
                                        change = "－";
                                    }
                                    else
                                    {
                                        change = (((double)(futureQuote.Change) / futureQuote.ReferencePrice) * 100).ToString("0.00") + "%";
                                    }
                                }
                                positionViewData.FutureChangePercent = change;
                                positionViewData.FutureSettlementPrice = TCoreAPI.Util.ConvertToDisplay(symbol, futureQuote.SettlementPrice);
                                positionViewData.FuturePrevSettlementPrice = TCoreAPI.Util.ConvertToDisplay(symbol, futureQuote.ReferencePrice);

                                long tradingPrice = futureQuote.TradingPrice;
                                if (tradingPrice <= 0)
                                {
                                    tradingPrice = futureQuote.ReferencePrice;
                                }
                                if (tradingPrice <= 0)
                                {
                                    tradingPrice = futureQuote.YClosedPrice;
                                }
                                
                                positionViewData.FutureTradingPrice = TCoreAPI.Util.ConvertToDisplay(symbol, tradingPrice);

                                positionViewData.ColorFuture = this.getColorType(1, futureQuote.TradingPrice, futureQuote.ReferencePrice, futureQuote.UpperLimitPrice, futureQuote.LowerLimitPrice);
                                positionViewData.UpdateExerciseVisibility();
                            }

                            // Each option symbol sharing an underlying is added to its list; the
                            // subscription below runs only the first time the underlying is seen.
                            if (m_listSubFutures.ContainsKey(positionViewData.Future) && !m_listSubFutures[positionViewData.Future].Contains(symbol))
                                m_listSubFutures[positionViewData.Future].Add(symbol);
                            if (!m_listSubFutures.ContainsKey(positionViewData.Future))
                            {
                                m_listSubFutures[positionViewData.Future] = new List<string>();
                                if (!m_listSubFutures[positionViewData.Future].Contains(symbol))
                                    m_listSubFutures[positionViewData.Future].Add(symbol);

                                // The first time an underlying is seen, a new thread unsubscribes
                                // and then resubscribes it. Later quotes for it arrive through
                                // this handler and enter the tracked-underlying branch above.
                                new System.Threading.Thread(
                                    delegate ()
                                    {
                                        try
                                        {
                                            if (!String.IsNullOrEmpty(positionViewData.Future))
                                            {
                                                defaultPositionView.quoteService.UnSubSymbol(positionViewData.Future);
                                                defaultPositionView.quoteService.SubSymbol(positionViewData.Future);
                                            }
                                        }
                                        catch (Exception err)
                                        {
                                            Logger.Exception(this, err);
                                        }
                                    }
                                    ).Start();
                            }
                        }
                    }
                }



            }
            catch (Exception err)
            {
                Logger.Exception(this, err);
            }
        }

        /// <summary>
        /// Returns a color code: 0 neutral, 1 above the reference, 2 below it, 3 at or over the
        /// upper limit, 4 at or under the lower limit. Limits are used only when type is 1 and both
        /// limits are nonzero and present. For example, with value 120, reference 100, upper 110
        /// and lower 90, type 1 returns 3. With upper set to 0, the same value returns 1.
        /// </summary>
        private int getColorType(int type, long value, long reference, long upper, long lower)
        {

            try
            {
                int colorType = 0;

                int colorArithmetic = type;

                // A missing price is always neutral.
                if (value == Int64.MinValue)
                {
                    return colorType;
                }

                // Unusable limits drop the calculation to the plain reference comparison, even
                // when type 1 was requested.
                if (upper == 0 || lower == 0 || upper == Int64.MinValue || lower == Int64.MinValue)
                {
                    colorArithmetic = 0;
                }
                if (colorArithmetic == 0)
                {
                    if (value == 0)
                        colorType = 0;
                    else if (value == reference)
                        colorType = 0;
                    else if (value > reference)
                        colorType = 1;
                    else if (value < reference)
                        colorType = 2;
                }
                else if (colorArithmetic == 1)
                {
                    if (value == 0)
                        colorType = 0;
                    else if (value == reference)
                        colorType = 0;
                    else if (value >= upper)
                        colorType = 3;
                    else if (value <= lower)
                        colorType = 4;
                    else if (value > reference)
                        colorType = 1;
                    else if (value < reference)
                        colorType = 2;
                }
                else if (colorArithmetic == 2)
                {
                    // Type 2, and any type other than 0 or 1, always gives neutral.
                    colorType = 0;
                }
                else
                {
                    colorType = 0;
                }
                return colorType;
            }
            catch (Exception err)
            {
                Logger.Exception(this, err);
            }
            return 0;
        }


        /// <summary>
        /// Drains the queue and resolves each entry to the newest cached Position. The batch is
        /// sorted by AccountID then symbol, and each position whose account is in the current
        /// default set is fed to the view. isLast marks the final sorted element, whether or not
        /// that element passes the account check.
        /// </summary>
        private void DequeuePosition()
        {
            try
            {
                List<Position> searchPositionList = new List<Position>();
                while (DataUpdateQueue.Count > 0 && DataUpdateQueue.TryDequeue(out Position pos))
                {
                    string brokerAccountID = pos.BrokerID + "-" + pos.AccountID;
                    string brokerAccountIDMapKey = pos.BrokerID + "-" + pos.AccountID + "," + pos.Symbol;

                    // Entries whose account or key has been removed, or whose key was never
                    // stored, are skipped.
                    if (_mapPositionData.ContainsKey(brokerAccountID))
                    {
                        if (_mapPositionData[brokerAccountID].ContainsKey(brokerAccountIDMapKey))
                            searchPositionList.Add(_mapPositionData[brokerAccountID][brokerAccountIDMapKey]);
                    }
                }

                if (searchPositionList.Count > 0)
                {
                    // Sorts on AccountID and symbol text only, so "A1-X" comes before "A2-Y"
                    // whatever the broker is.
                    searchPositionList = searchPositionList.OrderBy(x => x.AccountID + "-" + x.Symbol).ToList();

                    // The view's back-references are reassigned on every batch, so they follow the
                    // current parent.
                    defaultPositionView.positionview = parent;
                    defaultPositionView.positionViewModel = this;
                    for (int i = 0; i < searchPositionList.Count; i++)
                    {
                        try
                        {
                            bool isLast = i == searchPositionList.Count - 1;
                            // Only accounts in the current default-group set are shown. The
                            // comma-joined key is split so each account is matched whole.
                            if (this.all_tradingAcc_key.Split(',').Contains(searchPositionList[i].BrokerID + "-" + searchPositionList[i].AccountID))
                            {
                                DefaultPositionView.Feed(searchPositionList[i], isLast);
                            }
                        }catch(Exception err)
                        {
                            Logger.Exception(this, err);
                        }
                    }
                }
            }catch(Exception err)
            {
                Logger.Exception(this, err);
            }
        }

        /// <summary>
        /// Reload is always enabled.
        /// </summary>
        private bool CanReloadCommandExcute()
        {
            return true;
        }

        public void ReloadCommandExcute()
        {
            ReloadPosition(true);
        }

        /// <summary>
        /// Always requests a server-side query.
        /// </summary>
        public void ReloadPosition()
        {
            //都走server重查
            ReloadPosition(true);
        }

        /// <summary>
        /// Resets horizontal scroll on the UI thread and waits for it, clears the selection and the
        /// view, and posts a null ItemsSource. It then stamps a transaction id and issues a
        /// position query whose replies OrderService_OnPosition accepts.
        /// </summary>
        public void ReloadPosition(bool isServerQuery)
        {
            Logger.Debug(this, "[ReloadPosition] isServerQuery="+isServerQuery.ToString());
            try
            {
                if (parent != null)
                {
                    parent.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {

                            if (this.parent.scrollViewer1 != null)
                            {
                                this.parent.scrollViewer1.ScrollToHorizontalOffset(0);
                                this.parent.PART_DefaultPositionViewDataGrid.UpdateLayout();
                            }

                        }
                        catch (Exception err)
                        {
                            Logger.Exception(this, err);
                        }
                    }
                    )).Wait();
                }

                // Clearing the selection also turns off IsShowDetail on a previously selected
                // detail row.
                SelectedPosition = null;

                DefaultPositionView.Clear();

                this.synchronizationContext.Post(new SendOrPostCallback(_ =>
                {
                    try
                    {
                        Logger.Debug(this, "[ReloadPosition] ItemsSource is null");
                        this.parent.PART_DefaultPositionViewDataGrid.ItemsSource = null;
                    }
                    catch (Exception err)
                    {
                        Logger.Exception(this, err);
                    }
                }),
                null);


                // The class does not override GetHashCode, so every reload of this instance gets
                // the same id. The id separates this view model's replies from other queries'
                // replies, not one reload from the next.
                m_txid = this.GetHashCode().ToString();
                _isQuery = true;
                _orderService.QueryPosition(String.Empty, String.Empty, String.Empty, null, m_txid, isServerQuery);
            }
            catch (Exception err)
            {
                Logger.Exception(this, err);
            }
        }

        /// <summary>
        /// 全部平仓
        /// </summary>
        /// <param name="obj"></param>
        private void CloseAllPosition(object obj)
        {
            // Runs on a worker thread because CloseAllPosition can block, for example while asking
            // for confirmation. The grid Items are copied on the UI thread before the loop.
            new System.Threading.Thread(() =>
            {
                // Holds the close-all loop that runs on the worker thread.
                try
                {
                    string header = I4Framework.Func.GetResource("PositionModule.Msg.k01").ToString();
                    string strQuestion = I4Framework.Func.GetResource("PositionModule.Msg.k02").ToString();


                    bool first = true;
                    // Invoke returns the copied list to this thread, so the loop never touches
                    // grid Items off the UI thread.
                    var gridItems = parent.Dispatcher.Invoke(() => parent.PART_DefaultPositionViewDataGrid.Items.Cast<object>().ToList());
                    foreach (var data in gridItems)
                    {
                        // Only rows whose symbol starts with "TC." are closed. An item that is not
                        // a PositionViewData throws here, which ends the loop and logs the error.
                        if ((data as PositionViewData).Symbol.StartsWith("TC.") == true)
                        {
                            JObject orderData = new JObject();
                            orderData["UserKey3"] = "Blocktrader";
                            // first is true only for the first close call in the loop and false
                            // for every later one.
                            int closeResult = this._orderService.CloseAllPosition(
                             (data as PositionViewData).BrokerID
                             , (data as PositionViewData).AccountID
                             , (data as PositionViewData).Symbol
                             , OrderType.Market
                             , TimeInForce.Day
                             , orderData.ToString(Formatting.None)
                             , null
                             , first);

                            first = false;
                            // Result 0 stops the loop. Result 1 and any other value move on to the
                            // next row.
                            if (closeResult == 1)
                            {
                                continue;
                            }
                            else if (closeResult == 0)
                            {
                                break;
                            }
                        }
                    }
                }
                catch (Exception err)
                {

                    // Logged through CommonLogs, unlike the other handlers, which use Logger.
                    PositionModule.CommonLogs.Error(this, err);
                }
            }).Start();
        }
        /// <summary>
        /// Close-all is enabled only while the view has at least one row.
        /// </summary>
        private bool CanExecuteCloseAllPosition(object obj)
        {
            if (DefaultPositionView.ItemsSource != null && DefaultPositionView.ItemsSource.Count() > 0)
            {
                return true;
            }
            return false; ;
        }

        /// <summary>
        /// 反向持倉
        /// </summary>
        /// <param name="obj"></param>
        private void ReversePosition(object obj)
        {
            try
            {
                // Acts only on the selected row; with no selection nothing is sent.
                if (SelectedPosition != null)
                {
                    PositionViewData pos = SelectedPosition;
                    JObject orderData = new JObject();
                    orderData["UserKey3"] = "PositionView";
                    this._orderService.ReverseNetPosition(pos.BrokerID, pos.AccountID, pos.Symbol, OrderType.Market, TimeInForce.Day, orderData.ToString(Formatting.None), null, true);
                }
            }catch(Exception err)
            {
                Logger.Exception(this, err);
            }
        }
        /// <summary>
        /// Reversal requires no grouping, a selected row with nonzero Quantity, a non-security
        /// symbol, and unequal long and short quantities. For example, long 3 and short 3 returns
        /// false.
        /// </summary>
        private bool CanExecuteReversePosition(object obj)
        {
            if (SelectedPositionGrouping == PositionGroupingTypeEnum.None)
            {
                if (SelectedPosition != null && SelectedPosition.Quantity != 0)
                {
                    if(SelectedPosition.SymbolType==SymbolType.Security)
                    {
                        return false;
                    }
                    //多空相同時不反向
                    if (SelectedPosition.SumLongQty== SelectedPosition.SumShortQty)
                    {
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 百分比平仓
        /// </summary>
        /// <param name="obj"></param>
        private void ClosePercentCommandExcute(object obj)
        {
            try
            {
                // Receives the chosen list item. The "Set" placeholder fails the number parse and
                // returns without closing anything.
                StringItems strValue = obj as StringItems;
                if (strValue != null)
                {
                    decimal percent = decimal.Zero;
                    if (!decimal.TryParse(strValue.Value, out percent))
                        return;

                    // Converts a list value to a fraction: "50" becomes 0.5, which
                    // CloseNetPositionByPercent accepts.
                    CloseNetPositionByPercent(percent / 100);
                }
            }catch(Exception err)
            {
                Logger.Exception(this, err);
            }
        }
        /// <summary>
        /// Requires no grouping. A security with LongAvailable above zero is enabled at once.
        /// Otherwise any selected row with long or short quantity above zero is enabled, securities
        /// included.
        /// </summary>
        private bool CanExecuteClosePercentPosition(object obj)
        {
            if (SelectedPositionGrouping == PositionGroupingTypeEnum.None)
            {
                if (SelectedPosition != null && SelectedPosition.SymbolType == SymbolType.Security && SelectedPosition.LongAvailable > 0)
                {
                    return true;
                }
                if (SelectedPosition != null)
                {
                    if (SelectedPosition.SumShortQty > 0 || SelectedPosition.SumLongQty > 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Accepts only a fraction greater than 0 and at most 1. For example, 1.5 or 0 sends
        /// nothing. Unlike CloseNetPosition, no confirmation dialog is shown.
        /// </summary>
        public void CloseNetPositionByPercent(decimal percent)
        {
            try
            {
                if (SelectedPosition != null)
                {
                    if (percent > decimal.Zero && percent <= decimal.One)
                    {
                        string error_msg = I4Framework.Func.GetResource("OrderManager.DialogWindow.k03").ToString();

                        JObject obj = new JObject();
                        obj["UserKey3"] = "PositionView";

                        this._orderService.CloseNetPositionByPercent(SelectedPosition.BrokerID, SelectedPosition.AccountID, SelectedPosition.Symbol, percent, OrderType.Market, TimeInForce.Day, obj.ToString(Formatting.None), null, true);
                    }
                }
            }catch(Exception err)
            {
                Logger.Exception(this, err);
            }
        }

        /// <summary>
        /// Asks for confirmation on the application dispatcher and waits for the answer. The close
        /// order is sent only when the dialog returns true; closing the dialog without a choice
        /// leaves DialogResult null, and nothing is sent.
        /// </summary>
        public void CloseNetPosition(int qty)
        {
            try
            {
                if (SelectedPosition != null)
                {
                    // Zero or negative quantities send nothing.
                    if (qty > 0)
                    {
                        string error_msg = I4Framework.Func.GetResource("OrderManager.DialogWindow.k03").ToString();

                        bool isOK = false;
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate ()
                        {
                            try
                            {
                                DialogWindow dialogWindow = new DialogWindow(false);

                                dialogWindow.Owner = System.Windows.Application.Current.MainWindow;
                                dialogWindow.txtBlock1.Text = error_msg;
                                dialogWindow.ShowDialog();

                                if (dialogWindow.DialogResult.HasValue)
                                {
                                    if (dialogWindow.DialogResult.Value)
                                    {
                                        isOK = true;
                                    }
                                }
                            }catch(Exception err)
                            {
                                Logger.Exception(this, err);
                            }
                        }).Wait();

                        if (!isOK)
                            return;

                        JObject obj = new JObject();
                        obj["UserKey3"] = "PositionView";

                        this._orderService.CloseNetPositionByQty(SelectedPosition.BrokerID, SelectedPosition.AccountID, SelectedPosition.Symbol, qty, OrderType.Market, TimeInForce.Day, obj.ToString(Formatting.None), null, true);
                    }
                }
            }catch(Exception err)
            {
                Logger.Exception(this, err);
            }
        }

        /// <summary>
        /// Produces the localized type names used both by the filter predicate and by the
        /// SymbolType dialog, so the two always compare the same text. FxRate maps to an empty
        /// string and unlisted types map to "-".
        /// </summary>
        public static string SymbolTypeName(SymbolType Param)
        {
            string strSymbolType = "-";
            switch (Param)
            {
                case SymbolType.Security:
                    strSymbolType = I4Framework.Func.GetResource("PositionModule.Stock", "证券").ToString();
                    break;
                case SymbolType.Futures:
                    strSymbolType = I4Framework.Func.GetResource("PositionModule.Futures", "期货").ToString();
                    break;
                case SymbolType.Option:
                    strSymbolType = I4Framework.Func.GetResource("PositionModule.Options", "期权").ToString();
                    break;
                case SymbolType.FxRate:
                    strSymbolType = "";
                    break;
            }
            return strSymbolType;
        }

        /// <summary>
        /// Raised by FilterColumn to show the column filter dialog and receive the selection back.
        /// </summary>
        public InteractionRequest<FilterDialogConfirmNotification> FilterDialogConfirm
        {
            get;
            private set;
        }

        /// <summary>
        /// 初始化套用設定
        /// 
        /// </summary>
        /// <param name="positionGroupingType"></param>
        /// <param name="closePercentSelectedIndex"></param>
        /// <param name="tag"></param>
        public void SetSettingString(PositionGroupingTypeEnum positionGroupingType, int closePercentSelectedIndex, object tag)
        {
            try
            {
                // The grouping is set last, and setting it empties the contract filter.
                ClosePercentSelectedIndex = closePercentSelectedIndex;
                Tag = tag;
                SelectedPositionGrouping = positionGroupingType;
            }catch(Exception err)
            {
                Logger.Exception(this, err);
            }
        }


        #region 平倉設定
        StringItems _closePercentSelectedItem;
        /// <summary>
        /// Choosing the "Set" placeholder opens a modal dialog to edit the percent list. The
        /// placeholder is assumed to be at index 0: it is removed while the dialog edits the list,
        /// reinserted afterwards, and index 1 is then selected. Any exception in this path is
        /// swallowed.
        /// </summary>
        public StringItems ClosePercentSelectedItem
        {
            get { return _closePercentSelectedItem; }
            set {
                SetProperty(ref _closePercentSelectedItem, value);
                if (value != null && ClosePercentSelectedItem.Value == I4Framework.Func.GetResource("PositionModule.SetPercent", "Set").ToString())
                {

                    try
                    {
                        // Removed so the dialog shows and edits only numeric entries.
                        ClosePercents.RemoveAt(0);
                        SimpleDialog simpleDialog = new SimpleDialog();
                        simpleDialog.Owner = Window.GetWindow(this.parentView);
                        simpleDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        simpleDialog.ListItems = ClosePercents;
                        simpleDialog.ShowDialog();
                        ClosePercents.Insert(0, new StringItems() { Value = I4Framework.Func.GetResource("PositionModule.SetPercent", "Set").ToString() });
                        // After the placeholder is reinserted, index 1 is the first numeric entry.
                        ClosePercentSelectedIndex = 1;
                    }
                    catch
                    {

                    }

                }
            }
        }

        int _closePercentSelectedIndex;
        public int ClosePercentSelectedIndex
        {
            get { return _closePercentSelectedIndex; }
            set { SetProperty(ref _closePercentSelectedIndex, value); }
        }


        private ObservableCollection<StringItems> _closePercents = new ObservableCollection<StringItems>();
        public ObservableCollection<StringItems> ClosePercents
        {
            get { return _closePercents; }
            set { SetProperty(ref _closePercents, value); }
        }

        /// <summary>
        /// Opaque value stored by SetSettingString and not read in this class.
        /// </summary>
        public object Tag { get; internal set; }
        #endregion


        private bool _ShowCloseAllButton = true;
        public bool ShowCloseAllButton
        {
            get { return _ShowCloseAllButton; }
            set { SetProperty(ref _ShowCloseAllButton, value); }
        }

        private bool _ShowCloseButton = true;
        public bool ShowCloseButton
        {
            get { return _ShowCloseButton; }
            set { SetProperty(ref _ShowCloseButton, value); }
        }

        private bool _ShowReverseButton = true;
        public bool ShowReverseButton
        {
            get { return _ShowReverseButton; }
            set { SetProperty(ref _ShowReverseButton, value); }
        }

        /// <summary>
        /// Contract filter, matched against Product. Assigning a new set re-runs the filter.
        /// Changing the set in place does not, so ClearFilter calls UpdateFilter itself.
        /// </summary>
        HashSet<string> _filterContact = new HashSet<string>();
        public HashSet<string> FilterContact
        {
            get { return _filterContact; }
            set
            {
                SetProperty(ref _filterContact, value);

                FilterUpdate();
            }
        }

        /// <summary>
        /// Account filter, holding "Broker-Account" or ShowAccount text.
        /// </summary>
        HashSet<string> _filterAccount = new HashSet<string>();
        public HashSet<string> FilterAccount
        {
            get { return _filterAccount; }
            set
            {
                SetProperty(ref _filterAccount, value);

                FilterUpdate();
            }
        }

        /// <summary>
        /// Symbol-type filter, holding names from SymbolTypeName.
        /// </summary>
        HashSet<string> _filterSymbolType = new HashSet<string>();
        public HashSet<string> FilterSymbolType
        {
            get { return _filterSymbolType; }
            set
            {
                SetProperty(ref _filterSymbolType, value);

                FilterUpdate();
            }
        }

        /// <summary>
        /// Exchange filter, matched against Exchange.
        /// </summary>
        HashSet<string> _filterExchange = new HashSet<string>();
        public HashSet<string> FilterExchange
        {
            get { return _filterExchange; }
            set
            {
                SetProperty(ref _filterExchange, value);

                FilterUpdate();
            }
        }

        public RelayCommand<object> FilterColumnCommand
        {
            get
            {
                if (_filterColumnCommand == null)
                {
                    // Created once, with no CanExecute, so it is always enabled.
                    _filterColumnCommand = new RelayCommand<object>(FilterColumn);
                }
                return _filterColumnCommand;
            }
        }

        public void FilterUpdate()
        {
            DefaultPositionView.UpdateFilter();
        }

        /// <summary>
        /// Only the contract set is emptied; the other three filters stay in effect.
        /// </summary>
        private void ClearFilter()
        {
            FilterContact.Clear();
            DefaultPositionView.UpdateFilter();
        }

        /// <summary>
        /// Expects a two-element array of the header's ToggleButton and a column name. It lists
        /// distinct values from non-topmost rows, preselects those already filtered, and raises the
        /// dialog. The callback replaces the filter set only when the user confirms. The toggle and
        /// header style are updated from the returned selection even when the user cancels.
        /// </summary>
        private void FilterColumn(object obj)
        {
            ToggleButton tb;
            try
            {
                Array t = obj as Array;
                if (t != null)
                {
                    if (t.Length == 2)
                    {
                        var objToggleButton = t.GetValue(0);
                        tb = objToggleButton as ToggleButton;
                        if (tb == null)
                            return;
                        var columnName = t.GetValue(1) as string;
                        if (columnName != null)
                        {
                            if (columnName == "Contract")
                            {
                                List<SimpleListItem> SimpleList = new List<SimpleListItem>();
                                if (DefaultPositionView.ItemsSource != null)
                                {
                                    // The Contract column lists distinct Product values, which is
                                    // what the predicate compares FilterContact with.
                                    SimpleList = DefaultPositionView.ItemsSource.Where(p => p.IsTopMost == false).Select(p => p.Product).Distinct().Select(p => new SimpleListItem(p)).ToList();
                                }

                                if (FilterContact.Count > 0)
                                {
                                    foreach (var item in SimpleList)
                                    {
                                        if (FilterContact.Contains(item.Text))
                                            item.IsSelected = true;
                                    }
                                }

                                var title = Application.Current.TryFindResource("ReportModule.Contract") as string;
                                FilterDialogConfirm.Raise(
                                new FilterDialogConfirmNotification
                                {
                                    Title = (title != null) ? title : string.Empty,
                                    AllItems = new ObservableCollection<SimpleListItem>(SimpleList)
                                },
                                returned =>
                                {
                                    if (returned.Confirmed)
                                    {
                                        HashSet<string> list = new HashSet<string>();
                                        foreach (string sl in returned.SelectedItems.Select(p => p.Text))
                                        {
                                            list.Add(sl);
                                        }

                                        FilterContact = list;
                                    }

                                    // The toggle shows as checked whenever the dialog returned any
                                    // selected items.
                                    tb.IsChecked = returned.SelectedItems.Count() > 0;

                                    foreach (var item in parent.PART_DefaultPositionViewDataGrid.Columns)
                                    {
                                        // The column is found by its localized header text; if no
                                        // header matches, no style changes.
                                        if (item.Header != null && item.Header.ToString() == I4Framework.Func.GetResource("ReportModule.Contract", "Contract").ToString())
                                        {
                                            if (returned.SelectedItems.Count() > 0)
                                            {
                                                item.HeaderStyle = parent.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
                                            }
                                            else
                                            {
                                                item.HeaderStyle = parent.FindResource("FilterColumnHeaderStyle") as Style;
                                            }
                                            break;
                                        }
                                    }
                                });
                            }
                            else if (columnName == "Account")
                            {
                                List<SimpleListItem> SimpleList = new List<SimpleListItem>();
                                if (DefaultPositionView.ItemsSource != null)
                                {
                                    // The Account column lists ShowAccount values, while the
                                    // window's account filter may add "Broker-Account" text to the
                                    // same set.
                                    SimpleList = DefaultPositionView.ItemsSource.Where(p => p.IsTopMost == false).Select(p => p.ShowAccount).Distinct().Select(p => new SimpleListItem(p)).ToList();
                                }

                                if (FilterAccount.Count > 0)
                                {
                                    foreach (var item in SimpleList)
                                    {
                                        if (FilterAccount.Contains(item.Text))
                                            item.IsSelected = true;
                                    }
                                }

                                var title = Application.Current.TryFindResource("PositionModule.Account") as string;
                                FilterDialogConfirm.Raise(
                                new FilterDialogConfirmNotification
                                {
                                    Title = (title != null) ? title : string.Empty,
                                    AllItems = new ObservableCollection<SimpleListItem>(SimpleList)
                                },
                                returned =>
                                {
                                    if (returned.Confirmed)
                                    {
                                        HashSet<string> list = new HashSet<string>();
                                        foreach (string sl in returned.SelectedItems.Select(p => p.Text))
                                        {
                                            list.Add(sl);
                                        }

                                        FilterAccount = list;
                                    }

                                    tb.IsChecked = returned.SelectedItems.Count() > 0;

                                    foreach (var item in parent.PART_DefaultPositionViewDataGrid.Columns)
                                    {
                                        if (item.Header != null && item.Header.ToString() == I4Framework.Func.GetResource("PositionModule.Account", "Account").ToString())
                                        {
                                            if (returned.SelectedItems.Count() > 0)
                                            {
                                                item.HeaderStyle = parent.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
                                            }
                                            else
                                            {
                                                item.HeaderStyle = parent.FindResource("FilterColumnHeaderStyle") as Style;
                                            }
                                            break;
                                        }
                                    }
                                });
                            }
                            else if (columnName == "SymbolType")
                            {
                                List<SimpleListItem> SimpleList = new List<SimpleListItem>();
                                if (DefaultPositionView.ItemsSource != null)
                                {
                                    // Distinct runs on the enum before mapping to names, so all
                                    // values are compared by the localized text that the predicate
                                    // also uses.
                                    SimpleList = DefaultPositionView.ItemsSource.Where(p => p.IsTopMost == false).Select(p => p.SymbolType).Distinct().Select(p => new SimpleListItem(SymbolTypeName(p))).ToList();
                                }


                                if (FilterSymbolType.Count > 0)
                                {
                                    foreach (var item in SimpleList)
                                    {
                                        if (FilterSymbolType.Contains(item.Text))
                                            item.IsSelected = true;
                                    }
                                }

                                var title = Application.Current.TryFindResource("PositionModule.SymbolType") as string;
                                FilterDialogConfirm.Raise(
                                new FilterDialogConfirmNotification
                                {
                                    Title = (title != null) ? title : string.Empty,
                                    AllItems = new ObservableCollection<SimpleListItem>(SimpleList)
                                },
                                returned =>
                                {
                                    if (returned.Confirmed)
                                    {
                                        HashSet<string> list = new HashSet<string>();
                                        foreach (string sl in returned.SelectedItems.Select(p => p.Text))
                                        {
                                            list.Add(sl);
                                        }

                                        FilterSymbolType = list;
                                    }

                                    tb.IsChecked = returned.SelectedItems.Count() > 0;

                                    foreach (var item in parent.PART_DefaultPositionViewDataGrid.Columns)
                                    {
                                        if (item.Header != null && item.Header.ToString() == I4Framework.Func.GetResource("PositionModule.SymbolType", "SymbolType").ToString())
                                        {
                                            if (returned.SelectedItems.Count() > 0)
                                            {
                                                item.HeaderStyle = parent.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
                                            }
                                            else
                                            {
                                                item.HeaderStyle = parent.FindResource("FilterColumnHeaderStyle") as Style;
                                            }
                                            break;
                                        }
                                    }
                                });
                            }
                            else if (columnName == "Exchange")
                            {
                                List<SimpleListItem> SimpleList = new List<SimpleListItem>();
                                if (DefaultPositionView.ItemsSource != null)
                                {
                                    // The Exchange column lists distinct Exchange values of
                                    // non-topmost rows.
                                    SimpleList = DefaultPositionView.ItemsSource.Where(p => p.IsTopMost == false).Select(p => p.Exchange).Distinct().Select(p => new SimpleListItem(p)).ToList();
                                }


                                if (FilterExchange.Count > 0)
                                {
                                    foreach (var item in SimpleList)
                                    {
                                        if (FilterExchange.Contains(item.Text))
                                            item.IsSelected = true;
                                    }
                                }

                                var title = Application.Current.TryFindResource("ReportModule.Exchange") as string;
                                FilterDialogConfirm.Raise(
                                new FilterDialogConfirmNotification
                                {
                                    Title = (title != null) ? title : string.Empty,
                                    AllItems = new ObservableCollection<SimpleListItem>(SimpleList)
                                },
                                returned =>
                                {
                                    if (returned.Confirmed)
                                    {
                                        HashSet<string> list = new HashSet<string>();
                                        foreach (string sl in returned.SelectedItems.Select(p => p.Text))
                                        {
                                            list.Add(sl);
                                        }

                                        FilterExchange = list;
                                    }

                                    tb.IsChecked = returned.SelectedItems.Count() > 0;

                                    foreach (var item in parent.PART_DefaultPositionViewDataGrid.Columns)
                                    {
                                        if (item.Header != null && item.Header.ToString() == I4Framework.Func.GetResource("ReportModule.Exchange", "Exchange").ToString())
                                        {
                                            if (returned.SelectedItems.Count() > 0)
                                            {
                                                item.HeaderStyle = parent.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
                                            }
                                            else
                                            {
                                                item.HeaderStyle = parent.FindResource("FilterColumnHeaderStyle") as Style;
                                            }
                                            break;
                                        }
                                    }
                                });
                            }
                        }
                    }
                }
            }catch(Exception err)
            {
                // Logged at error level through WriteLog.
                WriteLog($"{err}", 3);
            }
        }
        #endregion
    }
}
