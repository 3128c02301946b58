/*
 * Drives an account funds panel: it lists trading accounts, lets the user pick one account and a
 * client currency, and turns each BalanceMargin record into formatted strings, arrow visibilities
 * and brushes for binding. Margin data comes in two ways: pushed through the order service's
 * OnBalanceMargin event, or pulled by QueryMargin calls whose callback is OnQueryCompleted; both
 * paths filter by _BrokerID/_AccountId and end in ShowRealtimeFundData. _orderServices,
 * _quoteService and _gobalSetting are assigned only in SetServiceEvents, so that call must come
 * before OnAccountUpdate, GetRealtimeFundData, SearchRealtimeFund or SetAutoRefreshMargin.
 * _BrokerID and _AccountId change only in ChangeTradingAccount, so queries and filters follow
 * whichever account it last copied. The chosen currency is stored per account under the key
 * BrokerId-AccountId, and view.m_accMask lets a rebuilt account list reselect the same account.
 */
using Newtonsoft.Json.Linq;
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using RealtimeFund.Views;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;

namespace RealtimeFund.ViewModels
{
    public class RealtimeFundViewModel : BindableBase
    {

        /// <summary>
        /// Shared module logger; only SetAutoRefreshMargin writes to it, while the other handlers
        /// write exceptions to Trace.
        /// </summary>
        private static readonly ICommonLogs commonLogs = RealtimeFundModule.CommonLogs;

        /// <summary>
        /// Set from outside; its Dispatcher runs the currency-list update, and its m_accMask field
        /// holds the BrokerId-AccountId of the last selected account.
        /// </summary>
        public RealtimeFundView view;
        private IOrderService _orderServices;
        private IQuoteService _quoteService;
        private IGobalSetting _gobalSetting;

        /// <summary>
        /// E1:非实时查询;E2:实时查询
        /// </summary>
        public int Mode { get; set; }
        /// <summary>
        /// True between SetServiceEvents and UnSetServiceEvents; OnBalanceMargin and
        /// ClearShowRealtimeFundData read it to decide whether to unsubscribe.
        /// </summary>
        public bool IsSetServiceEvents { get; set; } = false;

        //交易账户
        private string _BrokerID = "";
        /// <summary>
        /// Together with _BrokerID, this names the account whose margins are shown and queried.
        /// Both start empty and are filled only by ChangeTradingAccount, and GetRealtimeFundData
        /// skips querying while either is empty.
        /// </summary>
        private string _AccountId = "";
        /// <summary>
        /// Each item's Content is the account DisplayName and its Tag is the TradingAccount itself;
        /// OnAccountUpdate rebuilds this list and never holds two items with the same name.
        /// </summary>
        private ObservableCollection<ComboBoxItem> _listAccount;
        public ObservableCollection<ComboBoxItem> ListAccount
        {
            get { return _listAccount; }
            set
            {
                if (_listAccount == value)
                    return;
                SetProperty(ref _listAccount, value);
            }
        }

        private string _AccountName;
        public string AccountName
        {
            get { return _AccountName; }
            set
            {
                if (_AccountName == value)
                    return;
                SetProperty(ref _AccountName, value);
            }
        }
        /// <summary>
        /// Whenever the account changes, the setter copies its AccountName into AccountName, or
        /// sets "" for null, so the two always agree.
        /// </summary>
        private TradingAccount _SelectTradingAccount;
        public TradingAccount SelectTradingAccount
        {
            get { return _SelectTradingAccount; }
            set
            {
                if (_SelectTradingAccount == value)
                    return;
                SetProperty(ref _SelectTradingAccount, value);
                if (_SelectTradingAccount == null)
                    AccountName = "";
                else
                    AccountName = _SelectTradingAccount.AccountName;
            }
        }

        private int _selectAccountIndex = -1;
        public int SelectAccountIndex
        {
            get { return _selectAccountIndex; }
            set
            {
                if (_selectAccountIndex == value)
                    return;
                // The index is stored first, and the dependent account and currency values are
                // derived from it afterwards, so bindings see the new index before those changes.
                // For example, index 2 resolves ListAccount[2].Tag; the index -1 clears the
                // account.
                SetProperty(ref _selectAccountIndex, value);
                if (SelectAccountIndex >= 0)
                {
                    var item = ListAccount[SelectAccountIndex];
                    SelectTradingAccount = item.Tag as TradingAccount;
                }
                else
                    SelectTradingAccount = null;

                // The currency list is kept across accounts, and only the selection is reset here.
                // Because the new account is already set, the index setter may read that account's
                // stored currency, which the next line then clears before it is read again below.
                SelectCurrencyToClientIndex = -1;
                SelectCurrencyToClient = null;
                if (SelectTradingAccount != null)
                {
                    //先记住设置
                    SelectCurrencyToClient = Util.ReadString(RealtimeFundView.user_setting_section, SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId, null, RealtimeFundView.user_setting_file);
                    // The last chosen account is remembered on the view, so OnAccountUpdate can
                    // match it by BrokerId-AccountId after the list is rebuilt.
                    view.m_accMask = SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId;
                }
                //如果未知的，默认设置为本货币
                if (string.IsNullOrEmpty(SelectCurrencyToClient) && ListCurrencyToClient.Count > 0 && ListCurrencyToClient[0].Tag.ToString() == "BaseCurrency")
                    SelectCurrencyToClientIndex = 0;
            }
        }

        /// <summary>
        /// The Tag of each item is a currency code string. ShowRealtimeFundData adds the codes as
        /// margins arrive and always inserts "BaseCurrency" at index 0, which the defaulting checks
        /// rely on.
        /// </summary>
        private ObservableCollection<ComboBoxItem> _listCurrencyToClient = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListCurrencyToClient
        {
            get { return _listCurrencyToClient; }
            set
            {
                if (_listCurrencyToClient == value)
                    return;
                SetProperty(ref _listCurrencyToClient, value);
            }
        }
        /// <summary>
        /// This currency code is what ShowRealtimeFundData compares against
        /// margin.CurrencyToClient; while it is null or empty, margins in every currency are shown.
        /// </summary>
        private string _SelectCurrencyToClient;
        public string SelectCurrencyToClient
        {
            get { return _SelectCurrencyToClient; }
            set
            {
                if (_SelectCurrencyToClient == value)
                    return;
                SetProperty(ref _SelectCurrencyToClient, value);
            }
        }
        private int _selectCurrencyToClientIndex = -1;
        public int SelectCurrencyToClientIndex
        {
            get { return _selectCurrencyToClientIndex; }
            set
            {
                if (_selectCurrencyToClientIndex == value)
                    return;
                // Example: index 1 with Tag "USD" sets SelectCurrencyToClient to "USD", and with
                // an account selected it saves "USD" under that account's BrokerId-AccountId key.
                SetProperty(ref _selectCurrencyToClientIndex, value);
                if (SelectCurrencyToClientIndex >= 0)
                {
                    var item = ListCurrencyToClient[SelectCurrencyToClientIndex];
                    SelectCurrencyToClient = item.Tag.ToString();
                }
                else
                    SelectCurrencyToClient = null;

                // Nothing is written for a null currency, so clearing the selection never erases
                // an account's saved choice.
                if (SelectTradingAccount != null && SelectCurrencyToClient != null)
                    Util.WriteString(RealtimeFundView.user_setting_section, SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId, SelectCurrencyToClient, RealtimeFundView.user_setting_file);

                //如果这个账户还没有货币设置，展示地方对情况下，将当前货币同步过来
                if (SelectCurrencyToClient == null && SelectTradingAccount != null)
                {
                    SelectCurrencyToClient = Util.ReadString(RealtimeFundView.user_setting_section, SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId, null, RealtimeFundView.user_setting_file);
                }
            }
        }


        //账户本货币下的相关参数
        #region
        private string _strEndingBalance;
        /// <summary>
        /// These backing fields hold display text: numbers formatted by ShowRealtimeFundData, the
        /// raw value when parsing fails (for some fields), or "-" after ClearShowRealtimeFundData.
        /// </summary>
        private string _strGrossPL;
        private string _strFloatProfitByTrade;
        private string _strFloatProfitByDate;
        private string _strCommissions;
        private string _strEstCommission;
        private string _strFrozenCommission;
        private string _strOptionPremium;
        private string _strCurrMargin;
        private string _strFrozenMargin;
        private string _strDeposit;
        private string _strWithdraw;
        private string _strExcessEquity;
        private string _strTotalEquity;
        /// <summary>
        /// Holds a percentage with two decimals and a "%" suffix, not a plain amount like its
        /// siblings.
        /// </summary>
        private string _strRisk;
        private string _strMarketPremium;
        private string _strGrossOptionPL;
        private string _strOptionPremiumCoin;
        private string _strFrozenCash;
        private string _strCurrencyToClient;
        private string _strPnL;
        private string _strTdBSPnL;
        private string _strTheoMktVal;
        private string _strTheoMktValEquity;

        //上月结存
        public string StrEndingBalance
        {
            get { return _strEndingBalance; }
            set
            {
                SetProperty(ref _strEndingBalance, value);
            }
        }
        public string StrGrossPL
        {
            get { return _strGrossPL; }
            set
            {
                SetProperty(ref _strGrossPL, value);
            }
        }
        public string StrFloatProfitByTrade
        {
            get { return _strFloatProfitByTrade; }
            set
            {
                SetProperty(ref _strFloatProfitByTrade, value);
            }
        }
        public string StrFloatProfitByDate
        {
            get { return _strFloatProfitByDate; }
            set
            {
                SetProperty(ref _strFloatProfitByDate, value);
            }
        }
        public string StrCommissions
        {
            get { return _strCommissions; }
            set
            {
                SetProperty(ref _strCommissions, value);
            }
        }
        public string StrEstCommission
        {
            get { return _strEstCommission; }
            set
            {
                SetProperty(ref _strEstCommission, value);
            }
        }
        public string StrFrozenCommission
        {
            get { return _strFrozenCommission; }
            set
            {
                SetProperty(ref _strFrozenCommission, value);
            }
        }
        public string StrOptionPremium
        {
            get { return _strOptionPremium; }
            set
            {
                SetProperty(ref _strOptionPremium, value);
            }
        }

        public string StrCurrMargin
        {
            get { return _strCurrMargin; }
            set
            {
                SetProperty(ref _strCurrMargin, value);
            }
        }
        public string StrFrozenMargin
        {
            get { return _strFrozenMargin; }
            set
            {
                SetProperty(ref _strFrozenMargin, value);
            }
        }
        public string StrDeposit
        {
            get { return _strDeposit; }
            set
            {
                SetProperty(ref _strDeposit, value);
            }
        }
        public string StrWithdraw
        {
            get { return _strWithdraw; }
            set
            {
                SetProperty(ref _strWithdraw, value);
            }
        }
        public string StrExcessEquity
        {
            get { return _strExcessEquity; }
            set
            {
                SetProperty(ref _strExcessEquity, value);
            }
        }
        public string StrTotalEquity
        {
            get { return _strTotalEquity; }
            set
            {
                SetProperty(ref _strTotalEquity, value);
            }
        }

        public string StrRisk
        {
            get { return _strRisk; }
            set
            {
                SetProperty(ref _strRisk, value);
            }
        }

        //期权市值
        public string StrMarketPremium
        {
            get { return _strMarketPremium; }
            set
            {
                SetProperty(ref _strMarketPremium, value);
            }
        }

        //毛期权盈亏
        public string StrGrossOptionPL
        {
            get { return _strGrossOptionPL; }
            set
            {
                SetProperty(ref _strGrossOptionPL, value);
            }
        }

        public string StrOptionPremiumCoin
        {
            get { return _strOptionPremiumCoin; }
            set
            {
                SetProperty(ref _strOptionPremiumCoin, value);
            }
        }

        //冻结资金
        public string StrFrozenCash
        {
            get { return _strFrozenCash; }
            set
            {
                SetProperty(ref _strFrozenCash, value);
            }
        }

        public string StrCurrencyToClient
        {
            get { return _strCurrencyToClient; }
            set
            {
                SetProperty(ref _strCurrencyToClient, value);
            }
        }

        //总盈亏
        public string StrPnL
        {
            get { return _strPnL; }
            set
            {
                SetProperty(ref _strPnL, value);
            }
        }

        //平仓盈亏
        public string StrTdBSPnL
        {
            get { return _strTdBSPnL; }
            set
            {
                SetProperty(ref _strTdBSPnL, value);
            }
        }

        //理论市值
        public string StrTheoMktVal
        {
            get { return _strTheoMktVal; }
            set
            {
                SetProperty(ref _strTheoMktVal, value);
            }
        }
        public string StrTheoMktValEquity
        {
            get { return _strTheoMktValEquity; }
            set
            {
                SetProperty(ref _strTheoMktValEquity, value);
            }
        }

        #endregion

        //账户盈亏逐笔的上下箭头
        private Visibility _vbShowFloatProfitByTradeUpPath;
        /// <summary>
        /// Each signed figure (profit by trade, profit by date, total equity) has an up path, a
        /// down path and a brush. ShowRealtimeFundData sets the three together: both paths
        /// collapsed and the OM_FG_Par brush for zero, only one path visible otherwise.
        /// </summary>
        public Visibility vbShowFloatProfitByTradeUpPath
        {
            get { return _vbShowFloatProfitByTradeUpPath; }
            set
            {
                SetProperty(ref _vbShowFloatProfitByTradeUpPath, value);
            }
        }

        private Visibility _vbShowFloatProfitByTradeDownpPath;
        public Visibility vbShowFloatProfitByTradeDownPath
        {
            get { return _vbShowFloatProfitByTradeDownpPath; }
            set
            {
                SetProperty(ref _vbShowFloatProfitByTradeDownpPath, value);
            }
        }

        private Brush _bsFloatProfitByTradeFGColor;
        public Brush bsFloatProfitByTradeFGColor
        {
            get { return _bsFloatProfitByTradeFGColor; }
            set
            {
                SetProperty(ref _bsFloatProfitByTradeFGColor, value);
            }
        }


        //账户盈亏按日的上下箭头
        private Visibility _vbShowFloatProfitByDateUpPath;
        public Visibility vbShowFloatProfitByDateUpPath
        {
            get { return _vbShowFloatProfitByDateUpPath; }
            set
            {
                SetProperty(ref _vbShowFloatProfitByDateUpPath, value);
            }
        }

        private Visibility _vbShowFloatProfitByDateDownpPath;
        public Visibility vbShowFloatProfitByDateDownPath
        {
            get { return _vbShowFloatProfitByDateDownpPath; }
            set
            {
                SetProperty(ref _vbShowFloatProfitByDateDownpPath, value);
            }
        }

        private Brush _bsFloatProfitByDateFGColor;
        public Brush bsFloatProfitByDateFGColor
        {
            get { return _bsFloatProfitByDateFGColor; }
            set
            {
                SetProperty(ref _bsFloatProfitByDateFGColor, value);
            }
        }

        //账户可用资金的上下箭头
        private Visibility _vbShowTotalEquityUpPath;
        public Visibility vbShowTotalEquityUpPath
        {
            get { return _vbShowTotalEquityUpPath; }
            set
            {
                SetProperty(ref _vbShowTotalEquityUpPath, value);
            }
        }

        private Visibility _vbShowTotalEquityDownPathh;
        public Visibility vbShowTotalEquityDownPath
        {
            get { return _vbShowTotalEquityDownPathh; }
            set
            {
                SetProperty(ref _vbShowTotalEquityDownPathh, value);
            }
        }

        private Brush _bsTotalEquityFGColor;
        public Brush bsTotalEquityFGColor
        {
            get { return _bsTotalEquityFGColor; }
            set
            {
                SetProperty(ref _bsTotalEquityFGColor, value);
            }
        }

        #region 用户程序配置   
        private int _AutoRefreshTime;
        /// <summary>
        /// A change republishes the interval through SetAutoRefreshMargin, while assigning the same
        /// value publishes nothing.
        /// </summary>
        public int AutoRefreshTime
        {
            get { return _AutoRefreshTime; }
            set
            {
                if (_AutoRefreshTime == value)
                    return;
                SetProperty(ref _AutoRefreshTime, value);
                SetAutoRefreshMargin();
            }
        }

        #endregion


        /// <summary>Made by RealtimeFundView.xaml's DataContext, with the module's order service.</summary>
        public RealtimeFundViewModel() : this(RealtimeFundModule._orderService) { }

        /// <summary>
        /// The services are not stored here; the fields are filled later by SetServiceEvents.
        /// </summary>
        public RealtimeFundViewModel(IOrderService orderServices)
        {
        }

        #region 账户事件
        public void SetServiceEvents()
        {
            try
            {
                // The fields are copied from the module's services at subscribe time, so calls
                // made before this one find them null, and the catch below traces the failure.
                _orderServices = RealtimeFundModule._orderService;
                _quoteService = RealtimeFundModule._quoteService;
                _gobalSetting = RealtimeFundModule._gobalSetting;

                // Pushed margins come in through OnBalanceMargin from here on, until
                // UnSetServiceEvents removes the same handler.
                RealtimeFundModule._orderService.OnBalanceMargin += this.OnBalanceMargin;  //更新Margin
                IsSetServiceEvents = true;
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }
        public void UnSetServiceEvents()
        {
            try
            {
                // The handler must be the same instance method that SetServiceEvents added, or the
                // removal has no effect.
                RealtimeFundModule._orderService.OnBalanceMargin -= this.OnBalanceMargin;//更新Margin
                IsSetServiceEvents = false;
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }

        private void OnBalanceMargin(BalanceMargin margin, string arg2, bool isLast)
        {
            try
            {
                // Only margins whose MarginDataType number equals Mode are shown. The one
                // exception is Mode 1: a type-0 margin passes once after GetRealtimeFundData sets
                // the flag, and clearing the flag makes the next type-0 margin drop again.
                if ((int)margin.MarginDataType != Mode)
                {
                    if (Mode == 1 && margin.MarginDataType == 0 && bNeedUpdateRealTimeDataOnce)
                    {
                        bNeedUpdateRealTimeDataOnce = false;
                    }
                    else
                    {
                        return;
                    }
                }
                // Pushed margins can belong to any account, so only those for the account copied
                // by ChangeTradingAccount are shown.
                if (_BrokerID != margin.BrokerID || _AccountId != margin.AccountID) //别的帐号的信息
                {
                    return;
                }
                ShowRealtimeFundData(margin);
                // After an ActualData margin is shown, further pushes are ignored until
                // SetServiceEvents is called again.
                if (margin.MarginDataType == MarginDataType.ActualData && IsSetServiceEvents)
                {
                    //只有收到实时数据查询数据，才会取消实时数据更新功能
                    UnSetServiceEvents();
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }
        #endregion

        #region 查询
        /// <summary>
        /// 查询操作
        /// </summary>
        /// <param name="state"></param>
        public void SearchRealtimeFund(object state)
        {
            // The object parameter lets this method be used as a callback; it is ignored. The
            // result goes to OnQueryCompleted, which, unlike OnBalanceMargin, does not check the
            // data type against Mode.
            _orderServices.QueryMargin(_BrokerID, _AccountId, "", OnQueryCompleted);
        }

        private void OnQueryCompleted(BalanceMargin margin)
        {
            try
            {
                // The account may have changed while the query was pending, so a result for the
                // old account is dropped.
                if (_BrokerID != margin.BrokerID || _AccountId != margin.AccountID)
                {
                    return;
                }
                ShowRealtimeFundData(margin);
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }


        #endregion



        //设置自动刷新间隔
        #region 自动刷新间隔
        public void SetAutoRefreshMargin()
        {
            try
            {
                // The entry is logged before publishing, so the log shows the interval even if the
                // publish below throws.
                commonLogs.Debug(this, "[SetAutoRefreshTimer] AutoRefreshTime=" + AutoRefreshTime.ToString());

                // The message is compact JSON; for example, AutoRefreshTime 5 becomes
                // {"Interval":5}.
                string str = new Newtonsoft.Json.Linq.JObject { ["Interval"] = AutoRefreshTime }.ToString(Newtonsoft.Json.Formatting.None, null);
                // The interval is sent over the quote service topic rather than driving a local
                // timer; _quoteService is null until SetServiceEvents runs, and that failure lands
                // in the catch below.
                _quoteService.TopicPublish("AUTO_QUERYMARGIN", 0, str);
                commonLogs.Debug(this, "[SetAutoRefreshMargin] TopicPublish AUTO_QUERYMARGIN " + str);
            }
            catch (Exception exc)
            {
                commonLogs.Error(this, exc);
            }
        }
        #endregion
        private void ShowRealtimeFundData(BalanceMargin margin)
        {
            // The format is chosen from the global setting's string form: "Integer" gives N0
            // (1234.5 shows as 1,235), "N2" gives N2, and anything else, or no setting, keeps N
            // with the culture's default decimals.
            string strFormat = "N"; //通用格式
            if (_gobalSetting != null)  //若没有登录，为空
            {
                if (_gobalSetting.MarginIsIntegerType.ToString() == "Integer")
                {
                    strFormat = "N0";
                }
                else if (_gobalSetting.MarginIsIntegerType.ToString() == "N2")
                {
                    strFormat = "N2";
                }
            }

            // The currency list is bound to the UI, so it is changed on the dispatcher thread.
            // BeginInvoke queues the work and returns at once, so the code after this block runs
            // before the queued update.
            view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                if (!string.IsNullOrEmpty(margin.CurrencyToClient))
                {
                    //检查下拉列表是否存在该币种
                    var bExist = false;
                    // The list is searched by Tag, not by shown text, because the BaseCurrency
                    // entry's text adds a resource label and the system currency.
                    foreach (ComboBoxItem item in ListCurrencyToClient)
                    {
                        if (item.Tag.ToString() == margin.CurrencyToClient)
                        {
                            bExist = true;
                            break;
                        }
                    }
                    if (!bExist)
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        if (margin.CurrencyToClient == "BaseCurrency")
                            item.Content = I4Framework.Func.GetResource("RealtimeFund." + margin.CurrencyToClient, margin.CurrencyToClient).ToString() + "(" + margin.CurrencyToSystem + ")";
                        else
                            item.Content = margin.CurrencyToClient;
                        item.Tag = margin.CurrencyToClient;
                        //list头
                        if (margin.CurrencyToClient == "BaseCurrency")
                        {
                            // BaseCurrency goes first so that index 0 can serve as the default;
                            // the default is only taken when no currency is selected.
                            ListCurrencyToClient.Insert(0, item);
                            //如果未知的，默认设置为本货币
                            if (string.IsNullOrEmpty(SelectCurrencyToClient))
                                SelectCurrencyToClientIndex = 0;
                        }
                        else
                        {
                            ListCurrencyToClient.Add(item);
                        }
                    }

                    //界面显示对应的币种数据
                    if (!string.IsNullOrEmpty(SelectCurrencyToClient) && ListCurrencyToClient.Count > 0)
                    {
                        // The saved currency may have been set before its item existed; finding it
                        // here restores the combo box index, and the index setter saves it again.
                        foreach (ComboBoxItem item in ListCurrencyToClient)
                        {
                            if (item.Tag.ToString() == SelectCurrencyToClient)
                            {
                                var nSelectCurrencyToClientIndex = ListCurrencyToClient.IndexOf(item);
                                SelectCurrencyToClientIndex = nSelectCurrencyToClientIndex;
                                break;
                            }
                        }
                    }
                }
            }));

            // This check runs on the calling thread with the current selection, not the one set by
            // the queued block. A margin in another currency is dropped after its code is added to
            // the list; with no currency selected, every margin is shown.
            if (!string.IsNullOrEmpty(SelectCurrencyToClient) && SelectCurrencyToClient != margin.CurrencyToClient)
            {
                return;
            }
            decimal dData;
            // EndingBalance and GrossPL fall back to the raw text when it is not a decimal, while
            // most other fields keep their previous value instead.
            if (decimal.TryParse(margin.EndingBalance, out dData))
            {
                StrEndingBalance = dData.ToString(strFormat);
            }
            else
            {
                StrEndingBalance = margin.EndingBalance;
            }
            if (decimal.TryParse(margin.GrossPL, out dData))
            {
                StrGrossPL = dData.ToString(strFormat);
            }
            else
            {
                StrGrossPL = margin.GrossPL;
            }
            // An unparsable profit leaves the text, the arrows and the brush as they were.
            // Example: -12.5 shows the down path and the OM_FG_Down brush.
            if (decimal.TryParse(margin.FloatProfitByTrade, out dData))
            {
                StrFloatProfitByTrade = dData.ToString(strFormat);

                //设置上下箭头
                if (dData == decimal.Zero)
                {
                    vbShowFloatProfitByTradeUpPath = Visibility.Collapsed;
                    vbShowFloatProfitByTradeDownPath = Visibility.Collapsed;
                    bsFloatProfitByTradeFGColor = I4Framework.Func.GetResource("OM_FG_Par") as SolidColorBrush;
                }
                else if (dData > decimal.Zero)
                {
                    vbShowFloatProfitByTradeUpPath = Visibility.Visible;
                    vbShowFloatProfitByTradeDownPath = Visibility.Collapsed;
                    bsFloatProfitByTradeFGColor = I4Framework.Func.GetResource("OM_FG_Up") as SolidColorBrush;

                }
                else
                {
                    vbShowFloatProfitByTradeUpPath = Visibility.Collapsed;
                    vbShowFloatProfitByTradeDownPath = Visibility.Visible;
                    bsFloatProfitByTradeFGColor = I4Framework.Func.GetResource("OM_FG_Down") as SolidColorBrush;
                }
            }
            if (decimal.TryParse(margin.FloatProfitByDate, out dData))
            {
                StrFloatProfitByDate = dData.ToString(strFormat);

                //设置上下箭头
                if (dData == decimal.Zero)
                {
                    vbShowFloatProfitByDateUpPath = Visibility.Collapsed;
                    vbShowFloatProfitByDateDownPath = Visibility.Collapsed;
                    bsFloatProfitByDateFGColor = I4Framework.Func.GetResource("OM_FG_Par") as SolidColorBrush;
                }
                else if (dData > decimal.Zero)
                {
                    vbShowFloatProfitByDateUpPath = Visibility.Visible;
                    vbShowFloatProfitByDateDownPath = Visibility.Collapsed;
                    bsFloatProfitByDateFGColor = I4Framework.Func.GetResource("OM_FG_Up") as SolidColorBrush;

                }
                else
                {
                    vbShowFloatProfitByDateUpPath = Visibility.Collapsed;
                    vbShowFloatProfitByDateDownPath = Visibility.Visible;
                    bsFloatProfitByDateFGColor = I4Framework.Func.GetResource("OM_FG_Down") as SolidColorBrush;
                }
            }
            // With no else branch, an unparsable commission keeps the last shown value, or "-"
            // after a clear.
            if (decimal.TryParse(margin.Commissions, out dData))
            {
                StrCommissions = dData.ToString(strFormat);
            }

            if (decimal.TryParse(margin.EstCommission, out dData))
            {
                StrEstCommission = dData.ToString(strFormat);
            }

            if (decimal.TryParse(margin.FrozenCommission, out dData))
            {
                StrFrozenCommission = dData.ToString(strFormat);
            }
            if (decimal.TryParse(margin.OptionPremium, out dData))
            {
                StrOptionPremium = dData.ToString(strFormat);
            }

            if (decimal.TryParse(margin.CurrMargin, out dData))
            {
                StrCurrMargin = dData.ToString(strFormat);
            }

            if (decimal.TryParse(margin.FrozenMargin, out dData))
            {
                StrFrozenMargin = dData.ToString(strFormat);
            }

            if (decimal.TryParse(margin.Deposit, out dData))
            {
                StrDeposit = dData.ToString(strFormat);
            }
            if (decimal.TryParse(margin.Withdraw, out dData))
            {
                StrWithdraw = dData.ToString(strFormat);
            }

            if (decimal.TryParse(margin.ExcessEquity, out dData))
            {
                StrExcessEquity = dData.ToString(strFormat);
            }

            if (decimal.TryParse(margin.TotalEquity, out dData))
            {
                StrTotalEquity = dData.ToString(strFormat);

                //设置上下箭头
                if (dData == decimal.Zero)
                {
                    vbShowTotalEquityUpPath = Visibility.Collapsed;
                    vbShowTotalEquityDownPath = Visibility.Collapsed;
                    bsTotalEquityFGColor = I4Framework.Func.GetResource("OM_FG_Par") as SolidColorBrush;
                }
                else if (dData > decimal.Zero)
                {
                    vbShowTotalEquityUpPath = Visibility.Visible;
                    vbShowTotalEquityDownPath = Visibility.Collapsed;
                    bsTotalEquityFGColor = I4Framework.Func.GetResource("OM_FG_Up") as SolidColorBrush;

                }
                else
                {
                    vbShowTotalEquityUpPath = Visibility.Collapsed;
                    vbShowTotalEquityDownPath = Visibility.Visible;
                    bsTotalEquityFGColor = I4Framework.Func.GetResource("OM_FG_Down") as SolidColorBrush;
                }
            }

            //风险度
            if (decimal.TryParse(margin.RiskRate, out dData))
            {
                // RiskRate is a fraction: 0.1234 times 100 is 12.34, which is passed through
                // Util.Normalize and then shown as "12.34%" when Normalize leaves it unchanged.
                // Unparsable text is shown as given.
                StrRisk = (Util.Normalize(dData * 100)).ToString("F2") + "%"; ;
            }
            else
            {
                StrRisk = margin.RiskRate;
            }

            //期权市值
            if (decimal.TryParse(margin.MarketPremium, out dData))
            {
                StrMarketPremium = dData.ToString(strFormat);
            }

            //毛期权盈亏
            if (decimal.TryParse(margin.GrossOptionPL, out dData))
            {
                StrGrossOptionPL = dData.ToString(strFormat);
            }

            if (decimal.TryParse(margin.OptionPremiumCoin, out dData))
            {
                StrOptionPremiumCoin = dData.ToString(strFormat);
            }

            //冻结资金
            if (decimal.TryParse(margin.FrozenCash, out dData))
            {
                StrFrozenCash = dData.ToString(strFormat);
            }

            //总盈亏
            if (decimal.TryParse(margin.PnL, out dData))
            {
                StrPnL = dData.ToString(strFormat);
            }

            //平仓盈亏
            if (decimal.TryParse(margin.TdBSPnL, out dData))
            {
                StrTdBSPnL = dData.ToString(strFormat);
            }

            //理论市值
            if (decimal.TryParse(margin.TheoMktVal, out dData))
            {
                StrTheoMktVal = dData.ToString(strFormat);
            }

            //理论市值
            if (decimal.TryParse(margin.TheoMktValEquity, out dData))
            {
                StrTheoMktValEquity = dData.ToString(strFormat);
            }
        }

        //clear data
        public void ClearShowRealtimeFundData()
        {
            // Clearing the display also stops pushed updates, so a late event cannot refill the
            // figures just reset.
            if (IsSetServiceEvents)
            {
                UnSetServiceEvents();
            }
            // "-" marks a value not yet received. The arrows are hidden and the brushes set to
            // OM_FG_Par, the same state ShowRealtimeFundData uses for zero.
            StrEndingBalance = "-";
            StrGrossPL = "-";

            vbShowFloatProfitByTradeUpPath = Visibility.Collapsed;
            vbShowFloatProfitByTradeDownPath = Visibility.Collapsed;
            bsFloatProfitByTradeFGColor = I4Framework.Func.GetResource("OM_FG_Par") as SolidColorBrush;
            StrFloatProfitByTrade = "-";

            vbShowFloatProfitByDateUpPath = Visibility.Collapsed;
            vbShowFloatProfitByDateDownPath = Visibility.Collapsed;
            bsFloatProfitByDateFGColor = I4Framework.Func.GetResource("OM_FG_Par") as SolidColorBrush;


            StrFloatProfitByDate = "-";
            StrCommissions = "-";

            StrEstCommission = "-";
            StrFrozenCommission = "-";

            StrOptionPremium = "-";

            StrCurrMargin = "-";
            StrFrozenMargin = "-";

            StrDeposit = "-";
            StrWithdraw = "-";

            StrExcessEquity = "-";
            StrTotalEquity = "-";

            vbShowTotalEquityUpPath = Visibility.Collapsed;
            vbShowTotalEquityDownPath = Visibility.Collapsed;
            bsTotalEquityFGColor = I4Framework.Func.GetResource("OM_FG_Par") as SolidColorBrush;
            StrRisk = "-";

            StrMarketPremium = "-";
            StrGrossOptionPL = "-";
            StrOptionPremiumCoin = "-";

            StrFrozenCash = "-";
            StrPnL = "-";
            StrTdBSPnL = "-";
            StrTheoMktVal = "-";
            StrTheoMktValEquity = "-";
        }


        public void OnAccountUpdate()
        {
            try
            {
                // The selection is reset before the list is replaced, so the index setter never
                // reads an index from the old list against the new one.
                SelectAccountIndex = -1;
                ListAccount = new ObservableCollection<ComboBoxItem>();
                foreach (var item in _orderServices.GetTradingAccount())
                {
                    // Group accounts are left out; only single trading accounts are listed.
                    if (item.AccountGroupType != AccountGroupType.GroupAccount)
                    {
                        string strAccountMask = item.BrokerId + "-" + item.AccountId;
                        string strAccountName = item.DisplayName;
                        bool bExist = false;
                        // Accounts are de-duplicated by display name, so a second account with the
                        // same DisplayName is not listed, even if its broker or account id
                        // differs.
                        foreach (ComboBoxItem itm in ListAccount)
                        {
                            if (itm.Content.ToString() == strAccountName)
                            {
                                bExist = true;
                                break;
                            }
                        }
                        if (!bExist)
                        {
                            ComboBoxItem add_item = new ComboBoxItem();
                            add_item.Tag = item;
                            add_item.Content = strAccountName;
                            ListAccount.Add(add_item);

                            // The account remembered on the view is reselected as soon as it is
                            // added; the setter then loads that account's saved currency.
                            if (!string.IsNullOrEmpty(view.m_accMask) && view.m_accMask == strAccountMask)
                            {
                                SelectAccountIndex = ListAccount.IndexOf(add_item);
                            }
                        }
                    }
                }
                //强制存在默认选中一个账户
                if (SelectAccountIndex < 0)
                {
                    // If the remembered account is gone, the first one is selected; with no
                    // accounts at all, the figures are reset to "-" and pushed updates stop.
                    if (ListAccount.Count > 0)
                        SelectAccountIndex = 0;
                    else
                    {
                        SelectAccountIndex = -1;
                        ClearShowRealtimeFundData();
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }

        public void GetRealtimeFundData() //根据配置文件判断
        {
            try
            {
                // Without a selection there is no account to query; _BrokerID/_AccountId may still
                // hold an earlier account, so the index is checked first.
                if (SelectAccountIndex < 0)
                {
                    return;
                }
                if (_BrokerID.Length > 0 && _AccountId.Length > 0) //只有默认账户是空会发生toStr异常
                {
                    {
                        // This one-shot flag lets OnBalanceMargin accept a single type-0 margin
                        // while Mode is 1.
                        bNeedUpdateRealTimeDataOnce = true;
                        // The first query has no callback, so its result arrives only through the
                        // pushed OnBalanceMargin path.
                        _orderServices.QueryMargin(_BrokerID, _AccountId, "");

                        // A background thread repeats the query after 3000 ms with
                        // OnQueryCompleted as the callback, without blocking the caller. The ids
                        // are read when the thread wakes, so a switch made during the wait queries
                        // the new account.
                        new Thread(() =>
                        {
                            //若偶存在其他账户，防止间隔时间太短，导致其他Com端收不到
                            Thread.Sleep(3000);
                            // The ids are checked again because they may have been cleared during
                            // the sleep.
                            if (_BrokerID.Length > 0 && _AccountId.Length > 0) //只有默认账户是空会发生toStr异常
                            {
                                _orderServices.QueryMargin(_BrokerID, _AccountId, "", OnQueryCompleted);
                            }
                        }).Start();
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.Message + Environment.NewLine + exc.StackTrace);
            }

        }

        public void ChangeTradingAccount() //账户改变时发生
        {
            try
            {
                // With SelectAccountIndex at -1 the indexer throws, the catch traces it, and both
                // ids keep their previous values.
                var trading_account = ListAccount[SelectAccountIndex].Tag as TradingAccount;

                // These two ids are the only ones the margin handlers and queries use;
                // SelectTradingAccount does not change them.
                _AccountId = trading_account.AccountId;
                _BrokerID = trading_account.BrokerId;
            }
            catch (System.Exception exc)
            {
                Trace.WriteLine(exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }

        /// <summary>
        /// Set by GetRealtimeFundData and cleared by OnBalanceMargin, which run on different
        /// threads, so it lets exactly one type-0 margin through per query.
        /// </summary>
        bool bNeedUpdateRealTimeDataOnce;
    }
}
