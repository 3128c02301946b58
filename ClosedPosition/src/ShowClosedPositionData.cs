/*
 * Holds one row of the closed-position list as a bindable object. UpdateData copies a
 * ClosedPositionData record into properties whose setters raise PropertyChanged only when the
 * value changes. The nested DetailData rows are rebuilt on the view's dispatcher from the record's
 * detail list. Several properties are computed in their getters and ignore writes; the setters of
 * their source fields raise the derived name too. Profit colours use 0 for zero, 1 for positive
 * and 2 for negative, while long.MinValue marks a profit with no value, shown as "-".
 * SummaryShowClosedPositionData is the summary row flagged as top-most.
 */
using ClosedPosition.ViewModels;
using ClosedPosition.Views;
using I4Framework;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using TCoreAPI;

namespace ClosedPosition
{
    /// <summary>
    /// <para>Create Date: 2019/08/19</para>
    /// <para>Feature: 平倉查詢列表</para>
    /// </summary>
    public class ShowClosedPositionData : INotifyPropertyChanged
    {
        /// <summary>
        /// Reads or writes a public property by name through reflection, so writes go through the
        /// normal setters and notify. An unknown name makes GetProperty return null and the access
        /// throw; a value of the wrong type makes SetValue throw.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                return typeof(ShowClosedPositionData).GetProperty(propertyName).GetValue(this, null);
            }
            set
            {
                typeof(ShowClosedPositionData).GetProperty(propertyName).SetValue(this, value, null);
            }
        }

        /// <summary>
        /// View whose dispatcher UpdateData uses for DetailData; it is passed on to every detail
        /// row it creates.
        /// </summary>
        private ClosedPositionView view;

        private string _Account;

        private string _AccountName;

        private string _BrokerID;

        private string _BrokerName;

        private long _ClosePrice;

        private string _ClosePriceString;

        private decimal _CloseProfitByDate;

        private string _CloseProfitByDateString;

        private decimal _CloseProfitByTrade;

        private string _CloseProfitByTradeString;

        private int _CloseVolume;

        /// <summary>
        /// Detail rows of this record. The collection starts empty and UpdateData changes it only
        /// on the view's dispatcher thread.
        /// </summary>
        private ObservableCollection<ShowClosedPositionData> _DetailData = new ObservableCollection<ShowClosedPositionData>();

        private string _Exchange;

        private decimal _Fee;

        private string _FeeString;

        private string _Index;

        private bool _IsLast;

        private long _LongAvgPrice;

        private string _LongAvgPriceString;

        private int _LongLots;

        private string _OpenDate;

        private long _OpenPrice;

        private string _OpenPriceString;

        private string _OrderID;

        private string _OrgOrderID;

        private string _SetPRIADJ;

        private long _ShortAvgPrice;

        private string _ShortAvgPriceString;

        private int _ShortLots;

        private int _Side;

        private string _Symbol;

        private decimal _Tax;

        private string _TaxString;

        private string _TransactDate;

        private int _ColorSide;

        private int _ColorCloseProfitByDate;

        private int _ColorCloseProfitByTrade;

        /// <summary>
        /// long.MinValue is the no-value mark: DecimalConverttoString shows it as "-", and the
        /// TodayProfit setter gives it colour 0.
        /// </summary>
        private decimal _TodayProfit = long.MinValue;

        private int _ColorTodayProfit;

        /// <summary>
        /// Raised by Notify with the property name. Computed properties have no field of their own
        /// and rely on their source setters to raise their names.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called by every setter after the field changes; subclasses call it directly and other
        /// code goes through DoNotify.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public void DoNotify(string propName)
        {
            Notify(propName);
        }

        /// <summary>
        /// Row height of 25 until a binding or caller changes it.
        /// </summary>
        private double _RowHeight = 25;

        /// <summary>
        /// Leaves view null, so a row made this way must not be filled through UpdateData.
        /// </summary>
        public ShowClosedPositionData()
        {
        }

        /// <summary>
        /// 使用平倉查詢數據updateData
        /// </summary>
        /// <param name="data"></param>
        public ShowClosedPositionData(ClosedPositionData data, ClosedPositionView view)
        {
            // Stored before UpdateData runs, because UpdateData posts work to this view's
            // dispatcher.
            this.view = view;

            UpdateData(data);
        }

        #region 繫結數據

        /// <summary>
        /// 帳號
        /// </summary>
        public string Account
        {
            get
            {
                return _Account;
            }
            set
            {
                // As in every setter here, an equal value returns early so no change event is
                // raised.
                if (_Account == value)
                {
                    return;
                }

                _Account = value;

                Notify("Account");
            }
        }

        /// <summary>
        /// 帳號名稱
        /// </summary>
        public string AccountName
        {
            get
            {
                return _AccountName;
            }

            set
            {
                if (_AccountName == value)
                {
                    return;
                }

                _AccountName = value;

                Notify("AccountName");
            }
        }

        /// <summary>
        /// 券商代號
        /// </summary>
        public string BrokerID
        {
            get
            {
                return _BrokerID;
            }
            set
            {
                if (_BrokerID == value)
                {
                    return;
                }

                _BrokerID = value;

                Notify("BrokerID");
            }
        }

        /// <summary>
        /// 券商名稱
        /// </summary>
        public string BrokerName
        {
            get
            {
                return _BrokerName;
            }
            set
            {
                if (_BrokerName == value)
                {
                    return;
                }

                _BrokerName = value;

                Notify("BrokerName");
            }
        }

        /// <summary>
        /// 平倉價格
        /// </summary>
        public long ClosePrice
        {
            get
            {
                return _ClosePrice;
            }
            set
            {
                if (_ClosePrice == value)
                {
                    return;
                }

                _ClosePrice = value;

                Notify("ClosePrice");
            }
        }

        /// <summary>
        /// 平倉價格字符串
        /// </summary>
        public string ClosePriceString
        {
            get
            {
                return _ClosePriceString;
            }
            set
            {
                if (_ClosePriceString == value)
                {
                    return;
                }

                _ClosePriceString = value;

                Notify("ClosePriceString");
            }
        }

        /// <summary>
        /// 當日平倉損益
        /// </summary>
        public decimal CloseProfitByDate
        {
            get
            {
                return _CloseProfitByDate;
            }
            set
            {
                if (_CloseProfitByDate == value)
                {
                    return;
                }

                _CloseProfitByDate = value;

                Notify("CloseProfitByDate");
                // CloseProfitByDateString is derived from this value, so its change is raised too.
                Notify("CloseProfitByDateString");
            }
        }

        /// <summary>
        /// 平倉明細的總平倉日損益字符串
        /// </summary>
        public string CloseProfitByDateString
        { 
            get
            {
                // Formatted on every read from CloseProfitByDate; the empty setter makes any
                // assignment, such as from a two-way binding, have no effect.
                return DecimalConverttoString(CloseProfitByDate);
            }
            set
            {
            }
        }

        /// <summary>
        /// 平倉明細的總平倉損益
        /// </summary>
        public decimal CloseProfitByTrade
        {
            get
            {
                return _CloseProfitByTrade;
            }
            set
            {
                if (_CloseProfitByTrade == value)
                {
                    return;
                }

                _CloseProfitByTrade = value;

                Notify("CloseProfitByTrade");
                // The formatted per-trade text is derived from this value and is announced with
                // it.
                Notify("CloseProfitByTradeString");
            }
        }

        /// <summary>
        /// 平倉明細的總平倉損益字符串
        /// </summary>
        public string CloseProfitByTradeString
        {
            get
            {
                return DecimalConverttoString(CloseProfitByTrade);
            }
            set
            {
            }
        }

        /// <summary>
        /// 平倉的總數量
        /// </summary>
        public int CloseVolume
        {
            get
            {
                return _CloseVolume;
            }
            set
            {
                if (_CloseVolume == value)
                {
                    return;
                }

                _CloseVolume = value;

                Notify("CloseVolume");
            }
        }

        /// <summary>
        /// 平倉明細
        /// </summary>
        public ObservableCollection<ShowClosedPositionData> DetailData
        {
            get
            {
                return _DetailData;
            }
            set
            {
                // Compared by reference, so assigning the same collection instance raises nothing.
                if (_DetailData == value)
                {
                    return;
                }

                _DetailData = value;

                Notify("DetailData");
            }
        }

        /// <summary>
        /// 連線的交易所
        /// </summary>
        public string Exchange
        {
            get
            {
                return _Exchange;
            }
            set
            {
                if (_Exchange == value)
                {
                    return;
                }

                _Exchange = value;

                Notify("Exchange");
            }
        }

        /// <summary>
        /// 手續費
        /// </summary>
        public decimal Fee
        {
            get
            {
                return _Fee;
            }
            set
            {
                if (_Fee == value)
                {
                    return;
                }

                _Fee = value;

                Notify("Fee");
            }
        }

        /// <summary>
        /// 手續費字符串
        /// </summary>
        public string FeeString
        {
            get
            {
                return _FeeString;
            }
            set
            {
                if (_FeeString == value)
                {
                    return;
                }

                _FeeString = value;

                Notify("FeeString");
            }
        }

        /// <summary>
        /// 查詢軟體給予此次查詢每一筆資料的索引值
        /// </summary>
        public string Index
        {
            get
            {
                return _Index;
            }
            set
            {
                if (_Index == value)
                {
                    return;
                }

                _Index = value;

                Notify("Index");
            }
        }

        /// <summary>
        /// 1|0 1:當筆為有效資料、0:無效資料(最後一筆)
        /// </summary>
        public bool IsLast
        {
            get
            {
                return _IsLast;
            }
            set
            {
                if (_IsLast == value)
                {
                    return;
                }

                _IsLast = value;

                Notify("IsLast");
            }
        }

        /// <summary>
        /// 留倉部位的買方平均成本
        /// </summary>
        public long LongAvgPrice
        {
            get
            {
                return _LongAvgPrice;
            }
            set
            {
                if (_LongAvgPrice == value)
                {
                    return;
                }

                _LongAvgPrice = value;

                Notify("LongAvgPrice");
            }
        }

        /// <summary>
        /// 留倉部位的買方平均成本字符串
        /// </summary>
        public string LongAvgPriceString
        {
            get
            {
                return _LongAvgPriceString;
            }
            set
            {
                if (_LongAvgPriceString == value)
                {
                    return;
                }

                _LongAvgPriceString = value;

                Notify("LongAvgPriceString");
            }
        }

        /// <summary>
        /// 留倉部位的買端合約多少手
        /// </summary>
        public int LongLots
        {
            get
            {
                return _LongLots;
            }
            set
            {
                if (_LongLots == value)
                {
                    return;
                }

                _LongLots = value;

                Notify("LongLots");
                // LongLotsString derives from this count, so it is announced with it.
                Notify("LongLotsString");
            }
        }

        /// <summary>
        /// 留倉部位的買端合約多少手
        /// </summary>
        public string LongLotsString
        {
            get
            {
                // Zero lots show as an empty cell instead of 0.
                if (_LongLots != 0)
                {
                    return _LongLots.ToString();
                }

                return "";
            }
            set
            {

            }
        }

        /// <summary>
        /// 開倉部位交易日
        /// </summary>
        public string OpenDate
        {
            get
            {
                return _OpenDate;
            }
            set
            {
                if (_OpenDate == value)
                {
                    return;
                }

                _OpenDate = value;

                Notify("OpenDate");
            }
        }

        /// <summary>
        /// 開倉擧牌價
        /// </summary>
        public long OpenPrice
        {
            get
            {
                return _OpenPrice;
            }
            set
            {
                if (_OpenPrice == value)
                {
                    return;
                }

                _OpenPrice = value;

                Notify("OpenPrice");
            }
        }

        /// <summary>
        /// 開倉擧牌價字符串
        /// </summary>
        public string OpenPriceString
        {
            get
            {
                return _OpenPriceString;
            }
            set
            {
                if (_OpenPriceString == value)
                {
                    return;
                }

                _OpenPriceString = value;

                Notify("OpenPriceString");
            }
        }

        /// <summary>
        /// 訂單編號-1 (平倉單編號)
        /// </summary>
        public string OrderID
        {
            get
            {
                return _OrderID;
            }
            set
            {
                if (_OrderID == value)
                {
                    return;
                }

                _OrderID = value;

                Notify("OrderID");
            }
        }

        /// <summary>
        /// 訂單編號-2 (開倉單編號)
        /// </summary>
        public string OrgOrderID
        {
            get
            {
                return _OrgOrderID;
            }
            set
            {
                if (_OrgOrderID == value)
                {
                    return;
                }

                _OrgOrderID = value;

                Notify("OrgOrderID");
            }
        }

        /// <summary>
        /// 價差調整參考
        /// </summary>
        public string SetPRIADJ
        {
            get
            {
                return _SetPRIADJ;
            }
            set
            {
                if (_SetPRIADJ == value)
                {
                    return;
                }

                _SetPRIADJ = value;

                Notify("SetPRIADJ");
            }
        }

        /// <summary>
        /// 留倉部位的賣方平均成本
        /// </summary>
        public long ShortAvgPrice
        {
            get
            {
                return _ShortAvgPrice;
            }
            set
            {
                if (_ShortAvgPrice == value)
                {
                    return;
                }

                _ShortAvgPrice = value;

                Notify("ShortAvgPrice");
            }
        }

        /// <summary>
        /// 留倉部位的賣方平均成本字符串
        /// </summary>
        public string ShortAvgPriceString
        {
            get
            {
                return _ShortAvgPriceString;
            }
            set
            {
                if (_ShortAvgPriceString == value)
                {
                    return;
                }

                _ShortAvgPriceString = value;

                Notify("ShortAvgPriceString");
            }
        }

        /// <summary>
        /// 留倉部位的賣端合約多少手
        /// </summary>
        public int ShortLots
        {
            get
            {
                return _ShortLots;
            }
            set
            {
                if (_ShortLots == value)
                {
                    return;
                }

                _ShortLots = value;

                Notify("ShortLots");
                // ShortLotsString derives from this count and is announced with it.
                Notify("ShortLotsString");
            }
        }

        /// <summary>
        /// 留倉部位的賣端合約多少手
        /// </summary>
        public string ShortLotsString
        {
            get
            {
                // Same rule as LongLotsString, read through the property: zero gives an empty
                // text.
                if (this.ShortLots != 0)
                {
                    return this.ShortLots.ToString();
                }

                return "";
            }
            set
            {

            }
        }

        /// <summary>
        /// 代表此筆資料的操作方向 enum Side{Unknown=0(無此值)| Buy=1(買單)| Sell=2(賣單);}
        /// </summary>
        public int Side
        {
            get
            {
                return _Side;
            }
            set
            {
                if (_Side == value)
                { 
                    return;
                }

                _Side = value;

                Notify("Side");
                // SideString is derived from Side, so bound side texts refresh with it.
                Notify("SideString");
            }
        }

        /// <summary>
        /// 交易商品
        /// </summary>
        public string Symbol
        {
            get
            {
                return _Symbol;
            }
            set
            {
                if (_Symbol == value)
                {
                    return;
                }

                _Symbol = value;

                Notify("Symbol");
            }
        }

        /// <summary>
        /// 交易稅
        /// </summary>
        public decimal Tax
        {
            get
            {
                return _Tax;
            }
            set
            {
                if (_Tax == value)
                {
                    return;
                }

                _Tax = value;
                Notify("Tax");
            }
        }

        /// <summary>
        /// 交易稅字符串
        /// </summary>
        public string TaxString
        {
            get 
            {
                return _TaxString;
            }
            set
            {
                if (_TaxString == value)
                {
                    return;
                }

                _TaxString = value;
                Notify("TaxString");
            }
        }

        /// <summary>
        /// 訂單送出交易所的時間 格式:yyyyMMdd HH:mm:ss
        /// </summary>
        public string TransactDate
        {
            get
            {
                return _TransactDate;
            }
            set
            {
                if (_TransactDate == value)
                {
                    return;
                }

                _TransactDate = value;
                Notify("TransactDate");
            }
        }

        /// <summary>
        /// 顯示用Account
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Lookup order: an entry in the module's shared map under BrokerID-Account, then
                // empty for no account, then the whole account when it starts with 1998_ or 1999_,
                // then the text after the first dash. Example: account A-123-4 with no map entry
                // shows 123. The lock covers all reads of the shared dictionary.
                lock (ClosedPositionModule.mapDisplayName)
                {
                    if (ClosedPositionModule.mapDisplayName.ContainsKey(this.BrokerID + "-" + this.Account))
                    {
                        return ClosedPositionModule.mapDisplayName[this.BrokerID + "-" + this.Account];
                    }

                    if (string.IsNullOrEmpty(this.Account))
                    {
                        return "";
                    }
                    
                    if (this.Account.StartsWith("1998_") || this.Account.StartsWith("1999_"))
                    {
                        return this.Account;
                    }

                    string[] arr = this.Account.Split('-');

                    if (arr.Length > 1)
                    {
                        return arr[1];
                    }
                }
          
                // An account with no dash is shown unchanged.
                return this.Account;
            }
            set
            {
  
            }

        }

        /// <summary>
        /// 顯示用Product
        /// </summary>
        public string Product
        {
            get
            {
                // The short product name is looked up on every read; an empty or null Symbol gives
                // an empty text.
                if (!string.IsNullOrEmpty(this.Symbol))
                {
                    return Util.GetProductShowName(this.Symbol);
                }

                return "";
            }
            set
            {

            }
        }

        /// <summary>
        /// 顯示用平多、平空
        /// </summary>
        public string SideString
        {
            get
            {
                // A buy record is labelled as closing a short and a sell record as closing a long,
                // with resource texts that fall back to Chinese defaults; any other side,
                // including 0, shows "-".
                if (Side == (int)Puzzle.Predefine.Domains.Side.Buy)
                {
                    return Func.GetResource("ClosedPosition.CloseSide2", "平空").ToString();
                }
                else if (Side == (int)Puzzle.Predefine.Domains.Side.Sell)
                {
                    return Func.GetResource("ClosedPosition.CloseSide1", "平多").ToString();
                }
                else
                {
                    return "-";
                }
            }
            set
            {

            }
        }

        /// <summary>
        /// 當日平倉損益顏色
        /// </summary>
        public int ColorCloseProfitByDate
        {
            get
            {
                return _ColorCloseProfitByDate;
            }
            set
            {
                if (_ColorCloseProfitByDate == value) {
                    return;
                }

                _ColorCloseProfitByDate = value;
                Notify("ColorCloseProfitByDate");
            }
        }

        /// <summary>
        /// 平倉明細的總平倉損益顏色
        /// </summary>
        public int ColorCloseProfitByTrade
        {
            get
            {
                return _ColorCloseProfitByTrade;
            }
            set
            {
                if (_ColorCloseProfitByTrade == value) {
                    return;
                }

                _ColorCloseProfitByTrade = value;
                Notify("ColorCloseProfitByTrade");
            }
        }

        /// <summary>
        /// 當日平倉損益
        /// </summary>
        public decimal TodayProfit
        {
            get
            {
                return _TodayProfit;
            }

            set
            {
                if (_TodayProfit == value)
                {
                    return;
                }

                _TodayProfit = value;

                // The colour follows the new value: 0 for the long.MinValue mark or zero, 1 for
                // positive, 2 for negative. Only TodayProfitString is announced here, not
                // TodayProfit itself.
                if (_TodayProfit == long.MinValue)
                {
                    // 黑紅藍-設定顏色

                    ColorTodayProfit = 0;
                }
                else
                if (_TodayProfit > 0)
                {
                    // 黑紅藍-設定顏色

                    ColorTodayProfit = 1;
                }
                else
                if (_TodayProfit < 0)
                {
                    // 黑紅藍-設定顏色

                    ColorTodayProfit = 2;
                }
                else
                {
                    // 黑紅藍-設定顏色

                    ColorTodayProfit = 0;
                }

                Notify("TodayProfitString");
            }
        }

        /// <summary>
        /// 當日平倉損益
        /// </summary>
        public string TodayProfitString
        {
            get
            {
                // Read-only and derived: long.MinValue shows "-", and zero shows 0 or 0.00
                // depending on the integer setting.
                return DecimalConverttoString(TodayProfit);
            }
        }

        /// <summary>
        /// 當日平倉損益顏色
        /// </summary>
        public int ColorTodayProfit
        {
            get
            {
                return _ColorTodayProfit;
            }
            set
            {
                if (_ColorTodayProfit == value)
                {
                    return;
                }

                _ColorTodayProfit = value;
                Notify("ColorTodayProfit");
            }
        }

        /// <summary> Buy=1(買單)| Sell=2(賣單)，外圍顯示平多
        /// <para>Buy=1(買單)| Sell=2(賣單)，外圍顯示平多</para>
        /// </summary>
        public int ColorSide
        {
            get
            {
                return _ColorSide;
            }
            set
            {
                if (_ColorSide == value)
                {
                    return;
                }

                _ColorSide = value;
                Notify("ColorSide");
            }
        }

        /// <summary>
        /// 列高
        /// </summary>
        public double RowHeight
        {
            get
            {
                return _RowHeight;
            }
            set
            {
                if (_RowHeight == value)
                {
                    return;
                }

                _RowHeight = value;
                Notify("RowHeight");
            }
        }

        /// <summary>
        /// False for ordinary rows; the summary subclass overrides it with true.
        /// </summary>
        public virtual bool IsTopMost { get; } = false;

        #endregion 繫結數據

        #region 方法

        /// <summary>
        /// Formats with group separators. The long.MinValue mark becomes "-"; otherwise
        /// ClosedPositionViewModel.MarginIsInteger decides the format. Integer mode uses N0, and
        /// any other mode uses N with the culture's default decimals. Example: 1234.25 gives 1,234
        /// or 1,234.25 in an en-US culture.
        /// </summary>
        public string DecimalConverttoString(decimal deci)
        {
            if (deci == long.MinValue)
            {
                return "-";
            }

            // An empty view-model setting falls back to the view's global MarginIsIntegerType.
            if (string.IsNullOrEmpty(ClosedPositionViewModel.MarginIsInteger))
            {
                if (ClosedPositionView.gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Integer)
                {
                    return deci.ToString("N0");
                }
                else
                {
                    return deci.ToString("N");
                }
            }

            // Any value other than "1" selects decimal formatting.
            if (ClosedPositionViewModel.MarginIsInteger == "1")
            {
                return deci.ToString("N0");
            }
            else
            {
                return deci.ToString("N");
            }
        }

        /// <summary>
        /// Copies each field from the record through the setters, so only changed fields notify.
        /// The DetailData rebuild is posted and runs later on the view's thread, after the rest of
        /// this method. Each detail gets its own row built by the same constructor, so nested
        /// details rebuild the same way. View must be set before this is called.
        /// </summary>
        public void UpdateData(ClosedPositionData data)
        {
            this.Account = data.Account;

            this.AccountName = data.AccountName;

            this.BrokerID = data.BrokerID;

            this.BrokerName = data.BrokerName;

            this.ClosePrice = data.ClosePrice;

            this.ClosePriceString = data.ClosePriceString;

            this.CloseProfitByDate = data.CloseProfitByDate;

            this.CloseProfitByTrade = data.CloseProfitByTrade;

            // CloseProfitByTradeString has no backing field and an empty setter, so its text
            // always comes from CloseProfitByTrade.
            this.CloseProfitByTradeString = data.CloseProfitByTradeString;

            // TodayProfit takes the same CloseProfitByDate value, replacing the long.MinValue
            // mark, and its setter chooses its colour.
            this.TodayProfit = data.CloseProfitByDate;

            this.CloseVolume = data.CloseVolume;

            // 沒辦法用別人的thread去update，只能去自己thread update
            this.view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                // Clearing first keeps a reapplied record from doubling its rows. Inserting at 0
                // reverses the order, so details a, b, c appear as c, b, a.
                this.DetailData.Clear();

                // data.DetailList is read when the posted work runs, not when UpdateData is
                // called.
                foreach (ClosedPositionData detail in data.DetailList)
                {
                    ShowClosedPositionData item = new ShowClosedPositionData(detail, view);

                    this.DetailData.Insert(0, item);
                }
            }));

            this.Exchange = data.Exchange;

            this.Fee= data.Fee;

            this.FeeString = data.FeeString;

            this.Index = data.Index;

            this.IsLast = data.IsLast;

            this.LongAvgPrice = data.LongAvgPrice;

            this.LongAvgPriceString = data.LongAvgPriceString;

            this.LongLots = data.LongLots;

            this.OpenDate = data.OpenDate;

            this.OpenPrice = data.OpenPrice;

            this.OpenPriceString = data.OpenPriceString;

            this.OrderID = data.OrderID;

            this.OrgOrderID = data.OrgOrderID;

            this.SetPRIADJ = data.SetPRIADJ;

            this.ShortAvgPrice = data.ShortAvgPrice;

            this.ShortAvgPriceString = data.ShortAvgPriceString;

            this.ShortLots = data.ShortLots;

            this.Side = data.Side;

            this.Symbol = data.Symbol;

            this.Tax = data.Tax;

            this.TaxString = data.TaxString;

            this.TransactDate = data.TransactDate;

            // Colour codes are recomputed from the copied totals: 0 for zero, 1 for positive, 2
            // for negative.
            ColorCloseProfitByDate = 0;

            if (this.CloseProfitByDate == 0)
            {
                ColorCloseProfitByDate = 0;
            }
            else if (this.CloseProfitByDate > 0)
            {
                ColorCloseProfitByDate = 1;
            }
            else if (this.CloseProfitByDate < 0)
            {
                ColorCloseProfitByDate = 2;
            }

            // Same mapping for the per-trade total.
            ColorCloseProfitByTrade = 0;

            if (this.CloseProfitByTrade == 0)
            {
                ColorCloseProfitByTrade = 0;
            }
            else if (this.CloseProfitByTrade > 0)
            {
                ColorCloseProfitByTrade = 1;
            }
            else if (this.CloseProfitByTrade < 0)
            {
                ColorCloseProfitByTrade = 2;
            }
        }
        #endregion
    }

    /// <summary>
    /// Summary row: it keeps the base behaviour, reports itself as top-most and starts its totals
    /// at zero.
    /// </summary>
    public class SummaryShowClosedPositionData : ShowClosedPositionData
    {
        public SummaryShowClosedPositionData()
        {
            // The fields already start at 0, so these two setters return early and raise nothing.
            CloseProfitByDate = 0;
            CloseProfitByTrade = 0;
            // Replacing the long.MinValue mark with 0 makes the summary show a formatted zero in
            // colour 0 instead of "-".
            TodayProfit = 0;
        }

        public override bool IsTopMost { get; } = true;

        /// <summary>
        /// Re-raises the three formatted profit texts. Their getters compute them from the totals
        /// and the integer setting, so bound cells re-read them in the current format.
        /// </summary>
        public void NotifyAll()
        {
            Notify("CloseProfitByDateString");
            Notify("CloseProfitByTradeString");
            Notify("TodayProfitString");
        }
    }
}
