/*
 * Bindable history record for one alert message on a broker account. The timestamp defaults to the
 * moment the instance is built, and AlertDate and AlertTime are read-only text views of it. String
 * setters raise their own name a second time after SetProperty, as the other monitor rows do. The
 * account and channel keys are both BrokerID-Account.
 */
using Prism.Mvvm;
using System;

namespace Puzzle.Predefine.Domains.Services.Order
{
    public class ReportMonitorAlertHistory : BindableBase
    {
        private string _Symbol;
        private string _BrokerID;
        private string _Account;
        private string _AccountName;
        private string _Msg;
        private DateTime _AlertDateTime = DateTime.Now;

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

        public string Msg
        {
            get { return _Msg; }
            set
            {
                SetProperty(ref _Msg, value);
                RaisePropertyChanged("Msg");
            }
        }

        /// <summary>
        /// Also raises AlertDate and AlertTime, because those getters derive from this value and
        /// have no backing fields of their own to trigger notices.
        /// </summary>
        public DateTime AlertDateTime
        {
            get { return _AlertDateTime; }
            set
            {
                SetProperty(ref _AlertDateTime, value);
                RaisePropertyChanged("AlertDateTime");
                RaisePropertyChanged("AlertDate");
                RaisePropertyChanged("AlertTime");
            }
        }

        /// <summary>
        /// The quoted slashes are written literally, so the output always uses '/' whatever the
        /// current culture's date separator is. The setter discards input so the value can only
        /// change through AlertDateTime.
        /// </summary>
        public string AlertDate
        {
            get { return AlertDateTime.ToString("yyyy'/'MM'/'dd"); }
            set { }
        }

        /// <summary>
        /// HH gives 24-hour time. The unquoted ':' is the culture's time separator, unlike the date
        /// view above, which fixes its separator.
        /// </summary>
        public string AlertTime
        {
            get { return AlertDateTime.ToString("HH:mm:ss"); }
            set { }
        }

        public bool IsLast
        {
            get { return _IsLast; }
            set { SetProperty(ref _IsLast, value); }
        }
        /// <summary>
        /// Defaults to true, as in the other monitor row types.
        /// </summary>
        private bool _IsLast = true;

        /// <summary>
        /// Both keys give the same string, for example "B1-A1" for BrokerID "B1" and Account "A1".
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
