/*
 * Bindable row of per-account order statistics: counts of reports, fills and cancels, an OTR and a
 * ratio value, a maximum quantity, two repeat-order counts and a cumulative quantity. Nothing here
 * computes any of these values; each one is stored as the caller gives it. Each setter calls
 * SetProperty and then raises its own name again. The account and channel keys are both
 * BrokerID-Account.
 */
using Prism.Mvvm;

namespace Puzzle.Predefine.Domains.Services.Order
{
    public class ReportMonitorData : BindableBase
    {
        private string _Symbol;
        private string _BrokerID;
        private string _Account;
        private string _AccountName;
        private string _AccountType;
        private int _InfoAmount;
        private int _ReportCount;
        private int _FilledCount;
        private int _CancelCount;
        /// <summary>
        /// OTR and Ratio are plain stored decimals. Nothing in this class derives them from
        /// ReportCount, FilledCount or CancelCount, so callers must keep them consistent when the
        /// counts change.
        /// </summary>
        private decimal _OTR;
        private decimal _Ratio;
        private int _MaxQty;
        private int _RepeatOrder1;
        private int _RepeatOrder2;
        private int _CumQty;

        /// <summary>
        /// The extra RaisePropertyChanged after SetProperty sends a second notice on every
        /// assignment, including when the value is unchanged. Every setter in this class repeats
        /// this.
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

        public string AccountName
        {
            get { return _AccountName; }
            set
            {
                SetProperty(ref _AccountName, value);
                RaisePropertyChanged("AccountName");
            }
        }

        public string AccountType
        {
            get { return _AccountType; }
            set
            {
                SetProperty(ref _AccountType, value);
                RaisePropertyChanged("AccountType");
            }
        }

        /// <summary>
        /// The integer counters start at 0 on a new instance and are only replaced, never
        /// incremented, by this class.
        /// </summary>
        public int InfoAmount
        {
            get { return _InfoAmount; }
            set
            {
                SetProperty(ref _InfoAmount, value);
                RaisePropertyChanged("InfoAmount");
            }
        }

        public int ReportCount
        {
            get { return _ReportCount; }
            set
            {
                SetProperty(ref _ReportCount, value);
                RaisePropertyChanged("ReportCount");
            }
        }

        public int FilledCount
        {
            get { return _FilledCount; }
            set
            {
                SetProperty(ref _FilledCount, value);
                RaisePropertyChanged("FilledCount");
            }
        }

        public int CancelCount
        {
            get { return _CancelCount; }
            set
            {
                SetProperty(ref _CancelCount, value);
                RaisePropertyChanged("CancelCount");
            }
        }

        /// <summary>
        /// Keeps full decimal precision. Any rounding for display has to happen in the binding or
        /// view.
        /// </summary>
        public decimal OTR
        {
            get { return _OTR; }
            set
            {
                SetProperty(ref _OTR, value);
                RaisePropertyChanged("OTR");
            }
        }

        public decimal Ratio
        {
            get { return _Ratio; }
            set
            {
                SetProperty(ref _Ratio, value);
                RaisePropertyChanged("Ratio");
            }
        }

        /// <summary>
        /// MaxQty and CumQty are stored independently; nothing here checks one against the other.
        /// </summary>
        public int MaxQty
        {
            get { return _MaxQty; }
            set
            {
                SetProperty(ref _MaxQty, value);
                RaisePropertyChanged("MaxQty");
            }
        }

        /// <summary>
        /// RepeatOrder1 and RepeatOrder2 are separate counters with the same change-notice pattern.
        /// Neither setter touches the other.
        /// </summary>
        public int RepeatOrder1
        {
            get { return _RepeatOrder1; }
            set
            {
                SetProperty(ref _RepeatOrder1, value);
                RaisePropertyChanged("RepeatOrder1");
            }
        }

        public int RepeatOrder2
        {
            get { return _RepeatOrder2; }
            set
            {
                SetProperty(ref _RepeatOrder2, value);
                RaisePropertyChanged("RepeatOrder2");
            }
        }

        public int CumQty
        {
            get { return _CumQty; }
            set
            {
                SetProperty(ref _CumQty, value);
                RaisePropertyChanged("CumQty");
            }
        }

        public bool IsLast
        {
            get { return _IsLast; }
            set { SetProperty(ref _IsLast, value); }
        }
        /// <summary>
        /// Starts true, so new rows report IsLast true until a caller clears it.
        /// </summary>
        private bool _IsLast = true;

        /// <summary>
        /// Keyed only by broker and account, so rows for different symbols on the same account
        /// share this key. For example, BrokerID "B1" and Account "A1" give "B1-A1".
        /// </summary>
        public string ToAccountKey()
        {
            return string.Format("{0}-{1}", BrokerID, Account);
        }

        /// <summary>
        /// Returns exactly the same string as ToAccountKey.
        /// </summary>
        public string ToChannelKey()
        {
            return string.Format("{0}-{1}", BrokerID, Account);
        }
    }
}
