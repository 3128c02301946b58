/*
 * View model for one symbol row. It holds the selected symbol, quantity, position effect and
 * trading account, and builds the list of accounts allowed to trade that symbol. Setting Symbol
 * computes SymbolName and rebuilds the account list, and setting BrokerAcc resolves a
 * TradingAccount through the account service. Selection changes are pushed to view.parent so the
 * other spread rows stay in step, which is why the constructor must assign view before any of
 * these setters runs.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using FlashOrderBox.ViewModels;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Collections.ObjectModel;

namespace FlashOrderBox.ViewModels
{
    public class SymbolItemViewModel : BindableBase
    {
        #region Variables
        public Views.SymbolItemView view;

        private readonly ISymbolInfoService SymbolInfoService = FlashOrderBoxModule.SymbolInfoService;
        private readonly IOrderService OrderService = FlashOrderBoxModule.OrderService;

        /// <summary>
        /// Lock passed to WPF collection synchronization so TradingAccountList can be changed from
        /// threads other than the UI thread.
        /// </summary>
        private readonly object uiThreadLockObject_Account = new object();
        #endregion


        #region Properties
        private ObservableCollection<ComboBoxItem> _TradingAccountList;
        public ObservableCollection<ComboBoxItem> TradingAccountList
        {
            get => _TradingAccountList;
            set
            {
                if (_TradingAccountList != value)
                {
                    SetProperty(ref _TradingAccountList, value);
                }
            }
        }

        private int _TradingAccountIndex;
        public int TradingAccountIndex
        {
            set => SetProperty(ref _TradingAccountIndex, value); get => _TradingAccountIndex;
        }

        private int _PositionEffectIndex;
        public int PositionEffectIndex
        {
            set
            {
                // The parent is updated on every assignment, even when the value is unchanged,
                // because SetProperty's result is not checked.
                SetProperty(ref _PositionEffectIndex, value);
                view.parent.SetSelectedPositionEffectForAllSpread();
            }
            get => _PositionEffectIndex;
        }

        /// <summary>
        /// for ReOrder
        /// </summary>
        public string _BrokerAcc;

        /// <summary>
        /// BrokerAcc
        /// </summary>
        public string BrokerAcc
        {
            set
            {
                SetProperty(ref _BrokerAcc, value);
                // Setting the broker account resolves the matching TradingAccount immediately.
                SetTradingAccount();
            }
            get => _BrokerAcc;
        }

        private TradingAccount _TradingAccount;
        public TradingAccount TradingAccount
        {
            set
            {
                SetProperty(ref _TradingAccount, value);
                // Each account selection is propagated to all spread rows through the parent view.
                view.parent.SetSelectedAccountForAllSpread();
            }
            get => _TradingAccount;
        }

        private String _ID;
        public String ID
        {
            set => SetProperty(ref _ID, value); get => _ID;
        }
        private String _Symbol;
        public String Symbol
        {
            set
            {
                SetProperty(ref _Symbol, value);
                // 計算 SymbolName
                SymbolName = TCoreAPI.Util.GetSymbolName(Symbol);
                // The account list is rebuilt after the name is set so it matches the new symbol.
                SetAccount();
            }
            get => _Symbol;
        }

        private String _SymbolName;
        public String SymbolName
        {
            set => SetProperty(ref _SymbolName, value);
            get => _SymbolName;
        }

        private Int32 _OrderQty;
        public Int32 OrderQty
        {
            set => SetProperty(ref _OrderQty, value); get => _OrderQty;
        }
        #endregion

        public SymbolItemViewModel(Views.SymbolItemView v)
        {
            view = v;

            TradingAccountList = new ObservableCollection<ComboBoxItem>();
            BindingOperations.EnableCollectionSynchronization(TradingAccountList, uiThreadLockObject_Account);
        }

        public void SetTradingAccount()
        {
            // A null or empty BrokerAcc, or one the service cannot resolve, leaves TradingAccount
            // unchanged.
            if (!String.IsNullOrEmpty(BrokerAcc))
            {
                var account = FlashOrderBoxModule.AccountService.GetTradingAccount(BrokerAcc);
                if (account != null)
                {
                    this.TradingAccount = account;
                    // Runs after the TradingAccount setter has already told the parent to apply
                    // the selection to all spreads.
                    this.view.parent.GetSpreadAccount();
                }
            }
        }

        public void SetAccount()
        {
            if (String.IsNullOrEmpty(Symbol))
            {
                return;
            }

            #region 帳號SymbolType判斷
            // Setting the index to -1 clears the selection before the list is emptied. It stays -1
            // unless the current TradingAccount reappears in the filtered list.
            TradingAccountIndex = -1;
            TradingAccountList.Clear();

            // BrokerAcc is resolved first so the loop below can preselect that account.
            SetTradingAccount();

            var symbolInfo = SymbolInfoService.GetSymbolInfo(Symbol);
            foreach (var account in OrderService.GetTradingAccount())
            {
                // Group accounts are never listed.
                if (account.AccountGroupType == AccountGroupType.Group)
                {
                    continue;
                }

                // Without symbol info, every non-group account is listed but none is preselected.
                if (symbolInfo == null)
                {
                    var item = new ComboBoxItem();
                    item.Content = account.DisplayName;
                    // Tag holds BrokerId and AccountId joined by a hyphen.
                    item.Tag = account.BrokerId + "-" + account.AccountId;

                    TradingAccountList.Add(item);
                }
                else if (account.OrderExchange == symbolInfo.ExchangeInfo.Code || account.OrderExchange.Split(':').Contains(symbolInfo.ExchangeInfo.Code))
                {
                    // The enclosing test accepts the symbol's exchange when it equals
                    // OrderExchange or one of its colon-separated parts, so "A:B" accepts "B". The
                    // account must also support the symbol type.
                    if (account.SymbolTypeHashSet.Contains(symbolInfo.SymbolType) == true)
                    {
                        var item = new ComboBoxItem();
                        item.Content = account.DisplayName;
                        item.Tag = account.BrokerId + "-" + account.AccountId;

                        TradingAccountList.Add(item);

                        // 下面兩個是為了 ReOrder 操作的.
                        if (this.TradingAccount != null && this.TradingAccount.BrokerId == account.BrokerId && this.TradingAccount.AccountId == account.AccountId)
                        {
                            // Matching both BrokerId and AccountId selects the row for the account
                            // resolved from BrokerAcc.
                            TradingAccountIndex = TradingAccountList.IndexOf(item);
                        }
                    }
                }
            }
            #endregion
        }
    }
}
