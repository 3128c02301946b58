/*
 * A bindable row for one conditional order. Every settable property raises PropertyChanged only
 * when its value really changes. Display values such as product name, symbol name and status text
 * are computed in getters and announced when the property they come from changes. Execution
 * reports for the order are kept in dict_report. GetStatus folds those reports into one status
 * code from 0 to 3 and then updates the start and cancel button flags, while GetCumQty sums the
 * filled quantities. Status texts come from resources, with built-in fallback strings.
 */
using Newtonsoft.Json;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Domains.Services.Order;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;

namespace CondOrderList
{
    public class OrderData : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// A ConcurrentDictionary, whose Values property returns a snapshot, so the loops in
        /// GetStatus and GetCumQty work on a fixed set of reports even if entries are added
        /// meanwhile.
        /// </summary>
        public ConcurrentDictionary<string, ExecutionReport> dict_report { get; set; } = new ConcurrentDictionary<string, ExecutionReport>();
        /// <summary>
        /// The texts for Status 0 to 3 are read from resources once, when the type is first used. A
        /// resource change after that does not reach rows that already exist or new ones.
        /// </summary>
        private static string statusString0 = I4Framework.Func.GetResource("CondOrderList.NotStart", "未启动").ToString();
        private static string statusString1 = I4Framework.Func.GetResource("CondOrderList.Executing", "执行中").ToString();
        private static string statusString2 = I4Framework.Func.GetResource("CondOrderList.Executed", "已执行").ToString();
        private static string statusString3 = I4Framework.Func.GetResource("CondOrderList.Complete", "已完成").ToString();

        /// <summary>
        /// ExecType values that GetStatus maps to status 3 and status 2. Any other ExecType leaves
        /// a report at 0 unless that report still has LeavesQty.
        /// </summary>
        int[] status_complete = new int[] { 3 };
        int[] status_error = new int[] { 2, 5, 7, 8, 9, 10, 12, 18 };

        /// <summary>
        /// Points dataObj at the row itself and applies the button rule for the starting Status 0:
        /// start is enabled and cancel is disabled.
        /// </summary>
        public OrderData()
        {
            this._dataObj = this;
            SetButtonEnable();
        }

        /// <summary>
        /// A self-reference that the constructor sets to this. The setter raises a change only when
        /// a different object is assigned.
        /// </summary>
        public OrderData dataObj
        {
            get { return _dataObj; }
            set
            {
                if (_dataObj == value)
                    return;
                _dataObj = value;
                Notify("dataObj");
            }
        }

        /// <summary>
        /// Always returns null, and the setter discards any value it is given.
        /// </summary>
        public string RowTitle
        {
            get {return null; }
            set { }
        }

        public bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                if (value == _IsChecked) return;
                _IsChecked = value;
                Notify("IsChecked");
            }
        }

        public string AddTime
        {
            get { return _AddTime; }
            set
            {
                if (value == _AddTime) return;
                _AddTime = value;
                Notify("AddTime");
            }
        }

        public string Guid
        {
            get { return _Guid; }
            set
            {
                if (value == _Guid) return;
                _Guid = value;
                Notify("Guid");
            }
        }

        public string SendOrderTime
        {
            get { return _SendOrderTime; }
            set
            {
                if (value == _SendOrderTime) return;
                _SendOrderTime = value;
                Notify("SendOrderTime");
            }
        }

        public int ID
        {
            get { return _ID; }
            set
            {
                if (value == _ID) return;
                _ID = value;
                Notify("ID");
            }
        }

        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (value == _Symbol) return;
                _Symbol = value;
                // SymbolName and ProductName have no stored value and are derived from Symbol, so
                // they are notified here as well.
                Notify("Symbol");
                Notify("SymbolName");
                Notify("ProductName");
            }
        }

        /// <summary>
        /// Recomputed through TCoreAPI.Util on every read. The empty setter lets a two-way binding
        /// write to it without any effect.
        /// </summary>
        public string ProductName
        {
            get { return TCoreAPI.Util.GetProductShowName(Symbol); }
            set { }
        }

        public string SymbolName
        {
            get { return TCoreAPI.Util.GetSymbolName(Symbol); }
            set { }
        }

        public string BrokerAcc
        {
            get { return _BrokerAcc; }
            set
            {
                if (value == _BrokerAcc) return;
                _BrokerAcc = value;
                Notify("BrokerAcc");
            }
        }

        public string Broker
        {
            get { return _Broker; }
            set
            {
                if (value == _Broker) return;
                _Broker = value;
                Notify("Broker");
            }
        }

        public string Account
        {
            get { return _Account; }
            set
            {
                if (value == _Account) return;
                _Account = value;
                Notify("Account");
            }
        }

        public string AccountName
        {
            get { return _AccountName; }
            set
            {
                if (value == _AccountName) return;
                _AccountName = value;
                Notify("AccountName");
            }
        }

        public string TimeCondString
        {
            get { return _TimeCondString; }
            set
            {
                if (value == _TimeCondString) return;
                _TimeCondString = value;
                Notify("TimeCondString");
            }
        }

        public string PriceCondString
        {
            get { return _PriceCondString; }
            set
            {
                if (value == _PriceCondString) return;
                _PriceCondString = value;
                Notify("PriceCondString");
            }
        }

        public string QtyCondString
        {
            get { return _QtyCondString; }
            set
            {
                if (value == _QtyCondString) return;
                _QtyCondString = value;
                Notify("QtyCondString");
            }
        }

        public string OrderStrategyString
        {
            get { return _OrderStrategyString; }
            set
            {
                if (value == _OrderStrategyString) return;
                _OrderStrategyString = value;
                Notify("OrderStrategyString");
            }
        }

        public string ChaseStrategyString
        {
            get { return _ChaseStrategyString; }
            set
            {
                if (value == _ChaseStrategyString) return;
                _ChaseStrategyString = value;
                Notify("ChaseStrategyString");
            }
        }

        /// <summary>
        /// GetStatus compares this with the summed CumQty of the reports to decide whether the
        /// order is complete.
        /// </summary>
        public int OrderQty
        {
            get { return _OrderQty; }
            set
            {
                if (value == _OrderQty) return;
                _OrderQty = value;
                Notify("OrderQty");
            }
        }

        public int CumQty
        {
            get { return _CumQty; }
            set
            {
                if (value == _CumQty) return;
                _CumQty = value;
                Notify("CumQty");
            }
        }

        public int Status
        {
            get { return _Status; }
            set
            {
                if (value == _Status) return;
                _Status = value;
                Notify("Status");
                // StatusString is derived from Status, so it is notified here too. This setter
                // does not refresh the button flags; GetStatus does that after assigning Status.
                Notify("StatusString");
            }
        }

        /// <summary>
        /// Maps Status 0 to 3 to the resource texts. Any other value gives an empty string.
        /// </summary>
        public string StatusString
        {
            get {
                string ret = "";
                switch (Status)
                {
                    case 0:
                        ret = statusString0;
                        break;
                    case 1:
                        ret = statusString1;
                        break;
                    case 2:
                        ret = statusString2;
                        break;
                    case 3:
                        ret = statusString3;
                        break;
                    default:
                        break;
                }
                return ret;
            }
            set { }
        }


        public bool StartBtnEnable
        {
            get { return _StartBtnEnable; }
            set
            {
                if (_StartBtnEnable == value) return;
                _StartBtnEnable = value;
                Notify("StartBtnEnable");
            }
        }

        public bool CancelBtnEnable
        {
            get { return _CancelBtnEnable; }
            set
            {
                if (_CancelBtnEnable == value) return;
                _CancelBtnEnable = value;
                Notify("CancelBtnEnable");
            }
        }

        /// <summary>
        /// 买卖方向
        /// </summary>
        public string BuySell
        {
            get { return _BuySell; }
            set
            {
                if (value == _BuySell) return;
                _BuySell = value;
                Notify("BuySell");
            }
        }

        public int ColorSide
        {
            get { return _ColorSide; }
            set
            {
                if (value == _ColorSide) return;
                _ColorSide = value;
                Notify("ColorSide");
            }
        }

        private OrderData _dataObj;
        private bool _IsChecked;
        private string _AddTime;
        private string _Guid;
        private string _SendOrderTime;
        private int _ID;
        private string _Symbol;
        private string _BrokerAcc;
        private string _Broker;
        private string _Account;
        private string _AccountName;
        private string _TimeCondString;
        private string _PriceCondString;
        private string _QtyCondString;
        private string _OrderStrategyString;
        private string _ChaseStrategyString;
        private int _OrderQty;
        private int _CumQty;
        private int _Status;
        private bool _StartBtnEnable;
        private bool _CancelBtnEnable;
        /// <summary>
        /// Starts as an empty string, unlike the other string fields, which start as null.
        /// </summary>
        private string _BuySell = "";
        private int _ColorSide;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The property name is passed as a string literal, so renaming a property also means
        /// changing the string given to Notify.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }


        /// <summary>
        /// Status 0, 2 and 3 enable start and disable cancel, and status 1 does the reverse. Any
        /// other value leaves both flags as they were.
        /// </summary>
        private void SetButtonEnable()
        {
            if (Status == 0)
            {
                StartBtnEnable = true;
                CancelBtnEnable = false;
            }
            else if (Status == 1)
            {
                StartBtnEnable = false;
                CancelBtnEnable = true;
            }
            else if (Status == 2)
            {
                StartBtnEnable = true;
                CancelBtnEnable = false;
            }
            else if (Status == 3)//已完成
            {
                StartBtnEnable = true;
                CancelBtnEnable = false;
            }
        }

        // 根据回报记录委托的状态
        public void GetStatus()
        {
            // With no reports the order counts as not started (0).
            if (dict_report.Count == 0)
            {
                Status = 0;
                return;
            }
            // Folds the report statuses with the priority 1 over 2 over 3 over 0. A 3 only
            // replaces 0 or 3, a 2 replaces anything but 1, and a 1 always wins. Example: reports
            // mapped to 3 and then 2 give 2; adding one with LeavesQty gives 1.
            int tempStatus = 0;
            // This is a local sum only; GetStatus never assigns the CumQty property, and GetCumQty
            // does that.
            int tempCumQty = 0;
            foreach (var item in dict_report.Values)
            {
                tempCumQty += item.CumQty;
                var reportStatus = 0;
                if (status_complete.Contains(item.ExecType))// 完成
                    reportStatus = 3;
                else if (status_error.Contains(item.ExecType))
                    reportStatus = 2;
                // Remaining quantity overrides the ExecType mapping, so a report with LeavesQty
                // above 0 counts as executing even when its ExecType is 3.
                if (item.LeavesQty > 0)// 有剩余为执行中
                    reportStatus = 1;

                if (reportStatus == 3)
                {
                    if (tempStatus == 0 || tempStatus == 3)
                        tempStatus = reportStatus;
                }
                else if (reportStatus == 2)
                {
                    if (tempStatus == 0 || tempStatus == 3 || tempStatus == 2)
                        tempStatus = reportStatus;
                }
                else if (reportStatus == 1)
                {
                    tempStatus = reportStatus;
                }
            }
            Status = tempStatus;
            // Equal totals force completion whatever the folded status is. For example, OrderQty
            // 10 with fills of 6 and 4 gives 3 even if one report maps to 2. With OrderQty 0 and
            // no fills the result is also 3. Status may change twice here, and each change is
            // notified.
            if (tempCumQty == OrderQty)
                Status = 3;
            // The button flags follow the final Status, including the forced completion.
            SetButtonEnable();
        }

        /// <summary>
        /// Sums CumQty over a list copied from the report snapshot and assigns the total to CumQty.
        /// GetStatus does not do this assignment, so both methods are needed to refresh status and
        /// quantity.
        /// </summary>
        public void GetCumQty()
        {
            int tempCumQty = 0;
            var list = dict_report.Values.ToList();
            foreach (var item in list)
            {
                tempCumQty += item.CumQty;
            }
            CumQty = tempCumQty;
        }

    }

}
