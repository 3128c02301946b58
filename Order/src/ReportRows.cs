// The rows of Order's report grids (lock, combination, cover quantity) that its code uses.
using System.ComponentModel;
using System.Windows;

namespace Order
{
    /// <summary>
    /// One row of the lock report (LockReport), built by the trade-API hub from the trade API's lock records (all
    /// fields as the API gives them as text).
    /// </summary>
    public class LockReportData : INotifyPropertyChanged
    {
        /// <summary>
        /// Each property setter raises this event through Notify, so a bound grid cell repaints
        /// when a field changes after construction. The constructor writes the backing fields
        /// directly, so building a row raises no event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The property name is passed as a string literal, so renaming a property without changing
        /// its literal leaves bound cells stale. The null-conditional call makes this a no-op while
        /// nothing is subscribed.
        /// </summary>
        protected void Notify(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// All eighteen values are stored exactly as given, with no parsing, trimming or checks, so
        /// null or empty text is kept as it is.
        /// </summary>
        public LockReportData(
            string loginID, string userName, string brokerID, string brokerName, string account, string accountName,
            string symbol, string volume, string orderID, string actionType, string exchangeID, string exchangeInstID,
            string insertDate, string insertTime, string updateTime, string execResult, string statusMsg,
            string lockStatus)
        {
            _LoginID = loginID;
            _UserName = userName;
            _BrokerID = brokerID;
            _BrokerName = brokerName;
            _Account = account;
            _AccountName = accountName;
            _Symbol = symbol;
            _Volume = volume;
            _OrderID = orderID;
            _ActionType = actionType;
            _ExchangeID = exchangeID;
            _ExchangeInstID = exchangeInstID;
            _InsertDate = insertDate;
            _InsertTime = insertTime;
            _UpdateTime = updateTime;
            _ExecResult = execResult;
            _StatusMsg = statusMsg;
            _LockStatus = lockStatus;
            // ProductName is the only derived field, looked up once from the symbol through
            // TCoreAPI.Util.GetSymbolName. Setting Symbol later does not run this lookup again, so
            // whoever changes Symbol must also set ProductName to keep the two matching.
            _ProductName = TCoreAPI.Util.GetSymbolName(symbol);
        }

        /// <summary>
        /// These backing fields are written only by the constructor and the setters. Assigning one
        /// directly skips the change notification.
        /// </summary>
        private string _LoginID;
        private string _UserName;
        private string _BrokerID;
        private string _BrokerName;
        private string _Account;
        private string _AccountName;
        private string _Symbol;
        private string _Volume;
        private string _OrderID;
        private string _ActionType;
        private string _ExchangeID;
        private string _ExchangeInstID;
        private string _InsertDate;
        private string _InsertTime;
        private string _UpdateTime;
        private string _ExecResult;
        private string _StatusMsg;
        private string _LockStatus;
        private string _ProductName;

        /// <summary>
        /// Every setter raises a notification even when the new value equals the old one, so
        /// repeated updates with the same text still cause a rebind.
        /// </summary>
        public string LoginID
        {
            get { return _LoginID; }
            set { _LoginID = value; Notify("LoginID"); }
        }

        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; Notify("UserName"); }
        }

        public string BrokerID
        {
            get { return _BrokerID; }
            set { _BrokerID = value; Notify("BrokerID"); }
        }

        public string BrokerName
        {
            get { return _BrokerName; }
            set { _BrokerName = value; Notify("BrokerName"); }
        }

        public string Account
        {
            get { return _Account; }
            set { _Account = value; Notify("Account"); }
        }

        public string AccountName
        {
            get { return _AccountName; }
            set { _AccountName = value; Notify("AccountName"); }
        }

        public string Symbol
        {
            get { return _Symbol; }
            set { _Symbol = value; Notify("Symbol"); }
        }

        /// <summary>
        /// Volume stays text, so sorting or summing it in a grid works on strings unless the caller
        /// converts it.
        /// </summary>
        public string Volume
        {
            get { return _Volume; }
            set { _Volume = value; Notify("Volume"); }
        }

        public string OrderID
        {
            get { return _OrderID; }
            set { _OrderID = value; Notify("OrderID"); }
        }

        public string ActionType
        {
            get { return _ActionType; }
            set { _ActionType = value; Notify("ActionType"); }
        }

        public string ExchangeID
        {
            get { return _ExchangeID; }
            set { _ExchangeID = value; Notify("ExchangeID"); }
        }

        public string ExchangeInstID
        {
            get { return _ExchangeInstID; }
            set { _ExchangeInstID = value; Notify("ExchangeInstID"); }
        }

        public string InsertDate
        {
            get { return _InsertDate; }
            set { _InsertDate = value; Notify("InsertDate"); }
        }

        public string InsertTime
        {
            get { return _InsertTime; }
            set { _InsertTime = value; Notify("InsertTime"); }
        }

        public string UpdateTime
        {
            get { return _UpdateTime; }
            set { _UpdateTime = value; Notify("UpdateTime"); }
        }

        public string ExecResult
        {
            get { return _ExecResult; }
            set { _ExecResult = value; Notify("ExecResult"); }
        }

        public string StatusMsg
        {
            get { return _StatusMsg; }
            set { _StatusMsg = value; Notify("StatusMsg"); }
        }

        public string LockStatus
        {
            get { return _LockStatus; }
            set { _LockStatus = value; Notify("LockStatus"); }
        }

        /// <summary>
        /// ProductName can be overwritten like any other field, and the new value replaces the
        /// looked-up name.
        /// </summary>
        public string ProductName
        {
            get { return _ProductName; }
            set { _ProductName = value; Notify("ProductName"); }
        }
    }

    /// <summary>
    /// One row of the combination report (CombReport), built by the trade-API hub from the trade API's combination
    /// orders (fields as text).
    /// </summary>
    public class CombReportData : INotifyPropertyChanged
    {
        /// <summary>
        /// This event works the same way as in the lock row: the setters raise it and the
        /// constructor does not.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Sixteen text values are copied unchanged; only ExecTypeString is derived from them.
        /// </summary>
        public CombReportData(
            string brokerID, string account, string combSide, string statusMsg, string execType, string insertTime,
            string filledTime, string optCombCode, string orderID, string filledID, string quantity,
            string filledQuantity, string symbol, string spreadType, string spreadTypeString, string optCombID)
        {
            _BrokerID = brokerID;
            _Account = account;
            _CombSide = combSide;
            _StatusMsg = statusMsg;
            _ExecType = execType;
            _InsertTime = insertTime;
            _FilledTime = filledTime;
            _OptCombCode = optCombCode;
            _OrderID = orderID;
            _FilledID = filledID;
            _Quantity = quantity;
            _FilledQuantity = filledQuantity;
            _Symbol = symbol;
            _SpreadType = spreadType;
            _SpreadTypeString = spreadTypeString;
            _OptCombID = optCombID;
            // An integer execType is turned into display text by TCoreAPI.Trade.GetExecTypeText;
            // any other text is shown as it came. For example, "2" shows GetExecTypeText(2), while
            // "abc" shows "abc". A null execType fails the parse, so ExecTypeString is also null.
            // int.TryParse with its default style accepts surrounding spaces, so " 2" is treated
            // like "2".
            int code;
            _ExecTypeString = int.TryParse(execType, out code) ? TCoreAPI.Trade.GetExecTypeText(code) : execType;
        }

        private string _BrokerID;
        private string _Account;
        private string _CombSide;
        private string _StatusMsg;
        private string _ExecType;
        private string _InsertTime;
        private string _FilledTime;
        private string _OptCombCode;
        private string _OrderID;
        private string _FilledID;
        private string _Quantity;
        private string _FilledQuantity;
        private string _Symbol;
        private string _SpreadType;
        private string _SpreadTypeString;
        private string _OptCombID;
        private string _ExecTypeString;
        /// <summary>
        /// ColorExecType is not set by the constructor, so it stays 0 until a caller assigns it.
        /// </summary>
        private int _ColorExecType;

        public string BrokerID
        {
            get { return _BrokerID; }
            set { _BrokerID = value; Notify("BrokerID"); }
        }

        public string Account
        {
            get { return _Account; }
            set { _Account = value; Notify("Account"); }
        }

        public string CombSide
        {
            get { return _CombSide; }
            set { _CombSide = value; Notify("CombSide"); }
        }

        public string StatusMsg
        {
            get { return _StatusMsg; }
            set { _StatusMsg = value; Notify("StatusMsg"); }
        }

        /// <summary>
        /// Setting ExecType does not refresh ExecTypeString. A caller that changes the type code
        /// must set the text as well, or the grid will show the old text.
        /// </summary>
        public string ExecType
        {
            get { return _ExecType; }
            set { _ExecType = value; Notify("ExecType"); }
        }

        public string InsertTime
        {
            get { return _InsertTime; }
            set { _InsertTime = value; Notify("InsertTime"); }
        }

        public string FilledTime
        {
            get { return _FilledTime; }
            set { _FilledTime = value; Notify("FilledTime"); }
        }

        public string OptCombCode
        {
            get { return _OptCombCode; }
            set { _OptCombCode = value; Notify("OptCombCode"); }
        }

        public string OrderID
        {
            get { return _OrderID; }
            set { _OrderID = value; Notify("OrderID"); }
        }

        public string FilledID
        {
            get { return _FilledID; }
            set { _FilledID = value; Notify("FilledID"); }
        }

        /// <summary>
        /// Quantity and FilledQuantity are both text, so comparing them as numbers needs a parse by
        /// the caller.
        /// </summary>
        public string Quantity
        {
            get { return _Quantity; }
            set { _Quantity = value; Notify("Quantity"); }
        }

        public string FilledQuantity
        {
            get { return _FilledQuantity; }
            set { _FilledQuantity = value; Notify("FilledQuantity"); }
        }

        public string Symbol
        {
            get { return _Symbol; }
            set { _Symbol = value; Notify("Symbol"); }
        }

        public string SpreadType
        {
            get { return _SpreadType; }
            set { _SpreadType = value; Notify("SpreadType"); }
        }

        /// <summary>
        /// SpreadTypeString comes from the caller and is not computed from SpreadType here, so the
        /// two change independently.
        /// </summary>
        public string SpreadTypeString
        {
            get { return _SpreadTypeString; }
            set { _SpreadTypeString = value; Notify("SpreadTypeString"); }
        }

        public string OptCombID
        {
            get { return _OptCombID; }
            set { _OptCombID = value; Notify("OptCombID"); }
        }

        /// <summary>
        /// Assigning ExecTypeString replaces the derived text without touching ExecType.
        /// </summary>
        public string ExecTypeString
        {
            get { return _ExecTypeString; }
            set { _ExecTypeString = value; Notify("ExecTypeString"); }
        }

        /// <summary>
        /// This is the only non-text field of the row, an int the caller assigns.
        /// </summary>
        public int ColorExecType
        {
            get { return _ColorExecType; }
            set { _ColorExecType = value; Notify("ColorExecType"); }
        }
    }

    /// <summary>
    /// One covered-quantity row of the lock report's QueryCoverQty result: the coverable and the stock quantity of a
    /// symbol for an account, with their display text ("-" when missing).
    /// </summary>
    public class CoverQtyData : INotifyPropertyChanged
    {
        /// <summary>
        /// Notification works the same way as in the other two row types: setters notify and the
        /// constructor is silent.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Each quantity arrives twice, as a decimal and as its display string. The constructor
        /// does not derive one from the other, so the caller decides the text, including the "-"
        /// used when a value is missing.
        /// </summary>
        public CoverQtyData(
            string brokerAccount, string symbol, decimal enableCoverQty, decimal enableStk,
            string enableCoverQtyString, string enableStkString)
        {
            _BrokerAccount = brokerAccount;
            _Symbol = symbol;
            _EnableCoverQty = enableCoverQty;
            _EnableStk = enableStk;
            _EnableCoverQtyString = enableCoverQtyString;
            _EnableStkString = enableStkString;
            // The product name here comes from TCoreAPI.Util.GetProductShowName, not from
            // GetSymbolName as in the lock row. Like there, it is read once, and a later Symbol
            // change does not refresh it.
            _Product = TCoreAPI.Util.GetProductShowName(symbol);
        }

        private string _BrokerAccount;
        private string _Symbol;
        private decimal _EnableCoverQty;
        private decimal _EnableStk;
        private string _EnableCoverQtyString;
        private string _EnableStkString;
        private string _Product;

        /// <summary>
        /// BrokerAccount holds broker and account together in a single string, as the caller builds
        /// it.
        /// </summary>
        public string BrokerAccount
        {
            get { return _BrokerAccount; }
            set { _BrokerAccount = value; Notify("BrokerAccount"); }
        }

        public string Symbol
        {
            get { return _Symbol; }
            set { _Symbol = value; Notify("Symbol"); }
        }

        /// <summary>
        /// Changing EnableCoverQty leaves EnableCoverQtyString unchanged, so a caller updating the
        /// number must set the text too if the grid shows the text column.
        /// </summary>
        public decimal EnableCoverQty
        {
            get { return _EnableCoverQty; }
            set { _EnableCoverQty = value; Notify("EnableCoverQty"); }
        }

        /// <summary>
        /// EnableStk pairs with EnableStkString in the same way: each setter updates and notifies
        /// only its own field.
        /// </summary>
        public decimal EnableStk
        {
            get { return _EnableStk; }
            set { _EnableStk = value; Notify("EnableStk"); }
        }

        public string EnableCoverQtyString
        {
            get { return _EnableCoverQtyString; }
            set { _EnableCoverQtyString = value; Notify("EnableCoverQtyString"); }
        }

        public string EnableStkString
        {
            get { return _EnableStkString; }
            set { _EnableStkString = value; Notify("EnableStkString"); }
        }

        /// <summary>
        /// Product may be assigned directly, and that replaces the name looked up in the
        /// constructor.
        /// </summary>
        public string Product
        {
            get { return _Product; }
            set { _Product = value; Notify("Product"); }
        }
    }
}
