using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.Concurrent;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Domains.Services.Order;
using System.Globalization;
using I4Framework;
using Puzzle.Interfaces.Infrastructure;

namespace OptionChains.ViewModels
{
    public class TQuoteViewModel : BindableBase
    {
        /// <summary>
        /// Shared logger taken from the module when the type is first used. Most catch blocks below
        /// report through it, so failures are logged and swallowed rather than passed to callers.
        /// </summary>
        private static readonly ICommonLogs commonLogs = OptionChainsModule.CommonLogs;

        /// <summary>
        /// Owning chain view. Its sync context carries row changes to the UI thread, and its
        /// targetQuoteView receives the hot-month IV and the underlying position figures. Most
        /// methods use it without a null check, so it must be assigned before events are wired.
        /// </summary>
        public Views.OptionChainsView parent;
        /// <summary>
        /// Grid view bound to the row collections. Most code reaches the owning view as
        /// view.parent, and several handlers change its panels directly, so this field must also be
        /// set before any callback runs.
        /// </summary>
        public Views.TQuoteView view;

        #region property
        #region attribute
        /// <summary>
        /// Greeks type passed when subscribing underlying G and F symbols. UpdateGreeks compares
        /// GreeksData.GreeksType with it to send month-level volatility data to the title rows
        /// instead of to option rows.
        /// </summary>
        public const string GREEKS_TYPE_VOLATILITY = "Volatility";

        private Dictionary<string, int> dict_month_tradingDate = new Dictionary<string, int>();

        /// <summary>
        /// Each call symbol and its put twin, appended by SetOptionData and cleared at the start of
        /// SetUnderlying. OnSetTopic scans it for the first option of a month when it looks up a
        /// replacement Underlying.G symbol.
        /// </summary>
        public List<string> list_all_symbol = new List<string>();
        /// <summary>
        /// Months whose strike rows are expanded in the grid. ShowHideMonth picks show or hide from
        /// it, ChangeShowStrike skips months that are not in it, and SetOptionData adds or removes
        /// a month after a show or hide completes.
        /// </summary>
        public List<string> list_show_month = new List<string>{ };

        /// <summary>
        /// Option symbols (the call and put of each shown strike) that this view has subscribed or
        /// is about to subscribe. Quote and greeks callbacks drop symbols found neither here nor in
        /// the underlying lists, and half its count decides when the first-data scroll-bar refresh
        /// fires.
        /// </summary>
        public List<string> list_sub_symbols = new List<string>();
        /// <summary>
        /// Underlyings from dict_Underlying that are subscribed for quotes only; SubUnderlying and
        /// UnSubUnderlying keep this list and the service subscription in step.
        /// </summary>
        public List<string> list_sub_underlyings = new List<string>();
        /// <summary>
        /// Underlying.G symbols subscribed for quotes and volatility greeks. Their quotes set each
        /// month's target price and move the ATM.
        /// </summary>
        public List<string> list_sub_underlyingsG = new List<string>();
        /// <summary>
        /// Underlying.F symbols subscribed for quotes and volatility greeks. Their greeks fill the
        /// month title IV and straddle cells and the days-left values.
        /// </summary>
        public List<string> list_sub_underlyingsF = new List<string>();

        /// <summary>
        /// Per month, the strikes that may be shown, after SetPRIADJ adjustment and after the
        /// parent's ShowSetPRIADJ filter. It is sorted after each rebuild, because SetATM, the
        /// window code and ChangeShowStrike all index into it by position.
        /// </summary>
        public Dictionary<string, List<decimal>> dict_list_price = new Dictionary<string, List<decimal>>();
        /// <summary>
        /// Maps month,strike to the strike text to display: the raw strike, or the raw strike plus
        /// the SetPRIADJ suffix for adjusted SSE or SZSE options. For adjusted strikes the key
        /// holds the adjusted value. GetStrikePrice searches this map in reverse.
        /// </summary>
        public Dictionary<string, string> strike_strikePrice_map = new Dictionary<string, string>();
        /// <summary>
        /// Symbol to its row for every call and put built by SetOptionData. Quote, greeks,
        /// position, working-order and sim updates all find their row here, and symbols with no
        /// entry are ignored by all of them.
        /// </summary>
        public Dictionary<string, OptionData> dict_symbol = new Dictionary<string, OptionData>();

        /// <summary>
        /// Per month, the underlying that Common.GetUnderlying returns for the month's first
        /// option; empty until SetUnderlying resolves it. Its tick size sets digit_len, and it is
        /// subscribed for quotes when the last month is built.
        /// </summary>
        public Dictionary<string, string> dict_Underlying = new Dictionary<string, string>();
        /// <summary>
        /// Per month, the Underlying.G symbol read from instrument info. Its quotes set
        /// dict_target_price and move the ATM. An empty value marks a month that SetUnderlying has
        /// not resolved yet, and OnSetTopic can replace the value.
        /// </summary>
        public Dictionary<string, string> dict_UnderlyingG = new Dictionary<string, string>();
        /// <summary>
        /// Per month, the tick size text of the Underlying.G symbol; gamma display modes 1 to 3
        /// multiply by it. The empty seed value parses to 0.
        /// </summary>
        public Dictionary<string, string> dict_UnderlyingG_TickSize = new Dictionary<string, string>();
        /// <summary>
        /// Per month, the Underlying.F symbol, or a built '.mix' symbol for adjusted options
        /// outside SSE and SZSE. Volatility and REAL greeks records are matched to months through
        /// this value.
        /// </summary>
        public Dictionary<string, string> dict_UnderlyingF = new Dictionary<string, string>();
        /// <summary>原始的Strike 或 調整後的Strike</summary>
        public Dictionary<string, decimal> dict_atm_price = new Dictionary<string, decimal>();
        /// <summary>
        /// Per month, the tick size text of dict_Underlying, fetched once by SetOptionData while
        /// empty. Its decimals become digit_len; for example "0.001" gives 3.
        /// </summary>
        public Dictionary<string, string> dict_target_tick_underlying = new Dictionary<string, string>();
        /// <summary>
        /// Per month, remaining trading days, -1 until known. SetUnderlying sets it from the
        /// service's trading-day count minus one, REAL greeks set it from TDate, and CalcLeftDay
        /// pushes it to the rows.
        /// </summary>
        public Dictionary<string, int> dict_month_TDate = new Dictionary<string, int>();
        /// <summary>
        /// Per month, calendar days to expiry, -1 until known. While it is negative, SetOptionData
        /// and ChangeShowStrike work it out from the expiration date and push it to the month's
        /// rows.
        /// </summary>
        public Dictionary<string, int> dict_month_CalendarDays = new Dictionary<string, int>();
        /// <summary>
        /// Per month, expiry as yy/MM/dd text, empty until a date that has not passed is found. The
        /// call title row shows it as 20yy-MM-dd.
        /// </summary>
        public Dictionary<string, string> dict_endDate = new Dictionary<string, string>();

        /// <summary>
        /// Per month, the settlement time text of the last option that SetUnderlying examined for
        /// that month.
        /// </summary>
        public Dictionary<string, string> dict_SettlementTime = new Dictionary<string, string>();

        /// <summary>
        /// Per month, the strikes whose rows are currently in the grid, in the order they were
        /// added. Underlying price updates sort it and compare the new price with its two ends to
        /// choose between ReSetATM and SetATM.
        /// </summary>
        public Dictionary<string, List<decimal>> dict_showPriceList = new Dictionary<string, List<decimal>>();

        /// <summary>
        /// Distinct SetPRIADJ suffixes seen on SSE or SZSE options in any month. While it has
        /// entries the parent shows its adjusted-strike toggle; nothing in this class clears it.
        /// </summary>
        public List<string> list_SetPRIADJ = new List<string>();

        /// <summary>
        /// Decimal count passed to each new PriceData. SetOptionData recomputes it from the tick
        /// size on every call, then sets it to -1 when it meets a symbol without SSE or SZSE in it,
        /// and it stays -1 for the remaining rows of that call.
        /// </summary>
        private int digit_len;
        #endregion

        #region property
        /// <summary>
        /// Starts with column headers only; the setter below raises a change only when the value
        /// actually differs.
        /// </summary>
        private System.Windows.Controls.DataGridHeadersVisibility _HeaderVisibility = System.Windows.Controls.DataGridHeadersVisibility.Column;
        /// <summary>
        /// Strike column rows: each month's title row followed by the strikes shown for that month.
        /// The call and put collections hold their rows at the same positions, and the insert code
        /// uses the title index found here for all three.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<PriceData> priceDatas
            = new System.Collections.ObjectModel.ObservableCollection<PriceData>();
        /// <summary>
        /// Call column rows, kept at positions that match priceDatas.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<OptionData> optionDatasCall
            = new System.Collections.ObjectModel.ObservableCollection<OptionData>();
        /// <summary>
        /// Put column rows, kept at positions that match priceDatas.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<OptionData> optionDatasPut
            = new System.Collections.ObjectModel.ObservableCollection<OptionData>();

        /// <summary>
        /// Every row ever built, shown or not, keyed by month,strike with the strike written as the
        /// decimal's own text. A lookup must use the same decimal value that built the key, which
        /// is why adjusted strikes go through dict_real_price_mapping.
        /// </summary>
        public Dictionary<string, PriceData> dict_priceData = new Dictionary<string, PriceData>();
        public Dictionary<string, OptionData> dict_optionDataC = new Dictionary<string, OptionData>();
        public Dictionary<string, OptionData> dict_optionDataP = new Dictionary<string, OptionData>();

        /// <summary>
        /// One title row per month in each column, created once by SetOptionData with AddType 0.
        /// They carry month-level values such as IV, straddle, underlying price and days left, and
        /// every row-removal path in this class skips rows with IsTitle set.
        /// </summary>
        public Dictionary<string, PriceData> dict_priceData_title = new Dictionary<string, PriceData>();
        public Dictionary<string, OptionData> dict_optionDataC_title = new Dictionary<string, OptionData>();
        public Dictionary<string, OptionData> dict_optionDataP_title = new Dictionary<string, OptionData>();

        /// <summary>
        /// Call symbol to its SetPRIADJ suffix, empty when there is none, recorded by
        /// SetOptionData. ReSetPriceList and the strike loop read it by indexer, so a symbol that
        /// was never recorded throws there.
        /// </summary>
        public Dictionary<string, string> dict_symbol_setPRIADJ = new Dictionary<string, string>();

        private int _SimPositionPageIndex;

        /// <summary>
        /// Gamma display mode, 0 to 5, read by UpdateQuote and UpdateGreeks each time they set
        /// ShowGamma.
        /// </summary>
        private int _GammaTypeIndex;

        private bool _SyncSymbol;

        /// <summary>
        /// Guards only the block in SetUnderlying that seeds the per-month default entries.
        /// </summary>
        private object lockObject = new object();
        #endregion

        /// <summary>
        /// Trading accounts from the order service, replaced as a whole on each account update.
        /// </summary>
        public List<TradingAccount> list_account = new List<TradingAccount>();
        #endregion

        #region function
        public TQuoteViewModel()
        {
        }

        public int SimPositionPageIndex
        {
            get { return _SimPositionPageIndex; }
            set { SetProperty(ref _SimPositionPageIndex, value); }
        }

        public int GammaTypeIndex
        {
            get { return _GammaTypeIndex; }
            set
            {
                // Only a real change stores the value and refreshes the view's scroll bars.
                // ShowGamma is not recomputed here; each row shows the new mode after its next
                // update that sets ShowGamma.
                if (_GammaTypeIndex != value)
                {
                    SetProperty(ref _GammaTypeIndex, value);
                    view.SetScrollBarVisibility("GammaTypeIndex");
                }
            }
        }

        public bool SyncSymbol
        {
            get { return _SyncSymbol; }
            set { SetProperty(ref _SyncSymbol, value); }
        }

        public System.Windows.Controls.DataGridHeadersVisibility HeaderVisibility
        {
            get { return _HeaderVisibility; }
            set
            {
                if (_HeaderVisibility != value)
                {
                    SetProperty(ref _HeaderVisibility, value);
                }
            }
        }

        /// <summary>
        /// Attaches every handler of this view model to the quote, symbol-info and order services
        /// and subscribes the three app topics that OnSetTopic handles. Each service object is
        /// locked while its events change, and UnSetServiceEvents detaches the same set of
        /// handlers.
        /// </summary>
        public void SetServiceEvents()
        {
            lock (OptionChainsModule.QuoteService)
            {
                OptionChainsModule.QuoteService.OnInitialized += OnInitialized;
                OptionChainsModule.QuoteService.OnQuoteData += OnQuoteData;
                OptionChainsModule.QuoteService.OnGreeksData += OnGreeksData;
                OptionChainsModule.QuoteService.OnSetTopic += OnSetTopic;
                // These topic names must match the strings that OnSetTopic compares against.
                OptionChainsModule.QuoteService.TopicSub("App_UpdateGreeksSetting");
                OptionChainsModule.QuoteService.TopicSub("App_UpdateGreeksSetting2");
                OptionChainsModule.QuoteService.TopicSub("App_OrderBoxClickType");

                // Snapshot handlers are attached in live mode too; each one checks the parent's
                // snapshot flag or snapshot date itself before doing anything.
                OptionChainsModule.QuoteService.OnSnapshotQuoteData += QuoteService_OnSnapshotQuoteData;
                OptionChainsModule.QuoteService.OnSnapshotGreeksData += QuoteService_OnSnapshotGreeksData;
                OptionChainsModule.QuoteService.OnSnapshotSymbolList += QuoteService_OnSnapshotSymbolList;
            }

            lock (OptionChainsModule.SymbolInfoService)
            {
                OptionChainsModule.SymbolInfoService.SymbolInfoUpdate += SymbolInfoService_SymbolInfoUpdate;
            }

            lock (OptionChainsModule.OrderService)
            {
                OptionChainsModule.OrderService.OnSimPosition += OnSimPosition;
                OptionChainsModule.OrderService.OnQuerySimPosition += OnQuerySimPosition;
                OptionChainsModule.OrderService.OnPosition += OnPosition;
                OptionChainsModule.OrderService.OnPositionRemove += OnPositionRemove;
                OptionChainsModule.OrderService.OnWorgingOrderQty += OnWorgingOrderQty;
                OptionChainsModule.OrderService.OnAccountUpdate += OrderService_OnAccountUpdate;

                // Run once directly, still inside the order-service lock, so the account list is
                // loaded and the summary cells are blank before the first account event arrives.
                this.OrderService_OnAccountUpdate();
            }
        }

        /// <summary>
        /// Reloads the trading accounts, blanks every money-greeks and P&amp;L cell in the parent's
        /// target quote view, and then calls parent.UpdateSummaryPositionGreeks(false). Any
        /// exception is logged and the method returns.
        /// </summary>
        private void OrderService_OnAccountUpdate()
        {
            try
            {
                lock (list_account)
                {
                    list_account = OptionChainsModule.OrderService.GetTradingAccount();
                }

                // Both total and today money greeks are blanked, as are the P&L cells below, so no
                // figure computed for the earlier account set stays on screen.
                foreach (MoneyGreeksData moneyGreeks in parent.targetQuoteView.dict_totalMoneyGreeksData.Values)
                {
                    moneyGreeks.Delta = "";
                    moneyGreeks.Gamma = "";
                    moneyGreeks.Theta = "";
                    moneyGreeks.Vega = "";
                }
                foreach (MoneyGreeksData moneyGreeks in parent.targetQuoteView.dict_todayMoneyGreeksData.Values)
                {
                    moneyGreeks.Delta = "";
                    moneyGreeks.Gamma = "";
                    moneyGreeks.Theta = "";
                    moneyGreeks.Vega = "";
                }
                foreach (PLData plData in parent.targetQuoteView.dict_plData.Values)
                {
                    plData.PL = "";
                    plData.TheoryPL = "";
                    plData.FloatingPL = "";
                    plData.ClosePL = "";
                }

                parent.UpdateSummaryPositionGreeks(false);
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Rebuilds each month's strike list from dict_m_s according to the parent's ShowSetPRIADJ
        /// toggle. When an adjusted strike has a mapped value in dict_real_price_mapping, the
        /// mapped value replaces it. Each list is sorted at the end so SetATM and the window code
        /// can index it.
        /// </summary>
        public void ReSetPriceList()
        {
            foreach (string month in dict_m_s.Keys)
            {
                string value = dict_m_s[month];
                // An existing list is cleared in place; a month with no list gets a new one only
                // when its first strike is kept.
                if (dict_list_price.ContainsKey(month))
                {
                    dict_list_price[month].Clear();
                }

                // Entries are separated by '|', and only the text before the first ',' of an entry
                // is the symbol.
                string[] list_s = value.Split('|');
                for (int i = 0; i < list_s.Length; i++)
                {
                    if (list_s[i] != "")
                    {
                        // The strike is the last dot-separated part of the symbol. With more than
                        // seven parts, the strike's own decimal point has split it, so parts 6 and
                        // 7 are joined again: A.B.C.D.M.C.2.55 gives 2 and 55, which become 2.55.
                        string s = list_s[i].Split(',')[0];
                        var ss = s.Split('.');
                        decimal price = decimal.Parse(ss[ss.Length - 1]);
                        if (ss.Length > 7)
                        {
                            price = decimal.Parse($"{ss[6]}.{ss[7]}");
                        }
                        // The indexer requires that SetOptionData has already recorded this
                        // symbol.
                        string setPRIADJ = dict_symbol_setPRIADJ[s];
                        // A strike is kept when the toggle is on, when the symbol is not SSE or
                        // SZSE, or when it has no adjustment suffix; only adjusted SSE or SZSE
                        // strikes are hidden while the toggle is off.
                        if (view.parent.viewModel.ShowSetPRIADJ || !(s.Contains(".SSE") || s.Contains(".SZSE")) || string.IsNullOrEmpty(setPRIADJ))
                        {
                            if (!dict_list_price.ContainsKey(month))
                            {
                                dict_list_price[month] = new List<decimal>();
                            }
                            // Adjusted strikes use the value SetOptionData mapped them to, so they
                            // match the keys of dict_priceData; without a mapping the raw strike
                            // is used.
                            if (!string.IsNullOrEmpty(setPRIADJ))
                            {
                                if (dict_real_price_mapping.TryGetValue(price, out decimal price_fixed))
                                {
                                    dict_list_price[month].Add(price_fixed);
                                }
                                else
                                {
                                    dict_list_price[month].Add(price);
                                }
                            }
                            else
                            {
                                dict_list_price[month].Add(price);
                            }
                        }
                    }
                }

                // Sorting is required because the ATM search and the window both take neighbours
                // by index.
                dict_list_price[month].Sort();
            }
        }

        /// <summary>
        /// Sets the month's ATM type to -1 so that SetATM takes its full search path instead of
        /// only recolouring. If any strike rows exist, it then re-windows that month's visible
        /// strikes around the new ATM through ChangeShowStrike.
        /// </summary>
        public void ReSetATM(string month)
        {
            this.dict_atm_type[month] = -1;
            SetATM(month);
            // The window update is skipped while the grid has no strike rows, for example before
            // the first month has been built.
            if (this.priceDatas.Count > 0)
            {
                ChangeShowStrike(month, "ReSetATM");
            }
        }

        #region ServiceEvent
        /// <summary>
        /// Snapshot-mode entry point. When the service reports the symbol list for the date and
        /// product the parent asked for, it loads the symbol, month and hot-month lists, updates
        /// the loading and no-data panels on the UI thread, groups the call symbols by month and
        /// passes the groups to SetUnderlying. Other dates or products, and calls made outside
        /// snapshot mode, are ignored.
        /// </summary>
        private void QuoteService_OnSnapshotSymbolList(string product, string date)
        {
            commonLogs.Debug(this, $"[QuoteService_OnSnapshotSymbolList] {product} {date}");

            // Live mode never builds from snapshot lists.
            if (!view.parent.isSnapShot)
            {
                return;
            }

            if (view.parent.m_classTypeInfo == null)
            {
                return;
            }

            // Both date and product must match what the parent requested; callbacks for other
            // requests are ignored.
            if (date == view.parent.SnapShotDate && product == view.parent.SnapShotProduct)
            {
                view.parent.SnapshotSymbolList = OptionChainsModule.QuoteService.GetSnapshotSymbolList(view.parent.SnapShotDate, product);
                view.parent.SnapshotMonthList = OptionChainsModule.QuoteService.GetSnapshotMonthList(view.parent.SnapShotDate, product);
                view.parent.SnapshotHotMonthList = OptionChainsModule.QuoteService.GetSnapshotHotMonth(view.parent.SnapShotDate, product);

                // No symbol list means there is no data for that day, so the no-data panel
                // replaces the loading panel and nothing is built.
                if (view.parent.SnapshotSymbolList == null)
                {
                    parent.sync.Post(_ =>
                    {
                        view.border_loading.Visibility = System.Windows.Visibility.Collapsed;
                        view.border_noData.Visibility = System.Windows.Visibility.Visible;
                    }, null);
                    return;
                }
                else
                {
                    parent.sync.Post(_ =>
                    {
                        view.border_loading.Visibility = System.Windows.Visibility.Collapsed;
                        view.border_noData.Visibility = System.Windows.Visibility.Collapsed;
                    }, null);
                }

                // string.Join on a null month or hot-month list would throw here, which ends the
                // handler.
                commonLogs.Debug(this, $"[QuoteService_OnSnapshotSymbolList] SnapshotSymbolList={string.Join(",", view.parent.SnapshotSymbolList)}");
                commonLogs.Debug(this, $"[QuoteService_OnSnapshotSymbolList] SnapshotMonthList={string.Join(",", view.parent.SnapshotMonthList)}");
                commonLogs.Debug(this, $"[QuoteService_OnSnapshotSymbolList] SnapshotHotMonthList={string.Join(",", view.parent.SnapshotHotMonthList)}");

                // The parent sets its months before the groups are built, so the months handed to
                // SetUnderlying match its list.
                view.parent.SetSnapShotMonth();

                string ss_s = "";
                string ss = "";
                List<string> list_ss = new List<string>();
                // Builds one '|'-joined string of call symbols per month, relying on the list
                // being ordered by month. The month is part 4 of the symbol, and each change of
                // month closes the current group: calls for months A, A, B give two groups,
                // "a1|a2" and "b1".
                foreach (string s in view.parent.SnapshotSymbolList)
                {
                    if (s.Contains(".C."))
                    {
                        // The first call seen starts the first group without closing an empty one.
                        string ss_m = s.Split('.')[4];
                        if (ss_s == "")
                        {
                            ss_s = ss_m;
                        }
                        if (ss_m != ss_s)
                        {
                            ss_s = ss_m;
                            list_ss.Add(ss);
                            ss = "";
                        }

                        if (ss.Length > 0)
                        {
                            ss += "|";
                        }
                        ss += s;
                    }
                }
                // The open group is added after the loop; with no call symbols at all, the result
                // is one empty string.
                list_ss.Add(ss);

                // Groups are matched to months by position, so building runs only when the counts
                // agree; otherwise nothing is built and the loading state stays as it is.
                if (list_ss.Count == view.parent.SnapshotMonthList.Count)
                {
                    view.parent.lst_s_snapshot = list_ss.ToList();
                    SetUnderlying(list_ss, view.parent.SnapshotMonthList);
                }
            }
        }

        /// <summary>
        /// Applies one snapshot greeks record for the selected date. Records for underlyings
        /// (prefix TC.S or TC.F) that match a month's dict_UnderlyingF value update that month's
        /// title IV and straddle and, for the hot month, the target view's IV summary. Any other
        /// record is copied field by field onto its option row.
        /// </summary>
        private void QuoteService_OnSnapshotGreeksData(string symbol, string date, GreeksData greeks)
        {
            try
            {
                if (date == view.parent.SnapShotDate)
                {
                    // Symbols that are neither options nor underlyings subscribed by this view are
                    // dropped first.
                    if (!list_sub_symbols.Contains(symbol) && !list_sub_underlyings.Contains(symbol) && !list_sub_underlyingsG.Contains(symbol) && !list_sub_underlyingsF.Contains(symbol))
                    {
                        return;
                    }

                    // Underlying records must also be in one of the underlying lists, not only in
                    // the option list.
                    if (symbol.StartsWith("TC.S") || symbol.StartsWith("TC.F"))
                    {
                        if (!list_sub_underlyings.Contains(symbol) && !list_sub_underlyingsG.Contains(symbol) && !list_sub_underlyingsF.Contains(symbol))
                        {
                            return;
                        }

                        // The key list is copied with ToList so the scan does not depend on the
                        // dictionary staying unchanged while it runs.
                        foreach (string month in dict_UnderlyingF.Keys.ToList())
                        {
                            if (dict_UnderlyingF.ContainsKey(month) && dict_UnderlyingF[month] == symbol)
                            {
                                if (dict_priceData_title.ContainsKey(month))
                                {
                                    dict_priceData_title[month].IV = greeks.VolatilityString;
                                    // Display type 0 shows the straddle in money terms
                                    // (StraddleDollarString); any other value shows
                                    // StraddleString.
                                    if (Views.OptionChainsView.gobalSetting.ATMStraddleDisplayType == 0)
                                    {
                                        dict_optionDataP_title[month].StraddleTradingPrice = greeks.StraddleDollarString;
                                    }
                                    else
                                    {
                                        dict_optionDataP_title[month].StraddleTradingPrice = greeks.StraddleString;
                                    }
                                }

                                // Only the hot month also updates the parent's summary IV, change,
                                // percent and colour.
                                if ((parent.month_hot == month))
                                {
                                    parent.targetQuoteView.viewModel.IV = greeks.VolatilityString;
                                    parent.targetQuoteView.viewModel.IVChange = greeks.VolatilityChangeString;

                                    if (!string.IsNullOrEmpty(greeks.VolatilityChangePercentString))
                                    {
                                        parent.targetQuoteView.viewModel.IVChangePercent = "(" + greeks.VolatilityChangePercentString + ")";
                                    }
                                    else
                                    {
                                        parent.targetQuoteView.viewModel.IVChangePercent = "";
                                    }

                                    // The IV colour comes from the arrow in the change text: ▲
                                    // gives 1, ▼ gives 2, anything else gives 0.
                                    if (parent.targetQuoteView.viewModel.IVChange.Contains("▲"))
                                    {
                                        parent.targetQuoteView.viewModel.ColorIV = 1;
                                    }
                                    else if (parent.targetQuoteView.viewModel.IVChange.Contains("▼"))
                                    {
                                        parent.targetQuoteView.viewModel.ColorIV = 2;
                                    }
                                    else
                                    {
                                        parent.targetQuoteView.viewModel.ColorIV = 0;
                                    }

                                    parent.targetQuoteView.viewModel.PreIVLong = greeks.PreImpVol;
                                }

                                // Only the first month that uses this F symbol is updated in
                                // snapshot mode; the live path in UpdateGreeks does not stop at
                                // the first match.
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Records for symbols with no row are ignored.
                        dict_symbol.TryGetValue(greeks.Symbol, out OptionData item);

                        if (item != null)
                        {
                            // Colour code per greek: 0 when the value is zero or long.MinValue, 1
                            // when it is positive, 2 when it is negative. For example, a Delta of
                            // -1200 gives 2.
                            int ColorDelta = greeks.Delta == 0 || greeks.Delta == long.MinValue ? 0 : greeks.Delta > 0 ? 1 : 2;
                            int ColorGamma = greeks.Gamma == 0 || greeks.Gamma == long.MinValue ? 0 : greeks.Gamma > 0 ? 1 : 2;
                            int ColorTheta = greeks.Theta == 0 || greeks.Theta == long.MinValue ? 0 : greeks.Theta > 0 ? 1 : 2;
                            int ColorVega = greeks.Vega == 0 || greeks.Vega == long.MinValue ? 0 : greeks.Vega > 0 ? 1 : 2;
                            int ColorRho = greeks.Rho == 0 || greeks.Rho == long.MinValue ? 0 : greeks.Rho > 0 ? 1 : 2;

                            item.TDTime = greeks.TDTimeString;
                            item.Delta = greeks.DeltaString;
                            item.Gamma = greeks.GammaString;
                            item.Theta = greeks.ThetaString;
                            item.Vega = greeks.VegaString;
                            item.Rho = greeks.RhoString;
                            item.IV = greeks.ImpVolString;
                            item.PreIV = greeks.PreImpVolString;
                            item.YCloseIV = greeks.YCloseImpVolString;
                            // The combined call/put IV string goes to CIV for calls and to PIV for
                            // puts, matched case-insensitively on ".c." or ".p.".
                            if (symbol.ToLower().Contains(".c."))
                            {
                                item.CIV = greeks.CPIVString;
                            }
                            else if (symbol.ToLower().Contains(".p."))
                            {
                                item.PIV = greeks.CPIVString;
                            }
                            item.MIV = greeks.MIVString;
                            item.TimeValue = greeks.ExtValString;
                            item.TV = greeks.TVString;
                            item.ATV = greeks.ATVString;
                            item.InnerValue = greeks.IntValString;
                            item.HV20 = greeks.HV_W4String;
                            item.Theory = greeks.TheoryString;
                            item.BIV = greeks.BIVString;
                            item.SIV = greeks.SIVString;
                            item.Margin = greeks.MarginString;
                            item.IVChange = greeks.ImpVolChangeString;
                            item.IVChangePercent = greeks.ImpVolChangePercentString;
                            item.Leverage = greeks.LRString;
                            item.RealLeverage = greeks.RealLRString;
                            item.PremiumRate = greeks.OPRString;
                            item.SellNakedRate = greeks.ROIString;
                            item.BreakEvenRate = greeks.BERString;
                            item.ColorDelta = ColorDelta;
                            item.ColorGamma = ColorGamma;
                            item.ColorTheta = ColorTheta;
                            item.ColorVega = ColorVega;
                            item.ColorRho = ColorRho;
                            item.Charm = greeks.CharmString;
                            item.Vanna = greeks.VannaString;
                            item.Vomma = greeks.VommaString;
                            // The parent's flag "1" selects the DSpeed value for the Speed column;
                            // any other value uses plain Speed.
                            if (Views.OptionChainsView.Master2_ShowDSpeedColumn == "1")
                            {
                                item.Speed = greeks.DSpeedString;
                            }
                            else
                            {
                                item.Speed = greeks.SpeedString;
                            }
                            item.Zomma = greeks.ZommaString;
                            item.EvaVol = greeks.EvaVolString;
                            item.UserVol = greeks.UserVolString;

                            // Counts call records only while the first-data flag is set.
                            if (first_time_greeks_coming && greeks.Symbol.Contains(".C."))
                            {
                                this.greeks_count++;
                            }
                            // Once the call count reaches half of the subscribed list, which holds
                            // both calls and puts, the scroll bars are refreshed once and counting
                            // stops. For example, with 40 subscribed symbols the 20th call record
                            // triggers it, and with 41 (41/2 = 20) it is also the 20th.
                            if (first_time_greeks_coming && this.greeks_count >= list_sub_symbols.Count / 2)
                            {
                                first_time_greeks_coming = false;
                                view.SetScrollBarVisibility("OnSnapshotGreeksData");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Applies one snapshot quote for the selected date. A quote for a month's Underlying.G
        /// moves that month's target price and ATM and sets the title row's underlying price; an
        /// option quote is copied onto its row together with colour codes and the first-data
        /// counter.
        /// </summary>
        private void QuoteService_OnSnapshotQuoteData(string symbol, string date, QuoteData quote)
        {
            if (date == view.parent.SnapShotDate)
            {
                if (!list_sub_symbols.Contains(symbol) && !list_sub_underlyings.Contains(symbol) && !list_sub_underlyingsG.Contains(symbol))
                {
                    return;
                }

                // Underlying quotes must come from the quote-only or G list; F symbols do not pass
                // this filter.
                if (symbol.StartsWith("TC.S") || symbol.StartsWith("TC.F"))
                {
                    if (!list_sub_underlyings.Contains(symbol) && !list_sub_underlyingsG.Contains(symbol))
                    {
                        return;
                    }

                    // Several months can share one G symbol, so every matching month is updated.
                    foreach (string month in dict_UnderlyingG.Keys.ToList())
                    {
                        string u = dict_UnderlyingG[month];

                        if (symbol == u && quote.TradingPrice != long.MinValue)
                        {
                            // A target price of 0 or less means no underlying price yet for this
                            // month. The first valid price is stored, and if the month had not
                            // been flagged as having one, ReSetATM re-centres its ATM.
                            if (dict_target_price[month] <= 0)
                            {
                                // The raw long is divided by 10^10; for example 25500000000 gives
                                // 2.55.
                                dict_target_price[month] = (decimal)quote.TradingPrice / 10000000000m;
                                if (!dict_hasTargetPrice.ContainsKey(month) || dict_hasTargetPrice[month] == false)
                                {
                                    dict_hasTargetPrice[month] = true;
                                    this.ReSetATM(month);
                                }
                            }
                            else
                            {
                                // A later price that differs from the stored one either re-centres
                                // or only recolours, depending on where it falls relative to the
                                // strikes now shown.
                                decimal new_dic_target_price = (decimal)quote.TradingPrice / 10000000000m;
                                if (dict_target_price[month] != new_dic_target_price)
                                {
                                    dict_target_price[month] = new_dic_target_price;
                                    List<decimal> list_price = dict_showPriceList[month];
                                    bool should_reset_atm = false;
                                    // With no shown strikes, should_reset_atm stays false and only
                                    // SetATM runs.
                                    if (list_price.Count > 0)
                                    {
                                        list_price.Sort();
                                        // Sorts the shown strikes in place and re-centres when the
                                        // price leaves the shown range. For example, with 2.4 to
                                        // 2.7 shown, a price of 2.75 calls ReSetATM, while 2.55
                                        // calls only SetATM to recolour.
                                        if (!(list_price[0] <= new_dic_target_price && new_dic_target_price <= list_price.Last()))
                                        {
                                            if (list_price[0] >= new_dic_target_price)
                                            {
                                                should_reset_atm = true;
                                            }
                                            else if (list_price.Last() <= new_dic_target_price)
                                            {
                                                should_reset_atm = true;
                                            }
                                            else if (list_price[0] < new_dic_target_price && list_price[1] > new_dic_target_price)
                                            {
                                                should_reset_atm = true;
                                            }
                                            else if (list_price[list_price.Count - 2] < new_dic_target_price && list_price.Last() > new_dic_target_price)
                                            {
                                                should_reset_atm = true;
                                            }
                                        }
                                    }

                                    if (should_reset_atm)
                                    {
                                        ReSetATM(month);
                                    }
                                    else
                                    {
                                        SetATM(month);
                                    }
                                }
                            }
                        }
                    }

                    // The title row's underlying price is set for every month whose G symbol
                    // matches.
                    foreach (string month in dict_UnderlyingG.Keys.ToList())
                    {
                        if (dict_UnderlyingG.ContainsKey(month) && dict_UnderlyingG[month] == symbol && dict_optionDataC_title.ContainsKey(month))
                        {
                            dict_optionDataC_title[month].TradingPriceUnderlying = quote.TradingPriceString;
                        }
                    }
                }
                else
                {
                    // Option quotes whose symbol has no row are ignored.
                    dict_symbol.TryGetValue(symbol, out OptionData item);

                    if (item != null)
                    {
                        item.Bid = quote.BidString;
                        item.BidLong = quote.Bid;
                        item.Ask = quote.AskString;
                        item.AskLong = quote.Ask;
                        item.TradingPrice = quote.TradingPriceString;
                        item.TradingPriceLong = quote.TradingPrice;
                        item.MidPrice = quote.MidPriceString;
                        item.BidVolume = quote.BidVolume;
                        item.AskVolume = quote.AskVolume;
                        item.TradeVolume = quote.TradeVolumeString;
                        item.ReferencePrice = quote.ReferencePriceString;
                        item.ReferencePriceLong = quote.ReferencePrice;
                        item.OpeningPrice = quote.OpeningPriceString;
                        item.HighPrice = quote.HighPriceString;
                        item.LowPrice = quote.LowPriceString;
                        item.YClosedPrice = quote.YClosedPriceString;
                        item.UpperLimitPrice = quote.UpperLimitPriceString;
                        item.UpperLimitPriceLong = quote.UpperLimitPrice;
                        item.LowerLimitPrice = quote.LowerLimitPriceString;
                        item.LowerLimitPriceLong = quote.LowerLimitPrice;
                        // Appending an empty string turns the trade quantity number into text.
                        item.TradeQuantity = quote.TradeQuantity + "";
                        item.YTradeVolume = quote.YTradeVolumeString;
                        item.Change = quote.ChangeString;
                        item.ChangePercent = quote.ChangePercentString;
                        item.OpenInterest = quote.OpenInterest;
                        item.YOpenInterest = quote.YOpenInterest;
                        item.SettlementPrice = quote.SettlementPriceString;
                        item.UpdateTime = quote.FilledTimeString;
                        item.TradeSymbol = quote.TradeSymbol;
                        item.SetPRIADJ = quote.SetPRIADJ;
                        item.Status = quote.TradeStatus;
                        item.StatusString = quote.TradeStatusString;
                        item.Amount = quote.AmountString;
                        // Each price's colour code comes from Common.getColorType2, which is given
                        // the price with the reference, upper-limit and lower-limit prices.
                        item.ColorOpeningPrice = Common.getColorType2(1, quote.OpeningPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                        item.ColorHighPrice = Common.getColorType2(1, quote.HighPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                        item.ColorLowPrice = Common.getColorType2(1, quote.LowPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                        item.ColorYClosedPrice = Common.getColorType2(1, quote.YClosedPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                        item.ColorUpperLimitPrice = Common.getColorType2(1, quote.UpperLimitPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                        item.ColorLowerLimitPrice = Common.getColorType2(1, quote.LowerLimitPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);

                        // Call quotes are counted until half the subscribed list is reached, then
                        // the scroll bars are refreshed once, as with greeks.
                        if (first_time_quote_coming && quote.CallPut == "C")
                        {
                            this.quote_count++;
                        }
                        if (first_time_quote_coming && this.quote_count >= list_sub_symbols.Count / 2)
                        {
                            first_time_quote_coming = false;
                            view.SetScrollBarVisibility("OnSnapshotQuoteData");
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs when the quote service reports that it is initialised. It reloads the option class
        /// info for the current exchange and code, stores it on the parent and resets the strike
        /// count. It then deletes months the new info no longer lists and adds months it lists that
        /// are missing. A null result leaves everything unchanged.
        /// </summary>
        protected void OnInitialized()
        {
            try
            {
                // The lookup is always made for the Option symbol type, whatever class the parent
                // showed before.
                var classTypeInfo = OptionChainsModule.SymbolInfoService.GetClassTypeInfo(view.parent.m_classTypeInfo.ExchangeInfo.Code, view.parent.m_classTypeInfo.Code, Puzzle.Predefine.Domains.Services.Quote.SymbolType.Option.ToString());
                if (classTypeInfo != null)
                {
                    view.parent.m_classTypeInfo = classTypeInfo;
                    commonLogs.Debug(this, $"[OnInitialized] 0 classTypeInfo.MonthList=" + string.Join(",", view.parent.m_classTypeInfo.MonthList) + $" Exchange={view.parent.m_classTypeInfo.ExchangeInfo.Code} Code={classTypeInfo.Code}");

                    // The strike count is reset before the months change, so months added below
                    // use the new count.
                    view.parent.SetShowStrikeCountByClassType();

                    // Months the new class info no longer lists are removed through the parent.
                    foreach (var month in view.parent.list_month)
                    {
                        if (!classTypeInfo.MonthList.Contains(month))
                        {
                            view.parent.DeleteMonth(month);
                        }
                    }

                    // Months new to the list are added through the parent.
                    foreach (var month in classTypeInfo.MonthList)
                    {
                        if (!view.parent.list_month.Contains(month))
                        {
                            view.parent.AddMonth(month);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Per month, the '|'-separated option entries given to SetUnderlying. It is the source for
        /// SetOptionData and ReSetPriceList, and snapshot start-up clears it.
        /// </summary>
        public Dictionary<string, string> dict_m_s = new Dictionary<string, string>();
        /// <summary>
        /// Raw strike to adjusted strike for SetPRIADJ options, filled by SetOptionData. It is
        /// keyed by the raw strike alone, across all months.
        /// </summary>
        private Dictionary<decimal, decimal> dict_real_price_mapping = new Dictionary<decimal, decimal>();
        /// <summary>
        /// Handles the three app topics subscribed in SetServiceEvents; any other topic is ignored.
        /// Exceptions are logged.
        /// </summary>
        private void OnSetTopic(string strTopic, int lParam, string strParam, object pvParam)
        {
            try
            {
                if (strTopic == "App_UpdateGreeksSetting2")
                {
                    commonLogs.Debug(this, $"[OnSetTopic] {strTopic} {strParam}");

                    // Clearing the parent's stored straddle strings makes the next straddle value
                    // compare against nothing, rather than against a value in the other display
                    // unit.
                    if (strParam == "ATMStraddleDisplayType")
                    {
                        view.parent.dict_symbol_StraddleTradingPrice.Clear();
                    }
                    else if (strParam == "LeftDayType")
                    {
                        // A change of left-day type re-queues every month with a known entry, so
                        // CalcLeftDay pushes the values to the rows again.
                        foreach (string key in dict_month_TDate.Keys)
                        {
                            calc_left_day_queue.Enqueue(key);
                        }
                        StartQueueTimer();
                    }
                }
                else if (strTopic == "App_UpdateGreeksSetting")
                {
                    commonLogs.Debug(this, $"[OnSetTopic] {strTopic} {strParam}");

                    // The parameter is compared with "exchange.code" of this chain; settings for
                    // other products are ignored.
                    if ($"{view.parent.m_classTypeInfo.ExchangeInfo.Code}.{view.parent.m_classTypeInfo.Code}" != strParam)
                    {
                        return;
                    }

                    // Checks every month and resubscribes only those whose Underlying.G symbol
                    // changed.
                    foreach (string month in dict_UnderlyingG.Keys.ToList())
                    {
                        string symbol_o = "";
                        // The first option of the month is found by the text "exchange.code.month"
                        // inside a TC.O symbol.
                        foreach (string symbol in list_all_symbol)
                        {
                            if (symbol.StartsWith("TC.O") && symbol.Contains(strParam + "." + month))
                            {
                                symbol_o = symbol;
                                break;
                            }
                        }

                        if (!string.IsNullOrEmpty(symbol_o))
                        {
                            // The current Underlying.G symbol is read from that option's
                            // instrument info.
                            string underlyingg_symbol = TCoreAPI.Util.GetSingleInstrumentInfo("Underlying.G", symbol_o);
                            // A month that was missing from the dictionary, or whose symbol
                            // differs, gets the new symbol and its tick size.
                            if (!dict_UnderlyingG.ContainsKey(month) || dict_UnderlyingG[month] != underlyingg_symbol)
                            {
                                commonLogs.Debug(this, $"[OnSetTopic] 重新訂閱標的 {underlyingg_symbol}");
                                dict_UnderlyingG[month] = underlyingg_symbol;
                                TCoreAPI.Util.InstrumentInfo new_info = TCoreAPI.Util.GetInstrumentInfo(underlyingg_symbol);
                                dict_UnderlyingG_TickSize[month] = new_info.TickSize;

                                // The target price is zeroed and flagged absent between the
                                // unsubscribe and subscribe calls, so the next quote for the month
                                // takes the first-price path and re-centres the ATM.
                                this.UnSubUnderlying(dict_UnderlyingG[month]);
                                dict_target_price[month] = 0;
                                dict_hasTargetPrice[month] = false;

                                this.SubUnderlying(dict_UnderlyingG[month]);
                            }
                        }
                    }
                }
                else if (strTopic == "App_OrderBoxClickType")
                {
                    commonLogs.Debug(this, $"[OnSetTopic] {strTopic} {strParam}");
                    // The order-box click behaviour is read again by the view.
                    view.SetOrderBoxClickType();
                }
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Live-mode quote callback. It ignores snapshot mode and symbols that are neither
        /// subscribed options nor quote-only or G underlyings. Accepted quotes are queued and the
        /// quote worker is started or resumed, so UpdateQuote runs when GetUpdateQuoteQueue empties
        /// the queue.
        /// </summary>
        private void OnQuoteData(string symbol, QuoteData quote)
        {
            if (view.parent.isSnapShot)
            {
                return;
            }

            // F underlyings are not in this filter, so their quotes never reach UpdateQuote.
            if (!list_sub_symbols.Contains(symbol) && !list_sub_underlyings.Contains(symbol) && !list_sub_underlyingsG.Contains(symbol))
            {
                return;
            }

            // The queue keeps arrival order, so each symbol's quotes are applied oldest first.
            update_quote_queue.Enqueue(quote);
            StartQuoteQueueWorker();
        }

        #region 報價Queue處理 Start
        /// <summary>
        /// Pending live quotes, added by OnQuoteData and taken out by GetUpdateQuoteQueue.
        /// </summary>
        public ConcurrentQueue<QuoteData> update_quote_queue = new ConcurrentQueue<QuoteData>();
        /// <summary>
        /// Symbol to the minute-of-day of its last logged quote, used to limit debug logging.
        /// </summary>
        private Dictionary<string, int> dict_quote_tick_time = new Dictionary<string, int>();
        /// <summary>
        /// Stays true until half the subscribed symbols have had a call quote, then the scroll bars
        /// are refreshed once.
        /// </summary>
        bool first_time_quote_coming = true;
        /// <summary>
        /// Call quotes seen while the first-data flag is set.
        /// </summary>
        private int quote_count;
        /// <summary>
        /// Makes the status columns widen only once, on the first positive curb countdown.
        /// </summary>
        private bool already_set_count_down_column_min_width;

        Worker_UpdateQuote worker_quote;
        /// <summary>
        /// Creates and starts the worker on first use and only resumes it afterwards.
        /// UnSetServiceEvents stops it and sets it back to null, so a later quote creates a new
        /// worker.
        /// </summary>
        public void StartQuoteQueueWorker()
        {
            if (worker_quote == null)
            {
                worker_quote = new Worker_UpdateQuote(this);
                worker_quote.Start();
            }
            else
            {
                worker_quote.Resume();
            }
        }

        /// <summary>
        /// Takes quotes out of the queue until it is empty and applies each one.
        /// </summary>
        public void GetUpdateQuoteQueue(object state)
        {
            try
            {
                // UpdateQuote catches its own exceptions, so one bad quote does not stop the loop;
                // this catch covers only the loop itself.
                while (update_quote_queue.TryDequeue(out QuoteData quote))
                {
                    UpdateQuote(quote);
                }
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Writes a debug line for a symbol at most once per ten minutes of quote time. Any error
        /// is swallowed, so logging never stops the quote update.
        /// </summary>
        private void LogQuoteData(QuoteData quote)
        {
            try
            {
                decimal time = 0;
                // In Snapshot quote type the quote's own filled time is used; otherwise the local
                // clock as HHmmss is used.
                if (Views.OptionChainsView.gobalSetting.QuoteType == Puzzle.Predefine.Enum.QuoteTypeEnum.Snapshot)
                {
                    time = quote.FilledTime;
                }
                else
                {
                    time = decimal.Parse(DateTime.Now.ToString("HHmmss"));
                }

                // Turns HHmmss into minutes of the day: 93512 becomes 935 and then 9*60+35 = 575.
                int time2 = (int)time;
                time2 = time2 / 100;
                time2 = time2 / 100 * 60 + time2 % 100;
                bool doLogQuote = false;
                // A symbol's first quote is always logged.
                if (dict_quote_tick_time.TryGetValue(quote.Symbol, out var preTime))
                {
                    // The gap is absolute, so a jump back in time of ten minutes or more also
                    // logs.
                    if (Math.Abs(time2 - preTime) >= 10)
                    {
                        doLogQuote = true;
                    }
                }
                else
                {
                    doLogQuote = true;
                }

                // The stored time moves only when a line is written, so the ten minutes count from
                // the last logged quote.
                if (doLogQuote)
                {
                    dict_quote_tick_time[quote.Symbol] = time2;
                    commonLogs.Debug(this, $"[OnQuote] s={quote.Symbol} d={quote.TradeDateString} t={quote.FilledTimeString} p={quote.TradingPriceString} q={quote.TradeQuantity} b={quote.BidString} bv={quote.BidVolume} a={quote.AskString} av={quote.AskVolume} v={quote.TradeVolume}");
                }
            }
            catch { }
        }

        /// <summary>
        /// Applies one queued live quote. For underlyings (prefix TC.S or TC.F) it moves each
        /// month's target price and ATM, recomputes the gamma display of a row keyed by that
        /// symbol, and sets the title row's underlying price with a highlight of the changed
        /// trailing digits. For options it follows hot-contract changes, copies the quote onto the
        /// row, tracks curb countdowns and computes change arrows for the trade and mid prices.
        /// </summary>
        public void UpdateQuote(QuoteData quote)
        {
            try
            {
                string symbol = quote.Symbol;

                // Underlyings are told apart from options by prefix alone.
                if (symbol.StartsWith("TC.S") || symbol.StartsWith("TC.F"))
                {
                    if (!list_sub_underlyings.Contains(symbol) && !list_sub_underlyingsG.Contains(symbol))
                    {
                        return;
                    }

                    // The key list is copied so months added during the loop do not break it; each
                    // month whose G symbol matches is handled.
                    foreach (string month in dict_UnderlyingG.Keys.ToList())
                    {
                        string u = dict_UnderlyingG[month];

                        if (symbol == u)
                        {
                            // long.MinValue means no trade price, so the target price and ATM stay
                            // as they are.
                            if (quote.TradingPrice != long.MinValue)
                            {
                                // The same first-price and range rule as the snapshot handler: the
                                // first price re-centres; later prices re-centre only when they
                                // leave the shown strike range, and otherwise just recolour.
                                if (dict_target_price[month] <= 0)
                                {
                                    dict_target_price[month] = (decimal)quote.TradingPrice / 10000000000m;
                                    if (!dict_hasTargetPrice.ContainsKey(month) || dict_hasTargetPrice[month] == false)
                                    {
                                        dict_hasTargetPrice[month] = true;
                                        this.ReSetATM(month);
                                    }
                                }
                                else
                                {
                                    decimal new_dic_target_price = (decimal)quote.TradingPrice / 10000000000m;
                                    if (dict_target_price[month] != new_dic_target_price)
                                    {
                                        dict_target_price[month] = new_dic_target_price;
                                        List<decimal> list_price = dict_showPriceList[month];
                                        bool should_reset_atm = false;
                                        if (list_price.Count > 0)
                                        {
                                            list_price.Sort();
                                            // Worked case: shown strikes 2.4 to 2.7 and a new
                                            // price of 2.39 give ReSetATM; a price of 2.61 gives
                                            // SetATM.
                                            if (!(list_price[0] <= new_dic_target_price && new_dic_target_price <= list_price.Last()))
                                            {
                                                if (list_price[0] >= new_dic_target_price)
                                                {
                                                    should_reset_atm = true;
                                                }
                                                else if (list_price.Last() <= new_dic_target_price)
                                                {
                                                    should_reset_atm = true;
                                                }
                                                else if (list_price[0] < new_dic_target_price && list_price[1] > new_dic_target_price)
                                                {
                                                    should_reset_atm = true;
                                                }
                                                else if (list_price[list_price.Count - 2] < new_dic_target_price && list_price.Last() > new_dic_target_price)
                                                {
                                                    should_reset_atm = true;
                                                }
                                            }
                                        }

                                        if (should_reset_atm)
                                        {
                                            ReSetATM(month);
                                        }
                                        else
                                        {
                                            SetATM(month);
                                        }
                                    }
                                }
                            }

                            // The underlying itself is looked up as a row; only when it has one is
                            // its ShowGamma recomputed from the row's stored Gamma text.
                            dict_symbol.TryGetValue(symbol, out OptionData item);

                            if (item != null)
                            {
                                decimal gamma = 0m;
                                decimal.TryParse(item.Gamma, out gamma);
                                // A month with no tick size entry uses "1"; an empty entry parses
                                // to 0.
                                string tick_size_string = dict_UnderlyingG_TickSize.ContainsKey(item.Month) ? dict_UnderlyingG_TickSize[item.Month] : "1";
                                decimal tick_size = 0;
                                decimal.TryParse(tick_size_string, out tick_size);
                                // A month with no target price entry uses 1 for modes 4 and 5.
                                decimal target_price = dict_target_price.ContainsKey(item.Month) ? dict_target_price[item.Month] : 1;
                                int gamma_flag = GammaTypeIndex;
                                // Mode 0 shows raw gamma; modes 1, 2 and 3 multiply by the G tick
                                // size times 1, 10 and 100; modes 4 and 5 multiply by the target
                                // price times 0.001 and 0.01. For example, gamma 0.5 with tick
                                // 0.001 in mode 2 gives 0.005, and with target 3 in mode 5 gives
                                // 0.015.
                                switch (gamma_flag)
                                {
                                    case 0:
                                        {
                                            item.ShowGamma = item.Gamma;
                                            break;
                                        }
                                    case 1:
                                        {
                                            item.ShowGamma = (gamma * tick_size).ToString();
                                            break;
                                        }
                                    case 2:
                                        {
                                            item.ShowGamma = (gamma * tick_size * 10).ToString();
                                            break;
                                        }
                                    case 3:
                                        {
                                            item.ShowGamma = (gamma * tick_size * 100).ToString();
                                            break;
                                        }
                                    case 4:
                                        {
                                            item.ShowGamma = (gamma * target_price * 0.001m).ToString();
                                            break;
                                        }
                                    case 5:
                                        {
                                            item.ShowGamma = (gamma * target_price * 0.01m).ToString();
                                            break;
                                        }
                                    default:
                                        {
                                            item.ShowGamma = item.Gamma;
                                            break;
                                        }
                                }
                            }
                        }
                    }

                    // The title row of each month whose G symbol matches shows the underlying
                    // trade price.
                    foreach (string month in dict_UnderlyingG.Keys.ToList())
                    {
                        if (dict_UnderlyingG.ContainsKey(month) && dict_UnderlyingG[month] == symbol && dict_optionDataC_title.ContainsKey(month))
                        {
                            dict_optionDataC_title[month].TradingPriceUnderlying = quote.TradingPriceString;
                            // "-" or an empty string means no trade price, so the change text and
                            // colour are cleared.
                            if (quote.TradingPriceString == "-" || quote.TradingPriceString == "")
                            {
                                dict_optionDataC_title[month].TradingPriceChange = "";
                                dict_optionDataC_title[month].ColorTrade4 = 0;
                            }
                            else
                            {
                                // Finds the trailing part of the new price text that differs from
                                // the last text stored for this symbol and month. With equal
                                // lengths it starts at the first differing character, so 25.50 to
                                // 25.55 gives "5"; with different lengths the whole new text is
                                // used, so 9.95 to 10.05 gives "10.05".
                                string diff2 = quote.TradingPriceString;
                                string diff = "";
                                long old_base = 0, temp_base = quote.TradingPrice;
                                int colorBase2 = -1;
                                // Prices of 0 or less are neither compared nor stored.
                                if (temp_base > 0)
                                {
                                    // The first price of a symbol and month has nothing to compare
                                    // with, so it gets no highlight and no colour.
                                    if (view.parent.dict_symbol_tradingPrice.TryGetValue(quote.Symbol + "," + month, out old_base))
                                    {
                                        long diff_base = temp_base - old_base;
                                        if (diff_base > 0)
                                        {
                                            colorBase2 = 1;
                                        }
                                        else if (diff_base < 0)
                                        {
                                            colorBase2 = 2;
                                        }
                                        if (diff_base != 0)
                                        {
                                            string sTradingPriceString = "";
                                            // Both maps are written together below, so when the
                                            // stored long is found the stored text exists too; a
                                            // stored "-" is treated as empty, so any new text
                                            // counts as fully changed.
                                            view.parent.dict_symbol_tradingPriceString.TryGetValue(quote.Symbol + "," + month, out sTradingPriceString);
                                            if (sTradingPriceString == "-")
                                            {
                                                sTradingPriceString = "";
                                            }
                                            // A rise gives colour 1 and a fall colour 2; equal
                                            // prices keep diff empty and leave the earlier
                                            // highlight in place.
                                            int digit1 = diff2.Length;
                                            int digit2 = sTradingPriceString.Length;
                                            int diff_index = -1;
                                            if (digit1 == digit2)
                                            {
                                                var p1 = diff2.ToArray();
                                                var p2 = sTradingPriceString.ToArray();
                                                for (int j = 0; j < digit1; j++)
                                                {
                                                    if (p1[j] != p2[j])
                                                    {
                                                        diff_index = j;
                                                        break;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // A length change marks the whole new text as
                                                // changed.
                                                diff_index = 0;
                                            }

                                            if (diff_index >= 0)
                                            {
                                                diff = diff2.Substring(diff_index);
                                            }
                                        }
                                    }
                                    // The price and its text are keyed by symbol plus month, so
                                    // they never collide with the bare-symbol keys used for option
                                    // rows.
                                    view.parent.dict_symbol_tradingPrice[quote.Symbol + "," + month] = quote.TradingPrice;
                                    view.parent.dict_symbol_tradingPriceString[quote.Symbol + "," + month] = quote.TradingPriceString;
                                }

                                if (diff != "" && !diff2.EndsWith(diff))
                                {
                                    diff = "";
                                }
                                if (!string.IsNullOrEmpty(diff))
                                {
                                    dict_optionDataC_title[month].TradingPriceUnderlyingChange = diff;
                                }
                                // A highlight kept from an earlier tick is cleared once it no
                                // longer matches the end of the price now shown.
                                if (!string.IsNullOrEmpty(dict_optionDataC_title[month].TradingPriceUnderlyingChange) && !dict_optionDataC_title[month].TradingPriceUnderlying.EndsWith(dict_optionDataC_title[month].TradingPriceUnderlyingChange))
                                {
                                    dict_optionDataC_title[month].TradingPriceUnderlyingChange = "";
                                }

                                // The colour changes only when a comparison took place; otherwise
                                // it keeps its previous value.
                                if (colorBase2 >= 0)
                                {
                                    dict_optionDataC_title[month].ColorTrade4 = colorBase2;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A non-empty hot contract that differs from the parent's replaces it.
                    string new_HOT = quote.HOT;
                    if (!string.IsNullOrEmpty(new_HOT) && parent.HOT != new_HOT)
                    {
                        parent.HOT = new_HOT;
                        string subMonth = quote.Month;
                        // A month of "0" in the quote is resolved from the symbol's settlement
                        // info.
                        if (subMonth == "0")
                        {
                            subMonth = ((((OptionChainsModule.SymbolInfoService.GetSymbolInfo(quote.Symbol)) as Puzzle.Predefine.Domains.OptionSymbolInfo)) as Puzzle.Predefine.Domains.SettlementSymbolInfo).Month;
                        }
                        // The target view subscribes the new hot contract only when the month's
                        // underlying is a futures symbol other than TWF.
                        if (dict_Underlying.ContainsKey(subMonth) && dict_Underlying[subMonth].StartsWith("TC.F.") && !dict_Underlying[subMonth].StartsWith("TC.F.TWF."))
                        {
                            parent.targetQuoteView.SubSymbol(parent.HOT);
                        }
                    }

                    // Option quotes whose symbol has no row are ignored.
                    dict_symbol.TryGetValue(symbol, out OptionData item);

                    if (item != null)
                    {
                        // Debug logging is limited per symbol by LogQuoteData.
                        LogQuoteData(quote);

                        item.Bid = quote.BidString;
                        item.BidLong = quote.Bid;
                        item.Ask = quote.AskString;
                        item.AskLong = quote.Ask;
                        item.TradingPrice = quote.TradingPriceString;
                        item.TradingPriceLong = quote.TradingPrice;
                        item.MidPrice = quote.MidPriceString;
                        item.BidVolume = quote.BidVolume;
                        item.AskVolume = quote.AskVolume;
                        item.TradeVolume = quote.TradeVolumeString;
                        item.ReferencePrice = quote.ReferencePriceString;
                        item.ReferencePriceLong = quote.ReferencePrice;
                        item.OpeningPrice = quote.OpeningPriceString;
                        item.HighPrice = quote.HighPriceString;
                        item.LowPrice = quote.LowPriceString;
                        item.YClosedPrice = quote.YClosedPriceString;
                        item.UpperLimitPrice = quote.UpperLimitPriceString;
                        item.UpperLimitPriceLong = quote.UpperLimitPrice;
                        item.LowerLimitPrice = quote.LowerLimitPriceString;
                        item.LowerLimitPriceLong = quote.LowerLimitPrice;
                        item.TradeQuantity = quote.TradeQuantity + "";
                        item.YTradeVolume = quote.YTradeVolumeString;
                        item.Change = quote.ChangeString;
                        item.ChangePercent = quote.ChangePercentString;
                        item.OpenInterest = quote.OpenInterest;
                        item.YOpenInterest = quote.YOpenInterest;
                        item.SettlementPrice = quote.SettlementPriceString;
                        item.UpdateTime = quote.FilledTimeString;
                        item.TradeSymbol = quote.TradeSymbol;
                        item.SetPRIADJ = quote.SetPRIADJ;
                        item.Status = quote.TradeStatus;
                        item.StatusString = quote.TradeStatusString;
                        item.UsedMargin = quote.UsedMarginString;
                        item.AvgPrice = quote.AvgPriceString;
                        item.BreakRefPrice = quote.BreakRefPriceString;
                        item.BreakUpperLimitPrice = quote.BreakUpperLimitPriceString;
                        item.BreakLowerLimitPrice = quote.BreakLowerLimitPriceString;
                        item.SellVolume = quote.SellVolume;
                        item.BuyVolume = quote.BuyVolume;
                        item.SellQuantity = quote.SellQuantity;
                        item.BuyQuantity = quote.BuyQuantity;
                        item.SimPrice = quote.SimPriceString;
                        item.SimChange = quote.SimChangeString;
                        item.SimChangePercent = quote.SimChangePercentString;

                        #region 漲跌停倒數秒數 (PriceData)
                        // Curb countdown seconds are clamped at 0 and written to the row's call or
                        // put countdown, but only when a strike row exists for the month and
                        // strike. Errors in this block are swallowed so the rest of the quote is
                        // still applied.
                        try
                        {
                            var item_month_price = item.Month + "," + item.StrikePrice.ToString();
                            // The countdown is cast to int before the negative check.
                            int count_down_seconds = (int)quote.TradingCurbCountDown;
                            if (count_down_seconds < 0)
                            {
                                count_down_seconds = 0;
                            }

                            // The key is month,strike built from the row's StrikePrice text, the
                            // same form as the dict_priceData keys.
                            if (dict_priceData.TryGetValue(item_month_price, out PriceData priceData))
                            {
                                if (item.Symbol.Contains(".C."))
                                {
                                    item.TradingCurbCountDownCall = count_down_seconds;
                                }
                                else if (item.Symbol.Contains(".P."))
                                {
                                    item.TradingCurbCountDownPut = count_down_seconds;
                                }
                            }

                            // The first positive countdown widens both status columns on the UI
                            // thread and refreshes the scroll bars; the flag is never reset, so
                            // this happens once per instance.
                            if (count_down_seconds > 0 && !already_set_count_down_column_min_width)
                            {
                                already_set_count_down_column_min_width = true;

                                // Column widths belong to the UI, so they are changed through a
                                // post to the UI context.
                                parent.sync.Post(_ =>
                                {
                                    try
                                    {
                                        view.col_status_call.MinWidth = 100;
                                        view.col_status_put.MinWidth = 100;
                                    }
                                    catch (Exception e2)
                                    {
                                        Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, e2.Message + Environment.NewLine + e2.StackTrace);
                                    }
                                }, null);
                                // The scroll-bar refresh is requested from this thread, not inside
                                // the post.
                                view.SetScrollBarVisibility("UpdateQuote 1");
                            }
                        }
                        catch
                        {

                        }
                        #endregion

                        item.Amount = quote.AmountString;
                        item.ColorOpeningPrice = Common.getColorType2(1, quote.OpeningPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                        item.ColorHighPrice = Common.getColorType2(1, quote.HighPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                        item.ColorLowPrice = Common.getColorType2(1, quote.LowPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                        item.ColorYClosedPrice = Common.getColorType2(1, quote.YClosedPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                        item.ColorUpperLimitPrice = Common.getColorType2(1, quote.UpperLimitPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                        item.ColorLowerLimitPrice = Common.getColorType2(1, quote.LowerLimitPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);

                        // Computes the trade price change text and colour by comparing the stored
                        // text for this symbol with the new text through
                        // GetPriceChangeStringAndColor.
                        if (true)
                        {
                            string tradingPrice = quote.TradingPriceString;
                            string sTradingPriceString = "";
                            // A missing entry leaves the stored text null for the comparison.
                            view.parent.dict_symbol_tradingPriceString.TryGetValue(quote.Symbol, out sTradingPriceString);
                            int colorTradingPrice = 0;
                            string change1 = "";
                            TCoreAPI.Util.GetPriceChangeStringAndColor(sTradingPriceString, tradingPrice, ref change1, ref colorTradingPrice);
                            item.TradingPrice = tradingPrice;
                            // A negative colour leaves the previous change text and colour on the
                            // row.
                            if (colorTradingPrice >= 0)
                            {
                                item.TradingPriceChange = change1;
                                item.ColorTrade2 = colorTradingPrice;
                            }
                            // The new text is stored after the comparison, so the next quote
                            // compares against this one.
                            view.parent.dict_symbol_tradingPriceString[quote.Symbol] = quote.TradingPriceString;
                        }

                        // Mid price change text and colour are computed the same way, against a
                        // separate map of stored mid-price texts.
                        if (true)
                        {
                            string tradingPrice = quote.MidPriceString;
                            string sTradingPriceString = "";
                            view.parent.dict_symbol_midPriceString.TryGetValue(quote.Symbol, out sTradingPriceString);
                            int colorTradingPrice = 0;
                            string change1 = "";
                            TCoreAPI.Util.GetPriceChangeStringAndColor(sTradingPriceString, tradingPrice, ref change1, ref colorTradingPrice);
                            item.MidPrice = tradingPrice;
                            if (colorTradingPrice >= 0)
                            {
                                item.MidPriceChange = change1;
                                item.ColorTrade3 = colorTradingPrice;
                            }
                            view.parent.dict_symbol_midPriceString[quote.Symbol] = quote.MidPriceString;
                        }

                        // Call quotes are counted until half the subscribed list is reached, then
                        // the scroll bars are refreshed once.
                        if (first_time_quote_coming && quote.CallPut == "C")
                        {
                            this.quote_count++;
                        }
                        if (first_time_quote_coming && this.quote_count >= list_sub_symbols.Count / 2)
                        {
                            first_time_quote_coming = false;
                            view.SetScrollBarVisibility("UpdateQuote 2");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        #endregion 報價Queue處理 End

        /// <summary>
        /// Detaches every handler attached by SetServiceEvents. It then stops the four workers on a
        /// new thread and sets them to null, so the calling thread does not wait for them to stop.
        /// A later enqueue creates fresh workers.
        /// </summary>
        public void UnSetServiceEvents()
        {
            try
            {
                // Each service object is locked while its events change, as in SetServiceEvents.
                lock (OptionChainsModule.QuoteService)
                {
                    OptionChainsModule.QuoteService.OnInitialized -= OnInitialized;
                    OptionChainsModule.QuoteService.OnQuoteData -= OnQuoteData;
                    OptionChainsModule.QuoteService.OnGreeksData -= OnGreeksData;
                    OptionChainsModule.QuoteService.OnSetTopic -= OnSetTopic;

                    OptionChainsModule.QuoteService.OnSnapshotQuoteData -= QuoteService_OnSnapshotQuoteData;
                    OptionChainsModule.QuoteService.OnSnapshotGreeksData -= QuoteService_OnSnapshotGreeksData;
                    OptionChainsModule.QuoteService.OnSnapshotSymbolList -= QuoteService_OnSnapshotSymbolList;
                }

                lock (OptionChainsModule.SymbolInfoService)
                {
                    OptionChainsModule.SymbolInfoService.SymbolInfoUpdate -= SymbolInfoService_SymbolInfoUpdate;
                }

                lock (OptionChainsModule.OrderService)
                {
                    OptionChainsModule.OrderService.OnSimPosition -= OnSimPosition;
                    OptionChainsModule.OrderService.OnQuerySimPosition -= OnQuerySimPosition;
                    OptionChainsModule.OrderService.OnPosition -= OnPosition;
                    OptionChainsModule.OrderService.OnPositionRemove -= OnPositionRemove;
                    OptionChainsModule.OrderService.OnWorgingOrderQty -= OnWorgingOrderQty;
                    OptionChainsModule.OrderService.OnAccountUpdate -= OrderService_OnAccountUpdate;
                }

                (new System.Threading.Thread(() =>
                {
                    // Each worker is checked for null, so workers that were never started are
                    // skipped.
                    try
                    {
                        if (worker != null)
                        {
                            worker.Stop();
                            worker = null;
                        }
                        if (worker_greeks != null)
                        {
                            worker_greeks.Stop();
                            worker_greeks = null;
                        }
                        if (worker_position != null)
                        {
                            worker_position.Stop();
                            worker_position = null;
                        }
                        if (worker_quote != null)
                        {
                            worker_quote.Stop();
                            worker_quote = null;
                        }
                    }
                    catch (Exception e)
                    {
                        commonLogs.Error(this, e);
                    }
                })).Start();
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }
        }

        #region 計算剩餘秒數 Start
        public System.Threading.Timer timer_leftTime;

        private void StartCalcLeftTime()
        {
        }

        public void CalcLeftTime(object state)
        {

        }
        #endregion 計算剩餘秒數 End

        /// <summary>
        /// Live-mode greeks callback. It ignores snapshot mode and symbols outside the option, G
        /// and F lists; accepted records are queued and the greeks worker is started or resumed.
        /// </summary>
        private void OnGreeksData(string symbol, GreeksData greeks)
        {
            if (view.parent.isSnapShot)
            {
                return;
            }

            // Quote-only underlyings are not in this filter, unlike in OnQuoteData.
            if (!list_sub_symbols.Contains(symbol) && !list_sub_underlyingsG.Contains(symbol) && !list_sub_underlyingsF.Contains(symbol))
            {
                return;
            }

            update_greeks_queue.Enqueue(greeks);
            StartGreeksQueueWorker();
        }

        #region Greeks數值 Start
        /// <summary>
        /// Pending live greeks records, added by OnGreeksData and taken out by
        /// GetUpdateGreeksQueue.
        /// </summary>
        public ConcurrentQueue<GreeksData> update_greeks_queue = new ConcurrentQueue<GreeksData>();
        /// <summary>
        /// Stays true until half the subscribed symbols have had call greeks, then the scroll bars
        /// are refreshed once.
        /// </summary>
        bool first_time_greeks_coming = true;
        private int greeks_count;

        Worker_UpdateGreeks worker_greeks;
        /// <summary>
        /// Creates and starts the worker on first use and only resumes it afterwards;
        /// UnSetServiceEvents stops it and sets it back to null.
        /// </summary>
        public void StartGreeksQueueWorker()
        {
            if (worker_greeks == null)
            {
                worker_greeks = new Worker_UpdateGreeks(this);
                worker_greeks.Start();
            }
            else
            {
                worker_greeks.Resume();
            }
        }

        /// <summary>
        /// Takes greeks records out of the queue until it is empty; UpdateGreeks catches its own
        /// errors, so one bad record does not stop the loop.
        /// </summary>
        public void GetUpdateGreeksQueue(object state)
        {
            try
            {
                while (update_greeks_queue.TryDequeue(out GreeksData greeks))
                {
                    UpdateGreeks(greeks);
                }
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Sends one greeks record by its type. Volatility records for a month's Underlying.F
        /// update that month's title IV and straddle with change arrows, the hot month's target
        /// summary, and the month's expiry entry in the target view. REAL records refresh days-left
        /// values when they come from an F symbol and are copied onto the option row when the
        /// symbol has one. Records of any other type are ignored.
        /// </summary>
        public void UpdateGreeks(GreeksData greeks)
        {
            try
            {
                string symbol = greeks.Symbol;

                // Volatility records are matched only against F symbols, not against option rows.
                if (greeks.GreeksType == GREEKS_TYPE_VOLATILITY)
                {
                    // Every month whose F symbol matches is updated; there is no stop at the first
                    // match.
                    foreach (string month in dict_UnderlyingF.Keys.ToList())
                    {
                        if (dict_UnderlyingF.ContainsKey(month) && dict_UnderlyingF[month] == symbol)
                        {
                            // Months without a title row skip the title cells but still update the
                            // target view below.
                            if (dict_priceData_title.ContainsKey(month))
                            {
                                dict_priceData_title[month].IV = greeks.VolatilityString;
                                if (Views.OptionChainsView.gobalSetting.ATMStraddleDisplayType == 0)
                                {
                                    dict_optionDataP_title[month].StraddleTradingPrice = greeks.StraddleDollarString;
                                }
                                else
                                {
                                    dict_optionDataP_title[month].StraddleTradingPrice = greeks.StraddleString;
                                }

                                // The IV change arrow compares with the text stored under
                                // symbol,month, which keeps it apart from the per-option IV
                                // entries keyed by bare symbol.
                                string change = greeks.VolatilityString;
                                string sChangeString = "";
                                view.parent.dict_symbol_ivString.TryGetValue(greeks.Symbol + "," + month, out sChangeString);
                                int change_color = 0;
                                string change_string = "";
                                // A negative colour leaves the previous change text and colour in
                                // place.
                                TCoreAPI.Util.GetPriceChangeStringAndColor(sChangeString, change, ref change_string, ref change_color);
                                dict_priceData_title[month].IV = change;
                                if (change_color >= 0)
                                {
                                    dict_priceData_title[month].IVChange = change_string;
                                    dict_priceData_title[month].ColorIVChange = change_color;
                                }
                                // The stored text is updated after the comparison, so the next
                                // record compares against this one.
                                parent.dict_symbol_ivString[greeks.Symbol + "," + month] = greeks.VolatilityString;

                                // The straddle uses the same display choice as above: money terms
                                // for type 0, plain straddle otherwise.
                                string change2 = "";
                                if (Views.OptionChainsView.gobalSetting.ATMStraddleDisplayType == 0)
                                {
                                    change2 = greeks.StraddleDollarString;
                                }
                                else
                                {
                                    change2 = greeks.StraddleString;
                                }
                                string sTradingPriceString = "";
                                // The comparison uses the stored straddle text, which OnSetTopic
                                // clears when the display type changes.
                                view.parent.dict_symbol_StraddleTradingPrice.TryGetValue(greeks.Symbol + "," + month, out sTradingPriceString);
                                int colorTradingPrice = 0;
                                string straddleChange = "";
                                TCoreAPI.Util.GetPriceChangeStringAndColor(sTradingPriceString, change2, ref straddleChange, ref colorTradingPrice);
                                dict_optionDataP_title[month].StraddleTradingPrice = change2;
                                if (colorTradingPrice >= 0)
                                {
                                    dict_optionDataP_title[month].StraddleTradingPriceChange = straddleChange;
                                    dict_optionDataP_title[month].ColorStraddleTradingPrice = colorTradingPrice;
                                }
                                // The stored text follows the current display type, so the next
                                // comparison stays in the same unit.
                                if (Views.OptionChainsView.gobalSetting.ATMStraddleDisplayType == 0)
                                {
                                    parent.dict_symbol_StraddleTradingPrice[greeks.Symbol + "," + month] = greeks.StraddleDollarString;
                                }
                                else
                                {
                                    parent.dict_symbol_StraddleTradingPrice[greeks.Symbol + "," + month] = greeks.StraddleString;
                                }
                            }

                            // Only the hot month writes the parent's summary IV cells and its own
                            // IV change arrow.
                            if ((parent.month_hot == month))
                            {
                                parent.targetQuoteView.viewModel.IV = greeks.VolatilityString;
                                parent.targetQuoteView.viewModel.IVChange = greeks.VolatilityChangeString;

                                if (!string.IsNullOrEmpty(greeks.VolatilityChangePercentString))
                                {
                                    parent.targetQuoteView.viewModel.IVChangePercent = "(" + greeks.VolatilityChangePercentString + ")";
                                }
                                else
                                {
                                    parent.targetQuoteView.viewModel.IVChangePercent = "";
                                }

                                if (parent.targetQuoteView.viewModel.IVChange.Contains("▲"))
                                {
                                    parent.targetQuoteView.viewModel.ColorIV = 1;
                                }
                                else if (parent.targetQuoteView.viewModel.IVChange.Contains("▼"))
                                {
                                    parent.targetQuoteView.viewModel.ColorIV = 2;
                                }
                                else
                                {
                                    parent.targetQuoteView.viewModel.ColorIV = 0;
                                }

                                parent.targetQuoteView.viewModel.PreIVLong = greeks.PreImpVol;

                                // The hot-month arrow uses its own stored-text map, separate from
                                // the title-row map above.
                                string change = greeks.VolatilityString;
                                string sChangeString = "";
                                view.parent.dict_symbol_target_ivString.TryGetValue(greeks.Symbol + "," + month, out sChangeString);
                                int change_color = 0;
                                string change_string = "";
                                TCoreAPI.Util.GetPriceChangeStringAndColor(sChangeString, change, ref change_string, ref change_color);
                                parent.targetQuoteView.dict_expiryData[month].IV = change;
                                if (change_color >= 0)
                                {
                                    parent.targetQuoteView.viewModel.IVChangeString = change_string;
                                    parent.targetQuoteView.viewModel.ColorIVChangeString = change_color;
                                }
                                view.parent.dict_symbol_target_ivString[greeks.Symbol + "," + month] = greeks.VolatilityString;
                            }

                            // Any month with an expiry entry in the target view gets its IV,
                            // change and skew values, compared against a third stored-text map.
                            if (parent.targetQuoteView.dict_expiryData.ContainsKey(month))
                            {
                                string change = greeks.VolatilityString;
                                string sChangeString = "";
                                view.parent.dict_symbol_VolatilityString.TryGetValue(greeks.Symbol + "," + month, out sChangeString);
                                int change_color = 0;
                                string change_string = "";
                                TCoreAPI.Util.GetPriceChangeStringAndColor(sChangeString, change, ref change_string, ref change_color);
                                parent.targetQuoteView.dict_expiryData[month].IV = change;
                                if (change_color >= 0)
                                {
                                    parent.targetQuoteView.dict_expiryData[month].IVChangeString = change_string;
                                    parent.targetQuoteView.dict_expiryData[month].ColorIVChangeString = change_color;
                                }
                                view.parent.dict_symbol_VolatilityString[greeks.Symbol + "," + month] = greeks.VolatilityString;
                                // The raw change and both skew strings are copied without
                                // comparison.
                                parent.targetQuoteView.dict_expiryData[month].IVChange = greeks.VolatilityChangeString;
                                parent.targetQuoteView.dict_expiryData[month].CSkw = greeks.CSkewString;
                                parent.targetQuoteView.dict_expiryData[month].PSkw = greeks.PSkewString;
                            }
                        }
                    }
                }
                else if (greeks.GreeksType == "REAL")
                {
                    // REAL records from a month's F symbol carry the trading and calendar days
                    // left for that month.
                    foreach (string month in dict_UnderlyingF.Keys.ToList())
                    {
                        if (dict_UnderlyingF.ContainsKey(month) && dict_UnderlyingF[month] == symbol)
                        {
                            // Negative values mean unknown and are skipped; a changed value is
                            // stored and the month queued for CalcLeftDay.
                            if (greeks.TDate >= 0)
                            {
                                if (!dict_month_TDate.ContainsKey(month) || dict_month_TDate[month] != greeks.TDate)
                                {
                                    commonLogs.Debug(this, "[OnGreeksData] change TDate=" + greeks.TDate + " month=" + month + " symbol=" + symbol);
                                    dict_month_TDate[month] = (int)greeks.TDate;
                                    calc_left_day_queue.Enqueue(month);
                                }
                            }
                            // The calendar days check works the same way; a month changed in both
                            // values is queued twice, which only repeats the same update.
                            if (greeks.CalendarDays >= 0)
                            {
                                if (!dict_month_CalendarDays.ContainsKey(month) || dict_month_CalendarDays[month] != greeks.CalendarDays)
                                {
                                    commonLogs.Debug(this, "[OnGreeksData] change CalendarDays=" + greeks.CalendarDays + " month=" + month + " symbol=" + symbol);
                                    dict_month_CalendarDays[month] = greeks.CalendarDays;
                                    calc_left_day_queue.Enqueue(month);
                                }
                            }
                            // The left-day worker is started or resumed for each matching month,
                            // even when nothing was queued.
                            StartQueueTimer();
                        }
                    }

                    // Option greeks are applied only when the symbol has a row; an F symbol
                    // normally has none.
                    dict_symbol.TryGetValue(greeks.Symbol, out OptionData item);

                    if (item != null)
                    {
                        // Colour codes: 0 for zero or long.MinValue, 1 for positive, 2 for
                        // negative.
                        int ColorDelta = greeks.Delta == 0 || greeks.Delta == long.MinValue ? 0 : greeks.Delta > 0 ? 1 : 2;
                        int ColorGamma = greeks.Gamma == 0 || greeks.Gamma == long.MinValue ? 0 : greeks.Gamma > 0 ? 1 : 2;
                        int ColorTheta = greeks.Theta == 0 || greeks.Theta == long.MinValue ? 0 : greeks.Theta > 0 ? 1 : 2;
                        int ColorVega = greeks.Vega == 0 || greeks.Vega == long.MinValue ? 0 : greeks.Vega > 0 ? 1 : 2;
                        int ColorRho = greeks.Rho == 0 || greeks.Rho == long.MinValue ? 0 : greeks.Rho > 0 ? 1 : 2;

                        item.TDTime = greeks.TDTimeString;
                        item.Delta = greeks.DeltaString;
                        item.Gamma = greeks.GammaString;

                        // Gamma for display is parsed from the record's text; text that does not
                        // parse gives 0.
                        decimal gamma2 = 0m;
                        decimal.TryParse(greeks.GammaString, out gamma2);
                        string tick_size_string = dict_UnderlyingG_TickSize.ContainsKey(item.Month) ? dict_UnderlyingG_TickSize[item.Month] : "1";
                        decimal tick_size = 0;
                        decimal.TryParse(tick_size_string, out tick_size);
                        // A month with no target price uses 1 for modes 4 and 5.
                        decimal target_price = dict_target_price.ContainsKey(item.Month) ? dict_target_price[item.Month] : 1;
                        int gamma_flag = GammaTypeIndex;
                        // Same six display modes as in UpdateQuote: 0 raw, 1 to 3 gamma times the
                        // tick size times 1, 10 or 100, and 4 and 5 gamma times the target price
                        // times 0.001 or 0.01. For example, gamma 0.2 with target 50 in mode 4
                        // gives 0.01.
                        switch (gamma_flag)
                        {
                            case 0:
                                {
                                    item.ShowGamma = greeks.GammaString;
                                    break;
                                }
                            case 1:
                                {
                                    item.ShowGamma = (gamma2 * tick_size).ToString();
                                    break;
                                }
                            case 2:
                                {
                                    item.ShowGamma = (gamma2 * tick_size * 10).ToString();
                                    break;
                                }
                            case 3:
                                {
                                    item.ShowGamma = (gamma2 * tick_size * 100).ToString();
                                    break;
                                }
                            case 4:
                                {
                                    item.ShowGamma = (gamma2 * target_price * 0.001m).ToString();
                                    break;
                                }
                            case 5:
                                {
                                    item.ShowGamma = (gamma2 * target_price * 0.01m).ToString();
                                    break;
                                }
                            default:
                                {
                                    item.ShowGamma = greeks.GammaString;
                                    break;
                                }
                        }

                        item.Theta = greeks.ThetaString;
                        item.Vega = greeks.VegaString;
                        item.Rho = greeks.RhoString;
                        item.IV = greeks.ImpVolString;
                        item.PreIV = greeks.PreImpVolString;
                        item.YCloseIV = greeks.YCloseImpVolString;
                        // The combined call/put IV goes to CIV for calls and to PIV for puts,
                        // matched case-insensitively.
                        if (symbol.ToLower().Contains(".c."))
                        {
                            item.CIV = greeks.CPIVString;
                        }
                        else if (symbol.ToLower().Contains(".p."))
                        {
                            item.PIV = greeks.CPIVString;
                        }
                        item.MIV = greeks.MIVString;
                        item.TimeValue = greeks.ExtValString;
                        item.TV = greeks.TVString;
                        item.ATV = greeks.ATVString;
                        item.InnerValue = greeks.IntValString;
                        item.HV20 = greeks.HV_W4String;
                        item.Theory = greeks.TheoryString;
                        item.BIV = greeks.BIVString;
                        item.SIV = greeks.SIVString;
                        item.Margin = greeks.MarginString;
                        item.IVChange = greeks.ImpVolChangeString;
                        item.IVChangePercent = greeks.ImpVolChangePercentString;
                        item.Leverage = greeks.LRString;
                        item.RealLeverage = greeks.RealLRString;
                        item.PremiumRate = greeks.OPRString;
                        item.SellNakedRate = greeks.ROIString;
                        item.BreakEvenRate = greeks.BERString;
                        item.ColorDelta = ColorDelta;
                        item.ColorGamma = ColorGamma;
                        item.ColorTheta = ColorTheta;
                        item.ColorVega = ColorVega;
                        item.ColorRho = ColorRho;
                        item.Charm = greeks.CharmString;
                        item.Vanna = greeks.VannaString;
                        item.Vomma = greeks.VommaString;
                        // The parent's flag "1" selects DSpeed for the Speed column.
                        if (Views.OptionChainsView.Master2_ShowDSpeedColumn == "1")
                        {
                            item.Speed = greeks.DSpeedString;
                        }
                        else
                        {
                            item.Speed = greeks.SpeedString;
                        }
                        item.Zomma = greeks.ZommaString;
                        item.EvaVol = greeks.EvaVolString;
                        item.UserVol = greeks.UserVolString;

                        // The per-option IV change arrow, compared with the text stored under the
                        // bare symbol.
                        if (true)
                        {
                            string change = greeks.ImpVolString;
                            string sChangeString = "";
                            // A missing entry leaves the stored text null for the first
                            // comparison.
                            view.parent.dict_symbol_ivString.TryGetValue(greeks.Symbol, out sChangeString);
                            int change_color = 0;
                            string change_string = "";
                            TCoreAPI.Util.GetPriceChangeStringAndColor(sChangeString, change, ref change_string, ref change_color);
                            item.IV = change;
                            if (change_color >= 0)
                            {
                                item.IVStringChange = change_string;
                                item.ColorIVStringChange = change_color;
                            }
                            view.parent.dict_symbol_ivString[greeks.Symbol] = greeks.ImpVolString;
                        }

                        // Call records are counted until half the subscribed list is reached, then
                        // the scroll bars are refreshed once.
                        if (first_time_greeks_coming && greeks.Symbol.Contains(".C."))
                        {
                            this.greeks_count++;
                        }
                        if (first_time_greeks_coming && this.greeks_count >= list_sub_symbols.Count / 2)
                        {
                            first_time_greeks_coming = false;
                            view.SetScrollBarVisibility("UpdateGreeks");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Worker for the left-day queue; it is started or resumed by StartQueueTimer and stopped
        /// by UnSetServiceEvents.
        /// </summary>
        Worker_LeftDays worker;
        /// <summary>
        /// Months whose day counts must be pushed to the rows. This is a plain Queue, and
        /// duplicates only repeat the same push.
        /// </summary>
        Queue<string> calc_left_day_queue = new Queue<string>();

        /// <summary>
        /// Creates and starts the left-day worker on first use and only resumes it afterwards.
        /// </summary>
        private void StartQueueTimer()
        {
            if (worker == null)
            {
                worker = new Worker_LeftDays(this);
                worker.Start();
            }
            else
            {
                worker.Resume();
            }
        }

        /// <summary>
        /// Takes months out of the queue and pushes their current day counts through CalcLeftDay.
        /// </summary>
        public void GetQueue(object state)
        {
            try
            {
                while (calc_left_day_queue.Count > 0)
                {
                    // Values are read when the month is taken out, so a month queued twice gets
                    // the latest values both times. A month missing from either dictionary throws,
                    // ends this run and leaves the remaining months queued.
                    var month = calc_left_day_queue.Dequeue();
                    var t_date = dict_month_TDate[month];
                    var calendar_days = dict_month_CalendarDays[month];
                    this.CalcLeftDay(month, t_date, calendar_days);
                }
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Writes both day counts back to the month dictionaries and onto the month's call title
        /// row and onto every call and put row whose key starts with the month text.
        /// </summary>
        private void CalcLeftDay(string _month, int _leftday1, int _leftday2)
        {
            try
            {
                dict_month_TDate[_month] = _leftday1;
                dict_month_CalendarDays[_month] = _leftday2;

                if (dict_optionDataC_title.ContainsKey(_month))
                {
                    dict_optionDataC_title[_month].LeftDay1 = _leftday1;
                    dict_optionDataC_title[_month].LeftDay2 = _leftday2;
                }
                // Row keys have the form month,strike, so a prefix match selects that month's
                // rows.
                foreach (var key in dict_optionDataC.Keys)
                {
                    if (key.StartsWith(_month))
                    {
                        dict_optionDataC[key].LeftDay1 = _leftday1;
                        dict_optionDataC[key].LeftDay2 = _leftday2;
                    }
                }
                foreach (var key in dict_optionDataP.Keys)
                {
                    if (key.StartsWith(_month))
                    {
                        dict_optionDataP[key].LeftDay1 = _leftday1;
                        dict_optionDataP[key].LeftDay2 = _leftday2;
                    }
                }
            }
            catch (Exception e)
            {
                commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        #endregion Greeks數值 End

        /// <summary>選單月份 有幾個月 就有幾個標的</summary>
        public void SetUnderlying(List<string> list_s, List<string> list_month)
        {
            // Builds month data on a new thread. For each pair of symbol group and month, taken by
            // position, it stores the group in dict_m_s, seeds default day counts, derives
            // settlement time, expiry and days left from the options, seeds the per-month
            // underlying dictionaries, and then resolves the underlyings and calls SetOptionData
            // for months not yet resolved. list_month must be at least as long as list_s and in
            // the same order.
            try
            {
                (new System.Threading.Thread(() =>
                {
                    try
                    {
                        // The flat symbol list is rebuilt from scratch, because SetOptionData
                        // appends to it for every month.
                        list_all_symbol.Clear();
                        for (int idx = 0; idx < list_s.Count; idx++)
                        {
                            string value = list_s[idx];
                            string currentMonth = list_month[idx];
                            commonLogs.Debug(this, $"[SetUnderlying] s=" + value + " month=" + currentMonth);

                            // A month that already had a group has it replaced.
                            dict_m_s[currentMonth] = value;
                            string[] array_s = dict_m_s[currentMonth].Split('|');

                            // -1 marks unknown day counts until an option or a REAL greeks record
                            // supplies them.
                            if (!dict_month_TDate.ContainsKey(currentMonth))
                            {
                                dict_month_TDate[currentMonth] = -1;
                            }

                            if (!dict_month_CalendarDays.ContainsKey(currentMonth))
                            {
                                dict_month_CalendarDays[currentMonth] = -1;
                            }

                            if (!dict_endDate.ContainsKey(currentMonth))
                            {
                                dict_endDate[currentMonth] = "";
                            }

                            // Options are examined in order until one gives a non-negative
                            // trading-day count.
                            for (int i = 0; i < array_s.Length; i++)
                            {
                                string s = array_s[i].Split(',')[0];

                                // When instrument info has no SettlementTime, the end of the last
                                // session in field "3" is used instead: sessions are split on ';'
                                // and each on '~', so "08:45~13:45;15:00~05:00" gives 05:00.
                                // Without that field the value is 23:59, and a last session
                                // without '~' leaves the value unchanged.
                                string settlementTimeString = TCoreAPI.Util.GetSingleInstrumentInfo("SettlementTime", s);
                                if (settlementTimeString == null || settlementTimeString == "")
                                {
                                    string tradingHours = TCoreAPI.Util.GetSingleInstrumentInfo("3", s);
                                    if (tradingHours == null || tradingHours == "")
                                    {
                                        settlementTimeString = "23:59";
                                    }
                                    else
                                    {
                                        var tt_s = tradingHours.Split(';');
                                        var tt_s2 = tt_s[tt_s.Length - 1].Split('~');
                                        if (tt_s2.Length > 1)
                                        {
                                            settlementTimeString = tt_s2[1];
                                        }
                                    }
                                }
                                // Each option examined overwrites the value, so the last option
                                // checked decides it.
                                dict_SettlementTime[currentMonth] = settlementTimeString;

                                // The expiration must have at least 8 characters; shorter values
                                // skip the date work for this option.
                                string at = TCoreAPI.Util.GetExpirationDate(s);

                                /// 使用第一個有的到期日
                                /// 計算所有剩餘日曆天數、交易日
                                /// 剩餘天數以公告的到期日為準
                                ///剩餘交易日以交易日曆為準
                                if (at.Length >= 8)
                                {
                                    // Keeps yy/MM/dd of a yyyyMMdd-style value, so 20240626
                                    // becomes 24/06/26.
                                    at = at.Substring(2, 2) + "/" + at.Substring(4, 2) + "/" + at.Substring(6, 2);

                                    /// 計算
                                    var now = DateTime.Now;
                                    // The local clock is moved by the stored server-time offset
                                    // before the date is taken.
                                    now = now.AddSeconds(Common.diff_servertime);
                                    var t_date = System.Convert.ToDateTime(now.ToString(@"yyyy\/MM\/dd"));
                                    // A trading date reported for the symbol replaces the clock
                                    // date.
                                    var endDate_string_temp = Common.GetTradingDate(s);
                                    if (!string.IsNullOrEmpty(endDate_string_temp))
                                    {
                                        t_date = System.DateTime.ParseExact(endDate_string_temp, "yyyyMMdd", CultureInfo.InvariantCulture);
                                    }
                                    // In Snapshot quote type the server date is used instead, so
                                    // days left are counted from the snapshot day.
                                    if (Views.OptionChainsView.gobalSetting.QuoteType == Puzzle.Predefine.Enum.QuoteTypeEnum.Snapshot)
                                    {
                                        t_date = System.DateTime.ParseExact(Views.OptionChainsView.gobalSetting.GetServerDate(), "yyyyMMdd", CultureInfo.InvariantCulture);
                                    }

                                    // "20" is put back in front to parse the year: an expiry of
                                    // 2024-06-26 with a base date of 2024-06-20 gives 6 days.
                                    var expiry_date = System.Convert.ToDateTime("20" + at);
                                    int diff_day = expiry_date.Subtract(t_date).Days;

                                    // A negative count means the date has passed, so neither
                                    // expiry nor calendar days are stored for it.
                                    if (diff_day >= 0)
                                    {
                                        dict_endDate[currentMonth] = at;
                                        if (dict_month_CalendarDays[currentMonth] != diff_day)
                                        {
                                            commonLogs.Debug(this, "[SetUnderlying] change CalendarDays=" + diff_day + " month=" + currentMonth + " symbol=" + s);
                                            dict_month_CalendarDays[currentMonth] = diff_day;
                                        }
                                    }

                                    // The service's trading-day count minus one is stored as the
                                    // trading days left.
                                    int left_day_temp = OptionChainsModule.QuoteService.GetTradeingDays(s) - 1;

                                    // Only a changed value is queued for CalcLeftDay.
                                    if (!dict_month_TDate.ContainsKey(currentMonth) || dict_month_TDate[currentMonth] != left_day_temp)
                                    {
                                        commonLogs.Debug(this, "[SetUnderlying] change TDate=" + left_day_temp + " month=" + currentMonth + " symbol=" + s);
                                        calc_left_day_queue.Enqueue(currentMonth);
                                        dict_month_TDate[currentMonth] = left_day_temp;
                                    }

                                    // The first option with a non-negative trading-day count ends
                                    // the search for this month.
                                    if (dict_month_TDate[currentMonth] >= 0)
                                    {
                                        break;
                                    }
                                }
                            }

                            // The left-day worker is started or resumed once per month.
                            StartQueueTimer();

                            // Every per-month dictionary gets an entry, so later code can use the
                            // indexers without checking.
                            lock (lockObject)
                            {
                                if (!dict_Underlying.ContainsKey(currentMonth))
                                {
                                    dict_Underlying[currentMonth] = "";
                                }
                                if (!dict_UnderlyingG.ContainsKey(currentMonth))
                                {
                                    dict_UnderlyingG[currentMonth] = "";
                                }
                                if (!dict_UnderlyingG_TickSize.ContainsKey(currentMonth))
                                {
                                    dict_UnderlyingG_TickSize[currentMonth] = "";
                                }
                                if (!dict_UnderlyingF.ContainsKey(currentMonth))
                                {
                                    dict_UnderlyingF[currentMonth] = "";
                                }
                                if (!dict_atm_type.ContainsKey(currentMonth))
                                {
                                    dict_atm_type[currentMonth] = -1;
                                }
                                if (!dict_target_price.ContainsKey(currentMonth))
                                {
                                    dict_target_price[currentMonth] = 0;
                                }
                                if (!dict_target_tick_underlying.ContainsKey(currentMonth))
                                {
                                    dict_target_tick_underlying[currentMonth] = "";
                                }
                                if (!dict_showPriceList.ContainsKey(currentMonth))
                                {
                                    dict_showPriceList[currentMonth] = new List<decimal>();
                                }
                            }

                            // Errors here are logged per month, so one bad month does not stop the
                            // others.
                            try
                            {
                                for (int i = 0; i < array_s.Length; i++)
                                {
                                    string s = array_s[i].Split(',')[0];

                                    // In snapshot mode with no product chosen yet and a numeric
                                    // date, the first symbol defines the product. A snapshot
                                    // subscription for that date is requested, SnapShotProduct is
                                    // set, and the whole thread returns without building any
                                    // month.
                                    if (view.parent.isSnapShot && string.IsNullOrEmpty(view.parent.SnapShotProduct) && int.TryParse(view.parent.SnapShotDate, out int _dateTemp))
                                    {
                                        dict_m_s.Clear();
                                        var ss = s.Split('.');
                                        // The product is the first four parts of the symbol.
                                        string product = $"{ss[0]}.{ss[1]}.{ss[2]}.{ss[3]}";
                                        string setPRIADJ = TCoreAPI.Util.GetInstrumentInfo(s).SetPRIADJ;
                                        // An adjustment suffix at the end of the fourth part is
                                        // removed, so a fourth part "dX" with suffix "X" gives
                                        // product a.b.c.d.
                                        if (!string.IsNullOrEmpty(setPRIADJ) && ss[3].EndsWith(setPRIADJ))
                                        {
                                            product = $"{ss[0]}.{ss[1]}.{ss[2]}.{ss[3].Substring(0, ss[3].Length - setPRIADJ.Length)}";
                                            ss[3] = ss[3].Substring(0, ss[3].Length - setPRIADJ.Length);
                                        }
                                        OptionChainsModule.QuoteService.SubSnapshot(product, _dateTemp, _dateTemp);
                                        view.parent.SnapShotProduct = $"{ss[2]}.{ss[3]}";
                                        return;
                                    }

                                    // Only a month whose G symbol is still empty is resolved and
                                    // built; for an already resolved month the loop runs through
                                    // all symbols without doing anything.
                                    if (dict_UnderlyingG[currentMonth] == "")
                                    {
                                        string underlying = "";
                                        string underlying2 = "";
                                        // The month's plain underlying comes from
                                        // Common.GetUnderlying for the first option.
                                        Common.GetUnderlying(s, ref underlying, ref underlying2);
                                        dict_Underlying[currentMonth] = underlying;
                                        // G and F underlyings are read from the option's
                                        // instrument info; empty results are only logged.
                                        string underlying_g = TCoreAPI.Util.GetSingleInstrumentInfo("Underlying.G", s);
                                        string underlying_f = TCoreAPI.Util.GetSingleInstrumentInfo("Underlying.F", s);

                                        if (string.IsNullOrEmpty(underlying_g))
                                        {
                                            commonLogs.Debug(this, "[SetUnderlying] underlying_g is empty!!! symbol=" + s);
                                        }

                                        if (string.IsNullOrEmpty(underlying_f))
                                        {
                                            commonLogs.Debug(this, "[SetUnderlying] underlying_f is empty!!! symbol=" + s);
                                        }

                                        dict_UnderlyingG[currentMonth] = underlying_g;
                                        // The tick size is taken from the G symbol's info.
                                        TCoreAPI.Util.InstrumentInfo item = TCoreAPI.Util.GetInstrumentInfo(underlying_g);
                                        dict_UnderlyingG_TickSize[currentMonth] = item.TickSize;

                                        dict_UnderlyingF[currentMonth] = underlying_f;
                                        // Adjusted options outside SSE and SZSE get an F symbol
                                        // made from the option's first five parts plus ".mix".
                                        if (!string.IsNullOrEmpty(TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", s)))
                                        {
                                            string[] ss = s.Split('.');
                                            if (!s.Contains(".SSE") && !s.Contains(".SZSE"))
                                            {
                                                underlying_f = ss[0] + "." + ss[1] + "." + ss[2] + "." + ss[3] + "." + ss[4] + ".mix";
                                                dict_UnderlyingF[currentMonth] = underlying_f;
                                            }
                                        }

                                        // isLast tells SetOptionData to subscribe underlyings and
                                        // options and re-enable the panel after this month.
                                        bool isLast = false;
                                        if (list_month.Last() == currentMonth)
                                        {
                                            isLast = true;
                                        }

                                        // AddType 0 builds the rows and title rows and adds the
                                        // initial window.
                                        SetOptionData(currentMonth, isLast, 0);

                                        // The SSE flag is set for every month built, so the last
                                        // month built decides it.
                                        if (s.Contains(".SSE.") || s.Contains(".SZSE."))
                                        {
                                            view.parent.IsSSE = true;
                                        }
                                        else
                                        {
                                            view.parent.IsSSE = false;
                                        }
                                        view.parent.ChangeTitleString();
                                        // Only the first option of the group is used to resolve
                                        // the month.
                                        break;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
                            }
                        }
                        StartCalcLeftTime();
                    }
                    catch (Exception e)
                    {
                        commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
                    }
                })).Start();
            }
            catch (Exception e)
            {
                commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Subscribes quotes for a non-empty symbol once. The list both prevents duplicate service
        /// subscriptions and lets quote callbacks accept the symbol.
        /// </summary>
        public void SubUnderlying(string symbol)
        {
            if (!string.IsNullOrEmpty(symbol))
            {
                if (!list_sub_underlyings.Contains(symbol))
                {
                    list_sub_underlyings.Add(symbol);
                    OptionChainsModule.QuoteService.SubSymbol(symbol);
                }
            }
        }

        /// <summary>
        /// Removes the symbol from the list and unsubscribes it only when it was listed.
        /// </summary>
        public void UnSubUnderlying(string symbol)
        {
            if (!string.IsNullOrEmpty(symbol))
            {
                if (list_sub_underlyings.Contains(symbol))
                {
                    list_sub_underlyings.Remove(symbol);
                    OptionChainsModule.QuoteService.UnSubSymbol(symbol);
                }
            }
        }

        /// <summary>
        /// Subscribes quotes and volatility greeks for a non-empty G symbol once, and records part
        /// 4 of the symbol as its month in the parent.
        /// </summary>
        public void SubUnderlyingG(string symbol)
        {
            if (!string.IsNullOrEmpty(symbol))
            {
                if (!list_sub_underlyingsG.Contains(symbol))
                {
                    list_sub_underlyingsG.Add(symbol);
                    string[] ss = symbol.Split('.');
                    if (ss.Length > 4)
                    {
                        view.parent.dict_symbol_month[symbol] = ss[4];
                    }
                    OptionChainsModule.QuoteService.SubSymbol(symbol);
                    OptionChainsModule.QuoteService.SubGreeks(symbol, GREEKS_TYPE_VOLATILITY);
                }
            }
        }

        /// <summary>
        /// Undoes SubUnderlyingG only when the symbol is listed.
        /// </summary>
        public void UnSubUnderlyingG(string symbol)
        {
            if (!string.IsNullOrEmpty(symbol))
            {
                if (list_sub_underlyingsG.Contains(symbol))
                {
                    list_sub_underlyingsG.Remove(symbol);
                    OptionChainsModule.QuoteService.UnSubSymbol(symbol);
                    OptionChainsModule.QuoteService.UnSubGreeks(symbol, GREEKS_TYPE_VOLATILITY);
                }
            }
        }

        /// <summary>
        /// Subscribes quotes and volatility greeks for a non-empty F symbol once, recording part 4
        /// as its month in the parent.
        /// </summary>
        public void SubUnderlyingF(string symbol)
        {
            if (!string.IsNullOrEmpty(symbol))
            {
                if (!list_sub_underlyingsF.Contains(symbol))
                {
                    list_sub_underlyingsF.Add(symbol);
                    string[] ss = symbol.Split('.');
                    if (ss.Length > 4)
                    {
                        view.parent.dict_symbol_month[symbol] = ss[4];
                    }
                    OptionChainsModule.QuoteService.SubSymbol(symbol);
                    OptionChainsModule.QuoteService.SubGreeks(symbol, GREEKS_TYPE_VOLATILITY);
                }
            }
        }

        /// <summary>
        /// Undoes SubUnderlyingF only when the symbol is listed.
        /// </summary>
        public void UnSubUnderlyingF(string symbol)
        {
            if (!string.IsNullOrEmpty(symbol))
            {
                if (list_sub_underlyingsF.Contains(symbol))
                {
                    list_sub_underlyingsF.Remove(symbol);
                    OptionChainsModule.QuoteService.UnSubSymbol(symbol);
                    OptionChainsModule.QuoteService.UnSubGreeks(symbol, GREEKS_TYPE_VOLATILITY);
                }
            }
        }

        /// <summary>
        /// Builds, shows or hides a month according to AddType: 0 creates the rows, title rows and
        /// initial window while SetUnderlying runs; 1 shows a hidden month by inserting its window
        /// after its title and subscribing it; -1 hides a month by removing its non-title rows and
        /// unsubscribing them. All three first rebuild the month's strike list and rows from
        /// dict_m_s and run SetATM. Afterwards expiry data is filled in, and isLast triggers the
        /// subscriptions and re-enables the month panel.
        /// </summary>
        public void SetOptionData(string month, bool isLast, int AddType)
        {
            try
            {
                commonLogs.Debug(this, "[SetOptionData] month=" + month + " AddType=" + AddType + " isLast=" + isLast);

                // A month without a symbol group returns before the panel is disabled, so nothing
                // needs re-enabling.
                if (!dict_m_s.ContainsKey(month))
                {
                    commonLogs.Debug(this, $"[SetOptionData] dict_m_s not contains month={month} ---> return");
                    return;
                }

                string[] list_s = dict_m_s[month].Split('|');

                // The plain underlying's tick size is fetched only once per month.
                if (dict_target_tick_underlying.ContainsKey(month) && dict_Underlying.ContainsKey(month) && string.IsNullOrEmpty(dict_target_tick_underlying[month]))
                {
                    var fff = TCoreAPI.Util.GetInstrumentInfo(dict_Underlying[month]);
                    dict_target_tick_underlying[month] = fff.TickSize;
                    commonLogs.Debug(this, $"[SetOptionData] underlying={dict_Underlying[month]} ticksize={fff.TickSize}");
                }

                // Example: tick "0.05" gives 2 decimals; "1" gives 0, and so does a text starting
                // with '.', because the dot must come after the first character.
                digit_len = 0;
                if (dict_target_tick_underlying.ContainsKey(month))
                {
                    string s = dict_target_tick_underlying[month];
                    if (s.IndexOf('.') > 0)
                    {
                        s = s.Substring(s.IndexOf('.') + 1);
                        digit_len = s.Length;
                    }
                }
                else
                {
                    commonLogs.Debug(this, $"[SetOptionData] dict_target_tick_underlying not contains month={month}");
                }

                // Decimal places of the tick, kept for rounding adjusted strikes after digit_len
                // is switched to -1 for display.
                int round_digit_len = digit_len;
                // First point value found among adjusted options, and first among unadjusted ones;
                // both are needed for the rescaling below.
                decimal pointValue = 0;
                decimal pointValue_2 = 0;

                List<string> scale_list = new List<string>();
                // First pass over calls only: each call and its put twin go into scale_list and
                // list_all_symbol, and the call's adjustment suffix is recorded.
                for (int i = 0; i < list_s.Length; i++)
                {
                    try
                    {
                        if (list_s[i] == "")
                        {
                            continue;
                        }
                        string s = list_s[i].Split(',')[0];
                        // Puts are skipped here because each call already adds its put twin.
                        if (s.Contains(".P."))
                        {
                            continue;
                        }
                        // scale_list is used at the end to fill expiry dates for both sides.
                        scale_list.Add(s);
                        scale_list.Add(s.Replace(".C.", ".P."));
                        list_all_symbol.Add(s);
                        list_all_symbol.Add(s.Replace(".C.", ".P."));

                        // The suffix is stored per call symbol and read by indexer in the strike
                        // loop below and in ReSetPriceList.
                        string setPRIADJ = TCoreAPI.Util.GetInstrumentInfo(s).SetPRIADJ;
                        dict_symbol_setPRIADJ[s] = setPRIADJ;
                        if (setPRIADJ != "")
                        {
                            // Only SSE and SZSE suffixes make the adjusted-strike toggle visible.
                            if (s.Contains(".SSE") || s.Contains(".SZSE"))
                            {
                                if (!list_SetPRIADJ.Contains(setPRIADJ))
                                {
                                    list_SetPRIADJ.Add(setPRIADJ);
                                }
                            }

                            // The first point value that parses is kept; later ones are not read.
                            if (pointValue == 0)
                            {
                                decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(s).PointValue, out pointValue);
                            }
                        }
                        else
                        {
                            // The first unadjusted point value, used as the other side of the
                            // rescale ratio.
                            if (pointValue_2 == 0)
                            {
                                decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(s).PointValue, out pointValue_2);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
                    }
                }
                // The toggle's visibility follows the suffixes seen in this and earlier months.
                if (list_SetPRIADJ.Count > 0)
                {
                    if (parent != null)
                    {
                        parent.viewModel.ShowSetPriADJVisibility = System.Windows.Visibility.Visible;
                    }
                }
                else
                {
                    if (parent != null)
                    {
                        parent.viewModel.ShowSetPriADJVisibility = System.Windows.Visibility.Collapsed;
                    }
                }

                // The month's list is cleared in place before it is refilled.
                if (!dict_list_price.ContainsKey(month))
                {
                    dict_list_price[month] = new List<decimal>();
                }
                dict_list_price[month].Clear();
                // Second pass over every entry: computes the strike, adjusts it when needed,
                // records its display text, and creates the strike, call and put rows.
                for (int i = 0; i < list_s.Length; i++)
                {
                    try
                    {
                        if (list_s[i] != "")
                        {
                            string s = list_s[i].Split(',')[0];

                            var ss = s.Split('.');
                            // The strike parse matches ReSetPriceList: the last part, or parts 6
                            // and 7 joined when there are more than seven parts.
                            decimal price = decimal.Parse(ss[ss.Length - 1]);
                            if (ss.Length > 7)
                            {
                                price = decimal.Parse($"{ss[6]}.{ss[7]}");
                            }
                            // An entry never recorded in the first pass throws here, and the catch
                            // below skips it.
                            string setPRIADJ = dict_symbol_setPRIADJ[s];
                            bool doSetPRIADJ = false;
                            if (!string.IsNullOrEmpty(setPRIADJ))
                            {
                                doSetPRIADJ = true;
                            }

                            // Adjusted strikes are moved to a value that keeps their key separate
                            // from unadjusted strikes of the same number.
                            if (doSetPRIADJ)
                            {
                                decimal price_fixed = price;
                                // With both point values, the strike is rescaled to unadjusted
                                // units, rounded to the tick's decimals and scaled back. For
                                // example, 2.2 with pointValue 10180, pointValue_2 10000 and 3
                                // decimals gives 2.1611... rounded to 2.161, then 2.199898.
                                if (pointValue > 0 && pointValue_2 > 0)
                                {
                                    price_fixed = Math.Round(price * pointValue_2 / pointValue, round_digit_len, MidpointRounding.AwayFromZero) * pointValue / pointValue_2;
                                }
                                else
                                {
                                    // Without both point values, one twentieth of the G tick size
                                    // is added, or 0.00005 when the tick does not parse.
                                    string tickSize_S = TCoreAPI.Util.GetInstrumentInfo(dict_UnderlyingG[month]).TickSize;
                                    decimal tickSize_D = 0;
                                    if (decimal.TryParse(tickSize_S, out tickSize_D))
                                    {
                                        price_fixed += (tickSize_D / 20);
                                    }
                                    else
                                    {
                                        price_fixed += (0.00005m);
                                    }
                                }

                                if (string.IsNullOrEmpty(setPRIADJ))
                                {
                                    strike_strikePrice_map[month + "," + price_fixed] = price + "";
                                }
                                else
                                {
                                    // The exchange is part 2 of the symbol.
                                    string exchangeCode2 = "";
                                    if (ss.Length > 2)
                                    {
                                        exchangeCode2 = ss[2];
                                    }
                                    // SSE and SZSE strikes display the raw strike followed by the
                                    // suffix; other exchanges display the raw strike.
                                    if (exchangeCode2 == "SSE" || exchangeCode2 == "SZSE")
                                    {
                                        strike_strikePrice_map[month + "," + price_fixed] = price + setPRIADJ;
                                    }
                                    else
                                    {
                                        strike_strikePrice_map[month + "," + price_fixed] = price + "";
                                    }
                                }

                                // The raw strike maps to the adjusted one, which ReSetPriceList
                                // and SetATM use to reach the adjusted keys.
                                dict_real_price_mapping[price] = price_fixed;

                                // From here on the adjusted value is used as this strike's key.
                                price = price_fixed;
                            }
                            else
                            {
                                // In this branch the suffix is always empty, so the plain raw
                                // strike is mapped.
                                if (!string.IsNullOrEmpty(setPRIADJ))
                                {
                                    strike_strikePrice_map[month + "," + price] = price + setPRIADJ;
                                }
                                else
                                {
                                    strike_strikePrice_map[month + "," + price] = price + "";
                                }
                            }

                            // The same filter as ReSetPriceList: with the toggle off, adjusted SSE
                            // or SZSE strikes are kept out of the list.
                            if (view.parent.viewModel.ShowSetPRIADJ)
                            {
                                dict_list_price[month].Add(price);
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(setPRIADJ) || !(s.Contains(".SSE") || s.Contains(".SZSE")))
                                {
                                    dict_list_price[month].Add(price);
                                }
                            }

                            // A symbol whose text lacks both SSE and SZSE switches digit_len to -1
                            // for this row and every later row in this call; rounding above keeps
                            // using round_digit_len.
                            if (!s.Contains("SSE") && !s.Contains("SZSE"))
                            {
                                digit_len = -1;
                            }
                            // Strike rows are created again on every call and replace the earlier
                            // entry; call and put rows below are created only when their key is
                            // missing, so existing rows keep their live values.
                            PriceData priceData = new PriceData(price, Common.fontsize, digit_len, this);
                            priceData.Month = month;
                            TCoreAPI.Logger.Debug(this, "dict_priceData add " + month + "," + price);
                            dict_priceData[month + "," + price] = priceData;

                            // The call row is created under the call symbol and also indexed by
                            // symbol in dict_symbol.
                            if (!dict_optionDataC.ContainsKey(month + "," + price))
                            {
                                // Normalising to ".C." makes the call symbol correct even for a
                                // put entry.
                                string callSymbol = s.Replace(".P.", ".C.");
                                OptionData optionData = new OptionData(callSymbol, price, this);
                                commonLogs.Debug(this, "new OptionData " + callSymbol + " " + price);
                                // Point value is read from instrument field "6".
                                optionData.PointValue = TCoreAPI.Util.GetSingleInstrumentInfo("6", callSymbol);
                                // Day counts are copied only when known, so new rows keep their
                                // defaults until CalcLeftDay runs.
                                if (dict_month_TDate.ContainsKey(month) && dict_month_TDate[month] >= 0)
                                {
                                    optionData.LeftDay1 = dict_month_TDate[month];
                                }
                                if (dict_month_CalendarDays.ContainsKey(month) && dict_month_CalendarDays[month] >= 0)
                                {
                                    optionData.LeftDay2 = dict_month_CalendarDays[month];
                                }

                                optionData.Month = month;
                                dict_symbol[callSymbol] = optionData;
                                dict_optionDataC[month + "," + price] = optionData;
                            }

                            // The put row is built the same way, from the ".P." form of the
                            // symbol.
                            if (!dict_optionDataP.ContainsKey(month + "," + price))
                            {
                                string putSymbol = s.Replace(".C.", ".P.");
                                OptionData optionDataP = new OptionData(putSymbol, price, this);
                                optionDataP.PointValue = TCoreAPI.Util.GetSingleInstrumentInfo("6", putSymbol);
                                if (dict_month_TDate.ContainsKey(month) && dict_month_TDate[month] >= 0)
                                {
                                    optionDataP.LeftDay1 = dict_month_TDate[month];
                                }
                                if (dict_month_CalendarDays.ContainsKey(month) && dict_month_CalendarDays[month] >= 0)
                                {
                                    optionDataP.LeftDay2 = dict_month_CalendarDays[month];
                                }

                                optionDataP.Month = month;
                                dict_symbol[putSymbol] = optionDataP;
                                dict_optionDataP[month + "," + price] = optionDataP;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
                    }
                }

                // Positions are recomputed for every row, so new rows show the quantities already
                // held.
                UpdatePositionQty();

                // Sorting must happen before SetATM, which takes neighbours by index.
                dict_list_price[month].Sort();
                try
                {
                    // SetATM needs dict_target_price and dict_atm_type entries for the month;
                    // SetUnderlying seeds both.
                    this.SetATM(month);
                    foreach (var key in dict_atm_price.Keys)
                    {
                        commonLogs.Debug(this, $"month={key} atm_price={dict_atm_price[key]}");
                    }

                    // The month panel and grid are disabled here; only the isLast path at the end
                    // enables them again.
                    parent.sync.Post(_ =>
                    {
                        parent.stackPanel_month.IsEnabled = false;
                        parent.tQuoteView.IsEnabled = false;
                    }, null);

                    // Title rows are created once per month, on the UI thread, because they go
                    // into the bound collections.
                    if (AddType == 0)
                    {
                        parent.sync.Post(_ =>
                        {
                            try
                            {
                                // The strike title starts visible only when the parent currently
                                // shows the month.
                                if (!dict_priceData_title.ContainsKey(month))
                                {
                                    PriceData priceData = new PriceData(0, Common.fontsize, digit_len, this);
                                    priceData.IsTitle = true;
                                    priceData.Month = month;
                                    this.priceDatas.Add(priceData);
                                    dict_priceData_title[month] = priceData;
                                    if (view.parent.ShowMonth.Contains(month))
                                    {
                                        priceData.VisibilityTitle = System.Windows.Visibility.Visible;
                                    }
                                    else
                                    {
                                        priceData.VisibilityTitle = System.Windows.Visibility.Collapsed;
                                    }
                                }

                                // The call title carries days left, end date and hot markers for
                                // the month.
                                if (!dict_optionDataC_title.ContainsKey(month))
                                {
                                    OptionData optionData = new OptionData("", 0, this);
                                    if (dict_month_TDate.ContainsKey(month) && dict_month_TDate[month] >= 0)
                                    {
                                        optionData.LeftDay1 = dict_month_TDate[month];
                                    }
                                    if (dict_month_CalendarDays.ContainsKey(month) && dict_month_CalendarDays[month] >= 0)
                                    {
                                        optionData.LeftDay2 = dict_month_CalendarDays[month];
                                    }
                                    // The end date is shown as 20yy-MM-dd.
                                    optionData.EndDate = "20" + dict_endDate[month].Replace("/", "-");
                                    optionData.IsTitle = true;
                                    optionData.Month = month;

                                    // These copies have no sign check, so an unknown -1 also
                                    // reaches the title row, overwriting the checked values set
                                    // just above.
                                    if (dict_month_TDate.ContainsKey(month))
                                    {
                                        optionData.LeftDay1 = dict_month_TDate[month];
                                    }
                                    if (dict_month_CalendarDays.ContainsKey(month))
                                    {
                                        optionData.LeftDay2 = dict_month_CalendarDays[month];
                                    }
                                    optionData.EndDate = "20" + dict_endDate[month].Replace("/", "-");

                                    // The hot marker goes to the hot month, and the second-hot
                                    // marker to the second-hot month otherwise.
                                    if (view.parent.month_hot == month)
                                    {
                                        optionData.VisibilityHOT = System.Windows.Visibility.Visible;
                                    }
                                    else if (view.parent.month_hot2 == month)
                                    {
                                        optionData.VisibilityHOT2 = System.Windows.Visibility.Visible;
                                    }

                                    this.optionDatasCall.Add(optionData);
                                    dict_optionDataC_title[month] = optionData;
                                    // A month already expanded gets the expanded arrow state.
                                    if (list_show_month.Contains(month))
                                    {
                                        optionData.Visibility_path1 = System.Windows.Visibility.Visible;
                                        optionData.Visibility_path2 = System.Windows.Visibility.Collapsed;
                                    }
                                    if (view.parent.ShowMonth.Contains(month))
                                    {
                                        optionData.VisibilityTitle = System.Windows.Visibility.Visible;
                                    }
                                    else
                                    {
                                        optionData.VisibilityTitle = System.Windows.Visibility.Collapsed;
                                    }
                                }

                                // The put title row is created the same way, with days left only.
                                if (!dict_optionDataP_title.ContainsKey(month))
                                {
                                    OptionData optionData = new OptionData("", 0, this);
                                    if (dict_month_TDate.ContainsKey(month) && dict_month_TDate[month] >= 0)
                                    {
                                        optionData.LeftDay1 = dict_month_TDate[month];
                                    }
                                    if (dict_month_CalendarDays.ContainsKey(month) && dict_month_CalendarDays[month] >= 0)
                                    {
                                        optionData.LeftDay2 = dict_month_CalendarDays[month];
                                    }
                                    optionData.IsTitle = true;
                                    optionData.Month = month;
                                    this.optionDatasPut.Add(optionData);
                                    dict_optionDataP_title[month] = optionData;
                                    if (view.parent.ShowMonth.Contains(month))
                                    {
                                        optionData.VisibilityTitle = System.Windows.Visibility.Visible;
                                    }
                                    else
                                    {
                                        optionData.VisibilityTitle = System.Windows.Visibility.Collapsed;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                commonLogs.Error(this, e);
                            }
                        }, null);
                    }

                    // Decides whether this month starts expanded. Expanded months the parent no
                    // longer shows are dropped first, except the HOT and HOT2 markers.
                    if (AddType == 0)
                    {
                        bool doShow = false;
                        // The list is copied with ToList because entries are removed while it is
                        // scanned.
                        if (view.parent.ExpandMonth.Count > 0)
                        {
                            foreach (var m in view.parent.ExpandMonth.ToList())
                            {
                                if (m != "HOT" && m != "HOT2")
                                {
                                    if (!view.parent.ShowMonth.Contains(m))
                                    {
                                        view.parent.ExpandMonth.Remove(m);
                                    }
                                }
                            }
                        }

                        // With expansions left, a month shows when it is expanded itself, or when
                        // it is the hot or second-hot month and that marker is expanded.
                        if (view.parent.ExpandMonth.Count > 0)
                        {
                            if (month == view.parent.month_hot && view.parent.ExpandMonth.Contains("HOT"))
                            {
                                doShow = true;
                            }
                            if (month == view.parent.month_hot2 && view.parent.ExpandMonth.Contains("HOT2"))
                            {
                                doShow = true;
                            }
                            if (view.parent.ExpandMonth.Contains(month))
                            {
                                doShow = true;
                            }
                        }
                        else
                        {
                            // With no expansions, months in the parent's hot-month list show.
                            doShow = view.parent.list_month_hot.Contains(month);
                        }

                        // A month shows only when it is chosen, shown by the parent, and has a
                        // non-zero ATM.
                        if (doShow && view.parent.ShowMonth.Contains(month) && (dict_atm_price.ContainsKey(month) && dict_atm_price[month] != decimal.Zero))
                        {
                            // Without a strike count the window covers the whole list.
                            int idx_start_temp = 0, idx_end_temp = dict_list_price[month].Count - 1;
                            if (!list_show_month.Contains(month))
                            {
                                list_show_month.Add(month);
                            }
                            if (dict_optionDataC_title.TryGetValue(month, out OptionData item))
                            {
                                item.Visibility_path1 = System.Windows.Visibility.Visible;
                                item.Visibility_path2 = System.Windows.Visibility.Collapsed;
                            }
                            // IndexOf returns -1 when the ATM strike is not in the list, which
                            // puts the window at the low end after clamping.
                            var atm_idx = dict_list_price[month].IndexOf(dict_atm_price[month]);
                            // The window is the ATM index plus and minus the strike count, with
                            // one extra strike above when the target price falls between two
                            // strikes (ATM type 1). For example, 20 strikes, ATM index 8, count 3
                            // and type 1 give indices 5 to 12.
                            if (parent.m_show_strike_count > 0)
                            {
                                idx_start_temp = atm_idx - parent.m_show_strike_count;
                                idx_end_temp = atm_idx + parent.m_show_strike_count;
                                if (dict_atm_type[month] == 1)
                                {
                                    idx_end_temp++;
                                }
                            }

                            // The window is clamped to the list.
                            if (idx_start_temp < 0)
                            {
                                idx_start_temp = 0;
                            }
                            if (idx_end_temp > dict_list_price[month].Count - 1)
                            {
                                idx_end_temp = dict_list_price[month].Count - 1;
                            }

                            // Each window strike's call and put symbols are listed for
                            // subscription; they are subscribed later by the isLast block.
                            for (int j = idx_start_temp; j <= idx_end_temp; j++)
                            {
                                decimal price = 0;
                                if (dict_list_price[month].Count > j)
                                {
                                    price = dict_list_price[month][j];
                                }
                                dict_optionDataC.TryGetValue(month + "," + price, out OptionData optionData);
                                if (optionData != null)
                                {
                                    // Both sides are added whenever the call is not yet listed,
                                    // without duplicates.
                                    if (!list_sub_symbols.Contains(optionData.Symbol))
                                    {
                                        string s = optionData.Symbol.Replace(".C.", ".P.");
                                        if (!list_sub_symbols.Contains(s))
                                        {
                                            list_sub_symbols.Add(s);
                                        }
                                        string callSymbol = optionData.Symbol.Replace(".P.", ".C.");
                                        if (!list_sub_symbols.Contains(callSymbol))
                                        {
                                            list_sub_symbols.Add(callSymbol);
                                        }
                                    }
                                }
                            }

                            // Rows are added on the UI thread, five strikes per step.
                            parent.sync.Post(_ =>
                            {
                                // Row count before this month's rows. With sort type "2" every row
                                // is inserted at this index, so later, higher strikes land in
                                // front and the month ends up in descending order.
                                int count_temp = this.priceDatas.Count;
                                // Each step fills up to five prices; positions past the window or
                                // the list stay 0.
                                for (int j = idx_start_temp; j <= idx_end_temp; j += 5)
                                {
                                    decimal price = 0, price2 = 0, price3 = 0, price4 = 0, price5 = 0;
                                    // Both the list length and the window end are checked, so a
                                    // step near the end picks up fewer than five.
                                    if (dict_list_price[month].Count > j && j <= idx_end_temp)
                                    {
                                        price = dict_list_price[month][j];
                                    }
                                    if (dict_list_price[month].Count > j + 1 && j + 1 <= idx_end_temp)
                                    {
                                        price2 = dict_list_price[month][j + 1];
                                    }
                                    if (dict_list_price[month].Count > j + 2 && j + 2 <= idx_end_temp)
                                    {
                                        price3 = dict_list_price[month][j + 2];
                                    }
                                    if (dict_list_price[month].Count > j + 3 && j + 3 <= idx_end_temp)
                                    {
                                        price4 = dict_list_price[month][j + 3];
                                    }
                                    if (dict_list_price[month].Count > j + 4 && j + 4 <= idx_end_temp)
                                    {
                                        price5 = dict_list_price[month][j + 4];
                                    }

                                    PriceData priceData = null;
                                    PriceData priceData2 = null;
                                    PriceData priceData3 = null;
                                    PriceData priceData4 = null;
                                    PriceData priceData5 = null;
                                    // A price of 0 means no strike in that position, so no lookup
                                    // is made.
                                    if (price > 0)
                                    {
                                        dict_priceData.TryGetValue(month + "," + price, out priceData);
                                    }
                                    if (price2 > 0)
                                    {
                                        dict_priceData.TryGetValue(month + "," + price2, out priceData2);
                                    }
                                    if (price3 > 0)
                                    {
                                        dict_priceData.TryGetValue(month + "," + price3, out priceData3);
                                    }
                                    if (price4 > 0)
                                    {
                                        dict_priceData.TryGetValue(month + "," + price4, out priceData4);
                                    }
                                    if (price5 > 0)
                                    {
                                        dict_priceData.TryGetValue(month + "," + price5, out priceData5);
                                    }

                                    List<PriceData> list_priceData = new List<PriceData>();
                                    if (priceData != null)
                                    {
                                        list_priceData.Add(priceData);
                                    }
                                    if (priceData2 != null)
                                    {
                                        list_priceData.Add(priceData2);
                                    }
                                    if (priceData3 != null)
                                    {
                                        list_priceData.Add(priceData3);
                                    }
                                    if (priceData4 != null)
                                    {
                                        list_priceData.Add(priceData4);
                                    }
                                    if (priceData5 != null)
                                    {
                                        list_priceData.Add(priceData5);
                                    }
                                    foreach (PriceData aa in list_priceData)
                                    {
                                        if (!priceDatas.Contains(aa))
                                        {
                                            // Rows already in the collection are not added again.
                                            if (view.StrikePriceSortType == "2")
                                            {
                                                priceDatas.Insert(count_temp, aa);
                                            }
                                            else
                                            {
                                                priceDatas.Add(aa);
                                            }
                                        }
                                    }
                                    // Each strike added is recorded as shown, so the underlying
                                    // price check knows the shown range.
                                    if (priceData != null)
                                    {
                                        if (!dict_showPriceList[month].Contains(priceData.Price))
                                        {
                                            dict_showPriceList[month].Add(priceData.Price);
                                        }
                                    }
                                    if (priceData2 != null)
                                    {
                                        if (!dict_showPriceList[month].Contains(priceData2.Price))
                                        {
                                            dict_showPriceList[month].Add(priceData2.Price);
                                        }
                                    }
                                    if (priceData3 != null)
                                    {
                                        if (!dict_showPriceList[month].Contains(priceData3.Price))
                                        {
                                            dict_showPriceList[month].Add(priceData3.Price);
                                        }
                                    }
                                    if (priceData4 != null)
                                    {
                                        if (!dict_showPriceList[month].Contains(priceData4.Price))
                                        {
                                            dict_showPriceList[month].Add(priceData4.Price);
                                        }
                                    }
                                    if (priceData5 != null)
                                    {
                                        if (!dict_showPriceList[month].Contains(priceData5.Price))
                                        {
                                            dict_showPriceList[month].Add(priceData5.Price);
                                        }
                                    }

                                    OptionData optionData = null;
                                    OptionData optionData2 = null;
                                    OptionData optionData3 = null;
                                    OptionData optionData4 = null;
                                    OptionData optionData5 = null;
                                    // Lookups for unused positions use a 0 key, which is expected
                                    // to find nothing.
                                    dict_optionDataC.TryGetValue(month + "," + price, out optionData);
                                    dict_optionDataC.TryGetValue(month + "," + price2, out optionData2);
                                    dict_optionDataC.TryGetValue(month + "," + price3, out optionData3);
                                    dict_optionDataC.TryGetValue(month + "," + price4, out optionData4);
                                    dict_optionDataC.TryGetValue(month + "," + price5, out optionData5);

                                    List<OptionData> list_optionData = new List<OptionData>();
                                    if (optionData != null)
                                    {
                                        list_optionData.Add(optionData);
                                    }
                                    if (optionData2 != null)
                                    {
                                        list_optionData.Add(optionData2);
                                    }
                                    if (optionData3 != null)
                                    {
                                        list_optionData.Add(optionData3);
                                    }
                                    if (optionData4 != null)
                                    {
                                        list_optionData.Add(optionData4);
                                    }
                                    if (optionData5 != null)
                                    {
                                        list_optionData.Add(optionData5);
                                    }

                                    foreach (OptionData aa in list_optionData)
                                    {
                                        if (!optionDatasCall.Contains(aa))
                                        {
                                            if (view.StrikePriceSortType == "2")
                                            {
                                                optionDatasCall.Insert(count_temp, aa);
                                            }
                                            else
                                            {
                                                optionDatasCall.Add(aa);
                                            }
                                        }
                                    }

                                    OptionData optionDataP = null;
                                    OptionData optionDataP2 = null;
                                    OptionData optionDataP3 = null;
                                    OptionData optionDataP4 = null;
                                    OptionData optionDataP5 = null;
                                    dict_optionDataP.TryGetValue(month + "," + price, out optionDataP);
                                    dict_optionDataP.TryGetValue(month + "," + price2, out optionDataP2);
                                    dict_optionDataP.TryGetValue(month + "," + price3, out optionDataP3);
                                    dict_optionDataP.TryGetValue(month + "," + price4, out optionDataP4);
                                    dict_optionDataP.TryGetValue(month + "," + price5, out optionDataP5);

                                    List<OptionData> list_optionDataP = new List<OptionData>();
                                    if (optionDataP != null)
                                    {
                                        list_optionDataP.Add(optionDataP);
                                    }
                                    if (optionDataP2 != null)
                                    {
                                        list_optionDataP.Add(optionDataP2);
                                    }
                                    if (optionDataP3 != null)
                                    {
                                        list_optionDataP.Add(optionDataP3);
                                    }
                                    if (optionDataP4 != null)
                                    {
                                        list_optionDataP.Add(optionDataP4);
                                    }
                                    if (optionDataP5 != null)
                                    {
                                        list_optionDataP.Add(optionDataP5);
                                    }

                                    foreach (OptionData aa in list_optionDataP)
                                    {
                                        if (!optionDatasPut.Contains(aa))
                                        {
                                            if (view.StrikePriceSortType == "2")
                                            {
                                                optionDatasPut.Insert(count_temp, aa);
                                            }
                                            else
                                            {
                                                optionDatasPut.Add(aa);
                                            }
                                        }
                                    }
                                }

                                // Signals that rows have been added to the grid.
                                bAddPriceData = true;
                            }, null);
                        }
                    }
                    else if (AddType == 1)
                    {
                        // Showing a hidden month: makes sure its three title rows are present,
                        // computes the same ATM window, subscribes quotes and greeks for its calls
                        // and puts straight away and requests positions and working quantities,
                        // then inserts the rows right after the month's title on the UI thread.
                        List<string> list_sub = new List<string>();
                        // A month without a non-zero ATM is left unchanged.
                        if (dict_atm_price.ContainsKey(month) && (dict_atm_price[month] != decimal.Zero))
                        {
                            // The title rows are indexed directly, so they must already exist from
                            // the AddType 0 build.
                            if (!priceDatas.Contains(dict_priceData_title[month]))
                            {
                                priceDatas.Add(dict_priceData_title[month]);
                            }
                            if (!optionDatasCall.Contains(dict_optionDataC_title[month]))
                            {
                                optionDatasCall.Add(dict_optionDataC_title[month]);
                            }
                            if (!optionDatasPut.Contains(dict_optionDataP_title[month]))
                            {
                                optionDatasPut.Add(dict_optionDataP_title[month]);
                            }

                            // The window is computed the same way as in AddType 0.
                            int idx_start_temp = 0, idx_end_temp = dict_list_price[month].Count - 1;

                            var atm_idx = dict_list_price[month].IndexOf(dict_atm_price[month]);
                            if (parent.m_show_strike_count > 0)
                            {
                                idx_start_temp = atm_idx - parent.m_show_strike_count;
                                idx_end_temp = atm_idx + parent.m_show_strike_count;
                                if (dict_atm_type[month] == 1)
                                {
                                    idx_end_temp++;
                                }
                            }

                            if (idx_start_temp < 0)
                            {
                                idx_start_temp = 0;
                            }
                            if (idx_end_temp > dict_list_price[month].Count - 1)
                            {
                                idx_end_temp = dict_list_price[month].Count - 1;
                            }

                            // The strike title's position is used for all three collections,
                            // because the rows line up across them.
                            int month_idx = priceDatas.IndexOf(dict_priceData_title[month]);

                            for (int j = idx_start_temp; j <= idx_end_temp; j++)
                            {
                                decimal price = 0;
                                if (dict_list_price[month].Count > j)
                                {
                                    price = dict_list_price[month][j];
                                }
                                dict_optionDataC.TryGetValue(month + "," + price, out OptionData optionData);
                                if (optionData != null)
                                {
                                    if (!list_sub.Contains(optionData.Symbol))
                                    {
                                        string s = optionData.Symbol.Replace(".C.", ".P.");
                                        if (!list_sub.Contains(s))
                                        {
                                            list_sub.Add(s);
                                        }
                                        string callSymbol = optionData.Symbol.Replace(".P.", ".C.");
                                        if (!list_sub.Contains(callSymbol))
                                        {
                                            list_sub.Add(callSymbol);
                                        }
                                    }
                                }
                            }

                            // Symbols are subscribed one by one from this thread, and positions
                            // and working quantities are requested once afterwards.
                            HashSet<string> query = new HashSet<string>();
                            foreach (string s in list_sub)
                            {
                                if (!list_sub_symbols.Contains(s))
                                {
                                    list_sub_symbols.Add(s);
                                }
                                // Subscription happens here in live and snapshot mode alike;
                                // snapshot subscriptions are added later on a separate thread.
                                OptionChainsModule.QuoteService.SubSymbol(s);
                                OptionChainsModule.QuoteService.SubGreeks(s);
                                query.Add(s);
                            }
                            this.QueryPosition(query);
                            this.QueryWorkingOrderQty();

                            // Row inserts and bookkeeping happen on the UI thread.
                            parent.sync.Post(_ =>
                            {
                                try
                                {
                                    // First insert position of this month, used as the fixed
                                    // insert point for sort type "2".
                                    int count_start = -1;
                                    for (int j = idx_start_temp; j <= idx_end_temp; j += 5)
                                    {
                                        decimal price = 0, price2 = 0, price3 = 0, price4 = 0, price5 = 0;
                                        if (dict_list_price[month].Count > j && j <= idx_end_temp)
                                        {
                                            price = dict_list_price[month][j];
                                        }
                                        if (dict_list_price[month].Count > j + 1 && j + 1 <= idx_end_temp)
                                        {
                                            price2 = dict_list_price[month][j + 1];
                                        }
                                        if (dict_list_price[month].Count > j + 2 && j + 2 <= idx_end_temp)
                                        {
                                            price3 = dict_list_price[month][j + 2];
                                        }
                                        if (dict_list_price[month].Count > j + 3 && j + 3 <= idx_end_temp)
                                        {
                                            price4 = dict_list_price[month][j + 3];
                                        }
                                        if (dict_list_price[month].Count > j + 4 && j + 4 <= idx_end_temp)
                                        {
                                            price5 = dict_list_price[month][j + 4];
                                        }

                                        // Insert position is the title index plus the strike's
                                        // offset in the window plus one: with the title at 10 and
                                        // a window from 5, strike 5 goes to 11 and strike 10 to
                                        // 16.
                                        int insert_idx = month_idx + j - idx_start_temp + 1;
                                        // Set once from the first step, so sort type "2" keeps
                                        // inserting at the top of the month.
                                        if (count_start < 0)
                                        {
                                            count_start = insert_idx;
                                        }

                                        List<PriceData> list_priceData = new List<PriceData>();
                                        if (dict_priceData.ContainsKey(month + "," + price))
                                        {
                                            PriceData p_data = dict_priceData[month + "," + price];
                                            list_priceData.Add(p_data);
                                            if (!dict_showPriceList[month].Contains(p_data.Price))
                                            {
                                                dict_showPriceList[month].Add(p_data.Price);
                                            }
                                        }
                                        if (dict_priceData.ContainsKey(month + "," + price2))
                                        {
                                            PriceData p_data = dict_priceData[month + "," + price2];
                                            list_priceData.Add(p_data);
                                            if (!dict_showPriceList[month].Contains(p_data.Price))
                                            {
                                                dict_showPriceList[month].Add(p_data.Price);
                                            }
                                        }
                                        if (dict_priceData.ContainsKey(month + "," + price3))
                                        {
                                            PriceData p_data = dict_priceData[month + "," + price3];
                                            list_priceData.Add(p_data);
                                            if (!dict_showPriceList[month].Contains(p_data.Price))
                                            {
                                                dict_showPriceList[month].Add(p_data.Price);
                                            }
                                        }
                                        if (dict_priceData.ContainsKey(month + "," + price4))
                                        {
                                            PriceData p_data = dict_priceData[month + "," + price4];
                                            list_priceData.Add(p_data);
                                            if (!dict_showPriceList[month].Contains(p_data.Price))
                                            {
                                                dict_showPriceList[month].Add(p_data.Price);
                                            }
                                        }
                                        if (dict_priceData.ContainsKey(month + "," + price5))
                                        {
                                            PriceData p_data = dict_priceData[month + "," + price5];
                                            list_priceData.Add(p_data);
                                            if (!dict_showPriceList[month].Contains(p_data.Price))
                                            {
                                                dict_showPriceList[month].Add(p_data.Price);
                                            }
                                        }

                                        // With sort type "2" each row goes to the first position,
                                        // which reverses the order; otherwise it goes to its
                                        // offset inside the step.
                                        foreach (PriceData p_data in list_priceData)
                                        {
                                            if (view.StrikePriceSortType == "2")
                                            {
                                                priceDatas.Insert(count_start, p_data);
                                            }
                                            else
                                            {
                                                // IndexOf gives the row's place inside this step of
                                                // up to five, so rows keep ascending order.
                                                priceDatas.Insert(insert_idx + list_priceData.IndexOf(p_data), p_data);
                                            }
                                        }

                                        OptionData optionData2 = null;
                                        OptionData optionData3 = null;
                                        OptionData optionData4 = null;
                                        OptionData optionData5 = null;
                                        OptionData optionData6 = null;
                                        dict_optionDataC.TryGetValue(month + "," + price, out optionData2);
                                        dict_optionDataC.TryGetValue(month + "," + price2, out optionData3);
                                        dict_optionDataC.TryGetValue(month + "," + price3, out optionData4);
                                        dict_optionDataC.TryGetValue(month + "," + price4, out optionData5);
                                        dict_optionDataC.TryGetValue(month + "," + price5, out optionData6);

                                        List<OptionData> list_optionData = new List<OptionData>();
                                        // Only rows not yet in the call collection are inserted,
                                        // and their symbols are added to list_sub for the snapshot
                                        // subscription below.
                                        if (optionData2 != null && !optionDatasCall.Contains(optionData2))
                                        {
                                            list_optionData.Add(optionData2);
                                            if (!list_sub.Contains(optionData2.Symbol))
                                            {
                                                string s = optionData2.Symbol.Replace(".C.", ".P.");
                                                if (!list_sub.Contains(s))
                                                {
                                                    list_sub.Add(s);
                                                }
                                                string callSymbol = optionData2.Symbol.Replace(".P.", ".C.");
                                                if (!list_sub.Contains(callSymbol))
                                                {
                                                    list_sub.Add(callSymbol);
                                                }
                                            }
                                        }
                                        if (optionData3 != null && !optionDatasCall.Contains(optionData3))
                                        {
                                            list_optionData.Add(optionData3);
                                            if (!list_sub.Contains(optionData3.Symbol))
                                            {
                                                string s = optionData3.Symbol.Replace(".C.", ".P.");
                                                if (!list_sub.Contains(s))
                                                {
                                                    list_sub.Add(s);
                                                }
                                                string callSymbol = optionData3.Symbol.Replace(".P.", ".C.");
                                                if (!list_sub.Contains(callSymbol))
                                                {
                                                    list_sub.Add(callSymbol);
                                                }
                                            }
                                        }
                                        if (optionData4 != null && !optionDatasCall.Contains(optionData4))
                                        {
                                            list_optionData.Add(optionData4);
                                            if (!list_sub.Contains(optionData4.Symbol))
                                            {
                                                string s = optionData4.Symbol.Replace(".C.", ".P.");
                                                if (!list_sub.Contains(s))
                                                {
                                                    list_sub.Add(s);
                                                }
                                                string callSymbol = optionData4.Symbol.Replace(".P.", ".C.");
                                                if (!list_sub.Contains(callSymbol))
                                                {
                                                    list_sub.Add(callSymbol);
                                                }
                                            }
                                        }
                                        if (optionData5 != null && !optionDatasCall.Contains(optionData5))
                                        {
                                            list_optionData.Add(optionData5);
                                            if (!list_sub.Contains(optionData5.Symbol))
                                            {
                                                string s = optionData5.Symbol.Replace(".C.", ".P.");
                                                if (!list_sub.Contains(s))
                                                {
                                                    list_sub.Add(s);
                                                }
                                                string callSymbol = optionData5.Symbol.Replace(".P.", ".C.");
                                                if (!list_sub.Contains(callSymbol))
                                                {
                                                    list_sub.Add(callSymbol);
                                                }
                                            }
                                        }
                                        if (optionData6 != null && !optionDatasCall.Contains(optionData6))
                                        {
                                            list_optionData.Add(optionData6);
                                            if (!list_sub.Contains(optionData6.Symbol))
                                            {
                                                string s = optionData6.Symbol.Replace(".C.", ".P.");
                                                if (!list_sub.Contains(s))
                                                {
                                                    list_sub.Add(s);
                                                }
                                                string callSymbol = optionData6.Symbol.Replace(".P.", ".C.");
                                                if (!list_sub.Contains(callSymbol))
                                                {
                                                    list_sub.Add(callSymbol);
                                                }
                                            }
                                        }

                                        // Calls are inserted at the same positions as their strike
                                        // rows.
                                        foreach (OptionData oo in list_optionData)
                                        {
                                            if (view.StrikePriceSortType == "2")
                                            {
                                                optionDatasCall.Insert(count_start, oo);
                                            }
                                            else
                                            {
                                                optionDatasCall.Insert(insert_idx + list_optionData.IndexOf(oo), oo);
                                            }
                                        }

                                        OptionData optionDataP = null;
                                        OptionData optionDataP2 = null;
                                        OptionData optionDataP3 = null;
                                        OptionData optionDataP4 = null;
                                        OptionData optionDataP5 = null;
                                        dict_optionDataP.TryGetValue(month + "," + price, out optionDataP);
                                        dict_optionDataP.TryGetValue(month + "," + price2, out optionDataP2);
                                        dict_optionDataP.TryGetValue(month + "," + price3, out optionDataP3);
                                        dict_optionDataP.TryGetValue(month + "," + price4, out optionDataP4);
                                        dict_optionDataP.TryGetValue(month + "," + price5, out optionDataP5);

                                        List<OptionData> list_optionDataP = new List<OptionData>();
                                        if (optionDataP != null && !optionDatasPut.Contains(optionDataP))
                                        {
                                            list_optionDataP.Add(optionDataP);
                                        }
                                        if (optionDataP2 != null && !optionDatasPut.Contains(optionDataP2))
                                        {
                                            list_optionDataP.Add(optionDataP2);
                                        }
                                        if (optionDataP3 != null && !optionDatasPut.Contains(optionDataP3))
                                        {
                                            list_optionDataP.Add(optionDataP3);
                                        }
                                        if (optionDataP4 != null && !optionDatasPut.Contains(optionDataP4))
                                        {
                                            list_optionDataP.Add(optionDataP4);
                                        }
                                        if (optionDataP5 != null && !optionDatasPut.Contains(optionDataP5))
                                        {
                                            list_optionDataP.Add(optionDataP5);
                                        }

                                        foreach (OptionData oo in list_optionDataP)
                                        {
                                            if (view.StrikePriceSortType == "2")
                                            {
                                                optionDatasPut.Insert(count_start, oo);
                                            }
                                            else
                                            {
                                                optionDatasPut.Insert(insert_idx + list_optionDataP.IndexOf(oo), oo);
                                            }
                                        }
                                    }

                                    // After the inserts the month counts as shown, and a pending
                                    // show request for it is cleared.
                                    bAddPriceData = true;

                                    if (!list_show_month.Contains(month))
                                    {
                                        list_show_month.Add(month);
                                    }
                                    // The pending entry is removed only when it still records this
                                    // same action, so a later opposite request stays pending.
                                    if (dict_action.ContainsKey(month))
                                    {
                                        if (dict_action[month] == AddType)
                                        {
                                            dict_action.Remove(month);
                                        }
                                    }

                                    // Snapshot subscriptions for the month's symbols run on a new
                                    // thread; in live mode this thread does nothing.
                                    new System.Threading.Thread(() =>
                                    {
                                        try
                                        {
                                            if (view.parent.isSnapShot)
                                            {
                                                foreach (var symbol in list_sub)
                                                {
                                                    if (!list_sub_symbols.Contains(symbol))
                                                    {
                                                        list_sub_symbols.Add(symbol);
                                                    }
                                                    OptionChainsModule.QuoteService.SubSnapshotSymbol(symbol, view.parent.SnapShotDate);
                                                    OptionChainsModule.QuoteService.SubSnapshotGreeks(symbol, view.parent.SnapShotDate);
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            commonLogs.Error(this, e);
                                        }
                                    }).Start();
                                }
                                catch (Exception e)
                                {
                                    commonLogs.Error(this, e);
                                }
                            }, null);
                        }
                    }
                    else if (AddType == -1)
                    {
                        // Hiding a month: Send blocks until the UI thread has removed the rows, so
                        // list_show_month is updated only after the rows are gone.
                        parent.sync.Send(_ =>
                        {
                            // Symbols of removed rows, unsubscribed afterwards.
                            List<string> list_unsub = new List<string>();
                            foreach (PriceData aa in priceDatas.Cast<PriceData>().ToList())
                            {
                                // Title rows are kept so the month stays listed in collapsed form.
                                if (!aa.IsTitle)
                                {
                                    if (aa.Month == month)
                                    {
                                        priceDatas.Remove(aa);
                                        if (dict_showPriceList[month].Contains(aa.Price))
                                        {
                                            dict_showPriceList[month].Remove(aa.Price);
                                        }
                                    }
                                }
                            }
                            foreach (OptionData optionData in optionDatasCall.Cast<OptionData>().ToList())
                            {
                                if (!optionData.IsTitle)
                                {
                                    if (optionData.Month == month)
                                    {
                                        list_unsub.Add(optionData.Symbol);
                                        TCoreAPI.Logger.Debug(this, "1 optionDatasCall Remove " + optionData.Symbol);
                                        optionDatasCall.Remove(optionData);
                                    }
                                }
                            }
                            foreach (OptionData optionDataP in optionDatasPut.Cast<OptionData>().ToList())
                            {
                                if (!optionDataP.IsTitle)
                                {
                                    if (optionDataP.Month == month)
                                    {
                                        list_unsub.Add(optionDataP.Symbol);
                                        optionDatasPut.Remove(optionDataP);
                                    }
                                }
                            }

                            (new System.Threading.Thread(() =>
                            {
                                // Unsubscribing runs on a separate thread, so the UI thread does
                                // not wait for service calls.
                                commonLogs.Debug(this, "do UnSubSymbol list_unsub from SetOptionData month=" + month + " AddType=" + AddType);
                                foreach (string s in list_unsub)
                                {
                                    OptionChainsModule.QuoteService.UnSubSymbol(s);
                                    OptionChainsModule.QuoteService.UnSubGreeks(s);
                                    if (list_sub_symbols.Contains(s))
                                    {
                                        list_sub_symbols.Remove(s);
                                    }
                                }
                            })).Start();
                        }, null);

                        // After removal the month no longer counts as shown, and a pending hide
                        // request for it is cleared.
                        if (list_show_month.Contains(month))
                        {
                            list_show_month.Remove(month);
                        }

                        if (dict_action.ContainsKey(month))
                        {
                            if (dict_action[month] == AddType)
                            {
                                dict_action.Remove(month);
                            }
                        }
                    }

                    // Fills expiry data from every call and put symbol of the month. While the
                    // month's calendar days are still unknown, they are computed as in
                    // SetUnderlying and pushed to the call title and all rows of the month.
                    if (scale_list.Count > 0)
                    {
                        try
                        {
                            string endDate_string = "";
                            foreach (var s in scale_list)
                            {
                                try
                                {
                                    // A null expiration throws on Length and is logged by the
                                    // outer catch.
                                    string at = TCoreAPI.Util.GetExpirationDate(s);
                                    try
                                    {
                                        // Dates shorter than 8 characters are skipped.
                                        if (at.Length >= 8)
                                        {
                                            endDate_string = at.Substring(2, 2) + "/" + at.Substring(4, 2) + "/" + at.Substring(6, 2);

                                            /// 計算
                                            var now = DateTime.Now;
                                            now = now.AddSeconds(Common.diff_servertime);
                                            var t_date = System.Convert.ToDateTime(now.ToString("yyyy/MM/dd"));
                                            var endDate_string_temp = Common.GetTradingDate(s);
                                            if (!string.IsNullOrEmpty(endDate_string_temp))
                                            {
                                                t_date = System.DateTime.ParseExact(endDate_string_temp, "yyyyMMdd", CultureInfo.InvariantCulture);
                                            }
                                            if (Views.OptionChainsView.gobalSetting.QuoteType == Puzzle.Predefine.Enum.QuoteTypeEnum.Snapshot)
                                            {
                                                t_date = System.DateTime.ParseExact(Views.OptionChainsView.gobalSetting.GetServerDate(), "yyyyMMdd", CultureInfo.InvariantCulture);
                                            }

                                            var expiry_date = System.Convert.ToDateTime("20" + endDate_string);

                                            // The row's end date is set even when the calendar
                                            // days are already known.
                                            if (dict_symbol.TryGetValue(s, out OptionData optionData) && optionData != null)
                                            {
                                                optionData.EndDate = endDate_string;
                                                // Once the calendar days are known, later symbols
                                                // skip the computation.
                                                if (dict_month_CalendarDays.ContainsKey(month) && dict_month_CalendarDays[month] < 0)
                                                {
                                                    dict_endDate[month] = endDate_string;
                                                    // For example, an expiry of 24/06/26 with a base
                                                    // date of 2024-06-20 gives 6.
                                                    int diff_day = expiry_date.Subtract(t_date).Days;

                                                    if (diff_day >= 0)
                                                    {
                                                        if (dict_month_CalendarDays[month] != diff_day)
                                                        {
                                                            commonLogs.Debug(this, "[SetOptionData] change CalendarDays=" + diff_day + " month=" + month + " symbol=" + s);
                                                            dict_month_CalendarDays[month] = diff_day;
                                                        }
                                                        if (dict_optionDataC_title.ContainsKey(month))
                                                        {
                                                            dict_optionDataC_title[month].LeftDay2 = diff_day;
                                                            dict_optionDataC_title[month].EndDate = endDate_string;
                                                        }
                                                        foreach (var key in dict_optionDataC.Keys)
                                                        {
                                                            if (key.StartsWith(month))
                                                            {
                                                                dict_optionDataC[key].LeftDay2 = diff_day;
                                                            }
                                                        }
                                                        foreach (var key in dict_optionDataP.Keys)
                                                        {
                                                            if (key.StartsWith(month))
                                                            {
                                                                dict_optionDataP[key].LeftDay2 = diff_day;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // A date that fails to parse sets the month's calendar
                                        // days to 0, which stops further computation for the
                                        // month, and logs the symbol and raw date.
                                        dict_month_CalendarDays[month] = 0;
                                        commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
                                        commonLogs.Error("Symbol=" + s + " EndDate=" + at);
                                    }
                                }
                                catch (Exception e)
                                {
                                    commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
                        }
                    }

                    // UI-thread tail of the build: hides the loading panel and, after the last
                    // month of an AddType 0 build, subscribes the underlyings.
                    parent.sync.Post(_ =>
                    {
                        try
                        {
                            // The loading panel is hidden for every AddType, not only for the last
                            // month.
                            if (view != null)
                            {
                                view.border_loading.Visibility = System.Windows.Visibility.Collapsed;
                            }

                            // Underlyings are subscribed only once, after the final month of the
                            // initial build.
                            if (isLast && AddType == 0)
                            {
                                // In snapshot mode underlyings are added to the lists and
                                // subscribed for the snapshot date; G and F symbols also get
                                // snapshot greeks and have their month recorded.
                                if (view.parent.isSnapShot)
                                {
                                    foreach (string month2 in dict_Underlying.Keys.ToList())
                                    {
                                        string underlying = dict_Underlying[month2];
                                        if (!string.IsNullOrEmpty(underlying))
                                        {
                                            // Each underlying is subscribed once, because the list
                                            // check comes first.
                                            if (!string.IsNullOrEmpty(underlying) && !list_sub_underlyings.Contains(underlying))
                                            {
                                                list_sub_underlyings.Add(underlying);
                                                OptionChainsModule.QuoteService.SubSnapshotSymbol(underlying, view.parent.SnapShotDate);
                                            }
                                        }
                                    }
                                    // G symbols: snapshot quotes and greeks, plus their month
                                    // recorded in the parent.
                                    foreach (string month2 in dict_UnderlyingG.Keys.ToList())
                                    {
                                        string c = dict_UnderlyingG[month2];
                                        if (!string.IsNullOrEmpty(c))
                                        {
                                            if (!list_sub_underlyingsG.Contains(c))
                                            {
                                                list_sub_underlyingsG.Add(c);
                                                string[] ss = c.Split('.');
                                                if (ss.Length > 4)
                                                {
                                                    view.parent.dict_symbol_month[c] = ss[4];
                                                }
                                                OptionChainsModule.QuoteService.SubSnapshotSymbol(c, view.parent.SnapShotDate);
                                                OptionChainsModule.QuoteService.SubSnapshotGreeks(c, view.parent.SnapShotDate);
                                            }
                                        }
                                    }
                                    // F symbols are handled like G symbols.
                                    foreach (string month2 in dict_UnderlyingF.Keys.ToList())
                                    {
                                        string c = dict_UnderlyingF[month2];
                                        if (!string.IsNullOrEmpty(c))
                                        {
                                            if (!list_sub_underlyingsF.Contains(c))
                                            {
                                                list_sub_underlyingsF.Add(c);
                                                string[] ss = c.Split('.');
                                                if (ss.Length > 4)
                                                {
                                                    view.parent.dict_symbol_month[c] = ss[4];
                                                }
                                                OptionChainsModule.QuoteService.SubSnapshotSymbol(c, view.parent.SnapShotDate);
                                                OptionChainsModule.QuoteService.SubSnapshotGreeks(c, view.parent.SnapShotDate);
                                            }
                                        }
                                    }
                                    // The target view subscribes the current month's underlying
                                    // when it is a stock or a TWF future.
                                    if (parent.targetQuoteView != null)
                                    {
                                        if (dict_Underlying[month].StartsWith("TC.S.") || dict_Underlying[month].StartsWith("TC.F.TWF."))
                                        {
                                            parent.targetQuoteView.SubSymbol(dict_Underlying[month]);
                                        }
                                    }

                                }
                                else
                                {
                                    // In live mode each underlying is unsubscribed and then
                                    // subscribed again, which always renews the service
                                    // subscription, even for symbols already listed.
                                    foreach (string month2 in dict_Underlying.Keys.ToList())
                                    {
                                        UnSubUnderlying(dict_Underlying[month2]);
                                        SubUnderlying(dict_Underlying[month2]);
                                    }
                                    foreach (string month2 in dict_UnderlyingG.Keys.ToList())
                                    {
                                        UnSubUnderlyingG(dict_UnderlyingG[month2]);
                                        SubUnderlyingG(dict_UnderlyingG[month2]);
                                    }
                                    foreach (string month2 in dict_UnderlyingF.Keys.ToList())
                                    {
                                        UnSubUnderlyingF(dict_UnderlyingF[month2]);
                                        SubUnderlyingF(dict_UnderlyingF[month2]);
                                    }
                                    // Same target-view subscription as in snapshot mode.
                                    if (parent.targetQuoteView != null)
                                    {
                                        if (dict_Underlying[month].StartsWith("TC.S.") || dict_Underlying[month].StartsWith("TC.F.TWF."))
                                        {
                                            parent.targetQuoteView.SubSymbol(dict_Underlying[month]);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
                        }
                    }, null);

                    // After the last month, options and positions are subscribed or queried, and
                    // the panel is enabled again.
                    if (isLast)
                    {
                        if (AddType == 0)
                        {
                            // Snapshot mode subscribes every listed option for the snapshot date.
                            if (view.parent.isSnapShot)
                            {
                                foreach (string symbol in list_sub_symbols)
                                {
                                    OptionChainsModule.QuoteService.SubSnapshotSymbol(symbol, view.parent.SnapShotDate);
                                    OptionChainsModule.QuoteService.SubSnapshotGreeks(symbol, view.parent.SnapShotDate);
                                }
                            }
                            else
                            {
                                // Live mode subscribes every listed option for quotes and greeks.
                                HashSet<string> query = new HashSet<string>();
                                foreach (string symbol in list_sub_symbols)
                                {
                                    OptionChainsModule.QuoteService.SubSymbol(symbol);
                                    OptionChainsModule.QuoteService.SubGreeks(symbol);
                                    query.Add(symbol);
                                    // Futures months other than TWF add the parent's hot contract
                                    // to the query set; other months add their G symbol. The set
                                    // removes the repeats this loop makes.
                                    if (dict_UnderlyingG[month].StartsWith("TC.F.") && !dict_UnderlyingG[month].StartsWith("TC.F.TWF."))
                                    {
                                        query.Add(parent.HOT);
                                    }
                                    else
                                    {
                                        query.Add(dict_UnderlyingG[month]);
                                    }
                                }
                                // Positions, working quantities and sim positions are requested
                                // once after all subscriptions.
                                this.QueryPosition(query);
                                this.QueryWorkingOrderQty();
                                // Sim positions are requested in live mode only, right after the
                                // regular queries.
                                OptionChainsModule.OrderService.QuerySimPosition();
                            }
                        }

                        // Enabling is queued at ContextIdle priority, below ordinary dispatcher
                        // work, so the panel unlocks after the row changes already posted.
                        view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() =>
                        {
                            parent.stackPanel_month.IsEnabled = true;
                            parent.tQuoteView.IsEnabled = true;
                        }));
                    }
                }
                catch (Exception e)
                {
                    commonLogs.Error(this, e);
                }
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Reverse lookup over strike_strikePrice_map. It returns the strike part of the first key,
        /// in enumeration order, whose display text equals p_string, or 0 when nothing matches or
        /// the part does not parse. For example, display text "2.2X" under key "2406,2.199898"
        /// returns 2.199898.
        /// </summary>
        private decimal GetStrikePrice(string p_string)
        {
            decimal strikePrice = 0;
            try
            {
                // A linear scan over all months' strikes; the month part of the key is ignored.
                foreach (var key in strike_strikePrice_map.Keys)
                {
                    if (strike_strikePrice_map[key] == p_string)
                    {
                        string s = key.Split(',')[1];
                        decimal d = 0;
                        decimal.TryParse(s, out d);
                        strikePrice = d;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
            }

            return strikePrice;
        }

        private void DoSetOptionData(object state)
        {

        }

        /// <summary>
        /// Per month: -1 means not yet computed and forces SetATM's full search; 0 means the ATM
        /// sits on a strike or at an end of the list; 1 means the target price falls between two
        /// strikes and the window gets one extra row.
        /// </summary>
        public Dictionary<string, int> dict_atm_type = new Dictionary<string, int>();

        /// <summary>
        /// Per month, whether a usable target price has been seen; only true lets SetATM take its
        /// recolour-only path.
        /// </summary>
        public Dictionary<string, bool> dict_hasTargetPrice = new Dictionary<string, bool>();
        /// <summary>
        /// Per month, the latest price of the Underlying.G symbol, 0 until its first quote.
        /// </summary>
        public Dictionary<string, decimal> dict_target_price = new Dictionary<string, decimal>();

        /// <summary>
        /// Set after a month's rows have been added on the UI thread.
        /// </summary>
        public bool bAddPriceData;
        public bool needSetTQuoteData;
        /// <summary>
        /// Once true, SetATM no longer scrolls the grid to the ATM; only the parent's first shown
        /// month can set it.
        /// </summary>
        bool isScrollIntoView = false;
        /// <summary>
        /// 若TargetPrice不在Strike Price列表中 則ATM=TargetPrice下方的Strike Price 且 相鄰兩個Strike Price 另外著色
        /// </summary>
        public void SetATM(string month)
        {
            // Picks and colours the month's ATM strike. With an ATM type already set and a target
            // price present, it only recolours around the target and leaves the ATM as it is.
            // Without a target price it takes the middle strike. Otherwise a target below the
            // first or above the last strike makes that end the ATM, an exact match makes that
            // strike the ATM, and a target between two strikes makes the lower one the ATM (type
            // 1) and colours both.
            try
            {
                // 已有公允價 且 可用的 ATM
                if (dict_atm_type[month] != -1 && dict_hasTargetPrice.ContainsKey(month) && dict_hasTargetPrice[month])
                {
                    // The ATM stays unchanged on this path, so small price moves only change
                    // colours; ReSetATM is needed to move the ATM itself.
                    decimal oldValue = 0;
                    if (dict_atm_price.TryGetValue(month, out oldValue))
                    {
                        if (dict_list_price.ContainsKey(month))
                        {
                            // Walks the sorted strikes comparing each with the next; the last
                            // strike is compared with itself.
                            for (int idx = 0; idx < dict_list_price[month].Count; idx++)
                            {
                                decimal c_price = 0, n_price = 0;
                                // Neighbours come from the sorted list, so the list must be
                                // sorted.
                                if (idx < (dict_list_price[month].Count - 1))
                                {
                                    c_price = dict_list_price[month][idx];
                                    n_price = dict_list_price[month][idx + 1];
                                }
                                else
                                {
                                    c_price = dict_list_price[month][idx];
                                    n_price = dict_list_price[month][idx];
                                }

                                // A strike equal to the target is marked dark orange.
                                if (c_price == dict_target_price[month])
                                {
                                    dict_priceData[month + "," + c_price].PriceBG = System.Windows.Media.Brushes.DarkOrange;
                                }
                                else if (c_price < dict_target_price[month] && n_price > dict_target_price[month])
                                {
                                    // A pair around the target gets the two ATM brushes with white
                                    // text; the raw-price rows are looked up directly here, so a
                                    // strike without its own row throws and the catch ends the
                                    // pass.
                                    PriceData priceData = dict_priceData[month + "," + c_price];
                                    PriceData priceData2 = dict_priceData[month + "," + n_price];
                                    priceData.PriceBG = Views.OptionChainsView.brush1;
                                    priceData2.PriceBG = Views.OptionChainsView.brush2;
                                    priceData.PriceFG = System.Windows.Media.Brushes.White;
                                    priceData2.PriceFG = System.Windows.Media.Brushes.White;
                                    // Skips the upper strike of the pair so the grey branch does
                                    // not overwrite its colour.
                                    idx++;
                                }
                                else
                                {
                                    // Every other strike that has a row goes back to grey with
                                    // black text.
                                    if (dict_priceData.ContainsKey(month + "," + c_price))
                                    {
                                        PriceData priceData = dict_priceData[month + "," + c_price];
                                        priceData.PriceBG = System.Windows.Media.Brushes.LightGray;
                                        priceData.PriceFG = System.Windows.Media.Brushes.Black;
                                    }
                                }
                            }
                        }
                    }
                    // The recolour-only path ends here.
                    return;
                }

                // Without a target price the middle strike is used: index Count/2, so 9 strikes
                // give index 4 and 10 give index 5.
                if (dict_target_price[month] <= 0)
                {
                    dict_hasTargetPrice[month] = false;
                    if (dict_list_price[month].Count > 0)
                    {
                        // An empty list leaves the ATM unset, and the month stays without a
                        // window.
                        dict_atm_price[month] = dict_list_price[month][dict_list_price[month].Count / 2];
                        commonLogs.Debug(this, "SetATM month=" + month + " --> " + dict_atm_price[month]);
                        dict_priceData[month + "," + dict_atm_price[month]].PriceBG = System.Windows.Media.Brushes.Orange;
                        dict_atm_type[month] = 0;

                        // Only the parent's first shown month scrolls to its ATM; this path
                        // scrolls on every call, without the one-time flag.
                        if (view.parent.ShowMonth.IndexOf(month) == 0)
                        {
                            this.view.GoATM(month, false);
                        }

                        for (int idx = 0; idx < dict_list_price[month].Count; idx++)
                        {
                            if (dict_list_price[month][idx] != dict_atm_price[month])
                            {
                                PriceData priceData = dict_priceData[month + "," + dict_list_price[month][idx]];
                                priceData.PriceBG = System.Windows.Media.Brushes.LightGray;
                                priceData.PriceFG = System.Windows.Media.Brushes.Black;
                            }
                        }
                    }
                }
                else
                {
                    // A target outside the strike range makes the nearest end the ATM and ends the
                    // method without recolouring the others.
                    if (dict_list_price.ContainsKey(month) && dict_list_price[month].Count > 0)
                    {
                        // A target below the lowest strike selects the lowest strike.
                        if (dict_list_price[month].First() > dict_target_price[month])
                        {
                            dict_priceData[month + "," + dict_list_price[month].First()].PriceBG = System.Windows.Media.Brushes.DarkOrange;
                            dict_atm_price[month] = dict_list_price[month].First();
                            commonLogs.Debug(this, "SetATM month" + month + " --> " + dict_atm_price[month]);
                            dict_atm_type[month] = 0;

                            if (!isScrollIntoView)
                            {
                                if (view.parent.ShowMonth.IndexOf(month) == 0)
                                {
                                    isScrollIntoView = true;
                                    this.view.GoATM(month, false);
                                }
                            }

                            return;
                        }
                        else if (dict_list_price[month].Last() < dict_target_price[month])
                        {
                            // A target above the highest strike selects the highest strike.
                            dict_priceData[month + "," + dict_list_price[month].Last()].PriceBG = System.Windows.Media.Brushes.DarkOrange;
                            dict_atm_price[month] = dict_list_price[month].Last();
                            commonLogs.Debug(this, "SetATM month" + month + " --> " + dict_atm_price[month]);
                            dict_atm_type[month] = 0;

                            if (!isScrollIntoView)
                            {
                                if (view.parent.ShowMonth.IndexOf(month) == 0)
                                {
                                    isScrollIntoView = true;
                                    this.view.GoATM(month, false);
                                }
                            }

                            return;
                        }
                    }

                    // From here the target lies within the range, so the month counts as having a
                    // usable target price.
                    dict_hasTargetPrice[month] = true;
                    for (int idx = 0; idx < dict_list_price[month].Count; idx++)
                    {
                        decimal c_price = 0, n_price = 0;
                        if (idx < (dict_list_price[month].Count - 1))
                        {
                            c_price = dict_list_price[month][idx];
                            n_price = dict_list_price[month][idx + 1];
                        }
                        else
                        {
                            c_price = dict_list_price[month][idx];
                            n_price = dict_list_price[month][idx];
                        }

                        // An exact match becomes the ATM, with type 0.
                        if (c_price == dict_target_price[month])
                        {
                            dict_priceData[month + "," + c_price].PriceBG = System.Windows.Media.Brushes.DarkOrange;
                            dict_atm_price[month] = c_price;

                            commonLogs.Debug(this, "SetATM month" + month + " --> " + dict_atm_price[month]);
                            dict_atm_type[month] = 0;

                            if (!isScrollIntoView)
                            {
                                if (view.parent.ShowMonth.IndexOf(month) == 0)
                                {
                                    isScrollIntoView = true;
                                    this.view.GoATM(month, false);
                                }
                            }
                        }
                        else if (c_price < dict_target_price[month] && n_price > dict_target_price[month])
                        {
                            // A strike with no row of its own is replaced by its adjusted value,
                            // which is the key its row was built under; the mapping's indexer
                            // throws when neither exists, and the catch below ends the pass.
                            if (!dict_priceData.ContainsKey(month + "," + c_price))
                            {
                                commonLogs.Debug(this, "dict_priceData not key " + month + "," + c_price + " --> " + dict_real_price_mapping[c_price]);
                                c_price = dict_real_price_mapping[c_price];
                            }

                            if (!dict_priceData.ContainsKey(month + "," + n_price))
                            {
                                commonLogs.Debug(this, "dict_priceData not key " + month + "," + n_price + " --> " + dict_real_price_mapping[n_price]);
                                n_price = dict_real_price_mapping[n_price];
                            }

                            PriceData priceData = dict_priceData[month + "," + c_price];
                            PriceData priceData2 = dict_priceData[month + "," + n_price];
                            priceData.PriceBG = Views.OptionChainsView.brush1;
                            priceData2.PriceBG = Views.OptionChainsView.brush2;
                            priceData.PriceFG = System.Windows.Media.Brushes.White;
                            priceData2.PriceFG = System.Windows.Media.Brushes.White;
                            // The lower strike of the pair becomes the ATM. For example, strikes
                            // 2.4, 2.5 and 2.6 with a target of 2.55 give ATM 2.5 and type 1.
                            dict_atm_price[month] = c_price;
                            commonLogs.Debug(this, "SetATM month" + month + " --> " + dict_atm_price[month]);
                            // Skips the upper strike so its colour is kept.
                            idx++;
                            // Type 1 adds one row above the ATM to the window, so both neighbours
                            // stay visible.
                            dict_atm_type[month] = 1;

                            // Scrolling happens at most once for this instance.
                            if (!isScrollIntoView)
                            {
                                if (view.parent.ShowMonth.IndexOf(month) == 0)
                                {
                                    isScrollIntoView = true;
                                    this.view.GoATM(month, false);
                                }
                            }
                        }
                        else
                        {
                            // Strikes outside the ATM pair go back to grey with black text.
                            if (dict_priceData.ContainsKey(month + "," + c_price))
                            {
                                PriceData priceData = dict_priceData[month + "," + c_price];
                                priceData.PriceBG = System.Windows.Media.Brushes.LightGray;
                                priceData.PriceFG = System.Windows.Media.Brushes.Black;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Re-windows visible strikes around each month's current ATM, or only around _month when
        /// it is given and shown, on a new thread. It computes the wanted rows; then on the UI
        /// thread it removes the month's non-title rows outside the window and inserts missing rows
        /// among the month's rows in strike order. Afterwards it fills missing expiry data and
        /// brings subscriptions in line. caller is used only in the log.
        /// </summary>
        public void ChangeShowStrike(string _month = "", string caller = "")
        {
            TCoreAPI.Logger.Debug(this, "[ChangeShowStrike] _month=" + _month + " caller=" + caller);
            // A given month that is not shown is ignored before any work starts.
            if (!string.IsNullOrEmpty(_month))
            {
                if (!list_show_month.Contains(_month))
                {
                    return;
                }
            }
            // The work runs on a new thread; row changes go to the UI thread through per-month
            // posts.
            new System.Threading.Thread(() =>
            {
                try
                {
                    // Option symbols of all windows computed in this run, used at the end to
                    // subscribe and unsubscribe.
                    List<string> list_temp = new List<string>();

                    foreach (string month in dict_atm_price.Keys.ToList())
                    {
                        List<PriceData> list_priceData = new List<PriceData>();
                        List<OptionData> list_optionData = new List<OptionData>();
                        List<OptionData> list_optionDataP = new List<OptionData>();

                        // When a month is given, the others are skipped.
                        if (!string.IsNullOrEmpty(_month) && month != _month)
                        {
                            continue;
                        }

                        try
                        {
                            // A zero ATM means the month has no ATM yet, so it is left as it is.
                            decimal atm = dict_atm_price[month];
                            if (atm != decimal.Zero)
                            {
                                int idx_start_temp = 0, idx_end_temp = dict_list_price[month].Count - 1;

                                var ddd = dict_list_price[month];
                                // IndexOf returns -1 when the ATM is not in the list; the clamping
                                // below then starts the window at 0.
                                var atm_index = ddd.IndexOf(atm);
                                // Same window rule as SetOptionData: the ATM plus and minus the
                                // strike count, one extra strike for type 1, clamped to the list.
                                if (parent.m_show_strike_count > 0)
                                {
                                    idx_start_temp = atm_index - parent.m_show_strike_count;
                                    idx_end_temp = atm_index + parent.m_show_strike_count;
                                    if (dict_atm_type[month] == 1)
                                    {
                                        idx_end_temp++;
                                    }
                                }

                                if (idx_start_temp < 0)
                                {
                                    idx_start_temp = 0;
                                }
                                if (idx_end_temp > dict_list_price[month].Count - 1)
                                {
                                    idx_end_temp = dict_list_price[month].Count - 1;
                                }

                                // Months that are not shown contribute no rows and no symbols.
                                if (!list_show_month.Contains(month))
                                {
                                    continue;
                                }

                                // Strike, call and put rows of the window are collected in step,
                                // in ascending strike order.
                                for (int j = idx_start_temp; j <= idx_end_temp; j++)
                                {
                                    decimal price = dict_list_price[month][j];
                                    if (dict_priceData.ContainsKey(month + "," + price))
                                    {
                                        PriceData priceData = dict_priceData[month + "," + price];
                                        list_priceData.Add(priceData);
                                    }

                                    if (dict_optionDataC.ContainsKey(month + "," + price))
                                    {
                                        OptionData optionData = dict_optionDataC[month + "," + price];
                                        list_optionData.Add(optionData);

                                        if (!list_temp.Contains(optionData.Symbol))
                                        {
                                            list_temp.Add(optionData.Symbol);
                                        }
                                    }
                                    if (dict_optionDataP.ContainsKey(month + "," + price))
                                    {
                                        OptionData optionData = dict_optionDataP[month + "," + price];
                                        list_optionDataP.Add(optionData);

                                        if (!list_temp.Contains(optionData.Symbol))
                                        {
                                            list_temp.Add(optionData.Symbol);
                                        }
                                    }
                                }

                                // One post per month; the lists captured here are that month's.
                                parent.sync.Post(_ =>
                                {
                                    try
                                    {
                                        // The month may have been hidden between the computation
                                        // and this post, so the check is repeated.
                                        if (!string.IsNullOrEmpty(_month))
                                        {
                                            if (!list_show_month.Contains(_month))
                                            {
                                                return;
                                            }
                                        }

                                        // Non-title rows of this month that fall outside the new
                                        // window are removed from all three collections, and their
                                        // strikes are no longer recorded as shown.
                                        foreach (PriceData aa in priceDatas.Cast<PriceData>().ToList())
                                        {
                                            if (aa == null)
                                            {
                                                continue;
                                            }
                                            if (!aa.IsTitle)
                                            {
                                                if (!list_priceData.Contains(aa))
                                                {
                                                    if (aa.Month == month)
                                                    {
                                                        priceDatas.Remove(aa);
                                                        if (dict_showPriceList[month].Contains(aa.Price))
                                                        {
                                                            dict_showPriceList[month].Remove(aa.Price);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        foreach (OptionData aa in optionDatasCall.Cast<OptionData>().ToList())
                                        {
                                            if (aa == null)
                                            {
                                                continue;
                                            }
                                            if (!aa.IsTitle)
                                            {
                                                if (!list_optionData.Contains(aa))
                                                {
                                                    if (aa.Month == month)
                                                    {
                                                        TCoreAPI.Logger.Debug(this, "2 optionDatasCall Remove " + aa.Symbol);
                                                        optionDatasCall.Remove(aa);
                                                    }
                                                }
                                            }
                                        }
                                        foreach (OptionData aa in optionDatasPut.Cast<OptionData>().ToList())
                                        {
                                            if (aa == null)
                                            {
                                                continue;
                                            }
                                            if (!aa.IsTitle)
                                            {
                                                if (!list_optionDataP.Contains(aa))
                                                {
                                                    if (aa.Month == month)
                                                    {
                                                        optionDatasPut.Remove(aa);
                                                    }
                                                }
                                            }
                                        }

                                        int _month_index = -1;
                                        // New rows are placed after this month's strike title row.
                                        _month_index = priceDatas.IndexOf(dict_priceData_title[month]);
                                        // The three lists are read by the same index, which relies
                                        // on each strike having a call and a put row.
                                        for (int a = 0; a < list_priceData.Count; a++)
                                        {
                                            PriceData priceData = list_priceData[a];
                                            OptionData optionData = list_optionData[a];
                                            OptionData optionDataP = list_optionDataP[a];
                                            if (!priceDatas.Contains(priceData))
                                            {
                                                // The title is the last row, so the new row is appended.
                                                if (_month_index + 1 >= priceDatas.Count)
                                                {
                                                    priceDatas.Add(priceData);
                                                    optionDatasCall.Add(optionData);
                                                    optionDatasPut.Add(optionDataP);
                                                    if (!dict_showPriceList[month].Contains(priceData.Price))
                                                    {
                                                        dict_showPriceList[month].Add(priceData.Price);
                                                    }
                                                    continue;
                                                }
                                                // Scans the month's rows after its title. In
                                                // ascending order a new row goes before the first
                                                // larger strike, after the month's last row, or at
                                                // the end of the collection. For example, with 2.4
                                                // and 2.6 shown, 2.5 goes before 2.6.
                                                for (int ii = _month_index + 1; ii < priceDatas.Count; ii++)
                                                {
                                                    if (priceDatas[ii].Month == priceData.Month)
                                                    {
                                                        // Sort type "2" is descending: a new row goes before
                                                        // the first smaller strike.
                                                        if (view.StrikePriceSortType == "2")
                                                        {
                                                            if (priceDatas[ii].Price < priceData.Price)
                                                            {
                                                                priceDatas.Insert(ii, priceData);
                                                                optionDatasCall.Insert(ii, optionData);
                                                                optionDatasPut.Insert(ii, optionDataP);
                                                                if (!dict_showPriceList[month].Contains(priceData.Price))
                                                                {
                                                                    dict_showPriceList[month].Add(priceData.Price);
                                                                }
                                                                break;
                                                            }
                                                            else if (ii == (priceDatas.Count - 1))
                                                            {
                                                                priceDatas.Insert(ii + 1, priceData);
                                                                optionDatasCall.Insert(ii + 1, optionData);
                                                                optionDatasPut.Insert(ii + 1, optionDataP);
                                                                if (!dict_showPriceList[month].Contains(priceData.Price))
                                                                {
                                                                    dict_showPriceList[month].Add(priceData.Price);
                                                                }
                                                                break;
                                                            }
                                                            else if (priceDatas[ii + 1].Month != priceData.Month)
                                                            {
                                                                priceDatas.Insert(ii + 1, priceData);
                                                                optionDatasCall.Insert(ii + 1, optionData);
                                                                optionDatasPut.Insert(ii + 1, optionDataP);
                                                                if (!dict_showPriceList[month].Contains(priceData.Price))
                                                                {
                                                                    dict_showPriceList[month].Add(priceData.Price);
                                                                }
                                                                break;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (priceDatas[ii].Price > priceData.Price)
                                                            {
                                                                priceDatas.Insert(ii, priceData);
                                                                optionDatasCall.Insert(ii, optionData);
                                                                optionDatasPut.Insert(ii, optionDataP);
                                                                if (!dict_showPriceList[month].Contains(priceData.Price))
                                                                {
                                                                    dict_showPriceList[month].Add(priceData.Price);
                                                                }
                                                                break;
                                                            }
                                                            else if (ii == (priceDatas.Count - 1))
                                                            {
                                                                priceDatas.Insert(ii + 1, priceData);
                                                                optionDatasCall.Insert(ii + 1, optionData);
                                                                optionDatasPut.Insert(ii + 1, optionDataP);
                                                                if (!dict_showPriceList[month].Contains(priceData.Price))
                                                                {
                                                                    dict_showPriceList[month].Add(priceData.Price);
                                                                }
                                                                break;
                                                            }
                                                            else if (priceDatas[ii + 1].Month != priceData.Month)
                                                            {
                                                                priceDatas.Insert(ii + 1, priceData);
                                                                optionDatasCall.Insert(ii + 1, optionData);
                                                                optionDatasPut.Insert(ii + 1, optionDataP);
                                                                if (!dict_showPriceList[month].Contains(priceData.Price))
                                                                {
                                                                    dict_showPriceList[month].Add(priceData.Price);
                                                                }
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // The row right after the title already belongs to
                                                        // another month, so the new row is the month's
                                                        // first.
                                                        priceDatas.Insert(ii, priceData);
                                                        optionDatasCall.Insert(ii, optionData);
                                                        optionDatasPut.Insert(ii, optionDataP);
                                                        if (!dict_showPriceList[month].Contains(priceData.Price))
                                                        {
                                                            dict_showPriceList[month].Add(priceData.Price);
                                                        }
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                        // The view rebinds its sources and hides the loading panel
                                        // after the inserts.
                                        if (view != null)
                                        {
                                            view.SetItemSource();
                                            view.border_loading.Visibility = System.Windows.Visibility.Collapsed;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
                                    }
                                }, null);

                                // Runs on the worker thread after the post, for rows not yet in
                                // the grid: fills EndDate from the symbol's expiration and, while
                                // the month's calendar days are unknown, computes them and pushes
                                // them as SetOptionData does.
                                for (int j = 0; j < list_priceData.Count; j++)
                                {
                                    PriceData priceData = list_priceData[j];
                                    OptionData optionData = list_optionData[j];
                                    OptionData optionDataP = list_optionDataP[j];
                                    if (!priceDatas.Contains(priceData))
                                    {
                                        // Only rows without an end date are handled.
                                        if (string.IsNullOrEmpty(optionData.EndDateString))
                                        {
                                            string at = TCoreAPI.Util.GetExpirationDate(optionData.Symbol);
                                            if (at.Length >= 8)
                                            {
                                                string endDate_string = at.Substring(2, 2) + "/" + at.Substring(4, 2) + "/" + at.Substring(6, 2);

                                                /// 計算
                                                var now = DateTime.Now;
                                                now = now.AddSeconds(Common.diff_servertime);
                                                var t_date = System.Convert.ToDateTime(now.ToString(@"yyyy\/MM\/dd"));
                                                var endDate_string_temp = Common.GetTradingDate(optionData.Symbol);
                                                if (!string.IsNullOrEmpty(endDate_string_temp))
                                                {
                                                    t_date = System.DateTime.ParseExact(endDate_string_temp, "yyyyMMdd", CultureInfo.InvariantCulture);
                                                }
                                                if (Views.OptionChainsView.gobalSetting.QuoteType == Puzzle.Predefine.Enum.QuoteTypeEnum.Snapshot)
                                                {
                                                    t_date = System.DateTime.ParseExact(Views.OptionChainsView.gobalSetting.GetServerDate(), "yyyyMMdd", CultureInfo.InvariantCulture);
                                                }

                                                var expiry_date = System.Convert.ToDateTime("20" + endDate_string);
                                                optionData.EndDate = endDate_string;
                                                // Calendar days are computed only while the month's
                                                // value is still negative.
                                                if (dict_month_CalendarDays.ContainsKey(month) && dict_month_CalendarDays[month] < 0)
                                                {
                                                    TimeSpan secondDate = expiry_date.Subtract(t_date);
                                                    int diff_day = secondDate.Days;

                                                    if (diff_day >= 0)
                                                    {
                                                        if (dict_month_CalendarDays[month] != diff_day)
                                                        {
                                                            commonLogs.Debug(this, "[ChangeShowStrike] change CalendarDays=" + diff_day + " month=" + month + " symbol=" + optionData.Symbol);
                                                            dict_month_CalendarDays[month] = diff_day;
                                                        }
                                                        dict_endDate[month] = endDate_string;
                                                        if (dict_optionDataC_title.ContainsKey(month))
                                                        {
                                                            dict_optionDataC_title[month].LeftDay2 = diff_day;
                                                            dict_optionDataC_title[month].EndDate = endDate_string;
                                                        }
                                                        foreach (var key in dict_optionDataC.Keys)
                                                        {
                                                            if (key.StartsWith(month))
                                                            {
                                                                dict_optionDataC[key].LeftDay2 = diff_day;
                                                            }
                                                        }
                                                        foreach (var key in dict_optionDataP.Keys)
                                                        {
                                                            if (key.StartsWith(month))
                                                            {
                                                                dict_optionDataP[key].LeftDay2 = diff_day;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // The put row is handled the same way.
                                        if (string.IsNullOrEmpty(optionDataP.EndDateString))
                                        {
                                            string at = TCoreAPI.Util.GetExpirationDate(optionDataP.Symbol);
                                            if (at.Length >= 8)
                                            {
                                                string endDate_string = at.Substring(2, 2) + "/" + at.Substring(4, 2) + "/" + at.Substring(6, 2);

                                                /// 計算
                                                var now = DateTime.Now;
                                                now = now.AddSeconds(Common.diff_servertime);
                                                var t_date = System.Convert.ToDateTime(now.ToString(@"yyyy\/MM\/dd"));
                                                var endDate_string_temp = Common.GetTradingDate(optionDataP.Symbol);
                                                if (!string.IsNullOrEmpty(endDate_string_temp))
                                                {
                                                    t_date = System.DateTime.ParseExact(endDate_string_temp, "yyyyMMdd", CultureInfo.InvariantCulture);
                                                }
                                                if (Views.OptionChainsView.gobalSetting.QuoteType == Puzzle.Predefine.Enum.QuoteTypeEnum.Snapshot)
                                                {
                                                    t_date = System.DateTime.ParseExact(Views.OptionChainsView.gobalSetting.GetServerDate(), "yyyyMMdd", CultureInfo.InvariantCulture);
                                                }

                                                var expiry_date = System.Convert.ToDateTime("20" + endDate_string);
                                                optionDataP.EndDate = endDate_string;
                                                if (dict_month_CalendarDays.ContainsKey(month) && dict_month_CalendarDays[month] < 0)
                                                {
                                                    TimeSpan secondDate = expiry_date.Subtract(t_date);
                                                    int diff_day = secondDate.Days;

                                                    if (diff_day >= 0)
                                                    {
                                                        if (dict_month_CalendarDays[month] != diff_day)
                                                        {
                                                            commonLogs.Debug(this, "[ChangeShowStrike] change CalendarDays=" + diff_day + " month=" + month + " symbol=" + optionDataP.Symbol);
                                                            dict_month_CalendarDays[month] = diff_day;
                                                        }
                                                        dict_endDate[month] = endDate_string;
                                                        if (dict_optionDataC_title.ContainsKey(month))
                                                        {
                                                            dict_optionDataC_title[month].LeftDay2 = diff_day;
                                                            dict_optionDataC_title[month].EndDate = endDate_string;
                                                        }
                                                        foreach (var key in dict_optionDataC.Keys)
                                                        {
                                                            if (key.StartsWith(month))
                                                            {
                                                                dict_optionDataC[key].LeftDay2 = diff_day;
                                                            }
                                                        }
                                                        foreach (var key in dict_optionDataP.Keys)
                                                        {
                                                            if (key.StartsWith(month))
                                                            {
                                                                dict_optionDataP[key].LeftDay2 = diff_day;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
                        }
                    }

                    // With no month given, the window symbols are subscribed, and afterwards every
                    // listed option symbol outside all windows is unsubscribed, including those of
                    // hidden months.
                    if (string.IsNullOrEmpty(_month))
                    {
                        // Snapshot mode only adds and subscribes new symbols for the snapshot
                        // date; it unsubscribes nothing.
                        if (view.parent.isSnapShot)
                        {
                            foreach (var symbol in list_temp)
                            {
                                if (!list_sub_symbols.Contains(symbol))
                                {
                                    list_sub_symbols.Add(symbol);
                                    OptionChainsModule.QuoteService.SubSnapshotSymbol(symbol, view.parent.SnapShotDate);
                                    OptionChainsModule.QuoteService.SubSnapshotGreeks(symbol, view.parent.SnapShotDate);
                                }
                            }
                        }
                        else
                        {
                            // Positions are queried for all window symbols, not only new ones.
                            HashSet<string> query = new HashSet<string>();
                            foreach (string symbol in list_temp)
                            {
                                if (!list_sub_symbols.Contains(symbol))
                                {
                                    list_sub_symbols.Add(symbol);
                                    OptionChainsModule.QuoteService.SubSymbol(symbol);
                                    OptionChainsModule.QuoteService.SubGreeks(symbol);
                                }
                                query.Add(symbol);
                            }

                            // Positions and working quantities are requested after the new
                            // subscriptions.
                            this.QueryPosition(query);
                            this.QueryWorkingOrderQty();

                            commonLogs.Debug(this, "do UnSubSymbol list_sub_symbols from ChangeShowStrike _month=" + _month);

                            // The list is copied so entries can be removed while it is scanned.
                            foreach (string symbol in list_sub_symbols.ToList())
                            {
                                if (!list_temp.Contains(symbol))
                                {
                                    list_sub_symbols.Remove(symbol);
                                    OptionChainsModule.QuoteService.UnSubSymbol(symbol);
                                    OptionChainsModule.QuoteService.UnSubGreeks(symbol);
                                }
                            }
                        }
                    }
                    else
                    {
                        // With a month given, subscription works the same way, but unsubscribing
                        // is limited to that month.
                        if (view.parent.isSnapShot)
                        {
                            foreach (var symbol in list_temp)
                            {
                                if (!list_sub_symbols.Contains(symbol))
                                {
                                    list_sub_symbols.Add(symbol);
                                    OptionChainsModule.QuoteService.SubSnapshotSymbol(symbol, view.parent.SnapShotDate);
                                    OptionChainsModule.QuoteService.SubSnapshotGreeks(symbol, view.parent.SnapShotDate);
                                }
                            }
                        }
                        else
                        {
                            HashSet<string> query = new HashSet<string>();
                            foreach (string symbol in list_temp)
                            {
                                if (!list_sub_symbols.Contains(symbol))
                                {
                                    list_sub_symbols.Add(symbol);
                                    OptionChainsModule.QuoteService.SubSymbol(symbol);
                                    OptionChainsModule.QuoteService.SubGreeks(symbol);
                                }
                                query.Add(symbol);
                            }

                            this.QueryPosition(query);
                            this.QueryWorkingOrderQty();

                            commonLogs.Debug(this, "do UnSubSymbol list_sub_symbols from ChangeShowStrike _month=" + _month);

                            // Only symbols whose text contains the month and that are outside the
                            // window are unsubscribed, so other months keep their subscriptions.
                            foreach (string symbol in list_sub_symbols.ToList())
                            {
                                if (!string.IsNullOrEmpty(symbol))
                                {
                                    if (!list_temp.Contains(symbol) && symbol.Contains(_month))
                                    {
                                        list_sub_symbols.Remove(symbol);
                                        OptionChainsModule.QuoteService.UnSubSymbol(symbol);
                                        OptionChainsModule.QuoteService.UnSubGreeks(symbol);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
                }
            }).Start();
        }

        /// <summary>
        /// Live mode only: subscribes again every symbol in the view's saved option, underlying and
        /// G lists, and requests positions and working quantities once for the options.
        /// </summary>
        public void SubAllSymbol()
        {
            if (view.parent.isSnapShot)
            {
                return;
            }

            lock (list_sub_symbols)
            {
                HashSet<string> query = new HashSet<string>();
                // The symbols come from lists the view keeps, not from this view model's own
                // lists.
                foreach (string symbol in view.temp_list_sub_symbols)
                {
                    OptionChainsModule.QuoteService.SubSymbol(symbol);
                    OptionChainsModule.QuoteService.SubGreeks(symbol);
                    query.Add(symbol);
                }
                this.QueryPosition(query);
                this.QueryWorkingOrderQty();
            }

            // Plain underlyings get quotes only; G symbols also get volatility greeks.
            foreach (string symbol in view.temp_list_sub_underlyings)
            {
                OptionChainsModule.QuoteService.SubSymbol(symbol);
            }

            foreach (string symbol in view.temp_list_sub_underlyingsG)
            {
                OptionChainsModule.QuoteService.SubSymbol(symbol);
                OptionChainsModule.QuoteService.SubGreeks(symbol, GREEKS_TYPE_VOLATILITY);
            }
        }

        /// <summary>
        /// Live mode only: unsubscribes and clears every listed option symbol and, when
        /// doUnSubUnderlying is set, every underlying of the three lists, with volatility greeks
        /// for G and F.
        /// </summary>
        public void UnSubAllSymbol(bool doUnSubUnderlying)
        {
            if (view.parent.isSnapShot)
            {
                return;
            }

            // Each list is locked while it is walked and cleared.
            lock (list_sub_symbols)
            {
                foreach (string s in list_sub_symbols)
                {
                    OptionChainsModule.QuoteService.UnSubSymbol(s);
                    OptionChainsModule.QuoteService.UnSubGreeks(s);
                }
                list_sub_symbols.Clear();
            }

            // Underlyings are dropped only on request, so a caller can keep the underlying feed
            // across a reload of options.
            if (doUnSubUnderlying)
            {
                lock (list_sub_underlyings)
                {
                    foreach (string s in list_sub_underlyings)
                    {
                        OptionChainsModule.QuoteService.UnSubSymbol(s);
                    }
                    list_sub_underlyings.Clear();
                }

                lock (list_sub_underlyingsG)
                {
                    foreach (string s in list_sub_underlyingsG)
                    {
                        OptionChainsModule.QuoteService.UnSubSymbol(s);
                        OptionChainsModule.QuoteService.UnSubGreeks(s, GREEKS_TYPE_VOLATILITY);
                    }
                    list_sub_underlyingsG.Clear();
                }

                lock (list_sub_underlyingsF)
                {
                    foreach (string s in list_sub_underlyingsF)
                    {
                        OptionChainsModule.QuoteService.UnSubSymbol(s);
                        OptionChainsModule.QuoteService.UnSubGreeks(s, GREEKS_TYPE_VOLATILITY);
                    }
                    list_sub_underlyingsF.Clear();
                }
            }
        }
        #endregion function

        #region Position
        /// <summary>
        /// Live mode only: stores a sim position when its quantity changed and is not int.MinValue,
        /// updates the matching row, and refreshes the underlying's sim position when the key is
        /// the page prefix plus the target view's real symbol.
        /// </summary>
        private void OnSimPosition(SimPosition position, bool isLast)
        {
            try
            {
                if (position == null)
                {
                    return;
                }

                if (view.parent.isSnapShot)
                {
                    return;
                }

                // An unchanged quantity for a known key causes no work.
                if (!dict_acc_sim_position.ContainsKey(position.Symbol) || dict_acc_sim_position[position.Symbol] != position.Quantity)
                {
                    // int.MinValue means no quantity, so the stored value is kept.
                    if (position.Quantity != int.MinValue)
                    {
                        dict_acc_sim_position[position.Symbol] = position.Quantity;

                        this.UpdateSimQty(position.Symbol);

                        // Only the underlying of the target view has a sim position display.
                        if (parent != null && !string.IsNullOrEmpty(parent.targetQuoteView.viewModel.RealSymbol))
                        {
                            if (position.Symbol == parent.SimPositionPage + parent.targetQuoteView.viewModel.RealSymbol)
                            {
                                this.UpdateUnderlyingSIMPositionQty();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Live mode only: stores every returned sim position that has a quantity, updates its row,
        /// then refreshes the underlying's sim position once.
        /// </summary>
        private void OnQuerySimPosition(List<SimPosition> list)
        {
            if (view.parent.isSnapShot)
            {
                return;
            }

            // Entries with an int.MinValue quantity are skipped.
            foreach (var a in list)
            {
                if (a.Quantity != int.MinValue)
                {
                    dict_acc_sim_position[a.Symbol] = a.Quantity;
                    this.UpdateSimQty(a.Symbol);
                }
            }

            // The underlying is refreshed even when the list is empty.
            this.UpdateUnderlyingSIMPositionQty();
        }

        /// <summary>
        /// Sim keys are the page prefix followed by the symbol. Keys for another page are ignored;
        /// for the current page the prefix is removed to find the row.
        /// </summary>
        public void UpdateSimQty(string symbol)
        {
            if (view.parent.isSnapShot)
            {
                return;
            }

            try
            {
                // Symbols not starting with the current page prefix belong to another page.
                if (!symbol.StartsWith(parent.SimPositionPage))
                {
                    return;
                }

                // The row is found by the symbol without the prefix, and the quantity is read by
                // the full key.
                string symbol2 = symbol.Replace(parent.SimPositionPage, "");

                OptionData optionData;
                if (dict_symbol.TryGetValue(symbol2, out optionData))
                {
                    if (dict_acc_sim_position.TryGetValue(symbol, out int workingQty))
                    {
                        optionData.SimQty = workingQty;
                    }
                }
            }
            catch (Exception e)
            {
                commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Live mode only: stores the working quantity for account, symbol and side, replacing the
        /// previous value, and then updates that symbol's row. Empty accounts or symbols are
        /// ignored.
        /// </summary>
        private void OnWorgingOrderQty(string acct, string exchange, string symbol, int BSType, int workingQty)
        {
            if (view.parent.isSnapShot)
            {
                return;
            }

            // Records without an account are dropped.
            if (string.IsNullOrEmpty(acct))
            {
                return;
            }

            if (!string.IsNullOrEmpty(symbol))
            {
                // Buy and sell sides are kept in separate maps; any other side type stores nothing
                // but still triggers the row update.
                if (BSType == (int)Puzzle.Predefine.Enum.TradeEnum.BSType.Buytype)
                {
                    if (!dict_workingBuyQty.ContainsKey(acct))
                    {
                        Dictionary<string, int> d = new Dictionary<string, int>();
                        dict_workingBuyQty[acct] = d;
                    }
                    // The value replaces the previous one, because the service reports totals, not
                    // deltas.
                    dict_workingBuyQty[acct][symbol] = workingQty;
                }
                else if (BSType == (int)Puzzle.Predefine.Enum.TradeEnum.BSType.Selltype)
                {
                    if (!dict_workingSellQty.ContainsKey(acct))
                    {
                        Dictionary<string, int> d = new Dictionary<string, int>();
                        dict_workingSellQty[acct] = d;
                    }
                    dict_workingSellQty[acct][symbol] = workingQty;
                }

                // Only the changed symbol's row is recalculated.
                UpdateWorkingOrderQty(symbol);
            }
        }

        /// <summary>
        /// Account to symbol to working buy quantity.
        /// </summary>
        Dictionary<string, Dictionary<string, int>> dict_workingBuyQty = new Dictionary<string, Dictionary<string, int>>();
        Dictionary<string, Dictionary<string, int>> dict_workingSellQty = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// With a symbol, it sums that symbol's working quantities over the accounts that pass the
        /// parent's filter (an empty filter means all accounts) and writes them to its row. Without
        /// one, it zeroes every row and writes the totals of all symbols. For example, account A
        /// buy 3 and account B buy 2 with filter [A] give 3.
        /// </summary>
        public void UpdateWorkingOrderQty(string Symbol = "")
        {
            if (view.parent.isSnapShot)
            {
                return;
            }

            // Single-symbol path.
            if (!string.IsNullOrEmpty(Symbol))
            {
                int buy_count = 0;
                int sell_count = 0;
                foreach (string acc in dict_workingBuyQty.Keys.ToList())
                {
                    // The account filter is applied per account.
                    if (view.parent.list_filter_account.Count == 0 || view.parent.list_filter_account.Contains(acc))
                    {
                        if (dict_workingBuyQty[acc].ContainsKey(Symbol))
                        {
                            buy_count += dict_workingBuyQty[acc][Symbol];
                        }
                    }
                }
                foreach (string acc in dict_workingSellQty.Keys.ToList())
                {
                    if (view.parent.list_filter_account.Count == 0 || view.parent.list_filter_account.Contains(acc))
                    {
                        if (dict_workingSellQty[acc].ContainsKey(Symbol))
                        {
                            sell_count += dict_workingSellQty[acc][Symbol];
                        }
                    }
                }

                OptionData item = null;
                if (dict_symbol.TryGetValue(Symbol, out item))
                {
                    item.WorkBuyQty = buy_count;
                    item.WorkSellQty = sell_count;
                }
            }
            else
            {
                // Full recalculation: rows are zeroed first, so symbols without working orders
                // show 0.
                if (string.IsNullOrEmpty(Symbol))
                {
                    foreach (string symbol in dict_symbol.Keys)
                    {
                        dict_symbol[symbol].WorkBuyQty = 0;
                        dict_symbol[symbol].WorkSellQty = 0;
                    }
                }

                // Totals per symbol across the filtered accounts.
                Dictionary<string, int> dict_total_buy = new Dictionary<string, int>();
                Dictionary<string, int> dict_total_sell = new Dictionary<string, int>();
                foreach (string acc in dict_workingBuyQty.Keys.ToList())
                {
                    if (view.parent.list_filter_account.Count == 0 || view.parent.list_filter_account.Contains(acc))
                    {
                        foreach (string symbol in dict_workingBuyQty[acc].Keys.ToList())
                        {
                            if (!dict_total_buy.ContainsKey(symbol))
                            {
                                dict_total_buy[symbol] = 0;
                            }
                            dict_total_buy[symbol] += dict_workingBuyQty[acc][symbol];
                        }
                    }
                }
                foreach (string acc in dict_workingSellQty.Keys.ToList())
                {
                    if (view.parent.list_filter_account.Count == 0 || view.parent.list_filter_account.Contains(acc))
                    {
                        foreach (string symbol in dict_workingSellQty[acc].Keys.ToList())
                        {
                            if (!dict_total_sell.ContainsKey(symbol))
                            {
                                dict_total_sell[symbol] = 0;
                            }
                            dict_total_sell[symbol] += dict_workingSellQty[acc][symbol];
                        }
                    }
                }

                // Only symbols that have rows get values.
                foreach (string symbol in dict_total_buy.Keys)
                {
                    OptionData item = null;
                    if (dict_symbol.TryGetValue(symbol, out item))
                    {
                        item.WorkBuyQty = dict_total_buy[symbol];
                    }
                }
                foreach (string symbol in dict_total_sell.Keys)
                {
                    OptionData item = null;
                    if (dict_symbol.TryGetValue(symbol, out item))
                    {
                        item.WorkSellQty = dict_total_sell[symbol];
                    }
                }
            }
        }

        /// <summary>
        /// Live mode only: stores net, long, short and available quantities of a position under
        /// BrokerID-AccountID, queues its symbol once for the row update, and refreshes the
        /// underlying's position at once.
        /// </summary>
        private void OnPosition(Position position, string txid, bool isLast)
        {
            if (view.parent.isSnapShot)
            {
                return;
            }

            try
            {
                // Accounts are keyed by broker and account joined with '-'.
                string key = position.BrokerID + "-" + position.AccountID;
                if (!dict_acc_position.ContainsKey(key))
                {
                    dict_acc_position[key] = new Dictionary<string, int>();
                }
                if (!dict_acc_position_buy.ContainsKey(key))
                {
                    dict_acc_position_buy[key] = new Dictionary<string, int>();
                }
                if (!dict_acc_position_sell.ContainsKey(key))
                {
                    dict_acc_position_sell[key] = new Dictionary<string, int>();
                }
                if (!dict_acc_position_longAvailable.ContainsKey(key))
                {
                    dict_acc_position_longAvailable[key] = new Dictionary<string, int>();
                }
                if (!dict_acc_position_shortAvailable.ContainsKey(key))
                {
                    dict_acc_position_shortAvailable[key] = new Dictionary<string, int>();
                }

                // All five maps are written together, so UpdatePositionQty and
                // UpdateUnderlyingPositionQty can index any of them once the account key exists.
                dict_acc_position[key][position.Symbol] = position.Quantity;
                dict_acc_position_buy[key][position.Symbol] = position.SumLongQty;
                dict_acc_position_sell[key][position.Symbol] = position.SumShortQty;
                dict_acc_position_longAvailable[key][position.Symbol] = position.LongAvailable;
                dict_acc_position_shortAvailable[key][position.Symbol] = position.ShortAvailable;

                // A symbol already waiting in the queue is not added again.
                if (!update_position_queue.Contains(position.Symbol))
                {
                    update_position_queue.Enqueue(position.Symbol);
                }

                // The worker applies queued positions after its short delay.
                StartPositionQueueWorker();

                // The underlying total is recalculated immediately, not through the queue.
                this.UpdateUnderlyingPositionQty();
            }
            catch (Exception e)
            {
                commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Live mode only: drops every position map of the account, queues every row symbol so they
        /// are recalculated without it, and refreshes the underlying's position.
        /// </summary>
        private void OnPositionRemove(string Exchange, string BrokerID, string AccountID, List<string> Symbols)
        {
            if (view.parent.isSnapShot)
            {
                return;
            }

            try
            {
                // All five maps lose the account key together.
                dict_acc_position.TryRemove(BrokerID + "-" + AccountID, out _);
                dict_acc_position_buy.TryRemove(BrokerID + "-" + AccountID, out _);
                dict_acc_position_sell.TryRemove(BrokerID + "-" + AccountID, out _);
                dict_acc_position_longAvailable.TryRemove(BrokerID + "-" + AccountID, out _);
                dict_acc_position_shortAvailable.TryRemove(BrokerID + "-" + AccountID, out _);
                // Every row is queued because the removed account could have held any symbol.
                foreach (string symbol in dict_symbol.Keys.ToList())
                {
                    update_position_queue.Enqueue(symbol);
                    StartPositionQueueWorker();
                }
                this.UpdateUnderlyingPositionQty();
            }
            catch (Exception e)
            {
                commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Symbols whose rows need new position totals.
        /// </summary>
        public ConcurrentQueue<string> update_position_queue = new ConcurrentQueue<string>();

        /// <summary>
        /// Month to its pending show or hide request, 1 or -1; SetOptionData removes the entry when
        /// the finished action matches it.
        /// </summary>
        Dictionary<string, int> dict_action = new Dictionary<string, int>();

        /// <summary>
        /// Position worker; started or resumed by StartPositionQueueWorker and stopped by
        /// UnSetServiceEvents.
        /// </summary>
        Worker_UpdatePosition worker_position;

        /// <summary>
        /// Creates and starts the worker on first use and only resumes it afterwards.
        /// </summary>
        public void StartPositionQueueWorker()
        {
            if (worker_position == null)
            {
                worker_position = new Worker_UpdatePosition(this);
                worker_position.Start();
            }
            else
            {
                worker_position.Resume();
            }
        }

        /// <summary>
        /// Waits 500 ms and then takes out every queued symbol and recalculates its row.
        /// </summary>
        public void GetUpdatePositionQueue(object state)
        {
            try
            {
                // The wait lets a burst of position events gather first; the Contains check in
                // OnPosition keeps each waiting symbol queued once.
                System.Threading.Thread.Sleep(500);
                while (update_position_queue.TryDequeue(out var symbol))
                {
                    UpdatePositionQty(symbol);
                }
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Account key to symbol to net quantity; only the outer map is concurrent.
        /// </summary>
        private ConcurrentDictionary<string, Dictionary<string, int>> dict_acc_position = new ConcurrentDictionary<string, Dictionary<string, int>>();
        private ConcurrentDictionary<string, Dictionary<string, int>> dict_acc_position_buy = new ConcurrentDictionary<string, Dictionary<string, int>>();
        private ConcurrentDictionary<string, Dictionary<string, int>> dict_acc_position_sell = new ConcurrentDictionary<string, Dictionary<string, int>>();
        private ConcurrentDictionary<string, Dictionary<string, int>> dict_acc_position_longAvailable = new ConcurrentDictionary<string, Dictionary<string, int>>();
        private ConcurrentDictionary<string, Dictionary<string, int>> dict_acc_position_shortAvailable = new ConcurrentDictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// Sim position key (page prefix plus symbol) to quantity.
        /// </summary>
        public ConcurrentDictionary<string, int> dict_acc_sim_position = new ConcurrentDictionary<string, int>();

        /// <summary>OnPosition 負責更新 dict_acc_position等</summary>
        public void UpdatePositionQty(string Symbol = "")
        {
            // Sums net, long and short quantities for one symbol, or for every row symbol when
            // none is given, over the accounts that pass the parent's filter (an empty filter
            // means all), and writes them to the row. A changed total is logged before it is
            // written. A symbol without a row returns at once.
            try
            {
                if (view.parent.isSnapShot)
                {
                    return;
                }

                // The row list is copied, so rows added meanwhile are not part of this pass.
                List<string> list = new List<string>();
                if (!string.IsNullOrEmpty(Symbol))
                {
                    if (!dict_symbol.ContainsKey(Symbol))
                    {
                        return;
                    }
                    list.Add(Symbol);
                }
                else
                {
                    list = dict_symbol.Keys.ToList();
                }

                foreach (string symbol in list)
                {
                    try
                    {
                        int position = 0;
                        int buyPosition = 0;
                        int sellPosition = 0;
                        // Account keys are copied so accounts removed meanwhile do not break the
                        // loop.
                        foreach (string acc in dict_acc_position.Keys.ToList())
                        {
                            if (view.parent.list_filter_account.Count == 0 || view.parent.list_filter_account.Contains(acc))
                            {
                                if (dict_acc_position[acc].ContainsKey(symbol))
                                {
                                    position += dict_acc_position[acc][symbol];
                                }
                                // The buy and sell maps are indexed directly, because OnPosition
                                // creates all five maps of an account together.
                                if (dict_acc_position_buy[acc].ContainsKey(symbol))
                                {
                                    buyPosition += dict_acc_position_buy[acc][symbol];
                                }
                                if (dict_acc_position_sell[acc].ContainsKey(symbol))
                                {
                                    sellPosition += dict_acc_position_sell[acc][symbol];
                                }
                            }
                        }

                        if (dict_symbol.TryGetValue(symbol, out OptionData item))
                        {
                            // Only changes are logged, with the filter in use.
                            if (item.Position != position || item.BuyPosition != buyPosition || item.SellPosition != sellPosition)
                            {
                                string filter_accounts = string.Join(",", view.parent.list_filter_account);
                                commonLogs.Debug(this, $"[UpdatePositionQty] symbol={symbol} Position={position} BuyPosition={buyPosition} SellPosition={sellPosition} filter_accounts={filter_accounts}");
                            }

                            item.Position = position;
                            item.BuyPosition = buyPosition;
                            item.SellPosition = sellPosition;
                        }
                    }
                    catch (Exception e)
                    {
                        commonLogs.Error(this, e);
                    }
                }
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Live mode only: sums the target view's real symbol over the filtered accounts. Position
        /// is the net quantity, and available is long available minus short available; for example
        /// 5 and 2 give 3. With no real symbol both are written as 0.
        /// </summary>
        public void UpdateUnderlyingPositionQty()
        {
            if (view.parent.isSnapShot)
            {
                return;
            }

            // Totals start at zero, so an empty real symbol or no holdings give zeros.
            int position = 0;
            int available = 0;
            // A holding counts only for the target view's real symbol.
            if (!string.IsNullOrEmpty(parent.targetQuoteView.viewModel.RealSymbol))
            {
                foreach (string acc in dict_acc_position.Keys.ToList())
                {
                    if (view.parent.list_filter_account.Count == 0 || view.parent.list_filter_account.Contains(acc))
                    {
                        foreach (string symbol in dict_acc_position[acc].Keys.ToList())
                        {
                            if (parent.targetQuoteView.viewModel.RealSymbol == symbol)
                            {
                                position += dict_acc_position[acc][symbol];
                                // The available maps are indexed directly; OnPosition writes them
                                // together with the net map.
                                available += dict_acc_position_longAvailable[acc][symbol] - dict_acc_position_shortAvailable[acc][symbol];
                                break;
                            }
                        }
                    }
                }
            }
            // Both values are always written, even when nothing matched.
            parent.targetQuoteView.viewModel.Position_Underlying = position;
            parent.targetQuoteView.viewModel.Available_Underlying = available;
        }

        /// <summary>
        /// Copies the sim position stored under the page prefix plus the target view's real symbol
        /// into the target view, when such an entry exists.
        /// </summary>
        public void UpdateUnderlyingSIMPositionQty()
        {
            try
            {
                // The key is built before the parent check below, so a null parent throws here and
                // is logged.
                string py = parent.SimPositionPage + parent.targetQuoteView.viewModel.RealSymbol;
                if (parent != null && !string.IsNullOrEmpty(py) && dict_acc_sim_position.ContainsKey(py))
                {
                    if (dict_acc_sim_position.TryGetValue(py, out int position))
                    {
                        parent.targetQuoteView.viewModel.Position_SIM_Underlying = position;
                    }
                }
            }
            catch (Exception e)
            {
                commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Live mode only: asks the order service for positions, passing empty strings and null as
        /// the arguments.
        /// </summary>
        private void QueryPosition(HashSet<string> query)
        {
            if (view.parent.isSnapShot)
            {
                return;
            }

            // The set built by callers is not passed on; the request uses empty and null values
            // only.
            OptionChainsModule.OrderService.QueryPosition(string.Empty, string.Empty, string.Empty, null, string.Empty);
        }

        /// <summary>
        /// Live mode only: asks the order service for working quantities with an empty argument.
        /// </summary>
        private void QueryWorkingOrderQty()
        {
            if (view.parent.isSnapShot)
            {
                return;
            }

            OptionChainsModule.OrderService.QueryWorkingOrderQty(string.Empty);
        }
        #endregion Position

        /// <summary>
        /// Live mode only: passes symbol-info updates to the parent's classification refresh.
        /// </summary>
        private void SymbolInfoService_SymbolInfoUpdate()
        {
            if (view.parent.isSnapShot)
            {
                return;
            }

            if (parent != null)
            {
                parent.OnSymbolClassificationsUpdate();
            }
        }

        /// <summary>
        /// Toggles a month: shown months are hidden and hidden months are shown. The request is
        /// recorded in dict_action and SetOptionData runs with isLast set, which also re-enables
        /// the month panel afterwards. The title's arrow state is then updated.
        /// </summary>
        public void ShowHideMonth(string month)
        {
            int addType = 1;
            if (!list_show_month.Contains(month))
            {
                addType = 1;
            }
            else
            {
                addType = -1;
            }
            commonLogs.Debug(this, "[ShowHideMonth] month=" + month + " addType=" + addType);

            // Recorded before SetOptionData, which clears it when the finished action matches.
            dict_action[month] = addType;
            SetOptionData(month, true, addType);
            // Path1 is the expanded arrow and path2 the collapsed one.
            if (dict_optionDataC_title.ContainsKey(month))
            {
                if (addType == 1)
                {
                    dict_optionDataC_title[month].Visibility_path1 = System.Windows.Visibility.Visible;
                    dict_optionDataC_title[month].Visibility_path2 = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    dict_optionDataC_title[month].Visibility_path1 = System.Windows.Visibility.Collapsed;
                    dict_optionDataC_title[month].Visibility_path2 = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>需同時處理dict_priceData_title等 VisibilityTitle</summary>
        public void AddMonth(string month)
        {
            // Makes the month's three title rows visible and, when its strikes are not already
            // shown, expands the month through ShowHideMonth. The title dictionaries are indexed
            // directly, so a month without title rows throws, and the error is only logged.
            try
            {
                commonLogs.Debug(this, "[AddMonth] month=" + month);
                dict_priceData_title[month].VisibilityTitle = System.Windows.Visibility.Visible;
                dict_optionDataC_title[month].VisibilityTitle = System.Windows.Visibility.Visible;
                dict_optionDataP_title[month].VisibilityTitle = System.Windows.Visibility.Visible;
                if (!list_show_month.Contains(month))
                {
                    commonLogs.Debug(this, "[AddMonth] ShowHideMonth month=" + month);
                    ShowHideMonth(month);
                }
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Collapses the month's strikes through ShowHideMonth when they are shown, then hides its
        /// three title rows. A month without title rows throws, and the error is only logged.
        /// </summary>
        public void DeleteMonth(string month)
        {
            try
            {
                commonLogs.Debug(this, "[DeleteMonth] month=" + month);
                // Rows are removed before the titles are hidden, so no strike rows stay under a
                // hidden title.
                if (list_show_month.Contains(month))
                {
                    commonLogs.Debug(this, "[DeleteMonth] ShowHideMonth month=" + month);
                    ShowHideMonth(month);
                }
                dict_priceData_title[month].VisibilityTitle = System.Windows.Visibility.Collapsed;
                dict_optionDataC_title[month].VisibilityTitle = System.Windows.Visibility.Collapsed;
                dict_optionDataP_title[month].VisibilityTitle = System.Windows.Visibility.Collapsed;
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }
        }
    }
}
