using System;
using Predefine;
using ProtocolEnum = FastProtocol.Enum;
using static Predefine.Define;
using System.Runtime.CompilerServices;
using System.Windows;
using ReportMonitor.ViewModels;
using Predefine.Struct;
using FastProtocol.Define;

namespace ReportMonitor.Models
{
    public class HistoryReportData
    {
        public object dataObj;
        public string Symbol;
        public string AccountMask;
        /// <summary>
        /// Starts as "-" while Account starts null, so a dash shows until an account is assigned.
        /// </summary>
        public string ShowAccount = "-";

        public string Date;
        public string Time;
        public string Account;
        public string ContractName;
        public string Memo;
    }
}
