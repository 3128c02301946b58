/*
 * Holds one alert-history row for binding. Each property reads and writes a private
 * HistoryReportData model and calls OnPropertyChanged only when the new value differs from the
 * stored one. Update fills the row from a ReportMonitorAlertHistory record. Any exception during
 * that copy is caught and handed to WriteLog instead of reaching the caller, so fields assigned
 * before the failure keep their new values.
 */
using Puzzle.Predefine.Domains.Services.Order;
using ReportMonitor.Models;
using System;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ReportMonitor.ViewModels
{
    public class HistoryReportDataViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing store for every property below; this field is the view model's only state.
        /// </summary>
        HistoryReportData m_objModel = new HistoryReportData();
        /// <summary>
        /// Typed as object, so the equality check in the setter is by reference. Update assigns the
        /// row itself here, so a binding on dataObj reaches the whole view model.
        /// </summary>
        public object dataObj
        {
            get
            {
                return this.m_objModel.dataObj;
            }
            set
            {
                if (this.m_objModel.dataObj == value)
                    return;
                this.m_objModel.dataObj = value;
                this.OnPropertyChanged("dataObj");
            }
        }
        public string Symbol
        {
            get
            {
                return this.m_objModel.Symbol;
            }
            set
            {
                if (this.m_objModel.Symbol == value)
                    return;
                this.m_objModel.Symbol = value;
                this.OnPropertyChanged("Symbol");
            }
        }
        public string AccountMask
        {
            get
            {
                return this.m_objModel.AccountMask;
            }
            set
            {
                if (this.m_objModel.AccountMask == value)
                    return;
                this.m_objModel.AccountMask = value;
                this.OnPropertyChanged("AccountMask");
            }
        }
        /// <summary>
        /// Date and Time are kept as separate strings exactly as the history record supplies them,
        /// with no parsing or formatting.
        /// </summary>
        public string Date
        {
            get
            {
                return this.m_objModel.Date;
            }
            set
            {
                if (this.m_objModel.Date == value)
                    return;
                this.m_objModel.Date = value;
                this.OnPropertyChanged("Date");
            }
        }
        public string Time
        {
            get
            {
                return this.m_objModel.Time;
            }
            set
            {
                if (this.m_objModel.Time == value)
                    return;
                this.m_objModel.Time = value;
                this.OnPropertyChanged("Time");
            }
        }
        public string Account
        {
            get
            {
                return this.m_objModel.Account;
            }
            set
            {
                if (this.m_objModel.Account == value)
                    return;
                this.m_objModel.Account = value;
                this.OnPropertyChanged("Account");
            }
        }
        /// <summary>
        /// Filled from the record's AccountName, while Account holds the record's Account value.
        /// </summary>
        public string ShowAccount
        {
            get
            {
                return this.m_objModel.ShowAccount;
            }
            set
            {
                if (this.m_objModel.ShowAccount == value)
                    return;
                this.m_objModel.ShowAccount = value;
                this.OnPropertyChanged("ShowAccount");
            }
        }
        public string ContractName
        {
            get
            {
                return this.m_objModel.ContractName;
            }
            set
            {
                if (this.m_objModel.ContractName == value)
                    return;
                this.m_objModel.ContractName = value;
                this.OnPropertyChanged("ContractName");
            }
        }
        public string Memo
        {
            get
            {
                return this.m_objModel.Memo;
            }
            set
            {
                if (this.m_objModel.Memo == value)
                    return;
                this.m_objModel.Memo = value;
                this.OnPropertyChanged("Memo");
            }
        }
        public void Update(ReportMonitorAlertHistory monitorHistoryData)
        {
            try
            {
                // dataObj is set to this first, so the self-reference is in place even if a later
                // copy throws. On a second call it is the same reference and raises no
                // notification.
                this.dataObj = this;
                this.Date = monitorHistoryData.AlertDate;
                this.Time = monitorHistoryData.AlertTime;
                this.Account = monitorHistoryData.Account;
                this.ShowAccount = monitorHistoryData.AccountName;
                // Symbol, AccountMask and ContractName are not touched here, so they keep whatever
                // was set on this instance before.
                this.Memo = monitorHistoryData.Msg;
            }
            catch (Exception ex)
            {
                this.WriteLog(string.Format("{0}", ex), true);
            }
        }






        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            // CallerMemberName fills strCaller with the calling method's name, so a failure in
            // Update is logged as "[ReportDataViewModel][Update]" followed by the exception text.
            // The {0} format yields the exception's ToString, stack trace included.
            ReportMonitorModule.WriteLog("[ReportDataViewModel][" + strCaller + "]" + strMsg, bIsException);
        }
    }
}
