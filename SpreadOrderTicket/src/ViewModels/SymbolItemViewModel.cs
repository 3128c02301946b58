/*
 * Backs one symbol row of a spread order ticket in WPF. Setting Symbol looks up its display name
 * and rebuilds the list of accounts that can trade it. Setting BrokerAcc resolves a
 * TradingAccount. Changes to the account or to the position effect are passed straight to the
 * parent view through view.parent, so the parent view must be set before these setters run.
 * Account resolution and list building read from module-wide services.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SpreadOrderTicket.Views;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace SpreadOrderTicket.ViewModels
{
    public class SymbolItemViewModel : BindableBase
    {
        public SymbolItemView view;
        private string _Symbol;
        private string _SymbolName;
        private string _BrokerAcc;
        private TradingAccount _TradingAccount;
        private string _ID;
        private int _PositionEffectIndex;
        private readonly IOrderService OrderService = SpreadOrderTicketModule.OrderService;
        private readonly ISymbolInfoService SymbolInfoService = SpreadOrderTicketModule.SymbolInfoService;
        private readonly object uiThreadLockObject_Account = new object();
        public SymbolItemViewModel(SymbolItemView v)
        {
            view = v;
            TradingAccountList = new ObservableCollection<ComboBoxItem>();
            // Registers the lock object so WPF bindings use it when they read this collection
            // while it is changed from another thread.
            BindingOperations.EnableCollectionSynchronization(TradingAccountList, uiThreadLockObject_Account);
        }
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                SetProperty(ref _Symbol, value);
                if (!string.IsNullOrEmpty(_Symbol))
                {
                    var symbolInfo = SpreadOrderTicketModule.SymbolInfoService.GetSymbolInfo(_Symbol);
                    if (symbolInfo != null)
                    {
                        SymbolName = symbolInfo.SymbolName;
                    }
                    else
                    {
                        SymbolName = "";
                    }
                }
                else
                {
                    SymbolName = "";
                }
                // With an empty symbol SetAccount returns at once, so the previous account list
                // and index stay in place.
                SetAccount();
            }
        }
        public string SymbolName
        {
            get { return _SymbolName; }
            set
            {
                SetProperty(ref _SymbolName, value);
            }
        }
        public string BrokerAcc
        {
            get
            {
                return _BrokerAcc;
            }
            set
            {
                SetProperty(ref _BrokerAcc, value);
                // If the lookup returns null, TradingAccount keeps its previous value.
                SetTradingAccount();
            }
        }
        public TradingAccount TradingAccount
        {
            get { return _TradingAccount; }
            set
            {
                SetProperty(ref _TradingAccount, value);
                // Runs on every assignment, even one with an unchanged value, because the result
                // of SetProperty is ignored. SetTradingAccount assigns here first and only then
                // calls GetSpreadAccount.
                view.parent.SetSelectedAccountForAllSpread();
            }
        }
        public string ID
        {
            get { return _ID; }
            set
            {
                SetProperty(ref _ID, value);
            }
        }
        public int PositionEffectIndex
        {
            get { return _PositionEffectIndex; }
            set
            {
                SetProperty(ref _PositionEffectIndex, value);
                view.parent.SetSelectedPositionEffectForAllSpread();
            }
        }
        ObservableCollection<ComboBoxItem> _TradingAccountList;
        public ObservableCollection<ComboBoxItem> TradingAccountList
        {
            get { return _TradingAccountList; }
            set
            {
                if (_TradingAccountList == value) return;
                SetProperty(ref _TradingAccountList, value);
            }
        }
        int _TradingAccountIndex;
        public int TradingAccountIndex
        {
            get { return _TradingAccountIndex; }
            set
            {
                SetProperty(ref _TradingAccountIndex, value);
            }
        }
        public void SetTradingAccount()
        {
            if (!string.IsNullOrEmpty(BrokerAcc))
            {
                TradingAccount tradingAccount = SpreadOrderTicketModule.AccountService.GetTradingAccount(BrokerAcc);
                if (tradingAccount != null)
                {
                    TradingAccount = tradingAccount;
                    view.parent.GetSpreadAccount();
                }
            }
        }
        public void SetAccount()
        {
            if (string.IsNullOrEmpty(Symbol))
            {
                return;
            }
            // Minus one means no selection. It is set before clearing so the index never points at
            // a removed item, and it stays minus one unless a matching account is found below.
            this.TradingAccountIndex = -1;
            this.TradingAccountList.Clear();
            // This refreshes TradingAccount from BrokerAcc before the loop, so the match at the
            // end of the loop compares against the current account.
            SetTradingAccount();
            SymbolInfoBase symbolInfo = SymbolInfoService.GetSymbolInfo(Symbol);
            foreach (TradingAccount t in OrderService.GetTradingAccount())
            {
                // Accounts in the Flow group are never offered.
                if (t.AccountGroupType == AccountGroupType.Flow)
                {
                    continue;
                }
                // With no symbol info there is nothing to filter on, so every remaining account is
                // listed and none is preselected.
                if (symbolInfo == null)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = t.DisplayName;
                    // The tag joins the broker and account ids with a dash. For example, broker
                    // "B1" and account "1002" give "B1-1002".
                    item.Tag = t.BrokerId + "-" + t.AccountId;
                    TradingAccountList.Add(item);
                    continue;
                }
                // OrderExchange may hold one code or a colon-separated list. For example,
                // "EXA:EXB" matches the symbol exchange code "EXB" through the split.
                if (t.OrderExchange == symbolInfo.ExchangeInfo.Code || t.OrderExchange.Split(':').Contains(symbolInfo.ExchangeInfo.Code))
                {
                    // The account must also support the symbol's type, or it is left out even when
                    // the exchange matches.
                    if (t.SymbolTypeHashSet.Contains(symbolInfo.SymbolType))
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        item.Content = t.DisplayName;
                        item.Tag = t.BrokerId + "-" + t.AccountId;
                        TradingAccountList.Add(item);
                        // This selects the row of the account already chosen, matched by both
                        // broker and account id.
                        if (this.TradingAccount != null && this.TradingAccount.BrokerId == t.BrokerId && this.TradingAccount.AccountId == t.AccountId)
                        {
                            this.TradingAccountIndex = TradingAccountList.IndexOf(item);
                        }
                    }
                }
            }
        }
    }
}
