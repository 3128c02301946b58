/*
 * Runs a delta-hedging window for one option series. The exchange, class and month combos cascade
 * through their index setters into GetSymbols, which resets state and, on a new thread, builds the
 * strike rows, subscribes quotes and Greeks, resolves the underlying and refreshes accounts and
 * positions. Position, quote and Greeks callbacks write into cached dictionaries and bound row
 * objects, then signal calculations through ConcurrentQueue plus Worker pairs, so each Calc method
 * drains its queue and runs once per burst. Results chain through shared state: CalcPositionGreeks
 * fills plDatas[0], CalcOrderGreeks and CalcExpectDelta read it, and the ExpectDelta setter moves
 * the dial and re-signals SetHedgeSide. SendOrder turns the checked rows and combo settings into
 * OrderData sent through the second pair of accounts.
 */
using DeltaSpiritLevel.Views;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Data;
using System.Linq;
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;
using static TCoreAPI.Util;
using I4Framework;
using System.Threading;
using System.IO;
using Xceed.Wpf.Toolkit;

namespace DeltaSpiritLevel.ViewModels
{
    /// <summary>
    /// View model for one delta-hedging window. Option orders go through the first account pair and
    /// underlying orders through the second. Quote, Greeks and position callbacks arrive off the UI
    /// thread, so recalculations are signalled through queues and worker objects, and UI
    /// collections are changed only through view.sync.
    /// </summary>
    public class DeltaSpiritLevelViewModel : BindableBase
    {
        /// <summary>
        /// Point value of the option series, read from instrument field "6" of the first call that
        /// is not price-adjusted. It stays 0 until such a call is found, and underlying delta and
        /// dollar delta divide by or multiply with it.
        /// </summary>
        private decimal m_pointValue_option;

        /// <summary>
        /// Point value of the underlying. It is forced to 1 when missing or not positive, so the
        /// ratio m_pointValue_underlying / m_pointValue_option never has a zero numerator.
        /// </summary>
        public decimal m_pointValue_underlying;

        /// <summary>
        /// Services are read from the module's static properties when this object is constructed,
        /// and the fields are readonly, so this instance keeps the service objects the module
        /// exposed at that moment for its whole life.
        /// </summary>
        private readonly Puzzle.Predefine.Interfaces.Services.Order.IOrderService OrderService = DeltaSpiritLevelModule.OrderService;
        private readonly Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService QuoteService = DeltaSpiritLevelModule.QuoteService;
        private readonly Puzzle.Interfaces.Infrastructure.ICommonLogs commonLogs = DeltaSpiritLevelModule.CommonLogs;
        private readonly Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService SymbolInfoService = DeltaSpiritLevelModule.SymbolInfoService;
        private readonly Puzzle.Predefine.Interfaces.Services.Order.IAccountService AccountService = DeltaSpiritLevelModule.AccountService;

        /// <summary>
        /// Assigned from outside. Nearly every path uses it (view.sync, view.Dispatcher, the grids
        /// and the remembered codes such as m_exchange_code), so it has to be set before SetService
        /// or any index setter runs; otherwise those paths throw and only the catch blocks log it.
        /// </summary>
        public DeltaSpiritLevel.Views.DeltaSpiritLevelView view;
        /// <summary>
        /// Static, so every instance of this view model shares one global setting object.
        /// LeftDayString returns an empty string while it is null.
        /// </summary>
        public static Puzzle.Predefine.Interfaces.Services.IGobalSetting gobalSetting;

        /// <summary>
        /// Set once the exchange list has been filled. Later calls to GetExchangeList return at
        /// once, so a symbol-info refresh does not rebuild the exchange combo box.
        /// </summary>
        private bool bExchange;

        #region 持仓逐笔数据

        /// <summary>
        /// 整体盈亏与交易成本
        /// </summary>
        public ObservableCollection<PLData> plDatas = new ObservableCollection<PLData>();

        /// <summary>
        /// 整体Greeks
        /// </summary>
        public ObservableCollection<GreeksData> greeksDatas = new ObservableCollection<GreeksData>();

        /// <summary>
        /// 标的物行情数据
        /// </summary>
        public ObservableCollection<UnderlyingData> underlyingDatas = new ObservableCollection<UnderlyingData>();

        /// <summary>
        /// 价格逐笔数据
        /// </summary>
        public ObservableCollection<PriceData> priceDatas = new ObservableCollection<PriceData>();

        /// <summary>
        /// 买侧行情逐笔数据
        /// </summary>
        public ObservableCollection<OptionData> optionDatas_call = new ObservableCollection<OptionData>();

        /// <summary>
        /// 卖侧行情逐笔数据
        /// </summary>
        public ObservableCollection<OptionData> optionDatas_put = new ObservableCollection<OptionData>();

        /// <summary>
        /// 下单输出数据
        /// </summary>
        public ObservableCollection<DetailData> detailDatas = new ObservableCollection<DetailData>();



        /// <summary>
        /// Price-column rows keyed by strike. The key is the adjusted strike when a price
        /// adjustment applies, so lookups must use the same adjusted values as list_strike.
        /// </summary>
        public ConcurrentDictionary<decimal, PriceData> dict_priceData = new ConcurrentDictionary<decimal, PriceData>();

        /// <summary>
        /// Call and put rows keyed by the same strike keys as dict_priceData, so the price, call
        /// and put rows of one strike are found with one key. ChangeShowStrike builds its three
        /// parallel row lists from these and CalcExpectDelta walks their values.
        /// </summary>
        private ConcurrentDictionary<decimal, OptionData> dict_optionDataC = new ConcurrentDictionary<decimal, OptionData>();
        private ConcurrentDictionary<decimal, OptionData> dict_optionDataP = new ConcurrentDictionary<decimal, OptionData>();

        /// <summary>
        /// Every call and put row keyed by symbol. Quote and Greeks callbacks only update symbols
        /// found here, so quotes for unrelated symbols are ignored.
        /// </summary>
        public ConcurrentDictionary<string, OptionData> dict_symbol_data = new ConcurrentDictionary<string, OptionData>();


        #endregion

        #region 多线程编号锁

        /// <summary>
        /// Each lock object is handed to BindingOperations.EnableCollectionSynchronization in the
        /// constructor and is paired with exactly one bound collection, so changes to one combo
        /// list never wait on another.
        /// </summary>
        private readonly object uiThreadLockObject_Account1 = new object();
        private readonly object uiThreadLockObject_Account2 = new object();
        private readonly object uiThreadLockObject_Account1_2 = new object();
        private readonly object uiThreadLockObject_Account2_2 = new object();
        private readonly object uiThreadLockObject_Excahnge = new object();
        private readonly object uiThreadLockObject_ClassType = new object();
        private readonly object uiThreadLockObject_Month = new object();
        private readonly object uiThreadLockObject_OrderType1 = new object();
        private readonly object uiThreadLockObject_TimeInForce1 = new object();
        private readonly object uiThreadLockObject_PositionEffect1 = new object();
        private readonly object uiThreadLockObject_OrderType2 = new object();
        private readonly object uiThreadLockObject_TimeInForce2 = new object();
        private readonly object uiThreadLockObject_PositionEffect2 = new object();

        #endregion

        #region 持仓数据
        /// <summary>
        /// All positions ever reported, keyed "BrokerId-AccountId,Symbol". Each is stored before
        /// any filtering so that switching account, class or month can rebuild dict_position1 and
        /// dict_position2 from the cache without a new query.
        /// </summary>
        private ConcurrentDictionary<string, Position> dict_position_all = new ConcurrentDictionary<string, Position>();
        /// <summary>
        /// Option positions of TradingAccount1 keyed by symbol. Underlying positions never go here.
        /// </summary>
        private ConcurrentDictionary<string, Position> dict_position1 = new ConcurrentDictionary<string, Position>();
        /// <summary>
        /// Underlying positions of TradingAccount2 keyed by symbol. Only the symbol equal to
        /// m_underlying goes here.
        /// </summary>
        private ConcurrentDictionary<string, Position> dict_position2 = new ConcurrentDictionary<string, Position>();
        #endregion

        #region 标的物集合
        /// <summary>
        /// Symbols of the selected month: each call, its put made by replacing ".C." with ".P.",
        /// and the hedge underlying once it is known. Position filters test membership here.
        /// </summary>
        private List<string> list_symbol = new List<string>();
        /// <summary>
        /// Symbols currently subscribed for quotes and Greeks under this view's hash code. UnSubAll
        /// walks and clears it.
        /// </summary>
        private List<string> list_sub_symbol = new List<string>();
        #endregion

        #region 行权价格集合
        /// <summary>
        /// Strikes of the selected month, sorted ascending after loading. Indexes into it drive the
        /// visible window and the at-the-money search.
        /// </summary>
        private List<decimal> list_strike = new List<decimal>();
        /// <summary>
        /// Strike key to call symbol. Put symbols are never stored; everywhere they are derived by
        /// replacing ".C." with ".P." in the call symbol, so both sides of a strike stay tied to
        /// one entry.
        /// </summary>
        private ConcurrentDictionary<decimal, string> dict_strike_symbol = new ConcurrentDictionary<decimal, string>();
        #endregion

        #region 标的物
        /// <summary>
        /// First plain (not price-adjusted) call of the loaded series. It is the reference symbol
        /// for account-1 order types and position effects, and the TradingAccountIndex1_2 and
        /// TradingAccount1_2 setters rebuild those lists from it.
        /// </summary>
        private string m_symbol = "";
        /// <summary>
        /// Hedge underlying resolved by GetUnderlying. It selects which account-2 positions are
        /// kept, fills underlyingDatas[0], and is the symbol of underlying orders; it stays empty
        /// when no underlying could be resolved.
        /// </summary>
        public string m_underlying = "";
        /// <summary>
        /// Pricing underlying read from instrument field "Underlying.G". Only its trades set
        /// m_targetPrice, which drives the ATM search and every dollar Greek, and it may name a
        /// different symbol than m_underlying.
        /// </summary>
        private string m_underlying_G = "";
        #endregion

        #region 合约Greeks

        /// <summary>
        /// Per-symbol Greeks as long values scaled by 1e10. A missing Greek (long.MinValue) is
        /// stored as 0 so that position sums never add the sentinel.
        /// </summary>
        private ConcurrentDictionary<string, long> dict_symbol_delta = new ConcurrentDictionary<string, long>();
        /// <summary>
        /// Gamma, theta, vega and rho follow the same rule as delta: written per symbol by
        /// QuoteService_OnGreeksData and multiplied by net quantity in CalcPositionGreeks, with the
        /// sentinel replaced by 0.
        /// </summary>
        private ConcurrentDictionary<string, long> dict_symbol_gamma = new ConcurrentDictionary<string, long>();
        private ConcurrentDictionary<string, long> dict_symbol_theta = new ConcurrentDictionary<string, long>();
        private ConcurrentDictionary<string, long> dict_symbol_vega = new ConcurrentDictionary<string, long>();
        private ConcurrentDictionary<string, long> dict_symbol_rho = new ConcurrentDictionary<string, long>();

        #endregion

        #region 标的价格
        /// <summary>
        /// Last trade price of the pricing underlying (m_underlying_G) in real units, or
        /// long.MinValue until the first valid trade. Dollar Greeks are skipped while it is the
        /// sentinel.
        /// </summary>
        public decimal m_targetPrice = long.MinValue;

        /// <summary>
        /// Strike treated as at the money. long.MinValue means "not yet set"; SetATM uses that to
        /// detect the first placement.
        /// </summary>
        private decimal m_atmPrice = long.MinValue;

        /// <summary>
        /// Display text for each strike key. For adjusted SSE/SZSE contracts it is the raw strike
        /// followed by the adjustment marker; otherwise it is the plain strike.
        /// </summary>
        public ConcurrentDictionary<decimal, string> strike_strikePrice_map = new ConcurrentDictionary<decimal, string>();
        #endregion

        #region 勾选选中的合约
        /// <summary>
        /// Checked call and put rows, maintained only by SetCallPutCheck without duplicates.
        /// CalcOrderGreeks, SendOrder and SetDetailData take ToList copies of both lists and treat
        /// calls and puts alike after concatenating them.
        /// </summary>
        public List<OptionData> list_selected_call = new List<OptionData>();
        public List<OptionData> list_selected_put = new List<OptionData>();
        #endregion

        #region	使滚动条最滚到顶端
        /// <summary>
        /// True until the first Greeks update after a reload, which scrolls the call and put grids
        /// to the top once.
        /// </summary>
        private bool bSetScrollbar = true;
        #endregion
        #region	上次成交价
        /// <summary>
        /// Previous target price. SetATM and order Greeks are only re-run when the trade price
        /// actually changes.
        /// </summary>
        private decimal old_tradingPrice = long.MinValue;
        #endregion
        #region	价平类型	0价平 1平下1平

        /// <summary>
        /// 0 when the target price equals a strike, 1 when it lies between two strikes. Type 1
        /// widens the visible window by one strike on the upper side.
        /// </summary>
        public int atm_type = -1;

        /// <summary>
        /// Forces one scroll to the at-the-money row after each reload, even when the ATM strike
        /// does not change.
        /// </summary>
        public bool firstTimeGoATM = true;
        #endregion

        #region	合约分类和月份	

        /// <summary>
        /// "ClassCode,Month" of the last loaded series. GetSymbols returns early when the same pair
        /// is chosen again.
        /// </summary>
        private string m_classTypeCode_month = "";
        #endregion

        #region	信号队列
        /// <summary>
        /// Signal queues. Callers enqueue a token and wake a worker. The worker drains every
        /// pending token and runs the calculation once, so a burst of events costs one
        /// recalculation.
        /// </summary>
        private ConcurrentQueue<int> queue_ChangeShowStrike = new ConcurrentQueue<int>();
        /// <summary>
        /// One queue per calculation. Its Start method enqueues a token and wakes the worker, and
        /// the matching Calc method empties the queue before computing, so tokens carry no data and
        /// only their presence matters.
        /// </summary>
        private ConcurrentQueue<int> queue_CalcPositionQty = new ConcurrentQueue<int>();
        private ConcurrentQueue<int> queue_CalcPL = new ConcurrentQueue<int>();
        private ConcurrentQueue<int> queue_CalcPositionGreeks = new ConcurrentQueue<int>();
        private ConcurrentQueue<int> queue_CalcOrderGreeks = new ConcurrentQueue<int>();
        private ConcurrentQueue<int> queue_SetHedgeSide = new ConcurrentQueue<int>();
        private ConcurrentQueue<int> queue_CalcExpectDelta = new ConcurrentQueue<int>();

        #endregion

        /// <summary>
        /// Each worker is created by its Start method on the first signal and only resumed
        /// afterwards, so a field stays null until that calculation is first requested and then
        /// holds one worker for the life of this view model.
        /// </summary>
        private Worker_ChangeShowStrike worker_ChangeShowStrike;
        private Worker_CalcPositionQty worker_CalcPositionQty;
        private Worker_CalcPL worker_CalcPL;
        private Worker_CalcPositionGreeks worker_CalcPositionGreeks;
        private Worker_CalcOrderGreeks worker_CalcOrderGreeks;
        private Worker_SetHedgeSide worker_SetHedgeSide;
        private Worker_CalcExpectDelta worker_CalcExpectDelta;
        /// <summary>
        /// Created by the ExpectDelta setter rather than by a Start method, and resumed on each
        /// later real change of ExpectDelta.
        /// </summary>
        private Worker_ChangeAngle worker_ChangeAngle;


        //委托类型矩阵
        private Dictionary<string, List<string>> dict_orderTypeMatrix1 = new Dictionary<string, List<string>>();

        //委托类型矩阵
        private Dictionary<string, List<string>> dict_orderTypeMatrix2 = new Dictionary<string, List<string>>();


        #region 设定价平参考位置

        /// <summary>
        /// Price-adjustment marker read for adjusted SSE/SZSE contracts. When it is non-empty the
        /// adjustment toggle is shown.
        /// </summary>
        public string SetPRIADJ { get; set; } = "";
        /// <summary>
        /// Adjusted strikes. When ShowSetPRIADJ is false these strikes are skipped by SetATM and by
        /// the visible window.
        /// </summary>
        public List<decimal> list_SetPRIADJ_price { get; set; } = new List<decimal>();


        #endregion

        // 转盘动画时间(毫秒)
        private int animation_time = 100;
        // 转盘动画次数
        private int animation_frame = 10;

        // 转盘角度 
        private double _IndicatorAngle = 90;

        // 期望Delta
        private long _ExpectDelta = long.MinValue;


        // 角度队列
        private ConcurrentQueue<double> queue_angle = new ConcurrentQueue<double>();

        /// <summary>
        /// Each bound collection gets its own lock so WPF can accept changes from background
        /// threads. ListExchange and the other list properties are initialised by field
        /// initialisers, which run before this constructor, so they are non-null here.
        /// </summary>
        public DeltaSpiritLevelViewModel()
        {
            // The two account pairs are filled in step by GetAccountList: list 1_2 mirrors list 1
            // and list 2_2 mirrors list 2, so the same index names the same account in both lists
            // of a pair.
            TradingAccountList1 = new ObservableCollection<ComboBoxItem>();
            TradingAccountList2 = new ObservableCollection<ComboBoxItem>();
            TradingAccountList1_2 = new ObservableCollection<ComboBoxItem>();
            TradingAccountList2_2 = new ObservableCollection<ComboBoxItem>();

            // Registering each collection with its lock lets bound WPF controls accept Add, Remove
            // and Clear calls made from the worker and loading threads used throughout this class.
            BindingOperations.EnableCollectionSynchronization(TradingAccountList1, uiThreadLockObject_Account1);
            BindingOperations.EnableCollectionSynchronization(TradingAccountList2, uiThreadLockObject_Account2);

            BindingOperations.EnableCollectionSynchronization(TradingAccountList1_2, uiThreadLockObject_Account1_2);
            BindingOperations.EnableCollectionSynchronization(TradingAccountList2_2, uiThreadLockObject_Account2_2);

            // The exchange, class and month lists are cleared and filled from sync callbacks and
            // from the index setters, so they get the same registration as the account lists.
            BindingOperations.EnableCollectionSynchronization(ListExchange, uiThreadLockObject_Excahnge);
            BindingOperations.EnableCollectionSynchronization(ListClassType, uiThreadLockObject_ClassType);
            BindingOperations.EnableCollectionSynchronization(ListMonth, uiThreadLockObject_Month);

            // Order type, time-in-force and position-effect lists are rebuilt from posted sync
            // callbacks whenever an account or symbol changes, and they are registered for the
            // same reason.
            BindingOperations.EnableCollectionSynchronization(ListOrderType1, uiThreadLockObject_OrderType1);
            BindingOperations.EnableCollectionSynchronization(ListTimeInForce1, uiThreadLockObject_TimeInForce1);
            BindingOperations.EnableCollectionSynchronization(ListPositionEffect1, uiThreadLockObject_PositionEffect1);

            BindingOperations.EnableCollectionSynchronization(ListOrderType2, uiThreadLockObject_OrderType2);
            BindingOperations.EnableCollectionSynchronization(ListTimeInForce2, uiThreadLockObject_TimeInForce2);
            BindingOperations.EnableCollectionSynchronization(ListPositionEffect2, uiThreadLockObject_PositionEffect2);
        }

        #region 服务

        /// <summary>
        /// Unsubscribes market data and detaches every handler attached in SetService. It must
        /// mirror SetService, or callbacks keep reaching a closed view.
        /// </summary>
        public void UnsetService()
        {
            // Unsubscription runs on its own thread inside UnSubAll, so it may still be in
            // progress after this method has detached the handlers below.
            UnSubAll();

            // Each removal pairs with an addition in SetService. Removing a handler that was never
            // attached does nothing for a C# event, so calling this twice is harmless.
            OrderService.OnAccountUpdate -= OrderService_OnAccountUpdate;
            OrderService.OnPosition -= OrderService_OnPosition;
            OrderService.OnPositionRemove -= OrderService_OnPositionRemove;

            QuoteService.OnQuoteData -= QuoteService_OnQuoteData;
            QuoteService.OnGreeksData -= QuoteService_OnGreeksData;

            SymbolInfoService.SymbolInfoUpdate -= SymbolInfoService_SymbolInfoUpdate;
            QuoteService.OnSetTopic -= QuoteService_OnSetTopic;
        }

        /// <summary>
        /// Attaches handlers before triggering the first account and exchange loads, so updates
        /// raised during those loads are not missed.
        /// </summary>
        public void SetService ()
        {
            // Account and position events keep the account combos and the position caches current;
            // they are attached before the first account load below so no update is lost between
            // the two.
            OrderService.OnAccountUpdate += OrderService_OnAccountUpdate;
            OrderService.OnPosition += OrderService_OnPosition;
            OrderService.OnPositionRemove += OrderService_OnPositionRemove;

            // Quote and Greeks callbacks are filtered by symbol inside the handlers, so every
            // subscription made under this view's tag lands in the same two methods.
            QuoteService.OnQuoteData += QuoteService_OnQuoteData;
            QuoteService.OnGreeksData += QuoteService_OnGreeksData;

            // A symbol-info refresh retries the exchange load; once bExchange is set it returns at
            // once.
            SymbolInfoService.SymbolInfoUpdate += SymbolInfoService_SymbolInfoUpdate;
            QuoteService.OnSetTopic += QuoteService_OnSetTopic;

            
            // The two topics feed QuoteService_OnSetTopic, which refreshes display formatting.
            QuoteService.TopicSub("App_ShortDollarGreeks");
            // Both topic names are matched again in QuoteService_OnSetTopic, so adding a topic
            // here needs a matching test there.
            QuoteService.TopicSub("App_MarginIsInteger");

            // Called directly once to fill the account lists without waiting for the first account
            // event.
            OrderService_OnAccountUpdate();
            // The numbered log prefixes ("0", "1", "3") tell which caller reached GetExchangeList.
            TCoreAPI.Logger.Debug(this, "0 GetExchangeList");
            // If the symbol service has no exchanges yet, this returns without setting bExchange,
            // and the later SymbolInfoUpdate event retries.
            GetExchangeList();
        }

        /// <summary>
        /// 设置参数回调
        /// param1 表示固定参数
        /// param2 表示字符参数
        /// param3 表示透传参数
        /// </summary>
        /// <param name="topic"></param>
        /// <param name="param1"></param>
        /// <param name="param2"></param>
        /// <param name="param3"></param>
        private void QuoteService_OnSetTopic(string topic, int param1, string param2, object param3)
        {
            // The setting is re-read from UserSetting.ini on a separate thread after a one-second
            // wait, then every formatted Greeks, P&L and hedge-cost string is re-notified so the
            // grids redraw in the new format. plDatas[0], greeksDatas[0] and underlyingDatas[0]
            // must exist, which ClearData guarantees after a series is loaded.
            if (topic == "App_ShortDollarGreeks" || topic == "App_MarginIsInteger")
            {
                // A separate thread lets the topic callback return at once while the one-second
                // wait and the re-read happen elsewhere.
                new Thread(() =>
                {
                    // The one-second wait comes before the file read, so the notifications below
                    // see the value as it stands after that delay.
                    Thread.Sleep(1000);

                    // Only ShortDollarGreeks is re-read here, for either topic; the notifications
                    // that follow are the same for both topics.
                    Common.ShortDollarGreeks = TCoreAPI.Util.ReadString("Common", "ShortDollarGreeks", "", I4Framework.Prop.AppGlobalRootPath + @"UserSetting.ini");
                    // Each name is a formatted string property of the row. Raising a change for it
                    // makes the grid call the getter again, which formats with the current
                    // setting.
                    greeksDatas[0].DoNotify("DDeltaString");
                    greeksDatas[0].DoNotify("PctDGammaString");
                    greeksDatas[0].DoNotify("DVegaString");
                    greeksDatas[0].DoNotify("DThetaString");

                    plDatas[0].DoNotify("DDeltaString");
                    plDatas[0].DoNotify("PctDGammaString");
                    plDatas[0].DoNotify("DVegaString");
                    plDatas[0].DoNotify("DThetaString");

                    // The profit strings of the P&L row are refreshed as well, both the by-date
                    // and by-trade variants, for all, option and underlying parts.
                    plDatas[0].DoNotify("FloatProfitByDate_AllString");
                    plDatas[0].DoNotify("FloatProfitByDate_OptionString");
                    plDatas[0].DoNotify("FloatProfitByDate_UnderlyingString");

                    plDatas[0].DoNotify("FloatProfitByTrade_AllString");
                    plDatas[0].DoNotify("FloatProfitByTrade_OptionString");
                    plDatas[0].DoNotify("FloatProfitByTrade_UnderlyingString");
                    plDatas[0].DoNotify("MarketPrice_OptionString");

                    // The underlying row shows one formatted string affected by the setting, its
                    // hedge cost.
                    underlyingDatas[0].DoNotify("HedgeCostString");

                    // Confirmation rows built by SetDetailData have their dollar delta and hedge
                    // cost strings refreshed too, so an open confirmation redraws in the new
                    // format.
                    foreach (DetailData item in detailDatas)
                    {
                        item.DoNotify("DDeltaString");
                        item.DoNotify("HedgeCostString");
                    }
                }).Start();
            }
            
        }

        /// <summary>
        /// A symbol-info refresh only matters before the first exchange list has loaded, because of
        /// the bExchange guard.
        /// </summary>
        private void SymbolInfoService_SymbolInfoUpdate()
        {
            // The "3" prefix marks the symbol-info path among the GetExchangeList callers.
            TCoreAPI.Logger.Debug(this, "3 GetExchangeList");
            GetExchangeList();
        }

        /// <summary>
        /// Greeks更新事件
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="greeks"></param>
        private void QuoteService_OnGreeksData(string symbol, Puzzle.Predefine.Domains.Services.Quote.GreeksData greeks)
        {
            try
            {
                bool hasChange = false;
                // Only option rows created by GetSymbols are in dict_symbol_data, so Greeks for
                // the underlyings or for an old series are ignored here.
                if (dict_symbol_data.TryGetValue(symbol, out var optionData))
                {
                    // The row keeps the raw values, sentinels included; only the per-symbol
                    // dictionaries below replace long.MinValue with 0.
                    optionData.Delta = greeks.Delta;
                    optionData.DeltaString = greeks.DeltaString;
                    optionData.Gamma = greeks.Gamma;
                    optionData.Theta = greeks.Theta;
                    optionData.Vega = greeks.Vega;
                    optionData.Rho = greeks.Rho;

                    // The dictionaries are keyed by greeks.Symbol, while the row lookup above used
                    // the callback's symbol argument.
                    if(greeks.Delta != long.MinValue)
                    {
                        dict_symbol_delta[greeks.Symbol] = greeks.Delta;
                    }
                    else
                    {
                        dict_symbol_delta[greeks.Symbol] = 0;
                    }
                    if (greeks.Gamma != long.MinValue)
                    {
                        dict_symbol_gamma[greeks.Symbol] = greeks.Gamma;
                    }
                    else
                    {
                        dict_symbol_gamma[greeks.Symbol] = 0;
                    }
                    if (greeks.Theta != long.MinValue)
                    {
                        dict_symbol_theta[greeks.Symbol] = greeks.Theta;
                    }
                    else
                    {
                        dict_symbol_theta[greeks.Symbol] = 0;
                    }
                    if (greeks.Vega != long.MinValue)
                    {
                        dict_symbol_vega[greeks.Symbol] = greeks.Vega;
                    }
                    else
                    {
                        dict_symbol_vega[greeks.Symbol] = 0;
                    }
                    if (greeks.Rho != long.MinValue)
                    {
                        dict_symbol_rho[greeks.Symbol] = greeks.Rho;
                    }
                    else
                    {
                        dict_symbol_rho[greeks.Symbol] = 0;
                    }
                    // Set only inside the found branch, so Greeks for an unknown symbol never
                    // trigger a recalculation.
                    hasChange = true;

                    // Remaining days come from whichever symbol updated last. LeftDay1 is the
                    // truncated TDate; LeftDay2 is calendar days.
                    LeftDay1 = (int)greeks.TDate;
                    // Calendar days are stored as is; both setters raise LeftDayString, so the
                    // text follows whichever setting gobalSetting selects.
                    LeftDay2 = greeks.CalendarDays;

                }

                // Only position Greeks are re-signalled from here, and the queue collapses many
                // symbols updating at once into one pass.
                if (hasChange)
                {
                    StartCalcPositionGreeks();
                }

                // Runs on the first Greeks callback after ClearData, whether or not the symbol
                // matched, and the flag is cleared first so later callbacks skip it.
                if (bSetScrollbar)
                {
                    bSetScrollbar = false;

                    view.SetCallPutScrollToBegining();

                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 行情快照回报事件
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="quote"></param>
        private void QuoteService_OnQuoteData(string symbol, Puzzle.Predefine.Domains.Services.Quote.QuoteData quote)
        {
            try
            {
                // Only the pricing underlying moves the at-the-money strike and the dollar Greeks
                // of the selected orders.
                if (symbol == m_underlying_G)
                {
                    // A missing trade price leaves m_targetPrice and the ATM as they were.
                    if (quote.TradingPrice != long.MinValue)
                    {
                        // Quote prices arrive as long values scaled by 1e10; for example
                        // 29500000000 becomes 2.95.
                        m_targetPrice = (decimal)quote.TradingPrice / 1e10M;

                        // Recomputing only on a change keeps repeated identical trades from
                        // reshuffling the visible strikes.
                        if (old_tradingPrice != m_targetPrice)
                        {
                            // Stored before SetATM runs, so a repeat of the same price on another
                            // callback is skipped by the test above.
                            old_tradingPrice = m_targetPrice;

                            // SetATM recolours the price column and, only when the ATM strike or
                            // its type changes, signals a new visible window.
                            SetATM();

                            // Dollar delta and percent dollar gamma of the selected orders are
                            // multiplied by m_targetPrice, so they are re-signalled on every price
                            // change.
                            StartCalcOrderGreeks();
                        }
                    }
                }

                // The hedge underlying fills the single underlying row. Any other symbol updates
                // its option row when one exists.
                if (symbol == m_underlying)
                {
                    // Display strings are copied even when the numeric value is missing, while the
                    // numeric fields fall back to 0 so the hedge calculations never see the
                    // sentinel.
                    underlyingDatas[0].TradingPriceString = quote.TradingPriceString;
                    if (quote.TradingPrice != long.MinValue)
                    {
                        underlyingDatas[0].TradingPrice = (decimal)quote.TradingPrice / 1e10M;
                    }
                    else
                    {
                        underlyingDatas[0].TradingPrice = 0;
                    }
                    
                    if (quote.Bid != long.MinValue)
                    {
                        underlyingDatas[0].Bid = (decimal)quote.Bid / 1e10M;
                    }
                    else
                    {
                        underlyingDatas[0].Bid = 0;
                    }
                    if (quote.Ask != long.MinValue)
                    {
                        underlyingDatas[0].Ask = (decimal)quote.Ask / 1e10M;
                    }
                    else
                    {
                        underlyingDatas[0].Ask = 0;
                    }
                    // Bid and ask strings and volumes are copied unchanged; only the prices need
                    // the scaling and sentinel handling above.
                    underlyingDatas[0].BidString = quote.BidString;
                    underlyingDatas[0].BidVolume = quote.BidVolume;
                    underlyingDatas[0].AskString = quote.AskString;
                    underlyingDatas[0].AskVolume = quote.AskVolume;
                    // The row's update time is the quote's filled-time string.
                    underlyingDatas[0].UpdateTime = quote.FilledTimeString;
                }
                else
                {
                    // Symbols that are neither the hedge underlying nor an option row of this
                    // series fall through without effect.
                    if (dict_symbol_data.TryGetValue(symbol, out OptionData optionData))
                    {
                        // Same mapping as the underlying row: strings copied, scaled prices
                        // stored, and missing prices shown as 0.
                        optionData.TradingPriceString = quote.TradingPriceString;


                        if (quote.TradingPrice != long.MinValue)
                        {
                            optionData.TradingPrice = (decimal)quote.TradingPrice / 1e10M;
                        }
                        else
                        {
                            optionData.TradingPrice = 0;
                        }
                        if (quote.Bid != long.MinValue)
                        {
                            optionData.Bid = (decimal)quote.Bid / 1e10M;
                        }
                        else
                        {
                            optionData.Bid = 0;
                        }
                        if (quote.Ask != long.MinValue)
                        {
                            optionData.Ask = (decimal)quote.Ask / 1e10M;
                        }
                        else
                        {
                            optionData.Ask = 0;
                        }
                        optionData.BidString = quote.BidString;
                        optionData.BidVolume = quote.BidVolume;
                        optionData.AskString = quote.AskString;
                        optionData.AskVolume = quote.AskVolume;
                    }
                }

            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Marks the at-the-money strike in the price column and reports whether the ATM strike or
        /// its type changed. When ShowSetPRIADJ is false, adjusted strikes are left out of the
        /// search. If there is no target price yet, the middle strike is used; an empty list throws
        /// here and is logged.
        /// </summary>
        public void SetATM()
        {
            try
            {

                // Starting from the current ATM means that when no strike matches, tempPrice
                // equals m_atmPrice and no window change is signalled.
                decimal tempPrice = m_atmPrice;
                // Type 0 is the default for an exact match and for the no-price branch; only a
                // price strictly between two strikes sets type 1.
                int type = 0;
                // Set only when an ATM is placed while the previous ATM was still the sentinel,
                // which makes GoATM scroll below.
                bool isFirst = false;

                List<decimal> strikes = new List<decimal>();
                // With adjusted strikes shown, every strike takes part in the search; otherwise
                // the adjusted ones are filtered out into a new list.
                if (ShowSetPRIADJ)
                {
                    // Copying the list avoids reading list_strike while it is being rebuilt on the
                    // loading thread.
                    strikes = list_strike.ToList();
                }
                else
                {
                    // list_SetPRIADJ_price holds the same adjusted values used as keys in
                    // list_strike, so Contains matches them exactly.
                    foreach (decimal strike in list_strike)
                    {
                        if (!list_SetPRIADJ_price.Contains(strike))
                        {
                            strikes.Add(strike);
                        }
                    }
                }
                // Both the long.MinValue sentinel and a zero price fail this test and take the
                // middle-strike branch.
                if (m_targetPrice > 0)
                {
                    // Walks adjacent pairs of strikes. An exact match colours one row orange (type
                    // 0). A price strictly between two strikes colours both rows with the view
                    // brushes (type 1) and skips the upper one with i++, so it is not reset to
                    // grey on the next pass. For example, with strikes 2.9, 3.0, 3.1 and a price
                    // of 2.95, strike 2.9 becomes ATM with type 1.
                    for (int i = 0; i < strikes.Count; i++)
                    {
                        // Each pass looks at one strike and its upper neighbour, so the "between"
                        // test can span the gap above the current strike.
                        decimal strike1 = 0;
                        decimal strike2 = 0;
                        if (i < (strikes.Count - 1))
                        {
                            strike1 = strikes[i];
                            strike2 = strikes[i + 1];
                        }
                        else
                        {
                            // On the last strike both ends of the pair are the same strike, so
                            // only an exact match or the grey reset can apply.
                            strike1 = strikes[i];
                            strike2 = strikes[i];
                        }

                        if (strike1 == m_targetPrice)
                        {
                            // The exact-match branch sets only the background; the foreground
                            // keeps whatever an earlier pass gave it.
                            dict_priceData[strike1].PriceBG = Brushes.DarkOrange;

                            // The previous ATM being the sentinel means this is the first
                            // placement, which triggers a scroll to it below.
                            if (tempPrice == long.MinValue)
                            {
                                isFirst = true;
                            }
                            // If several strikes match across the walk, the last one decides,
                            // because tempPrice and type are overwritten on each match.
                            tempPrice = strike1;
                            type = 0;
                        }
                        else if (strike1 < m_targetPrice && strike2 > m_targetPrice)
                        {

                            // Both rows of the bracketing pair are looked up with the indexer, so
                            // each strike in the list needs a row in dict_priceData.
                            PriceData initRowData = dict_priceData[strike1];
                            PriceData initRowData2 = dict_priceData[strike2];

                            initRowData.PriceBG = DeltaSpiritLevel.Views.DeltaSpiritLevelView.brush1;
                            initRowData2.PriceBG = DeltaSpiritLevel.Views.DeltaSpiritLevelView.brush2;

                            initRowData.PriceFG = Brushes.White;
                            initRowData2.PriceFG = Brushes.White;

                            if (tempPrice == long.MinValue)
                            {
                                isFirst = true;
                            }
                            // The lower strike of the pair is recorded as ATM; ChangeShowStrike
                            // widens the window above it by one when type is 1.
                            tempPrice = strike1;
                            type = 1;
                            i++;
                        }
                        else if (dict_priceData.ContainsKey(strike1))
                        {

                            // Rows that are neither ATM nor part of the bracketing pair are reset,
                            // which clears the colours left from a previous ATM.
                            PriceData priceRowData = dict_priceData[strike1];


                            priceRowData.PriceBG = Brushes.LightGray;
                            priceRowData.PriceFG = Brushes.Black;
                        }

                    }
                }
                else
                {
                    // With no trade price the middle strike stands in as ATM. With 7 strikes that
                    // is index 3.
                    tempPrice = strikes[strikes.Count()/2];
                    // Same colouring walk as above, but the only ATM candidate is the middle
                    // strike chosen on the previous line.
                    for (int i = 0; i < strikes.Count; i++)
                    {
                        decimal strike1 = strikes[i];

                        if (strike1 == tempPrice)
                        {
                            dict_priceData[strike1].PriceBG = Brushes.DarkOrange;

                            // tempPrice was just taken from the strike list, so this test does not
                            // pass in this branch; the first scroll then comes from
                            // firstTimeGoATM.
                            if (tempPrice == long.MinValue)
                            {
                                isFirst = true;
                            }
                            tempPrice = strike1;
                            type = 0;
                        }
                        else if (dict_priceData.ContainsKey(strike1))
                        {

                            PriceData priceRowData = dict_priceData[strike1];


                            priceRowData.PriceBG = Brushes.LightGray;
                            priceRowData.PriceFG = Brushes.Black;
                        }

                    }
                }

                // Rebuilding the visible window only on a change avoids redundant UI churn on
                // every tick.
                if (tempPrice != m_atmPrice || atm_type!=type)
                {
                    // Both the strike and the type are compared, so moving from an exact match to
                    // a position between the same strike and the next one still rebuilds the
                    // window.
                    m_atmPrice = tempPrice;
                    atm_type = type;



                    // ChangeShowStrike ends by calling SetATM on the UI thread. That second call
                    // finds the same strike and type, so it does not signal again and the two do
                    // not loop.
                    StartChangeShowStrike();
                }

                // firstTimeGoATM is set by ClearData, which makes the first SetATM after each
                // reload scroll even when the ATM strike equals the previous series' value.
                if (isFirst || firstTimeGoATM)
                {
                    firstTimeGoATM = false;
                    GoATM();
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Scrolls the price grid to the ATM row at ContextIdle priority, so the rows added by the
        /// same refresh are laid out first.
        /// </summary>
        public void GoATM()
        {
            try
            {
                // The sentinel is negative, so no scroll is queued before an ATM strike exists.
                if (m_atmPrice > 0)
                {
                    view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        try
                        {
                            // m_atmPrice is read when the queued delegate runs, not when it was
                            // queued, so the scroll goes to the latest ATM.
                            if (dict_priceData.TryGetValue(m_atmPrice, out var data))
                            {
                                view.dataGrid_Price.ScrollToCenterOfView(data);
                            }
                        }
                        catch(Exception ex)
                        {
                            commonLogs.Error(this, ex);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 账号资料有变
        /// </summary>
        private void OrderService_OnAccountUpdate()
        {
            // Every account change rebuilds the combos from the full account list rather than
            // applying a delta.
            GetAccountList();
        }

     
        /// <summary>
        /// 获取账户清单
        /// </summary>
        private void GetAccountList()
        {
            try
            {
                // All accounts are fetched on the calling thread; only the combo changes are
                // posted to the UI thread.
                List<TradingAccount> allAccounts = OrderService.GetTradingAccount();

                List<TradingAccount> singleAccounts = new List<TradingAccount>();
                List<string> list_account_name = new List<string>();
                List<string> list_broker_acc = new List<string>();
                foreach (var p in allAccounts)
                {
                    // Only single accounts are offered, and their names and "BrokerId-AccountId"
                    // keys are gathered for the purge and removal passes below.
                    if (p.AccountGroupType == AccountGroupType.Single)
                    {
                        singleAccounts.Add(p);
                        list_account_name.Add(p.DisplayName);
                        // The same "BrokerId-AccountId" form as the first part of the position
                        // cache keys, so stale cache entries can be matched by prefix.
                        list_broker_acc.Add(p.BrokerId + "-" + p.AccountId);
                    }
                }

                // Sorting by display name orders the items added in this pass; items already in a
                // combo keep their place.
                singleAccounts = singleAccounts.OrderBy(x => x.DisplayName).ToList();

                // The combo lists and the position cache are changed inside one posted callback,
                // so the purge and the re-listing happen together on the UI thread.
                view.sync.Post(_ =>
                {
                    try
                    {
                        // Cache entries whose account vanished are dropped. For a key "B-A,S" the
                        // part before the comma is "B-A", which is compared with list_broker_acc.
                        foreach (string key in dict_position_all.Keys.ToList())
                        {
                            string broker_acc = key.Split(',')[0];

                            if (!list_broker_acc.Contains(broker_acc))
                            {
                                dict_position_all.TryRemove(key, out var position0);
                            }
                        }
                        // Iterating a ToList copy lets items be removed from the live collection
                        // inside the loop. An item goes if its account name vanished or the
                        // account no longer lists the selected exchange.
                        foreach (ComboBoxItem item in TradingAccountList1.Cast<ComboBoxItem>().ToList())
                        {
                            if (!list_account_name.Contains(item.Content.ToString()))
                            {
                                TradingAccountList1.Remove(item);
                            }
                            else if (SelectedExchnage!=null && !((TradingAccount)item.Tag).OrderExchange.Contains(SelectedExchnage.Code))
                            {
                                TradingAccountList1.Remove(item);
                            }
                        }
                        foreach (ComboBoxItem item in TradingAccountList2.Cast<ComboBoxItem>().ToList())
                        {
                            if (!list_account_name.Contains(item.Content.ToString()))
                            {
                                TradingAccountList2.Remove(item);
                            }
                            else if (SelectedExchnage != null && !((TradingAccount)item.Tag).OrderExchange.Contains(SelectedExchnage.Code))
                            {
                                TradingAccountList2.Remove(item);
                            }
                        }
                        foreach (ComboBoxItem item in TradingAccountList1_2.Cast<ComboBoxItem>().ToList())
                        {
                            if (!list_account_name.Contains(item.Content.ToString()))
                            {
                                TradingAccountList1_2.Remove(item);
                            }
                            else if (SelectedExchnage != null && !((TradingAccount)item.Tag).OrderExchange.Contains(SelectedExchnage.Code))
                            {
                                TradingAccountList1_2.Remove(item);
                            }
                        }
                        foreach (ComboBoxItem item in TradingAccountList2_2.Cast<ComboBoxItem>().ToList())
                        {
                            if (!list_account_name.Contains(item.Content.ToString()))
                            {
                                TradingAccountList2_2.Remove(item);
                            }
                            else if (SelectedExchnage != null && !((TradingAccount)item.Tag).OrderExchange.Contains(SelectedExchnage.Code))
                            {
                                TradingAccountList2_2.Remove(item);
                            }
                        }

                        // Nothing is added until an exchange is chosen, because each account is
                        // matched against SelectedExchnage.Code.
                        if (SelectedExchnage != null)
                        {
                            foreach (TradingAccount item in singleAccounts)
                            {
                                // An account type containing "O" feeds the option lists 1 and 1_2;
                                // "F" or "S" feeds the underlying lists 2 and 2_2. An account of
                                // both kinds appears in both pairs.
                                if (item.AccountType.Contains("O") && item.OrderExchange.Contains(SelectedExchnage.Code))
                                {
                                    // The duplicate check looks only at list 1; the 1_2 item is
                                    // added in the same step, which keeps the two lists at the
                                    // same indexes.
                                    bool hasFind1 = false;
                                    foreach (ComboBoxItem listedItem in TradingAccountList1.Cast<ComboBoxItem>().ToList())
                                    {
                                        if (listedItem.Content.ToString() == item.DisplayName)
                                        {
                                            hasFind1 = true;
                                            break;
                                        }
                                    }

                                    if (hasFind1 == false)
                                    {
                                        ComboBoxItem tempItem = new ComboBoxItem();
                                        tempItem.Content = item.DisplayName;
                                        tempItem.Tag = item;
                                        TradingAccountList1.Add(tempItem);

                                        // A separate ComboBoxItem is built for list 1_2, because
                                        // one ComboBoxItem cannot be shown by two combo boxes at
                                        // once.
                                        ComboBoxItem tempItem2 = new ComboBoxItem();
                                        tempItem2.Content = item.DisplayName;
                                        tempItem2.Tag = item;
                                        TradingAccountList1_2.Add(tempItem2);
                                    }
                                }

                                // The exchange test is repeated inside this branch, since the
                                // option test above combined it with the type test in one
                                // condition.
                                if (item.AccountType.Contains("F") || item.AccountType.Contains("S"))
                                {
                                    if (item.OrderExchange.Contains(SelectedExchnage.Code))
                                    {
                                        bool hasFind1 = false;
                                        foreach (ComboBoxItem listedItem in TradingAccountList2.Cast<ComboBoxItem>().ToList())
                                        {
                                            if (listedItem.Content.ToString() == item.DisplayName)
                                            {
                                                hasFind1 = true;
                                                break;
                                            }
                                        }

                                        if (hasFind1 == false)
                                        {
                                            ComboBoxItem tempItem = new ComboBoxItem();
                                            tempItem.Content = item.DisplayName;
                                            tempItem.Tag = item;
                                            TradingAccountList2.Add(tempItem);

                                            ComboBoxItem tempItem2 = new ComboBoxItem();
                                            tempItem2.Content = item.DisplayName;
                                            tempItem2.Tag = item;
                                            TradingAccountList2_2.Add(tempItem2);
                                        }
                                    }   
                                }
                            }
                            // The first account is selected only when nothing is selected yet, so
                            // a refresh keeps the user's choice.
                            if (TradingAccountList1.Count > 0 && TradingAccountIndex1 < 0)
                            {
                                // Setting the index runs its setter, which selects
                                // TradingAccount1, mirrors the index into 1_2 and queries
                                // positions for that account.
                                TradingAccountIndex1 = 0;
                            }
                            // Same for the underlying account; its setter mirrors into 2_2 and
                            // queries positions for account 2.
                            if (TradingAccountList2.Count > 0 && TradingAccountIndex2 < 0)
                            {
                                TradingAccountIndex2 = 0;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        commonLogs.Error(this, ex);
                    }

                }, null);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Reloads positions from the cache at once, then asks the order service for fresh ones
        /// tagged with this view's hash code. With no argument it queries both selected accounts.
        /// SelectedExchnage must be set by then.
        /// </summary>
        private void QueryPosition(TradingAccount tradingAcc = null)
        {
            try
            {
                // Both branches first rebuild from the cache, so cached positions appear at once
                // and the service's answers refine them later through OrderService_OnPosition.
                if (tradingAcc == null)
                {
                    // GetPositionFromCache returns early while the exchange, class, month or both
                    // accounts are missing, so calling it early does no harm.
                    GetPositionFromCache();


                    // The query is posted to the UI thread, so SelectedExchnage and the accounts
                    // are read when the callback runs, not when it was posted.
                    view.sync.Post(_ =>
                    {
                        try
                        {
                            if (TradingAccount1 != null)
                            {
                                // The last argument is the view's hash code, the same tag used for
                                // quote subscriptions, tying the query to this window.
                                OrderService.QueryPosition(SelectedExchnage.Code, TradingAccount1.BrokerId, TradingAccount1.AccountId, null, view.GetHashCode().ToString());
                            }

                            if (TradingAccount2 != null)
                            {
                                OrderService.QueryPosition(SelectedExchnage.Code, TradingAccount2.BrokerId, TradingAccount2.AccountId, null, view.GetHashCode().ToString());
                            }


                        }
                        catch (Exception ex)
                        {
                            TCoreAPI.Logger.Exception(this, ex);
                        }
                    }, null);
                }
                else
                {
                    // A single account is queried when one of the account index setters has just
                    // picked it.
                    GetPositionFromCache();

                    view.sync.Post(_ =>
                    {
                        try
                        {
                            // tradingAcc is captured by the closure, so the account chosen by the
                            // caller is queried even if the selection changes before the callback
                            // runs.
                            OrderService.QueryPosition(SelectedExchnage.Code, tradingAcc.BrokerId, tradingAcc.AccountId, null, view.GetHashCode().ToString());
                        }
                        catch (Exception ex)
                        {
                            TCoreAPI.Logger.Exception(this, ex);
                        }
                    }, null);
                }

            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        ///清除持仓数据
        /// </summary>
        /// <param name="Exchange"></param>
        /// <param name="BrokerID"></param>
        /// <param name="AccountID"></param>
        /// <param name="Symbols"></param>
        private void OrderService_OnPositionRemove(string Exchange, string BrokerID, string AccountID, List<string> Symbols)
        {
            try
            {
                // A non-empty symbol list removes only those symbols of the account; a null or
                // empty list removes every cached position of that account.
                if (Symbols != null && Symbols.Count > 0)
                {
                    foreach (string symbol in Symbols)
                    {
                        // Rebuilds the cache key form used by OrderService_OnPosition, e.g. broker
                        // "B", account "A", symbol "S" give "B-A,S".
                        string key1 = BrokerID + "-" + AccountID + "," + symbol;

                        // The loop walks a ToList copy of the keys, so removing entries inside it
                        // does not disturb the enumeration.
                        foreach (string key2 in dict_position_all.Keys.ToList())
                        {
                            if (key2 == key1)
                            {
                                dict_position_all.TryRemove(key2, out var position0);
                            }
                        }
                    }
                }
                else
                {
                    // Only the account prefix is built here; the comparison below strips the
                    // symbol part of each key.
                    string key = BrokerID + "-" + AccountID;

                    foreach (string key2 in dict_position_all.Keys.ToList())
                    {
                        // Splitting at the first comma isolates "BrokerId-AccountId", so every
                        // symbol of that account matches.
                        if (key2.Split(',')[0] == key)
                        {
                            dict_position_all.TryRemove(key2, out var position0);
                        }
                    }
                }

                // The shown lists are rebuilt from what is left in the cache, which also recomputes
                // quantities, P&L and Greeks.
                dict_position1.Clear();
                // Both filtered maps are emptied before the rebuild because GetPositionFromCache
                // only adds or overwrites entries.
                dict_position2.Clear();
                // The rebuild re-signals quantity, P&L and position Greeks, so removed positions
                // drop out of every total.
                GetPositionFromCache();



            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 持仓有更新
        /// </summary>
        /// <param name="position"></param>
        /// <param name="symbol"></param>
        /// <param name="isLast"></param>
        private void OrderService_OnPosition(Position position, string symbol, bool isLast)
        {
            try
            {
                // The cache key joins broker and account with "-" and the symbol with ",", the
                // form that GetPositionFromCache and the purges split.
                string key = position.BrokerID + "-" + position.AccountID + "," + position.Symbol;
                // Stored before any filter, so a position for a series or account not yet selected
                // is still available after the selection changes.
                dict_position_all[key] = position;

                // Without a full exchange, class and month selection the position stays cached
                // only and nothing is recalculated.
                if (SelectedExchnage == null)
                {
                    return;
                }
                if (SelectedClassType == null)
                {
                    return;
                }
                if (string.IsNullOrEmpty(SelectedMonth))
                {
                    return;
                }

                // With neither account selected there is nowhere to route the position.
                if (TradingAccount1 == null && TradingAccount2 == null)
                {
                    return;
                }

                // list_symbol holds the calls, their puts and the hedge underlying of the loaded
                // series, so positions of other series stop here.
                if (!list_symbol.Contains(position.Symbol))
                {
                    return;
                }

                // Same routing rule as GetPositionFromCache: non-underlying symbols of account 1
                // are options, the underlying of account 2 is the hedge leg.
                if (TradingAccount1 != null && position.BrokerID == TradingAccount1.BrokerId && position.AccountID == TradingAccount1.AccountId && position.Symbol != m_underlying)
                {
                    // Overwriting by symbol keeps one entry per option symbol for account 1, the
                    // latest report.
                    dict_position1[position.Symbol] = position;
                }

                // An account-2 position is kept only for the hedge underlying; option positions of
                // account 2 are never shown.
                if (TradingAccount2 != null && position.BrokerID == TradingAccount2.BrokerId && position.AccountID == TradingAccount2.AccountId && position.Symbol == m_underlying)
                {
                    dict_position2[position.Symbol] = position;
                }


                // Each call only enqueues a token, so a burst of position events ends in one pass
                // of each calculation.
                StartCalcPositionQty();
                StartCalcPL();
                StartCalcPositionGreeks();


            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }


        /// <summary>
        /// 从缓存读取Position信息
        /// </summary>
        private void GetPositionFromCache()
        {
            try
            {

                // Debug tracing marks the start and each early return, which shows which selection
                // was missing.
                commonLogs.Debug(this, "[GetPositionFromCache] start");

                // Same guards as OrderService_OnPosition, so the cache is only filtered once a
                // complete series and an account exist.
                if (SelectedExchnage == null)
                {
                    commonLogs.Debug(this, "[GetPositionFromCache] SelectedExchnage=" + SelectedExchnage);
                    return;
                }
                if (SelectedClassType == null)
                {
                    commonLogs.Debug(this, "[GetPositionFromCache] SelectedClassType=" + SelectedClassType);
                    return;
                }
                if (string.IsNullOrEmpty(SelectedMonth))
                {
                    commonLogs.Debug(this, "[GetPositionFromCache] SelectedMonth=" + SelectedMonth);
                    return;
                }

                // One selected account is enough; the routing below checks each account for null
                // on its own.
                if (TradingAccount1 == null && TradingAccount2 == null)
                {
                    commonLogs.Debug(this, "[GetPositionFromCache] TradingAccount1 TradingAccount2 is null");
                    return;
                }

                // Enumerating a ConcurrentDictionary while other threads add or remove entries
                // does not throw, so callbacks may keep writing during this loop.
                foreach (string broker_account_symbol in dict_position_all.Keys)
                {
                    // Keys are "BrokerId-AccountId,Symbol", so part [1] is the symbol. Every key
                    // written by this class has exactly one comma before the symbol.
                    string symbol = broker_account_symbol.Split(',')[1];

                    // TryGetValue covers an entry removed between reading its key and looking it
                    // up.
                    if (dict_position_all.TryGetValue(broker_account_symbol, out var position))
                    {
                        // Unlike OrderService_OnPosition, this routing does not test list_symbol;
                        // CalcPositionQty, CalcPL and CalcPositionGreeks apply that filter or the
                        // m_underlying test when they read the maps.
                        if (TradingAccount1 != null && position.BrokerID == TradingAccount1.BrokerId && position.AccountID == TradingAccount1.AccountId && position.Symbol != m_underlying)
                        {
                            dict_position1[position.Symbol] = position;
                        }

                        // Only the hedge underlying of account 2 is kept, matching
                        // dict_position2's rule.
                        if (TradingAccount2 != null && position.BrokerID == TradingAccount2.BrokerId && position.AccountID == TradingAccount2.AccountId && position.Symbol == m_underlying)
                        {
                            dict_position2[position.Symbol] = position;
                        }
                    }
                }
                // The three signals are sent even when no entry matched, so totals drop to zero
                // after a switch that leaves no positions.
                StartCalcPositionQty();
                StartCalcPL();
                StartCalcPositionGreeks();
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }


        /// <summary>
        /// 获取市场信息
        /// </summary>
        public void GetExchangeList()
        {
            try
            {
                // After the first successful load the combo is never rebuilt here, which keeps the
                // user's exchange selection across symbol-info refreshes.
                if (bExchange)
                {
                    return;
                }
                // Read on the calling thread; only the combo changes go through the UI sync
                // context.
                List<ExchangeInfo> list = SymbolInfoService.GetAllExchangeInfos();

                TCoreAPI.Logger.Debug(this, "[GetExchangeList] list.Count=" + list.Count);

                // An empty list leaves bExchange false, so the next SymbolInfoUpdate tries again.
                if (list != null && list.Count > 0)
                {
                    // Set before posting, so a second caller arriving before the posted callback
                    // runs already returns early.
                    bExchange = true;

                    // Post returns at once, and the combo is filled later on the UI thread.
                    view.sync.Post(_ =>
                    {
                        try
                        {
                            // Clearing first means the combo lists only the exchanges of this
                            // load.
                            ListExchange.Clear();

                            foreach (ExchangeInfo item in list)
                            {
                                // Only option exchanges are listed, since this window trades
                                // option series.
                                if (item.SymbolType == Puzzle.Predefine.Domains.Services.Quote.SymbolType.Option)
                                {
                                    ComboBoxItem tempItem = new ComboBoxItem();
                                    tempItem.FontSize = 13;
                                    // The label is the code, a full-width space, then the
                                    // localized short name, with an empty fallback.
                                    tempItem.Content = item.Code + "　" + I4Framework.Func.GetResource("Exchange.ShortName." + item.OriCode, "");
                                    tempItem.Tag = item;
                                    ListExchange.Add(tempItem);

                                    // A remembered exchange code from the view preselects that
                                    // exchange when it appears in the list.
                                    if (!string.IsNullOrEmpty(view.m_exchange_code) && item.Code==view.m_exchange_code)
                                    {
                                        TCoreAPI.Logger.Debug(this, "[GetExchangeList] SelectedExchnage=" + item);
                                        // SelectedExchnage is set directly first so the index test
                                        // just below and the account filtering can see it before
                                        // the index setter runs.
                                        SelectedExchnage = item;
                                    }

                                    // Setting ExchangeIndex runs its setter, which loads the class
                                    // list for this exchange.
                                    if (SelectedExchnage != null && item.Code == SelectedExchnage.Code)
                                    {
                                        ExchangeIndex = ListExchange.IndexOf(tempItem);
                                    }
                                }
                            }

                            if (ListExchange.Count > 0)
                            {
                                // The exchange combo is enabled only after at least one option
                                // exchange was added.
                                EnableExchange = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            TCoreAPI.Logger.Exception(this, ex);
                        }

                    }, null);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 获取产品系列清单
        /// </summary>
        private void GetClassTypeList()
        {
            try
            {
                // Clearing happens on the calling thread before the index test, so a negative
                // index leaves an empty class list.
                ListClassType.Clear();

                // The class combo stays disabled until at least one class is added below.
                EnableClassType = false;
                if (ExchangeIndex >= 0)
                {
                    // All classes are fetched, then filtered by symbol type and exchange inside
                    // the callback.
                    List<ClassTypeInfo> list = SymbolInfoService.GetAllClassInfos();

                    // Send waits for the callback to finish, so ClassTypeIndex and the month
                    // cascade have run before this method returns.
                    view.sync.Send(_ =>
                    {
                        try
                        {
                            foreach (ClassTypeInfo item in list)
                            {
                                // A class is listed only when it is an option class of the
                                // selected exchange.
                                if (item.SymbolType == Puzzle.Predefine.Domains.Services.Quote.SymbolType.Option && item.ExchangeInfo.Code == SelectedExchnage.Code)
                                {
                                    ComboBoxItem tempItem = new ComboBoxItem();
                                    tempItem.FontSize = 13;
                                    // The code is appended in parentheses unless the name already
                                    // contains it; for name "Gold" and code "AU" the label is
                                    // "Gold(AU)".
                                    tempItem.Content = item.Name.Contains(item.Code) ? item.Name : item.Name + "(" + item.Code + ")";
                                    tempItem.Tag = item;
                                    ListClassType.Add(tempItem);

                                    // The remembered class code is used once and then cleared, so
                                    // later exchange changes do not keep forcing it.
                                    if (!string.IsNullOrEmpty(view.m_classType_code) && !string.IsNullOrEmpty(view.m_exchange_code) && item.Code == view.m_classType_code && item.ExchangeInfo.Code == view.m_exchange_code)
                                    {
                                        // The remembered class code and exchange code from the
                                        // view must both match before the class is preselected.
                                        SelectedClassType = item;
                                        view.m_classType_code = "";
                                    }

                                    // Setting ClassTypeIndex selects the class and loads its
                                    // months; an index equal to the current one makes the setter
                                    // return early and skips that reload.
                                    if (SelectedClassType != null && item.Code == SelectedClassType.Code)
                                    {
                                        ClassTypeIndex = ListClassType.IndexOf(tempItem);
                                    }
                                }
                            }
                            if (ListClassType.Count > 0)
                            {
                                EnableClassType = true;

                                // Without a remembered or current class, the first one is chosen.
                                if (ClassTypeIndex < 0)
                                {
                                    ClassTypeIndex = 0;
                                }
                            }
                        }
                        catch (Exception ex2)
                        {
                            TCoreAPI.Logger.Exception(this, ex2);
                        }

                    }, null);


                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }


        /// <summary>
        /// 获取合约月份清单
        /// </summary>
        private void GetMonthList()
        {
            try
            {
                // Cleared before the index test, so a negative class index leaves the month list
                // empty.
                ListMonth.Clear();

                if (ClassTypeIndex >= 0)
                {
                    // Months come from the selected class's MonthList, in its order.
                    List<string> list = SelectedClassType.MonthList;

                    // Send runs the callback to completion, so MonthIndex, and with it GetSymbols,
                    // has been set before this returns.
                    view.sync.Send(_ =>
                    {
                        try
                        {
                            foreach (string item in list)
                            {
                                ListMonth.Add(item);

                                // A remembered month is used once and cleared, like the remembered
                                // class code.
                                if (!string.IsNullOrEmpty(view.m_month) && item == view.m_month)
                                {
                                    // The MonthIndex setter records SelectedMonth and starts
                                    // GetSymbols for the new series.
                                    MonthIndex = ListMonth.IndexOf(item);
                                    view.m_month = "";
                                }
                            }
                            // Without a remembered or current month, the first month is chosen.
                            if (ListMonth.Count > 0 && MonthIndex < 0)
                            {
                                MonthIndex = 0;
                            }
                        }
                        catch (Exception ex)
                        {
                            TCoreAPI.Logger.Exception(this, ex);
                        }

                    }, null);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Resets everything tied to the loaded series. The P&amp;L, Greeks and underlying
        /// collections are replaced with new single-row instances rather than cleared, so the grids
        /// are rebound to them on the UI thread. Every later plDatas[0] or greeksDatas[0] relies on
        /// that single row.
        /// </summary>
        private void ClearData()
        {
            // ClearData is called by GetSymbols on the caller's thread before the loading thread
            // starts.
            commonLogs.Debug(this, "[ClearData] start");
            try
            {
                

                // Re-armed so the first Greeks callback of the new series scrolls the option grids
                // to the top.
                bSetScrollbar = true;

                // m_symbol is reassigned while loading from the first plain call of the new
                // series.
                m_symbol = "";

                list_symbol.Clear();
                list_strike.Clear();
                dict_strike_symbol.Clear();
                strike_strikePrice_map.Clear();


                // Emptying the symbol map stops quotes and Greeks of the old series from updating
                // rows, even before UnSubAll has finished.
                dict_symbol_data.Clear();
                
                dict_priceData.Clear();
                dict_optionDataC.Clear();
                dict_optionDataP.Clear();
                // These go through the property setters, so the bound totals reset to zero at
                // once.
                OptionNetQtyCall = 0;
                OptionNetQtyPut = 0;
                UnderlyingSumLongQty = 0;
                UnderlyingSumShortQty = 0;

                // m_pointValue_option is read again by GetSymbols only while it is 0, and
                // m_pointValue_underlying by GetUnderlying.
                m_pointValue_option = 0;
                m_pointValue_underlying = 0;

                // Selections refer to rows of the old series, so they are dropped with them.
                list_selected_call.Clear();
                list_selected_put.Clear();

                // Each new row gets this view model as its constructor argument.
                plDatas = new ObservableCollection<PLData>();
                plDatas.Add(new PLData(this));

                greeksDatas = new ObservableCollection<GreeksData>();
                greeksDatas.Add(new GreeksData(this));

                underlyingDatas = new ObservableCollection<UnderlyingData>();
                underlyingDatas.Add(new UnderlyingData(this));

                
                
                // The grids are pointed at the new collections on the UI thread; until this runs
                // they still show the old rows.
                view.sync.Post(_ =>
                {
                    try
                    {
                        view.dataGrid_PL.ItemsSource = plDatas;
                        view.dataGrid_greeks.ItemsSource = greeksDatas;
                        view.dataGrid_underlying.ItemsSource = underlyingDatas;
                    }
                    catch (Exception ex)
                    {
                        TCoreAPI.Logger.Exception(this, ex);
                    }
                }, null);


                // -1 marks "no remaining days yet" until the first Greeks callback of the new
                // series.
                LeftDay1 = -1;
                LeftDay2 = -1;
                EndDateString = "";

                // The adjustment marker and the adjusted strikes are read again for the new series
                // by GetSymbols.
                SetPRIADJ = "";
                list_SetPRIADJ_price.Clear();

                // Resetting to the sentinel makes the next SetATM treat its placement as the first
                // one and scroll to it.
                m_atmPrice = long.MinValue;
                firstTimeGoATM = true;
                // The previous-price sentinel makes the next trade of the pricing underlying count
                // as a change and run SetATM.
                old_tradingPrice = long.MinValue;


            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// 获取标的物
        /// </summary>
        private void GetSymbols()
        {
            try
            {
                // Logged at every entry, including the early return below.
                TCoreAPI.Logger.Debug(this, "[GetSymbols] start");

                // With no class selected nothing happens.
                if (SelectedClassType != null)
                {
                    // An unchanged class and month stops here, keeping the loaded series and its
                    // subscriptions.
                    if (m_classTypeCode_month == SelectedClassType.Code + "," + SelectedMonth)
                    {
                        return;
                    }
                    else
                    {
                        // ResetSelection runs before ClearData because it clears the check box of
                        // the current underlyingDatas[0], which ClearData then replaces.
                        ResetSelection();

                        // The subscriptions of the old series are released before its state is
                        // cleared.
                        UnSubAll();

                        // ClearData resets the fields on this thread, so the loading thread starts
                        // from empty lists and dictionaries.
                        ClearData();

                        // Recorded before the loading thread starts, so a second call with the
                        // same class and month returns at once.
                        m_classTypeCode_month = SelectedClassType.Code + "," + SelectedMonth;

                        // Symbol loading, row building and subscription run on a new thread so the
                        // index setter that called this returns quickly.
                        new Thread(() =>
                        {
                            
                            try
                            {
                                // The grid collections are emptied on the UI thread before any row
                                // of the new series is built.
                                view.sync.Post(_ =>
                                {
                                    try
                                    {
                                        priceDatas.Clear();

                                        optionDatas_call.Clear();
                                        optionDatas_put.Clear();
                                    }
                                    catch (Exception ex)
                                    {
                                        TCoreAPI.Logger.Exception(this, ex);
                                    }
                                }, null);

                                // All symbols of the class are taken, across every month; the
                                // month filter is applied in the main loop.
                                List<SymbolInfoBase> snList = SelectedClassType.SymbolInfoDictionary.Values.ToList();


                                // Finds one point value among adjusted contracts (SetPRIADJ_1) and
                                // one among plain contracts (SetPRIADJ_2). The loop stops once
                                // both are positive.
                                decimal SetPRIADJ_1 = 0;
                                // Zero means "not found yet"; a symbol whose field "6" does not
                                // parse also leaves 0.
                                decimal SetPRIADJ_2 = 0;
                                foreach (SymbolInfoBase snInfo in snList)
                                {
                                    // The break sits at the top of the loop, so each symbol is
                                    // read until both kinds have a positive value.
                                    if (SetPRIADJ_1>0 && SetPRIADJ_2>0)
                                    {
                                        break;
                                    }

                                    // A non-empty "SetPRIADJ" field marks a price-adjusted
                                    // contract in this code.
                                    string setPRIADJ = TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", snInfo.Symbol);
                                    // Field "6" is the same field that GetSymbols and
                                    // GetUnderlying parse as point value.
                                    string price = TCoreAPI.Util.GetSingleInstrumentInfo("6", snInfo.Symbol);
                                    decimal price_D = 0;
                                    // A failed parse leaves price_D at 0, so that symbol does not
                                    // count as found.
                                    decimal.TryParse(price, out price_D);

                                    // The most recent value of each kind is kept; the loop stops
                                    // once both kinds are positive.
                                    if (setPRIADJ!="")
                                    {
                                        SetPRIADJ_1 = price_D;
                                    }
                                    else
                                    {
                                        SetPRIADJ_2 = price_D;
                                    }

                                }


                                // The decimal places of the underlying tick size set the rounding
                                // of adjusted strikes. A tick of "0.001" gives 3; a tick with no
                                // '.' gives 0.
                                int decimalPlaces = 0;

                                // The tick size comes from the underlying of the first symbol in
                                // the class; an empty class throws here and the thread's catch
                                // logs it.
                                string tickSize = TCoreAPI.Util.GetInstrumentInfo(TCoreAPI.Util.GetUnderlying(snList[0].Symbol)).TickSize;

                                // IndexOf must be greater than 0, so a tick beginning with '.'
                                // also yields 0 decimal places.
                                if (tickSize.IndexOf('.') > 0)
                                {
                                    // Only the digits after the point are kept, and their count is
                                    // the rounding precision.
                                    tickSize = tickSize.Substring(tickSize.IndexOf('.')+1);
                                    decimalPlaces = tickSize.Length;
                                }




                                // Only calls are walked; each call also stands for the put at the
                                // same strike.
                                foreach (SymbolInfoBase item in snList)
                                {
                                    // Symbols that are not OptionSymbolInfo are skipped by the
                                    // null check below.
                                    OptionSymbolInfo tempInfo = item as OptionSymbolInfo;

                                    // Only calls of the selected month enter the series.
                                    if (tempInfo != null && tempInfo.Month == SelectedMonth && tempInfo.CallPutType == CallPutTypeEnum.Call)
                                    {
                                        // The put symbol is added alongside each call so position
                                        // filters and subscriptions cover both sides.
                                        list_symbol.Add(tempInfo.Symbol);
                                        list_symbol.Add(tempInfo.Symbol.Replace(".C.", ".P."));

                                        decimal strike;
                                        // A strike that does not parse becomes 0 and is still
                                        // added.
                                        decimal.TryParse(tempInfo.Strike, out strike);

                                        
                                        

                                        // tempStrike is the raw strike unless the adjustment below
                                        // changes it.
                                        decimal tempStrike = strike;
                                        // The field is read again here for the call itself; the
                                        // scan above only looked for point values.
                                        string setPRIADJ = TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", tempInfo.Symbol);
                                        if (!string.IsNullOrEmpty(setPRIADJ))
                                        {
                                            // Adjusted strikes are handled only for SSE and SZSE
                                            // symbols; others keep their raw strike.
                                            if (tempInfo.ExchangeInfo.Code == "SSE" || tempInfo.ExchangeInfo.Code == "SZSE")
                                            {
                                                // Any adjusted SSE/SZSE call sets the marker, which
                                                // later makes the adjustment toggle visible.
                                                SetPRIADJ = setPRIADJ;

                                                // Without both point values, the adjusted strike
                                                // keeps its raw value and may coincide with a plain
                                                // strike.
                                                if (SetPRIADJ_1>0 && SetPRIADJ_2>0)
                                                {
                                                    // An adjusted strike is rescaled into the plain
                                                    // contract's terms, rounded to tick precision, then
                                                    // scaled back. For example, strike 3.0 with
                                                    // SetPRIADJ_2 = 10000 and SetPRIADJ_1 = 10150 gives
                                                    // 3.0 × 10000 / 10150 = 2.9557, which rounds to
                                                    // 2.956 and becomes 2.956 × 10150 / 10000 = 3.00034.
                                                    // This keeps adjusted strikes distinct from plain
                                                    // ones in list_strike.
                                                    tempStrike = Math.Round(strike * SetPRIADJ_2 / SetPRIADJ_1, decimalPlaces, MidpointRounding.AwayFromZero) * SetPRIADJ_1 / SetPRIADJ_2;
                                                }

                                                // Recorded in the same adjusted form as the key
                                                // added to list_strike, so SetATM and
                                                // ChangeShowStrike can recognise it.
                                                list_SetPRIADJ_price.Add(tempStrike);
                                            }
                                        }


                                        // Strikes are the keys of every strike-indexed dictionary.
                                        // Two calls with the same key overwrite each other in
                                        // dict_strike_symbol while both stay in list_strike.
                                        decimal key = tempStrike;
                                        // Duplicate keys are not filtered, so two calls with the
                                        // same key appear twice in list_strike.
                                        list_strike.Add(key);
                                        // The symbol map is keyed the same way, so an adjusted
                                        // call and a plain call land on different entries.
                                        dict_strike_symbol[key] = tempInfo.Symbol;

                                        // The exchange code decides both the display text and
                                        // whether this call may supply the series point value.
                                        string exchangeCode = tempInfo.ExchangeInfo.Code;
                                        if (setPRIADJ != "")
                                        {
                                            if (exchangeCode == "SSE" || exchangeCode == "SZSE")
                                            {
                                                // The display text is the raw strike followed by the
                                                // marker; the adjusted key is not shown.
                                                strike_strikePrice_map[tempStrike] = strike.ToString() + setPRIADJ;
                                            }
                                            else
                                            {
                                                strike_strikePrice_map[tempStrike] = strike.ToString();
                                            }
                                        }
                                        else
                                        {
                                            strike_strikePrice_map[tempStrike] = strike.ToString();
                                        }


                                        // The series point value, order settings and expiry date
                                        // come from the first call that is not price-adjusted.
                                        // Adjusted SSE/SZSE calls are skipped for this.
                                        if (m_pointValue_option == 0)
                                        {
                                            // Adjusted SSE/SZSE calls are passed over, so the
                                            // series settings come from a plain call.
                                            if (setPRIADJ != "" && (exchangeCode == "SSE" || exchangeCode == "SZSE"))
                                            {

                                            }
                                            else
                                            {
                                                // A failed parse writes 0, so the next plain call is
                                                // tried as well.
                                                decimal.TryParse(TCoreAPI.Util.GetSingleInstrumentInfo("6", tempInfo.Symbol), out m_pointValue_option);
                                                TCoreAPI.Logger.Debug(this, "[GetSymbols] m_pointValue_option=" + m_pointValue_option);

                                                // This first plain call becomes the reference symbol
                                                // for the account-1 order settings.
                                                m_symbol = tempInfo.Symbol;

                                                // Both calls post their combo work to the UI thread
                                                // and use TradingAccount1 as it is at that time.
                                                SetPositionEffectBySymbol1(m_symbol);
                                                GetOrderTypeMatrix1(m_symbol);

                                                // The expiry date of the reference symbol is shown;
                                                // the next lines only reformat it.
                                                string endDate = TCoreAPI.Util.GetExpirationDate(m_symbol);
                                                try
                                                {
                                                    // An eight-digit yyyyMMdd value is split 4/2/2 with
                                                    // slashes. A shorter value throws, and the raw text
                                                    // is kept.
                                                    endDate = endDate.Substring(0, 4) + "/" + endDate.Substring(4, 2) + "/" + endDate.Substring(6, 2);
                                                }
                                                catch
                                                {

                                                }

                                                // Keeps the reformatted date or, if reformatting
                                                // threw, the raw text.
                                                EndDateString = endDate;
                                            }

                                        }
                                    }

                                }

                                // The toggle is visible only when some SSE/SZSE call was adjusted.
                                if (!string.IsNullOrEmpty(SetPRIADJ))
                                {
                                    ShowSetPriADJVisibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    ShowSetPriADJVisibility = System.Windows.Visibility.Collapsed;
                                }

                                


                                // Sorting is required because windowing, ATM search and row
                                // insertion all assume ascending strikes.
                                list_strike.Sort();

                                // The provisional ATM is the middle strike until a trade price
                                // arrives. An empty strike list throws here, and the thread's
                                // catch logs it.
                                m_atmPrice = list_strike[list_strike.Count / 2];

                                // Type 0 matches the provisional middle strike until SetATM runs
                                // with a real price.
                                atm_type = 0;

                                // A ToList copy is walked, so later changes to list_strike do not
                                // affect this loop.
                                foreach (decimal strike in list_strike.ToList())
                                {
                                    PriceData tempPriceRowData = new PriceData(this);
                                    tempPriceRowData.Price = strike;
                                    // Each price row records the call symbol, and the put symbol
                                    // by the ".C." to ".P." replacement.
                                    tempPriceRowData.Symbol_Call = dict_strike_symbol[strike];
                                    // The put symbol is not checked against the symbol info; it is
                                    // derived purely from the call symbol.
                                    tempPriceRowData.Symbol_Put = dict_strike_symbol[strike].Replace(".C.", ".P.");
                                    dict_priceData[strike] = tempPriceRowData;


                                    #region Call
                                    OptionData tempOptionData = new OptionData(this);
                                    tempOptionData.Price = strike;
                                    tempOptionData.Symbol = dict_strike_symbol[strike];
                                    // PointValue is parsed as an int here; a value that fails,
                                    // such as one with decimals, leaves the row's default.
                                    if (int.TryParse(TCoreAPI.Util.GetSingleInstrumentInfo("6", tempOptionData.Symbol), out var n))
                                    {
                                        tempOptionData.PointValue = n;
                                    }

                                    // Registering the row under its symbol is what lets quote and
                                    // Greeks callbacks find it.
                                    dict_symbol_data[tempOptionData.Symbol] = tempOptionData;
                                    dict_optionDataC[strike] = tempOptionData;
                                    #endregion

                                    #region Put
                                    OptionData tempOptionData2 = new OptionData(this);
                                    tempOptionData2.Price = strike;
                                    tempOptionData2.Symbol = dict_strike_symbol[strike].Replace (".C.", ".P.");
                                    if (int.TryParse(TCoreAPI.Util.GetSingleInstrumentInfo("6", tempOptionData2.Symbol), out var n2))
                                    {
                                        tempOptionData2.PointValue = n2;
                                    }

                                    
                                    dict_symbol_data[tempOptionData2.Symbol] = tempOptionData2;
                                    dict_optionDataP[strike] = tempOptionData2;
                                    #endregion

                                    // Both signals are queued once per strike, but the queues
                                    // collapse them into single calculations.
                                    StartCalcExpectDelta();

                                    StartSetHedgeSide();
                                }

                                

                                // The first window is built around the provisional middle strike.
                                StartChangeShowStrike();

                                // Subscribes each symbol only once per load. The list is cleared
                                // by UnSubAll.
                                foreach (string symbol in list_symbol)
                                {
                                    // list_sub_symbol prevents the same symbol from being
                                    // subscribed twice in one load.
                                    if (!list_sub_symbol.Contains(symbol))
                                    {
                                        list_sub_symbol.Add(symbol);
                                        // Quotes and Greeks are subscribed under the view's hash
                                        // code, the same tag UnSubAll uses to release them.
                                        QuoteService.SubSymbolEx(symbol, view.GetHashCode().ToString());
                                        QuoteService.SubGreeksEx(symbol, view.GetHashCode().ToString());
                                    }
                                }

                                // An empty series skips the underlying setup and leaves the
                                // underlying row without a symbol.
                                if (list_symbol.Count > 0)
                                {
                                    // The underlying is resolved from the first symbol, and it
                                    // also sets m_pointValue_underlying, which the underlying
                                    // delta below needs.
                                    GetUnderlying(list_symbol[0]);
                                    // The row's symbol stays empty when GetUnderlying resolved
                                    // nothing, and other code treats that as "no underlying".
                                    underlyingDatas[0].Symbol = m_underlying;
                                    // All underlying subscriptions and order settings below depend
                                    // on a resolved hedge underlying.
                                    if (!string.IsNullOrEmpty(m_underlying))
                                    {
                                        if (!list_sub_symbol.Contains(m_underlying))
                                        {
                                            list_sub_symbol.Add(m_underlying);
                                            QuoteService.SubSymbolEx(m_underlying, view.GetHashCode().ToString());
                                            QuoteService.SubGreeksEx(m_underlying, view.GetHashCode().ToString());
                                            

                                        }

                                        // Delta of one underlying unit in option-delta units,
                                        // scaled by 1e10 and delta_multiple. For example, pvU = 10
                                        // and pvO = 10000 give 0.001 × 1e10 × delta_multiple. This
                                        // stays 0 only if m_pointValue_option is 0, and then the
                                        // division throws.
                                        underlyingDatas[0].Delta = (long)((m_pointValue_underlying / m_pointValue_option) * 1e10M * Common.delta_multiple);
                                        
                                        underlyingDatas[0].PointValue = m_pointValue_underlying.ToString();



                                        // Buy and sell lot units default to 1 when the instrument
                                        // has none.
                                        if (int.TryParse(TCoreAPI.Util.GetSingleInstrumentInfo("BUnit", m_underlying), out int bUnit))
                                        {
                                            underlyingDatas[0].BUnit = bUnit;
                                        }
                                        else
                                        {
                                            underlyingDatas[0].BUnit = 1;
                                        }
                                        if (int.TryParse(TCoreAPI.Util.GetSingleInstrumentInfo("SUnit", m_underlying), out int sUnit))
                                        {
                                            underlyingDatas[0].SUnit = sUnit;
                                        }
                                        else
                                        {
                                            underlyingDatas[0].SUnit = 1;
                                        }






                                        underlyingDatas[0].PointValue = m_pointValue_underlying.ToString();



                                        // Account-2 position effects and order types are built for
                                        // the hedge underlying, as account-1 ones were for
                                        // m_symbol.
                                        SetPositionEffectBySymbol2(m_underlying);
                                        GetOrderTypeMatrix2(m_underlying);
                                    }

                                    // The pricing underlying is subscribed separately only when it
                                    // differs from the hedge underlying.
                                    if (m_underlying_G != m_underlying && !string.IsNullOrEmpty(m_underlying_G))
                                    {
                                        if (!list_sub_symbol.Contains(m_underlying_G))
                                        {
                                            list_sub_symbol.Add(m_underlying_G);
                                            QuoteService.SubSymbolEx(m_underlying_G, view.GetHashCode().ToString());
                                            QuoteService.SubGreeksEx(m_underlying_G, view.GetHashCode().ToString());
                                        }
                                    }



                                }


                                // Accounts and positions are refreshed last, so that list_symbol
                                // and m_underlying are complete before positions are filtered.
                                GetAccountList();

                                // With no argument, QueryPosition rebuilds from the cache and
                                // queries both selected accounts, now that list_symbol and
                                // m_underlying are complete.
                                QueryPosition();
                            }
                            catch (Exception ex)
                            {
                                TCoreAPI.Logger.Exception(this, ex);
                            }
                        }).Start();

                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }


        /// <summary>
        /// 开始更新行情框的显示范围
        /// </summary>
        public void StartChangeShowStrike()
        {
            // The token is enqueued before the worker is woken, so the worker finds it when it
            // runs.
            queue_ChangeShowStrike.Enqueue(1);
            // The first call creates and starts the worker; every later call only resumes it.
            if (worker_ChangeShowStrike == null)
            {
                worker_ChangeShowStrike = new Worker_ChangeShowStrike(this);
                worker_ChangeShowStrike.Start();
            }
            else
            {
                // Resume wakes the existing worker, and it finds the queued token.
                worker_ChangeShowStrike.Resume();
            }
        }

        /// <summary>
        /// 更新行情框的显示范围
        /// </summary>
        public void ChangeShowStrike()
        {
            try
            {
                // An empty queue means another pass already handled the signal, so nothing is
                // done.
                if (queue_ChangeShowStrike.Count > 0)
                {
                    // All pending tokens are drained, so this pass covers every signal queued so
                    // far.
                    while (queue_ChangeShowStrike.Count > 0)
                    {
                        queue_ChangeShowStrike.TryDequeue(out var n1);
                    }

                    // Each visible call and put symbol is added once.
                    List<string> list_temp = new List<string>();

                    // Nothing is shown until an ATM strike exists.
                    if (m_atmPrice != 0 && m_atmPrice != long.MinValue)
                    {
                        // The window is centred on the ATM strike's position in the sorted strike
                        // list.
                        int atmIndex = list_strike.IndexOf(m_atmPrice);

                        // The default window is the whole list, which is what remains when no
                        // strike count is set.
                        int startIndex = 0;
                        int endIndex = list_strike.Count - 1;

                        // With adjusted strikes shown, the window is plain index arithmetic around
                        // the ATM.
                        if (ShowSetPRIADJ)
                        {
                            // For example, atmIndex 10 and a count of 5 give indexes 5 to 15, or 5
                            // to 16 when atm_type is 1.
                            if (view.m_show_strike_count > 0)
                            {
                                // Negative starts and overlong ends are clamped further down.
                                startIndex = atmIndex - view.m_show_strike_count;
                                endIndex = atmIndex + view.m_show_strike_count;
                                // With type 1 the price lies above the ATM strike, so one more
                                // strike is shown above it.
                                if (atm_type == 1)
                                {
                                    endIndex++;
                                }
                            }
                        }
                        else
                        {
                            // Counts the visible strikes found while walking down from the ATM.
                            int count1 = 0;
                            // Walks downward and counts only visible strikes, so hidden adjusted
                            // strikes do not use up the window.
                            for (int i = 1; i < atmIndex; i++)
                            {
                                // Each step looks one strike further below the ATM.
                                decimal price_temp = list_strike[atmIndex - i];

                                // Hidden adjusted strikes are passed over without moving
                                // startIndex or the count.
                                if (!list_SetPRIADJ_price.Contains(price_temp))
                                {
                                    startIndex = atmIndex - i;
                                    count1++;
                                }

                                // The walk stops once the requested number of visible strikes lies
                                // below the ATM.
                                if (count1 == view.m_show_strike_count)
                                {
                                    break;
                                }
                            }

                            count1 = 0;
                            // The upward walk mirrors the downward one and stops at the end of the
                            // list.
                            for (int i = 1; i < list_strike.Count - atmIndex; i++)
                            {
                                // Each step looks one strike further above the ATM.
                                decimal price_temp = list_strike[atmIndex + i];

                                if (!list_SetPRIADJ_price.Contains(price_temp))
                                {
                                    endIndex = atmIndex + i;
                                    count1++;
                                }

                                // With type 1 the upward walk looks for one extra visible strike,
                                // as in the branch above.
                                if (atm_type == 1)
                                {
                                    if (count1 == view.m_show_strike_count + 1)
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    if (count1 == view.m_show_strike_count)
                                    {
                                        break;
                                    }
                                }
                            }
                        }


                        // Clamping keeps the window inside the list when the ATM strike is near
                        // either end.
                        if (startIndex < 0)
                        {
                            startIndex = 0;
                        }
                        if (endIndex > list_strike.Count - 1)
                        {
                            endIndex = list_strike.Count - 1;
                        }

                        // Three parallel lists are built so the price, call and put grids receive
                        // rows in the same order.
                        List<PriceData> list_price_data = new List<PriceData>();
                        List<OptionData> list_option_data_c = new List<OptionData>();
                        List<OptionData> list_option_data_p = new List<OptionData>();
                        // Every strike gets a price, call and put row in GetSymbols, so the three
                        // lists grow together and share indexes.
                        for (int i = startIndex; i <= endIndex; i++)
                        {
                            decimal strike = list_strike[i];
                            // Adjusted strikes inside the window are still dropped when they are
                            // hidden.
                            if (ShowSetPRIADJ || !list_SetPRIADJ_price.Contains(strike))
                            {
                                // Each lookup is guarded, so a strike without a row adds nothing
                                // to that list.
                                if (dict_priceData.ContainsKey(strike))
                                {
                                    PriceData data_price = dict_priceData[strike];
                                    list_price_data.Add(data_price);
                                }

                                // The call row is taken from the call dictionary under the same
                                // strike key.
                                if (dict_optionDataC.ContainsKey(strike))
                                {
                                    OptionData data_diff_call = dict_optionDataC[strike];
                                    list_option_data_c.Add(data_diff_call);

                                    // Each symbol is recorded once.
                                    if (!list_temp.Contains(data_diff_call.Symbol))
                                    {
                                        list_temp.Add(data_diff_call.Symbol);
                                    }
                                }
                                if (dict_optionDataP.ContainsKey(strike))
                                {
                                    OptionData data_diff_put = dict_optionDataP[strike];
                                    list_option_data_p.Add(data_diff_put);

                                    if (!list_temp.Contains(data_diff_put.Symbol))
                                    {
                                        list_temp.Add(data_diff_put.Symbol);
                                    }
                                }
                            }
                        }

                        // Rows are only removed or inserted, never re-added, so existing row
                        // objects keep their state and bindings. The three collections are changed
                        // at the same index so that price, call and put rows stay aligned. Each
                        // inserted strike goes before the first larger one, which keeps the grid
                        // ascending.
                        view.sync.Post(_ =>
                        {
                            try
                            {
                                // Rows outside the new window are removed; Contains compares
                                // references, so only the exact row objects count.
                                foreach (PriceData item in priceDatas.Cast<PriceData>().ToList())
                                {
                                    // Null rows are not removed by this pass.
                                    if (item != null && !list_price_data.Contains(item))
                                    {
                                        priceDatas.Remove(item);
                                    }
                                }
                                foreach (OptionData item in optionDatas_call.Cast<OptionData>().ToList())
                                {
                                    if (item != null && !list_option_data_c.Contains(item))
                                    {
                                        optionDatas_call.Remove(item);
                                    }
                                }
                                foreach (OptionData item in optionDatas_put.Cast<OptionData>().ToList())
                                {
                                    if (item != null && !list_option_data_p.Contains(item))
                                    {
                                        optionDatas_put.Remove(item);
                                    }
                                }

                                // An empty grid gets the window appended in ascending order, index
                                // by index across the three lists.
                                if (priceDatas.Count == 0)
                                {
                                    // The call and put lists are indexed like the price list,
                                    // relying on the equal lengths noted above.
                                    for (int i=0; i<list_price_data.Count;i++)
                                    {
                                        PriceData priceData = list_price_data[i];
                                        OptionData callData = list_option_data_c[i];
                                        OptionData putData = list_option_data_p[i];


                                        priceDatas.Add(priceData);
                                        optionDatas_call.Add(callData);
                                        optionDatas_put.Add(putData);
                                    }
                                }
                                else
                                {
                                    // Otherwise each row not yet shown is inserted next to its
                                    // neighbours by strike.
                                    for (int i = 0; i < list_price_data.Count; i++)
                                    {
                                        PriceData priceData = list_price_data[i];
                                        OptionData callData = list_option_data_c[i];
                                        OptionData putData = list_option_data_p[i];

                                        // A row already shown keeps its position and object.
                                        if (!priceDatas.Contains(priceData))
                                        {
                                            // For example, with the grid at 2.9, 3.1 and a new
                                            // strike of 3.0, j = 0 matches the between test and
                                            // 3.0 is inserted at index 1.
                                            for (int j = 0; j < priceDatas.Count; j++)
                                            {
                                                // A strike smaller than the first shown row is
                                                // inserted at j = 0, before it.
                                                if (priceDatas[j].Price > priceData.Price)
                                                {
                                                    priceDatas.Insert(j, priceData);
                                                    optionDatas_call.Insert(j, callData);
                                                    optionDatas_put.Insert(j, putData);

                                                    break;
                                                }
                                                else if(j == priceDatas.Count - 1)
                                                {
                                                    // A strike larger than every shown row goes after
                                                    // the last one.
                                                    priceDatas.Insert(j + 1, priceData);
                                                    optionDatas_call.Insert(j + 1, callData);
                                                    optionDatas_put.Insert(j + 1, putData);
                                                    break;
                                                }
                                                else if(priceDatas[j].Price < priceData.Price && priceDatas[j + 1].Price > priceData.Price)
                                                {
                                                    // The same insertion index is used in all three
                                                    // collections so rows stay aligned.
                                                    priceDatas.Insert(j+1, priceData);
                                                    optionDatas_call.Insert(j+1, callData);
                                                    optionDatas_put.Insert(j+1, putData);
                                                    break;
                                                }


                                            }
                                        }
                                    }
                                }
                                
                                // The option grids are scrolled to the top after the rows change.
                                view.SetCallPutScrollToBegining();
                                // SetATM runs again after the rows change, so the new rows get
                                // their ATM colours.
                                SetATM();
                            }
                            catch (Exception ex)
                            {
                                TCoreAPI.Logger.Exception(this, ex);
                            }
                        }, null);
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 根据产品别和合约代码,设置委托方式清单1
        /// </summary>
        /// <param name="Symbol"></param>
        private void SetPositionEffectBySymbol1(string Symbol)
        {
            // Nothing is built without a symbol, so the combo keeps its previous items.
            if (string.IsNullOrEmpty(Symbol))
            {
                return;
            }

            // The whole rebuild is posted to the UI thread, where the combo list and its index are
            // changed.
            view.sync.Post(_ =>
            {
                try
                {
                    // The index is set to -1 before clearing, so the index setter sets
                    // PositionEffectTag1 to "".
                    PositionEffectIndex1 = -1;
                    ListPositionEffect1.Clear();

                    // The allowed position effects come from the instrument info as a
                    // ';'-separated list, e.g. "A;O;C".
                    string openClose = TCoreAPI.Util.GetInstrumentInfo(Symbol).PositionEffect;

                    // An empty string splits into one empty element, so the Contains tests all
                    // fail and the openClose == "" tests below decide.
                    string[] openCloseArray2 = openClose.Split(';');
                    ComboBoxItem tempItem = null;

                    // Auto open/close support adds two automatic items, tagged "4" and "401".
                    if (openCloseArray2.Contains("A") || openCloseArray2.Contains("AC")) //支持自动开平
                    {
                        tempItem = new ComboBoxItem();
                        tempItem.FontSize = 13;
                        tempItem.Tag = "4"; //自动
                        tempItem.Content = I4Framework.Func.GetResource("PositionEffect.k" + tempItem.Tag.ToString(), "自动").ToString();
                        ListPositionEffect1.Add(tempItem);

                        tempItem = new ComboBoxItem();
                        tempItem.FontSize = 13;
                        tempItem.Tag = "401"; //自动（指定卖开）
                        tempItem.Content = I4Framework.Func.GetResource("PositionEffect.k" + tempItem.Tag.ToString(), "自动 (指定卖开)").ToString();
                        ListPositionEffect1.Add(tempItem);

                        // The "5" item appears only for symbols containing ".SHFE." or ".INE." and
                        // only when closing is allowed or nothing is listed.
                        if (openCloseArray2.Contains("C") || openClose == "")
                        {
                            if (Symbol.Contains(".SHFE.") || Symbol.Contains(".INE."))
                            {
                                tempItem = new ComboBoxItem();
                                tempItem.FontSize = 13;
                                tempItem.Tag = "5"; //自动（先平昨再开仓）
                                tempItem.Content = I4Framework.Func.GetResource("PositionEffect.k" + tempItem.Tag.ToString(), "自动 (先平昨再开仓)").ToString();
                                ListPositionEffect1.Add(tempItem);
                            }
                        }
                    }

                    // An empty effect list enables both open and close, so a symbol without the
                    // field still offers both.
                    if (openCloseArray2.Contains("O") || openClose == "")
                    {
                        tempItem = new ComboBoxItem();
                        tempItem.FontSize = 13;
                        tempItem.Tag = "0"; //开仓
                        tempItem.Content = I4Framework.Func.GetResource("PositionEffect.k" + tempItem.Tag.ToString(), "开仓").ToString();
                        ListPositionEffect1.Add(tempItem);
                    }
                    // Symbols containing ".SHFE." or ".INE." get separate "2" and "3" close items;
                    // all others get a single "1" item.
                    if (openCloseArray2.Contains("C") || openClose == "")
                    {
                        if (Symbol.Contains(".SHFE.") || Symbol.Contains(".INE."))
                        {
                            tempItem = new ComboBoxItem();
                            tempItem.FontSize = 13;
                            tempItem.Tag = "2"; //平今
                            tempItem.Content = I4Framework.Func.GetResource("PositionEffect.k" + tempItem.Tag.ToString(), "平今").ToString();
                            ListPositionEffect1.Add(tempItem);

                            tempItem = new ComboBoxItem();
                            tempItem.FontSize = 13;
                            tempItem.Tag = "3"; //平昨
                            tempItem.Content = I4Framework.Func.GetResource("PositionEffect.k" + tempItem.Tag.ToString(), "平昨").ToString();
                            ListPositionEffect1.Add(tempItem);
                        }
                        else
                        {
                            tempItem = new ComboBoxItem();
                            tempItem.FontSize = 13;
                            tempItem.Tag = "1"; //平仓
                            tempItem.Content = I4Framework.Func.GetResource("PositionEffect.k" + tempItem.Tag.ToString(), "平仓").ToString();
                            ListPositionEffect1.Add(tempItem);
                        }
                    }

                    // A trade preference for the symbol picks the initial item; without one, the
                    // first item is used.
                    string openClose2 = TCoreAPI.Util.GetTradePreferenceSetting(Symbol).POSITION_EFFECT;
                    if (string.IsNullOrEmpty(openClose2))
                    {
                        // An empty combo gets -1, which makes the index setter leave the tag
                        // empty.
                        if (ListPositionEffect1.Count > 0)
                        {
                            PositionEffectIndex1 = 0;
                        }
                        else
                        {
                            PositionEffectIndex1 = -1;
                        }
                    }
                    else
                    {
                        string tempStr = "";
                        // Maps the preference code to a combo tag: 0→401, 1→4, 2→5, 3→0, 4→1, 5→2,
                        // 6→3. An unlisted or absent tag leaves the index at -1, and the first
                        // item is then chosen.
                        switch (openClose2)
                        {
                            case "0":
                                tempStr = "401";
                                break;
                            case "1":
                                tempStr = "4";
                                break;
                            case "2":
                                tempStr = "5";
                                break;
                            case "3":
                                tempStr = "0";
                                break;
                            case "4":
                                tempStr = "1";
                                break;
                            case "5":
                                tempStr = "2";
                                break;
                            case "6":
                                tempStr = "3";
                                break;
                        }

                        // The first item whose tag matches is selected; no match leaves the index
                        // at -1.
                        foreach (ComboBoxItem item in ListPositionEffect1)
                        {
                            if (item.Tag.ToString() == tempStr)
                            {
                                PositionEffectIndex1 = ListPositionEffect1.IndexOf(item);
                                break;
                            }
                        }
                    }

                    // The fallback picks the first item whenever a preference named an item the
                    // list does not contain.
                    if (PositionEffectIndex1 == -1)
                    {
                        if (ListPositionEffect1.Count > 0)
                        {
                            PositionEffectIndex1 = 0;
                        }
                    }
                }
                catch (Exception ex)
                {
                    commonLogs.Error(this, ex);
                }
            }, null);
        }

        /// <summary>
        /// 根据产品别和合约代码,设置开平仓清单
        /// </summary>
        /// <param name="Symbol"></param>
        private void SetPositionEffectBySymbol2(string Symbol)
        {
            // Same rules as SetPositionEffectBySymbol1, applied to the hedge underlying and the
            // second list.
            if (string.IsNullOrEmpty(Symbol))
            {
                return;
            }

            // Posted to the UI thread like the account-1 version.
            view.sync.Post(_ =>
            {

                try
                {
                    // Set to -1 before clearing, as in the account-1 version.
                    PositionEffectIndex2 = -1;
                    ListPositionEffect2.Clear();

                    // The effect string of the underlying is split by ';' like the option one.
                    string openClose = TCoreAPI.Util.GetInstrumentInfo(Symbol).PositionEffect;

                    string[] openCloseArray2 = openClose.Split(';');
                    ComboBoxItem tempItem = null;

                    // Auto support adds the "4" item; the "401" item depends on the symbol prefix
                    // below.
                    if (openCloseArray2.Contains("A") || openCloseArray2.Contains("AC")) //支持自动开平
                    {
                        tempItem = new ComboBoxItem();
                        tempItem.FontSize = 13;
                        tempItem.Tag = "4"; //自动
                        tempItem.Content = I4Framework.Func.GetResource("PositionEffect.k" + tempItem.Tag.ToString(), "自动").ToString();
                        ListPositionEffect2.Add(tempItem);

                        // Unlike the option list, "401" is offered only for symbols starting with
                        // "TC.O" or "TC.F".
                        if (Symbol.StartsWith("TC.O") || Symbol.StartsWith("TC.F"))
                        {
                            tempItem = new ComboBoxItem();
                            tempItem.FontSize = 13;
                            tempItem.Tag = "401"; //自动（指定卖开）  
                            tempItem.Content = I4Framework.Func.GetResource("PositionEffect.k" + tempItem.Tag.ToString(), "自动 (指定卖开)").ToString();
                            ListPositionEffect2.Add(tempItem);
                        }

                        if (openCloseArray2.Contains("C") || openClose == "")
                        {
                            if (Symbol.Contains(".SHFE.") || Symbol.Contains(".INE."))
                            {
                                tempItem = new ComboBoxItem();
                                tempItem.FontSize = 13;
                                tempItem.Tag = "5"; //自动（先平昨再开仓）
                                tempItem.Content = I4Framework.Func.GetResource("PositionEffect.k" + tempItem.Tag.ToString(), "自动 (先平昨再开仓)").ToString();
                                ListPositionEffect2.Add(tempItem);
                            }
                        }
                    }

                    // Open and close items follow the same rules as in the option list.
                    if (openCloseArray2.Contains("O") || openClose == "")
                    {
                        tempItem = new ComboBoxItem();
                        tempItem.FontSize = 13;
                        tempItem.Tag = "0"; //开仓
                        tempItem.Content = I4Framework.Func.GetResource("PositionEffect.k" + tempItem.Tag.ToString(), "开仓").ToString();
                        ListPositionEffect2.Add(tempItem);
                    }
                    if (openCloseArray2.Contains("C") || openClose == "")
                    {
                        if (Symbol.Contains(".SHFE.") || Symbol.Contains(".INE."))
                        {
                            tempItem = new ComboBoxItem();
                            tempItem.FontSize = 13;
                            tempItem.Tag = "2"; //平今
                            tempItem.Content = I4Framework.Func.GetResource("PositionEffect.k" + tempItem.Tag.ToString(), "平今").ToString();
                            ListPositionEffect2.Add(tempItem);

                            tempItem = new ComboBoxItem();
                            tempItem.FontSize = 13;
                            tempItem.Tag = "3"; //平昨
                            tempItem.Content = I4Framework.Func.GetResource("PositionEffect.k" + tempItem.Tag.ToString(), "平昨").ToString();
                            ListPositionEffect2.Add(tempItem);
                        }
                        else
                        {
                            tempItem = new ComboBoxItem();
                            tempItem.FontSize = 13;
                            tempItem.Tag = "1"; //平仓
                            tempItem.Content = I4Framework.Func.GetResource("PositionEffect.k" + tempItem.Tag.ToString(), "平仓").ToString();
                            ListPositionEffect2.Add(tempItem);
                        }
                    }

                    // The preference mapping below is the same as the account-1 one.
                    string openClose2 = TCoreAPI.Util.GetTradePreferenceSetting(Symbol).POSITION_EFFECT;
                    if (string.IsNullOrEmpty(openClose2))
                    {
                        if (ListPositionEffect2.Count > 0)
                        {
                            PositionEffectIndex2 = 0;
                        }
                        else
                        {
                            PositionEffectIndex2 = -1;
                        }
                    }
                    else
                    {
                        string tempStr = "";
                        // Preference codes map to tags as in SetPositionEffectBySymbol1: 0→401,
                        // 1→4, 2→5, 3→0, 4→1, 5→2, 6→3.
                        switch (openClose2)
                        {
                            case "0":
                                tempStr = "401";
                                break;
                            case "1":
                                tempStr = "4";
                                break;
                            case "2":
                                tempStr = "5";
                                break;
                            case "3":
                                tempStr = "0";
                                break;
                            case "4":
                                tempStr = "1";
                                break;
                            case "5":
                                tempStr = "2";
                                break;
                            case "6":
                                tempStr = "3";
                                break;
                        }

                        foreach (ComboBoxItem item in ListPositionEffect2)
                        {
                            if (item.Tag.ToString() == tempStr)
                            {
                                PositionEffectIndex2 = ListPositionEffect2.IndexOf(item);
                                break;
                            }
                        }
                    }

                    // The first item is the fallback when nothing matched.
                    if (PositionEffectIndex2 == -1)
                    {
                        if (ListPositionEffect2.Count > 0)
                        {
                            PositionEffectIndex2 = 0;
                        }
                    }
                }
                catch (Exception ex)
                {
                    commonLogs.Error(this, ex);
                }
            }, null);
        }

        /// <summary>
        /// 获取标的物
        /// </summary>
        private void GetUnderlying(string symbol)
        {
            try
            {
                // Both underlyings are cleared first, so a failed lookup leaves them empty rather
                // than stale.
                m_underlying = "";
                m_underlying_G = "";
                // The sentinel disables dollar Greeks and makes SetATM use the middle strike until
                // a trade of the new pricing underlying arrives.
                m_targetPrice = long.MinValue;
                // Two underlying lookups are made; which one is used depends on the exchange in
                // the option symbol.
                string underlying = TCoreAPI.Util.GetUnderlying(symbol);
                string underlying_F = TCoreAPI.Util.GetUnderlying_F(symbol);
                // The pricing underlying is taken from the option's "Underlying.G" field whatever
                // the exchange.
                m_underlying_G = TCoreAPI.Util.GetSingleInstrumentInfo("Underlying.G", symbol);

                TCoreAPI.Logger.Debug(this, "[GetUnderlying] symbol=" + symbol + " underlying=" + underlying + " underlying_F=" + underlying_F + " underlying_G=" + m_underlying_G);
                // Without a plain underlying nothing is set, and m_underlying stays empty.
                if (!string.IsNullOrEmpty(underlying))
                {
                    // For SSE or SZSE options the plain underlying is the hedge leg.
                    if(symbol.Contains(".SSE.") || symbol.Contains(".SZSE."))
                    {
                        m_underlying = underlying;
                        // Adding it to list_symbol lets its positions pass the series filters.
                        list_symbol.Add(m_underlying);
                    }
                    else if (!underlying_F.StartsWith("TC.F.U_"))
                    {
                        // For other exchanges the underlying from GetUnderlying_F is used, unless
                        // it starts with "TC.F.U_", which leaves m_underlying empty.
                        m_underlying = underlying_F;
                        list_symbol.Add(m_underlying);
                    }

                    TCoreAPI.Logger.Debug(this, "[GetSymbols] m_underlying=" + m_underlying);


                    if (!string.IsNullOrEmpty(m_underlying))
                    {

                        // A failed parse writes 0, and the next test then replaces it with 1.
                        decimal.TryParse(TCoreAPI.Util.GetSingleInstrumentInfo("6", m_underlying), out m_pointValue_underlying);
                        if (m_pointValue_underlying <= 0)
                        {
                            // A value of 1 keeps the ratio m_pointValue_underlying /
                            // m_pointValue_option usable.
                            m_pointValue_underlying = 1;
                        }
                        TCoreAPI.Logger.Debug(this, "[GetSymbols] m_pointValue_underlying=" + m_pointValue_underlying);


                    }
                }

            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 取消所有股票行情订阅
        /// </summary>
        private void UnSubAll()
        {
            // Runs on a new thread so the caller does not wait for the service calls.
            new Thread(() =>
            {
                try
                {
                    foreach (string symbol in list_sub_symbol)
                    {
                        // Each symbol is released with the view's hash code, the tag it was
                        // subscribed under.
                        QuoteService.UnSubSymbolEx(symbol, view.GetHashCode().ToString());
                        QuoteService.UnSubGreeksEx(symbol, view.GetHashCode().ToString());
                    }
                    // The list is emptied only after every symbol was released.
                    list_sub_symbol.Clear();
                }
                catch (Exception ex)
                {
                    commonLogs.Error(this, ex);
                }
            }).Start();
        }


        /// <summary>
        /// 开始计算持仓数量
        /// </summary>
        public void StartCalcPositionQty()
        {
            // Same enqueue-then-wake pattern as StartChangeShowStrike.
            queue_CalcPositionQty.Enqueue(1);
            if (worker_CalcPositionQty == null)
            {
                worker_CalcPositionQty = new Worker_CalcPositionQty(this);
                worker_CalcPositionQty.Start();
            }
            else
            {
                worker_CalcPositionQty.Resume();
            }
        }

        /// <summary>
        /// 计算持仓数量
        /// </summary>
        public void CalcPositionQty()
        {
            try
            {
                // An already-drained queue makes this pass a no-op.
                if (queue_CalcPositionQty.Count > 0)
                {
                    while (queue_CalcPositionQty.Count > 0)
                    {
                        // Draining first means signals queued during the calculation trigger one
                        // more pass.
                        queue_CalcPositionQty.TryDequeue(out var n1);
                    }

                    #region 期权

                    //清空净额
                    foreach (OptionData item in dict_symbol_data.Values.ToList())
                    {
                        // Every row is zeroed first, so symbols without a position show 0 instead
                        // of an old value.
                        item.NetQty = 0;
                    }

                    //统计期权净买卖额
                    int optionNetQty_Call = 0;
                    int optionNetQty_Put = 0;
                    // Without an option account the call and put totals stay 0.
                    if (TradingAccount1 != null)
                    {
                        foreach (string symbol in dict_position1.Keys)
                        {
                            // Only symbols of the loaded series count, since dict_position1 can
                            // still hold positions of an older series.
                            if (list_symbol.Contains(symbol))
                            {
                                Position p = dict_position1[symbol];
                                // The account is checked again because dict_position1 may still
                                // hold positions of a previously chosen account.
                                if (p.BrokerID + "-" + p.AccountID == TradingAccount1.BrokerId + "-" + TradingAccount1.AccountId)
                                {
                                    // Net quantity is long minus short; 5 long and 2 short give 3.
                                    int netQty = p.SumLongQty - p.SumShortQty;

                                    // Positions whose CallPut is neither "C" nor "P" count in
                                    // neither total, though their row still shows the net
                                    // quantity.
                                    if (p.CallPut == "C")
                                    {
                                        optionNetQty_Call += netQty;
                                    }
                                    else if (p.CallPut == "P")
                                    {
                                        optionNetQty_Put += netQty;
                                    }

                                    if (dict_symbol_data.TryGetValue(symbol, out var optionData))
                                    {
                                        optionData.NetQty = netQty;
                                    }
                                }
                            }
                        }
                    }

                    // Assigned through the setters, so the bound totals and their colour codes
                    // update.
                    OptionNetQtyCall = optionNetQty_Call;
                    OptionNetQtyPut = optionNetQty_Put;

                    #endregion

                    #region 标的物

                    //统计标的买卖数量
                    int underlyingSumLongQty = 0;
                    int underlyingSumShortQty = 0;
                    foreach (string symbol in dict_position2.Keys)
                    {
                        // Only the hedge underlying is counted.
                        if (m_underlying == symbol)
                        {
                            Position p = dict_position2[symbol];
                            underlyingSumLongQty += p.SumLongQty;
                            underlyingSumShortQty += p.SumShortQty;
                        }
                    }

                    // Long and short are kept apart for the underlying, while options show a
                    // single net value.
                    UnderlyingSumLongQty = underlyingSumLongQty;
                    UnderlyingSumShortQty = underlyingSumShortQty;
                    #endregion
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }




        /// <summary>
        /// 开始计算盈亏
        /// </summary>
        public void StartCalcPL()
        {
            queue_CalcPL.Enqueue(1);
            if (worker_CalcPL == null)
            {
                worker_CalcPL = new Worker_CalcPL(this);
                worker_CalcPL.Start();
            }
            else
            {
                worker_CalcPL.Resume();
            }
        }

        /// <summary>
        /// 计算盈亏
        /// </summary>
        public void CalcPL()
        {
            try
            {
                if (queue_CalcPL.Count > 0)
                {
                    while (queue_CalcPL.Count > 0)
                    {
                        queue_CalcPL.TryDequeue(out var n1);
                    }

                    // All totals start at 0 on each pass and are rebuilt from the position maps.
                    decimal FloatProfitByDate_All = 0;
                    decimal FloatProfitByDate_Option = 0;
                    decimal FloatProfitByDate_Underlying = 0;


                    decimal FloatProfitByTrade_All = 0;
                    decimal FloatProfitByTrade_Option = 0;
                    decimal FloatProfitByTrade_Underlying = 0;


                    decimal MarketPrice_Option=0;


                    decimal DDelta = 0;
                    decimal PctDGamma = 0;
                    decimal DVega = 0;
                    decimal DTheta = 0;

                    #region 期权

                    // Option sums come from account-1 positions of the loaded series.
                    foreach (string symbol in dict_position1.Keys)
                    {
                        if (list_symbol.Contains(symbol))
                        {
                            FloatProfitByDate_Option += dict_position1[symbol].FloatProfitByDate;
                            FloatProfitByTrade_Option += dict_position1[symbol].FloatProfitByTrade;

                            // Market value is summed for options only; the underlying adds none.
                            MarketPrice_Option += dict_position1[symbol].MarketPrice;
                            DDelta += dict_position1[symbol].DDelta;
                            PctDGamma += dict_position1[symbol].PctDGamma;
                            DVega += dict_position1[symbol].DVega;
                            DTheta += dict_position1[symbol].DTheta;
                        }
                    }

                    #endregion

                    #region 标的

                    // The underlying part adds the hedge underlying's profits and dollar Greeks.
                    foreach (string symbol in dict_position2.Keys)
                    {
                        if (m_underlying == symbol)
                        {
                            FloatProfitByDate_Underlying += dict_position2[symbol].FloatProfitByDate;
                            FloatProfitByTrade_Underlying += dict_position2[symbol].FloatProfitByTrade;

                            DDelta += dict_position2[symbol].DDelta;
                            PctDGamma += dict_position2[symbol].PctDGamma;
                            DVega += dict_position2[symbol].DVega;
                            DTheta += dict_position2[symbol].DTheta;
                        }
                    }

                    #endregion

                    // The totals are option plus underlying, for both profit kinds.
                    FloatProfitByDate_All = FloatProfitByDate_Option + FloatProfitByDate_Underlying;
                    plDatas[0].FloatProfitByDate_All = FloatProfitByDate_All;
                    plDatas[0].FloatProfitByDate_Option = FloatProfitByDate_Option;
                    plDatas[0].FloatProfitByDate_Underlying = FloatProfitByDate_Underlying;

                    FloatProfitByTrade_All = FloatProfitByTrade_Option + FloatProfitByTrade_Underlying;
                    plDatas[0].FloatProfitByTrade_All = FloatProfitByTrade_All;
                    plDatas[0].FloatProfitByTrade_Option = FloatProfitByTrade_Option;
                    plDatas[0].FloatProfitByTrade_Underlying = FloatProfitByTrade_Underlying;
                    plDatas[0].MarketPrice_Option = MarketPrice_Option;

                    // The dollar Greeks shown here are sums of the values carried by the
                    // positions; this method computes none of them.
                    plDatas[0].DDelta = DDelta;
                    plDatas[0].PctDGamma = PctDGamma;
                    plDatas[0].DVega = DVega;
                    plDatas[0].DTheta = DTheta;

                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 开始计算持仓的Greeks
        /// </summary>
        public void StartCalcPositionGreeks()
        {
            // Same enqueue-then-wake pattern as the other Start methods.
            queue_CalcPositionGreeks.Enqueue(1);
            if (worker_CalcPositionGreeks == null)
            {
                worker_CalcPositionGreeks = new Worker_CalcPositionGreeks(this);
                worker_CalcPositionGreeks.Start();
            }
            else
            {
                worker_CalcPositionGreeks.Resume();
            }
        }

        /// <summary>
        /// 计算持仓的Greeks
        /// </summary>
        public void CalcPositionGreeks()
        {
            try
            {
                if (queue_CalcPositionGreeks.Count > 0)
                {
                    while (queue_CalcPositionGreeks.Count > 0)
                    {
                        queue_CalcPositionGreeks.TryDequeue(out var n1);
                    }

                    long temp_Delta = 0;
                    long temp_Gamma = 0;
                    long temp_Theta = 0;
                    long temp_Vega = 0;
                    long temp_Rho = 0;


                    #region 期权

                    foreach (string symbol in dict_position1.Keys)
                    {
                        // Net quantity as in CalcPositionQty; 4 long and 1 short give 3.
                        int netQty = dict_position1[symbol].SumLongQty - dict_position1[symbol].SumShortQty;
                        // Flat positions and symbols of other series are skipped.
                        if (netQty != 0 && list_symbol.Contains(symbol))
                        {
                            // A symbol without Greeks yet adds nothing. For example, a stored
                            // delta of 5e9 and a net quantity of -3 add -1.5e10.
                            if (dict_symbol_delta.TryGetValue(symbol, out var delta))
                            {
                                temp_Delta += delta * netQty;
                            }
                            if (dict_symbol_gamma.TryGetValue(symbol, out var gamma))
                            {
                                temp_Gamma += gamma * netQty;
                            }
                            if (dict_symbol_theta.TryGetValue(symbol, out var theta))
                            {
                                temp_Theta += theta * netQty;
                            }
                            if (dict_symbol_vega.TryGetValue(symbol, out var vega))
                            {
                                temp_Vega += vega * netQty;
                            }
                            if (dict_symbol_rho.TryGetValue(symbol, out var rho))
                            {
                                temp_Rho += rho * netQty;
                            }
                        }
                    }
                    #endregion

                    #region 标的

                    // The underlying adds delta only, converted into option-delta units.
                    foreach (string symbol in dict_position2.Keys)
                    {
                        int netQty = dict_position2[symbol].SumLongQty - dict_position2[symbol].SumShortQty;
                        if (netQty != 0 && m_underlying == symbol)
                        {
                            // Both point values must be positive, so a series without a point
                            // value adds no underlying delta.
                            if (m_pointValue_option > 0 && m_pointValue_underlying > 0)
                            {
                                // One underlying unit equals the point-value ratio in option
                                // units. For example, a ratio of 0.001 and a net quantity of 200
                                // add 0.2 × delta_multiple × 1e10.
                                long temp_Delta2 = (long)((m_pointValue_underlying / m_pointValue_option) * Common.delta_multiple * 1e10M);
                                temp_Delta += temp_Delta2 * netQty;
                            }
                        }
                    }
                    #endregion

                    // These position totals feed CalcOrderGreeks and CalcExpectDelta, which add
                    // the selected orders to them.
                    plDatas[0].Delta = temp_Delta;
                    plDatas[0].Gamma = temp_Gamma;
                    plDatas[0].Theta = temp_Theta;
                    plDatas[0].Vega = temp_Vega;
                    plDatas[0].Rho = temp_Rho;

                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 开始计算Delta
        /// </summary>
        public void StartCalcOrderGreeks()
        {
            // Signalled by price changes and check-box changes.
            queue_CalcOrderGreeks.Enqueue(1);
            if (worker_CalcOrderGreeks == null)
            {
                worker_CalcOrderGreeks = new Worker_CalcOrderGreeks(this);
                worker_CalcOrderGreeks.Start();
            }
            else
            {
                worker_CalcOrderGreeks.Resume();
            }
        }

        /// <summary>
        /// 计算Order的Greeks
        /// </summary>
        public void CalcOrderGreeks()
        {
            try
            {
                if (queue_CalcOrderGreeks.Count > 0)
                {
                    while (queue_CalcOrderGreeks.Count > 0)
                    {
                        queue_CalcOrderGreeks.TryDequeue(out var n1);
                    }

                    // The position totals are added first, then the selected orders on top.
                    long temp_Delta = 0;
                    long temp_Gamma = 0;
                    long temp_Theta = 0;
                    long temp_Vega = 0;
                    long temp_Rho = 0;

                    decimal temp_DDelta = 0;
                    decimal temp_PctDGamma = 0;
                    decimal temp_DTheta = 0;
                    decimal temp_DVega = 0;

                    // Hedge cost is summed only from the selected orders; positions add none.
                    decimal HedgeCost = 0;




                    #region Position

                    {
                        //持仓

                        temp_Delta += plDatas[0].Delta;
                        // plDatas[0].Delta comes from CalcPositionGreeks on another worker, so it
                        // may be one update behind.
                        temp_Gamma += plDatas[0].Gamma;
                        temp_Theta += plDatas[0].Theta;
                        temp_Vega += plDatas[0].Vega;
                        temp_Rho += plDatas[0].Rho;

                        // Position dollar Greeks are the sums CalcPL stored in plDatas[0].
                        temp_DDelta += plDatas[0].DDelta;
                        temp_PctDGamma += plDatas[0].PctDGamma;
                        temp_DTheta += plDatas[0].DTheta;
                        temp_DVega += plDatas[0].DVega;

                    }

                    #endregion

                    #region 期权

                    

                    // Calls and puts are treated alike, so they are joined into one copied list.
                    List<OptionData> list_data_opt = list_selected_call.ToList();
                    list_data_opt.AddRange(list_selected_put.ToList());


                    foreach (OptionData optionData in list_data_opt)
                    {
                        // The row's quantity is taken as entered; the sign comes from the side
                        // below.
                        int qty = optionData.Qty;

                        // A zero or negative quantity contributes nothing.
                        if (qty > 0)
                        {
                            // Sells count with a negative quantity in every Greek.
                            if (optionData.Side == (int)Puzzle.Predefine.Domains.Side.Sell)
                            {
                                qty = -qty;
                            }

                            // These stay in the 1e10-scaled long units used by the position
                            // totals.
                            temp_Delta += optionData.Delta * qty;
                            temp_Gamma += optionData.Gamma * qty;
                            temp_Theta += optionData.Theta * qty;
                            temp_Vega += optionData.Vega * qty;
                            temp_Rho += optionData.Rho * qty;




                            if (m_targetPrice != long.MinValue)
                            {
                                // For example, a stored delta of 0.5 × 1e10 × delta_multiple, a
                                // point value of 10000, qty 2 and a price of 3.0 give 0.5 × 10000
                                // × 2 × 3.0 = 30000.
                                temp_DDelta += ((decimal)optionData.Delta / 1e10M / Common.delta_multiple) * (decimal)optionData.PointValue * (decimal)qty * m_targetPrice;

                                // One percent of gamma times point value, quantity and price
                                // squared; gamma 2, point value 10000, qty 1 and price 3 give
                                // 1800.
                                temp_PctDGamma += 0.01M * (decimal)optionData.Gamma / 1e10M * optionData.PointValue * (decimal)qty * m_targetPrice * m_targetPrice;
                            }

                            // Dollar theta and vega need no underlying price, so they are added
                            // even before the first trade.
                            temp_DTheta += ((decimal)optionData.Theta / 1e10M) * optionData.PointValue * (decimal)qty;

                            temp_DVega += ((decimal)optionData.Vega / 1e10M) * optionData.PointValue * (decimal)qty;

                            // Each row's order hedge cost is summed as is.
                            HedgeCost += optionData.HedgeCost_Order;
                        }
                    }



                    #endregion

                    #region 标的
                    // The underlying counts only when it exists and is checked.
                    if (!string.IsNullOrEmpty(underlyingDatas[0].Symbol) && underlyingDatas[0].IsChecked)
                    {
                        // Zero or negative quantities add nothing, as for options.
                        int qty = underlyingDatas[0].Qty;
                        if (qty > 0)
                        {
                            if (underlyingDatas[0].Side == (int)Puzzle.Predefine.Domains.Side.Sell)
                            {
                                qty = -qty;
                            }

                            // QtyDelta is added as is, unlike options where qty is negated for
                            // sells. Its sign is handled inside UnderlyingData.
                            temp_Delta += underlyingDatas[0].QtyDelta;

                            
                            if (m_targetPrice != long.MinValue)
                            {
                                // The option point value converts underlying delta back into
                                // money, mirroring the conversion in CalcPositionGreeks.
                                temp_DDelta += ((decimal)underlyingDatas[0].QtyDelta / 1e10M / Common.delta_multiple) * m_pointValue_option * m_targetPrice;
                            }

                            HedgeCost += underlyingDatas[0].HedgeCost_Order;
                        }

                    }
                    #endregion



                    // The combined position-plus-order figures go to the Greeks row.
                    greeksDatas[0].Delta = temp_Delta;
                    greeksDatas[0].Gamma = temp_Gamma;
                    greeksDatas[0].Theta = temp_Theta;
                    greeksDatas[0].Vega = temp_Vega;
                    greeksDatas[0].Rho = temp_Rho;

                    greeksDatas[0].DDelta = temp_DDelta;
                    greeksDatas[0].PctDGamma = temp_PctDGamma;
                    greeksDatas[0].DTheta = temp_DTheta;
                    greeksDatas[0].DVega = temp_DVega;

                    greeksDatas[0].HedgeCost = HedgeCost;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 开始计算对冲方向
        /// </summary>
        public void StartSetHedgeSide()
        {
            // Signalled by target and expected-delta changes and, during loading, once per strike.
            queue_SetHedgeSide.Enqueue(1);
            if (worker_SetHedgeSide == null)
            {
                worker_SetHedgeSide = new Worker_SetHedgeSide(this);
                worker_SetHedgeSide.Start();
            }
            else
            {
                worker_SetHedgeSide.Resume();
            }
        }

        /// <summary>
        /// 计算对冲方向
        /// </summary>
        public void SetHedgeSide()
        {
            try
            {
                if (queue_SetHedgeSide.Count > 0)
                {
                    // Drained like the other queues, so many signals cause one pass.
                    while (queue_SetHedgeSide.Count > 0)
                    {
                        queue_SetHedgeSide.TryDequeue(out var n1);
                    }

                    // TargetDelta is a decimal compared with long.MinValue. ExpectDelta holds the
                    // sentinel until the first CalcExpectDelta.
                    if (TargetDelta == long.MinValue || ExpectDelta == long.MinValue)
                    {
                        return;
                    }

                    // ExpectDelta is scaled by 1e10 and delta_multiple. For example, with a target
                    // of 0 and an expected delta of 0.3, needToAdd is -0.3, which sells calls and
                    // buys puts.
                    decimal needToAdd = TargetDelta - (decimal)ExpectDelta / 1e10M / Common.delta_multiple;





                    // Each option row's side is set from the sign of needToAdd, then its hedge
                    // quantity is recomputed.
                    foreach (OptionData item in dict_symbol_data.Values.ToList())
                    {
                        // A call adds delta when bought, so calls are bought when delta must rise
                        // and sold when it must fall.
                        if (item.Symbol.Contains(".C."))
                        {
                            if (needToAdd >= 0)
                            {
                                item.HedgeSide = (int)Puzzle.Predefine.Domains.Side.Buy;
                            }
                            else
                            {
                                item.HedgeSide = (int)Puzzle.Predefine.Domains.Side.Sell;
                            }
                        }
                        else
                        {
                            // Puts carry negative delta, so their side is the opposite of a
                            // call's.
                            if (needToAdd >= 0)
                            {
                                item.HedgeSide = (int)Puzzle.Predefine.Domains.Side.Sell;
                            }
                            else
                            {
                                item.HedgeSide = (int)Puzzle.Predefine.Domains.Side.Buy;
                            }
                        }
                        // The hedge quantity depends on the side just set, so it is recomputed
                        // after each change.
                        item.CalcHedgeQty();
                    }

                    // The underlying row is updated only when a hedge underlying exists.
                    if (m_underlying != "")
                    {
                        if (needToAdd >= 0)
                        {
                            underlyingDatas[0].HedgeSide = (int)Puzzle.Predefine.Domains.Side.Buy;
                        }
                        else
                        {
                            underlyingDatas[0].HedgeSide = (int)Puzzle.Predefine.Domains.Side.Sell;
                        }

                        // Recomputed after its side, like the option rows.
                        underlyingDatas[0].CalcHedgeQty();
                    }


                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }



        /// <summary>
        /// Queues a recalculation of the expected delta, the position delta plus the checked
        /// orders; GetSymbols signals it once per strike.
        /// </summary>
        public void StartCalcExpectDelta()
        {
            queue_CalcExpectDelta.Enqueue(1);
            if (worker_CalcExpectDelta == null)
            {
                worker_CalcExpectDelta = new Worker_CalcExpectDelta(this);
                worker_CalcExpectDelta.Start();
            }
            else
            {
                worker_CalcExpectDelta.Resume();
            }
        }



        /// <summary>
        /// Adds the delta of each checked row to the position delta and assigns the sum to
        /// ExpectDelta, which then moves the dial and resets the hedge side.
        /// </summary>
        public void CalcExpectDelta()
        {
            try
            {
                if (queue_CalcExpectDelta.Count > 0)
                {
                    while (queue_CalcExpectDelta.Count > 0)
                    {
                        queue_CalcExpectDelta.TryDequeue(out var n1);
                    }
                    // Accumulates in the same 1e10-scaled long units as the position delta.
                    long temp = 0;

                    // Only checked rows with a known delta and a positive quantity count. For
                    // example, a sold call with a delta of 0.4 and qty 3 subtracts 1.2 in scaled
                    // units.
                    foreach (OptionData item in dict_optionDataC.Values.ToList())
                    {
                        if (item.IsChecked && item.Delta != long.MinValue && item.Qty > 0)
                        {
                            if (item.Side == (int)Puzzle.Predefine.Domains.Side.Buy)
                            {
                                temp += item.Delta * item.Qty;
                            }
                            else
                            {
                                temp -= item.Delta * item.Qty;
                            }
                        }
                    }

                    // Puts follow the same rule; their own negative delta sets the direction.
                    foreach (OptionData item in dict_optionDataP.Values.ToList())
                    {
                        if (item.IsChecked && item.Delta != long.MinValue && item.Qty > 0)
                        {
                            if (item.Side == (int)Puzzle.Predefine.Domains.Side.Buy)
                            {
                                temp += item.Delta * item.Qty;
                            }
                            else
                            {
                                temp -= item.Delta * item.Qty;
                            }
                        }
                    }



                    // The underlying's QtyDelta is added as is, the same treatment CalcOrderGreeks
                    // gives it.
                    if (m_underlying != "" && underlyingDatas[0].IsChecked)
                    {
                        temp += underlyingDatas[0].QtyDelta;
                    }

                    // Setting ExpectDelta moves the dial and re-runs SetHedgeSide through its
                    // setter.
                    ExpectDelta = plDatas[0].Delta + temp;

                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }



        /// <summary>
        /// Keeps the selected-call and selected-put lists in step with the check boxes. The symbol
        /// decides the side: ".C." means call. Duplicates are not added. Order Greeks are
        /// recalculated after every change.
        /// </summary>
        public void SetCallPutCheck(string symbol, bool isChecked)
        {
            try
            {
                // Unknown symbols are ignored and nothing is recalculated.
                if (dict_symbol_data.TryGetValue(symbol, out var optionData))
                {
                    // The row's flag is set first, so the branch below reads the new state.
                    optionData.IsChecked = isChecked;


                    // The side is decided from the symbol, as everywhere else in this class.
                    if (optionData.Symbol.Contains(".C."))
                    {
                        if (optionData.IsChecked)
                        {
                            if (!list_selected_call.Contains(optionData))
                            {
                                list_selected_call.Add(optionData);
                            }
                        }
                        else
                        {
                            // Removing a row that is not in the list does nothing.
                            list_selected_call.Remove(optionData);
                        }
                    }
                    else
                    {
                        if (optionData.IsChecked)
                        {
                            if (!list_selected_put.Contains(optionData))
                            {
                                list_selected_put.Add(optionData);
                            }
                        }
                        else
                        {
                            list_selected_put.Remove(optionData);
                        }
                    }
                    // Both counters are refreshed after any change so the bound counts match the
                    // lists.
                    SelectCount_Call = list_selected_call.Count;
                    SelectCount_Put = list_selected_put.Count;


                    // Order Greeks are recalculated with the new selection.
                    StartCalcOrderGreeks();
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// 根据委托方式设置到期方式之1
        /// </summary>
        private void SetTimeInForceByOrderType1()
        {
            try
            {
                // Setting -1 before clearing makes the index setter reset TimeInForceTag1 to "".
                TimeInForceIndex1 = -1;
                ListTimeInForce1.Clear();

                // Without an order type label the list stays empty and the index ends at -1.
                if (!string.IsNullOrEmpty(OrderTypeString1))
                {
                    // OrderTypeString1 is used as the matrix key, so it must equal one of the keys
                    // parsed by GetOrderTypeMatrix1.
                    if (dict_orderTypeMatrix1.ContainsKey(OrderTypeString1))
                    {
                        foreach (string item in dict_orderTypeMatrix1[OrderTypeString1])
                        {
                            ComboBoxItem tempItem = new ComboBoxItem();
                            tempItem.FontSize = 13;
                            // Codes are mapped to combo tags 1..8, the same order that SendOrder
                            // converts back to TimeInForce values. An unknown code gets no tag,
                            // and its label falls back to the code.
                            switch (item)
                            {
                                case "ROD":
                                    tempItem.Tag = "1";
                                    break;
                                case "IOC":
                                    tempItem.Tag = "2";
                                    break;
                                case "FOK":
                                    tempItem.Tag = "3";
                                    break;
                                case "GTC":
                                    tempItem.Tag = "4";
                                    break;
                                case "GTD":
                                    tempItem.Tag = "5";
                                    break;
                                case "OPG":
                                    tempItem.Tag = "6";
                                    break;
                                case "GIS":
                                    tempItem.Tag = "7";
                                    break;
                                case "TFXQ":
                                    tempItem.Tag = "8";
                                    break;
                            }

                            // The label is the "TimeInForce.<tag>.Show" resource, with the raw
                            // code as fallback.
                            tempItem.Content = I4Framework.Func.GetResource("TimeInForce." + tempItem.Tag?.ToString() + ".Show", item).ToString();

                            ListTimeInForce1.Add(tempItem);
                        }
                    }
                    else if (OrderTypeString1 == "LAST" || OrderTypeString1 == "MID" || OrderTypeString1 == "HIT" || OrderTypeString1 == "JOIN")
                    {
                        if (dict_orderTypeMatrix1.ContainsKey("LIMIT"))
                        {
                            foreach (string item in dict_orderTypeMatrix1["LIMIT"])
                            {
                                ComboBoxItem tempItem = new ComboBoxItem();
                                tempItem.FontSize = 13;

                                switch (item)
                                {
                                    case "ROD":
                                        tempItem.Tag = "1";
                                        break;
                                    case "IOC":
                                        tempItem.Tag = "2";
                                        break;
                                    case "FOK":
                                        tempItem.Tag = "3";
                                        break;
                                    case "GTC":
                                        tempItem.Tag = "4";
                                        break;
                                    case "GTD":
                                        tempItem.Tag = "5";
                                        break;
                                    case "OPG":
                                        tempItem.Tag = "6";
                                        break;
                                    case "GIS":
                                        tempItem.Tag = "7";
                                        break;
                                    case "TFXQ":
                                        tempItem.Tag = "8";
                                        break;
                                }

                                tempItem.Content = I4Framework.Func.GetResource("TimeInForce." + tempItem.Tag?.ToString() + ".Show", item).ToString();

                                ListTimeInForce1.Add(tempItem);
                            }
                        }
                    }
                }

                // A hidden blank item is put at index 0; for ROD and IOC the list becomes blank,
                // ROD, IOC, and index 1 selects ROD with tag "1".
                if (ListTimeInForce1.Count > 0)
                {
                    ComboBoxItem tempItem = new ComboBoxItem();
                    tempItem.FontSize = 13;
                    tempItem.Content = "";
                    tempItem.Tag = "";
                    tempItem.Visibility = Visibility.Collapsed;
                    ListTimeInForce1.Insert(0, tempItem);

                    // Index 1 is the first real entry, which the setter turns into its tag.
                    TimeInForceIndex1 = 1;
                }
                else
                {
                    TimeInForceIndex1 = -1;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 根据委托方式设置到期方式之2
        /// </summary>
        private void SetTimeInForceByOrderType2()
        {
            try
            {
                // Same steps as SetTimeInForceByOrderType1, for the underlying order settings.
                TimeInForceIndex2 = -1;
                ListTimeInForce2.Clear();

                if (!string.IsNullOrEmpty(OrderTypeString2))
                {
                    // Uses OrderTypeString2 as the key into the underlying's matrix.
                    if (dict_orderTypeMatrix2.ContainsKey(OrderTypeString2))
                    {
                        foreach (string item in dict_orderTypeMatrix2[OrderTypeString2])
                        {
                            ComboBoxItem tempItem = new ComboBoxItem();
                            tempItem.FontSize = 13;
                            switch (item)
                            {
                                case "ROD":
                                    tempItem.Tag = "1";
                                    break;
                                case "IOC":
                                    tempItem.Tag = "2";
                                    break;
                                case "FOK":
                                    tempItem.Tag = "3";
                                    break;
                                case "GTC":
                                    tempItem.Tag = "4";
                                    break;
                                case "GTD":
                                    tempItem.Tag = "5";
                                    break;
                                case "OPG":
                                    tempItem.Tag = "6";
                                    break;
                                case "GIS":
                                    tempItem.Tag = "7";
                                    break;
                                case "TFXQ":
                                    tempItem.Tag = "8";
                                    break;
                            }

                            tempItem.Content = I4Framework.Func.GetResource("TimeInForce." + tempItem.Tag?.ToString() + ".Show", item).ToString();

                            ListTimeInForce2.Add(tempItem);
                        }
                    }
                    else if (OrderTypeString2 == "LAST" || OrderTypeString2 == "MID" || OrderTypeString2 == "HIT" || OrderTypeString2 == "JOIN")
                    {
                        if (dict_orderTypeMatrix2.ContainsKey("LIMIT"))
                        {
                            foreach (string item in dict_orderTypeMatrix2["LIMIT"])
                            {
                                ComboBoxItem tempItem = new ComboBoxItem();
                                tempItem.FontSize = 13;

                                switch (item)
                                {
                                    case "ROD":
                                        tempItem.Tag = "1";
                                        break;
                                    case "IOC":
                                        tempItem.Tag = "2";
                                        break;
                                    case "FOK":
                                        tempItem.Tag = "3";
                                        break;
                                    case "GTC":
                                        tempItem.Tag = "4";
                                        break;
                                    case "GTD":
                                        tempItem.Tag = "5";
                                        break;
                                    case "OPG":
                                        tempItem.Tag = "6";
                                        break;
                                    case "GIS":
                                        tempItem.Tag = "7";
                                        break;
                                    case "TFXQ":
                                        tempItem.Tag = "8";
                                        break;
                                }

                                tempItem.Content = I4Framework.Func.GetResource("TimeInForce." + tempItem.Tag?.ToString() + ".Show", item).ToString();

                                ListTimeInForce2.Add(tempItem);
                            }
                        }
                    }
                }

                // Same hidden blank item at index 0 and default index 1.
                if (ListTimeInForce2.Count > 0)
                {
                    ComboBoxItem tempItem = new ComboBoxItem();
                    tempItem.FontSize = 13;
                    tempItem.Content = "";
                    tempItem.Tag = "";
                    tempItem.Visibility = Visibility.Collapsed;
                    ListTimeInForce2.Insert(0, tempItem);

                    TimeInForceIndex2 = 1;
                }
                else
                {
                    TimeInForceIndex2 = -1;
                }

            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 取得委托方式矩阵1
        /// </summary>
        public void GetOrderTypeMatrix1(string Symbol)
        {
            try
            {
                // The matrix is rebuilt from scratch on every call.
                dict_orderTypeMatrix1.Clear();

                // Without an account the service is asked with empty broker and account ids.
                string brokerId = "";
                string accountId = "";
                if (TradingAccount1 != null)
                {
                    brokerId = TradingAccount1.BrokerId;
                    accountId = TradingAccount1.AccountId;
                }




                if (!string.IsNullOrEmpty(Symbol))
                {

                    // The reply is upper-cased and has the form "TYPE:TIF,TIF;TYPE:TIF", e.g.
                    // "LIMIT:ROD,IOC;MARKET:IOC" gives LIMIT → [ROD, IOC] and MARKET → [IOC].
                    string orderTypeMatrix = AccountService.GetTimeInForce(brokerId, accountId, Symbol, 0).ToUpper();

                    commonLogs.Debug(this, "[GetOrderTypeMatrix1] BrokerId="+brokerId+ " AccountId=" + accountId+ " Symbol="+ Symbol + " orderTypeMatrix=" + orderTypeMatrix);

                    string[] orderTypeMatrixArray = orderTypeMatrix.Split(';');
                    foreach (string str in orderTypeMatrixArray)
                    {
                        // Empty segments, such as the one after a trailing ';', are skipped.
                        if (str != "")
                        {
                            string[] str_array = str.Split(':');
                            List<string> valueArray = str_array[1].Split(',').ToList();

                            dict_orderTypeMatrix1[str_array[0]] = valueArray;
                        }
                    }


                }


                
                // LAST gets LIMIT's list; both keys refer to the same List instance.
                if (dict_orderTypeMatrix1.ContainsKey("LIMIT"))
                {
                    dict_orderTypeMatrix1["LAST"] = dict_orderTypeMatrix1["LIMIT"];
                }

                // The combo is rebuilt on the UI thread from the matrix as it is when the callback
                // runs.
                view.sync.Post(_ =>
                {
                    try
                    {
                        // Set to -1 before clearing, so the index setter resets the tag and label.
                        OrderTypeIndex1 = -1;
                        ListOrderType1.Clear();

                        foreach (string strKey in dict_orderTypeMatrix1.Keys)
                        {
                            ComboBoxItem tempItem = new ComboBoxItem();
                            tempItem.FontSize = 13;
                            // Only LAST gets a tag here; other matrix keys are not listed in the
                            // combo.
                            switch (strKey)
                            {
                                case "LAST":
                                    tempItem.Tag = "100";
                                    break;
                            }

                            if (tempItem.Tag != null)
                            {
                                tempItem.Content = I4Framework.Func.GetResource("OrderTypeDisplay." + tempItem.Tag?.ToString(), "").ToString();

                                // The foreground is read from the "DataGridFG" resource, then LAST
                                // is coloured orange.
                                tempItem.Foreground = I4Framework.Func.GetResource("DataGridFG", null) as SolidColorBrush;
                                if (strKey == "LAST")
                                {
                                    tempItem.Foreground = Brushes.DarkOrange;
                                }
                                ListOrderType1.Add(tempItem);
                            }
                        }


                        // The two quote-relative items "1099" and "1199" are appended after the
                        // matrix items; their labels come from the OrderTypeDisplay resources 10
                        // and 11.
                        ComboBoxItem tempItem1010 = new ComboBoxItem();
                        tempItem1010.FontSize = 13;
                        tempItem1010.Tag = "1099";
                        tempItem1010.Content = I4Framework.Func.GetResource("OrderTypeDisplay.10", "对方价").ToString();
                        tempItem1010.Foreground = Brushes.DarkOrange;
                        ListOrderType1.Add(tempItem1010);

                        ComboBoxItem tempItem1011 = new ComboBoxItem();
                        tempItem1011.FontSize = 13;
                        tempItem1011.Tag = "1199";
                        tempItem1011.Content = I4Framework.Func.GetResource("OrderTypeDisplay.11", "本方价").ToString();
                        tempItem1011.Foreground = Brushes.DarkOrange;
                        ListOrderType1.Add(tempItem1011);
                        // The two appended items mean the list holds at least two entries here, so
                        // index 0 is chosen.
                        if (ListOrderType1.Count > 0)
                        {
                            OrderTypeIndex1 = 0;
                        }
                        else
                        {
                            OrderTypeIndex1 = -1;
                        }


                    }
                    catch (Exception ex)
                    {
                        commonLogs.Error(this, ex);
                    }

                }, null);



            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 取得委托方式矩阵2
        /// </summary>
        public void GetOrderTypeMatrix2(string Symbol)
        {
            try
            {
                // Same steps as GetOrderTypeMatrix1, using TradingAccount2 and the hedge
                // underlying.
                dict_orderTypeMatrix2.Clear();

                string brokerId = "";
                string accountId = "";
                if (TradingAccount2 != null)
                {
                    brokerId = TradingAccount2.BrokerId;
                    accountId = TradingAccount2.AccountId;
                }




                if (!string.IsNullOrEmpty(Symbol))
                {

                    // The reply has the same "TYPE:TIF,TIF;" form as for options.
                    string orderTypeMatrix = AccountService.GetTimeInForce(brokerId, accountId, Symbol, 0).ToUpper();

                    commonLogs.Debug(this, "[GetOrderTypeMatrix2] BrokerId="+brokerId+ " AccountId=" + accountId+ " Symbol="+ Symbol + " orderTypeMatrix=" + orderTypeMatrix);

                    string[] orderTypeMatrixArray = orderTypeMatrix.Split(';');
                    foreach (string str in orderTypeMatrixArray)
                    {
                        if (str != "")
                        {
                            string[] str_array = str.Split(':');
                            List<string> valueArray = str_array[1].Split(',').ToList();

                            dict_orderTypeMatrix2[str_array[0]] = valueArray;
                        }
                    }


                }


                
                // LAST again shares LIMIT's list.
                if (dict_orderTypeMatrix2.ContainsKey("LIMIT"))
                {
                    dict_orderTypeMatrix2["LAST"] = dict_orderTypeMatrix2["LIMIT"];
                }

                view.sync.Post(_ =>
                {
                    try
                    {
                        OrderTypeIndex2 = -1;
                        ListOrderType2.Clear();

                        foreach (string strKey in dict_orderTypeMatrix2.Keys)
                        {
                            ComboBoxItem tempItem = new ComboBoxItem();
                            tempItem.FontSize = 13;
                            // Unlike the option combo, HIT and JOIN from the matrix are listed
                            // here with tags "10" and "11".
                            switch (strKey)
                            {
                                case "LAST":
                                    tempItem.Tag = "100";
                                    break;
                                case "HIT":
                                    tempItem.Tag = "10";
                                    break;
                                case "JOIN":
                                    tempItem.Tag = "11";
                                    break;
                            }

                            if (tempItem.Tag != null)
                            {
                                tempItem.Content = I4Framework.Func.GetResource("OrderTypeDisplay." + tempItem.Tag?.ToString(), "").ToString();

                                tempItem.Foreground = I4Framework.Func.GetResource("DataGridFG", null) as SolidColorBrush;
                                if (strKey == "LAST")
                                {
                                    tempItem.Foreground = Brushes.DarkOrange;
                                }
                                ListOrderType2.Add(tempItem);
                            }
                        }

                        // The synthetic "1099" item is added only when the matrix has no HIT, so
                        // the opposite-price choice appears once.
                        if(!dict_orderTypeMatrix2.Keys.Contains("HIT"))
                        {
                            ComboBoxItem tempItem1010 = new ComboBoxItem();
                            tempItem1010.FontSize = 13;
                            tempItem1010.Tag = "1099";
                            tempItem1010.Content = I4Framework.Func.GetResource("OrderTypeDisplay.10", "对方价").ToString();
                            tempItem1010.Foreground = Brushes.DarkOrange;
                            ListOrderType2.Add(tempItem1010);
                        }

                        // Likewise "1199" is added only when JOIN is missing.
                        if (!dict_orderTypeMatrix2.Keys.Contains("JOIN"))
                        {
                            ComboBoxItem tempItem1011 = new ComboBoxItem();
                            tempItem1011.FontSize = 13;
                            tempItem1011.Tag = "1199";
                            tempItem1011.Content = I4Framework.Func.GetResource("OrderTypeDisplay.11", "本方价").ToString();
                            tempItem1011.Foreground = Brushes.DarkOrange;
                            ListOrderType2.Add(tempItem1011);
                        }
                        // As with options, index 0 is chosen whenever the list has entries.
                        if (ListOrderType2.Count > 0)
                        {
                            OrderTypeIndex2 = 0;
                        }
                        else
                        {
                            OrderTypeIndex2 = -1;
                        }


                    }
                    catch (Exception ex)
                    {
                        commonLogs.Error(this, ex);
                    }

                }, null);



            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }


        public void GetTradePreferenceSetting(string symbol, bool change_order_type, bool change_qty)
        {

        }

        /// <summary>
        /// Sends every selected option with a quantity above 0 through TradingAccount1_2 and the
        /// checked underlying through TradingAccount2_2, then clears the check boxes. It runs on
        /// its own thread. The once-only notice about the per-second order limit is shown
        /// synchronously on the UI thread first, and "don't show again" writes 0 to
        /// UserSetting.ini.
        /// </summary>
        public void SendOrder()
        {
            // The whole send runs on a new thread; only the notice dialog touches the UI thread.
            new Thread(() =>
            {
                try
                {
                    // The notice is considered only when something is selected.
                    if (list_selected_call.Count + list_selected_put.Count > 0 || (!string.IsNullOrEmpty(m_underlying) && underlyingDatas[0].IsChecked))
                    {
                        // The global flag must be "1" before the per-user setting is checked.
                        string tempStr_2 = I4Framework.Func.GetAppGlobalPermanentData("ShowNewOrderPlaceCountMessage", "0");
                        if (tempStr_2 == "1")
                        {
                            string s_1 = I4Framework.Prop.AppGlobalRootPath + "UserSetting.ini";

                            tempStr_2 = "1";
                            // Without a settings file the value stays "1", so the notice is shown.
                            if (File.Exists(s_1))
                            {
                                tempStr_2 = TCoreAPI.Util.ReadString("Common", "ShowNewOrderPlaceCountMessage", "1", s_1);
                            }

                            if (tempStr_2 == "1")
                            {
                                // Invoke blocks this thread until the dialog closes, so no order
                                // is sent before the user dismisses it.
                                view.Dispatcher.Invoke(() =>
                                {
                                    DialogWindow msg = new DialogWindow(false)
                                    {
                                        Width = 350,
                                        Height = 200,
                                        Owner = (Window.GetWindow(view)),
                                        txtBlock1 = { Text = I4Framework.Func.GetResource("CommonDialogMsg.1", "触发每秒下单数限制设定，程式开启自适应，延迟发单。").ToString() },
                                        btn_no = { Visibility = Visibility.Collapsed },
                                        checkBox = { Visibility = Visibility.Visible, Content = I4Framework.Func.GetResource("CommonDialogMsg.2", "下次不再提示").ToString() }
                                    };

                                    msg.ShowDialog();

                                    // The "don't show again" choice is saved only when the box was
                                    // ticked.
                                    if (msg.checkBox.IsChecked == true)
                                    {
                                        TCoreAPI.Util.WriteString("Common", "ShowNewOrderPlaceCountMessage", "0", s_1);
                                    }
                                });
                            }
                        }
                    }



                    // Option orders need a position account selected, but each order carries the
                    // ids of TradingAccount1_2.
                    if (TradingAccount1 != null)
                    {
                        List<OptionData> list_data_opt = list_selected_call.ToList();
                        list_data_opt.AddRange(list_selected_put.ToList());


                        foreach (OptionData optionData in list_data_opt)
                        {
                            // Rows with zero or negative quantity are skipped.
                            int qty = optionData.Qty;

                            if (qty > 0)
                            {
                                OrderData orderData = new OrderData();
                                orderData.Symbol = optionData.Symbol;

                                // Any side other than Buy is sent as a sell.
                                if (optionData.Side == (int)Puzzle.Predefine.Domains.Side.Buy)
                                {
                                    orderData.BSType = BSType.Buy;
                                }
                                else
                                {
                                    orderData.BSType = BSType.Sell;
                                }

                                orderData.AccountId = TradingAccount1_2.AccountId;
                                orderData.BrokerId = TradingAccount1_2.BrokerId;
                                orderData.OrderQty = optionData.Qty;
                                // UserKey3 marks orders that came from this window.
                                orderData.UserKey3 = "DeltaSpiritLevelView";
                                // AutoAdditional is set only when chasing is on; otherwise it
                                // keeps its default.
                                if (AutoChase1)
                                {
                                    orderData.AutoAdditional = AutoChase1;
                                }
                                // FitOrderFreq=1 accompanies the notice shown above about delaying
                                // orders when the per-second limit is reached.
                                orderData.ExtCommands = "FitOrderFreq=1";

                                // Tags 1 to 8 map back to ROD as TIF_DAY, then IOC, FOK, GTC, GTD,
                                // OPG, GIS and TFXQ. An empty tag leaves the default time in
                                // force.
                                if (TimeInForceTag1 == "1")
                                {
                                    orderData.TimeInForce = TimeInForce.TIF_DAY;
                                }
                                else if (TimeInForceTag1 == "2")
                                {
                                    orderData.TimeInForce = TimeInForce.TIF_IOC;
                                }
                                else if (TimeInForceTag1 == "3")
                                {
                                    orderData.TimeInForce = TimeInForce.TIF_FOK;
                                }
                                else if (TimeInForceTag1 == "4")
                                {
                                    orderData.TimeInForce = TimeInForce.TIF_GTC;
                                }
                                else if (TimeInForceTag1 == "5")
                                {
                                    orderData.TimeInForce = TimeInForce.TIF_GTD;
                                }
                                else if (TimeInForceTag1 == "6")
                                {
                                    orderData.TimeInForce = TimeInForce.TIF_OPG;
                                }
                                else if (TimeInForceTag1 == "7")
                                {
                                    orderData.TimeInForce = TimeInForce.TIF_GIS;
                                }
                                else if (TimeInForceTag1 == "8")
                                {
                                    orderData.TimeInForce = TimeInForce.TIF_TFXQ;
                                }

                                //开平方式：Open = 1 Close= 2, CloseToday = 7 , CloseYesterdays= 8, Auto = 3, ForceOpen = 4; ForceClose = 5;  ForceAuto = 10;ForceAutoSSP = 11;

                                if (PositionEffectTag1 == "0")
                                {
                                    // The position-effect tags follow the combo tags built by
                                    // SetPositionEffectBySymbol1; an unmatched tag leaves
                                    // OpenClose at its default.
                                    orderData.OpenClose = OpenCloseType.Open;
                                }
                                else if (PositionEffectTag1 == "1")
                                {
                                    orderData.OpenClose = OpenCloseType.Close;
                                }
                                else if (PositionEffectTag1 == "2")
                                {
                                    orderData.OpenClose = OpenCloseType.CloseToday;
                                }
                                else if (PositionEffectTag1 == "3")
                                {
                                    orderData.OpenClose = OpenCloseType.CloseYesterdays;
                                }
                                else if (PositionEffectTag1 == "4")
                                {
                                    orderData.OpenClose = OpenCloseType.Auto;
                                }
                                else if (PositionEffectTag1 == "401")
                                {
                                    orderData.OpenClose = OpenCloseType.ForceAuto;
                                }
                                else if (PositionEffectTag1 == "5")
                                {
                                    orderData.OpenClose = OpenCloseType.ForceAutoClose;
                                }
                                else if (PositionEffectTag1 == "10")
                                {
                                    orderData.OpenClose = OpenCloseType.ForceOpen;
                                }
                                else if (PositionEffectTag1 == "11")
                                {
                                    orderData.OpenClose = OpenCloseType.ForceClose;
                                }





                                // Quote-relative limit prices are written as "SIDE±nT", meaning n
                                // ticks. For example, a buy at the opposite price with OrderTick1
                                // = 2 becomes "ASK+2T", and a sell becomes "BID-2T". Own price
                                // uses BID for buys and ASK for sells, and LAST uses the last
                                // trade.
                                if (OrderTypeTag1 == "10" || OrderTypeTag1 == "1099")
                                {
                                    // Any order type tag other than those tested here leaves
                                    // OrderType and DisplayPrice unset on orderData.
                                    orderData.OrderType = OrderType.Qlimit;
                                    if (orderData.BSType == BSType.Buy)
                                    {
                                        orderData.DisplayPrice = "ASK+" + OrderTick1.ToString() + "T";
                                    }
                                    else
                                    {
                                        orderData.DisplayPrice = "BID-" + OrderTick1.ToString() + "T";
                                    }
                                }
                                else if (OrderTypeTag1 == "11" || OrderTypeTag1 == "1199")
                                {
                                    orderData.OrderType = OrderType.Qlimit;
                                    if (orderData.BSType == BSType.Buy)
                                    {
                                        orderData.DisplayPrice = "BID+" + OrderTick1.ToString() + "T";

                                    }
                                    else
                                    {
                                        orderData.DisplayPrice = "ASK-" + OrderTick1.ToString() + "T";
                                    }
                                }
                                else if (OrderTypeTag1 == "100")
                                {
                                    // The last-trade type applies the same tick offset to the last
                                    // price.
                                    orderData.OrderType = OrderType.Qlimit;
                                    if (orderData.BSType == BSType.Buy)
                                    {
                                        orderData.DisplayPrice = "LAST+" + OrderTick1.ToString() + "T";
                                    }
                                    else
                                    {
                                        orderData.DisplayPrice = "LAST-" + OrderTick1.ToString() + "T";
                                    }
                                }



                                // One order per selected row, calls before puts, in their
                                // selection order.
                                OrderService.SendOrder(orderData);

                                commonLogs.Debug(this, $"[SendOrder] ●[Symbol]{orderData.Symbol} ●[BrokerId]{orderData.BrokerId} ●[AccountId]{orderData.AccountId} ●[OrderQty]{orderData.OrderQty} ●[UserKey1]{orderData.UserKey1} ●[UserKey2]{orderData.UserKey2} ●[UserKey3]{orderData.UserKey3} ●[BSType]{orderData.BSType} ●[OrderType]{orderData.OrderType} ●[OpenClose]{orderData.OpenClose} ●[TimeInForce]{orderData.TimeInForce} ●[DisplayPrice]{orderData.DisplayPrice} ●[StopPrice]{orderData.StopPrice} ●[TouchPrice]{orderData.TouchPrice} ●[TouchField]{orderData.TouchField} ●[TouchCondition]{orderData.TouchCondition} ●[GroupType]{orderData.GroupType} ●[GroupID]{orderData.GroupID} ●[ExtCommands]{orderData.ExtCommands} ●[Synthetic]{orderData.Synthetic} ●[SlicedType]{orderData.SlicedType} ●[DiscloseQty]{orderData.DiscloseQty} ●[AutoAdditional]{orderData.AutoAdditional}");
                            }


                        }
                    }

                    // The underlying order needs account 2, a hedge underlying and the check box,
                    // and it carries the ids of TradingAccount2_2.
                    if (TradingAccount2 != null && !string.IsNullOrEmpty(m_underlying) && underlyingDatas[0].IsChecked)
                    {
                        // A zero or negative quantity sends nothing.
                        int qty = underlyingDatas[0].Qty;

                        if (qty > 0)
                        {
                            UnderlyingData rowData = underlyingDatas[0];
                            OrderData orderData = new OrderData();
                            orderData.Symbol = rowData.Symbol;

                            if (rowData.Side == (int)Puzzle.Predefine.Domains.Side.Buy)
                            {
                                orderData.BSType = BSType.Buy;
                            }
                            else
                            {
                                orderData.BSType = BSType.Sell;
                            }

                            orderData.AccountId = TradingAccount2_2.AccountId;
                            orderData.BrokerId = TradingAccount2_2.BrokerId;
                            orderData.OrderQty = rowData.Qty;
                            orderData.UserKey3 = "DeltaSpiritLevelView";
                            if (AutoChase2)
                            {
                                orderData.AutoAdditional = AutoChase2;
                            }
                            orderData.ExtCommands = "FitOrderFreq=1";

                            // The same tag-to-time-in-force mapping as for options, using the
                            // account-2 tags.
                            if (TimeInForceTag2 == "1")
                            {
                                orderData.TimeInForce = TimeInForce.TIF_DAY;
                            }
                            else if (TimeInForceTag2 == "2")
                            {
                                orderData.TimeInForce = TimeInForce.TIF_IOC;
                            }
                            else if (TimeInForceTag2 == "3")
                            {
                                orderData.TimeInForce = TimeInForce.TIF_FOK;
                            }
                            else if (TimeInForceTag2 == "4")
                            {
                                orderData.TimeInForce = TimeInForce.TIF_GTC;
                            }
                            else if (TimeInForceTag2 == "5")
                            {
                                orderData.TimeInForce = TimeInForce.TIF_GTD;
                            }
                            else if (TimeInForceTag2 == "6")
                            {
                                orderData.TimeInForce = TimeInForce.TIF_OPG;
                            }
                            else if (TimeInForceTag2 == "7")
                            {
                                orderData.TimeInForce = TimeInForce.TIF_GIS;
                            }
                            else if (TimeInForceTag2 == "8")
                            {
                                orderData.TimeInForce = TimeInForce.TIF_TFXQ;
                            }

                            //开平方式：Open = 1 Close= 2, CloseToday = 7 , CloseYesterdays= 8, Auto = 3, ForceOpen = 4; ForceClose = 5;  ForceAuto = 10;ForceAutoSSP = 11;

                            if (PositionEffectTag2 == "0")
                            {
                                // The same position-effect mapping as for options, using
                                // PositionEffectTag2.
                                orderData.OpenClose = OpenCloseType.Open;
                            }
                            else if (PositionEffectTag2 == "1")
                            {
                                orderData.OpenClose = OpenCloseType.Close;
                            }
                            else if (PositionEffectTag2 == "2")
                            {
                                orderData.OpenClose = OpenCloseType.CloseToday;
                            }
                            else if (PositionEffectTag2 == "3")
                            {
                                orderData.OpenClose = OpenCloseType.CloseYesterdays;
                            }
                            else if (PositionEffectTag2 == "4")
                            {
                                orderData.OpenClose = OpenCloseType.Auto;
                            }
                            else if (PositionEffectTag2 == "401")
                            {
                                orderData.OpenClose = OpenCloseType.ForceAuto;
                            }
                            else if (PositionEffectTag2 == "5")
                            {
                                orderData.OpenClose = OpenCloseType.ForceAutoClose;
                            }
                            else if (PositionEffectTag2 == "10")
                            {
                                orderData.OpenClose = OpenCloseType.ForceOpen;
                            }
                            else if (PositionEffectTag2 == "11")
                            {
                                orderData.OpenClose = OpenCloseType.ForceClose;
                            }




                            // Prices follow the same "SIDE±nT" rules with OrderTick2.
                            if (OrderTypeTag2 == "10" || OrderTypeTag2 == "1099")
                            {
                                orderData.OrderType = OrderType.Qlimit;
                                if (orderData.BSType == BSType.Buy)
                                {
                                    orderData.DisplayPrice = "ASK+" + OrderTick2.ToString() + "T";
                                }
                                else
                                {
                                    orderData.DisplayPrice = "BID-" + OrderTick2.ToString() + "T";
                                }
                            }
                            else if (OrderTypeTag2 == "11" || OrderTypeTag2 == "1199")
                            {
                                orderData.OrderType = OrderType.Qlimit;
                                if (orderData.BSType == BSType.Buy)
                                {
                                    orderData.DisplayPrice = "BID+" + OrderTick2.ToString() + "T";

                                }
                                else
                                {
                                    orderData.DisplayPrice = "ASK-" + OrderTick2.ToString() + "T";
                                }
                            }
                            else if (OrderTypeTag2 == "100")
                            {
                                orderData.OrderType = OrderType.Qlimit;
                                if (orderData.BSType == BSType.Buy)
                                {
                                    orderData.DisplayPrice = "LAST+" + OrderTick2.ToString() + "T";
                                }
                                else
                                {
                                    orderData.DisplayPrice = "LAST-" + OrderTick2.ToString() + "T";
                                }
                            }

                            // The underlying order is sent after all option orders.
                            OrderService.SendOrder(orderData);

                            commonLogs.Debug(this, $"[SendOrder] ●[Symbol]{orderData.Symbol} ●[BrokerId]{orderData.BrokerId} ●[AccountId]{orderData.AccountId} ●[OrderQty]{orderData.OrderQty} ●[UserKey1]{orderData.UserKey1} ●[UserKey2]{orderData.UserKey2} ●[UserKey3]{orderData.UserKey3} ●[BSType]{orderData.BSType} ●[OrderType]{orderData.OrderType} ●[OpenClose]{orderData.OpenClose} ●[TimeInForce]{orderData.TimeInForce} ●[DisplayPrice]{orderData.DisplayPrice} ●[StopPrice]{orderData.StopPrice} ●[TouchPrice]{orderData.TouchPrice} ●[TouchField]{orderData.TouchField} ●[TouchCondition]{orderData.TouchCondition} ●[GroupType]{orderData.GroupType} ●[GroupID]{orderData.GroupID} ●[ExtCommands]{orderData.ExtCommands} ●[Synthetic]{orderData.Synthetic} ●[SlicedType]{orderData.SlicedType} ●[DiscloseQty]{orderData.DiscloseQty} ●[AutoAdditional]{orderData.AutoAdditional}");
                        }
                    }

                    // Check boxes are cleared on this thread once every order was sent.
                    ResetSelection();
                }
                catch (Exception ex)
                {
                    commonLogs.Error(this, ex);
                }
            }).Start();
        }


        /// <summary>
        /// Builds the confirmation rows: the underlying first, then the options. IDs run from 1 in
        /// insertion order. The combo indexes must be valid here; a -1 throws, and the error is
        /// logged.
        /// </summary>
        public void SetDetailData()
        {
            try
            {
                // Calls then puts, joined into one copied list as in CalcOrderGreeks.
                List<OptionData> list_data_opt = list_selected_call.ToList();
                list_data_opt.AddRange(list_selected_put.ToList());

                // The confirmation list is rebuilt from scratch, so IDs restart at 1.
                detailDatas.Clear();


                // The underlying row comes first when it exists and is checked.
                if (underlyingDatas[0] != null && !string.IsNullOrEmpty(underlyingDatas[0].Symbol) && underlyingDatas[0].IsChecked)
                {
                    DetailData detailData = new DetailData(underlyingDatas[0].Symbol);

                    detailData.Qty = underlyingDatas[0].Qty;
                    detailData.Side = underlyingDatas[0].Side;
                    // Labels are taken from the selected combo items, not from the tags.
                    detailData.OrderTypeString = ListOrderType2[OrderTypeIndex2].Content.ToString();
                    detailData.TimeInForceString = ListTimeInForce2[TimeInForceIndex2].Content.ToString();

                    detailData.OrderTick = OrderTick2;

                    detailData.PositionEffectString = ListPositionEffect2[PositionEffectIndex2].Content.ToString();
                    detailData.HedgeCost = underlyingDatas[0].HedgeCost_Order;
                    // QtyDelta is used as is, the same value CalcOrderGreeks and CalcExpectDelta
                    // use.
                    detailData.Delta = underlyingDatas[0].QtyDelta;


                    if (m_targetPrice != long.MinValue)
                    {
                        // Dollar delta is shown only once the pricing underlying has traded.
                        detailData.DDelta = ((decimal)underlyingDatas[0].QtyDelta / 1e10M / Common.delta_multiple) * m_pointValue_option * m_targetPrice;
                    }

                    if (TradingAccount2_2 != null)
                    {
                        detailData.Account = TradingAccount2_2.DisplayName;
                    }

                    // The ID is the row's position in the list, counting from 1.
                    detailData.ID = detailDatas.Count + 1;
                    detailDatas.Add(detailData);
                }

                foreach (OptionData optionData in list_data_opt)
                {
                    // One confirmation row per selected option.
                    DetailData detailData = new DetailData(optionData.Symbol);

                    detailData.Qty = optionData.Qty;
                    detailData.Side = optionData.Side;
                    detailData.OrderTypeString = ListOrderType1[OrderTypeIndex1].Content.ToString();
                    detailData.TimeInForceString = ListTimeInForce1[TimeInForceIndex1].Content.ToString();

                    //下单方式
                    detailData.OrderTick = OrderTick1;

                    //开平
                    detailData.PositionEffectString = ListPositionEffect1[PositionEffectIndex1].Content.ToString();

                    detailData.HedgeCost = optionData.HedgeCost_Order;

                    //Delta
                    detailData.Delta = (long)optionData.Delta * (long)optionData.Qty;

                    //DDelta

                    if (m_targetPrice != long.MinValue)
                    {
                        // Same formula as in CalcOrderGreeks, computed before the sign flip.
                        detailData.DDelta = ((decimal)optionData.Delta / 1e10M / Common.delta_multiple) * (decimal)optionData.PointValue * (decimal)optionData.Qty * m_targetPrice;
                    }




                    // Sell orders flip delta and dollar delta after they are computed from a
                    // positive quantity.
                    if (optionData.Side == (int)Puzzle.Predefine.Domains.Side.Sell)
                    {
                        // Flipping after the computation gives a sell of qty 2 the negative of a
                        // buy of qty 2.
                        detailData.Delta *= -1;

                        detailData.DDelta *= -1;
                    }

                    if (TradingAccount1_2 != null)
                    {
                        detailData.Account = TradingAccount1_2.DisplayName;
                    }

                    // IDs continue after the underlying row.
                    detailData.ID = detailDatas.Count + 1;
                    detailDatas.Add(detailData);
                }


            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Clears the call and put check boxes of every strike and the underlying check box.
        /// underlyingDatas[0] must exist.
        /// </summary>
        public void ResetSelection()
        {
            // Flags are cleared on every price row of the series, visible or not.
            foreach (PriceData item in dict_priceData.Values)
            {
                item.IsChecked_Call = false;
                item.IsChecked_Put = false;
            }
            // The underlying row is accessed directly, so underlyingDatas must already hold its
            // row.
            underlyingDatas[0].IsChecked = false;
        }




        #endregion

        #region 界面绑定

        #region 转盘角度

        public double IndicatorAngle
        {
            get
            {
                return _IndicatorAngle;
            }
            set
            {
                // The equality guard skips notifications when an animation step lands on the same
                // angle.
                if (_IndicatorAngle == value)
                    return;

                // SetProperty raises the change that the bound dial follows.
                SetProperty(ref _IndicatorAngle, value, nameof(IndicatorAngle));
            }
        }

        #endregion



        #region 期望Delta 

        /// <summary>
        /// Expected delta scaled by 1e10 and delta_multiple, with long.MinValue meaning none. Every
        /// real change moves the dial and re-runs the hedge side.
        /// </summary>
        public long ExpectDelta
        {
            get
            {
                return _ExpectDelta;
            }
            set
            {
                // An unchanged value returns before the dial and hedge side are touched.
                if (_ExpectDelta == value)
                    return;

                SetProperty(ref _ExpectDelta, value, nameof(ExpectDelta));

                // The formatted string has no backing field, so its change is raised by hand.
                RaisePropertyChanged("ExpectDeltaString");

                // The sentinel never moves the dial or triggers a hedge-side pass.
                if (_ExpectDelta != long.MinValue)
                {
                    // Maps delta -1..+1 onto 0..180 degrees: (d + 1) / 2 × 180. For example, 0
                    // gives 90 and 0.5 gives 135.
                    double newAngle = ((ExpectDelta / 1e10 / (double)Common.delta_multiple - -1) / 2 * 180);

                    // The new angle is queued before the animation dequeues it.
                    AddAngleQueue(newAngle);
                    // Dequeuing in the setter animates on the calling thread, which blocks for up
                    // to animation_time milliseconds per queued angle.
                    DequeueAngleQueue();

                    // The angle worker is created on the first real change and resumed afterwards.
                    if (worker_ChangeAngle == null)
                    {
                        worker_ChangeAngle = new Worker_ChangeAngle(this);
                        worker_ChangeAngle.Start();
                    }
                    else
                    {
                        worker_ChangeAngle.Resume();
                    }

                    // The hedge side follows the new expected delta.
                    StartSetHedgeSide();

                }
            }
        }

        /// <summary>
        /// 输入角度队列
        /// </summary>
        private void AddAngleQueue(double angle)
        {
            queue_angle.Enqueue(angle);
        }

        /// <summary>
        /// 读取角度队列
        /// </summary>
        public void DequeueAngleQueue()
        {

            // Each queued angle is animated in turn until the queue is empty.
            while (true)
            {
                if (!queue_angle.TryDequeue(out var angle))
                {
                    break;
                }
                try
                {
                    // Each animation starts from the dial's current angle.
                    double oldAngle = this.IndicatorAngle;
                    double newAngle = angle;
                    // Angles are clamped to -22..202 degrees; a delta of 1.3 gives (2.3 / 2) × 180
                    // = 207, shown as 202.
                    if (newAngle > 202)
                    {
                        newAngle = 202;
                    }
                    if(newAngle < -22)
                    {
                        newAngle = -22;
                    }
                    // A zero difference skips the animation and its sleeps.
                    double difference = newAngle - oldAngle;

                    if (difference != 0)
                    {
                        // The move is split into animation_frame equal steps; 90 to 135 goes 94.5,
                        // 99, … 135.
                        for (int i = 1; i <= animation_frame; i++)
                        {
                            double tempAngle = i * difference / animation_frame;
                            this.IndicatorAngle = oldAngle + tempAngle;

                            // With the defaults each step sleeps 100 / 10 = 10 milliseconds, 100
                            // in total.
                            Thread.Sleep(animation_time / animation_frame);
                        }
                    }



                }
                catch
                {

                }
            }

        }


        #endregion

        #endregion

        #region 左下角字符串显示

        #region 期望Delta

        /// <summary>
        /// Expected delta in real units to two decimals, or "-" before any value. The setter is
        /// empty because the binding only reads it.
        /// </summary>
        public string ExpectDeltaString
        {
            get
            {
                // The sentinel shows "-" until the first expected delta is calculated.
                if (ExpectDelta == long.MinValue)
                {
                    return "-";
                }
                else
                {
                    // Removes the 1e10 and delta_multiple scaling; a stored 0.3 × 1e10 ×
                    // delta_multiple shows "0.30".
                    return ((decimal)ExpectDelta / 1e10M / Common.delta_multiple).ToString("F2");
                }
            }
            set
            {

            }
        }
        #endregion

        #endregion




        // 目标Delta
        private decimal _TargetDelta;


        /// <summary>
        /// 目标Delta
        /// </summary>
        public decimal TargetDelta
        {
            get
            {
                return _TargetDelta;
            }
            set
            {
                // An unchanged target returns before any hedge-side pass.
                if (_TargetDelta == value)
                    return;

                SetProperty(ref _TargetDelta, value, nameof(TargetDelta));
                RaisePropertyChanged(nameof(TargetDelta));

                // A new target changes needToAdd, so the hedge sides are recomputed.
                StartSetHedgeSide();

            }
        }

        #region 交易账户清单1 2
        private ObservableCollection<ComboBoxItem> _TradingAccountList1;
        /// <summary>
        /// The constructor registers the current instance for cross-thread updates; an instance
        /// assigned later through this setter is not registered.
        /// </summary>
        public ObservableCollection<ComboBoxItem> TradingAccountList1
        {
            get
            {
                return _TradingAccountList1;
            }
            set
            {
                if (_TradingAccountList1 == value)
                    return;
                SetProperty(ref _TradingAccountList1, value, nameof(TradingAccountList1));
            }
        }

        private ObservableCollection<ComboBoxItem> _TradingAccountList2;
        public ObservableCollection<ComboBoxItem> TradingAccountList2
        {
            get
            {
                return _TradingAccountList2;
            }
            set
            {
                if (_TradingAccountList2 == value)
                    return;
                SetProperty(ref _TradingAccountList2, value, nameof(TradingAccountList2));
            }
        }

        private ObservableCollection<ComboBoxItem> _TradingAccountList1_2;
        public ObservableCollection<ComboBoxItem> TradingAccountList1_2
        {
            get
            {
                return _TradingAccountList1_2;
            }
            set
            {
                if (_TradingAccountList1_2 == value)
                    return;
                SetProperty(ref _TradingAccountList1_2, value, nameof(TradingAccountList1_2));
            }
        }

        private ObservableCollection<ComboBoxItem> _TradingAccountList2_2;
        public ObservableCollection<ComboBoxItem> TradingAccountList2_2
        {
            get
            {
                return _TradingAccountList2_2;
            }
            set
            {
                if (_TradingAccountList2_2 == value)
                    return;
                SetProperty(ref _TradingAccountList2_2, value, nameof(TradingAccountList2_2));
            }
        }
        #endregion


        #region 交易账户1
        private int _TradingAccountIndex1 = -1;
        /// <summary>
        /// Selecting the option position account mirrors the index into the order account (1_2),
        /// then reloads positions. A negative index clears option positions and recomputes. The two
        /// lists are filled in step, so the same index names the same account in both.
        /// </summary>
        public int TradingAccountIndex1
        {
            get
            {
                return _TradingAccountIndex1;
            }
            set
            {
                // There is no equality guard, so choosing the same index again clears and
                // re-queries positions.
                SetProperty(ref _TradingAccountIndex1, value, nameof(TradingAccountIndex1));

                // The order account follows the position account at the same index.
                TradingAccountIndex1_2 = _TradingAccountIndex1;

                if (_TradingAccountIndex1 >= 0)
                {
                    // The account is read from the combo item's Tag, set by GetAccountList.
                    TradingAccount1 = TradingAccountList1[_TradingAccountIndex1].Tag as TradingAccount;

                    // Cleared before querying so positions of the previous account cannot remain.
                    dict_position1.Clear();
                    OptionNetQtyCall = 0;
                    OptionNetQtyPut = 0;

                    // Reloads from the cache at once and asks the service for this account.
                    QueryPosition(TradingAccount1);
                }
                else
                {
                    dict_position1.Clear();

                    OptionNetQtyCall = 0;
                    OptionNetQtyPut = 0;
                    StartCalcPL();
                    StartCalcPositionGreeks();
                }

                // Quantity is recalculated on both paths.
                StartCalcPositionQty();
            }
        }
        #endregion




        #region 交易账户2
        private int _TradingAccountIndex2 = -1;
        /// <summary>
        /// Same as TradingAccountIndex1 for the underlying account and the second pair of lists.
        /// </summary>
        public int TradingAccountIndex2
        {
            get
            {
                return _TradingAccountIndex2;
            }
            set
            {
                // Same behaviour as TradingAccountIndex1, for the underlying account.
                SetProperty(ref _TradingAccountIndex2, value, nameof(TradingAccountIndex2));


                // The underlying order account follows at the same index.
                TradingAccountIndex2_2 = _TradingAccountIndex2;


                if (_TradingAccountIndex2 >= 0)
                {
                    TradingAccount2 = TradingAccountList2[_TradingAccountIndex2].Tag as TradingAccount;

                    // Cleared before querying, as on the option side.
                    dict_position2.Clear();

                    UnderlyingSumLongQty = 0;
                    UnderlyingSumShortQty = 0;

                    // Queries only the newly chosen underlying account.
                    QueryPosition(TradingAccount2);
                }
                else
                {
                    dict_position2.Clear();

                    UnderlyingSumLongQty = 0;
                    UnderlyingSumShortQty = 0;

                    StartCalcPL();
                    StartCalcPositionGreeks();
                }

                StartCalcPositionQty();
            }
        }
        #endregion

        #region 交易账户1_2
        private int _TradingAccountIndex1_2 = -1;
        /// <summary>
        /// The order account changes which order types and position effects are allowed, so both
        /// are rebuilt for the current option symbol.
        /// </summary>
        public int TradingAccountIndex1_2
        {
            get
            {
                return _TradingAccountIndex1_2;
            }
            set
            {
                // No equality guard here either, so the order settings are rebuilt even for the
                // same index.
                SetProperty(ref _TradingAccountIndex1_2, value, nameof(TradingAccountIndex1_2));

                if (_TradingAccountIndex1_2 >= 0)
                {
                    // A negative index leaves no order account, and option orders then cannot take
                    // their ids.
                    TradingAccount1_2 = TradingAccountList1_2[_TradingAccountIndex1_2].Tag as TradingAccount;
                }
                else
                {
                    TradingAccount1_2 = null;
                }

                // When the account changes, the TradingAccount1_2 setter has already rebuilt the
                // matrix once; this call builds it again for the current selection.
                GetOrderTypeMatrix1(m_symbol);
                SetPositionEffectBySymbol1(m_symbol);
            }
        }
        #endregion

        #region 交易账户2_2
        private int _TradingAccountIndex2_2 = -1;
        public int TradingAccountIndex2_2
        {
            get
            {
                return _TradingAccountIndex2_2;
            }
            set
            {
                // Same behaviour as TradingAccountIndex1_2, using the hedge underlying.
                SetProperty(ref _TradingAccountIndex2_2, value, nameof(TradingAccountIndex2_2));

                if (_TradingAccountIndex2_2 >= 0)
                {
                    TradingAccount2_2 = TradingAccountList2_2[_TradingAccountIndex2_2].Tag as TradingAccount;
                }
                else
                {
                    TradingAccount2_2 = null;
                }

                // Both underlying lists are rebuilt with the newly chosen order account.
                GetOrderTypeMatrix2(m_underlying);
                SetPositionEffectBySymbol2(m_underlying);
            }
        }
        #endregion

        #region 交易账户

        private TradingAccount _TradingAccount1;
        public TradingAccount TradingAccount1
        {
            get
            {
                return _TradingAccount1;
            }
            set
            {
                if (_TradingAccount1 == value)
                    return;
                SetProperty(ref _TradingAccount1, value, nameof(TradingAccount1));
            }
        }


        private TradingAccount _TradingAccount2;
        public TradingAccount TradingAccount2
        {
            get
            {
                return _TradingAccount2;
            }
            set
            {
                if (_TradingAccount2 == value)
                    return;
                SetProperty(ref _TradingAccount2, value, nameof(TradingAccount2));
            }
        }


        private TradingAccount _TradingAccount1_2;
        public TradingAccount TradingAccount1_2
        {
            get
            {
                return _TradingAccount1_2;
            }
            set
            {
                if (_TradingAccount1_2 == value)
                    return;
                SetProperty(ref _TradingAccount1_2, value, nameof(TradingAccount1_2));

                // The order types allowed depend on the order account, so they are rebuilt for the
                // reference symbol.
                GetOrderTypeMatrix1(m_symbol);
            }
        }
       
        private TradingAccount _TradingAccount2_2;
        public TradingAccount TradingAccount2_2
        {
            get
            {
                return _TradingAccount2_2;
            }
            set
            {
                if (_TradingAccount2_2 == value)
                    return;
                SetProperty(ref _TradingAccount2_2, value, nameof(TradingAccount2_2));

                // Same rebuild for the underlying order account.
                GetOrderTypeMatrix2(m_underlying);
            }
        }
        #endregion

        #region 市场清单
        private ObservableCollection<ComboBoxItem> _ListExchange = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListExchange
        {
            get
            {
                return _ListExchange;
            }
            set
            {
                if (_ListExchange == value)
                    return;
                SetProperty(ref _ListExchange, value, nameof(ListExchange));
            }
        }
        #endregion

        #region 产品系列清单
        private ObservableCollection<ComboBoxItem> _ListClassType = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListClassType
        {
            get
            {
                return _ListClassType;
            }
            set
            {
                if (_ListClassType == value)
                    return;
                SetProperty(ref _ListClassType, value, nameof(ListClassType));
            }
        }
        #endregion

        #region 到期月份清单
        private ObservableCollection<string> _ListMonth = new ObservableCollection<string>();
        public ObservableCollection<string> ListMonth
        {
            get
            {
                return _ListMonth;
            }
            set
            {
                if (_ListMonth == value)
                    return;
                SetProperty(ref _ListMonth, value, nameof(ListMonth));
            }
        }
        #endregion

        #region 市场
        private int _ExchangeIndex = -1;
        /// <summary>
        /// Choosing an exchange resets the class list. The class index change then cascades into
        /// month and symbol loading.
        /// </summary>
        public int ExchangeIndex
        {
            get
            {
                return _ExchangeIndex;
            }
            set
            {
                // Re-choosing the same exchange does not reload its classes.
                if (_ExchangeIndex == value)
                    return;
                SetProperty(ref _ExchangeIndex, value, nameof(ExchangeIndex));
                if (_ExchangeIndex >= 0)
                {
                    // Logs the previous selection before it is replaced.
                    TCoreAPI.Logger.Debug(this, "1 SelectedExchnage=" + SelectedExchnage);
                    // The exchange comes from the combo item's Tag.
                    SelectedExchnage = ListExchange[_ExchangeIndex].Tag as ExchangeInfo;

                    // Loading classes continues the cascade into months and symbols.
                    GetClassTypeList();
                }
            }
        }
        #endregion
        #region 产品系列
        private int _ClassTypeIndex = -1;
        public int ClassTypeIndex
        {
            get
            {
                return _ClassTypeIndex;
            }
            set
            {
                if (_ClassTypeIndex == value)
                    return;
                // A negative index keeps the previous SelectedClassType, but GetMonthList then
                // only clears the months.
                SetProperty(ref _ClassTypeIndex, value, nameof(ClassTypeIndex));
                if (_ClassTypeIndex >= 0)
                {
                    SelectedClassType = ListClassType[_ClassTypeIndex].Tag as ClassTypeInfo;
                }

                // Months are rebuilt on every real index change.
                GetMonthList();
            }
        }
        #endregion
        #region 月份
        private int _MonthIndex = -1;
        /// <summary>
        /// Choosing a month starts the whole series load and sets the view tag to the class name.
        /// </summary>
        public int MonthIndex
        {
            get
            {
                return _MonthIndex;
            }
            set
            {
                if (_MonthIndex == value)
                    return;

                SetProperty(ref _MonthIndex, value, nameof(MonthIndex));
                if (_MonthIndex >= 0)
                {
                    // SelectedMonth is set before GetSymbols, which builds its class-and-month key
                    // from it.
                    SelectedMonth = ListMonth[_MonthIndex];

                    
                    // GetSymbols returns at once when the class and month match the loaded series.
                    GetSymbols();

                    // The view's Tag is set on the UI thread after the load has started.
                    view.sync.Post(_ =>
                    {
                        if (SelectedClassType != null)
                        {
                            view.Tag = SelectedClassType.Name;
                        }
                    }, null);
                }
            }
        }
        #endregion


        #region 市场选择完毕
        /// <summary>
        /// Plain auto-property with no change notification; many methods read it as the current
        /// exchange filter.
        /// </summary>
        public ExchangeInfo SelectedExchnage { get; set; }

        #endregion

        #region 产品系列选择完毕
        public ClassTypeInfo SelectedClassType { get; set; }

        #endregion

        #region 到期月份选择完毕
        public string SelectedMonth { get; set; }

        #endregion

        #region 市场框可用否
        private bool _EnableExchange;
        /// <summary>
        /// Turned on by GetExchangeList once at least one option exchange is listed.
        /// </summary>
        public bool EnableExchange
        {
            get
            {
                return _EnableExchange;
            }
            set
            {
                if (_EnableExchange == value)
                    return;
                SetProperty(ref _EnableExchange, value, nameof(EnableExchange));
            }
        }
        #endregion

        #region 产品系列框可用否
        private bool _EnableClassType;
        /// <summary>
        /// Turned on by GetClassTypeList once at least one class is listed.
        /// </summary>
        public bool EnableClassType
        {
            get
            {
                return _EnableClassType;
            }
            set
            {
                if (_EnableClassType == value)
                    return;
                SetProperty(ref _EnableClassType, value, nameof(EnableClassType));
            }
        }
        #endregion


        #region 期权净买卖额
        private int _OptionNetQtyCall;
        public int OptionNetQtyCall
        {
            get
            {
                return _OptionNetQtyCall;
            }
            set
            {
                if (_OptionNetQtyCall == value)
                    return;
                // The colour code is recomputed by its getter, so its change is raised here.
                SetProperty(ref _OptionNetQtyCall, value, nameof(OptionNetQtyCall));

                RaisePropertyChanged("ColorOptionNetQtyCall");
            }
        }
        private int _OptionNetQtyPut;
        public int OptionNetQtyPut
        {
            get
            {
                return _OptionNetQtyPut;
            }
            set
            {
                if (_OptionNetQtyPut == value)
                    return;
                SetProperty(ref _OptionNetQtyPut, value, nameof(OptionNetQtyPut));

                RaisePropertyChanged("ColorOptionNetQtyPut");
            }
        }

        /// <summary>
        /// Colour code for bindings: 0 when flat, 1 when long, 2 when short.
        /// </summary>
        public int ColorOptionNetQtyCall
        {
            get
            {
                // Net -3 gives 2, net 0 gives 0 and net 4 gives 1; the setter is empty because
                // only the getter is bound.
                if (OptionNetQtyCall == 0)
                {
                    return 0;
                }
                else if (OptionNetQtyCall > 0)
                {
                    return 1;
                }
                else
                {
                    return 2;
                }
            }
            set
            {

            }
        }

        public int ColorOptionNetQtyPut
        {
            get
            {
                // The put colour follows the same 0, 1, 2 scheme as the call colour.
                if (OptionNetQtyPut == 0)
                {
                    return 0;
                }
                else if (OptionNetQtyPut > 0)
                {
                    return 1;
                }
                else
                {
                    return 2;
                }
            }
            set
            {

            }
        }

        #endregion

        #region 标的物BS数量
        private int _UnderlyingSumLongQty;
        public int UnderlyingSumLongQty
        {
            get
            {
                return _UnderlyingSumLongQty;
            }
            set
            {
                if (_UnderlyingSumLongQty == value)
                    return;
                // The colour code of the long total is raised with it.
                SetProperty(ref _UnderlyingSumLongQty, value, nameof(UnderlyingSumLongQty));

                RaisePropertyChanged("ColorUnderlyingSumLongQty");
            }
        }

        private int _UnderlyingSumShortQty;
        public int UnderlyingSumShortQty
        {
            get
            {
                return _UnderlyingSumShortQty;
            }
            set
            {
                if (_UnderlyingSumShortQty == value)
                    return;
                // The colour code of the short total is raised with it.
                SetProperty(ref _UnderlyingSumShortQty, value, nameof(UnderlyingSumShortQty));


                RaisePropertyChanged("ColorUnderlyingSumShortQty");
            }
        }


        /// <summary>
        /// The long and short totals use the same 0, 1, 2 colour scheme as the option totals.
        /// </summary>
        public int ColorUnderlyingSumLongQty
        {
            get
            {
                if (UnderlyingSumLongQty == 0)
                {
                    return 0;
                }
                else if (UnderlyingSumLongQty > 0)
                {
                    return 1;
                }
                else
                {
                    return 2;
                }
            }
            set
            {

            }
        }

        public int ColorUnderlyingSumShortQty
        {
            get
            {
                if (UnderlyingSumShortQty == 0)
                {
                    return 0;
                }
                else if (UnderlyingSumShortQty > 0)
                {
                    return 1;
                }
                else
                {
                    return 2;
                }
            }
            set
            {

            }
        }
        #endregion

        #region 委托方式列表1
        private ObservableCollection<ComboBoxItem> _listOrderType1 = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListOrderType1
        {
            get
            {
                return _listOrderType1;
            }
            set
            {
                if (_listOrderType1 == value)
                    return;
                SetProperty(ref _listOrderType1, value, nameof(ListOrderType1));
            }

        }
        #endregion
        #region 到期方式列表1
        private ObservableCollection<ComboBoxItem> _listTimeInForce1 = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListTimeInForce1
        {
            get
            {
                return _listTimeInForce1;
            }
            set
            {
                if (_listTimeInForce1 == value)
                    return;
                SetProperty(ref _listTimeInForce1, value, nameof(ListTimeInForce1));
            }
        }
        #endregion
        #region 开平方式列表1
        private ObservableCollection<ComboBoxItem> _listPositionEffect1 = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListPositionEffect1
        {
            get
            {
                return _listPositionEffect1;
            }
            set
            {
                if (_listPositionEffect1 == value)
                    return;
                SetProperty(ref _listPositionEffect1, value, nameof(ListPositionEffect1));
            }
        }
        #endregion



        #region 到期方式索引1
        /// <summary>
        /// Starting at 1 skips the hidden blank item that SetTimeInForceByOrderType1 inserts.
        /// </summary>
        private int _timeInForceIndex1 = 1;
        public int TimeInForceIndex1
        {
            get
            {
                return _timeInForceIndex1;
            }
            set
            {
                if (_timeInForceIndex1 == value)
                    return;
                SetProperty(ref _timeInForceIndex1, value, nameof(TimeInForceIndex1));

                // The hidden blank item's Tag is "", so index 0 leaves the tag empty.
                if (ListTimeInForce1.Count > 0 && _timeInForceIndex1 >= 0)
                {
                    TimeInForceTag1 = ListTimeInForce1[_timeInForceIndex1].Tag.ToString();
                }
                else
                {
                    TimeInForceTag1 = "";
                }

            }
        }

        private string _timeInForceTag1;
        public string TimeInForceTag1
        {
            get
            {
                return _timeInForceTag1;
            }
            set
            {
                if (_timeInForceTag1 == value)
                    return;

                SetProperty(ref _timeInForceTag1, value, nameof(TimeInForceTag1));
            }

        }
        #endregion

        #region 开平索引1
        /// <summary>
        /// The starting index is replaced by SetPositionEffectBySymbol1 once a symbol loads.
        /// </summary>
        private int _positionEffectIndex1 = 4;
        public int PositionEffectIndex1
        {
            get
            {
                return _positionEffectIndex1;
            }
            set
            {
                if (_positionEffectIndex1 == value)
                    return;
                SetProperty(ref _positionEffectIndex1, value, nameof(PositionEffectIndex1));
                // The tag is what SendOrder maps to an OpenCloseType; a negative index gives "".
                if (ListPositionEffect1.Count > 0 && _positionEffectIndex1 >= 0)
                {
                    PositionEffectTag1 = ListPositionEffect1[_positionEffectIndex1].Tag.ToString();
                }
                else
                {
                    PositionEffectTag1 = "";
                }

            }
        }

        private string _positionEffectTag1;
        public string PositionEffectTag1
        {
            get
            {
                return _positionEffectTag1;
            }
            set
            {
                if (_positionEffectTag1 == value)
                    return;

                SetProperty(ref _positionEffectTag1, value, nameof(PositionEffectTag1));
            }

        }
        #endregion

        #region 委托方式索引1
        private int _orderTypeIndex1;
        /// <summary>
        /// Changing the order type updates its tag and label, rebuilds the time-in-force list, and
        /// refreshes the hedge cost of rows with a hedge quantity, because the cost shown depends
        /// on the order type.
        /// </summary>
        public int OrderTypeIndex1
        {
            get
            {
                return _orderTypeIndex1;
            }
            set
            {
                if (_orderTypeIndex1 == value)
                    return;
                SetProperty(ref _orderTypeIndex1, value, nameof(OrderTypeIndex1));

                // With an empty list or a negative index both tag and label are cleared.
                if (ListOrderType1.Count > 0 && _orderTypeIndex1 >= 0)
                {
                    // The tag is the one SendOrder tests, e.g. "100" for LAST or "1099" and "1199"
                    // for the appended items.
                    OrderTypeTag1 = ListOrderType1[_orderTypeIndex1].Tag.ToString();

                    // The synthetic tags 1099, 1199 and 1599 read labels from the resources of
                    // types 10, 11 and 15.
                    if (OrderTypeTag1 == "1099")
                    {
                        OrderTypeString1 = I4Framework.Func.GetResource("OrderType.10", "对方价").ToString();
                    }
                    else if (OrderTypeTag1 == "1199")
                    {
                        OrderTypeString1 = I4Framework.Func.GetResource("OrderType.11", "本方价").ToString();
                    }
                    else if (OrderTypeTag1 == "1599")
                    {
                        OrderTypeString1 = I4Framework.Func.GetResource("OrderType.15", "中间价").ToString();
                    }
                    else
                    {
                        // Other tags read the "OrderType.<tag>" resource with an empty fallback.
                        OrderTypeString1 = I4Framework.Func.GetResource("OrderType." + OrderTypeTag1, "").ToString();
                    }
                }
                else
                {
                    OrderTypeTag1 = "";
                    OrderTypeString1 = "";
                }

                // Runs after OrderTypeString1 is set, because the time-in-force list is looked up
                // by that label.
                SetTimeInForceByOrderType1();

                // Only rows with a hedge quantity show a hedge cost, so only they are re-notified.
                foreach (OptionData item in dict_optionDataC.Values.ToList())
                {
                    if (item.HedgeQty > 0)
                    {
                        item.DoNotify("HedgeCostString");
                    }
                }
                foreach (OptionData item in dict_optionDataP.Values.ToList())
                {
                    if (item.HedgeQty > 0)
                    {
                        item.DoNotify("HedgeCostString");
                    }
                }
            }
        }

        private string _orderTypeString1;
        public string OrderTypeString1
        {
            get
            {
                return _orderTypeString1;
            }
            set
            {
                if (_orderTypeString1 == value)
                    return;

                SetProperty(ref _orderTypeString1, value, nameof(OrderTypeString1));
            }

        }

        private string _orderTypeTag1;
        public string OrderTypeTag1
        {
            get
            {
                return _orderTypeTag1;
            }
            set
            {
                if (_orderTypeTag1 == value)
                    return;

                SetProperty(ref _orderTypeTag1, value, nameof(OrderTypeTag1));
            }

        }
        #endregion

        #region 下单方式1
        private int _OrderTick1 = 0;
        /// <summary>
        /// The tick count is the n in the "SIDE±nT" prices built by SendOrder; 0 gives e.g.
        /// "ASK+0T".
        /// </summary>
        public int OrderTick1
        {
            get
            {
                return _OrderTick1;
            }
            set
            {
                if (_OrderTick1 == value)
                    return;
                SetProperty(ref _OrderTick1, value, nameof(OrderTick1));
            }
        }

        #endregion







        #region 委托方式列表2
        private ObservableCollection<ComboBoxItem> _listOrderType2 = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListOrderType2
        {
            get
            {
                return _listOrderType2;
            }
            set
            {
                if (_listOrderType2 == value)
                    return;
                SetProperty(ref _listOrderType2, value, nameof(ListOrderType2));
            }

        }
        #endregion
        #region 到期方式列表2
        private ObservableCollection<ComboBoxItem> _listTimeInForce2 = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListTimeInForce2
        {
            get
            {
                return _listTimeInForce2;
            }
            set
            {
                if (_listTimeInForce2 == value)
                    return;
                SetProperty(ref _listTimeInForce2, value, nameof(ListTimeInForce2));
            }
        }
        #endregion
        #region 开平方式列表2
        private ObservableCollection<ComboBoxItem> _listPositionEffect2 = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListPositionEffect2
        {
            get
            {
                return _listPositionEffect2;
            }
            set
            {
                if (_listPositionEffect2 == value)
                    return;
                SetProperty(ref _listPositionEffect2, value, nameof(ListPositionEffect2));
            }
        }
        #endregion



        #region 到期方式索引2
        /// <summary>
        /// Starting at 2 is an initial value only; SetTimeInForceByOrderType2 resets it to 1 once a
        /// list is built.
        /// </summary>
        private int _timeInForceIndex2 = 2;
        public int TimeInForceIndex2
        {
            get
            {
                return _timeInForceIndex2;
            }
            set
            {
                if (_timeInForceIndex2 == value)
                    return;
                SetProperty(ref _timeInForceIndex2, value, nameof(TimeInForceIndex2));

                if (ListTimeInForce2.Count > 0 && _timeInForceIndex2 >= 0)
                {
                    TimeInForceTag2 = ListTimeInForce2[_timeInForceIndex2].Tag.ToString();
                }
                else
                {
                    TimeInForceTag2 = "";
                }

            }
        }

        private string _timeInForceTag2;
        public string TimeInForceTag2
        {
            get
            {
                return _timeInForceTag2;
            }
            set
            {
                if (_timeInForceTag2 == value)
                    return;

                SetProperty(ref _timeInForceTag2, value, nameof(TimeInForceTag2));
            }

        }
        #endregion

        #region 开平索引2
        private int _positionEffectIndex2 = 4;
        public int PositionEffectIndex2
        {
            get
            {
                return _positionEffectIndex2;
            }
            set
            {
                if (_positionEffectIndex2 == value)
                    return;
                SetProperty(ref _positionEffectIndex2, value, nameof(PositionEffectIndex2));
                if (ListPositionEffect2.Count > 0 && _positionEffectIndex2 >= 0)
                {
                    PositionEffectTag2 = ListPositionEffect2[_positionEffectIndex2].Tag.ToString();
                }
                else
                {
                    PositionEffectTag2 = "";
                }

            }
        }

        private string _positionEffectTag2;
        public string PositionEffectTag2
        {
            get
            {
                return _positionEffectTag2;
            }
            set
            {
                if (_positionEffectTag2 == value)
                    return;

                SetProperty(ref _positionEffectTag2, value, nameof(PositionEffectTag2));
            }

        }
        #endregion

        #region 委托方式索引2
        private int _orderTypeIndex2;
        public int OrderTypeIndex2
        {
            get
            {
                return _orderTypeIndex2;
            }
            set
            {
                if (_orderTypeIndex2 == value)
                    return;
                SetProperty(ref _orderTypeIndex2, value, nameof(OrderTypeIndex2));

                if (ListOrderType2.Count > 0 && _orderTypeIndex2 >= 0)
                {
                    // The same tag-to-label rules as OrderTypeIndex1.
                    OrderTypeTag2 = ListOrderType2[_orderTypeIndex2].Tag.ToString();

                    if (OrderTypeTag2 == "1099")
                    {
                        OrderTypeString2 = I4Framework.Func.GetResource("OrderType.10", "对方价").ToString();
                    }
                    else if (OrderTypeTag2 == "1199")
                    {
                        OrderTypeString2 = I4Framework.Func.GetResource("OrderType.11", "本方价").ToString();
                    }
                    else if (OrderTypeTag2 == "1599")
                    {
                        OrderTypeString2 = I4Framework.Func.GetResource("OrderType.15", "中间价").ToString();
                    }
                    else
                    {
                        OrderTypeString2 = I4Framework.Func.GetResource("OrderType." + OrderTypeTag2, "").ToString();
                    }
                }
                else
                {
                    OrderTypeTag2 = "";
                    OrderTypeString2 = "";
                }

                // Runs after OrderTypeString2 is set, which SetTimeInForceByOrderType2 reads.
                SetTimeInForceByOrderType2();



                // The underlying's hedge cost string is refreshed only when it has a hedge
                // quantity.
                if (!string.IsNullOrEmpty(underlyingDatas[0].Symbol) && underlyingDatas[0].HedgeQty > 0)
                {
                    underlyingDatas[0].DoNotify("HedgeCostString");
                }

            }
        }

        private string _orderTypeString2;
        public string OrderTypeString2
        {
            get
            {
                return _orderTypeString2;
            }
            set
            {
                if (_orderTypeString2 == value)
                    return;

                SetProperty(ref _orderTypeString2, value, nameof(OrderTypeString2));
            }

        }

        private string _orderTypeTag2;
        public string OrderTypeTag2
        {
            get
            {
                return _orderTypeTag2;
            }
            set
            {
                if (_orderTypeTag2 == value)
                    return;

                SetProperty(ref _orderTypeTag2, value, nameof(OrderTypeTag2));
            }

        }
        #endregion

        #region 下单方式2
        private int _OrderTick2 = 0;
        /// <summary>
        /// The tick count of underlying orders, used the same way as OrderTick1.
        /// </summary>
        public int OrderTick2
        {
            get
            {
                return _OrderTick2;
            }
            set
            {
                if (_OrderTick2 == value)
                    return;
                SetProperty(ref _OrderTick2, value, nameof(OrderTick2));
            }
        }

        #endregion


        #region 左天数

        private int _LeftDay1 = -1;
        public int LeftDay1
        {
            get
            {
                return _LeftDay1;
            }
            set
            {
                if (_LeftDay1 == value)
                    return;

                // LeftDayString combines both day counts, so its change is raised too.
                SetProperty(ref _LeftDay1, value, nameof(LeftDay1));

                RaisePropertyChanged("LeftDayString");
            }
        }

        private int _LeftDay2 = -1;
        public int LeftDay2
        {
            get
            {
                return _LeftDay2;
            }
            set
            {
                if (_LeftDay2 == value)
                    return;

                SetProperty(ref _LeftDay2, value, nameof(LeftDay2));

                RaisePropertyChanged("LeftDayString");
            }
        }

        /// <summary>
        /// Remaining days shown by the global setting: 0 shows trading days, 1 shows calendar days,
        /// anything else shows "trading/calendar". With no setting it is empty.
        /// </summary>
        public string LeftDayString
        {
            get
            {
                if(gobalSetting==null)
                {
                    return "";
                }
                // With LeftDay1 = 20 and LeftDay2 = 28, type 0 shows "20", type 1 shows "28" and
                // any other type shows "20/28".
                if (gobalSetting.LeftDayType == 0)
                {
                    return LeftDay1.ToString();
                }
                else if (gobalSetting.LeftDayType == 1)
                {
                    return LeftDay2.ToString();
                }
                else
                {
                    return LeftDay1.ToString() + "/" + LeftDay2.ToString();
                }
            }
            set
            {

            }
        }
        #endregion
        #region 到期日

        private string _EndDateString;
        public string EndDateString
        {
            get
            {
                return _EndDateString;
            }
            set
            {
                if (_EndDateString == value)
                    return;
                // Set by GetSymbols from the reference symbol's expiry date and cleared by
                // ClearData.
                SetProperty(ref _EndDateString, value, nameof(EndDateString));
            }
        }

        #endregion
        #region 选择相关数量

        private int _SelectCount_Call;
        public int SelectCount_Call
        {
            get
            {
                return _SelectCount_Call;
            }
            set
            {
                if (_SelectCount_Call == value)
                    return;
                // Mirrors list_selected_call.Count after each check-box change.
                SetProperty(ref _SelectCount_Call, value, nameof(SelectCount_Call));
            }
        }
        private int _SelectCount_Put;
        public int SelectCount_Put
        {
            get
            {
                return _SelectCount_Put;
            }
            set
            {
                if (_SelectCount_Put == value)
                    return;
                SetProperty(ref _SelectCount_Put, value, nameof(SelectCount_Put));
            }
        }

        #endregion

        #region 自动追价

        private bool _AutoChase1;
        public bool AutoChase1
        {
            get
            {
                return _AutoChase1;
            }
            set
            {
                if (_AutoChase1 == value)
                    return;

                // Copied into each option order's AutoAdditional by SendOrder when true.
                SetProperty(ref _AutoChase1, value, nameof(AutoChase1));
            }
        }

        #endregion

        #region 自动拉单

        private bool _AutoSlice1;
        public bool AutoSlice1
        {
            get
            {
                return _AutoSlice1;
            }
            set
            {
                if (_AutoSlice1 == value)
                    return;

                SetProperty(ref _AutoSlice1, value, nameof(AutoSlice1));

            }
        }

        #endregion
        #region 自动追价

        private bool _AutoChase2;
        public bool AutoChase2
        {
            get
            {
                return _AutoChase2;
            }
            set
            {
                if (_AutoChase2 == value)
                    return;

                // Copied into the underlying order's AutoAdditional by SendOrder when true.
                SetProperty(ref _AutoChase2, value, nameof(AutoChase2));

            }
        }

        #endregion

        #region 自动拉单

        private bool _AutoSlice2;
        public bool AutoSlice2
        {
            get
            {
                return _AutoSlice2;
            }
            set
            {
                if (_AutoSlice2 == value)
                    return;

                SetProperty(ref _AutoSlice2, value, nameof(AutoSlice2));

            }
        }

        #endregion

        #region 设定价平参考位置

        private Visibility _ShowSetPriADJVisibility = Visibility.Collapsed;
        public Visibility ShowSetPriADJVisibility
        {
            get
            {
                return _ShowSetPriADJVisibility;
            }
            set
            {
                if (_ShowSetPriADJVisibility == value)
                    return;
                // Set by GetSymbols: visible when an adjusted SSE/SZSE call was found, collapsed
                // otherwise.
                SetProperty(ref _ShowSetPriADJVisibility, value, nameof(ShowSetPriADJVisibility));
            }
        }

        private bool _ShowSetPRIADJ = true;
        /// <summary>
        /// True shows adjusted strikes in the window and includes them in the ATM search. False
        /// hides them from both.
        /// </summary>
        public bool ShowSetPRIADJ
        {
            get
            {
                return _ShowSetPRIADJ;
            }
            set
            {
                if (_ShowSetPRIADJ == value)
                    return;

                // The setter only stores the value; the window and ATM colours change the next
                // time SetATM or ChangeShowStrike runs.
                SetProperty(ref _ShowSetPRIADJ, value, nameof(ShowSetPRIADJ));

            }
        }
        #endregion
    }
}
