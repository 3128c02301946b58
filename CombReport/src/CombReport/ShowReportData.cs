/*
 * Wraps one combination report record as a bindable row. Setters raise PropertyChanged only when a
 * value actually changes, and some setters also notify properties that depend on them. UpdateData
 * copies a CombReportData into the row and sets the side and exec-type color codes. It then uses
 * the module helpers to fill SymbolA, SymbolB, Product and ProductName. The string-valued display
 * properties are computed on each read from localized resources, and their setters ignore any
 * assignment.
 */
using System.ComponentModel;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using I4Framework;
using TCoreAPI;
using System;
using Puzzle.Predefine.Domains.Services.Order;

namespace CombReport
{
    public class ShowReportData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when there are subscribers, so calls made from the
        /// constructor have no effect.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        /// <summary>
        /// Lets outside code force a refresh of any property by name, including the computed ones.
        /// </summary>
        public void DoNotify(string propName)
        {
            Notify(propName);
        }

        /// <summary>
        /// These must start empty, because GetSymbolAB fills them only while both are still empty.
        /// </summary>
        private string _SymbolA = "";
        private string _SymbolB = "";

        /// <summary>
        /// These are passed by ref to GetProductAndProductName, so branches that skip an assignment
        /// keep the value left from the previous update.
        /// </summary>
        private string _Product = "";
        private string _ProductName = "";


        /// <summary>
        /// The row is fully populated at construction, before any view has subscribed to its
        /// events.
        /// </summary>
        public ShowReportData(CombReportData report)
        {
            UpdateData(report);
        }
        public string Account
        {
            get { return _Account; }
            set
            {
                // Every plain setter follows this pattern: an equal value returns early, so
                // re-applying an unchanged report raises no events.
                if (_Account == value)
                    return;
                _Account = value;
                Notify("Account");
            }
        }

        public string BrokerID
        {
            get { return _BrokerID; }
            set
            {
                if (_BrokerID == value)
                    return;
                _BrokerID = value;
                Notify("BrokerID");
            }
        }

        public string CombSide
        {
            get { return _CombSide; }
            set
            {
                if (_CombSide == value)
                    return;
                _CombSide = value;
                Notify("CombSide");
            }
        }

        public string ExecType
        {
            get { return _ExecType; }
            set
            {
                if (_ExecType == value)
                    return;
                _ExecType = value;
                Notify("ExecType");
                // ColorExecType and ExecTypeString depend on ExecType, so bindings to them are
                // refreshed as well.
                Notify("ColorExecType");
                Notify("ExecTypeString");
            }
        }

        public string FilledID
        {
            get { return _FilledID; }
            set
            {
                if (_FilledID == value)
                    return;
                _FilledID = value;
                Notify("FilledID");
            }
        }

        public string FilledQuantity
        {
            get { return _FilledQuantity; }
            set
            {
                if (_FilledQuantity == value)
                    return;
                _FilledQuantity = value;
                Notify("FilledQuantity");
            }
        }

        public string FilledTime
        {
            get { return _FilledTime; }
            set
            {
                if (_FilledTime == value)
                    return;
                _FilledTime = value;
                Notify("FilledTime");
            }
        }

        public string InsertTime
        {
            get { return _InsertTime; }
            set
            {
                if (_InsertTime == value)
                    return;
                _InsertTime = value;
                Notify("InsertTime");
            }
        }

        public string IsLast
        {
            get { return _IsLast; }
            set
            {
                if (_IsLast == value)
                    return;
                _IsLast = value;
                Notify("IsLast");
            }
        }

        public string OptCombCode
        {
            get { return _OptCombCode; }
            set
            {
                if (_OptCombCode == value)
                    return;
                _OptCombCode = value;
                Notify("OptCombCode");
            }
        }

        public string OptCombID
        {
            get { return _OptCombID; }
            set
            {
                if (_OptCombID == value)
                    return;
                _OptCombID = value;
                Notify("OptCombID");
            }
        }

        public string OrderID
        {
            get { return _OrderID; }
            set
            {
                if (_OrderID == value)
                    return;
                _OrderID = value;
                Notify("OrderID");
            }
        }

        public string Quantity
        {
            get { return _Quantity; }
            set
            {
                if (_Quantity == value)
                    return;
                _Quantity = value;
                Notify("Quantity");
            }
        }

        public string SpreadType
        {
            get { return _SpreadType; }
            set
            {
                if (_SpreadType == value)
                    return;
                _SpreadType = value;
                Notify("SpreadType");
            }
        }

        public string SpreadTypeString
        {
            get { return _SpreadTypeString; }
            set
            {
                if (_SpreadTypeString == value)
                    return;
                _SpreadTypeString = value;
                Notify("SpreadTypeString");
            }
        }

        public string StatusMsg
        {
            get { return _StatusMsg; }
            set
            {
                if (_StatusMsg == value)
                    return;
                _StatusMsg = value;
                Notify("StatusMsg");
                // ExecTypeString includes the status message, so it is refreshed as well.
                Notify("ExecTypeString");
            }
        }

        public string Product
        {
            get { return _Product; }
            set
            {
                if (_Product == value)
                    return;
                _Product = value;
                Notify("Product");
            }
        }

        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol == value)
                    return;
                _Symbol = value;
                Notify("Symbol");
            }
        }

        public string SymbolA
        {
            get { return _SymbolA; }
            set
            {
                if (_SymbolA == value)
                    return;
                _SymbolA = value;
                Notify("SymbolA");
            }
        }

        public string SymbolB
        {
            get { return _SymbolB; }
            set
            {
                if (_SymbolB == value)
                    return;
                _SymbolB = value;
                Notify("SymbolB");
            }
        }

        /// <summary>
        /// Resolves the account text for display. An entry in the module's map wins first, then a
        /// whole account starting with "1998_" or "1999_", then the second dash field, and finally
        /// the raw account.
        /// </summary>
        public string DisplayName
        {
            get
            {
                lock (CombReportModule.mapDisplayName)
                {
                    if (CombReportModule.mapDisplayName.ContainsKey(BrokerID + "-" + Account))
                        return CombReportModule.mapDisplayName[BrokerID + "-" + Account];
                    if (this.Account.StartsWith("1998_") || this.Account.StartsWith("1999_"))
                        return this.Account;

                    string[] arr = this.Account.Split(new char[] { '-' });
                    // Only the second field is returned. For example, "B-123-4" shows "123".
                    if (arr.Length > 1)
                        return arr[1];
                }

                return this.Account;
            }
            set
            {

            }
        }

        /// <summary>
        /// Looks up the combination code label with a market-specific key. The market is the third
        /// dot field of Symbol, then of SymbolA, then of SymbolB, taking the first that yields
        /// text. If none does, the generic key is used, and the raw code is the final default.
        /// </summary>
        public string OptCombCodeString
        {
            get
            {
                string ret = "";
                if (!string.IsNullOrEmpty(Symbol))
                {
                    string[] split = Symbol.Split(new char[] { '.' });
                    if (split.Length >= 3)
                        ret = I4Framework.Func.GetResource("PositionAssembleSettingWindow.k01." + this.OptCombCode + "." + split[2], "").ToString();
                }
                if (string.IsNullOrEmpty(ret) && !string.IsNullOrEmpty(SymbolA))
                {
                    string[] split = SymbolA.Split(new char[] { '.' });
                    if (split.Length >= 3)
                        ret = I4Framework.Func.GetResource("PositionAssembleSettingWindow.k01." + this.OptCombCode + "." + split[2], "").ToString();
                }
                if (string.IsNullOrEmpty(ret) && !string.IsNullOrEmpty(SymbolB))
                {
                    string[] split = SymbolB.Split(new char[] { '.' });
                    if (split.Length >= 3)
                        ret = I4Framework.Func.GetResource("PositionAssembleSettingWindow.k01." + this.OptCombCode + "." + split[2], "").ToString();
                }
                // Only the generic key uses the code itself as the default, so an unknown code
                // still shows something.
                if (string.IsNullOrEmpty(ret))
                    ret = I4Framework.Func.GetResource("PositionAssembleSettingWindow.k01." + this.OptCombCode, this.OptCombCode).ToString();
                return ret;
            }
            set
            {

            }
        }

        public string CombSideString
        {
            get
            {
                // Side "1" and side "2" map to localized buy and sell text. Any other value is
                // shown as it is.
                if (this.CombSide == "1")
                    return I4Framework.Func.GetResource("CombReport.k07.1", "Buy").ToString();
                if (this.CombSide == "2")
                    return I4Framework.Func.GetResource("CombReport.k07.2", "Sell").ToString();
                return this.CombSide;
            }
            set
            {

            }
        }

        public string ExecTypeString
        {
            get
            {
                // Example: ExecType "1" with resource text T gives "1: T", and with StatusMsg "x"
                // it gives "1: T(x)". An unknown type gives "1: " followed by the message, if any.
                return this.ExecType + ": " + I4Framework.Func.GetResource("CombReport.k08." + this.ExecType, "").ToString() + (this.StatusMsg == "" ? "" : "(" + this.StatusMsg + ")");
            }
            set
            {

            }
        }

        public string ProductName
        {
            get { return _ProductName; }
            set
            {
                if (_ProductName == value)
                    return;
                _ProductName = value;
                Notify("ProductName");
            }
        }

        private int _ColorSide;
        /// <summary>
        /// Holds the numeric color code for the side, which UpdateData sets.
        /// </summary>
        public int ColorSide {
            get { return _ColorSide; }
            set {
                if (_ColorSide == value)
                    return;
                _ColorSide = value;
                Notify("ColorSide");
            }
        }

        private int _ColorExecType;
        /// <summary>
        /// Holds the numeric color code for the exec type. UpdateData changes it only for the three
        /// known exec types.
        /// </summary>
        public int ColorExecType {
            get { return _ColorExecType; }
            set {
                if (_ColorExecType == value)
                    return;
                _ColorExecType = value;
                Notify("ColorExecType");
            }
        }

        /// <summary>
        /// Called with each new report for this row. The steps run in order because the color and
        /// symbol steps below read the backing fields assigned first.
        /// </summary>
        public void UpdateData(CombReportData report)
        {
            this.Account = report.Account;
            this.BrokerID = report.BrokerID;
            this.CombSide = report.CombSide;
            this.ExecType = report.ExecType;
            this.FilledID = report.FilledID;
            // Numeric fields are stored as their string form, so the equality checks compare text.
            this.FilledQuantity = report.FilledQuantity.ToString();
            this.FilledTime = report.FilledTime;
            this.InsertTime = report.InsertTime;
            this.IsLast = report.IsLast.ToString();
            this.OptCombCode = report.OptCombCode;
            this.OptCombID = report.OptCombID;
            this.OrderID = report.OrderID;
            this.Quantity = report.Quantity.ToString();
            this.SpreadType = report.SpreadType;
            this.SpreadTypeString = report.SpreadTypeString;
            this.StatusMsg = report.StatusMsg;
            this.Symbol = report.Symbol;

            //用於顯示的色系. 使用因子圖的配色系統.
            if (_CombSide == "1")
            {
                ColorSide = 3; // 買單, 綠色字, 
            }
            else if (_CombSide == "2")
            {
                ColorSide = 4; // 賣單, 紅色字, 
            }
            else
            {
                ColorSide = 0; // 正常, 黑色字,
            }

            // An exec type other than "0", "1" or "-1" leaves ColorExecType at its previous value,
            // which starts at 0.
            if (_ExecType == "0")
            {
                ColorExecType = 1; // 執行, 藍色字,
            }
            else if (_ExecType == "1")
            {
                ColorExecType = 2; // 成交, 橘色字,
            }
            else if (_ExecType == "-1")
            {
                ColorExecType = 0; // 失敗, 黑色字, 
            }
            

            // The legs and product are written straight into the backing fields, so no change
            // notification is raised for SymbolA, SymbolB, Product or ProductName.
            CombReportModule.GetSymbolAB(_Symbol, ref _SymbolA, ref _SymbolB);
            CombReportModule.GetProductAndProductName(_Symbol, _SymbolA, _SymbolB, _SpreadType, _SpreadTypeString, ref _Product, ref _ProductName);

        }
        private string _Account;
        private string _BrokerID;
        private string _CombSide;
        private string _ExecType;
        private string _FilledID;
        private string _FilledQuantity;
        private string _FilledTime;
        private string _InsertTime;
        private string _IsLast;
        private string _OptCombCode;
        private string _OptCombID;
        private string _OrderID;
        private string _Quantity;
        private string _SpreadType;
        private string _SpreadTypeString;
        private string _StatusMsg;
        private string _Symbol;
    }
}
