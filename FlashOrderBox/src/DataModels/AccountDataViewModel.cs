/*
 * Holds one trading account's identity, position quantities, prices, profit figures and option
 * risk values as state for data binding, raising PropertyChanged through Notify from the setters
 * that notify. Numeric fields use decimal.MinValue or long.MinValue as a no-value marker, which
 * the private formatters render as "-" and the colour rules treat as neutral. Several setters
 * notify the name of a derived read-only property rather than their own, so the view re-reads a
 * formatted string or computed colour. Symbol and the account-detail setters raise nothing. The
 * six-argument constructor builds AccountDisplay once, and AccountDataClear resets most values
 * back through the setters.
 */
using I4Framework;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace FlashOrderBox.DataModels
{
    public class AccountDataViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every caller here passes the property name as a literal, so the caller-name default is
        /// not used. A misspelt name raises an event no binding listens for, and the bound value
        /// silently stops refreshing. With no subscribers, nothing is raised.
        /// </summary>
        protected void Notify([CallerMemberName] string propName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Position quantities start at 0, not at a marker. ShortQtyString and LongQtyString
        /// therefore show "0" for an empty side, never "-".
        /// </summary>
        private int _ShortQty;

        private int _LongQty;

        private int _SumQty;

        private int _TodayBuyQty;

        private int _TodaySellQty;

        /// <summary>
        /// 帳號內碼
        /// </summary>
        private string _Account = "";

        /// <summary>
        /// 帳號名稱
        /// </summary>
        private string _AccountName = "";

        /// <summary>
        /// 券商ID
        /// </summary>
        private string _BrokerID = "";

        /// <summary>
        /// 券商群組
        /// </summary>
        private string _BrokerGroup = "";

        /// <summary>
        /// 帳號顯示字串
        /// </summary>
        private string _AccountDisplay = "";

        /// <summary>
        /// 券商名稱
        /// </summary>
        private string _BrokerName = "";

        /// <summary>
        /// 帳號類型 (BF、SO)
        /// </summary>
        private string _AccountType = "";

        /// <summary>
        /// 目前報價的交易所
        /// </summary>
        private string _OrderExchange = "";

        /// <summary>
        /// 權益數
        /// </summary>
        private decimal _Margin = decimal.MinValue;

        /// <summary>
        /// Prices start at decimal.MinValue, the same no-value marker AccountDataClear restores.
        /// Any code that compares or formats these values must check for it first.
        /// </summary>
        private decimal _ShortAvgPrice = decimal.MinValue;

        private decimal _LongAvgPrice = decimal.MinValue;

        private decimal _OpenPrice = decimal.MinValue;

        /// <summary>
        /// These strings are stored text, set independently of the decimal prices above. Nothing in
        /// this class derives one from the other.
        /// </summary>
        private string _ShortAvgPriceString = "";

        private string _LongAvgPriceString = "";

        private string _OpenPriceString = "";

        /// <summary>
        /// Read through convertDigitlen by SumAvgPriceString, so its display precision depends on
        /// whatever Symbol holds when the view re-reads it.
        /// </summary>
        private decimal _SumAvgPrice = decimal.MinValue;

        /// <summary>
        /// Equity figures arrive as ready-formatted text. Clearing sets them to empty, not to "-".
        /// </summary>
        private string _ExcessEquity = string.Empty;

        private string _TryExcessEquity = string.Empty;

        /// <summary>
        /// Read only by FloatProfitString, which renders it with N0 grouping, or "-" while it holds
        /// the marker.
        /// </summary>
        private decimal _FloatProfit = decimal.MinValue;

        private decimal _TodayProfit = decimal.MinValue;

        /// <summary>
        /// Starts as null rather than "-". It shows "-" only after AccountDataClear runs or a
        /// caller assigns it.
        /// </summary>
        private string todayProfitString;

        /// <summary>
        /// Instrument code that convertDigitlen uses to look up tick size. While it is empty,
        /// prices are printed with plain decimal ToString.
        /// </summary>
        private string _Symbol = "";

        /// <summary>
        /// The by-trade and by-date totals drive their own foreground colour codes in their
        /// setters. The per-side values further down do not.
        /// </summary>
        private decimal _FloatProfitByTrade = decimal.MinValue;

        private decimal _FloatProfitByDate = decimal.MinValue;

        /// <summary>
        /// These display strings start null and become "-" only through AccountDataClear or an
        /// explicit assignment.
        /// </summary>
        private string _FloatProfitByTradeString;

        private string _FloatProfitByDateString;

        private decimal _LongFloatProfitByTrade = decimal.MinValue;

        private decimal _ShortFloatProfitByTrade = decimal.MinValue;

        private decimal _LongFloatProfitByDate = decimal.MinValue;

        private decimal _ShortFloatProfitByDate = decimal.MinValue;

        private string _LongFloatProfitByTradeString;

        private string _ShortFloatProfitByTradeString;

        private string _LongFloatProfitByDateString;

        private string _ShortFloatProfitByDateString;

        /// <summary>
        /// 今日获利报价颜色 Foreground
        /// </summary>
        private int _ColorTodayProfitForeground = 82;

        /// <summary>
        /// 逐日获利报价颜色 Foreground
        /// </summary>
        private int _ColorProfitByDateForeground = 82;

        /// <summary>
        /// 逐笔获利报价颜色 Foreground
        /// </summary>
        private int _ColorProfitByTradeForeground = 82;

        /// <summary>
        /// Flash Order Box多空持倉背景颜色
        /// </summary>
        private int _ColorBackground;

        /// <summary>
        /// Flash Order Box多空持倉字體颜色
        /// </summary>
        private int _ColorForeground;

        /// <summary>
        /// Greek display text is kept separately from the long values below. Setting one does not
        /// update the other.
        /// </summary>
        private string _Delta = "";

        private string _Gamma = "";

        private string _Theta = "";

        private string _Vega = "";

        /// <summary>
        /// long.MinValue makes the matching Color* property return 0, the same as a zero value.
        /// </summary>
        private long _lDelta = long.MinValue;

        private long _lGamma = long.MinValue;

        private long _lTheta = long.MinValue;

        private long _lVega = long.MinValue;

        /// <summary>
        /// The field initialisers already leave numeric values at their markers, so a view bound to
        /// a fresh instance shows "-" in the formatted getters until data arrives.
        /// </summary>
        public AccountDataViewModel()
        {
            this._Account = "";
            this._AccountName = "";
            this._BrokerID = "";
            this._AccountDisplay = "";
        }

        /// <summary>
        /// Assigns through the property setters, so each setter that notifies raises its event and
        /// bound views refresh. It does not touch Symbol, BrokerGroup, TodayBuyQty, TodaySellQty or
        /// the FloatProfit field behind FloatProfitString.
        /// </summary>
        public void AccountDataClear()
        {
            Account = "";
            AccountName = "";
            BrokerID = "";
            AccountDisplay = "";
            BrokerName = "";
            AccountType = "";
            OrderExchange = "";
            // Margin has a private setter and raises no notification, so only the stored value
            // changes.
            Margin = decimal.MinValue;
            // Quantities reset to 0, so ShortQtyString and LongQtyString show "0", not "-".
            ShortQty = 0;
            LongQty = 0;
            SumQty = 0;
            SumAvgPrice = decimal.MinValue;
            ShortAvgPrice = decimal.MinValue;
            LongAvgPrice = decimal.MinValue;
            OpenPrice = decimal.MinValue;
            ExcessEquity = string.Empty;
            TryExcessEquity = string.Empty;
            ShortAvgPriceString = "";
            LongAvgPriceString = "";
            OpenPriceString = "";
            FloatProfitByTrade = decimal.MinValue;
            FloatProfitByDate = decimal.MinValue;
            LongFloatProfitByDate = decimal.MinValue;
            LongFloatProfitByTrade = decimal.MinValue;
            ShortFloatProfitByDate = decimal.MinValue;
            ShortFloatProfitByTrade = decimal.MinValue;
            // Going through the TodayProfit setter also moves ColorTodayProfitForeground to 82
            // when it held another code. TodayProfitString is cleared separately on the next line.
            TodayProfit = decimal.MinValue;
            TodayProfitString = "-";
            // 6 and 4 are the same pair checkqty assigns when neither side is marked as empty.
            ColorBackground = 6;
            ColorForeground = 4;
            LongFloatProfitByTradeString = "-";
            ShortFloatProfitByTradeString = "-";
            FloatProfitByTradeString = "-";
            LongFloatProfitByDateString = "-";
            ShortFloatProfitByDateString = "-";
            FloatProfitByDateString = "-";
            Delta = "";
            Gamma = "";
            Theta = "";
            Vega = "";
            // Each l-value setter also notifies its Color* property, which reads 0 once the marker
            // is stored.
            lDelta = long.MinValue;
            lGamma = long.MinValue;
            lTheta = long.MinValue;
            lVega = long.MinValue;
        }

        /// <summary>
        /// 帳號資料 初始化
        /// </summary>
        public AccountDataViewModel(string account, string accountname, string brokerid, string brokderName, string accountType, string orderExchange)
        {
            // Fields are written directly, with no notifications, which is sufficient at
            // construction because nothing can be subscribed yet. Later changes to these
            // properties do not rebuild AccountDataViewModel's display text.
            this._Account = account;
            this._AccountName = accountname;
            this._BrokerID = brokerid;
            this._AccountType = accountType;
            this._BrokerName = brokderName;
            this._OrderExchange = orderExchange;

            // The pattern matches each single character and appends a slash after it. For example,
            // "SF" becomes "S/F/". Trim strips only whitespace, so the trailing slash stays until
            // the next step.
            string accountType1 = Regex.Replace(this._AccountType, ".{1}", "$0/").Trim();
            // An empty type gives "" and skips the block, leaving the label's last parentheses
            // empty. A one-letter type such as "S" gives "S/" (length 2) and is still processed.
            if (accountType1.Length > 1)
            {
                // For example, "S/F/" becomes "S/F".
                accountType1 = accountType1.Substring(0, accountType1.Length - 1);    //去掉最后的斜線
                // The replacements are case-sensitive and run in order S, F, O on the partly
                // replaced text. For example, "F/O" becomes the AccountType.F resource text, a
                // slash, then the AccountType.O resource text.
                accountType1 = accountType1.Replace("S", Func.GetResource("AccountType.S", "Stock").ToString());
                accountType1 = accountType1.Replace("F", Func.GetResource("AccountType.F", "Future").ToString());
                accountType1 = accountType1.Replace("O", Func.GetResource("AccountType.O", "Option").ToString());
            }

            // The `|` operator evaluates both StartsWith calls. Either prefix keeps the whole
            // account code in the label instead of splitting it on '-'.
            if ((this._Account.StartsWith("1998_") | this._Account.StartsWith("1999_")))
            {
                this._AccountDisplay = this._Account + " (" + this._AccountName + ") (" + accountType1 + ")";
            }
            else
            {
                // Only the second '-'-separated part is shown. Any later parts are dropped. For
                // example, "B1-778899-X" shows "778899".
                string[] accarray = this._Account.Split('-');
                if (accarray.Length > 1)
                {
                    // For example, account "B1-778899", name "Main" and type "FO" give "778899
                    // (Main) (F-text/O-text)", where each letter stands for its resource text.
                    this._AccountDisplay = accarray[1] + " (" + this._AccountName + ") (" + accountType1 + ")";
                }
                else
                {
                    this._AccountDisplay = this._Account + " (" + this._AccountName + ") (" + accountType1 + ")";
                }
            }
        }

        /// <summary>
        /// 商品代號
        /// </summary>
        public string Symbol
        {
            get { return this._Symbol; }
            // Raises no notification. SumAvgPriceString reads Symbol only when SumAvgPrice
            // changes, so set Symbol before the price for the new tick size to apply.
            set
            {
                if
                (this._Symbol == value)
                    return;
                this._Symbol = value;
            }
        }

        public int SumQty
        {
            get { return this._SumQty; }
            set
            {
                if
                (this._SumQty == value)
                    return;
                this._SumQty = value;
                this.Notify("SumQty");
            }
        }

        public int TodayBuyQty
        {
            get { return this._TodayBuyQty; }
            set
            {
                if
                (this._TodayBuyQty == value)
                    return;
                this._TodayBuyQty = value;
                this.Notify("TodayBuyQty");
            }
        }

        public int TodaySellQty
        {
            get { return this._TodaySellQty; }
            set
            {
                if
                (this._TodaySellQty == value)
                    return;
                this._TodaySellQty = value;
                this.Notify("TodaySellQty");
            }
        }

        public decimal SumAvgPrice
        {
            get { return this._SumAvgPrice; }
            // Notifies SumAvgPriceString, not SumAvgPrice, so the view re-runs convertDigitlen. A
            // binding to SumAvgPrice itself would not refresh.
            set
            {
                if
                (this._SumAvgPrice == value)
                    return;
                this._SumAvgPrice = value;
                this.Notify("SumAvgPriceString");
            }
        }

        public int ShortQty
        {
            get { return this._ShortQty; }
            // Notifies ShortQtyString only. Bind to that name for the value to update on screen.
            set
            {
                if
                (this._ShortQty == value)
                    return;
                this._ShortQty = value;
                this.Notify("ShortQtyString");
            }
        }

        public int LongQty
        {
            get { return this._LongQty; }
            // Notifies LongQtyString only, in the same way ShortQty notifies its string form.
            set
            {
                if
                (this._LongQty == value)
                    return;
                this._LongQty = value;
                this.Notify("LongQtyString");
            }
        }

        /// <summary>
        /// 空头均价
        /// </summary>
        public decimal ShortAvgPrice
        {
            get { return this._ShortAvgPrice; }
            // Changing the decimal price does not update ShortAvgPriceString. Callers set the
            // formatted text separately.
            set
            {
                if
                (this._ShortAvgPrice == value)
                    return;
                this._ShortAvgPrice = value;
                this.Notify("ShortAvgPrice");
            }
        }

        /// <summary>
        /// 多头均价
        /// </summary>
        public decimal LongAvgPrice
        {
            get { return this._LongAvgPrice; }
            set
            {
                if
                (this._LongAvgPrice == value)
                    return;
                this._LongAvgPrice = value;
                this.Notify("LongAvgPrice");
            }
        }

        /// <summary>
        /// 开盘价
        /// </summary>
        public decimal OpenPrice
        {
            get { return this._OpenPrice; }
            set
            {
                if
                (this._OpenPrice == value)
                    return;
                this._OpenPrice = value;
                this.Notify("OpenPrice");
            }
        }

        /// <summary>
        /// 空头均价
        /// </summary>
        public string ShortAvgPriceString
        {
            get { return this._ShortAvgPriceString; }
            set
            {
                if
                (this._ShortAvgPriceString == value)
                    return;
                this._ShortAvgPriceString = value;
                this.Notify("ShortAvgPriceString");
            }
        }

        /// <summary>
        /// 多头均价
        /// </summary>
        public string LongAvgPriceString
        {
            get { return this._LongAvgPriceString; }
            set
            {
                if
                (this._LongAvgPriceString == value)
                    return;
                this._LongAvgPriceString = value;
                this.Notify("LongAvgPriceString");
            }
        }

        /// <summary>
        /// 开盘价
        /// </summary>
        public string OpenPriceString
        {
            get { return this._OpenPriceString; }
            set
            {
                if
                (this._OpenPriceString == value)
                    return;
                this._OpenPriceString = value;
                this.Notify("OpenPriceString");
            }
        }

        /// <summary>
        /// 証券 超額權益
        /// </summary>
        public string ExcessEquity
        {
            get { return this._ExcessEquity; }
            set
            {
                if
                (this._ExcessEquity == value)
                    return;
                this._ExcessEquity = value;
                this.Notify("ExcessEquity");
            }
        }

        /// <summary>
        /// 証券 嘗試超額權益
        /// </summary>
        public string TryExcessEquity
        {
            get { return this._TryExcessEquity; }
            set
            {
                if
                (this._TryExcessEquity == value)
                    return;
                this._TryExcessEquity = value;
                this.Notify("TryExcessEquity");
            }
        }

        /// <summary>
        /// 今日获利 报价用
        /// </summary>
        public string TodayProfitString
        {
            get { return this.todayProfitString; }
            set
            {
                if (todayProfitString == value)
                    return;
                this.todayProfitString = value;
                this.Notify("TodayProfitString");
            }
        }

        /// <summary>
        /// 今日获利
        /// </summary>
        public decimal TodayProfit
        {
            get { return this._TodayProfit; }
            // Picks the foreground code from the value rounded to a whole number, not from the raw
            // decimal. TodayProfitString is not touched here.
            set
            {
                if
                    (this._TodayProfit == value)
                    return;
                this._TodayProfit = value;

                // N0 rounds to an integer with group separators. For example, 0.4 becomes "0",
                // which parses back to 0, so a small profit shows the flat code 82. A value of 3.6
                // becomes "4" and gives 80.
                string todayProfitTmp = this._TodayProfit.ToString("N0");
                decimal temp = 0;
                // The default number style accepts the group separators N0 produces. If parsing
                // failed, TryParse would leave temp at 0, which selects 82.
                bool success = decimal.TryParse(todayProfitTmp, out temp);

                // The marker survives the N0 round trip as decimal.MinValue and maps to 82, the
                // same as zero.
                if (temp == decimal.MinValue)
                {
                    this.ColorTodayProfitForeground = 82;
                }
                else if (temp < 0)//下跌
                {
                    this.ColorTodayProfitForeground = 81;
                }
                else if (temp > 0)//上涨
                {
                    this.ColorTodayProfitForeground = 80;
                }
                else if (temp == 0)//平
                {
                    this.ColorTodayProfitForeground = 82;
                }
            }
        }

        /// <summary>
        /// 逐笔获利
        /// </summary>
        public decimal FloatProfitByTrade
        {
            get { return this._FloatProfitByTrade; }
            set
            {
                // Unlike TodayProfit, this compares the raw value, so 0.4 selects 80 here.
                if (this._FloatProfitByTrade == value)
                    return;
                this._FloatProfitByTrade = value;

                if (this._FloatProfitByTrade == decimal.MinValue)
                {
                    this.ColorProfitByTradeForeground = 82;
                }
                else if (this._FloatProfitByTrade < 0)//下跌
                {
                    this.ColorProfitByTradeForeground = 81;
                }
                else if (this._FloatProfitByTrade > 0)//上涨
                {
                    this.ColorProfitByTradeForeground = 80;
                }
                else if (this._FloatProfitByTrade == 0)//平
                {
                    this.ColorProfitByTradeForeground = 82;
                }
            }
        }

        /// <summary>
        /// 逐日获利
        /// </summary>
        public decimal FloatProfitByDate
        {
            get { return this._FloatProfitByDate; }
            set
            {
                // Uses the same mapping as FloatProfitByTrade: negative gives 81, positive gives
                // 80, and zero or the marker gives 82.
                if (this._FloatProfitByDate == value)
                    return;
                this._FloatProfitByDate = value;

                if (this._FloatProfitByDate == decimal.MinValue)
                {
                    this.ColorProfitByDateForeground = 82;
                }
                else if (this._FloatProfitByDate < 0)//下跌
                {
                    this.ColorProfitByDateForeground = 81;
                }
                else if (this._FloatProfitByDate > 0)//上涨
                {
                    this.ColorProfitByDateForeground = 80;
                }
                else if (this._FloatProfitByDate == 0)//平
                {
                    this.ColorProfitByDateForeground = 82;
                }
            }
        }

        /// <summary>
        /// 多头逐笔获利
        /// </summary>
        public decimal LongFloatProfitByTrade
        {
            get { return this._LongFloatProfitByTrade; }
            // The per-side profit setters store the value only. They raise no notification and set
            // no colour.
            set
            {
                if (this._LongFloatProfitByTrade == value)
                    return;
                this._LongFloatProfitByTrade = value;
            }
        }

        /// <summary>
        /// 空头逐笔获利
        /// </summary>
        public decimal ShortFloatProfitByTrade
        {
            get { return this._ShortFloatProfitByTrade; }
            set
            {
                if (this._ShortFloatProfitByTrade == value)
                    return;
                this._ShortFloatProfitByTrade = value;
            }
        }

        /// <summary>
        /// 多头逐日获利
        /// </summary>
        public decimal LongFloatProfitByDate
        {
            get { return this._LongFloatProfitByDate; }
            set
            {
                if (this._LongFloatProfitByDate == value)
                    return;
                this._LongFloatProfitByDate = value;
            }
        }

        /// <summary>
        /// 空头逐日获利
        /// </summary>
        public decimal ShortFloatProfitByDate
        {
            get { return this._ShortFloatProfitByDate; }
            set
            {
                if (this._ShortFloatProfitByDate == value)
                    return;
                this._ShortFloatProfitByDate = value;
            }
        }

        /// <summary>
        /// 权益
        /// </summary>
        private decimal Margin
        {
            get { return this._Margin; }
            // Private, and it raises no notification. Inside this class it is only assigned by
            // AccountDataClear.
            set
            {
                if (this._Margin == value)
                    return;
                this._Margin = value;
            }
        }

        /// <summary>
        /// 权益数
        /// </summary>
        private string MarginString
        {
            // Uses convertString's default "N" format, for example 1234.56 becomes "1,234.56"
            // under a culture with comma grouping. The marker gives "-".
            get { return convertString(this._Margin); }
            set { }
        }

        /// <summary>
        /// 空头数量
        /// </summary>
        public string ShortQtyString
        {
            // Formats the int directly, so 0 shows as "0".
            get { return this._ShortQty.ToString(); }
            // The empty setter discards any write. The value comes only from ShortQty.
            set { }
        }

        /// <summary>
        /// 多头数量
        /// </summary>
        public string LongQtyString
        {
            get { return this._LongQty.ToString(); }
            set { }
        }

        /// <summary>
        /// 浮动损益
        /// </summary>
        public string FloatProfitString
        {
            // Format option 2 selects N0, for example 1234.56 becomes "1,235". The marker gives
            // "-".
            get { return convertString(this._FloatProfit, 2); }
            set { }
        }

        public string SumAvgPriceString
        {
            // Computed on every read from _SumAvgPrice and Symbol. The empty setter ignores
            // writes.
            get { return convertDigitlen(this._SumAvgPrice); }
            set { }
        }

        public string FloatProfitByTradeString
        {
            get { return this._FloatProfitByTradeString; }
            // Plain stored text, not derived from FloatProfitByTrade. Updating the decimal leaves
            // this string as it was.
            set
            {
                if (this._FloatProfitByTradeString == value)
                    return;
                this._FloatProfitByTradeString = value;
                this.Notify("FloatProfitByTradeString");
            }
        }

        public string FloatProfitByDateString
        {
            get { return this._FloatProfitByDateString; }
            set
            {
                if (this._FloatProfitByDateString == value)
                    return;
                this._FloatProfitByDateString = value;
                this.Notify("FloatProfitByDateString");
            }
        }

        public string LongFloatProfitByTradeString
        {
            get { return this._LongFloatProfitByTradeString; }
            set
            {
                if (this._LongFloatProfitByTradeString == value)
                    return;
                this._LongFloatProfitByTradeString = value;
                this.Notify("LongFloatProfitByTradeString");
            }
        }

        public string ShortFloatProfitByTradeString
        {
            get { return this._ShortFloatProfitByTradeString; }
            set
            {
                if (this._ShortFloatProfitByTradeString == value)
                    return;
                this._ShortFloatProfitByTradeString = value;
                this.Notify("ShortFloatProfitByTradeString");
            }
        }

        public string LongFloatProfitByDateString
        {
            get { return this._LongFloatProfitByDateString; }
            set
            {
                if (this._LongFloatProfitByDateString == value)
                    return;
                this._LongFloatProfitByDateString = value;
                this.Notify("LongFloatProfitByDateString");
            }
        }

        public string ShortFloatProfitByDateString
        {
            get { return this._ShortFloatProfitByDateString; }
            set
            {
                if (this._ShortFloatProfitByDateString == value)
                    return;
                this._ShortFloatProfitByDateString = value;
                this.Notify("ShortFloatProfitByDateString");
            }
        }

        /// <summary>
        /// 当日获利字色
        /// </summary>
        public int ColorTodayProfitForeground
        {
            get { return this._ColorTodayProfitForeground; }
            // Changed by the TodayProfit setter as well as by direct assignment.
            set
            {
                if (this._ColorTodayProfitForeground == value)
                    return;
                this._ColorTodayProfitForeground = value;
                this.Notify("ColorTodayProfitForeground");
            }
        }

        /// <summary>
        /// 逐日获利字色
        /// </summary>
        public int ColorProfitByDateForeground
        {
            get { return this._ColorProfitByDateForeground; }
            set
            {
                if (this._ColorProfitByDateForeground == value)
                    return;
                this._ColorProfitByDateForeground = value;
                this.Notify("ColorProfitByDateForeground");
            }
        }

        /// <summary>
        /// 逐笔获利字色
        /// </summary>
        public int ColorProfitByTradeForeground
        {
            get { return this._ColorProfitByTradeForeground; }
            set
            {
                if (this._ColorProfitByTradeForeground == value)
                    return;
                this._ColorProfitByTradeForeground = value;
                this.Notify("ColorProfitByTradeForeground");
            }
        }

        public int ColorBackground
        {
            // Defaults to 0 until AccountDataClear or checkqty assigns 6, 1 or 3.
            get { return this._ColorBackground; }
            set
            {
                if (this._ColorBackground == value)
                    return;
                this._ColorBackground = value;
                this.Notify("ColorBackground");
            }
        }

        public int ColorForeground
        {
            get { return this._ColorForeground; }
            set
            {
                if (this._ColorForeground == value)
                    return;
                this._ColorForeground = value;
                this.Notify("ColorForeground");
            }
        }

        /// <summary>
        /// Chooses the colour pair from the quantity strings. Both equal "-" gives 6/4, only the
        /// long side gives 1/6, only the short side gives 3/6, and otherwise it gives 6/4. Since
        /// the quantity strings come from int.ToString, they are not "-" for any stored quantity,
        /// so the last branch is the one reached.
        /// </summary>
        private void checkqty()
        {
            if (this.LongQtyString == "-" && this.ShortQtyString == "-")
            {
                this.ColorBackground = 6;
                this.ColorForeground = 4;
            }
            else if (this.LongQtyString == "-")
            {
                this.ColorBackground = 1;
                this.ColorForeground = 6;
            }
            else if (this.ShortQtyString == "-")
            {
                this.ColorBackground = 3;
                this.ColorForeground = 6;
            }
            else
            {
                this.ColorBackground = 6;
                this.ColorForeground = 4;
            }
        }

        /// <summary>
        /// 依照商品計算其精準度，計算出顯示字串 (EX: ShortAvgPriceString、LongAvgPriceString...)
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        private string convertDigitlen(decimal num)
        {
            // Stays empty when tick-size parsing succeeds and the trade value is the marker, so
            // the result is "" rather than "-" in that case.
            string outstr = "";

            if (num == decimal.MinValue)
            {
                return "-";
            }

            // With no instrument there is no tick size to look up, so the decimal's own digits are
            // printed, for example 12.50 becomes "12.50".
            if (Symbol == "")
            {
                return num.ToString();
            }
            // The price is passed as text from decimal ToString and converted to the instrument's
            // long trade representation. long.MinValue from this call yields an empty result
            // below.
            long Trade = TCoreAPI.Util.ConvertToTrade(Symbol, num.ToString());

            TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(Symbol);
            int digits = -1;
            decimal TickSize;
            // When TickSize is not a parsable decimal, the quote service's own conversion is used
            // instead of the digit count.
            if (decimal.TryParse(info.TickSize, out TickSize))
            {
                try
                {
                    string ticksizestring = TickSize.ToString();
                    if (ticksizestring.IndexOf('.') > 0)
                    {
                        // The digit count is the number of characters after the point. For
                        // example, tick size "0.05" gives 4 - 1 - 1 = 2 and "1" gives 0. A parsed
                        // decimal keeps trailing zeros, so "0.050" gives 3.
                        digits = ticksizestring.Length - ticksizestring.IndexOf('.') - 1;
                    }
                    else
                    {
                        digits = 0;
                    }

                }
                catch (Exception e)
                {
                    // If this path is hit, digits stays -1, so the display call below receives 0.
                    Func.SystemLogger(Define.LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
                }

                // Passes digits + 1, for example 3 for a 0.05 tick. The marker trade value gives
                // "".
                outstr = Trade == long.MinValue ? "" : FlashOrderBox.Views.FlashOrderBoxView.ConvertToDisplay2(Symbol, Trade, true, digits + 1);
            }
            else
            {
                outstr = Trade == long.MinValue ? "" : FlashOrderBoxModule.QuoteService.TCoreConvertToDisplay(Symbol, Trade);
            }

            return outstr;
        }

        /// <summary>
        /// The marker becomes "-". Option 1 (the default) is "N" with the culture's default
        /// decimals, 2 is "N0", and any other value is plain ToString.
        /// </summary>
        private string convertString(decimal num, int temp = 1)
        {
            if (num == decimal.MinValue)
            {
                return "-";
            }

            if (temp == 1)
            {
                // For example, 1234.5 becomes "1,234.50" under a culture with comma grouping and
                // two default decimals.
                return num.ToString("N");
            }
            else if (temp == 2)
            {
                return num.ToString("N0");
            }
            else
            {
                return num.ToString();
            }
        }

        /// <summary>
        /// Behaves the same as convertString for every input.
        /// </summary>
        private string convertString2(decimal num, int temp = 1)
        {
            if (num == decimal.MinValue)
            {
                return "-";
            }
            if (temp == 1)
            {
                return num.ToString("N");
            }
            else if (temp == 2)
            {
                return num.ToString("N0");
            }
            else
            {
                return num.ToString();
            }
        }

        #region 該帳號的資訊
        /// <summary>
        /// 帳號內碼
        /// </summary>
        public string Account
        {
            get { return this._Account; }
            set
            {
                // Account-detail setters raise no notification, and AccountDisplay is not rebuilt
                // when they change.
                if (this._Account == value)
                    return;
                this._Account = value;
            }
        }

        /// <summary>
        /// 帳號名稱
        /// </summary>
        public string AccountName
        {
            get { return this._AccountName; }
            set
            {
                if (this._AccountName == value)
                    return;
                this._AccountName = value;
            }
        }

        /// <summary>
        /// 券商ID
        /// </summary>
        public string BrokerID
        {
            get { return this._BrokerID; }
            set
            {
                if (this._BrokerID == value)
                    return;
                this._BrokerID = value;
            }
        }

        /// <summary>
        /// 券商群組
        /// </summary>
        public string BrokerGroup
        {
            get { return this._BrokerGroup; }
            set
            {
                if (this._BrokerGroup == value)
                    return;
                this._BrokerGroup = value;
            }
        }

        /// <summary>
        /// 帳號顯示字串
        /// </summary>
        public string AccountDisplay
        {
            get { return this._AccountDisplay; }
            // Holds the label built by the constructor. Assign it directly if the account details
            // change after construction.
            set
            {
                if (this._AccountDisplay == value)
                    return;
                this._AccountDisplay = value;
            }
        }

        /// <summary>
        /// 券商名稱
        /// </summary>
        public string BrokerName
        {
            get { return this._BrokerName; }
            set
            {
                if (this._BrokerName == value)
                    return;
                this._BrokerName = value;
            }
        }

        /// <summary>
        /// 帳號類型 (BF、SO)
        /// </summary>
        public string AccountType
        {
            get { return this._AccountType; }
            set
            {
                if (this._AccountType == value)
                    return;
                this._AccountType = value;
            }
        }

        /// <summary>
        /// 目前報價的交易所
        /// </summary>
        public string OrderExchange
        {
            get { return this._OrderExchange; }
            set
            {
                if (this._OrderExchange == value)
                    return;
                this._OrderExchange = value;
            }
        }
        #endregion

        /// <summary>
        /// 風險指標，50ETF option的總合
        /// </summary>
        public string Delta
        {
            // Display text for the risk value. lDelta holds the number that ColorDelta reads.
            get { return this._Delta; }
            set
            {
                if (this._Delta == value)
                    return;
                this._Delta = value;
                this.Notify("Delta");
            }
        }

        /// <summary>
        /// 風險指標，50ETF option的總合
        /// </summary>
        public string Gamma
        {
            get { return this._Gamma; }
            set
            {
                if (this._Gamma == value)
                    return;
                this._Gamma = value;
                this.Notify("Gamma");
            }
        }

        /// <summary>
        /// 風險指標，50ETF option的總合
        /// </summary>
        public string Theta
        {
            get { return this._Theta; }
            set
            {
                if (this._Theta == value)
                    return;
                this._Theta = value;
                this.Notify("Theta");

            }
        }

        /// <summary>
        /// 風險指標，50ETF option的總合
        /// </summary>
        public string Vega
        {
            get { return this._Vega; }
            set
            {
                if (this._Vega == value)
                    return;
                this._Vega = value;
                this.Notify("Vega");
            }
        }

        /// <summary>
        /// 當 Int 是0 或是 long.MinValue 則塞空白
        /// 當 Delta 小於0 則塞紅色否則塞藍色  
        /// </summary>
        public long lDelta
        {
            get { return this._lDelta; }
            // Also notifies ColorDelta so the view re-reads the colour computed from the new
            // value.
            set
            {
                if (this._lDelta == value)
                    return;
                this._lDelta = value;
                this.Notify("lDelta");
                this.Notify("ColorDelta");
            }
        }

        /// <summary>
        /// 當 Int 是0 或是 long.MinValue 則塞空白
        /// 當 Gamma 小於0 則塞紅色否則塞藍色  
        /// </summary>
        public long lGamma
        {
            get { return this._lGamma; }
            set
            {
                if (this._lGamma == value)
                    return;
                this._lGamma = value;
                this.Notify("lGamma");
                this.Notify("ColorGamma");
            }
        }

        /// <summary>
        /// 當 Int 是0 或是 long.MinValue 則塞空白
        /// 當 Theta 小於0 則塞紅色否則塞藍色  
        /// </summary>
        public long lTheta
        {
            get { return this._lTheta; }
            set
            {
                if (this._lTheta == value)
                    return;
                this._lTheta = value;
                this.Notify("lTheta");
                this.Notify("ColorTheta");
            }
        }

        /// <summary>
        /// 當 Int 是0 或是 long.MinValue 則塞空白
        /// 當 Vega 小於0 則塞紅色否則塞藍色  
        /// </summary>
        public long lVega
        {
            get { return this._lVega; }
            set
            {
                if (this._lVega == value)
                    return;
                this._lVega = value;
                this.Notify("lVega");
                this.Notify("ColorVega");
            }
        }

        /// <summary>
        /// 當 Int 是0 或是 long.MinValue 則塞空白
        /// 當 Delta 小於0 則塞紅色否則塞藍色 0 透明 1藍色 2紅色
        /// </summary>
        public int ColorDelta
        {
            get
            {
                // Zero and the marker both give 0. Otherwise a negative value gives 2 and a
                // positive one gives 1. For example, -5 gives 2 and 7 gives 1. The inner `<= 0`
                // test cannot see zero because zero is excluded here.
                if (this.lDelta != 0 && this.lDelta != long.MinValue)
                {
                    if (this.lDelta <= 0)
                    {
                        return 2;
                    }
                    return 1;
                }

                return 0;
            }
            set { }
        }

        /// <summary>
        /// 當 Int 是0 或是 long.MinValue 則塞空白
        /// 當 Gamma 小於0 則塞紅色否則塞藍色 0 透明 1藍色 2紅色
        /// </summary>
        public int ColorGamma
        {
            get
            {
                // Same mapping as ColorDelta, applied to lGamma.
                if (this.lGamma != 0 && this.lGamma != long.MinValue)
                {
                    if (this.lGamma <= 0)
                    {
                        return 2;
                    }
                    return 1;
                }

                return 0;
            }
            set { }
        }

        /// <summary>
        /// 當 Int 是0 或是 long.MinValue 則塞空白
        /// 當 Theta 小於0 則塞紅色否則塞藍色 0 透明 1藍色 2紅色
        /// </summary>
        public int ColorTheta
        {
            get
            {
                // Same mapping as ColorDelta, applied to lTheta.
                if (this.lTheta != 0 && this.lTheta != long.MinValue)
                {
                    if (this.lTheta <= 0)
                    {
                        return 2;
                    }
                    return 1;
                }

                return 0;
            }
            set { }
        }

        /// <summary>
        /// 當 Int 是0 或是 long.MinValue 則塞空白
        /// 當 Vega 小於0 則塞紅色否則塞藍色 0 透明 1藍色 2紅色
        /// </summary>
        public int ColorVega
        {
            get
            {
                // Same mapping as ColorDelta, applied to lVega.
                if (this.lVega != 0 && this.lVega != long.MinValue)
                {
                    if (this.lVega <= 0)
                    {
                        return 2;
                    }
                    return 1;
                }

                return 0;
            }
            set { }
        }

    }
}
