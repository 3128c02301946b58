/*
 * Holds one row of the position view as a bindable model. Update copies a Position snapshot into
 * paired text and numeric properties, and most setters raise PropertyChanged only when the stored
 * value actually changes. GetTradingPriceStyle and GetMidPriceStyle compare each quote with the
 * last positive price kept in private fields, choose an up or down colour code and mark the
 * trailing characters that changed. For symbols starting with "TC.O.", a change to ExpirationDate
 * runs UpdateExerciseVisibility, which counts days to expiry, classifies the option against the
 * underlying's price and shows one of four exercise indicators, summarised by ExerciseStatus.
 * Working-order quantities and position removals are handled on thread-pool threads and filtered
 * by symbol. Contract names go through a static cache shared by every row, and a shared
 * summary-row setting is observed until Dispose detaches from it.
 */
using PositionModule.Interface;
using PositionModule.Views;
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using TCoreAPI;
using static PositionModule.PositionModule;

namespace PositionModule.DataStruct
{
    /// <summary>
    /// Derives from Prism's BindableBase, whose RaisePropertyChanged is what the setters call.
    /// Update, UpdateWorkingQty, Dispose and IsTopMost are virtual, so a subclass can extend the
    /// snapshot copy, the working-order handling and the clean-up. The Dispose shown here only
    /// detaches from the summary-row setting.
    /// </summary>
    public class PositionViewData : BindableBase, IDisposable
    {
        /// <summary>
        /// RowTitle starts empty rather than "-", unlike the text columns below. No method in this
        /// class reads or writes it apart from its own property.
        /// </summary>
        private string rowTitle = string.Empty;
        /// <summary>
        /// Both flags start true. This class only stores and announces them, and none of its
        /// methods reads either flag.
        /// </summary>
        private bool isCalculation = true;
        private bool isShow = true;
        /// <summary>
        /// BSType.ALL stays in place until the first Update copies the position's own side.
        /// </summary>
        private BSType bsType = BSType.ALL;
        /// <summary>
        /// Until Update runs, the symbol is "-". That text fails the "TC.O." test, so
        /// UpdateExerciseVisibility returns at once, and working-quantity events cannot match this
        /// row.
        /// </summary>
        private string symbol = "-";
        private string showAccount = "-";
        private string product = "-";
        private string productShowName = "-";
        /// <summary>
        /// SynchronizationContext.Current is null on threads that have none, such as thread-pool
        /// threads. This field can therefore be null for rows built off the UI thread.
        /// </summary>
        protected readonly System.Threading.SynchronizationContext synchronizationContext;
        /// <summary>
        /// This shared object carries the summary-row switch for many rows. It may be null, and
        /// every use of it below checks for that first.
        /// </summary>
        private readonly IIsShowSummaryRow isShowSummaryRow;
        /// <summary>
        /// Starts at the enum's default value until Update assigns the position's symbol type.
        /// </summary>
        private SymbolType symbolType;
        /// <summary>
        /// Read-only and false here. A derived row type can override it to report true.
        /// </summary>
        public virtual bool IsTopMost { get; } = false;
        /// <summary>
        /// 符号交易价变化率
        /// </summary>
        private string _TradingPriceChange = null;//null跳过空处理方案
        /// <summary>
        /// 符号旧的交易价
        /// </summary>
        private string _OldTradingPriceString = null;//null跳过空处理方案
        /// <summary>
        /// 符号中间价变化率
        /// </summary>
        private string _MidPriceChange = null;//null跳过空处理方案
        /// <summary>
        /// 符号旧的中间价
        /// </summary>
        private string _midPrice_oldString = null;//null跳过空处理方案
        /// <summary>
        /// Starts null. Its property stores new values without raising any notification.
        /// </summary>
        private string _SortString;
        /// <summary>
        /// Shows "-" until Update fills it from the name cache, a fresh lookup or ProductShowName.
        /// </summary>
        private string _ChineseContractName = "-";
        /// <summary>
        /// Every text column starts as "-", the same placeholder Update writes for missing volumes
        /// and a null TdBSPnLString. A row that has not yet been updated therefore shows dashes
        /// throughout.
        /// </summary>
        private string exchange = "-";
        private string averagePriceString = "-";
        private string openPriceString = "-";
        private string longAvgPriceString = "-";
        private string shortAvgPriceString = "-";
        private string floatProfitByDateString = "-";
        private string floatProfitByDatePercentString = "-";
        private string floatProfitByTradeString = "-";
        private string floatProfitByTradePercentString = "-";
        private string marketPriceString = "-";
        private string usedMarginString = "-";
        private string frozenMarginString = "-";
        private string commissionString = "-";
        private string closeProfitByDateString = "-";
        private string closeProfitByTradeString = "-";
        private string todayProfitString = "-";
        private string tdBSPnLString = "-";
        private string currency = "-";
        private string hedgeFlag = "-";
        private string brokerID = "-";
        private string accountID = "-";
        private string transactionTimeString = "-";
        private string tradingPriceString = "-";
        private string changePercentString = "-";
        private string bidString = "-";
        private string askString = "-";
        private string midPriceString = "-";
        private string positionLeverageRatioString = "-";
        private string longOpenPriceString = "-";
        private string shortOpenPriceString = "-";
        private string ydOrgQtyString = "-";
        private string security = "-";
        private string month = "-";
        private string callPut = "-";
        private string quantityString = "-";
        private string sumLongQtyString = "-";
        private string sumShortQtyString = "-";
        private string combLongPositionString = "-";
        private string combShortPositionString = "-";
        private string todayQtyString = "-";
        private string todayLongQtyString = "-";
        private string todayShortQtyString = "-";
        private string yesterdayQtyString = "-";
        private string yesterdayLongQtyString = "-";
        private string yesterdayShortQtyString = "-";
        private string coveredString = "-";
        private string workingLongString = "-";
        private string workingShortString = "-";
        private string bidVolumeString = "-";
        private string askVolumeString = "-";
        private string longAvailableString = "-";
        private string shortAvailableString = "-";
        private string openVolumeString = "-";
        private string closeVolumeString = "-";
        private string todayBuyQtyString = "-";
        private string todaySellQtyString = "-";
        private string todayTotalQtyString = "-";
        private string todayNetQtyString = "-";
        private string openAmountString = "-";
        private string closeAmountString = "-";
        private string todayBuyAvgPriceString = "-";
        private string todaySellAvgPriceString = "-";
        /// <summary>
        /// The numeric counterparts start at 0 while their text fields start at "-". Before the
        /// first Update, a numeric column therefore reads 0 even though its text shows a dash.
        /// </summary>
        private int quantity;
        private int sumLongQty;
        private int sumShortQty;
        private int combLongPosition;
        private int combShortPosition;
        private int todayQty;
        private int todayLongQty;
        private int todayShortQty;
        private int yesterdayQty;
        private int yesterdayLongQty;
        private int yesterdayShortQty;
        private int covered;
        private int workingLong;
        private int workingShort;
        private int bidVolume;
        private int askVolume;
        private int longAvailable;
        private int shortAvailable;
        private int openVolume;
        private int closeVolume;
        private int todayBuyQty;
        private int todaySellQty;
        private int todayTotalQty;
        private int todayNetQty;
        /// <summary>
        /// Colour codes set by the two price-style methods: 0 is neutral, 1 marks a rise and 2 a
        /// fall. ColorTrade2 follows the trading price and ColorTrade3 the mid price.
        /// </summary>
        private int _ColorTrade2 = 0;
        private int _ColorTrade3 = 0;
        /// <summary>
        /// This decimal is separate from the integer quote price that GetTradingPriceStyle
        /// compares. That method neither reads nor writes it.
        /// </summary>
        private decimal tradingPrice;
        private decimal openAmount;
        private decimal closeAmount;
        private decimal todayBuyAvgPrice;
        private decimal todaySellAvgPrice;
        private decimal closeProfitByDate;
        private decimal closeProfitByTrade;
        private decimal floatProfitByDate;
        private decimal averagePrice;
        private decimal openPrice;
        private decimal longAvgPrice;
        private decimal shortAvgPrice;
        private decimal floatProfitByTrade;
        private decimal todayProfit;
        private decimal tdBSPnL;
        private decimal longOpenPrice;
        private decimal shortOpenPrice;
        /// <summary>
        /// Backs MarketPrice. Update assigns it from the position's MarketPrice, separately from
        /// the preformatted MarketPriceString.
        /// </summary>
        private decimal markePrice;
        /// <summary>
        /// Starts at DateTime.MinValue until Update copies the position's TransactionTimeUTC.
        /// </summary>
        private DateTime transactionTimeUTC;
        /// <summary>
        /// A long, unlike the decimal price fields. Update does not assign it.
        /// </summary>
        private long changePercent;
        private decimal usedMargin;
        private decimal frozenMargin;
        private decimal commission;
        /// <summary>
        /// The money check in UpdateExerciseVisibility parses strikeString, not this long. The
        /// numeric strike does not take part in classifying the option.
        /// </summary>
        private long strike;
        private string strikeString;
        /// <summary>
        /// Starts as "-" and is replaced on each Update by the position's TheoMktValString.
        /// </summary>
        private string _TheoMktVal = "-";
        //TD持仓均价
        private string _TdBuyAvgPriceString = "";
        /// <summary>
        /// These TD average-price texts, the expiry date and the trade symbol start as empty
        /// strings rather than "-". An empty ExpirationDate is what UpdateExerciseVisibility treats
        /// as no expiry.
        /// </summary>
        private string _TdSellAvgPriceString = "";
        private string _ExpirationDate = "";
        private string _TradeSymbol = "";
        /// <summary>
        /// Backs YdOrgQty. Update assigns it alongside YdOrgQtyString.
        /// </summary>
        private int _ydOrgQty;
        /// <summary>
        /// Last positive integer prices seen by the two style methods. A value of 0 means no
        /// baseline yet. Only those methods touch these private fields, and nothing resets them, so
        /// a row keeps comparing against its last positive price for its whole life.
        /// </summary>
        private long _midPrice_old = 0;
        private long _tradePrice_old = 0;
        /// <summary>
        /// Raised by OnPositionRemove on a thread-pool thread, with the row itself as argument.
        /// Handlers therefore run off the UI thread.
        /// </summary>
        public event Action<PositionViewData> Removed;
        private string underlying;
        /// <summary>
        /// Whole days from today to expiry as computed by UpdateExerciseVisibility. The value is
        /// negative when the expiry has passed.
        /// </summary>
        private int _LeftDay;
        /// <summary>
        /// Stored and announced through ColorDayPL. No method in this class computes it.
        /// </summary>
        private int _ColorDayPL;
        private string _LeftDayString;
        /// <summary>
        /// Visibility's default enum value is Visible. These fields would therefore start visible
        /// if the constructor did not collapse them explicitly.
        /// </summary>
        private Visibility _ExerciseVisibility1;
        private Visibility _ExerciseVisibility2;
        private Visibility _ExerciseVisibility3;
        private Visibility _ExerciseVisibility4;
        private Visibility _TimeCloseVisibility;
        /// <summary>
        /// These texts describe the underlying future. The three price texts among them feed the
        /// underlying price in UpdateExerciseVisibility. Update does not fill any of them.
        /// </summary>
        private string _Future;
        private string _FutureSecurityName;
        /// <summary>
        /// Stored and announced through ColorFuture. This class does not compute it.
        /// </summary>
        private int _ColorFuture;
        private string _FutureName;
        private string _FutureChange = null;//null跳过空处理方案
        private string _FutureChangePercent = null;//null跳过空处理方案
        private string _FutureSettlementPrice;
        private string _FuturePrevSettlementPrice;
        private string _FutureTradingPrice = null;//null跳过空处理方案
        private int _ValueType; //1:实值 2:虚值
        /// <summary>
        /// Backs dataobj. The constructor points it at the row itself.
        /// </summary>
        object _dataobj;
        //optionstyle
        private string _OptionStyle;

        /// <summary>
        /// Protected so that derived rows can reach the services. Update uses quoteService for the
        /// contract-name lookup.
        /// </summary>
        protected readonly IQuoteService quoteService;
        protected readonly IOrderService orderService;
        /// <summary>
        /// Arrow is the default. The constructor may switch it to Hand once, based on the global
        /// order-box click setting.
        /// </summary>
        private Cursor _cursor = Cursors.Arrow;

        /// <summary>
        /// The synchronization context is captured from the constructing thread, so rows built on
        /// the UI thread hold that thread's context.
        /// </summary>
        public PositionViewData(IQuoteService quoteService, IOrderService orderService, string key, IIsShowSummaryRow isShowSummaryRow)
        {
            // dataobj refers to the row itself until something else assigns it.
            dataobj = this;
            // Captured once. The field is readonly, so a row keeps the context of the thread that
            // built it.
            synchronizationContext = SynchronizationContext.Current;
            // Neither service is null-checked. A null quoteService only shows up when Update looks
            // up a contract name, and that failure is swallowed by the lookup's own catch.
            this.quoteService = quoteService;
            this.orderService = orderService;
            // With a null setting, nothing is subscribed, IsShowSummaryRow reads false, and
            // Dispose has nothing to detach.
            if (isShowSummaryRow != null)
            {
                this.isShowSummaryRow = isShowSummaryRow;
                // The subscription lets the shared object reach this row. The row stays referenced
                // by it until Dispose removes the handler.
                this.isShowSummaryRow.PropertyChanged += IsShowSummaryRow_PropertyChanged;
            }

            // A null or empty key leaves Key unset (null), because its setter is private and is
            // used only here.
            if (!string.IsNullOrEmpty(key))
            {
                // Key is assigned only here, so it stays fixed for the row's lifetime.
                this.Key = key;
            }

            // All five indicators start collapsed, so ExerciseStatus reads 0 until
            // UpdateExerciseVisibility classifies the row.
            ExerciseVisibility1 = Visibility.Collapsed;
            ExerciseVisibility2 = Visibility.Collapsed;
            ExerciseVisibility3 = Visibility.Collapsed;
            ExerciseVisibility4 = Visibility.Collapsed;
            TimeCloseVisibility = Visibility.Collapsed;
            // With single-click order entry, the row shows a hand cursor to signal that a click
            // acts. Otherwise it keeps the arrow cursor.
            if (PositionView.gobalSetting != null)
            {
                // The setting is read once here. A later change to the click type does not reach
                // rows already built unless their Cursor property is set.
                _cursor = PositionView.gobalSetting.OrderBoxClickType == OrderBoxClickTypeEnum.SingleClick ? Cursors.Hand : Cursors.Arrow;
            }
        }

        /// <summary>
        /// This indexer reads and writes properties by name through reflection. A name that does
        /// not exist on PositionViewData makes GetProperty return null, and the call then throws.
        /// </summary>
        public object this[string propertyName]
        {
            // The lookup uses typeof(PositionViewData) rather than GetType(). A property declared
            // only on a derived row type cannot be reached by name through this indexer.
            get { return typeof(PositionViewData).GetProperty(propertyName).GetValue(this, null); }
            // SetValue runs the property's normal setter, so the change notification still fires.
            // A value of the wrong type, or a property without a setter such as IsTopMost, makes
            // SetValue throw.
            set { typeof(PositionViewData).GetProperty(propertyName).SetValue(this, value, null); }
        }

        /// <summary>
        /// Forwards to the virtual UpdateWorkingQty, so an override in a derived row also receives
        /// these quantities. The exchange argument is passed on, but the matching there uses only
        /// symbol and account.
        /// </summary>
        private void OrderService_OnWorgingOrderQty(string acct, string exchange, string symbol,
            int BSType, int workingQty)
        {
            // Returns at once, because UpdateWorkingQty queues its work on the thread pool.
            this.UpdateWorkingQty(acct, exchange, symbol, BSType, workingQty);
        }

        /// <summary>
        /// The notification is raised on whatever thread the shared object used to raise its own
        /// event.
        /// </summary>
        private void IsShowSummaryRow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other property of the shared object are ignored.
            if (e.PropertyName == nameof(IIsShowSummaryRow.IsShowSummaryRow))
            {
                // The row exposes the setting under the same name as the interface. Passing the
                // name on lets bindings to the row refresh when any row, or anything else, changes
                // the shared value.
                this.RaisePropertyChanged(nameof(this.IsShowSummaryRow));
            }
        }

        /// <summary>
        /// 根据持仓数据更新视图数据
        /// </summary>
        /// <param name="position">持仓数据</param>
        public virtual void Update(Position position)
        {
            // One try covers the whole copy. When a step throws, every property assigned before it
            // keeps its new value and every later one keeps its old value.
            try
            {
                // Because each setter returns early on an equal value, repeating Update with an
                // unchanged snapshot raises no notifications.
                this.BSType = position.BSType;
                this.BrokerID = position.BrokerID;
                this.AccountID = position.AccountID;
                this.SymbolType = position.SymbolType;
                this.Symbol = position.Symbol;
                this.ShowAccount = position.ShowAccount;
                this.Product = position.Product;
                // ProductShowName is assigned before the name lookup so that the fallback for a
                // missing contract name uses this snapshot's value, not the previous one.
                this.ProductShowName = position.ProductShowName;
                try
                {
                    // Contract names are cached in a dictionary shared by all rows, so
                    // SymbolLookup runs once per symbol. An empty lookup result is cached as empty
                    // too.
                    if (dict_chinses_symbol_name.TryGetValue(position.Symbol, out string contractName))
                    {
                        // A cached empty or null name falls back the same way. Cache hits and
                        // fresh lookups therefore give the same result for a symbol.
                        ChineseContractName = string.IsNullOrEmpty(contractName) ? ProductShowName : contractName;
                    }
                    else
                    {
                        // The first argument is passed as given. When SymbolLookup throws, nothing
                        // is cached, so the lookup is tried again on the next Update.
                        string symname = quoteService.SymbolLookup(-4, position.Symbol);
                        // The raw result is cached before the fallback is applied, so a null
                        // result is stored as null. Two rows looking up the same new symbol at
                        // once may both call SymbolLookup, and the cache keeps whichever write
                        // lands last.
                        dict_chinses_symbol_name[position.Symbol] = symname;

                        // When the lookup returns no name, this row shows ProductShowName instead.
                        if (string.IsNullOrEmpty(symname))
                            symname = ProductShowName;

                        // Only this row receives the fallback text. Other rows for the same symbol
                        // apply their own ProductShowName.
                        ChineseContractName = symname;
                    }
                }
                catch { }
                // Prices, margins and profits arrive as preformatted text from the Position. This
                // class copies them without formatting numbers itself.
                this.Exchange = position.Exchange;
                this.AveragePriceString = position.AveragePriceString;
                this.OpenPriceString = position.OpenPriceString;
                this.LongAvgPriceString = position.LongAvgPriceString;
                this.ShortAvgPriceString = position.ShortAvgPriceString;
                // int.ToString gives plain digits with no group separators, for example "1200"
                // rather than "1,200". The numeric Quantity is assigned further down, so during
                // this stretch the text can already be new while the number is still old.
                this.QuantityString = position.Quantity.ToString();
                this.SumLongQtyString = position.SumLongQty.ToString();
                this.SumShortQtyString = position.SumShortQty.ToString();
                this.CombLongPositionString = position.CombLongPosition.ToString();
                this.CombShortPositionString = position.CombShortPosition.ToString();
                this.TodayQtyString = position.TodayQty.ToString();
                this.TodayLongQtyString = position.TodayLongQty.ToString();
                this.TodayShortQtyString = position.TodayShortQty.ToString();
                // The position's YQty, YdLongQty and YdShortQty map onto the Yesterday properties
                // here and again in the numeric block below.
                this.YesterdayQtyString = position.YQty.ToString();
                this.YesterdayLongQtyString = position.YdLongQty.ToString();
                this.YesterdayShortQtyString = position.YdShortQty.ToString();
                // Covered gets its text here and its number in the numeric block, like the other
                // quantities.
                this.CoveredString = position.Covered.ToString();
                this.YdOrgQtyString = position.YdOrgQty.ToString();
                this.LongAvailableString = position.LongAvailable.ToString();
                this.ShortAvailableString = position.ShortAvailable.ToString();
                // int.MinValue marks a volume the server did not supply. It is shown as "-" rather
                // than as a huge negative number.
                if (position.OpenVolume != int.MinValue)
                {
                    // For example, an OpenVolume of 15 shows "15".
                    this.OpenVolumeString = position.OpenVolume.ToString();
                }
                else
                {
                    this.OpenVolumeString = "-";
                }

                if (position.CloseVolume != int.MinValue)
                {
                    this.CloseVolumeString = position.CloseVolume.ToString();
                }
                else
                {
                    this.CloseVolumeString = "-";
                }

                // Amounts come as text from the position, like the prices. Their decimal values
                // are assigned further down.
                this.OpenAmountString = position.OpenAmountString;
                this.CloseAmountString = position.CloseAmountString;
                this.TodayBuyQtyString = position.TodayBuyQty.ToString();
                this.TodaySellQtyString = position.TodaySellQty.ToString();
                this.TodayTotalQtyString = position.TodayTotalQty.ToString();
                this.TodayNetQtyString = position.TodayNetQty.ToString();

                // The four floating-profit texts are copied as given. Only FloatProfitByDate and
                // FloatProfitByTrade receive numeric counterparts.
                this.FloatProfitByDateString = position.FloatProfitByDateString;
                this.FloatProfitByDatePercentString = position.FloatProfitByDatePercentString;
                this.FloatProfitByTradeString = position.FloatProfitByTradeString;
                this.FloatProfitByTradePercentString = position.FloatProfitByTradePercentString;
                this.MarketPriceString = position.MarketPriceString;
                // The numeric and text market prices are set from separate fields of the position,
                // and nothing checks them against each other.
                this.MarketPrice = position.MarketPrice;
                this.UsedMarginString = position.UsedMarginString;
                // UsedMargin is assigned here, next to its text, unlike most numeric values, which
                // wait for the block below.
                this.UsedMargin = position.UsedMargin;
                this.FrozenMarginString = position.FrozenMarginString;
                this.CommissionString = position.CommissionString;
                this.CloseProfitByDateString = position.CloseProfitByDateString;
                this.CloseProfitByTradeString = position.CloseProfitByTradeString;
                this.TodayProfitString = position.TodayProfitString;
                // A null TdBSPnLString is shown as "-", matching the initial placeholder of every
                // other text column.
                this.TdBSPnLString = position.TdBSPnLString == null ? "-" : position.TdBSPnLString;
                this.LongOpenPriceString = position.LongOpenPriceString;
                this.ShortOpenPriceString = position.ShortOpenPriceString;
                this.YdOrgQtyString = position.YdOrgQty.ToString();
                this.YdOrgQty = position.YdOrgQty;
                // Currency and HedgeFlag are copied as given. A change to HedgeFlag also refreshes
                // the resource-based HedgeFlagString.
                this.Currency = position.Currency;
                this.HedgeFlag = position.HedgeFlag;
                // The position's Time text is shown as it comes. The UTC DateTime is stored
                // separately through TransactionTimeUTC.
                this.TransactionTimeString = position.Time;

                // CallPut must be in place before ExpirationDate is assigned, because the money
                // classification compares it with "C" and "P".
                this.Security = position.Security;
                this.Month = position.Month;
                this.CallPut = position.CallPut;
                // From here on, each numeric value matches the text assigned above it.
                this.Quantity = position.Quantity;
                this.SumLongQty = position.SumLongQty;
                this.SumShortQty = position.SumShortQty;
                this.CombLongPosition = position.CombLongPosition;
                this.CombShortPosition = position.CombShortPosition;
                this.TodayQty = position.TodayQty;
                this.TodayLongQty = position.TodayLongQty;
                this.TodayShortQty = position.TodayShortQty;
                this.YesterdayQty = position.YQty;
                this.YesterdayLongQty = position.YdLongQty;
                this.YesterdayShortQty = position.YdShortQty;
                this.Covered = position.Covered;
                this.LongAvailable = position.LongAvailable;
                this.ShortAvailable = position.ShortAvailable;
                // Unlike its text, the numeric OpenVolume takes the raw value, so it can hold
                // int.MinValue when the server sent no volume.
                this.OpenVolume = position.OpenVolume;
                this.CloseVolume = position.CloseVolume;
                this.OpenAmount = position.OpenAmount;
                this.CloseAmount = position.CloseAmount;
                this.TodayBuyQty = position.TodayBuyQty;
                this.TodaySellQty = position.TodaySellQty;
                this.TodayTotalQty = position.TodayTotalQty;
                this.TodayNetQty = position.TodayNetQty;
                // Closed-profit values feed only their own properties. Nothing in this class sums
                // or compares them.
                this.CloseProfitByDate = position.CloseProfitByDate;
                this.CloseProfitByTrade = position.CloseProfitByTrade;
                // Decimal setters compare by value, so a snapshot whose price differs from the
                // stored one only in trailing zeros changes nothing.
                this.AveragePrice = position.AveragePrice;
                this.OpenPrice = position.OpenPrice;
                this.LongAvgPrice = position.LongAvgPrice;
                this.ShortAvgPrice = position.ShortAvgPrice;
                this.FloatProfitByTrade = position.FloatProfitByTrade;
                this.TodayProfit = position.TodayProfit;
                this.TdBSPnL = position.TdBSPnL;
                this.LongOpenPrice = position.LongOpenPrice;
                this.ShortOpenPrice = position.ShortOpenPrice;
                // FrozenMargin and Commission get their numbers here, while their texts were set
                // in the text block.
                this.FrozenMargin = position.FrozenMargin;
                this.Commission = position.Commission;
                // Strike, StrikeString and the long and short quantities are assigned before
                // ExpirationDate. The ExpirationDate setter recomputes exercise visibility and
                // reads these values.
                this.Strike = position.Strike;
                // UpdateExerciseVisibility parses this text as the strike. Unparseable text counts
                // as a strike of 0.
                this.StrikeString = position.StrikeString;
                // DateTime equality compares ticks only, so a new value that differs from the
                // stored one only in its Kind is not stored.
                this.TransactionTimeUTC = position.TransactionTimeUTC;
                this.FloatProfitByDate = position.FloatProfitByDate;
                // The position's TheoMktValString is stored under the shorter property name
                // TheoMktVal.
                this.TheoMktVal = position.TheoMktValString;
                // The TD average-price texts are copied as given. Because their fields start
                // empty, the first Update with a non-empty text always raises a notification for
                // them.
                this.TdBuyAvgPriceString = position.TdBuyAvgPriceString;
                this.TdSellAvgPriceString = position.TdSellAvgPriceString;
                // Working quantities from the snapshot are later overwritten by UpdateWorkingQty
                // events. Whichever write runs last is what the row shows.
                this.WorkingLongString = position.WorkingLong.ToString();
                this.WorkingShortString = position.WorkingShort.ToString();
                this.WorkingLong = position.WorkingLong;
                this.WorkingShort = position.WorkingShort;

                // Stored as given. The exercise logic uses the Future price texts, not this value.
                this.Underlying = position.Underlying;

                // A symbol without an expiry date yields an empty string, and the row then shows
                // no date. A non-empty date must be in "yyyyMMdd" form, or ParseExact throws and
                // the catch below logs it and stops the rest of the update.
                if (TCoreAPI.Util.GetExpirationDate(position.Symbol) != string.Empty)
                {
                    // ParseExact accepts only four year digits, two month digits and two day
                    // digits with nothing between them. A slashed or shorter value throws.
                    DateTime dateTime = DateTime.ParseExact(TCoreAPI.Util.GetExpirationDate(position.Symbol), "yyyyMMdd", CultureInfo.CurrentCulture);
                    // The date is stored as "yyyy/MM/dd" with literal slashes, whatever the
                    // current culture's date separator is.
                    this.ExpirationDate = String.Format("{0:yyyy\\/MM\\/dd}", dateTime);
                }
                else
                {
                    // For a row that never had a date, assigning "" over "" changes nothing.
                    // UpdateExerciseVisibility then does not run, and the indicators stay as the
                    // constructor set them.
                    ExpirationDate = "";
                }

                // TradeSymbol is assigned last, so a failed date parse leaves it holding the
                // previous snapshot's value.
                this.TradeSymbol = position.TradeSymbol;
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown. A caller of Update cannot tell a
                // partial copy from a complete one.
                TCoreAPI.Logger.Exception(this, ex);
            }
        }


        /// <summary>
        /// Most setters in this class share one pattern: return when the new value equals the
        /// stored one, otherwise store it and raise PropertyChanged with the property's own name.
        /// Repeated identical writes therefore notify nobody.
        /// </summary>
        public Puzzle.Predefine.Domains.Services.Quote.SymbolType SymbolType
        {
            get
            {
                return this.symbolType;
            }

            set
            {
                if (this.symbolType == value)
                {
                    return;
                }
                this.symbolType = value;
                this.RaisePropertyChanged(nameof(this.SymbolType));
            }
        }

        /// <summary>
        /// No method in this class assigns RowTitle. It only stores and announces values written
        /// from outside.
        /// </summary>
        public string RowTitle
        {
            get
            {
                return this.rowTitle;
            }

            set
            {
                if (this.rowTitle == value)
                {
                    return;
                }

                this.rowTitle = value;
                this.RaisePropertyChanged(nameof(this.RowTitle));
            }
        }

        /// <summary>
        /// None of this class's calculations check IsCalculation. Writing it only updates bindings.
        /// </summary>
        public bool IsCalculation
        {
            get
            {
                return this.isCalculation;
            }

            set
            {
                if (this.isCalculation == value)
                {
                    return;
                }

                this.isCalculation = value;
                this.RaisePropertyChanged(nameof(this.IsCalculation));
            }
        }

        /// <summary>
        /// Like IsCalculation, this flag is stored and announced only. Nothing in this class hides
        /// rows itself.
        /// </summary>
        public bool IsShow
        {
            get
            {
                return this.isShow;
            }

            set
            {
                if (this.isShow == value)
                {
                    return;
                }

                this.isShow = value;
                this.RaisePropertyChanged(nameof(this.IsShow));
            }
        }

        /// <summary>
        /// Readable from anywhere, but with a private setter, so only the constructor can assign
        /// it.
        /// </summary>
        public string Key
        {
            get;

            private set;
        }

        /// <summary>
        /// Inside UpdateWorkingQty, the name BSType refers to that method's int parameter, not to
        /// this property.
        /// </summary>
        public BSType BSType
        {
            get
            {
                return this.bsType;
            }

            set
            {
                if (this.bsType == value)
                {
                    return;
                }

                this.bsType = value;
                this.RaisePropertyChanged(nameof(this.BSType));
            }
        }

        /// <summary>
        /// The row's identity in event handling. UpdateWorkingQty and OnPositionRemove match on it,
        /// and the exercise code looks inside it for "TC.O.", ".CZCE.", ".SSE." and ".SZSE.".
        /// </summary>
        public string Symbol
        {
            get
            {
                return this.symbol;
            }

            set
            {
                if (this.symbol == value)
                {
                    return;
                }

                this.symbol = value;
                this.RaisePropertyChanged(nameof(this.Symbol));
            }
        }

        /// <summary>
        /// Copied from the position for display. The working-quantity match builds its account key
        /// from BrokerID and AccountID instead.
        /// </summary>
        public string ShowAccount
        {
            get
            {
                return this.showAccount;
            }

            set
            {
                if (this.showAccount == value)
                {
                    return;
                }
                this.showAccount = value;
                this.RaisePropertyChanged(nameof(this.ShowAccount));
            }
        }

        /// <summary>
        /// Copied as given from the position on each Update.
        /// </summary>
        public string Product
        {
            get
            {
                return this.product;
            }

            set
            {
                if (this.product == value)
                {
                    return;
                }

                this.product = value;
                this.RaisePropertyChanged(nameof(this.Product));
            }
        }
        /// <summary>
        /// Besides its own column, this is the text Update falls back to when no contract name is
        /// found.
        /// </summary>
        public string ProductShowName
        {
            get
            {
                return this.productShowName;
            }

            set
            {
                if (this.productShowName == value)
                {
                    return;
                }

                this.productShowName = value;
                this.RaisePropertyChanged(nameof(this.ProductShowName));
            }
        }

        /// <summary>
        /// Written by Update from the shared cache, a fresh lookup or the ProductShowName fallback.
        /// It keeps "-" until the first Update gets that far.
        /// </summary>
        public string ChineseContractName
        {
            get
            {
                return _ChineseContractName;
            }

            set
            {
                if (_ChineseContractName == value)
                {
                    return;
                }

                _ChineseContractName = value;
                this.RaisePropertyChanged(nameof(this.ChineseContractName));
            }
        }

        /// <summary>
        /// Working-quantity events also carry an exchange, but UpdateWorkingQty does not compare it
        /// with this value.
        /// </summary>
        public string Exchange
        {
            get
            {
                return this.exchange;
            }

            set
            {
                if (this.exchange == value)
                {
                    return;
                }

                this.exchange = value;
                this.RaisePropertyChanged(nameof(this.Exchange));
            }
        }

        /// <summary>
        /// Preformatted text from the position. The decimal AveragePrice is set separately.
        /// </summary>
        public string AveragePriceString
        {
            get
            {
                return this.averagePriceString;
            }

            set
            {
                if (this.averagePriceString == value)
                {
                    return;
                }

                this.averagePriceString = value;
                this.RaisePropertyChanged(nameof(this.AveragePriceString));
            }
        }

        public string OpenPriceString
        {
            get
            {
                return this.openPriceString;
            }

            set
            {
                if (this.openPriceString == value)
                {
                    return;
                }

                this.openPriceString = value;
                this.RaisePropertyChanged(nameof(this.OpenPriceString));
            }
        }

        public string LongAvgPriceString
        {
            get
            {
                return this.longAvgPriceString;
            }

            set
            {
                if (this.longAvgPriceString == value)
                {
                    return;
                }

                this.longAvgPriceString = value;
                this.RaisePropertyChanged(nameof(this.LongAvgPriceString));
            }
        }

        public string ShortAvgPriceString
        {
            get
            {
                return this.shortAvgPriceString;
            }

            set
            {
                if (this.shortAvgPriceString == value)
                {
                    return;
                }

                this.shortAvgPriceString = value;
                this.RaisePropertyChanged(nameof(this.ShortAvgPriceString));
            }
        }

        /// <summary>
        /// The by-date and by-trade floating profits each come as a value, a text and a percentage
        /// text. Only the value and the text of each are paired in this class.
        /// </summary>
        public string FloatProfitByDateString
        {
            get
            {
                return this.floatProfitByDateString;
            }

            set
            {
                if (this.floatProfitByDateString == value)
                {
                    return;
                }

                this.floatProfitByDateString = value;
                this.RaisePropertyChanged(nameof(this.FloatProfitByDateString));
            }
        }

        public string FloatProfitByDatePercentString
        {
            get
            {
                return this.floatProfitByDatePercentString;
            }

            set
            {
                if (this.floatProfitByDatePercentString == value)
                {
                    return;
                }

                this.floatProfitByDatePercentString = value;
                this.RaisePropertyChanged(nameof(this.FloatProfitByDatePercentString));
            }
        }

        public string FloatProfitByTradeString
        {
            get
            {
                return this.floatProfitByTradeString;
            }

            set
            {
                if (this.floatProfitByTradeString == value)
                {
                    return;
                }

                this.floatProfitByTradeString = value;
                this.RaisePropertyChanged(nameof(this.FloatProfitByTradeString));
            }
        }

        public string FloatProfitByTradePercentString
        {
            get
            {
                return this.floatProfitByTradePercentString;
            }

            set
            {
                if (this.floatProfitByTradePercentString == value)
                {
                    return;
                }

                this.floatProfitByTradePercentString = value;
                this.RaisePropertyChanged(nameof(this.FloatProfitByTradePercentString));
            }
        }

        /// <summary>
        /// Text and numeric market prices are stored separately. A binding to one is not notified
        /// when only the other changes.
        /// </summary>
        public string MarketPriceString
        {
            get
            {
                return this.marketPriceString;
            }

            set
            {
                if (this.marketPriceString == value)
                {
                    return;
                }

                this.marketPriceString = value;
                this.RaisePropertyChanged(nameof(this.MarketPriceString));
            }
        }

        /// <summary>
        /// The setter compares by decimal value, so 12.50 written over 12.5 keeps the old scale and
        /// raises nothing.
        /// </summary>
        public decimal MarketPrice
        {
            get
            {
                return this.markePrice;
            }

            set
            {
                if (this.markePrice == value)
                {
                    return;
                }

                this.markePrice = value;
                this.RaisePropertyChanged(nameof(this.MarketPrice));
            }
        }

        /// <summary>
        /// Filled from the position's UsedMarginString on each Update.
        /// </summary>
        public string UsedMarginString
        {
            get
            {
                return this.usedMarginString;
            }

            set
            {
                if (this.usedMarginString == value)
                {
                    return;
                }

                this.usedMarginString = value;
                this.RaisePropertyChanged(nameof(this.UsedMarginString));
            }
        }

        public string FrozenMarginString
        {
            get
            {
                return this.frozenMarginString;
            }

            set
            {
                if (this.frozenMarginString == value)
                {
                    return;
                }

                this.frozenMarginString = value;
                this.RaisePropertyChanged(nameof(this.FrozenMarginString));
            }
        }

        public string CommissionString
        {
            get
            {
                return this.commissionString;
            }

            set
            {
                if (this.commissionString == value)
                {
                    return;
                }

                this.commissionString = value;
                this.RaisePropertyChanged(nameof(this.CommissionString));
            }
        }

        public string CloseProfitByDateString
        {
            get
            {
                return this.closeProfitByDateString;
            }

            set
            {
                if (this.closeProfitByDateString == value)
                {
                    return;
                }

                this.closeProfitByDateString = value;
                this.RaisePropertyChanged(nameof(this.CloseProfitByDateString));
            }
        }

        public string CloseProfitByTradeString
        {
            get
            {
                return this.closeProfitByTradeString;
            }

            set
            {
                if (this.closeProfitByTradeString == value)
                {
                    return;
                }

                this.closeProfitByTradeString = value;
                this.RaisePropertyChanged(nameof(this.CloseProfitByTradeString));
            }
        }

        public string TodayProfitString
        {
            get
            {
                return this.todayProfitString;
            }

            set
            {
                if (this.todayProfitString == value)
                {
                    return;
                }

                this.todayProfitString = value;
                this.RaisePropertyChanged(nameof(this.TodayProfitString));
            }
        }

        /// <summary>
        /// Update writes "-" in place of a null text, so this property holds either the position's
        /// text or a dash.
        /// </summary>
        public string TdBSPnLString
        {
            get
            {
                return this.tdBSPnLString;
            }

            set
            {
                if (this.tdBSPnLString == value)
                {
                    return;
                }

                this.tdBSPnLString = value;
                this.RaisePropertyChanged(nameof(this.TdBSPnLString));
            }
        }

        public string Currency
        {
            get
            {
                return this.currency;
            }

            set
            {
                if (this.currency == value)
                {
                    return;
                }

                this.currency = value;
                this.RaisePropertyChanged(nameof(this.Currency));
            }
        }

        /// <summary>
        /// A null flag is stored as null. HedgeFlagString then asks for the resource key
        /// "HedgeFlag." with nothing after the dot.
        /// </summary>
        public string HedgeFlag
        {
            get
            {
                return this.hedgeFlag;
            }

            set
            {
                if (this.hedgeFlag == value)
                {
                    return;
                }

                this.hedgeFlag = value;
                this.RaisePropertyChanged(nameof(this.HedgeFlag));

                // HedgeFlagString is derived from HedgeFlag and has no field of its own, so its
                // change is raised here.
                this.RaisePropertyChanged(nameof(this.HedgeFlagString));
            }
        }

        /// <summary>
        /// The resource is fetched on every read and nothing is cached. Only a change to HedgeFlag
        /// tells bindings to read it again.
        /// </summary>
        public string HedgeFlagString
        {
            get
            {
                // The text is looked up as a resource keyed "HedgeFlag." plus the raw flag. The
                // raw flag is used when no resource exists.
                return I4Framework.Func.GetResource("HedgeFlag." + this.HedgeFlag, this.HedgeFlag).ToString();
            }

            // The empty setter discards writes, so a two-way binding cannot change the flag
            // through this property.
            set { }
        }

        /// <summary>
        /// UpdateWorkingQty joins BrokerID, a hyphen and AccountID to match incoming account keys.
        /// Both must therefore be set by Update before any working-quantity event can match.
        /// </summary>
        public string BrokerID
        {
            get
            {
                return this.brokerID;
            }

            set
            {
                if (this.brokerID == value)
                {
                    return;
                }

                this.brokerID = value;
                this.RaisePropertyChanged(nameof(this.BrokerID));
            }
        }

        /// <summary>
        /// With broker "B1" and account "A9", the key compared against events is "B1-A9".
        /// </summary>
        public string AccountID
        {
            get
            {
                return this.accountID;
            }

            set
            {
                if (this.accountID == value)
                {
                    return;
                }

                this.accountID = value;
                this.RaisePropertyChanged(nameof(this.AccountID));
            }
        }

        /// <summary>
        /// Holds the position's Time text exactly as received. It is not parsed or reformatted
        /// here.
        /// </summary>
        public string TransactionTimeString
        {
            get
            {
                return this.transactionTimeString;
            }

            set
            {
                if (this.transactionTimeString == value)
                {
                    return;
                }

                this.transactionTimeString = value;
                this.RaisePropertyChanged(nameof(this.TransactionTimeString));
            }
        }

        /// <summary>
        /// Update does not set this. GetTradingPriceStyle checks that the kept highlight still ends
        /// this text, so while it shows "-" any highlight is cleared at once.
        /// </summary>
        public string TradingPriceString
        {
            get
            {
                return this.tradingPriceString;
            }

            set
            {
                if (this.tradingPriceString == value)
                {
                    return;
                }

                this.tradingPriceString = value;
                this.RaisePropertyChanged(nameof(this.TradingPriceString));
            }
        }

        /// <summary>
        /// Holds the trailing characters of the trading price that changed on the last move, for
        /// example "9" when "101.8" becomes "101.9". It starts null and is emptied when a quote has
        /// no trading price.
        /// </summary>
        public string TradingPriceChange
        {
            get
            {
                return _TradingPriceChange;
            }

            set
            {
                if (_TradingPriceChange == value)
                {
                    return;
                }

                _TradingPriceChange = value;
                this.RaisePropertyChanged(nameof(this.TradingPriceChange));
            }
        }

        /// <summary>
        /// A text column that Update does not fill. Its numeric counterpart is the long
        /// ChangePercent.
        /// </summary>
        public string ChangePercentString
        {
            get
            {
                return this.changePercentString;
            }

            set
            {
                if (this.changePercentString == value)
                {
                    return;
                }

                this.changePercentString = value;
                this.RaisePropertyChanged(nameof(this.ChangePercentString));
            }
        }

        /// <summary>
        /// Bid and ask texts are not filled by Update. They keep "-" until set from outside.
        /// </summary>
        public string BidString
        {
            get
            {
                return this.bidString;
            }

            set
            {
                if (this.bidString == value)
                {
                    return;
                }

                this.bidString = value;
                this.RaisePropertyChanged(nameof(this.BidString));
            }
        }

        public string AskString
        {
            get
            {
                return this.askString;
            }

            set
            {
                if (this.askString == value)
                {
                    return;
                }

                this.askString = value;
                this.RaisePropertyChanged(nameof(this.AskString));
            }
        }

        /// <summary>
        /// GetMidPriceStyle compares this row text, not the quote's, as the new mid price. If it
        /// still holds the previous text, both texts match, index stays -1 and nothing is
        /// highlighted.
        /// </summary>
        public string MidPriceString
        {
            get
            {
                return this.midPriceString;
            }

            set
            {
                if (this.midPriceString == value)
                {
                    return;
                }

                this.midPriceString = value;
                this.RaisePropertyChanged(nameof(this.MidPriceString));
            }
        }

        /// <summary>
        /// The trailing part of the mid price that changed, kept only while MidPriceString still
        /// ends with it.
        /// </summary>
        public string MidPriceChange
        {
            get
            {
                return _MidPriceChange;
            }

            set
            {
                if (_MidPriceChange == value)
                {
                    return;
                }

                _MidPriceChange = value;
                this.RaisePropertyChanged(nameof(this.MidPriceChange));
            }
        }

        /// <summary>
        /// Written only by GetTradingPriceStyle. The colour stays until the next move or a quote
        /// without a trading price resets it to 0.
        /// </summary>
        public int ColorTrade2
        {
            get { return _ColorTrade2; }
            set
            {
                if (_ColorTrade2 == value) return;
                _ColorTrade2 = value;
                this.RaisePropertyChanged(nameof(this.ColorTrade2));
            }
        }

        /// <summary>
        /// Written only by GetMidPriceStyle, with the same 0, 1 and 2 codes as ColorTrade2.
        /// </summary>
        public int ColorTrade3
        {
            get { return _ColorTrade3; }
            set
            {
                if (_ColorTrade3 == value) return;
                _ColorTrade3 = value;
                this.RaisePropertyChanged(nameof(this.ColorTrade3));
            }
        }

        /// <summary>
        /// Update does not fill this text, so it keeps "-" unless set from outside.
        /// </summary>
        public string PositionLeverageRatioString
        {
            get
            {
                return this.positionLeverageRatioString;
            }

            set
            {
                if (this.positionLeverageRatioString == value)
                {
                    return;
                }

                this.positionLeverageRatioString = value;
                this.RaisePropertyChanged(nameof(this.PositionLeverageRatioString));
            }
        }

        public string LongOpenPriceString
        {
            get
            {
                return this.longOpenPriceString;
            }

            set
            {
                if (this.longOpenPriceString == value)
                {
                    return;
                }

                this.longOpenPriceString = value;
                this.RaisePropertyChanged(nameof(this.LongOpenPriceString));
            }
        }

        public string ShortOpenPriceString
        {
            get
            {
                return this.shortOpenPriceString;
            }

            set
            {
                if (this.shortOpenPriceString == value)
                {
                    return;
                }

                this.shortOpenPriceString = value;
                this.RaisePropertyChanged(nameof(this.ShortOpenPriceString));
            }
        }

        /// <summary>
        /// Update assigns this text from YdOrgQty, at two points in the copy.
        /// </summary>
        public string YdOrgQtyString
        {
            get
            {
                return ydOrgQtyString;
            }

            set
            {
                if (ydOrgQtyString == value)
                {
                    return;
                }

                ydOrgQtyString = value;
                this.RaisePropertyChanged(nameof(this.YdOrgQtyString));
            }
        }

        /// <summary>
        /// The numeric form of YdOrgQtyString, assigned right after it in Update.
        /// </summary>
        public int YdOrgQty
        {
            get
            {
                return _ydOrgQty;
            }

            set
            {
                if (_ydOrgQty == value)
                {
                    return;
                }
                _ydOrgQty = value;
                this.RaisePropertyChanged(nameof(this.YdOrgQty));
            }
        }

        /// <summary>
        /// Security, Month and CallPut come from the position as given.
        /// </summary>
        public string Security
        {
            get
            {
                return this.security;
            }

            set
            {
                if (this.security == value)
                {
                    return;
                }

                this.security = value;
                this.RaisePropertyChanged(nameof(this.Security));
            }
        }

        /// <summary>
        /// Copied as given from the position on each Update.
        /// </summary>
        public string Month
        {
            get
            {
                return this.month;
            }

            set
            {
                if (this.month == value)
                {
                    return;
                }

                this.month = value;
                this.RaisePropertyChanged(nameof(this.Month));
            }
        }

        /// <summary>
        /// UpdateExerciseVisibility compares this exactly with "C" and "P", and only when both
        /// price and strike parse to non-zero values. Any other text, including the initial "-",
        /// leaves ValueType and the indicators unchanged but still raises ExerciseStatus.
        /// </summary>
        public string CallPut
        {
            get
            {
                return this.callPut;
            }

            set
            {
                if (this.callPut == value)
                {
                    return;
                }

                this.callPut = value;
                this.RaisePropertyChanged(nameof(this.CallPut));
            }
        }

        /// <summary>
        /// Text of the net quantity, written by Update just before the other quantity texts.
        /// </summary>
        public string QuantityString
        {
            get
            {
                return this.quantityString;
            }

            set
            {
                if (this.quantityString == value)
                {
                    return;
                }

                this.quantityString = value;
                this.RaisePropertyChanged(nameof(this.QuantityString));
            }
        }

        /// <summary>
        /// Assigned later in Update than QuantityString, so for a moment the two can disagree.
        /// </summary>
        public int Quantity
        {
            get
            {
                return this.quantity;
            }

            set
            {
                if (this.quantity == value)
                {
                    return;
                }

                this.quantity = value;
                this.RaisePropertyChanged(nameof(this.Quantity));
            }
        }

        public string SumLongQtyString
        {
            get
            {
                return this.sumLongQtyString;
            }

            set
            {
                if (this.sumLongQtyString == value)
                {
                    return;
                }

                this.sumLongQtyString = value;
                this.RaisePropertyChanged(nameof(this.SumLongQtyString));
            }
        }

        /// <summary>
        /// CanExerciseQty uses this as the whole exercisable amount for symbols containing
        /// ".CZCE.".
        /// </summary>
        public int SumLongQty
        {
            get
            {
                return this.sumLongQty;
            }

            set
            {
                if (this.sumLongQty == value)
                {
                    return;
                }

                this.sumLongQty = value;
                this.RaisePropertyChanged(nameof(this.SumLongQty));
            }
        }

        public string SumShortQtyString
        {
            get
            {
                return this.sumShortQtyString;
            }

            set
            {
                if (this.sumShortQtyString == value)
                {
                    return;
                }

                this.sumShortQtyString = value;
                this.RaisePropertyChanged(nameof(this.SumShortQtyString));
            }
        }

        /// <summary>
        /// CanExerciseQty subtracts this from LongAvailable for symbols containing ".SSE." or
        /// ".SZSE.".
        /// </summary>
        public int SumShortQty
        {
            get
            {
                return this.sumShortQty;
            }

            set
            {
                if (this.sumShortQty == value)
                {
                    return;
                }

                this.sumShortQty = value;
                this.RaisePropertyChanged(nameof(this.SumShortQty));
            }
        }

        /// <summary>
        /// Combined-position text and value come from CombLongPosition and CombShortPosition on the
        /// snapshot.
        /// </summary>
        public string CombLongPositionString
        {
            get
            {
                return this.combLongPositionString;
            }

            set
            {
                if (this.combLongPositionString == value)
                {
                    return;
                }

                this.combLongPositionString = value;
                this.RaisePropertyChanged(nameof(this.CombLongPositionString));
            }
        }

        public int CombLongPosition
        {
            get
            {
                return this.combLongPosition;
            }

            set
            {
                if (this.combLongPosition == value)
                {
                    return;
                }

                this.combLongPosition = value;
                this.RaisePropertyChanged(nameof(this.CombLongPosition));
            }
        }

        public string CombShortPositionString
        {
            get
            {
                return this.combShortPositionString;
            }

            set
            {
                if (this.combShortPositionString == value)
                {
                    return;
                }

                this.combShortPositionString = value;
                this.RaisePropertyChanged(nameof(this.CombShortPositionString));
            }
        }

        public int CombShortPosition
        {
            get
            {
                return this.combShortPosition;
            }

            set
            {
                if (this.combShortPosition == value)
                {
                    return;
                }

                this.combShortPosition = value;
                this.RaisePropertyChanged(nameof(this.CombShortPosition));
            }
        }

        /// <summary>
        /// Today's quantity texts are derived with int.ToString in Update, like the other quantity
        /// texts.
        /// </summary>
        public string TodayQtyString
        {
            get
            {
                return this.todayQtyString;
            }

            set
            {
                if (this.todayQtyString == value)
                {
                    return;
                }

                this.todayQtyString = value;
                this.RaisePropertyChanged(nameof(this.TodayQtyString));
            }
        }

        public int TodayQty
        {
            get
            {
                return this.todayQty;
            }

            set
            {
                if (this.todayQty == value)
                {
                    return;
                }

                this.todayQty = value;
                this.RaisePropertyChanged(nameof(this.TodayQty));
            }
        }

        public string TodayLongQtyString
        {
            get
            {
                return this.todayLongQtyString;
            }

            set
            {
                if (this.todayLongQtyString == value)
                {
                    return;
                }

                this.todayLongQtyString = value;
                this.RaisePropertyChanged(nameof(this.TodayLongQtyString));
            }
        }

        public int TodayLongQty
        {
            get
            {
                return this.todayLongQty;
            }

            set
            {
                if (this.todayLongQty == value)
                {
                    return;
                }

                this.todayLongQty = value;
                this.RaisePropertyChanged(nameof(this.TodayLongQty));
            }
        }

        public string TodayShortQtyString
        {
            get
            {
                return this.todayShortQtyString;
            }

            set
            {
                if (this.todayShortQtyString == value)
                {
                    return;
                }

                this.todayShortQtyString = value;
                this.RaisePropertyChanged(nameof(this.TodayShortQtyString));
            }
        }

        public int TodayShortQty
        {
            get
            {
                return this.todayShortQty;
            }

            set
            {
                if (this.todayShortQty == value)
                {
                    return;
                }

                this.todayShortQty = value;
                this.RaisePropertyChanged(nameof(this.TodayShortQty));
            }
        }

        /// <summary>
        /// Filled from the position's YQty, not from a field named YesterdayQty.
        /// </summary>
        public string YesterdayQtyString
        {
            get
            {
                return this.yesterdayQtyString;
            }

            set
            {
                if (this.yesterdayQtyString == value)
                {
                    return;
                }

                this.yesterdayQtyString = value;
                this.RaisePropertyChanged(nameof(this.YesterdayQtyString));
            }
        }

        public int YesterdayQty
        {
            get
            {
                return this.yesterdayQty;
            }

            set
            {
                if (this.yesterdayQty == value)
                {
                    return;
                }

                this.yesterdayQty = value;
                this.RaisePropertyChanged(nameof(this.YesterdayQty));
            }
        }

        /// <summary>
        /// Filled from the position's YdLongQty.
        /// </summary>
        public string YesterdayLongQtyString
        {
            get
            {
                return this.yesterdayLongQtyString;
            }

            set
            {
                if (this.yesterdayLongQtyString == value)
                {
                    return;
                }

                this.yesterdayLongQtyString = value;
                this.RaisePropertyChanged(nameof(this.YesterdayLongQtyString));
            }
        }

        public int YesterdayLongQty
        {
            get
            {
                return this.yesterdayLongQty;
            }

            set
            {
                if (this.yesterdayLongQty == value)
                {
                    return;
                }

                this.yesterdayLongQty = value;
                this.RaisePropertyChanged(nameof(this.YesterdayLongQty));
            }
        }

        /// <summary>
        /// Filled from the position's YdShortQty.
        /// </summary>
        public string YesterdayShortQtyString
        {
            get
            {
                return this.yesterdayShortQtyString;
            }

            set
            {
                if (this.yesterdayShortQtyString == value)
                {
                    return;
                }

                this.yesterdayShortQtyString = value;
                this.RaisePropertyChanged(nameof(this.YesterdayShortQtyString));
            }
        }

        public int YesterdayShortQty
        {
            get
            {
                return this.yesterdayShortQty;
            }

            set
            {
                if (this.yesterdayShortQty == value)
                {
                    return;
                }

                this.yesterdayShortQty = value;
                this.RaisePropertyChanged(nameof(this.YesterdayShortQty));
            }
        }

        /// <summary>
        /// Holds the text form of the position's Covered count.
        /// </summary>
        public string CoveredString
        {
            get
            {
                return this.coveredString;
            }

            set
            {
                if (this.coveredString == value)
                {
                    return;
                }

                this.coveredString = value;
                this.RaisePropertyChanged(nameof(this.CoveredString));
            }
        }

        public int Covered
        {
            get
            {
                return this.covered;
            }

            set
            {
                if (this.covered == value)
                {
                    return;
                }

                this.covered = value;
                this.RaisePropertyChanged(nameof(this.Covered));
            }
        }

        /// <summary>
        /// Has two writers: Update copies the snapshot's value, and UpdateWorkingQty overwrites it
        /// from order events. Whichever runs last is shown.
        /// </summary>
        public string WorkingLongString
        {
            get
            {
                return this.workingLongString;
            }

            set
            {
                if (this.workingLongString == value)
                {
                    return;
                }

                this.workingLongString = value;
                this.RaisePropertyChanged(nameof(this.WorkingLongString));
            }
        }

        /// <summary>
        /// A BSType of 0 in a working-quantity event writes here.
        /// </summary>
        public int WorkingLong
        {
            get
            {
                return this.workingLong;
            }

            set
            {
                if (this.workingLong == value)
                {
                    return;
                }

                this.workingLong = value;
                this.RaisePropertyChanged(nameof(this.WorkingLong));
            }
        }

        public string WorkingShortString
        {
            get
            {
                return this.workingShortString;
            }

            set
            {
                if (this.workingShortString == value)
                {
                    return;
                }

                this.workingShortString = value;
                this.RaisePropertyChanged(nameof(this.WorkingShortString));
            }
        }

        /// <summary>
        /// A BSType of 1 in a working-quantity event writes here.
        /// </summary>
        public int WorkingShort
        {
            get
            {
                return this.workingShort;
            }

            set
            {
                if (this.workingShort == value)
                {
                    return;
                }

                this.workingShort = value;
                this.RaisePropertyChanged(nameof(this.WorkingShort));
            }
        }

        /// <summary>
        /// Bid and ask volumes are not filled by Update and keep their defaults unless set from
        /// outside.
        /// </summary>
        public string BidVolumeString
        {
            get
            {
                return this.bidVolumeString;
            }

            set
            {
                if (this.bidVolumeString == value)
                {
                    return;
                }

                this.bidVolumeString = value;
                this.RaisePropertyChanged(nameof(this.BidVolumeString));
            }
        }

        public int BidVolume
        {
            get
            {
                return this.bidVolume;
            }

            set
            {
                if (this.bidVolume == value)
                {
                    return;
                }

                this.bidVolume = value;
                this.RaisePropertyChanged(nameof(this.BidVolume));
            }
        }

        public string AskVolumeString
        {
            get
            {
                return this.askVolumeString;
            }

            set
            {
                if (this.askVolumeString == value)
                {
                    return;
                }

                this.askVolumeString = value;
                this.RaisePropertyChanged(nameof(this.AskVolumeString));
            }
        }

        public int AskVolume
        {
            get
            {
                return this.askVolume;
            }

            set
            {
                if (this.askVolume == value)
                {
                    return;
                }

                this.askVolume = value;
                this.RaisePropertyChanged(nameof(this.AskVolume));
            }
        }

        public string LongAvailableString
        {
            get
            {
                return this.longAvailableString;
            }

            set
            {
                if (this.longAvailableString == value)
                {
                    return;
                }

                this.longAvailableString = value;
                this.RaisePropertyChanged(nameof(this.LongAvailableString));
            }
        }

        /// <summary>
        /// The base exercisable amount in CanExerciseQty for every symbol except those containing
        /// ".CZCE.".
        /// </summary>
        public int LongAvailable
        {
            get
            {
                return this.longAvailable;
            }

            set
            {
                if (this.longAvailable == value)
                {
                    return;
                }

                this.longAvailable = value;
                this.RaisePropertyChanged(nameof(this.LongAvailable));
            }
        }

        public string ShortAvailableString
        {
            get
            {
                return this.shortAvailableString;
            }

            set
            {
                if (this.shortAvailableString == value)
                {
                    return;
                }

                this.shortAvailableString = value;
                this.RaisePropertyChanged(nameof(this.ShortAvailableString));
            }
        }

        public int ShortAvailable
        {
            get
            {
                return this.shortAvailable;
            }

            set
            {
                if (this.shortAvailable == value)
                {
                    return;
                }

                this.shortAvailable = value;
                this.RaisePropertyChanged(nameof(this.ShortAvailable));
            }
        }

        public string OpenVolumeString
        {
            get
            {
                return this.openVolumeString;
            }

            set
            {
                if (this.openVolumeString == value)
                {
                    return;
                }

                this.openVolumeString = value;
                this.RaisePropertyChanged(nameof(this.OpenVolumeString));
            }
        }

        /// <summary>
        /// Can hold int.MinValue, which Update passes through unchanged while showing "-" in
        /// OpenVolumeString.
        /// </summary>
        public int OpenVolume
        {
            get
            {
                return this.openVolume;
            }

            set
            {
                if (this.openVolume == value)
                {
                    return;
                }

                this.openVolume = value;
                this.RaisePropertyChanged(nameof(this.OpenVolume));
            }
        }

        public string CloseVolumeString
        {
            get
            {
                return this.closeVolumeString;
            }

            set
            {
                if (this.closeVolumeString == value)
                {
                    return;
                }

                this.closeVolumeString = value;
                this.RaisePropertyChanged(nameof(this.CloseVolumeString));
            }
        }

        /// <summary>
        /// Like OpenVolume, this can hold int.MinValue while its text shows "-".
        /// </summary>
        public int CloseVolume
        {
            get
            {
                return this.closeVolume;
            }

            set
            {
                if (this.closeVolume == value)
                {
                    return;
                }

                this.closeVolume = value;
                this.RaisePropertyChanged(nameof(this.CloseVolume));
            }
        }

        public string TodayBuyQtyString
        {
            get
            {
                return this.todayBuyQtyString;
            }

            set
            {
                if (this.todayBuyQtyString == value)
                {
                    return;
                }

                this.todayBuyQtyString = value;
                this.RaisePropertyChanged(nameof(this.TodayBuyQtyString));
            }
        }

        public int TodayBuyQty
        {
            get
            {
                return this.todayBuyQty;
            }

            set
            {
                if (this.todayBuyQty == value)
                {
                    return;
                }

                this.todayBuyQty = value;
                this.RaisePropertyChanged(nameof(this.TodayBuyQty));
            }
        }

        public string TodaySellQtyString
        {
            get
            {
                return this.todaySellQtyString;
            }

            set
            {
                if (this.todaySellQtyString == value)
                {
                    return;
                }

                this.todaySellQtyString = value;
                this.RaisePropertyChanged(nameof(this.TodaySellQtyString));
            }
        }

        public int TodaySellQty
        {
            get
            {
                return this.todaySellQty;
            }

            set
            {
                if (this.todaySellQty == value)
                {
                    return;
                }

                this.todaySellQty = value;
                this.RaisePropertyChanged(nameof(this.TodaySellQty));
            }
        }

        public string TodayTotalQtyString
        {
            get
            {
                return this.todayTotalQtyString;
            }

            set
            {
                if (this.todayTotalQtyString == value)
                {
                    return;
                }

                this.todayTotalQtyString = value;
                this.RaisePropertyChanged(nameof(this.TodayTotalQtyString));
            }
        }

        public int TodayTotalQty
        {
            get
            {
                return this.todayTotalQty;
            }

            set
            {
                if (this.todayTotalQty == value)
                {
                    return;
                }

                this.todayTotalQty = value;
                this.RaisePropertyChanged(nameof(this.TodayTotalQty));
            }
        }

        public string TodayNetQtyString
        {
            get
            {
                return this.todayNetQtyString;
            }

            set
            {
                if (this.todayNetQtyString == value)
                {
                    return;
                }

                this.todayNetQtyString = value;
                this.RaisePropertyChanged(nameof(this.TodayNetQtyString));
            }
        }

        public int TodayNetQty
        {
            get
            {
                return this.todayNetQty;
            }

            set
            {
                if (this.todayNetQty == value)
                {
                    return;
                }

                this.todayNetQty = value;
                this.RaisePropertyChanged(nameof(this.TodayNetQty));
            }
        }

        /// <summary>
        /// Update does not assign this decimal, and the trading-price style logic works on the
        /// quote's integer price instead.
        /// </summary>
        public decimal TradingPrice
        {
            get
            {
                return this.tradingPrice;
            }

            set
            {
                if (this.tradingPrice == value)
                {
                    return;
                }

                this.tradingPrice = value;
                this.RaisePropertyChanged(nameof(this.TradingPrice));
            }
        }

        public string OpenAmountString
        {
            get
            {
                return this.openAmountString;
            }

            set
            {
                if (this.openAmountString == value)
                {
                    return;
                }

                this.openAmountString = value;
                this.RaisePropertyChanged(nameof(this.OpenAmountString));
            }
        }

        /// <summary>
        /// The decimal behind OpenAmountString, assigned in the numeric block of Update.
        /// </summary>
        public decimal OpenAmount
        {
            get
            {
                return this.openAmount;
            }

            set
            {
                if (this.openAmount == value)
                {
                    return;
                }

                this.openAmount = value;
                this.RaisePropertyChanged(nameof(this.OpenAmount));
            }
        }

        public string CloseAmountString
        {
            get
            {
                return this.closeAmountString;
            }

            set
            {
                if (this.closeAmountString == value)
                {
                    return;
                }

                this.closeAmountString = value;
                this.RaisePropertyChanged(nameof(this.CloseAmountString));
            }
        }

        public decimal CloseAmount
        {
            get
            {
                return this.closeAmount;
            }

            set
            {
                if (this.closeAmount == value)
                {
                    return;
                }

                this.closeAmount = value;
                this.RaisePropertyChanged(nameof(this.CloseAmount));
            }
        }

        public string TodayBuyAvgPriceString
        {
            get
            {
                return this.todayBuyAvgPriceString;
            }

            set
            {
                if (this.todayBuyAvgPriceString == value)
                {
                    return;
                }

                this.todayBuyAvgPriceString = value;
                this.RaisePropertyChanged(nameof(this.TodayBuyAvgPriceString));
            }
        }

        public decimal TodayBuyAvgPrice
        {
            get
            {
                return this.todayBuyAvgPrice;
            }

            set
            {
                if (this.todayBuyAvgPrice == value)
                {
                    return;
                }

                this.todayBuyAvgPrice = value;
                this.RaisePropertyChanged(nameof(this.TodayBuyAvgPrice));
            }
        }

        public string TodaySellAvgPriceString
        {
            get
            {
                return this.todaySellAvgPriceString;
            }

            set
            {
                if (this.todaySellAvgPriceString == value)
                {
                    return;
                }

                this.todaySellAvgPriceString = value;
                this.RaisePropertyChanged(nameof(this.TodaySellAvgPriceString));
            }
        }

        public decimal TodaySellAvgPrice
        {
            get
            {
                return this.todaySellAvgPrice;
            }

            set
            {
                if (this.todaySellAvgPrice == value)
                {
                    return;
                }

                this.todaySellAvgPrice = value;
                this.RaisePropertyChanged(nameof(this.TodaySellAvgPrice));
            }
        }

        /// <summary>
        /// Assigned from the position's CloseProfitByDate, after its text.
        /// </summary>
        public decimal CloseProfitByDate
        {
            get
            {
                return this.closeProfitByDate;
            }

            set
            {
                if (this.closeProfitByDate == value)
                {
                    return;
                }

                this.closeProfitByDate = value;
                this.RaisePropertyChanged(nameof(this.CloseProfitByDate));
            }
        }

        public decimal CloseProfitByTrade
        {
            get
            {
                return this.closeProfitByTrade;
            }

            set
            {
                if (this.closeProfitByTrade == value)
                {
                    return;
                }

                this.closeProfitByTrade = value;
                this.RaisePropertyChanged(nameof(this.CloseProfitByTrade));
            }
        }

        public decimal FloatProfitByDate
        {
            get
            {
                return this.floatProfitByDate;
            }

            set
            {
                if (this.floatProfitByDate == value)
                {
                    return;
                }

                this.floatProfitByDate = value;
                this.RaisePropertyChanged(nameof(this.FloatProfitByDate));
            }
        }

        /// <summary>
        /// Short-side average price, copied from the position.
        /// </summary>
        public decimal ShortAvgPrice
        {
            get
            {
                return this.shortAvgPrice;
            }

            set
            {
                if (this.shortAvgPrice == value)
                {
                    return;
                }

                this.shortAvgPrice = value;
                this.RaisePropertyChanged(nameof(this.ShortAvgPrice));
            }
        }

        public decimal FloatProfitByTrade
        {
            get
            {
                return this.floatProfitByTrade;
            }

            set
            {
                if (this.floatProfitByTrade == value)
                {
                    return;
                }

                this.floatProfitByTrade = value;
                this.RaisePropertyChanged(nameof(this.FloatProfitByTrade));
            }
        }

        public decimal TodayProfit
        {
            get
            {
                return this.todayProfit;
            }

            set
            {
                if (this.todayProfit == value)
                {
                    return;
                }

                this.todayProfit = value;
                this.RaisePropertyChanged(nameof(this.TodayProfit));
            }
        }

        public decimal TdBSPnL
        {
            get
            {
                return this.tdBSPnL;
            }

            set
            {
                if (this.tdBSPnL == value)
                {
                    return;
                }

                this.tdBSPnL = value;
                this.RaisePropertyChanged(nameof(this.TdBSPnL));
            }
        }

        /// <summary>
        /// Decimal equality ignores scale: writing 1.50 after 1.5 counts as equal, so the stored
        /// 1.5 is kept and no notification fires.
        /// </summary>
        public decimal AveragePrice
        {
            get
            {
                return this.averagePrice;
            }

            set
            {
                if (this.averagePrice == value)
                {
                    return;
                }

                this.averagePrice = value;
                this.RaisePropertyChanged(nameof(this.AveragePrice));
            }
        }

        public decimal OpenPrice
        {
            get
            {
                return this.openPrice;
            }

            set
            {
                if (this.openPrice == value)
                {
                    return;
                }

                this.openPrice = value;
                this.RaisePropertyChanged(nameof(this.OpenPrice));
            }
        }

        public decimal LongAvgPrice
        {
            get
            {
                return this.longAvgPrice;
            }

            set
            {
                if (this.longAvgPrice == value)
                {
                    return;
                }

                this.longAvgPrice = value;
                this.RaisePropertyChanged(nameof(this.LongAvgPrice));
            }
        }

        public decimal LongOpenPrice
        {
            get
            {
                return this.longOpenPrice;
            }

            set
            {
                if (this.longOpenPrice == value)
                {
                    return;
                }

                this.longOpenPrice = value;
                this.RaisePropertyChanged(nameof(this.LongOpenPrice));
            }
        }

        public decimal ShortOpenPrice
        {
            get
            {
                return this.shortOpenPrice;
            }

            set
            {
                if (this.shortOpenPrice == value)
                {
                    return;
                }

                this.shortOpenPrice = value;
                this.RaisePropertyChanged(nameof(this.ShortOpenPrice));
            }
        }
        /// <summary>
        /// Copied from the position. The money check uses the Future price texts, not this value.
        /// </summary>
        public string Underlying
        {
            get
            {
                return underlying;
            }

            set
            {
                if (underlying == value)
                    return;
                underlying = value;
                RaisePropertyChanged(nameof(Underlying));
            }
        }

        /// <summary>
        /// DateTime equality ignores Kind, so a value differing only in its Kind is treated as
        /// unchanged.
        /// </summary>
        public DateTime TransactionTimeUTC
        {
            get
            {
                return this.transactionTimeUTC;
            }

            set
            {
                if (this.transactionTimeUTC == value)
                {
                    return;
                }

                this.transactionTimeUTC = value;
                this.RaisePropertyChanged(nameof(this.TransactionTimeUTC));
            }
        }

        /// <summary>
        /// Stored as a long. Update does not write it.
        /// </summary>
        public long ChangePercent
        {
            get
            {
                return this.changePercent;
            }

            set
            {
                if (this.changePercent == value)
                {
                    return;
                }

                this.changePercent = value;
                this.RaisePropertyChanged(nameof(this.ChangePercent));
            }
        }

        public decimal UsedMargin
        {
            get
            {
                return this.usedMargin;
            }

            set
            {
                if (this.usedMargin == value)
                {
                    return;
                }

                this.usedMargin = value;
                this.RaisePropertyChanged(nameof(this.UsedMargin));
            }
        }

        public decimal FrozenMargin
        {
            get
            {
                return this.frozenMargin;
            }

            set
            {
                if (this.frozenMargin == value)
                {
                    return;
                }

                this.frozenMargin = value;
                this.RaisePropertyChanged(nameof(this.FrozenMargin));
            }
        }

        public decimal Commission
        {
            get
            {
                return this.commission;
            }

            set
            {
                if (this.commission == value)
                {
                    return;
                }

                this.commission = value;
                this.RaisePropertyChanged(nameof(this.Commission));
            }
        }

        /// <summary>
        /// The long strike is copied from the position, but UpdateExerciseVisibility parses
        /// StrikeString instead.
        /// </summary>
        public long Strike
        {
            get
            {
                return this.strike;
            }

            set
            {
                if (this.strike == value)
                {
                    return;
                }

                this.strike = value;
                this.RaisePropertyChanged(nameof(this.Strike));
            }
        }

        /// <summary>
        /// Parsed with decimal.TryParse under the current culture in UpdateExerciseVisibility. Null
        /// or unparseable text counts as 0, which forces the out-of-the-money branch.
        /// </summary>
        public string StrikeString
        {
            get
            {
                return this.strikeString;
            }

            set
            {
                if (this.strikeString == value)
                {
                    return;
                }

                this.strikeString = value;
                this.RaisePropertyChanged(nameof(this.StrikeString));
            }
        }

        /// <summary>
        /// Starts as "-". Update replaces it with the position's TheoMktValString.
        /// </summary>
        public string TheoMktVal
        {
            get { return _TheoMktVal; }
            set
            {
                if (_TheoMktVal == value)
                    return;
                _TheoMktVal = value;
                RaisePropertyChanged(nameof(TheoMktVal));
            }
        }

        /// <summary>
        /// Copied as given from the position on each Update.
        /// </summary>
        public string TdBuyAvgPriceString
        {
            get { return _TdBuyAvgPriceString; }
            set
            {
                if (_TdBuyAvgPriceString == value)
                    return;
                _TdBuyAvgPriceString = value;
                RaisePropertyChanged(nameof(TdBuyAvgPriceString));
            }
        }

        public string TdSellAvgPriceString
        {
            get { return _TdSellAvgPriceString; }
            set
            {
                if (_TdSellAvgPriceString == value)
                    return;
                _TdSellAvgPriceString = value;
                RaisePropertyChanged(nameof(TdSellAvgPriceString));
            }
        }
        /// <summary>
        /// Update writes either "yyyy/MM/dd" text or "". Any other non-empty text reaches
        /// Convert.ToDateTime in UpdateExerciseVisibility, and a failed conversion there is logged
        /// and leaves LeftDay and every indicator as it was.
        /// </summary>
        public string ExpirationDate
        {
            get { return _ExpirationDate; }
            set
            {
                if (_ExpirationDate == value)
                    return;
                _ExpirationDate = value;
                RaisePropertyChanged(nameof(ExpirationDate));
                // The recomputation runs only when the date text actually changes. After a change
                // to strike, price or quantity alone, UpdateExerciseVisibility has to be called
                // separately.
                UpdateExerciseVisibility();
            }
        }

        /// <summary>
        /// Assigned at the very end of Update, after the expiry date.
        /// </summary>
        public string TradeSymbol
        {
            get { return _TradeSymbol; }
            set
            {
                if (_TradeSymbol == value)
                    return;
                _TradeSymbol = value;
                RaisePropertyChanged(nameof(TradeSymbol));
            }
        }

        /// <summary>
        /// The setting is shared, so writing it on one row changes it for every row that observes
        /// the same object.
        /// </summary>
        public bool IsShowSummaryRow
        {
            // With no shared summary-row setting, this always reads false and writes are ignored.
            get { return this.isShowSummaryRow != null && this.isShowSummaryRow.IsShowSummaryRow; }
            set
            {
                if (this.isShowSummaryRow == null || this.isShowSummaryRow.IsShowSummaryRow == value)
                {
                    return;
                }
                // No event is raised here. The shared object raises its own PropertyChanged, which
                // IsShowSummaryRow_PropertyChanged passes on as this row's notification.
                this.isShowSummaryRow.IsShowSummaryRow = value;
            }
        }

        /// <summary>
        /// Set once by the constructor from the click setting. Assigning a different cursor later
        /// raises a notification.
        /// </summary>
        public Cursor Cursor
        {
            get { return _cursor; }
            set
            {
                if (_cursor != value)
                {
                    _cursor = value;
                    RaisePropertyChanged(nameof(Cursor));
                }
            }
        }

        /// <summary>
        /// 更新挂单数量
        /// </summary>
        public virtual void UpdateWorkingQty(string acct, string exchange, string symbol, int BSType, int workingQty)
        {
            // The update runs on a thread-pool thread, so the property change notifications below
            // are raised off the caller's thread.
            Task.Run(() =>
            {
                // Without this catch, an exception would stay unobserved on the task that Task.Run
                // returns, because that task is discarded.
                try
                {
                    // Each working-quantity event carries an account key formed as
                    // "BrokerID-AccountID". Events for another symbol or account are ignored,
                    // because every row receives them.
                    if (symbol != this.Symbol || acct != this.BrokerID + "-" + this.AccountID)
                    {
                        // Rows for other symbols or accounts leave their working quantities
                        // untouched.
                        return;
                    }

                    // BSType 0 updates the long side and 1 updates the short side. Any other value
                    // is ignored.
                    switch (BSType)
                    {
                        // The comparison uses the event's integer side code. The row's own BSType
                        // property plays no part.
                        case 0:
                            // Text and number are set in two steps. A reader between them can see
                            // the new text with the old number.
                            this.WorkingLongString = workingQty.ToString();
                            this.WorkingLong = workingQty;
                            break;
                        case 1:
                            this.WorkingShortString = workingQty.ToString();
                            this.WorkingShort = workingQty;
                            break;
                    }
                }
                catch (System.Exception ex)
                {
                    TCoreAPI.Logger.Exception(this, ex);
                }
            });
        }

        /// <summary>
        /// Only the symbol list is checked. The exchange, brokerId and accountId arguments take no
        /// part in the match.
        /// </summary>
        private void OnPositionRemove(string exchange, string brokerId, string accountId, List<string> symbols)
        {
            Task.Run(() =>
            {
                try
                {
                    // A null symbol list means every position is removed, so each row raises
                    // Removed. Otherwise, only rows whose Symbol is listed raise it.
                    if (symbols == null || symbols.Contains(this.Symbol))
                    {
                        // Handlers run on the thread-pool thread started above. A handler that
                        // touches UI objects has to marshal to the UI thread itself.
                        if (this.Removed != null)
                        {
                            Removed(this);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    TCoreAPI.Logger.Exception(this, ex);
                }
            });
        }

        /// <summary>
        /// 持仓视图行单行数据释放动作
        /// </summary>
        public virtual void Dispose()
        {
            // Detaching the handler stops the shared summary-row setting from keeping this row
            // alive and from calling into it after disposal.
            if (this.isShowSummaryRow != null)
            {
                // Only the subscription is undone. The row's values and the handlers on Removed
                // are left as they are.
                this.isShowSummaryRow.PropertyChanged -= IsShowSummaryRow_PropertyChanged;
            }
        }
        /// <summary>
        /// 符号交易价变化样式
        /// </summary>
        public void GetTradingPriceStyle(QuoteData quote)
        {
            // A null quote or a null TradingPriceString throws on the first check. The catch logs
            // it, and all highlight state stays as it was.
            try
            {
                // A quote with no trading price clears the highlighted part and resets the colour
                // to 0 (neutral). The stored previous price is left untouched, so the next real
                // price is still compared with the last real one.
                if (quote.TradingPriceString.Equals("-") || quote.TradingPriceString == "")
                {
                    TradingPriceChange = "";
                    ColorTrade2 = 0;
                    return;
                }
                // Unlike the mid-price method, the new text here comes from the quote itself.
                string newString = quote.TradingPriceString;
                string newchange = "";
                // The comparison uses the quote's integer price. The text is used only to locate
                // the changed characters.
                Int64 newTrade = quote.TradingPrice;

                // A colour of -1 means "no change to report". The last up/down colour then stays
                // on screen until the price moves again.
                Int32 new_color = -1;
                // Zero or negative prices skip both the comparison and the baseline update, so
                // new_color stays -1 and nothing new is highlighted. Only the suffix check against
                // TradingPriceString still runs.
                if (newTrade > 0)
                {
                    // The first positive price after construction is only stored. A direction and
                    // highlight need a previous positive price to compare against.
                    if (_tradePrice_old > 0)
                    {
                        // Only the sign of temp and whether it is zero are used.
                        Int64 temp = newTrade - _tradePrice_old;
                        // A colour of 1 means the price rose and 2 means it fell.
                        if (temp > 0)
                            new_color = 1;
                        else if (temp < 0)
                            new_color = 2;
                        if (temp != 0)
                        {
                            // This text was stored together with the positive previous price, from
                            // a quote whose text passed the check above.
                            string oldString = _OldTradingPriceString;
                            // A previous "-" is treated as empty. Its length then differs from the
                            // new string, so the whole new price is highlighted.
                            if (oldString != null && oldString.Equals("-")) oldString = "";
                            // These two variables hold the lengths of the new and old texts.
                            int index_start = newString.Length;
                            int index_end = oldString.Length;

                            int index = -1;
                            // When both strings are the same length, the highlight starts at the
                            // first differing character. For example, "1234.5" to "1236.0" differs
                            // at index 3, so "6.0" is highlighted. When the lengths differ, the
                            // whole new string is highlighted.
                            if (index_start == index_end)
                            {
                                // The arrays are the same length here, so indexing both by i stays
                                // in range.
                                char[] newString_array = newString.ToArray();
                                char[] oldString_array = oldString.ToArray();
                                for (int i = 0; i < index_start; i++)
                                {
                                    if (newString_array[i] != oldString_array[i])
                                    {
                                        // The first differing position starts the highlight.
                                        // Everything from there to the end is marked.
                                        index = i;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Marking from index 0 highlights the whole new text. For example,
                                // "99.5" to "100.5" marks all of "100.5".
                                index = 0;
                            }
                            // index stays -1 when the integer price moved but both texts are
                            // identical, so nothing new is marked.
                            if (index >= 0)
                                newchange = newString.Substring(index);
                        }
                    }
                    // The previous price and its text are stored only for positive prices. A zero
                    // or negative tick never becomes the baseline for the next comparison.
                    _tradePrice_old = quote.TradingPrice;
                    _OldTradingPriceString = quote.TradingPriceString;
                }
                if (!string.IsNullOrEmpty(newchange))
                {
                    if (newchange != "" && !newString.EndsWith(newchange)) newchange = "";
                }
                // An empty change leaves the previous highlight in place instead of clearing it.
                // This keeps the last movement marked while the price stays the same.
                if (!string.IsNullOrEmpty(newchange))
                    TradingPriceChange = newchange;
                // The kept highlight must still be a suffix of the displayed trading price. If the
                // displayed text no longer ends with it, the highlight is cleared so it cannot
                // mark the wrong characters.
                if (!string.IsNullOrEmpty(TradingPriceChange))
                {
                    if (!TradingPriceString.EndsWith(TradingPriceChange)) TradingPriceChange = "";
                }
                // -1 leaves ColorTrade2 as it was. The value 0 is written only by the
                // missing-price branch.
                if (new_color >= 0)
                    ColorTrade2 = new_color;

            }
            catch (System.Exception ex)
            {
                // A failure here is logged, and the stored baseline and colour stay as they were
                // before the failing step.
                TCoreAPI.Logger.Exception(this, ex);
            }
        }
        /// <summary>
        /// 符号中间价变化样式
        /// </summary>
        public void GetMidPriceStyle(QuoteData quote)
        {
            // Mirrors GetTradingPriceStyle for the mid price, writing MidPriceChange and
            // ColorTrade3 and keeping its baseline in _midPrice_old and _midPrice_oldString.
            try
            {
                // A null quote or null MidPriceString throws here, and the catch at the end logs
                // it.
                if (quote.MidPriceString.Equals("-") || quote.MidPriceString == "")
                {
                    MidPriceChange = "";
                    ColorTrade3 = 0;
                    return;
                }
                // The new text for the comparison is taken from this row's MidPriceString, not
                // from the quote. The stored previous text is taken from the quote.
                string newString = MidPriceString;
                string newchange = "";
                // The direction comes from the quote's integer mid price, while the highlighted
                // characters come from the row's text.
                Int64 newMid = quote.MidPrice;

                Int32 new_color = -1;
                // Non-positive mid prices neither change the colour nor move the baseline.
                if (newMid > 0)
                {
                    // As with the trading price, the first positive mid price after construction
                    // is only stored as the baseline.
                    if (_midPrice_old > 0)
                    {
                        // A rise gives colour 1 and a fall gives 2, as for the trading price.
                        Int64 temp = newMid - _midPrice_old;
                        if (temp > 0)
                            new_color = 1;
                        else if (temp < 0)
                            new_color = 2;
                        if (temp != 0)
                        {
                            // This stored text comes from the quote, while newString comes from
                            // the row. The character comparison only lines up when both use the
                            // same format.
                            string oldString = _midPrice_oldString;
                            if (oldString != null && oldString.Equals("-")) oldString = "";
                            int index_start = newString.Length;
                            int index_end = oldString.Length;

                            int index = -1;
                            if (index_start == index_end)
                            {
                                char[] newString_array = newString.ToArray();
                                char[] oldString_array = oldString.ToArray();
                                for (int i = 0; i < index_start; i++)
                                {
                                    if (newString_array[i] != oldString_array[i])
                                    {
                                        index = i;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Different lengths mark the whole row text as changed.
                                index = 0;
                            }
                            if (index >= 0)
                                newchange = newString.Substring(index);
                        }
                    }
                    // The baseline is taken from the quote, not from the row's MidPriceString.
                    _midPrice_old = quote.MidPrice;
                    _midPrice_oldString = quote.MidPriceString;
                }
                if (!string.IsNullOrEmpty(newchange))
                {
                    if (newchange != "" && !newString.EndsWith(newchange)) newchange = "";
                }
                if (!string.IsNullOrEmpty(newchange))
                    MidPriceChange = newchange;
                if (!string.IsNullOrEmpty(MidPriceChange))
                {
                    if (!MidPriceString.EndsWith(MidPriceChange)) MidPriceChange = "";
                }
                // -1 keeps the last mid-price colour on screen.
                if (new_color >= 0)
                    ColorTrade3 = new_color;
            }
            catch (System.Exception ex)
            {
                // Logged through TCoreAPI.Logger, like the trading-price method.
                TCoreAPI.Logger.Exception(this, ex);
            }
        }
        #region Exercise
        public void UpdateExerciseVisibility()
        {
            // A null Symbol, ExpirationDate, StrikeString or CallPut, or a date Convert.ToDateTime
            // cannot read, throws inside this try. The rest of the indicators then keep their
            // previous values.
            try
            {
                // Only symbols starting with "TC.O." are treated as options here. Every other row
                // returns at once and keeps whatever exercise visibilities it already has.
                if (!Symbol.StartsWith("TC.O."))
                    return;
                // -1 means no expiry was found. It keeps TimeCloseVisibility collapsed.
                int leftDay = -1;
                // Today is cut down to midnight by a round trip through a date-only string. That
                // way the subtraction counts whole calendar days: an expiry two days ahead gives 2
                // whatever the time of day, and an expiry today gives 0.
                DateTime time_now = Convert.ToDateTime(System.DateTime.Now.ToString("yyyy/MM/dd"));
                // The local copy is reshaped without changing the ExpirationDate property.
                string expirationdate = ExpirationDate;
                // ExpirationDate is normally "yyyy/MM/dd" as written by Update, but an 8-character
                // "yyyyMMdd" value set directly is also accepted. It is slashed into the same
                // shape before parsing.
                if (expirationdate.Length == 8)
                {
                    // Any other length, including a 10-character "yyyy/MM/dd" value, is passed on
                    // unchanged.
                    expirationdate = expirationdate.Substring(0, 4) + @"/" + expirationdate.Substring(4, 2) + @"/" + expirationdate.Substring(6, 2);
                }
                // With no expiry date, leftDay stays -1 and LeftDay keeps its previous value, so
                // the close-to-expiry marker below is hidden.
                if (expirationdate != "")
                {
                    // Both sides are at midnight, so the span is a whole number of days. An expiry
                    // three days after today gives 3, and one that was yesterday gives -1.
                    TimeSpan t2 = Convert.ToDateTime(expirationdate).Subtract(time_now);
                    leftDay = t2.Days;
                    // A negative count is stored too, so a past expiry shows a negative number of
                    // days left.
                    LeftDay = leftDay;
                }
                
                // The close-to-expiry marker shows from expiry day (0) through six days before it.
                // A past expiry gives a negative count and hides it.
                if (leftDay >= 0 && leftDay <= 6)
                {
                    // For example, a LeftDay of 4 shows the marker and a LeftDay of 7 hides it.
                    TimeCloseVisibility = Visibility.Visible;
                }
                else
                {
                    TimeCloseVisibility = Visibility.Collapsed;
                }

                // decimal.TryParse sets its output to 0 when parsing fails, so a failed parse and
                // a strike of "0" behave the same.
                decimal oStrike = 0;
                // A strike or price that fails to parse stays 0, and a 0 here sends the option
                // down the out-of-the-money branch.
                decimal.TryParse(StrikeString, out oStrike);
                // The same rule applies to each price text. For example, a settlement of "-"
                // parses to 0, so the trading price "3050" is tried next and used.
                decimal oFutureSettlementPrice = 0;
                // The underlying price is taken from the settlement price first, then the trading
                // price, then the previous settlement. Each fallback is tried only while the value
                // so far is not positive.
                decimal.TryParse(FutureSettlementPrice, out oFutureSettlementPrice);
                // The fallback runs only while the value is not positive, so a positive settlement
                // price always wins.
                if (oFutureSettlementPrice <= 0)
                    decimal.TryParse(FutureTradingPrice, out oFutureSettlementPrice);
                // When all three texts fail to parse or are not positive, the price ends up 0 or
                // negative. Only an exact 0 takes the unpriced branch.
                if (oFutureSettlementPrice <= 0)
                    decimal.TryParse(FuturePrevSettlementPrice, out oFutureSettlementPrice);
                // Without a usable price or strike, the option is shown as out of the money
                // (ValueType 2) rather than guessed. Visibility 3 or 4 is picked by whether any
                // quantity can be exercised.
                if (oFutureSettlementPrice.Equals(0) || oStrike.Equals(0))
                {
                    // Out of the money, or unpriced, regardless of whether the option is a call or
                    // a put.
                    ValueType = 2; //虚值
                    ExerciseVisibility1 = Visibility.Collapsed;
                    ExerciseVisibility2 = Visibility.Collapsed;
                    // CanExerciseQty is recomputed on each read from the current long, short and
                    // available quantities.
                    if (CanExerciseQty > 0)
                    {
                        ExerciseVisibility3 = Visibility.Visible;
                        ExerciseVisibility4 = Visibility.Collapsed;
                    }
                    else
                    {
                        ExerciseVisibility3 = Visibility.Collapsed;
                        ExerciseVisibility4 = Visibility.Visible;
                    }
                    // Raised on this early path as well, because the method returns before the
                    // shared notification at the end.
                    RaisePropertyChanged(nameof(ExerciseStatus));
                    return;
                }
                // A call is in the money only when the underlying is strictly above the strike.
                // For example, strike 3000 with underlying 3100 gives ValueType 1, while an
                // underlying of exactly 3000 counts as out of the money.
                if (CallPut.Equals("C"))
                {
                    // Visibility 1 and 2 belong to the in-the-money case and 3 and 4 to the
                    // out-of-the-money case. Within each pair, the first is used when
                    // CanExerciseQty is positive and the second when it is zero. Exactly one of
                    // the four ends up visible.
                    if (oFutureSettlementPrice > oStrike) //实值
                    {
                        // In the money. Only the first pair of indicators can be visible now.
                        ValueType = 1;
                        ExerciseVisibility3 = Visibility.Collapsed;
                        ExerciseVisibility4 = Visibility.Collapsed;
                        if (CanExerciseQty > 0)
                        {
                            ExerciseVisibility1 = Visibility.Visible;
                            ExerciseVisibility2 = Visibility.Collapsed;
                        }
                        else
                        {
                            ExerciseVisibility1 = Visibility.Collapsed;
                            ExerciseVisibility2 = Visibility.Visible;
                        }
                    }
                    else
                    {
                        // A call at or below the strike counts as out of the money.
                        ValueType = 2;
                        ExerciseVisibility1 = Visibility.Collapsed;
                        ExerciseVisibility2 = Visibility.Collapsed;
                        if (CanExerciseQty > 0)
                        {
                            ExerciseVisibility3 = Visibility.Visible;
                            ExerciseVisibility4 = Visibility.Collapsed;
                        }
                        else
                        {
                            ExerciseVisibility3 = Visibility.Collapsed;
                            ExerciseVisibility4 = Visibility.Visible;
                        }
                    }
                }
                else if (CallPut.Equals("P"))
                {
                    // A put is in the money only when the underlying is strictly below the strike.
                    // For strike 3000, an underlying of 2900 gives ValueType 1, and exactly 3000
                    // gives 2.
                    if (oFutureSettlementPrice < oStrike) //实值
                    {
                        ValueType = 1;
                        ExerciseVisibility3 = Visibility.Collapsed;
                        ExerciseVisibility4 = Visibility.Collapsed;
                        if (CanExerciseQty > 0)
                        {
                            ExerciseVisibility1 = Visibility.Visible;
                            ExerciseVisibility2 = Visibility.Collapsed;
                        }
                        else
                        {
                            ExerciseVisibility1 = Visibility.Collapsed;
                            ExerciseVisibility2 = Visibility.Visible;
                        }
                    }
                    else
                    {
                        // A put at or above the strike counts as out of the money.
                        ValueType = 2;
                        ExerciseVisibility1 = Visibility.Collapsed;
                        ExerciseVisibility2 = Visibility.Collapsed;
                        if (CanExerciseQty > 0)
                        {
                            ExerciseVisibility3 = Visibility.Visible;
                            ExerciseVisibility4 = Visibility.Collapsed;
                        }
                        else
                        {
                            ExerciseVisibility3 = Visibility.Collapsed;
                            ExerciseVisibility4 = Visibility.Visible;
                        }
                    }
                }
                // ExerciseStatus is computed from the four visibilities and has no backing field,
                // so it is raised here after they have all been set.
                RaisePropertyChanged(nameof(ExerciseStatus));
            }
            catch (System.Exception e1)
            {
                // Unlike the other methods, failures here go to CommonLogs with message and stack
                // trace rather than to TCoreAPI.Logger.
                CommonLogs.Error(e1.Message + System.Environment.NewLine + e1.StackTrace);
            }
        }
        /// <summary>
        /// Written only when an expiry date is present, so it keeps its last value when the date
        /// becomes empty.
        /// </summary>
        public int LeftDay
        {
            get { return _LeftDay; }
            set
            {
                if (_LeftDay != value)
                {
                    _LeftDay = value;
                    RaisePropertyChanged(nameof(LeftDay));
                }
            }
        }
        /// <summary>
        /// Stored and announced only. No method in this class computes this colour.
        /// </summary>
        public int ColorDayPL
        {
            get { return _ColorDayPL; }
            set
            {
                if (_ColorDayPL != value)
                {
                    _ColorDayPL = value;
                    RaisePropertyChanged(nameof(ColorDayPL));
                }
            }
        }
        public string LeftDayString
        {
            // The displayed text is always built from LeftDay, so the value passed to the setter
            // is never what is shown.
            get { return I4Framework.Func.GetResource("PositionReport.LeftDay", "Left Day: ").ToString() + _LeftDay.ToString(); }
            // The setter stores _LeftDayString and raises a notification, but the getter builds
            // its text from LeftDay.
            set
            {
                if (_LeftDayString != value)
                {
                    _LeftDayString = value;
                    RaisePropertyChanged(nameof(LeftDayString));
                }
            }
        }
        /// <summary>
        /// Visible for an in-the-money option with a positive exercisable quantity.
        /// </summary>
        public Visibility ExerciseVisibility1
        {
            get { return _ExerciseVisibility1; }
            set
            {
                if (_ExerciseVisibility1 != value)
                {
                    _ExerciseVisibility1 = value;
                    RaisePropertyChanged(nameof(ExerciseVisibility1));
                }
            }
        }
        /// <summary>
        /// Visible for an in-the-money option with nothing exercisable.
        /// </summary>
        public Visibility ExerciseVisibility2
        {
            get { return _ExerciseVisibility2; }
            set
            {
                if (_ExerciseVisibility2 != value)
                {
                    _ExerciseVisibility2 = value;
                    RaisePropertyChanged(nameof(ExerciseVisibility2));
                }
            }
        }
        /// <summary>
        /// Visible for an out-of-the-money or unpriced option with a positive exercisable quantity.
        /// </summary>
        public Visibility ExerciseVisibility3
        {
            get { return _ExerciseVisibility3; }
            set
            {
                if (_ExerciseVisibility3 != value)
                {
                    _ExerciseVisibility3 = value;
                    RaisePropertyChanged(nameof(ExerciseVisibility3));
                }
            }
        }
        /// <summary>
        /// Visible for an out-of-the-money or unpriced option with nothing exercisable.
        /// </summary>
        public Visibility ExerciseVisibility4
        {
            get { return _ExerciseVisibility4; }
            set
            {
                if (_ExerciseVisibility4 != value)
                {
                    _ExerciseVisibility4 = value;
                    RaisePropertyChanged(nameof(ExerciseVisibility4));
                }
            }
        }
        /// <summary>
        /// Set by UpdateExerciseVisibility from LeftDay. It stays collapsed for symbols without
        /// "TC.O." or without an expiry date.
        /// </summary>
        public Visibility TimeCloseVisibility
        {
            get { return _TimeCloseVisibility; }
            set
            {
                if (_TimeCloseVisibility != value)
                {
                    _TimeCloseVisibility = value;
                    RaisePropertyChanged(nameof(TimeCloseVisibility));
                }
            }
        }
        /// <summary>
        /// Starts null. This class only stores it and raises the notification.
        /// </summary>
        public string FutureSecurityName
        {
            get { return _FutureSecurityName; }
            set
            {
                if (_FutureSecurityName != value)
                {
                    _FutureSecurityName = value;
                    RaisePropertyChanged(nameof(FutureSecurityName));
                }
            }
        }
        /// <summary>
        /// Starts null and is only stored and announced here.
        /// </summary>
        public string Future
        {
            get { return _Future; }
            set
            {
                if (_Future != value)
                {
                    _Future = value;
                    RaisePropertyChanged(nameof(Future));
                }
            }
        }
        /// <summary>
        /// Stored and announced only. Nothing in this class reads it.
        /// </summary>
        public string FutureName
        {
            get { return _FutureName; }
            set
            {
                if (_FutureName == value)
                    return;
                _FutureName = value;
                RaisePropertyChanged(nameof(FutureName));
            }
        }
        /// <summary>
        /// Starts null like the other change texts. This class does not compute it.
        /// </summary>
        public string FutureChange
        {
            get { return _FutureChange; }
            set
            {
                if (_FutureChange == value)
                    return;
                _FutureChange = value;
                RaisePropertyChanged(nameof(FutureChange));
            }
        }
        /// <summary>
        /// Starts null. This class only stores it.
        /// </summary>
        public string FutureChangePercent
        {
            get { return _FutureChangePercent; }
            set
            {
                if (_FutureChangePercent == value)
                    return;
                _FutureChangePercent = value;
                RaisePropertyChanged(nameof(FutureChangePercent));
            }
        }
        /// <summary>
        /// First of the three texts tried for the underlying price. Writing it does not rerun
        /// UpdateExerciseVisibility.
        /// </summary>
        public string FutureSettlementPrice
        {
            get { return _FutureSettlementPrice; }
            set
            {
                if (_FutureSettlementPrice != value)
                {
                    _FutureSettlementPrice = value;
                    RaisePropertyChanged(nameof(FutureSettlementPrice));
                }
            }
        }
        /// <summary>
        /// Third and last fallback for the underlying price, used only when both the settlement and
        /// the trading price parse to a non-positive value.
        /// </summary>
        public string FuturePrevSettlementPrice
        {
            get { return _FuturePrevSettlementPrice; }
            set
            {
                if (_FuturePrevSettlementPrice != value)
                {
                    _FuturePrevSettlementPrice = value;
                    RaisePropertyChanged(nameof(FuturePrevSettlementPrice));
                }
            }
        }
        /// <summary>
        /// Second choice for the underlying price, tried only when the settlement price is not
        /// positive.
        /// </summary>
        public string FutureTradingPrice
        {
            get { return _FutureTradingPrice; }
            set
            {
                if (_FutureTradingPrice != value)
                {
                    _FutureTradingPrice = value;
                    RaisePropertyChanged(nameof(FutureTradingPrice));
                }
            }
        }
        /// <summary>
        /// Stored and announced only. No method in this class computes it.
        /// </summary>
        public int ColorFuture
        {
            get { return _ColorFuture; }
            set
            {
                if (_ColorFuture != value)
                {
                    _ColorFuture = value;
                    RaisePropertyChanged(nameof(ColorFuture));
                }
            }
        }
        /// <summary>
        /// 0 until UpdateExerciseVisibility first classifies an option row, then 1 for in the money
        /// and 2 for out of the money or unpriced.
        /// </summary>
        public int ValueType
        {
            get { return _ValueType; }
            set
            {
                if (_ValueType == value)
                    return;
                _ValueType = value;
                RaisePropertyChanged(nameof(ValueType));
            }
        }
        /// <summary>
        /// 当前标的可行权数量
        /// </summary>
        public int CanExerciseQty
        {
            get
            {
                // Which quantity can be exercised depends on the exchange code found inside the
                // symbol. CZCE uses the whole long quantity, SSE and SZSE take the short quantity
                // off the available long quantity, and every other symbol uses the available long
                // quantity.
                int temp = LongAvailable;
                // For example, with SumLongQty 10 and LongAvailable 4 on CZCE, the result is 10.
                if (Symbol.Contains(".CZCE."))
                {
                    temp = SumLongQty;
                }
                else if (Symbol.Contains(".SSE.") || Symbol.Contains(".SZSE."))
                {
                    // For example, LongAvailable 10 and SumShortQty 3 on SSE give 7.
                    temp = LongAvailable - SumShortQty;
                }
                else
                {
                    temp = LongAvailable;
                }
                // Negative results are clamped to 0. For example, LongAvailable 5 with SumShortQty
                // 8 on SSE gives 0, not -3.
                if (temp < 0) return 0;
                return temp;
            }
            // The setter does nothing, so bindings can write to it without effect. The value is
            // always recomputed from the quantities.
            set
            {
            }
        }

        /// <summary>
        /// Starts null. This class only stores it and raises the notification.
        /// </summary>
        public string OptionStyle
        {
            get { return _OptionStyle; }
            set
            {
                if (_OptionStyle != value)
                {
                    _OptionStyle = value;
                    RaisePropertyChanged(nameof(OptionStyle));
                }
            }
        }
        /// <summary>
        /// -1 not to be exercised, 0 finished, 1 to be exercised
        /// </summary>
        public int ExerciseStatus
        {
            // Derived only from the four exercise visibilities. TimeCloseVisibility and ValueType
            // do not affect it.
            get
            {
                // Status 1 (to be exercised) wins whenever an in-the-money indicator is visible.
                // The status is 0 only when all four indicators are collapsed, which is also the
                // state set by the constructor.
                if (ExerciseVisibility1 == Visibility.Visible || ExerciseVisibility2 == Visibility.Visible) //1 待行权
                    return 1;
                if (ExerciseVisibility3 == Visibility.Visible || ExerciseVisibility4 == Visibility.Visible) //-1 不行权
                    return -1;
                return 0;// 0行权完成
            }
            // Writes are discarded. The value always comes from the visibilities.
            set{}
        }

        #endregion

        /// <summary>
        /// Plain storage with no equality check and no change notification, so bindings do not see
        /// reassignments.
        /// </summary>
        public object dataobj
        {
            get { return _dataobj; }
            set { _dataobj = value; }
        }

        /// <summary>
        /// This cache is static and thread-safe because every row, on any thread, shares it for the
        /// lifetime of the process.
        /// </summary>
        public static ConcurrentDictionary<string, string> dict_chinses_symbol_name = new ConcurrentDictionary<string, string>();

        public string SortString
        {
            get
            {
                return _SortString;
            }

            // Unlike the other setters, this one raises no change notification, so bound views do
            // not refresh when it changes.
            set
            {
                if (_SortString == value)
                {
                    return;
                }

                // The new value is stored, but no notification is raised, unlike the other
                // properties.
                _SortString = value;
            }
        }
    }
}
