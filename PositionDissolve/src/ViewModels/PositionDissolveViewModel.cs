/*
 * Backs a WPF screen that shows an account's option combination positions in call and put grids
 * and sends OPTCOMB requests that dissolve the chosen combinations. ReloadPosition starts a query.
 * OrderService_OnCombPosition then splits each reported combination into two single-leg entries
 * cached per account, and on the batch's last record it prunes stale entries, lists the accounts
 * and refreshes the quantities. Picking an account runs a chain of setters: AccountIndex,
 * SelectedTradingAccount, ExchangeIndex, SelectedExchange, ClassTypeIndex and SelectedClassType.
 * Each one rebuilds the next combo list until GetSymbolClassifications and AddPriceData rebuild
 * the grids with one row per strike and one column per month. FindSymbolB and FilterSymbolB use
 * SymbolA and SideA to find and show partner legs, and SetMaxQty and Send size and issue the
 * requests. The index setters turn EnableSelect off, and the list updates they lead to post it
 * back on through view.sync.
 */
using CommonServiceLocator;
using I4Framework;
using Prism.Mvvm;
using PositionDissolve.Views;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TCoreAPI;

namespace PositionDissolve.ViewModels
{
    /// <summary>
    /// Holds the position caches, strike tables and grid rows that the service callbacks and the
    /// selection setters share. Outer caches are concurrent dictionaries, but the inner
    /// dictionaries and the lists are plain collections.
    /// </summary>
    public class PositionDissolveViewModel : BindableBase
    {
        /// <summary>
        /// Used for its sync context (view.sync Post and Send), its two data grids and
        /// FindResource. It must be assigned before SetService or any index setter runs, because
        /// the callbacks and setters dereference it without a null check.
        /// </summary>
        public PositionDissolveView view;

        /// <summary>
        /// The three services are read from PositionDissolveModule's static members when the view
        /// model is constructed, so the module must have set them before then.
        /// </summary>
        private readonly IOrderService OrderService = PositionDissolveModule.OrderService;
        private readonly IQuoteService QuoteService = PositionDissolveModule.QuoteService;
        private readonly ISymbolInfoService SymbolInfoService = PositionDissolveModule.SymbolInfoService;

        /// <summary>
        /// Account key "BrokerID-AccountID" mapped to leg key "symbol,OptCombID" mapped to the
        /// single-leg Position built by GetPositionA or GetPositionB. Quantities shown in the grids
        /// are summed from here.
        /// </summary>
        private ConcurrentDictionary<string, Dictionary<string, Position>> dict_acc_position = new ConcurrentDictionary<string, Dictionary<string, Position>>();
        /// <summary>
        /// Account key mapped to "combined symbol,OptCombID" mapped to the combination Position
        /// exactly as the order service reported it. FindSymbolB and UpdatePositionQty read the leg
        /// symbols and codes from these entries.
        /// </summary>
        private ConcurrentDictionary<string, Dictionary<string, Position>> dict_acc_combposition = new ConcurrentDictionary<string, Dictionary<string, Position>>();
        /// <summary>
        /// Lock objects passed to EnableCollectionSynchronization in the constructor, one per combo
        /// list.
        /// </summary>
        private readonly object uiThreadLockObject1 = new object();
        private readonly object uiThreadLockObject2 = new object();
        private readonly object uiThreadLockObject3 = new object();
        /// <summary>
        /// Strike key mapped to the strike text shown for it, with the adjustment suffix appended
        /// for adjusted contracts. It is rebuilt in GetSymbolClassifications.
        /// </summary>
        public ConcurrentDictionary<decimal, string> strike_strikePrice_map = new ConcurrentDictionary<decimal, string>();
        /// <summary>
        /// Option symbol mapped to its adjustment suffix. An empty value means a plain contract.
        /// GetSymbolClassifications fills it, and only ClearAllData empties it, so entries survive
        /// class-type switches.
        /// </summary>
        public ConcurrentDictionary<string, string> dict_symbol_setPRIADJ = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Strike key mapped to the adjustment suffix of the contract that produced that key.
        /// AddPriceData uses it to rebuild symbol names for adjusted rows.
        /// </summary>
        public ConcurrentDictionary<decimal, string> dict_strike_setPRIADJ = new ConcurrentDictionary<decimal, string>();
        /// <summary>
        /// Static, so every instance of the view model shares and overwrites the same
        /// symbol-to-strike-key map.
        /// </summary>
        public static ConcurrentDictionary<string, decimal> dict_symbol_strike = new ConcurrentDictionary<string, decimal>();
        public ConcurrentDictionary<string, PriceData> dict_priceData = new ConcurrentDictionary<string, PriceData>();

        /// <summary>
        /// One PriceData per strike in ascending strike order, the order SetATM depends on.
        /// </summary>
        public ObservableCollection<PriceData> priceDatas = new ObservableCollection<PriceData>();
        /// <summary>
        /// Call and put rows, one OptionData per strike in the same order as priceDatas. Each row
        /// has one slot per month.
        /// </summary>
        public ObservableCollection<OptionData> optionDatasCall = new ObservableCollection<OptionData>();
        public ObservableCollection<OptionData> optionDatasPut = new ObservableCollection<OptionData>();

        /// <summary>
        /// Option symbol mapped to the call or put row that holds it. AddPriceData fills it, and
        /// UpdatePositionQty and FilterSymbolB use it to find a symbol's cell.
        /// </summary>
        private Dictionary<string, OptionData> dict_symbol_optionData = new Dictionary<string, OptionData>();

        /// <summary>
        /// OptCombIDs collected during the current query batch. Emptied when the batch's last
        /// record has been handled.
        /// </summary>
        private List<string> list_OptCombID = new List<string>();
        /// <summary>
        /// Product keys accepted by UpdateExchangeList, in the four-segment symbol3 form.
        /// UpdateClassTypeList matches leg symbols against them.
        /// </summary>
        private List<string> list_product = new List<string>();
        private List<string> list_classType = new List<string>();
        /// <summary>
        /// Class type code mapped to the exchange code and class-type code from symbol info.
        /// GetSymbolClassifications needs an entry here for the selected class type to build any
        /// rows.
        /// </summary>
        private Dictionary<string, Tuple<string, string>> dict_classType = new Dictionary<string, Tuple<string, string>>();
        /// <summary>
        /// Transaction ID set by ReloadPosition.
        /// </summary>
        private string m_txid = "";

        /// <summary>
        /// Month mapped to strike key mapped to option symbol. GetSymbolClassifications adds to it
        /// but does not clear it.
        /// </summary>
        private ConcurrentDictionary<string, Dictionary<decimal, string>> dict_month_strike_symbol = new ConcurrentDictionary<string, Dictionary<decimal, string>>();
        /// <summary>
        /// Option symbols, months, strike keys and printed strikes of the selected class type. All
        /// are rebuilt by GetSymbolClassifications. list_month and list_strike are sorted ascending
        /// afterwards.
        /// </summary>
        public List<string> list_symbol = new List<string>();
        public List<string> list_month = new List<string>();
        public List<decimal> list_strike = new List<decimal>();
        /// <summary>
        /// Strike key mapped to the exchange's printed strike text. Its keys are exactly the
        /// entries of list_strike, so AddPriceData can index it directly.
        /// </summary>
        public Dictionary<decimal, string> dict_real_strike = new Dictionary<decimal, string>();
        private ConcurrentDictionary<decimal, string> dict_dispayStrike = new ConcurrentDictionary<decimal, string>();
        private ConcurrentDictionary<string, string> dict_symbol_call = new ConcurrentDictionary<string, string>();
        private ConcurrentDictionary<string, string> dict_symbol_put = new ConcurrentDictionary<string, string>();
        public ConcurrentDictionary<string, string> dict_month_underlyingF = new ConcurrentDictionary<string, string>();
        public ConcurrentDictionary<string, bool> dict_month_showATM = new ConcurrentDictionary<string, bool>();
        /// <summary>
        /// Partner symbols found by FindSymbolB. The short list re-shows short cells and the long
        /// list re-shows long cells in FilterSymbolB. A symbol may appear more than once.
        /// </summary>
        public List<string> list_filter_symbol_long = new List<string>();
        public List<string> list_filter_symbol_short = new List<string>();

        /// <summary>
        /// Partner symbol mapped to the combination code last seen for it, and partner symbol
        /// mapped to its combinations by OptCombID. Both are filled by FindSymbolB and read by
        /// SetSymbolNameB, SetMaxQty and Send.
        /// </summary>
        private Dictionary<string, int> dict_symbol_strategy = new Dictionary<string, int>();
        private ConcurrentDictionary<string, Dictionary<string, Position>> dict_symbol_combPosition = new ConcurrentDictionary<string, Dictionary<string, Position>>();

        /// <summary>
        /// Background brushes for the lower and the upper row of the pair that brackets the
        /// underlying price in SetATM.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush brush1 = new System.Windows.Media.BrushConverter().ConvertFromString("#E8A420") as System.Windows.Media.SolidColorBrush;
        private static System.Windows.Media.SolidColorBrush brush2 = new System.Windows.Media.BrushConverter().ConvertFromString("#009FE8") as System.Windows.Media.SolidColorBrush;
        public PositionDissolveViewModel()
        {
            // These combo lists are changed from service callbacks off the UI thread. Each is
            // bound under its own lock object.
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(ListAccount, uiThreadLockObject1);
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(ListExchange, uiThreadLockObject2);
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(ListClassType, uiThreadLockObject3);
        }

        /// <summary>
        /// Detaches the same five handlers that SetService attaches. Once this has run, none of
        /// them runs on later events.
        /// </summary>
        public void UnSetService()
        {
            OrderService.OnCombPosition -= OrderService_OnCombPosition;
            OrderService.OnAccountUpdate -= OrderService_OnAccountUpdate;
            OrderService.OnCombPositionCount -= OrderService_OnCombPositionCount;
            SymbolInfoService.SymbolInfoUpdate -= SymbolInfoService_SymbolInfoUpdate;
            QuoteService.OnQuoteData -= QuoteService_OnQuoteData;
        }
        /// <summary>
        /// Attaches the handlers for combination records, account changes, combination counts,
        /// symbol info and quotes. Calls should be paired with UnSetService.
        /// </summary>
        public void SetService()
        {
            OrderService.OnCombPosition += OrderService_OnCombPosition;
            OrderService.OnAccountUpdate += OrderService_OnAccountUpdate;
            OrderService.OnCombPositionCount += OrderService_OnCombPositionCount;
            SymbolInfoService.SymbolInfoUpdate += SymbolInfoService_SymbolInfoUpdate;
            QuoteService.OnQuoteData += QuoteService_OnQuoteData;
        }

        /// <summary>
        /// Only quotes for the current Underlying are used. Quotes for any other symbol are
        /// ignored.
        /// </summary>
        private void QuoteService_OnQuoteData(string symbol, QuoteData quote)
        {
            if (symbol == this.Underlying)
            {
                // long.MinValue means the quote has no trade price, so the highlight is left as it
                // is.
                if (quote.TradingPrice != long.MinValue)
                {
                    // Quote prices arrive as scaled integers. Example: 35000000000 / 10000000000 =
                    // 3.5.
                    decimal price = (decimal)quote.TradingPrice / 10000000000m;
                    // TradingPrice holds long.MinValue as a "no price yet" marker. The first real
                    // price always triggers SetATM, and later prices only trigger it when they
                    // change.
                    if (this.TradingPrice == (decimal)long.MinValue)
                    {
                        this.TradingPrice = price;
                        SetATM();
                    }
                    else if (this.TradingPrice != price)
                    {
                        this.TradingPrice = price;
                        SetATM();
                    }
                }
            }
        }
        /// <summary>
        /// Colours the strike rows around the underlying price. A row whose price equals it turns
        /// dark orange. When the price falls strictly between two neighbouring rows, both are
        /// coloured and get white text. priceDatas must be in ascending strike order for the
        /// neighbour test to hold.
        /// </summary>
        private void SetATM()
        {
            for (int i = 0; i < priceDatas.Count; i++)
            {
                // With no price yet, every row is reset to the default colours.
                if (this.TradingPrice == (decimal)long.MinValue)
                {
                    priceDatas[i].PriceBG = Brushes.Transparent;
                    priceDatas[i].PriceFG = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                }
                else
                {
                    decimal price0 = 0;
                    decimal price1 = 0;
                    // For the last row, the upper neighbour is the row itself, so the between test
                    // cannot pass. That row is either an exact match or reset.
                    if (i < priceDatas.Count - 1)
                    {
                        price0 = priceDatas[i].Price;
                        price1 = priceDatas[i + 1].Price;
                    }
                    else
                    {
                        price0 = priceDatas[i].Price;
                        price1 = priceDatas[i].Price;
                    }

                    // Example with rows 3.4, 3.5, 3.6 and a price of 3.55. Row 3.4 is reset
                    // because 3.5 is not above 3.55. Row 3.5 and row 3.6 form the pair, and the
                    // loop then skips 3.6. The exact-match branch changes only the background, so
                    // the foreground keeps whatever it had.
                    if (price0 == this.TradingPrice)
                    {
                        priceDatas[i].PriceBG = Brushes.DarkOrange;
                    }
                    else if (price0 < this.TradingPrice && price1 > this.TradingPrice)
                    {
                        priceDatas[i].PriceBG = brush1;
                        priceDatas[i+1].PriceBG = brush2;
                        priceDatas[i].PriceFG = System.Windows.Media.Brushes.White;
                        priceDatas[i+1].PriceFG = System.Windows.Media.Brushes.White;
                        // Skips the upper row of the pair so the else branch does not reset the
                        // colour just given to it.
                        i++;
                    }
                    else
                    {
                        priceDatas[i].PriceBG = Brushes.Transparent;
                        priceDatas[i].PriceFG = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                    }
                }
            }
        }
        /// <summary>
        /// A count of zero for the selected account means it has no combinations left, so both
        /// caches for that account are dropped and the grid quantities cleared. Any exception here
        /// is swallowed.
        /// </summary>
        private void OrderService_OnCombPositionCount(string accMask, int count)
        {
            try
            {
                if (this.SelectedTradingAccount != null)
                {
                    // Built in the same "BrokerId-AccountId" form used as the key of both caches
                    // and as the Tag of the account combo items.
                    string acc = $"{this.SelectedTradingAccount.BrokerId}-{this.SelectedTradingAccount.AccountId}";
                    // A non-zero count, or a count for another account, leaves everything as it
                    // is.
                    if (acc == accMask && count == 0)
                    {
                        Dictionary<string, Position> d;
                        dict_acc_combposition.TryRemove(accMask, out d);
                        dict_acc_position.TryRemove(accMask, out d);
                        ClearAllQty();
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Subscribed in SetService, but it does nothing when symbol info updates.
        /// </summary>
        private void SymbolInfoService_SymbolInfoUpdate()
        {
        }
        /// <summary>
        /// Accounts that are no longer reported by the order service are removed from the combo
        /// box. The current leg selection and quantities are reset first.
        /// </summary>
        private void OrderService_OnAccountUpdate()
        {
            // The account list is read on the calling thread. The combo changes run later on the
            // UI thread through view.sync.Post.
            List<TradingAccount> list_acc = OrderService.GetTradingAccount();
            view.sync.Post(_ =>
            {
                // Iterates over a copy because items are removed inside the loop.
                foreach (var ca in ListAccount.Cast<ComboBoxItem>().ToList())
                {
                    bool found = false;
                    // Tag holds the "BrokerId-AccountId" key set by UpdateAccountList.
                    string key = ca.Tag.ToString();
                    foreach (var ta in list_acc)
                    {
                        if ($"{ta.BrokerId}-{ta.AccountId}" == key)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        // The selection, sides, quantities and grid cells are reset whenever any
                        // listed account has disappeared, not only when it is the selected one.
                        SymbolA = "";
                        SymbolB = "";
                        SideA = 0;
                        SideB = 0;
                        OptionDataA = null;
                        OptionDataB = null;
                        MaxQty = 1;
                        Qty = 1;
                        ClearAllQty();
                        ListAccount.Remove(ca);
                        Dictionary<string, Position> d;
                        // Only the leg cache is dropped here. dict_acc_combposition keeps its
                        // entry for the key.
                        this.dict_acc_position.TryRemove(key, out d);
                    }
                }
            }, null);
        }
        /// <summary>
        /// Builds the first leg of a combination as a single-leg position under SymbolA. Codes 1–4
        /// make it a long leg. Any other code, including one that does not parse, leaves side at 0
        /// and makes it a short leg.
        /// </summary>
        private Position GetPositionA(Position p)
        {
            Position p2 = new Position();
            p2.Symbol = p.SymbolA;
            p2.BrokerID = p.BrokerID;
            p2.AccountID = p.AccountID;
            p2.Exchange = p.Exchange;
            // side starts at 0 and is compared only with Buy, so every other value takes the else
            // branch.
            int side = 0;
            int combCode;
            if (int.TryParse(p.OptCombCode, out combCode))
            {
                switch (combCode)
                {
                    case 1://权利仓(多头)VerticalSpread(B)
                        side = (int)Puzzle.Predefine.Domains.Side.Buy;
                        break;
                    case 2://权利仓(多头)RiskReversal(B)
                        side = (int)Puzzle.Predefine.Domains.Side.Buy;
                        break;
                    case 3://权利仓(多头)Straddle(B)
                        side = (int)Puzzle.Predefine.Domains.Side.Buy;
                        break;
                    case 4://权利仓(多头)Strangle(B)
                        side = (int)Puzzle.Predefine.Domains.Side.Buy;
                        break;
                    case 5://义务仓(空头)VerticalSpread(S)
                        side = (int)Puzzle.Predefine.Domains.Side.Sell;
                        break;
                    case 6://义务仓(空头)Straddle(S)
                        side = (int)Puzzle.Predefine.Domains.Side.Sell;
                        break;
                }
            }
            if (side == (int)Puzzle.Predefine.Domains.Side.Buy)
            {
                // Available quantity is the larger of the combination's two sums.
                p2.LongAvailable = Math.Max(p.SumLongQty, p.SumShortQty);
            }
            else
            {
                p2.ShortAvailable = Math.Max(p.SumLongQty, p.SumShortQty);
            }
            return p2;
        }
        /// <summary>
        /// The second leg is always booked as a short leg under SymbolB.
        /// </summary>
        private Position GetPositionB(Position p)
        {
            Position p2 = new Position();
            p2.Symbol = p.SymbolB;
            p2.BrokerID = p.BrokerID;
            p2.AccountID = p.AccountID;
            p2.Exchange = p.Exchange;
            // Example: sums 4 and 1 give ShortAvailable 4. LongAvailable is not set on this leg.
            p2.ShortAvailable = Math.Max(p.SumLongQty, p.SumShortQty);
            return p2;
        }
        /// <summary>
        /// Called once per combination record. isLast marks the final record of a batch, which
        /// triggers the account list update, the prune of combinations missing from the batch and
        /// the quantity refresh. txid is not compared with m_txid here.
        /// </summary>
        private void OrderService_OnCombPosition(Position position, string txid, bool isLast)
        {
            bool filter = false;
            // Only symbols starting with the SSE or SZSE O2 prefixes are split into legs. Other
            // positions still reach the isLast step, so a batch that ends on one of them still
            // finishes.
            if (!position.Symbol.StartsWith("TC.O2.SSE") && !position.Symbol.StartsWith("TC.O2.SZSE"))
            {
                //当前仅自选支持上交所商品期权与深交所商品期权的权利仓和义务仓对冲
                filter = true;
            }
            // The account key is computed for every record, filtered or not, because the isLast
            // step prunes this account.
            string account = $"{position.BrokerID}-{position.AccountID}";
            if (!filter)
            {
                //上交所、深交所单腿开平
                Position p1 = GetPositionA(position);
                // Both legs are stored under the same OptCombID, so one combination always yields
                // two leg entries, one per symbol.
                Position p2 = GetPositionB(position);

                if (!this.dict_acc_position.ContainsKey(account))
                {
                    this.dict_acc_position[account] = new Dictionary<string, Position>();
                }
                // Leg keys are "symbol,OptCombID", so the same symbol in several combinations
                // stays separate. The prune and sum steps later split on ',' and depend on this
                // format.
                if (!this.dict_acc_position[account].ContainsKey(p1.Symbol + "," + position.OptCombID))
                {
                    this.dict_acc_position[account][p1.Symbol + "," + position.OptCombID] = p1;
                }
                else
                {
                    // An existing leg object is updated in place, so references held elsewhere see
                    // the new quantities.
                    this.dict_acc_position[account][p1.Symbol + "," + position.OptCombID].LongAvailable = p1.LongAvailable;
                    this.dict_acc_position[account][p1.Symbol + "," + position.OptCombID].ShortAvailable = p1.ShortAvailable;
                }
                if (!this.dict_acc_position.ContainsKey(account))
                {
                    this.dict_acc_position[account] = new Dictionary<string, Position>();
                }
                if (!this.dict_acc_position[account].ContainsKey(p2.Symbol + "," + position.OptCombID))
                {
                    this.dict_acc_position[account][p2.Symbol + "," + position.OptCombID] = p2;
                }
                else
                {
                    this.dict_acc_position[account][p2.Symbol + "," + position.OptCombID].LongAvailable = p2.LongAvailable;
                    this.dict_acc_position[account][p2.Symbol + "," + position.OptCombID].ShortAvailable = p2.ShortAvailable;
                }

                if (!this.dict_acc_combposition.ContainsKey(account))
                {
                    this.dict_acc_combposition[account] = new Dictionary<string, Position>();
                }
                // The whole combination is kept under "combined symbol,OptCombID" for Send and
                // FindSymbolB.
                this.dict_acc_combposition[account][position.Symbol + "," + position.OptCombID] = position;
                // Collects every OptCombID reported in this batch. At isLast, entries whose ID was
                // not reported are removed from both caches.
                this.list_OptCombID.Add(position.OptCombID);
            }
            // The prune only covers the account of the final record in the batch.
            if (isLast)
            {
                // UpdateAccountList posts its work to the UI thread, so the combo items appear
                // after this handler returns.
                UpdateAccountList();
                if (this.dict_acc_combposition.ContainsKey(account))
                {
                    var keys = this.dict_acc_combposition[account].Keys.ToList();
                    foreach (var key in keys)
                    {
                        // The part after the comma is the OptCombID. Every key built above
                        // contains a comma.
                        string optCombId = key.Split(',')[1];
                        if (!list_OptCombID.Contains(optCombId))
                        {
                            this.dict_acc_combposition[account].Remove(key);
                            Logger.Debug(this, $"[OrderService_OnCombPosition] remove OptCombID={optCombId}");
                        }
                    }
                }
                if (this.dict_acc_position.ContainsKey(account))
                {
                    var keys = this.dict_acc_position[account].Keys.ToList();
                    foreach (var key in keys)
                    {
                        string optCombId = key.Split(',')[1];
                        if (!list_OptCombID.Contains(optCombId))
                        {
                            this.dict_acc_position[account].Remove(key);
                        }
                    }
                }
                // Cleared after pruning so the next batch starts empty.
                list_OptCombID.Clear();
                // The quantity refresh uses the selected account, which may differ from the
                // account pruned above.
                UpdatePositionQty();
            }
        }
        /// <summary>
        /// 清除所有数据
        /// </summary>
        public void ClearAllData()
        {
            // The selected indices, SymbolA and SymbolB, the quote subscription, the month and
            // strike lists and the grid columns are left untouched.
            dict_acc_position.Clear();
            dict_acc_combposition.Clear();
            strike_strikePrice_map.Clear();
            dict_symbol_setPRIADJ.Clear();
            dict_strike_setPRIADJ.Clear();
            dict_symbol_strike.Clear();
            dict_priceData.Clear();
            priceDatas.Clear();
            optionDatasCall.Clear();
            optionDatasPut.Clear();
            dict_symbol_optionData.Clear();
            ListClassType.Clear();
            ListExchange.Clear();
            ListAccount.Clear();
        }
        /// <summary>
        /// Clears the selection and resets every cell in both grids. Opacity true means the cell is
        /// fully shown.
        /// </summary>
        private void ClearAllQty()
        {
            this.SymbolA = "";
            this.SymbolB = "";
            foreach (var d in optionDatasCall)
            {
                // Relies on each row having one slot per entry of list_month, as AddPriceData
                // builds them.
                for (int i = 0; i < list_month.Count; i++)
                {
                    d.SetLongQty(i, "");
                    d.SetShortQty(i, "");
                    d.SetLongVisibility(i, Visibility.Collapsed);
                    d.SetShortVisibility(i, Visibility.Collapsed);
                    d.SetLongBG(i, false);
                    d.SetShortBG(i, false);
                    d.SetLongOpacity(i, true);
                    d.SetShortOpacity(i, true);
                }
            }
            foreach (var d in optionDatasPut)
            {
                for (int i = 0; i < list_month.Count; i++)
                {
                    d.SetLongQty(i, "");
                    d.SetShortQty(i, "");
                    d.SetLongVisibility(i, Visibility.Collapsed);
                    d.SetShortVisibility(i, Visibility.Collapsed);
                    d.SetLongBG(i, false);
                    d.SetShortBG(i, false);
                    d.SetLongOpacity(i, true);
                    d.SetShortOpacity(i, true);
                }
            }
        }
        /// <summary>
        /// Rebuilds quantities only for rows that contain a leg of one of the selected account's
        /// combinations. Each cell shows the sum of long and short availability across all
        /// combinations holding that symbol.
        /// </summary>
        private void UpdatePositionQty()
        {
            if (this.SelectedTradingAccount == null)
            {
                return;
            }
            // Everything is cleared first, so a row that no leg reaches below stays empty.
            this.ClearAllQty();
            if (this.dict_acc_combposition.ContainsKey(this.SelectedTradingAccount.BrokerId + "-" + this.SelectedTradingAccount.AccountId))
            {
                // Keys are copied with ToList so that changes to the dictionary during the loop do
                // not invalidate the enumeration.
                var keys2 = this.dict_acc_combposition[this.SelectedTradingAccount.BrokerId + "-" + this.SelectedTradingAccount.AccountId].Keys.ToList();
                foreach (var key in keys2)
                {
                    var p = this.dict_acc_combposition[this.SelectedTradingAccount.BrokerId + "-" + this.SelectedTradingAccount.AccountId][key];
                    string account = p.BrokerID + "-" + p.AccountID;
                    List<string> list = new List<string>();
                    list.Add(p.SymbolA);
                    list.Add(p.SymbolB);
                    // For each leg symbol, the whole row holding it is refreshed across every
                    // month, not only the leg's own cell.
                    foreach (string tsymbol in list)
                    {
                        OptionData item;
                        if (this.dict_symbol_optionData.TryGetValue(tsymbol, out item))
                        {
                            foreach (var it in item.ListSymbol)
                            {
                                if (string.IsNullOrEmpty(it))
                                {
                                    continue;
                                }
                                if (this.dict_acc_position.ContainsKey(account))
                                {
                                    int qtyLong = 0;
                                    int qtyShort = 0;
                                    var keys = this.dict_acc_position[account].Keys.ToList();
                                    // Example: keys "X,101" with LongAvailable 2 and "X,102" with
                                    // ShortAvailable 3 give a long cell of 2 and a short cell of
                                    // -3 for symbol X.
                                    foreach (var key2 in keys)
                                    {
                                        string keySymbol = key2.Split(',')[0];
                                        Position position;
                                        if (keySymbol == it && this.dict_acc_position[account].TryGetValue(key2, out position))
                                        {
                                            qtyLong += position.LongAvailable;
                                            qtyShort += position.ShortAvailable;
                                        }
                                    }
                                    // Symbols within one row differ by month, so IndexOf finds the
                                    // slot of this symbol.
                                    int index = item.ListSymbol.IndexOf(it);
                                    if (qtyLong > 0)
                                    {
                                        item.SetLongQty(index, qtyLong.ToString());
                                        item.SetLongVisibility(index, Visibility.Visible);
                                    }
                                    else
                                    {
                                        // A zero total also clears the cell's highlight, and the
                                        // symbol is dropped from the selection below.
                                        item.SetLongQty(index, "");
                                        item.SetLongVisibility(index, Visibility.Collapsed);
                                        item.SetLongBG(index, false);
                                        // A selected leg whose side no longer has quantity is
                                        // deselected.
                                        if (this.SymbolA == it)
                                        {
                                            this.SymbolA = "";
                                        }
                                        if (this.SymbolB == it)
                                        {
                                            this.SymbolB = "";
                                        }
                                    }
                                    if (qtyShort > 0)
                                    {
                                        // Short quantities are shown with a leading minus sign.
                                        item.SetShortQty(index, "-" + qtyShort.ToString());
                                        item.SetShortVisibility(index, Visibility.Visible);
                                    }
                                    else
                                    {
                                        item.SetShortQty(index, "");
                                        item.SetShortVisibility(index, Visibility.Collapsed);
                                        item.SetShortBG(index, false);
                                        if (this.SymbolA == it)
                                        {
                                            this.SymbolA = "";
                                        }
                                        if (this.SymbolB == it)
                                        {
                                            this.SymbolB = "";
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds combo items for accounts that now have positions, showing the display name when the
        /// account is known. The first account is auto-selected only while nothing is selected.
        /// </summary>
        private void UpdateAccountList()
        {
            view.sync.Post(_ =>
            {
                // Only accounts with at least one split combination are in the leg cache, so only
                // those get combo items.
                foreach (string acc in dict_acc_position.Keys)
                {
                    bool found = false;
                    foreach (ComboBoxItem item in ListAccount)
                    {
                        if (item.Tag.ToString() == acc)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        ComboBoxItem newItem = new ComboBoxItem();
                        newItem.Tag = acc;
                        newItem.Content = acc;
                        // The trading accounts are fetched again for each new item to look up its
                        // display name. An unknown key keeps the raw key as its text.
                        List<TradingAccount> list_acc = OrderService.GetTradingAccount();
                        foreach (var ta in list_acc)
                        {
                            if ($"{ta.BrokerId}-{ta.AccountId}" == acc)
                            {
                                newItem.Content = ta.DisplayName;
                                break;
                            }
                        }
                        ListAccount.Add(newItem);
                    }
                }
                // Setting AccountIndex runs its setter, which selects that account and chains into
                // the exchange list.
                if (ListAccount.Count > 0 && AccountIndex == -1)
                {
                    AccountIndex = 0;
                }
                EnableSelect = true;
            }, null);
        }
        /// <summary>
        /// The strategy settings file is looked up first under the application root and then under
        /// the manager path. Without the file, no exchanges are listed.
        /// </summary>
        private void UpdateExchangeList()
        {
            list_product.Clear();
            ListExchange.Clear();
            if (this.SelectedTradingAccount != null)
            {
                // Prop.AppRootPath and Prop.AppManagerPath are joined directly to the file name,
                // so they must end with a path separator.
                string path = Prop.AppRootPath + "CombPositionStrategySetting.ini";
                if (!File.Exists(path))
                {
                    path = Prop.AppManagerPath + "CombPositionStrategySetting.ini";
                }
                if (File.Exists(path))
                {
                    // Section names of the settings file. The exchange segment of a leg symbol
                    // must be one of them before any keys are searched.
                    string[] sectlist = Util.ReadSections(path);
                    string acc = this.SelectedTradingAccount.BrokerId + "-" + this.SelectedTradingAccount.AccountId;
                    // Throws KeyNotFoundException if the selected account has no cached positions.
                    var values = dict_acc_position[acc].Values.ToList();
                    foreach (var p in values)
                    {
                        string exchange = p.Exchange;
                        string[] symbol = p.Symbol.Split(new char[] { '.' });
                        // symbol2 drops every '2' from the second segment and keeps three
                        // segments. symbol3 keeps four segments. symbol4 appends '2' back to the
                        // second segment. The settings keys are matched against these forms.
                        string symbol2 = symbol[0] + "." + symbol[1].Replace("2", "") + "." + symbol[2];
                        // Example for a leg symbol A.X2.E.K: symbol2 is A.X.E, symbol3 is A.X.E.K
                        // and symbol4 is A.X2.E.K. Leg symbols need at least four dot-separated
                        // segments, or the indexing throws.
                        string symbol3 = symbol[0] + "." + symbol[1].Replace("2", "") + "." + symbol[2] + "." + symbol[3];
                        string symbol4 = symbol[0] + "." + symbol[1].Replace("2", "") + "2." + symbol[2] + "." + symbol[3];
                        // The exchange segment must itself be a section name before any section's
                        // keys are searched.
                        if (sectlist.Contains(symbol[2]))
                        {
                            // Once the exchange segment is a section, the keys of every section
                            // are scanned, not only that exchange's section.
                            foreach (string sect in sectlist)
                            {
                                bool found = false;
                                foreach (string key in Util.ReadKeys(sect, path))
                                {
                                    // Keys are either the three-segment form or start with symbol4
                                    // followed by '^'.
                                    if (key.StartsWith(symbol4 + "^"))
                                    {
                                        // found is set only the first time a product is added, so
                                        // its exchange is listed once per product.
                                        if (!list_product.Contains(symbol3))
                                        {
                                            list_product.Add(symbol3);
                                            found = true;
                                            // If the product is already listed, the loop goes on
                                            // through the remaining keys and found stays false for
                                            // this section.
                                            break;
                                        }
                                    }
                                    else if (key == symbol2)
                                    {
                                        if (!list_product.Contains(symbol3))
                                        {
                                            list_product.Add(symbol3);
                                            found = true;
                                            break;
                                        }
                                    }
                                }
                                if (found)
                                {
                                    bool found2 = false;
                                    foreach (ComboBoxItem item in ListExchange)
                                    {
                                        if (item.Tag.ToString() == exchange)
                                        {
                                            found2 = true;
                                            break;
                                        }
                                    }
                                    // Each exchange gets one combo item, however many products or
                                    // sections match it.
                                    if (!found2)
                                    {
                                        ComboBoxItem newItem = new ComboBoxItem();
                                        newItem.Tag = exchange;
                                        newItem.Content = exchange;
                                        ListExchange.Add(newItem);
                                    }
                                }
                            }
                        }
                    }
                    // Setting ExchangeIndex to 0 runs its setter, which posts the exchange
                    // selection and so chains into the class-type list.
                    if (ListExchange.Count > 0 && ExchangeIndex == -1)
                    {
                        ExchangeIndex = 0;
                    }
                }
                else
                {
                    ListExchange.Clear();
                }
            }
            else
            {
                ListExchange.Clear();
            }
            // The selection controls are re-enabled whichever branch ran. They were disabled by
            // the index setters.
            view.sync.Post(_ =>
            {
                EnableSelect = true;
            }, null);
        }
        /// <summary>
        /// Lists the class types of the selected account's positions that match a listed product on
        /// the selected exchange. Errors are logged and not rethrown.
        /// </summary>
        private void UpdateClassTypeList()
        {
            try
            {
                list_classType.Clear();
                ListClassType.Clear();
                // Needs SelectedTradingAccount set and present in dict_acc_position. Otherwise the
                // exception goes to the catch below and the list stays empty.
                if (this.ExchangeIndex >= 0)
                {
                    string acc = this.SelectedTradingAccount.BrokerId + "-" + this.SelectedTradingAccount.AccountId;
                    var keys = dict_acc_position[acc].Values.ToList();
                    foreach (var p in keys)
                    {
                        string setPRIADJ = "";
                        // A miss is looked up without being stored, unlike in
                        // GetSymbolClassifications.
                        if (!dict_symbol_setPRIADJ.TryGetValue(p.Symbol, out setPRIADJ))
                        {
                            setPRIADJ = Util.GetSingleInstrumentInfo("SetPRIADJ", p.Symbol);
                        }
                        string[] symbol = p.Symbol.Split(new char[] { '.' });
                        // Strips the adjustment suffix from the fourth segment. The suffix must
                        // not be longer than that segment.
                        string symbol3 = symbol[0] + "." + symbol[1].Replace("2", "") + "." + symbol[2] + "." + symbol[3].Substring(0, symbol[3].Length - setPRIADJ.Length);
                        string symbol4 = symbol[0] + "." + symbol[1].Replace("2", "") + "2." + symbol[2] + "." + symbol[3].Substring(0, symbol[3].Length - setPRIADJ.Length);
                        // Example: a fourth segment of ABq with suffix q gives the class type code
                        // AB. With an empty suffix the whole segment is the code.
                        string classTypeCode = symbol[3].Substring(0, symbol[3].Length - setPRIADJ.Length);
                        bool found = false;
                        // list_product entries keep the suffix in the fourth segment, which is why
                        // the suffixed forms are also checked.
                        if (list_product.Contains(symbol3) || list_product.Contains(symbol4) || 
                            list_product.Contains(symbol3 + setPRIADJ) || list_product.Contains(symbol4 + setPRIADJ))
                        {
                            if (symbol[2] == this.SelectedExchange)
                            {
                                found = true;
                            }
                        }
                        if (found)
                        {
                            bool found2 = false;
                            foreach (ComboBoxItem item in ListClassType)
                            {
                                if (item.Tag.ToString() == classTypeCode)
                                {
                                    found2 = true;
                                    break;
                                }
                            }
                            if (!found2)
                            {
                                if (!list_classType.Contains(classTypeCode))
                                {
                                    list_classType.Add(classTypeCode);
                                    // Exchange and class-type codes are cached per class type for
                                    // GetSymbolClassifications.
                                    SymbolInfoBase info = this.SymbolInfoService.GetSymbolInfo(p.Symbol);
                                    Tuple<string, string> classinfo = Tuple.Create(info.ExchangeInfo.Code, info.ClassTypeInfo.Code);
                                    dict_classType[classTypeCode] = classinfo;
                                }
                                ComboBoxItem newItem = new ComboBoxItem();
                                newItem.Tag = classTypeCode;
                                newItem.Content = classTypeCode;
                                ListClassType.Add(newItem);
                            }
                        }
                    }
                    // Setting ClassTypeIndex to 0 sets SelectedClassType, which runs the full grid
                    // rebuild.
                    if (ListClassType.Count > 0 && ClassTypeIndex == -1)
                    {
                        ClassTypeIndex = 0;
                    }
                }
                else
                {
                    ListClassType.Clear();
                }
                view.sync.Post(_ =>
                {
                    EnableSelect = true;
                }, null);
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// The hash code is the transaction ID of the query. Empty filters and the trailing true
        /// are passed straight to QueryCombPosition.
        /// </summary>
        public void ReloadPosition()
        {
            // The query's replies come back through OrderService_OnCombPosition.
            m_txid = this.GetHashCode().ToString();
            OrderService.QueryCombPosition(string.Empty, string.Empty, string.Empty, null, m_txid, true);
        }
        /// <summary>
        /// Rebuilds the strike and month tables for the selected class type and re-subscribes the
        /// underlying. The grids are filled afterwards on a worker thread.
        /// </summary>
        private void GetSymbolClassifications()
        {
            // The strike and month tables are cleared on the calling thread before the rows that
            // use them are cleared on the UI thread.
            list_month.Clear();
            list_strike.Clear();
            dict_real_strike.Clear();
            strike_strikePrice_map.Clear();
            dict_strike_setPRIADJ.Clear();
            dict_symbol_optionData.Clear();
            if (!string.IsNullOrEmpty(Underlying))
            {
                // The previous underlying is unsubscribed before the new one is chosen, so quotes
                // for both never arrive at once.
                QuoteService.UnSubSymbol(this.Underlying);
                Underlying = "";
            }
            // Resets the price to the "no price" marker so the next quote counts as the first.
            this.TradingPrice = (decimal)long.MinValue;
            string symbol = "";
            if (!string.IsNullOrEmpty(SelectedClassType))
            {
                Tuple<string, string> info;
                // A class type without an entry in dict_classType leaves the tables empty, but the
                // grids are still cleared and rebuilt below with no rows.
                if (this.dict_classType.TryGetValue(SelectedClassType, out info))
                {
                    string ExchangeCode = info.Item1;
                    string ClassTypeCode = info.Item2;
                    ClassTypeInfo CTInfo = this.SymbolInfoService.GetClassTypeInfo(ExchangeCode, ClassTypeCode, SymbolType.Option.ToString());
                    // list_month is replaced by a new list, not filled in place.
                    list_month = CTInfo.MonthList.ToList();
                    List<SymbolInfoBase> list = CTInfo.SymbolInfoDictionary.Values.ToList();
                    list_symbol.Clear();

                    decimal preSettlePrice = 0;
                    decimal nomalPrice = 0;
                    // Scans the symbols until one reference price is read from an unadjusted
                    // contract and one from an adjusted contract, then stops.
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (preSettlePrice > decimal.Zero && nomalPrice > decimal.Zero)
                        {
                            break;
                        }
                        var d = list[i];
                        string symbol2 = d.Symbol;
                        string setPRIADJ = Util.GetSingleInstrumentInfo("SetPRIADJ", symbol2);
                        // The test is on either price, so a plain contract read while nomalPrice
                        // is still zero overwrites preSettlePrice. The values kept are the last
                        // ones read before both became positive. A value that fails to parse
                        // becomes 0, and the scan goes on.
                        if (preSettlePrice <= decimal.Zero || nomalPrice <= decimal.Zero)
                        {
                            if (setPRIADJ == "")
                            {
                                decimal.TryParse(Util.GetSingleInstrumentInfo("6", symbol2), out preSettlePrice);
                            }
                            else
                            {
                                decimal.TryParse(Util.GetSingleInstrumentInfo("6", symbol2), out nomalPrice);
                            }
                        }
                    }

                    int decimals = 0;
                    if (list.Count > 0)
                    {
                        // The underlying comes from the first listed symbol. Example: an
                        // instrument field of 3.500 gives 3 decimals, which are used to round
                        // adjusted strikes.
                        symbol = Util.GetUnderlying(list[0].Symbol);
                        string instrumentInfo = Util.GetSingleInstrumentInfo("2", symbol);
                        // Decimal places are counted after the first '.' of the underlying's
                        // field. Without a '.', the whole string is counted.
                        decimals = instrumentInfo.Substring(instrumentInfo.IndexOf('.') + 1).Length;
                    }

                    for (int i = 0; i < list.Count; i++)
                    {
                        SymbolInfoBase item = list[i];
                        // Entries that are not options are skipped and add no strike.
                        if (item.SymbolType == SymbolType.Option)
                        {
                            OptionSymbolInfo optioninfo = item as OptionSymbolInfo;
                            if (optioninfo != null)
                            {
                                string symbol2 = optioninfo.Symbol;
                                if (string.IsNullOrEmpty(symbol))
                                {
                                    symbol = Util.GetUnderlying(symbol2);
                                }
                                list_symbol.Add(symbol2);
                                string[] arr = optioninfo.Symbol.Split(new char[] { '.' });
                                // By default the strike is the last dot-separated segment of the
                                // symbol.
                                decimal strike = decimal.Parse(arr[arr.Length - 1]);
                                // With more than seven segments, segments 6 and 7 are joined back
                                // with a dot to rebuild the strike, so a symbol ending ".3.5"
                                // gives 3.5.
                                if (arr.Length > 7)
                                {
                                    strike = decimal.Parse(arr[6] + "." + arr[7]);
                                }
                                string setPRIADJ = "";

                                // The suffix is cached per symbol, so later class-type switches
                                // skip the lookup.
                                if (!dict_symbol_setPRIADJ.TryGetValue(symbol2, out setPRIADJ))
                                {
                                    setPRIADJ = Util.GetSingleInstrumentInfo("SetPRIADJ", symbol2);
                                    dict_symbol_setPRIADJ[symbol2] = setPRIADJ;
                                }

                                decimal strike2 = strike;
                                // Only adjusted contracts get a strike key that differs from the
                                // printed strike.
                                if (setPRIADJ != "")
                                {
                                    if (preSettlePrice > decimal.Zero && nomalPrice > decimal.Zero)
                                    {
                                        // Adjusted contracts get a strike key rounded on the price
                                        // ratio, so they land on their own row next to the plain
                                        // strike. Example: strike 2.853, nomalPrice 1.05,
                                        // preSettlePrice 1, decimals 3 gives round(2.99565, 3) =
                                        // 2.996, then 2.996 / 1.05 ≈ 2.85333.
                                        strike2 = Math.Round(strike * nomalPrice / preSettlePrice, decimals, MidpointRounding.AwayFromZero) * preSettlePrice / nomalPrice;
                                    }
                                    else
                                    {
                                        string tickSize = Util.GetInstrumentInfo(symbol).TickSize;
                                        decimal temp = 0;
                                        if (decimal.TryParse(tickSize, out temp))
                                        {
                                            // Without both reference prices, a twentieth of a tick
                                            // is added so the adjusted key differs from the plain
                                            // strike but still sorts right after it. Example: tick
                                            // 0.001 gives a key of strike + 0.00005.
                                            strike2 += temp / 20;
                                        }
                                        else
                                        {
                                            // Fallback offset used when the tick size does not
                                            // parse as a decimal.
                                            strike2 += 0.00005m;
                                        }
                                    }
                                    // From here on, strike is the key shared by every table below.
                                    strike = strike2;
                                }

                                if (!list_strike.Contains(strike))
                                {
                                    list_strike.Add(strike);
                                }
                                // The key may be adjusted, but the printed strike stays the
                                // exchange's value for rebuilding symbols.
                                dict_real_strike[strike] = optioninfo.Strike;
                                // Written to the static map, so other instances see the same key
                                // for this symbol.
                                dict_symbol_strike[symbol2] = strike;
                                string month = optioninfo.Month;
                                if (!dict_month_strike_symbol.ContainsKey(month))
                                {
                                    dict_month_strike_symbol[month] = new Dictionary<decimal, string>();
                                }
                                // A later symbol with the same month and strike key replaces the
                                // earlier one.
                                dict_month_strike_symbol[month][strike] = optioninfo.Symbol;
                                if (!string.IsNullOrEmpty(setPRIADJ))
                                {
                                    dict_strike_setPRIADJ[strike] = setPRIADJ;
                                }
                                // Re-reads the cached suffix, which equals the value found above.
                                setPRIADJ = dict_symbol_setPRIADJ[symbol2];
                                if (setPRIADJ != "")
                                {
                                    // The display map appends the adjustment suffix so adjusted
                                    // rows can be told apart.
                                    strike_strikePrice_map[strike] = optioninfo.Strike + setPRIADJ;
                                }
                                else
                                {
                                    strike_strikePrice_map[strike] = optioninfo.Strike;
                                }
                            }
                        }
                    }
                }
                // Both lists are sorted ascending. AddPriceData and SetATM depend on this order.
                list_month.Sort();
                list_strike.Sort();

                // The clear is posted before the worker is queued. On a dispatcher that runs posts
                // in order, the old rows are gone before new rows arrive.
                view.sync.Post(_ =>
                {
                    priceDatas.Clear();
                    optionDatasCall.Clear();
                    optionDatasPut.Clear();
                }, null);
                // These assignments run the SymbolA, SymbolB, SideA and SideB setters, which
                // refresh the names, strategy and button state.
                this.SymbolA = "";
                this.SymbolB = "";
                this.SideA = 0;
                this.SideB = 0;
                this.Qty = 1;
                this.MaxQty = 1;
                this.OptionDataA = null;
                this.OptionDataB = null;
                // Grids are built off the calling thread. Row creation is posted back to the UI
                // thread.
                ThreadPool.QueueUserWorkItem(new WaitCallback(AddPriceData), null);
            }
            // An underlying is subscribed only when one was found. The quote handler then sets
            // TradingPrice and the highlight.
            if (!string.IsNullOrEmpty(symbol))
            {
                Underlying = symbol;
                QuoteService.SubSymbol(this.Underlying);
            }
            // Posted on every path, including when no class type is selected.
            view.sync.Post(_ =>
            {
                EnableSelect = true;
            }, null);
        }
        /// <summary>
        /// 添加price数据
        /// </summary>
        /// <param name="state"></param>
        private void AddPriceData(object state)
        {
            // Columns are rebuilt on the UI thread before the rows posted below.
            view.sync.Post(_ =>
            {
                view.dataGrid_Call.Columns.Clear();
                view.dataGrid_Put.Columns.Clear();
                for (int i = 0; i < list_month.Count; i++)
                {
                    // Call columns are added from the last month to the first and put columns from
                    // the first to the last. This is why list_call is reversed below while
                    // list_put is not.
                    string month1 = list_month[list_month.Count - i - 1];
                    string month2 = list_month[i];
                    var newCol1 = new DataGridTextColumn()
                    {
                        Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                        CellStyle = view.FindResource("MyCellStyle") as Style,
                        Header = month1.Substring(2),
                    };
                    var newCol2 = new DataGridTextColumn()
                    {
                        Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                        CellStyle = view.FindResource("MyCellStyle") as Style,
                        Header = month2.Substring(2),
                    };
                    view.dataGrid_Call.Columns.Add(newCol1);
                    view.dataGrid_Put.Columns.Add(newCol2);
                }
            }, null);
            // Iterates over a copy so that a reload clearing list_strike does not break this
            // worker-thread loop.
            foreach (var strike in list_strike.ToList())
            {
                // Every strike in list_strike has an entry here, because both are filled together.
                string strikeString = dict_real_strike[strike];
                string SetPriADJ = "";
                // On a miss, SetPriADJ becomes null. String concatenation treats null as empty, so
                // plain symbols are rebuilt without a suffix.
                dict_strike_setPRIADJ.TryGetValue(strike, out SetPriADJ);
                string broker_acc = "";
                // The account is read on the worker thread when the row is queued, not when it is
                // built.
                if (this.SelectedTradingAccount != null)
                {
                    broker_acc = this.SelectedTradingAccount.BrokerId + "-" + this.SelectedTradingAccount.AccountId;
                }
                // Each strike row is built in its own posted UI callback. The loop variables are
                // captured per iteration, so each callback sees its own strike.
                view.sync.Post(_ =>
                {
                    PriceData pd = new PriceData(strike, this);
                    priceDatas.Add(pd);
                    List<string> list_call = new List<string>();
                    List<string> list_put = new List<string>();
                    foreach (string month in list_month)
                    {
                        // The symbol is rebuilt from the exchange, class type, adjustment suffix,
                        // month, side and printed strike. Only months where the call exists get
                        // both entries. Other months get empty strings, so every row keeps one
                        // slot per month.
                        string symbol1 = "TC.O." + this.SelectedExchange + "." + this.SelectedClassType + SetPriADJ + "." + month + ".C." + strikeString;
                        string symbol2 = "TC.O." + this.SelectedExchange + "." + this.SelectedClassType + SetPriADJ + "." + month + ".P." + strikeString;
                        if (list_symbol.Contains(symbol1))
                        {
                            list_call.Add(symbol1);
                            list_put.Add(symbol2);
                        }
                        else
                        {
                            list_call.Add("");
                            list_put.Add("");
                        }
                    }
                    // Makes call cell indices line up with the reversed month columns. Put lists
                    // stay in month order.
                    list_call.Reverse();
                    OptionData opCall = new OptionData(strike, this);
                    this.optionDatasCall.Add(opCall);
                    // ListSymbol drives the per-cell lists below. Index i in each list is the same
                    // cell.
                    opCall.ListSymbol = list_call;
                    // Every slot gets an entry in each per-cell list, even empty ones, so that
                    // index i matches month column i in all lists.
                    foreach (var s in opCall.ListSymbol)
                    {
                        if (!string.IsNullOrEmpty(s))
                        {
                            // Only real symbols are mapped to their row. Lookups by symbol later
                            // rely on this map.
                            dict_symbol_optionData[s] = opCall;
                        }
                        opCall.Symbol.Add(s);
                        opCall.Data.Add("");
                        opCall.LongQty.Add("");
                        opCall.ShortQty.Add("");
                        opCall.LongVisibility.Add(Visibility.Collapsed);
                        opCall.ShortVisibility.Add(Visibility.Collapsed);
                        opCall.LongBG.Add(Brushes.Transparent);
                        opCall.ShortBG.Add(Brushes.Transparent);
                        opCall.LongOpacity.Add(1);
                        opCall.ShortOpacity.Add(1);
                        // Quantities are filled only when the account read above has cached legs.
                        // Otherwise every cell keeps its empty defaults.
                        if (this.dict_acc_position.ContainsKey(broker_acc))
                        {
                            int qtyLong = 0;
                            int qtyShort = 0;
                            if (!string.IsNullOrEmpty(s))
                            {
                                var keys = this.dict_acc_position[broker_acc].Keys.ToList();
                                foreach (var key in keys)
                                {
                                    string s2 = key.Split(',')[0];
                                    if (s2 == s)
                                    {
                                        Position position = this.dict_acc_position[broker_acc][key];
                                        qtyLong += position.LongAvailable;
                                        qtyShort += position.ShortAvailable;
                                    }
                                }
                            }
                            // IndexOf returns the first match. For an empty symbol this is the
                            // first empty slot, whose quantities stay empty.
                            int index = opCall.ListSymbol.IndexOf(s);
                            if (qtyLong > 0)
                            {
                                opCall.SetLongQty(index, qtyLong.ToString());
                                opCall.SetLongVisibility(index, Visibility.Visible);
                            }
                            else
                            {
                                opCall.SetLongQty(index, "");
                                opCall.SetLongVisibility(index, Visibility.Collapsed);
                            }
                            if (qtyShort > 0)
                            {
                                opCall.SetShortQty(index, "-" + qtyShort.ToString());
                                opCall.SetShortVisibility(index, Visibility.Visible);
                            }
                            else
                            {
                                opCall.SetShortQty(index, "");
                                opCall.SetShortVisibility(index, Visibility.Collapsed);
                            }
                        }
                    }
                    OptionData opPut = new OptionData(strike, this);
                    this.optionDatasPut.Add(opPut);
                    // Put rows keep list_put in month order, matching put columns added from the
                    // first month to the last.
                    opPut.ListSymbol = list_put;
                    foreach (var s in opPut.ListSymbol)
                    {
                        if (!string.IsNullOrEmpty(s))
                        {
                            dict_symbol_optionData[s] = opPut;
                        }
                        opPut.Symbol.Add(s);
                        opPut.Data.Add("");
                        opPut.LongQty.Add("");
                        opPut.ShortQty.Add("");
                        opPut.LongVisibility.Add(Visibility.Collapsed);
                        opPut.ShortVisibility.Add(Visibility.Collapsed);
                        opPut.LongBG.Add(Brushes.Transparent);
                        opPut.ShortBG.Add(Brushes.Transparent);
                        opPut.LongOpacity.Add(1);
                        opPut.ShortOpacity.Add(1);
                        if (this.dict_acc_position.ContainsKey(broker_acc))
                        {
                            int qtyLong = 0;
                            int qtyShort = 0;
                            if (!string.IsNullOrEmpty(s))
                            {
                                var keys = this.dict_acc_position[broker_acc].Keys.ToList();
                                foreach (var key in keys)
                                {
                                    string s2 = key.Split(',')[0];
                                    if (s2 == s)
                                    {
                                        Position position = this.dict_acc_position[broker_acc][key];
                                        qtyLong += position.LongAvailable;
                                        qtyShort += position.ShortAvailable;
                                    }
                                }
                            }
                            int index = opPut.ListSymbol.IndexOf(s);
                            if (qtyLong > 0)
                            {
                                opPut.SetLongQty(index, qtyLong.ToString());
                                opPut.SetLongVisibility(index, Visibility.Visible);
                            }
                            else
                            {
                                opPut.SetLongQty(index, "");
                                opPut.SetLongVisibility(index, Visibility.Collapsed);
                            }
                            if (qtyShort > 0)
                            {
                                opPut.SetShortQty(index, "-" + qtyShort.ToString());
                                opPut.SetShortVisibility(index, Visibility.Visible);
                            }
                            else
                            {
                                opPut.SetShortQty(index, "");
                                opPut.SetShortVisibility(index, Visibility.Collapsed);
                            }
                        }
                    }
                    // Recolours the price rows after each row is added, so the highlight holds
                    // while the grid fills.
                    SetATM();
                }, null);
            }
        }
        /// <summary>
        /// 计算symbolB
        /// </summary>
        public void FindSymbolB()
        {
            list_filter_symbol_long.Clear();
            list_filter_symbol_short.Clear();
            dict_symbol_strategy.Clear();
            dict_symbol_combPosition.Clear();
            if (!string.IsNullOrEmpty(this.SymbolA) && this.SelectedTradingAccount != null)
            {
                string acc = this.SelectedTradingAccount.BrokerId + "-" + this.SelectedTradingAccount.AccountId;
                if (this.dict_acc_position.ContainsKey(acc))
                {
                    // SymbolA needs at least five dot-separated segments, or the indexing throws.
                    string[] symbol = this.SymbolA.Split(new char[] { '.' });
                    string nonFuturePart = symbol[2];
                    string month = symbol[3];
                    string strikePart = symbol[4];
                    var keys = this.dict_acc_position[acc].Keys.ToList();
                    // Each leg of the account is checked against every combination of the account,
                    // so the work grows with legs times combinations.
                    foreach (var key in keys)
                    {
                        string item = key.Split(',')[0];
                        if (item == this.SymbolA)
                        {
                            continue;
                        }
                        // Assumes the account also has a combination cache entry. A missing entry
                        // throws KeyNotFoundException.
                        var keys2 = this.dict_acc_combposition[acc].Keys.ToList();
                        foreach (var key2 in keys2)
                        {
                            var p = this.dict_acc_combposition[acc][key2];
                            string strategy = p.OptCombCode;
                            int s = -1;
                            // TryParse sets s to 0 when parsing fails, and 0 matches no case
                            // below.
                            int.TryParse(strategy, out s);
                            bool add = false;
                            // In this branch SymbolA is the combination's first leg and item its
                            // second. SideA 1 accepts codes 1 to 4, and any other SideA accepts
                            // codes 5 and 6. Every accepted partner goes to the short list.
                            if (p.SymbolA == this.SymbolA && p.SymbolB == item)
                            {
                                if (this.SideA == 1)//权利仓
                                {
                                    switch (s)
                                    {
                                        case 1://权利仓(多头)VerticalSpread(B)
                                            list_filter_symbol_short.Add(item);
                                            add = true;
                                            break;
                                        case 2://权利仓(多头)RiskReversal(B)
                                            list_filter_symbol_short.Add(item);
                                            add = true;
                                            break;
                                        case 3://权利仓(多头)Straddle(B)
                                            list_filter_symbol_short.Add(item);
                                            add = true;
                                            break;
                                        case 4://权利仓(多头)Strangle(B)
                                            list_filter_symbol_short.Add(item);
                                            add = true;
                                            break;
                                    }
                                }
                                else //义务仓
                                {
                                    switch (s)
                                    {
                                        case 5://义务仓(空头)VerticalSpread(S)
                                            list_filter_symbol_short.Add(item);
                                            add = true;
                                            break;
                                        case 6://义务仓(空头)Straddle(S)
                                            list_filter_symbol_short.Add(item);
                                            add = true;
                                            break;
                                    }
                                }
                            }
                            else if (
                                p.SymbolB == this.SymbolA
                                && p.SymbolA == item
                                && SideA != 1
                                )
                            {
                                switch (s)
                                {
                                    case 1://权利仓(多头)VerticalSpread(B)
                                        list_filter_symbol_long.Add(item);
                                        add = true;
                                        break;
                                    case 2://权利仓(多头)RiskReversal(B)
                                        list_filter_symbol_long.Add(item);
                                        add = true;
                                        break;
                                    case 3://权利仓(多头)Straddle(B)
                                        list_filter_symbol_long.Add(item);
                                        add = true;
                                        break;
                                    case 4://权利仓(多头)Strangle(B)
                                        list_filter_symbol_long.Add(item);
                                        add = true;
                                        break;
                                    case 5://义务仓(空头)VerticalSpread(S)
                                        list_filter_symbol_short.Add(item);
                                        add = true;
                                        break;
                                    case 6://义务仓(空头)Straddle(S)
                                        list_filter_symbol_short.Add(item);
                                        add = true;
                                        break;
                                }
                            }
                            // A partner with several leg keys is processed once per key, so it can
                            // be added to a filter list more than once.
                            if (add)
                            {
                                // A partner found in several combinations keeps the last code
                                // seen. All its combinations are kept by ID for SetMaxQty and
                                // Send.
                                dict_symbol_strategy[item] = s;
                                if (!dict_symbol_combPosition.ContainsKey(item))
                                {
                                    dict_symbol_combPosition[item] = new Dictionary<string, Position>();
                                }
                                dict_symbol_combPosition[item][p.OptCombID] = p;
                            }
                        }
                    }
                }
            }

            // Runs even without SymbolA, which restores full opacity on every cell.
            FilterSymbolB();
        }
        /// <summary>
        /// With a leg chosen, every cell is dimmed except the opposite side of SymbolA's own cell
        /// and the partner sides found by FindSymbolB.
        /// </summary>
        private void FilterSymbolB()
        {
            if (string.IsNullOrEmpty(this.SymbolA))
            {
                foreach (var d in optionDatasCall)
                {
                    for (int i = 0; i < list_month.Count; i++)
                    {
                        d.SetLongOpacity(i, true);
                        d.SetShortOpacity(i, true);
                    }
                }
                foreach (var d in optionDatasPut)
                {
                    for (int i = 0; i < list_month.Count; i++)
                    {
                        d.SetLongOpacity(i, true);
                        d.SetShortOpacity(i, true);
                    }
                }
            }
            else
            {
                foreach (var d in optionDatasCall)
                {
                    for (int i = 0; i < list_month.Count; i++)
                    {
                        // ListSymbol must have one entry per month, or the indexing here fails.
                        if (d.ListSymbol[i] == this.SymbolA)
                        {
                            if (this.SideA == 1)//权利仓
                            {
                                // For SymbolA's own cell, only the side not chosen by SideA is
                                // dimmed. The other side's opacity is left as it was.
                                d.SetShortOpacity(i, false);
                            }
                            else//义务仓
                            {
                                d.SetLongOpacity(i, false);
                            }
                        }
                        else
                        {
                            d.SetLongOpacity(i, false);
                            d.SetShortOpacity(i, false);
                        }
                    }
                }
                foreach (var d in optionDatasPut)
                {
                    for (int i = 0; i < list_month.Count; i++)
                    {
                        if (d.ListSymbol[i] == this.SymbolA)
                        {
                            if (this.SideA == 1)//权利仓
                            {
                                d.SetShortOpacity(i, false);
                            }
                            else//义务仓
                            {
                                d.SetLongOpacity(i, false);
                            }
                        }
                        else
                        {
                            d.SetLongOpacity(i, false);
                            d.SetShortOpacity(i, false);
                        }
                    }
                }

                // Partner cells are re-shown only on the side of the list they came from: short
                // cells for the short list and long cells for the long list.
                foreach (string item in list_filter_symbol_short)
                {
                    if (item != this.SymbolA)
                    {
                        OptionData d;
                        if (dict_symbol_optionData.TryGetValue(item, out d))
                        {
                            int i = d.ListSymbol.IndexOf(item);
                            d.SetShortOpacity(i, true);
                        }
                    }
                }
                foreach (string item in list_filter_symbol_long)
                {
                    if (item != this.SymbolA)
                    {
                        OptionData d;
                        if (dict_symbol_optionData.TryGetValue(item, out d))
                        {
                            int i = d.ListSymbol.IndexOf(item);
                            d.SetLongOpacity(i, true);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 发送
        /// </summary>
        public void Send()
        {
            try
            {
                if (this.SelectedTradingAccount == null || string.IsNullOrEmpty(this.SymbolA) || string.IsNullOrEmpty(this.SymbolB))
                {
                    return;
                }
                int qty = Qty;
                // Uses the combinations kept by the last FindSymbolB. SymbolA is only checked for
                // being non-empty here.
                if (dict_symbol_combPosition.TryGetValue(this.SymbolB, out Dictionary<string, Position> positions))
                {
                    foreach (string key in positions.Keys)
                    {
                        Position p = positions[key];
                        Logger.Debug(this, $"[Send] OptCombID={key} SumLongQty={p.SumLongQty} SumShortQty={p.SumShortQty}");
                        // Once qty reaches 0, q is clamped to 0 and the continue below skips the
                        // rest.
                        if (qty > 0)
                        {
                            int side = 0;
                            // The dissolve side follows whichever sum is larger. A tie is sent as
                            // side 2.
                            if (p.SumLongQty > p.SumShortQty)
                            {
                                side = (int)Puzzle.Predefine.Domains.Side.Buy;
                            }
                            else
                            {
                                side = (int)Puzzle.Predefine.Domains.Side.Sell;
                            }
                            // A combination's size is the larger of its two sums. The requested
                            // quantity is spread over combinations in dictionary order. Example:
                            // Qty 5 with combinations of 3 and 4 sends 3, then 2, then stops.
                            int q = Math.Max(p.SumLongQty, p.SumShortQty);
                            if (q > qty)
                            {
                                q = qty;
                            }
                            Logger.Debug(this, $"[Send] OptCombID={key} q={q}");
                            qty -= q;

                            Logger.Debug(this, $"[Send] OptCombID={key} qty={qty}");
                            // Once the quantity is used up, q becomes 0 and the remaining
                            // combinations are skipped.
                            if (q <= 0)
                            {
                                Logger.Debug(this, $"[Send] OptCombID={key} --> return");
                                continue;
                            }
                            // Each combination is dissolved through its own OPTCOMB request with
                            // action type 2, carrying its combination code, ID and hedge flags.
                            string sOrder = $"SYMBOL={p.Symbol}&SIDE={side}&VOLUME={q}&ACTIONTYPE={2}&OPTCOMB_CODE={p.OptCombCode}&OPTCOMB_ID={p.OptCombID}&HedgeFlag={p.HedgeFlag}&HedgeFlag2={p.HedgeFlag2}";
                            string account = $"{this.SelectedTradingAccount.BrokerId}-{this.SelectedTradingAccount.AccountId}";
                            Logger.Debug(this, $"[Send] TradeAPI.GeneralQuery OPTCOMB {sOrder} {account}");
                            // Each combination is sent as a separate GeneralQuery call with index
                            // 1 and the selected account's key.
                            int index = 1;
                            OrderService.GeneralQuery(index, "OPTCOMB", sOrder, 1, account);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Sets MaxQty and Qty from the combinations FindSymbolB kept for SymbolB. maxA stays at
        /// int.MaxValue, so only maxB limits the result. A combination with equal sums adds 0, so a
        /// single balanced combination gives MaxQty 0 and Qty 0.
        /// </summary>
        public void SetMaxQty()
        {
            // int.MaxValue means "no limit found". If there are no combinations for SymbolB, the
            // maximum falls back to 1.
            int maxA = int.MaxValue;
            int maxB = int.MaxValue;
            Dictionary<string, Position> positions;
            if (!string.IsNullOrEmpty(this.SymbolB) && dict_symbol_combPosition.TryGetValue(this.SymbolB, out positions))
            {
                foreach (string key in positions.Keys)
                {
                    Position p = positions[key];
                    // Each combination adds the gap between its long and short sums. Example: sums
                    // 3/0 and 0/2 give MaxQty 5.
                    int q = Math.Abs(p.SumLongQty - p.SumShortQty);
                    if (maxB == int.MaxValue)
                    {
                        maxB = q;
                    }
                    else
                    {
                        maxB += q;
                    }
                }
            }
            int max = Math.Min(maxA, maxB);
            if (max == int.MaxValue)
            {
                max = 1;
            }
            this.MaxQty = max;
            // The quantity is reset to the full maximum whenever the maximum is recalculated.
            this.Qty = max;
        }

        #region Bindings
        private TradingAccount _SelectedTradingAccount = null;
        /// <summary>
        /// The setter compares references, so assigning the same account object does nothing. A new
        /// account, or null, rebuilds the exchange list.
        /// </summary>
        public TradingAccount SelectedTradingAccount
        {
            get { return _SelectedTradingAccount; }
            set
            {
                if (_SelectedTradingAccount == value)
                {
                    return;
                }
                SetProperty(ref _SelectedTradingAccount, value);

                UpdateExchangeList();
            }
        }

        private ObservableCollection<ComboBoxItem> _ListAccount = new ObservableCollection<ComboBoxItem>();
        private int _AccountIndex = -1;
        /// <summary>
        /// Combo index of the selected account. -1 means none.
        /// </summary>
        public int AccountIndex
        {
            get { return _AccountIndex; }
            set
            {
                if (_AccountIndex == value)
                {
                    return;
                }
                SetProperty(ref _AccountIndex, value);
                // Send blocks until the controls are disabled. The account switch itself is posted
                // and happens later.
                view.sync.Send(_ =>
                {
                    EnableSelect = false;
                }, null);
                // A negative index clears the account, which also clears the exchange list through
                // its setter.
                if (_AccountIndex < 0)
                {
                    SelectedTradingAccount = null;
                    return;
                }
                if (_AccountIndex >= 0 && ListAccount.Count > _AccountIndex)
                {
                    view.sync.Post(_ =>
                    {
                        // _AccountIndex is read when the post runs, not when it was queued, so a
                        // later change in between selects the newer index.
                        string acc = ListAccount[_AccountIndex].Tag.ToString();
                        foreach (var ta in OrderService.GetTradingAccount())
                        {
                            if ($"{ta.BrokerId}-{ta.AccountId}" == acc)
                            {
                                // On this path the account setter, and so UpdateExchangeList, runs
                                // on the UI thread, and UpdatePositionQty runs after it.
                                SelectedTradingAccount = ta;
                                // Quantities are refreshed for the newly selected account.
                                UpdatePositionQty();
                                break;
                            }
                        }
                    }, null);
                }
            }
        }
        public ObservableCollection<ComboBoxItem> ListAccount
        {
            get { return _ListAccount; }
            set
            {
                if (_ListAccount == value)
                {
                    return;
                }
                SetProperty(ref _ListAccount, value);
            }
        }

        private bool _EnableSelect = false;
        /// <summary>
        /// Starts false. The index setters turn it off synchronously, and the list updates post it
        /// back on.
        /// </summary>
        public bool EnableSelect
        {
            get { return _EnableSelect; }
            set
            {
                if (_EnableSelect == value)
                {
                    return;
                }
                SetProperty(ref _EnableSelect, value);
            }
        }

        private ObservableCollection<ComboBoxItem> _ListExchange = new ObservableCollection<ComboBoxItem>();
        private int _ExchangeIndex = -1;
        private string _SelectedExchange;
        /// <summary>
        /// Combo index of the selected exchange. -1 means none.
        /// </summary>
        public int ExchangeIndex
        {
            get { return _ExchangeIndex; }
            set
            {
                if (_ExchangeIndex == value)
                {
                    return;
                }
                SetProperty(ref _ExchangeIndex, value);
                view.sync.Send(_ =>
                {
                    EnableSelect = false;
                }, null);
                if (_ExchangeIndex >= 0 && ListExchange.Count > _ExchangeIndex)
                {
                    // The exchange name is read on the UI thread. Setting it chains into
                    // UpdateClassTypeList.
                    view.sync.Post(_ =>
                    {
                        SelectedExchange = ListExchange[_ExchangeIndex].Tag.ToString();
                    }, null);
                }
                else
                {
                    // An empty exchange makes UpdateClassTypeList, through its setter, clear the
                    // class-type list.
                    this.SelectedExchange = "";
                }
            }
        }
        public ObservableCollection<ComboBoxItem> ListExchange
        {
            get { return _ListExchange; }
            set
            {
                if (_ListExchange == value)
                {
                    return;
                }
                SetProperty(ref _ListExchange, value);
            }
        }

        private ObservableCollection<ComboBoxItem> _ListClassType = new ObservableCollection<ComboBoxItem>();
        private int _ClassTypeIndex = -1;
        private string _SelectedClassType;
        /// <summary>
        /// Combo index of the selected class type. Unlike the exchange index, the tag is read
        /// synchronously here, not posted.
        /// </summary>
        public int ClassTypeIndex
        {
            get { return _ClassTypeIndex; }
            set
            {
                if (_ClassTypeIndex == value)
                {
                    return;
                }
                SetProperty(ref _ClassTypeIndex, value);
                view.sync.Send(_ =>
                {
                    EnableSelect = false;
                }, null);
                if (_ClassTypeIndex >= 0 && ListClassType.Count > _ClassTypeIndex)
                {
                    this.SelectedClassType = ListClassType[_ClassTypeIndex].Tag.ToString();
                }
                else
                {
                    this.SelectedClassType = "";
                }
            }
        }
        public ObservableCollection<ComboBoxItem> ListClassType
        {
            get { return _ListClassType; }
            set
            {
                if (_ListClassType == value)
                {
                    return;
                }
                SetProperty(ref _ListClassType, value);
            }
        }

        /// <summary>
        /// Equality is by string value, so reselecting the same exchange does not rebuild the
        /// class-type list.
        /// </summary>
        public string SelectedExchange
        {
            get { return _SelectedExchange; }
            set
            {
                if (_SelectedExchange == value)
                {
                    return;
                }
                SetProperty(ref _SelectedExchange, value);
                UpdateClassTypeList();
            }
        }
        /// <summary>
        /// Reselecting the same class type does not rebuild the grids.
        /// </summary>
        public string SelectedClassType
        {
            get { return _SelectedClassType; }
            set
            {
                if (_SelectedClassType == value)
                {
                    return;
                }
                SetProperty(ref _SelectedClassType, value);
                // Setting the class type chains straight into the full grid rebuild.
                GetSymbolClassifications();
            }
        }

        private string _Underlying = null;
        /// <summary>
        /// No equality check, so every assignment raises the change through SetProperty.
        /// </summary>
        public string Underlying
        {
            get { return _Underlying; }
            set
            {
                SetProperty(ref _Underlying, value);
            }
        }

        /// <summary>
        /// long.MinValue cast to decimal marks "no price yet". The quote handler and SetATM test
        /// for this exact value.
        /// </summary>
        private decimal _TradingPrice = (decimal)long.MinValue;
        public decimal TradingPrice
        {
            get { return _TradingPrice; }
            set
            {
                SetProperty(ref _TradingPrice, value);
            }
        }

        private bool _IsLoading = true;
        public bool IsLoading
        {
            get { return _IsLoading; }
            set
            {
                if (_IsLoading == value)
                {
                    return;
                }
                SetProperty(ref _IsLoading, value);
            }
        }

        private string _SymbolA = null;
        private string _SymbolB = null;
        private int _SideA = 0;
        private int _SideB = 0;
        public string SymbolA
        {
            get { return _SymbolA; }
            set
            {
                // Every assignment, even an unchanged one, recomputes the display name and the
                // button state.
                SetProperty(ref _SymbolA, value);

                SetSymbolNameA();
                SetButtonEnable();
            }
        }
        public string SymbolB
        {
            get { return _SymbolB; }
            set
            {
                SetProperty(ref _SymbolB, value);

                SetSymbolNameB();
                SetButtonEnable();
            }
        }
        /// <summary>
        /// Changing a side refreshes only the display name. The button state depends on the symbols
        /// alone.
        /// </summary>
        public int SideA
        {
            get { return _SideA; }
            set
            {
                SetProperty(ref _SideA, value);
                SetSymbolNameA();
            }
        }
        public int SideB
        {
            get { return _SideB; }
            set
            {
                SetProperty(ref _SideB, value);
                SetSymbolNameB();
            }
        }
        /// <summary>
        /// Uses the symbol info name, or the raw symbol when none is found, then appends a side
        /// label from resources. SideA 1 gives the long label, and any other value gives the short
        /// label.
        /// </summary>
        private void SetSymbolNameA()
        {
            if (string.IsNullOrEmpty(this.SymbolA))
            {
                this.SymbolNameA = "";
                return;
            }
            string name = "";
            SymbolInfoBase info = this.SymbolInfoService.GetSymbolInfo(this.SymbolA);
            if (info != null)
            {
                name = info.Name;
            }
            else
            {
                name = this.SymbolA;
            }
            if (this.SideA == 1)
            {
                name += "-" + Func.GetResource("PositionDissolve.LongPosition", "权利仓").ToString();// "权利仓";
            }
            else
            {
                name += "-" + Func.GetResource("PositionDissolve.ShortPosition", "义务仓").ToString();// "义务仓";
            }
            this.SymbolNameA = name;
        }

        /// <summary>
        /// Mirrors SetSymbolNameA for SymbolB and also sets Strategy from dict_symbol_strategy.
        /// StrategyName therefore follows the partner picked from FindSymbolB's results.
        /// </summary>
        private void SetSymbolNameB()
        {
            if (string.IsNullOrEmpty(this.SymbolB))
            {
                this.SymbolNameB = "";
                // Strategy -1 clears the strategy name.
                this.Strategy = -1;
                return;
            }
            string name = "";
            SymbolInfoBase info = this.SymbolInfoService.GetSymbolInfo(this.SymbolB);
            if (info != null)
            {
                name = info.Name;
            }
            else
            {
                name = this.SymbolB;
            }
            if (this.SideB == 1)
            {
                name += "-" + Func.GetResource("PositionDissolve.LongPosition", "权利仓").ToString();// "权利仓";
            }
            else
            {
                name += "-" + Func.GetResource("PositionDissolve.ShortPosition", "义务仓").ToString();// "义务仓";
            }
            this.SymbolNameB = name;
            int s;
            if (this.dict_symbol_strategy.TryGetValue(this.SymbolB, out s))
            {
                this.Strategy = s;
            }
            else
            {
                this.Strategy = -1;
            }
        }

        private OptionData _OptionDataA = null;
        public OptionData OptionDataA
        {
            get { return _OptionDataA; }
            set
            {
                SetProperty(ref _OptionDataA, value);
            }
        }

        private OptionData _OptionDataB = null;
        public OptionData OptionDataB
        {
            get { return _OptionDataB; }
            set
            {
                SetProperty(ref _OptionDataB, value);
            }
        }

        private string _SymbolNameA = null;
        public string SymbolNameA
        {
            get { return _SymbolNameA; }
            set
            {
                SetProperty(ref _SymbolNameA, value);
            }
        }
        
        private string _SymbolNameB = null;
        public string SymbolNameB
        {
            get { return _SymbolNameB; }
            set
            {
                SetProperty(ref _SymbolNameB, value);
            }
        }

        private int _Strategy = -1;
        /// <summary>
        /// -1 means no strategy. Any other value is looked up as a resource name.
        /// </summary>
        public int Strategy
        {
            get { return _Strategy; }
            set
            {
                SetProperty(ref _Strategy, value);
                if (_Strategy > -1)
                {
                    // The strategy name is a resource keyed by the combination code. It is empty
                    // when the code has no resource.
                    StrategyName = Func.GetResource(string.Format("OptCombCodeString.{0}", _Strategy), "").ToString();
                }
                else
                {
                    StrategyName = "";
                }
            }
        }

        private string _StrategyName = null;
        public string StrategyName
        {
            get { return _StrategyName; }
            set
            {
                SetProperty(ref _StrategyName, value);
            }
        }

        private int _MaxQty = 1;
        public int MaxQty
        {
            get { return _MaxQty; }
            set
            {
                SetProperty(ref _MaxQty, value);
            }
        }

        private int _Qty = 1;
        /// <summary>
        /// The setter does not check the value against MaxQty. Send uses it as given.
        /// </summary>
        public int Qty
        {
            get { return _Qty; }
            set
            {
                SetProperty(ref _Qty, value);
            }
        }
        
        private bool _ButtonEnable = false;
        public bool ButtonEnable
        {
            get { return _ButtonEnable; }
            set
            {
                SetProperty(ref _ButtonEnable, value);
            }
        }
        /// <summary>
        /// The button is enabled only when both legs are chosen. Quantities and sides are not
        /// considered.
        /// </summary>
        private void SetButtonEnable()
        {
            if (string.IsNullOrEmpty(this.SymbolA) || string.IsNullOrEmpty(this.SymbolB))
            {
                this.ButtonEnable = false;
                return;
            }
            this.ButtonEnable = true;
        }
        #endregion
    }
}
