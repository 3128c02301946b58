/*
 * Holds one monitored report row as public fields: alert identifiers, account and contract text,
 * order, cancel, deal and cumulative quantities, OTR and TPR values with their display strings,
 * and two repeat-order counts. Most of these values have a matching bIs...Over flag and a
 * SolidColorBrush foreground field, so each row carries its over-limit state and display colour
 * with the value. Text fields start as "-" or empty rather than null.
 */
using System;
using Predefine;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using ReportMonitor.ViewModels;
using i = I4Framework;

namespace ReportMonitor.Models
{
    public class ReportData
    {
        public object dataObj;
        public string Symbol;
        public string AccountMask;

        public int Number;
        public string MonitorType = "";
        public string Condition = "";
        public string AlertID = "";
        public string AlertIndex = "";
        /// <summary>
        /// Set from i.Func.GetResource with a resource key and a default text, then converted with
        /// ToString; StateTag starts as the fixed key Normal.
        /// </summary>
        public string State = i.Func.GetResource("ReportMonitor.Search.State.Normal", "正常").ToString();
        public string StateTag = "Normal";
        public int Information;
        public string Account = "-";
        public string ShowAccount = "-";
        public string AccountType = "-";
        public string Exchange = "-";
        public string Product = "-";
        public string ContractCode = "-";
        public string ContractName = "-";
        public int OrderQty;
        public int CancelQty;
        public int DealQty;
        public int CumQty;
        public decimal OTR;
        public decimal TPR;
        public string ShowOTR = "-";
        public string ShowTPR = "-";
        public int MaxQty;
        public int RepeatOrder1;
        public int RepeatOrder2;

        public bool bIsStateOver;
        public bool bIsInformationOver;
        public bool bIsOrderQtyOver;
        public bool bIsCancelQtyOver;
        public bool bIsDealQtyOver;
        public bool bIsOTROver;
        public bool bIsTPROver;
        public bool bIsRepeatOrderOver1;
        public bool bIsRepeatOrderOver2;

        /// <summary>
        /// Each brush field copies the reference held by ReportMonitorModule.Foreground_Par when
        /// the row is created, so assigning that static a new brush later leaves existing rows
        /// unchanged.
        /// </summary>
        public SolidColorBrush StateForeground = ReportMonitorModule.Foreground_Par;
        public SolidColorBrush InformationForeground = ReportMonitorModule.Foreground_Par;
        public SolidColorBrush OrderQtyForeground = ReportMonitorModule.Foreground_Par;
        public SolidColorBrush CancelQtyForeground = ReportMonitorModule.Foreground_Par;
        public SolidColorBrush DealQtyForeground = ReportMonitorModule.Foreground_Par;
        public SolidColorBrush OTRForeground = ReportMonitorModule.Foreground_Par;
        public SolidColorBrush TPRForeground = ReportMonitorModule.Foreground_Par;
        public SolidColorBrush RepeatOrderForeground1 = ReportMonitorModule.Foreground_Par;
        public SolidColorBrush RepeatOrderForeground2 = ReportMonitorModule.Foreground_Par;

        /// <summary>
        /// Rows start collapsed and stay hidden until RowVisibility is set to another value.
        /// </summary>
        public Visibility RowVisibility = Visibility.Collapsed;
    }
}
