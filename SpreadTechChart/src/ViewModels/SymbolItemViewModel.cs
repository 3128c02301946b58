/*
 * Holds the order settings for one symbol shown in a SymbolItemView: the symbol and its name, the
 * trading accounts that can trade it, the chosen account and the chosen position effect. Setting
 * Symbol looks up its name and rebuilds the account list through SetAccount. SetAccount first
 * turns BrokerAcc into TradingAccount through SetTradingAccount so that the earlier account can be
 * picked again. Changes to TradingAccount and PositionEffectIndex are pushed to the view's parent,
 * so the view must be set before those setters run.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Prism.Mvvm;
using SpreadTechChart.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace SpreadTechChart.ViewModels
{
    public class SymbolItemViewModel : BindableBase
    {
        #region Fields
        /// <summary>
        /// Reached by the setters and by SetTradingAccount to tell the parent about changed
        /// selections.
        /// </summary>
        public SymbolItemView view = null;

        // 記錄用戶的操作 當換商品的時候兩邊帳號設定商品會用到
        int _TradingAccountIndex;                // 選的帳號		        
        int _PositionEffectIndex;               // 開平倉	

        #region 下單要用到
        public string _BrokerAcc;        // 選的帳號
        
        private ObservableCollection<ComboBoxItem> _TradingAccountList;  // 此商品有效的交易帳戶 ComboBox                       
        private TradingAccount _TradingAccount;                         // 選的帳號		    

        private string _ID;                                             // 數字
        private string _Symbol;                                         // 商品
        private string _SymbolName;                                     // 商品名稱
        #endregion

        private readonly ISymbolInfoService SymbolInfoService = SpreadTechChartModule.SymbolInfoService;
        private readonly IOrderService OrderService = SpreadTechChartModule.OrderService;

        //讓ObservCollect能滿足多執行緒更新(一定要加)
        private readonly object uiThreadLockObject_Account = new object();

        #endregion
        public SymbolItemViewModel(SymbolItemView v)
        {
            view = v;
            TradingAccountList = new ObservableCollection<ComboBoxItem>();
            // Registering the lock lets WPF bindings accept changes to the list made from threads
            // other than the UI thread.
            BindingOperations.EnableCollectionSynchronization(TradingAccountList, uiThreadLockObject_Account);
        }

        #region 屬性
        public ObservableCollection<ComboBoxItem> TradingAccountList
        {
            get { return _TradingAccountList; }
            set
            {
                if (_TradingAccountList == value)
                    return;
                SetProperty(ref _TradingAccountList, value, nameof(TradingAccountList));
            }
        }

        public int TradingAccountIndex
        {
            get { return _TradingAccountIndex; }
            set { SetProperty(ref _TradingAccountIndex, value, nameof(TradingAccountIndex)); }
        }

        public int PositionEffectIndex
        {
            get { return _PositionEffectIndex; }
            set
            {
                SetProperty(ref _PositionEffectIndex, value, nameof(PositionEffectIndex));
                // The parent is told even when SetProperty finds the value unchanged, because this
                // call does not depend on its result.
                view.parent.SetSelectedPositionEffectForAllSpread();
            }
        }

        public string BrokerAcc
        {
            get { return _BrokerAcc; }
            set
            {
                SetProperty(ref _BrokerAcc, value, nameof(BrokerAcc));
                // Each new broker account string is turned straight away into a TradingAccount
                // object.
                SetTradingAccount();
            }
        }        

        public TradingAccount TradingAccount
        {
            get { return _TradingAccount; }
            set
            {
                SetProperty(ref _TradingAccount, value, nameof(TradingAccount));
                view.parent.SetSelectedAccountForAllSpread();
            }
        }

        public string ID
        {
            get { return _ID; }
            set { SetProperty(ref _ID, value, nameof(ID)); }
        }

        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                SetProperty(ref _Symbol, value, nameof(Symbol));
                SymbolName = TCoreAPI.Util.GetSymbolName(Symbol);
                // The name is looked up before the account list is rebuilt. An empty symbol still
                // gets a name, but SetAccount returns without touching the list.
                SetAccount();
            }
        }

        public string SymbolName
        {
            get { return _SymbolName; }
            set { SetProperty(ref _SymbolName, value, nameof(SymbolName)); }
        }
        #endregion

        public void SetTradingAccount()
        {
            // 抓以前存起來的帳號
            if (string.IsNullOrEmpty(BrokerAcc) == false)
            {
                // An account that is not found leaves TradingAccount as it was, and the parent is
                // not asked to refresh.
                var account = SpreadTechChartModule.AccountService.GetTradingAccount(BrokerAcc);
                if (account != null)
                {
                    // Going through the property, not the field, also makes the parent apply the
                    // account to all its spreads before GetSpreadAccount runs.
                    TradingAccount = account;         // 記住得設定帳號的值
                    view.parent.GetSpreadAccount();
                }
            }
        }

        public void SetAccount()
        {
            if (string.IsNullOrEmpty(Symbol))
                return;

            // The index is set to -1, meaning no selection, before clearing so that the combo box
            // never points at a removed item.
            TradingAccountIndex = -1;
            TradingAccountList.Clear();

            // This runs before the list is built so that TradingAccount already matches BrokerAcc
            // when the loop looks for the earlier account.
            SetTradingAccount();

            // With no symbol info, every non-DataFeed account is listed and no earlier account is
            // selected.
            SymbolInfoBase symbol = SymbolInfoService.GetSymbolInfo(Symbol);
            var tradingAccounts = OrderService.GetTradingAccount();

            foreach (var ta in tradingAccounts)
            {
                switch (ta.AccountGroupType)
                {
                    case AccountGroupType.DataFeed:     // 行情帳號不計入
                        continue;
                
                    default: // 交易帳號
                        if (symbol == null)
                        {
                            ComboBoxItem item = new ComboBoxItem();
                            item.Content = ta.DisplayName;
                            // The tag joins broker and account with a dash, so broker B with
                            // account 7 gives "B-7".
                            item.Tag = ta.BrokerId + "-" + ta.AccountId;
                            TradingAccountList.Add(item);
                        }
                        else if (ta.OrderExchange == symbol.ExchangeInfo.Code || ta.OrderExchange.Split(':').Contains(symbol.ExchangeInfo.Code))
                        {
                            if (ta.SymbolTypeHashSet.Contains(symbol.SymbolType))
                            {
                                ComboBoxItem item = new ComboBoxItem();
                                item.Content = ta.DisplayName;
                                item.Tag = ta.BrokerId + "-" + ta.AccountId;
                                TradingAccountList.Add(item);
                                //記錄前次交易帳號
                                if (TradingAccount != null && TradingAccount.BrokerId == ta.BrokerId && TradingAccount.AccountId == ta.AccountId)
                                    TradingAccountIndex = TradingAccountList.IndexOf(item);
                            }
                        }
                        break;
                }
            }
        }
    }
}
