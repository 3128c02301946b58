/*
 * Bindable state behind MainControl: seven selection indices, two flags for a price-adjust
 * control, the account list and the chosen account. Account selection runs as a chain.
 * SelectAccountIndex reads the ComboBoxItem at that position and sets SelectTradingAccount from
 * its Tag. That setter records a broker-account mask for the hosting window and updates the view's
 * sliced-quantity settings. Finally the view's SetAccount call is queued on its dispatcher.
 * IsLockAccount disables account selection and shares the flag with MainControl through a
 * per-window dictionary and a system message.
 */
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;
using OptionSheets.Views;
using Puzzle.Predefine.Domains.Services.Order;

namespace OptionQuoteSheets.ViewModels
{
    public class MainControlViewModel : BindableBase
    {
        /// <summary>
        /// Must be assigned before IsLockAccount, SelectTradingAccount or SelectAccountIndex
        /// change, since their setters call into the view.
        /// </summary>
        public MainControl view;

        private int _GammaTypeIndex;
        /// <summary>
        /// Like most properties here, the early return means assigning the current value raises no
        /// PropertyChanged.
        /// </summary>
        public int GammaTypeIndex
        {
            get { return _GammaTypeIndex; }
            set
            {
                if (_GammaTypeIndex == value) return;
                SetProperty(ref _GammaTypeIndex, value);
            }
        }

        private int _VannaTypeIndex;
        public int VannaTypeIndex
        {
            get { return _VannaTypeIndex; }
            set
            {
                if (_VannaTypeIndex == value) return;
                SetProperty(ref _VannaTypeIndex, value);
            }
        }

        private int _VommaTypeIndex;
        public int VommaTypeIndex
        {
            get { return _VommaTypeIndex; }
            set
            {
                if (_VommaTypeIndex == value) return;
                SetProperty(ref _VommaTypeIndex, value);
            }
        }

        private int _DGammaTypeIndex;
        public int DGammaTypeIndex
        {
            get { return _DGammaTypeIndex; }
            set
            {
                if (_DGammaTypeIndex == value) return;
                SetProperty(ref _DGammaTypeIndex, value);
            }
        }

        private int _DVannaTypeIndex;
        public int DVannaTypeIndex
        {
            get { return _DVannaTypeIndex; }
            set
            {
                if (_DVannaTypeIndex == value) return;
                SetProperty(ref _DVannaTypeIndex, value);
            }
        }

        private int _DVommaTypeIndex;
        public int DVommaTypeIndex
        {
            get { return _DVommaTypeIndex; }
            set
            {
                if (_DVommaTypeIndex == value) return;
                SetProperty(ref _DVommaTypeIndex, value);
            }
        }

        private int _DSpeedTypeIndex;
        public int DSpeedTypeIndex
        {
            get { return _DSpeedTypeIndex; }
            set
            {
                if (_DSpeedTypeIndex == value) return;
                SetProperty(ref _DSpeedTypeIndex, value);
            }
        }
        
        private bool _EnableSetPriADJVisibility;
        public bool EnableSetPriADJVisibility
        {
            get { return _EnableSetPriADJVisibility; }
            set
            {
                if (_EnableSetPriADJVisibility == value) return;
                SetProperty(ref _EnableSetPriADJVisibility, value);
            }
        }

        /// <summary>
        /// Starts true, unlike the other flags here.
        /// </summary>
        private bool _ShowSetPRIADJ = true;
        public bool ShowSetPRIADJ
        {
            get { return _ShowSetPRIADJ; }
            set
            {
                if (_ShowSetPRIADJ == value) return;
                SetProperty(ref _ShowSetPRIADJ, value);
            }
        }

        private ObservableCollection<ComboBoxItem> _listAccount;
        public ObservableCollection<ComboBoxItem> ListAccount
        {
            get { return _listAccount; }
            set
            {
                if (_listAccount == value) return;
                SetProperty(ref _listAccount, value);
            }
        }

        private bool _IsLockAccount;
        public bool IsLockAccount
        {
            get { return _IsLockAccount; }
            set
            {
                if (_IsLockAccount == value) return;
                SetProperty(ref _IsLockAccount, value);

                // Locking disables account selection and unlocking re-enables it, so the two flags
                // stay opposite after every change.
                this.IsEnableSelectAccount = !this._IsLockAccount;

                if (this.view.MdiWindow != null)
                {
                    // Entries are keyed by the hosting window's hash code so each window keeps its
                    // own flag; the message carries the same key so receivers can find it.
                    MainControl.dict_mdiWindow_isLockAccount[this.view.MdiWindow.GetHashCode()] = this._IsLockAccount;
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Systems, this.view.MdiWindow.GetHashCode(), "OptionQuoteSheets_UpdateLockAccount");
                }
            }
        }


        private bool _IsEnableSelectAccount = true;
        public bool IsEnableSelectAccount
        {
            get { return _IsEnableSelectAccount; }
            set
            {
                if (_IsEnableSelectAccount == value) return;
                SetProperty(ref _IsEnableSelectAccount, value);
            }
        }

        /// <summary>
        /// -1 means no account is selected.
        /// </summary>
        private int _selectAccountIndex = -1;

        private TradingAccount _SelectTradingAccount;
        public TradingAccount SelectTradingAccount
        {
            get { return _SelectTradingAccount; }
            set
            {
                if (_SelectTradingAccount == value) return;
                SetProperty(ref _SelectTradingAccount, value);

                if (this.view.MdiWindow != null && _SelectTradingAccount != null)
                {
                    // The mask has the form BrokerId-AccountId, e.g. "A1" and "123" give "A1-123".
                    // When there is no window or the account is null, the previous mask stays.
                    MainControl.dict_mdiWindow_accMask[this.view.MdiWindow.GetHashCode()] = _SelectTradingAccount.BrokerId + "-" + _SelectTradingAccount.AccountId;
                }


                // Clearing the account passes two empty strings, so the view's settings are reset
                // rather than skipped.
                string brokerGroup = "";
                string accountId = "";
                if (_SelectTradingAccount != null)
                {
                    brokerGroup = _SelectTradingAccount.BrokerGroup;
                    accountId = _SelectTradingAccount.AccountId;
                }
                view.SetDiscoverQtySlicedSetting(brokerGroup, accountId);
            }
        }

        private TradingAccount _LastTradingAccount;
        public TradingAccount LastTradingAccount
        {
            get { return _LastTradingAccount; }
            set
            {
                if (_LastTradingAccount == value) return;
                SetProperty(ref _LastTradingAccount, value);
            }
        }

        public int SelectAccountIndex
        {
            get { return _selectAccountIndex; }
            set
            {
                if (_selectAccountIndex == value) return;
                SetProperty(ref _selectAccountIndex, value);

                if (SelectAccountIndex >= 0)
                {
                    // ListAccount must be filled and hold more than SelectAccountIndex entries. A
                    // Tag that is not a TradingAccount yields null, the same as clearing the
                    // selection.
                    ComboBoxItem cbi = ListAccount[SelectAccountIndex];
                    SelectTradingAccount = cbi.Tag as TradingAccount;
                }
                else
                {
                    SelectTradingAccount = null;
                }
                // Queued at Normal priority, so SetAccount runs after the current work and reads
                // SelectTradingAccount as it stands at that time.
                view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    view.SetAccount(SelectTradingAccount);
                }));
            }
        }
       
        private bool _SyncSymbol;
        public bool SyncSymbol
        {
            get { return _SyncSymbol; }
            set
            {
                // Has no early-return guard; whether it notifies is left to SetProperty alone.
                SetProperty(ref _SyncSymbol, value);
            }
        }
    }
}
