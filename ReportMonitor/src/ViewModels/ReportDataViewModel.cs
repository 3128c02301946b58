/*
 * Represents one row of the report monitor grid. The Get… methods fill an instance from a
 * ReportMonitorData, a ReportMonitorAlert or a delete string, and stamp MonitorType with "Update",
 * "Alert", "DeleteAlert" or "Delete". Update and UpdateAlert copy from such an instance onto an
 * existing row, and UpdateDeleteAlert clears flags from a code list. Every property stores into
 * the private ReportData model and notifies only on change. The bIs…Over flags also switch a
 * matching foreground brush, so alert codes 0 to 7 become cell colouring. Each public method
 * catches its own exceptions and logs them through WriteLog.
 */
using Puzzle.Predefine.Domains.Services.Order;
using ReportMonitor.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace ReportMonitor.ViewModels
{
    public class ReportDataViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing model for every property; this field is the view model's only state.
        /// </summary>
        ReportData m_objModel = new ReportData();
        /// <summary>
        /// Gets or sets a property by its name at runtime through reflection. GetProperty matches
        /// public members by exact, case-sensitive name, so "Symbol" works and "symbol" does not.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                System.Reflection.PropertyInfo pInfo = typeof(ReportDataViewModel).GetProperty(propertyName);
                // An unknown name reads as a boxed int 0 rather than null or an exception, so
                // callers must not assume the result's type matches any property.
                if (pInfo == null)
                    return 0;
                return pInfo.GetValue(this, null);
            }
            set
            {
                // The setter has no such guard. An unknown name makes GetProperty return null and
                // the SetValue call throws NullReferenceException; a value of the wrong type makes
                // SetValue throw ArgumentException. Valid writes go through the normal setter, so
                // the change check and notification still apply.
                typeof(ReportDataViewModel).GetProperty(propertyName).SetValue(this, value, null);
            }
        }

        /// <summary>
        /// Compared by reference because the type is object. Update and its history counterpart set
        /// it to the row itself.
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

        /// <summary>
        /// Set by GetUpdateItem, GetAlertItem, GetDeleteAlertItem and GetDeleteItem to "Update",
        /// "Alert", "DeleteAlert" or "Delete", telling which kind of change this instance carries.
        /// </summary>
        public string MonitorType
        {
            get
            {
                return this.m_objModel.MonitorType;
            }
            set
            {
                if (this.m_objModel.MonitorType == value)
                    return;
                this.m_objModel.MonitorType = value;
                this.OnPropertyChanged("MonitorType");
            }
        }
        /// <summary>
        /// Built by GetAlertItem as a run of "[label]condition" segments, one for each recognised
        /// alert code. It is null when no code matched.
        /// </summary>
        public string Condition
        {
            get
            {
                return this.m_objModel.Condition;
            }
            set
            {
                if (this.m_objModel.Condition == value)
                    return;
                this.m_objModel.Condition = value;
                this.OnPropertyChanged("Condition");
            }
        }
        /// <summary>
        /// Set by GetAlertItem and GetDeleteAlertItem; Update does not copy it between rows.
        /// </summary>
        public string AlertID
        {
            get
            {
                return this.m_objModel.AlertID;
            }
            set
            {
                if (this.m_objModel.AlertID == value)
                    return;
                this.m_objModel.AlertID = value;
                this.OnPropertyChanged("AlertID");
            }
        }
        /// <summary>
        /// Comma-separated alert codes "0" to "7" copied from the alert. UpdateAlert splits this
        /// list to decide which column flags to raise.
        /// </summary>
        public string AlertIndex
        {
            get
            {
                return this.m_objModel.AlertIndex;
            }
            set
            {
                if (this.m_objModel.AlertIndex == value)
                    return;
                this.m_objModel.AlertIndex = value;
                this.OnPropertyChanged("AlertIndex");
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
        /// <summary>
        /// Holds the key from ToAccountKey, or for "Delete" the part of the delete string before
        /// the first comma. It is the same key passed to the account service lookup.
        /// </summary>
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
        /// No method in this class assigns Number; it changes only through its setter or the string
        /// indexer.
        /// </summary>
        public Int32 Number
        {
            get
            {
                return this.m_objModel.Number;
            }
            set
            {
                if (this.m_objModel.Number == value)
                    return;
                this.m_objModel.Number = value;
                this.OnPropertyChanged("Number");
            }
        }
        /// <summary>
        /// State, StateTag and StateForeground are normally written together by the bIsStateOver
        /// setter rather than set on their own.
        /// </summary>
        public string State
        {
            get
            {
                return this.m_objModel.State;
            }
            set
            {
                if (this.m_objModel.State == value)
                    return;
                this.m_objModel.State = value;
                this.OnPropertyChanged("State");
            }
        }
        public string StateTag
        {
            get
            {
                return this.m_objModel.StateTag;
            }
            set
            {
                if (this.m_objModel.StateTag == value)
                    return;
                this.m_objModel.StateTag = value;
                this.OnPropertyChanged("StateTag");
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
        public string AccountType
        {
            get
            {
                return this.m_objModel.AccountType;
            }
            set
            {
                if (this.m_objModel.AccountType == value)
                    return;
                this.m_objModel.AccountType = value;
                this.OnPropertyChanged("AccountType");
            }
        }
        public string Exchange
        {
            get
            {
                return this.m_objModel.Exchange;
            }
            set
            {
                if (this.m_objModel.Exchange == value)
                    return;
                this.m_objModel.Exchange = value;
                this.OnPropertyChanged("Exchange");
            }
        }
        public string Product
        {
            get
            {
                return this.m_objModel.Product;
            }
            set
            {
                if (this.m_objModel.Product == value)
                    return;
                this.m_objModel.Product = value;
                this.OnPropertyChanged("Product");
            }
        }
        public string ContractCode
        {
            get
            {
                return this.m_objModel.ContractCode;
            }
            set
            {
                if (this.m_objModel.ContractCode == value)
                    return;
                this.m_objModel.ContractCode = value;
                this.OnPropertyChanged("ContractCode");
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


        /// <summary>
        /// When this is 0, GetUpdateItem shows "-" for ShowOTR instead of a number.
        /// </summary>
        public Int32 Information
        {
            get
            {
                return this.m_objModel.Information;
            }
            set
            {
                if (this.m_objModel.Information == value)
                    return;
                this.m_objModel.Information = value;
                this.OnPropertyChanged("Information");
            }
        }
        public Int32 OrderQty
        {
            get
            {
                return this.m_objModel.OrderQty;
            }
            set
            {
                if (this.m_objModel.OrderQty == value)
                    return;
                this.m_objModel.OrderQty = value;
                this.OnPropertyChanged("OrderQty");
            }
        }
        public Int32 CancelQty
        {
            get
            {
                return this.m_objModel.CancelQty;
            }
            set
            {
                if (this.m_objModel.CancelQty == value)
                    return;
                this.m_objModel.CancelQty = value;
                this.OnPropertyChanged("CancelQty");
            }
        }
        public Int32 DealQty
        {
            get
            {
                return this.m_objModel.DealQty;
            }
            set
            {
                if (this.m_objModel.DealQty == value)
                    return;
                this.m_objModel.DealQty = value;
                this.OnPropertyChanged("DealQty");
            }
        }


        public Int32 CumQty
        {
            get
            {
                return this.m_objModel.CumQty;
            }
            set
            {
                if (this.m_objModel.CumQty == value)
                    return;
                this.m_objModel.CumQty = value;
                this.OnPropertyChanged("CumQty");
            }
        }

        /// <summary>
        /// The numeric OTR and TPR sit alongside the display strings ShowOTR and ShowTPR. The
        /// methods in this class fill only the strings.
        /// </summary>
        public decimal OTR
        {
            get
            {
                return this.m_objModel.OTR;
            }
            set
            {
                if (this.m_objModel.OTR == value)
                    return;
                this.m_objModel.OTR = value;
                this.OnPropertyChanged("OTR");
            }
        }

        public string ShowOTR
        {
            get
            {
                return this.m_objModel.ShowOTR;
            }
            set
            {
                if (this.m_objModel.ShowOTR == value)
                    return;
                this.m_objModel.ShowOTR = value;
                this.OnPropertyChanged("ShowOTR");
            }
        }
        public decimal TPR
        {
            get
            {
                return this.m_objModel.TPR;
            }
            set
            {
                if (this.m_objModel.TPR == value)
                    return;
                this.m_objModel.TPR = value;
                this.OnPropertyChanged("TPR");
            }
        }
        /// <summary>
        /// Built in GetUpdateItem as the ratio followed by " %", and carried across rows by Update.
        /// </summary>
        public string ShowTPR
        {
            get
            {
                return this.m_objModel.ShowTPR;
            }
            set
            {
                if (this.m_objModel.ShowTPR == value)
                    return;
                this.m_objModel.ShowTPR = value;
                this.OnPropertyChanged("ShowTPR");
            }
        }
        /// <summary>
        /// RepeatOrder1 and RepeatOrder2 are copied from ReportMonitorData. Alert codes 6 and 7
        /// colour them through their own flags.
        /// </summary>
        public Int32 RepeatOrder1
        {
            get
            {
                return this.m_objModel.RepeatOrder1;
            }
            set
            {
                if (this.m_objModel.RepeatOrder1 == value)
                    return;
                this.m_objModel.RepeatOrder1 = value;
                this.OnPropertyChanged("RepeatOrder1");
            }
        }
        public Int32 RepeatOrder2
        {
            get
            {
                return this.m_objModel.RepeatOrder2;
            }
            set
            {
                if (this.m_objModel.RepeatOrder2 == value)
                    return;
                this.m_objModel.RepeatOrder2 = value;
                this.OnPropertyChanged("RepeatOrder2");
            }
        }


        /// <summary>
        /// Brush setters compare by reference. Assigning the same shared module brush again raises
        /// nothing, while a different brush instance with an identical colour still counts as a
        /// change.
        /// </summary>
        public SolidColorBrush StateForeground
        {
            get
            {
                return this.m_objModel.StateForeground;
            }
            set
            {
                if (this.m_objModel.StateForeground == value)
                    return;
                this.m_objModel.StateForeground = value;
                this.OnPropertyChanged("StateForeground");
            }
        }
        public SolidColorBrush InformationForeground
        {
            get
            {
                return this.m_objModel.InformationForeground;
            }
            set
            {
                if (this.m_objModel.InformationForeground == value)
                    return;
                this.m_objModel.InformationForeground = value;
                this.OnPropertyChanged("InformationForeground");
            }
        }
        public SolidColorBrush OrderQtyForeground
        {
            get
            {
                return this.m_objModel.OrderQtyForeground;
            }
            set
            {
                if (this.m_objModel.OrderQtyForeground == value)
                    return;
                this.m_objModel.OrderQtyForeground = value;
                this.OnPropertyChanged("OrderQtyForeground");
            }
        }
        public SolidColorBrush CancelQtyForeground
        {
            get
            {
                return this.m_objModel.CancelQtyForeground;
            }
            set
            {
                if (this.m_objModel.CancelQtyForeground == value)
                    return;
                this.m_objModel.CancelQtyForeground = value;
                this.OnPropertyChanged("CancelQtyForeground");
            }
        }
        public SolidColorBrush DealQtyForeground
        {
            get
            {
                return this.m_objModel.DealQtyForeground;
            }
            set
            {
                if (this.m_objModel.DealQtyForeground == value)
                    return;
                this.m_objModel.DealQtyForeground = value;
                this.OnPropertyChanged("DealQtyForeground");
            }
        }

        public SolidColorBrush OTRForeground
        {
            get
            {
                return this.m_objModel.OTRForeground;
            }
            set
            {
                if (this.m_objModel.OTRForeground == value)
                    return;
                this.m_objModel.OTRForeground = value;
                this.OnPropertyChanged("OTRForeground");
            }
        }
        public SolidColorBrush TPRForeground
        {
            get
            {
                return this.m_objModel.TPRForeground;
            }
            set
            {
                if (this.m_objModel.TPRForeground == value)
                    return;
                this.m_objModel.TPRForeground = value;
                this.OnPropertyChanged("TPRForeground");
            }
        }
        public SolidColorBrush RepeatOrderForeground1
        {
            get
            {
                return this.m_objModel.RepeatOrderForeground1;
            }
            set
            {
                if (this.m_objModel.RepeatOrderForeground1 == value)
                    return;
                this.m_objModel.RepeatOrderForeground1 = value;
                this.OnPropertyChanged("RepeatOrderForeground1");
            }
        }
        public SolidColorBrush RepeatOrderForeground2
        {
            get
            {
                return this.m_objModel.RepeatOrderForeground2;
            }
            set
            {
                if (this.m_objModel.RepeatOrderForeground2 == value)
                    return;
                this.m_objModel.RepeatOrderForeground2 = value;
                this.OnPropertyChanged("RepeatOrderForeground2");
            }
        }
        /// <summary>
        /// Visibility is an enum, so the check compares values. Nothing in this class assigns it.
        /// </summary>
        public Visibility RowVisibility
        {
            get
            {
                return this.m_objModel.RowVisibility;
            }
            set
            {
                if (this.m_objModel.RowVisibility == value)
                    return;
                this.m_objModel.RowVisibility = value;
                this.OnPropertyChanged("RowVisibility");
            }
        }


        /// <summary>
        /// Copied from ReportMonitorData by GetUpdateItem and carried across by Update.
        /// </summary>
        public Int32 MaxQty
        {
            get
            {
                return this.m_objModel.MaxQty;
            }
            set
            {
                if (this.m_objModel.MaxQty == value)
                    return;
                this.m_objModel.MaxQty = value;
                this.OnPropertyChanged("MaxQty");
            }
        }


        /// <summary>
        /// Changing this flag rewrites State, StateTag and StateForeground in one step. True gives
        /// the resource text for ReportMonitor.Search.State.Over, tag "Over" and
        /// Foreground_Monitor_Over. False gives the Normal resource text, tag "Normal" and
        /// Foreground_Par.
        /// </summary>
        public Boolean bIsStateOver
        {
            get
            {
                return this.m_objModel.bIsStateOver;
            }
            set
            {
                // Because of this early return, the dependent fields are rewritten only on a
                // transition. Setting true twice leaves them as the first call left them, and a
                // row whose flag never changes keeps the model's initial State and brush.
                if (this.m_objModel.bIsStateOver == value)
                    return;
                this.m_objModel.bIsStateOver = value;
                if (this.m_objModel.bIsStateOver)
                {
                    this.State = (I4Framework.Func.GetResource("ReportMonitor.Search.State.Over", "已超限")).ToString();
                    this.StateTag = "Over";
                    this.StateForeground = ReportMonitorModule.Foreground_Monitor_Over;
                }
                else
                {
                    this.State = (I4Framework.Func.GetResource("ReportMonitor.Search.State.Normal", "正常")).ToString(); ;
                    this.StateTag = "Normal";
                    this.StateForeground = ReportMonitorModule.Foreground_Par;
                }
                // The flag's own notification comes after State, StateTag and StateForeground have
                // raised theirs, so a handler watching bIsStateOver already sees the dependent
                // values updated.
                this.OnPropertyChanged("bIsStateOver");
            }
        }

        /// <summary>
        /// Maps to alert code "0". Like the other seven column flags, it only switches its cell
        /// brush between Foreground_Monitor_Over and Foreground_Par and changes no text.
        /// </summary>
        public Boolean bIsInformationOver
        {
            get
            {
                return this.m_objModel.bIsInformationOver;
            }
            set
            {
                if (this.m_objModel.bIsInformationOver == value)
                    return;
                this.m_objModel.bIsInformationOver = value;
                if (this.m_objModel.bIsInformationOver)
                {
                    this.InformationForeground = ReportMonitorModule.Foreground_Monitor_Over;
                }
                else
                {
                    this.InformationForeground = ReportMonitorModule.Foreground_Par;
                }
                this.OnPropertyChanged("bIsInformationOver");
            }
        }

        /// <summary>
        /// Maps to alert code "1" and colours the OrderQty cell.
        /// </summary>
        public Boolean bIsOrderQtyOver
        {
            get
            {
                return this.m_objModel.bIsOrderQtyOver;
            }
            set
            {
                if (this.m_objModel.bIsOrderQtyOver == value)
                    return;
                this.m_objModel.bIsOrderQtyOver = value;
                if (this.m_objModel.bIsOrderQtyOver)
                {
                    this.OrderQtyForeground = ReportMonitorModule.Foreground_Monitor_Over;
                }
                else
                {
                    this.OrderQtyForeground = ReportMonitorModule.Foreground_Par;
                }
                this.OnPropertyChanged("bIsOrderQtyOver");
            }
        }
        /// <summary>
        /// Maps to alert code "2" and colours the CancelQty cell.
        /// </summary>
        public Boolean bIsCancelQtyOver
        {
            get
            {
                return this.m_objModel.bIsCancelQtyOver;
            }
            set
            {
                if (this.m_objModel.bIsCancelQtyOver == value)
                    return;
                this.m_objModel.bIsCancelQtyOver = value;
                if (this.m_objModel.bIsCancelQtyOver)
                {
                    this.CancelQtyForeground = ReportMonitorModule.Foreground_Monitor_Over;
                }
                else
                {
                    this.CancelQtyForeground = ReportMonitorModule.Foreground_Par;
                }
                this.OnPropertyChanged("bIsCancelQtyOver");
            }
        }
        /// <summary>
        /// Maps to alert code "3" and colours the DealQty cell.
        /// </summary>
        public Boolean bIsDealQtyOver
        {
            get
            {
                return this.m_objModel.bIsDealQtyOver;
            }
            set
            {
                if (this.m_objModel.bIsDealQtyOver == value)
                    return;
                this.m_objModel.bIsDealQtyOver = value;
                if (this.m_objModel.bIsDealQtyOver)
                {
                    this.DealQtyForeground = ReportMonitorModule.Foreground_Monitor_Over;
                }
                else
                {
                    this.DealQtyForeground = ReportMonitorModule.Foreground_Par;
                }
                this.OnPropertyChanged("bIsDealQtyOver");
            }
        }
        /// <summary>
        /// Maps to alert code "4" and colours the OTR cell.
        /// </summary>
        public Boolean bIsOTROver
        {
            get
            {
                return this.m_objModel.bIsOTROver;
            }
            set
            {
                if (this.m_objModel.bIsOTROver == value)
                    return;
                this.m_objModel.bIsOTROver = value;
                if (this.m_objModel.bIsOTROver)
                {
                    this.OTRForeground = ReportMonitorModule.Foreground_Monitor_Over;
                }
                else
                {
                    this.OTRForeground = ReportMonitorModule.Foreground_Par;
                }
                this.OnPropertyChanged("bIsOTROver");
            }
        }
        /// <summary>
        /// Maps to alert code "5" and colours the TPR cell.
        /// </summary>
        public Boolean bIsTPROver
        {
            get
            {
                return this.m_objModel.bIsTPROver;
            }
            set
            {
                if (this.m_objModel.bIsTPROver == value)
                    return;
                this.m_objModel.bIsTPROver = value;
                if (this.m_objModel.bIsTPROver)
                {
                    this.TPRForeground = ReportMonitorModule.Foreground_Monitor_Over;
                }
                else
                {
                    this.TPRForeground = ReportMonitorModule.Foreground_Par;
                }
                this.OnPropertyChanged("bIsTPROver");
            }
        }
        /// <summary>
        /// Maps to alert code "6" and colours the RepeatOrder1 cell.
        /// </summary>
        public Boolean bIsRepeatOrderOver1
        {
            get
            {
                return this.m_objModel.bIsRepeatOrderOver1;
            }
            set
            {
                if (this.m_objModel.bIsRepeatOrderOver1 == value)
                    return;
                this.m_objModel.bIsRepeatOrderOver1 = value;
                if (this.m_objModel.bIsRepeatOrderOver1)
                {
                    this.RepeatOrderForeground1 = ReportMonitorModule.Foreground_Monitor_Over;
                }
                else
                {
                    this.RepeatOrderForeground1 = ReportMonitorModule.Foreground_Par;
                }
                this.OnPropertyChanged("bIsRepeatOrderOver1");
            }
        }
        /// <summary>
        /// Maps to alert code "7" and colours the RepeatOrder2 cell.
        /// </summary>
        public Boolean bIsRepeatOrderOver2
        {
            get
            {
                return this.m_objModel.bIsRepeatOrderOver2;
            }
            set
            {
                if (this.m_objModel.bIsRepeatOrderOver2 == value)
                    return;
                this.m_objModel.bIsRepeatOrderOver2 = value;
                if (this.m_objModel.bIsRepeatOrderOver2)
                {
                    this.RepeatOrderForeground2 = ReportMonitorModule.Foreground_Monitor_Over;
                }
                else
                {
                    this.RepeatOrderForeground2 = ReportMonitorModule.Foreground_Par;
                }
                this.OnPropertyChanged("bIsRepeatOrderOver2");
            }
        }

        /// <summary>
        /// Fills this instance from a ReportMonitorData snapshot and marks it "Update". Counts,
        /// display strings and limits are copied; alert flags and colours are left untouched.
        /// </summary>
        public void GetUpdateItem(ReportMonitorData monitorData)
        {
            try
            {
                this.MonitorType = "Update";
                this.Account = monitorData.Account;
                // The display name comes from the account service, looked up with the key from
                // ToAccountKey. If no account comes back, reading DisplayName throws and the catch
                // logs it, leaving MonitorType and Account with the values already set.
                TradingAccount tadeAccount = ReportMonitorModule.m_objAccountService.GetTradingAccount(monitorData.ToAccountKey());
                this.ShowAccount = tadeAccount.DisplayName;
                this.AccountMask = monitorData.ToAccountKey();
                this.AccountType = monitorData.AccountType;
                this.Symbol = monitorData.Symbol;
                this.Information = monitorData.InfoAmount;
                this.OrderQty = monitorData.ReportCount;
                this.CancelQty = monitorData.CancelCount;
                this.DealQty = monitorData.FilledCount;
                this.CumQty = monitorData.CumQty;
                // This must follow the Information assignment above, since it tests the freshly
                // copied InfoAmount. For example, InfoAmount 0 gives ShowOTR "-", while InfoAmount
                // 50 with OTR 1.5 gives "1.50".
                if (this.Information == 0)
                {
                    this.ShowOTR = "-";
                }
                else
                {
                    this.ShowOTR = monitorData.OTR.ToString("F2");
                }
                // Ratio is appended as-is with a spaced percent sign, so 12.5 becomes "12.5 %". No
                // format string is given, so ToString uses the current culture.
                this.ShowTPR = monitorData.Ratio.ToString() + " %";
                MaxQty = monitorData.MaxQty;
                this.RepeatOrder1 = monitorData.RepeatOrder1;
                this.RepeatOrder2 = monitorData.RepeatOrder2;
            }
            catch (Exception ex)
            {
                this.WriteLog(string.Format("{0}", ex), true);
            }
        }
        /// <summary>
        /// Fills this instance from an alert and marks it "Alert". It keeps the raw code list in
        /// AlertIndex, sets the row state to over, and turns the parallel Index and Condition lists
        /// into one readable Condition string.
        /// </summary>
        public void GetAlertItem(ReportMonitorAlert monitorAlertData)
        {
            try
            {
                this.MonitorType = "Alert";
                this.AlertID = monitorAlertData.AlertID;
                this.AlertIndex = monitorAlertData.Index;
                this.Account = monitorAlertData.Account;
                this.AccountMask = monitorAlertData.ToAccountKey();
                TradingAccount tadeAccount = ReportMonitorModule.m_objAccountService.GetTradingAccount(monitorAlertData.ToAccountKey());
                this.ShowAccount = tadeAccount.DisplayName;
                this.Symbol = monitorAlertData.Symbol;
                // Index and Condition are split on commas and paired by position. A null in either
                // throws and is logged, and Condition keeps its previous value.
                List<string> index = monitorAlertData.Index.Split(',').ToList();
                List<string> condition = monitorAlertData.Condition.Split(',').ToList();
                // strCondition starts null, and C# string concatenation treats null as empty, so
                // the first segment begins cleanly with "[".
                string strCondition = null;
                // Going through the setter also sets State, StateTag and StateForeground.
                this.bIsStateOver = true;
                for (int i = 0; i < index.Count; i++)
                {
                    // Stops at the shorter of the two lists, so codes without a paired condition
                    // are dropped.
                    if (index.Count <= i || condition.Count <= i)
                        break;
                    // Example: Index "1,4" with Condition ">100,>2" gives "[" + OrderQty label +
                    // "]>100[" + OTR label + "]>2". The labels come from the
                    // ReportMonitor.ReportDataGrid resource keys.
                    switch (index[i])
                    {
                        case "0":
                            strCondition += "[" + I4Framework.Func.GetResource("ReportMonitor.ReportDataGrid.Information", "信息量").ToString() + "]" + condition[i];
                            break;
                        case "1":
                            strCondition += "[" + I4Framework.Func.GetResource("ReportMonitor.ReportDataGrid.OrderQty", "委托笔数").ToString() + "]" + condition[i];
                            break;
                        case "2":
                            strCondition += "[" + I4Framework.Func.GetResource("ReportMonitor.ReportDataGrid.CancelQty", "撤单笔数").ToString() + "]" + condition[i];
                            break;
                        case "3":
                            strCondition += "[" + I4Framework.Func.GetResource("ReportMonitor.ReportDataGrid.DealQty", "成交笔数").ToString() + "]" + condition[i];
                            break;
                        case "4":
                            strCondition += "[" + I4Framework.Func.GetResource("ReportMonitor.ReportDataGrid.OTR", "OTR").ToString() + "]" + condition[i];
                            break;
                        case "5":
                            strCondition += "[" + I4Framework.Func.GetResource("ReportMonitor.ReportDataGrid.TransactionPositionRatio", "成交持仓比").ToString() + "]" + condition[i];
                            break;
                        case "6":
                            strCondition += "[" + I4Framework.Func.GetResource("ReportMonitor.ReportDataGrid.RepeatOrder1", "重复报单笔数(近N秒)").ToString() + "]" + condition[i];
                            break;
                        case "7":
                            strCondition += "[" + I4Framework.Func.GetResource("ReportMonitor.ReportDataGrid.RepeatOrder2", "重复报单笔数(近N笔)").ToString() + "]" + condition[i];
                            break;
                        // Unrecognised codes, including ones with spaces such as " 1", are skipped
                        // together with their paired condition.
                        default:
                            continue;
                    }

                }
                // If no code matched, Condition becomes null.
                this.Condition = strCondition;
            }
            catch (Exception ex)
            {
                this.WriteLog(string.Format("{0}", ex), true);
            }
        }
        /// <summary>
        /// Marks this instance "DeleteAlert" and fills only the fields that identify the alert and
        /// its row: AlertID, account, display name, key and symbol. AlertIndex and Condition keep
        /// whatever values they had.
        /// </summary>
        public void GetDeleteAlertItem(ReportMonitorAlert monitorAlertData)
        {
            try
            {
                this.MonitorType = "DeleteAlert";
                this.AlertID=monitorAlertData.AlertID;
                this.Account = monitorAlertData.Account;
                // This is the same lookup as in GetUpdateItem. Here it runs before AccountMask and
                // Symbol are set, so a failed lookup leaves both of them unchanged.
                TradingAccount tadeAccount = ReportMonitorModule.m_objAccountService.GetTradingAccount(monitorAlertData.ToAccountKey());
                this.ShowAccount=tadeAccount.DisplayName;
                this.AccountMask=monitorAlertData.ToAccountKey();
                this.Symbol = monitorAlertData.Symbol;
            }
            catch (Exception ex)
            {
                this.WriteLog(string.Format("{0}", ex), true);
            }
        }
        /// <summary>
        /// Expects "key,symbol". The part before the first comma becomes AccountMask and the second
        /// part becomes Symbol, so "K1,S1" gives AccountMask "K1" and Symbol "S1"; any further
        /// parts are ignored.
        /// </summary>
        public void GetDeleteItem(string deleteParam)
        {
            try
            {
                this.MonitorType = "Delete";
                this.AccountMask=deleteParam.Split(',')[0];
                // With no comma, index 1 is out of range. The exception is logged after
                // AccountMask has already been set to the whole string. A null deleteParam throws
                // at the first Split.
                this.Symbol=deleteParam.Split(',')[1];
            }
            catch (Exception ex)
            {
                this.WriteLog(string.Format("{0}", ex), true);
            }
        }
        /// <summary>
        /// Copies the counts, display strings, limits and account fields of another row into this
        /// one. Symbol, MonitorType, alert fields, flags and brushes are not copied, so the row
        /// keeps its identity and colouring.
        /// </summary>
        public void Update(ReportDataViewModel monitorData)
        {
            try
            {
                // The row points dataObj at itself. After the first call the reference is
                // unchanged, and no notification is raised.
                this.dataObj = this;
                // Each assignment goes through a setter, so only values that actually differ raise
                // a change notification.
                this.AccountMask=monitorData.AccountMask;
                this.Account=monitorData.Account;
                this.ShowAccount=monitorData.ShowAccount;
                this.AccountType=monitorData.AccountType;
                this.Information=monitorData.Information;
                this.OrderQty=monitorData.OrderQty;
                this.CancelQty=monitorData.CancelQty;
                this.DealQty=monitorData.DealQty;
                this.CumQty=monitorData.CumQty;
                this.ShowOTR=monitorData.ShowOTR;
                this.ShowTPR=monitorData.ShowTPR;
                this.MaxQty=monitorData.MaxQty;
                this.RepeatOrder1=monitorData.RepeatOrder1;
                this.RepeatOrder2=monitorData.RepeatOrder2;
            }
            catch (Exception ex)
            {
                this.WriteLog(string.Format("{0}", ex), true);
            }
        }
        /// <summary>
        /// Applies an alert carried by another instance. It copies that instance's bIsStateOver,
        /// then raises the flag for every code in its AlertIndex.
        /// </summary>
        public void UpdateAlert(ReportDataViewModel monitorData)
        {
            try
            {
                this.bIsStateOver = monitorData.bIsStateOver;
                // A null AlertIndex throws and is logged, leaving only the state flag copied.
                List<string> index = monitorData.AlertIndex.Split(',').ToList();
                // Flags are only ever set to true here, and codes missing from the list leave
                // their flags as they were. Successive alerts therefore accumulate: codes "1" and
                // then "4" leave both OrderQty and OTR coloured.
                for (int i = 0; i < index.Count; i++)
                {
                    if (index.Count <= i)
                        break;
                    switch (index[i])
                    {
                        case "0":
                            this.bIsInformationOver = true;
                            break;
                        case "1":
                            this.bIsOrderQtyOver = true;
                            break;
                        case "2":
                            this.bIsCancelQtyOver = true;
                            break;
                        case "3":
                            this.bIsDealQtyOver = true;
                            break;
                        case "4":
                            this.bIsOTROver = true;
                            break;
                        case "5":
                            this.bIsTPROver = true;
                            break;
                        case "6":
                            this.bIsRepeatOrderOver1 = true;
                            break;
                        case "7":
                            this.bIsRepeatOrderOver2 = true;
                            break;
                        // Unrecognised codes are skipped. Duplicate codes are harmless because the
                        // second assignment is a no-op.
                        default:
                            continue;
                    }

                }
            }
            catch (Exception ex)
            {
                this.WriteLog(string.Format("{0}", ex), true);
            }
        }
        /// <summary>
        /// Clears the flag for each code in a comma-separated list, turning those cells back to
        /// Foreground_Par. bIsStateOver is not changed, so State stays as it was even when every
        /// column flag is cleared.
        /// </summary>
        public void UpdateDeleteAlert(string index)
        {
            try
            {
                // Parsing matches UpdateAlert: "0,3" resets Information and DealQty, and a null
                // string throws and is logged.
                List<string> _index = index.Split(',').ToList();
                for (int i = 0; i < _index.Count; i++)
                {
                    if (_index.Count <= i)
                        break;
                    switch (_index[i])
                    {
                        case "0":
                            this.bIsInformationOver = false;
                            break;
                        case "1":
                            this.bIsOrderQtyOver = false;
                            break;
                        case "2":
                            this.bIsCancelQtyOver = false;
                            break;
                        case "3":
                            this.bIsDealQtyOver = false;
                            break;
                        case "4":
                            this.bIsOTROver = false;
                            break;
                        case "5":
                            this.bIsTPROver = false;
                            break;
                        case "6":
                            this.bIsRepeatOrderOver1 = false;
                            break;
                        case "7":
                            this.bIsRepeatOrderOver2 = false;
                            break;
                        default:
                            continue;
                    }

                }
            }
            catch (Exception ex)
            {
                this.WriteLog(string.Format("{0}", ex), true);
            }
        }











        /// <summary>
        /// CallerMemberName supplies the calling method's name, so a failure in GetDeleteItem is
        /// logged as "[ReportDataViewModel][GetDeleteItem]" followed by the exception text.
        /// bIsException is passed through to ReportMonitorModule.WriteLog.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            ReportMonitorModule.WriteLog("[ReportDataViewModel][" + strCaller + "]" + strMsg, bIsException);
        }
    }
}
