/*
 * Plain field bag for one history row: a raw data object, symbol and account-mask text, date,
 * time, account, contract name and memo.
 */
using System;
using Predefine;
using System.Runtime.CompilerServices;
using System.Windows;
using ReportMonitor.ViewModels;

namespace ReportMonitor.Models
{
    public class HistoryReportData
    {
        public object dataObj;
        public string Symbol;
        public string AccountMask;
        /// <summary>
        /// Set to "-" when the row is created, so the displayed account is never null.
        /// </summary>
        public string ShowAccount = "-";

        public string Date;
        public string Time;
        public string Account;
        public string ContractName;
        public string Memo;
    }
}
