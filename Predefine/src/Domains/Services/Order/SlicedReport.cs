/*
 * Bindable model of one sliced order report. It holds order identity, quantities, scaled integer
 * prices with separate display strings, side and open/close, plus a start and end window. Changing
 * BSType refreshes BuySell, which reads localized labels from the running WPF application's
 * resources. The key methods derive report, execution, account, channel and position keys from the
 * same fields. The account and channel keys use the shared format constants in the same argument
 * order as HedgePool.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Constants;
using System;
using System.Windows;

namespace Puzzle.Predefine.Domains.Services.Order
{
    public class SlicedReport : BindableBase, Interfaces.Services.Order.IReportTemplate
    {
        private int _OrderType;
        private string _ReportID;
        private string _Account;
        private string _BrokerID;
        private string _Showaccount;
        private string _Symbol;
        private string _ProductName;
        private Quote.SymbolType _SymbolType;
        private string _Exchange;
        private int _PositionEffect;
        private string _PositionEffectString;
        private OpenCloseType _OpenClose;
        private int _OriginalQty;
        private int _OrderQty;
        private int _CumQty;
        private int _LeavesQty;
        /// <summary>
        /// Price and AvgPrice are integers, and PriceString and AvgPriceString are set separately.
        /// Nothing here converts between them, so callers must keep each pair in step.
        /// </summary>
        private Int64 _Price;
        private string _PriceString;
        private Int64 _AvgPrice;
        private string _AvgPriceString;
        private int _ExecType;
        private string _Status;
        private string _Key;
        private string _UserKey1;
        private string _UserKey2;
        private string _UserKey3;
        private int _Side;
        private BSType _BSType;

        /// <summary>
        /// StartTime and EndTime text are stored apart from their DateTime versions, and neither
        /// setter updates the other.
        /// </summary>
        private string _StartTime;
        private DateTime _StartDateTime;
        private string _EndTime;
        private DateTime _EndDateTime;

        public bool IsLast
        {
            get { return _IsLast; }
            set { SetProperty(ref _IsLast, value); }
        }
        private bool _IsLast = true; 
        public string Key
        {
            get { return _Key; }
            set { SetProperty(ref _Key, value); }
        }

        public string UserKey1
        {
            get { return _UserKey1; }
            set { SetProperty(ref _UserKey1, value); }
        }

        public string UserKey2
        {
            get { return _UserKey2; }
            set { SetProperty(ref _UserKey2, value); }
        }

        public string UserKey3
        {
            get { return _UserKey3; }
            set { SetProperty(ref _UserKey3, value); }
        }

        public int PositionEffect
        {
            get { return _PositionEffect; }
            set { SetProperty(ref _PositionEffect, value); }
        }

        public string PositionEffectString
        {
            get { return _PositionEffectString; }
            set { SetProperty(ref _PositionEffectString, value); }
        }

        public OpenCloseType OpenClose
        {
            get { return _OpenClose; }
            set { SetProperty(ref _OpenClose, value); }
        }

        public string BrokerID
        {
            get { return _BrokerID; }
            set { SetProperty(ref _BrokerID, value); }
        }

        public string Account
        {
            get { return _Account; }
            set { SetProperty(ref _Account, value); }
        }

        public string ShowAccount
        {
            get { return _Showaccount; }
            set { SetProperty(ref _Showaccount, value); }
        }

        public string ReportID
        {
            get { return _ReportID; }
            set { SetProperty(ref _ReportID, value); }
        }

        public string Symbol
        {
            get { return _Symbol; }
            set { SetProperty(ref _Symbol, value); }
        }

        public string ProductName
        {
            get { return _ProductName; }
            set { SetProperty(ref _ProductName, value); }
        }

        public Quote.SymbolType SymbolType
        {
            get { return _SymbolType; }
            set { SetProperty(ref _SymbolType, value); }
        }

        public string Exchange
        {
            get { return _Exchange; }
            set { SetProperty(ref _Exchange, value); }
        }

        public BSType BSType
        {
            get { return _BSType; }
            // Also raises "BuySell", because that label is computed from BSType and has no setter
            // of its own to notify bindings.
            set { SetProperty(ref _BSType, value); RaisePropertyChanged("BuySell"); }
        }

        /// <summary>
        /// Needs Application.Current to exist, and FindResource throws if a resource key is
        /// missing. The buy label gets a trailing full-width space and the sell label a leading
        /// one, so the two are padded on opposite sides. Any other BSType value gives an empty
        /// string.
        /// </summary>
        public string BuySell
        {
            get
            {
                if (BSType == BSType.Buy)
                {
                    return Application.Current.FindResource("TradeReport.k30").ToString() + "　";
                }
                else if (BSType == BSType.Sell)
                {
                    return "　" + Application.Current.FindResource("TradeReport.k31").ToString();
                }
                return "";
            }
        }

        public int Side
        {
            get { return _Side; }
            set { SetProperty(ref _Side, value); }
        }

        public int ExecType
        {
            get { return _ExecType; }
            set { SetProperty(ref _ExecType, value); }
        }

        public string Status
        {
            get { return _Status; }
            set { SetProperty(ref _Status, value); }
        }

        public int OriginalQty
        {
            get { return _OriginalQty; }
            set { SetProperty(ref _OriginalQty, value); }
        }

        public Int64 AvgPrice
        {
            get { return _AvgPrice; }
            set { SetProperty(ref _AvgPrice, value); }
        }

        public string AvgPriceString
        {
            get { return _AvgPriceString; }
            set { SetProperty(ref _AvgPriceString, value); }
        }

        public int OrderQty
        {
            get { return _OrderQty; }
            set { SetProperty(ref _OrderQty, value); }
        }

        public int CumQty
        {
            get { return _CumQty; }
            set { SetProperty(ref _CumQty, value); }
        }

        public int LeavesQty
        {
            get { return _LeavesQty; }
            set { SetProperty(ref _LeavesQty, value); }
        }

        public Int64 Price
        {
            get { return _Price; }
            set { SetProperty(ref _Price, value); }
        }

        public string PriceString
        {
            get { return _PriceString; }
            set { SetProperty(ref _PriceString, value); }
        }

        public int OrderType
        {
            get { return _OrderType; }
            set { SetProperty(ref _OrderType, value); }
        }

        public string StartTime
        {
            get { return _StartTime; }
            set { SetProperty(ref _StartTime, value); }
        }
        public DateTime StartDateTime
        {
            get { return _StartDateTime; }
            set { SetProperty(ref _StartDateTime, value); }
        }
        public string EndTime
        {
            get { return _EndTime; }
            set { SetProperty(ref _EndTime, value); }
        }
        public DateTime EndDateTime
        {
            get { return _EndDateTime; }
            set { SetProperty(ref _EndDateTime, value); }
        }
        /// <summary>
        /// RowTitle starts empty rather than null. AddTime is stamped once when the instance is
        /// constructed and does not follow later edits.
        /// </summary>
        public string RowTitle { get; set; } = string.Empty;
        public DateTime AddTime { get; set; } = DateTime.Now;

        /// <summary>
        /// The report key is the raw Key, whereas the execution key below trims it.
        /// </summary>
        public string ToReportKey()
        {
            return Key;
        }

        /// <summary>
        /// Throws if Key is null, because IndexOf is called on it.
        /// </summary>
        public string ToExecutionReportKey()
        {
            return ToExecutionReportID(Key);
        }
        /// <summary>
        /// The Account field fills the account slot of the shared format, so a report and a
        /// HedgePool entry with the same exchange, broker and account produce equal keys.
        /// </summary>
        public string ToAccountKey()
        {
            return string.Format(
                PuzzleConstant.AccountKeyFormat,
                Exchange,
                BrokerID,
                Account);
        }

        public string ToChannelKey()
        {
            return string.Format(
                PuzzleConstant.ChannelKeyFormat,
                Exchange,
                Symbol,
                BrokerID,
                Account);
        }

        /// <summary>
        /// Uses this report's own side and open/close. The overload below lets a caller build the
        /// key for another combination on the same channel, such as the opposite side.
        /// </summary>
        public string ToPositionKey()
        {
            return ToPositionKey(BSType, OpenClose);
        }
        /// <summary>
        /// The enum arguments are formatted by their names through string.Format, so renaming an
        /// enum member changes every key built from it.
        /// </summary>
        public string ToPositionKey(BSType bsType, OpenCloseType openClose)
        {
            return string.Format(PuzzleConstant.PositionKeyFormat,
                Exchange,
                Symbol,
                BrokerID,
                Account,
                bsType,
                openClose);
        }

        /// <summary>
        /// Returns the text before the first dash. For example, "123-4" gives "123". "12345" has no
        /// dash and is returned whole, and "-5" is also returned whole, because an index of 0 fails
        /// the index &gt; 0 test.
        /// </summary>
        protected static string ToExecutionReportID(string id)
        {
            var index = id.IndexOf('-');
            return index > 0 ? id.Substring(0, index) : id;
        }
    }
}
