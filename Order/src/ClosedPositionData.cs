/*
 * Carries one closed-position record or a per-symbol summary as bindable properties, each setter
 * storing its value and raising PropertyChanged with its own name. Unlike change-checked setters,
 * these fire on every write, even when the value is unchanged. The two AvgPriceString properties
 * derive display text from the raw long prices and Symbol but raise nothing themselves, so
 * NotifyAll is what refreshes them after the raw fields are written.
 */
using System.ComponentModel;
using System.Windows;

namespace Order
{
    /// <summary>
    /// One closed-position row (ToggleButtons.AccountUpdateQueue from the trade API's closed positions) or one per-symbol summary of
    /// them (ToggleButtons.ClosedPositionsAndAccountButtons). Money fields are already scaled; long.MinValue marks a missing value.
    /// </summary>
    public class ClosedPositionData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Protected, so a subclass can raise notifications for its own properties; the ?. reads
        /// the delegate once, so a listener dropping out mid-call cannot cause a null dereference.
        /// </summary>
        protected void Notify(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// String fields start as null rather than empty, and numeric fields start at 0, until a
        /// caller fills the row.
        /// </summary>
        private string _Index;
        private string _Account;
        private string _AccountName;
        private string _BrokerID;
        private string _BrokerName;
        private string _Symbol;
        private string _Exchange;
        private int _Side;
        private long _OpenPrice;
        private long _ClosePrice;
        private long _LongAvgPrice;
        private long _ShortAvgPrice;
        private int _LongLots;
        private int _ShortLots;
        private int _CloseVolume;
        /// <summary>
        /// Profit, fee and tax are decimal, so sums over many rows keep exact decimal fractions.
        /// </summary>
        private decimal _CloseProfitByDate;
        private decimal _CloseProfitByTrade;
        private decimal _Fee;
        private decimal _Tax;
        private decimal _TodayProfit;
        private int _ColorCloseProfitByDate;
        private int _ColorCloseProfitByTrade;
        private string _OrderID;
        private string _OrgOrderID;
        private string _OpenDate;
        private string _TransactDate;
        private string _SetPRIADJ;

        public string Index
        {
            get { return _Index; }
            // No equality check: assigning the same value still raises PropertyChanged, so filling
            // a row costs one event per field written.
            set { _Index = value; Notify("Index"); }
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

        public string Symbol
        {
            get { return _Symbol; }
            set { _Symbol = value; Notify("Symbol"); }
        }

        public string Exchange
        {
            get { return _Exchange; }
            set { _Exchange = value; Notify("Exchange"); }
        }

        public int Side
        {
            get { return _Side; }
            set { _Side = value; Notify("Side"); }
        }

        public long OpenPrice
        {
            get { return _OpenPrice; }
            set { _OpenPrice = value; Notify("OpenPrice"); }
        }

        public long ClosePrice
        {
            get { return _ClosePrice; }
            set { _ClosePrice = value; Notify("ClosePrice"); }
        }

        public long LongAvgPrice
        {
            get { return _LongAvgPrice; }
            set { _LongAvgPrice = value; Notify("LongAvgPrice"); }
        }

        public long ShortAvgPrice
        {
            get { return _ShortAvgPrice; }
            set { _ShortAvgPrice = value; Notify("ShortAvgPrice"); }
        }

        public int LongLots
        {
            get { return _LongLots; }
            set { _LongLots = value; Notify("LongLots"); }
        }

        public int ShortLots
        {
            get { return _ShortLots; }
            set { _ShortLots = value; Notify("ShortLots"); }
        }

        public int CloseVolume
        {
            get { return _CloseVolume; }
            set { _CloseVolume = value; Notify("CloseVolume"); }
        }

        public decimal CloseProfitByDate
        {
            get { return _CloseProfitByDate; }
            set { _CloseProfitByDate = value; Notify("CloseProfitByDate"); }
        }

        public decimal CloseProfitByTrade
        {
            get { return _CloseProfitByTrade; }
            set { _CloseProfitByTrade = value; Notify("CloseProfitByTrade"); }
        }

        public decimal Fee
        {
            get { return _Fee; }
            set { _Fee = value; Notify("Fee"); }
        }

        public decimal Tax
        {
            get { return _Tax; }
            set { _Tax = value; Notify("Tax"); }
        }

        public decimal TodayProfit
        {
            get { return _TodayProfit; }
            set { _TodayProfit = value; Notify("TodayProfit"); }
        }

        public int ColorCloseProfitByDate
        {
            get { return _ColorCloseProfitByDate; }
            set { _ColorCloseProfitByDate = value; Notify("ColorCloseProfitByDate"); }
        }

        public int ColorCloseProfitByTrade
        {
            get { return _ColorCloseProfitByTrade; }
            set { _ColorCloseProfitByTrade = value; Notify("ColorCloseProfitByTrade"); }
        }

        public string OrderID
        {
            get { return _OrderID; }
            set { _OrderID = value; Notify("OrderID"); }
        }

        public string OrgOrderID
        {
            get { return _OrgOrderID; }
            set { _OrgOrderID = value; Notify("OrgOrderID"); }
        }

        public string OpenDate
        {
            get { return _OpenDate; }
            set { _OpenDate = value; Notify("OpenDate"); }
        }

        public string TransactDate
        {
            get { return _TransactDate; }
            set { _TransactDate = value; Notify("TransactDate"); }
        }

        public string SetPRIADJ
        {
            get { return _SetPRIADJ; }
            set { _SetPRIADJ = value; Notify("SetPRIADJ"); }
        }
        /// <summary>
        /// Evaluated on every read and never notified by name: setting LongAvgPrice raises only
        /// "LongAvgPrice", so a binding to this string stays stale until NotifyAll. Example:
        /// LongAvgPrice = long.MinValue yields "" without calling ConvertToDisplay; any other value
        /// is passed with Symbol, so Symbol must already be set for the text to match the row.
        /// </summary>
        public string LongAvgPriceString => LongAvgPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(Symbol, LongAvgPrice);
        /// <summary>
        /// Same rule for ShortAvgPrice; both strings read Symbol at read time, so changing Symbol
        /// alone changes what they return.
        /// </summary>
        public string ShortAvgPriceString => ShortAvgPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(Symbol, ShortAvgPrice);

        /// <summary>Refreshes every bound column (the summary rows are changed field by field, then shown).</summary>
        public void NotifyAll()
        {
            // An empty property name tells WPF bindings that all properties changed, so every
            // bound value, including the two computed strings, is re-read from one event.
            Notify(string.Empty);
        }
    }
}
