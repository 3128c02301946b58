/*
 * Drives a WPF screen that rolls a held contract position from one month to another by sending a
 * two-leg spread order. Positions of the chosen source account arrive through order-service events
 * and fill PositionList. SetNewPositionList then offers the other listed months of the same
 * symbol, and SetDescription fixes legs A and B, their sides, the roll direction and the quote
 * subscriptions. Quote events keep the latest bid and ask of both legs and recompute the displayed
 * spread price and volume. SendOrder first registers a spread definition through greeksService
 * under a fresh id, then submits the order against it; every UI update from events is posted
 * through the view's dispatcher.
 */
using I4Framework;
using PositionTrans.Views;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Interfaces.Infrastructure;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using TCoreAPI;

namespace PositionTrans.ViewModels
{
    /// <summary>
    /// Holds both sides of the roll: the source account and position use plain names, and the
    /// target account and contract use names starting with New.
    /// </summary>
    public class PositionTransViewModel : BindableBase
    {
        /// <summary>
        /// Services are read from static properties of PositionTransModule when the object is
        /// constructed, so they must be set there before this view model is created.
        /// </summary>
        private readonly IOrderService orderService = PositionTransModule.OrderService;
        private readonly ICommonLogs commonLogs = PositionTransModule.CommonLogs;
        private readonly ISymbolInfoService symbolInfoService = PositionTransModule.SymbolInfoService;
        private readonly IQuoteService quoteService = PositionTransModule.QuoteService;
        private readonly IGreeksService greeksService = PositionTransModule.GreeksService;
        private readonly IAccountService accountService = PositionTransModule.AccountService;

        /// <summary>
        /// Assigned from outside. OrderService_OnPosition, OrderService_OnAccountUpdate and
        /// SendOrder use it for its Dispatcher and ShowMessage, so it has to be set before
        /// SetService is called.
        /// </summary>
        public PositionTransView view;

        //账号
        private ObservableCollection<ComboBoxItem> _TradingAccountList;
        /// <summary>
        /// Source-account choices; each ComboBoxItem carries its TradingAccount in Tag and its
        /// DisplayName as Content.
        /// </summary>
        public ObservableCollection<ComboBoxItem> TradingAccountList { get { return _TradingAccountList; } set { SetProperty(ref _TradingAccountList, value); } }
        private ObservableCollection<ComboBoxItem> _NewTradingAccountList;
        /// <summary>
        /// Target-account choices, built from the same accounts as TradingAccountList but with
        /// separate ComboBoxItem objects.
        /// </summary>
        public ObservableCollection<ComboBoxItem> NewTradingAccountList { get { return _NewTradingAccountList; } set { SetProperty(ref _NewTradingAccountList, value); } }
        private int _TradingAccountIndex = -1;
        /// <summary>
        /// -1 means nothing is chosen; SetAccount moves it to the matching entry or to the first
        /// one.
        /// </summary>
        public int TradingAccountIndex { get { return _TradingAccountIndex; } set { SetProperty(ref _TradingAccountIndex, value); } }
        private int _NewTradingAccountIndex = -1;
        public int NewTradingAccountIndex { get { return _NewTradingAccountIndex; } set { SetProperty(ref _NewTradingAccountIndex, value); } }
        private TradingAccount _SelectTradingAccount;
        public TradingAccount SelectTradingAccount
        {
            get { return _SelectTradingAccount; }
            set
            {
                // The steps below run on every assignment, even of the same account, because the
                // result of SetProperty is not checked; each run clears the cache and queries
                // again.
                SetProperty(ref _SelectTradingAccount, value);
                // Cache keys carry no account, so leftover keys from the old account would make
                // the new account's positions look like updates and keep them from being added.
                list_position_symbol.Clear();//切换账户时清空缓存的持仓列表
                // QueryPosition also empties PositionList; the positions then come back one at a
                // time through OrderService_OnPosition.
                QueryPosition();
                if (_SelectTradingAccount == null)
                {
                    // AccountName mirrors the display name and is empty when no account is chosen.
                    AccountName = "";
                }
                else
                {
                    AccountName = _SelectTradingAccount.DisplayName;
                }
            }
        }
        private TradingAccount _NewSelectTradingAccount;
        public TradingAccount NewSelectTradingAccount
        {
            get { return _NewSelectTradingAccount; }
            set
            {
                // Changing the target account queries nothing; it only feeds EditSpread(string)
                // and SendOrder as the B leg.
                SetProperty(ref _NewSelectTradingAccount, value);
                if (_NewSelectTradingAccount == null)
                {
                    NewAccountName = "";
                }
                else
                {
                    NewAccountName = _NewSelectTradingAccount.DisplayName;
                }
            }
        }
        private string _AccountName;
        public string AccountName { get { return _AccountName; } set { SetProperty(ref _AccountName, value); } }
        private string _NewAccountName;
        public string NewAccountName { get { return _NewAccountName; } set { SetProperty(ref _NewAccountName, value); } }

        //当月持仓合约
        private ObservableCollection<ComboBoxItem> _PositionList;
        /// <summary>
        /// Each item holds a Position in Tag and a label of exchange code, short name and localized
        /// long or short word in Content; later code tests the label text to tell long from short.
        /// </summary>
        public ObservableCollection<ComboBoxItem> PositionList { get { return _PositionList; } set { SetProperty(ref _PositionList, value); } }
        private int _PositionIndex = -1;
        public int PositionIndex { get { return _PositionIndex; } set { SetProperty(ref _PositionIndex, value); } }
        private string _PositionSymbolName;
        public string PositionSymbolName { get { return _PositionSymbolName; } set { SetProperty(ref _PositionSymbolName, value); } }
        private string _PositionShortName;
        public string PositionShortName { get { return _PositionShortName; } set { SetProperty(ref _PositionShortName, value); } }
        private int _SumQty;
        /// <summary>
        /// SumQty and AvailableQty mirror the total and available quantity of the selected position
        /// for the side chosen in OrderService_OnPosition.
        /// </summary>
        public int SumQty { get { return _SumQty; } set { SetProperty(ref _SumQty, value); } }
        private int _AvailableQty;
        public int AvailableQty { get { return _AvailableQty; } set { SetProperty(ref _AvailableQty, value); } }
        private int _Qty;
        /// <summary>
        /// Number of lots to roll; SendOrder returns without sending when it is zero or negative,
        /// otherwise it becomes OrderQty.
        /// </summary>
        public int Qty { get { return _Qty; } set { SetProperty(ref _Qty, value); } }
        private int _QtyType = 1;//1-多头 2-空头

        /// <summary>
        /// Set by OrderService_OnPosition from the selected item and read by SetPriceVolume and
        /// EditSpread(string) to choose prices and leg sides.
        /// </summary>
        public int QtyType { get { return _QtyType; } set { SetProperty(ref _QtyType, value); } }

        //下月合约
        private ObservableCollection<ComboBoxItem> _NewPositionList;
        /// <summary>
        /// Target contracts built by SetNewPositionList, each with its SymbolInfoBase in Tag.
        /// </summary>
        public ObservableCollection<ComboBoxItem> NewPositionList { get { return _NewPositionList; } set { SetProperty(ref _NewPositionList, value); } }
        private int _NewPositionIndex = -1;
        public int NewPositionIndex { get { return _NewPositionIndex; } set { SetProperty(ref _NewPositionIndex, value); } }
        private string _NewPositionSymbolName;
        public string NewPositionSymbolName { get { return _NewPositionSymbolName; } set { SetProperty(ref _NewPositionSymbolName, value); } }
        private string _NewPositionShortName;
        public string NewPositionShortName { get { return _NewPositionShortName; } set { SetProperty(ref _NewPositionShortName, value); } }

        private bool _EnableStartTime;
        /// <summary>
        /// Switches the display between the formatted StartTime and the localized start-now text;
        /// SendOrder sends a start time only while this is true.
        /// </summary>
        public bool EnableStartTime
        {
            get { return _EnableStartTime; }
            set
            {
                SetProperty(ref _EnableStartTime, value);
                if (_EnableStartTime)//启用开始时间
                {
                    // 24-hour format, so 2:05:09 PM shows as 14:05:09.
                    StartTimeString = StartTime.ToString("HH:mm:ss");
                }
                else
                {
                    // GetResource gives the localized text, with the Chinese literal as the
                    // fallback.
                    StartTimeString = Func.GetResource("PositionTrans.Order.StartNow", "立即开始").ToString(); //"立即开始";
                }
            }
        }
        private DateTime _StartTime;
        /// <summary>
        /// Refreshes StartTimeString with the same rule as EnableStartTime, so a change to either
        /// property keeps the text in step.
        /// </summary>
        public DateTime StartTime
        {
            get { return _StartTime; }
            set
            {
                SetProperty(ref _StartTime, value);
                if (_EnableStartTime)
                {
                    StartTimeString = StartTime.ToString("HH:mm:ss");
                }
                else
                {
                    StartTimeString = Func.GetResource("PositionTrans.Order.StartNow", "立即开始").ToString(); //"立即开始";
                }
            }
        }
        private string _StartTimeString;
        public string StartTimeString { get { return _StartTimeString; } set { SetProperty(ref _StartTimeString, value); } }

        //盘中转仓

        private SymbolInfoBase _NewSymbolInfo;
        /// <summary>
        /// Target contract; when it is set, SetDescription takes its Symbol as leg B.
        /// </summary>
        public SymbolInfoBase NewSymbolInfo { get { return _NewSymbolInfo; } set { SetProperty(ref _NewSymbolInfo, value); } }

        /// <summary>
        /// Name of the spread last defined by EditSpread(string); SendOrder reads it right after
        /// that call as the order symbol.
        /// </summary>
        private string SpreadSymbol = "";

        /// <summary>
        /// SymbolA is the source contract after ConvertFromHOT and SymbolB the target; both are
        /// also the symbols currently subscribed for quotes.
        /// </summary>
        private string SymbolA = "";

        private string SymbolB = "";

        /// <summary>
        /// Set by SetDescription by comparing the month parts of the two symbols; while it is 0,
        /// SetPriceVolume changes nothing.
        /// </summary>
        private int MonthType = 0;//0-无 1-近月转远月 2-远月转近月

        private Visibility _NearToFarVisibility = Visibility.Collapsed;
        /// <summary>
        /// Only one of the two direction hints is shown once MonthType is 1 or 2; both are hidden
        /// for 0.
        /// </summary>
        public Visibility NearToFarVisibility { get { return _NearToFarVisibility; } set { SetProperty(ref _NearToFarVisibility, value); } }

        private Visibility _FarToNearVisibility = Visibility.Collapsed;
        public Visibility FarToNearVisibility { get { return _FarToNearVisibility; } set { SetProperty(ref _FarToNearVisibility, value); } }

        private Visibility _BuyVisibility = Visibility.Collapsed;
        /// <summary>
        /// SetDescription sets the buy/sell pairs opposite for the two legs: a short source is
        /// bought back while the target is sold, and the reverse for a long.
        /// </summary>
        public Visibility BuyVisibility { get { return _BuyVisibility; } set { SetProperty(ref _BuyVisibility, value); } }

        private Visibility _SellVisibility = Visibility.Collapsed;
        public Visibility SellVisibility { get { return _SellVisibility; } set { SetProperty(ref _SellVisibility, value); } }

        private Visibility _NewBuyVisibility = Visibility.Collapsed;
        public Visibility NewBuyVisibility { get { return _NewBuyVisibility; } set { SetProperty(ref _NewBuyVisibility, value); } }

        private Visibility _NewSellVisibility = Visibility.Collapsed;
        public Visibility NewSellVisibility { get { return _NewSellVisibility; } set { SetProperty(ref _NewSellVisibility, value); } }

        private Visibility _DescriptionVisibility = Visibility.Collapsed;
        /// <summary>
        /// Each description block is shown only once SetDescription finds its leg: the source once
        /// a position is selected, the target once NewSymbolInfo is set.
        /// </summary>
        public Visibility DescriptionVisibility { get { return _DescriptionVisibility; } set { SetProperty(ref _DescriptionVisibility, value); } }

        private Visibility _NewDescriptionVisibility = Visibility.Collapsed;
        public Visibility NewDescriptionVisibility { get { return _NewDescriptionVisibility; } set { SetProperty(ref _NewDescriptionVisibility, value); } }


        //转仓方式；1-市价 2-对价
        private Visibility _OrderType1Visibility = Visibility.Visible;
        /// <summary>
        /// Exactly one of the two order-type panels is visible, and OrderTypeIndex decides which.
        /// </summary>
        public Visibility OrderType1Visibility { get { return _OrderType1Visibility; } set { SetProperty(ref _OrderType1Visibility, value); } }
        private Visibility _OrderType2Visibility = Visibility.Collapsed;
        public Visibility OrderType2Visibility { get { return _OrderType2Visibility; } set { SetProperty(ref _OrderType2Visibility, value); } }

        //转仓价格手
        private decimal _Price;
        /// <summary>
        /// Price and Volume show the current spread of the two legs as computed in SetPriceVolume;
        /// SetDescription resets both to 0 when both legs are known.
        /// </summary>
        public decimal Price { get { return _Price; } set { SetProperty(ref _Price, value); } }
        private int _Volume;
        public int Volume { get { return _Volume; } set { SetProperty(ref _Volume, value); } }

        //委托频率 单位秒
        private int _Interval;
        private Visibility _OrderIntervalVisibility = Visibility.Visible;
        /// <summary>
        /// Seconds between orders for the first roll type; SendOrder multiplies it by 1000 and
        /// sends it only when positive.
        /// </summary>
        public int Interval { get { return _Interval; } set { SetProperty(ref _Interval, value); } }
        public Visibility OrderIntervalVisibility { get { return _OrderIntervalVisibility; } set { SetProperty(ref _OrderIntervalVisibility, value); } }
        private decimal _OrderDiff;
        private Visibility _OrderDiffVisibility = Visibility.Collapsed;
        /// <summary>
        /// Price difference used by the second roll type; SendOrder sends it both as the price text
        /// and as TransferBasis.
        /// </summary>
        public decimal OrderDiff { get { return _OrderDiff; } set { SetProperty(ref _OrderDiff, value); } }
        public Visibility OrderDiffVisibility { get { return _OrderDiffVisibility; } set { SetProperty(ref _OrderDiffVisibility, value); } }

        //转仓方式索引 0-市价 1-对价
        private int _OrderTypeIndex = 0;
        /// <summary>
        /// Index 0 shows the interval field and hides the difference field, and any other index
        /// does the opposite; SendOrder sends this index plus one as TransferPosType.
        /// </summary>
        public int OrderTypeIndex
        {
            get { return _OrderTypeIndex; }
            set
            {
                SetProperty(ref _OrderTypeIndex, value);
                if (_OrderTypeIndex == 0)
                {
                    OrderType1Visibility = System.Windows.Visibility.Visible;
                    OrderType2Visibility = System.Windows.Visibility.Collapsed;

                    OrderIntervalVisibility = System.Windows.Visibility.Visible;
                    OrderDiffVisibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    OrderType1Visibility = System.Windows.Visibility.Collapsed;
                    OrderType2Visibility = System.Windows.Visibility.Visible;

                    OrderIntervalVisibility = System.Windows.Visibility.Collapsed;
                    OrderDiffVisibility = System.Windows.Visibility.Visible;
                }
            }
        }

        //最大下单量
        private int _OrderLimit;
        /// <summary>
        /// Sent as MaxOrderQty only when greater than zero; otherwise the order carries no such
        /// limit.
        /// </summary>
        public int OrderLimit { get { return _OrderLimit; } set { SetProperty(ref _OrderLimit, value); } }

        //追价次数
        private int _ChaseTick;
        private int _ChaseTimes;
        private int _ChaseInterval = 1;
        /// <summary>
        /// ChaseTick and ChaseInterval build the chase string of both legs in EditSpread(string);
        /// ChaseTimes goes onto the order itself in SendOrder.
        /// </summary>
        public int ChaseTick { get { return _ChaseTick; } set { SetProperty(ref _ChaseTick, value); } }
        public int ChaseTimes { get { return _ChaseTimes; } set { SetProperty(ref _ChaseTimes, value); } }
        public int ChaseInterval { get { return _ChaseInterval; } set { SetProperty(ref _ChaseInterval, value); } }

        //Time In Force
        private int _TimeInForceIndex = 1;
        private int _NewTimeInForceIndex = 1;

        private Visibility _RODVisibility = Visibility.Visible;
        private Visibility _IOCVisibility = Visibility.Visible;
        private Visibility _FOKVisibility = Visibility.Visible;
        private Visibility _NewRODVisibility = Visibility.Visible;
        private Visibility _NewIOCVisibility = Visibility.Visible;
        private Visibility _NewFOKVisibility = Visibility.Visible;

        private string _SideString = "";
        private string _NewSideString = "";

        /// <summary>
        /// Passed unchanged as TimeInForceA and TimeInForceB in EditSpread(string).
        /// </summary>
        public int TimeInForceIndex { get { return _TimeInForceIndex; }set { SetProperty(ref _TimeInForceIndex, value); } }
        public int NewTimeInForceIndex { get { return _NewTimeInForceIndex; } set { SetProperty(ref _NewTimeInForceIndex, value); } }

        /// <summary>
        /// SetDescription first shows all three choices, then hides those the account service does
        /// not list for LIMIT orders.
        /// </summary>
        public Visibility RODVisibility { get { return _RODVisibility; }set { SetProperty(ref _RODVisibility, value); } }
        public Visibility IOCVisibility { get { return _IOCVisibility; }set { SetProperty(ref _IOCVisibility, value); } }
        public Visibility FOKVisibility { get { return _FOKVisibility; }set { SetProperty(ref _FOKVisibility, value); } }
        public Visibility NewRODVisibility { get { return _NewRODVisibility; } set { SetProperty(ref _NewRODVisibility, value); } }
        public Visibility NewIOCVisibility { get { return _NewIOCVisibility; } set { SetProperty(ref _NewIOCVisibility, value); } }
        public Visibility NewFOKVisibility { get { return _NewFOKVisibility; } set { SetProperty(ref _NewFOKVisibility, value); } }

        /// <summary>
        /// Localized buy or sell text for each leg, filled by SetDescription.
        /// </summary>
        public string SideString { get { return _SideString; } set { SetProperty(ref _SideString, value); } }
        public string NewSideString { get { return _NewSideString; } set { SetProperty(ref _NewSideString, value); } }

        //内部变量
        private decimal BidA = 0;
        /// <summary>
        /// Latest bid and ask of legs A and B from QuoteService_OnQuoteData; a zero value means no
        /// usable quote yet and makes SetPriceVolume skip that price.
        /// </summary>
        private decimal BidB = 0;
        private decimal AskA = 0;
        private decimal AskB = 0;

        /// <summary>
        /// Latest bid and ask sizes of each leg, used only for the Volume figure.
        /// </summary>
        private int BidVolumeA = 0;
        private int BidVolumeB = 0;
        private int AskVolumeA = 0;
        private int AskVolumeB = 0;

        /// <summary>
        /// One lock object per bound collection, registered with WPF in the constructor.
        /// </summary>
        private readonly object uiThreadLockObject1 = new object();
        private readonly object uiThreadLockObject2 = new object();
        private readonly object uiThreadLockObject3 = new object();
        private readonly object uiThreadLockObject4 = new object();

        /// <summary>
        /// Remembers which position sides are already in PositionList, keyed as the real symbol
        /// plus "+" for long or "-" for short. It changes at once in OrderService_OnPosition, while
        /// the matching PositionList change is posted to the dispatcher and runs later.
        /// </summary>
        private List<String> list_position_symbol = new List<string>();

        /// <summary>
        /// EnableCollectionSynchronization lets WPF bindings accept changes to these collections
        /// made off the UI thread, each collection guarded by its own lock object.
        /// </summary>
        public PositionTransViewModel()
        {
            TradingAccountList = new ObservableCollection<ComboBoxItem>();
            BindingOperations.EnableCollectionSynchronization(TradingAccountList, uiThreadLockObject1);
            PositionList = new ObservableCollection<ComboBoxItem>();
            BindingOperations.EnableCollectionSynchronization(PositionList, uiThreadLockObject2);

            NewTradingAccountList = new ObservableCollection<ComboBoxItem>();
            BindingOperations.EnableCollectionSynchronization(NewTradingAccountList, uiThreadLockObject3);
            NewPositionList = new ObservableCollection<ComboBoxItem>();
            BindingOperations.EnableCollectionSynchronization(NewPositionList, uiThreadLockObject4);
        }

        /// <summary>
        /// The handlers added here are removed again in UnSetService.
        /// </summary>
        public void SetService()
        {
            // Handlers are attached before SetAccount runs, so position replies that its account
            // selection can trigger reach OrderService_OnPosition.
            orderService.OnAccountUpdate += OrderService_OnAccountUpdate;
            orderService.OnPosition += this.OrderService_OnPosition;
            orderService.OnPositionRemove += OrderService_OnPositionRemove;

            quoteService.OnQuoteData += QuoteService_OnQuoteData;

            SetAccount();
        }

        public void UnSetService()
        {
            orderService.OnAccountUpdate -= OrderService_OnAccountUpdate;
            orderService.OnPosition -= this.OrderService_OnPosition;
            orderService.OnPositionRemove -= OrderService_OnPositionRemove;

            quoteService.OnQuoteData -= QuoteService_OnQuoteData;
        }

        private void OrderService_OnPositionRemove(string arg1, string arg2, string arg3, List<string> arg4)
        {
        }

        /// <summary>
        /// Keeps PositionList in step with the source account's positions. Each call adds,
        /// refreshes or removes the long and short entries of one symbol, then fixes the selection
        /// and refreshes the quantity figures.
        /// </summary>
        private void OrderService_OnPosition(Position position, string txid, bool isLast)
        {
            try
            {
                // Positions may come for any account; only symbols starting with TC.F that belong
                // to the selected broker and account are used.
                if (SelectTradingAccount == null) return;
                if (position.Symbol.StartsWith("TC.F"))
                {
                    if (position.BrokerID == SelectTradingAccount.BrokerId && position.AccountID == SelectTradingAccount.AccountId)
                    {
                        // HOT or HOT2 symbols are resolved to their real symbol first, so the
                        // cache key matches what SetDescription later subscribes.
                        string strSymbol = ConvertFromHOT(position.Symbol);
                        SymbolInfoBase symbolInfo = symbolInfoService.GetSymbolInfo(strSymbol);
                        if (symbolInfo != null)
                        {
                            // The same text is both the visible label and the lookup key for later
                            // refreshes and removals, so two positions with the same exchange code
                            // and short name share one entry.
                            String key_long = symbolInfo.ExchangeInfo.Code + "-" + symbolInfo.ShortName + "-" + Func.GetResource("PositionTrans.Long", "多头").ToString();
                            String key_short = symbolInfo.ExchangeInfo.Code + "-" + symbolInfo.ShortName + "-" + Func.GetResource("PositionTrans.Short", "空头").ToString();

                            // Worked case: LongAvailable 5 with no "X+" in the cache adds a new
                            // long item; a later event with 3 only swaps its Tag; a later event
                            // with 0 removes both the cache key and the item.
                            if (position.LongAvailable > 0)
                            {
                                if (!list_position_symbol.Contains(strSymbol + "+"))
                                {
                                    list_position_symbol.Add(strSymbol + "+");
                                    // The item is created inside the dispatcher call, so it
                                    // belongs to the UI thread that owns the combo box.
                                    view.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                        new ThreadStart(delegate
                                        {
                                            ComboBoxItem mi = new ComboBoxItem();
                                            mi.Tag = position;
                                            mi.Content = key_long;//"平仓 多头";
                                            PositionList.Add(mi);
                                        }));
                                }
                                else
                                {
                                    view.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                        new ThreadStart(delegate
                                        {
                                            foreach (ComboBoxItem mi in PositionList)
                                            {
                                                if (mi.Content.ToString() == key_long)
                                                {
                                                    // Replacing only the Tag refreshes the quantities
                                                    // read below without moving the item in the list.
                                                    mi.Tag = position;
                                                    break;
                                                }
                                            }
                                        }));
                                }
                            }
                            else
                            {
                                if (list_position_symbol.Contains(strSymbol + "+"))
                                {
                                    list_position_symbol.Remove(strSymbol + "+");
                                    view.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                      new ThreadStart(delegate
                                      {
                                          // The loop walks a copy, because removing from the
                                          // collection being enumerated would throw.
                                          foreach (ComboBoxItem mi in PositionList.Cast<ComboBoxItem>().ToList())
                                          {
                                              if (mi.Content.ToString() == key_long)
                                              {
                                                  PositionList.Remove(mi);
                                                  break;
                                              }
                                          }
                                      }));
                                }
                            }
                            if (position.ShortAvailable > 0)
                            {
                                if (!list_position_symbol.Contains(strSymbol + "-"))
                                {
                                    list_position_symbol.Add(strSymbol + "-");
                                    view.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                   new ThreadStart(delegate
                                   {
                                       ComboBoxItem mi = new ComboBoxItem();
                                       mi.Tag = position;
                                       mi.Content = key_short;//"平仓 空头";
                                       PositionList.Add(mi);
                                   }));
                                }
                                else
                                {
                                    view.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                        new ThreadStart(delegate
                                        {
                                            foreach (ComboBoxItem mi in PositionList)
                                            {
                                                if (mi.Content.ToString() == key_short)
                                                {
                                                    mi.Tag = position;
                                                    break;
                                                }
                                            }
                                        }));
                                }
                            }
                            else
                            {
                                if (list_position_symbol.Contains(strSymbol + "-"))
                                {
                                    list_position_symbol.Remove(strSymbol + "-");
                                    view.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                   new ThreadStart(delegate
                                   {
                                       foreach (ComboBoxItem mi in PositionList.Cast<ComboBoxItem>().ToList())
                                       {
                                           if (mi.Content.ToString() == key_short)
                                           {
                                               PositionList.Remove(mi);
                                               break;
                                           }
                                       }
                                   }));
                                }
                            }

                            // Posted after the add and remove calls above at the same priority,
                            // and the dispatcher runs those in order, so this block sees the list
                            // already changed.
                            view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                // Picks the first entry when something is listed but nothing is
                                // chosen.
                                if (PositionList.Count > 0 && PositionIndex < 0)
                                {
                                    PositionIndex = 0;
                                }
                                if (PositionIndex >= 0)
                                {
                                    ComboBoxItem mi = PositionList[PositionIndex];

                                    Position p = (mi.Tag as Position);
                                    // The side is read back from the label text, so the localized
                                    // long word must not also appear in the short label.
                                    if (mi.Content.ToString().Contains(Func.GetResource("PositionTrans.Long", "多头").ToString()))
                                    {
                                        QtyType = 1;
                                        SumQty = p.SumLongQty;
                                        AvailableQty = p.LongAvailable;
                                    }
                                    else
                                    {
                                        QtyType = 2;
                                        SumQty = p.SumShortQty;
                                        AvailableQty = p.ShortAvailable;
                                    }
                                }
                            }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the event is dropped; the handler stays attached for later
                // events.
                commonLogs.Error(this, ex);
            }
        }

        private void OrderService_OnAccountUpdate()
        {
            // The rebuild is posted to the dispatcher because SetAccount clears and refills
            // collections bound to the view.
            view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                SetAccount();
            }));
        }

        /// <summary>
        /// Rebuilds both account lists from orderService.GetTradingAccount, keeping only
        /// default-group accounts whose AccountType contains "F", and restores each selection by
        /// broker id and account id.
        /// </summary>
        public void SetAccount()
        {
            try
            {
                TradingAccountList.Clear();
                NewTradingAccountList.Clear();
                List<TradingAccount> list_account = orderService.GetTradingAccount();
                foreach (TradingAccount account in list_account)
                {
                    if (account.AccountGroupType == AccountGroupType.Default)
                    {
                        if (account.AccountType.Contains("F"))
                        {
                            // Two separate items are made because a WPF element can have only one
                            // parent, so one item cannot sit in both combo boxes.
                            ComboBoxItem mi = new ComboBoxItem();
                            mi.Tag = account;
                            mi.Content = account.DisplayName;
                            TradingAccountList.Add(mi);

                            mi = new ComboBoxItem();
                            mi.Tag = account;
                            mi.Content = account.DisplayName;
                            NewTradingAccountList.Add(mi);
                            if (SelectTradingAccount == null)
                            {
                                // The first qualifying account becomes the source when none is
                                // chosen; its setter then clears the cache and queries positions.
                                // Index 0 is correct because that account was added first.
                                SelectTradingAccount = account;
                                TradingAccountIndex = 0;
                            }
                            else
                            {
                                if (SelectTradingAccount.BrokerId == account.BrokerId && SelectTradingAccount.AccountId == account.AccountId)
                                {
                                    // Count - 1 is the index of the item just appended; for
                                    // example, a match on the third qualifying account gives 2.
                                    TradingAccountIndex = TradingAccountList.Count - 1;
                                }
                            }
                            if (NewSelectTradingAccount == null)
                            {
                                NewSelectTradingAccount = account;
                                NewTradingAccountIndex = 0;
                            }
                            else
                            {
                                if (NewSelectTradingAccount.BrokerId == account.BrokerId && NewSelectTradingAccount.AccountId == account.AccountId)
                                {
                                    // IndexOf(mi) finds the item just added, the same position
                                    // Count - 1 gives for the source list.
                                    NewTradingAccountIndex = NewTradingAccountList.IndexOf(mi);
                                }
                            }
                        }
                    }
                }
                // Fallback when no entry matched the previous selection and the index is still -1.
                if (TradingAccountIndex < 0 && TradingAccountList.Count > 0)
                {
                    TradingAccountIndex = 0;
                    SelectTradingAccount = TradingAccountList[0].Tag as TradingAccount;
                }
                if (NewTradingAccountIndex < 0 && NewTradingAccountList.Count > 0)
                {
                    NewTradingAccountIndex = 0;
                    NewSelectTradingAccount = NewTradingAccountList[0].Tag as TradingAccount;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Asks the order service for positions with all filters empty; results arrive through
        /// OrderService_OnPosition, which keeps only the selected account's positions. With no
        /// account chosen, the list is just emptied.
        /// </summary>
        private void QueryPosition()
        {
            PositionList.Clear();
            if (SelectTradingAccount != null)
            {
                orderService.QueryPosition("", "", "", null, "");
            }
        }


        #region 转仓说明
        /// <summary>
        /// Recomputes everything that depends on the chosen source position and target contract:
        /// leg sides, roll direction, quote subscriptions, the displayed spread and the allowed
        /// time-in-force choices. It first resets the direction and all time-in-force choices, so a
        /// missing input leaves them in that reset state.
        /// </summary>
        public void SetDescription()
        {
            try
            {
                MonthType = 0;
                NearToFarVisibility = Visibility.Collapsed;
                FarToNearVisibility = Visibility.Collapsed;
                DescriptionVisibility = Visibility.Collapsed;
                NewDescriptionVisibility = Visibility.Collapsed;
                RODVisibility = Visibility.Visible;
                IOCVisibility = Visibility.Visible;
                FOKVisibility = Visibility.Visible;
                NewRODVisibility = Visibility.Visible;
                NewIOCVisibility = Visibility.Visible;
                NewFOKVisibility = Visibility.Visible;

                String strSymbol = "";
                String strSymbol2 = "";

                int month = 0;
                int month2 = 0;

                if (PositionIndex >= 0)
                {
                    var mi = PositionList[PositionIndex];

                    // The side comes from the label: a short position is bought back on leg A and
                    // the target is sold on leg B; anything else is treated as long.
                    if (mi.Content.ToString().Contains(Func.GetResource("PositionTrans.Short", "空头").ToString()))
                    {
                        BuyVisibility = System.Windows.Visibility.Visible;
                        SellVisibility = System.Windows.Visibility.Collapsed;
                        NewBuyVisibility = System.Windows.Visibility.Collapsed;
                        NewSellVisibility = System.Windows.Visibility.Visible;
                        SideString = Func.GetResource("PositionTrans.Buy", "买入").ToString();
                        NewSideString = Func.GetResource("PositionTrans.Sell", "卖出").ToString();
                    }
                    else
                    {
                        BuyVisibility = System.Windows.Visibility.Collapsed;
                        SellVisibility = System.Windows.Visibility.Visible;
                        NewBuyVisibility = System.Windows.Visibility.Visible;
                        NewSellVisibility = System.Windows.Visibility.Collapsed;
                        SideString = Func.GetResource("PositionTrans.Sell", "卖出").ToString();
                        NewSideString = Func.GetResource("PositionTrans.Buy", "买入").ToString();
                    }

                    Position p = (mi.Tag as Position);
                    // Leg A is the real contract behind a HOT or HOT2 symbol, the same one used as
                    // the cache key in OrderService_OnPosition.
                    strSymbol = ConvertFromHOT(p.Symbol);
                    DescriptionVisibility = System.Windows.Visibility.Visible;
                }
                if (NewSymbolInfo != null)
                {
                    strSymbol2 = NewSymbolInfo.Symbol;
                    NewDescriptionVisibility = System.Windows.Visibility.Visible;
                }
                // Nothing below runs unless both legs are known, so the quotes, Price, Volume and
                // time-in-force choices keep their previous or reset values.
                if (!string.IsNullOrEmpty(strSymbol) && !string.IsNullOrEmpty(strSymbol2))
                {
                    // The fifth dot-separated part is the month: for a made-up
                    // "TC.F.EX.ABC.202406" it is 202406. A part that does not parse leaves the
                    // month at 0, and then MonthType stays 0.
                    String[] parts = strSymbol.Split('.');
                    if (parts.Length > 4)
                    {
                        int.TryParse(parts[4], out month);
                    }
                    parts = strSymbol2.Split('.');
                    if (parts.Length > 4)
                    {
                        int.TryParse(parts[4], out month2);
                    }
                    if (month > 0 && month2 > 0)
                    {
                        // Worked case: a source of 202409 and a target of 202406 give MonthType 2;
                        // a target month equal to or later than the source gives MonthType 1.
                        if (month > month2)//远月转近月
                        {
                            MonthType = 2;
                            NearToFarVisibility = System.Windows.Visibility.Collapsed;
                            FarToNearVisibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            MonthType = 1;
                            NearToFarVisibility = System.Windows.Visibility.Visible;
                            FarToNearVisibility = System.Windows.Visibility.Collapsed;
                        }

                        // EditSpread() drops the quote subscription of the previous spread symbol,
                        // if there is one.
                        EditSpread();
                    }
                    // Cleared so the display shows no old spread until quotes for the new legs
                    // arrive.
                    Price = 0;
                    Volume = 0;
                    // Subscriptions move only when a leg changes. The old leg is unsubscribed and
                    // its bid and ask are zeroed, so SetPriceVolume does not mix prices from two
                    // contracts.
                    if (this.SymbolA != strSymbol)
                    {
                        if (!String.IsNullOrEmpty(SymbolA))
                        {
                            BidA = 0;
                            AskA = 0;
                            quoteService.UnSubSymbol(SymbolA);
                        }
                     
                        SymbolA = strSymbol;
                        quoteService.SubSymbol(SymbolA);
                    }
                    if (this.SymbolB != strSymbol2)
                    {
                        if (!String.IsNullOrEmpty(SymbolB))
                        {
                            BidB = 0;
                            AskB = 0;
                            quoteService.UnSubSymbol(SymbolB);
                        }
                    
                        SymbolB = strSymbol2;
                        quoteService.SubSymbol(SymbolB);
                    }

                    // Recomputes at once from whatever quotes are already held.
                    SetPriceVolume();

                    if (!string.IsNullOrEmpty(SymbolA))
                    {
                        Dictionary<String, List<String>> map_time_in_force = new Dictionary<string, List<string>>();
                        // The returned text is parsed as entries split by ';', each an order type
                        // and a comma list split by ':'. For example "LIMIT:ROD,IOC;MARKET:IOC"
                        // maps LIMIT to ROD and IOC, so FOK is hidden. Empty entries are skipped;
                        // an entry without ':' makes arr[1] throw, which the outer catch logs.
                        String strTimeInForce = accountService.GetTimeInForce(SelectTradingAccount, SymbolA, 0);
                        foreach(var s in strTimeInForce.Split(';'))
                        {
                            if(s!="")
                            {
                                String[] arr = s.Split(':');
                                List<String> order_types = arr[1].Split(',').ToList();
                                map_time_in_force[arr[0]] = order_types;
                            }
                        }
                        // Only the LIMIT entry is checked; without it, all three choices stay
                        // visible from the reset.
                        if(map_time_in_force.ContainsKey("LIMIT"))
                        {
                            if (map_time_in_force["LIMIT"].Contains("ROD"))
                            {
                                RODVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                RODVisibility = System.Windows.Visibility.Collapsed;
                            }
                            if (map_time_in_force["LIMIT"].Contains("IOC"))
                            {
                                IOCVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                IOCVisibility = System.Windows.Visibility.Collapsed;
                            }
                            if (map_time_in_force["LIMIT"].Contains("FOK"))
                            {
                                FOKVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                FOKVisibility = System.Windows.Visibility.Collapsed;
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(SymbolB))
                    {
                        Dictionary<String, List<String>> map_time_in_force = new Dictionary<string, List<string>>();
                        // Same parsing for leg B, but asked for the target account, which may
                        // allow different choices.
                        String strTimeInForce = accountService.GetTimeInForce(NewSelectTradingAccount, SymbolB, 0);
                        foreach (var s in strTimeInForce.Split(';'))
                        {
                            if (s != "")
                            {
                                String[] arr = s.Split(':');
                                List<String> order_types = arr[1].Split(',').ToList();
                                map_time_in_force[arr[0]] = order_types;
                            }
                        }
                        if (map_time_in_force.ContainsKey("LIMIT"))
                        {
                            if (map_time_in_force["LIMIT"].Contains("ROD"))
                            {
                                NewRODVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                NewRODVisibility = System.Windows.Visibility.Collapsed;
                            }
                            if (map_time_in_force["LIMIT"].Contains("IOC"))
                            {
                                NewIOCVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                NewIOCVisibility = System.Windows.Visibility.Collapsed;
                            }
                            if (map_time_in_force["LIMIT"].Contains("FOK"))
                            {
                                NewFOKVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                NewFOKVisibility = System.Windows.Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Unsubscribes quotes for the spread symbol last set by EditSpread(string); with none set,
        /// it does nothing.
        /// </summary>
        public void EditSpread()
        {
            if (!string.IsNullOrEmpty(SpreadSymbol))
            {
                quoteService.UnSubSymbol(SpreadSymbol);
            }
        }

        /// <summary>
        /// Offers every other listed month of the source contract as a target. The month part of
        /// the real source symbol is swapped for each entry of ClassTypeInfo.MonthList, skipping
        /// "0" and the current month.
        /// </summary>
        public void SetNewPositionList()
        {
            try
            {
                NewPositionList.Clear();
                if (PositionIndex >= 0)
                {
                    var mi = PositionList[PositionIndex];

                    Position p = (mi.Tag as Position);
                    string strSymbol = ConvertFromHOT(p.Symbol);
                    // When no symbol info is found, the member access further down throws and the
                    // catch logs it, leaving NewPositionList empty.
                    SymbolInfoBase symbolInfo = symbolInfoService.GetSymbolInfo(strSymbol);
                    string[] parts = strSymbol.Split('.');
                    string strMonth = "";
                    if (parts.Length > 4)
                    {
                        strMonth = parts[4];
                    }

                    // A symbol with fewer than five dot-separated parts has no month and yields no
                    // targets.
                    if (!string.IsNullOrEmpty(strMonth))
                    {
                        foreach (string month in symbolInfo.ClassTypeInfo.MonthList)
                        {
                            // int.Parse throws on a non-numeric entry; the catch then keeps only
                            // the items added so far.
                            if (int.Parse(month) != 0)
                            {
                                if (month != strMonth)
                                {
                                    ComboBoxItem new_mi = new ComboBoxItem();
                                    // Example: source "TC.F.EX.ABC.202406" and month 202409 give
                                    // "TC.F.EX.ABC.202409"; every occurrence of the dotted month
                                    // text is replaced.
                                    string strNewSymbol = strSymbol.Replace("." + strMonth, "."+month);
                                    SymbolInfoBase new_symbolInfo = symbolInfoService.GetSymbolInfo(strNewSymbol);
                                    // Months the symbol service does not know are left out.
                                    if (new_symbolInfo != null)
                                    {
                                        new_mi.Tag = new_symbolInfo;
                                        new_mi.Content = new_symbolInfo.ExchangeInfo.Code + "-" + new_symbolInfo.ShortName;
                                        NewPositionList.Add(new_mi);
                                    }
                                }
                            }
                        }
                    }
                }
                // Selects the first target only when none is chosen; an existing index is kept as
                // it is.
                if (NewPositionList.Count > 0 && NewPositionIndex < 0)
                {
                    NewPositionIndex = 0;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        #endregion
        /// <summary>
        /// Records which alias the last ConvertFromHOT call resolved: 0 for none, 1 for HOT, 2 for
        /// HOT2. Each call overwrites it.
        /// </summary>
        private int IsHOT = 0;

        /// <summary>
        /// Returns the input unchanged unless its fifth dot-separated part is exactly HOT or HOT2;
        /// in those cases it returns the HotMonth or HotMonth2 symbol from Util.GetInstrumentInfo.
        /// </summary>
        public String ConvertFromHOT(String strSymbol)
        {
            String strRealSymbol = strSymbol;
            IsHOT = 0;
            string[] parts = strSymbol.Split('.');
            if (parts.Length > 4)
            {
                if (parts[4] == "HOT")
                {
                    IsHOT = 1;
                    strRealSymbol = Util.GetInstrumentInfo(strSymbol).HotMonth;
                }
                else if (parts[4] == "HOT2")
                {
                    IsHOT = 2;
                    strRealSymbol = Util.GetInstrumentInfo(strSymbol).HotMonth2;
                }
            }
            return strRealSymbol;
        }

        /// <summary>
        /// Formula text that SetPriceVolume picks from MonthType and EditSpread(string) copies into
        /// the spread setting; it stays empty while MonthType is 0.
        /// </summary>
        private string formula = "";

        /// <summary>
        /// Keeps only quotes for the two legs. Bid or ask text that fails to parse sets that value
        /// to 0, which SetPriceVolume treats as missing.
        /// </summary>
        private void QuoteService_OnQuoteData(string symbol, QuoteData quote)
        {
            try
            {
                if (symbol == SymbolA || symbol == SymbolB)
                {
                    if (symbol == SymbolA)
                    {
                        Decimal.TryParse(quote.BidString, out BidA);
                        Decimal.TryParse(quote.AskString, out AskA);
                        BidVolumeA = quote.BidVolume;
                        AskVolumeA = quote.AskVolume;
                    }
                    if (symbol == SymbolB)
                    {
                        Decimal.TryParse(quote.BidString, out BidB);
                        Decimal.TryParse(quote.AskString, out AskB);
                        BidVolumeB = quote.BidVolume;
                        AskVolumeB = quote.AskVolume;
                    }
                    SetPriceVolume();
                }
            }catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Computes the displayed spread from the side each leg would trade at. Closing a long
        /// sells A at its bid and buys B at its ask; closing a short buys A at its ask and sells B
        /// at its bid. Price and Volume change only when both needed values are positive, so a
        /// one-sided book keeps the previous figures.
        /// </summary>
        private void SetPriceVolume()
        {
            try
            {
                if (MonthType == 1)//近月转远月
                {
                    if (QtyType == 1)
                    {
                        formula = "A.Price-B.Price";
                        // Example: BidA 100.5 and AskB 102 give Price -1.5; BidVolumeA 30 and
                        // AskVolumeB 12 give Volume 18.
                        if (BidA > 0 && AskB > 0)
                        {
                            Price = BidA - AskB;
                        }
                        if (BidVolumeA > 0 && AskVolumeB > 0)
                        {
                            Volume = BidVolumeA - AskVolumeB;
                        }
                    }
                    else
                    {
                        formula = "A.Price-B.Price";
                        if (AskA > 0 && BidB > 0)
                        {
                            // Example: AskA 101 and BidB 99.5 give Price 1.5.
                            Price = AskA - BidB;
                        }
                        if (AskVolumeA > 0 && BidVolumeB > 0)
                        {
                            Volume = AskVolumeA - BidVolumeB;
                        }
                    }
                }
                else if (MonthType == 2)//远月转近月
                {
                    if (QtyType == 1)
                    {
                        formula = "B.Price-A.Price";
                        // This checks BidA and AskB but computes AskB - BidA, the same pair just
                        // in the other order.
                        if (BidA > 0 && AskB > 0)
                        {
                            // With BidA 100.5 and AskB 102 this gives 1.5, the sign opposite to
                            // the near-to-far case.
                            Price = AskB - BidA;
                        }
                        if (BidVolumeA > 0 && AskVolumeB > 0)
                        {
                            Volume = AskVolumeB - BidVolumeA;
                        }
                    }
                    else
                    {
                        formula = "B.Price-A.Price";
                        if (AskA > 0 && BidB > 0)
                        {
                            // Example: AskA 101 and BidB 99.5 give Price -1.5.
                            Price = BidB - AskA;
                        }
                        if (AskVolumeA > 0 && BidVolumeB > 0)
                        {
                            Volume = BidVolumeB - AskVolumeA;
                        }
                    }
                }
            }catch(Exception ex)
            {
                commonLogs.Error(this,ex);
            }
        }

        /// <summary>
        /// Registers the spread definition that the order from SendOrder refers to. Leg A is the
        /// source account and contract and leg B the target, both with multiplier 1 and the same
        /// chase setting. It also sets SpreadSymbol, which SendOrder reads next.
        /// </summary>
        private void EditSpread(String guid)
        {
            try
            {
                // The id from SendOrder makes every roll a new spread symbol: the fixed prefix
                // followed by at most 22 id characters.
                SpreadSymbol = "TC.SP.Algo.PositionTrans." + guid;
                SpreadSetting svo = new SpreadSetting();
                svo.Symbol = SpreadSymbol;
                svo.SymbolName = guid;
                commonLogs.Debug(this, "[EditSpread] Symbol=" + svo.Symbol);
                commonLogs.Debug(this, "[EditSpread] SymbolName=" + svo.SymbolName);

                // Accounts are written as broker id and account id joined by '-'; both accounts
                // must be non-null, which SendOrder checks before calling.
                svo.AccountA = SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId;
                svo.SymbolA = SymbolA;
                svo.MultiplierA = 1;
                // Leg A takes the opposite side of the held position and leg B the held side: a
                // long (QtyType 1) gives SideA 2 and SideB 1, in the same order as the Sell and
                // Buy texts SetDescription shows for the two legs.
                svo.SideA = QtyType == 1 ? 2 : 1;
                svo.TimeInForceA = TimeInForceIndex;
                // Example: ChaseTick 2 and ChaseInterval 1 give "2|x|1|L".
                svo.ChasePriceA = ChaseTick.ToString()+"|x|"+ChaseInterval.ToString()+"|L";
                commonLogs.Debug(this, String.Format("[EditSpread] SymbolA={0} AccountA={1} MultiplierA={2} SideA={3} RatioA={4} ActiveA={5} TimeInForceA={6} ChasePriceA={7}", svo.SymbolA, svo.AccountA, svo.MultiplierA, svo.SideA, svo.RatioA, svo.ActiveA, svo.TimeInForceA, svo.ChasePriceA));
                svo.AccountB = NewSelectTradingAccount.BrokerId + "-" + NewSelectTradingAccount.AccountId;
                svo.SymbolB = SymbolB;
                svo.MultiplierB = 1;
                svo.SideB = QtyType;
                svo.TimeInForceB = NewTimeInForceIndex;
                svo.ChasePriceB = ChaseTick.ToString() + "|x|" + ChaseInterval.ToString() + "|L";
                commonLogs.Debug(this, String.Format("[EditSpread] SymbolB={0} AccountB={1} MultiplierB={2} SideB={3} RatioB={4} ActiveB={5} TimeInForceB={6} ChasePriceB={7}", svo.SymbolB, svo.AccountB, svo.MultiplierB, svo.SideB, svo.RatioB, svo.ActiveB, svo.TimeInForceB, svo.ChasePriceB));

                svo.CalBidAsk = 1;
                svo.Formula = formula.Replace(" ","");
                svo.Order = 1;
                commonLogs.Debug(this, "[EditSpread] CalBidAsk=" + svo.CalBidAsk);
                commonLogs.Debug(this, "[EditSpread] Order=" + svo.Order);
                commonLogs.Debug(this, "[EditSpread] Storage=" + svo.Storage);
                commonLogs.Debug(this, "[EditSpread] Formula=" + svo.Formula);
                // Called before SendOrder builds its order, which uses the SpreadSymbol set above.
                greeksService.EditSpread(svo);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Checks the inputs, defines a fresh spread for the two legs, then submits one spread
        /// order that rolls Qty lots. It returns without sending or any message when an account, a
        /// leg symbol, a positive Qty or a QtyType of 1 or 2 is missing.
        /// </summary>
        public void SendOrder()
        {
            try
            {
                //账户为空
                if (SelectTradingAccount == null|| NewSelectTradingAccount == null) return;
                if (String.IsNullOrEmpty(SymbolA)|| String.IsNullOrEmpty(SymbolB)) return;
                if (Qty <= 0) return;
                if (QtyType != 1 && QtyType != 2) return;

                // A Guid's 16 bytes give 24 Base64 characters ending in "=="; removing '/', '+'
                // and '=' leaves at most 22 characters to use inside the spread symbol.
                string spreadGuid = Regex.Replace(Convert.ToBase64String(Guid.NewGuid().ToByteArray()), "[/+=]", "");

                //设置spread
                EditSpread(spreadGuid);
                //发送spread委托
                SpreadOrderData spreadOrder = new SpreadOrderData();
                spreadOrder.SpreadGuid = spreadGuid;
                spreadOrder.Symbol = SpreadSymbol;
                // The spread itself is always bought; the leg sides set in EditSpread(string)
                // decide what each contract does.
                spreadOrder.BSType = BSType.Buy;
                // OrderTypeIndex 0 sends 1, and 1 sends 2.
                spreadOrder.TransferPosType = OrderTypeIndex+1;
                if (OrderTypeIndex == 0)
                {
                    // First roll type: the price is the literal "HIT", and any positive interval
                    // is sent in milliseconds, so 3 seconds becomes 3000.
                    spreadOrder.Price = "HIT";

                    if (Interval > 0)
                    {
                        spreadOrder.OrderInterval = Interval * 1000;
                    }
                }
                else
                {
                    // Second roll type: the price difference is sent as text and as TransferBasis.
                    spreadOrder.Price = OrderDiff.ToString();
                    spreadOrder.TransferBasis = OrderDiff;
                }
                //追价次数
                spreadOrder.ChaseTimes = ChaseTimes;

                if (EnableStartTime)
                {
                    // Sent without separators, so 09:30:00 becomes "093000"; when EnableStartTime
                    // is off, no start time is set.
                    spreadOrder.StartTime = StartTime.ToString("HHmmss");
                }
                //转仓手数
                spreadOrder.OrderQty = Qty;
                //最大下单数
                if (OrderLimit > 0)
                {
                    spreadOrder.MaxOrderQty = OrderLimit;
                }
                // Broker and account ids go as separate fields here, not as the joined text used
                // in the spread definition.
                spreadOrder.BrokerA = SelectTradingAccount.BrokerId;
                spreadOrder.AccountA = SelectTradingAccount.AccountId;
                spreadOrder.BrokerB = NewSelectTradingAccount.BrokerId;
                spreadOrder.AccountB = NewSelectTradingAccount.AccountId;

                //设置两腿开平方向
                spreadOrder.SetExtraStr("PositionEffectA", "1");
                spreadOrder.SetExtraStr("PositionEffectB", "0");
                commonLogs.Debug(this, "[SendOrder] SpreadGuid=" + spreadGuid);
                this.orderService.SendSpreadOrder(spreadOrder);

                // Shown after the order is handed to the order service; an exception before this
                // point is logged instead, and no message appears.
                view.ShowMessage();
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
    }
}
