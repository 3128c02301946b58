using CommonServiceLocator;
using FuturesMarketGrid.Views;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;

namespace FuturesMarketGrid.ViewModels
{
    /// <summary>
    /// The grid's data (the view's DataContext): one header row per product class followed by the
    /// rows of its contracts, live quotes, and working-order and position quantities summed over
    /// the filtered accounts, the same way as StockQuote's StockQuoteViewModel.
    /// </summary>
    public class FuturesMarketGridViewModel : BindableBase
    {
        private readonly IQuoteService quoteService;
        public ISymbolInfoService symbolInfoService;
        private readonly IOrderService orderService;

        private object _parent;
        /// <summary>
        /// The view showing this model (set by its constructor). Held as object so the model loads
        /// without the presentation assemblies.
        /// </summary>
        public FuturesMarketGridView parent
        {
            get { return (FuturesMarketGridView)_parent; }
            set { _parent = value; }
        }

        public ObservableCollection<BindableBase> ItemsSource { get; } = new ObservableCollection<BindableBase>();

        /// <summary>
        /// Key: symbol. The last row of each list is the one shown.
        /// </summary>
        public Dictionary<string, List<QuoteItemModel>> updateMap = new Dictionary<string, List<QuoteItemModel>>();

        /// <summary>
        /// Empty: every account counts.
        /// </summary>
        public List<string> list_filter_account = new List<string>();

        //Key:Account  Value:(Key:Symbol Value:Qty)
        public Dictionary<string, Dictionary<string, int>> dict_workingBuyQty = new Dictionary<string, Dictionary<string, int>>();
        public Dictionary<string, Dictionary<string, int>> dict_workingSellQty = new Dictionary<string, Dictionary<string, int>>();
        public Dictionary<string, Dictionary<string, int>> dict_acc_position = new Dictionary<string, Dictionary<string, int>>();

        /// <summary>
        /// The shown classes as (symbol type, exchange code, class codes); saved in the layout and
        /// given back to SetClass.
        /// </summary>
        public Tuple<string, string, HashSet<string>> CurrentClass { get; private set; }

        /// <summary>
        /// True until the first class list is applied.
        /// </summary>
        public bool IsFirstApplyClassType { get; private set; } = true;

        private string _Title = "";
        public string Title
        {
            get { return _Title; }
            set { SetProperty(ref _Title, value); }
        }

        private bool _SyncSymbol;
        public bool SyncSymbol
        {
            get { return _SyncSymbol; }
            set { SetProperty(ref _SyncSymbol, value); }
        }

        private bool _IsLockAccount;
        public bool IsLockAccount
        {
            get { return _IsLockAccount; }
            set { SetProperty(ref _IsLockAccount, value); }
        }

        private string _LockAccMask;
        public string LockAccMask
        {
            get { return _LockAccMask; }
            set { SetProperty(ref _LockAccMask, value); }
        }

        private bool _SelectAccountByUser;
        public bool SelectAccountByUser
        {
            get { return _SelectAccountByUser; }
            set { SetProperty(ref _SelectAccountByUser, value); }
        }

        private List<ClassTypeInfo> currentList = new List<ClassTypeInfo>();
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

        public FuturesMarketGridViewModel()
            : this(FuturesMarketGridModule.m_objQuoteService,
                   ServiceLocator.Current.GetInstance<ISymbolInfoService>(),
                   ServiceLocator.Current.GetInstance<IOrderServiceFactory>().FetchOrderService())
        {
        }

        public FuturesMarketGridViewModel(IQuoteService quoteService, ISymbolInfoService symbolInfoService, IOrderService orderService)
        {
            this.quoteService = quoteService;
            this.symbolInfoService = symbolInfoService;
            this.orderService = orderService;

            quoteService.OnQuoteData += QuoteService_OnQuoteData;
            quoteService.OnSetTopic += OnSetTopic;
            quoteService.TopicSub("App_OrderBoxClickType");
            symbolInfoService.SymbolInfoUpdate += SymbolInfoService_SymbolInfoUpdate;
            orderService.OnWorgingOrderQty += OrderService_OnWorgingOrderQty;
            orderService.OnPosition += OrderService_OnPosition;
            orderService.QueryWorkingOrderQty("");
            orderService.QueryPosition("", "", "", null, "");
        }

        /// <summary>
        /// Shows the given classes: a header per class, then its contracts in symbol order, each
        /// subscribed to quotes. The rows and subscriptions of the classes shown before go.
        /// </summary>
        public void SetClass(List<ClassTypeInfo> list)
        {
            if (list == null || list.Count == 0)
            {
                return;
            }
            IsFirstApplyClassType = false;
            currentList = list.ToList();
            CurrentClass = new Tuple<string, string, HashSet<string>>(list[0].SymbolType.ToString(),
                list[0].ExchangeInfo != null ? list[0].ExchangeInfo.Code : "",
                new HashSet<string>(list.Select(c => c.Code)));
            string exchangeName = list[0].ExchangeInfo != null ? list[0].ExchangeInfo.Name : "";
            Title = exchangeName + " " + string.Join(",", list.Select(c => c.Name));
            BuildRows();
        }

        /// <summary>
        /// Shows the classes saved in a layout: class codes of one exchange and symbol type,
        /// looked up in the symbol service; codes it does not know are skipped.
        /// </summary>
        public void SetClass(string symbolType, string exchangeCode, HashSet<string> classCodes)
        {
            List<ClassTypeInfo> list = new List<ClassTypeInfo>();
            foreach (string code in classCodes ?? new HashSet<string>())
            {
                ClassTypeInfo info = symbolInfoService.GetClassTypeInfo(exchangeCode, code, symbolType);
                if (info != null)
                {
                    list.Add(info);
                }
            }
            SetClass(list);
        }

        /// <summary>
        /// The symbol service's contract lists changed: the shown classes are built again, on the
        /// thread that made this model (the view's), since the service raises this on a pool thread
        /// and the rows are a bound collection.
        /// </summary>
        public void SymbolInfoService_SymbolInfoUpdate()
        {
            if (CurrentClass == null)
            {
                return;
            }
            Action rebuild = () => SetClass(CurrentClass.Item1, CurrentClass.Item2, CurrentClass.Item3);
            if (dispatcher.CheckAccess())
            {
                rebuild();
            }
            else
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, rebuild);
            }
        }

        private void BuildRows()
        {
            foreach (string symbol in updateMap.Keys)
            {
                quoteService.UnSubSymbol(symbol);
            }
            updateMap.Clear();
            ItemsSource.Clear();
            foreach (ClassTypeInfo info in currentList)
            {
                GroupItemModel group = new GroupItemModel { GroupName = info.Name };
                ItemsSource.Add(group);
                List<string> symbols = info.SymbolInfoDictionary.Keys.ToList();
                symbols.Sort();
                foreach (string symbol in symbols)
                {
                    QuoteItemModel item = new QuoteItemModel { Symbol = symbol, parent = group };
                    ItemsSource.Add(item);
                    if (!updateMap.ContainsKey(symbol))
                    {
                        updateMap[symbol] = new List<QuoteItemModel>();
                    }
                    updateMap[symbol].Add(item);
                }
            }
            foreach (string symbol in updateMap.Keys)
            {
                quoteService.SubSymbol(symbol);
            }
            UpdateWorkingOrderQty("");
            UpdatePositionQty("");
        }

        private void QuoteService_OnQuoteData(string symbol, QuoteData quoteData)
        {
            if (!updateMap.ContainsKey(symbol))
            {
                return;
            }
            foreach (QuoteItemModel item in updateMap[symbol])
            {
                item.Last = quoteData.TradingPriceString;
                item.Bid = quoteData.BidString;
                item.Ask = quoteData.AskString;
                item.BidQty = quoteData.BidVolume.ToString();
                item.AskQty = quoteData.AskVolume.ToString();
                item.Amount = quoteData.AmountString;
            }
        }

        private void OnSetTopic(string strTopic, int lParam, string strParam, object pvParam)
        {
            if (strTopic == "App_OrderBoxClickType" && _parent != null)
            {
                parent.SetOrderBoxClickType();
            }
        }

        /// <summary>
        /// Working quantity per account, symbol and side (the order service's 0 buy, 1 sell); other
        /// sides are not kept.
        /// </summary>
        private void OrderService_OnWorgingOrderQty(string acct, string exchange, string symbol, int bsType, int workingQty)
        {
            if (string.IsNullOrEmpty(acct) || string.IsNullOrEmpty(symbol))
            {
                return;
            }
            var map = bsType == 0 ? dict_workingBuyQty : bsType == 1 ? dict_workingSellQty : null;
            if (map == null)
            {
                return;
            }
            if (!map.ContainsKey(acct))
            {
                map[acct] = new Dictionary<string, int>();
            }
            map[acct][symbol] = workingQty;
            UpdateWorkingOrderQty(symbol);
        }

        /// <summary>
        /// Net position per "BrokerID-AccountID" and symbol, the newest replacing the older.
        /// </summary>
        private void OrderService_OnPosition(Position position, string txId, bool isLast)
        {
            string account = position.BrokerID + "-" + position.AccountID;
            if (!dict_acc_position.ContainsKey(account))
            {
                dict_acc_position[account] = new Dictionary<string, int>();
            }
            dict_acc_position[account][position.Symbol] = (int)position.Quantity;
            UpdatePositionQty(position.Symbol);
        }

        /// <summary>
        /// Sums the working buy and sell quantities of the filtered accounts into the rows of the
        /// symbol, or of every shown symbol when it is empty.
        /// </summary>
        public void UpdateWorkingOrderQty(string symbol)
        {
            foreach (string key in SymbolsToUpdate(symbol))
            {
                int buys = Sum(dict_workingBuyQty, key);
                int sells = Sum(dict_workingSellQty, key);
                foreach (QuoteItemModel item in updateMap[key])
                {
                    item.WrkBuys = buys;
                    item.WrkSells = sells;
                }
            }
        }

        /// <summary>
        /// Sums the positions of the filtered accounts into the rows of the symbol, or of every
        /// shown symbol when it is empty.
        /// </summary>
        public void UpdatePositionQty(string symbol)
        {
            foreach (string key in SymbolsToUpdate(symbol))
            {
                int qty = Sum(dict_acc_position, key);
                foreach (QuoteItemModel item in updateMap[key])
                {
                    item.Position = qty;
                }
            }
        }

        private List<string> SymbolsToUpdate(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return updateMap.Keys.ToList();
            }
            return updateMap.ContainsKey(symbol) ? new List<string> { symbol } : new List<string>();
        }

        private int Sum(Dictionary<string, Dictionary<string, int>> byAccount, string symbol)
        {
            int total = 0;
            foreach (var account in byAccount.Keys.ToList())
            {
                if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                {
                    if (byAccount[account].ContainsKey(symbol))
                    {
                        total += byAccount[account][symbol];
                    }
                }
            }
            return total;
        }
    }
}
