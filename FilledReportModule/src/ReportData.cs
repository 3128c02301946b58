/*
 * Holds one filled report as a bindable grid row. The constructor copies the report's fields and
 * turns the raw match amount into a decimal. It also picks a color code from the side and splits
 * the symbol into the product, call/put and month filter fields. Each setter stores the value and
 * raises PropertyChanged only when the value really differs, so bound cells refresh only when they
 * change. UpdateData later sends a newer report's time, quantity, price and id fields through
 * those setters, while the identity and filter fields keep their constructor values.
 */
using System;
using System.ComponentModel;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using TCoreAPI;

namespace FilledReportModule
{
    public class ReportData : INotifyPropertyChanged
    {
        //列標題
        private string _BrokerID;
        private string _Account;
        private string _ShowAccount;
        private string _ProductName;
        private string _Exchange;
        private string _Symbol;
        private int _Side;
        private string _BuySell;
        private int _MatchQty;
        private long _MatchPrice;
        private long _MatchAmount;

        /// <summary>
        /// This field backs the public MatchAmount. The long _MatchAmount keeps the raw report
        /// value and is read only inside the constructor.
        /// </summary>
        private decimal _dMatchAmount;

        private string _MatchPriceString;
        private string _PositionEffectString;
        private string _Date;
        private string _Time;
        private string _ReportID;
        private string _OrderID;

        //Filter 商品分類
        private string _Product;

        /// <summary>
        /// These are derived from the symbol in the constructor. CallPut stays null when the symbol
        /// contains neither ".C." nor ".P.". Month stays null when the symbol has fewer than five
        /// dot-separated parts.
        /// </summary>
        private string _CallPut;
        private string _Month;

        /// <summary>
        /// This stays 0 unless Side is 1, which gives 3, or 2, which gives 4.
        /// </summary>
        private int _ColorSide;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// PropertyChanged is raised only when a handler is attached. Setters called from the
        /// constructor therefore raise nothing, because no handler can be attached yet.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Lets outside code raise a change for any property name without changing a value, for
        /// example to make a binding re-read a derived column.
        /// </summary>
        public void DoNotify(string propName)
        {
            Notify(propName);
        }

        public ReportData(FilledReport report)
        {
            _BrokerID = report.BrokerID;
            _Account = report.Account;
            _Symbol = report.Symbol;
            _Date = report.TransactDate;
            _Time = report.TransactTime;
            _Exchange = report.Exchange;
            _ProductName = Util.GetProductShowName(report.Symbol);
            _ShowAccount = report.ShowAccount;

            _Side = report.Side;
            _BuySell = report.BuySell;
            _MatchQty = report.MatchQty;
            _MatchPrice = report.MatchPrice;
            _MatchPriceString = report.MatchPriceString;
            _MatchAmount = report.MatchAmount; // 回報內沒有給 就等於long最小值
            // For example, a raw amount of 12,345,000,000,000 divides by 10^10 to give 1234.5. The
            // long.MinValue case skips the division entirely.
            if (_MatchAmount != long.MinValue)
            {
                 _dMatchAmount = (decimal) _MatchAmount/10000000000m;
            }
            else
            {
                 _dMatchAmount = decimal.MinValue; // 給最小值為預設沒有
            }
        
            _PositionEffectString = report.PositionEffectString;
            _OrderID = report.OrderID;
            _ReportID = report.ReportID;
            // This goes through the ColorSide property, but it only stores the value here because
            // nothing is subscribed yet.
            if (_Side == 1) ColorSide = 3;
            else if (_Side == 2) ColorSide = 4;

            // Only option symbols look up the instrument's SetPRIADJ. Any other symbol type leaves
            // primAD empty, so the fourth segment is used whole.
            string primAD = "";
            if (report.SymbolType == SymbolType.Option)
            {
                primAD = Util.GetInstrumentInfo(report.Symbol).SetPRIADJ;
            }
            //Filter 商品分類
            string[] str = _Symbol.Split('.');
            // The symbol needs at least four dot-separated parts, or str[3] throws
            // IndexOutOfRangeException. For example, a fourth segment of XYZ1 gives Product XYZ1
            // with no adjustment value, and XYZ when one is set. An empty fourth segment would
            // make Substring throw.
            if (primAD == null || primAD == "")
            {
                _Product = str[3];
            }
            else
            {
                _Product = str[3].Substring(0,str[3].Length-1);   
            }
            
            // ".C." is tested first, so a symbol containing both markers gets "C".
            if (report.Symbol.Contains(".C."))
            {
                _CallPut = "C";
            }
            else if (report.Symbol.Contains(".P."))
            {
                _CallPut = "P";
            }
            // The fifth dot-separated part, when present, becomes the month filter value.
            String[] strMonths = report.Symbol.Split('.');
            if (strMonths.Length > 4)
            {
                _Month = strMonths[4];
            }
        }

        //顯示Title用
        public string RowTitle
        {
            // This always reads null, and the setter discards whatever it is given.
            get { return null; }
            set { }
        }

        public string BrokerID
        {
            set
            {
                if (_BrokerID == value) return;
                _BrokerID = value;
                Notify("BrokerID");
            }
            get { return _BrokerID; }
        }

        public string Account
        {
            set
            {
                if (_Account == value) return;
                _Account = value;
                Notify("Account");
            }
            get { return _Account; }
        }

        public string ShowAccount
        {
            set
            {
                if (_ShowAccount == value) return;
                _ShowAccount = value;
                Notify("ShowAccount");
            }
            get { return _ShowAccount; }
        }

        public string ProductName
        {
            set
            {
                if (_ProductName == value) return;
                _ProductName = value;
                Notify("ProductName");
            }
            get { return _ProductName; }
        }

        public string Exchange
        {
            set
            {
                if (_Exchange == value) return;
                _Exchange = value;
                Notify("Exchange");
            }
            get { return _Exchange; }
        }

        public string Symbol
        {
            set
            {
                if (_Symbol == value) return;
                _Symbol = value;
                Notify("Symbol");
            }
            get { return _Symbol; }
        }

        public int Side
        {
            set
            {
                if (_Side == value) return;
                _Side = value;
                Notify("Side");
            }
            get { return _Side; }
        }

        public string BuySell
        {
            set
            {
                if (_BuySell == value) return;
                _BuySell = value;
                Notify("BuySell");
            }
            get { return _BuySell; }
        }

        public int MatchQty
        {
            set
            {
                if (_MatchQty == value) return;
                _MatchQty = value;
                Notify("MatchQty");
            }
            get { return _MatchQty; }
        }

        public long MatchPrice
        {
            set
            {
                if (_MatchPrice == value) return;
                _MatchPrice = value;
                Notify("MatchPrice");
            }
            get { return _MatchPrice; }
        }

        public string MatchPriceString
        {
            set
            {
                if (_MatchPriceString == value) return;
                _MatchPriceString = value;
                Notify("MatchPriceString");
                Notify("MatchPriceString2");
            }
            get { return _MatchPriceString; }
        }

        /// <summary>
        /// Returns a blank when MatchPrice is zero or negative, and otherwise MatchPriceString. It
        /// has no field of its own, so the MatchPriceString setter raises this name as well.
        /// </summary>
        public string MatchPriceString2
        {
            set { }
            get
            {
                if (MatchPrice <= 0)
                {
                    return "";
                }
                return MatchPriceString;
            }
        }

        /// <summary>
        /// This reads and writes the decimal field. decimal.MinValue here means the report carried
        /// no amount, and consumers have to treat it that way.
        /// </summary>
        public decimal MatchAmount
        {
            set
            {
                if (_dMatchAmount == value) return;
                _dMatchAmount = value;
                Notify("MatchAmount");
            }
            get { return _dMatchAmount; }
        }

        public string Date
        {
            set
            {
                if (_Date == value) return;
                _Date = value;
                Notify("Date");
            }
            get { return _Date; }
        }

        public string Time
        {
            set
            {
                if (_Time == value) return;
                _Time = value;
                Notify("Time");
            }
            get { return _Time; }
        }

        public string ReportID
        {
            set
            {
                if (_ReportID == value) return;
                _ReportID = value;
                Notify("ReportID");
            }
            get { return _ReportID; }
        }

        public string OrderID
        {
            set
            {
                if (_OrderID == value) return;
                _OrderID = value;
                Notify("OrderID");
            }
            get { return _OrderID; }
        }

        public string PositionEffectString
        {
            set
            {
                if (_PositionEffectString == value) return;
                _PositionEffectString = value;
                Notify("PositionEffectString");
            }
            get { return _PositionEffectString; }
        }

        public string Product
        {
            set
            {
                if (_Product == value) return;
                _Product = value;
                Notify("Product");
            }
            get { return _Product; }
        }

        public string CallPut
        {
            set
            {
                if (_CallPut == value) return;
                _CallPut = value;
                Notify("CallPut");
            }
            get { return _CallPut; }
        }

        public string Month
        {
            set
            {
                if (_Month == value) return;
                _Month = value;
                Notify("Month");
            }
            get { return _Month; }
        }
        public int ColorSide
        {
            set
            {
                if (_ColorSide == value) return;
                _ColorSide = value;
                Notify("ColorSide");
            }
            get { return _ColorSide; }
        }

        /// <summary>
        /// Only date, time, quantity, price, position effect and the two ids are refreshed.
        /// Account, symbol, side, MatchAmount, color and the filter fields keep their constructor
        /// values. Each assignment notifies only when the value differs.
        /// </summary>
        public void UpdateData(FilledReport report)
        {
            Date = report.TransactDate;
            Time = report.TransactTime;
            MatchQty = report.MatchQty;
            MatchPrice = report.MatchPrice;
            MatchPriceString = report.MatchPriceString;
            PositionEffectString = report.PositionEffectString;
            OrderID = report.OrderID;
            ReportID = report.ReportID;
        }
    }
}
