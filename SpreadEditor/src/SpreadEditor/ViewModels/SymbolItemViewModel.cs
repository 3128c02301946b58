/*
 * View model for one symbol row of a spread editor. It lets the user pick a contract either by
 * typing a search string, which runs a paged lookup shown in a popup, or through cascading class,
 * month, strike and call/put combo boxes. It keeps the trading account list and the time-in-force
 * choices in step with the chosen symbol. Setting SelectedSymbolInfo is the hub: the combo cascade
 * writes into it, and it writes back into the combo indexes, so the DisableSymbolSearch and
 * DisableSymbolSelector flags stop each direction from undoing the other. Background threads and a
 * one-shot timer hand UI work to the view's Dispatcher or sync context, and the bound collections
 * are registered for cross-thread synchronization.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SpreadSetting;
using SpreadEditor.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using TCoreAPI;

namespace SpreadEditor.ViewModels
{
    /// <summary>
    /// Holds the state of a single row. It reaches its editor through view.parent and reaches
    /// controls directly through view, so both must be set before any setter that calls into them
    /// runs.
    /// </summary>
    public class SymbolItemViewModel : BindableBase
    {
        /// <summary>
        /// Assigned once in the constructor. Almost every refresh path dereferences view or
        /// view.parent, so a row built without a view fails at the first symbol or account change.
        /// </summary>
        public SymbolItemView view = null;

        /// <summary>
        /// Both services are read from static module properties when the instance is created, so
        /// the module must be set up before the first row is constructed.
        /// </summary>
        private readonly IOrderService OrderService = SpreadEditorModule.OrderService;
        private readonly ISymbolInfoService SymbolInfoService = SpreadEditorModule.SymbolInfoService;

        ///DK////////////////////// /前台以下變數會綁定datatable中，若更新將會因不同threading而發生cross thread exception

        private readonly object uiThreadLockObject_Account = new object();
        /// <summary>
        /// Each bound collection has its own lock, handed to EnableCollectionSynchronization in the
        /// constructor. WPF takes that lock while reading the collection, so changes made off the
        /// UI thread do not break the binding.
        /// </summary>
        private readonly object uiThreadLockObject_ClassType = new object();
        private readonly object uiThreadLockObject_Month = new object();
        private readonly object uiThreadLockObject_Strike = new object();

        private string _ID;

        private SymbolInfoBase _SelectedSymbolInfo = null;

        private string _Symbol;

        private string _SymbolName = null;

        private ObservableCollection<ComboBoxItem> _TradingAccountList = null;

        private TradingAccount _TradingAccount;

        /// <summary>
        /// The value -1 means that no time-in-force is selected. GetOrderTypeMatrix writes 1, 2 or
        /// 3 for ROD, IOC or FOK when it picks a default.
        /// </summary>
        private int _TimeInForceIndex = -1;

        private int _Side = 1;

        private int _OpenCloseIndex;

        private Visibility _AddButtonVisibility = Visibility.Collapsed;

        private Visibility _DeleteButtonVisibility;

        private Visibility _OnlyCalcCheckBoxVisibility;

        private int _TradingAccountIndex = -1;

        private bool _OpenCloseEnabled;

        private string _SelectedBrokerAccount;

        private int _Qty = 1;

        private bool _OnlyCalc;

        private bool _Chase;

        private bool _EnableTimeInForce = true;

        private Visibility _RODVisibility = Visibility.Collapsed;
        private Visibility _IOCVisibility = Visibility.Collapsed;
        private Visibility _FOKVisibility = Visibility.Collapsed;

        /// <summary>
        /// Maps a price type to its allowed time-in-force codes. It is rebuilt from the account
        /// service string on every GetOrderTypeMatrix call, and only the LIMIT entry drives the
        /// ROD/IOC/FOK visibilities.
        /// </summary>
        public Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();
        /// <summary>
        /// Cleared together with dict_orderTypeMatrix at the start of GetOrderTypeMatrix.
        /// </summary>
        public Dictionary<string, List<string>> dict_orderTypeMatrix_synthetic = new Dictionary<string, List<string>>();

        #region T Option Simple Order panel variable

        /// <summary>
        /// Holds only the current page of lookup results, at most OnePageSymboCount items.
        /// DoSymbolLookup replaces it on every page change or search.
        /// </summary>
        public ObservableCollection<SymbolInfoBase> SymbolItemsSource { get; } = new ObservableCollection<SymbolInfoBase>();

        /// <summary>
        /// PageList is a sliding window of at most ShowPageCount page numbers. previousStack holds
        /// the pages scrolled off the left and nextStack holds those scrolled off the right, with
        /// the nearest page on top of each stack.
        /// </summary>
        private Stack<int> previousStack = new Stack<int>();
        public ObservableCollection<int> PageList { get; } = new ObservableCollection<int>();

        private Stack<int> nextStack = new Stack<int>();

        /// <summary>
        /// Counts pages from 1. DoSymbolLookup converts it to a zero-based page for the service.
        /// </summary>
        private int currentPageIndex = 1;

        /// <summary>
        /// The queued values are never read; a non-empty queue just means that a search is pending.
        /// DoSymbolSearch drains the queue before it posts a lookup.
        /// </summary>
        private Queue<int> queue_symbolSearch = new Queue<int>();

        private string searchSymbol = string.Empty;

        /// <summary>
        /// Result of the last lookup. CheckPageNum derives the page count from its TotalCount.
        /// </summary>
        public SymbolLookupStruct symbolLookupStruct;

        /// <summary>
        /// Number of page buttons that are visible at once.
        /// </summary>
        private const int ShowPageCount = 7;
        private int totalPageCount = 0;
        /// <summary>
        /// Page size for lookups. For example, a TotalCount of 45 gives 3 pages.
        /// </summary>
        private const int OnePageSymboCount = 20;

        private int currentSymbolListIndex = 0;

        /// <summary>
        /// One-shot debounce timer with a 200 ms delay. DoSymbolSearch disposes it and sets it to
        /// null, so the next keystroke creates a new one.
        /// </summary>
        private Timer symbolSearchTimer = null;
        #endregion

        /// <summary>
        /// These three lists are positional mirrors of list_classType, list_month and list_strike.
        /// Item i in a combo corresponds to entry i in the plain list that the index properties
        /// read.
        /// </summary>
        private ObservableCollection<ComboBoxItem> _ListClassType = new ObservableCollection<ComboBoxItem>();
        private ObservableCollection<ComboBoxItem> _ListMonth = new ObservableCollection<ComboBoxItem>();
        private ObservableCollection<ComboBoxItem> _ListStrike = new ObservableCollection<ComboBoxItem>();

        /// <summary>
        /// The value -1 means nothing is selected. EnableSelect, EnableSelectStrike and
        /// ClassWaterMarkVisibility are derived from ClassTypeIndex.
        /// </summary>
        private int _ClassTypeIndex = -1;
        private int _MonthIndex = -1;
        private int _StrikeIndex = -1;

        /// <summary>
        /// 0 selects the call dictionary and 1 selects the put dictionary in
        /// SetSymbolToSymbolSearch.
        /// </summary>
        private int _CallPutIndex = 0;

        /// <summary>
        /// The list must exist before it is registered for synchronization. SetAccount only queues
        /// its work on the dispatcher, so the account list is filled later rather than during
        /// construction.
        /// </summary>
        public SymbolItemViewModel(SymbolItemView v)
        {
            view = v;

            TradingAccountList = new ObservableCollection<ComboBoxItem>();
            BindingOperations.EnableCollectionSynchronization(TradingAccountList, uiThreadLockObject_Account);
            BindingOperations.EnableCollectionSynchronization(ListClassType, uiThreadLockObject_ClassType);
            BindingOperations.EnableCollectionSynchronization(ListMonth, uiThreadLockObject_Month);
            BindingOperations.EnableCollectionSynchronization(ListStrike, uiThreadLockObject_Strike);
            SetAccount();
            InitializeCommand();
        }

        /// <summary>
        /// Public wrapper so the view or the parent editor can raise change notification for
        /// computed properties such as ClassWaterMarkVisibility.
        /// </summary>
        public void Notify(string PropertyName)
        {
            RaisePropertyChanged(PropertyName);
        }

        #region DK Variable

        /// <summary>
        /// Only row "A" shows the add button. Rows "A" and "B" hide the delete button and use
        /// Hidden for the only-calc checkbox, which keeps its layout space, while other rows show
        /// both controls.
        /// </summary>
        public string ID
        {
            get => _ID;
            set
            {
                SetProperty(ref _ID, value);
                if (_ID == "A")
                {
                    AddButtonVisibility = Visibility.Visible;
                }
                else
                {
                    AddButtonVisibility = Visibility.Collapsed;
                }

                if (_ID == "A" || _ID == "B")
                {
                    DeleteButtonVisibility = Visibility.Collapsed;
                    OnlyCalcCheckBoxVisibility = Visibility.Hidden;
                }
                else
                {
                    DeleteButtonVisibility = Visibility.Visible;
                    OnlyCalcCheckBoxVisibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Assigning a symbol equal to the current one returns at once, so nothing is refreshed
        /// again. Assigning null stores null but leaves Symbol, SymbolName and the accounts as they
        /// were.
        /// </summary>
        public SymbolInfoBase SelectedSymbolInfo
        {
            get => _SelectedSymbolInfo;
            set
            {
                if (_SelectedSymbolInfo != null && value != null && _SelectedSymbolInfo.Symbol == value.Symbol)
                {
                    return;
                }

                _SelectedSymbolInfo = value;

                //DK 以下read value物件結構會變動，需check後使用

                if (_SelectedSymbolInfo != null)
                {
                    searchSymbol = _SelectedSymbolInfo.Symbol;
                    _Symbol = _SelectedSymbolInfo.Symbol; //DK 此時不可透過property屬性設定，會造成circular reference
                    SymbolName = Util.GetSymbolName(_Symbol);
                    // The combo cascade sets DisableSymbolSearch before it assigns a symbol.
                    // Skipping the sync back in that case keeps the combo selection that produced
                    // the symbol from being reset.
                    if (!DisableSymbolSearch)
                    {
                        SendSymbolToSymbolSelector();//ctos
                    }
                    // These refreshes run in this order: accounts for the new exchange and type,
                    // then time-in-force choices, then price digits on the parent.
                    SetAccount();
                    GetOrderTypeMatrix();
                    SetDigit();
                }
            }
        }

        /// <summary>
        /// Changing Symbol directly only recomputes SymbolName; it does not look up or change
        /// SelectedSymbolInfo.
        /// </summary>
        public string Symbol
        {
            get => _Symbol;
            set
            {
                SetProperty(ref _Symbol, value);
                SymbolName = Util.GetSymbolName(Symbol);
            }
        }

        public string SymbolName
        {
            get => _SymbolName;
            set => SetProperty(ref _SymbolName, value);
        }

        public ObservableCollection<ComboBoxItem> TradingAccountList
        {
            get => _TradingAccountList;
            set
            {
                if (_TradingAccountList == value)
                {
                    return;
                }

                // The reference check means that assigning the same collection instance raises no
                // notification.
                SetProperty(ref _TradingAccountList, value);
            }
        }

        /// <summary>
        /// 記錄下委託帳號
        /// </summary>
        public TradingAccount TradingAccount
        {
            get => _TradingAccount;
            set
            {
                // GetOrderTypeMatrix runs on every assignment, even when the account is unchanged,
                // so time-in-force visibilities and defaults are recomputed each time.
                SetProperty(ref _TradingAccount, value);
                GetOrderTypeMatrix();
            }
        }

        public int TimeInForceIndex
        {
            get => _TimeInForceIndex;
            set
            {
                SetProperty(ref _TimeInForceIndex, value);
                // The parent is called on every assignment, including the reset to -1 followed by
                // the default pick inside GetOrderTypeMatrix.
                view.parent.SetChaseIntervalVisibilityByTimeInForce();
            }
        }

        public int Side
        {
            get => _Side;
            set
            {
                SetProperty(ref _Side, value);
            }
        }

        public int OpenCloseIndex
        {
            get => _OpenCloseIndex;
            set
            {
                SetProperty(ref _OpenCloseIndex, value);
            }
        }

        public Visibility AddButtonVisibility
        {
            get => _AddButtonVisibility;
            set
            {
                SetProperty(ref _AddButtonVisibility, value);
            }
        }

        public Visibility DeleteButtonVisibility
        {
            get => _DeleteButtonVisibility;
            set => SetProperty(ref _DeleteButtonVisibility, value);
        }

        public Visibility OnlyCalcCheckBoxVisibility
        {
            get => _OnlyCalcCheckBoxVisibility;
            set => SetProperty(ref _OnlyCalcCheckBoxVisibility, value);
        }

        public bool OpenCloseEnabled
        {
            get => _OpenCloseEnabled;
            set => SetProperty(ref _OpenCloseEnabled, value);
        }

        public int TradingAccountIndex
        {
            get => _TradingAccountIndex;
            set => SetProperty(ref _TradingAccountIndex, value);
        }


        public string SelectedBrokerAccount
        {
            get => _SelectedBrokerAccount;
            set => SetProperty(ref _SelectedBrokerAccount, value);
        }

        public int Qty
        {
            get => _Qty;
            set => SetProperty(ref _Qty, value);
        }

        public bool OnlyCalc
        {
            get => _OnlyCalc;
            set => SetProperty(ref _OnlyCalc, value);
        }

        public bool Chase
        {
            get => _Chase;
            set => SetProperty(ref _Chase, value);
        }

        public bool EnableTimeInForce
        {
            get => _EnableTimeInForce;
            set => SetProperty(ref _EnableTimeInForce, value);
        }

        public Visibility RODVisibility
        {
            get => _RODVisibility;
            set => SetProperty(ref _RODVisibility, value);
        }

        public Visibility IOCVisibility
        {
            get => _IOCVisibility;
            set => SetProperty(ref _IOCVisibility, value);
        }

        public Visibility FOKVisibility
        {
            get => _FOKVisibility;
            set => SetProperty(ref _FOKVisibility, value);
        }

        #endregion

        #region contract related

        public ObservableCollection<ComboBoxItem> ListClassType
        {
            get => _ListClassType;
            set
            {
                if (_ListClassType == value)
                {
                    return;
                }

                // The watermark depends on the class list count, so replacing the list must also
                // announce that property.
                SetProperty(ref _ListClassType, value);
                RaisePropertyChanged("ClassWaterMarkVisibility");
            }
        }

        public ObservableCollection<ComboBoxItem> ListMonth
        {
            get => _ListMonth;
            set
            {
                if (_ListMonth == value)
                {
                    return;
                }

                SetProperty(ref _ListMonth, value);
            }
        }

        public ObservableCollection<ComboBoxItem> ListStrike
        {
            get => _ListStrike;
            set
            {
                if (_ListStrike == value)
                {
                    return;
                }

                SetProperty(ref _ListStrike, value);
                // EnableSelectStrike depends on ListStrike.Count, so it is announced when the list
                // instance changes.
                RaisePropertyChanged("EnableSelectStrike");
            }
        }

        public int ClassTypeIndex
        {
            get => _ClassTypeIndex;
            set
            {
                // GetMonth runs unconditionally. It clears every month and strike structure and
                // may set MonthIndex to 0, which in turn runs GetStrike and can select a symbol.
                SetProperty(ref _ClassTypeIndex, value);
                GetMonth();

                RaisePropertyChanged("EnableSelect");
                RaisePropertyChanged("EnableSelectStrike");
                RaisePropertyChanged("ClassWaterMarkVisibility");
            }
        }
        public int MonthIndex
        {
            get => _MonthIndex;
            set
            {
                // Each set rebuilds the strike list for the chosen month, and for futures and
                // stocks it selects the symbol directly.
                SetProperty(ref _MonthIndex, value);
                GetStrike();
            }
        }
        public int StrikeIndex
        {
            get => _StrikeIndex;
            set
            {
                // Changing the strike or the call/put side tries to resolve an option symbol from
                // the current class, month and strike.
                SetProperty(ref _StrikeIndex, value);
                SetSymbolToSymbolSearch();
            }
        }
        public int CallPutIndex
        {
            get => _CallPutIndex;
            set
            {
                SetProperty(ref _CallPutIndex, value);
                SetSymbolToSymbolSearch();
            }
        }
        #endregion

        /// <summary>
        /// Set to true around SelectedSymbolInfo assignments from the combo cascade, so that the
        /// setter does not push the symbol back into the combos.
        /// </summary>
        public bool DisableSymbolSearch { get; set; } = false;

        /// <summary>
        /// Set to true while SendSymbolToSymbolSelector writes the combo indexes, so that GetMonth
        /// and GetStrike do not auto-select the first month or strike over the indexes taken from
        /// the symbol.
        /// </summary>
        public bool DisableSymbolSelector { get; set; } = false;

        /// <summary>
        /// Computed on read from ClassTypeIndex. The setter ignores assigned values, and changes
        /// are announced by the ClassTypeIndex setter.
        /// </summary>
        public bool EnableSelect
        {
            get
            {
                if (ClassTypeIndex < 0) return false;
                else return true;
            }
            set
            {

            }
        }
        /// <summary>
        /// False when no class is chosen or the strike list is empty. Future and stock classes
        /// leave the list empty, so the strike combo stays disabled for them.
        /// </summary>
        public bool EnableSelectStrike
        {
            get
            {
                if (ClassTypeIndex < 0) return false;
                if (ListStrike.Count == 0) return false;
                else return true;
            }
            set
            {

            }
        }
        /// <summary>
        /// Visible only when classes have been loaded but none is chosen yet. Both an empty class
        /// list and an existing selection collapse it.
        /// </summary>
        public Visibility ClassWaterMarkVisibility
        {
            get
            {
                if (ClassTypeIndex < 0 && ListClassType.Count > 0) return Visibility.Visible;
                else return Visibility.Collapsed;
            }
            set
            {

            }
        }


        public void SetDigit()
        {
            view.parent.SetDigit();
        }

        /// <summary>
        /// The rebuild is queued at ContextIdle, so it runs after pending higher-priority
        /// dispatcher work and reads Symbol and SelectedBrokerAccount at that later time, not at
        /// call time. Quote-group accounts are always excluded. With no symbol, or a symbol the
        /// service does not know, every other account is listed. Otherwise the account must match
        /// the exchange and the symbol type.
        /// </summary>
        public void SetAccount() //兩個地方需要設定
        {  //按tab切換商品時，需要根據商品來下拉，如為空則帳號全列出來。        
            view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                // The index is cleared before the items are removed, so the binding never points
                // at an item that no longer exists.
                TradingAccountIndex = -1;

                TradingAccountList.Clear();

                //DK 此部分要把TradingAccount都帶出來
                var resultList = OrderService.GetTradingAccount();
                if (string.IsNullOrEmpty(Symbol))
                {
                    foreach (var x in resultList)
                    {
                        if (x.AccountGroupType != AccountGroupType.Quote)
                        {
                            ComboBoxItem comboBoxItem = new ComboBoxItem();
                            comboBoxItem.Tag = x;
                            comboBoxItem.Content = x.DisplayName;
                            TradingAccountList.Add(comboBoxItem);
                        }
                    }
                }
                else
                {
                    SymbolInfoBase symbolInfo = SymbolInfoService.GetSymbolInfo(Symbol);
                    if (symbolInfo != null)
                    {
                        foreach (var x in resultList)
                        {
                            if (x.AccountGroupType != AccountGroupType.Quote)
                            {
                                // OrderExchange may hold several exchange codes separated by ':'.
                                // For example, "A:B" accepts a symbol whose exchange code is "B",
                                // and an exact match is also accepted.
                                if (x.OrderExchange == symbolInfo.ExchangeInfo.Code || x.OrderExchange.Split(':').Contains(symbolInfo.ExchangeInfo.Code))
                                {
                                    if (x.SymbolTypeHashSet.Contains(symbolInfo.SymbolType))
                                    {
                                        ComboBoxItem comboBoxItem = new ComboBoxItem();
                                        comboBoxItem.Tag = x;
                                        comboBoxItem.Content = x.DisplayName;
                                        TradingAccountList.Add(comboBoxItem);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var x in resultList)
                        {
                            if (x.AccountGroupType != AccountGroupType.Quote)
                            {
                                ComboBoxItem comboBoxItem = new ComboBoxItem();
                                comboBoxItem.Tag = x;
                                comboBoxItem.Content = x.DisplayName;
                                TradingAccountList.Add(comboBoxItem);
                            }
                        }
                    }
                }

                //先把TradingAccountList改為指定的account
                if (!string.IsNullOrEmpty(SelectedBrokerAccount))
                {
                    foreach (ComboBoxItem x in TradingAccountList)
                    {
                        var y = x.Tag as TradingAccount;
                        if (y != null && y.BrokerId + "-" + y.AccountId == SelectedBrokerAccount)
                        {
                            TradingAccountIndex = TradingAccountList.IndexOf(x);
                            break;
                        }
                    }
                }
                // The first account is chosen as a fallback only when the parent's Guid is empty.
                // Otherwise, when no broker account matched, the index stays at -1 and nothing is
                // selected.
                if (string.IsNullOrEmpty(view.parent.viewModel.Guid) && TradingAccountIndex < 0 && TradingAccountList.Count > 0)
                {
                    TradingAccountIndex = 0;
                }
            }));
        }

        /// <summary>
        /// 取得委託條件
        /// </summary>
        /// <param name="bFromSetTimeInForceAndChase">
        /// true,表示是在SpreadEditor在執行過程中執行的，如果selectSymbol會call到此function
        /// </param>
        public void GetOrderTypeMatrix(bool bFromSetTimeInForceAndChase = false)
        {
            // The service returns segments separated by ';', each written as "PRICETYPE:TIF,TIF".
            // For example, "LIMIT:ROD,IOC;MARKET:IOC;" gives LIMIT→[ROD,IOC] and MARKET→[IOC]. The
            // empty segment after the trailing ';' is skipped. Every non-empty segment must
            // contain ':', because yarr[1] is read without a check.
            dict_orderTypeMatrix.Clear();
            dict_orderTypeMatrix_synthetic.Clear();
            // The dictionaries are cleared before these checks, so a missing account or symbol
            // leaves them empty.
            if (TradingAccount == null) return;
            if (SelectedSymbolInfo == null) return;

            string x = SpreadEditorModule.AccountService.GetTimeInForce(TradingAccount.BrokerId, TradingAccount.AccountId,
                      SelectedSymbolInfo.Symbol, 0);
            if (!bFromSetTimeInForceAndChase)
            {
                SpreadEditorModule.CommonLogs.Debug(this, "[GetOrderTypeMatrix] GetOrderTypeMatrix brokerid=" + TradingAccount.BrokerId + " account=" + TradingAccount.AccountId +
                       " symbol=" + SelectedSymbolInfo.Symbol + " result=" + x);
            }
            string[] xarr = x.Split(';');
            foreach (string y in xarr)
            {
                if (y == string.Empty) continue;
                string[] yarr = y.Split(':');
                List<string> price_type_list = yarr[1].Split(',').ToList();
                dict_orderTypeMatrix[yarr[0]] = price_type_list;
            }

            // All three are collapsed first, so a choice that the new account or symbol no longer
            // allows disappears. Only the LIMIT entry can show them again.
            RODVisibility = Visibility.Collapsed;
            IOCVisibility = Visibility.Collapsed;
            FOKVisibility = Visibility.Collapsed;

            if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
            {
                if (dict_orderTypeMatrix["LIMIT"].Contains("ROD"))
                {
                    RODVisibility = Visibility.Visible;
                }
                if (dict_orderTypeMatrix["LIMIT"].Contains("IOC"))
                {
                    IOCVisibility = Visibility.Visible;
                }
                if (dict_orderTypeMatrix["LIMIT"].Contains("FOK"))
                {
                    FOKVisibility = Visibility.Visible;
                }
            }

            bool bChangeTimeInForce = true; //這個旗標的目的在於決定什麼時候可以變更表單上TimeInForce條件和Chase選項的值
            //原因在於新增一個tab的時候由於Account變動，會連帶修改TimeInForce和Chase的值，如此會導致使用者編輯的值被Reset，
            //因為是在AddTab的時候發生的，所以使用旗標來控制。
            if (string.IsNullOrEmpty(view.parent.viewModel.Guid))
            {
                bChangeTimeInForce = false;
            }

            if (!bChangeTimeInForce)
            {
                // Resetting to -1 first makes the following test always pass. The first allowed
                // choice is then picked in the order ROD=1, IOC=2, FOK=3. For example,
                // LIMIT:IOC,FOK gives 2, and with no LIMIT entry the index stays at -1.
                TimeInForceIndex = -1;
                if (TimeInForceIndex < 1)
                {
                    if (RODVisibility == Visibility.Visible)
                    {
                        TimeInForceIndex = 1;
                    }
                    else if (IOCVisibility == Visibility.Visible)
                    {
                        TimeInForceIndex = 2;
                    }
                    else if (FOKVisibility == Visibility.Visible)
                    {
                        TimeInForceIndex = 3;
                    }
                }
            }

            // When the parent's SetTimeInForceAndChase is the caller (the flag is true), the
            // parent is not called back.
            if (!bFromSetTimeInForceAndChase && view.parent != null)
            {
                view.parent.SetTimeInForceAndChase(bChangeTimeInForce);
            }
        }

        #region T Option Simple Order panel code

        /// <summary>
        /// Only option classes resolve a symbol here; future and stock classes are selected in
        /// GetStrike. Class, month and strike must all be selected, and the strike's DisplayStrike
        /// is looked up in the call or put dictionary chosen by CallPutIndex. A strike missing from
        /// that dictionary selects nothing.
        /// </summary>
        private void SetSymbolToSymbolSearch()
        {
            if (ClassTypeIndex >= 0 && MonthIndex >= 0)
            {
                ClassTypeInfo classTypeInfo = list_classType[ClassTypeIndex];
                string month = list_month[MonthIndex];

                if (classTypeInfo.SymbolType == SymbolType.Option)
                {
                    if (StrikeIndex >= 0)
                    {
                        string strike = list_strike[StrikeIndex];

                        if (CallPutIndex == 0)
                        {
                            if (dict_strike_symbolInfo_call.TryGetValue(strike, out OptionSymbolInfo info))
                            {
                                // The flag stops SelectedSymbolInfo from pushing this symbol back
                                // into the combos that just produced it.
                                DisableSymbolSearch = true;
                                SelectedSymbolInfo = info;
                                DisableSymbolSearch = false;
                            }
                        }
                        else if (CallPutIndex == 1)
                        {
                            if (dict_strike_symbolInfo_put.TryGetValue(strike, out OptionSymbolInfo info))
                            {
                                DisableSymbolSearch = true;
                                SelectedSymbolInfo = info;
                                DisableSymbolSearch = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a symbol chosen by search back onto the combo indexes. The order of steps matters:
        /// setting ClassTypeIndex refills list_month, setting MonthIndex refills list_strike, and
        /// only then can the strike be looked up. IndexOf returns -1 for a missing entry, which
        /// leaves that combo empty. Stock symbols are looked up in list_month because GetMonth
        /// lists stock symbols there.
        /// </summary>
        private void SendSymbolToSymbolSelector()
        {
            if (SelectedSymbolInfo != null)
            {
                var classTypeInfo = SelectedSymbolInfo.ClassTypeInfo;
                if (list_classType.Contains(classTypeInfo))
                {
                    // While this flag is set, GetMonth and GetStrike skip selecting index 0, so
                    // the indexes written below are not overwritten.
                    DisableSymbolSelector = true;
                    ClassTypeIndex = list_classType.IndexOf(classTypeInfo);

                    if (SelectedSymbolInfo is OptionSymbolInfo info)
                    {
                        MonthIndex = list_month.IndexOf(info.Month);

                        if (info.CallPutType == CallPutTypeEnum.CALL)
                        {
                            CallPutIndex = 0;
                        }
                        else if (info.CallPutType == CallPutTypeEnum.PUT)
                        {
                            CallPutIndex = 1;
                        }

                        StrikeIndex = list_strike.IndexOf(info.DisplayStrike);
                    }
                    else if (SelectedSymbolInfo is FutureSymbolInfo fInfo)
                    {
                        MonthIndex = list_month.IndexOf(fInfo.Month);
                    }
                    else if (SelectedSymbolInfo is StockSymbolInfo ssInfo)
                    {
                        MonthIndex = list_month.IndexOf(ssInfo.Symbol);
                    }

                    DisableSymbolSelector = false;
                }
                else
                {
                    // The class is not in the loaded list (for example, classes are still
                    // loading), so the class selection is cleared. Only the call/put and future
                    // combos are switched to match the symbol type.
                    ClassTypeIndex = -1;

                    if (classTypeInfo.SymbolType == SymbolType.Option)
                    {
                        // The control visibility is changed through the view's sync context,
                        // because this method can be reached from non-UI paths.
                        view.sync.Post((_) =>
                        {
                            view.combobox_cp_option.Visibility = Visibility.Visible;
                            view.comboBox_cp_future.Visibility = Visibility.Collapsed;
                        }, null);
                    }
                    else
                    {
                        view.sync.Post((_) =>
                        {
                            view.combobox_cp_option.Visibility = Visibility.Collapsed;
                            view.comboBox_cp_future.Visibility = Visibility.Visible;
                        }, null);
                    }
                }
            }
        }
        #endregion

        #region commands

        /// <summary>
        /// Wraps around the result list. With 20 items, 20 becomes 0 and -1 becomes 19, so the
        /// previous and next symbol commands need no can-execute check.
        /// </summary>
        public int CurrentSymbolListIndex
        {
            get => currentSymbolListIndex;
            set
            {
                if (currentSymbolListIndex != value)
                {
                    if (value >= SymbolItemsSource.Count)
                    {
                        value = 0;
                    }
                    if (value < 0)
                    {
                        value = SymbolItemsSource.Count - 1;
                    }
                    currentSymbolListIndex = value;
                    RaisePropertyChanged(nameof(CurrentSymbolListIndex));
                }
            }
        }

        /// <summary>
        /// Wraps within 1..totalPageCount, shifts the page window by the difference, then reloads
        /// results for the new page. For example, with 10 pages and the window at 1–7, going from 7
        /// to 8 calls NextPage(1), which adds 8 and moves 1 to previousStack. Going from 10 to 11
        /// wraps to 1 and calls PreviousPage(9), which stops once previousStack is empty.
        /// </summary>
        public int CurrentPageIndex
        {
            get => currentPageIndex;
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

                    var isPrevious = currentPageIndex > value;

                    var absCount = Math.Abs(currentPageIndex - value);

                    currentPageIndex = value;

                    if (isPrevious)
                    {
                        PreviousPage(absCount);
                    }
                    else
                    {
                        NextPage(absCount);
                    }

                    RaisePropertyChanged(nameof(CurrentPageIndex));

                    DoSymbolLookup();
                }
            }
        }

        #region P/NPage、P/NSymbol

        public RelayCommand PreviousPageCommand { get; private set; }

        public RelayCommand NextPageCommand { get; private set; }

        public RelayCommand PreviousSymbolCommand { get; private set; }

        public RelayCommand NextSymbolCommand { get; private set; }

        #endregion

        /// <summary>
        /// The page commands check bounds through their can-execute methods, and the symbol
        /// commands rely on the wrapping setter. The commands are created after construction starts
        /// and their setters do not notify, so change notification is raised here explicitly.
        /// </summary>
        private void InitializeCommand()
        {
            PreviousPageCommand = new RelayCommand(o => PreviousPageCommandExecute(), o => PreviousPageCommandCanExecute());
            NextPageCommand = new RelayCommand(o => NextPageCommandExecute(), o => NextPageCommandCanExecute());
            RaisePropertyChanged(nameof(PreviousPageCommand));
            RaisePropertyChanged(nameof(NextPageCommand));

            PreviousSymbolCommand = new RelayCommand(PreviousSymbolCommandExecute);
            NextSymbolCommand = new RelayCommand(NextSymbolCommandExecute);
            RaisePropertyChanged(nameof(PreviousSymbolCommand));
            RaisePropertyChanged(nameof(NextSymbolCommand));
        }

        private void PreviousPageCommandExecute()
        {
            CurrentPageIndex--;
        }

        /// <summary>
        /// Disabled when there are no pages or the current page is the first one; the setter's
        /// wrap-around is therefore not reachable through this command.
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
        #endregion

        #region SearchSymbol

        /// <summary>
        /// The page is reset to 1 by writing the field directly, so no lookup runs yet. Clearing
        /// the text closes the popup and empties the results. Non-empty text queues a marker and
        /// restarts the 200 ms one-shot timer, so fast typing pushes the lookup back until 200 ms
        /// after the last change. Accounts and time-in-force are refreshed even while
        /// DisableSymbolSearch is set.
        /// </summary>
        public string SearchSymbol
        {
            get => searchSymbol;
            set
            {
                if (searchSymbol != value) //需因為tab regain focus時會被執行2次而產生異常
                {
                    searchSymbol = value;

                    if (!DisableSymbolSearch)
                    {
                        currentPageIndex = 1;

                        if (string.IsNullOrEmpty(searchSymbol))
                        {
                            view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate {
                                view.PART_SymbolListPopup.IsOpen = false;
                            }));
                            SymbolItemsSource.Clear();
                            RaisePropertyChanged(nameof(SearchSymbol));
                            RaisePropertyChanged(nameof(CurrentPageIndex));
                        }
                        else
                        {
                            RaisePropertyChanged(nameof(SearchSymbol));
                            queue_symbolSearch.Enqueue(1);
                            if (symbolSearchTimer == null)
                            {
                                // A period of 0 makes the timer fire only once; Change(200, 0) on
                                // an existing timer restarts that single countdown.
                                symbolSearchTimer = new System.Threading.Timer(DoSymbolSearch, null, 200, 0);
                            }
                            else
                            {
                                symbolSearchTimer.Change(200, 0);
                            }
                        }
                    }
                    SetAccount();
                    GetOrderTypeMatrix();
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread as the timer callback. The timer is disposed and set to
        /// null first, so the next change creates a fresh one. Each loop pass clears the queue and
        /// posts one lookup to the UI thread. A marker added after the Clear makes the loop post
        /// another lookup, and each posted lookup reads SearchSymbol when it runs. Exceptions are
        /// caught and ignored.
        /// </summary>
        private void DoSymbolSearch(object obj) //not ui threading, so please use dispatcher to call. ex:  view.grid_symbolList.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {...}, null)));
        {
            try
            {
                if (symbolSearchTimer != null)
                {
                    symbolSearchTimer.Dispose();
                    symbolSearchTimer = null; //確保timer為null，才不會執行到timer.dispose造成error
                }

                while (queue_symbolSearch.Count > 0)
                {
                    queue_symbolSearch.Clear();

                    view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {//因為同一時間如果有大量relay command進來執行，且執行時間過長，會造成ui thread crash，無法避免
                            DoSymbolLookup();
                            // CheckPageNum needs TotalCount from the lookup that has just
                            // finished, so it must run after DoSymbolLookup.
                            CheckPageNum();
                            RaisePropertyChanged(nameof(CurrentPageIndex));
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
        /// Called on the UI thread from the search callback and from the CurrentPageIndex setter.
        /// If the service call throws, the previous results stay, because the list is cleared only
        /// after the call returns. The popup opens only when the page has at least one result.
        /// </summary>
        public void DoSymbolLookup()
        {
            symbolLookupStruct = SpreadEditorModule.SymbolInfoService.SymbolLookup(currentPageIndex - 1, OnePageSymboCount, SearchSymbol);

            SymbolItemsSource.Clear();
            if (symbolLookupStruct.SymbolList.Count > 0)
            {
                SymbolItemsSource.AddRange(symbolLookupStruct.SymbolList);

                view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    view.PART_SymbolListPopup.IsOpen = true;
                }));
            }
            else
            {
                view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate {
                    view.PART_SymbolListPopup.IsOpen = false;
                }));
            }
        }

        /// <summary>
        /// Each step pops the nearest hidden page onto the front of the window. If the window then
        /// has more than ShowPageCount entries, its rightmost page moves onto nextStack. The loop
        /// stops early when nothing is left to the left.
        /// </summary>
        private void PreviousPage(int count)
        {
            for (int i = 0; i < count; i++)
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
        /// Mirror of PreviousPage: each step appends the nearest hidden page on the right, and an
        /// overflow pushes the leftmost page onto previousStack.
        /// </summary>
        private void NextPage(int count)
        {
            for (int i = 0; i < count; i++)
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
        /// Makes bound buttons re-query can-execute after the window or the page count changes.
        /// </summary>
        private void RefreshCommandState()
        {
            PreviousPageCommand.RaiseCanExecuteChanged();
            NextPageCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Rebuilds the window from page 1 using a ceiling division. For example, a TotalCount of
        /// 145 gives 7 full pages plus a remainder of 5, so 8 pages: the window shows 1–7 and
        /// nextStack holds 8.
        /// </summary>
        public void CheckPageNum()
        {
            PageList.Clear();
            previousStack.Clear();
            nextStack.Clear();

            totalPageCount = symbolLookupStruct.TotalCount / OnePageSymboCount;
            if (symbolLookupStruct.TotalCount % OnePageSymboCount != 0)
                totalPageCount++;

            var tempStack = new Stack<int>();
            for (int i = 1; i <= totalPageCount; i++)
            {
                if (i <= ShowPageCount)
                {
                    PageList.Add(i);
                }
                else
                {
                    tempStack.Push(i);
                }
            }

            // Enumerating a Stack yields its top first, so for pages 8, 9, 10 the pushes run 10,
            // 9, 8, which leaves 8, the nearest page, on top of nextStack.
            if (tempStack.Count != 0)
            {
                foreach (int i in tempStack)
                {
                    nextStack.Push(i);
                }
            }

            RefreshCommandState();
        }

        #endregion

        /// <summary>
        /// Disables the contract panel and loads classes on a new thread, ordered as options, then
        /// futures without the two excluded codes, then stocks; other symbol types are dropped.
        /// list_classType is filled on the worker thread in the same order as the posted combo
        /// items, so their indexes match. When the last item is posted, the panel is enabled again.
        /// An empty result posts nothing, so the panel stays disabled.
        /// </summary>
        public void GetAllClassInfos()
        {
            view.stackPanel_contract.IsEnabled = false;

            new Thread(delegate ()
           {
               var list = SymbolInfoService.GetAllClassInfos();
               var optionList = new List<ClassTypeInfo>();
               var futureList = new List<ClassTypeInfo>();
               var stockList = new List<ClassTypeInfo>();
               var list_all = new List<ClassTypeInfo>();
               foreach (var classType in list)
               {
                   if (classType.SymbolType == SymbolType.Option)
                   {
                       optionList.Add(classType);
                   }
                   else if (classType.SymbolType == SymbolType.Future)
                   {
                       if (classType.Code != "HOT" && classType.Code != "FutIndex00")
                       {
                           futureList.Add(classType);
                       }
                   }
                   else if (classType.SymbolType == SymbolType.Stock)
                   {
                       stockList.Add(classType);
                   }
               }

               list_all.AddRange(optionList);
               list_all.AddRange(futureList);
               list_all.AddRange(stockList);

               foreach (var classType in list_all)
               {
                   list_classType.Add(classType);
                   view.sync.Post((_) =>
                   {
                       ComboBoxItem comboBoxItem = new ComboBoxItem();
                       comboBoxItem.Tag = classType;
                       comboBoxItem.Content = classType.Name;
                       ListClassType.Add(comboBoxItem);

                       // Finding the last class by IndexOf assumes each class object appears only
                       // once in list_all.
                       if (list_all.IndexOf(classType) == list_all.Count - 1)
                       {
                           view.stackPanel_contract.IsEnabled = true;
                           // With an empty parent Guid the class is left unselected; otherwise the
                           // combos are synced to the row's current symbol.
                           if (string.IsNullOrEmpty(view.parent.viewModel.Guid))
                           {
                               ClassTypeIndex = -1;
                           }
                           else
                           {
                               SendSymbolToSymbolSelector();
                           }
                       }

                       Notify("ClassWaterMarkVisibility");
                   }, null);
               }
           }).Start();
        }

        /// <summary>
        /// Clears all month and strike data first, including when ClassTypeIndex is -1. For futures
        /// and options each month except the excluded literal becomes an entry. Its Content drops
        /// the first two characters, while Tag and list_month keep the full string that GetStrike
        /// compares with. For stocks each symbol becomes a month entry, shown by its ShortName.
        /// </summary>
        private void GetMonth()
        {
            list_month.Clear();
            list_strike.Clear();
            list_symbolInfo.Clear();
            dict_strike_symbolInfo_call.Clear();
            dict_strike_symbolInfo_put.Clear();
            ListMonth.Clear();

            if (ClassTypeIndex >= 0)
            {
                ClassTypeInfo classTypeInfo = list_classType[ClassTypeIndex];

                if (classTypeInfo.SymbolType == SymbolType.Option)
                {
                    view.sync.Post((_) =>
                    {
                        view.combobox_cp_option.Visibility = Visibility.Visible;
                        view.comboBox_cp_future.Visibility = Visibility.Collapsed;
                    }, null);
                }
                else
                {
                    view.sync.Post((_) =>
                    {
                        view.combobox_cp_option.Visibility = Visibility.Collapsed;
                        view.comboBox_cp_future.Visibility = Visibility.Visible;
                    }, null);
                }

                if (classTypeInfo.SymbolType == SymbolType.Future || classTypeInfo.SymbolType == SymbolType.Option)
                {
                    foreach (var m in classTypeInfo.MonthList)
                    {
                        if (m != "000000")
                        {
                            list_month.Add(m);
                            ComboBoxItem comboBoxItem = new ComboBoxItem();
                            comboBoxItem.Tag = m;
                            comboBoxItem.Content = m.Substring(2);
                            ListMonth.Add(comboBoxItem);
                        }
                    }
                }
                else if (classTypeInfo.SymbolType == SymbolType.Stock)
                {
                    foreach (var s in classTypeInfo.SymbolInfoHashSet)
                    {
                        list_month.Add(s.Symbol);
                        ComboBoxItem comboBoxItem = new ComboBoxItem();
                        comboBoxItem.Tag = s.Symbol;
                        comboBoxItem.Content = s.ShortName;
                        ListMonth.Add(comboBoxItem);
                    }
                }

                // Setting MonthIndex to 0 runs GetStrike even when the index is already 0, because
                // the setter calls it unconditionally; this picks the first month's symbols right
                // away.
                if (!DisableSymbolSelector)
                {
                    if (ListMonth.Count > 0)
                    {
                        MonthIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Plain lists that the index properties read; list_month[i] matches ListMonth[i].
        /// </summary>
        private List<string> list_month = new List<string>();
        private List<string> list_strike = new List<string>();
        private List<OptionSymbolInfo> list_symbolInfo = new List<OptionSymbolInfo>();

        /// <summary>
        /// Keyed by DisplayStrike, so a later option with the same display strike replaces an
        /// earlier one.
        /// </summary>
        private Dictionary<string, OptionSymbolInfo> dict_strike_symbolInfo_call = new Dictionary<string, OptionSymbolInfo>();
        private Dictionary<string, OptionSymbolInfo> dict_strike_symbolInfo_put = new Dictionary<string, OptionSymbolInfo>();

        private List<ClassTypeInfo> list_classType = new List<ClassTypeInfo>();

        /// <summary>
        /// For options, the strike list is built from the calls of the chosen month only, sorted by
        /// Strike (strikes 100, 95, 105 give 95, 100, 105). Puts are found later through the same
        /// DisplayStrike key, so a strike that only has a put is not listed. For futures and
        /// stocks, the first symbol whose month (or symbol) matches is selected directly and the
        /// scan stops.
        /// </summary>
        private void GetStrike()
        {
            list_strike.Clear();
            list_symbolInfo.Clear();
            dict_strike_symbolInfo_call.Clear();
            dict_strike_symbolInfo_put.Clear();
            ListStrike.Clear();

            if (ClassTypeIndex >= 0 && MonthIndex >= 0)
            {
                var item = list_classType[ClassTypeIndex];

                string month = list_month[MonthIndex];

                // The values are copied with ToList before the loop, and the scan runs in
                // dictionary order.
                foreach (var s in item.SymbolInfoDictionary.Values.ToList())
                {
                    if (s is OptionSymbolInfo info)
                    {
                        if (month == info.Month)
                        {
                            if (info.CallPutType == CallPutTypeEnum.CALL)
                            {
                                dict_strike_symbolInfo_call[info.DisplayStrike] = info;
                                list_symbolInfo.Add(info);
                            }
                            else if (info.CallPutType == CallPutTypeEnum.PUT)
                            {
                                dict_strike_symbolInfo_put[info.DisplayStrike] = info;
                            }
                        }
                    }
                    else if (s is FutureSymbolInfo fInfo)
                    {
                        if (month == fInfo.Month)
                        {
                            DisableSymbolSearch = true;
                            SelectedSymbolInfo = fInfo;
                            DisableSymbolSearch = false;
                            break;
                        }
                    }
                    else if (s is StockSymbolInfo ssInfo)
                    {
                        if (month == ssInfo.Symbol)
                        {
                            DisableSymbolSearch = true;
                            SelectedSymbolInfo = ssInfo;
                            DisableSymbolSearch = false;
                            break;
                        }
                    }
                }

                list_symbolInfo = list_symbolInfo.OrderBy(x => x.Strike).ToList();

                foreach (var s in list_symbolInfo)
                {
                    list_strike.Add(s.DisplayStrike);
                    ComboBoxItem comboBoxItem = new ComboBoxItem();
                    comboBoxItem.Tag = s;
                    comboBoxItem.Content = s.DisplayStrike;
                    ListStrike.Add(comboBoxItem);
                }

                // Auto-selecting strike 0 runs SetSymbolToSymbolSearch, which picks the call or
                // put at the lowest strike.
                if (!DisableSymbolSelector)
                {
                    if (ListStrike.Count > 0)
                    {
                        StrikeIndex = 0;
                    }
                }

                Notify("EnableSelectStrike");
            }
        }
    }
}
