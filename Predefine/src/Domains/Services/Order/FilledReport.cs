/*
 * Holds one fill as a bindable row: matched price as a raw value and as text, quantity and amount,
 * side, open/close and position effect, and the account and symbol it belongs to. Properties
 * notify through Prism's SetProperty, and the BSType setter also announces the derived BuySell
 * text. The key methods build the same account and channel keys as ExecutionReport, add position
 * keys that include side and open/close, and recover the owning execution report's id by cutting
 * Key at its first dash. GetClone returns a shallow copy.
 */
using System;
using System.Windows;
using Prism.Mvvm;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine;
using static System.Windows.Application;

namespace Puzzle.Predefine.Domains.Services.Order
{
    public class FilledReport : BindableBase, IReportTemplate
    {
        private string _OrderID;
        private string _Key;
        private string _UserKey1;
        private string _BrokerID;
        private string _Account;
        private string _Showaccount;

        /// <summary>
        /// 對應查詢主鍵的委託書號, 用來管理回報消息的Key。
        /// </summary>
        private string _ReportID;

        private string _Security;
        private string _Symbol;
        private string _TradeSymbol;
        private string _ProductName;
        private SymbolType _SymbolType;
        private string _Exchange;

        /// <summary>
        /// 成交價
        /// </summary>
        private long _MatchPrice;
        private string _MatchPriceString;
        private long _MatchAmount;

        /// <summary>
        /// 股票單張金額
        /// </summary>
        private int _MatchQty;

        private BSType _BSType;
        private int _Side;

        private int _DisplayDigit;

        private OpenCloseType _OpenClose;

        private int _PositionEffect;
        private string _PositionEffectString;

        private bool _IsMultiLegs;

        private string _TransactDate;
        private string _TransactTime;
        private DateTime _TransactDateTime;

        /// <summary>
        /// Plain auto-property: unlike the other properties it raises no PropertyChanged, so a
        /// binding will not see later changes to it.
        /// </summary>
        public bool IsRecoveredReport { get; set; }

        public bool IsLast
        {
            get { return _IsLast; }
            set { SetProperty(ref _IsLast, value); }
        }

        public string OrderID
        {
            get { return _OrderID; }
            set { SetProperty(ref _OrderID, value); }
        }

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

        public string Security
        {
            get { return _Security; }
            set { SetProperty(ref _Security, value); }
        }

        public string Symbol
        {
            get { return _Symbol; }
            set { SetProperty(ref _Symbol, value); }
        }

        public string TradeSymbol
        {
            get { return _TradeSymbol; }
            set { SetProperty(ref _TradeSymbol, value); }
        }

        public string ProductName
        {
            get { return _ProductName; }
            set { SetProperty(ref _ProductName, value); }
        }

        public SymbolType SymbolType
        {
            get { return _SymbolType; }
            set { SetProperty(ref _SymbolType, value); }
        }

        public string Exchange
        {
            get { return _Exchange; }
            set { SetProperty(ref _Exchange, value); }
        }

        public long MatchPrice
        {
            get { return _MatchPrice; }
            set { SetProperty(ref _MatchPrice, value); }
        }

        public string MatchPriceString
        {
            get { return _MatchPriceString; }
            set { SetProperty(ref _MatchPriceString, value); }
        }

        public long MatchAmount
        {
            get { return _MatchAmount; }
            set { SetProperty(ref _MatchAmount, value); }
        }

        public int MatchQty
        {
            get { return _MatchQty; }
            set { SetProperty(ref _MatchQty, value); }
        }

        public BSType BSType
        {
            get { return _BSType; }

            set
            {
                SetProperty(ref _BSType, value);
                // BuySell has no setter, so its change is raised here to keep bound cells in step
                // with BSType.
                RaisePropertyChanged(nameof(BuySell));
            }
        }
        public string BuySell
        {
            get
            {
                if (BSType == BSType.Buy)
                {
                    // Same resource lookup and ideographic-space padding as
                    // ExecutionReport.BuySell; FindResource throws if the key is missing, and any
                    // other BSType gives an empty string.
                    return Application.Current.FindResource("TradeReport.k30").ToString() + "　";
                }
                else if (BSType == BSType.Sell)
                {
                    return "　" + Application.Current.FindResource("TradeReport.k31").ToString();
                }
                else
                {
                    return "";
                }
            }
        }

        public int Side
        {
            get { return _Side; }
            set { SetProperty(ref _Side, value); }
        }

        public OpenCloseType OpenClose
        {
            get { return _OpenClose; }
            set { SetProperty(ref _OpenClose, value); }
        }

        public string TransactDate
        {
            get { return _TransactDate; }
            set { SetProperty(ref _TransactDate, value); }
        }

        public string TransactTime
        {
            get { return _TransactTime; }
            set { SetProperty(ref _TransactTime, value); }
        }

        public DateTime TransactDateTime
        {
            get { return _TransactDateTime; }
            set { SetProperty(ref _TransactDateTime, value); }
        }

        public bool IsMultiLegs
        {
            get { return _IsMultiLegs; }
            set { SetProperty(ref _IsMultiLegs, value); }
        }

        public int DisplayDigit
        {
            get { return _DisplayDigit; }
            set { SetProperty(ref _DisplayDigit, value); }
        }

        /// <summary>
        /// 未上市櫃. 上市櫃委託   空白
        /// 盤前 .(0830~0900)        揭示資訊 + 鉅額交易
        /// 開始 (開始時間~0915)  競價(或類似階段)
        /// 盤中 (0915~13:30)        撮合階段
        /// 收盤 (13:30~13:35)      收盤動作
        /// 收盤後.(13:35~14:00)  收盤資訊+配對交易
        /// 靜態量 (非交易時段)   靜態量
        /// </summary>
        public string RowTitle { get; set; } = string.Empty;


        /// <summary>
        /// A new fill counts as the last one until IsLast is set to false.
        /// </summary>
        private bool _IsLast = true;

        /// <summary>
        /// 實虧
        /// </summary>
        public long IV { get => _IV; set => SetProperty(ref _IV, value); }
        /// <summary>
        /// IV starts at long.MinValue rather than 0, so a report whose IV was never assigned holds
        /// that value and not zero.
        /// </summary>
        private long _IV = long.MinValue;
        public string IVString { get => _IVString; set => SetProperty(ref _IVString, value); }
        private string _IVString;

        public string ToReportKey() => this.Key;

        /// <summary>
        /// 不管 BsType / OpenClose 轉出執行編號
        /// </summary>
        public string ToExecutionReportKey() => ToExecutionReportID(this.Key);

        public string ToAccountKey()
        {
            return string.Format(PuzzleConstant.AccountKeyFormat, this.Exchange, this.BrokerID, this.Account);
        }

        public string ToChannelKey()
        {
            // Always uses the shared channel format; unlike ExecutionReport there is no group
            // channel, because a fill has no Group field.
            return string.Format(PuzzleConstant.ReportChannelKeyFormat, this.Exchange, this.Symbol, BrokerID, Account);
        }

        public string ToPositionKey()
        {
            // Uses this fill's own side and open/close; the overload below lets a caller build the
            // key for another combination, such as the opposite side, with the same exchange,
            // symbol, broker and account.
            return ToPositionKey(this.BSType, this.OpenClose);
        }

        public string ToPositionKey(BSType bsType, OpenCloseType openClose)
        {
            // string.Format turns the enum arguments into text through their ToString, so the key
            // holds the enum member names, or the number for a value that is not defined.
            return string.Format(PuzzleConstant.PositionKeyFormat, this.Exchange, this.Symbol, BrokerID, Account, bsType, openClose);
        }

        protected static string ToExecutionReportID(string id)
        {
            // Cuts at the first dash only: "A123-2" gives "A123" and "A-B-C" gives "A". When there
            // is no dash (IndexOf returns -1) or the dash is the first character (position 0), the
            // id is returned unchanged, so "-5" stays "-5" and no empty id is produced. The id
            // must not be null.
            int position = id.IndexOf('-');
            if (position <= 0) return id;
            return id.Substring(0, position);
        }

        /// <summary>
        /// A shallow copy of this report.
        /// </summary>
        public FilledReport GetClone()
        {
            // MemberwiseClone copies every field as it is, including the PropertyChanged handler
            // list inherited from BindableBase, so listeners of the original also receive
            // notifications raised by the clone.
            return (FilledReport)MemberwiseClone();
        }
    }
}
