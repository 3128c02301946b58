/*
 * Holds one leg of a spread for data binding: its name, account, symbol, sizing and quoting
 * values, each stored through Prism's SetProperty so that bound controls refresh. Two setters do
 * more than store. Symbol also refreshes SymbolName through Util.GetSymbolName. Side calls back
 * into the owning LegItem view so it rebuilds its formula and spread. The account list is
 * registered for cross-thread binding when the leg is constructed.
 */
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Prism.Mvvm;
using SpreadManager.Views;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Data;
using TCoreAPI;

namespace SpreadManager.ViewModels
{
    public class LegItemViewModel : BindableBase
    {
        /// <summary>
        /// The LegItem view this leg belongs to; it must be assigned before Side is set, because
        /// the Side setter calls its SetFormula and EditSpread.
        /// </summary>
        public LegItem view;

        private string _LegName = "";

        public string LegName
        {
            get { return _LegName; }
            set
            {
                SetProperty(ref _LegName, value, nameof(LegName));
            }
        }

        private string _BrokerID;

        public string BrokerID
        {
            get { return _BrokerID; }
            set
            {
                SetProperty(ref _BrokerID, value, nameof(BrokerID));
            }
        }

        private string _Account;

        public string Account
        {
            get { return _Account; }
            set
            {
                SetProperty(ref _Account, value, nameof(Account));
            }
        }

        private TradingAccount _TradingAccount;

        public TradingAccount TradingAccount
        {
            get { return _TradingAccount; }
            set
            {
                SetProperty(ref _TradingAccount, value, nameof(TradingAccount));
            }
        }

        private string _Symbol;

        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                // SymbolName is recomputed on every assignment, even when Symbol is unchanged, so
                // the bound display name always follows the latest symbol.
                SetProperty(ref _Symbol, value, nameof(Symbol));
                SymbolName = Util.GetSymbolName(_Symbol);
            }
        }

        private string _SymbolName;

        public string SymbolName
        {
            get { return _SymbolName; }
            set
            {
                SetProperty(ref _SymbolName, value, nameof(SymbolName));
            }
        }

        /// <summary>
        /// Starts at 1, as do Ratio, Multiplier and VolumeMultiplier, so a new leg has unit values
        /// until it is edited.
        /// </summary>
        private int _Side = 1;

        public int Side
        {
            get { return _Side; }
            set
            {
                // Side is stored first, so the view already sees the new value when it is called.
                // The calls run whether or not SetProperty saw a change, so assigning the same
                // side again still calls SetFormula and EditSpread.
                SetProperty(ref _Side, value, nameof(Side));
                view.SetFormula();
                view.EditSpread();
            }
        }

        private int _Ratio = 1;

        public int Ratio
        {
            get { return _Ratio; }
            set
            {
                SetProperty(ref _Ratio, value, nameof(Ratio));
            }
        }

        private int _Multiplier = 1;

        public int Multiplier
        {
            get { return _Multiplier; }
            set
            {
                SetProperty(ref _Multiplier, value, nameof(Multiplier));
            }
        }

        private bool _Active;

        public bool Active
        {
            get { return _Active; }
            set
            {
                SetProperty(ref _Active, value, nameof(Active));
            }
        }

        private int _Lean;

        public int Lean
        {
            get { return _Lean; }
            set
            {
                SetProperty(ref _Lean, value, nameof(Lean));
            }
        }

        private int _VolumeMultiplier = 1;
        public int VolumeMultiplier
        {
            get { return _VolumeMultiplier; }
            set { SetProperty(ref _VolumeMultiplier, value, nameof(VolumeMultiplier)); }
        }

        private int _InsideQuote;

        public int InsideQuote
        {
            get { return _InsideQuote; }
            set
            {
                SetProperty(ref _InsideQuote, value, nameof(InsideQuote));
            }
        }

        private int _QuoteLimit;

        public int QuoteLimit
        {
            get { return _QuoteLimit; }
            set
            {
                SetProperty(ref _QuoteLimit, value, nameof(QuoteLimit));
            }
        }

        private bool _HedgeRound;

        public bool HedgeRound
        {
            get { return _HedgeRound; }
            set
            {
                SetProperty(ref _HedgeRound, value, nameof(HedgeRound));
            }
        }

        ObservableCollection<ComboBoxItem> _ListTradingAccount = new ObservableCollection<ComboBoxItem>();

        public ObservableCollection<ComboBoxItem> ListTradingAccount
        {
            get
            {
                return _ListTradingAccount;
            }
            set
            {
                if (_ListTradingAccount == value)
                {
                    return;
                }

                SetProperty(ref _ListTradingAccount, value, nameof(ListTradingAccount));
            }
        }
        readonly object uiThreadLockObject1 = new object();
        public LegItemViewModel()
        {
            // Registers the collection created here with WPF so that bindings take
            // uiThreadLockObject1 while reading it. Code that changes the list from a background
            // thread must lock the same object.
            BindingOperations.EnableCollectionSynchronization(ListTradingAccount, uiThreadLockObject1);
        }
    }
}
