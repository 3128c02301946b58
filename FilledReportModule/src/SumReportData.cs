/*
 * Models one row of a tree of fill summaries, which is either a single detail fill or a group
 * total at some summary level. Both constructors put a fill's price, quantity and amount on either
 * the buy side or the sell side, with amount equal to price × quantity / 10^10. The second
 * constructor also maps a SummaryEnum to a level from 3 down to 0. Group rows grow through
 * SumTheNewReport, which adds another row's amounts and quantities and then re-derives the average
 * prices. Rows link through Parent and Children, and the bIsExpanded and bIsVisible setters walk
 * Children to hide or reveal descendants.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using TCoreAPI;
using static I4Framework.Define;
using I4Framework;

namespace FilledReportModule
{
    public class SumReportData : INotifyPropertyChanged
    {
        //列標題
        private string _BrokerID;
        private string _Account;
        private string _ShowAccount;
        private string _ProductName;
        private string _Exchange;
        private string _Security;
        private string _Symbol;
        private int _Side;
        private string _BuySell;
        private int _MatchQty;
        private long _MatchPrice;
        private long _MatchAmount;
        /// <summary>
        /// This backs MatchAmount. The long _MatchAmount is read only by the constructors.
        /// </summary>
        private decimal _dMatchAmount;
        private string _MatchPriceString;
        private string _PositionEffectString;

        private string _Date;
        private string _Time;
        private string _ReportID;
        private string _OrderID;

        //結算用
        private int _NetQty;
        private int _MatchBuyQty;
        private int _MatchSellQty;
        /// <summary>
        /// Only the detail constructor sets this, to the fill quantity.
        /// </summary>
        private int _FilledQty;
        private long _MatchBuyPrice;
        private string _MatchBuyPriceString;
        private long _MatchSellPrice;
        private string _MatchSellPriceString;
        /// <summary>
        /// Both amounts are kept as decimals of price × quantity / 10^10. That way they can be
        /// summed across fills and divided back into an average price.
        /// </summary>
        private decimal _MatchBuyAmount;
        private decimal _MatchSellAmount;

        private int _ColorSide;
        private bool _HasChildren;

        /// <summary>
        /// Detail rows use 0. Summary rows use 1 for PriceBsType, 2 for Symbol and 3 for Security.
        /// </summary>
        private int _iLevel;
        private string _SecurityGroupSymbol;
        private string _SymbolGroupSymbol;
        private SummaryEnum _SummaryType;
        private SumReportData _Parent;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Both flags start true. The constructors' bIsExpanded = true therefore returns early and
        /// walks no children.
        /// </summary>
        bool _bIsExpanded = true;
        bool _bIsVisible = true;

        /// <summary>
        /// Starts as an empty list, so the tree walks can iterate it without a null check unless
        /// Children is replaced.
        /// </summary>
        List<SumReportData> _Children = new List<SumReportData>();

        /// <summary>
        /// Builds a level-0 detail row from one fill. Unlike the summary constructor, it keeps the
        /// fill's date, time, order and report ids, ShowAccount and FilledQty.
        /// </summary>
        public SumReportData(FilledReport report)
        {
            _BrokerID = report.BrokerID;
            _Account = report.Account;
            _Symbol = report.Symbol;
            _Date = report.TransactDate;
            _Time = report.TransactTime;
            _Exchange = report.Exchange;
            _Security = report.Security;
            _ProductName = Util.GetProductShowName(report.Symbol);
            _ShowAccount = report.ShowAccount;

            _Side = report.Side;
            _BuySell = report.BuySell;
            _MatchQty = report.MatchQty;
            _MatchPrice = report.MatchPrice;
            _MatchPriceString = report.MatchPriceString;
            _MatchAmount = report.MatchAmount; // 回報內沒有給 就等於long最小值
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
            if (_Side == 1) ColorSide = 3;
            else if (_Side == 2) ColorSide = 4;


            // Any Side other than 1 takes the sell branch, so only one side of each row is
            // non-zero. For example, a buy of 3 at a raw price of 1,000,000,000,000 gives
            // MatchBuyAmount 300 and leaves every sell field at 0.
            if (_Side == 1)// 買進
            {
                _MatchSellPrice = 0;
                _MatchSellQty = 0;
                _MatchSellAmount = 0;

                _MatchBuyPrice = report.MatchPrice;
                // ConvertToDisplay2 reads the Symbol property, which works only because _Symbol
                // was assigned above.
                _MatchBuyPriceString = Util.ConvertToDisplay2(Symbol, _MatchBuyPrice);
                _MatchBuyQty = report.MatchQty;
                _MatchBuyAmount = (decimal) _MatchBuyPrice * _MatchBuyQty / 10000000000m;
                _FilledQty = report.MatchQty;
            }
            else//賣出
            {
                _MatchBuyPrice = 0;
                _MatchBuyQty = 0;
                _MatchBuyAmount = 0;

                _MatchSellPrice = report.MatchPrice;
                _MatchSellPriceString = Util.ConvertToDisplay2(Symbol, _MatchSellPrice);
                _MatchSellQty = report.MatchQty;
                _MatchSellAmount = (decimal) _MatchSellPrice * _MatchSellQty / 10000000000m;
                _FilledQty = report.MatchQty;
            }

            // Both values equal the field defaults, so these assignments raise nothing and walk no
            // children.
            iLevel = 0; // Detail
            bIsExpanded = true;
        }

        /// <summary>
        /// Starts a group row from the first fill of a group. Date, Time, the ids, ShowAccount and
        /// FilledQty are not set here. SumTheNewReport later fills in Date and Time.
        /// </summary>
        public SumReportData(FilledReport report, SummaryEnum se)
        {
            _BrokerID = report.BrokerID;
            _Account = report.Account;
            _Symbol = report.Symbol;
            _Exchange = report.Exchange;
            _Security = report.Security;
            _ProductName = Util.GetProductShowName(report.Symbol);

            _Side = report.Side;
            _BuySell = report.BuySell;
            _MatchQty = report.MatchQty;
            _MatchPrice = report.MatchPrice;
            _MatchPriceString = report.MatchPriceString;

            _MatchAmount = report.MatchAmount; // 回報內沒有給 就等於long最小值
            if (_MatchAmount != long.MinValue)
            {
                _dMatchAmount = (decimal) _MatchAmount/10000000000m;
            }
            else
            {
                _dMatchAmount = decimal.MinValue; // 給最小值為預設沒有
            }
            _PositionEffectString = report.PositionEffectString;

            if (_Side == 1)
                ColorSide = 3;
            else if (_Side == 2)
                ColorSide = 4;

            if (_Side == 1)// 買進
            {
                _MatchSellPrice = 0;
                _MatchSellQty = 0;
                _MatchSellAmount = 0;
                _MatchBuyPrice = report.MatchPrice;
                _MatchBuyPriceString = Util.ConvertToDisplay2(Symbol, _MatchBuyPrice);
                _MatchBuyQty = report.MatchQty;
                _MatchBuyAmount = (decimal) _MatchBuyPrice*_MatchBuyQty/10000000000m;
            }
            else//賣出
            {
                _MatchBuyPrice = 0;
                _MatchBuyQty = 0;
                _MatchBuyAmount = 0;
                _MatchSellPrice = report.MatchPrice;
                _MatchSellPriceString = Util.ConvertToDisplay2(Symbol, _MatchSellPrice);
                _MatchSellQty = report.MatchQty;
                _MatchSellAmount = (decimal) _MatchSellPrice*_MatchSellQty/10000000000m;
            }

            // A SummaryEnum value not listed here leaves iLevel at 0, while SummaryType still
            // records that value.
            switch (se)
            {
                case SummaryEnum.Security:
                    iLevel = 3;
                    break;
                case SummaryEnum.Symbol:
                    iLevel = 2;
                    break;
                case SummaryEnum.PriceBsType:
                    iLevel = 1;
                    break;
                case SummaryEnum.Detail:
                    iLevel = 0;
                    break;
                default:
                    break;
            }
            SummaryType = se;
            bIsExpanded = true;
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

        public string Security
        {
            set
            {
                if (_Security == value) return;
                _Security = value;
                Notify("Security");
            }
            get { return _Security; }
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

        //結算項目

        public int NetQty
        {
            set
            {
                if (_NetQty == value) return;
                _NetQty = value;
                Notify("NetQty");
            }
            get { return _NetQty; }
        }

        public int MatchBuyQty
        {
            set
            {
                if (_MatchBuyQty == value) return;
                _MatchBuyQty = value;
                Notify("MatchBuyQty");
            }
            get { return _MatchBuyQty; }
        }

        public int MatchSellQty
        {
            set
            {
                if (_MatchSellQty == value) return;
                _MatchSellQty = value;
                Notify("MatchSellQty");
            }
            get { return _MatchSellQty; }
        }

        public int FilledQty
        {
            set
            {
                if (_FilledQty == value) return;
                _FilledQty = value;
                Notify("FilledQty");
            }
            get { return _FilledQty; }
        }

        public long MatchBuyPrice
        {
            set
            {
                if (_MatchBuyPrice == value) return;
                _MatchBuyPrice = value;
                Notify("MatchBuyPrice");
            }
            get { return _MatchBuyPrice; }
        }

        public string MatchBuyPriceString
        {
            set
            {
                if (_MatchBuyPriceString == value) return;
                _MatchBuyPriceString = value;
                Notify("MatchBuyPriceString");
                Notify("MatchBuyPriceString2");
            }
            get { return _MatchBuyPriceString; }
        }

        /// <summary>
        /// Returns a blank while the buy price is 0, as on a sell-only row. The MatchBuyPriceString
        /// setter raises this name too, because it has no field of its own.
        /// </summary>
        public string MatchBuyPriceString2
        {
            set { }
            get
            {
                if (_MatchBuyPrice > 0)
                {
                    return _MatchBuyPriceString;
                }
                return "";
            }
        }
        public long MatchSellPrice
        {
            set
            {
                if (_MatchSellPrice == value) return;
                _MatchSellPrice = value;
                Notify("MatchSellPrice");
            }
            get { return _MatchSellPrice; }
        }

        public string MatchSellPriceString
        {
            set
            {
                if (_MatchSellPriceString == value) return;
                _MatchSellPriceString = value;
                Notify("MatchSellPriceString");
                Notify("MatchSellPriceString2");
            }
            get { return _MatchSellPriceString; }
        }

        /// <summary>
        /// This mirrors MatchBuyPriceString2 for the sell side. A buy-only row shows a blank here.
        /// </summary>
        public string MatchSellPriceString2
        {
            set { }
            get
            {
                if (_MatchSellPrice > 0)
                {
                    return _MatchSellPriceString;
                }
                return "";
            }
        }

        public decimal MatchBuyAmount
        {
            set
            {
                if (_MatchBuyAmount == value) return;
                _MatchBuyAmount = value;
                Notify("MatchBuyAmount");
            }
            get { return _MatchBuyAmount; }
        }

        public decimal MatchSellAmount
        {
            set
            {
                if (_MatchSellAmount == value) return;
                _MatchSellAmount = value;
                Notify("MatchSellAmount");
            }
            get { return _MatchSellAmount; }
        }

        public SummaryEnum SummaryType
        {
            set
            {
                if (_SummaryType == value) return;
                _SummaryType = value;
                Notify("SummaryType");
            }
            get { return _SummaryType; }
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
        /// Changing this walks the children. True makes each direct child visible, and those
        /// children's own setters then reveal deeper rows only where the child is expanded. False
        /// hides the whole subtree through Collapse.
        /// </summary>
        public bool bIsExpanded
        {
            set
            {
                if (_bIsExpanded == value) return;

                _bIsExpanded = value;

                Notify("bIsExpanded");

                if (_bIsExpanded)
                {
                    Expand();
                }
                else
                {
                    Collapse();
                }
            }
            get { return _bIsExpanded; }
        }

        public bool HasChildren
        {
            set
            {
                if (_HasChildren == value) return;

                _HasChildren = value;

                Notify("HasChildren");
            }
            get { return _HasChildren; }
        }

        public bool bIsLastChild
        {
            set { }
            get { return Parent != null && Parent.Children.FirstOrDefault() == this; }
        }

        /// <summary>
        /// True calls ShowChildren and false calls HideChildren. Each of those methods acts only in
        /// one expansion state.
        /// </summary>
        public bool bIsVisible
        {
            set
            {
                if (_bIsVisible == value) return;

                _bIsVisible = value;
                Notify("bIsVisible");

                if (_bIsVisible)
                {
                    ShowChildren();
                }
                else
                {
                    HideChildren();
                }
            }
            get { return _bIsVisible; }
        }

        public int iLevel
        {
            set
            {
                if (_iLevel == value) return;

                _iLevel = value;

                Notify("iLevel");
            }
            get { return _iLevel; }
        }

        public string SecurityGroupSymbol
        {
            set
            {
                if (_SecurityGroupSymbol == value) return;

                _SecurityGroupSymbol = value;

                Notify("SecurityGroupSymbol");
            }
            // A Security summary row at level 3 that has children shows its Security value. Every
            // other row shows the stored value.
            get
            {
                if (SummaryType == SummaryEnum.Security && iLevel == 3 && Children.Count > 0)
                {
                    return Security;
                }
                return _SecurityGroupSymbol;
            }
        }

        public string SymbolGroupSymbol
        {
            set
            {
                if (_SymbolGroupSymbol == value) return;

                _SymbolGroupSymbol = value;

                Notify("SymbolGroupSymbol");
            }
            // A Symbol summary row at level 2 shows ProductName. Every other row shows the stored
            // value.
            get
            {
                if (SummaryType == SummaryEnum.Symbol && iLevel == 2)
                {
                    return ProductName;
                }
                return _SymbolGroupSymbol;
            }
        }

        public SumReportData Parent
        {
            set
            {
                if (_Parent == value) return;

                _Parent = value;

                Notify("SymbolGroupSymbol");
            }
            get { return _Parent; }
        }

        public List<SumReportData> Children
        {
            set
            {
                if (_Children == value) return;

                _Children = value;

                Notify("SymbolGroupSymbol");
            }
            get { return _Children; }
        }

        /// <summary>
        /// Only the date, time, quantity, price, position and id fields change. The buy/sell split,
        /// amounts, level and tree links stay as they are.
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

        /// <summary>
        /// Summary用
        /// </summary>
        /// <param name="sm"></param>
        public void SumTheNewReport(SumReportData sm)
        {
            // Adds sm's buy and sell amounts and quantities to this row and takes sm's date and
            // time as the latest, then re-derives the average prices. FilledQty and NetQty are
            // left unchanged. For example, 300 over 3 bought plus 110 over 1 gives 410 over 4, an
            // average of 102.5, stored raw as 1,025,000,000,000.
            try
            {
                MatchBuyAmount += sm.MatchBuyAmount;
                MatchSellAmount += sm.MatchSellAmount;
                MatchBuyQty += sm.MatchBuyQty;
                MatchSellQty += sm.MatchSellQty;
                Date = sm.Date;
                Time = sm.Time;
                // 計算平均成交價
                if (MatchBuyQty != 0)
                {
                    // The quantity check above guards this division, so a side with no quantity
                    // keeps its earlier price and string. If the result does not fit in a long,
                    // the cast throws OverflowException, which the catch below logs.
                    MatchBuyPrice = (long)((MatchBuyAmount/MatchBuyQty)*10000000000m);
                    MatchBuyPriceString = Util.ConvertToDisplay2(Symbol, MatchBuyPrice);
                }
                if (MatchSellQty != 0)
                {
                    MatchSellPrice = (long)((MatchSellAmount/MatchSellQty)*10000000000m);
                    MatchSellPriceString = Util.ConvertToDisplay2(Symbol, MatchSellPrice);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so callers never see it. Any fields
                // updated before the failure keep their new values.
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Hides every descendant. Each child is made invisible and then collapsed in turn, without
        /// changing the child's own bIsExpanded. Expanding again therefore restores each subtree as
        /// it was before.
        /// </summary>
        private void Collapse()
        {
            foreach (var item in Children)
            {
                item.bIsVisible = false;
                item.Collapse();
            }
        }

        /// <summary>
        /// Only direct children are set visible here. Deeper rows follow through each child's
        /// bIsVisible setter and its ShowChildren.
        /// </summary>
        private void Expand()
        {
            foreach (var item in Children)
            {
                item.bIsVisible = true;
            }
        }

        /// <summary>
        /// Does something only when this row is collapsed. Each child hides its own descendants
        /// first and is then made invisible itself.
        /// </summary>
        private void HideChildren()
        {
            if (bIsExpanded == false)
            {
                foreach (var item in Children)
                {
                    item.HideChildren();
                    item.bIsVisible = false;
                }
            }
        }

        // If this node is visible and expanded, show its children
        private void ShowChildren()
        {
            if (bIsExpanded == true)
            {
                foreach (var item in Children)
                {
                    item.bIsVisible = true;
                }
            }
        }
    }
}
