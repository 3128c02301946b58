/*
 * Holds one row of spread detail data as string properties that raise PropertyChanged only when a
 * value actually changes, so a bound view refreshes. Setting BrokerAccount also raises
 * DisplayName, which is computed on each read by looking the account up through
 * SpreadSettingModule.AccountService. That service must therefore be set by the module's
 * initialization before a non-empty account is displayed.
 */
using Puzzle.Predefine.Domains.Services.Order;
using System.ComponentModel;

namespace SpreadSetting
{
    public class SpreadDetailItem : INotifyPropertyChanged
    {

        #region INotifyPropertyChanged 成員

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter raises its own
        /// name without a string literal.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string strPropertyName = "")
        {
            OnPropertyChanged(new PropertyChangedEventArgs(strPropertyName));
        }

        /// <summary>
        /// Both overloads end up here, and the null-conditional call makes raising the event with
        /// no subscribers a no-op.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }

        #endregion

        private string _ProductShowName = null;
        public string RowTitle
        {
            get
            {
                return "";
            }
            set
            {
               
            }
        }

        public string ProductShowName
        {
            get
            {
                return _ProductShowName;
            }
            set
            {
                // Skips the notification when the value is unchanged: string == compares contents,
                // so assigning an equal string raises nothing, and null to null also returns
                // early.
                if (_ProductShowName == value)
                    return;

                _ProductShowName = value;
                OnPropertyChanged();
            }
        }

        private string _SymbolName = null;
        public string SymbolName
        {
            get
            {
                return _SymbolName;
            }
            set
            {
                if (_SymbolName == value)
                    return;

                _SymbolName = value;
                OnPropertyChanged();
            }
        }

        private string _Price = null;
        public string Price
        {
            get
            {
                return _Price;
            }
            set
            {
                if (_Price == value)
                    return;

                _Price = value;
                OnPropertyChanged();
            }
        }

        private string _Qty = null;
        public string Qty
        {
            get
            {
                return _Qty;
            }
            set
            {
                if (_Qty == value)
                    return;

                _Qty = value;
                OnPropertyChanged();
            }
        }

        private string _BrokerAccount = null;
        public string BrokerAccount
        {
            get
            {
                return _BrokerAccount;
            }
            set
            {
                if (_BrokerAccount == value)
                    return;

                _BrokerAccount = value;
                OnPropertyChanged();
                // DisplayName has no backing field and is derived from BrokerAccount, so it must
                // be announced here or bound views keep showing the old name.
                Notify("DisplayName");
            }
        }

        public string DisplayName
        {
            get
            {
                // A null or empty account shows as an empty string without calling the account
                // service.
                if (string.IsNullOrEmpty(BrokerAccount))
                    return "";

                // Example: for account "A1" with a matching TradingAccount, that account's
                // DisplayName is shown; with no match, "A1" itself is shown.
                TradingAccount ta = SpreadSettingModule.AccountService.GetTradingAccount(this.BrokerAccount);
                if (ta != null)
                    return ta.DisplayName;
                else
                    return BrokerAccount;
            }
            set
            {
                
            }
        }

        /// <summary>
        /// Raises PropertyChanged for an arbitrary name, used for a derived property whose own
        /// setter is never run.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

    }
}
