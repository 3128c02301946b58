/*
 * Holds margin figures for one broker account: the account and broker ids plus two decimal equity
 * amounts. It implements INotifyPropertyChanged through a Notify helper. Each setter returns early
 * when the value is unchanged and otherwise stores the new one.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Windows.Controls;
using I4Framework;
using TCoreAPI;
using System.Resources;

namespace FlashOrderBox.DataModels
{
    public class MarginData :INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for propName only when a handler is attached; it is the one place
        /// in this class that raises the event.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Both ids start as empty strings rather than null.
        /// </summary>
        private string _Account = "";
        public string Account
        {
            get
            {
                return _Account;
            }
            set
            {
                if (_Account == value)
                {
                    return;
                }
                _Account = value;
            }
        }

        private string _BrokerID = "";

        public string BrokerID
        {
            get
            {
                return _BrokerID;
            }
            set
            {
                if (_BrokerID == value)
                {
                    return;
                }
                _BrokerID = value;
            }
        }

        /// <summary>
        /// Both amounts start at 0 and accept any decimal, including negatives.
        /// </summary>
        private decimal _ExcessEquity = 0;

        public decimal ExcessEquity
        {
            get
            {
                return _ExcessEquity;
            }
            set
            {
                if (_ExcessEquity == value)
                {
                    return;
                }
                _ExcessEquity = value;
            }
        }

        private decimal _TryExcessEquity = 0;

        public decimal TryExcessEquity
        {
            get
            {
                return _TryExcessEquity;
            }
            set
            {
                if (_TryExcessEquity == value)
                {
                    return;
                }
                _TryExcessEquity = value;
            }
        }
    }
}
