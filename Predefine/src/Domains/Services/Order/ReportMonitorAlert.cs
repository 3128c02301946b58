/*
 * Bindable row for one monitor alert, identified by symbol, broker, account, index, condition and
 * alert ID. Each string setter calls SetProperty and then raises the same property name again, so
 * a bound view gets a second notice even when the value is unchanged. The account and channel keys
 * are the same BrokerID-Account string, with no symbol or exchange.
 */
using Prism.Mvvm;
using System;

namespace Puzzle.Predefine.Domains.Services.Order
{
    public class ReportMonitorAlert : BindableBase
    {
        private string _Symbol;
        private string _BrokerID;
        private string _Account;
        private string _Index;
        private string _Condition;
        private string _AlertID;

        /// <summary>
        /// SetProperty already raises "Symbol" when the value changes; the explicit raise adds
        /// another notice on every assignment. The other setters in this class follow the same
        /// pattern.
        /// </summary>
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                SetProperty(ref _Symbol, value);
                RaisePropertyChanged("Symbol");
            }
        }

        public string BrokerID
        {
            get { return _BrokerID; }
            set
            {
                SetProperty(ref _BrokerID, value);
                RaisePropertyChanged("BrokerID");
            }
        }

        public string Account
        {
            get { return _Account; }
            set
            {
                SetProperty(ref _Account, value);
                RaisePropertyChanged("Account");
            }
        }

        public string Index
        {
            get { return _Index; }
            set
            {
                SetProperty(ref _Index, value);
                RaisePropertyChanged("Index");
            }
        }

        public string Condition
        {
            get { return _Condition; }
            set
            {
                SetProperty(ref _Condition, value);
                RaisePropertyChanged("Condition");
            }
        }

        public string AlertID
        {
            get { return _AlertID; }
            set
            {
                SetProperty(ref _AlertID, value);
                RaisePropertyChanged("AlertID");
            }
        }

        public bool IsLast
        {
            get { return _IsLast; }
            set { SetProperty(ref _IsLast, value); }
        }
        /// <summary>
        /// Starts true, so every new instance reports IsLast true until a caller sets it otherwise.
        /// </summary>
        private bool _IsLast = true;
        /// <summary>
        /// For example, BrokerID "B1" and Account "A1" give "B1-A1". A null part is written as
        /// empty text, giving "-A1".
        /// </summary>
        public string ToAccountKey()
        {
            return string.Format("{0}-{1}", BrokerID, Account);
        }

        public string ToChannelKey()
        {
            return string.Format("{0}-{1}", BrokerID, Account);
        }
    }
}
