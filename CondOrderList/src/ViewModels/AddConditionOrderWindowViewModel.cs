/*
 * Backs a window for building a conditional order: it holds the order settings as bindable
 * properties, runs a paged symbol search, filters the account list and works out which
 * time-in-force choices to show. Each edit of SearchSymbol queues a marker and restarts a 200 ms
 * one-shot timer. When the timer fires, the lookup runs on the view's dispatcher, fills
 * SymbolItemsSource, opens or closes the popup and rebuilds the page window. Picking a symbol
 * through SelectedSymbolInfo moves the quote subscription to it, refilters the accounts and
 * rebuilds the order-type matrix. SetService attaches the quote and account handlers and
 * UnSetService detaches them. While Guid is empty, the first quote for the chosen symbol fills in
 * the condition values once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;


using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;

using Prism.Mvvm;

using TCoreAPI;

namespace CondOrderList.ViewModels
{
    /// <summary>
    /// Every property setter goes through BindableBase.SetProperty, which stores the value and
    /// raises PropertyChanged only when the value differs.
    /// </summary>
    public class AddConditionOrderWindowViewModel : BindableBase
    {
        #region 字段
        
        /// <summary>
        /// All UI work here goes through this view's Dispatcher and its PART_SymbolListPopup, so it
        /// must be set before anything calls SetAccount or a lookup.
        /// </summary>
        public Views.AddConditionOrderWindow view = null;

        /// <summary>
        /// The three services are read from the module's static fields once, when the instance is
        /// built, so reassigning those fields later does not reach an existing instance.
        /// </summary>
        private readonly IOrderService OrderService = CondOrderListModule.OrderService;
        private readonly IQuoteService QuoteService = CondOrderListModule.QuoteService;
        private readonly ISymbolInfoService SymbolInfoService = CondOrderListModule.SymbolInfoService;

        /// <summary>
        /// Holds one page of lookup results at most; DoSymbolLookup clears it and refills it on
        /// every lookup.
        /// </summary>
        public ObservableCollection<SymbolInfoBase> SymbolItemsSource { get; } = new ObservableCollection<SymbolInfoBase>();
        /// <summary>
        /// Passed to EnableCollectionSynchronization so WPF takes this lock when TradingAccountList
        /// changes, which lets the bound view accept changes made off the UI thread.
        /// </summary>
        private readonly object uiThreadLockObject_Account = new object();
        
        /// <summary>
        /// The page numbers currently shown, never more than ShowPageCount; the pages hidden on
        /// either side sit in the two stacks below.
        /// </summary>
        public ObservableCollection<int> PageList { get; } = new ObservableCollection<int>();

        /// <summary>
        /// Pages hidden to the left of PageList; the top of the stack is the page just before
        /// PageList[0].
        /// </summary>
        private Stack<int> previousStack = new Stack<int>();
        /// <summary>
        /// Pages hidden to the right of PageList; the top of the stack is the page just after the
        /// last shown page.
        /// </summary>
        private Stack<int> nextStack = new Stack<int>();

        /// <summary>
        /// One-based page number; DoSymbolLookup passes it minus one to the lookup.
        /// </summary>
        private int currentPageIndex = 1;
        /// <summary>
        /// Each non-empty SearchSymbol edit enqueues a marker; DoSymbolSearch drains the queue and
        /// posts one lookup each time it finds the queue non-empty.
        /// </summary>
        private Queue<int> queue_symbolSearch = new Queue<int>();
        /// <summary>
        /// Backing text for SearchSymbol. SelectedSymbolInfo writes it directly, so picking a
        /// symbol neither starts a search nor raises a change.
        /// </summary>
        private string searchSymbol = string.Empty;


        /// <summary>
        /// Maps an order type name to the time-in-force names allowed for it, parsed by
        /// GetOrderTypeMatrix from the account service's string.
        /// </summary>
        public Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();

        /// <summary>
        /// Cleared together with dict_orderTypeMatrix at the start of every GetOrderTypeMatrix
        /// call.
        /// </summary>
        public Dictionary<string, List<string>> dict_orderTypeMatrix_synthetic = new Dictionary<string, List<string>>();
        #endregion

        #region 构造函数

        /// <summary>
        /// The order matters: view is assigned first because SetAccount posts to view.Dispatcher,
        /// and the account list is created and synchronized before SetAccount queues work that
        /// fills it. Service events are not attached here; SetService does that.
        /// </summary>
        public AddConditionOrderWindowViewModel(Views.AddConditionOrderWindow v)
        {
            view = v;
            this.TradingAccountList = new ObservableCollection<ComboBoxItem>();
            BindingOperations.EnableCollectionSynchronization(TradingAccountList, uiThreadLockObject_Account);

            // SetAccount only queues work at ContextIdle priority, so the account list is filled
            // after the constructor has returned.
            SetAccount();
            InitializeCommand();

        }


        #endregion
        
        /// <summary>
        /// Each call adds the handlers again, so each call should be paired with one UnSetService
        /// call; otherwise every event is handled more than once.
        /// </summary>
        public void SetService()
        {
            QuoteService.OnGreeksData += QuoteService_OnGreeksData;

            OrderService.OnAccountUpdate += OrderService_OnAccountUpdate;
        }

        public void UnSetService()
        {
            QuoteService.OnGreeksData -= QuoteService_OnGreeksData;

            OrderService.OnAccountUpdate -= OrderService_OnAccountUpdate;
        }


        /// <summary>
        /// True until a quote for the current symbol has seeded the condition values;
        /// SelectedSymbolInfo sets it back to true when it switches away from a previous symbol.
        /// </summary>
        private bool bNeedSetValue = true;

        /// <summary>
        /// Filters on greeks.Symbol rather than the symbol argument, so data for any other symbol
        /// is ignored. The four display strings are always refreshed, but the condition values are
        /// filled only by the first matching quote.
        /// </summary>
        private void QuoteService_OnGreeksData(string symbol, GreeksData greeks)
        {
            if (greeks.Symbol != this.Symbol)
            {
                return;
            }

            // These strings are assigned before the seeding step because SetPriceCondValue and
            // SetQtyCondValue read them back by parsing.
            BTV = greeks.BTVString;
            STV = greeks.STVString;
            BIV = greeks.BIVString;
            SIV = greeks.SIVString;

            // Seeding happens only while Guid is empty and only once per symbol; bNeedSetValue is
            // cleared before the two calls, so a later quote cannot overwrite values the user has
            // since edited.
            if ( ( string.IsNullOrEmpty(Guid) && bNeedSetValue ) )
            {
                bNeedSetValue = false;

                SetPriceCondValue();

                SetQtyCondValue();
            }

        }

        /// <summary>
        /// Rebuilds the account list; SetAccount reselects the previous account by its
        /// SelectedBrokerAccount key when that account is still listed.
        /// </summary>
        private void OrderService_OnAccountUpdate()
        {
            SetAccount();
        }


        #region 条件单属性


        #region Guid

        private string _Guid;

        /// <summary>
        /// While empty, the first quote for the symbol fills in the price and quantity condition
        /// values.
        /// </summary>
        public string Guid
        {
            get
            {
                return this._Guid;
            }
            set
            {
                this.SetProperty(ref this._Guid, value, "Guid");
            }
        }
        #endregion

        #region ID

        private int _ID;

        public int ID
        {
            get
            {
                return this._ID;
            }
            set
            {
                this.SetProperty(ref this._ID, value, "ID");
            }
        }
        #endregion


        #region 品种

        private SymbolInfoBase selectedSymbolInfo = null;

        /// <summary>
        /// Raises no change notification for itself. It writes _Symbol directly, so Symbol's setter
        /// does not run and no change is raised for Symbol, which is why SymbolName is set here.
        /// </summary>
        public SymbolInfoBase SelectedSymbolInfo
        {
            get
            {
                return selectedSymbolInfo;
            }
            set
            {
                // Picking the same symbol again is ignored, so the quote subscription is not
                // dropped and renewed. A null value is stored but nothing else changes, and the
                // old symbol stays subscribed.
                if (selectedSymbolInfo != null && value != null && selectedSymbolInfo.Symbol == value.Symbol)
                {
                    return;
                }
                selectedSymbolInfo = value;
                if (selectedSymbolInfo != null)
                {
                    // The field is written instead of the SearchSymbol property, so showing the
                    // chosen symbol in the search text does not queue a new search.
                    searchSymbol = selectedSymbolInfo.Symbol;

                    // Only when a symbol was already set: its quote subscription is dropped, its
                    // stale strings are cleared and seeding is armed again for the new symbol.
                    if (!string.IsNullOrEmpty(_Symbol))
                    {
                        QuoteService.UnSubGreeks(_Symbol, "");

                        BTV = "";
                        STV = "";
                        BIV = "";
                        SIV = "";

                        this.bNeedSetValue = true;
                    }
                    _Symbol = selectedSymbolInfo.Symbol;
                    this.SymbolName = TCoreAPI.Util.GetSymbolName(this._Symbol);

                    // Runs after _Symbol is updated because SetAccount filters accounts by
                    // this.Symbol's exchange and symbol type.
                    SetAccount();

                    // Returns early with empty dictionaries when no TradingAccount is set yet.
                    GetOrderTypeMatrix();

                    // Subscribes only after the old strings were cleared, so values shown next
                    // come from the new symbol.
                    if (!string.IsNullOrEmpty(_Symbol))
                    {
                        QuoteService.SubGreeks(_Symbol, "");
                    }
                }
            }
        }

        private string _Symbol;

        /// <summary>
        /// Setting Symbol directly only renames; it does not change SelectedSymbolInfo, the quote
        /// subscription or the account list.
        /// </summary>
        public string Symbol
        {
            get
            {
                return this._Symbol;
            }
            set
            {
                this.SetProperty(ref this._Symbol, value, "Symbol");

                this.SymbolName = TCoreAPI.Util.GetSymbolName(this._Symbol);
            }
        }


        private string _SymbolName;

        public string SymbolName
        {
            get
            {
                return this._SymbolName;
            }
            set
            {
                this.SetProperty(ref this._SymbolName, value, "SymbolName");
            }
        }

        #endregion

        #region 交易账号

        public ObservableCollection<ComboBoxItem> TradingAccountList
        {
            get
            {
                return this._TradingAccountList;
            }
            set
            {
                // Returns early when the same collection instance is assigned again.
                if (this._TradingAccountList == value)
                {
                    return;
                }
                this.SetProperty(ref this._TradingAccountList, value, "TradingAccountList");
            }
        }

        private ObservableCollection<ComboBoxItem> _TradingAccountList;

        /// <summary>
        /// Assigning a value, even the same one, recomputes SelectedBrokerAccount and rebuilds the
        /// order-type matrix and its visibilities.
        /// </summary>
        public TradingAccount TradingAccount
        {
            get
            {
                return this._TradingAccount;
            }
            set
            {
                this.SetProperty(ref this._TradingAccount, value, "TradingAccount");

                if (_TradingAccount == null)
                {
                    this.SelectedBrokerAccount = "";
                }
                else
                {
                    // The key is BrokerId and AccountId joined by a dash, so broker "B1" with
                    // account "123" gives "B1-123"; SetAccount compares against this same form
                    // when it reselects.
                    this.SelectedBrokerAccount = _TradingAccount.BrokerId + "-" + _TradingAccount.AccountId;
                }


                GetOrderTypeMatrix();
            }
        }

        /// <summary>
        /// -1 means nothing is selected. SetAccount sets it to -1 before clearing the list and then
        /// picks a matching or first entry.
        /// </summary>
        private int _TradingAccountIndex = -1;

        public int TradingAccountIndex
        {
            get
            {
                return this._TradingAccountIndex;
            }
            set
            {
                this.SetProperty(ref this._TradingAccountIndex, value, "TradingAccountIndex");

            }
        }



        private TradingAccount _TradingAccount;

        private string _SelectedBrokerAccount;

        public string SelectedBrokerAccount
        {
            get
            {
                return this._SelectedBrokerAccount;
            }
            set
            {
                this.SetProperty(ref this._SelectedBrokerAccount, value, "SelectedBrokerAccount");

            }
        }
        #endregion


        #region 时段条件

        private int _TimeCond;

        public int TimeCond
        {
            get
            {
                return this._TimeCond;
            }
            set
            {
                this.SetProperty(ref this._TimeCond, value, "TimeCond");
            }
        }

        /// <summary>
        /// Starts as the time at which this view model was constructed.
        /// </summary>
        private DateTime _AfterTime = DateTime.Now;

        public DateTime AfterTime
        {
            get
            {
                return this._AfterTime;
            }
            set
            {
                this.SetProperty(ref this._AfterTime, value, "AfterTime");
            }
        }

        #endregion


        #region 价格条件

        #region 条件类型
        /// <summary>
        /// Selects how SetPriceCondValue fills the condition: 0 uses STV or BTV times the symbol's
        /// point value; any other value uses SIV or BIV.
        /// </summary>
        private int _PriceCondPriceType = 1;

        public int PriceCondPriceType
        {
            get
            {
                return this._PriceCondPriceType;
            }
            set
            {
                this.SetProperty(ref this._PriceCondPriceType, value, "PriceCondPriceType");
            }
        }
        #endregion

        #region 大于小于
        /// <summary>
        /// Set by SetPriceCondValue when PriceCondPriceType is not 0: 2 when OrderSide is 0,
        /// otherwise 0.
        /// </summary>
        private int _PriceCondBiggerLess;

        public int PriceCondBiggerLess
        {
            get
            {
                return this._PriceCondBiggerLess;
            }
            set
            {
                this.SetProperty(ref this._PriceCondBiggerLess, value, "PriceCondBiggerLess");
            }
        }
        #endregion

        #region 价格条件栏位
        private decimal _PriceCondValue = 0M;

        public decimal PriceCondValue
        {
            get
            {
                return this._PriceCondValue;
            }
            set
            {
                this.SetProperty(ref this._PriceCondValue, value, "PriceCondValue");
            }
        }

        /// <summary>
        /// Step for the price condition value; SetPriceCondValue sets it to 5 for type 0 and to
        /// 0.01 otherwise.
        /// </summary>
        private decimal _PriceCondIncrement = 0.01M;

        public decimal PriceCondIncrement
        {
            get
            {
                return this._PriceCondIncrement;
            }
            set
            {
                this.SetProperty(ref this._PriceCondIncrement, value, "PriceCondIncrement");
            }
        }
        #endregion

        #region 启用
        private bool _EnablePriceCond;

        public bool EnablePriceCond
        {
            get
            {
                return this._EnablePriceCond;
            }
            set
            {
                this.SetProperty(ref this._EnablePriceCond, value, "EnablePriceCond");
            }
        }
        #endregion


        #endregion

        #region 数量条件
        private int _QtyCond;

        public int QtyCond
        {
            get
            {
                return this._QtyCond;
            }
            set
            {
                this.SetProperty(ref this._QtyCond, value, "QtyCond");
            }
        }

        #region 条件类型
        /// <summary>
        /// Picks the branch in SetQtyCondValue the same way PriceCondPriceType does for the price
        /// condition.
        /// </summary>
        private int _QtyCondPriceType = 1;

        public int QtyCondPriceType
        {
            get
            {
                return this._QtyCondPriceType;
            }
            set
            {
                this.SetProperty(ref this._QtyCondPriceType, value, "QtyCondPriceType");
            }
        }
        #endregion

        #region 大于小于
        private int _QtyCondBiggerLess = 0;

        public int QtyCondBiggerLess
        {
            get
            {
                return this._QtyCondBiggerLess;
            }
            set
            {
                this.SetProperty(ref this._QtyCondBiggerLess, value, "QtyCondBiggerLess");
            }
        }
        #endregion

        #region 数量条件栏位
        private decimal _QtyCondValue = 0M;

        public decimal QtyCondValue
        {
            get
            {
                return this._QtyCondValue;
            }
            set
            {
                this.SetProperty(ref this._QtyCondValue, value, "QtyCondValue");
            }
        }

        /// <summary>
        /// Step for the quantity condition value; SetQtyCondValue sets it to 5 for type 0 and to
        /// 0.01 otherwise.
        /// </summary>
        private decimal _QtyCondIncrement = 0.01M;

        public decimal QtyCondIncrement
        {
            get
            {
                return this._QtyCondIncrement;
            }
            set
            {
                this.SetProperty(ref this._QtyCondIncrement, value, "QtyCondIncrement");
            }
        }
        #endregion


        #endregion

        #region 下单设置

        #region 委托价格
        private int _OrderPriceType = 0;

        public int OrderPriceType
        {
            get
            {
                return this._OrderPriceType;
            }
            set
            {
                this.SetProperty(ref this._OrderPriceType, value, "OrderPriceType");
            }
        }
        #endregion

        #region 委托价格
        private int _OrderTick = 0;

        public int OrderTick
        {
            get
            {
                return this._OrderTick;
            }
            set
            {
                this.SetProperty(ref this._OrderTick, value, "OrderTick");
            }
        }
        #endregion

        #region 委托方向
        private int _OrderSide;

        /// <summary>
        /// 0 selects STV or SIV, and any other value BTV or BIV, when the condition values are
        /// filled in.
        /// </summary>
        public int OrderSide
        {
            get
            {
                return this._OrderSide;
            }
            set
            {
                this.SetProperty(ref this._OrderSide, value, "OrderSide");
            }
        }
        #endregion

        #region 开平仓标示
        private int _OrderOpenClose;

        public int OrderOpenClose
        {
            get
            {
                return this._OrderOpenClose;
            }
            set
            {
                this.SetProperty(ref this._OrderOpenClose, value, "OrderOpenClose");
            }
        }

        #endregion

        #region 委托数量
        private int _OrderQty = 50;

        public int OrderQty
        {
            get
            {
                return this._OrderQty;
            }
            set
            {
                this.SetProperty(ref this._OrderQty, value, "OrderQty");
            }
        }
        #endregion

        #region 委托条件类型

        /// <summary>
        /// -1 means no choice. GetOrderTypeMatrix sets it to 1, 2 or 3 for the first of ROD, IOC
        /// and FOK that the account's LIMIT entry allows.
        /// </summary>
        private int _TimeInForceIndex = -1;

        public int TimeInForceIndex
        {
            get
            {
                return this._TimeInForceIndex;
            }
            set
            {
                this.SetProperty(ref this._TimeInForceIndex, value, "TimeInForceIndex");
            }
        }

        /// <summary>
        /// These three are collapsed unless the matrix's LIMIT entry lists the matching name;
        /// GetOrderTypeMatrix resets them on each run that gets past its null checks.
        /// </summary>
        private System.Windows.Visibility _RODVisibility = System.Windows.Visibility.Collapsed;

        public System.Windows.Visibility RODVisibility
        {
            get
            {
                return this._RODVisibility;
            }
            set
            {
                this.SetProperty(ref this._RODVisibility, value, "RODVisibility");
            }
        }

        private System.Windows.Visibility _IOCVisibility = System.Windows.Visibility.Collapsed;

        public System.Windows.Visibility IOCVisibility
        {
            get
            {
                return this._IOCVisibility;
            }
            set
            {
                this.SetProperty(ref this._IOCVisibility, value, "IOCVisibility");
            }
        }

        private System.Windows.Visibility _FOKVisibility = System.Windows.Visibility.Collapsed;

        public System.Windows.Visibility FOKVisibility
        {
            get
            {
                return this._FOKVisibility;
            }
            set
            {
                this.SetProperty(ref this._FOKVisibility, value, "FOKVisibility");
            }
        }

        #endregion
        #endregion

        #region 追价
        private bool _AutoChase = true;

        public bool AutoChase
        {
            get
            {
                return this._AutoChase;
            }
            set
            {
                this.SetProperty(ref this._AutoChase, value, "AutoChase");
            }
        }

        private int _ChaseSecond = 10;

        public int ChaseSecond
        {
            get
            {
                return this._ChaseSecond;
            }
            set
            {
                this.SetProperty(ref this._ChaseSecond, value, "ChaseSecond");
            }
        }

        private int _ChasePriceType = 0;

        public int ChasePriceType
        {
            get
            {
                return this._ChasePriceType;
            }
            // Only the value 1 shows the TolerateTick controls; any other value collapses them.
            set
            {
                this.SetProperty(ref this._ChasePriceType, value, "ChasePriceType");

                if (_ChasePriceType == 1)
                {
                    this.TolerateTickVisibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.TolerateTickVisibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        private int _ChaseTick;

        public int ChaseTick
        {
            get
            {
                return this._ChaseTick;
            }
            set
            {
                this.SetProperty(ref this._ChaseTick, value, "ChaseTick");
            }
        }


        private int _ChaseTimes = 5;

        public int ChaseTimes
        {
            get
            {
                return this._ChaseTimes;
            }
            set
            {
                this.SetProperty(ref this._ChaseTimes, value, "ChaseTimes");
            }
        }

        private int _TolerateTick = 10;

        public int TolerateTick
        {
            get
            {
                return this._TolerateTick;
            }
            set
            {
                this.SetProperty(ref this._TolerateTick, value, "TolerateTick");
            }
        }

        private bool _EnableTolerateTick;

        public bool EnableTolerateTick
        {
            get
            {
                return this._EnableTolerateTick;
            }
            set
            {
                this.SetProperty(ref this._EnableTolerateTick, value, "EnableTolerateTick");
            }
        }

        private System.Windows.Visibility _TolerateTickVisibility = System.Windows.Visibility.Collapsed;

        public System.Windows.Visibility TolerateTickVisibility
        {
            get
            {
                return this._TolerateTickVisibility;
            }
            set
            {
                this.SetProperty(ref this._TolerateTickVisibility, value, "TolerateTickVisibility");
            }
        }
        #endregion

        #region 自动分拆

        private bool _AutoSliced = true;

        public bool AutoSliced
        {
            get
            {
                return this._AutoSliced;
            }
            set
            {
                this.SetProperty(ref this._AutoSliced, value, "AutoSliced");
            }
        }

        private int _SlicedOverQty = 10;

        public int SlicedOverQty
        {
            get
            {
                return this._SlicedOverQty;
            }
            set
            {
                this.SetProperty(ref this._SlicedOverQty, value, "SlicedOverQty");
            }
        }

        private int _SlicedUpLimitQty = 10;

        public int SlicedUpLimitQty
        {
            get
            {
                return this._SlicedUpLimitQty;
            }
            set
            {
                this.SetProperty(ref this._SlicedUpLimitQty, value, "SlicedUpLimitQty");
            }
        }

        private int _SlicedDownLimitQty = 10;

        public int SlicedDownLimitQty
        {
            get
            {
                return this._SlicedDownLimitQty;
            }
            set
            {
                this.SetProperty(ref this._SlicedDownLimitQty, value, "SlicedDownLimitQty");
            }
        }

        private int _SlicedOrderQty = 5;

        public int SlicedOrderQty
        {
            get
            {
                return this._SlicedOrderQty;
            }
            set
            {
                this.SetProperty(ref this._SlicedOrderQty, value, "SlicedOrderQty");
            }
        }

        private int _SlicedWaitTime = 1;

        public int SlicedWaitTime
        {
            get
            {
                return this._SlicedWaitTime;
            }
            set
            {
                this.SetProperty(ref this._SlicedWaitTime, value, "SlicedWaitTime");
            }
        }


        #endregion

        /// <summary>
        /// Result of the last lookup. CheckPageNum reads its TotalCount to work out the page count,
        /// so a lookup must run before CheckPageNum.
        /// </summary>
        public SymbolLookupStruct symbolLookupStruct = new SymbolLookupStruct();
        #endregion

        #region 询价通知

        private string _BTV = "";

        public string BTV
        {
            get
            {
                return this._BTV;
            }
            set
            {
                this.SetProperty(ref this._BTV, value, "BTV");
            }
        }

        private string _STV = "";

        public string STV
        {
            get
            {
                return this._STV;
            }
            set
            {
                this.SetProperty(ref this._STV, value, "STV");
            }
        }

        private string _BIV = "";

        public string BIV
        {
            get
            {
                return this._BIV;
            }
            set
            {
                this.SetProperty(ref this._BIV, value, "BIV");
            }
        }

        private string _SIV = "";

        public string SIV
        {
            get
            {
                return this._SIV;
            }
            set
            {
                this.SetProperty(ref this._SIV, value, "SIV");
            }
        }

        #endregion

        #region 合约查询

        private int currentSymbolListIndex;

        /// <summary>
        /// Wraps around: with 20 results, setting 20 gives 0 and setting -1 gives 19. With an empty
        /// list, incrementing gives 0 and decrementing gives -1.
        /// </summary>
        public int CurrentSymbolListIndex
        {
            get { return currentSymbolListIndex; }
            set
            {
                if (currentSymbolListIndex != value)
                {
                    if (value >= this.SymbolItemsSource.Count)
                    {
                        value = 0;
                    }
                    if (value < 0)
                    {
                        value = this.SymbolItemsSource.Count - 1;
                    }

                    currentSymbolListIndex = value;
                    RaisePropertyChanged("CurrentSymbolListIndex");
                }
            }
        }

        /// <summary>
        /// Largest number of page buttons shown at once in PageList.
        /// </summary>
        private const int ShowPageCount = 7;

        private int totalPageCount;

        /// <summary>
        /// Results requested per lookup, and the divisor used to count pages.
        /// </summary>
        const int OnePageSymboCount = 20;

        /// <summary>
        /// Wraps at the ends. With 5 pages, going next from 5 gives 6, which becomes 1. That counts
        /// as a backward move of 4, so PreviousPage(4) runs and stops early if the left stack runs
        /// out. The lookup runs synchronously on the calling thread after the page window has
        /// moved.
        /// </summary>
        public int CurrentPageIndex
        {
            get { return currentPageIndex; }
            set
            {
                if (currentPageIndex != value)
                {
                    if (value > totalPageCount)
                    {
                        value = 1;
                    }
                    if (value < 1)
                    {
                        value = totalPageCount;
                    }
                    bool bPrev = currentPageIndex > value;
                    int pageChangeCount = Math.Abs(currentPageIndex - value);
                    currentPageIndex = value;
                    if (bPrev)
                    {
                        PreviousPage(pageChangeCount);
                    }
                    else
                    {
                        NextPage(pageChangeCount);
                    }
                    RaisePropertyChanged("CurrentPageIndex");

                    DoSymbolLookup();
                }
            }
        }

        public RelayCommand PreviousPageCommand { get; private set; }

        public RelayCommand NextPageCommand { get; private set; }

        public RelayCommand PreviousSymbolCommand { get; private set; }

        public RelayCommand NextSymbolCommand { get; private set; }
        /// <summary>
        /// The page commands get CanExecute checks; the symbol commands are always enabled. Change
        /// notifications are raised because the commands are assigned after the properties could
        /// already be bound.
        /// </summary>
        private void InitializeCommand()
        {
            PreviousPageCommand = new RelayCommand(o => PreviousPageCommandExecute(), o => PreviousPageCommandCanExecute());
            NextPageCommand = new RelayCommand(o => NextPageCommandExecute(), o => NextPageCommandCanExecute());
            RaisePropertyChanged("PreviousPageCommand");
            RaisePropertyChanged("NextPageCommand");

            PreviousSymbolCommand = new RelayCommand(PreviousSymbolCommandExecute);
            NextSymbolCommand = new RelayCommand(NextSymbolCommandExecute);
            RaisePropertyChanged("PreviousSymbolCommand");
            RaisePropertyChanged("NextSymbolCommand");
        }

        private void PreviousPageCommandExecute()
        {
            CurrentPageIndex--;
        }

        /// <summary>
        /// With no pages counted, both page commands stay disabled.
        /// </summary>
        private bool PreviousPageCommandCanExecute()
        {
            if (totalPageCount == 0)
            {
                return false;
            }
            return currentPageIndex > 1;
        }

        private void NextPageCommandExecute()
        {
            CurrentPageIndex++;
        }

        private bool NextPageCommandCanExecute()
        {
            if (totalPageCount == 0)
            {
                return false;
            }
            return currentPageIndex < totalPageCount;
        }

        private void PreviousSymbolCommandExecute()
        {
            CurrentSymbolListIndex--;
        }

        private void NextSymbolCommandExecute()
        {
            CurrentSymbolListIndex++;
        }

        /// <summary>
        /// Setting the same text does nothing. Otherwise the page is reset to 1 through the field,
        /// so no lookup runs from CurrentPageIndex's setter.
        /// </summary>
        public string SearchSymbol
        {
            get
            {
                return searchSymbol;
            }
            set
            {
                if (searchSymbol != value)
                {
                    searchSymbol = value;
                    currentPageIndex = 1;
                    // Empty text closes the popup and clears the results at once, with no lookup
                    // and no timer.
                    if (string.IsNullOrEmpty(searchSymbol))
                    {
                        view.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                           new ThreadStart(() =>
                           {
                               view.PART_SymbolListPopup.IsOpen = false;
                           }));
                        this.SymbolItemsSource.Clear();
                        RaisePropertyChanged("SearchSymbol");
                        RaisePropertyChanged("CurrentPageIndex");
                    }
                    else
                    {
                        RaisePropertyChanged("SearchSymbol");
                        // Debounce: each edit restarts the 200 ms one-shot timer, so rapid typing
                        // keeps pushing the search back and only the text present when it fires is
                        // looked up.
                        queue_symbolSearch.Enqueue(1);

                        if (symbolSearchTimer == null)
                        {
                            symbolSearchTimer = new Timer(DoSymbolSearch, null, 200, 0);
                        }
                        else
                        {
                            symbolSearchTimer.Change(200, 0);
                        }
                    }

                    // Runs on every edit, empty or not, and refilters accounts by the current
                    // Symbol.
                    SetAccount();

                    GetOrderTypeMatrix();
                }
            }
        }

        private Timer symbolSearchTimer = null;
        /// <summary>
        /// Runs on a timer thread. The timer is disposed and cleared first, so the next edit
        /// creates a fresh one. Every exception here and in the posted work is swallowed, so a
        /// failed lookup leaves the previous results in place.
        /// </summary>
        private void DoSymbolSearch(object obj)
        {
            try
            {
                if (symbolSearchTimer != null)
                {
                    symbolSearchTimer.Dispose();
                    symbolSearchTimer = null;
                }
                // The queue is cleared before posting, so one lookup is posted per pass; the loop
                // posts again only if another edit enqueued a marker during the pass.
                while (queue_symbolSearch.Count > 0)
                {
                    queue_symbolSearch.Clear();
                    view.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                   new ThreadStart(() =>
                                   {
                                       try
                                       {
                                           // The lookup must come first because CheckPageNum
                                           // counts pages from the symbolLookupStruct that the
                                           // lookup stores.
                                           DoSymbolLookup();

                                           CheckPageNum();
                                           RaisePropertyChanged("CurrentPageIndex");
                                       }
                                       catch (Exception)
                                       {
                                       }
                                   }));
                }
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Fetches the page for the current one-based page index and search text; page 3 asks for
        /// index 2 with 20 results per page. The results are replaced in place, and the popup is
        /// opened when there are results and closed when there are none.
        /// </summary>
        public void DoSymbolLookup()
        {

            symbolLookupStruct = CondOrderListModule.SymbolInfoService.SymbolLookup(currentPageIndex - 1, OnePageSymboCount, SearchSymbol);

            SymbolItemsSource.Clear();

            if (symbolLookupStruct.SymbolList.Count > 0)
            {
                this.SymbolItemsSource.AddRange(symbolLookupStruct.SymbolList);

                view.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                              new ThreadStart(() =>
                                              {
                                                  view.PART_SymbolListPopup.IsOpen = true;
                                              }));
            }
            else
            {
                view.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                   new ThreadStart(() =>
                                   {
                                       view.PART_SymbolListPopup.IsOpen = false;
                                   }));
            }
        }

        /// <summary>
        /// Shifts the page window left by up to count steps. Each step moves the top of
        /// previousStack to the front of PageList, and when more than 7 pages are shown, pushes the
        /// last one onto nextStack. With pages 3 to 9 shown and 2 on top of previousStack, one step
        /// shows 2 to 8 and pushes 9. The loop stops early once previousStack is empty.
        /// </summary>
        private void PreviousPage(int count)
        {
            for (var i = 0; i < count; i++)
            {
                if (previousStack.Count == 0)
                {
                    break;
                }
                PageList.Insert(0, previousStack.Pop());
                if (PageList.Count > ShowPageCount)
                {
                    nextStack.Push(PageList[PageList.Count - 1]);
                    PageList.RemoveAt(PageList.Count - 1);
                }
            }
            RefreshCommandState();
        }


        /// <summary>
        /// Mirror of PreviousPage: each step appends the top of nextStack and, beyond 7 shown
        /// pages, pushes the first shown page onto previousStack.
        /// </summary>
        private void NextPage(int count)
        {
            for (var i = 0; i < count; i++)
            {
                if (nextStack.Count == 0)
                {
                    break;
                }
                PageList.Add(nextStack.Pop());
                if (PageList.Count > ShowPageCount)
                {
                    previousStack.Push(PageList[0]);
                    PageList.RemoveAt(0);
                }
            }
            RefreshCommandState();
        }

        /// <summary>
        /// Needed after every window change so the buttons re-query CanExecute with the new page
        /// count and position.
        /// </summary>
        private void RefreshCommandState()
        {
            PreviousPageCommand.RaiseCanExecuteChanged();
            NextPageCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Restarts the page window at page 1 from the last lookup's TotalCount. Both stacks are
        /// cleared first, so pages hidden before do not leak into the new result.
        /// </summary>
        public void CheckPageNum()
        {
            this.PageList.Clear();
            this.previousStack.Clear();
            this.nextStack.Clear();
            // Rounds up: a TotalCount of 45 gives 45 / 20 = 2 with remainder 5, so 3 pages. A
            // count of 0 gives 0 pages, which disables both page commands.
            totalPageCount = symbolLookupStruct.TotalCount / OnePageSymboCount;
            if (symbolLookupStruct.TotalCount % OnePageSymboCount != 0)
            {
                totalPageCount++;
            }

            // Enumerating a Stack yields its top first, so the pages are reversed twice. For 10
            // pages, normalStack holds 8, 9, 10 with 10 on top; the foreach pushes 10, 9, 8, which
            // leaves 8 on top of nextStack as the next page to show.
            Stack<int> normalStack = new Stack<int>();
            for (int i = 1; i <= totalPageCount; i++)
            {
                if (i <= ShowPageCount)
                {
                    PageList.Add(i);
                }
                else
                {
                    normalStack.Push(i);
                }
            }
            if (normalStack.Count != 0)
            {
                foreach (var item in normalStack)
                {
                    nextStack.Push(item);
                }
            }
            RefreshCommandState();
        }



        #endregion

        /// <summary>
        /// All the work is posted at ContextIdle priority and runs later on the UI thread. The list
        /// is rebuilt from scratch on every call, so the previous selection survives only through
        /// the SelectedBrokerAccount key.
        /// </summary>
        public void SetAccount()
        {

            view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                  new ThreadStart(() =>
                  {
                      this.TradingAccountIndex = -1;

                      this.TradingAccountList.Clear();

                      List<TradingAccount> list = OrderService.GetTradingAccount();

                      // CUSTOM_GROUP accounts are left out in every branch. Without a symbol, or
                      // when no info is found for it, every other account is listed.
                      if (string.IsNullOrEmpty(this.Symbol))
                      {
                          foreach (var item in list)
                          {

                              if (item.AccountGroupType != AccountGroupType.CUSTOM_GROUP)
                              {
                                  ComboBoxItem accoutItem = new ComboBoxItem();
                                  accoutItem.Tag = item;
                                  accoutItem.Content = item.DisplayName;
                                  this.TradingAccountList.Add(accoutItem);
                              }
                          }
                      }
                      else
                      {
                          SymbolInfoBase curSymbolInfo = SymbolInfoService.GetSymbolInfo(this.Symbol);

                          if (curSymbolInfo != null)
                          {
                              foreach (var item in list)
                              {

                                  if (item.AccountGroupType != AccountGroupType.CUSTOM_GROUP)
                                  {
                                      // The exchange matches when it equals the account's
                                      // OrderExchange or is one of its colon-separated codes; an
                                      // account with "A:B" matches a symbol on exchange "B". The
                                      // symbol's type must also be in the account's set.
                                      if (item.OrderExchange == curSymbolInfo.ExchangeInfo.Code || item.OrderExchange.Split(':').Contains(curSymbolInfo.ExchangeInfo.Code))
                                      {
                                          if (item.SymbolTypeHashSet.Contains(curSymbolInfo.SymbolType))
                                          {
                                              ComboBoxItem accoutItem = new ComboBoxItem();
                                              accoutItem.Tag = item;
                                              accoutItem.Content = item.DisplayName;
                                              this.TradingAccountList.Add(accoutItem);
                                          }

                                      }
                                  }
                              }
                          }
                          else
                          {
                              foreach (var item in list)
                              {
                                  if (item.AccountGroupType != AccountGroupType.CUSTOM_GROUP)
                                  {
                                      ComboBoxItem accoutItem = new ComboBoxItem();
                                      accoutItem.Tag = item;
                                      accoutItem.Content = item.DisplayName;
                                      this.TradingAccountList.Add(accoutItem);
                                  }
                              }
                          }
                      }

                      // Reselects the account whose "BrokerId-AccountId" key matches, so
                      // refiltering keeps the user's choice when that account is still allowed.
                      if (!string.IsNullOrEmpty(this.SelectedBrokerAccount))
                      {
                          foreach (var item in this.TradingAccountList)
                          {
                              TradingAccount account = item.Tag as TradingAccount;
                              if (account != null && account.BrokerId + "-" + account.AccountId == this.SelectedBrokerAccount)
                              {
                                  this.TradingAccountIndex = this.TradingAccountList.IndexOf(item);

                                  break;
                              }
                          }
                      }

                      // Falls back to the first listed account; with an empty list the index stays
                      // -1.
                      if (this.TradingAccountIndex < 0 && this.TradingAccountList.Count > 0)
                      {
                          this.TradingAccountIndex = 0;
                      }
                  }
                  ));
        }

        /// <summary>
        /// Both dictionaries are cleared first, so the early returns leave them empty; the
        /// visibilities and TimeInForceIndex are then left as they were. The flag only suppresses
        /// the debug log.
        /// </summary>
        public void GetOrderTypeMatrix(bool bFromSetTimeInForceAndChase = false)
        {
            dict_orderTypeMatrix.Clear();
            dict_orderTypeMatrix_synthetic.Clear();

            if (TradingAccount == null)
            {
                return;
            }

            if (SelectedSymbolInfo == null)
            {
                return;
            }

            string orderMatrix = CondOrderListModule.AccountService.GetTimeInForce(TradingAccount.BrokerId, TradingAccount.AccountId, this.SelectedSymbolInfo.Symbol, 0);
            if (!bFromSetTimeInForceAndChase)
            {
                CondOrderListModule.CommonLogs.Debug(this, "[GetOrderTypeMatrix] GetOrderTypeMatrix brokerid=" + TradingAccount.BrokerId + " account=" + TradingAccount.AccountId + " symbol=" + this.SelectedSymbolInfo.Symbol + " result=" + orderMatrix);
            }

            // The string holds sections separated by ';', each an order type, a colon and
            // comma-separated time-in-force names. "LIMIT:ROD,IOC;MARKET:IOC" gives LIMIT → [ROD,
            // IOC] and MARKET → [IOC]. Empty sections, such as one after a trailing ';', are
            // skipped, and a repeated type keeps its last list.
            foreach (var section in orderMatrix.Split(';'))
            {
                if (section != string.Empty)
                {
                    string[] typeList = section.Split(':');
                    List<string> tifList = typeList[1].Split(',').ToList();
                    dict_orderTypeMatrix[typeList[0]] = tifList;
                }
            }

            // Only the LIMIT entry decides which time-in-force choices are shown; any other order
            // type in the matrix does not affect them.
            RODVisibility = System.Windows.Visibility.Collapsed;
            IOCVisibility = System.Windows.Visibility.Collapsed;
            FOKVisibility = System.Windows.Visibility.Collapsed;

            TimeInForceIndex = -1;

            if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
            {
                if (dict_orderTypeMatrix["LIMIT"].Contains("ROD"))
                {
                    RODVisibility = System.Windows.Visibility.Visible;


                }
                if (dict_orderTypeMatrix["LIMIT"].Contains("IOC"))
                {
                    IOCVisibility = System.Windows.Visibility.Visible;


                }
                if (dict_orderTypeMatrix["LIMIT"].Contains("FOK"))
                {
                    FOKVisibility = System.Windows.Visibility.Visible;
                }
            }

            // The index was reset to -1 above, so this picks the first shown choice in the order
            // ROD, IOC, FOK, giving 1, 2 or 3. When none is shown it stays -1.
            if (TimeInForceIndex < 1)
            {
                if (RODVisibility == System.Windows.Visibility.Visible)
                {
                    TimeInForceIndex = 1;
                }
                else if (IOCVisibility == System.Windows.Visibility.Visible)
                {
                    TimeInForceIndex = 2;
                }
                else if (FOKVisibility == System.Windows.Visibility.Visible)
                {
                    TimeInForceIndex = 3;
                }
            }
        }

        /// <summary>
        /// Fills the price condition from the latest quote strings. Type 0 takes STV when OrderSide
        /// is 0, otherwise BTV, times the symbol's point value, rounded to 2 places: STV "1.5" with
        /// point value 50 gives 75.00, with step 5. Other types take SIV + 0.2 with comparison 2,
        /// or BIV - 0.2 with comparison 0, with step 0.01. Text that fails to parse leaves the
        /// value as it was.
        /// </summary>
        public void SetPriceCondValue()
        {
            if (this.PriceCondPriceType == 0)
            {
                if (OrderSide == 0)
                {
                    decimal stv = 0;
                    if (decimal.TryParse(this.STV, out stv))
                    {
                        this.PriceCondValue = Math.Round((stv * Common.GetPointValue(this.Symbol)), 2);
                    }
                }
                else
                {
                    decimal btv = 0;
                    if (decimal.TryParse(this.BTV, out btv))
                    {
                        this.PriceCondValue = Math.Round((btv * Common.GetPointValue(this.Symbol)), 2);
                    }
                }

                this.PriceCondIncrement = 5;

            }
            else
            {
                if (OrderSide == 0)
                {
                    this.PriceCondBiggerLess = 2;

                    decimal siv = 0;
                    if (decimal.TryParse(this.SIV, out siv))
                    {
                        // Math.Round here rounds halves to even before the offset is added: SIV
                        // "23.456" gives 23.46 + 0.2 = 23.66, and "2.345" gives 2.34 + 0.2 = 2.54.
                        this.PriceCondValue = Math.Round(siv, 2) + 0.2M;
                    }
                }
                else
                {
                    this.PriceCondBiggerLess = 0;

                    decimal biv = 0;
                    if (decimal.TryParse(this.BIV, out biv))
                    {
                        this.PriceCondValue = Math.Round(biv, 2) - 0.2M;
                    }
                }

                this.PriceCondIncrement = 0.01M;
            }
        }

        /// <summary>
        /// Same source values as SetPriceCondValue, but for the quantity condition. In the non-zero
        /// type, the rounded SIV or BIV is used with no ±0.2 offset, and the comparison setting is
        /// left unchanged. Text that fails to parse leaves QtyCondValue as it was.
        /// </summary>
        public void SetQtyCondValue()
        {
            if (this.QtyCondPriceType == 0)
            {
                if (OrderSide == 0)
                {
                    decimal stv = 0;
                    if (decimal.TryParse(this.STV, out stv))
                    {
                        this.QtyCondValue = Math.Round((stv * Common.GetPointValue(this.Symbol)), 2);
                    }
                }
                else
                {
                    decimal btv = 0;
                    if (decimal.TryParse(this.BTV, out btv))
                    {
                        this.QtyCondValue = Math.Round((btv * Common.GetPointValue(this.Symbol)), 2);
                    }
                }
                this.QtyCondIncrement = 5;
            }
            else
            {
                if (OrderSide == 0)
                {

                    decimal siv = 0;
                    if (decimal.TryParse(this.SIV, out siv))
                    {
                        this.QtyCondValue = Math.Round(siv, 2);
                    }
                }
                else
                {

                    decimal biv = 0;
                    if (decimal.TryParse(this.BIV, out biv))
                    {
                        this.QtyCondValue = Math.Round(biv, 2);
                    }
                }

                this.QtyCondIncrement = 0.01M;
            }
        }


    }
}
