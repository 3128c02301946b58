/*
 * Bindable model for one spread in a selectable list: prices, position, volumes, status, and the
 * leg contracts and accounts. The display strings (StatusString, DisplayContracts, DisplayAccounts
 * and the two tooltips) have no backing fields and are rebuilt on every read. For that reason the
 * Status, Contracts and Accounts setters raise notifications for them by name. Account and
 * contract names are looked up through SpreadTechChartModule.AccountService and Util at read time,
 * not when the arrays are set. Switching ShowOnGraph on passes the constructor's index to
 * UpdateGrapgh subscribers.
 */
using Prism.Mvvm;
using SpreadTechChart.Enums;
using System;
using TCoreAPI;

namespace SpreadTechChart.Models
{
    public class SpreadInfoModel : BindableBase
    {
        private readonly int _index;         //在可供选择的spread列表中的索引
        private bool _showOnGraph;
        private string _spreadName;
        private string _spreadSymbol;
        private string _formula;
        private int _posQuantity;
        private string _posPnl;
        private string _floatProfitByTrade;
        private string _bidPrice;
        private string _askPrice;
        private string _latestPrice;
        private ChangedType _latestPriceChange;
        private ChangedType _bidChange;
        private ChangedType _askChange;
        private int _buyingVol;
        private int _sellingVol;
        private string[] _accounts;
        private string[] _contracts;
        private int _activate;
        private double _chaseTick;
        /// <summary>
        /// With this default, StatusString returns empty text until a real status arrives.
        /// </summary>
        private int _status = -1;    // 默认为 -1 表示无效
        public string Section { get; set; }

        public long PreLatestPriceLong { get; set; }

        public long PreBidLong { get; set; }

        public long PreAskLong { get; set; }

        public string RongDuanSymbol { get; set; }

        /// <summary>
        /// Spread 状态 0(关闭)  1(开启) 2(熔断)
        /// </summary>
        public int Status
        {
            get { return _status; }
            set
            {
                SetProperty(ref _status, value);
                // StatusString is computed, so it must be announced by name here or bound views
                // keep the old text. This notice is raised even when SetProperty found the value
                // unchanged.
                this.RaisePropertyChanged("StatusString");
            }
        }

        public string StatusString
        {
            get
            {
                // Mapping: 0 gives "off", 1 gives "on", and 2 gives the localized resource text
                // with a built-in fallback. Any other value, including the default -1, gives "".
                if (Status == 0)
                    return "off";
                if (Status == 1)
                    return "on";
                if (Status == 2)
                    return I4Framework.Func.GetResource("SpreadTechChart.RongDuan", "熔断").ToString();
                return "";
            }
            set { }
        }

        public string SpreadName
        {
            get { return _spreadName; }
            set { SetProperty(ref _spreadName, value); }
        }

        public string SpreadSymbol
        {
            get { return _spreadSymbol; }
            set { SetProperty(ref _spreadSymbol, value); }
        }

        public string Formula
        {
            get { return _formula; }
            set { SetProperty(ref _formula, value); }
        }

        public int PosQuantity
        {
            get { return _posQuantity; }
            set { SetProperty(ref _posQuantity, value); }
        }

        public string PosPnl
        {
            get { return _posPnl; }
            set { SetProperty(ref _posPnl, value); }
        }

        public string FloatProfitByTrade
        {
            get { return _floatProfitByTrade; }
            set { SetProperty(ref _floatProfitByTrade, value); }
        }

        public string LatestPrice
        {
            get { return _latestPrice; }
            set { SetProperty(ref _latestPrice, value); }
        }

        public ChangedType LatestPriceChange
        {
            get { return _latestPriceChange; }
            set { SetProperty(ref _latestPriceChange, value); }
        }

        public ChangedType BidChange
        {
            get { return _bidChange; }
            set { SetProperty(ref _bidChange, value); }
        }

        public ChangedType AskChange
        {
            get { return _askChange; }
            set { SetProperty(ref _askChange, value); }
        }

        public int BuyingVol
        {
            get { return _buyingVol; }
            set { SetProperty(ref _buyingVol, value); }
        }

        public int SellingVol
        {
            get { return _sellingVol; }
            set { SetProperty(ref _sellingVol, value); }
        }

        public string BidPrice
        {
            get { return _bidPrice; }
            set { SetProperty(ref _bidPrice, value); }
        }

        public string AskPrice
        {
            get { return _askPrice; }
            set { SetProperty(ref _askPrice, value); }
        }

        public double ChaseTick
        {
            get { return _chaseTick; }
            set { SetProperty(ref _chaseTick, value); }
        }

        public string[] Contracts
        {
            get
            {
                return _contracts;
            }
            set
            {
                // SetProperty compares arrays by reference. Writing into the existing array raises
                // nothing, and the derived display strings refresh only when a different array is
                // assigned.
                if (SetProperty(ref _contracts, value))
                {
                    RaisePropertyChanged("DisplayContracts");
                    RaisePropertyChanged("DisplayContractsToolTip");
                }
            }
        }

        public string[] Accounts
        {
            get
            {
                return _accounts;
            }
            set
            {
                // As with Contracts, the two account display strings are refreshed only when a
                // different array is assigned.
                if (SetProperty(ref _accounts, value))
                {
                    RaisePropertyChanged("DisplayAccounts");
                    RaisePropertyChanged("DisplayAccountsToolTip");
                }
            }
        }

        public string DisplayAccounts
        {
            get
            {
                if (_accounts == null)
                    return string.Empty;
                string temp = "";
                // Each non-empty slot is labelled with a letter from its index (65 is 'A'), and
                // skipped slots keep their letter gap. For example, ["x", "", "y"] gives "A:<x's
                // name>, C:<y's name>". An account not found by GetTradingAccount leaves an empty
                // name, e.g. "A:".
                for (int i = 0; i < _accounts.Length; ++i)
                {
                    if (!string.IsNullOrEmpty(_accounts[i]))
                    {
                        if (i != 0)
                            temp += ", ";
                        var account = SpreadTechChartModule.AccountService.GetTradingAccount(_accounts[i]);
                        temp = string.Format("{0}{1}:{2}", temp, (char)(65 + i), account?.DisplayName);
                    }

                }
                return temp;
            }
        }

        public string DisplayContracts
        {
            get
            {
                if (_contracts == null)
                    return string.Empty;
                string temp = "";
                for (int i = 0; i < _contracts.Length; i++)
                {
                    if (i != 0)
                        temp += "\r\n";
                    // A contract is shown by its symbol name, or by its product show name when
                    // that is null or empty. Contracts are joined one per line with CRLF.
                    var multiCurrencySymbol = Util.GetSymbolName(_contracts[i]);
                    if (string.IsNullOrEmpty(multiCurrencySymbol))
                        multiCurrencySymbol = Util.GetProductShowName(_contracts[i]);
                    temp += multiCurrencySymbol;
                }
                return temp;
            }
        }

        public string DisplayContractsToolTip
        {
            get
            {
                if (_contracts == null)
                    return string.Empty;
                // The array is cloned so the labelling below does not overwrite _contracts. Each
                // line becomes "letter:raw symbol (display name)"; index 1 gives "B:<symbol>
                // (<name>)". Lines are joined with "\n".
                string[] names = (string[])_contracts.Clone();
                for (int i = 0; i < names.Length; ++i)
                {
                    var multiCurrencySymbol = Util.GetSymbolName(names[i]);
                    if (string.IsNullOrEmpty(multiCurrencySymbol))
                        multiCurrencySymbol = Util.GetProductShowName(_contracts[i]);
                    names[i] = string.Format("{0}:{1} ({2})", (char)(65 + i), names[i], multiCurrencySymbol);
                }
                return string.Join("\n", names);
            }
        }

        public string DisplayAccountsToolTip
        {
            get
            {
                if (_accounts == null)
                    return string.Empty;
                // Works on a clone of _accounts. Non-empty slots become "letter:display name", and
                // empty slots stay as they are, so each slot still occupies its own line in the
                // joined text.
                string[] names = (string[])_accounts.Clone();
                for (int i = 0; i < names.Length; ++i)
                {
                    if (!string.IsNullOrEmpty(names[i]))
                    {
                        var account = SpreadTechChartModule.AccountService.GetTradingAccount(names[i]);
                        names[i] = string.Format("{0}:{1}", (char)(65 + i), account?.DisplayName);
                    }
                }
                return string.Join("\n", names);
            }
        }

        public bool ShowOnGraph
        {
            get { return _showOnGraph; }
            set
            {
                // UpdateGrapgh fires only when the value actually changes to true. Switching it
                // off raises just the property notification.
                if (SetProperty(ref _showOnGraph, value))
                {
                    if (value)
                    {
                        UpdateGrapgh?.Invoke(_index);
                    }
                }
            }
        }

        public int Active
        {
            get { return _activate; }
            set { SetProperty(ref _activate, value); }
        }

        /// <summary>
        /// The argument is the index given to the constructor.
        /// </summary>
        public event Action<int> UpdateGrapgh;

        /// <summary>
        /// The index is stored read-only and is the only value UpdateGrapgh ever passes.
        /// </summary>
        public SpreadInfoModel(int index)
        {
            _index = index;
        }
    }
}
