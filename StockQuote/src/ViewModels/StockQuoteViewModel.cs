/*
 * Builds the quote grid's rows and keeps them up to date from the quote service. Initial turns
 * each ClassTypeInfo into a group header in ItemsSource, followed by one QuoteItemModel per
 * symbol; every row is also indexed by symbol in m_mapQuoteInfo, so each later update reaches all
 * rows for that symbol. Start attaches the quote, user-defined-data and topic handlers, and Stop
 * detaches them and unsubscribes. UpdateWorkingOrderQty and UpdatePosition sum the per-account
 * dictionaries, which are filled from outside this class, into those same rows, limited by
 * list_filter_account. parent must be assigned before Initial runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Mvvm;
using System.Windows;
using System.Windows.Controls.Primitives;
using StockQuote.Views;
using System.Timers;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Domains.Services.Order;

namespace StockQuote.ViewModels
{
    public class StockQuoteViewModel : BindableBase
    {
        /// <summary>
        /// 報價服務
        /// </summary>
        private static readonly IQuoteService m_objQuoteAPI = StockQuoteModule.m_objQuoteService;
        /// <summary>
        /// Set by Initial from the first entry's ExchangeInfo; CategoryName also prefixes every log
        /// line written by WriteLog.
        /// </summary>
        private string _CategoryName = "";
        private string _CategoryCode = "";

        public string CategoryCode
        {
            get { return _CategoryCode; }
            set { SetProperty(ref _CategoryCode, value); }
        }

        public string CategoryName
        {
            get { return _CategoryName; }
            set { SetProperty(ref _CategoryName, value); }
        }

        /// <summary>
        /// Holds each GroupItemModel created by Initial; each group is given this same collection
        /// when it is constructed.
        /// </summary>
        public ObservableCollection<BindableBase> ItemsSource { get; } = new ObservableCollection<BindableBase>();

        /// <summary>
        /// Group codes in input order; cleared at the start of each Initial.
        /// </summary>
        public List<string> VarietyName { get; set; } = new List<string>();

        //Key:symbol
        public Dictionary<string, List<QuoteItemModel>> m_mapQuoteInfo = new Dictionary<string, List<QuoteItemModel>>();
        /// <summary>
        /// Names of the user-defined subscriptions made by SubSymbol; OnUserDefineData drops any
        /// data whose name is not in this list.
        /// </summary>
        private List<String> list_ud_quote_sub_key = new List<String>();

        /// <summary>
        /// Fixed for the life of the instance and built into every user-defined subscription name,
        /// so different instances never share names; UnsubSymbol relies on getting the same value
        /// back.
        /// </summary>
        private Guid guid = Guid.NewGuid();

        //Key:Account
        //Value:(Key:Symbol Value:Qty)
        public Dictionary<string, Dictionary<string, int>> dict_workingBuyQty = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// Same shape as dict_workingBuyQty (account, then symbol, then quantity), for sell orders;
        /// this class only reads it.
        /// </summary>
        public Dictionary<string, Dictionary<string, int>> dict_workingSellQty = new Dictionary<string, Dictionary<string, int>>();

        /// <summary>
        /// When empty, every account is counted; otherwise only the listed accounts are summed by
        /// UpdateWorkingOrderQty and UpdatePosition.
        /// </summary>
        public List<string> list_filter_account = new List<string>();

        /// <summary>
        /// Account, then symbol, then position quantity; read by UpdatePosition, which takes its
        /// totals from here rather than from the Position it is passed.
        /// </summary>
        public Dictionary<string, Dictionary<string, int>> dict_acc_position = new Dictionary<string, Dictionary<string, int>>();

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
            set
            {
                if (_IsLockAccount == value)
                {
                    return;
                }
                SetProperty(ref _IsLockAccount, value);
            }
        }

        private string _LockAccMask;

        public string LockAccMask
        {
            get { return _LockAccMask; }
            set
            {
                if (_LockAccMask == value)
                {
                    return;
                }
                SetProperty(ref _LockAccMask, value);

            }
        }

        private bool _SelectAccountByUser;

        public bool SelectAccountByUser
        {
            get { return _SelectAccountByUser; }
            set
            {
                if (_SelectAccountByUser == value)
                {
                    return;
                }
                SetProperty(ref _SelectAccountByUser, value);
            }
        }

        /// <summary>
        /// Must be set before Initial, which reads parent.m_objSymbolInfoService; OnSetTopic also
        /// calls back into it.
        /// </summary>
        public StockQuoteView parent;

        public StockQuoteViewModel()
        {

        }

        /// <summary>
        /// For each group, adds a header and then one row per symbol, with symbols sorted by the
        /// default string comparer. A symbol listed in two groups gets two rows, and both go into
        /// the same m_mapQuoteInfo list. Any exception is logged and leaves whatever groups were
        /// already built, with no subscriptions made.
        /// </summary>
        public void Initial(List<ClassTypeInfo> arrClassTypeInfo)
        {
            try
            {
                WriteLog("Initial()");
                // With an empty list the method returns before touching CategoryName, ItemsSource
                // or any subscription.
                if (arrClassTypeInfo.Count == 0)
                {
                    WriteLog("Initial() doesn't have symbol");
                    return;
                }
                // The category comes from the first entry only; if an entry is not a
                // ClassificationsGroupInfo, the cast throws and the outer catch ends the whole
                // build.
                CategoryName = ((ClassificationsGroupInfo)arrClassTypeInfo[0].ExchangeInfo).Name;
                CategoryCode = ((ClassificationsGroupInfo)arrClassTypeInfo[0].ExchangeInfo).Code;
                VarietyName.Clear();
                for (int i = 0; i < arrClassTypeInfo.Count; i++)
                {
                    GroupItemModel objGroupItem = new GroupItemModel(ItemsSource);
                    objGroupItem.GroupName = ((ClassificationsGroupInfo)arrClassTypeInfo[i]).Name;
                    ItemsSource.Add(objGroupItem);
                    VarietyName.Add(((ClassificationsGroupInfo)arrClassTypeInfo[i]).Code);

                    List<string> list_Symbol = arrClassTypeInfo[i].SymbolInfoDictionary.Keys.ToList();
                    list_Symbol.Sort();
                    foreach (string strSymbol in list_Symbol)
                    {
                        SymbolInfoBase objSymbolinfo = parent.m_objSymbolInfoService.GetSymbolInfo(strSymbol);

                        QuoteItemModel quoteInfoItem = new QuoteItemModel();
                        quoteInfoItem.Symbol = objSymbolinfo.Symbol;
                        // Contract is the fourth dot-separated segment, so "a.b.c.d" gives "d"; a
                        // symbol with fewer than four segments throws IndexOutOfRangeException and
                        // stops the build.
                        quoteInfoItem.Contract = objSymbolinfo.Symbol.Split('.')[3];
                        quoteInfoItem.ContractName = objSymbolinfo.Name;
                        objGroupItem.AddQuoteItem(quoteInfoItem);
                        // One key per symbol, holding a list so that duplicate rows share every
                        // update.
                        if (!m_mapQuoteInfo.ContainsKey(objSymbolinfo.Symbol))
                        {
                            m_mapQuoteInfo.Add(objSymbolinfo.Symbol, new List<QuoteItemModel>());
                        }
                        m_mapQuoteInfo[objSymbolinfo.Symbol].Add(quoteInfoItem);
                    }
                    objGroupItem.IsExpanded = true;
                }
                // Subscribes the symbols collected above, then passes null so that working-order
                // totals are rebuilt for every row.
                SubSymbol();
                UpdateWorkingOrderQty(null);
            }
            catch (Exception ex)
            {
                WriteLog($"Initial() {ex}", true);
            }
        }

        /// <summary>
        /// Attaches the handlers and then runs SubSymbol again, which repeats the subscriptions
        /// made in Initial and appends the same names to list_ud_quote_sub_key a second time; the
        /// Contains check in OnUserDefineData gives the same result either way.
        /// </summary>
        public void Start()
        {
            try
            {
                WriteLog("Start()");
                m_objQuoteAPI.OnQuoteData += QuoteService_OnQuoteData;
                m_objQuoteAPI.OnUserDefineData += OnUserDefineData;
                //Output 用
                StockQuoteModule.m_objQuoteService.TopicSub("App_OrderBoxClickType");
                StockQuoteModule.m_objQuoteService.OnSetTopic += OnSetTopic;

                SubSymbol();
            }
            catch (Exception ex)
            {
                WriteLog($"Start() {ex}", true);
            }
        }

        /// <summary>
        /// Detaches the handlers before unsubscribing, so later data is no longer written to rows;
        /// list_ud_quote_sub_key is left as it is.
        /// </summary>
        public void Stop()
        {
            try
            {
                WriteLog("Stop()");
                m_objQuoteAPI.OnQuoteData -= QuoteService_OnQuoteData;
                m_objQuoteAPI.OnUserDefineData -= OnUserDefineData;
                //Output 用              
                StockQuoteModule.m_objQuoteService.TopicUnsub("App_OrderBoxClickType");
                StockQuoteModule.m_objQuoteService.OnSetTopic -= OnSetTopic;

                UnsubSymbol();
            }
            catch (Exception ex)
            {
                WriteLog($"Stop() {ex}", true);
            }
        }

        /// <summary>
        /// Only the "App_OrderBoxClickType" topic is acted on, by forwarding it to the view; all
        /// other topics are ignored.
        /// </summary>
        private void OnSetTopic(string strTopic, int lParam, string strParam, object pvParam)
        {
            try
            {
                if (strTopic == "App_OrderBoxClickType")
                {
                    parent.SetOrderBoxClickType();
                }
            }
            catch (Exception ex)
            {
                WriteLog($"OnSetTopic() {ex}", true);
            }
        }

        /// <summary>
        /// For each symbol, makes one plain quote subscription and two user-defined ones named
        /// "UD.AEQ.&lt;symbol&gt;.&lt;guid&gt;_1" and "_2", each with its own RTHV list. The name
        /// is recorded before the subscribe call.
        /// </summary>
        private void SubSymbol()
        {
            List<KeyValuePair<string, List<QuoteItemModel>>> list_quote_info = m_mapQuoteInfo.ToList();
            for (int i = 0; i < list_quote_info.Count; i++)
            {
                m_objQuoteAPI.SubSymbol(list_quote_info[i].Key);
                WriteLog("SubSymbol() " + list_quote_info[i].Key);

                string strTargetSymbol = "TargetSymbol=" + list_quote_info[i].Key + ";IVAge=1,30,60,90;RTHV=1,5,10,20,30,40,60,80,90,120,180";
                string strUserDefineName = "UD.AEQ." + list_quote_info[i].Key + "." + guid.ToString() + "_1";
                list_ud_quote_sub_key.Add(strUserDefineName);
                m_objQuoteAPI.SubUserDefine(strUserDefineName, strTargetSymbol);

                strTargetSymbol = "TargetSymbol=" + list_quote_info[i].Key + ";IVAge=1,30,60,90;RTHV=1,245";
                strUserDefineName = "UD.AEQ." + list_quote_info[i].Key + "." + guid.ToString() + "_2";
                list_ud_quote_sub_key.Add(strUserDefineName);
                m_objQuoteAPI.SubUserDefine(strUserDefineName, strTargetSymbol);
            }
        }

        /// <summary>
        /// Rebuilds the same "_1" and "_2" names from the symbol and guid, so it must run on the
        /// instance that subscribed; the symbol set comes from m_mapQuoteInfo as it is now.
        /// </summary>
        private void UnsubSymbol()
        {
            List<KeyValuePair<string, List<QuoteItemModel>>> list_quote_info = m_mapQuoteInfo.ToList();
            for (int i = 0; i < list_quote_info.Count; i++)
            {
                m_objQuoteAPI.UnSubSymbol(list_quote_info[i].Key);
                WriteLog("UnsubSymbol() " + list_quote_info[i].Key);

                String strTargetSymbol = "TargetSymbol=" + list_quote_info[i].Key + ";IVAge=1,30,60,90;RTHV=1,5,10,20,30,40,60,80,90,120,180,245";
                m_objQuoteAPI.UnSubUserDefine("UD.AEQ." + list_quote_info[i].Key + "." + guid.ToString() + "_1", strTargetSymbol);

                strTargetSymbol = "TargetSymbol=" + list_quote_info[i].Key + ";IVAge=1,30,60,90;RTHV=1,245";
                m_objQuoteAPI.UnSubUserDefine("UD.AEQ." + list_quote_info[i].Key + "." + guid.ToString() + "_2", strTargetSymbol);
            }
        }

        /// <summary>
        /// Recovers the symbol by removing the prefix and this instance's suffixes:
        /// "UD.AEQ.a.b.c.d.&lt;guid&gt;_2" becomes "a.b.c.d". The suffix then decides which columns
        /// change: "_1" fills HV5 through HV180 from RTHV1String to RTHV10String, and "_2" fills
        /// only HV245 from RTHV1String.
        /// </summary>
        private void OnUserDefineData(string symbol, UserDefineData quote)
        {
            if (!list_ud_quote_sub_key.Contains(symbol))
            {
                return;
            }

            // This step runs outside the try block; only the row updates below are guarded.
            string strSymbol = symbol.Replace("UD.AEQ.", "")
                                               .Replace("." + guid.ToString() + "_1", "")
                                               .Replace("." + guid.ToString() + "_2", "");

            try
            {
                if (m_mapQuoteInfo.ContainsKey(strSymbol))
                {
                    List<QuoteItemModel> list_quote_info = m_mapQuoteInfo[strSymbol];
                    for (int i = 0; i < list_quote_info.Count; i++)
                    {
                        //Control specific column
                        if (symbol.EndsWith("_1"))
                        {
                            list_quote_info[i].HV5 = quote.RTHV1String;
                            list_quote_info[i].HV10 = quote.RTHV2String;
                            list_quote_info[i].HV20 = quote.RTHV3String;
                            list_quote_info[i].HV30 = quote.RTHV4String;
                            list_quote_info[i].HV40 = quote.RTHV5String;
                            list_quote_info[i].HV60 = quote.RTHV6String;
                            list_quote_info[i].HV80 = quote.RTHV7String;
                            list_quote_info[i].HV90 = quote.RTHV8String;
                            list_quote_info[i].HV120 = quote.RTHV9String;
                            list_quote_info[i].HV180 = quote.RTHV10String;
                        }
                        else if (symbol.EndsWith("_2"))
                        {
                            list_quote_info[i].HV245 = quote.RTHV1String;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog($"OnUserDefineData() {e}", true);
            }
        }

        /// <summary>
        /// Data for symbols with no rows is ignored; every row for a known symbol receives the same
        /// values.
        /// </summary>
        private void QuoteService_OnQuoteData(string symbol, QuoteData quoteData)
        {
            try
            {
                if (m_mapQuoteInfo.ContainsKey(symbol))
                {
                    List<QuoteItemModel> list_quote_info = m_mapQuoteInfo[symbol];
                    // Exchange is taken from the third dot-separated segment, s[2]; a symbol with
                    // fewer than three segments throws there and is logged.
                    string[] s = symbol.Split('.');
                    //Control specific column
                    for (int i = 0; i < list_quote_info.Count; i++)
                    {
                        list_quote_info[i].LastPrice = quoteData.TradingPriceString;
                        list_quote_info[i].Ask = quoteData.AskString;
                        list_quote_info[i].Bid = quoteData.BidString;
                        list_quote_info[i].AskQty = quoteData.AskVolume.ToString();
                        list_quote_info[i].BidQty = quoteData.BidVolume.ToString();
                        list_quote_info[i].NetChg = quoteData.ChangeString;
                        list_quote_info[i].Chg = quoteData.ChangePercentString;
                        list_quote_info[i].Volume = quoteData.TradeQuantity.ToString();
                        // TradeVolume and YTradeVolume go through ConvertTCoreValue, so
                        // long.MinValue is shown as "-" instead of a number.
                        list_quote_info[i].TotalVolume = ConvertTCoreValue(quoteData.TradeVolume);
                        list_quote_info[i].High = quoteData.HighPriceString;
                        list_quote_info[i].Low = quoteData.LowPriceString;
                        list_quote_info[i].UpdateTime = quoteData.FilledTimeString;
                        list_quote_info[i].OpeningPrice = quoteData.OpeningPriceString;
                        list_quote_info[i].UpperLimitPrice = quoteData.UpperLimitPriceString;
                        list_quote_info[i].LowerLimitPrice = quoteData.LowerLimitPriceString;
                        list_quote_info[i].YesterdayClosedPrice = quoteData.YClosedPriceString;
                        list_quote_info[i].YesterdayTradeVolume = ConvertTCoreValue(quoteData.YTradeVolume);
                        list_quote_info[i].TradeStatus = quoteData.TradeStatusString;

                        list_quote_info[i].ColorVolume = GetColorType(quoteData.FlagOfBuySell);
                        // Compares the trade price with the reference price, not with the previous
                        // trade.
                        list_quote_info[i].LastTickUpDownType = ConvertToTickUpDownType(quoteData.TradingPriceString, quoteData.ReferencePriceString);
                        list_quote_info[i].Amount = quoteData.AmountString;
                        list_quote_info[i].Exchange = s[2];

                        list_quote_info[i].SellVolume = quoteData.SellVolume;
                        list_quote_info[i].BuyVolume = quoteData.BuyVolume;
                        list_quote_info[i].SellQuantity = quoteData.SellQuantity;
                        list_quote_info[i].BuyQuantity = quoteData.BuyQuantity;

                        list_quote_info[i].SimPrice = quoteData.SimPriceString;
                        list_quote_info[i].SimChange = quoteData.SimChangeString;
                        list_quote_info[i].SimChangePercent = quoteData.SimChangePercentString;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"QuoteService_OnQuoteData() {ex}", true);
            }
        }

        /// <summary>
        /// A non-empty symbol re-sums only that symbol across the counted accounts; null or empty
        /// rebuilds every row. For example, with buy orders A {X: 3} and B {X: 2}, an empty filter
        /// gives X a WorkBuys of 5, and a filter of ["A"] gives 3. Callers must update the
        /// dictionaries before calling.
        /// </summary>
        public void UpdateWorkingOrderQty(string strSymbol)
        {
            try
            {
                if (!string.IsNullOrEmpty(strSymbol))
                {
                    int buyQtyCount = 0;
                    int sellQtyCount = 0;
                    List<string> list_acc_working_order = dict_workingBuyQty.Keys.ToList();

                    foreach (var account in list_acc_working_order)
                    {
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                        {
                            if (dict_workingBuyQty[account].ContainsKey(strSymbol))
                            {
                                buyQtyCount += dict_workingBuyQty[account][strSymbol];
                            }
                        }
                    }

                    list_acc_working_order = dict_workingSellQty.Keys.ToList();

                    foreach (var account in list_acc_working_order)
                    {
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                        {
                            if (dict_workingSellQty[account].ContainsKey(strSymbol))
                            {
                                sellQtyCount += dict_workingSellQty[account][strSymbol];
                            }
                        }
                    }

                    // If no counted account has orders in this symbol, its rows are set to 0,
                    // because the totals start at zero.
                    if (m_mapQuoteInfo.ContainsKey(strSymbol))
                    {
                        List<QuoteItemModel> list_quote_info = m_mapQuoteInfo[strSymbol];
                        for (int i = 0; i < list_quote_info.Count; i++)
                        {
                            list_quote_info[i].WorkBuys = buyQtyCount;
                            list_quote_info[i].WorkSells = sellQtyCount;
                        }
                    }
                }
                else
                {
                    //要全部重整
                    //先全部歸零
                    foreach (string symbol in m_mapQuoteInfo.Keys)
                    {
                        List<QuoteItemModel> list_quote_info = m_mapQuoteInfo[symbol];
                        for (int i = 0; i < list_quote_info.Count; i++)
                        {
                            list_quote_info[i].WorkBuys = 0;
                            list_quote_info[i].WorkSells = 0;
                        }
                    }

                    Dictionary<string, int> dictBuy = new Dictionary<string, int>();
                    Dictionary<string, int> dictSell = new Dictionary<string, int>();

                    foreach (var account in dict_workingBuyQty.Keys.ToList())
                    {
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                        {
                            foreach (var symbol in dict_workingBuyQty[account].Keys.ToList())
                            {
                                if (!dictBuy.ContainsKey(symbol))
                                {
                                    dictBuy[symbol] = 0;
                                }
                                dictBuy[symbol] += dict_workingBuyQty[account][symbol];
                            }
                        }
                    }

                    foreach (var account in dict_workingSellQty.Keys.ToList())
                    {
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                        {
                            foreach (var symbol in dict_workingSellQty[account].Keys.ToList())
                            {
                                if (!dictSell.ContainsKey(symbol))
                                {
                                    dictSell[symbol] = 0;
                                }
                                dictSell[symbol] += dict_workingSellQty[account][symbol];
                            }
                        }
                    }

                    foreach (string symbol in dictBuy.Keys)
                    {
                        if (m_mapQuoteInfo.ContainsKey(symbol))
                        {
                            List<QuoteItemModel> list_quote_info = m_mapQuoteInfo[symbol];
                            for (int i = 0; i < list_quote_info.Count; i++)
                            {
                                list_quote_info[i].WorkBuys = dictBuy[symbol];
                            }
                        }
                    }

                    foreach (string symbol in dictSell.Keys)
                    {
                        if (m_mapQuoteInfo.ContainsKey(symbol))
                        {
                            List<QuoteItemModel> list_quote_info = m_mapQuoteInfo[symbol];
                            for (int i = 0; i < list_quote_info.Count; i++)
                            {
                                list_quote_info[i].WorkSells = dictSell[symbol];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"UpdateWorkingOrderQty() {ex}", true);
            }
        }

        /// <summary>
        /// Same pattern as UpdateWorkingOrderQty: a non-null position re-sums only
        /// objPosition.Symbol from dict_acc_position, and null clears every row and then rebuilds
        /// all totals. The quantity inside objPosition is not read.
        /// </summary>
        public void UpdatePosition(Position objPosition)
        {
            try
            {
                if (objPosition != null)
                {
                    //update single symbol
                    string symbol = objPosition.Symbol;
                    int intQty = 0;
                    foreach (var account in dict_acc_position.Keys.ToList())
                    {
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                        {
                            if (dict_acc_position[account].ContainsKey(symbol))
                            {
                                intQty += dict_acc_position[account][symbol];
                            }
                        }
                    }
                    if (m_mapQuoteInfo.ContainsKey(symbol))
                    {
                        List<QuoteItemModel> list_quote_info = m_mapQuoteInfo[symbol];
                        for (int i = 0; i < list_quote_info.Count; i++)
                        {
                            list_quote_info[i].Position = intQty;
                        }
                    }
                }
                else
                {
                    //要全部重整
                    //先全部歸零
                    foreach (string symbol in m_mapQuoteInfo.Keys)
                    {
                        // Clearing first means rows for symbols no longer held by any counted
                        // account show 0.
                        List<QuoteItemModel> list_quote_info = m_mapQuoteInfo[symbol];
                        for (int i = 0; i < list_quote_info.Count; i++)
                        {
                            list_quote_info[i].Position = 0;
                        }
                    }

                    var dict = new Dictionary<string, int>();
                    var dictLatest = new Dictionary<string, int>();
                    var dictPreday = new Dictionary<string, int>();
                    foreach (var account in dict_acc_position.Keys.ToList())
                    {
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                        {
                            foreach (var symbol in dict_acc_position[account].Keys.ToList())
                            {
                                if (!dict.ContainsKey(symbol))
                                {
                                    dict[symbol] = 0;
                                }
                                if (!dictLatest.ContainsKey(symbol))
                                {
                                    dictLatest[symbol] = 0;
                                }
                                if (!dictPreday.ContainsKey(symbol))
                                {
                                    dictPreday[symbol] = 0;
                                }
                                dict[symbol] += dict_acc_position[account][symbol];
                            }
                        }
                    }

                    // Only dict is written back to the rows.
                    foreach (var symbol in dict.Keys)
                    {
                        if (m_mapQuoteInfo.ContainsKey(symbol))
                        {
                            List<QuoteItemModel> list_quote_info = m_mapQuoteInfo[symbol];
                            for (int i = 0; i < list_quote_info.Count; i++)
                            {
                                list_quote_info[i].Position = dict[symbol];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"UpdatePosition() {ex}", true);
            }
        }

        #region Convert value

        /// <summary>
        /// long.MinValue is the "no value" marker and becomes "-". With bIsMoneyType, thousands
        /// separators follow the current culture, so 1234567 becomes "1,234,567" under en-US. Both
        /// callers in this class use the default and get plain digits.
        /// </summary>
        private string ConvertTCoreValue(long lValue, bool bIsMoneyType = false)
        {
            if (lValue == long.MinValue)
            {
                return "-";
            }
            else if (bIsMoneyType == true)
            {
                return lValue.ToString("N0");
            }
            else
            {
                return lValue.ToString();
            }
        }

        /// <summary>
        /// Maps the buy/sell flag to a colour code: 2 gives 1 (Buy), 1 gives 2 (Sell), and any
        /// other value gives 0.
        /// </summary>
        private int GetColorType(long lLower)
        {
            if (lLower == 2)
            {
                return 1; //Buy
            }
            else if (lLower == 1)
            {
                return 2; //Sell
            }

            return 0; //Normal
        }

        /// <summary>
        /// Parses both strings with the current culture. "101.5" against "100" gives Up; equal
        /// prices, or either string failing to parse (empty, for example), give Plain.
        /// </summary>
        private Puzzle.Predefine.Enum.TickUpDownTypeEnum ConvertToTickUpDownType(String strNewPriceString, String strOldPriceString)
        {
            decimal dotNewPrice;
            decimal dotOldPrice;
            if (decimal.TryParse(strNewPriceString, out dotNewPrice) && decimal.TryParse(strOldPriceString, out dotOldPrice))
            {
                if (dotNewPrice > dotOldPrice)
                {
                    return Puzzle.Predefine.Enum.TickUpDownTypeEnum.Up;
                }
                else if (dotNewPrice < dotOldPrice)
                {
                    return Puzzle.Predefine.Enum.TickUpDownTypeEnum.Down;
                }
            }

            return Puzzle.Predefine.Enum.TickUpDownTypeEnum.Plain;
        }
        #endregion

        #region Write Log

        /// <summary>
        /// Messages look like "[name]Start()"; before Initial sets CategoryName, the prefix is
        /// "[]".
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            StockQuoteModule.WriteLog($"[{CategoryName}]{strMsg}", bIsException);
        }
        #endregion

    }
}
