/*
 * Wraps one lock report record as a bindable grid row. Values live in a private LockReportData;
 * each property reads its field and, on a real change, writes it and raises PropertyChanged
 * through ViewModelBase. ActionTypeString and LockStatusString are not stored but looked up from
 * resources on every read, from their code fields. The constructor fills every field except
 * RowTitle and derives ProductName from the symbol once.
 */
using System;
using Prism.Mvvm;
using Prism.Commands;
using I4Framework;
using LockReport.Model;

namespace LockReport.ViewModels
{
    public class LockReportDataViewModel : ViewModelBase
    {
        /// <summary>
        /// Gets or sets a property by its name through reflection, so a column can be addressed by
        /// a string. GetProperty matches the name case-sensitively and returns null for an unknown
        /// name, so such a name throws instead of yielding null.
        /// </summary>
        public object this[string propertyName]
        {
            get { return typeof(LockReportDataViewModel).GetProperty(propertyName).GetValue(this, null); }
            set { typeof(LockReportDataViewModel).GetProperty(propertyName).SetValue(this, value, null); }
        }

        /// <summary>
        /// Backing store for every stored property; it is created with the row and not reassigned
        /// anywhere in this class.
        /// </summary>
        LockReportData m_objModel = new LockReportData();

        /// <summary>
        /// Assigns through the property setters, so each value passes the equality check; no
        /// handler can be attached yet, so the notices raised here reach nobody. showAccount is the
        /// display name supplied by the caller, not derived here.
        /// </summary>
        public LockReportDataViewModel(string loginID, string userName, string showAccount, string brokerID, string brokerName, string account, string accountName, string symbol, string volume,
                                        string orderID, string actionType, string exchangeID, string exchangeInstID, string insertDate, string insertTime, string updateTime, string execResult, string statusMsg, string lockStatus)
        {
            LoginID = loginID;
            UserName = userName;
            BrokerID = brokerID;
            BrokerName = brokerName;
            Account = account;
            AccountName = accountName;
            ShowAccount = showAccount;
            Symbol = symbol;
            Volume = volume;
            OrderID = orderID;
            ActionType = actionType;
            ExchangeID = exchangeID;
            ExchangeInstID = exchangeInstID;
            InsertDate = insertDate;
            InsertTime = insertTime;
            UpdateTime = updateTime;
            ExecResult = execResult;
            StatusMsg = statusMsg;
            LockStatus = lockStatus;
            // ProductName is computed once from Symbol here; a later change to Symbol leaves it as
            // it was.
            ProductName = TCoreAPI.Util.GetSymbolName(Symbol);
        }

        /// <summary>
        /// Not set by the constructor, so it stays null until assigned.
        /// </summary>
        public string RowTitle
        {
            get { return m_objModel.RowTitle; }
            set
            {
                // Returning on equal values keeps bindings from refreshing when nothing changed;
                // string equality is by value, so assigning the same text again is a no-op.
                if (m_objModel.RowTitle == value)
                    return;
                m_objModel.RowTitle = value;
                OnPropertyChanged("RowTitle");
            }
        }

        public string LoginID
        {
            get { return m_objModel.LoginID; }
            set
            {
                if (m_objModel.LoginID == value)
                    return;
                m_objModel.LoginID = value;
                OnPropertyChanged("LoginID");
            }
        }

        public string UserName
        {
            get { return m_objModel.UserName; }
            set
            {
                if (m_objModel.UserName == value)
                    return;
                m_objModel.UserName = value;
                OnPropertyChanged("UserName");
            }
        }

        public string BrokerID
        {
            get { return m_objModel.BrokerID; }
            set
            {
                if (m_objModel.BrokerID == value)
                    return;
                m_objModel.BrokerID = value;
                OnPropertyChanged("BrokerID");
            }
        }

        public string BrokerName
        {
            get { return m_objModel.BrokerName; }
            set
            {
                if (m_objModel.BrokerName == value)
                    return;
                m_objModel.BrokerName = value;
                OnPropertyChanged("BrokerName");
            }
        }

        public string Account
        {
            get { return m_objModel.Account; }
            set
            {
                if (m_objModel.Account == value)
                    return;
                m_objModel.Account = value;
                OnPropertyChanged("Account");
            }
        }

        public string AccountName
        {
            get { return m_objModel.AccountName; }
            set
            {
                if (m_objModel.AccountName == value)
                    return;
                m_objModel.AccountName = value;
                OnPropertyChanged("AccountName");
            }
        }

        public string Symbol
        {
            get { return m_objModel.Symbol; }
            set
            {
                if (m_objModel.Symbol == value)
                    return;
                m_objModel.Symbol = value;
                OnPropertyChanged("Symbol");
            }
        }

        /// <summary>
        /// Volume is kept as received text; nothing here parses it.
        /// </summary>
        public string Volume
        {
            get { return m_objModel.Volume; }
            set
            {
                if (m_objModel.Volume == value)
                    return;
                m_objModel.Volume = value;
                OnPropertyChanged("Volume");
            }
        }

        public string OrderID
        {
            get { return m_objModel.OrderID; }
            set
            {
                if (m_objModel.OrderID == value)
                    return;
                m_objModel.OrderID = value;
                OnPropertyChanged("OrderID");
            }
        }

        /// <summary>
        /// Raw code whose readable form is ActionTypeString.
        /// </summary>
        public string ActionType
        {
            get { return m_objModel.ActionType; }
            set
            {
                if (m_objModel.ActionType == value)
                    return;
                m_objModel.ActionType = value;
                OnPropertyChanged("ActionType");
                // ActionTypeString is derived from ActionType, so its notice is raised here too or
                // bound views would keep the old text.
                OnPropertyChanged("ActionTypeString");
            }
        }

        public string ActionTypeString
        {
            // Builds the resource key from a fixed prefix plus the code, e.g. ActionType "1" reads
            // key "LockReport.k04.1", passing the raw code as the second argument; the result is
            // recomputed on every read.
            get { return Func.GetResource("LockReport.k04." + ActionType, ActionType).ToString(); }
            // Assigned values are discarded; the text follows ActionType only.
            set { }
        }

        public string ExchangeID
        {
            get { return m_objModel.ExchangeID; }
            set
            {
                if (m_objModel.ExchangeID == value)
                    return;
                m_objModel.ExchangeID = value;
                OnPropertyChanged("ExchangeID");
            }
        }

        public string ExchangeInstID
        {
            get { return m_objModel.ExchangeInstID; }
            set
            {
                if (m_objModel.ExchangeInstID == value)
                    return;
                m_objModel.ExchangeInstID = value;
                OnPropertyChanged("ExchangeInstID");
            }
        }

        /// <summary>
        /// Date and time parts are separate strings kept exactly as received.
        /// </summary>
        public string InsertDate
        {
            get { return m_objModel.InsertDate; }
            set
            {
                if (m_objModel.InsertDate == value)
                    return;
                m_objModel.InsertDate = value;
                OnPropertyChanged("InsertDate");
            }
        }

        public string InsertTime
        {
            get { return m_objModel.InsertTime; }
            set
            {
                if (m_objModel.InsertTime == value)
                    return;
                m_objModel.InsertTime = value;
                OnPropertyChanged("InsertTime");
            }
        }

        public string UpdateTime
        {
            get { return m_objModel.UpdateTime; }
            set
            {
                if (m_objModel.UpdateTime == value)
                    return;
                m_objModel.UpdateTime = value;
                OnPropertyChanged("UpdateTime");
            }
        }

        public string ExecResult
        {
            get { return m_objModel.ExecResult; }
            set
            {
                if (m_objModel.ExecResult == value)
                    return;
                m_objModel.ExecResult = value;
                OnPropertyChanged("ExecResult");
            }
        }

        public string StatusMsg
        {
            get { return m_objModel.StatusMsg; }
            set
            {
                if (m_objModel.StatusMsg == value)
                    return;
                m_objModel.StatusMsg = value;
                OnPropertyChanged("StatusMsg");
            }
        }

        /// <summary>
        /// Raw status code; LockStatusString gives its resource text.
        /// </summary>
        public string LockStatus
        {
            get { return m_objModel.LockStatus; }
            set
            {
                if (m_objModel.LockStatus == value)
                    return;
                m_objModel.LockStatus = value;
                OnPropertyChanged("LockStatus");
            }
        }

        public string LockStatusString
        {
            // Same lookup scheme as ActionTypeString with the "LockReport.k06." prefix; LockStatus
            // "2" reads key "LockReport.k06.2".
            get { return Func.GetResource("LockReport.k06." + LockStatus, LockStatus).ToString(); }
            // Ignores assignment like ActionTypeString.
            set { }
        }

        /// <summary>
        /// Holds the account display name supplied by the caller; LockReportViewModel passes the
        /// TradingAccount DisplayName looked up by broker and account.
        /// </summary>
        public string ShowAccount
        {
            get { return m_objModel.ShowAccount; }
            set
            {
                if (m_objModel.ShowAccount == value)
                    return;
                m_objModel.ShowAccount = value;
                OnPropertyChanged("ShowAccount");
            }
        }

        public string ProductName
        {
            get { return m_objModel.ProductName; }
            set
            {
                if (m_objModel.ProductName == value)
                    return;
                m_objModel.ProductName = value;
                OnPropertyChanged("ProductName");
            }
        }
    }
}
