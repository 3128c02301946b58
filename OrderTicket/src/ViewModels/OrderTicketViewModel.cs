/*
 * Runs a WPF order ticket for one symbol and one trading account. It shows live quotes, positions
 * and can-open quantities, and turns the ticket's fields into an OrderData that it sends to the
 * order service. Prices are held as long integers scaled by 10^10, with long.MinValue meaning "no
 * value", and each price has a text twin whose setter parses and rescales the other. The Symbol
 * and SelectTradingAccount setters start most of the work: they resubscribe quotes, rebuild the
 * order-type, time-in-force and position-effect lists on the view's dispatcher, query positions
 * and queue a debounced can-open query over an event platform. The view field must be assigned
 * before those setters, Qty or the prices are used, and SetServiceEvents must be paired with
 * UnSetServiceEvents. NewOrder checks prices against the book, shows warning and confirm dialogs,
 * then either sends the order or parks it until a trade-cost check answers or times out.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OrderTicket.Views;
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Services.Order;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;

namespace OrderTicket.ViewModels
{
    /// <summary>
    /// OrderTicketViewModel
    /// </summary>
    public class OrderTicketViewModel : BindableBase
    {
        /// <summary>
        /// The logger and the four services are static fields. They are read from OrderTicketModule
        /// when the class is first used, so the module must already hold them before the first
        /// ticket is built, and every ticket instance shares the same service objects and their
        /// events.
        /// </summary>
        private static readonly ICommonLogs commonLogs = OrderTicketModule.CommonLogs;

        /// <summary>
        /// Order service used here for account lists, positions, general queries, order sending,
        /// cancels, net-position closing and the break-reference, price-shift, trade-cost and
        /// market-transaction checks made in NewOrder.
        /// </summary>
        private static readonly Puzzle.Predefine.Interfaces.Services.Order.IOrderService TradeAPI = OrderTicketModule.OrderService;

        /// <summary>
        /// Quote service used for quote and greeks subscriptions, for turning scaled prices into
        /// display text with the symbol's tick format, and for the expiration date read in
        /// NewOrder.
        /// </summary>
        private static readonly Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService QuoteAPI = OrderTicketModule.QuoteService;

        /// <summary>
        /// Used in one place, GetOrderTypeMatrix, where GetTimeInForce returns the order-type
        /// matrix text that is parsed there.
        /// </summary>
        private static readonly Puzzle.Predefine.Interfaces.Services.Order.IAccountService AccountAPI = OrderTicketModule.AccountService;

        /// <summary>
        /// Provides the SymbolInfoUpdate event that is forwarded to the view, and the symbol-info
        /// lookup that SetSubAccounts uses to decide whether rows get symbol-based increments,
        /// minimums and enabled states.
        /// </summary>
        private static readonly Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService SymbolInfoService = OrderTicketModule.SymbolInfoService;

        /// <summary>
        /// brush1 and brush2 are the off and on backgrounds for BrushSmartOrder. Each is parsed
        /// once from a hex colour string when the class is first used.
        /// </summary>
        private static SolidColorBrush brush1 = new BrushConverter().ConvertFromString("#3E3E42") as SolidColorBrush;

        private static SolidColorBrush brush2 = new BrushConverter().ConvertFromString("#3D5B99") as SolidColorBrush;

        /// <summary>
        /// The up, down and neutral brushes colour the floating-profit text by its sign. The as
        /// cast gives null when a resource is missing or is not a SolidColorBrush.
        /// </summary>
        private static SolidColorBrush brush_up = I4Framework.Func.GetResource("OM_FG_Up", null) as SolidColorBrush;

        private static SolidColorBrush brush_down = I4Framework.Func.GetResource("OM_FG_Down", null) as SolidColorBrush;

        private static SolidColorBrush brush_par = I4Framework.Func.GetResource("DataGridFG", null) as SolidColorBrush;

        public static Dictionary<string, int> dict_acc_position = new Dictionary<string, int>();

        /// <summary>
        /// Static caches of the last long and short totals for each account and symbol, shared by
        /// every ticket. OnPosition writes them on every accepted reply, and UpdatePositionQty
        /// reads them back when the account or symbol changes, so totals appear before the fresh
        /// query answers.
        /// </summary>
        private static Dictionary<string, int> dict_acc_position_SumLongQty = new Dictionary<string, int>();

        private static Dictionary<string, int> dict_acc_position_SumShortQty = new Dictionary<string, int>();

        /// <summary>
        /// One lock object per combo list. Each is handed to
        /// BindingOperations.EnableCollectionSynchronization in the constructor together with its
        /// list.
        /// </summary>
        private readonly object uiThreadLockObject_OrderType = new object();

        private readonly object uiThreadLockObject_TimeInForce = new object();

        private readonly object uiThreadLockObject_PositionEffect = new object();

        /// <summary>
        /// Public so the view can attach itself. Most setters and methods dereference it without a
        /// check, and its hash code keys this ticket's quote and greeks subscriptions in SubSymbol
        /// and UnSubSymbol.
        /// </summary>
        public OrderTicket.Views.OrderTicketView view;

        /// <summary>
        /// Holds one row per sub-account of a group account. SetSubAccounts rebuilds it on the UI
        /// thread. TotalQty, OnPosition, UpdateSelectAllAccountStatus and NewOrder read it. For a
        /// single account it stays empty.
        /// </summary>
        public ObservableCollection<AccountData> accountDatas = new ObservableCollection<AccountData>();

        /// <summary>
        /// Maps an upper-case order-type name to its allowed time-in-force names, for example LIMIT
        /// → [ROD, IOC]. GetOrderTypeMatrix rebuilds it for each symbol and account, and
        /// SetTimeInForceByOrderType reads it with OrderTypeString as the key.
        /// </summary>
        private Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();

        /// <summary>
        /// Holds orders that wait for a trade-cost reply, keyed by the txid that DoCheckTradeCost
        /// returned. ContinueSendOrder removes an entry when it sends, and CheckTradeCostTimeout
        /// removes one when the user declines.
        /// </summary>
        public Dictionary<string, OrderData> dict_orderData = new Dictionary<string, OrderData>();

        /// <summary>
        /// Holds the one-shot five-second timers for those parked orders, under the same txid keys.
        /// ContinueSendOrder disposes and removes the entry it finds.
        /// </summary>
        public Dictionary<string, Timer> dict_timer = new Dictionary<string, Timer>();

        /// <summary>
        /// Null means no can-open query is pending. AddQueue_QueryCanOpenVolume creates the timer,
        /// and QueryCanOpenVolume disposes it and sets it back to null as soon as it fires.
        /// </summary>
        public Timer timer_QueryCanOpenVolume;

        /// <summary>
        /// Last account seen by GetTradePreferenceSetting. When the account changes, the view's
        /// remembered quantity is cleared so the preference default applies again.
        /// </summary>
        private TradingAccount preference_tradingAccount;

        /// <summary>
        /// Txid of the latest QueryPosition. OnPosition and OnGrpAcctPosition drop any reply whose
        /// non-empty txid differs from it. It stays empty until the first query is sent.
        /// </summary>
        private string m_txid = "";

        /// <summary>
        /// Last symbol seen by GetTradePreferenceSetting. It works the same way as
        /// preference_tradingAccount.
        /// </summary>
        private string preference_symbol = "";

        /// <summary>
        /// Unlockable underlying quantity for covered calls, where -1 means unknown. It is reloaded
        /// from the view's dict_ENABLE_COVER_QTY when the underlying or the account changes, reset
        /// by DoCoverQty_Underlying, and read by CalcCanOpenCoverQty and by the covered-open check
        /// in NewOrder.
        /// </summary>
        public int enable_cover_qty_underlying = -1;

        //===============================================================

        private const int MinLeftDay = 6;

        /// <summary>
        /// An absolute delta at or below this value counts as far out of the money in
        /// checkEndDataNSetPRIADJ. The comparison uses a fraction, so a delta shown in percent is
        /// divided by 100 first.
        /// </summary>
        private const double MinDelta = 0.05;

        /// <summary>
        /// Days from today to the symbol's expiry. NewOrder sets it before the warning check, and
        /// checkEndDataNSetPRIADJ and EndDataNSetPRIADJString read it. A value from 0 up to
        /// MinLeftDay (6) counts as near expiry, and -1 means unknown.
        /// </summary>
        private int LeftDay = -1;
        // ===============================================================

        #region LoadingVisibility
        private System.Windows.Visibility _LoadingVisibility = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// Shows the busy indicator while a sell waits for its trade-cost reply. NewOrder sets it
        /// to Visible, and ContinueSendOrder and CheckTradeCostTimeout set it back to Collapsed.
        /// </summary>
        public System.Windows.Visibility LoadingVisibility
        {
            get { return _LoadingVisibility; }
            set
            {
                if (_LoadingVisibility == value)
                    return;

                SetProperty(ref _LoadingVisibility, value);
            }
        }
        #endregion

        //===============================================================

        #region IsHOT
        private int _isHot;
        /// <summary>
        /// 0 for a plain symbol, 1 or 2 when the ticket was given a HOT or HOT2 alias.
        /// ConvertFromHOT resets and sets it on every Symbol assignment, and ConvertToHOT reads it
        /// to rebuild the alias.
        /// </summary>
        public int IsHOT
        {
            get { return _isHot; }
            set
            {
                if (_isHot == value)
                    return;

                SetProperty(ref _isHot, value, "IsHOT");
            }
        }
        #endregion

        #region IsTAS
        private bool _isTAS;
        /// <summary>
        /// True for symbols that start with the TAS prefix checked in the Symbol setter. It changes
        /// how OnQuoteData seeds Price, how ChangePrice starts from an empty price, and turns on
        /// clamping to the quote limits in PriceString and ChangePrice.
        /// </summary>
        public bool IsTAS
        {
            get { return _isTAS; }
            set
            {
                if (_isTAS == value)
                    return;

                SetProperty(ref _isTAS, value);
            }
        }
        #endregion

        #region Qty
        private int _Qty = 1;
        /// <summary>
        /// Order quantity for a single account. For a group, the view recomputes each sub-account
        /// row from this value, and TotalQty sums the enabled rows instead of returning it.
        /// </summary>
        public int Qty
        {
            get { return _Qty; }
            set
            {
                if (_Qty == value)
                    return;

                SetProperty(ref _Qty, value);

                // view must already be assigned before Qty is set, since the group-account rows
                // are refreshed from the new value.
                view.UpdateGroupAccountOrderQty();

                // TotalQty has no backing field, so its change notice is raised here by name each
                // time Qty changes.
                RaisePropertyChanged("TotalQty");
            }
        }
        #endregion

        #region TotalQty
        public int TotalQty
        {
            get
            {
                // For a group account, the total is the sum of OrderQty over enabled sub-accounts
                // only, and Qty is ignored. With no account selected, Qty is returned.
                if (SelectTradingAccount == null)
                {
                    return Qty;
                }
                else
                {
                    if (SelectTradingAccount.AccountGroupType == AccountGroupType.GroupAccount)
                    {
                        int sum = 0;
                        foreach (AccountData accdata in accountDatas)
                        {
                            if (accdata.Enable)
                            {
                                sum += accdata.OrderQty;
                            }
                        }
                        return sum;
                    }
                    else
                    {
                        return Qty;
                    }
                }
            }
            // The setter does nothing. The value is always derived, and the Qty setter raises the
            // change notice.
            set
            {

            }
        }
        #endregion

        #region QtyIncrement
        private int _QtyIncrement = 1;
        /// <summary>
        /// Step used by ChangeQty. GetTradePreferenceSetting sets it from CHANGE_QTY, or to 1 when
        /// that value is not positive.
        /// </summary>
        public int QtyIncrement
        {
            get { return _QtyIncrement; }
            set
            {
                if (_QtyIncrement == value)
                    return;

                SetProperty(ref _QtyIncrement, value);
            }
        }
        #endregion

        #region QtyUnitString
        /// <summary>
        /// Unit label shown beside the quantity. The Symbol setter switches between the two
        /// resources according to whether the symbol starts with TC.S.
        /// </summary>
        private string _QtyUnitString = I4Framework.Func.GetResource("OrderTicket.k10", "手").ToString();
        public string QtyUnitString
        {
            get { return _QtyUnitString; }
            set
            {
                if (_QtyUnitString == value)
                    return;

                SetProperty(ref _QtyUnitString, value);
            }
        }
        #endregion

        #region PriceUpLimit
        /// <summary>
        /// long.MinValue marks "no value yet" for every price field. Setters show "-" for it, and
        /// checks compare against it before doing arithmetic.
        /// </summary>
        private long _PriceUpLimit = long.MinValue;
        /// <summary>
        /// Quote limits copied from OnQuoteData, in the same 10^10 units as Price. Only the TAS
        /// clamps in PriceString and ChangePrice read them, and both skip the clamp while a limit
        /// is still long.MinValue.
        /// </summary>
        public long PriceUpLimit
        {
            get { return _PriceUpLimit; }
            set
            {
                if (_PriceUpLimit == value)
                    return;

                SetProperty(ref _PriceUpLimit, value);
            }
        }
        #endregion

        #region PriceDnLimit
        private long _PriceDnLimit = long.MinValue;
        public long PriceDnLimit
        {
            get { return _PriceDnLimit; }
            set
            {
                if (_PriceDnLimit == value)
                    return;

                SetProperty(ref _PriceDnLimit, value);
            }
        }
        #endregion

        #region Price
        private long _Price = long.MinValue;
        /// <summary>
        /// Main order price in 10^10 units. For example, a display price of 12.5 is held as
        /// 125000000000. The setter formats it into PriceString, and PriceString's setter parses
        /// text back into it.
        /// </summary>
        public long Price
        {
            get { return _Price; }
            set
            {
                if (_Price == value)
                    return;

                SetProperty(ref _Price, value);

                // TCoreConvertToDisplay uses Symbol's tick format. Symbol must already be set
                // before a price is assigned, or the display text will not match the instrument.
                PriceString = (_Price == long.MinValue) ? "-" : QuoteAPI.TCoreConvertToDisplay(Symbol, _Price);

                // Keeps BuyPrice and SellPrice equal to Price, so both button captions follow
                // every price change.
                ChangeBuySellPriceByOrderType();
            }
        }
        #endregion

        #region PriceString
        private string _PriceString;
        /// <summary>
        /// Bound to the price box. This setter and the Price setter write each other, and the
        /// equality checks stop the exchange once the text matches the formatted price.
        /// </summary>
        public string PriceString
        {
            get { return _PriceString; }
            set
            {
                if (_PriceString == value)
                    return;

                SetProperty(ref _PriceString, value);

                // The typed text is stored as a long scaled by 10^10. For example, "12.5" becomes
                // 125000000000. Text that does not parse, or parses to zero, leaves Price
                // unchanged, so "-" keeps the previous value.
                decimal d = 0;
                if (Decimal.TryParse(_PriceString, out d))
                {
                    d *= 10000000000M;
                }
                // A typed value above about 922337203 no longer fits in a long after scaling. The
                // decimal-to-long cast then throws OverflowException out of this setter.
                if (d != 0)
                {
                    // Setting Price converts back to display text, which re-enters this setter
                    // with a formatted string. The equality check on the string ends that round
                    // trip.
                    Price = (long)d;
                }

                // TAS symbols are clamped to the quote limits. The clamp runs only when the price
                // and both limits are known (not long.MinValue).
                if (IsTAS)
                {
                    if (Price != long.MinValue && PriceUpLimit != long.MinValue && PriceDnLimit != long.MinValue)
                    {
                        // Each assignment re-enters the Price setter, which rewrites PriceString
                        // with the clamped value. For example, with limits 100 and 110 and a typed
                        // 120, Min gives 110 and Max keeps 110.
                        Price = Math.Min(Price, PriceUpLimit);
                        Price = Math.Max(Price, PriceDnLimit);
                    }
                }
            }
        }
        #endregion

        #region Price2
        private long _Price2 = long.MinValue;
        /// <summary>
        /// Second price, in the same 10^10 units as Price. It is the stop price for tags 4 and 400
        /// and the touch price for tag 8. The book checks in NewOrder read its text twin,
        /// PriceString2.
        /// </summary>
        public long Price2
        {
            get { return _Price2; }
            set
            {
                if (_Price2 == value)
                    return;

                SetProperty(ref _Price2, value);

                // Only long.MinValue shows as "-". A value of 0 is still formatted through
                // TCoreConvertToDisplay.
                PriceString2 = (_Price2 == long.MinValue) ? "-" : QuoteAPI.TCoreConvertToDisplay(Symbol, _Price2); ;

            }
        }
        #endregion

        #region PriceString2
        private string _PriceString2;
        public string PriceString2
        {
            get { return _PriceString2; }
            set
            {
                if (_PriceString2 == value)
                    return;

                SetProperty(ref _PriceString2, value);

                // Unlike PriceString, an unparsable entry here sets Price2 to 0, not to the
                // sentinel. OnQuoteData later treats 0 as "not set" and fills it with the last
                // trade price.
                decimal d = 0;
                if (Decimal.TryParse(_PriceString2, out d))
                {
                    d *= 10000000000M;
                }
                // This cast has the same overflow limit as the one in PriceString, about 922337203
                // as typed text.
                Price2 = (long)d;

            }
        }
        #endregion

        #region Price3
        private long _Price3 = long.MinValue;
        /// <summary>
        /// Protect price for market-like order types on SSE stocks. NewOrder sends PriceString3 in
        /// place of DisplayPrice when the same condition that shows Price3Visibility holds.
        /// </summary>
        public long Price3
        {
            get { return _Price3; }
            set
            {
                if (_Price3 == value)
                    return;

                SetProperty(ref _Price3, value);

                PriceString3 = (_Price3 == long.MinValue) ? "-" : QuoteAPI.TCoreConvertToDisplay(Symbol, _Price3); ;

            }
        }
        #endregion

        #region PriceString3
        private string _PriceString3;
        public string PriceString3
        {
            get { return _PriceString3; }
            set
            {
                if (_PriceString3 == value)
                    return;

                SetProperty(ref _PriceString3, value);

                // Same handling as PriceString2: text that does not parse gives 0, and the next
                // quote replaces 0 with the last trade price.
                decimal d = 0;
                if (Decimal.TryParse(_PriceString3, out d))
                {
                    d *= 10000000000M;
                }
                Price3 = (long)d;

            }
        }
        #endregion

        #region BuyPrice
        private long _BuyPrice = long.MinValue;
        /// <summary>
        /// Display-only copy of Price for the buy button. ChangeBuySellPriceByOrderType is the only
        /// code in this class that writes it.
        /// </summary>
        public long BuyPrice
        {
            get { return _BuyPrice; }
            set
            {
                if (_BuyPrice == value)
                    return;

                SetProperty(ref _BuyPrice, value);

                BuyPriceString = (_BuyPrice == long.MinValue) ? "-" : QuoteAPI.TCoreConvertToDisplay(Symbol, _BuyPrice);
            }
        }
        #endregion

        #region BuyPriceString
        private string _BuyPriceString = "-";
        public string BuyPriceString
        {
            get { return _BuyPriceString; }
            set
            {
                if (_BuyPriceString == value)
                    return;

                SetProperty(ref _BuyPriceString, value);
            }
        }
        #endregion

        #region SellPrice
        /// <summary>
        /// Display-only copy of Price for the sell button, written together with BuyPrice.
        /// </summary>
        private long _SellPrice = long.MinValue;
        public long SellPrice
        {
            get { return _SellPrice; }
            set
            {
                if (_SellPrice == value)
                    return;

                SetProperty(ref _SellPrice, value);

                SellPriceString = (_SellPrice == long.MinValue) ? "-" : QuoteAPI.TCoreConvertToDisplay(Symbol, _SellPrice);
            }
        }
        #endregion

        #region SellPriceString
        private string _SellPriceString = "-";
        public string SellPriceString
        {
            get { return _SellPriceString; }
            set
            {
                if (_SellPriceString == value)
                    return;

                SetProperty(ref _SellPriceString, value);
            }
        }
        #endregion

        #region Symbol
        /// <summary>
        /// Underlying of the current symbol. The Symbol setter sets it from GetUnderlying, and
        /// ClearSymbolData clears it to "". The covered-call code uses it as part of the
        /// dict_ENABLE_COVER_QTY key and as the instrument whose point value is read.
        /// </summary>
        public string Symbol_Underlying
        {
            get { return _symbol_underlying; }
            set
            {
                if (_symbol_underlying == value)
                    return;

                SetProperty(ref _symbol_underlying, value);

                enable_cover_qty_underlying = -1;
                
                // The key format is "broker-account-underlying" and must match how the view fills
                // dict_ENABLE_COVER_QTY. When there is no entry, the value stays -1, meaning
                // unknown.
                if (SelectTradingAccount != null && !string.IsNullOrEmpty(_symbol_underlying))
                {
                    string key = SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId + "-" + _symbol_underlying;
                    int val = 0;
                    if( OrderTicket.Views.OrderTicketView.dict_ENABLE_COVER_QTY.TryGetValue( key, out val) )
                    {
                        enable_cover_qty_underlying = val;
                        commonLogs.Debug( this, "(Symbol_Underlying change) Symbol_Underlying=" + Symbol_Underlying + " enable_cover_qty_underlying=" + enable_cover_qty_underlying.ToString());
                    }
                }
            }
        }

        private string _symbol_underlying;

        private string _symbol;
        /// <summary>
        /// The order of steps in the setter matters. HOT resolution, unsubscribing and clearing
        /// come first, then the new value, the TAS flag and the underlying, then the queued UI
        /// rebuilds, the new subscription, the position query and the cached totals. The view must
        /// be assigned before the first assignment, because the rebuild is queued on
        /// view.Dispatcher.
        /// </summary>
        public string Symbol
        {
            get { return _symbol; }
            set
            {
                // HOT/HOT2 continuous symbols are resolved to the current month before comparing.
                // IsHOT records which alias was used so ConvertToHOT can restore it.
                string symbol = ConvertFromHOT(value);

                // ConvertFromHOT has already updated IsHOT. Choosing the alias of the symbol
                // already shown therefore changes IsHOT but returns here without resubscribing.
                if (_symbol == symbol)
                    return;

                // Unsubscribing the old symbol also clears every quote and price field, so stale
                // prices from the previous instrument do not carry over.
                if (!string.IsNullOrEmpty(_symbol))
                {
                    UnSubSymbol(_symbol);
                }

                SetProperty(ref _symbol, symbol);

                // Symbols with this prefix are TAS contracts. IsTAS changes how an empty price is
                // seeded (0 instead of the last trade) and turns on clamping to the limits.
                if (_symbol.StartsWith("TC.F.INE.scTAS"))
                {
                    IsTAS = true;
                }
                else
                {
                    IsTAS = false;
                }

                // Must run after _symbol is set. Changing the underlying resets
                // enable_cover_qty_underlying and reloads it for the current account.
                Symbol_Underlying = TCoreAPI.Util.GetUnderlying(_symbol);

                // The order-type matrix and position-effect lists are rebuilt on the UI thread.
                // They complete after this setter returns, so the code below still sees the old
                // lists.
                view.Dispatcher.BeginInvoke(new ThreadStart(delegate
                {
                    DoCoverQty_Underlying();
					
                    GetOrderTypeMatrix();
                    SetPositionEffectBySymbol();

                }), DispatcherPriority.Normal);

                // Subscribes after _symbol is set. SubSymbol's queued callback reads Symbol only
                // when it runs, and the quote handlers drop data for any other symbol.
                SubSymbol(_symbol);

                // Position replies for the new symbol refresh the totals. Replies for the old
                // symbol fail the Symbol check in the position handlers.
                QueryPosition();

                if (view != null)
                {
                    view.ChangeTextBySymbol();
                }

                // The TC.S prefix marks stocks here, as it does in NewOrder, SetSubAccounts and
                // GetTradePreferenceSetting.
                if (_symbol.StartsWith("TC.S"))
                {
                    QtyUnitString = I4Framework.Func.GetResource("OrderTicket.k13", "股").ToString();
                }
                else
                {
                    QtyUnitString = I4Framework.Func.GetResource("OrderTicket.k10", "手").ToString();
                }

                // Symbols with these prefixes hide the can-open quantity, following the comment
                // below.
                if (_symbol.StartsWith("TC.F.TWF") || _symbol.StartsWith("TC.O.TWF"))
                {
                    // 台期無可開口數
                    EnableCanOpenQty = false;
                }
                else
                {
                    EnableCanOpenQty = true;
                }
                // Restores the long and short totals that any ticket has cached for this account
                // and symbol, so they show until the position query answers.
                UpdatePositionQty();
            }
        }
        #endregion

        #region Delta
        private string _delta;
        /// <summary>
        /// Delta text from greeks updates. checkEndDataNSetPRIADJ parses it, and the
        /// far-out-of-the-money warning inserts it exactly as received.
        /// </summary>
        public string Delta
        {
            get { return _delta; }
            set
            {
                if (_delta == value)
                    return;

                SetProperty(ref _delta, value);
            }
        }
        #endregion

        #region Mid
        private long _mid;
        /// <summary>
        /// Mid, Bid and Ask come from OnQuoteData in 10^10 units, and ClearSymbolData sets them to
        /// long.MinValue. Mid is read only by the price-shift check in NewOrder.
        /// </summary>
        public long Mid
        {
            get { return _mid; }
            set
            {
                if (_mid == value)
                    return;

                SetProperty(ref _mid, value);
            }
        }
        #endregion

        #region Bid
        private long _bid;
        /// <summary>
        /// The book checks in NewOrder run only when both Bid and Ask are positive.
        /// QueryCanOpenVolume treats a side without a positive price as unknown.
        /// </summary>
        public long Bid
        {
            get { return _bid; }
            set
            {
                if (_bid == value)
                    return;

                SetProperty(ref _bid, value);

                // Each bid or ask tick only queues a query when none is pending. Without
                // forceQuery, QueryCanOpenVolume also skips sides whose quantity is already known.
                AddQueue_QueryCanOpenVolume();
            }
        }
        #endregion

        #region Ask
        private long _ask;
        public long Ask
        {
            get { return _ask; }
            set
            {
                if (_ask == value)
                    return;

                SetProperty(ref _ask, value);

                AddQueue_QueryCanOpenVolume();
            }
        }
        #endregion

        #region TradingPrice
        private long _tradingPrice = long.MinValue;
        /// <summary>
        /// Last trade price. OnQuoteData copies it into empty price fields, SetPrice(1) picks it,
        /// and it is passed to the price-shift check.
        /// </summary>
        public long TradingPrice
        {
            get { return _tradingPrice; }
            set
            {
                if (_tradingPrice == value)
                    return;

                SetProperty(ref _tradingPrice, value);
            }
        }
        #endregion

        #region ReferencePrice
        private long _ReferencePrice = long.MinValue;
        /// <summary>
        /// Reference price. ChangePrice, ChangePrice2 and ChangePrice3 start from it when their
        /// price is empty, and the price-shift check receives it too.
        /// </summary>
        public long ReferencePrice
        {
            get { return _ReferencePrice; }
            set
            {
                if (_ReferencePrice == value)
                    return;

                SetProperty(ref _ReferencePrice, value);
            }
        }
        #endregion

        #region BreakRefPrice
        private long _BreakRefPrice = long.MinValue;
        /// <summary>
        /// Reference for CheckBreakRefPrice in NewOrder. While it is long.MinValue, that check is
        /// skipped.
        /// </summary>
        public long BreakRefPrice
        {
            get { return _BreakRefPrice; }
            set
            {
                if (_BreakRefPrice == value)
                    return;

                SetProperty(ref _BreakRefPrice, value);
            }
        }
        #endregion

        #region BidString
        private string _bidString;
        /// <summary>
        /// BidString, AskString and TradingPriceString are shown as the quote service formats them,
        /// with no conversion here.
        /// </summary>
        public string BidString
        {
            get { return _bidString; }
            set
            {
                if (_bidString == value)
                    return;

                SetProperty(ref _bidString, value);
            }
        }
        #endregion

        #region AskString
        private string _askString;
        public string AskString
        {
            get { return _askString; }
            set
            {
                if (_askString == value)
                    return;

                SetProperty(ref _askString, value);
            }
        }
        #endregion

        #region TradingPriceString
        private string _tradingPriceString;
        public string TradingPriceString
        {
            get { return _tradingPriceString; }
            set
            {
                if (_tradingPriceString == value)
                    return;

                SetProperty(ref _tradingPriceString, value);
            }
        }
        #endregion

        #region BidVolume
        private int _bidVolume;
        /// <summary>
        /// Book and trade volumes are copied from each quote for display only.
        /// </summary>
        public int BidVolume
        {
            get { return _bidVolume; }
            set
            {
                if (_bidVolume == value)
                    return;

                SetProperty(ref _bidVolume, value);
            }
        }
        #endregion

        #region AskVolume
        private int _askVolume;
        public int AskVolume
        {
            get { return _askVolume; }
            set
            {
                if (_askVolume == value)
                    return;

                SetProperty(ref _askVolume, value);
            }
        }
        #endregion

        #region TradeVolume
        private long _tradeVolume;
        public long TradeVolume
        {
            get { return _tradeVolume; }
            set
            {
                if (_tradeVolume == value)
                    return;

                SetProperty(ref _tradeVolume, value);
            }
        }
        #endregion

        #region OrderTypeIndex
        private int _orderTypeIndex;
        /// <summary>
        /// Index into ListOrderType. The setter derives OrderTypeTag and OrderTypeString from it,
        /// rebuilds the time-in-force list, and decides which price boxes and pricing labels are
        /// shown. It receives -1 while the list is being rebuilt.
        /// </summary>
        public int OrderTypeIndex
        {
            get { return _orderTypeIndex; }
            set
            {
                if (_orderTypeIndex == value)
                    return;

                SetProperty(ref _orderTypeIndex, value);

                // Tags 1099, 1199 and 1599 are the ticket's own synthetic entries for HIT, JOIN
                // and MID. They are added only when the matrix lacks those types, and they are
                // sent as Limit orders with a relative price.
                if (ListOrderType.Count > 0 && _orderTypeIndex >= 0)
                {
                    OrderTypeTag = ListOrderType[_orderTypeIndex].Tag.ToString();
                    if (OrderTypeTag == "1099")
                    {
                        OrderTypeString = I4Framework.Func.GetResource("OrderType.10", "对方价").ToString();
                    }
                    else if (OrderTypeTag == "1199")
                    {
                        OrderTypeString = I4Framework.Func.GetResource("OrderType.11", "本方价").ToString();
                    }
                    else if (OrderTypeTag == "1599")
                    {
                        OrderTypeString = I4Framework.Func.GetResource("OrderType.15", "中间价").ToString();
                    }
                    else
                    {
                        // For the other tags, OrderTypeString becomes the resource text.
                        // SetTimeInForceByOrderType then looks that text up as a key in
                        // dict_orderTypeMatrix, so the resource text must match the matrix keys
                        // (for example "LIMIT").
                        OrderTypeString = I4Framework.Func.GetResource("OrderType." + OrderTypeTag, "").ToString();
                    }
                }
                else
                {
                    OrderTypeTag = "";
                    OrderTypeString = "";
                }

                // The last non-empty tag is remembered so that rebuilding the list for a new
                // symbol or account can reselect the same type.
                if (!string.IsNullOrEmpty(OrderTypeTag))
                {
                    m_OrderTypeTag = OrderTypeTag;
                }

                // Time-in-force choices depend on the order type, so they are rebuilt before the
                // visibility flags below are set.
                SetTimeInForceByOrderType();

                ChangeBuySellPriceByOrderType();

                // Tags 4, 400 and 8 need a second price: a stop price for 4 and 400, a touch price
                // for 8. The label text is switched to match.
                if (OrderTypeTag == "4" || OrderTypeTag == "400" || OrderTypeTag == "8")
                {
                    Price2Visibility = Visibility.Visible;
                    // The delegate reads OrderTypeTag when the dispatcher runs it. The label
                    // therefore follows the tag at that moment, not the tag at the time it was
                    // queued.
                    view.Dispatcher.BeginInvoke(new ThreadStart(delegate
                    {

                        if (OrderTypeTag == "4" || OrderTypeTag == "400")
                        {
                            view.text_stopPrice.Text = I4Framework.Func.GetResource("OrderTicket.StopPrice", "停/n损").ToString().Replace("/n", Environment.NewLine);
                        }
                        else
                        {
                            view.text_stopPrice.Text = I4Framework.Func.GetResource("OrderTicket.TouchPrice", "触/n价").ToString().Replace("/n", Environment.NewLine);
                        }

                    }), DispatcherPriority.Normal);
                }
                else
                {
                    Price2Visibility = Visibility.Collapsed;
                }

                // The protect-price box (Price3) appears only for these market-like types on SSE
                // stocks, and only while the global setting is "1". NewOrder applies the same
                // condition when it sends PriceString3.
                if (I4Framework.Func.GetAppGlobalPermanentData("EnableMarketProtectPrice", "1", false) == "1")
                {
                    if (OrderTypeTag == "22" || OrderTypeTag == "23" || OrderTypeTag == "10" || OrderTypeTag == "11")
                    {
                        if (Symbol.StartsWith("TC.S.SSE"))
                        {
                            Price3Visibility = Visibility.Visible;
                        }
                        else
                        {
                            Price3Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        Price3Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    Price3Visibility = Visibility.Collapsed;
                }

                // These types take no user limit price. The price box is disabled and a label
                // naming the pricing rule is shown instead.
                if (new List<string> { "1", "10", "11", "100", "22", "23", "1099", "1199", "1599" }.Contains(OrderTypeTag))
                {
                    EnableLimitPrice = false;
                    BidAskStringVisibility = Visibility.Collapsed;

                    // Tags 10 and 1099 share the hit label, and tags 11 and 1199 share the join
                    // label, so native and synthetic versions of a type look the same.
                    if (OrderTypeTag == "1")
                    {
                        MarketStringVisibility = Visibility.Visible;
                    }
                    else
                    {
                        MarketStringVisibility = Visibility.Collapsed;
                    }

                    if (OrderTypeTag == "10" || OrderTypeTag == "1099")
                    {
                        HitStringVisibility = Visibility.Visible;
                    }
                    else
                    {
                        HitStringVisibility = Visibility.Collapsed;
                    }

                    if (OrderTypeTag == "11" || OrderTypeTag == "1199")
                    {
                        JoinStringVisibility = Visibility.Visible;
                    }
                    else
                    {
                        JoinStringVisibility = Visibility.Collapsed;
                    }

                    if (OrderTypeTag == "15" || OrderTypeTag == "1599")
                    {
                        MidStringVisibility = Visibility.Visible;
                    }
                    else
                    {
                        MidStringVisibility = Visibility.Collapsed;
                    }

                    if (OrderTypeTag == "100")
                    {
                        LastStringVisibility = Visibility.Visible;
                    }
                    else
                    {
                        LastStringVisibility = Visibility.Collapsed;
                    }

                    if (OrderTypeTag == "22" || OrderTypeTag == "23")
                    {
                        FiveLVLStringVisibility = Visibility.Visible;
                    }
                    else
                    {
                        FiveLVLStringVisibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    // An index of -1 appears during list rebuilds. In that case the visibility
                    // flags are left as they were.
                    if (_orderTypeIndex >= 0)
                    {
                        // Types that take a typed price re-enable the price box. They also hide
                        // every pricing label and show the bid/ask strip instead.
                        EnableLimitPrice = true;

                        MarketStringVisibility = Visibility.Collapsed;
                        HitStringVisibility = Visibility.Collapsed;
                        JoinStringVisibility = Visibility.Collapsed;
                        MidStringVisibility = Visibility.Collapsed;
                        LastStringVisibility = Visibility.Collapsed;
                        FiveLVLStringVisibility = Visibility.Collapsed;
                        BidAskStringVisibility = Visibility.Visible;
                    }
                }
            }
        }
        #endregion

        #region OrderTypeString
        private string _orderTypeString;
        /// <summary>
        /// Display text of the chosen type. For matrix types it also serves as the key into
        /// dict_orderTypeMatrix. For the synthetic tags it holds the resource text of the matching
        /// native type.
        /// </summary>
        public string OrderTypeString
        {
            get { return _orderTypeString; }
            set
            {
                if (_orderTypeString == value)
                    return;

                SetProperty(ref _orderTypeString, value);
            }
        }
        #endregion

        #region OrderTypeTag
        private string _orderTypeTag;
        /// <summary>
        /// Numeric tag of the chosen type as a string. NewOrder maps it to an OrderType and decides
        /// from it which price strings are required.
        /// </summary>
        public string OrderTypeTag
        {
            get { return _orderTypeTag; }
            set
            {
                if (_orderTypeTag == value)
                    return;

                SetProperty(ref _orderTypeTag, value);
            }
        }
        #endregion

        #region m_OrderTypeTag
        /// <summary>
        /// Last non-empty OrderTypeTag. It is kept across list rebuilds so that GetOrderTypeMatrix
        /// can reselect the same type when it is offered again.
        /// </summary>
        public string m_OrderTypeTag { get; set; } = "";

        #endregion

        #region EnableLimitPrice
        private bool _EnableLimitPrice = true;
        /// <summary>
        /// False for types whose price comes from the market or from a relative rule. The
        /// OrderTypeIndex setter sets it.
        /// </summary>
        public bool EnableLimitPrice
        {
            get { return _EnableLimitPrice; }
            set
            {
                if (_EnableLimitPrice == value)
                    return;

                SetProperty(ref _EnableLimitPrice, value);
            }
        }
        #endregion

        #region EnableCloseNetQty
        private bool _EnableCloseNetQty;
        /// <summary>
        /// Set by both position handlers. QueryPosition clears it while it waits for a reply.
        /// </summary>
        public bool EnableCloseNetQty
        {
            get { return _EnableCloseNetQty; }
            set
            {
                if (_EnableCloseNetQty == value)
                    return;

                SetProperty(ref _EnableCloseNetQty, value);
            }
        }
        #endregion

        #region TimeInForceIndex
        private int _timeInForceIndex = 1;
        /// <summary>
        /// This setter has no equality guard. Every assignment reruns the tag lookup, and for an
        /// index above 0 it also reruns the copy into slot 0.
        /// </summary>
        public int TimeInForceIndex
        {
            get
            {
                return _timeInForceIndex;
            }
            set
            {
                _timeInForceIndex = value;
                if (ListTimeInForce.Count > 0 && _timeInForceIndex >= 0)
                {
                    // The list always starts with a placeholder in slot 0. Index 0 therefore reads
                    // whatever tag an earlier selection copied there.
                    TimeInForceTag = ListTimeInForce[_timeInForceIndex].Tag.ToString();
                }
                else
                {
                    TimeInForceTag = "";
                }
                // Picking any visible entry (index above 0) copies its tag and text into the
                // hidden slot 0, then selects slot 0 later on the dispatcher. The combo box
                // therefore always shows slot 0, and TimeInForceTag has already been taken from
                // the real entry before the switch.
                if (_timeInForceIndex > 0)
                {
                    string tag = ListTimeInForce[_timeInForceIndex].Tag.ToString();
                    ListTimeInForce[0].Tag = tag;
                    // Slot 0 takes its text from the key without ".Show", falling back to the
                    // chosen entry's text. It can therefore differ from the text shown in the
                    // drop-down.
                    ListTimeInForce[0].Content = I4Framework.Func.GetResource("TimeInForce." + tag, ListTimeInForce[_timeInForceIndex].Content.ToString()).ToString();

                    if (view != null)
                    {
                        view.Dispatcher.BeginInvoke(new ThreadStart(delegate
                        {
                            // This runs later on the UI thread, so the index reads as the real
                            // entry until the queued call executes. Re-selecting slot 0 passes 0,
                            // which takes the else branch and does not loop.
                            SetProperty(ref _timeInForceIndex, 0, "TimeInForceIndex");

                        }), DispatcherPriority.Normal);
                    }
                }
                else
                {
                    SetProperty(ref _timeInForceIndex, value, "TimeInForceIndex");
                }
            }
        }
        #endregion

        #region TimeInForceTag
        private string _timeInForceTag;
        /// <summary>
        /// Numeric time-in-force tag. NewOrder and CloseNetPosition map it back to TimeInForce, and
        /// an empty tag stops NewOrder.
        /// </summary>
        public string TimeInForceTag
        {
            get { return _timeInForceTag; }
            set
            {
                if (_timeInForceTag == value)
                    return;

                SetProperty(ref _timeInForceTag, value);
            }
        }
        #endregion

        #region PositionEffectIndex
        private int _positionEffectIndex = 4;
        /// <summary>
        /// Starts at 4 before any list exists. SetPositionEffectBySymbol replaces it once the list
        /// has been built.
        /// </summary>
        public int PositionEffectIndex
        {
            get { return _positionEffectIndex; }
            set
            {
                if (_positionEffectIndex == value)
                    return;

                SetProperty(ref _positionEffectIndex, value);

                // Setting the position effect resets the buy, sell and quantity controls to their
                // defaults first. Tags 10 and 11 then override those defaults.
                if (ListPositionEffect.Count > 0 && _positionEffectIndex >= 0)
                {
                    PositionEffectTag = ListPositionEffect[_positionEffectIndex].Tag.ToString();
					
                }
                else
                {
                    PositionEffectTag = "";
                }
                // Baseline for ordinary position effects: both sides enabled, the can-open
                // quantity shown, and the covered quantities hidden.
                EnableBuy = true;
                EnableSell = true;
                EnableCanOpenQty = true;
				EnableCanOpenCoverQty = false;
                EnableCanCloseCoverQty = false;
                EnableQueryQty = true;
                QueryButtonTooltip = I4Framework.Func.GetResource("OrderTicket.ReloadCanOpen", "重新查询可买开/可卖开").ToString();
                // Tag 10 is covered open: it is sell-only and shows the covered can-open quantity
                // computed from the underlying.
                if (PositionEffectTag == "10")
                {
                    EnableBuy = false;
                    EnableCanOpenQty = false;
					EnableCanOpenCoverQty = true;
                    EnableCanCloseCoverQty = false;
                    EnableQueryQty = true;
                    QueryButtonTooltip = I4Framework.Func.GetResource("OrderTicket.ReloadCanOpenCover", "重新查询备兑可开").ToString();
					// PositionEffectTag already holds "10" at this point. CalcCanOpenCoverQty
					// needs that before it computes anything.
					CalcCanOpenCoverQty();
				}
                // Tag 11 is covered close: it is buy-only and shows the covered can-close quantity
                // from the position.
                if (PositionEffectTag == "11")
                {
                    EnableSell = false;
                    EnableCanOpenQty = false;
                    EnableCanOpenCoverQty = false;
                    EnableCanCloseCoverQty = true;
                    EnableQueryQty = false;
                }
            }
        }
        #endregion

        #region PositionEffectTag
        private string _positionEffectTag;
        /// <summary>
        /// Numeric tag of the chosen position effect. NewOrder maps it to OpenCloseType, and the
        /// PositionEffectIndex setter uses it to switch the covered-call controls.
        /// </summary>
        public string PositionEffectTag
        {
            get { return _positionEffectTag; }
            set
            {
                if (_positionEffectTag == value)
                    return;

                SetProperty(ref _positionEffectTag, value);
            }
        }
        #endregion

        #region HedgeFlagIndex
        private int _hedgeFlagIndex = 0;
        /// <summary>
        /// Index into ListHedgeFlag. It defaults to the first entry.
        /// </summary>
        public int HedgeFlagIndex
        {
            get { return _hedgeFlagIndex; }
            set
            {
                if (_hedgeFlagIndex == value)
                    return;

                SetProperty(ref _hedgeFlagIndex, value);
            }
        }
        #endregion

        #region EnableBuy
        private bool _EnableBuy = true;
        /// <summary>
        /// Covered close turns EnableSell off and covered open turns EnableBuy off. Every other
        /// effect leaves both on.
        /// </summary>
        public bool EnableBuy
        {
            get { return _EnableBuy; }
            set
            {
                if (_EnableBuy == value)
                    return;

                SetProperty(ref _EnableBuy, value);
            }
        }
        #endregion

        #region EnableSell
        private bool _EnableSell = true;
        public bool EnableSell
        {
            get { return _EnableSell; }
            set
            {
                if (_EnableSell == value)
                    return;

                SetProperty(ref _EnableSell, value);
            }
        }
        #endregion

        #region EnableCanOpenQty
        private bool _EnableCanOpenQty = true;
        /// <summary>
        /// Written by both the Symbol setter and the PositionEffectIndex setter, so whichever runs
        /// last decides the value.
        /// </summary>
        public bool EnableCanOpenQty
        {
            get { return _EnableCanOpenQty; }
            set
            {
                if (_EnableCanOpenQty == value)
                    return;

                SetProperty(ref _EnableCanOpenQty, value);
            }
        }
        #endregion

        #region EnableCanOpenCoverQty
        private bool _EnableCanOpenCoverQty = false;
        /// <summary>
        /// Shows the covered can-open quantity. Only position-effect tag 10 turns it on.
        /// </summary>
        public bool EnableCanOpenCoverQty
        {
            get { return _EnableCanOpenCoverQty; }
            set
            {
                if (_EnableCanOpenCoverQty == value)
                    return;

                SetProperty(ref _EnableCanOpenCoverQty, value);
            }
        }
        #endregion

        #region EnableCanCloseCoverQty
        private bool _EnableCanCloseCoverQty = false;
        /// <summary>
        /// Shows the covered can-close quantity. Only position-effect tag 11 turns it on.
        /// </summary>
        public bool EnableCanCloseCoverQty
        {
            get { return _EnableCanCloseCoverQty; }
            set
            {
                if (_EnableCanCloseCoverQty == value)
                    return;

                SetProperty(ref _EnableCanCloseCoverQty, value);
            }
        }
        #endregion

        #region EnableQueryQty
        private bool _EnableQueryQty = true;
        /// <summary>
        /// Enables the re-query button. Covered close is the only effect that turns it off.
        /// </summary>
        public bool EnableQueryQty
        {
            get { return _EnableQueryQty; }
            set
            {
                if (_EnableQueryQty == value)
                    return;

                SetProperty(ref _EnableQueryQty, value);
            }
        }
        #endregion

        #region QueryButtonTooltip
        /// <summary>
        /// Tooltip of the re-query button. Covered open swaps in its own text, and every other
        /// effect restores this default.
        /// </summary>
        private string _QueryButtonTooltip = I4Framework.Func.GetResource("OrderTicket.ReloadCanOpen", "重新查询可买开/可卖开").ToString();
        public string QueryButtonTooltip
        {
            get { return _QueryButtonTooltip; }
            set
            {
                if (_QueryButtonTooltip == value)
                    return;

                SetProperty(ref _QueryButtonTooltip, value);
            }
        }
        #endregion

        #region SelectTradingAccount
        private TradingAccount _SelectTradingAccount;
        /// <summary>
        /// The guard compares references. A fresh instance for the same account, such as the one
        /// OnAccountUpdate assigns, therefore still runs the whole setter.
        /// </summary>
        public TradingAccount SelectTradingAccount
        {
            get { return _SelectTradingAccount; }
            set
            {
                if (_SelectTradingAccount == value)
                    return;

                SetProperty(ref _SelectTradingAccount, value);

                // The can-buy/can-sell query is debounced through a one-second timer, so switching
                // quickly between accounts sends one query.
                AddQueue_QueryCanOpenVolume();

                // Re-reads the covered quantity for the new account. Same key format and -1
                // default as in Symbol_Underlying.
                enable_cover_qty_underlying = -1;
                if (_SelectTradingAccount != null && !string.IsNullOrEmpty(Symbol_Underlying))
                {
                    string key = _SelectTradingAccount.BrokerId + "-" + _SelectTradingAccount.AccountId + "-" + Symbol_Underlying;
                    int val = 0;
                    if( OrderTicket.Views.OrderTicketView.dict_ENABLE_COVER_QTY.TryGetValue( key, out val) )
                    {
                        enable_cover_qty_underlying = val;
                        commonLogs.Debug( this, "(SelectTradingAccount change) Symbol_Underlying=" + Symbol_Underlying + " enable_cover_qty_underlying=" + enable_cover_qty_underlying.ToString());
                    }
                }
               
                UpdatePositionQty();

            }
        }
        #endregion

        #region ListOrderType
        private ObservableCollection<ComboBoxItem> _listOrderType;
        /// <summary>
        /// Code clears and refills this same instance rather than replacing it. The collection
        /// synchronization set up in the constructor is registered on the instance created there.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListOrderType
        {
            get
            {
                return _listOrderType;
            }
            set
            {
                if (_listOrderType == value)
                    return;

                SetProperty(ref _listOrderType, value);
            }
        }
        #endregion

        #region ListTimeInForce
        private ObservableCollection<ComboBoxItem> _listTimeInForce;
        /// <summary>
        /// Rebuilt by SetTimeInForceByOrderType with a collapsed placeholder in slot 0.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListTimeInForce
        {
            get
            {
                return _listTimeInForce;
            }
            set
            {
                if (_listTimeInForce == value)
                    return;

                SetProperty(ref _listTimeInForce, value);
            }
        }
        #endregion

        #region ListPositionEffect
        private ObservableCollection<ComboBoxItem> _listPositionEffect;
        /// <summary>
        /// Rebuilt by SetPositionEffectBySymbol from the instrument's PositionEffect string.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListPositionEffect
        {
            get
            {
                return _listPositionEffect;
            }
            set
            {
                if (_listPositionEffect == value)
                    return;

                SetProperty(ref _listPositionEffect, value);
            }
        }
        #endregion

        #region ListHedgeFlag
        private ObservableCollection<ComboBoxItem> _listHedgeFlag;
        /// <summary>
        /// Four hedge-flag entries, built once in the constructor.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListHedgeFlag
        {
            get
            {
                return _listHedgeFlag;
            }
            set
            {
                if (_listHedgeFlag == value)
                    return;

                SetProperty(ref _listHedgeFlag, value);
            }
        }
        #endregion

        #region EnableSmartOrder
        private bool _enableSmartOrder = false;
        /// <summary>
        /// Switches the smart-order background between brush2 when on and brush1 when off.
        /// </summary>
        public bool EnableSmartOrder
        {
            get { return _enableSmartOrder; }
            set
            {
                if (_enableSmartOrder == value)
                    return;

                SetProperty(ref _enableSmartOrder, value);

                BrushSmartOrder = (_enableSmartOrder) ? brush2 : brush1;
            }
        }
        #endregion

        #region SmartOrderIndex
        private int _SmartOrderIndex;
        /// <summary>
        /// Index into ListSmartOrder.
        /// </summary>
        public int SmartOrderIndex
        {
            get { return _SmartOrderIndex; }
            set
            {
                if (_SmartOrderIndex == value)
                    return;

                SetProperty(ref _SmartOrderIndex, value);
            }
        }
        #endregion

        #region SumLongQty
        private int _SumLongQty;
        /// <summary>
        /// Position totals for the selected account and symbol. They are written by the position
        /// handlers, by UpdatePositionQty from the cache, and by ClearAccountData.
        /// </summary>
        public int SumLongQty
        {
            get { return _SumLongQty; }
            set
            {
                if (_SumLongQty == value)
                    return;

                SetProperty(ref _SumLongQty, value);

                // Position changes force a fresh can-open query: the pending timer is replaced and
                // both sides are re-requested.
                AddQueue_QueryCanOpenVolume(true);
            }
        }
        #endregion

        #region SumShortQty
        private int _SumShortQty;
        public int SumShortQty
        {
            get { return _SumShortQty; }
            set
            {
                if (_SumShortQty == value)
                    return;

                SetProperty(ref _SumShortQty, value);

                AddQueue_QueryCanOpenVolume(true);
            }
        }
        #endregion

        #region LongAvailable
        private int _LongAvailable;
        /// <summary>
        /// Available quantities from the selected account's position reply. A change in either one
        /// forces a new can-open query.
        /// </summary>
        public int LongAvailable
        {
            get { return _LongAvailable; }
            set
            {
                if (_LongAvailable == value)
                    return;

                SetProperty(ref _LongAvailable, value);

                AddQueue_QueryCanOpenVolume(true);
            }
        }
        #endregion

        #region ShortAvailable
        private int _ShortAvailable;
        public int ShortAvailable
        {
            get { return _ShortAvailable; }
            set
            {
                if (_ShortAvailable == value)
                    return;

                SetProperty(ref _ShortAvailable, value);

                AddQueue_QueryCanOpenVolume(true);
            }
        }
        #endregion

        #region FloatProfitByTrade
        private string _FloatProfitByTrade;
        /// <summary>
        /// Floating profit text, cleared by ClearSymbolData and ClearAccountData. Its setter picks
        /// the colour from the sign: for example, "-12.3" parses as negative and gets brush_down.
        /// </summary>
        public string FloatProfitByTrade
        {
            get { return _FloatProfitByTrade; }
            set
            {
                if (_FloatProfitByTrade == value)
                    return;

                SetProperty(ref _FloatProfitByTrade, value);
                // A blank or unparsable profit string parses to long.MinValue and is shown in the
                // neutral colour, like zero.
                decimal d = GetRealDecimalPrice(_FloatProfitByTrade);

                if (d == 0 || d == long.MinValue)
                    BrushProfitByTrade = brush_par;
                else if (d > 0)
                    BrushProfitByTrade = brush_up;
                else if (d < 0)
                    BrushProfitByTrade = brush_down;
            }
        }
        #endregion

        #region FloatProfitByDate
        private string _FloatProfitByDate;
        /// <summary>
        /// Daily floating profit text from the position handlers, coloured the same way as
        /// FloatProfitByTrade.
        /// </summary>
        public string FloatProfitByDate
        {
            get { return _FloatProfitByDate; }
            set
            {
                if (_FloatProfitByDate == value)
                    return;

                SetProperty(ref _FloatProfitByDate, value);
                decimal d = GetRealDecimalPrice(_FloatProfitByDate);

                if (d == 0 || d == long.MinValue)
                    BrushProfitByDate = brush_par;
                else if (d > 0)
                    BrushProfitByDate = brush_up;
                else if (d < 0)
                    BrushProfitByDate = brush_down;
            }
        }
        #endregion

        #region CanBuyQty
        private long _CanBuyQty = -1;
        /// <summary>
        /// Quantity the account can buy, from CanOpenVolumeUpdate. -1 means unknown, and
        /// QueryCanOpenVolume checks for it before asking again without force.
        /// </summary>
        public long CanBuyQty
        {
            get { return _CanBuyQty; }
            set
            {
                if (_CanBuyQty == value)
                    return;

                SetProperty(ref _CanBuyQty, value, "CanBuyQty");
                // Negative means unknown, and shows "-". Setting -1 is how the ticket clears a
                // stale quantity.
                CanBuyQtyString = (_CanBuyQty < 0) ? "-" : _CanBuyQty.ToString();
            }
        }
        #endregion

        #region CanBuyQtyString
        private string _CanBuyQtyString = "-";
        public string CanBuyQtyString
        {
            get { return _CanBuyQtyString; }
            set
            {
                if (_CanBuyQtyString == value)
                    return;

                SetProperty(ref _CanBuyQtyString, value);
            }
        }
        #endregion

        #region CanSellQty
        private long _CanSellQty = -1;
        /// <summary>
        /// Sell counterpart of CanBuyQty, filled from the replies for the sell side.
        /// </summary>
        public long CanSellQty
        {
            get { return _CanSellQty; }
            set
            {
                if (_CanSellQty == value)
                    return;

                SetProperty(ref _CanSellQty, value);
                CanSellQtyString = (_CanSellQty < 0) ? "-" : _CanSellQty.ToString();
            }
        }
        #endregion

        #region CanSellQtyString
        private string _CanSellQtyString = "-";
        public string CanSellQtyString
        {
            get { return _CanSellQtyString; }
            set
            {
                if (_CanSellQtyString == value)
                    return;

                SetProperty(ref _CanSellQtyString, value);
            }
        }
        #endregion

        #region CanOpenCoverQty
        private long _CanOpenCoverQty = -1;
        /// <summary>
        /// Contracts that a covered open allows, set by CalcCanOpenCoverQty. -1 means unknown.
        /// </summary>
        public long CanOpenCoverQty
        {
            get { return _CanOpenCoverQty; }
            set
            {
                if (_CanOpenCoverQty == value)
                    return;

                SetProperty(ref _CanOpenCoverQty, value);
                CanOpenCoverQtyString = (_CanOpenCoverQty < 0) ? "-" : _CanOpenCoverQty.ToString();
            }
        }
        #endregion

        #region CanOpenCoverQtyString
        private string _CanOpenCoverQtyString = "-";
        public string CanOpenCoverQtyString
        {
            get { return _CanOpenCoverQtyString; }
            set
            {
                if (_CanOpenCoverQtyString == value)
                    return;

                SetProperty(ref _CanOpenCoverQtyString, value);
            }
        }
        #endregion

        #region CanCloseCoverQty
        private long _CanCloseCoverQty = -1;
        /// <summary>
        /// Covered quantity taken from the Covered field of the single-account position reply.
        /// </summary>
        public long CanCloseCoverQty
        {
            get { return _CanCloseCoverQty; }
            set
            {
                if (_CanCloseCoverQty == value)
                    return;

                SetProperty(ref _CanCloseCoverQty, value);
                CanCloseCoverQtyString = (_CanCloseCoverQty < 0) ? "-" : _CanCloseCoverQty.ToString();
            }
        }
        #endregion

        #region CanCloseCoverQtyString
        private string _CanCloseCoverQtyString = "-";
        public string CanCloseCoverQtyString
        {
            get { return _CanCloseCoverQtyString; }
            set
            {
                if (_CanCloseCoverQtyString == value)
                    return;

                SetProperty(ref _CanCloseCoverQtyString, value);
            }
        }
        #endregion

        #region Price2Visibility
        private System.Windows.Visibility _Price2Visibility = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// Shows the second price box for the stop and touch types.
        /// </summary>
        public System.Windows.Visibility Price2Visibility
        {
            get { return _Price2Visibility; }
            set
            {
                if (_Price2Visibility == value)
                    return;

                SetProperty(ref _Price2Visibility, value);
            }
        }
        #endregion

        #region Price3Visibility
        private System.Windows.Visibility _Price3Visibility = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// Shows the protect-price box. The OrderTypeIndex setter decides it from the order type,
        /// the symbol and the global setting.
        /// </summary>
        public System.Windows.Visibility Price3Visibility
        {
            get { return _Price3Visibility; }
            set
            {
                if (_Price3Visibility == value)
                    return;

                SetProperty(ref _Price3Visibility, value);
            }
        }
        #endregion

        #region ListSmartOrder
        private ObservableCollection<ComboBoxItem> _ListSmartOrder;
        /// <summary>
        /// Five smart-order choices tagged "0" to "4", built in the constructor.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListSmartOrder
        {
            get
            {
                return _ListSmartOrder;
            }
            set
            {
                if (_ListSmartOrder == value)
                    return;

                SetProperty(ref _ListSmartOrder, value);
            }
        }
        #endregion

        #region BrushSmartOrder
        private SolidColorBrush _BrushSmartOrder = brush1;
        /// <summary>
        /// Starts as brush1, which matches EnableSmartOrder's default of false.
        /// </summary>
        public SolidColorBrush BrushSmartOrder
        {
            get
            {
                return _BrushSmartOrder;
            }
            set
            {
                if (_BrushSmartOrder == value)
                    return;

                SetProperty(ref _BrushSmartOrder, value);
            }
        }
        #endregion

        #region BrushProfitByTrade
        private SolidColorBrush _BrushProfitByTrade = brush_par;
        /// <summary>
        /// Both profit brushes start neutral until a profit string arrives.
        /// </summary>
        public SolidColorBrush BrushProfitByTrade
        {
            get
            {
                return _BrushProfitByTrade;
            }
            set
            {
                if (_BrushProfitByTrade == value)
                    return;

                SetProperty(ref _BrushProfitByTrade, value);
            }
        }
        #endregion

        #region BrushProfitByDate
        private SolidColorBrush _BrushProfitByDate = brush_par;
        public SolidColorBrush BrushProfitByDate
        {
            get
            {
                return _BrushProfitByDate;
            }
            set
            {
                if (_BrushProfitByDate == value)
                    return;

                SetProperty(ref _BrushProfitByDate, value);
            }
        }
        #endregion

        #region BidAskStringVisibility
        private System.Windows.Visibility _BidAskStringVisibility = System.Windows.Visibility.Visible;
        /// <summary>
        /// The bid/ask strip is shown for typed-price order types and hidden while a pricing label
        /// is shown.
        /// </summary>
        public System.Windows.Visibility BidAskStringVisibility
        {
            get { return _BidAskStringVisibility; }
            set
            {
                if (_BidAskStringVisibility == value)
                    return;

                SetProperty(ref _BidAskStringVisibility, value);
            }
        }
        #endregion

        #region MarketStringVisibility
        private System.Windows.Visibility _MarketStringVisibility = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// MarketStringVisibility through FiveLVLStringVisibility are the pricing labels. The
        /// OrderTypeIndex setter shows at most one of them, chosen by tag.
        /// </summary>
        public System.Windows.Visibility MarketStringVisibility
        {
            get { return _MarketStringVisibility; }
            set
            {
                if (_MarketStringVisibility == value)
                    return;

                SetProperty(ref _MarketStringVisibility, value);
            }
        }
        #endregion

        #region HitStringVisibility
        private System.Windows.Visibility _HitStringVisibility = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility HitStringVisibility
        {
            get { return _HitStringVisibility; }
            set
            {
                if (_HitStringVisibility == value)
                    return;

                SetProperty(ref _HitStringVisibility, value);
            }
        }
        #endregion

        #region JoinStringVisibility
        private System.Windows.Visibility _JoinStringVisibility = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility JoinStringVisibility
        {
            get { return _JoinStringVisibility; }
            set
            {
                if (_JoinStringVisibility == value)
                    return;

                SetProperty(ref _JoinStringVisibility, value);
            }
        }
        #endregion

        #region MidStringVisibility
        private System.Windows.Visibility _MidStringVisibility = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility MidStringVisibility
        {
            get { return _MidStringVisibility; }
            set
            {
                if (_MidStringVisibility == value)
                    return;

                SetProperty(ref _MidStringVisibility, value);
            }
        }
        #endregion

        #region LastStringVisibility
        private System.Windows.Visibility _LastStringVisibility = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility LastStringVisibility
        {
            get { return _LastStringVisibility; }
            set
            {
                if (_LastStringVisibility == value)
                    return;

                SetProperty(ref _LastStringVisibility, value);
            }
        }
        #endregion

        #region FiveLVLStringVisibility
        private System.Windows.Visibility _FiveLVLStringVisibility = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility FiveLVLStringVisibility
        {
            get { return _FiveLVLStringVisibility; }
            set
            {
                if (_FiveLVLStringVisibility == value)
                    return;

                SetProperty(ref _FiveLVLStringVisibility, value);
            }
        }
        #endregion

        #region QtyOrMultiplier2Visibility
        private System.Windows.Visibility _QtyOrMultiplier2Visibility = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// Shows the second multiplier column for group accounts in multiplier mode whose
        /// MultiplierType is not "1". There is no guard here because SetProperty already skips
        /// equal values.
        /// </summary>
        public System.Windows.Visibility QtyOrMultiplier2Visibility
        {
            get { return _QtyOrMultiplier2Visibility; }
            set
            {
                SetProperty(ref _QtyOrMultiplier2Visibility, value);
            }
        }
        #endregion

        #region SelectAllAccount
        private bool _SelectAllAccount = true;
        /// <summary>
        /// True when every sub-account row is enabled. UpdateSelectAllAccountStatus refreshes it.
        /// </summary>
        public bool SelectAllAccount
        {
            get { return _SelectAllAccount; }
            set
            {
                SetProperty(ref _SelectAllAccount, value);
            }
        }
        #endregion

        #region UpdateSelectAllAccountStatus()
        /// <summary>
        /// An empty row list leaves allEnabled true, so a ticket with no sub-accounts reports all
        /// of them as selected.
        /// </summary>
        public void UpdateSelectAllAccountStatus()
        {
            bool allEnabled = true;
            foreach (AccountData accdata in accountDatas)
            {
                if (!accdata.Enable)
                {
                    allEnabled = false;
                }
            }
            SelectAllAccount = allEnabled;
        }
        #endregion

        #region Notify(string PropertyName)
        /// <summary>
        /// Lets code outside the class raise a change notice for any property by name.
        /// </summary>
        public void Notify(string PropertyName)
        {
            RaisePropertyChanged(PropertyName);
        }
        #endregion

        /// <summary>
        /// Builds the empty combo lists and the fixed hedge-flag and smart-order lists. The symbol,
        /// the account and the view are assigned afterwards by the caller.
        /// </summary>
        public OrderTicketViewModel()
        {
            ListOrderType = new ObservableCollection<ComboBoxItem>();
            ListTimeInForce = new ObservableCollection<ComboBoxItem>();
            ListPositionEffect = new ObservableCollection<ComboBoxItem>();
            // The lists are cleared and filled from dispatcher callbacks as well as from this view
            // model. Collection synchronization lets WPF bindings tolerate changes made off the UI
            // thread, under the matching lock.
            BindingOperations.EnableCollectionSynchronization(ListOrderType, uiThreadLockObject_OrderType);
            BindingOperations.EnableCollectionSynchronization(ListTimeInForce, uiThreadLockObject_TimeInForce);
            BindingOperations.EnableCollectionSynchronization(ListPositionEffect, uiThreadLockObject_PositionEffect);
           

            // Hedge flags are tagged "1" to "4". Their resource text has an empty fallback, so a
            // missing resource shows as an empty entry.
            ListHedgeFlag = new ObservableCollection<ComboBoxItem>();
            
            ListHedgeFlag.Add(new ComboBoxItem { Content = I4Framework.Func.GetResource("HedgeFlag.1", "").ToString(), Tag = "1", FontSize = 13 });
            ListHedgeFlag.Add(new ComboBoxItem { Content = I4Framework.Func.GetResource("HedgeFlag.2", "").ToString(), Tag = "2", FontSize = 13 });
            ListHedgeFlag.Add(new ComboBoxItem { Content = I4Framework.Func.GetResource("HedgeFlag.3", "").ToString(), Tag = "3", FontSize = 13 });
            ListHedgeFlag.Add(new ComboBoxItem { Content = I4Framework.Func.GetResource("HedgeFlag.4", "").ToString(), Tag = "4", FontSize = 13 });

            ListSmartOrder = new ObservableCollection<ComboBoxItem>();
            ListSmartOrder.Add(new ComboBoxItem { Content = I4Framework.Func.GetResource("OrderTicket.SmartOrder.k0", "").ToString(), Tag = "0", FontSize = 13 });
            ListSmartOrder.Add(new ComboBoxItem { Content = I4Framework.Func.GetResource("OrderTicket.SmartOrder.k1", "").ToString(), Tag = "1", FontSize = 13 });
            ListSmartOrder.Add(new ComboBoxItem { Content = I4Framework.Func.GetResource("OrderTicket.SmartOrder.k2", "").ToString(), Tag = "2", FontSize = 13 });
            ListSmartOrder.Add(new ComboBoxItem { Content = I4Framework.Func.GetResource("OrderTicket.SmartOrder.k3", "").ToString(), Tag = "3", FontSize = 13 });
            ListSmartOrder.Add(new ComboBoxItem { Content = I4Framework.Func.GetResource("OrderTicket.SmartOrder.k4", "").ToString(), Tag = "4", FontSize = 13 });
        }

        #region QueryCanOpenVolume

        /// <summary>
        /// Can-open requests are published on one fast channel, and replies arrive on a second one.
        /// CanOpenVolumeUpdate filters those replies by this ticket's txid.
        /// </summary>
        readonly IEventPlatform QueryCanOpenVolumeEventPlatform
            = OrderTicketModule.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.FastEventPlatform);

        readonly IEventPlatform CanOpenVolumeUpdateEventPlatform
            = OrderTicketModule.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.FastEventPlatform2);

        readonly IEventPlatform SendStatisticsDataPlatform
            = OrderTicketModule.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.FastEventPlatform4); // 統計

        /// <summary>
        /// Each ticket tags its can-open requests with its own id, so replies on the shared event
        /// channel that belong to other tickets are ignored in CanOpenVolumeUpdate.
        /// </summary>
        readonly string QueryCanOpenVolumeTxid = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Handles the can-open replies published on CanOpenVolumeUpdateEventPlatform. Errors are
        /// logged, not rethrown.
        /// </summary>
        private void CanOpenVolumeUpdate(object obj)
        {
            try
            {
                // The reply shape is (side, quantity, txid). Anything else is ignored.
                var Data = obj as Tuple<BSType, long, string>;
                if (Data != null && Data.Item3 == QueryCanOpenVolumeTxid)
                {
                    commonLogs.Debug( this, "[CanOpenVolumeUpdate] txid=" + QueryCanOpenVolumeTxid + " side=" + Data.Item1.ToString() + " qty=" + Data.Item2.ToString());
                    if (Data.Item1 == BSType.Buy)
                    {
                        // Setting CanBuyQty also refreshes CanBuyQtyString, so a negative reply
                        // shows "-".
                        CanBuyQty = Data.Item2;
                    }
                    else if (Data.Item1 == BSType.Sell)
                    {
                        CanSellQty = Data.Item2;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        #endregion

        #region SetServiceEvents
        /// <summary>
        /// Must be paired with UnSetServiceEvents. The services are static and hold this instance
        /// through the handlers until they are removed.
        /// </summary>
        public void SetServiceEvents()
        {
            // Each call adds another copy of every handler, so call it only once per instance.
            QuoteAPI.OnInitialized += new Action( OnInitialized );
            QuoteAPI.OnQuoteData += new Action<string, QuoteData>(OnQuoteData);
            QuoteAPI.OnGreeksData += new Action<string, GreeksData>(OnGreeksData);

            SymbolInfoService.SymbolInfoUpdate += new Action(SymbolInfoService_SymbolInfoUpdate);

            TradeAPI.OnAccountUpdate += new Action(OnAccountUpdate);
            TradeAPI.OnPosition += new Action<Position, string, bool>(OnPosition);
            TradeAPI.OnGrpAcctPosition += new Action<Position, string, bool>(OnGrpAcctPosition);
            TradeAPI.OnGeneralQueryReturn += new Action<int, string, object>(TradeAPI_OnGeneralQueryReturn );

            CanOpenVolumeUpdateEventPlatform.Subscribe(CanOpenVolumeUpdate);
        }

        /// <summary>
        /// Logs only the two covered-quantity query names. The values are not stored in this class.
        /// </summary>
        private void TradeAPI_OnGeneralQueryReturn(int lIndex, string strQueryName, object varQueryResult)
        {
            if( strQueryName == "COVER_QTY_UPDATE" )
            {
                commonLogs.Debug( this, string.Format("[TradeAPI_OnGeneralQueryReturn] lIndex={0} strQueryName={1} varQueryResult={2}",
                    lIndex, strQueryName, varQueryResult  ));
                
            }
            else if( strQueryName == "COVER_QTY" )
            {
                commonLogs.Debug( this, string.Format("[TradeAPI_OnGeneralQueryReturn] lIndex={0} strQueryName={1} varQueryResult={2}",
                    lIndex, strQueryName, varQueryResult  ));
            }
        }

        /// <summary>
        /// Writes every field of a lock report to the debug log. A null report is ignored.
        /// </summary>
        private void TradeAPI_OnLockReportData(LockReportData data, string txid, bool isLast)
        {
            if (data != null)
            {
                commonLogs.Debug(this,
                string.Format(
                    "[TradeAPI_OnLockReportData] BrokerID={0} Account={1} Symbol={2} AccountName={3} BrokerName={4} ActionType={5} ExchangeID={6} ExchangeInstID={7} ExecResult={8} InsertDate={9} InsertTime={10} LockStatus={11} LoginID={12} OrderID={13} StatusMsg={14} UpdateTime={15} UserName={16} Volume={17} isLast={18}",
                    data.BrokerID, data.Account, data.Symbol, data.AccountName, data.BrokerName, data.ActionType,
                    data.ExchangeID, data.ExchangeInstID, data.ExecResult, data.InsertDate, data.InsertTime,
                    data.LockStatus, data.LoginID, data.OrderID, data.StatusMsg, data.UpdateTime, data.UserName, data.Volume, isLast));
            }
        }

        /// <summary>
        /// Logs a closed-position record, then each entry of its DetailList, field by field. A null
        /// record is ignored.
        /// </summary>
        private void TradeAPI_OnClosedPositionData(ClosedPositionData data, string txid, bool isLast)
        {
            if (data != null)
            {
                commonLogs.Debug(this,
                    "[TradeAPI_OnClosedPositionData] BrokerID=" + data.BrokerID + " Account=" + data.Account + " Symbol=" + data.Symbol + " AccountName=" + data.AccountName + " BrokerName=" + data.BrokerName +
                    " ClosePrice=" + data.ClosePrice + " ClosePriceString=" + data.ClosePriceString + " CloseProfitByDate=" + data.CloseProfitByDate + " CloseProfitByTrade=" + data.CloseProfitByTrade +
                    " CloseVolume=" + data.CloseVolume + " Fee=" + data.Fee + " FeeString=" + data.FeeString + " Index=" + data.Index + " LongAvgPrice=" + data.LongAvgPrice +
                    " LongAvgPriceString=" + data.LongAvgPriceString + " OpenDate=" + data.OpenDate + " OpenPrice=" + data.OpenPrice + " OpenPriceString=" + data.OpenPriceString +
                    " OrderID=" + data.OrderID + " OrgOrderID=" + data.OrgOrderID + " ShortAvgPrice=" + data.ShortAvgPrice + " ShortAvgPriceString=" + data.ShortAvgPriceString +
                    " Side=" + data.Side + " Tax=" + data.Tax + " TaxString=" + data.TaxString + " TransactDate=" + data.TransactDate
                    );

                foreach (var detail in data.DetailList)
                {
                    commonLogs.Debug(this,
                        "[TradeAPI_OnClosedPositionData] (detail) BrokerID=" + detail.BrokerID + " Account=" + detail.Account + " Symbol=" + detail.Symbol + " AccountName=" + detail.AccountName + " BrokerName=" + detail.BrokerName +
                        " ClosePrice=" + detail.ClosePrice + " ClosePriceString=" + detail.ClosePriceString + " CloseProfitByDate=" + detail.CloseProfitByDate + " CloseProfitByTrade=" + detail.CloseProfitByTrade +
                        " CloseVolume=" + detail.CloseVolume + " Fee=" + detail.Fee + " FeeString=" + detail.FeeString + " Index=" + detail.Index + " LongAvgPrice=" + detail.LongAvgPrice +
                        " LongAvgPriceString=" + detail.LongAvgPriceString + " OpenDate=" + detail.OpenDate + " OpenPrice=" + detail.OpenPrice + " OpenPriceString=" + detail.OpenPriceString +
                        " OrderID=" + detail.OrderID + " OrgOrderID=" + detail.OrgOrderID + " ShortAvgPrice=" + detail.ShortAvgPrice + " ShortAvgPriceString=" + detail.ShortAvgPriceString +
                        " Side=" + detail.Side + " Tax=" + detail.Tax + " TaxString=" + detail.TaxString + " TransactDate=" + detail.TransactDate
                        );
                }
            }
        }


        /// <summary>
        /// Logs an exercise record field by field. A null record is ignored.
        /// </summary>
        private void TradeAPI_OnExerciseData(ExerciseData data, string txid,   bool isLast)
        {
            if (data != null)
            {
                commonLogs.Debug(this,
                string.Format(
                    "[TradeAPI_OnExerciseData] BrokerID={0} Account={1} Symbol={2} Volume={3} OffsetFlagString={4} HedgeFlagString={5} ActionTypeString={6} PosiDirectionString={7} ReservePositionFlagString={8} CloseFlagString={9} InsertDate={10} InsertTime={11} CancelTime={12} ExecResult={13} StatusMsg={14} ExecStatusString={15} SelfCloseFlagString={16} SpreadTypeString={17} ExecOrderSysID={18} SettlementID={19}",
                    data.BrokerID, data.Account, data.Symbol, data.Volume, data.OffsetFlagString, data.HedgeFlagString,
                    data.ActionTypeString, data.PosiDirectionString, data.ReservePositionFlagString, data.CloseFlagString, data.InsertDate,
                    data.InsertTime, data.CancelTime, data.ExecResult, data.StatusMsg, data.ExecStatusString, data.SelfCloseFlagString,
                    data.SpreadTypeString, data.ExecOrderSysID, data.SettlementID));
            }
        }

        /// <summary>
        /// Logs a combination report field by field. A null report is ignored.
        /// </summary>
        private void TradeAPI_OnCombReportData(CombReportData data, string txid, bool isLast)
        {
            if (data != null)
            {
                commonLogs.Debug(this,
                string.Format(
                    "[TradeAPI_OnCombReportData] BrokerID={0} Account={1} Symbol={2} FilledTime={3} InsertTime={4} OrderID={5} CombSide={6} OptCombCode={7} OptCombID={8} SpreadTypeString={9} FilledQuantity={10} Quantity={11} StatusMsg={12}",
                    data.BrokerID, data.Account, data.Symbol, data.FilledTime, data.InsertTime,
                    data.OrderID, data.CombSide, data.OptCombCode, data.OptCombID, data.SpreadTypeString,
                    data.FilledQuantity, data.Quantity, data.StatusMsg));

            }
        }

        /// <summary>
        /// Forwards symbol-info updates to the view.
        /// </summary>
        private void SymbolInfoService_SymbolInfoUpdate()
        {
            view.OnSymbolClassificationsUpdate();
        }
        #endregion

        #region UnSetServiceEvents
        /// <summary>
        /// Removes the handlers that SetServiceEvents added, including the event-platform
        /// subscription, so the static services stop calling this instance.
        /// </summary>
        public void UnSetServiceEvents()
        {
            // Removing a new delegate of the same method and target detaches the one added in
            // SetServiceEvents, because delegate equality compares method and target.
            QuoteAPI.OnInitialized -= new Action( OnInitialized);
            QuoteAPI.OnQuoteData -= new Action<string, QuoteData>(OnQuoteData);
            QuoteAPI.OnGreeksData -= new Action<string, GreeksData>(OnGreeksData);

            CanOpenVolumeUpdateEventPlatform.Unsubscribe(CanOpenVolumeUpdate);

            TradeAPI.OnAccountUpdate -= new Action(OnAccountUpdate);
            TradeAPI.OnPosition -= new Action<Position, string, bool>(OnPosition);
            TradeAPI.OnGrpAcctPosition -= new Action<Position, string, bool>(OnGrpAcctPosition);
            TradeAPI.OnGeneralQueryReturn -= new Action<int, string, object>(TradeAPI_OnGeneralQueryReturn );

            SymbolInfoService.SymbolInfoUpdate -= new Action(SymbolInfoService_SymbolInfoUpdate);
        }

        /// <summary>
        /// Does nothing when the quote service reports that it is initialized.
        /// </summary>
        protected void OnInitialized()
        {
        }

        /// <summary>
        /// Handles the aggregate position of a group account. It checks the txid, the account and
        /// the symbol in that order, then copies the totals, the available quantities and the daily
        /// profit.
        /// </summary>
        private void OnGrpAcctPosition(Position position, string txid, bool isLast)
        {
            try
            {
                // Replies carrying a txid are accepted only for this ticket's last QueryPosition.
                // Pushes with no txid are always processed.
                if (!string.IsNullOrEmpty(txid))
                {
                    if (txid != m_txid)
                    {
                        return;
                    }
                }

                if (SelectTradingAccount == null)
                {
                    return;
                }

                if (position.BrokerID != SelectTradingAccount.BrokerId || position.AccountID != SelectTradingAccount.AccountId)
                {
                    return;
                }

                if (position.Symbol != Symbol)
                {
                    return;
                }

                // Each of these assignments forces a can-open query when its value changes.
                SumLongQty = position.SumLongQty;
                SumShortQty = position.SumShortQty;

                LongAvailable = position.LongAvailable;
                ShortAvailable = position.ShortAvailable;

                // For the group total, closing the net position is allowed whenever any position
                // exists, even when long and short are equal.
                if (SumLongQty > 0 || SumShortQty > 0)
                {
                    EnableCloseNetQty = true;
                }
                else
                {
                    EnableCloseNetQty = false;
                }

                FloatProfitByDate = position.FloatProfitByDateString;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Handles single-account positions and the per-sub-account positions queried for a group.
        /// The static cache is updated before any filtering.
        /// </summary>
        private void OnPosition(Position position, string txid, bool isLast)
        {
            try
            {
                if ( !string.IsNullOrEmpty(txid) )
                {
                    if (txid != m_txid)
                    {
                        return;
                    }
                }
                // The caches are static and shared by all tickets, keyed "broker-account,symbol"
                // (comma before the symbol). They are updated before any filtering so
                // UpdatePositionQty can restore values later.
                dict_acc_position_SumLongQty[position.BrokerID + "-" + position.AccountID + "," + position.Symbol] = position.SumLongQty;
                dict_acc_position_SumShortQty[position.BrokerID + "-" + position.AccountID + "," + position.Symbol] = position.SumShortQty;

                if (SelectTradingAccount == null)
                {
                    return;
                }

                if (position.Symbol != Symbol)
                {
                    return;
                }
            
                // Sub-account rows of a group are updated from their own positions before the
                // filter on the selected account below. For a group this is the only effect.
                foreach (AccountData accdata in accountDatas)
                {
                    if (accdata.BrokerID == position.BrokerID && accdata.Account == position.AccountID)
                    {
                        // NetPos is the net held position and NetQty today's traded net. For
                        // example, long 5 and short 2 give NetPos 3, and today's buys 4 and sells
                        // 1 give NetQty 3.
                        accdata.NetPos = position.SumLongQty - position.SumShortQty;
                        accdata.NetQty = position.TodayBuyQty - position.TodaySellQty;
                        // Only the first row with this broker and account is updated.
                        break;
                    }
                }
            

                if (position.BrokerID != SelectTradingAccount.BrokerId || position.AccountID != SelectTradingAccount.AccountId)
                {
                    return;
                }
                
                SumLongQty = position.SumLongQty;
                SumShortQty = position.SumShortQty;

                LongAvailable = position.LongAvailable;
                ShortAvailable = position.ShortAvailable;

                // Equal long and short positions net to zero, so there is nothing to close.
                if (SumLongQty > 0 || SumShortQty > 0)
                {
                    if (SumLongQty == SumShortQty)
                    {
                        EnableCloseNetQty = false;
                    }
                    else
                    {
                        EnableCloseNetQty = true;
                    }
                }
                else
                {
                    EnableCloseNetQty = false;
                }
                FloatProfitByDate = position.FloatProfitByDateString;
                // The covered quantity comes only from the single-account reply. The group handler
                // leaves CanCloseCoverQty unchanged.
                CanCloseCoverQty = position.Covered;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Called when the symbol or the account changes, so cached totals show before a fresh
        /// position reply arrives.
        /// </summary>
        public void UpdatePositionQty()
        {
            try
            {
                if ((SelectTradingAccount == null) || string.IsNullOrEmpty(Symbol))
                {
                    // With no account or no symbol, the values tied to an account are reset to
                    // unknown or zero.
                    ClearAccountData();
                }
                else
                {
                    // Same key format as the caches filled in OnPosition. Without a cached entry
                    // the current values are kept.
                    string key = SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId + "," + Symbol;

                    int val1 = 0;
                    if (dict_acc_position_SumLongQty.TryGetValue(key, out val1))
                    {
                        SumLongQty = val1;
                    }

                    int val2 = 0;
                    if (dict_acc_position_SumShortQty.TryGetValue(key, out val2))
                    {
                        SumShortQty = val2;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        #endregion

        #region OnQuoteData
        /// <summary>
        /// Copies each quote for the current symbol into the ticket. The Bid and Ask setters may
        /// queue a can-open query, and each price setter reformats its text.
        /// </summary>
        private void OnQuoteData(string symbol, QuoteData quote)
        {
            try
            {
                if (symbol != Symbol)
                {
                    return;
                }

                if (quote == null)
                {
                    return;
                }

                Mid = quote.MidPrice;
                Bid = quote.Bid;
                Ask = quote.Ask;
                TradingPrice = quote.TradingPrice;
                ReferencePrice = quote.ReferencePrice;
                // The limits are stored for the TAS clamp only.
                PriceUpLimit = quote.UpperLimitPrice;
                PriceDnLimit = quote.LowerLimitPrice;

                BidString = quote.BidString;
                AskString = quote.AskString;
                TradingPriceString = quote.TradingPriceString;

                // The price fields are seeded only while empty. TAS starts at 0, and other symbols
                // copy the last trade price into any price that is 0 or the sentinel. This means
                // the user's own value survives later quote updates.
                if (IsTAS)
                {
                    if (Price == long.MinValue)
                    {
                        Price = 0;
                    }
                }
                else
                {
                    if (Price <= 0)
                    {
                        Price = TradingPrice;
                    }
                    // long.MinValue is also <= 0. A Price2 or Price3 cleared to either 0 or the
                    // sentinel is therefore seeded from the last trade.
                    if (Price2 <= 0)
                    {
                        Price2 = TradingPrice;
                    }
                    if (Price3 <= 0)
                    {
                        Price3 = TradingPrice;
                    }
                }

                BidVolume = quote.BidVolume;
                AskVolume = quote.AskVolume;
                // A missing trade volume arrives as long.MinValue and is shown as 0.
                TradeVolume = (quote.TradeVolume == long.MinValue) ? 0 : quote.TradeVolume;
                BreakRefPrice = quote.BreakRefPrice;


                ChangeBuySellPriceByOrderType();

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region OnGreeksData
        /// <summary>
        /// Stores the delta text from greeks updates for the current symbol. Other symbols and null
        /// data are ignored.
        /// </summary>
        private void OnGreeksData(string symbol, GreeksData greeks)
        {
            try
            {
                if (symbol != Symbol)
                {
                    return;
                }

                if (greeks == null)
                {
                    return;
                }

                Delta = greeks.DeltaString;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region ClearSymbolData()
        /// <summary>
        /// Resets every quote and price field to empty. Price2 and Price3 are set to 0 rather than
        /// long.MinValue, and OnQuoteData treats both values as empty.
        /// </summary>
        public void ClearSymbolData()
        {
            // When an underlying was set, clearing it also resets enable_cover_qty_underlying to
            // -1 through its setter.
            Symbol_Underlying = "";
            Delta = "";
            Mid = long.MinValue;
            Bid = long.MinValue;
            Ask = long.MinValue;
            TradingPrice = long.MinValue;
            ReferencePrice = long.MinValue;
            BidString = "";
            AskString = "";
            TradingPriceString = "";
            Price = long.MinValue;
            PriceUpLimit = long.MinValue;
            PriceDnLimit = long.MinValue;
            Price2 = 0;
            Price3 = 0;
            // Resetting Qty also recomputes the group rows through the Qty setter.
            Qty = 1;
            BidVolume = 0;
            AskVolume = 0;
            TradeVolume = 0;
            FloatProfitByDate = "";
            FloatProfitByTrade = "";
            BreakRefPrice = long.MinValue;
            // -1 makes both can-open quantities show "-" until a new reply arrives.
            CanBuyQty = -1;
            CanSellQty = -1;
        }
        #endregion

        #region ClearAccountData()
        /// <summary>
        /// Resets the values tied to the account. If the totals were not already zero, their
        /// setters force a can-open query.
        /// </summary>
        public void ClearAccountData()
        {
            CanBuyQty = -1;
            CanSellQty = -1;
            SumLongQty = 0;
            SumShortQty = 0;
            FloatProfitByDate = "";
            FloatProfitByTrade = "";
        }
        #endregion

        #region UnSubSymbol(string symbol)
        /// <summary>
        /// Clears the displayed data before unsubscribing, so nothing from the old symbol remains
        /// even if an unsubscribe call throws.
        /// </summary>
        public void UnSubSymbol(string symbol)
        {
            ClearSymbolData();

            if (!string.IsNullOrEmpty(symbol))
            {
                // The view's hash code identifies this ticket's subscription, so Sub and UnSub
                // must use the same view instance.
                QuoteAPI.UnSubSymbolEx(symbol, view.GetHashCode().ToString());
                QuoteAPI.UnSubGreeksEx(symbol, view.GetHashCode().ToString(), "");
            }
        }
        #endregion

        #region SubSymbol(string symbol)
        /// <summary>
        /// Subscribes quotes and greeks under this view's hash code, reports the symbol to the
        /// statistics channel, and queues a visibility update for the position-effect box.
        /// </summary>
        public void SubSymbol(string symbol)
        {
            if (!string.IsNullOrEmpty(symbol))
            {
                QuoteAPI.SubSymbolEx(symbol, view.GetHashCode().ToString());
                QuoteAPI.SubGreeksEx(symbol, view.GetHashCode().ToString(), "");

                SendStatisticsData( symbol );
            }

            if (view != null)
            {
                // ContextIdle is below Normal priority. This callback therefore runs after the
                // normal-priority list rebuild already queued by the Symbol setter.
                view.Dispatcher.BeginInvoke(new ThreadStart(delegate
                {
                    try
                    {
                        // Stock symbols hide the position-effect box but keep its space (Hidden,
                        // not Collapsed).
                        if (Symbol.StartsWith("TC.S"))
                        {
                            view.comboBox_positionEffect.Visibility = System.Windows.Visibility.Hidden;
                        }
                        else
                        {
                            view.comboBox_positionEffect.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                    catch (Exception ex)
                    {
                        commonLogs.Error(this, ex);
                    }
                    return;
                }), DispatcherPriority.ContextIdle);

            }
        }
        #endregion

        #region OnAccountUpdate()
        /// <summary>
        /// Called when the order service reports account changes. Errors are written to the trace,
        /// not rethrown.
        /// </summary>
        public void OnAccountUpdate()
        {
            try
            {
                // Replaces the selected account with the fresh instance that has the same broker
                // and id, so group settings and sub-accounts reflect the update.
                List<TradingAccount> list = TradeAPI.GetTradingAccount();
                if (SelectTradingAccount != null)
                {
                    foreach (TradingAccount tradingAccount in list)
                    {
                        if (tradingAccount.BrokerId == SelectTradingAccount.BrokerId && tradingAccount.AccountId == SelectTradingAccount.AccountId)
                        {
                            // A different instance passes the setter's reference check, so the
                            // can-open query and the cover lookup run again.
                            SelectTradingAccount = tradingAccount;
                            break;
                        }
                    }
                }

                if (SelectTradingAccount != null)
                {
                    if (SelectTradingAccount.AccountGroupType == AccountGroupType.GroupAccount)
                    {
                        // Group rows are rebuilt from the SubAccounts of the updated instance.
                        SetSubAccounts();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region GetOrderTypeMatrix()
        /// <summary>
        /// Builds dict_orderTypeMatrix from the account's matrix text for Symbol. It then refills
        /// ListOrderType on the UI thread and reselects the remembered type or the first entry.
        /// </summary>
        public void GetOrderTypeMatrix()
        {
            try
            {
                dict_orderTypeMatrix.Clear();

                string bid = "";
                string account = "";

                if (SelectTradingAccount != null)
                {
                    // With no account selected, empty broker and account strings are passed to
                    // GetTimeInForce.
                    bid = SelectTradingAccount.BrokerId;
                    account = SelectTradingAccount.AccountId;
                }

                if (!string.IsNullOrEmpty(Symbol))
                {
                    // The matrix text has the form "TYPE:TIF,TIF;TYPE:TIF;...", for example
                    // "LIMIT:ROD,IOC;MARKET:IOC". It is upper-cased, and each non-empty section
                    // needs a colon or pair[1] throws.
                    string orderTypeMatrix = AccountAPI.GetTimeInForce(bid, account, Symbol, 0).ToUpper();

                    commonLogs.Debug(this, "[GetOrderTypeMatrix] BrokerId=" + bid + " AccountId=" + account + " Symbol=" + Symbol + " orderTypeMatrix=" + orderTypeMatrix);

                    string[] sections = orderTypeMatrix.Split(';');

                    foreach (string section in sections)
                    {
                        if (section != "")
                        {
                            string[] pair = section.Split(':');

                            List<string> list = pair[1].Split(',').ToList<string>();

                            // A repeated type name replaces the list of the earlier section with
                            // the same name.
                            dict_orderTypeMatrix[pair[0]] = list;
                        }
                    }
                }

                // LAST reuses LIMIT's time-in-force choices and is shown as an extra order type.
                if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                {
                    // LAST and LIMIT share the same list instance.
                    dict_orderTypeMatrix["LAST"] = dict_orderTypeMatrix["LIMIT"];
                }
                // Clearing the index first makes the index setter blank the tag while the list is
                // empty. The reselection below then always fires a change.
                OrderTypeIndex = -1;
                ListOrderType.Clear();

                // Invoke blocks until the list is filled, so callers see the rebuilt list
                // afterwards.
                view.Dispatcher.Invoke(new Action(delegate
                {
                    foreach (var Type in dict_orderTypeMatrix.Keys)
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        item.FontSize = 13;

                        // Matrix names without a case here leave Tag null. GetResource then
                        // receives "OrderTypeDisplay." with no suffix.
                        switch (Type)
                        {
                            case "MARKET":
                                item.Tag = "1";
                                break;
                            case "LIMIT":
                                item.Tag = "2";
                                break;
                            case "STOP":
                                item.Tag = "3";
                                break;
                            case "STPLMT":
                                item.Tag = "4";
                                break;
                            case "TSTOP":
                                item.Tag = "5";
                                break;
                            case "TSTPLMT":
                                item.Tag = "6";
                                break;
                            case "MIT":
                                item.Tag = "7";
                                break;
                            case "LIT":
                                item.Tag = "8";
                                break;
                            case "TLMT":
                                item.Tag = "9";
                                break;
                            case "HIT":
                                item.Tag = "10";
                                break;
                            case "JOIN":
                                item.Tag = "11";
                                break;
                            case "DTS":
                                item.Tag = "12";
                                break;
                            case "DTSL":
                                item.Tag = "13";
                                break;
                            case "BE":
                                item.Tag = "14";
                                break;
                            case "MID":
                                item.Tag = "15";
                                break;
                            case "BST":
                                item.Tag = "20";
                                break;
                            case "BSTL":
                                item.Tag = "21";
                                break;
                            case "5LVLMKT":
                                item.Tag = "22";
                                break;
                            case "5LVLMTL":
                                item.Tag = "23";
                                break;
                            case "MTL":
                                item.Tag = "24";
                                break;
                            case "MWP":
                                item.Tag = "25";
                                break;
                            case "LAST":
                                item.Tag = "100";
                                break;
                        }

                        // The display text comes from "OrderTypeDisplay." plus the tag, with an
                        // empty fallback.
                        item.Content = I4Framework.Func.GetResource("OrderTypeDisplay." + item.Tag, "").ToString();
                        item.Foreground = (I4Framework.Func.GetResource("DataGridFG", null) as SolidColorBrush);
                        
                        if (Type == "LAST")
                        {
                            // LAST is drawn in orange like the synthetic entries added below,
                            // which sets it apart from the native types.
                            item.Foreground = Brushes.DarkOrange;
                        }

                        ListOrderType.Add(item);
                    }

                    // When the matrix has no native HIT, JOIN or MID, synthetic entries are added.
                    // They are sent as Limit with relative prices "ASK+0T", "BID+0T" or "MID+0T".
                    if (!dict_orderTypeMatrix.Keys.Contains("HIT"))
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        item.FontSize = 13;
                        item.Tag = "1099";
                        item.Content = I4Framework.Func.GetResource("OrderTypeDisplay.10", "对方价").ToString();
                        item.Foreground = Brushes.DarkOrange;
                        ListOrderType.Add(item);
                    }

                    if (!dict_orderTypeMatrix.Keys.Contains("JOIN"))
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        item.FontSize = 13;
                        item.Tag = "1199";
                        item.Content = I4Framework.Func.GetResource("OrderTypeDisplay.11", "本方价").ToString();
                        item.Foreground = Brushes.DarkOrange;
                        ListOrderType.Add(item);
                    }

                    if (!dict_orderTypeMatrix.Keys.Contains("MID"))
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        item.FontSize = 13;
                        item.Tag = "1599";
                        item.Content = I4Framework.Func.GetResource("OrderTypeDisplay.15", "中间价").ToString();
                        item.Foreground = Brushes.DarkOrange;
                        ListOrderType.Add(item);
                    }

                    if (ListOrderType.Count > 0)
                    {
                        if (!string.IsNullOrEmpty(m_OrderTypeTag))
                        {
                            foreach (var item in ListOrderType)
                            {
                                if (item.Tag.ToString() == m_OrderTypeTag)
                                {
                                    OrderTypeIndex = ListOrderType.IndexOf(item);
                                    break;
                                }
                            }
                        }
                        // Falls back to the first entry when the remembered type is not offered
                        // for this symbol or account.
                        if (OrderTypeIndex == -1)
                        {
                            OrderTypeIndex = 0;
                        }
                    }
                    else
                    {
                        OrderTypeIndex = -1;
                    }
                }));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region ChangeBuySellPriceByOrderType()
        /// <summary>
        /// Copies Price into BuyPrice and SellPrice. The order type does not change the result.
        /// </summary>
        private void ChangeBuySellPriceByOrderType()
        {
            try
            {
                BuyPrice = Price;
                SellPrice = Price;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region SetTimeInForceByOrderType()
        /// <summary>
        /// Rebuilds ListTimeInForce for the current OrderTypeString and selects its first real
        /// entry. With no match, the list stays empty and the tag blank.
        /// </summary>
        private void SetTimeInForceByOrderType()
        {
            try
            {
                TimeInForceIndex = -1;
                ListTimeInForce.Clear();

                if (!string.IsNullOrEmpty(OrderTypeString))
                {
                    // The lookup uses the displayed order-type text as the matrix key.
                    if (dict_orderTypeMatrix.ContainsKey(OrderTypeString))
                    {
                        // Each time-in-force name maps to the tag that NewOrder and
                        // CloseNetPosition translate back. An unknown name leaves Tag null.
                        foreach (string tif in dict_orderTypeMatrix[OrderTypeString])
                        {
                            ComboBoxItem TimeInForce = new ComboBoxItem();
                            TimeInForce.FontSize = 13;
                            switch (tif)
                            {
                                case "ROD":
                                    TimeInForce.Tag = "1";
                                    break;
                                case "IOC":
                                    TimeInForce.Tag = "2";
                                    break;
                                case "FOK":
                                    TimeInForce.Tag = "3";
                                    break;
                                case "GTC":
                                    TimeInForce.Tag = "4";
                                    break;
                                case "GTD":
                                    TimeInForce.Tag = "5";
                                    break;
                                case "OPG":
                                    TimeInForce.Tag = "6";
                                    break;
                                case "GIS":
                                    TimeInForce.Tag = "7";
                                    break;
                                case "TFXQ":
                                    TimeInForce.Tag = "8";
                                    break;
                            }

                            // The ".Show" resource falls back to the raw name, for example "IOC".
                            TimeInForce.Content = I4Framework.Func.GetResource("TimeInForce." + TimeInForce.Tag + ".Show", tif).ToString();

                            ListTimeInForce.Add(TimeInForce);
                        }
                    }
                    else if (OrderTypeString == "LAST" || OrderTypeString == "MID" ||
                        OrderTypeString == "HIT" || OrderTypeString == "JOIN")
                    {
                        // When the displayed text is not a matrix key but is one of these four
                        // names, the LIMIT choices are used instead.
                        if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                        {
                            foreach (string tif in dict_orderTypeMatrix["LIMIT"])
                            {
                                ComboBoxItem TimeInForce = new ComboBoxItem();
                                TimeInForce.FontSize = 13;
                                switch (tif)
                                {
                                    case "ROD":
                                        TimeInForce.Tag = "1";
                                        break;
                                    case "IOC":
                                        TimeInForce.Tag = "2";
                                        break;
                                    case "FOK":
                                        TimeInForce.Tag = "3";
                                        break;
                                    case "GTC":
                                        TimeInForce.Tag = "4";
                                        break;
                                    case "GTD":
                                        TimeInForce.Tag = "5";
                                        break;
                                    case "OPG":
                                        TimeInForce.Tag = "6";
                                        break;
                                    case "GIS":
                                        TimeInForce.Tag = "7";
                                        break;
                                    case "TFXQ":
                                        TimeInForce.Tag = "8";
                                        break;
                                }

                                TimeInForce.Content = I4Framework.Func.GetResource("TimeInForce." + TimeInForce.Tag + ".Show", tif).ToString();
                                ListTimeInForce.Add(TimeInForce);
                            }
                        }
                    }
                }

                // Slot 0 is a collapsed placeholder that TimeInForceIndex overwrites with the
                // chosen entry. Selecting 1 picks the first real entry, which is then copied into
                // slot 0.
                if (ListTimeInForce.Count > 0)
                {
                    ComboBoxItem TimeInForce = new ComboBoxItem();
                    TimeInForce.FontSize = 13;
                    TimeInForce.Content = "";
                    TimeInForce.Tag = "";
                    TimeInForce.Visibility = Visibility.Collapsed;
                    ListTimeInForce.Insert(0, TimeInForce);

                    // Setting index 1 sets TimeInForceTag from the first real entry and then moves
                    // the selection to slot 0.
                    TimeInForceIndex = 1;
                }
                else
                {
                    TimeInForceIndex = -1;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region SetPositionEffectBySymbol()
        /// <summary>
        /// Rebuilds ListPositionEffect from the instrument's PositionEffect string and the
        /// exchange. It then selects the stored preference or the first entry.
        /// </summary>
        private void SetPositionEffectBySymbol()
        {
            try
            {
                // -1 before clearing makes the index setter blank the tag and reset the enable
                // flags while the list is empty.
                PositionEffectIndex = -1;
                ListPositionEffect.Clear();

                // The PositionEffect string is split on ';'. "A"/"AC" add the auto entries, "O"
                // adds open and "C" adds close, while an empty string counts as both open and
                // close.
                string positionEffect = TCoreAPI.Util.GetInstrumentInfo(Symbol).PositionEffect;
                // For example, "A;O;C" on a symbol outside SHFE and INE gives tags 4, 401, 0 and
                // 1, while "O" alone gives only tag 0.
                string[] splits = positionEffect.Split(';');

                ComboBoxItem PositionEffect = null;

                if (splits.Contains("A") || splits.Contains("AC"))
                {
                    PositionEffect = new ComboBoxItem();
                    PositionEffect.FontSize = 13;
                    PositionEffect.Tag = "4";
                    PositionEffect.Content = I4Framework.Func.GetResource("PositionEffect.k" + PositionEffect.Tag, "自动").ToString();
                    ListPositionEffect.Add(PositionEffect);

                    PositionEffect = new ComboBoxItem();
                    PositionEffect.FontSize = 13;
                    PositionEffect.Tag = "401";
                    PositionEffect.Content = I4Framework.Func.GetResource("PositionEffect.k" + PositionEffect.Tag, "自动 (指定卖开)").ToString();
                    ListPositionEffect.Add(PositionEffect);

                    // Tag 5 is added only when closing is allowed, and only for SHFE and INE
                    // symbols.
                    if (splits.Contains("C") || positionEffect == "")
                    {
                        // On these exchanges, closing is split into close-today and
                        // close-yesterday, and an auto mode that closes yesterday's position first
                        // is added.
                        if (Symbol.Contains(".SHFE.") || Symbol.Contains(".INE."))
                        {
                            PositionEffect = new ComboBoxItem();
                            PositionEffect.FontSize = 13;
                            PositionEffect.Tag = "5";
                            PositionEffect.Content = I4Framework.Func.GetResource("PositionEffect.k" + PositionEffect.Tag, "自动 (先平昨再开仓)").ToString();
                            ListPositionEffect.Add(PositionEffect);
                        }
                    }
                }
                if (splits.Contains("O") || positionEffect == "")
                {
                    PositionEffect = new ComboBoxItem();
                    PositionEffect.FontSize = 13;
                    PositionEffect.Tag = "0";
                    PositionEffect.Content = I4Framework.Func.GetResource("PositionEffect.k" + PositionEffect.Tag, "开仓").ToString();
                    ListPositionEffect.Add(PositionEffect);
                }
                if (splits.Contains("C") || positionEffect == "")
                {
                    // SHFE and INE symbols get separate close entries, tags 2 and 3, instead of
                    // the single close entry, tag 1.
                    if (Symbol.Contains(".SHFE.") || Symbol.Contains(".INE."))
                    {
                        PositionEffect = new ComboBoxItem();
                        PositionEffect.FontSize = 13;
                        PositionEffect.Tag = "2";
                        PositionEffect.Content = I4Framework.Func.GetResource("PositionEffect.k" + PositionEffect.Tag, "平今").ToString();
                        ListPositionEffect.Add(PositionEffect);

                        PositionEffect = new ComboBoxItem();
                        PositionEffect.FontSize = 13;
                        PositionEffect.Tag = "3";
                        PositionEffect.Content = I4Framework.Func.GetResource("PositionEffect.k" + PositionEffect.Tag, "平昨").ToString();
                        ListPositionEffect.Add(PositionEffect);

                    }
                    else
                    {
                        PositionEffect = new ComboBoxItem();
                        PositionEffect.FontSize = 13;
                        PositionEffect.Tag = "1";
                        PositionEffect.Content = I4Framework.Func.GetResource("PositionEffect.k" + PositionEffect.Tag, "平仓").ToString();
                        ListPositionEffect.Add(PositionEffect);
                    }
                }

                // Covered open and covered close (tags 10, 11) are offered only for call options
                // on these two exchanges.
                if (Symbol.StartsWith("TC.O.SSE.") || Symbol.StartsWith("TC.O.SZSE."))
                {
                    if (Symbol.Contains(".C."))
                    {
                        PositionEffect = new ComboBoxItem();
                        PositionEffect.FontSize = 13;
                        PositionEffect.Tag = "10";
                        PositionEffect.Content = I4Framework.Func.GetResource("PositionEffect.k" + PositionEffect.Tag, "备兑开仓").ToString();
                        ListPositionEffect.Add(PositionEffect);

                        PositionEffect = new ComboBoxItem();
                        PositionEffect.FontSize = 13;
                        PositionEffect.Tag = "11";
                        PositionEffect.Content = I4Framework.Func.GetResource("PositionEffect.k" + PositionEffect.Tag, "备兑平仓").ToString();
                        ListPositionEffect.Add(PositionEffect);
                    }
                }

                // A stored POSITION_EFFECT preference picks the default entry. An empty preference
                // picks the first entry.
                string posi_setting = TCoreAPI.Util.GetTradePreferenceSetting(Symbol).POSITION_EFFECT;
                if (string.IsNullOrEmpty(posi_setting))
                {
                    if (ListPositionEffect.Count > 0)
                    {
                        PositionEffectIndex = 0;
                    }
                    else
                    {
                        PositionEffectIndex = -1;
                    }
                }
                else
                {
                    string key = "";

                    // Maps the preference code to a list tag, for example "3" → open (tag "0").
                    // Codes not listed, or tags missing from the list, fall back to the first
                    // entry below.
                    switch (posi_setting)
                    {
                        case "0":
                            key = "401";
                            break;
                        case "1":
                            key = "4";
                            break;
                        case "2":
                            key = "5";
                            break;
                        case "3":
                            key = "0";
                            break;
                        case "4":
                            key = "1";
                            break;
                        case "5":
                            key = "2";
                            break;
                        case "6":
                            key = "3";
                            break;
                    }

                    // If the mapped tag is not in the list, the index stays -1, and the check
                    // below falls back to the first entry.
                    foreach (var item in ListPositionEffect)
                    {
                        if (item.Tag.ToString() == key)
                        {
                            PositionEffectIndex = ListPositionEffect.IndexOf(item);
                            break;
                        }
                    }
                }

                if (PositionEffectIndex == -1)
                {
                    if (ListPositionEffect.Count > 0)
                    {
                        PositionEffectIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region ChangeQty(int direction)
        /// <summary>
        /// Steps Qty by QtyIncrement: 1 steps up, -1 steps down, and any other value only applies
        /// the floor.
        /// </summary>
        public void ChangeQty(int direction)
        {
            try
            {
                if (direction == 1)
                {
                    Qty = Qty + QtyIncrement;
                }
                else if (direction == -1)
                {
                    Qty = Qty - QtyIncrement;
                }

                // The quantity never drops below 1. For example, with Qty 1 and increment 100,
                // pressing down gives 1, not -99.
                if (Qty <= 0)
                {
                    Qty = 1;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region ChangePrice(int direction)
        /// <summary>
        /// Steps Price by one tick of the instrument's tick size. Errors are written to the trace,
        /// not rethrown.
        /// </summary>
        public void ChangePrice(int direction)
        {
            try
            {
                // With no price yet, TAS steps from 0, while other symbols step from the reference
                // price and do nothing if that is unknown too.
                if( IsTAS)
                {
                    if (Price == long.MinValue)
                    {
                        Price = 0;
                    }
                }
                else
                {
                    if (Price == long.MinValue)
                    {
                        Price = ReferencePrice;
                    }
                    if (Price == long.MinValue)
                    {
                        return;
                    }
                }

                string sTickSize = TCoreAPI.Util.GetInstrumentInfo(Symbol).TickSize;
                decimal dTickSize = 0;

                // The tick size is scaled to the same 10^10 units as Price. For example, "0.2"
                // becomes 2000000000. An unparsable tick size leaves the price unchanged.
                if (Decimal.TryParse(sTickSize, out dTickSize))
                {
                    dTickSize *= 10000000000M;

                    if (direction == 1)
                    {
                        Price = Price + (long)dTickSize;
                    }
                    else if (direction == -1)
                    {
                        Price = Price - (long)dTickSize;
                    }
                }

                if (IsTAS)
                {
                    if (PriceUpLimit != long.MinValue && PriceDnLimit != long.MinValue)
                    {
                        Price = Math.Min(Price, PriceUpLimit);
                        Price = Math.Max(Price, PriceDnLimit);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region ChangePrice2(int direction)
        /// <summary>
        /// Steps Price2 by one tick. Unlike ChangePrice, it has no TAS case and no clamp.
        /// </summary>
        public void ChangePrice2(int direction)
        {
            try
            { 
                if (Price2 == long.MinValue)
                {
                    Price2 = ReferencePrice;
                }

                if (Price2 == long.MinValue)
                {
                    return;
                }

                string sTickSize = TCoreAPI.Util.GetInstrumentInfo(Symbol).TickSize;
                decimal dTickSize = 0;

                if (Decimal.TryParse(sTickSize, out dTickSize))
                {
                    dTickSize *= 10000000000M;

                    if (direction == 1)
                    {
                        Price2 = Price2 + (long)dTickSize;
                    }
                    else if (direction == -1)
                    {
                        Price2 = Price2 - (long)dTickSize;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region ChangePrice3(int direction)
        /// <summary>
        /// Steps the protect price Price3 by one tick, the same way ChangePrice2 steps Price2.
        /// </summary>
        public void ChangePrice3(int direction)
        {
            try
            {
                if (Price3 == long.MinValue)
                {
                    Price3 = ReferencePrice;
                }

                if (Price3 == long.MinValue)
                {
                    return;
                }

                string sTickSize = TCoreAPI.Util.GetInstrumentInfo(Symbol).TickSize;
                decimal dTickSize = 0;

                if (Decimal.TryParse(sTickSize, out dTickSize))
                {
                    dTickSize *= 10000000000M;

                    if (direction == 1)
                    {
                        Price3 = Price3 + (long)dTickSize;
                    }
                    else if (direction == -1)
                    {
                        Price3 = Price3 - (long)dTickSize;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region SetPrice(int price_type)
        /// <summary>
        /// 0 takes the bid, 1 the last trade and 2 the ask. Any other value keeps Price unchanged
        /// and still copies it into the other two prices.
        /// </summary>
        public void SetPrice(int price_type)
        {
            try
            {
                if (price_type == 0)
                {
                    Price = Bid;
                }
                else if (price_type == 1)
                {
                    Price = TradingPrice;
                }
                else if (price_type == 2)
                {
                    Price = Ask;
                }

                // Picking a quote price also sets the stop/touch price and the protect price to
                // the same value.
                Price2 = Price;
                Price3 = Price;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region NewOrder(int Side)
        /// <summary>
        /// Builds and sends one order from the ticket; Side 1 buys and 2 sells. The steps run in
        /// order: field checks, OrderData fields, book checks, price fields, group rows, price
        /// warnings, the covered check, market-order text, the confirm window, and then sending or
        /// parking for the trade-cost check. Any return before the end sends nothing.
        /// </summary>
        public void NewOrder(int Side)
        {
            try
            {

                // Each precondition failure only logs and returns, with no dialog shown to the
                // user.
                if (string.IsNullOrEmpty(Symbol))
                {
                    commonLogs.Debug("[NewOrder] Symbol error");
                    return;
                }

                if (SelectTradingAccount == null)
                {
                    commonLogs.Debug("[NewOrder] SelectTradingAccount error");
                    return;
                }

                if (string.IsNullOrEmpty(OrderTypeTag))
                {
                    commonLogs.Debug("[NewOrder] OrderTypeTag error");
                    return;
                }

                if (string.IsNullOrEmpty(TimeInForceTag))
                {
                    commonLogs.Debug("[NewOrder] TimeInForceTag error");
                    return;
                }

                if (string.IsNullOrEmpty(PositionEffectTag))
                {
                    commonLogs.Debug("[NewOrder] PositionEffectTag error ");
                    return;
                }

                // UserKey3 marks orders that come from this ticket. CloseNetPosition passes the
                // same value.
                OrderData data = new OrderData();
                data.UserKey3 = "OrderTicketView";
                data.Symbol = Symbol;
                // A symbol with none of these prefixes keeps OrderData's default SymbolType.
                if (data.Symbol.StartsWith("TC.S"))
                {
                    data.SymbolType = SymbolType.Stock;
                }
                else if (data.Symbol.StartsWith("TC.F"))
                {
                    data.SymbolType = SymbolType.Futures;
                }
                else if (data.Symbol.StartsWith("TC.O"))
                {
                    data.SymbolType = SymbolType.Option;
                }
                data.BrokerId = SelectTradingAccount.BrokerId;
                data.AccountId = SelectTradingAccount.AccountId;
                // For a group, OrderQty still holds Qty. Each sub-account's amount travels in
                // SubAcctOrder.
                data.OrderQty = Qty;

                if (Side == 1)
                {
                    data.BSType = BSType.Buy;
                }
                else if (Side == 2)
                {
                    data.BSType = BSType.Sell;
                }
                else
                {
                    commonLogs.Debug("[NewOrder] Side error");
                    return;
                }

                // The tag numbers match the ones assigned in SetTimeInForceByOrderType. An unknown
                // tag leaves the OrderData default.
                if (TimeInForceTag == "1")
                {
                    data.TimeInForce = TimeInForce.ROD;
                }
                else if (TimeInForceTag == "2")
                {
                    data.TimeInForce = TimeInForce.IOC;
                }
                else if (TimeInForceTag == "3")
                {
                    data.TimeInForce = TimeInForce.FOK;
                }
                else if (TimeInForceTag == "4")
                {
                    data.TimeInForce = TimeInForce.GTC;
                }
                else if (TimeInForceTag == "5")
                {
                    data.TimeInForce = TimeInForce.GTD;
                }
                else if (TimeInForceTag == "6")
                {
                    data.TimeInForce = TimeInForce.OPG;
                }
                else if (TimeInForceTag == "7")
                {
                    data.TimeInForce = TimeInForce.GIS;
                }
                else if (TimeInForceTag == "8")
                {
                    data.TimeInForce = TimeInForce.TimeAuctionDay;
                }

                // These tags match the ones built in SetPositionEffectBySymbol. An unmatched tag
                // keeps OrderData's default.
                if (PositionEffectTag == "0")
                {
                    data.OpenClose = OpenCloseType.Open;
                }
                else if (PositionEffectTag == "1")
                {
                    data.OpenClose = OpenCloseType.Close;
                }
                else if (PositionEffectTag == "2")
                {
                    data.OpenClose = OpenCloseType.CloseToday;
                }
                else if (PositionEffectTag == "3")
                {
                    data.OpenClose = OpenCloseType.CloseYesterday;
                }
                else if (PositionEffectTag == "4")
                {
                    data.OpenClose = OpenCloseType.Auto;
                }
                else if (PositionEffectTag == "401")
                {
                    data.OpenClose = OpenCloseType.AutoZ;
                }
                else if (PositionEffectTag == "5")
                {
                    data.OpenClose = OpenCloseType.AutoCloseFirst;
                }
                else if (PositionEffectTag == "10")
                {
                    data.OpenClose = OpenCloseType.CoverOpen;
                }
                else if (PositionEffectTag == "11")
                {
                    data.OpenClose = OpenCloseType.CoverClose;
                }


                // Price checks against the book run only when both bid and ask are positive.
                // Without a two-sided quote the order goes through unchecked.
                if ( Bid > 0 && Ask > 0)
                {
                    // Stop-type tags: the stop price from PriceString2 must not be better than the
                    // opposite quote. A buy stop needs to be at or above the ask, and a sell stop
                    // at or below the bid.
                    int[] aryOrdTypeTag = { 3, 4, 5, 6, 12, 13, 300, 400 };
                    int ordTypeTag = 0;
                    // For example, a buy stop at 12.3 with the ask at 12.5 is rejected, because
                    // the stop is below the ask.
                    if (int.TryParse(OrderTypeTag, out ordTypeTag) && aryOrdTypeTag.Contains(ordTypeTag))
                    {
                        // The display string is converted to trade units and compared directly
                        // with the scaled Bid and Ask.
                        long iPrice3 = TCoreAPI.Util.ConvertToTrade(Symbol, PriceString2);
                        if (Side == 1)
                        {
                            if (iPrice3 < Ask)
                            {
                                // Each rejection shows a dialog with a single button and ends
                                // without sending.
                                DialogWindow diaWindow = new DialogWindow(false);
                                diaWindow.txtBlock1.Text = I4Framework.Func.GetResource("NewOrderBox.k53", "停损价格 需大于等于 对手价").ToString();
                                diaWindow.Owner = Window.GetWindow(view);
                                diaWindow.btn_no.Visibility = Visibility.Collapsed;
                                diaWindow.ShowDialog();
                                return;
                            }
                        }
                        else if (Side == 2)
                        {
                            if (iPrice3 > Bid)
                            {
                                DialogWindow diaWindow = new DialogWindow(false);
                                diaWindow.txtBlock1.Text = I4Framework.Func.GetResource("NewOrderBox.k54", "停损价格 需小于等于 对手价").ToString();
                                diaWindow.Owner = Window.GetWindow(view);
                                diaWindow.btn_no.Visibility = Visibility.Collapsed;
                                diaWindow.ShowDialog();
                                return;
                            }
                        }
                    }
                    // ordTypeTag is still 0 when OrderTypeTag does not parse, so the touch and
                    // limit checks below simply do not match.
                    if (new int[] { 7, 8 }.Contains(ordTypeTag))
                    {
                        // For MIT (tag 7) the touch price is PriceString, and for LIT (tag 8)
                        // it is PriceString2.
                        long iPrice2 = TCoreAPI.Util.ConvertToTrade(Symbol, ordTypeTag == 7 ? PriceString : PriceString2);
                        if (Side == 1)
                        {
                            if (iPrice2 > Ask)
                            {
                                DialogWindow diaWindow = new DialogWindow(false);
                                diaWindow.txtBlock1.Text = I4Framework.Func.GetResource("NewOrderBox.k55", "触价价格 需小于等于 对手价").ToString();
                                diaWindow.Owner = Window.GetWindow(view);
                                diaWindow.btn_no.Visibility = Visibility.Collapsed;
                                diaWindow.ShowDialog();
                                return;
                            }
                        }
                        else if (Side == 2)
                        {
                            if (iPrice2 < Bid)
                            {
                                DialogWindow diaWindow = new DialogWindow(false);
                                diaWindow.txtBlock1.Text = I4Framework.Func.GetResource("NewOrderBox.k56", "触价价格 需大于等于 对手价").ToString();
                                diaWindow.Owner = Window.GetWindow(view);
                                diaWindow.btn_no.Visibility = Visibility.Collapsed;
                                diaWindow.ShowDialog();
                                return;
                            }
                        }
                    }
                    // For stop-limit and touch-limit, a buy limit price must be at or above the
                    // trigger and a sell limit price at or below it.
                    if (new int[] { 4, 6, 8, 13 }.Contains(ordTypeTag))
                    {
                        long iPrice2 = TCoreAPI.Util.ConvertToTrade(Symbol, PriceString2);
                        long iPrice = TCoreAPI.Util.ConvertToTrade(Symbol, PriceString);
                        if (Side == 1)
                        {
                            if (iPrice < iPrice2)
                            {
                                DialogWindow diaWindow = new DialogWindow(false);
                                if (ordTypeTag == 4)
                                {
                                    diaWindow.txtBlock1.Text = I4Framework.Func.GetResource("NewOrderBox.k57", "限价价格 需大于等于 停损价").ToString();
                                }
                                else
                                {
                                    diaWindow.txtBlock1.Text = I4Framework.Func.GetResource("NewOrderBox.k59", "限价价格 需大于等于 触价").ToString();

                                }

                                diaWindow.Owner = Window.GetWindow(view);
                                diaWindow.btn_no.Visibility = Visibility.Collapsed;
                                diaWindow.ShowDialog();
                                return;
                            }
                        }
                        else if (Side == 2)
                        {
                            if (iPrice > iPrice2)
                            {
                                DialogWindow diaWindow = new DialogWindow(false);
                                if (ordTypeTag == 4)
                                {
                                    diaWindow.txtBlock1.Text = I4Framework.Func.GetResource("NewOrderBox.k58", "限价价格 需小于等于 停损价").ToString();
                                }
                                else
                                {
                                    diaWindow.txtBlock1.Text = I4Framework.Func.GetResource("NewOrderBox.k60", "限价价格 需小于等于 触价").ToString();

                                }

                                diaWindow.Owner = Window.GetWindow(view);
                                diaWindow.btn_no.Visibility = Visibility.Collapsed;
                                diaWindow.ShowDialog();
                                return;
                            }
                        }
                    }
                }

                // A tag without a case here leaves OrderData's default type and price fields.
                switch (OrderTypeTag)
                {
                    case "1":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Market;
                        break;
                    case "2":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Limit;
                        // Each returned "-" means the price was never filled. The order is dropped
                        // silently at that point.
                        if (string.IsNullOrEmpty(PriceString) || PriceString == "-")
                        {
                            return;
                        }
                        data.DisplayPrice = PriceString;
                        break;
                    case "3":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Stop;
                        if (string.IsNullOrEmpty(PriceString2) || PriceString2 == "-")
                        {
                            return;
                        }
                        data.StopPrice = PriceString2;
                        break;
                    case "4":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.StpLmt;
                        if (string.IsNullOrEmpty(PriceString) || PriceString == "-")
                        {
                            return;
                        }
                        data.DisplayPrice = PriceString;
                        if (string.IsNullOrEmpty(PriceString2) || PriceString2 == "-")
                        {
                            return;
                        }
                        data.StopPrice = PriceString2;
                        break;
                    // The trailing, dynamic and several other types below set only the order type.
                    // No price string from the ticket is attached to them.
                    case "5":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.TrailStop;
                        break;
                    case "6":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.TrailStpLmt;
                        break;
                    case "7":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.MIT;
                        if (string.IsNullOrEmpty(PriceString) || PriceString == "-")
                        {
                            return;
                        }
                        data.TouchPrice = PriceString;
                        data.TouchField = 1;
                        // TouchField and TouchCondition are numeric codes passed through to the
                        // order service as they stand.
                        if (data.SymbolType == SymbolType.Stock)
                        {
                            data.TouchCondition = 4;
                        }
                        else
                        {
                            if (data.BSType == BSType.Buy)
                            {
                                data.TouchCondition = 4;
                            }
                            else
                            {
                                data.TouchCondition = 2;
                            }
                        }
                        break;
                    case "8":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIT;
                        if (string.IsNullOrEmpty(PriceString) || PriceString == "-")
                        {
                            return;
                        }
                        data.DisplayPrice = PriceString;
                        if (string.IsNullOrEmpty(PriceString2) || PriceString2 == "-")
                        {
                            return;
                        }
                        data.TouchPrice = PriceString2;
                        data.TouchField = 1;
                        if (data.SymbolType == SymbolType.Stock)
                        {
                            data.TouchCondition = 2;
                        }
                        else
                        {
                            if (data.BSType == BSType.Buy)
                            {
                                data.TouchCondition = 4;
                            }
                            else
                            {
                                data.TouchCondition = 2;
                            }
                        }
                        break;
                    case "9":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.TLMT;
                        break;
                    case "10":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.HIT;
                        break;
                    case "11":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.JOIN;
                        break;
                    case "1099":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Limit;
                        // The synthetic HIT takes the opposite side of the book, while the
                        // synthetic JOIN below takes the trader's own side.
                        if (data.BSType == BSType.Buy)
                        {
                            data.DisplayPrice = "ASK+0T";
                        }
                        else
                        {
                            data.DisplayPrice = "BID+0T";
                        }
                        break;
                    case "1199":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Limit;
                        if (data.BSType == BSType.Buy)
                        {
                            data.DisplayPrice = "BID+0T";
                        }
                        else
                        {
                            data.DisplayPrice = "ASK+0T";
                        }
                        break;
                    case "1599":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Limit;
                        data.DisplayPrice = "MID+0T";
                        break;
                    case "12":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.DynamicTailing;
                        break;
                    case "13":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.DynamicTailingLmt;
                        break;
                    case "14":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.BestLmt;
                        break;
                    case "15":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.MidLmt;
                        break;
                    case "20":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.BST;
                        break;
                    case "21":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.BSTL;
                        break;
                    case "22":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.FiveLevelMarket;
                        break;
                    case "23":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.FiveLevelMarketToLimit;
                        break;
                    case "24":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.MarketToLimit;
                        break;
                    case "25":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.MarketWithinProtectedPrice;
                        break;
                    // LAST is sent as a limit order priced relative to the last trade.
                    case "100":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Limit;
                        data.DisplayPrice = "LAST+0T";
                        break;
                    // Tag 300 sets only the Stop type, while tag 400 requires both prices, like
                    // tag 4.
                    case "300":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Stop;
                        break;
                    case "400":
                        data.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.StpLmt;
                        if (string.IsNullOrEmpty(PriceString) || PriceString == "-")
                        {
                            return;
                        }
                        data.DisplayPrice = PriceString;
                        if (string.IsNullOrEmpty(PriceString2) || PriceString2 == "-")
                        {
                            return;
                        }
                        data.StopPrice = PriceString2;
                        break;
                }
                // Same condition as the Price3 visibility in OrderTypeIndex. The protect price
                // replaces DisplayPrice for SSE stocks.
                if (I4Framework.Func.GetAppGlobalPermanentData("EnableMarketProtectPrice", "1", false) == "1")
                {
                    if (OrderTypeTag == "22" || OrderTypeTag == "23" || OrderTypeTag == "10" || OrderTypeTag == "11")
                    {
                        if (data.Symbol.StartsWith("TC.S.SSE"))
                        {
                            if (string.IsNullOrEmpty(PriceString3) || PriceString3 == "-")
                            {
                                return;
                            }
                            data.DisplayPrice = PriceString3;
                        }
                    }
                }
                // Every sub-account is added, enabled or not. SendOrder tells the service whether
                // to use each one.
                if (SelectTradingAccount.AccountGroupType == AccountGroupType.GroupAccount)
                {
                    // accCount counts the enabled rows, and bErrorQty records an enabled row whose
                    // computed quantity is not positive.
                    int accCount = 0;
                    bool bErrorQty = false;
                    foreach (AccountData accdata in accountDatas)
                    {
                        SubAcctOrdData sao = new SubAcctOrdData();
                        sao.SendOrder = accdata.Enable;
                        sao.SubBrokerId = accdata.BrokerID;
                        sao.SubAccount = accdata.Account;

                        if ( SelectTradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.Multiplier )
                        {
                            // MultiplierType "1" takes QtyOrMultiplier and any other value takes
                            // QtyOrMultiplier2, matching the column shown by
                            // QtyOrMultiplier2Visibility.
                            if( SelectTradingAccount.MultiplierType == "1")
                            {
                                sao.QtyOrMtpl = accdata.QtyOrMultiplier;
                            }
                            else
                            {
                                sao.QtyOrMtpl = accdata.QtyOrMultiplier2;
                            }
                            // In multiplier mode, an enabled sub-account whose resulting quantity
                            // is 0 or less blocks the whole order.
                            if ( accdata.OrderQty <= 0 && accdata.Enable)
                            {
                                bErrorQty = true;
                            }
                            
                        }
                        else
                        {
                            sao.QtyOrMtpl = accdata.QtyOrMultiplier;
                        }

                        // Rows flagged ShortShell send their sell as an open, whatever position
                        // effect is chosen.
                        if (accdata.ShortShell && data.BSType == BSType.Sell)
                        {
                            sao.OpenClose = OpenCloseType.Open;
                        }

                        data.SubAcctOrder.Add(sao);

                        if (accdata.Enable)
                        {
                            accCount++;
                        }

                    }

                    // The quantity-error dialog has a single button and stops the order.
                    if(bErrorQty)
                    {
                        DialogWindow diaWindow = new DialogWindow(false);
                        diaWindow.txtBlock1.Text = I4Framework.Func.GetResource("OrderError.k-24", "下单数量错误").ToString();
                        diaWindow.Owner = Window.GetWindow(view);
                        diaWindow.btn_no.Visibility = Visibility.Collapsed;
                        diaWindow.ShowDialog();
                        return;
                    }

                    // A group with no enabled sub-account sends nothing.
                    if (accCount == 0)
                    {
                        commonLogs.Debug("[NewOrder] 群組帳號 acc_count=" + accCount.ToString() + " --> 不下單");
                        return;
                    }
                }

                // Break-reference check. Only a numeric limit price with a known, positive
                // reference reaches CheckBreakRefPrice.
                decimal dTradePrice = 0;
                bool bBreakRefPrice = false;
                // Only numeric limit prices are checked. Relative prices such as "ASK+0T" fail to
                // parse and skip the check.
                if (data.OrderType == Puzzle.Predefine.Enum.Services.Order.OrderType.Limit)  // 加上限價單判斷
                {
                    if (decimal.TryParse(data.DisplayPrice, out dTradePrice))  // 檢查value 是否能轉成數字
                    {
                        if (BreakRefPrice != long.MinValue)
                        {
                            // Converts the scaled long back to a decimal price. For example,
                            // 125000000000 becomes 12.5.
                            decimal dBreakRefPrice = (decimal)BreakRefPrice / 10000000000M;

                            if (dTradePrice > 0 && dBreakRefPrice > 0)
                            {

                                // Side is passed on as 1 or 2, exactly as NewOrder received it.
                                bBreakRefPrice = TradeAPI.CheckBreakRefPrice(Symbol, dTradePrice, dBreakRefPrice, Side);
                            }

                        }
                    }
                }

                // Price-shift check. The scaled quotes are converted back to decimals for the
                // service.
                bool bOrderPriceShift = false;

                if (data.OrderType == Puzzle.Predefine.Enum.Services.Order.OrderType.Limit)  // 加上限價單判斷
                {
                    if (decimal.TryParse(data.DisplayPrice, out dTradePrice))  // 檢查value 是否能轉成數字
                    {
                        //判斷不是NaCs的大於0的才做
                        if (dTradePrice > 0)
                        {
                            // Apps whose VersionType is "MCTrader" skip the price-shift warning.
                            if (dTradePrice > 0 && I4Framework.Func.GetAppGlobalPermanentData("VersionType", "", false) != "MCTrader")
                            {
                                // For example, a TradingPrice of 125000000000 becomes 12.5.
                                decimal dTrading = (decimal)TradingPrice / 10000000000M;
                                decimal dBid = (decimal)Bid / 10000000000M;
                                decimal dAsk = (decimal)Ask / 10000000000M;
                                decimal dMid = (decimal)Mid / 10000000000M;
                                decimal dRef = (decimal)ReferencePrice / 10000000000M;

                                bOrderPriceShift = TradeAPI.CheckOrderPriceShift( data.BrokerId + "-" + data.AccountId, data.Symbol, Side, dTradePrice, dTrading, dBid, dAsk, dMid, dRef  );
                            }
                        }
                    }
                }

                // LeftDay is a field read by checkEndDataNSetPRIADJ and by the warning text, so it
                // must be set before both. -1 means unknown and suppresses the expiry warning.
                LeftDay = -1;

                try
                {
                    if (Symbol.StartsWith("TC.F.") || Symbol.StartsWith("TC.O."))
                    {
                        // Formatting and re-parsing drops the time of day, so the day count
                        // compares two midnights.
                        DateTime nowTime = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));
                        if (OrderTicket.Views.OrderTicketView.gobalSetting.QuoteType == QuoteTypeEnum.OnSimulated)
                        {
                            // In simulated quote mode, the day count uses the server date, not the
                            // local clock.
                            nowTime = System.DateTime.ParseExact(OrderTicket.Views.OrderTicketView.gobalSetting.GetServerDate(), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                        }
                        string expiredData = QuoteAPI.GetExpirationDate(Symbol);
                        // "yyyyMMdd" is reformatted to "yyyy/MM/dd" for Convert.ToDateTime. For
                        // example, "20240628" becomes "2024/06/28". Any parse failure is caught
                        // and leaves LeftDay at -1.
                        if (expiredData.Length >= 8)
                        {
                            expiredData = expiredData.Substring(0, 4) + "/" + expiredData.Substring(4, 2) + "/" + expiredData.Substring(6, 2);
                        }

                        DateTime eTime = Convert.ToDateTime(expiredData);
                        // Days counts whole days. An expiry three days after today gives 3, and a
                        // past expiry gives a negative value, which is outside the warning range.
                        LeftDay = eTime.Subtract(nowTime).Days;
                    }
                }
                catch (Exception ex)
                {
                    commonLogs.Error(this, ex);
                    LeftDay = -1;
                }

                // 0 means no warning. Any other code, or either price flag, shows one combined
                // dialog.
                int endDataNSetPRIADJ = checkEndDataNSetPRIADJ(Symbol, data.OpenClose);
                if (endDataNSetPRIADJ != 0 || bBreakRefPrice || bOrderPriceShift)
                {
                    DialogWindow diaWindow = new DialogWindow(false);
                    // The dialog's size is set here. It is widened to 380 whenever
                    // checkEndDataNSetPRIADJ returned a non-zero code.
                    diaWindow.SizeToContent = SizeToContent.Height;
                    diaWindow.Height = 300;
                    diaWindow.Width = 350;
                    diaWindow.checkBox.Visibility = System.Windows.Visibility.Collapsed;
                    Window win = Window.GetWindow(view);
                    if (win != null)
                    {
                        diaWindow.Owner = win;
                    }
                    else
                    {
                        // Falls back to the main window as owner when the view is not inside a
                        // window.
                        diaWindow.Owner = Application.Current.MainWindow;
                    }
                    diaWindow.txtBlock1.Margin = new Thickness(20, 20, 20, 20);
                    diaWindow.txtBlock1.Text = EndDataNSetPRIADJString(Symbol, endDataNSetPRIADJ, bBreakRefPrice, bOrderPriceShift);
                    if (endDataNSetPRIADJ != 0)  //到期
                    {
                        diaWindow.Width = 380;
                    }

                    diaWindow.ShowDialog();
                    // Only an explicit No cancels. Closing the dialog without a result continues
                    // the order.
                    if (diaWindow.DialogResult.HasValue && diaWindow.DialogResult == false)
                    {
                        return;
                    }
                }

                // A covered open on SSE warns when the underlying needed exceeds the unlockable
                // quantity. Needed = (option point value ÷ underlying point value) × order
                // quantity. For example, 10000 ÷ 1 × 3 = 30000.
                if (data.OpenClose == OpenCloseType.CoverOpen && Symbol.Contains(".SSE."))
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[NewOrder] 备兑开仓 PositionEffect=10 " + Symbol_Underlying + " 最大可解锁=" + enable_cover_qty_underlying);
                    // -1 means the unlockable quantity is unknown, and the check is skipped.
                    if (enable_cover_qty_underlying >= 0)
                    {
                        
                        string point_value = TCoreAPI.Util.GetInstrumentInfo( Symbol ).PointValue;
                        string point_value_underlying = TCoreAPI.Util.GetInstrumentInfo( Symbol_Underlying ).PointValue;

                        decimal sym_pv = 0;
                        decimal und_pv = 0;

                        // A failed parse leaves 0, which keeps and_qty at -1 and skips the
                        // warning.
                        decimal.TryParse( point_value, out sym_pv );
                        decimal.TryParse( point_value_underlying, out und_pv );

                        int and_qty = -1;
                        if( sym_pv > 0 && und_pv > 0 )
                        {
                            // The division truncates. For example, 10000 ÷ 3 gives 3333.
                            and_qty = (int)( sym_pv / und_pv );
                        }

                        if( and_qty > 0 ){
                            and_qty *= data.OrderQty;
                        }
                        

                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[NewOrder] " + Symbol + " PointValue=" + point_value +" "+Symbol_Underlying + " PointValue=" + point_value_underlying);

                        // For example, 30000 needed against 20000 unlockable shows the warning.
                        if ( and_qty>0 && and_qty > enable_cover_qty_underlying )
                        {
                            DialogWindow diaWindow = new DialogWindow(false);
                            diaWindow.SizeToContent = SizeToContent.Manual;
                            diaWindow.Height = 200;
                            diaWindow.Width = 350;
                            diaWindow.checkBox.Visibility = System.Windows.Visibility.Collapsed;
                            Window win = Window.GetWindow(view);
                            if (win != null)
                            {
                                diaWindow.Owner = win;
                            }
                            else
                            {
                                diaWindow.Owner = Application.Current.MainWindow;
                            }
                            
                            diaWindow.txtBlock1.Text = I4Framework.Func.GetResource("OrderTicket.Msg.8", "您的标的券数量不足，请补足锁定或先平仓，是否继续下单？").ToString();

                            diaWindow.ShowDialog();
                            if (diaWindow.DialogResult.HasValue && diaWindow.DialogResult == false)
                            {
                                return;
                            }
                        }
                    }
                }


                // Stays empty unless DoCheckTradeCost returns an id below.
                string txid = "";

                // A sell with trade-cost checking gets a txid here. The send is then deferred
                // until ContinueSendOrder or the timeout below.
                if (view.CheckTradeCost == "1")
                {
                    // Only sells are checked for trade cost. Buys continue without a txid.
                    if (data.BSType == BSType.Sell)
                    {
                        txid = TradeAPI.DoCheckTradeCost(data);
                    }
                }

                // After this check passes, UserKey1 marks the order so the service does not repeat
                // the check.
                if (TradeAPI.GetNoMktTransByOrderMatrix(data) == false)
                {
                    return;
                }

                data.UserKey1 = "DoNotGetNoMktTransByOrderMatrix";

                string doNMarketTrans = "";
                // When sending a market order, warn client that this account has no market trans.
                if (data.OrderType == Puzzle.Predefine.Enum.Services.Order.OrderType.Market)
                {
                    // A non-empty reply is parsed as a JSON object, and only its MarketOrderType
                    // field is used.
                    string resultStr = TradeAPI.GetNoMarketTrans(data.BrokerId + "-" + data.AccountId, data.Symbol);
                    if (!string.IsNullOrEmpty(resultStr))
                    {
                        try
                        {
                            // Only used to name the account's substitute market-order type in the
                            // confirm window. Any parse failure leaves the text empty.
                            Newtonsoft.Json.Linq.JObject result = Newtonsoft.Json.JsonConvert.DeserializeObject(resultStr) as Newtonsoft.Json.Linq.JObject;
                            string MarketOrderType = "";
                            if (result["MarketOrderType"] != null)
                            {
                                MarketOrderType = result["MarketOrderType"].ToString();
                            }
                            int MordType = 0;
                            if (!string.IsNullOrEmpty(MarketOrderType) && int.TryParse(MarketOrderType, out MordType))
                            {
                                doNMarketTrans = TCoreAPI.Util.GetOrderTypeTextChinese(MordType);
                            }
                        }
                        catch (Exception)
                        {
                            // leave it empty if failed to get result from GetOrderTypeTextChinese()
                        }
                    }
                }
                try
                {
                    // Reads the user setting file. A missing entry reads as "1", so the confirm
                    // window is shown by default.
                    string settingValue = TCoreAPI.Util.ReadString("OrderTicket", "ShowOrderConfirmWindow", "1", OrderTicket.Views.OrderTicketView.user_setting_file, "utf-8", 1024);
                    if (settingValue == "1")
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[NewOrder] ShowOrderConfirmWindow=" + settingValue);

                        string bsStr = "";

                        if (data.BSType == BSType.Buy)
                        {
                            bsStr = I4Framework.Func.GetResource("OrderTicket.k08", "买入").ToString();
                        }
                        else
                        {
                            bsStr = I4Framework.Func.GetResource("OrderTicket.k09", "卖出").ToString();
                        }


                        // The confirm window shows readable text. A non-numeric price, such as a
                        // relative or market price, is shown as the order-type name.
                        string posiEffectStr = ListPositionEffect[PositionEffectIndex].Content.ToString();
                        string priceStr = "";
                        decimal dConfirmWindowPrice = 0;
                        if (decimal.TryParse(data.DisplayPrice, out dConfirmWindowPrice))
                        {
                            priceStr = data.DisplayPrice;
                        }
                        else if (!string.IsNullOrEmpty(doNMarketTrans))
                        {
                            priceStr = doNMarketTrans;
                        }
                        else
                        {
                            // For example, a market order without substitute text shows the order
                            // type's display name in place of a price.
                            priceStr = ListOrderType[OrderTypeIndex].Content.ToString();
                        }

                        string stopPriceStr = "";
                        if (decimal.TryParse(data.StopPrice, out dConfirmWindowPrice))
                        {
                            stopPriceStr = data.StopPrice;
                        }
                        else
                        {
                            stopPriceStr = ListOrderType[OrderTypeIndex].Content.ToString();
                        }

                        string touchPriceStr = "";
                        if (decimal.TryParse(data.TouchPrice, out dConfirmWindowPrice))
                        {
                            touchPriceStr = data.TouchPrice;
                        }
                        else
                        {
                            touchPriceStr = ListOrderType[OrderTypeIndex].Content.ToString();
                        }

                        // A group shows the sum over enabled sub-accounts, the same as TotalQty.
                        int qtyStr = 0;
                        if (SelectTradingAccount.AccountGroupType == AccountGroupType.GroupAccount)
                        {
                            foreach (AccountData accdata in accountDatas)
                            {
                                if (accdata.Enable)
                                {
                                    qtyStr += accdata.OrderQty;
                                }
                            }
                        }
                        else
                        {
                            qtyStr = data.OrderQty;
                        }
                        OrderConfirmWindow orderConfirmWindow = new OrderConfirmWindow(SelectTradingAccount, data.Symbol, bsStr, posiEffectStr, priceStr, stopPriceStr, touchPriceStr, qtyStr, view);

                        // The stop or touch columns of the confirm window are opened, at 20 pixels
                        // plus a star column, only while Price2 is visible.
                        if (Price2Visibility == System.Windows.Visibility.Visible)
                        {
                            if (OrderTypeTag == "4" || OrderTypeTag == "400")
                            {
                                orderConfirmWindow.col_stopPrice1.Width = new System.Windows.GridLength(20.0, System.Windows.GridUnitType.Pixel);
                                orderConfirmWindow.col_stopPrice2.Width = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star);
                            }
                            else
                            {
                                orderConfirmWindow.col_touchPrice1.Width = new System.Windows.GridLength(20.0, System.Windows.GridUnitType.Pixel);
                                orderConfirmWindow.col_touchPrice2.Width = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star);
                            }

                        }

                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[NewOrder] OrderConfirmWindow ShowDialog...");
                        orderConfirmWindow.ShowDialog();
                        // An explicit No cancels. An exception while building the window is
                        // logged and cancels too, so no unconfirmed order goes out.
                        if (orderConfirmWindow.DialogResult.HasValue && orderConfirmWindow.DialogResult == false)
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[NewOrder] OrderConfirmWindow DialogResult=false --> return");
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                    return;
                }
                // check trade cost
                if (!string.IsNullOrEmpty(txid))
                {
                    // The ticket is disabled while the order is parked. ContinueSendOrder or the
                    // timeout dialog enables it again.
                    LoadingVisibility = Visibility.Visible;

                    view.IsEnabled = false;

                    // The order is parked under its txid. ContinueSendOrder sends it once the cost
                    // reply arrives, or the 5 s one-shot timer asks the user.
                    dict_orderData[txid] = data;
                    // A due time of 5000 ms and a period of 0 make the timer fire once.
                    Timer timer = new Timer(new TimerCallback(CheckTradeCostTimeout), txid, 5000, 0);
                    dict_timer[txid] = timer;

                    return;
                }

                // Without a trade-cost txid, the order is sent at once.
                TradeAPI.SendOrder(data);

                commonLogs.Debug(this, "[NewOrder] SendOrder Symbol=" + data.Symbol + " BrokerId=" + data.BrokerId + " AccountId=" + data.AccountId + " OrderQty=" + data.OrderQty +
                    " BSType=" + data.BSType + " OrderType=" + data.OrderType + " TimeInForce=" + data.TimeInForce + " OpenClose=" + data.OpenClose + " DisplayPrice=" + data.DisplayPrice +
                    " StopPrice=" + data.StopPrice + " StopLossPrice=" + data.StopLossPrice + " TakeProfitPrice=" + data.TakeProfitPrice
                    );
                SendStatisticsData("Order");

            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. UI work is marshalled to the dispatcher and this thread
        /// waits for the user's answer.
        /// </summary>
        private void CheckTradeCostTimeout(object state)
        {
            try
            {
                // LoadingVisibility is set on the timer thread, before the dialog is queued.
                LoadingVisibility = Visibility.Collapsed;

                string id = state.ToString();
                // Wait blocks the timer thread until the user has answered the dialog.
                view.Dispatcher.BeginInvoke(new ThreadStart(delegate
                {
                    view.IsEnabled = true;

                    DialogWindow diaWindow = new DialogWindow(false);
                    diaWindow.txtBlock1.Text = I4Framework.Func.GetResource("OrderTicket.CheckTradeCostTimeout", "检查交易成本逾时，是否继续下单？").ToString();
                    diaWindow.Owner = Window.GetWindow(view);
                    diaWindow.ShowDialog();
                    // Yes sends the parked order. ContinueSendOrder then disposes this timer and
                    // removes it from dict_timer.
                    if (diaWindow.DialogResult.HasValue && diaWindow.DialogResult == true)
                    {
                        ContinueSendOrder(id);
                        return;
                    }

                    // Declining drops the parked order. The timer entry remains in dict_timer.
                    dict_orderData.Remove(id);

                    return;

                }), DispatcherPriority.Normal).Wait();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Must run on the UI thread, since it sets view.IsEnabled. An unknown id does nothing
        /// apart from re-enabling the ticket.
        /// </summary>
        public void ContinueSendOrder( string id )
        {
            // The timer is disposed first so a late timeout cannot ask about an order already
            // sent.
            if (dict_timer.TryGetValue(id, out Timer timer))
            {
                if (timer != null)
                {
                    timer.Dispose();
                }
                dict_timer.Remove(id);
            }
            
            LoadingVisibility = Visibility.Collapsed;

            view.IsEnabled = true;

            // The entry is removed before sending, so a second call with the same id sends
            // nothing.
            if (dict_orderData.TryGetValue(id, out OrderData orderData))
            {
                dict_orderData.Remove(id);
                TradeAPI.SendOrder(orderData);

                commonLogs.Debug(this, "[ContinueSendOrder] SendOrder Symbol=" + orderData.Symbol + " BrokerId=" + orderData.BrokerId + " AccountId=" + orderData.AccountId + " OrderQty=" + orderData.OrderQty +
                    " BSType=" + orderData.BSType + " OrderType=" + orderData.OrderType + " TimeInForce=" + orderData.TimeInForce + " OpenClose=" + orderData.OpenClose + " DisplayPrice=" + orderData.DisplayPrice +
                    " StopPrice=" + orderData.StopPrice + " StopLossPrice=" + orderData.StopLossPrice + " TakeProfitPrice=" + orderData.TakeProfitPrice
                    );
                SendStatisticsData("Order");
           }

        }

        /// <summary>
        /// Returns a warning code that combines three conditions: near expiry (E), contract
        /// adjusted (A) and far out of the money (D). 7=E+A+D, 5=A+D, 1=E+A, 6=E+D, 2=E, 3=A, 4=D,
        /// 0=none. Closing effects always return 0.
        /// </summary>
        private int checkEndDataNSetPRIADJ(string symbol, OpenCloseType openClose)
        {
            // double.MinValue is only a starting value. Every branch below replaces it.
            double delta = double.MinValue;   

            // An option with no Delta yet gets the full value (1, or 100 in percent display), so
            // it never counts as far out of the money.
            if (symbol.StartsWith("TC.O."))
            {
                //VIP下单時，Delta欄位為空的解決辦法
                if (!double.TryParse(Delta, out delta))
                {
                    delta = double.MinValue;
                    if (OrderTicket.Views.OrderTicketView.gobalSetting.DeltaDisplayType == 1)
                    {
                        delta = 100;
                    }
                    else
                    {
                        delta = 1;
                    }
                }
                //VIP下单時，Delta欄位為空的解決辦法

            }
            else //TC.S AND TC.F
            {
                // Stocks and futures get the full delta, so they never trigger the
                // far-out-of-the-money warning.
                if (OrderTicket.Views.OrderTicketView.gobalSetting.DeltaDisplayType == 1)
                {
                    delta = 100;
                }
                else
                {
                    delta = 1;
                }
            }


            // In percent display mode, delta is rescaled to a fraction. For example, 4 becomes
            // 0.04, which is within MinDelta 0.05.
            if (OrderTicket.Views.OrderTicketView.gobalSetting.DeltaDisplayType == 1)
            {
                delta = delta / 100;
            }

            int result = 0;

            bool bHasSetPRIADJ = false;
            // The adjustment flag counts only for SSE and SZSE, taken from the third dotted part
            // of the symbol.
            if (!string.IsNullOrEmpty(TCoreAPI.Util.GetInstrumentInfo(symbol).SetPRIADJ))
            {
                string economicsCategory="";
                string[] splits = symbol.Split('.');
                if (splits.Length > 2)
                {
                    economicsCategory = splits[2];
                }
                // For example, a symbol whose third dotted part is SSE counts. For any other
                // exchange the flag is ignored.
                if(economicsCategory=="SSE"||economicsCategory=="SZSE")
                {
                    bHasSetPRIADJ = true;
                }


            }

            switch (openClose)
            {
                case OpenCloseType.Close:
                case OpenCloseType.CloseToday:
                case OpenCloseType.CloseYesterday:
                case OpenCloseType.CoverClose:
                    result = 0;
                    break;
                default:
                    // Near expiry means 0–6 days left. TC.F2. symbols never get the expiry
                    // warning.
                    if (Math.Abs(delta) <= MinDelta && bHasSetPRIADJ && LeftDay <= MinLeftDay && LeftDay >= 0 && !symbol.Contains("TC.F2."))
                    {
                        // The checks run from the most conditions to the fewest. For example,
                        // delta 0.03, an adjusted SSE contract and 3 days left give 7, and the
                        // same case without the adjustment gives 6.
                        result = 7;
                    }
                    else if (Math.Abs(delta) <= MinDelta  && bHasSetPRIADJ)
                    {
                        result = 5;
                    }
                    else if (bHasSetPRIADJ && LeftDay <= MinLeftDay && LeftDay >= 0 && !symbol.Contains("TC.F2."))
                    {
                        result = 1;
                    }

                    else if (Math.Abs(delta) <= MinDelta && LeftDay <= MinLeftDay && LeftDay >= 0 && !symbol.Contains("TC.F2."))
                    {
                        result = 6;
                    }
                    else if (LeftDay <= MinLeftDay && LeftDay >= 0 && !symbol.Contains("TC.F2."))
                    {
                        result = 2;
                    }
                    else if (bHasSetPRIADJ)
                    {
                        result = 3;
                    }
                    else if (Math.Abs(delta) <= MinDelta)
                    {
                        result = 4;
                    }
                    else
                    {
                        result = 0;
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Builds one text block per condition in the code from checkEndDataNSetPRIADJ, then the
        /// price warnings, then the continue question. Each "n" in the resource text is replaced by
        /// the value.
        /// </summary>
        private string EndDataNSetPRIADJString(string symbol, int type, bool bBreakRefPrice, bool bOrderPriceShift)
        {
            // An empty symbol or a missing quote service gives an empty message.
            if (symbol == ""  || QuoteAPI == null)
            {
                return "";
            }
            string retStr = "";
            string msgdata = "";

            // Codes 1, 2, 6 and 7 include the expiry block, which shows the symbol name and
            // LeftDay.
            if (type == 1 || type == 2 || type == 6 || type == 7)
            {
                string msgHeader = I4Framework.Func.GetResource("OrderTicket.Msg.1", "合约到期提醒").ToString();
                string symbol_name = TCoreAPI.Util.GetSymbolName(symbol);
                msgdata = I4Framework.Func.GetResource("OrderTicket.Msg.2", "合约将在n天后到期").ToString();
                msgdata = msgdata.Replace("n", this.LeftDay.ToString());
                retStr = "⚠️" + msgHeader + "\n" + symbol_name + " " + msgdata;

                retStr += "\n\n";
            }
            // Codes 1, 3, 5 and 7 include the adjustment block, which shows the contract's point
            // value.
            if (type == 1 || type == 3 || type == 5 || type == 7)
            {
                string gResourceAdjustHeader = I4Framework.Func.GetResource("OrderTicket.Msg.3", "合约调整提醒").ToString();
                var symbol_name = TCoreAPI.Util.GetSymbolName(symbol);
                var gResourceAdjustMsg = I4Framework.Func.GetResource("OrderTicket.Msg.4", "合约经过调整，合约单位为n").ToString();
                gResourceAdjustMsg = gResourceAdjustMsg.Replace("n", TCoreAPI.Util.GetInstrumentInfo(symbol).PointValue);
                retStr += "⚠️" + gResourceAdjustHeader + "\n" + symbol_name + " " + gResourceAdjustMsg;
                retStr +="\n\n";
            }
            // Codes 4, 5, 6 and 7 include the far-out-of-the-money block, which shows the Delta
            // text.
            if (type == 4 || type == 5 || type == 6 || type == 7)
            {
                string gResourceLostMoneyHeader = I4Framework.Func.GetResource("OrderTicket.Msg.6", "严重价外提醒").ToString();
                var symbol_name = TCoreAPI.Util.GetSymbolName(symbol);
                var gResourceLostMoneyMsg = I4Framework.Func.GetResource("OrderTicket.Msg.7", "合约Delta=n,严重价外").ToString();
                gResourceLostMoneyMsg = gResourceLostMoneyMsg.Replace("n", Delta);
                retStr += "⚠️" + gResourceLostMoneyHeader + "\n" + symbol_name + " " + gResourceLostMoneyMsg;
                retStr += "\n\n";
            }

            if( bBreakRefPrice )
            {
                string msg = I4Framework.Func.GetResource("OrderTicket.CheckBreakRefPrice", "下单价格可能会触发熔断").ToString();
                retStr += "⚠️" + msg;
                retStr += "\n\n";
            }

            if( bOrderPriceShift )
            {
                string msg = I4Framework.Func.GetResource("OrderTicket.OrderPriceShift", "委托价格可能偏移较大").ToString();
                retStr += "⚠️" + msg;
                retStr += "\n\n";
            }
            
            // The continue question ends every message, including one that holds only price
            // warnings.
            retStr += I4Framework.Func.GetResource("OrderTicket.Msg.5", "是否继续下单?").ToString();

            return retStr;
        }

        #endregion

        #region QueryPosition()
        /// <summary>
        /// Clears the close-net flag, then asks for the positions for Symbol of the selected
        /// account, or of the group and each of its sub-accounts. Replies arrive through the
        /// position handlers.
        /// </summary>
        public void QueryPosition()
        {
            EnableCloseNetQty = false;
            
            if ((SelectTradingAccount != null) && !string.IsNullOrEmpty(Symbol))
            {
                // The category is the third dotted part of the symbol, so the symbol needs at
                // least three parts.
                string category = Symbol.Split('.')[2];
                // Replies are matched by this ticket's hash code. A later query replaces m_txid,
                // so earlier replies are then ignored.
                m_txid = this.GetHashCode().ToString();
                if (SelectTradingAccount.AccountGroupType == AccountGroupType.GroupAccount)
                {
                    // A group queries its aggregate position and each sub-account's position, all
                    // under the same txid.
                    TradeAPI.QueryGrpAcctPosition(category, SelectTradingAccount.BrokerId, SelectTradingAccount.AccountId, new HashSet<string> { Symbol }, m_txid );

                    // Sub-account replies reach OnPosition, which updates the matching rows.
                    foreach (SubAccount sa in SelectTradingAccount.SubAccounts)
                    {
                        TradeAPI.QueryPosition(category, sa.BrokerId, sa.AccountId, new HashSet<string> { Symbol }, m_txid );
                    }
                }
                else
                {
                    TradeAPI.QueryPosition(category, SelectTradingAccount.BrokerId, SelectTradingAccount.AccountId, new HashSet<string> { Symbol }, m_txid );
                }
            }

        }
        #endregion

        #region CloseNetPosition()
        /// <summary>
        /// Closes the net position of Symbol for the selected account, using a NULL order type and
        /// the ticket's time-in-force. Nothing happens without an account or a symbol.
        /// </summary>
        public void CloseNetPosition()
        {
            try
            {
                if ((SelectTradingAccount != null) && !string.IsNullOrEmpty(Symbol))
                {
                    Puzzle.Predefine.Enum.Services.Order.TimeInForce timeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.NULL;
                    // An empty or unknown tag leaves TimeInForce.NULL.
                    if (TimeInForceTag == "1")
                    {
                        timeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                    }
                    else if (TimeInForceTag == "2")
                    {
                        timeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.IOC;
                    }
                    else if (TimeInForceTag == "3")
                    {
                        timeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.FOK;
                    }
                    else if (TimeInForceTag == "4")
                    {
                        timeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GTC;
                    }
                    else if (TimeInForceTag == "5")
                    {
                        timeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GTD;
                    }
                    else if (TimeInForceTag == "6")
                    {
                        timeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.OPG;

                    }
                    else if (TimeInForceTag == "7")
                    {
                        timeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GIS;
                    }
                    else if (TimeInForceTag == "8")
                    {
                        timeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.TimeAuctionDay;
                    }

                    Puzzle.Predefine.Enum.Services.Order.OrderType orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.NULL;

                    // Market type NULL, plus the ticket's UserKey3, passed as JSON. Errors here
                    // are swallowed.
                    JObject d = new JObject();
                    // The extra data is passed as the one-line JSON text
                    // {"UserKey3":"OrderTicketView"}.
                    d["UserKey3"] = "OrderTicketView";
                    TradeAPI.CloseNetPosition(SelectTradingAccount.BrokerId, SelectTradingAccount.AccountId,
                        Symbol, orderType, timeInForce, d.ToString(Newtonsoft.Json.Formatting.None, null), null, true);

                }


            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region CancelLast()
        /// <summary>
        /// Asks the service to cancel the last order for this account and symbol. Errors are
        /// swallowed.
        /// </summary>
        public void CancelLast()
        {
            try
            {
                if ((SelectTradingAccount != null) && !string.IsNullOrEmpty(Symbol))
                {
                    TradeAPI.CancelLastOne(SelectTradingAccount.BrokerId, SelectTradingAccount.AccountId, Symbol);
                }


            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region CancelAll()
        /// <summary>
        /// Asks the service to cancel all orders for this account and symbol. Errors are swallowed.
        /// </summary>
        public void CancelAll()
        {
            try
            {
                if ((SelectTradingAccount != null) && !string.IsNullOrEmpty(Symbol))
                {
                    TradeAPI.CancelAllOrders(SelectTradingAccount.BrokerId, SelectTradingAccount.AccountId, Symbol);
                }


            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region 將字串轉成價格decimal
        /// <summary>
        /// For example, "12.5" gives 12.5, and "" gives -9223372036854775808.
        /// </summary>
        private decimal GetRealDecimalPrice(string str)
        {
            decimal dResult;
            bool success = decimal.TryParse(str, out dResult);
            if (success)
            {
                return dResult;
            }
            // Returns long.MinValue as a "not a number" marker that callers can compare against.
            return long.MinValue;
        }
        #endregion

        #region SetAccount(bool bFirstSetFromAccountSelector = false)
        /// <summary>
        /// Selects a trading account. A broker and account preset on the view win over the
        /// argument. The method then rebuilds the sub-account rows and, when a symbol is set, the
        /// lists, the preferences and the positions.
        /// </summary>
        public void SetAccount(TradingAccount account, bool bFirstSetFromAccountSelector = false)
        {

            try
            {
                // On the first call from the account selector, a broker and account preset on the
                // view take priority. The preset is cleared and the call ignored.
                if (bFirstSetFromAccountSelector && !string.IsNullOrEmpty(view.m_broker) && !string.IsNullOrEmpty(view.m_account))
                {
                    view.m_broker = "";
                    view.m_account = "";
                    return;
                }

                // The old account's quantities are cleared first.
                ClearAccountData();
                // Clearing the account first makes the setter below fire even when the same
                // account is chosen again.
                if (SelectTradingAccount != null)
                {
                    SelectTradingAccount = null;
                }

                if (!string.IsNullOrEmpty(view.m_broker) && !string.IsNullOrEmpty(view.m_account))
                {
                    foreach (TradingAccount tradingAccount in GetTradingAccount())
                    {
                        if (tradingAccount.BrokerId == view.m_broker && tradingAccount.AccountId == view.m_account)
                        {
                            if (SelectTradingAccount == null || SelectTradingAccount != tradingAccount)
                            {
                                // The view's selector is moved to the preset account, and the
                                // preset is cleared.
                                view.SetAccount(tradingAccount);
                                view.m_broker = "";
                                view.m_account = "";
                            }
                            SelectTradingAccount = tradingAccount;
                            break;
                        }
                    }
                }
                else
                {
                    SelectTradingAccount = account;
                }
                 
                // The rows are rebuilt after the account is chosen, because SetSubAccounts reads
                // SelectTradingAccount.
                SetSubAccounts();
                
                if ((SelectTradingAccount != null))
                {
                    if (!string.IsNullOrEmpty(Symbol))
                    {
                        // The covered-quantity query must go out before the order-type list is
                        // rebuilt and the preferences are applied.
                        DoCoverQty_Underlying( 0);

                        // The rebuild is queued at Normal priority. The preference selection below
                        // queues its work at ContextIdle, so it runs after the list has been
                        // rebuilt.
                        view.Dispatcher.BeginInvoke(new ThreadStart(delegate
                        {
                            GetOrderTypeMatrix();

                        }), DispatcherPriority.Normal);


                        // Applies the preferred order type and quantity for the symbol.
                        GetTradePreferenceSetting(Symbol, true, true);

                        QueryPosition();
                    }

                    if (SelectTradingAccount.AccountGroupType == AccountGroupType.GroupAccount)
                    {
                        // The second multiplier column shows only for multiplier groups whose
                        // MultiplierType is not "1". SetSubAccounts sets the same flag.
                        QtyOrMultiplier2Visibility = Visibility.Collapsed;

                        if (SelectTradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.Multiplier)
                        {
                            if (SelectTradingAccount.MultiplierType == "1")
                            {
                                QtyOrMultiplier2Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                QtyOrMultiplier2Visibility = Visibility.Visible;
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
        #endregion

        #region SetSubAccounts()
        /// <summary>
        /// Rebuilds accountDatas for the selected account, then sizes the grid columns and the
        /// view.
        /// </summary>
        private void SetSubAccounts()
        {
            // accountDatas is bound to the grid, so it is changed only on the UI thread. Invoke
            // blocks so the rows exist before the code below runs.
            view.Dispatcher.Invoke(new Action(() =>
            {
                accountDatas.Clear();
            }));
            if (SelectTradingAccount != null)
            {
                view.Dispatcher.Invoke(new Action(() =>
                {
                    view.textBox_qty.IsEnabled = true;
                }));
                

                if (SelectTradingAccount.AccountGroupType == AccountGroupType.GroupAccount)
                {
                    view.Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (SubAccount sa in SelectTradingAccount.SubAccounts)
                        {
                            AccountData data = new AccountData(
                                   sa.BrokerId, sa.AccountId, sa.AccountName, sa.AccountType,
                                   sa.QtyOrMultiplier, SelectTradingAccount.GrpAcctOrdType, sa.Accuracy, SelectTradingAccount.MultiplierType
                                   );

                            data.view = view;

                            // Without symbol info, rows keep their default increment, minimum and
                            // enabled state.
                            if (!string.IsNullOrEmpty(Symbol) && SymbolInfoService.GetSymbolInfo(Symbol) != null)
                            {
                                // In quantity mode, CHANGE_QTY becomes each row's step.
                                int iChangeQty = TCoreAPI.Util.GetTradePreferenceSetting(Symbol).CHANGE_QTY;

                                if (SelectTradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.OrderQty)
                                {

                                    data.QtyOrMultiplierIncrement = iChangeQty;

                                    if (Symbol.StartsWith("TC.S"))
                                    {
                                        // Stock order quantities for sub-accounts start at 100 in
                                        // quantity mode.
                                        data.QtyOrMultiplierMin = 100;
                                    }
                                    else
                                    {
                                        data.QtyOrMultiplierMin = 1;
                                    }

                                }
                                else
                                {
                                    data.QtyOrMultiplierIncrement = 1;
                                    data.QtyOrMultiplierMin = 1;
                                }
                                // A sub-account is enabled only when its AccountType contains the
                                // letter for the symbol's market (S, F or O).
                                if (Symbol.StartsWith("TC.S.") && data.AccountType.Contains("S"))
                                {
                                    data.IsEnabled = true;
                                    data.Enable = true;
                                }
                                else if (Symbol.StartsWith("TC.F.") && data.AccountType.Contains("F"))
                                {
                                    data.IsEnabled = true;
                                    data.Enable = true;
                                }
                                else if (Symbol.StartsWith("TC.O.") && data.AccountType.Contains("O"))
                                {
                                    data.IsEnabled = true;
                                    data.Enable = true;
                                }
                                else
                                {
                                    data.IsEnabled = false;
                                    data.Enable = false;
                                }
                            }

                            accountDatas.Add(data);
                        }

                    
                    }));
                        
                    if (view != null)
                    {
                        view.Dispatcher.Invoke(new Action(() =>
                        {
                            // Row quantities are filled from Qty before the view is resized.
                            view.UpdateGroupAccountOrderQty();

                            view.ChangeHeight(SelectTradingAccount);

                            QtyOrMultiplier2Visibility = Visibility.Collapsed;

                            if (SelectTradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.Multiplier)
                            {
                                // Multiplier mode shows the computed OrderQty column at Auto
                                // width. Quantity mode hides it with zero width.
                                view.col_account_OrderQty.Width = new System.Windows.Controls.DataGridLength(1.0, System.Windows.Controls.DataGridLengthUnitType.Auto);
                                view.col_account_Multiplier.Header = I4Framework.Func.GetResource("OrderTicket.GroupAccount.Multiplier", "乘数").ToString();
                                if (SelectTradingAccount.MultiplierType == "1")
                                {
                                    QtyOrMultiplier2Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    QtyOrMultiplier2Visibility = Visibility.Visible;
                                }
                            }
                            else if (SelectTradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.OrderQty)
                            {
                                view.col_account_OrderQty.Width = new System.Windows.Controls.DataGridLength(0.0);
                                view.col_account_Multiplier.Header = I4Framework.Func.GetResource("OrderTicket.GroupAccount.OrderQty", "数量").ToString();

                            }

                            view.ChangeGridVisibleByRecord();
                        }));
                    }
                    
                }
                else
                {
                    if (view != null)
                    {
                        view.Dispatcher.Invoke(new Action(() =>
                        {
                            // A single account has no rows, so only the view's height is adjusted.
                            view.ChangeHeight(SelectTradingAccount);
                        }));
                    }
                }
            }
            else
            {
                if (view != null)
                {
                    view.Dispatcher.Invoke(new Action(() =>
                    {
                        view.ChangeHeight(SelectTradingAccount);
                    }));
                }
            }

        }
        #endregion

        #region GetTradingAccount()
        /// <summary>
        /// Returns the order service's account list unchanged.
        /// </summary>
        public List<TradingAccount> GetTradingAccount()
        {
            return TradeAPI.GetTradingAccount();
        }
        #endregion

        #region AddQueue_QueryCanOpenVolume( bool forceQuery = false )
        /// <summary>
        /// One-shot debounce. A pending timer absorbs repeat requests unless forceQuery replaces
        /// it, and the query fires 1 s after the first request.
        /// </summary>
        public void AddQueue_QueryCanOpenVolume(bool forceQuery = false)
        {
            try
            {
                // Force disposes the pending timer so this request replaces it.
                if (forceQuery && timer_QueryCanOpenVolume != null)
                {
                    timer_QueryCanOpenVolume.Dispose();

                    timer_QueryCanOpenVolume = null;
                }

                if (timer_QueryCanOpenVolume == null)
                {
                    // forceQuery is passed as the timer state. With due time 1000 ms and period 0,
                    // the timer fires once.
                    timer_QueryCanOpenVolume = new Timer(new TimerCallback(QueryCanOpenVolume), forceQuery, 1000, 0);
                }

            }
            catch(Exception)
            {
                
            }
        }
        #endregion

        #region QueryCanOpenVolume(object state)
        /// <summary>
        /// Timer callback on a thread-pool thread. It publishes can-open requests for each side, or
        /// marks a side unknown when there is no price, and marks both unknown when there is no
        /// account or symbol.
        /// </summary>
        public void QueryCanOpenVolume(object state)
        {
            try
            {
                // The timer is released first so new ticks can queue the next query.
                if (timer_QueryCanOpenVolume != null)
                {
                    timer_QueryCanOpenVolume.Dispose();

                    timer_QueryCanOpenVolume = null;
                }

                // The state is the boxed bool passed in by AddQueue_QueryCanOpenVolume.
                bool forceQuery = (bool)state;

                if ((SelectTradingAccount != null) && !string.IsNullOrEmpty(Symbol))
                {
                    if (forceQuery)
                    {
                        if (Ask > 0)
                        {
                            // Can-buy is queried at the ask and can-sell at the bid, both
                            // converted from the 10^10 scale. Without a price on a side, that side
                            // becomes -1.
                            object data1 = Tuple.Create(SelectTradingAccount.BrokerId, SelectTradingAccount.AccountId, Symbol, QueryCanOpenVolumeTxid, BSType.Buy, (decimal)Ask / 10000000000M);
                            QueryCanOpenVolumeEventPlatform.Publish(data1);
                        }
                        else
                        {
                            CanBuyQty = -1;
                        }
                        if (Bid > 0)
                        {
                            object data2 = Tuple.Create(SelectTradingAccount.BrokerId, SelectTradingAccount.AccountId, Symbol, QueryCanOpenVolumeTxid, BSType.Sell, (decimal)Bid / 10000000000M);
                            QueryCanOpenVolumeEventPlatform.Publish(data2);
                        }
                        else
                        {
                            CanSellQty = -1;
                        }
                    }
                    else
                    {
                        // Without force, only sides still unknown (negative) are queried, so each
                        // side is asked at most once until the quantities change.
                        if (CanBuyQty < 0 && CanBuyQty != long.MinValue )
                        {
                            if (Ask > 0)
                            {
                                object data1 = Tuple.Create(SelectTradingAccount.BrokerId, SelectTradingAccount.AccountId, Symbol, QueryCanOpenVolumeTxid, BSType.Buy, (decimal)Ask / 10000000000M);
                                QueryCanOpenVolumeEventPlatform.Publish(data1);
                            }
                            else
                            {
                                CanBuyQty = -1;
                            }
                        }

                        if (CanSellQty < 0 && CanSellQty != long.MinValue )
                        {
                            if (Bid > 0)
                            {
                                object data2 = Tuple.Create(SelectTradingAccount.BrokerId, SelectTradingAccount.AccountId, Symbol, QueryCanOpenVolumeTxid, BSType.Sell, (decimal)Bid / 10000000000M);
                                QueryCanOpenVolumeEventPlatform.Publish(data2);
                            }
                            else
                            {
                                CanSellQty = -1;
                            }
                        }
                    }
                }
                else
                {
                    // With no account or no symbol, both sides show "-".
                    CanBuyQty = -1;
                    CanSellQty = -1;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        #endregion

        #region ConvertFromHOT(string strSymbol)
        /// <summary>
        /// Resolves a HOT or HOT2 alias to the actual month symbol and records which alias was used
        /// in IsHOT. Any other symbol is returned unchanged, with IsHOT set to 0.
        /// </summary>
        public string ConvertFromHOT(string strSymbol)
        {
            string symbol = strSymbol;

            IsHOT = 0;

            // For example, "X.X.X.X.HOT" has five parts and part 4 is "HOT", so the instrument's
            // HotMonth is returned.
            string[] splits = strSymbol.Split('.');

            // HOT symbols carry the alias in the fifth dotted part. The instrument info supplies
            // the actual month symbol.
            if (splits.Length > 4)
            {
                if (splits[4] == "HOT")
                {
                    IsHOT = 1;
                    symbol = TCoreAPI.Util.GetInstrumentInfo( strSymbol).HotMonth;
                }
                else if (splits[4] == "HOT2")
                {
                    IsHOT = 2;
                    symbol = TCoreAPI.Util.GetInstrumentInfo( strSymbol).HotMonth2;
                }
            }

            return symbol;

        }
        #endregion

        #region ConvertToHOT(string strSymbol)
        /// <summary>
        /// Turns a month symbol back into the alias that ConvertFromHOT recorded. When IsHOT is 0,
        /// the symbol is returned unchanged.
        /// </summary>
        public string ConvertToHOT(string strSymbol)
        {
            string symbol = strSymbol;

            if (IsHOT > 0)
            {
                string[] splits = symbol.Split('.');
                if (splits.Length > 4)
                {
                    string month = splits[4];
                    if (IsHOT == 1)
                    {
                        // Rebuilds the alias by replacing "." + month. This also replaces any
                        // earlier part with the same text.
                        symbol = symbol.Replace("."+month, ".HOT");
                    }
                    else if (IsHOT == 2)
                    {
                        symbol = symbol.Replace("." + month, ".HOT2");
                    }
                }
            }

            return symbol;
        }
        #endregion


        #region GetTradePreferenceSetting()
        /// <summary>
        /// Applies the symbol's trading preferences: optionally the order type, then the quantity
        /// and its increment.
        /// </summary>
        public void GetTradePreferenceSetting( string symbol, bool change_order_type, bool change_qty )
        {
            try
            {
                // Each preference field is read through its own GetTradePreferenceSetting call.
                string PRICE = TCoreAPI.Util.GetTradePreferenceSetting(symbol).PRICE;
                int ORDER_QTY = TCoreAPI.Util.GetTradePreferenceSetting(symbol).ORDER_QTY;
                // QtyByAccuracy groups force a default quantity: -999 makes the block below apply
                // it whether or not change_qty is set.
                if (SelectTradingAccount != null && SelectTradingAccount.AccountGroupType == AccountGroupType.GroupAccount)
                {
                    if (SelectTradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.QtyByAccuracy)
                    {
                        ORDER_QTY = -999;
                    }
                }
                int CHANGE_QTY = TCoreAPI.Util.GetTradePreferenceSetting(symbol).CHANGE_QTY;

                commonLogs.Debug(this, "[GetTradePreferenceSetting] CHANGE_QTY=" + CHANGE_QTY.ToString() + " ORDER_QTY=" + ORDER_QTY.ToString() + " PRICE=" + PRICE);

                if (change_order_type)
                {
                    List<string> list_order_type = new List<string>();
                    // PRICE codes map to the native and synthetic tags of one type: "0" limit, "1"
                    // join, "2" hit, "3" last, "4" mid. The first entry in ListOrderType whose tag
                    // matches is the one selected.
                    if (PRICE == "0")
                    {
                        list_order_type.Add("2");
                    }
                    else if (PRICE == "1")
                    {
                        list_order_type.Add("11");
                        list_order_type.Add("1199");
                    }
                    else if (PRICE == "2")
                    {
                        list_order_type.Add("10");
                        list_order_type.Add("1099");
                    }
                    else if (PRICE == "3")
                    {
                        list_order_type.Add("100");
                    }
                    else if (PRICE == "4")
                    {
                        list_order_type.Add("15");
                        list_order_type.Add("1599");
                    }

                    if (list_order_type.Count > 0)
                    {
                        // ContextIdle runs after any normal-priority rebuild of ListOrderType that
                        // is already queued.
                        view.Dispatcher.BeginInvoke(new ThreadStart(delegate
                        {
                            try
                            {

                                foreach (ComboBoxItem orderTypeItem in ListOrderType)
                                {
                                    if (orderTypeItem.Tag != null && list_order_type.Contains(orderTypeItem.Tag.ToString()))
                                    {
                                        OrderTypeIndex = ListOrderType.IndexOf(orderTypeItem);
                                        break;
                                    }
                                }
                                // Without a match, the current index is kept, unless it is -1, in
                                // which case the first entry is selected.
                                if (OrderTypeIndex < 0)
                                {
                                    OrderTypeIndex = 0;
                                }

                            }
                            catch (Exception ex)
                            {
                                commonLogs.Error(this, ex);
                            }
                            return;
                        }), DispatcherPriority.ContextIdle);
                    }
                    else
                    {
                        view.Dispatcher.BeginInvoke(new ThreadStart(delegate
                        {
                            try
                            {
                                if (OrderTypeIndex < 0)
                                {
                                    OrderTypeIndex = 0;
                                }
                            }
                            catch (Exception ex)
                            {
                                commonLogs.Error(this, ex);
                            }
                            return;
                        }), DispatcherPriority.ContextIdle);
                    }
                }

                // A change of account or symbol drops the quantity remembered on the view (m_qty),
                // so the preference default applies again.
                if (preference_tradingAccount == null)
                {
                    preference_tradingAccount = SelectTradingAccount;
                }
                else
                {
                    if (preference_tradingAccount != SelectTradingAccount)
                    {
                        preference_tradingAccount = SelectTradingAccount;
                        view.m_qty = 0;
                    }
                }

                if (string.IsNullOrEmpty(preference_symbol))
                {
                    preference_symbol = symbol;
                }
                else
                {
                    if (preference_symbol != symbol)
                    {
                        preference_symbol = symbol;
                        view.m_qty = 0;
                    }
                }

                // While the account and the symbol stay the same, a positive quantity remembered
                // on the view wins over the preference.
                if (view.m_qty > 0 && SelectTradingAccount != null)
                {
                    Qty = view.m_qty;
                }
                else
                {
                    // For example, ORDER_QTY 5 gives Qty 5, while 0 gives Qty 100 on a stock and 1
                    // on other symbols.
                    if (change_qty || ORDER_QTY == -999)
                    {
                        if (ORDER_QTY > 0)
                        {
                            Qty = ORDER_QTY;
                        }
                        else
                        {
                            // Without a positive preference, stocks default to 100 and other
                            // symbols to 1.
                            if (symbol.StartsWith("TC.S"))
                            {
                                Qty = 100;
                            }
                            else
                            {
                                Qty = 1;
                            }
                        }
                    }
                }

                if (CHANGE_QTY > 0)
                {
                    QtyIncrement = CHANGE_QTY;
                }
                else
                {
                    QtyIncrement = 1;
                }

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends the COVER_QTY general query for SSE symbols. queryType is passed through as the
        /// first argument.
        /// </summary>
        public void DoCoverQty_Underlying(int queryType = 0)
        {
            try
            {
                // Resets the unlockable quantity to unknown before any new answer.
                enable_cover_qty_underlying = -1;
                // Only SSE symbols with an underlying and a complete account send a
                // covered-quantity query. The result comes back through OnGeneralQueryReturn as
                // "COVER_QTY".
                if (Symbol.Contains(".SSE.") && !string.IsNullOrEmpty(Symbol_Underlying) && SelectTradingAccount != null && !string.IsNullOrEmpty(SelectTradingAccount.BrokerId) && !string.IsNullOrEmpty(SelectTradingAccount.AccountId))
                {
                    // The account mask has the form "broker-account".
                    string accMask = SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId;
                    string param = "SYMBOL=";

                    string queryName = "COVER_QTY";

                    if (TradeAPI != null)
                    {
                        int _queryType = queryType;
                        TradeAPI.GeneralQuery(_queryType, queryName, param, 1, accMask);
                        commonLogs.Debug( this, "[DoCoverQty_Underlying] GeneralQuery queryName=" + queryName + " param=" + param + " accMask=" + accMask);
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Computes the covered can-open contracts for tag 10 from the unlockable underlying and
        /// the option's point value. In every other case the result stays -1.
        /// </summary>
        public void CalcCanOpenCoverQty()
        {            
            CanOpenCoverQty = -1;
            //備兌開倉可開合約口數 = 總數 / 一口合約的單位數

            if (PositionEffectTag == "10")
            {               
                if (enable_cover_qty_underlying >= 0)
                {
                    decimal point_value = 0;
                    // Only TC.O.SSE symbols with a numeric point value are computed.
                    if (!string.IsNullOrEmpty(Symbol) && Symbol.StartsWith("TC.O.SSE") && decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(Symbol).PointValue, out point_value))
                    {
                        // Contracts = unlockable underlying ÷ point value, truncated. For example,
                        // 25000 ÷ 10000 gives 2. A zero point value throws.
                        CanOpenCoverQty = (long)(enable_cover_qty_underlying / point_value);
                    }
                }
            }

        }

        public void SendStatisticsData(string action)
        {
            // Usage statistics go out as a PUZZLE_EVENT message, tagged with the action (a symbol
            // or "Order").
            I4Framework.Func.SendMessage(view, I4Framework.Define.MessageType.PUZZLE_EVENT, action, "M2_WidgetStatistics");
        }
        #endregion
    }
}
